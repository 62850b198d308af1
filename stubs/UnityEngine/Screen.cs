// Engine stand-in: Screen (size and dpi come from EngineHost.Settings).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return EngineHost.Settings.ScreenWidth; } }
        public static int height { get { return EngineHost.Settings.ScreenHeight; } }
        public static float dpi { get { return EngineHost.Settings.Dpi; } }
        public static bool fullScreen = true;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        /// <summary>
        /// Applies at once here; Unity switches resolution only when the frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full)
        {
            EngineHost.Settings.ScreenWidth = w; EngineHost.Settings.ScreenHeight = h; fullScreen = full;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }
}
