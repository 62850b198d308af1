/*
 * Reads the screen size once, the first time the class is used. After that, width and height keep
 * this native size even when SetResolution changes the actual resolution.
 */
using UnityEngine;

public static class ScreenResolution
{
	static int nativeWidth;
	static int nativeHeight;

	static ScreenResolution()
	{
		nativeWidth = Screen.width;
		nativeHeight = Screen.height;
		Debug.Log(string.Format("Native Resolution:{0}x{1}", nativeWidth, nativeHeight));
	}

	public static void SetResolution(int w, int h)
	{
		Screen.SetResolution(w, h, Screen.fullScreen);
		Debug.Log(string.Format("Set Resolution:{0}x{1}", w, h));
	}

	public static int width
	{
		get { return nativeWidth;}
	}

	public static int height
	{
		get { return nativeHeight;}
	}

	public static float dpi
	{
		// Screen.dpi is 0 when the DPI is unknown, so the clamp turns it into 50.
		get { return Mathf.Clamp(Screen.dpi, 50, 500);}
	}

}
