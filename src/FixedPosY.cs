using UnityEngine;

/// <summary>
/// Pins the world Y coordinate to m_PosY and leaves X and Z free.
/// </summary>
public class FixedPosY : MonoBehaviour
{
    public float m_PosY;
    public bool m_UpdateEveryFrame = true;

    private void Start()
    {
        SetHeight();
    }

    /// <summary>
    /// LateUpdate runs after Update, so this overrides any Y change made during the frame.
    /// </summary>
    private void LateUpdate()
    {
        if (m_UpdateEveryFrame)
        {
            SetHeight();
        }
    }

    private void SetHeight()
    {
        Vector3 pos = transform.position;
        pos.y = m_PosY;
        transform.position = pos;
    }
}
