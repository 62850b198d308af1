// Stands in for the DataEye analytics Unity SDK (DCAgent, DCEvent, DCReportMode): takes what it is given and sends nothing.
public enum DCReportMode { DC_AUTO_REPORT }

public class DCAgent
{
    static readonly DCAgent s_Instance = new DCAgent();

    public static DCAgent getInstance() { return s_Instance; }
    public static void setReportMode(DCReportMode mode) { }
    public void initWithAppIdAndChannelId(string appId, string channelId) { }
    public static void reportError(string condition, string stackTrace) { }
}

public static class DCEvent
{
    public static void onEvent(string name) { }
    public static void onEvent(string name, string value) { }
}
