/*
 * Turns pointer input on a UI panel into a movement direction for PlayerController, drawing a
 * swiper base, a handle and an optional arrow to match. Update hands control to UpdateInput on
 * every held or release frame; UpdateInput keeps the drag origin in screen pixels, limits its
 * distance to a radius taken from the active Params, and feeds the offset to the player,
 * UpdateArrow and UpdateSwiper. The active Params are picked by index from
 * GameSettings.SwiperType, and the hand setting mirrors the swiper's resting position
 * horizontally. UpdateSetting, ResetState and ResetSwiperAnchor return the swiper to that resting
 * anchor whenever settings change or input ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

public class SwipeController : UIPointerBehaviour
{
    [Serializable]
    public class Params
    {
        /// <summary>
        /// When true the drag origin stays put and the handle is clamped; when false the origin is
        /// pulled along behind the finger.
        /// </summary>
        public bool m_FixPosition;
        public bool m_ShowArrow;
        public Vector2 m_DefaultSwiperOffset;
        /// <summary>
        /// This and m_InitRadius are fractions of the larger screen dimension, not pixels.
        /// </summary>
        public float m_RadiusLimit = 0.1f;
        public float m_InitRadius = 0.05f;
        public float m_ArrowSensitivity = 0.07f;
        public float m_ArrowMinFactor = 1.0f;
        public float m_TweenSwiperDuration = 0.3f;
        public float m_TweenArrowDuration = 0.1f;
        public bool m_HideSwiperOnUp = true;
        public bool m_ShowSwiper = true;
    }

    public GameObject m_Container;

    // Arrow
    public RectTransform m_Arrow;

    // Swiper
    public RectTransform m_Swiper;
    public RectTransform m_SwiperHandle;

    public int m_CurrentConfigIndex;

    public List<Params> m_Configs;

    private Animator m_ArrowAnimator;
    private CanvasGroup m_SwiperCanvasGroup;

    private RectTransform m_Parent;

    private enum State { None, Moving }
    private State m_State;

    // saved
    private Vector2 m_SavedStartPos;
    /// <summary>
    /// Parent rect captured on each input frame; UpdateArrow and UpdateSwiper scale screen
    /// fractions into it.
    /// </summary>
    private Rect m_SavedSize;

    // current
    private Vector2 m_CurrentSwiperOffset;
    /// <summary>
    /// m_Arrow must carry an Animator and m_Swiper a CanvasGroup.
    /// </summary>
    private void Awake()
    {
        m_ArrowAnimator = m_Arrow.GetComponent<Animator>();
        m_SwiperCanvasGroup = m_Swiper.GetComponent<CanvasGroup>();

        m_Parent = GetComponent<RectTransform>();
    }

    private void Start()
    {
        ResetState();
        UpdateSetting();

        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnSwiperChanged += UpdateSetting;
            GameSettings.Inst.OnHandStatusChanged += UpdateSetting;
        }
    }

    private void OnDestroy()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnSwiperChanged -= UpdateSetting;
            GameSettings.Inst.OnHandStatusChanged -= UpdateSetting;
        }
    }

    private void UpdateInput()
    {
        // m_InputPos, m_IsDown, m_IsDowning and m_IsUp are inherited from UIPointerBehaviour.
        Params param = m_Configs[m_CurrentConfigIndex];

        Vector2 curPos = m_InputPos;
        Vector2 curOffset = Vector2.zero;
        // Example: on a 1920x1080 screen radii scale by 1920.
        int curLimit = Mathf.Max(Screen.width, Screen.height);

        m_SavedSize = m_Parent.rect;
        switch (m_State)
        {
            // First frame of a press: the origin is placed behind the touch along the player's
            // current direction, so the heading does not jump. Example: InitRadius 0.05 gives 96
            // px; direction right and touch (500,300) put the origin at (404,300), offset (96,0).
            case State.None:
                m_State = State.Moving;
                Vector2 dirP = PlayerController.Inst.GetTargetDirection();
                float angP = Mathf.Atan2(dirP.y, dirP.x);
                m_SavedStartPos.x = curPos.x - param.m_InitRadius * curLimit * Mathf.Cos(angP);
                m_SavedStartPos.y = curPos.y - param.m_InitRadius * curLimit * Mathf.Sin(angP);
                curOffset = curPos - m_SavedStartPos;
                break;

            case State.Moving:
                float curRadius = param.m_RadiusLimit * curLimit;
                curOffset = curPos - m_SavedStartPos;
                // Example: RadiusLimit 0.1 gives 192 px; origin (404,300), touch (700,300), offset
                // 296. Fixed mode clamps the offset to (192,0); follow mode moves the origin to
                // (508,300).
                if (param.m_FixPosition)
                {
                    if (curOffset.magnitude > curRadius)
                    {
                        float toTarget = Mathf.Atan2(curOffset.y, curOffset.x);
                        curOffset.x = curRadius * Mathf.Cos(toTarget);
                        curOffset.y = curRadius * Mathf.Sin(toTarget);
                    }
                }
                else
                {
                    if (curOffset.magnitude > curRadius)
                    {
                        float toTarget = Mathf.Atan2(curOffset.y, curOffset.x);
                        m_SavedStartPos.x = curPos.x - curRadius * Mathf.Cos(toTarget);
                        m_SavedStartPos.y = curPos.y - curRadius * Mathf.Sin(toTarget);
                        curOffset = curPos - m_SavedStartPos;
                    }
                }
                break;
        }

        PlayerController.Inst.SetTargetDirection(curOffset.normalized, m_IsUp);
        UpdateArrow(curOffset, m_IsUp);
        UpdateSwiper(m_SavedStartPos, curOffset);

        // On the press frame any running fade-out is cancelled and the swiper made fully visible
        // again.
        if (m_IsDown && param.m_HideSwiperOnUp)
        {
            m_Swiper.gameObject.SetActive(true);
            m_SwiperCanvasGroup.DOKill();
            m_SwiperCanvasGroup.alpha = 1.0f;
        }

        // Release: the direction above was already sent with the up flag, then the swiper fades
        // and deactivates and the state returns to None for the next press.
        if (m_IsUp)
        {
            if (param.m_HideSwiperOnUp)
            {
                m_SwiperCanvasGroup.DOFade(0.0f, param.m_TweenSwiperDuration).OnComplete(() => { m_Swiper.gameObject.SetActive(false); });
            }
            ResetState();
        }
    }

    private void Update()
    {
        // Guards every m_Configs index used below against a SwiperType with no matching entry.
        if (m_Configs.Count <= m_CurrentConfigIndex)
            return;

        if (PlayerController.Inst == null || GameRuntimeMP.WitnessMode)
        {
            if (m_Container.activeSelf)
            {
                m_Container.SetActive(false);
            }
        }
        else
        {
            // Re-showing the container resets state and anchor so a drag from before hiding is not
            // resumed.
            if (!m_Container.activeSelf)
            {
                ResetState();
                ResetSwiperAnchor();
                m_Arrow.gameObject.SetActive(false);
                m_Container.SetActive(true);
            }
            if (m_IsDowning || m_IsUp)
            {
                UpdateInput();
            }
        }
    }

    private void UpdateArrow(Vector2 curOffset, bool toUp)
    {
        Params param = m_Configs[m_CurrentConfigIndex]; 
        if (param.m_ShowArrow)
        {
            if (!m_Arrow.gameObject.activeSelf)
            {
                m_Arrow.gameObject.SetActive(true);
            }

            Vector2 source = new Vector2(Screen.width, Screen.height);
            // The pixel offset becomes a screen fraction, is scaled into the parent rect and by
            // m_ArrowSensitivity, then lengthened to at least the head's view radius times
            // m_ArrowMinFactor times 100.
            Vector2 relativeOffset = MathUtility.Div(curOffset, source);
            Vector2 arrowOffset = MathUtility.Mul(m_SavedSize.size, relativeOffset) * param.m_ArrowSensitivity;
            arrowOffset = MathUtility.ClampMagnitudeMin(arrowOffset, param.m_ArrowMinFactor * HeadNormalizedRadiusInView() * 100.0f);

            // Snaps on the press frame or when tweening is disabled; otherwise tweens toward the
            // target.
            if (m_IsDown || param.m_TweenArrowDuration <= 0.0f)
            {
                m_Arrow.anchoredPosition = (m_SavedSize.size * 0.5f) + arrowOffset;
            }
            else
            {
                m_Arrow.DOKill();
                m_Arrow.DOAnchorPos((m_SavedSize.size * 0.5f) + arrowOffset, param.m_TweenArrowDuration);
            }
            // Rotation uses the arrow's current position, which during a tween is the point
            // reached so far rather than the new target.
            m_Arrow.localRotation = Quaternion.FromToRotation(Vector3.right, (m_Arrow.anchoredPosition - m_SavedSize.size * 0.5f).normalized);

            if (toUp)
            {
                m_ArrowAnimator.SetTrigger("Up");
            }
        }
        else
        {
            if (m_Arrow.gameObject.activeSelf)
            {
                m_Arrow.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateSwiper(Vector2 startPos, Vector2 curOffset)
    {
        Params param = m_Configs[m_CurrentConfigIndex];
        if (param.m_ShowSwiper)
        {
            if (!m_Swiper.gameObject.activeSelf)
            {
                m_Swiper.gameObject.SetActive(true);
            }

            // Both origin and handle offset go from screen pixels to parent rect units. Example:
            // screen width 1920, rect width 960, origin x 404 gives 202.
            Vector2 source = new Vector2(Screen.width, Screen.height);
            Vector2 rSwiperAnchorPos = MathUtility.Div(startPos, source);
            Vector2 rSwiperOffset = MathUtility.Div(curOffset, source);

            m_Swiper.anchoredPosition = MathUtility.Mul(m_SavedSize.size, rSwiperAnchorPos);
            m_SwiperHandle.anchoredPosition = MathUtility.Mul(m_SavedSize.size, rSwiperOffset);
        }
        else
        {
            if (m_Swiper.gameObject.activeSelf)
            {
                m_Swiper.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Half the mesh scale over the orthographic view width in world units, a fraction of the view
    /// width; 0 without a player or main camera, which disables the arrow's minimum length.
    /// </summary>
    private float HeadNormalizedRadiusInView()
    {
        if(PlayerController.Inst != null && Camera.main != null)
        {
            float viewWidth = Camera.main.aspect * Camera.main.orthographicSize * 2.0f;
            return PlayerController.Inst.Body.MeshScale * 0.5f / viewWidth;
        }
        return 0.0f;
    }

    private void ResetState()
    {
        if (m_Configs.Count <= m_CurrentConfigIndex)
            return;
        Params param = m_Configs[m_CurrentConfigIndex];

        m_State = State.None;
        // With m_HideSwiperOnUp false the swiper stays visible and snaps back to its resting
        // anchor.
        if (!param.m_HideSwiperOnUp)
        {
            ResetSwiperAnchor();
        }
    }

    private void UpdateSetting()
    {
        if (GameSettings.Inst == null)
            return;

        // Settings events can fire outside play mode; nothing is changed then.
        if (!Application.isPlaying)
            return;
        
        m_CurrentConfigIndex = (int)GameSettings.Inst.SwiperType;

        // exception check
        if (m_Configs.Count <= m_CurrentConfigIndex)
            return;

        Params param = m_Configs[m_CurrentConfigIndex];
        // When HandStatus is true the default X is mirrored across the parent width. Example:
        // width 1280 and default X 200 give 1080.
        if (GameSettings.Inst != null&&GameSettings.Inst.HandStatus)
        {
            m_CurrentSwiperOffset = new Vector2(m_Parent.rect.size.x - param.m_DefaultSwiperOffset.x, param.m_DefaultSwiperOffset.y);
        }
        else
        {
            m_CurrentSwiperOffset = param.m_DefaultSwiperOffset;
        }

        // A drag in progress is abandoned so the next input starts fresh from the new anchor.
        m_State = State.None;
        ResetSwiperAnchor();
    }

    private void ResetSwiperAnchor()
    {
        if (GameSettings.Inst == null)
            return;
        // Re-reads the index itself because it also runs from Update and ResetState, not only
        // after UpdateSetting.
        m_CurrentConfigIndex = (int)GameSettings.Inst.SwiperType;

        // exception check
        if (m_Configs.Count <= m_CurrentConfigIndex)
            return;

        Params param = m_Configs[m_CurrentConfigIndex];
        m_Swiper.gameObject.SetActive(param.m_ShowSwiper);

        m_SwiperHandle.anchoredPosition = Vector2.zero;
        // m_CurrentSwiperOffset is computed only in UpdateSetting, so it keeps the last value set
        // there.
        m_Swiper.anchoredPosition = m_CurrentSwiperOffset;
        m_SwiperCanvasGroup.alpha = 1.0f;
    }
}
