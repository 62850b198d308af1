/*
 * Renders a snake from server-sent head data and body points using three point sets: the raw
 * server array, a spline-resampled target (m_RenderBody) and the displayed points (m_SampleBody),
 * which ease toward that target each frame. SetHead and SetBody deliver server data and mark it
 * dirty. While the body is in view, Update resamples dirty data. It then grows or trims the
 * displayed points, can advance them locally along a smoothed speed, blends them toward the target
 * and puts the head on the first point. Meshes come from the virtual UpdateMeshes. Out of view,
 * the renderers are hidden and only the head transform follows the server. InView stays false
 * until SetBody has supplied at least two points.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlitherBody : MonoBehaviour {

    // Public

    public Transform m_Head;
    public GameObject m_EatEffectPrefab;
    public GameObject m_BodyObject;
    public GameObject m_GlowObject;
    public int m_SkinID = 0;
    public bool m_LocalSimulation = false;
    public float m_LinearInterpolation = 1f;
    public float m_AngularInterpolation = 1f;
    public float m_TailInterpolation = 2f;
    public float m_DensityInterval = 0.25f;
    public float m_ShadowWidth = 0.5f;
    public float m_GlowWidth = 1f;
    public float m_ShadowOpacity = 1f;
    public float m_Opacity = 1f;
    public float m_GlowOpacity = 0f;
    public float m_DieDestroyDelay = 1f;
    public Vector3 m_LightParams = new Vector3(1.0f, 0.2f, -1.68f);
    public Vector4 m_GlowParams = new Vector4(3, 0.5f, 0.5f, 0.5f);

    // Private

    Vector2[] m_ServerBody;
    /// <summary>
    /// Speed last given through SetSpeed. m_Speed is the smoothed value that LocalSimulate turns
    /// toward it, unless m_AngularInterpolation is zero.
    /// </summary>
    Vector2 m_ServerSpeed;
    Vector2 m_Speed;
    /// <summary>
    /// m_SampleBody holds the points actually drawn and returned by RenderPoints. They ease toward
    /// m_RenderBody, which SampleCurve rebuilds from server data.
    /// </summary>
    List<Vector2> m_SampleBody = new List<Vector2>();
    List<Vector2> m_RenderBody = new List<Vector2>();
    /// <summary>
    /// Set by SetHead. It drives head scale, point spacing (m_Scale * m_DensityInterval) and bounds
    /// padding.
    /// </summary>
    float m_Scale;
    float m_SpeedFactor;
    MeshRenderer m_BodyRenderer;
    MeshRenderer m_GlowRenderer;
    Mesh m_BodyMesh;
    Mesh m_GlowMesh;
    Animator m_Animator;
    /// <summary>
    /// Set by SetHead and SetBody and cleared after resampling, so unchanged data is not refitted
    /// every frame.
    /// </summary>
    bool m_Dirty = false;
    /// <summary>
    /// False while out of view, so the first visible frame snaps to server data instead of easing
    /// from stale positions.
    /// </summary>
    bool m_EnteredView = false;
    bool m_Dying = false;
    bool m_Accelarating = false;
    GameObject m_EatEffect;
    Bounds m_Bounds;
    bool m_ForceRender = false;

    // Unity

    protected void Awake() {
        m_Animator = GetComponent<Animator>();
        m_BodyRenderer = m_BodyObject.GetComponent<MeshRenderer>();
        m_GlowRenderer = m_GlowObject.GetComponent<MeshRenderer>();

        // Each snake owns its body and glow Mesh objects; OnDestroy destroys them.
        m_BodyMesh = new Mesh();
        m_BodyMesh.name = name;
        m_BodyObject.GetComponent<MeshFilter>().mesh = m_BodyMesh;

        m_GlowMesh = new Mesh();
        m_GlowMesh.name = name;
        m_GlowObject.GetComponent<MeshFilter>().mesh = m_GlowMesh;

        m_Head.gameObject.SetActive(false);
    }

    protected void OnDestroy() {
        // The runtime meshes go with the snake.
        Destroy(m_BodyMesh);
        Destroy(m_GlowMesh);
    }

    protected void Update() {
        m_Animator.SetBool("Accelarate", m_Accelarating);

        // The first visible frame goes through OnEnterView. Later frames resample only when data
        // is dirty.
        if (InView()) {
            if (!m_EnteredView) {
                OnEnterView();
            }
            else {
                SyncBody();
            }
            // While dying, points stop moving, but meshes and bounds are still rebuilt each frame.
            if (!m_Dying) {
                // Must run before LinearInterpolation, which indexes m_SampleBody at every
                // m_RenderBody index and so needs it at least that long.
                UpdatePointCount();
                LocalSimulate();
                LinearInterpolation();
                UpdateTransform();
            }
            UpdateMeshes(m_BodyMesh, m_GlowMesh);
            UpdateBounds(true);
            m_EnteredView = true;
            m_BodyRenderer.enabled = true;
            m_GlowRenderer.enabled = true;
            m_Head.gameObject.SetActive(true);
        }
        else {
            // Out of view, the smoothed speed snaps to the server speed, so the next visible frame
            // starts without turn lag.
            m_Speed = m_ServerSpeed;
            m_EnteredView = false;
            m_BodyRenderer.enabled = false;
            m_GlowRenderer.enabled = false;
            m_Head.gameObject.SetActive(false);
            UpdateBounds(false);

            // move to the head of slither
            if (m_ServerBody != null && m_ServerBody.Length > 0) {
                m_Head.position = m_ServerBody[0];
                m_Head.rotation = GetRotation(m_ServerSpeed);
            }
        }
    }

    public void OnDevoured(BeanManager.Bean bean) {
        // Only one effect instance exists while m_EatEffect is alive. It sits one unit above the
        // head as its child.
        if (m_EatEffect == null && m_EatEffectPrefab != null) {
            m_EatEffect = Object.Instantiate(m_EatEffectPrefab) as GameObject;
            m_EatEffect.transform.SetParent(m_Head, false);
            m_EatEffect.transform.localPosition = new Vector3(0f, 1f, 0f);
        }
    }

    // Interface

    public void SetHead(float scale, float width, Vector2 pos, Vector2 speed, int skinId, bool accelarating) {
        // On the first call before any body exists, the head is placed, the speed is taken as is,
        // the object is hidden until SetBody activates it, and the head sprite is loaded.
        if (m_ServerBody == null) {
            m_Head.position = pos;
            m_Speed = speed;
            gameObject.SetActive(false); // Hide it until enter view
            SetHeadSprite(skinId);
        }
        else {
            m_ServerBody[0] = pos;
        }
        SetSpeed(speed);
        m_Scale = scale;
        m_SpeedFactor = width;
        m_SkinID = skinId;
        m_Accelarating = accelarating;
        m_Dirty = true;
    }

    public void SetBody(Vector2[] body) {
        // The first body snaps the head to its first point, faces it along the server speed and
        // reactivates the object that SetHead hid. body must have at least one element.
        if (m_ServerBody == null) {
            m_Head.position = body[0];
            m_Head.rotation = GetRotation(m_ServerSpeed);
            gameObject.SetActive(true);
        }
        m_ServerBody = body;
        m_Dirty = true;
    }

    public void Die() {
        // Repeated calls do nothing. m_Dying is always set, but the animator trigger fires only
        // while the object is active.
        if (m_Dying == false) {
            m_Dying = true;
            if (gameObject.activeSelf) {
                m_Animator.SetTrigger("Die");
            }
        }
    }

    /// <summary>
    /// The sprite is left unchanged when the renderer, the skin or its path is missing. Inactive
    /// children are searched too.
    /// </summary>
    void SetHeadSprite(int skinId) {
        SpriteRenderer renderer = m_Head.GetComponentInChildren<SpriteRenderer>(true);
        SkinInfo skin = LocalResources.SkinTable.Find(skinId);
        if (renderer != null && skin != null && !string.IsNullOrEmpty(skin.HeadSpritePath)) {
            renderer.sprite = DynamicResources.Load<Sprite>(skin.HeadSpritePath);
        }
    }

    /// <summary>
    /// InView has already required at least two server points, so element 0 exists. The displayed
    /// points become an exact copy of the new target.
    /// </summary>
    void OnEnterView() {
        // Head
        m_Speed = m_ServerSpeed;
        m_Head.position = m_ServerBody[0];
        m_Head.rotation = GetRotation(m_ServerSpeed);

        // Body
        SampleCurve(m_RenderBody, m_ServerBody, m_Scale, m_SpeedFactor);
        m_SampleBody.Clear();
        m_SampleBody.AddRange(m_RenderBody);

        m_Dirty = false;
    }

    void SyncBody() {
        if (!m_Dirty) {
            return;
        }

        SampleCurve(m_RenderBody, m_ServerBody, m_Scale, m_SpeedFactor);

        m_Dirty = false;
    }

    // Fit the curve, fill coords into result
    void SampleCurve(List<Vector2> result, Vector2[] coords, float scale, float speedFactor) {
        result.Clear();
        // With an interval below 0.01, the server points are used as they are, without any
        // fitting.
        if (m_DensityInterval < 0.01f) {
            result.AddRange(coords);
            return;
        }
        Vector2 lastCoord = coords[0];
        int count = coords.Length;
        float[] coordX = CubicSpline.FloatArrayCache.Acquire(count);
        float[] coordY = CubicSpline.FloatArrayCache.Acquire(count);
        for (int i = 0; i < count; i++) {
            coordX[i] = coords[i].x;
            coordY[i] = coords[i].y;
            // The duplicate check starts at the third point. The first repeat within 0.001 units
            // truncates the fit there. For example, with A,B,C,C,D, i=3 gives count 3 and only
            // A,B,C are fitted.
            if (i > 1) {
                // ignore the same points
                if ((lastCoord - coords[i]).sqrMagnitude < 0.000001f) {
                    count = i;
                    break;
                }
            }
            lastCoord = coords[i];
        }
        float[] x, y;
        // Sample spacing in world units. For example, scale 2 and interval 0.25 give 0.5.
        float dt = scale * m_DensityInterval;
        int num;
        // count is passed separately so a truncated tail is left out. All four cache arrays go
        // back to the cache after copying.
        CubicSpline.CubicSpline.FitParametricDt(count, coordX, coordY, dt, speedFactor, out num, out x, out y);
        for (int i = 0; i < num; i++) {
            result.Add(new Vector2(x[i], y[i]));
        }
        CubicSpline.FloatArrayCache.Release(x);
        CubicSpline.FloatArrayCache.Release(y);
        CubicSpline.FloatArrayCache.Release(coordX);
        CubicSpline.FloatArrayCache.Release(coordY);
    }

    // increase m_SampleBody's length to be equal to m_RenderBody's length
    void UpdatePointCount() {
        // New points copy the current last point, so growth starts at the tail and
        // LinearInterpolation then spreads the points out. m_SampleBody must be non-empty.
        while (m_SampleBody.Count < m_RenderBody.Count) {
            m_SampleBody.Add(m_SampleBody[m_SampleBody.Count - 1]);
        }
        if (m_TailInterpolation == 0f) {
            while (m_SampleBody.Count > m_RenderBody.Count) {
                m_SampleBody.RemoveAt(m_SampleBody.Count - 1);
            }
        }
        // last point moves close to the previous point
        else {
            // Only the last surplus point slides toward its neighbour and is removed within 0.01
            // units, so the tail retracts one point at a time. For example, speed 4, tail 2 and dt
            // 0.02 give 0.08 per frame.
            float delta = Time.deltaTime * m_TailInterpolation * m_Speed.magnitude * 0.5f;
            if (m_SampleBody.Count > m_RenderBody.Count) {
                int last = m_SampleBody.Count - 1;
                m_SampleBody[last] = Vector2.MoveTowards(m_SampleBody[last], m_SampleBody[last - 1], delta);
                if ((m_SampleBody[last - 1] - m_SampleBody[last]).magnitude < 0.01f) {
                    m_SampleBody.RemoveAt(last);
                }
            }
        }
    }

    // advance the slither's body along current speed
    void LocalSimulate() {
        // normalize m_Speed towards m_ServerSpeed
        if (m_AngularInterpolation > 0f) {
            // The turn rate falls as speed rises. The slerp fraction is dt * 2.2 / |speed| *
            // m_AngularInterpolation. For example, speed 4, dt 0.02 and interpolation 1 give about
            // 0.011.
            float angularSpeed = 2.2f / m_Speed.magnitude;
            m_Speed = Vector3.Slerp(m_Speed, m_ServerSpeed, Time.deltaTime * angularSpeed * m_AngularInterpolation);
        }

        // move slither along current speed
        if (m_LocalSimulation) {
            Vector2 deltaTimeSpeed = Time.deltaTime * m_Speed;

            // Zigzag while moving, we need to uniform them
            float pointDistance = Mathf.Max(m_Scale * m_DensityInterval, 0.001f);
            float totalStep = deltaTimeSpeed.magnitude / pointDistance;
            int segments = Mathf.CeilToInt(totalStep);
            for (int i = 0; i < segments; i++) {
                float factor = Mathf.Min(totalStep - i, 1f);
                UpdateBodyPoints(factor);
                m_SampleBody[0] += (deltaTimeSpeed * factor / totalStep);
            }
        }
    }

    // each point moves towards the point before it
    void UpdateBodyPoints(float factor) {
        // Runs from tail to head so each point reads its predecessor before that predecessor
        // moves. A factor of 1 shifts the whole body by one slot.
        for (int i = m_SampleBody.Count - 1; i >= 1; i--) {
            Vector2 currentPos = m_SampleBody[i];
            Vector2 previousPos = m_SampleBody[i - 1];
            Vector2 direction = previousPos - currentPos;
            currentPos += direction * factor;
            m_SampleBody[i] = currentPos;
        }
    }

    // Global interpolation
    void LinearInterpolation() {
        // With local simulation off and a rate of zero, the display copies the target exactly,
        // dropping any surplus tail.
        if (m_LocalSimulation == false && m_LinearInterpolation == 0f) {
            m_SampleBody.Clear();
            m_SampleBody.AddRange(m_RenderBody);
        }
        else {
            float deltaTime = Time.deltaTime;
            for (int i = 0; i < m_RenderBody.Count; i++) {
                Vector2 currentPos = m_SampleBody[i];
                Vector2 targetPos = m_RenderBody[i];
                Vector2 direction = targetPos - currentPos;
                // Exponential easing. For example, a rate of 1 at 60 fps closes about 1.7% of the
                // remaining gap per frame. Surplus points beyond the target count are not touched
                // here.
                float factor = Mathf.Min(deltaTime * m_LinearInterpolation, 1.0f);
                currentPos += direction * factor;
                m_SampleBody[i] = currentPos;
            }
        }
    }

    void SetSpeed(Vector2 speed) {
        m_ServerSpeed = speed;

        // set immediately
        if (m_AngularInterpolation == 0f) {
            m_Speed = speed;
        }
    }

    void UpdateTransform() {
        // The head faces from the second point to the first, which needs at least two displayed
        // points.
        m_Head.rotation = GetRotation(m_SampleBody[0] - m_SampleBody[1]);
        m_Head.position = m_SampleBody[0];
        m_Head.localScale = Vector3.one * m_Scale;
    }

    void UpdateBounds(bool fromRenderBody) {
        AABB2D bounds = new AABB2D();
        bounds.Clear();
        // true takes the displayed m_SampleBody points. Otherwise the server points are used.
        // Either box is padded by m_Scale.
        if (fromRenderBody) {
            for (int i = 0; i < m_SampleBody.Count; i++) {
                bounds.Encapsulate(m_SampleBody[i]);
            }
        }
        else if (m_ServerBody != null) {
            for (int i = 0; i < m_ServerBody.Length; i++) {
                bounds.Encapsulate(m_ServerBody[i]);
            }
        }
        bounds.Enlarge(m_Scale);
        m_Bounds = bounds;
    }

    bool InView() {
        // Missing data or camera hides the snake even when ForceRender is set.
        if (m_ServerBody == null || m_ServerBody.Length < 2 || Camera.main == null) {
            return false;
        }
        if (m_ForceRender) {
            return true;
        }

        // Only render at scaleframe
        if (!Camera.main.orthographic || Camera.main.transform.forward.z < 0.999f) {
            return false;
        }

        // Padded by 1 + m_Scale so a snake just past the edge still counts. One server point
        // inside is enough.
        AABB aabb = PlayerCamera.Inst.m_ViewportBounds;
        aabb.Enlarge(1f + m_Scale);
        for (int i = 0; i < m_ServerBody.Length; i++) {
            if (aabb.Contains(m_ServerBody[i]))
                return true;
        }
        return false;
    }

    public void ForceUpdateMesh() {
        // Rebuilds the sprite and meshes from the current points outside Update, for example after
        // a skin change.
        SetHeadSprite(m_SkinID);
        UpdateMeshes(m_BodyMesh, m_GlowMesh);
    }

    Quaternion GetRotation(Vector2 direction) {
        // acos(dir.y) is the unsigned angle from +y, and it is negated when x > 0. For example,
        // dir (1,0) gives -90°, which turns local up to +x.
        Vector2 dir = direction.normalized;
        float up_dot = dir.y;
        float sign = dir.x > 0f ? -1f : 1f;
        float angle = Mathf.Acos(up_dot) * sign;
        return Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Update calls this every visible frame. The base version builds nothing.
    /// </summary>
    protected virtual void UpdateMeshes(Mesh bodyMesh, Mesh glowMesh) {
    }

    // Property

    public List<Vector2> RenderPoints { get { return m_SampleBody; } }
    public Vector2[] ServerPoints { get { return m_ServerBody; } }
    public Vector2 ServerSpeed {
        // Returns the smoothed m_Speed, not the last server speed. The setter goes through
        // SetSpeed.
        get { return m_Speed; }
        set { SetSpeed(value); } // Force set
    }
    public bool Accelarating {
        get { return m_Accelarating; }
        set { m_Accelarating = value; }
    }
    public float MeshScale { get { return m_Scale; } }
    public float SpeedFactor { get { return m_SpeedFactor; } }
    public bool Dying { get { return m_Dying; } }
    public bool ForceRender {
        get { return m_ForceRender; }
        set { m_ForceRender = value; }
    }
    public Bounds BoundingBox { get { return m_Bounds; } }

    // API

    public Vector3 GetDevouredCenter() {
        // A point on the head's up axis at distance r * offset.x + offset.y. For example, scale 2
        // and offset (1, 0.2) give 1.2 units.
        if (BeanManager.Inst == null) {
            return m_Head.position;
        }
        else {
            // Define on the head, up towards to the body
            float r = m_Scale * 0.5f;
            Vector2 offset = BeanManager.Inst.m_DevouredCenterOffset;
            return m_Head.position + m_Head.up * (r * offset.x + offset.y);
        }
    }

    // Debug

    void OnDrawGizmosSelected() {
        if (Application.isPlaying) {
            // Draws the server points as spheres with radius of half the scale, a yellow cross at
            // the devour centre, and the bounds box.
            for (int i = 0; i < m_ServerBody.Length; i++) {
                Gizmos.DrawWireSphere(m_ServerBody[i], m_Scale * 0.5f);
            }
            Gizmos.color = Color.yellow;
            Vector3 center = GetDevouredCenter();
            Vector3 right = m_Head.right;
            Vector3 up = m_Head.up;
            Gizmos.DrawLine(center - right * 0.2f, center + right * 0.2f);
            Gizmos.DrawLine(center - up * 0.2f, center + up * 0.2f);
            Gizmos.DrawWireCube(m_Bounds.center, m_Bounds.size);
        }
    }
}
