/*
 * Shows a network icon whose sprite index is the number of delay thresholds the current game delay
 * meets or exceeds. The sprite set depends on whether the device is on carrier data. The icon and
 * wait marker are hidden when there is no multiplayer scene or the game is over.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameNetworkStatus : MonoBehaviour
{
    public Image m_NetworkImg;
    public int[] m_Threshold;
    public Sprite[] m_NetworkStatesWifi;
    public Sprite[] m_NetworkStatesGPS;

    public GameObject m_Wait;

    void Start()
    {
        m_NetworkImg.enabled = false;
    }

    void Update()
    {
        if (InGameSceneMP.Inst==null || InGameSceneMP.Inst.GameOver)
        {
            m_NetworkImg.enabled = false;
            if (m_Wait != null)
                m_Wait.SetActive(false);
            return;
        }

        m_NetworkImg.enabled = true;
        int i = 0;
        int rtt = InGameReport.Inst.NowGameDelayMS;
        // Example: thresholds {100,200} give i=1 for 150 ms and i=2 for 250 ms, so each sprite
        // array needs one more entry than m_Threshold.
        for ( i = 0; i < m_Threshold.Length; ++i)
        {
            if (rtt <m_Threshold[i])
                break;
        }
        if (Application.internetReachability==NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            m_NetworkImg.sprite = m_NetworkStatesGPS[i];
        }
        else
        {
            m_NetworkImg.sprite = m_NetworkStatesWifi[i];
        }
        if (m_Wait!=null)
        {
            // The wait marker appears only when the delay meets or exceeds every threshold and at
            // least one threshold exists.
            bool showWait = i > 0 && i >= m_Threshold.Length;
            m_Wait.SetActive(showWait);
        }
    }
}
