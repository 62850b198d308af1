/*
 * Development-only overlay that, while the static show flag is on, rebuilds a text block every
 * frame with the player ID, server address, screen and render-texture size, FPS, bean count, snake
 * width and length, pings, traffic rates and a traffic summary. The P key or ToggleShow flips the
 * flag. The flag is pushed each frame into the network manager's EnableStatFlow, so traffic stats
 * are gathered only while the overlay shows. FPS is sampled in half-second windows that restart
 * when the app resumes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoUI : MonoBehaviour
{
    public Text m_Text;
    private float m_LastInterval;
    private int m_Frames;
    private float m_FPS = 0;
    /// <summary>
    /// Static, so every instance and any caller of ToggleShow share one flag.
    /// </summary>
    public static bool show = false;
    private float updateInterval = 0.5f;
    private StringBuilder sb = new StringBuilder();

    void Awake()
    {
        // Outside development the object is switched off here, so Update never runs and the
        // overlay can't be opened.
        if (!GameRuntimeMP.IsDevelopment)
        {
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        ++m_Frames;
        if (Time.realtimeSinceStartup > m_LastInterval + updateInterval)
        {
            // Frames counted divided by the real time elapsed; for example, 31 frames over 0.52 s
            // gives about 59.6, which shows as 59.
            m_FPS = m_Frames / (Time.realtimeSinceStartup - m_LastInterval);
            m_Frames = 0;
            m_LastInterval = Time.realtimeSinceStartup;
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            show = !show;
        }
        GameNetManager.Inst.EnableStatFlow = show;
        if (show)
        {
            // Clearing and reusing one builder avoids allocating a new buffer every frame.
            sb.Length = 0;
            sb.Append(string.Format("RoleID:{0}\n", InGameSceneMP.Inst.NativeLocalPlayerID));
            sb.Append(string.Format("ServerIP/Port:{0}/{1}\n", GameNetManager.Inst.ServerIP, GameNetManager.Inst.ServerPort));
            sb.Append(string.Format("Screen:{0},{1}", Screen.width, Screen.height));
            sb.Append(string.Format("\nRT:{0},{1},{2}", Camera.main.targetTexture.width, Camera.main.targetTexture.height, (int)Screen.dpi));
            sb.Append("\nFPS:");
            sb.Append((int)m_FPS);
            sb.Append("\nBeans:");
            sb.Append(BeanManager.Inst.beanCount);
            sb.Append("\nWidth:");
            sb.Append(GetSlitherWidth().ToString("N2"));
            sb.Append("\nLength:");
            sb.Append(GetSlitherLength().ToString("N2"));
            sb.Append("\nPingGame:");
            sb.Append(InGameReport.Inst.NowGameDelayMS + "ms");
            sb.Append("\nPing:");
            sb.Append(InGameReport.Inst.NowSystemDelayMS + "ms");
            sb.Append("\nSend:");
            sb.Append((GameNetManager.Inst.TotalSendKBytesPerSec/1024f).ToString("N1") + "KB/s");
            sb.Append("\nRecv:");
            sb.Append((GameNetManager.Inst.TotalRecvKBytesPerSec/1024f).ToString("N1") + "KB/s");
            sb.Append("\n");
            sb.Append(GameNetManager.Inst.TotalTrafficFlowStat);
            UpdateText(sb.ToString());
            // Child 0 holds the visible panel, and it is shown or hidden each frame to follow the
            // flag.
            transform.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    void UpdateText(string content)
    {
        m_Text.text = content;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // Starting a fresh window on resume keeps the paused time from counting as one very
            // slow window.
            m_LastInterval = Time.realtimeSinceStartup;
            m_Frames = 0;
        }
    }

    float GetSlitherLength()
    {
        if (PlayerController.Inst != null)
        {
            return PlayerController.Inst.Snake.Length;
        }
        return 0;
    }

    float GetSlitherWidth()
    {
        if (PlayerController.Inst != null)
        {
            return PlayerController.Inst.Snake.Radius;
        }
        return 0;
    }

    public void ToggleShow()
    {
        show = !show;
    }
}
