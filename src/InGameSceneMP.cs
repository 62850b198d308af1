/*
 * Runs the multiplayer match scene by turning server callbacks into local state. Respawn, bean,
 * slither, name, error and game-over callbacks update a list of SlitherMP objects, bean state
 * through BeanManager, and results in GameRuntimeMP. Awake sizes the circular border and places
 * the camera from GameRuntimeMP.SceneInitialize, and Start then reports the finished load to the
 * server. Each head sync is the full roster: slithers missing from it are destroyed, and new ids
 * are instantiated and labelled from the name table that OnNameSync fills. The local controller's
 * collision queries read the same list and the scene radius, and game over stores the results
 * before OnGameEnd is raised.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using GameMessages;

public class InGameSceneMP : InGameScene
{
    /// <summary>
    /// Assigned in Awake; PlayerControllerMP reaches the scene through it for game time and
    /// collision tests.
    /// </summary>
    public static InGameSceneMP Inst;

    public Transform m_Border;
    public SlitherMP m_PlayerPrefab;
    public SlitherMP m_OtherPrefab;
    
    public Transform m_SlitherContainer;
    public UITipsBox m_InGameWitnessTips;

    public GameObject m_UI;

    /// <summary>
    /// Real-time seconds the app may stay paused; a longer pause makes the resume show the
    /// long-leave box, whose OK returns to the lobby.
    /// </summary>
    public float m_MaxPauseTime = 20;
    /// <summary>
    /// Seconds after a respawn before CheckPlayerCreated tests whether the local controller exists.
    /// </summary>
    public float m_MaxPlayerCreateWaitTime = 3;
    
    private List<SlitherMP> mSlithers = new List<SlitherMP>();
    /// <summary>
    /// Name info keyed by slither id, overwritten by each OnNameSync entry; it supplies labels, the
    /// NPC flag and GetNameInfo.
    /// </summary>
    private Dictionary<uint, NameInfo> mNames = new Dictionary<uint, NameInfo>();
    /// <summary>
    /// Team info keyed by team order id; the first team name seen for an id is kept and later
    /// entries for that id are ignored.
    /// </summary>
    private Dictionary<int, TeamInfo> mIdNameMap = new Dictionary<int, TeamInfo>();

    private SlitherHeadInfo mPlayerHeadInfo;
    private SlitherBodyInfo mPlayerBodyInfo;
    private float mOnPauseTime;
    private float mSceneRadius;
    private bool mPlayerDead;
    private bool mRoomClosed;
    /// <summary>
    /// Set on respawn and cleared when the local slither first appears in a head sync, so
    /// CheckPlayerCreated only reports failure when that never happened.
    /// </summary>
    private bool mPlayerCreated;
    /// <summary>
    /// Local player id from the latest respawn; while it is 0 the player-specific check at the end
    /// of OnSlitherHeadSync is skipped.
    /// </summary>
    private uint mPlayerID;
    
    /// <summary>
    /// Clamps the step so a 0.5 s hitch advances the game by only 0.1 s.
    /// </summary>
    public float FrameDeltaTime { get { return Mathf.Min(Time.deltaTime, 0.1f); } }
    public float GameTime { get { return Time.time; } }

    public SlitherHeadInfo PlayerHeadInfo { get { return mPlayerHeadInfo; } }
    /// <summary>
    /// Server-sent timeLeft minus wall-clock seconds since entry; for example 300 with 45 s elapsed
    /// gives 255. Nothing clamps it, so it goes negative after expiry.
    /// </summary>
    public override float RemainingTime
    {
        get
        {
            float elapsedTime = (float)(System.DateTime.Now - GameRuntimeMP.EnterGameTime).TotalSeconds;
            float timeLeft = GameRuntimeMP.SceneInitialize.timeLeft - elapsedTime;
            return timeLeft;
        }
    }

    public override float RadiusLimit { get { return mSceneRadius; } }
    public override uint NativeLocalPlayerID { get { return mPlayerID; } }
    public SlitherBodyInfo PlayerBodyInfo { get { return mPlayerBodyInfo; } }
    public override List<Slither> Slithers { get { return UpdateCacheSlithers<SlitherMP>(mSlithers); } }

    void Awake()
    {
        Inst = this;
        // Without login info the scene cannot be set up, so it goes back to the Loading scene and
        // skips base.Awake and all setup below.
        if (LocalPlayerDatabase.LoginInfo == null)
        {
            SceneManager.LoadScene("Loading");
            return;
        } 
        base.Awake();
        RpcSceneInitialize info = GameRuntimeMP.SceneInitialize;
        // The border sits at (r, r) and is scaled by r, so the play area is a disk of radius r
        // around that point; OverlapBorder measures distance from the same position.
        m_Border.transform.position = new Vector3(info.sceneRadius, info.sceneRadius, 0);
        m_Border.localScale = Vector3.one * info.sceneRadius;
        mSceneRadius = info.sceneRadius;
        m_Camera.transform.position = GameRuntimeMP.SceneInitialize.initialPos;
    }

    void Start()
    {
        // Seeds the pause clock so a resume without a recorded pause measures from scene start.
        mOnPauseTime = Time.realtimeSinceStartup;
        GameNetManager.Inst.Send(new CmdSceneLoadComplete());
        Debug.Log("CmdSceneLoadComplete");
    }

    /// <summary>
    /// Forwards the pause state to the server when a network manager exists. It uses
    /// realtimeSinceStartup because that clock keeps running while the app is paused; for example,
    /// a 25 s pause against the default 20 s limit triggers the message box.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        var cmd = new CmdPause();
        cmd.pause = pause;           
        if (GameNetManager.Inst != null)
        { 
            GameNetManager.Inst.Send(cmd);
        }
        if (pause)
        { 
            mOnPauseTime = Time.realtimeSinceStartup;
        }
        else
        {
            float duration = Time.realtimeSinceStartup - mOnPauseTime;
            if (duration > m_MaxPauseTime)
            {
                UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxLongLeaveGame, Localization.MsgBoxOK, Localization.MsgBoxTitle, BackToLobby);
            }
        }
    }

    /// <summary>
    /// Runs m_MaxPlayerCreateWaitTime seconds after OnReSpawn; the box appears only if no head sync
    /// created the local slither and no PlayerController has registered.
    /// </summary>
    void CheckPlayerCreated()
    {
        if (mPlayerCreated && PlayerController.Inst == null)
        {
            UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxPlayerNotCreated, Localization.MsgBoxOK, Localization.MsgBoxTitle, BackToLobby);
        }
    }

    void ShowRoomClosed()
    {
        UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxRoomClosed, Localization.MsgBoxOK, Localization.MsgBoxTitle, BackToLobby);
    }

    // override

    public override void BackToLobby()
    {
        // Disconnects before the base class leaves, so the network link is closed whichever path
        // led here.
        GameNetManager.Inst.Disconnect();
        base.BackToLobby();
    }

    public override void OnDisconnected()
    {
        Debug.Log("Disconnected");
        // Waits one second before showing the room-closed box, and skips it when the game is
        // already over or OnRemoteError has already shown an error.
        if (!m_GameOver && !mRoomClosed)
        {
            Invoke("ShowRoomClosed", 1.0f);
        }
    }

    public override void OnRemoteError(RpcError data)
    {
        // An errorState of 0 only disconnects. Any other value shows the error table text and sets
        // mRoomClosed, which keeps the following OnDisconnected from adding a second box.
        if (data.errorState != 0)
        {
            mRoomClosed = true;
            Debug.LogWarning("RpcError:" + data.errorState);            
            var error = LocalResources.ErrorTable.Get(data.errorState);
            UILobby.Current.ShowMessageBoxOK(error.Error, Localization.MsgBoxOK, Localization.MsgBoxTitle, BackToLobby);
        }
        GameNetManager.Inst.Disconnect();
    }

    /// <summary>
    /// System errors are shown as a one-second tip and leave the connection open.
    /// </summary>
    public override void OnSystemError(int errorId)
    {
        var error = LocalResources.ErrorTable.Get(errorId);
        UILobby.Current.ShowTips(error.Error, 1.0f);
    }

    /// <summary>
    /// Clears all beans and slithers so the next head sync rebuilds the roster from scratch, then
    /// arms the creation check.
    /// </summary>
    public override void OnReSpawn(RpcReSpawn data)
    {
        mPlayerID = data.playerID;
        DestroyAllBean();
        DestroyAllSlithers();
        mPlayerCreated = true;
        Invoke("CheckPlayerCreated", m_MaxPlayerCreateWaitTime);
        Debug.Log("OnReSpawn:" + data.playerID);
    }

    public override void OnBeanSpawned(RpcBeanSpawned data)
    {        
        for (int i = 0; i < data.beans.Length; i++)
        {
            BeanManager.Inst.AddBean(data.beans[i]);
        }
    }
    
    public override void OnBeanDevoured(RpcBeanDevoured data)
    {        
        // beanIDs and slitherIDs are parallel arrays; when the eater is not in the list, a null
        // body is passed to BeanManager.
        for (int i = 0; i < data.beanIDs.Length; ++i)
        {
            var slither = FindSlither(data.slitherIDs[i]);
            BeanManager.Inst.DevoureBean(data.beanIDs[i],
                                         slither != null ? slither.Body : null,
                                         data.kill);
        }
    }

    public override void OnBeanFromSlitherSpawned(RpcBeanFromSlitherSpawned data)
    {        
        for (int i = 0; i < data.beans.Length; i++)
        {
            BeanManager.Inst.UpdateBean(data.beans[i]);
        }
    }

    public override void OnBeanRefresh(RpcBeanRefresh data)
    {
        BeanManager.Inst.Refresh(data.beans);
    }

    public override void OnBeanFromSlitherRefresh(RpcBeanFromSlitherRefresh data)
    {
        for (int i = 0; i < data.beans.Length; i++)
        {
            BeanManager.Inst.UpdateBean(data.beans[i]);
        }
    }

    /// <summary>
    /// The removal pass advances i only when nothing is removed, because RemoveAt shifts the next
    /// slither into slot i. Destroy is delayed by the body's die delay so the death can play after
    /// it leaves the list.
    /// </summary>
    public override void OnSlitherHeadSync(RpcSlitherHeadSync data)
    {
        // destory
        int i = 0;
        while (i < mSlithers.Count)
        {
            var uid = mSlithers[i].ID;
            if (!ContainesSlitherID(data.slithers, uid))
            {
                // dead
                var p = mSlithers[i];
                Destroy(p.gameObject, p.Body.m_DieDestroyDelay);
                p.Body.Die();
                mSlithers.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        // updates
        for (int j = 0; j < data.slithers.Length; j++)
        {
            var info = data.slithers[j];
            var s = FindSlitherMP(info.id);
            var isPlayer = info.id == mPlayerID;
            var newCreate = false;
            if (s == null)
            {
                newCreate = true;
                // create
                s = (isPlayer) ? Instantiate(m_PlayerPrefab) : Instantiate(m_OtherPrefab);
                s.transform.SetParent(m_SlitherContainer, false);
                SetSlitherName(s, info.id);
                mSlithers.Add(s);
            }
            if (isPlayer)
            { 
                // On first appearance the creation check is disarmed. In solo play outside witness
                // mode, a server name or skin that differs from the login request shows a
                // two-second tip.
                if (newCreate)
                {
                    mPlayerCreated = false;
                    if (!GameRuntimeMP.WitnessMode && !GameRuntimeMP.TeamMode)
                    {
                        if (!s.Name.Equals(GameRuntimeMP.GameLogin.name) || info.skinID != GameRuntimeMP.GameLogin.skinID)
                        {
                            UILobby.Current.ShowTips(Localization.TipsUseNewNameOrSkinLater, 2.0f);
                        }
                    }
                }
                mPlayerHeadInfo = info; 
            }
            s.Sync(info);
        }

        // Nothing in this class sets mPlayerDead back to false, so this block runs at most once,
        // on the first head sync after a player id is known. OnPlayerDead fires only if no local
        // head info has been stored by then.
        if (mPlayerID != 0 && !mPlayerDead)
        {
            if (mPlayerHeadInfo == null)
            {
                if(PlayerController.OnPlayerDead != null)
                    PlayerController.OnPlayerDead();
            }
            mPlayerDead = true;
        }
    }

    public override void OnSlitherBodySync(RpcSlitherBodySync data)
    {
        for (int i = 0; i < data.slithers.Length; i++)
        {
            var info = data.slithers[i];
            var s = FindSlitherMP(info.id);
            // Bodies for ids with no slither yet are dropped, but the local player's body info is
            // stored either way.
            if (s != null)
            {
                s.Sync(info);
            }
            if (info.id == mPlayerID)
            {
                mPlayerBodyInfo = info;
            }
        }
    }

    public override void OnNameSync(RpcNameSync data)
    {
        for (int i = 0; i < data.names.Length; i++)
        {
            var info = data.names[i];
            // Upserts the name entry, so a later sync replaces an earlier one for the same id.
            if (!mNames.ContainsKey(info.id))
            {
                mNames.Add(info.id, info);
            }
            else
            {
                mNames[info.id] = info;
            }

            if (!mIdNameMap.ContainsKey(info.teamOrderID))
            {
                TeamInfo teamInfo = new TeamInfo { teamOrderID = info.teamOrderID, name = info.teamName };
                mIdNameMap.Add(teamInfo.teamOrderID, teamInfo);
            }
        }

        // Relabels every existing slither, because names can arrive after the slither was created.
        for (int i = 0; i < mSlithers.Count; i++)
        {
            var slither = mSlithers[i];
            SetSlitherName(slither, slither.ID);
        }
    }

    /// <summary>
    /// An id with no name entry leaves the label unchanged. In team mode the team name is prefixed
    /// in brackets, for example team "A" and name "snake" give "[A]snake".
    /// </summary>
    private void SetSlitherName(SlitherMP slither, uint id)
    {
        if (mNames.ContainsKey(id))
        {
            if (!GameRuntimeMP.TeamMode)
            {
                slither.Name = mNames[id].name;
            }
            else
            {
                slither.Name = string.Format("[{0}]{1}", mNames[id].teamName, mNames[id].name);
            }
        }
    }

    public override uint OverlapAnyOtherSlitherBody(SlitherBody body, float offset = 0f)
    {
        // The probe point is the head moved offset units along the head's up direction.
        Vector2 headPos = body.m_Head.position + body.m_Head.up * offset;
        for (int i = 0; i < mSlithers.Count; i++)
        {
            var another = mSlithers[i].Body;
            // Skips the caller's own body and bodies already dying, then rejects bodies whose
            // bounding box does not contain the probe.
            if (another == body || another.Dying)
            { 
                continue;
            }
            if (!another.BoundingBox.Contains(headPos))
            {
                continue;
            }
            // The hit radius is the mean of both mesh scales times m_CollisionThreshold. It is
            // squared to compare against sqrMagnitude without a square root.
            float threhold = (another.MeshScale + body.MeshScale) * 0.5f * m_CollisionThreshold;
            threhold *= threhold;
            var points = another.RenderPoints;
            // Skips the leading render points of the other body; for example, collisionDistance 2
            // with m_DensityInterval 0.5 starts the scan at index 4. If e reaches points.Count,
            // nothing is tested.
            int e = (int)(GameRuntimeMP.SceneInitialize.collisionDistance / body.m_DensityInterval);
            for (int j = e; j < points.Count; j++)
            {
                float sqrDistance = (points[j] - headPos).sqrMagnitude;
                if (sqrDistance < threhold)
                { 
                    return mSlithers[i].ID;
                }
            }
        }
        // 0 means no hit, and PlayerControllerMP relies on that.
        return 0;
    }

    public override bool OverlapBorder(SlitherBody body, float offset = 0f)
    {
        Vector2 headPos = body.m_Head.position + body.m_Head.up * offset;
        // The head's distance from the centre is padded by mesh scale times (m_CollisionThreshold
        // - 0.5). For example, radius 100, head 98 from the centre, scale 2 and threshold 1.5 give
        // 100, which counts as touching.
        float distance = Vector3.Distance(headPos, m_Border.transform.position) + body.MeshScale * (m_CollisionThreshold - 0.5f);
        if (distance >= GameRuntimeMP.SceneInitialize.sceneRadius)
        { 
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null for ids that have not been name-synced.
    /// </summary>
    public NameInfo GetNameInfo(uint id)
    {
        if (mNames.ContainsKey(id))
        {
            return mNames[id];
        }
        return null;
    }

    public TeamInfo GetTeamInfo(int id)
    {
        if (mIdNameMap.ContainsKey(id))
        {
            return mIdNameMap[id];
        }
        return null;
    }

    /// <summary>
    /// Ids with no name entry count as non-NPC.
    /// </summary>
    public bool IsNpc(uint id)
    {
        if (mNames.ContainsKey(id))
        {
            return mNames[id].npc;
        }
        return false;
    }

    public override void DestroyAllBean()
    {
        BeanManager.Inst.Clear();
    }

    public override void DestroyAllSlithers()
    {
        // Walks backwards so RemoveAt does not shift unvisited entries into already-visited slots.
        for (int i = mSlithers.Count - 1; i >= 0; i--)
        {
            Destroy(mSlithers[i].gameObject);
            mSlithers.RemoveAt(i);
        }
    }

    /// <summary>
    /// Linear scan that returns the first slither whose label matches exactly, which in team mode
    /// includes the bracketed prefix.
    /// </summary>
    public override Slither FindSlither(string name)
    {
        for (int i = 0; i < mSlithers.Count; i++)
        {
            if (mSlithers[i].Name == name)
            {
                return mSlithers[i];
            }
        }
        return null;
    }

    public override Slither FindSlither(uint id)
    {
        return FindSlitherMP(id);
    }

    /// <summary>
    /// Linear search by id; a slither that has had no head sync reports ID 0.
    /// </summary>
    SlitherMP FindSlitherMP(uint id)
    {
        for (int i = 0; i < mSlithers.Count; i++)
        {
            if (mSlithers[i].ID == id)
            {
                return mSlithers[i];
            }
        }
        return null;
    }

    bool ContainesSlitherID(SlitherHeadInfo[] slithers, uint id)
    {
        for (int i = 0; i < slithers.Length; i++)
        {
            if (slithers[i].id == id)
            { 
                return true;
            }
        }
        return false;
    }

    public override void OnGameOverRanks(RpcGameOverRanks data)
    {
        GameRuntimeMP.GameOverRanks = data;
        Debug.Log("OnGameOverRanks");
    }

    public override void OnGameOverSelfRank(RpcGameOverSelfRank data)
    {
        GameRuntimeMP.GameOverSelfRank = data;
    }

    /// <summary>
    /// Setting m_GameOver suppresses the room-closed box when the server then disconnects. Outside
    /// witness mode OnGameEnd waits until OnGameRewards receives the reward response.
    /// </summary>
    public override void OnGameOver(RpcGameOver data)
    {
        m_GameOver = true;
        GameRuntimeMP.GameOver = data;
        if (!GameRuntimeMP.WitnessMode)
        {
            var req = new HttpRequestGameRewards();
            GameHttpManager.Inst.Send<HttpResponseGameRewards>(req, OnGameRewards, null, BackToLobby);
        }
        else
        {
            OnGameEnd.Invoke();
        }
        Debug.Log("OnGameOver");
    }

    void OnGameRewards(HttpResponseGameRewards data)
    {
        GameRuntimeMP.GameRewards = data;
        OnGameEnd.Invoke();
        Debug.Log("OnGameRewards");
    }


    public override void OnWitnessNewAdd(RpcWitnessNewAdd data)
    {
        // Inserts the watcher's name into the localized template and shows it for one second.
        var name = string.Format(Localization.WitnessWatchingFormat, data.name);
        m_InGameWitnessTips.Show(name, 1.0f);
    }
}
