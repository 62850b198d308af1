using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 上报非Warn/Assert类型的出错日志
/// </summary>
public class ErrorLogger : MonoBehaviour
{
    /// <summary>
    /// Static, so a stack trace already reported is not sent again for the rest of the run, even
    /// when its message differs.
    /// </summary>
    static HashSet<string> alreadyIn = new HashSet<string>();

    public static ErrorLogger Inst;

    // Use this for initialization
    void Awake()
    {
        if (Inst != null)
        {
            // A later copy destroys its whole GameObject before subscribing, so only the first
            // instance hears log messages.
            Destroy(this.gameObject);
            return;
        }
        Inst = this;
        Application.logMessageReceived += OnLogMessageReceived;
        DontDestroyOnLoad(gameObject);
    }

    void OnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        if ((type == LogType.Error || type == LogType.Exception) && !alreadyIn.Contains(stackTrace))
        {
            DCAgent.reportError(condition, stackTrace);
            alreadyIn.Add(stackTrace);
        }
    }
}
