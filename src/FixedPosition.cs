using UnityEngine;

/// <summary>
/// Holds the object at m_WorldPosition in world space, whatever its parent does.
/// </summary>
public class FixedPosition : MonoBehaviour
{
    public Vector3 m_WorldPosition;
    /// <summary>
    /// When false, the position is set only once, in Start.
    /// </summary>
    public bool m_UpdateEveryFrame = true;

    private void Start()
    {
        SetPosition();
    }

    private void LateUpdate()
    {
        if (m_UpdateEveryFrame)
        {
            SetPosition();
        }
    }

    private void SetPosition()
    {
        transform.position = m_WorldPosition;
    }
}
