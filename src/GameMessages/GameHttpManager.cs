/*
 * Queues typed HTTP requests and sends them one at a time from a persistent singleton, posting
 * each as a form to the server URL and parsing the JSON reply into the response type chosen by the
 * request's generic argument. Send only enqueues; Update starts a SendRequest coroutine when
 * nothing is in flight, and the m_IsReLogining flag acts as the shared busy marker until success,
 * failure or relogin clears it. GetErrorMessage decides between success and failure, and ShowError
 * then chooses among retry, relogin and plain-tip dialogs. The GameMessages namespace holds the
 * request and response classes this manager serializes.
 */
using UnityEngine;
using Delegates;
using System;
using System.Collections;
using System.Collections.Generic;
using LightNet;

using UnityEngine.SceneManagement;
using SimpleJson;

using GameMessages;


public class GameHttpManager : MonoBehaviour
{
    /// <summary>
    /// Scene that OnRelogin loads after discarding every queued request.
    /// </summary>
    public string m_ReloginScene;
    /// <summary>
    /// Passed to UIWait.Show only for requests that carry at least one callback.
    /// </summary>
    public UIWait m_Waiting;

    #region RequestItem
    
    /// <summary>
    /// Queue entry holding what SendRequest needs; onResponse is stored as a plain object and
    /// invoked through reflection because its generic type varies per request.
    /// </summary>
    class RequestItem: GameMessages.HttpAsyncCallback
    {
        public string url;
        public object request;
        public object onResponse;
        public Type typeResponse;
    }

    #endregion

    #region Init / Update
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own GameObject, so every
    /// caller reaches the same queue.
    /// </summary>
    static public GameHttpManager Inst;

    RequestItem m_CurrRequestItem;
    Queue<RequestItem> m_Requestings = new Queue<RequestItem>();

    /// <summary>
    /// Despite its name this is the in-flight marker: true from dequeue until success, a non-retry
    /// failure or relogin, and while it is set Update dequeues nothing.
    /// </summary>
    private bool m_IsReLogining = false;
    private string m_HttpServer;
    /// <summary>
    /// Setting the URL also reconciles stored account history with the new server and device.
    /// </summary>
    public string URL { get { return m_HttpServer; } set { m_HttpServer = value; ValidateHistoryAccounts(); } }

    void Awake()
    {
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }

        Inst = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Clears history accounts when a stored server or device ID exists and differs from the
    /// current one; an empty stored value never clears. Example: stored server A, new URL B clears;
    /// stored empty, new URL B keeps history, and B is then saved for the next comparison.
    /// </summary>
    void ValidateHistoryAccounts()
    {
        string oldServer = PlayerPrefs.GetString("LastHttpServer");
        string oldDevice = PlayerPrefs.GetString("LastVirtualDeviceID");
        if ((!string.IsNullOrEmpty(oldServer) && oldServer != m_HttpServer) ||
            (!string.IsNullOrEmpty(oldDevice) && oldDevice != VirtualUniqueDeviceID.cacheID))
        {
            LocalPlayerDatabase.ClearHistoryAccounts();
        }
        PlayerPrefs.SetString("LastHttpServer", m_HttpServer);
        PlayerPrefs.SetString("LastVirtualDeviceID", VirtualUniqueDeviceID.cacheID);
    }

    void Update()
    {
        // Starts at most one request per frame and only when the previous one has finished, so
        // requests run strictly in enqueue order.
        if (m_Requestings.Count > 0 && !m_IsReLogining)
        {
            m_IsReLogining = true;
            m_CurrRequestItem = m_Requestings.Dequeue();
            StartCoroutine(SendRequest(m_CurrRequestItem));
        }
    }
    #endregion

    #region Common Send (no response)

