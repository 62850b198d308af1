/*
 * Takes the player from the lobby into a match scene. StartGame validates the name, asks the HTTP
 * server to start a game, picks an area node from the reply and connects to it or to an override
 * host. OnConnected then sends a TCP login, and StartLogin repeats a UDP login every half second.
 * The scene loads only after both a scene-initialize message and a UDP confirmation have arrived:
 * TryFadeInToGame checks both, FadeInToGame shows the black popup, and LoadScene copies the
 * gathered state into GameRuntimeMP. StartGuide skips the network and fades straight into a guide
 * scene.
 */
using UnityEngine;

/// <summary>
/// 进入主场景
/// </summary>
public class EnterMainGame : GameNetBehaviour
{
    /// <summary>
    /// 等待
    /// </summary>
    public UIWait m_Wait;

    /// <summary>
    /// 渐黑场景
    /// </summary>
    public UIPopup m_Black;

    /// <summary>
    /// 游戏场景
    /// </summary>
    public string m_GameScene;

    /// <summary>
    /// 服务器生成的游戏ID
    /// </summary>
    GameMessages.HttpResponseStartGame responseStartGame;

    /// <summary>
    /// 服务器生成的初始化信息
    /// </summary>
    GameMessages.RpcSceneInitialize responseSceneInitialize;

    /// <summary>
    /// 登录信息
    /// </summary>
    GameMessages.CmdLogin login;

    /// <summary>
    /// 最佳下载节点
    /// </summary>
    GameMessages.AreaIP areaIP;

    /// <summary>
    /// 游戏名称
    /// </summary>
    string playerName;

    /// <summary>
    /// 是否加入模式
    /// </summary>
    bool join;

    /// <summary>
    /// 是否组队模式
    /// </summary>
    bool team;

    /// <summary>
    /// 是否已登录游戏
    /// </summary>
    bool loginUdpDone;

    /// <summary>
    /// 观战模式
    /// </summary>
    bool witness;

    /// <summary>
    /// 引导模式
    /// </summary>
    int guideID;

    /// <summary>
    /// 场景名称
    /// </summary>
    static string setting_game_scene;

    /// <summary>
    /// 单例
    /// </summary>
    public static EnterMainGame Inst;

