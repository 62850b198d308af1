/*
 * Routes every log message through Unity's Debug.LogWarning, so they all appear at warning level.
 */
using UnityEngine;

public static class LogUtility
{
    public static void Log( string content )
    {
        Debug.LogWarning(content);
    }
}