    /// <summary>
    /// Only enqueues; the request is sent on a later Update. The returned object is the queue entry
    /// itself, so onSuccess or onFailure assigned on it before the coroutine reads them still take
    /// effect.
    /// </summary>
    public HttpAsyncCallback Send<R>(HttpRequestBase<R> request,
        ObjectCallback<R> onResponse = null,
        VoidCallback onSuccess = null,
        VoidCallback onFailure = null)
        where R : HttpResponseBase, new()
    {
        RequestItem reqItem = new RequestItem();
        // The URL is captured at enqueue time; changing URL afterwards does not redirect already
        // queued requests.
        reqItem.url = m_HttpServer;
        reqItem.request = request;
        reqItem.onResponse = onResponse;
        reqItem.typeResponse = typeof(R);
        reqItem.onSuccess = onSuccess;
        reqItem.onFailure = onFailure;
        m_Requestings.Enqueue(reqItem);

        return reqItem;
    }

    /// <summary>
    /// Single reused argument array for DynamicInvoke; it keeps a reference to the last response
    /// until the next successful call overwrites it.
    /// </summary>
    object[] m_onRespParams = new object[] { null };

    IEnumerator SendRequest(RequestItem item)
    {
        // Requests with no callbacks at all run without the waiting overlay.
        bool runUI = (item.onResponse != null || item.onSuccess != null || item.onFailure != null);

        if (runUI) UIWait.Show(m_Waiting, false);

        // The request object is encoded by LightMessageEncoder into form fields and posted to the
        // captured URL.
        WWWForm mForm = LightMessageEncoder.PackMessageWWWForm(item.request);
        WWW www = new WWW(item.url, mForm);
        yield return www;

        if (runUI) UIWait.Hide();

        // Transport errors always offer both Retry and Relogin, and no onFailure is attached on
        // this path.
        if (!string.IsNullOrEmpty(www.error))
        {
            this.ShowError(string.Format(Localization.MsgBoxHttpError, www.error), true, true, null);
            Debug.LogWarning(string.Format("{0}:{1}", item.request.GetType().Name, www.error));
        }
        else
        {
            bool hasReLoginError = false;
            string respStr = www.text;
            // A parse failure yields null here, and GetErrorMessage then falls back to reading the
            // raw text.
            HttpResponseBase respObj = ParseJson(respStr, item.typeResponse);
            string errorMsg = GetErrorMessage(respObj, respStr, item.request, ref hasReLoginError);

            // Null means success; any non-null string is the formatted message for the dialog.
            if (errorMsg == null)
            {
                try
                {
                    System.Delegate onResponseDelegate = item.onResponse as System.Delegate;
                    if (onResponseDelegate != null)
                    {
                        m_onRespParams[0] = respObj;
                        onResponseDelegate.DynamicInvoke(m_onRespParams);
                    }
                }
                catch (System.Exception ex)
                {
                    // DynamicInvoke wraps what the callback threw.
                    Debug.LogWarning((ex.InnerException ?? ex).ToString());
                }

                // Runs after onResponse even if that callback threw, since the exception is caught
                // above.
                if (item.onSuccess != null)
                {
                    item.onSuccess();
                }

                // Clearing the flag lets the next Update dequeue the following request.
                m_IsReLogining = false;
            }
            else
            {
                this.ShowError(errorMsg, hasReLoginError, false, item.onFailure);
            }
        }
    }

    /// <summary>
    /// Returns null instead of throwing on malformed or non-JSON text.
    /// </summary>
    HttpResponseBase ParseJson(string respStr, Type typeResponse)
    {
        HttpResponseBase respObj = null;

        try
        {
            respObj = JsonUtility.FromJson(respStr, typeResponse) as HttpResponseBase;
        }
        catch (System.Exception)
        {
            // Error been dealed in .GetErrorMessage
        }

        return respObj;
    }

