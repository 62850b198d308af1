// Engine stand-in: Texture2D with real pixels (rows bottom-up, as the engine orders them); images decode/encode via StbImageSharp/StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipmap flag is ignored and only one level of pixels is kept, while Unity gives a
        /// texture made with mipmap true a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format; Alloc(width, height);
        }

        void Alloc(int w, int h) { width = w; height = h; m_Pixels = new Color32[Math.Max(0, w * h)]; }

        // Replaces size and pixels with the decoded PNG/JPG; false when the bytes are no image.
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            Alloc(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = ((height - 1 - y) * width + x) * 4;
                    m_Pixels[y * width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }

        byte[] TopDownRgba()
        {
            var d = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = m_Pixels[y * width + x]; int o = ((height - 1 - y) * width + x) * 4;
                    d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a;
                }
            return d;
        }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Mathf.Clamp(quality, 1, 100));
            return ms.ToArray();
        }

        public Color[] GetPixels()
        {
            var r = new Color[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        int Wrap(int v, int n) { return wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, n - 1) : ((v % n) + n) % n; }
        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return new Color(0, 0, 0, 0);
            return m_Pixels[Wrap(y, height) * width + Wrap(x, width)];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Lerp(a, b, ty);
        }
        static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public bool Resize(int w, int h) { Alloc(w, h); return true; }
        /// <summary>
        /// Empty in this stub, because every read comes straight from the pixel array; in Unity,
        /// pixel changes reach the rendered texture only after Apply.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }
}