    void Awake()
    {
        // Inst points to the most recently awakened instance; a later instance replaces an earlier
        // one.
        Inst = this;
        base.Awake();
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    /// <param name="name">名称</param>
    /// <param name="followID">追随ID</param>
    /// <param name="join">是否加入模式</param>
    /// <param name="overrideHost">覆盖服务器地址</param>
    public void StartGame(string name,
        uint followID = 0,
        bool join = false,
        string overrideHost = null,
        int overridePort = 0,
        int overridePortUdp = 0,
        int playMode = 0)
    {
        if (GameSettings.Inst.ValidateName(name))
        {
            // Cancels every pending Invoke on this component, such as an earlier SendLoginUdp
            // repeater or a scheduled FadeInToGame or LoadScene, so a new attempt doesn't run
            // stale steps.
            CancelInvoke();

            // Static scene name read by LoadScene; StartGame sets the match scene here, while
            // StartGuide sets the guide table's scene.
            setting_game_scene = m_GameScene;

            this.join = join;
            playerName = name;

            GameMessages.HttpRequestStartGame request = new GameMessages.HttpRequestStartGame
            {
                followID = followID,
                join = join,
                playMode = playMode
            };
            // Only playMode 1 turns on team mode. guideID is reset to 0 so LoadScene doesn't pass
            // on a guide from an earlier StartGuide call.
            team = playMode == 1;
            guideID = 0;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseStartGame>(request, w =>
            {
                // Runs only when the HTTP reply arrives; OnDisconnected is where this wait UI gets
                // hidden.
                UIWait.Show(m_Wait);

                responseStartGame = w;

                // areaIP is kept even when overrideHost is used for the connection, because
                // OnConnected reads its room.
                areaIP = AreaPings.FindBestAreaIP(w.areaIPs);

                if (overrideHost != null)
                {
                    GameNetManager.Inst.Connect(overrideHost, overridePort, overridePortUdp);
                }
                else
                {
                    GameNetManager.Inst.Connect(areaIP.ip, areaIP.port, areaIP.portUdp);
                }
            }, null, null);
        }
    }

    /// <summary>
    /// 开始指引
    /// </summary>
    public void StartGuide(string name, int guideID)
    {
        if (GameSettings.Inst.ValidateName(name))
        {
            CancelInvoke();

            // The guide table row supplies both the scene to load and the name shown in the tip.
            GuideInfo info = LocalResources.GuideTable.Get(guideID);

            setting_game_scene = info.SceneName;

            playerName = name;
            team = false;
            witness = false;
            this.guideID = guideID;

            UILobby.Current.ShowTips(string.Format(Localization.TipsEnterGuide, info.Name));

            // There is no server round trip here: after half a second the fade starts directly,
            // and LoadScene passes on whatever responseSceneInitialize holds at that time.
            Invoke("FadeInToGame", 0.5f);
        }
    }

    void StartLogin(GameMessages.CmdLogin login)
    {
        // Both values are reset so TryFadeInToGame waits for a fresh confirmation and a fresh
        // scene-initialize message from this login attempt.
        loginUdpDone = false;
        responseSceneInitialize = null;

        GameNetManager.Inst.Send(login);

        // Cancelling first keeps a single repeater when login restarts, as on reconnect; the
        // repeater starts at once and runs every 0.5 s until OnLoginUdpConfirmed cancels it.
        CancelInvoke("SendLoginUdp");
        InvokeRepeating("SendLoginUdp", 0, 0.5f);
    }

    /// <summary>
    /// Runs when the connection opened in StartGame succeeds; it reads responseStartGame and
    /// areaIP, so it depends on the HTTP reply having arrived first.
    /// </summary>
    public override void OnConnected()
    {
        // 连上后发送登录申请
        this.login = new GameMessages.CmdLogin
        {
            name = playerName,
            reconnect = false,
            skinID = LocalPlayerDatabase.PlayerInfo.currentSkin.skinID,
            publicInfo = LocalPlayerDatabase.PlayerInfo.publicInfo,
            roleID = LocalPlayerDatabase.LoginInfo.roleID,

            time = responseStartGame.time,
            gameAuthKey = responseStartGame.gameAuthKey,

            room = areaIP.room,

            followID = (uint)(join ? 0 : responseStartGame.followID),

            teamID = 0,

            useVoiceChat = GameSettings.Inst.VoiceChatStatus,
        };
        // followID is forced to 0 in join mode, so only a non-join login that keeps the server's
        // followID counts as watching; witness is later passed to GameRuntimeMP.
        witness = this.login.followID != 0;

        StartLogin(login);

        Debug.Log(string.Format("CmdLogin FollowID={0}, Room={1}", login.followID, login.room));
        Debug.Log("Network Connected");
    }

    public override void OnReConnected()
    {
        // This component may hold no login of its own, for example when OnConnected never ran
        // here, so the login that LoadScene saved in GameRuntimeMP is reused; setting reconnect
        // changes that stored object itself.
        GameMessages.CmdLogin login = this.login == null ? GameRuntimeMP.GameLogin : this.login;

        login.reconnect = true;

        StartLogin(login);
    }

    /// <summary>
    /// 得到游戏场景初始化信息
    /// </summary>
    public override void OnSceneInitialize(GameMessages.RpcSceneInitialize m)
    {
        // Only the first message after StartLogin is kept; later ones are ignored until the next
        // login resets the field.
        if (responseSceneInitialize == null)
        {
            responseSceneInitialize = m;

            TryFadeInToGame();

            Debug.Log("RpcSceneInitialize");
        }
    }

    /// <summary>
    /// UDP消息确认
    /// </summary>
    public override void OnLoginUdpConfirmed(GameMessages.RpcLoginUdpConfirmed m)
    {
        // The guard makes the confirmation count once; further confirmations caused by the
        // repeated UDP logins are ignored.
        if (!loginUdpDone)
        {
            loginUdpDone = true;

            CancelInvoke("SendLoginUdp");

            TryFadeInToGame();

            Debug.Log("RpcLoginUdpConfirmed");
        }
    }

    void TryFadeInToGame()
    {
        // The two conditions can arrive in either order, so both handlers call this method, and
        // whichever arrives second starts the fade.
        if (responseSceneInitialize != null && loginUdpDone)
        {
            UILobby.Current.ShowTips(Localization.TipsGameLogined);

            Invoke("FadeInToGame", 0.5f);
        }
    }

    void FadeInToGame()
    {
        // LoadScene is delayed by the popup's alpha tween duration so the scene switch happens
        // after the fade to black.
        Invoke("LoadScene", m_Black.GetComponent<UITweenAlpha>().Duration(true));
        UILobby.Current.Popup(m_Black);
    }

    void SendLoginUdp()
    {
        GameNetManager.Inst.Send(new GameMessages.CmdLoginUdp());
    }

    void LoadScene()
    {
        GameRuntimeMP.PlayerName = playerName;
        GameRuntimeMP.TeamMode = team;
        GameRuntimeMP.SceneInitialize = responseSceneInitialize;

        GameRuntimeMP.EnterGameTime = System.DateTime.Now;
        GameRuntimeMP.GameLogin = login;
        GameRuntimeMP.GuideID = guideID;
        GameRuntimeMP.WitnessMode = this.witness;

        // Results from any earlier match are cleared so the new scene doesn't start with stale
        // game-over data.
        GameRuntimeMP.GuideRewards = null;
        GameRuntimeMP.GameOverRanks = null;
        GameRuntimeMP.GameOverSelfRank = null;
        GameRuntimeMP.GameRewards = null;
        GameRuntimeMP.GameOver = null;

        UnityEngine.SceneManagement.SceneManager.LoadScene(setting_game_scene);
    }

    public override void OnDisconnected()
    {
        UIWait.Hide();

        // A null InGameSceneMP.Inst means no match scene is active, and only then is the
        // disconnect tip shown.
        if (InGameSceneMP.Inst == null)
        {
            UILobby.Current.ShowTips(Localization.TipsDisconnected);
        }
    }

    public override void OnSystemError(int status)
    {
        ShowError(status);
    }

    public override void OnRemoteError(GameMessages.RpcError m)
    {
        // Remote errors are reported and followed by a disconnect only while no match scene is
        // active.
        if (InGameSceneMP.Inst == null)
        {
            ShowError(m.errorState);

            GameNetManager.Inst.Disconnect();
        }
    }

    void ShowError(int status)
    {
        // The status code is looked up in the error table loaded by ReLoadLocalResources.
        UILobby.Current.ShowTips(LocalResources.ErrorTable.Get(status).Error);
    }
}