    /// <summary>
    /// Works in three stages: an unparseable reply becomes a relogin error showing the raw text;
    /// otherwise the error code comes from the typed response or the fallback parse; a non-zero
    /// code is looked up in the error table. If the fallback parse succeeds with code 0, null is
    /// returned and the caller treats it as success with a null response.
    /// </summary>
    string GetErrorMessage(HttpResponseBase respObj, string respStr, object request, ref bool hasReLoginError)
    {
        int errorID = 0;
        string exception = null;

        if (respObj == null && !TryGetErrorCode(respStr, out errorID, out exception))
        {
            hasReLoginError = true;
            Debug.LogWarning(string.Format("{0}:{1}\n{2}", request.GetType().Name, respStr, exception));

            return string.Format(Localization.MsgBoxHttpError, respStr);
        }

        // A typed response overrides anything the fallback produced; errorCode 0 there means
        // success.
        if (respObj != null && respObj.errorCode != 0)
        {
            exception = respObj.errorMsg;
            errorID = respObj.errorCode;
        }

        if (errorID != 0)
        {
            // Unknown codes show their number and leave hasReLoginError false. Example: code 5
            // with no table entry shows the message built from "5"; a listed code shows its Error
            // text and takes CanReLogin from the entry.
            ErrorInfo errorInfo = LocalResources.ErrorTable.Find(errorID);
            string strid = errorID.ToString();
            if (errorInfo != null)
            {
                strid = errorInfo.Error;
                hasReLoginError = errorInfo.CanReLogin;
            }

            Debug.LogWarning(string.Format("{0}:{1}\n{2}", request.GetType().Name, strid, exception));

            return string.Format(Localization.MsgBoxHttpError, strid);
        }

        return null;
    }

    /// <summary>
    /// Reads errorMsg and errorCode with the SimpleJson parser; both keys must be present, and a
    /// missing key is logged and treated as not found.
    /// </summary>
    bool TryGetErrorCode(string text, out int errorID, out string exception)
    {
        try
        {
            JsonObject jObj = SimpleJson.SimpleJson.DeserializeObject(text) as JsonObject;
            if (jObj != null)
            {
                try
                {
                    exception = jObj["errorMsg"].ToString();
                    // The result depends only on whether errorCode parses as an int; errorMsg is
                    // already assigned by then.
                    return int.TryParse(jObj["errorCode"].ToString(), out errorID);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning(ex);
                }
            }
        }
        catch (System.Exception)
        {
        }

        // Reached on any failure, resetting both outputs so callers never see partial values.
        errorID = 0;
        exception = null;

        return false;
    }

    /// <summary>
    /// canRetry is set only by transport errors, and hasReLoginError comes from the reply or error
    /// table; together they select one of four outcomes.
    /// </summary>
    public void ShowError(string errorMsg, bool hasReLoginError, bool canRetry, Delegates.VoidCallback onFailure)
    {
        // With no lobby UI nothing is shown; the request fails at once and the queue moves on.
        if (UILobby.Current != null)
        {
            // Retry resends the same entry; Relogin drops the queue and changes scene.
            if (hasReLoginError && canRetry)
            {
                UILobby.Current.ShowMessageBoxYesNo(errorMsg,
                    Localization.MsgBoxRetry, Localization.MsgBoxReLogin, Localization.MsgBoxTitle,
                    OnRetry, OnRelogin);
            }
            else if (hasReLoginError)
            {
                // Choosing Relogin ends the request through OnRelogin; choosing OK clears the busy
                // flag and reports failure.
                UILobby.Current.ShowMessageBoxYesNo(errorMsg,
                    Localization.MsgBoxReLogin, Localization.MsgBoxOK, Localization.MsgBoxTitle,
                    OnRelogin, delegate()
                    {
                        m_IsReLogining = false;
                        if (onFailure != null)
                        {
                            onFailure();
                        }
                    });
            }
            else if (canRetry)
            {
                // Retry keeps the busy flag set so the queue stays paused; OK releases it and
                // reports failure.
                UILobby.Current.ShowMessageBoxYesNo(errorMsg,
                    Localization.MsgBoxRetry, Localization.MsgBoxOK, Localization.MsgBoxTitle,
                    OnRetry, delegate()
                    {
                        m_IsReLogining = false;
                        if (onFailure != null)
                        {
                            onFailure();
                        }
                    });
            }
            else
            {
                // Non-interactive path: the queue is released before the tip shows, so the next
                // request can start on the next frame.
                m_IsReLogining = false;
                UILobby.Current.ShowTips(errorMsg, 1);

                if (onFailure != null)
                {
                    onFailure();
                }
            }
        }
        else
        {
            m_IsReLogining = false;
            if (onFailure != null)
            {
                onFailure();
            }
        }
    }

