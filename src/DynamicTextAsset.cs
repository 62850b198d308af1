using UnityEngine;
using System;
using System.IO;

[Serializable]
public class DynamicTextAsset
{
    public string m_Name;

    public TextAsset m_Initial;

    static AssetBundle m_Bundle = null;

    public string Serialized
    {
        get { return textAsset.text; }
    }

    public static bool IsNull(DynamicTextAsset a)
    {
        // True when the wrapper is null or when neither the bundle nor m_Initial gives an asset.
        if (a == null) return true;
        var asset = a.textAsset;
        if (asset == null) return true;
        return false;
    }

    public TextAsset textAsset
    {
        get
        {
            if (m_Bundle != null)
            {
                // Looks up the file name of m_Name without its extension. If the bundle lacks that
                // asset, m_Initial is used instead.
                var fileName = Path.GetFileNameWithoutExtension(m_Name);
                var asset = m_Bundle.LoadAsset<TextAsset>(fileName);
                if (asset != null)
                    return asset;
                else
                    return m_Initial;
            }
            return m_Initial;
        }
    }

    public static void Initialize(AssetBundle bundle)
    {
        m_Bundle = bundle;
    }

    public static void ResetBundle()
    {
        if (m_Bundle != null)
        {
            m_Bundle.Unload(false);
            m_Bundle = null;
        }
    }
}
