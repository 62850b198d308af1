// Stands in for the native clipboard plug-in: keeps the copied text for the host to show.
public static class ClipboardTool
{
    public static string Text { get; private set; }

    static ClipboardTool() { UnityEngine.EngineHost.OnReset += () => Text = null; }

    public static void CopyToSystemClipboard(string text) { Text = text; }
}
