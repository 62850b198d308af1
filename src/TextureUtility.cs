using UnityEngine;

/// <summary>
/// Photo preparation before upload: crop to an aspect, then shrink to a size limit.
/// </summary>
public static class TextureUtility
{
    /// <summary>
    /// Cuts the centred largest region of width/height = aspect out of the texture, e.g. aspect 1
    /// turns 400x300 into the middle 300x300. A texture already of that shape is returned as is.
    /// </summary>
    public static Texture2D CropTexture(Texture2D tex, float aspect)
    {
        int w = tex.width, h = tex.height;
        int cw = w, ch = h;
        if (w > h * aspect)
            cw = Mathf.Max(1, (int)Mathf.Round(h * aspect));
        else
            ch = Mathf.Max(1, (int)Mathf.Round(w / aspect));
        if (cw == w && ch == h)
            return tex;

        int x0 = (w - cw) / 2, y0 = (h - ch) / 2;
        Color[] src = tex.GetPixels();
        Color[] dst = new Color[cw * ch];
        for (int y = 0; y < ch; y++)
        {
            for (int x = 0; x < cw; x++)
                dst[y * cw + x] = src[(y0 + y) * w + x0 + x];
        }
        return CreateTexture(cw, ch, dst);
    }

    /// <summary>
    /// Scales the texture down, bilinearly, so its longer side is maxSize, keeping the aspect.
    /// A texture that already fits is returned as is.
    /// </summary>
    public static Texture2D RescaleAndKeepAspect(Texture2D tex, int maxSize)
    {
        int w = tex.width, h = tex.height;
        if (w <= maxSize && h <= maxSize)
            return tex;

        float scale = (float)maxSize / Mathf.Max(w, h);
        int nw = Mathf.Max(1, (int)Mathf.Round(w * scale));
        int nh = Mathf.Max(1, (int)Mathf.Round(h * scale));
        Color[] dst = new Color[nw * nh];
        for (int y = 0; y < nh; y++)
        {
            for (int x = 0; x < nw; x++)
                dst[y * nw + x] = tex.GetPixelBilinear((x + 0.5f) / nw, (y + 0.5f) / nh);
        }
        return CreateTexture(nw, nh, dst);
    }

    static Texture2D CreateTexture(int w, int h, Color[] pixels)
    {
        Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
        result.SetPixels(pixels);
        result.Apply(false, false);
        return result;
    }
}
