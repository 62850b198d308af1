// Stands in for the image-picker plug-in (AndroidImagePicker, PickerEventListener): BrowseImage loads the
// file named by ImagePath (set by the host) and raises OnImageLoad; a missing file raises onError.
using System;
using System.IO;
using UnityEngine;

public static class AndroidImagePicker
{
    public static string ImagePath;
    public static event Action<string, Texture2D> OnImageLoad;

    public static void BrowseImage()
    {
        string path = ImagePath;
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            PickerEventListener.RaiseError("image not found: " + path);
            return;
        }
        var tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(path)))
        {
            PickerEventListener.RaiseError("image cannot be read: " + path);
            return;
        }
        if (OnImageLoad != null) OnImageLoad(path, tex);
    }
}

public static class PickerEventListener
{
    // Nothing raises it: BrowseImage raises AndroidImagePicker.OnImageLoad.
    public static event Action<string, Texture2D> onImageLoad { add { } remove { } }
    public static event Action<string> onError;

    internal static void RaiseError(string error) { if (onError != null) onError(error); }
}
