/*
 * Runs the boot screen. The AssetBundleUpdater on this object reports update progress, download
 * prompts, errors and completion through callbacks wired in Awake. On completion the server URL is
 * chosen, local resources are reloaded and a login is made: an auto-login for an Official history
 * account, otherwise a tourist login. After login the guide state is refreshed, and a coroutine
 * loads the guide or lobby scene with activation held back. Update eases the shown progress toward
 * a target that never drops, with a floor that grows with elapsed time. Any failure reloads this
 * scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class LoadingUI : MonoBehaviour
{
    /// <summary>
    /// download text
    /// </summary> 
    public Text m_DownloadProgress;
    /// <summary>
    /// loading progress text
    /// </summary>
    public Text m_OverallProgress;
    /// <summary>
    /// loading progress image
    /// </summary> 
    public LoadingSlither m_LoadingSlither;
    /// <summary>
    /// first time guide id
    /// </summary>
    public int m_GuideId1;
    /// <summary>
    /// second time guide id
    /// </summary>
    public int m_GuideId2;

    public string m_LobbyScene;

    public string m_ReleaseURL;//正式服务器地址

    public string m_DevelopURL;//测试服务器地址
     
    /// <summary>
    /// the max time loading takes
    /// </summary>
    public float m_MaxTime = 5f;
    /// <summary>
    /// the wait time after loading is complete
    /// </summary>
    public float m_CompleteWaitTime = 0.5f;
    /// <summary>
    /// the step of loading progress image
    /// </summary> 
    public float m_ProgressInterplation = 1f;
     
    /// <summary>
    /// Read from the same GameObject, and its callbacks are set in Awake before the updater can
    /// report anything.
    /// </summary>
    AssetBundleUpdater m_Updater; 

    /// <summary>
    /// The baseline for the time-based progress floor; Start sets it and every download progress
    /// report sets it again.
    /// </summary>
    float m_StartTime;
     
    /// <summary>
    /// The share of the bar given to the update phase. It stays 0 until a progress strictly between
    /// 0 and 1 arrives, and is then 0.7.
    /// </summary>
    float m_DownloadRatio;
    /// <summary>
    /// Only raised through SetProgress, which takes the maximum, except when StartLoadScene sets it
    /// straight to 1.
    /// </summary>
    float m_LoadingTarget;
    /// <summary>
    /// The eased value that chases m_LoadingTarget in Update.
    /// </summary>
    float m_DisplayLoading;
     

    void Awake()
    {
        m_Updater = GetComponent<AssetBundleUpdater>();

        m_Updater.OnError = OnUpdateError;
        m_Updater.OnProgress = OnUpdateProgress;
        m_Updater.OnComplete = OnUpdateComplete;
        m_Updater.OnDownloadConfirm = OnDownloadConfirm;
        m_Updater.OnDownloadProgress = OnDownloadProgress;
    }

    void Start()
    {
        m_DownloadProgress.gameObject.SetActive(false);
         
        m_StartTime = Time.time; 

        StatisticsReport.Inst.LossStat("LoadingUI");//统计信息
    }

    void OnDownloadConfirm(int downloadSize)
    { 
        // The size is scaled by the same constant factor as in OnDownloadProgress before
        // formatting. Choosing No reloads the scene instead of downloading.
        string message = string.Format(Localization.MsgBoxDownloadConfirm, downloadSize * 9.536743E-07f);
        UILobby.Current.ShowMessageBoxYesNo(message, Localization.MsgBoxOK, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
        {
            m_Updater.ConfirmDownload();
        }, Reload);
    }

    void OnDownloadProgress(int downloaded, int total)
    {
        // Resetting the start time holds back the time-based floor in Update, so the bar does not
        // run to full during a long download.
        m_StartTime = Time.time;
         
        if (!m_DownloadProgress.gameObject.activeSelf)
        {
            m_DownloadProgress.gameObject.SetActive(true);
        }

        // When all is downloaded, the text shows the complete message, then fades out over 0.5
        // seconds after a 1-second delay.
        if (downloaded == total)
        {
            m_DownloadProgress.text = Localization.DownloadComplete;
            m_DownloadProgress.DOFade(0, 0.5f).SetDelay(1);
        }
        else
        {
            m_DownloadProgress.text = string.Format(Localization.DownloadProgressFormat, downloaded * 9.536743E-07f,  total * 9.536743E-07f);
        }
    }

    void OnUpdateError(string error)
    {
        string message = string.Format(Localization.MsgBoxHttpError, error);

        UILobby.Current.ShowMessageBoxOK(message, Localization.MsgBoxOK, Localization.MsgBoxTitle, Reload);
    }

    void OnUpdateProgress(float progress)
    {
        // For example, 0.5 gives SetProgress(0.35). Values of 0 or 1 leave the ratio as it was, so
        // a 1 that arrives before any middle value gives a target of 0.
        if (progress > 0 && progress < 1)
        {
            m_DownloadRatio = 0.7f;
        }

        SetProgress(progress * m_DownloadRatio);
    }

    /// <summary>
    /// 验证成功响应函数
    /// </summary>
    void OnUpdateComplete()
    {
        if (m_Updater.m_IsFormalVersion)//如果为正式版
        {
            GameHttpManager.Inst.URL = m_ReleaseURL;
            GameRuntimeMP.IsDevelopment = false;
        }
        else
        {
            GameHttpManager.Inst.URL = m_DevelopURL;
            GameRuntimeMP.IsDevelopment = true;
        }

        Debug.Log("Using URL:" + GameHttpManager.Inst.URL);

        // Resources are reloaded after the URL is chosen and before the login starts.
        GameSettings.Inst.ReLoadLocalResources();

        StartLogin();
    }

    IEnumerator StartLoadScene()
    {
        // The guide is loaded only when neither guide ID is complete. It then uses m_GuideId2 and
        // that guide's scene; otherwise the lobby loads and LoadFromLoading is set.
        bool loadGuide = !LocalPlayerDatabase.IsGuideComplete(m_GuideId1) && !LocalPlayerDatabase.IsGuideComplete(m_GuideId2);

        GameRuntimeMP.GuideID = loadGuide ? m_GuideId2 : 0;
        GameRuntimeMP.LoadFromLoading = !loadGuide;

        string nextScene = loadGuide ? LocalResources.GuideTable.Get(GameRuntimeMP.GuideID).SceneName : m_LobbyScene;
        AsyncOperation operation = SceneManager.LoadSceneAsync(nextScene);
        // Holding activation back keeps the scene from switching before the bar has finished.
        operation.allowSceneActivation = false;

        // With activation held back, Unity's load progress stops at 0.9, so dividing by 0.9 maps
        // the load onto the rest of the bar. For example, with a ratio of 0.7 and a load progress
        // of 0.45: 0.7 + 0.3 × 0.5 = 0.85.
        while (!operation.isDone && operation.progress < 0.9f)
        {
            SetProgress(m_DownloadRatio + (1 - m_DownloadRatio) * operation.progress / 0.9f);
            yield return new WaitForEndOfFrame();
        }

        // The target goes straight to 1, and the scene is activated only after the slither reports
        // 1 and m_CompleteWaitTime has passed.
        m_LoadingTarget = 1f; //when all resources are ready
        while (m_LoadingSlither.GetProgress() < 1f)
        {
            yield return null;
        }

        yield return new WaitForSeconds(m_CompleteWaitTime);
        operation.allowSceneActivation = true;
    }

    void SetProgress(float progress)
    {
        // Taking the maximum keeps the target from ever moving backward.
        m_LoadingTarget = Mathf.Max(m_LoadingTarget, progress);
    }

    void Update()
    {
        if (m_LoadingTarget > m_DisplayLoading)
        {
            // Each step uses at most 0.05 seconds of frame time, scaled by m_ProgressInterplation.
            // At 1 the full bar takes about one second, and a long frame cannot make it jump.
            m_DisplayLoading += Mathf.Min(Time.deltaTime, 0.05f) * m_ProgressInterplation;
        }

        // Clamps the eased value so it never overshoots the target.
        m_DisplayLoading = Mathf.Min(m_DisplayLoading, m_LoadingTarget);

        // A floor based on time since m_StartTime: with m_MaxTime at 5, two seconds give 0.4. The
        // floor reaches 1 after m_MaxTime, which lets StartLoadScene's wait end as soon as the
        // load reaches 0.9.
        float overall = Mathf.Clamp01((Time.time - m_StartTime) / m_MaxTime);

        float progress = Mathf.Max(m_DisplayLoading, overall);
        // The slither is only ever pushed forward, so neither the bar nor the percentage goes
        // backward.
        if (progress >= m_LoadingSlither.GetProgress())
        {
            m_LoadingSlither.SetProgress(progress);
            m_OverallProgress.text = string.Format("{0}%", (int)(progress*100));
        }
    }

    void StartLogin()
    {
        // Only the first history account is tried. An Official account auto-logs in with its
        // stored login key, and if that fails a message box leads to a tourist login; any other
        // platform logs in as a tourist.
        if (LocalPlayerDatabase.HistoryAccounts.Count > 0)//当有历史账号存在时
        {
            LocalPlayerDatabase.HistoryAccount accountInfo = LocalPlayerDatabase.HistoryAccounts[0];
            if (accountInfo.pfID == GameMessages.PlatformID.Official)
            {
                LocalPlayerDatabase.PlatformAutoLogin(accountInfo.accountName, accountInfo.loginKey, PrepareGameInfo, () =>
                {
                    UILobby.Current.ShowMessageBoxOK(Localization.MsgBoxTouristLogin, Localization.MsgBoxOK, Localization.MsgBoxTitle, LoginAsTourist);//游客账号自动登录
                });
            }
            else
            {
                LoginAsTourist();
            }
        }
        else
        {
            LoginAsTourist(); 
        }
    }

    /// <summary>
    /// 无历史账户时，登录
    /// </summary>
    void LoginAsTourist()
    {
        Debug.Log("LoginAsTourist");
        // Any tourist login failure reloads the scene and starts the whole flow over.
        LocalPlayerDatabase.TouristLogin(PrepareGameInfo, Reload);//游客登录
    }

    /// <summary>
    /// check guide before loading level
    /// </summary>
    void PrepareGameInfo()
    {
        // The guide state is refreshed first, because StartLoadScene reads IsGuideComplete to
        // choose the next scene; if the refresh fails, the scene is reloaded.
        GameHttpSequence sequence = new GameHttpSequence();
        sequence.Add(() => LocalPlayerDatabase.RefreshGuide());
        sequence.Run(() => 
        {
            StartCoroutine(StartLoadScene());
        }, Reload);
    }

    //game logic error, reload the current scene
    void Reload()
    {
        // Reloading by build index restarts the update, login and loading from the start.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
