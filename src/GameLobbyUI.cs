/*
 * Main lobby controller. Awake sends the player back to the loading scene when there is no login.
 * It also wires the top-one banner and music settings. Start decides how to enter the lobby: it
 * may offer to rejoin a running game, and otherwise it chains the grade-summary and notice popups.
 * It restores or randomises the nickname and starts timers that check skin expiry each second and
 * send a heartbeat every 30 seconds. While paused longer than m_MaxPauseTime, the player info is
 * refreshed when the app resumes. The game-start buttons pass the nickname field to EnterMainGame.
 */
using GameMessages;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameLobbyUI : GameNetBehaviour
{
    private const string PREF_LAST_NICK_NAME_KEY = "LastNickName";

    public InputField m_NameField;
    public UIPopup m_NoticeUI;
    public UIPopup m_GradeSummaryUI;
    public GameObject m_ButtonsPanel;
    public Text m_TopOneInfo;
    public GameObject m_TopOneContainer;
    public GameObject m_SharingButton;
    public float m_MaxPauseTime = 600;

    private UILobby m_Controller;
    private long serverUTCTicks;
    private bool m_MsgBoxShowed;
    private float m_TimePauseStart;

    public static GameLobbyUI Inst;

    //组队回调
    private static Delegates.VoidCallback OnStartTeam;
    
    private void Awake()
    {
        Inst = this;
        //非登录开始游戏，则回到登录
        if (LocalPlayerDatabase.LoginInfo == null)
        {
            // The early return also skips base.Awake and the event subscriptions. OnDestroy still
            // removes the handlers, which is harmless for handlers that were never added.
            SceneManager.LoadScene("Loading");
            return;
        }
        m_Controller = GetComponent<UILobby>();
        
        //隐藏TopOne显示
        m_TopOneContainer.SetActive(false);
        LocalPlayerDatabase.OnTopOneChanged += OnTopOneChanged;
        if(GameSettings.Inst!=null)
            GameSettings.Inst.OnMusicChanged += UpdateSettings;
        base.Awake();
    }
    private void OnDestroy()
    {
        LocalPlayerDatabase.OnTopOneChanged -= OnTopOneChanged;
        if (GameSettings.Inst != null)
            GameSettings.Inst.OnMusicChanged -= UpdateSettings;
    }
    //刷新TopOne信息显示
    void OnTopOneChanged()
    {
        //TopOne为空
        if (LocalPlayerDatabase.TopOne.roleID == null || LocalPlayerDatabase.TopOne.roleID.Length == 0 ||
            LocalPlayerDatabase.TopOne.param1[0] == 0)
        {
            m_TopOneContainer.SetActive(false);
            //TopOne不为空,则显示TopOne信息
        }
        else
        {
            m_TopOneContainer.SetActive(true);
            // Shows the first entry's name and its param1 value. An entry whose param1 is 0 keeps
            // the banner hidden.
            m_TopOneInfo.text = string.Format(Localization.TodayTopLen, LocalPlayerDatabase.TopOne.names[0],
                LocalPlayerDatabase.TopOne.param1[0]);
        }
    }
    //刷新设置，包括音乐
    void UpdateSettings()
    {
        //根据bgm播放
        if (GetComponent<BGMCtrl>() != null)
            GetComponent<BGMCtrl>().SetPlay(GameSettings.Inst.MusicEnable);
    }
    



    //点击TopOne
    public void OnTopOneClicked()
    {
        //TopOne为空，则返回
        if (LocalPlayerDatabase.TopOne.roleID == null || LocalPlayerDatabase.TopOne.roleID.Length == 0)
        {
            return;
        }
        // Unlike the refresh, this only checks for an empty roleID list, not for a zero param1.
        m_TopOneContainer.GetComponent<PlayerSpaceButton>().SetPlayerID(LocalPlayerDatabase.TopOne.roleID[0]);
    }

    private void Start()
    {
        // LoadFromLoading is a one-shot flag, cleared here so later returns to the lobby take the
        // else path. Choosing to rejoin starts a game. Declining falls through to the popup chain.
        if (GameRuntimeMP.LoadFromLoading)
        {
            GameRuntimeMP.LoadFromLoading = false;
            if (LocalPlayerDatabase.PlayerInfo.isInGame)
            {
                m_Controller.ShowMessageBoxYesNo(
                    Localization.MsgBoxOtherInGame,
                    Localization.MsgBoxEnterInGame, Localization.MsgBoxCancel,
                    Localization.MsgBoxTitle,
                    OnStartGameClicked, TryPopupDialogs);
            }
            else
            {
                TryPopupDialogs();
            }
        }
        else
        {
            LocalPlayerDatabase.RefreshPlayerInfo(null, null);
            TryPopupDialogs();
        }
        //刷新首个Topone信息
        LocalPlayerDatabase.RefreshTopOne();
        // A stored name is reused as is. Only a missing or empty one is replaced by a random name,
        // which RandomName also saves.
        string lastLoginName = PlayerPrefs.GetString(PREF_LAST_NICK_NAME_KEY);
        if (string.IsNullOrEmpty(lastLoginName))
        {
            RandomName();
        }
        else
        {
            m_NameField.text = lastLoginName;
        }
        // Sets a baseline so a pause measured before any pause event has a valid start time.
        m_TimePauseStart = Time.realtimeSinceStartup;

        m_SharingButton.SetActive(LocalPlayerDatabase.Settings.enableSharing||LocalPlayerDatabase.Settings.enableExchange);

        // The two InvokeRepeating calls below refer to methods by name as strings, so renaming
        // either method stops its timer without any compile error.
        UpdateSettings();

        //每1秒监测玩家皮肤有效期
        InvokeRepeating("ValidateLocalOwnedSkin", 0f, 1f);
        //每30秒发送一次心跳包
        InvokeRepeating("TimerHeartbeat", 30.0f, 30.0f);
        // 记录玩家进大厅统计信息
        StatisticsReport.Inst.LossStat("GameLobbyUI");
        StatisticsReport.Inst.ActiveStat("GameLobbyUI");
    }

    /// <summary>
    /// The popup chain starts only while the buttons panel is active, and only after the grade
    /// summary has been refreshed.
    /// </summary>
    private void TryPopupDialogs()
    {
        if (m_ButtonsPanel.activeSelf)
        {
            LocalPlayerDatabase.RefreshGradeSummary(PopupDialogs);
        }
    }

    /// <summary>
    /// The grade summary takes priority. Clearing isValid makes it show once, and setting the
    /// popup's OnExitUI to this method re-enters the chain when it closes, which then reaches the
    /// notice. The notice is only fetched when GameRuntimeMP reports it has not been shown. Its
    /// flag is not set here.
    /// </summary>
    void PopupDialogs()
    {
        if (LocalPlayerDatabase.GradeSummaryInfo.isValid != 0)
        {
            LocalPlayerDatabase.GradeSummaryInfo.isValid = 0;
            m_Controller.Popup(m_GradeSummaryUI);
            m_Controller.CurrentPopup().OnExitUI = PopupDialogs;
        }
        else if (!GameRuntimeMP.IsNoticeShowed)
        {
            LocalPlayerDatabase.RefreshNotice(() =>
            {
                m_Controller.Popup(m_NoticeUI);
            });
        }
    }
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            m_TimePauseStart = Time.realtimeSinceStartup;
        }
        else
        {
            // realtimeSinceStartup keeps counting through the pause, so the gap is the pause
            // length in seconds. With the default of 600, a 700-second pause triggers a refresh
            // and a 500-second one does not.
            var timeGap = Time.realtimeSinceStartup - m_TimePauseStart;
            //如果暂停超过10分钟
            if (timeGap > m_MaxPauseTime)
            {
                //则强制刷新玩家信息
                LocalPlayerDatabase.RefreshPlayerInfo(null, null);
            }
        }
        OppoAdapter.OnApplicationPause(pause);
    }

    /// <summary>
    /// 发送心跳包
    /// </summary>
    private void TimerHeartbeat()
    {
        // Sent every 30 seconds after a 30-second delay. The response is not handled.
        var req = new HttpRequestHeartbeat();
        GameHttpManager.Inst.Send<HttpResponseBase>(req);
    }

    //监听当前玩家选用的皮肤是否有效
    void ValidateLocalOwnedSkin()
    {
        // The expiry message and skin switch run once per expiry, because m_MsgBoxShowed stays set
        // until ChangeSkin's callback clears it through ResetSkinExpireValidation.
        var playerInfo = LocalPlayerDatabase.PlayerInfo;
        if (playerInfo == null)
        {
            return;
        }
        //每秒剔除拥有列表中的皮肤有效期
        LocalPlayerDatabase.ValidateLocalOwnedSkin();
        //如果当前使用皮肤失效，且拥有其他皮肤
        if (!m_MsgBoxShowed && playerInfo.currentSkin.expiredTime == 0 && playerInfo.skinsOwned.Length > 0 && LocalPlayerDatabase.SkinStoreInfo != null)
        {
            // An expiredTime of 0 on the current skin is treated as expired. The switch goes to
            // the first owned skin and needs SkinStoreInfo to be loaded.
            m_MsgBoxShowed = true;
            string msgContent = string.Format(Localization.MsgBoxSkinExpired,
                LocalResources.SkinTable.Get(playerInfo.currentSkin.skinID).Name);
            UILobby.Current.ShowMessageBoxOK(msgContent, Localization.MsgBoxOK, Localization.MsgBoxTitle);
            LocalPlayerDatabase.ChangeSkin(playerInfo.skinsOwned[0].skinID, ResetSkinExpireValidation);
        }
    
    }

    /// <summary>
    /// 重置过期验证     
    /// </summary>
    private void ResetSkinExpireValidation()
    {
        m_MsgBoxShowed = false;
    }

    public void RefreshOverDayInfo()
    {
        // The over-day timer restarts only after the player info refresh completes. Store, top-one
        // and popup refreshes are started at the same time without waiting.
        LocalPlayerDatabase.RefreshPlayerInfo(() =>
                {
                    OverDayChecker.Inst.StartTimer();
                }, null);
        LocalPlayerDatabase.RefreshStore(null);
        LocalPlayerDatabase.RefreshTopOne(null);
        TryPopupDialogs();
    }

    public void SaveNickName()
    {
        PlayerPrefs.SetString(PREF_LAST_NICK_NAME_KEY, m_NameField.text);
        PlayerPrefs.Save();
    }

    public void OnStartGameClicked()
    {
        EnterMainGame.Inst.StartGame(m_NameField.text);
    }

    public void OnStartGameTeamClicked()
    {
        // headidx没有意义，传1既可以
        int headidx = 1;
        EnterMainGame.Inst.StartGame(m_NameField.text, 0, false, null, 0, 0, headidx);
    }

    public void OnGuideButtonClicked(int id)
    {
        EnterMainGame.Inst.StartGuide(m_NameField.text, id);
    }

    public void RandomName()
    {
        // The integer overload of Random.Range excludes its upper bound, so a table of 50 names
        // yields an index from 0 to 49.
        int nameIndex = Random.Range(0, LocalResources.RandomNameTable.Count);
        m_NameField.text = LocalResources.RandomNameTable[nameIndex].Name;
        SaveNickName();
    }

    private int RandomSkinID()
    {
        // Same selection rule as RandomName, over the skin table, returning the skin's Id rather
        // than its index.
        int skinIndex = Random.Range(0, LocalResources.SkinTable.Count);
        return LocalResources.SkinTable[skinIndex].Id;
    }
}
