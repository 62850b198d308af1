using UnityEngine;

/// <summary>
/// Needs m_QuitCount presses, but the exit fires on any second press within m_TimeInterval, and the
/// counter resets after that window.
/// </summary>
public class QuitChecker : MonoBehaviour
{
    public float m_TimeInterval = 1.0f;
    public int m_QuitCount = 2;

    float mStartTime;
    int mPressCount;

    void Update()
    {
        if (mPressCount > 0 && Time.time - mStartTime > m_TimeInterval)
        {
            mPressCount = 0;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ++mPressCount;
            if (mPressCount == 1)
            {
                UILobby.Current.ShowTips(Localization.TipsQuit, 1.0f);
                mStartTime = Time.time;
            }
            else if (mPressCount > 1)
            {
                OppoAdapter.Exit(); 
                mPressCount = 0;
            }
        }
    }
}
