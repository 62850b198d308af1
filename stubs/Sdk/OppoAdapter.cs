// Stands in for the game's bridge to the OPPO channel SDK: only notes the calls.
public static class OppoAdapter
{
    public static bool Initialized { get; private set; }
    public static bool Paused { get; private set; }
    public static bool ExitRequested { get; private set; }

    public static void Initialize() { Initialized = true; }
    public static void OnApplicationPause(bool pause) { Paused = pause; }
    public static void Exit() { ExitRequested = true; }
}
