using UnityEngine;

/// <summary>
/// Exits on the m_QuitCount-th press within m_TimeInterval of the first; the counter resets after
/// that window.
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
            else if (mPressCount >= m_QuitCount)
            {
                OppoAdapter.Exit(); 
                mPressCount = 0;
            }
        }
    }
}
