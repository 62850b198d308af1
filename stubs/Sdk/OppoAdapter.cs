// Stands in for the game's bridge to the OPPO channel SDK: takes the calls and does nothing.
public static class OppoAdapter
{
    public static void Initialize() { }
    public static void OnApplicationPause(bool pause) { }
    public static void Exit() { }
}