    /// <summary>
    /// Resends the entry currently in flight; m_IsReLogining stays true, so no other request starts
    /// meanwhile.
    /// </summary>
    void OnRetry()
    {
        StartCoroutine(SendRequest(m_CurrRequestItem));
    }

    /// <summary>
    /// Pending requests are dropped without their onFailure callbacks being invoked.
    /// </summary>
    void OnRelogin()
    {
        m_IsReLogining = false;
        m_Requestings.Clear();
        SceneManager.LoadScene(m_ReloginScene);
    }
    #endregion
}

namespace GameMessages
{
    /// <summary>
    /// Base of the queue entry and the handle Send returns, so callers can attach completion
    /// callbacks.
    /// </summary>
    public class HttpAsyncCallback
    {
        public Delegates.VoidCallback onSuccess;
        public Delegates.VoidCallback onFailure;
    }

    [Serializable]
    public class SkinInfo
    {
        public int skinID;
        public int expiredTimeStamp;
        /// <summary>
        /// A negative stamp maps to -1; otherwise the time left until expiredTimeStamp, clamped at
        /// 0. Example: stamp 1000 and current 900 give 100; current 1100 gives 0.
        /// </summary>
        public int expiredTime
        {
            get
            {
                if (expiredTimeStamp < 0)
                    return -1;
                else
                    return Math.Max(0, expiredTimeStamp - UtcTimeStamp.update);
            }
        }
    }

    [Serializable]
    public class SkinStoreItemInfo
    {
        public int skinID;
        public int costCoin;
        public int costDiamond;
        public int costCoupon;
        public int sellStartTimeStamp;
        public int sellEndTimeStamp;
        public int showPriority;
        public int expiredTime;
    }

    [Serializable]
    public class PlayerPublicInfo
    {
        public string accountName;
        public string ip;
        public string iconURL;
        public int sex;
        public int age;
        public int grade;
    }

    [Serializable]
    public class AreaIP
    {
        public string ip;
        public int areaID;
        public int port;
        public int portUdp;
        public int room;
    }

    /// <summary>
    /// The type parameter fixes which response class Send parses the reply into.
    /// </summary>
    public class HttpRequestBase<T> where T : HttpResponseBase
    {
    }

    /// <summary>
    /// These initializers read LocalPlayerDatabase when the request object is constructed, not when
    /// it is sent, so a request built before login carries the values current at that time.
    /// </summary>
    public class HttpRequestCommon<T> : HttpRequestBase<T> where T : HttpResponseBase
    {
        public string authKey = LocalPlayerDatabase.LoginInfo.authKey;
        public string accountName = LocalPlayerDatabase.LoginInfo.accountName;
        public uint roleID = LocalPlayerDatabase.LoginInfo.roleID;
        public string deviceID = VirtualUniqueDeviceID.cacheID;
    }

    /// <summary>
    /// Every response carries these two fields; GetErrorMessage treats errorCode 0 as success.
    /// </summary>
    public class HttpResponseBase
    {
        public int errorCode;
        public string errorMsg;
    }

    //  账号登陆请求
    [Serializable]
    [MessageID(30001)]
    public class HttpRequestLogin : HttpRequestBase<HttpResponseLogin>
    {
        /// <summary>
        /// The login request derives from HttpRequestBase directly, so it carries none of the
        /// session fields of HttpRequestCommon.
        /// </summary>
        public string openID;
        public string openKey;
        public int pfID;
    }

    //  账号登陆响应
    [Serializable]
    public class HttpResponseLogin : HttpResponseBase
    {
        public string authKey;
        public string accountName;
        public uint roleID;
        public int serverTimeStamp;
        public int changeAccountNameTimeStamp;
    }

    //  主界面请求个人数据
    [Serializable]
    [MessageID(30002)]
    public class HttpRequestPlayerInfo : HttpRequestCommon<HttpResponsePlayerInfo>
    {
        /// <summary>
        /// Defaults to the logged-in role; callers overwrite it to query another player.
        /// </summary>
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }

