using System;
using UnityEngine;

/// <summary>
/// Current server time in Unix seconds. Login stores the server's stamp through NetworkStamp
/// together with the local clock; after that the time is that stamp plus the seconds elapsed
/// since. Before any stamp the device's UTC clock is used. Now, ServerTs and update all read the
/// same value.
/// </summary>
public static class UtcTimeStamp
{
    static int m_ServerStamp;
    static float m_StampLocalTime;
    static bool m_HasStamp;

    public static int NetworkStamp
    {
        set
        {
            m_ServerStamp = value;
            m_StampLocalTime = Time.realtimeSinceStartup;
            m_HasStamp = true;
        }
    }

    public static int Now
    {
        get
        {
            if (!m_HasStamp)
                return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return m_ServerStamp + (int)Mathf.Max(0f, Time.realtimeSinceStartup - m_StampLocalTime);
        }
    }

    public static int ServerTs { get { return Now; } }

    public static int update { get { return Now; } }
}
