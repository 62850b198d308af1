/*
 * Lowers Application.targetFrameRate to m_IdleFrameRate once no key or mouse button has been held
 * for m_TimeThreshold seconds, and restores m_TargetFrameRate as soon as one is held again.
 */
using UnityEngine;

public class AutoFrameRate : MonoBehaviour
{
    public int m_TargetFrameRate = 60;
    public int m_IdleFrameRate = 30;
    public float m_TimeThreshold = 1.0f;
    bool _idle;
    float _time;
    // Use this for initialization
    void Start()
    {
        Application.targetFrameRate = m_TargetFrameRate;
        _idle = false;
        _time = Time.realtimeSinceStartup; 
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.anyKey)
        {
            _idle = false;
            _time = Time.realtimeSinceStartup;
        }
        else
        {
            // Uses real time, so Time.timeScale doesn't affect the idle timer.
            if (Time.realtimeSinceStartup - _time > m_TimeThreshold)
            {
                _idle = true;
            }
        }
        Application.targetFrameRate = _idle ? m_IdleFrameRate : m_TargetFrameRate;
    }
}