    [Serializable]
    public class HttpResponsePlayerInfo : HttpResponseBase
    {
        public PlayerPublicInfo publicInfo;
        public string phone;
        public int gold;
        public int diamonds;
        public int coupons;
        public int gradeRank;
        public int trophyCount;
        public int trophyRank;
        public int historyScore;
        public int scoreRank;
        public int killCount;
        public int killRank;
        public int maxContinueKill;
        public int championCount;
        public int serverOverDayTimeStamp;
        public bool isInGame;

        public SkinInfo[] skinsOwned;
        public SkinInfo currentSkin;

        public int followNum;
        public int fansNum;
        public int flowerTotalNum;
        public int flowerSenderNum;
    }

    //  获取游戏奖励（冒号标准，和本局得分无关，打底的生存奖励）
    [Serializable]
    [MessageID(30003)]
    public class HttpRequestGameRewards : HttpRequestCommon<HttpResponseGameRewards>
    {
    }

    [Serializable]
    public class HttpResponseGameRewards : HttpResponseBase
    {
        public int rewardCoins;

        //  如果和上次请求的值有差异，
        //  且新的 grade 大于 LocalPlayerDatabase.SummaryInfo.grade，
        //  证明玩家已经升级了
        public int newGrade;
    }

    //  皮肤商城信息请求
    [Serializable]
    [MessageID(30004)]
    public class HttpRequestSkinStore : HttpRequestCommon<HttpResponseSkinStore>
    {
    }

    [Serializable]
    public class HttpResponseSkinStore : HttpResponseBase
    {
        public SkinStoreItemInfo[] skins;
    }

    //  购买皮肤请求
    [Serializable]
    [MessageID(30005)]
    public class HttpRequestBuySkin : HttpRequestCommon<HttpResponseBuySkin>
    {
        public int skinID;
    }

    [Serializable]
    public class HttpResponseBuySkin : HttpResponseBase
    {
        public SkinInfo skin;
    }

    // 改变皮肤请求
    [Serializable]
    [MessageID(30006)]
    public class HttpRequestChangeSkin : HttpRequestCommon<HttpResponseChangeSkin>
    {
        public int skinID;
    }

    [Serializable]
    public class HttpResponseChangeSkin : HttpResponseBase
    {
        public int skinID;
    }

    //  开始游戏请求
    [Serializable]
    [MessageID(30007)]
    public class HttpRequestStartGame : HttpRequestCommon<HttpResponseStartGame>
    {
        public uint followID;
        public bool join;
        public int playMode;
    }

    [Serializable]
    public class HttpResponseStartGame : HttpResponseBase
    {
        public string gameAuthKey;
        public uint time;
        public uint followID;
        public AreaIP[] areaIPs;
    }

    //  查看公告请求
    [Serializable]
    [MessageID(30008)]
    public class HttpRequestNotice : HttpRequestCommon<HttpResponseNotice>
    {
    }

    [Serializable]
    public class HttpResponseNotice : HttpResponseBase
    {
        public string notice;
        public string contact1;
        public string contact2;
    }

    //  匿名提交意见
    [Serializable]
    [MessageID(30009)]
    public class HttpRequestSubmitAdvice : HttpRequestCommon<HttpResponseBase>
    {
        /// <summary>
        /// Uses the bare response type, so only errorCode and errorMsg come back.
        /// </summary>
        public string advice;
    }

    //  修改账户名称
    [Serializable]
    [MessageID(30010)]
    public class HttpRequestResetAccountName : HttpRequestCommon<HttpResponseResetAccountName>
    {
        public string newAccountName;
        public string phone;
        public string phoneAuthCode;
    }

    //  修改账户名称
    [Serializable]
    public class HttpResponseResetAccountName : HttpResponseBase
    {
        public string newAccountName;
    }

    //  修改性别和年龄
    [Serializable]
    [MessageID(30011)]
    public class HttpRequestResetSexAge : HttpRequestCommon<HttpResponseResetSexAge>
    {
        public int sex;
        public int age;
    }

