/*
 * Shows a death panel when PlayerController.OnPlayerDead fires. It fades the panel in and fills in
 * the player's length and kills. The respawn button then counts down and clicks itself once when
 * the count reaches zero. A click sends CmdReSpawn when logged in to a game server and sends a
 * PlayMaker event to the scene. LateUpdate hides the panel while the player is alive or the game
 * is over. OnRpcKiller sets the tip naming what killed the player.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameReSpawnUI : GameNetBehaviour
{
    public GameObject m_Container;
    public float m_CountDownTime = 3f;
    public float m_ShowDelayTime = 2f;
    public float m_ShowDuration = 0.5f;

    private float m_ShowStartTime;

    public Text m_Length;
    public Text m_Kill;

    public Text m_KillerTips;
    public Button m_ReSpawnButton;
    public GameObject m_WitnessMode;

    public string m_ReSpawnFormat;
    public string m_FsmReSpawnEventName = "PLAYER RESPAWN";
    private Text buttonText;

    private bool reSpawned;
    private CanvasGroup reSpawnCanvasGroup;

    void Start()
    {
        m_ReSpawnButton.onClick.AddListener(OnReSpawnClicked);
        reSpawnCanvasGroup = m_Container.GetComponent<CanvasGroup>();
        // Subscribed here and removed in OnDestroy, so a destroyed panel is not shown through the
        // static event.
        PlayerController.OnPlayerDead += Show;
    }

    void OnDestroy()
    {
        PlayerController.OnPlayerDead -= Show;
    }

    void LateUpdate()
    {
        // The panel is forced hidden every frame while a live player exists or the game is over,
        // which also stops the countdown.
        if ((PlayerController.Inst != null && !PlayerController.Inst.Body.Dying) || InGameScene.Inst.GameOver)
        {
            m_Container.SetActive(false);
        }

        if (m_ReSpawnButton.gameObject.activeSelf && m_Container.activeSelf)
        {
            // The countdown includes the fade delay. Example: countdown 3, delay 2, shown at 10 s
            // and now 12.5 s give 5 - 2.5 = 2.5, clamped at 0.
            float remain = Mathf.Max(m_CountDownTime + m_ShowDelayTime - (Time.time - m_ShowStartTime), 0f);
            buttonText.text = string.Format(m_ReSpawnFormat, remain);
            // reSpawned limits the automatic click to once per Show.
            if (!reSpawned && remain == 0)
            {
                m_ReSpawnButton.onClick.Invoke();
                reSpawned = true;
            }
        }
    }

    void Show()
    {
        m_Container.SetActive(true);
        reSpawnCanvasGroup.alpha = 0f;
        // On a black screen the screen is faded back and the panel fades in at once; otherwise the
        // panel waits m_ShowDelayTime before fading in.
        if (InGameUI.Inst.IsBlack())
        {
            InGameUI.Inst.FadeScreen();
            reSpawnCanvasGroup.DOFade(1f, m_ShowDuration);
        }
        else
        {
            reSpawnCanvasGroup.DOFade(1f, m_ShowDuration).SetDelay(m_ShowDelayTime);
        }
        
        if (PlayerController.Inst!=null)
        {
            m_Length.text = Mathf.FloorToInt(PlayerController.Inst.Snake.Length).ToString();
            m_Kill.text = PlayerController.Inst.Snake.TotalKill.ToString();
        }
        m_WitnessMode.SetActive(GameRuntimeMP.WitnessMode);
        // The button is shown only when the witness-mode marker set just above is inactive.
        m_ReSpawnButton.gameObject.SetActive(!m_WitnessMode.activeSelf);
        // buttonText is fetched here, before LateUpdate first formats the countdown into it.
        buttonText = m_ReSpawnButton.GetComponentInChildren<Text>();
        m_ShowStartTime = Time.time;
        reSpawned = false;
    }

    void OnReSpawnClicked()
    {
        if (GameRuntimeMP.GameLogin != null)
        {
            GameNetManager.Inst.Send(new GameMessages.CmdReSpawn());
        }

        var fsm = InGameScene.Inst.GetComponent<PlayMakerFSM>();
        if (fsm!=null)
        {
            fsm.SendEvent(m_FsmReSpawnEventName);
        }

        m_Container.SetActive(false);
    }

    public override void OnRpcKiller(GameMessages.RpcKiller m)
    {
        uint killerId = m.killer;
        // A killer id of 0 gets the boundary tip.
        if (killerId == 0)
        {
            m_KillerTips.text = Localization.HitBoundTip;
        }
        else
        {
            var killer = InGameScene.Inst.FindSlither(killerId);
            // If the killer is not found in the scene, the tip is cleared.
            m_KillerTips.text = killer != null ? string.Format(Localization.HitSomeOneTip, killer.Name) : string.Empty;
        }
    }

}
