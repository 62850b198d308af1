/*
 * Tracks how far the object moves per frame and calls OnEnterSleeping after it has stayed below
 * m_MoveThreshold for m_TimeThreshold seconds. It calls OnExitSleeping when movement resumes or
 * when the object is destroyed. Subclasses supply these two hooks.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CheckMovementSleep : MonoBehaviour {

    enum State
    {
        Moving,
        Stopping,
        Sleeping,
    }

    State m_State;
    Vector3 m_LastPosition;
    float m_LastTime;
    // Moving speed threshold to determine move or sleep.
    public float m_MoveThreshold = 0.1f;

    // To prevent switch between moving & sleeping frequently, which result an unnatural move.
    public float m_TimeThreshold = 0.2f;
    
    protected abstract void OnEnterSleeping();
    protected abstract void OnExitSleeping();

	void Start () {
        m_LastPosition = transform.position;
        m_State = State.Moving;
	}

    /// <summary>
    /// Runs whatever the current state is, so OnExitSleeping can be called without a matching
    /// OnEnterSleeping.
    /// </summary>
    void OnDestroy()
    {
        OnExitSleeping();
    }
	
	void Update () {
        var currentPos = transform.position;
        var moveDistance = Vector3.Distance(currentPos, m_LastPosition);
        switch (m_State)
        {
            case State.Moving:
                {
                    // The threshold is compared with the distance moved since m_LastPosition, not
                    // with a speed scaled by time.
                    if(moveDistance<m_MoveThreshold)
                    {
                        m_State = State.Stopping;
                        m_LastTime = Time.time;
                    }
                    // The position is only refreshed while Moving. In Stopping and Sleeping, the
                    // distance is measured from where the object was when it stopped, so slow
                    // drift adds up until it crosses the threshold.
                    m_LastPosition = currentPos;
                    break;
                }
            case State.Stopping:
                {
                    if(moveDistance>=m_MoveThreshold)
                    {
                        m_State = State.Moving;
                    }
                    else if(Time.time-m_LastTime >= m_TimeThreshold)
                    {
                        m_State = State.Sleeping;
                        OnEnterSleeping();
                    }
                    break;
                }
            case State.Sleeping:
                {
                    if(moveDistance >= m_MoveThreshold)
                    {
                        m_State = State.Moving;
                        OnExitSleeping();
                    }
                    break;
                }
        }
	}
}
