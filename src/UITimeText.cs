/*
 * Shows a duration in seconds as one truncated number in its largest whole unit: seconds under a
 * minute, minutes under an hour, hours under a day, and days otherwise. The number and unit go to
 * string.Format with m_Format as {0} and {1}. For example, 7199 shows 1 with the hour unit, and
 * 90061 shows 1 with the day unit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UITimeText : MonoBehaviour {
    private const int MINUTE = 60;
    private const int HOUR = 60 * 60;
    private const int DAY = 24 * 60 * 60;

    private Text m_Text;
    public string m_Day = "天";
    public string m_Hour = "小时";
    public string m_Minute = "分";
    public string m_Second = "秒";
    /// <summary>
    /// The default format uses only {0}, so the unit is left out.
    /// </summary>
    public string m_Format = "{0}";

    void Awake() {
        m_Text = GetComponent<Text>();
    }

    public void SetTime(int time) {
        // Negative times are shown as 0 seconds.
        time = Mathf.Max(time, 0);
        int num = 0;
        string unit = null;
        if (time < MINUTE) {
            num = time;
            unit = m_Second;
        }
        else if (time < HOUR) {
            num = time / MINUTE;
            unit = m_Minute;
        }
        else if (time < DAY) {
            num = time / HOUR;
            unit = m_Hour;
        }
        else {
            num = time / DAY;
            unit = m_Day;
        }
        m_Text.text = string.Format(m_Format, num, unit);
    }
}