    //  修改性别和年龄
    [Serializable]
    public class HttpResponseResetSexAge : HttpResponseBase
    {
        public int sex;
        public int age;
    }


    //  查看排行榜
    [Serializable]
    [MessageID(30012)]
    public class HttpRequestRanks : HttpRequestCommon<HttpResponseRanks>
    {
        //  RankType
        public int rankType;

        //  number of items getting
        public int num;
        public int startID;
        public int endID;
    }

    //  响应详情
    [Serializable]
    public class HttpResponseRanks : HttpResponseBase
    {
        public string[] names;
        public string[] icons;
        public uint[] roleID;
        public int[] sex;

        public int[] param1;
        public int[] param2;

        public int selfRank;
    }

    //  查看关注和粉丝列表
    [Serializable]
    [MessageID(30013)]
    public class HttpRequestFollowList : HttpRequestCommon<HttpResponseFollowList>
    {
    }

    [Serializable]
    public class HttpResponseFollowList : HttpResponseBase
    {
        public uint[] followIDs;
        public uint[] friendIDs;
    }
    
    //  查看关注和粉丝详情
    [Serializable]
    [MessageID(30014)]
    public class HttpRequestFollowDetails : HttpRequestCommon<HttpResponseFollowDetails>
    {
        //  type  0-follow 1-fans
        public int followType;
        public int startID;
        public int endID;
    }

    [Serializable]
    public class HttpResponseFollowDetails : HttpResponseBase
    {
        public string[] names;
        public string[] icons;
        public uint[] roleID;
        public int[] grade;
        public int[] status;
        public int[] lastestStatus;
        public int[] sex;
        public string[] ips;
    }


    //  关注某人
    [Serializable]
    [MessageID(30015)]
    public class HttpRequestFollow : HttpRequestCommon<HttpResponseFollow>
    {
        //  RoleID of person to follow
        public uint followRoleID;
    }

    /// <summary>
    /// The friend flag reports whether the follow is now mutual.
    /// </summary>
    public class HttpResponseFollow : HttpResponseBase
    {
        //  is mutual follow
        public bool friend;
    }

    //  取消关注某人
    [Serializable]
    [MessageID(30016)]
    public class HttpRequestCancelFollow : HttpRequestCommon<HttpResponseBase>
    {
        public uint followRoleID;
    }

    //  查找玩家
    [Serializable]
    [MessageID(30017)]
    public class HttpRequestSearchAccount : HttpRequestCommon<HttpResponseFollowDetails>
    {
        /// <summary>
        /// Reuses the follow-details response shape for search results.
        /// </summary>
        public string searchAccountName;
    }

    [Serializable]
    [MessageID(30018)]
    public class HttpRequestRelationCount : HttpRequestCommon<HttpResponseRelationCount>
    {
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }

    [Serializable]
    public class HttpResponseRelationCount : HttpResponseBase
    {
        public int followNum;
        public int fansNum;
        public int flowerTotalNum;
        public int flowerSenderNum;
    }

    //  开始 申请头像上传
    [Serializable]
    [MessageID(30020)]
    public class HttpRequestStartUploadPhoto : HttpRequestCommon<HttpResponseStartUploadPhoto>
    {
    }

    [Serializable]
    public class HttpResponseStartUploadPhoto : HttpResponseBase
    {
        public int id;
        public string uploadIconURL;   //  上传图标url
        public string uploadFullURL;   //  上传原图url
        public string sign;         //  签名
    }

    [Serializable]
    [MessageID(30021)]
    public class HttpRequestEndUploadPhoto : HttpRequestCommon<HttpResponseEndUploadPhoto>
    {
        public int id;
    }

    [Serializable]
    public class HttpResponseEndUploadPhoto : HttpResponseBase
    {
        public int id;
        public string iconURL;
        public string fullURL;          //  原图url
        public int reviewState;     //  头像审核状态, 0-需审核， 1-不需审核
    }

    //  头像列表
    [Serializable]
    [MessageID(30022)]
    public class HttpRequestPhotoList : HttpRequestCommon<HttpResponsePhotoList>
    {
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }
}
