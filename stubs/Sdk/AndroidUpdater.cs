// Stands in for the game's Android app-update bridge: asks to update only when the manifest's
// bundleVersionCode is above the installed version code (InstalledVersionCode, set by the host).
public static class AndroidUpdater
{
    public static int InstalledVersionCode;

    public static bool Check(int bundleVersionCode, string updateURL)
    {
        if (bundleVersionCode <= InstalledVersionCode) return false;
        UnityEngine.Debug.Log("AndroidUpdater: update to " + bundleVersionCode + " from " + updateURL);
        return true;
    }
}
