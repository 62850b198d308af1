using UnityEngine;
using System;
using System.IO;
using Object = UnityEngine.Object;

/// <summary>
/// Loads assets from an AssetBundle once Initialize has been given one, and otherwise from
/// Resources. Each overload follows the same rule.
/// </summary>
public static class DynamicResources
{
    static AssetBundle m_Bundle;

    public static Object Load(string path)
    {
        if(m_Bundle!=null)
        {
            // A bundle lookup uses only the file name without its extension, so
            // "UI/Icons/star.png" looks up "star". Two paths with the same file name therefore
            // resolve to the same bundle asset.
            var fileName = Path.GetFileNameWithoutExtension(path);
            return m_Bundle.LoadAsset(fileName);
        }
        return Resources.Load(path);
    }

    public static T Load<T>(string path) where T : Object
    {
        if (m_Bundle != null)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            return m_Bundle.LoadAsset<T>(fileName);
        }
        return Resources.Load<T>(path);
    }

    public static Object Load(string path, Type type)
    {
        if (m_Bundle != null)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            return m_Bundle.LoadAsset(fileName, type);
        }
        return Resources.Load(path, type);
    }

    /// <summary>
    /// Replaces the bundle without unloading any bundle set before.
    /// </summary>
    public static void Initialize(AssetBundle bundle)
    {
        m_Bundle = bundle;
    }

    public static void ResetBundle()
    {
        if (m_Bundle != null)
        {
            // Unload(false) frees the bundle but leaves assets already loaded from it alive.
            m_Bundle.Unload(false);
            m_Bundle = null;
        }
    }
}
