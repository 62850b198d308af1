/*
 * Drives a SlitherBody without a server for display. It builds m_PointCount points spaced m_Width
 * apart along y, swung sideways by a sine wave whose amplitude follows the m_SwingMagnitude curve.
 * The points go to SetHead and SetBody once at start, and then every frame while animation is
 * enabled. Opacity is reset to 1 after each Update.
 */
using UnityEngine;

public class SlitherPreview : MonoBehaviour {
    public float m_Width = 0.3f;
    public float m_SwingPeriod = 1f;
    public float m_Offset = 0f;
    public float m_CurveFrequency = 1f;
    public int m_PointCount = 10;
    public AnimationCurve m_SwingMagnitude;
    SlitherBody m_SlitherBody;
    Vector2[] m_Body;
    float m_StartTime;
    float m_Time;
    bool m_Animated = false;

    void Start() {
        m_SlitherBody = GetComponent<SlitherBody>();
        // Allocated once and passed to SetBody every time, so the body keeps this same array.
        m_Body = new Vector2[m_PointCount];
        m_StartTime = Time.time;
        UpdateBody();
    }

    void Update() {
        if (m_Animated) {
            UpdateBody();
        }
    }

    void LateUpdate() {
        m_SlitherBody.m_Opacity = 1f;
    }

    void UpdateBody() {
        m_Time = Time.time - m_StartTime;
        float length = 0f;
        for (int i = 0; i < m_PointCount; i++) {
            Vector2 p = new Vector2();
            float y = i * m_Width;
            float delta = (float)i / (float)m_PointCount;
            // delta runs from 0 to (n-1)/n, sampling the curve from head to near the tail.
            p.x = Mathf.Sin(y * m_CurveFrequency + m_Time * m_SwingPeriod * 6.28f) * m_SwingMagnitude.Evaluate(delta) * m_Width;
            p.y = y + m_Offset;
            m_Body[i] = p;
            if (i > 0) {
                length += Vector2.Distance(p, m_Body[i - 1]);
            }
        }

        // Passes the point spacing as scale and the summed polyline length as the width argument,
        // with zero speed.
        m_SlitherBody.SetHead(m_Width, length, m_Body[0], Vector2.zero, m_SlitherBody.m_SkinID, false);
        m_SlitherBody.SetBody(m_Body);
    }

    void ResetBody() {
        // A zero m_Time means nothing has advanced since the last reset, so there is nothing to
        // restart.
        if (m_Time != 0) {
            m_StartTime = Time.time;
            UpdateBody();
        }
    }

    public void SetSkinID(int skinID) {
        if (m_SlitherBody.m_SkinID != skinID) {
            m_SlitherBody.m_SkinID = skinID;
            m_SlitherBody.ForceUpdateMesh();
        }
    }

    public void SetAnimating(bool enable) {
        // Restarts the time base only when the state actually changes.
        if (m_Animated != enable) {
            ResetBody();
        }
        m_Animated = enable;
    }
}
