/*
 * Abstract base for match scenes: it keeps the camera on the local player's head, zooms it
 * according to the snake's size and tracks game over through the OnGameEnd event, while subclasses
 * supply the snake, bean and border queries.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 游戏场景
/// </summary>
public abstract class InGameScene : GameNetBehaviour
{
    /// <summary>
    /// 相机
    /// </summary>
    public Camera m_Camera;

    /// <summary>
    /// 线宽度对应视窗
    /// </summary>
    public AnimationCurve m_WidthToView;

    /// <summary>
    /// 相机对焦动画时长
    /// </summary>
    public float m_CameraViewAnimDuration = 1;

    /// <summary>
    /// 碰撞阀
    /// </summary>
    public float m_CollisionThreshold = 0.9f;

    /// <summary>
    /// 游戏结束
    /// </summary>
    protected bool m_GameOver;

    /// <summary>
    /// 游戏结束事件
    /// </summary>
    public UnityEngine.Events.UnityEvent OnGameEnd;

    /// <summary>
    /// 正交大小
    /// </summary>
    float orthoSize;

    /// <summary>
    /// 单例
    /// </summary>
    public static InGameScene Inst;

    protected void Awake()
    {
        Inst = this;
        // Invoking OnGameEnd sets m_GameOver through this listener, and the GameOver property then
        // reports it.
        OnGameEnd.AddListener(InvokeGameOver);
        base.Awake();
    }

    protected void LateUpdate()
    {
        if (PlayerController.Inst != null)
        {
            m_Camera.transform.position = PlayerController.Inst.Body.m_Head.position;

            // The curve maps the body's mesh scale to a view size, so the view changes as the
            // snake's scale changes.
            float view = m_WidthToView.Evaluate(PlayerController.Inst.Body.MeshScale);

            if (Screen.width > Screen.height)
            {
                SetOrthoSize(view);
            }
            else
            {
                // In portrait the size is divided by the aspect ratio, so the horizontal extent
                // matches landscape: a view of 10 on 1080×1920 (aspect 0.5625) gives about 17.8.
                float aspect = (float)Screen.width / Screen.height;

                SetOrthoSize(view / aspect);
            }
        }
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    void InvokeGameOver()
    {
        m_GameOver = true;
    }

    void SetOrthoSize(float size)
    {
        // The tween restarts only when the target moves by more than 0.01, not every frame;
        // orthoSize holds the last target rather than the camera's current size.
        if (Mathf.Abs(size - orthoSize) > 0.01f)
        {
            m_Camera.DOOrthoSize(size, m_CameraViewAnimDuration);

            orthoSize = size;
        }
    }

    List<Slither> cacheSlithers = new List<Slither>();

    /// <summary>
    /// Copies the items into one reused list so a List&lt;T&gt; can be passed on as a
    /// List&lt;Slither&gt;; the next call overwrites the result, so callers must not keep it.
    /// </summary>
    protected List<Slither> UpdateCacheSlithers<T>(List<T> slithers) where T : Slither
    {
        cacheSlithers.Clear();

        for (int i = 0; i < slithers.Count; i++)
        {
            cacheSlithers.Add(slithers[i]);
        }
        return cacheSlithers;
    }

    public virtual void BackToLobby()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby");
    }

    /// <summary>
    /// 本地玩家ID
    /// </summary>
    public abstract uint NativeLocalPlayerID { get; }

    /// <summary>
    /// 游戏是否结束
    /// </summary>
    public bool GameOver { get { return m_GameOver; } }

    /// <summary>
    /// 蛇列表
    /// </summary>
    public abstract List<Slither> Slithers { get; }

    public abstract Slither FindSlither(uint sid);

    public abstract Slither FindSlither(string name);

    public abstract void DestroyAllBean();

    public abstract void DestroyAllSlithers();

    public abstract bool OverlapBorder(SlitherBody body, float extend = 0);

    public abstract uint OverlapAnyOtherSlitherBody(SlitherBody part, float extend = 0);

    /// <summary>
    /// 场地半径
    /// </summary>
    public abstract float RadiusLimit { get; }

    /// <summary>
    /// 剩余时间
    /// </summary>
    public abstract float RemainingTime { get; }
}
