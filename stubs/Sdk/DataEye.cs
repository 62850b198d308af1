// Stands in for the DataEye analytics Unity SDK (DCAgent, DCEvent, DCReportMode): records what it is given.
using System.Collections.Generic;

public enum DCReportMode { DC_AUTO_REPORT }

public class DCAgent
{
    static readonly DCAgent s_Instance = new DCAgent();

    // (name, value) pairs in the order reported; value is null for onEvent(name); errors as ("Error", condition).
    public static readonly List<KeyValuePair<string, string>> Events = new List<KeyValuePair<string, string>>();
    public static DCReportMode ReportMode { get; private set; }
    public static string AppId { get; private set; }
    public static string ChannelId { get; private set; }

    static DCAgent() { UnityEngine.EngineHost.OnReset += () => { lock (Events) Events.Clear(); }; }

    public static DCAgent getInstance() { return s_Instance; }
    public static void setReportMode(DCReportMode mode) { ReportMode = mode; }
    public void initWithAppIdAndChannelId(string appId, string channelId) { AppId = appId; ChannelId = channelId; }
    public static void reportError(string condition, string stackTrace) { Record("Error", condition); }

    internal static void Record(string name, string value)
    {
        lock (Events) Events.Add(new KeyValuePair<string, string>(name, value));
    }
}

public static class DCEvent
{
    public static void onEvent(string name) { DCAgent.Record(name, null); }
    public static void onEvent(string name, string value) { DCAgent.Record(name, value); }
}
