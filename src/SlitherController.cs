/*
 * Steers a SlitherBody locally each frame. The target linear speed ramps between a normal and a
 * fast value depending on acceleration. The current direction rotates toward a target direction at
 * a rate that grows with speed and shrinks with body scale. The result goes back through the
 * SlitherBody ServerSpeed and Accelarating properties. Subclasses can override the virtual setters
 * and getters to supply direction and acceleration. Nothing is steered while local control is off
 * or the body is dying.
 */
using UnityEngine;

public class SlitherController : MonoBehaviour {
    Slither m_Slither;
    SlitherBody m_Body;
    Vector2 m_TargetDirection;
    bool m_Accelarating = false;
    float m_CurrentLinearSpeed = 0;
    float m_TargetLinearSpeed = 0;

    public bool m_EnableLocalControl = true;

    public float m_LinearSpeedNormal = 2;   // Normal walk speed
    public float m_LinearSpeedFast = 5;     // Speed while accelerating
    public float m_LinearAccelartion = 3;   // Speed change per second
    public float m_RotationFactorNormal = 2;    // Rotate factor for normal speed
    public float m_RotationFactorFast = 3;      // Rotate factor for fast speed (anti-centrifugal effect)

    // Property

    public SlitherBody Body { get { return m_Body; } }
    public Slither Snake { get { return m_Slither; } }

    // Unity

    protected void Awake() {
        m_Slither = GetComponent<Slither>();
        m_Body = GetComponent<SlitherBody>();
    }

    protected void Start() {
        // Starts with the body's current facing, so the snake keeps heading straight until a
        // target direction is set.
        m_TargetDirection = m_Body.ServerSpeed.normalized;
    }

    protected void Update() {
        if (m_EnableLocalControl) {
            if (!m_Body.Dying) {
                UpdateSpeed();
            }
        }
    }

    void UpdateSpeed() {
        // Update current linear speed via target accelerating
        if (GetAccelarating()) {
            // For example, acceleration 3 adds 0.3 over a 0.1 s frame, so going from 2 to 5 takes
            // one second. The clamp keeps the value between normal and fast.
            m_TargetLinearSpeed += Time.deltaTime * m_LinearAccelartion;
        }
        else {
            m_TargetLinearSpeed -= Time.deltaTime * m_LinearAccelartion;
        }
        m_TargetLinearSpeed = Mathf.Clamp(m_TargetLinearSpeed, m_LinearSpeedNormal, m_LinearSpeedFast);

        // Calculate the rotation factor from speed (Rotation friction from liner speed)
        float accelartingFactor = (m_TargetLinearSpeed - m_LinearSpeedNormal) / (m_LinearSpeedFast - m_LinearSpeedNormal);
        float rotationFactor = Mathf.Lerp(m_RotationFactorNormal, m_RotationFactorFast, accelartingFactor);
        float targetInterpolation = rotationFactor / m_Body.MeshScale;

        // Interpolate to target speed (Rotate)
        Vector2 currentDirection = m_Body.ServerSpeed.normalized;
        // Turns by at most targetInterpolation * dt radians per frame. A magnitude change of 0
        // keeps the direction at unit length before it is scaled by speed.
        Vector3 nextDirection = Vector3.RotateTowards(currentDirection, GetTargetDirection(), targetInterpolation * Time.deltaTime, 0f);
        m_Body.ServerSpeed = nextDirection * m_TargetLinearSpeed;
        m_Body.Accelarating = GetAccelarating();
    }

    // Interface

    public virtual void SetTargetDirection(Vector2 direction, bool immediate) {
        // Only stored. UpdateSpeed turns toward it gradually.
        m_TargetDirection = direction;
    }
    public virtual void SetAccelarating(bool isOn) {
        m_Accelarating = isOn;
    }

    // Property

    public virtual Vector2 GetTargetDirection() {
        return m_TargetDirection;
    }
    public virtual bool GetAccelarating() {
        return m_Accelarating;
    }
}
