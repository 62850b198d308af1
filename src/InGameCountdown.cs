/*
 * Shows the scene's remaining time as MM:SS, refreshed each second, and blinks it red and white
 * during the last 30 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameCountdown : MonoBehaviour
{
    int m_Minute;
    int m_Second;
    bool m_RedColor = false;
    void Start()
    {
        // Clears any earlier repeats so a restart doesn't double the timers.
        CancelInvoke();
        InvokeRepeating("FlushTimer", 0f, 1f);
        InvokeRepeating("ChangeColor", 0f, 0.5f);
    }

    void FlushTimer()
    {
        int num = (int)InGameScene.Inst.RemainingTime;
        if (num >= 0)
        {
            // For example, 95 seconds gives 01:35.
            m_Minute = num / 60;
            m_Second = num % 60;
            this.GetComponent<Text>().text = string.Format("{0:D2}:{1:D2}", m_Minute, m_Second);
        }
        else
        {
            this.GetComponent<Text>().text = string.Empty;
            // Stops both repeating calls, so the text stays empty from then on.
            CancelInvoke();
        }
    }

    void ChangeColor()
    {
        // Uses the values from the last refresh; toggling every 0.5 s gives one red-white cycle
        // per second.
        if (m_Minute < 1 && m_Second <= 30)
        {
            if (!m_RedColor)
            {
                m_RedColor = true;
                GetComponent<Text>().color = Color.red;
            }
            else
            {
                m_RedColor = false;
                GetComponent<Text>().color = Color.white;
            }
        }
    }
}
