/*
 * Measures network delay during a match and reports it as analytics events through DCEvent. A
 * game-level ping loop sends CmdPing and, on each RpcPong, stores the round trip and schedules the
 * next ping, so only one ping is outstanding. Samples of connection type and current delay are
 * recorded every m_NetworkStatusInterval seconds and sent together when the player dies or the
 * game ends, along with one OS-level Ping to the server. A second timer repeats the OS Ping for
 * display while DebugInfoUI is shown; both use the shared systemPing field.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameReport : GameNetBehaviour
{
    /// <summary>
    /// 网络样本
    /// </summary>
    struct NetSample
    {
        public NetworkReachability NetType;
        public int GameDelayMS;
    }

    /// <summary>
    /// 上一次游戏延迟
    /// </summary>
    int lastGameDelayMS;

    /// <summary>
    /// 游戏发送延迟时的时间戳
    /// </summary>
    long pingSendTick;

    /// <summary>
    /// 游戏发送延迟检测中
    /// </summary>
    bool pingChecking;

    /// <summary>
    /// 系统Ping延迟
    /// </summary>
    Ping systemPing;

    /// <summary>
    /// 延迟记录
    /// </summary>
    List<NetSample> NetSamples = new List<NetSample>();

    /// <summary>
    /// 最后系统延迟
    /// </summary>
    int lastSystemDelayMs;

    /// <summary>
    /// 系统延迟检测间隔
    /// </summary>
    public float m_PingInterval = 1;

    /// <summary>
    /// 游戏网络记录间隔
    /// </summary>
    public float m_NetworkStatusInterval = 120;

    /// <summary>
    /// 单例
    /// </summary>
    public static InGameReport Inst;

    void Awake()
    {
        Inst = this;

        base.Awake();
    }

    void Start()
    {
        SendPing();

        // Both timers start after one second; each sample is added to NetSamples and stays there
        // until a report clears it.
        InvokeRepeating("SystemPingTimer", 1, m_PingInterval);
        InvokeRepeating("RecordNetworkStatus", 1, m_NetworkStatusInterval);
    }

    /// <summary>
    /// 当从服务器收到Ping应答
    /// </summary>
    /// <param name="msg">Pong消息</param>
    public override void OnPong(GameMessages.RpcPong msg)
    {
        pingChecking = false;

        // Round trip in milliseconds, measured from SendPing's timestamp; the next ping waits
        // m_PingInterval, so the loop continues only while pongs keep arriving.
        lastGameDelayMS = (int)(MathUtility.CurrentTimeMS - pingSendTick);

        Invoke("SendPing", m_PingInterval);
    }

    public override void OnGameOver(GameMessages.RpcGameOver m)
    {
        RecordNetworkStatus();
        ReportNetworkStatus();
        RecordSystemPing();
        ReportSwipeInputType();
    }

    public void OnDead()
    {
        RecordNetworkStatus();
        ReportNetworkStatus();
        RecordSystemPing();
    }

    public override void OnReConnected()
    {
        // The loop resumes only on a pong, so the pending send is cancelled and a new ping
        // restarts the loop after a reconnect.
        CancelInvoke("SendPing");

        SendPing();
    }

    /// <summary>
    /// 发送延迟检测
    /// </summary>
    void SendPing()
    {
        GameMessages.CmdPing msg = new GameMessages.CmdPing { i = 0 };

        pingSendTick = MathUtility.CurrentTimeMS;

        pingChecking = true;

        GameNetManager.Inst.Send(msg);
    }

    /// <summary>
    /// 记录当前网络
    /// </summary>
    void RecordNetworkStatus()
    {
        NetSample ns = new NetSample();

        ns.NetType = Application.internetReachability;
        ns.GameDelayMS = NowGameDelayMS;

        NetSamples.Add(ns);
    }

    /// <summary>
    /// 上报网络状态
    /// </summary>
    void ReportNetworkStatus()
    {
        for (int i = 0; i < NetSamples.Count; i++)
        {
            NetSample ns = NetSamples[i];

            // 上报延迟
            int delay = ns.GameDelayMS;

            // Delays are rounded down to coarse buckets: 357 becomes 300 and 57 becomes 50, while
            // zero or negative values stay as they are.
            if (delay > 0)
            {
                if (delay >= 100)
                {
                    delay -= delay % 100;
                }
                else
                {
                    delay -= delay % 10;
                }
            }

            // The cap applies after rounding: 1450 rounds to 1400 and is then reported as 1000.
            if (delay > 1000) delay = 1000;

            DCEvent.onEvent("NetDelay(PingGame)", delay.ToString());
            // Each sample is reported once overall, once under the server IP, and once more for
            // Wi-Fi or carrier data networks.
            DCEvent.onEvent("NetDelay(PingGame)_" + GameNetManager.Inst.ServerIP, delay.ToString());
            if (ns.NetType == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                DCEvent.onEvent("NetDelay_Wifi(PingGame)", delay.ToString());
            }
            if (ns.NetType == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                DCEvent.onEvent("NetDelay_4G(PingGame)", delay.ToString());
            }
        }

        // Samples are discarded after reporting, so the next report covers only the time since
        // this one.
        NetSamples.Clear();
    }

    void ReportSwipeInputType()
    {
        DCEvent.onEvent("SwiptInputType", GameSettings.Inst.SwiperType.ToString());
    }

    /// <summary>
    /// 记录系统ping
    /// </summary>
    void RecordSystemPing()
    {
        // Replaces the ping shared with SystemPingTimer; ReportSystemPing reads its result three
        // seconds later.
        systemPing = new Ping(GameNetManager.Inst.ServerIP);

        Invoke("ReportSystemPing", 3.0f);
    }

    /// <summary>
    /// 上报系统ping
    /// </summary>
    void ReportSystemPing()
    {
        // -1 marks a ping that had not finished within the three seconds and is reported
        // unchanged; unlike the game delay, this value has no 1000 cap.
        int delay = -1;

        if (systemPing != null && systemPing.isDone)
        {
            delay = systemPing.time;
        }

        if (delay > 0)
        {
            if (delay >= 100)
            {
                delay -= delay % 100;
            }
            else
            {
                delay -= delay % 10;
            }
        }

        DCEvent.onEvent("NetDelay", delay.ToString());
        DCEvent.onEvent("NetDelay_" + GameNetManager.Inst.ServerIP, delay.ToString());
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            DCEvent.onEvent("NetDelay_Wifi", delay.ToString());
        }
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            DCEvent.onEvent("NetDelay_4G", delay.ToString());
        }
    }

    void SystemPingTimer()
    {
        // Skipped unless a server address is known and the debug overlay is shown.
        if (GameNetManager.Inst.ServerIP == null || GameNetManager.Inst.ServerIP.Length == 0 || !DebugInfoUI.show)
        {
            return;
        }
        // Reads the ping started on the previous tick; a ping that hasn't finished within one
        // interval is recorded as -1 before it is replaced.
        if (systemPing != null && systemPing.isDone)
        {
            lastSystemDelayMs = systemPing.time;
        }
        else
        {
            lastSystemDelayMs = -1;
        }
        systemPing = new Ping(GameNetManager.Inst.ServerIP);
    }

    /// <summary>
    /// 当前游戏延迟
    /// </summary>
    public int NowGameDelayMS
    {
        get
        {
            // While a pong is awaited, the property returns the larger of the elapsed time and the
            // last result, so a stalled reply shows a rising delay: last 80 ms with 250 ms elapsed
            // gives 250.
            if (pingChecking)
            {
                long currDelay = MathUtility.CurrentTimeMS - pingSendTick;

                return (int)(currDelay > lastGameDelayMS ? currDelay : lastGameDelayMS);
            }
            else
            {
                return lastGameDelayMS;
            }
        }
    }

    public int NowSystemDelayMS
    {
        get
        {
            return lastSystemDelayMs;
        }
    }
}
