/*
 * Starts polling at once and repeats every m_Interval seconds. Once UtcTimeStamp.Now passes
 * info.serverOverDayTimeStamp plus m_Threshold, it refreshes the lobby UI and cancels the repeat.
 */
using UnityEngine;

public class OverDayChecker : MonoBehaviour
{
    public static OverDayChecker Inst;
    public float m_Interval = 5;
    public int m_Threshold = 3;

    void Awake()
    {
        Inst = this;
    }

    void Start()
    {
        StartTimer();
    }

    void CheckOverDay()
    {
        var info = LocalPlayerDatabase.PlayerInfo;
        if (info != null && UtcTimeStamp.Now > info.serverOverDayTimeStamp + m_Threshold)
        {
            GameLobbyUI.Inst.RefreshOverDayInfo();
            CancelInvoke("CheckOverDay");
        }
    }

    public void StartTimer()
    {
        InvokeRepeating("CheckOverDay", 0, m_Interval);
    }
}
