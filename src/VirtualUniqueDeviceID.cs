using System;
using UnityEngine;

/// <summary>
/// A per-install device id: a GUID made on first use and cached in PlayerPrefs, so it survives
/// restarts and changes only when the saved data is wiped. DeviceID, cacheID and Inst all give it.
/// </summary>
public static class VirtualUniqueDeviceID
{
    const string k_PrefsKey = "VirtualUniqueDeviceID";

    public static string DeviceID
    {
        get
        {
            string id = PlayerPrefs.GetString(k_PrefsKey);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(k_PrefsKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }

    public static string cacheID { get { return DeviceID; } }

    public static string Inst { get { return DeviceID; } }
}
