using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resizes the RectTransform each frame to match the texture's aspect ratio. When m_Horizontal is
/// set, width follows height; otherwise height follows width.
/// </summary>
public class ImageSizeCropper : MonoBehaviour
{
	public bool m_Horizontal;

	// Update is called once per frame
	void LateUpdate ()
    {
        var texture = GetTexture();
		if (texture == null)
			return;
        // A 200x100 texture gives 2, so a height of 50 sets the width to 100, and a width of 80
        // sets the height to 40.
        var imageScale = (float)texture.width/(float)texture.height;
        var rt = GetComponent<RectTransform>();
		if(m_Horizontal)
		{
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height*imageScale);
		}
		else
		{
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width/imageScale);
		}
	}

    Texture GetTexture()
    {
        // An Image with a sprite takes priority over a RawImage; with neither, LateUpdate does
        // nothing.
        var image = GetComponent<Image>();
		if (image != null && image.sprite != null)
			return image.sprite.texture;
		var rawImage = GetComponent<RawImage>();
		if (rawImage != null)
			return rawImage.texture;
		return null;
    }
}
