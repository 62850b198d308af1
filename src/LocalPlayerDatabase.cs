/*
 * Keeps the signed-in player's client-side state in static fields: login results, player info,
 * store, photos, follows, settings, guide flags and a list of remembered accounts stored in
 * PlayerPrefs. Public methods build a request and either send it with GameHttpManager.Inst.Send or
 * chain several steps with GameHttpSequence. The private OnHttp handlers then store or patch each
 * response into the static fields and raise the matching Changed callback through Invoke. Login
 * flows run in order: a platform request fills PlatformLoginInfo, Login sends its openID and
 * openKey, and player info, follow list and settings are then fetched. Many handlers edit
 * PlayerInfo, PhotoList, Follows or Settings in place, so those must already have been loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class LocalPlayerDatabase
{
    /// <summary>
    /// Change notifications raised through Invoke after the matching field is replaced or edited; a
    /// null delegate simply means nobody is listening.
    /// </summary>
    public static Delegates.VoidCallback OnNoticeChanged;
    public static Delegates.VoidCallback OnTopOneChanged;
    public static Delegates.VoidCallback OnHistoryAccountsChanged;
    public static Delegates.VoidCallback OnLoginInfoChanged;
    public static Delegates.VoidCallback OnPlayerInfoChanged;
    public static Delegates.VoidCallback OnStoreInfoChanged;
    public static Delegates.VoidCallback OnPhotoListChanged;
    public static Delegates.VoidCallback OnFollowListChanged;
    public static Delegates.VoidCallback OnShareInfoChanged;
    /// <summary>
    /// Last response of each kind as stored by the handlers below; each stays null until its first
    /// successful request, and several are later edited in place rather than replaced.
    /// </summary>
    public static GameMessages.HttpResponsePhotoList PhotoList;
    public static GameMessages.HttpResponseShareInfo ShareInfo;
    public static GameMessages.HttpResponsePlayerInfo PlayerInfo;
    public static GameMessages.HttpResponseRanks TopOne;
    public static GameMessages.HttpResponseSkinStore SkinStoreInfo;
    public static GameMessages.HttpResponseNotice NoticeInfo;
    public static GameMessages.HttpResponseLogin LoginInfo;
    /// <summary>
    /// Remembered accounts with the most recent first, since UpdateHistoryAccounts inserts at index
    /// 0; filled from PlayerPrefs by the static constructor and written back by
    /// SaveHistoryAccounts.
    /// </summary>
    public static List<HistoryAccount> HistoryAccounts;
    public static GameMessages.PlatformResponseLogin PlatformLoginInfo;
    /// <summary>
    /// Platform of the current or in-progress login; Login sets it before sending so that
    /// OnHttpLogin can choose which key to remember, and OnPlatformLogin sets it to Official.
    /// </summary>
    public static GameMessages.PlatformID LoginPlatformID;
    public static GameMessages.HttpResponseFollowList Follows;
    public static GameMessages.HttpResponseSettings Settings;
    public static GameMessages.HttpResponseStartUploadPhoto UploadPhotoInfo;
    public static GameMessages.HttpResponseGradeSummaryRank GradeSummaryInfo;

    /// <summary>
    /// Guide id mapped to a completed flag; created lazily so that LocalResources.GuideTable is
    /// only read the first time a flag is needed.
    /// </summary>
    private static Dictionary<int, bool> s_complete;
    /// <summary>
    /// Every access goes through InitializeGuideValues, so the dictionary already holds a false
    /// entry for each guide id in the table before any read or write.
    /// </summary>
    private static Dictionary<int, bool> _complete
    {
        get
        {
            InitializeGuideValues();
            return s_complete;
        }
    }

    /// <summary>
    /// Loading here means HistoryAccounts is filled before any other member of the class is used,
    /// so the login handlers can edit it directly.
    /// </summary>
    static LocalPlayerDatabase()
    {
        HistoryAccounts = GetHistoryAccounts();
    }

    /// <summary>
    /// Two-step login: the platform auto-login request is sent first, then Login is called with the
    /// platform's openID and openKey. The second step is a lambda, so PlatformLoginInfo is read
    /// when that step is called, after OnPlatformLogin has stored the new response, rather than
    /// when the sequence is built.
    /// </summary>
    public static GameMessages.HttpAsyncCallback PlatformAutoLogin(string name, string loginKey, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        // The wrapper records the login fields now, before any step runs; if the sequence reports
        // failure it removes this account name from history, puts the recorded fields back and
        // then calls onFailure.
        var log = new LoginFailureWrapper(name, onFailure);
        var auto = new GameMessages.PlatformRequestAutoLogin();
        auto.accountName = name;
        auto.loginKey = loginKey;
        var sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(auto, OnPlatformLogin));
        sequence.Add(() => Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official));
        return sequence.Run(onComplete, log);
    }

    /// <summary>
    /// Binds a phone and password to an open ID through the platform, then logs in with the
    /// credentials the platform returns, like the other platform flows.
    /// </summary>
    public static GameMessages.HttpAsyncCallback PlatformBind(string openID, string phone, string authCode, string password, GameMessages.PlatformID pfID, Delegates.VoidCallback onComplete = null)
    {
        // Built without a name, so a failure removes only a history entry whose accountName is
        // null, but it still saves the list and restores the login fields.
        var log = new LoginFailureWrapper();
        var bind = new GameMessages.PlatformRequestBind();
        bind.openID = openID;
        bind.phone = phone;
        bind.phoneAuthCode = authCode;
        // The bind request carries a SHA1Encode hash of the password, while PlatformPasswordLogin
        // and PlatformPhoneLogin put the string they receive straight into their requests.
        bind.password = MathUtility.SHA1Encode(password);
        bind.pfID = (int)pfID;
        var sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(bind, OnPlatformLogin));
        sequence.Add(() => Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official));
        return sequence.Run(onComplete, log);
    }

    public static GameMessages.HttpAsyncCallback PlatformPasswordLogin(string name, string password, Delegates.VoidCallback onComplete = null)
    {
        var log = new LoginFailureWrapper(name);
        var login = new GameMessages.PlatformRequestPasswordLogin();
        login.accountName = name;
        login.password = password;
        var sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(login, OnPlatformLogin));
        sequence.Add(() => Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official));
        return sequence.Run(onComplete, log);
    }

    public static GameMessages.HttpAsyncCallback PlatformPhoneLogin(string phone, string authCode, string newPassword, Delegates.VoidCallback onComplete = null)
    {
        LoginFailureWrapper log = new LoginFailureWrapper();
        GameMessages.PlatformRequestPhoneLogin login = new GameMessages.PlatformRequestPhoneLogin();
        login.newPassword = newPassword;
        login.phone = phone;
        login.phoneAuthCode = authCode;
        GameHttpSequence sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.PlatformResponseLogin>(login, OnPlatformLogin));
        sequence.Add(() => Login(PlatformLoginInfo.openID, PlatformLoginInfo.openKey, GameMessages.PlatformID.Official));
        return sequence.Run(onComplete, log);
    }

    /// <summary>
    /// A single request with no response handler; nothing is stored locally and no failure callback
    /// is passed.
    /// </summary>
    public static GameMessages.HttpAsyncCallback PlatformPhoneAuthCode(string phone, GameMessages.PhoneAuthCodeReason reason, Delegates.VoidCallback onComplete = null)
    {
        GameMessages.PlatformRequestPhoneAuthCode request = new GameMessages.PlatformRequestPhoneAuthCode();
        request.phone = phone;
        request.reason = (int)reason;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, null, onComplete, null);
    }

    /// <summary>
    /// Tourist login sends the device id as the open ID with an empty key and skips the platform
    /// step, so PlatformLoginInfo keeps whatever value it had before.
    /// </summary>
    public static GameMessages.HttpAsyncCallback TouristLogin(Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        return Login(VirtualUniqueDeviceID.DeviceID, string.Empty, GameMessages.PlatformID.Tourist, onComplete, onFailure);
    }

    /// <summary>
    /// OnHttpPlayerInfo replaces PlayerInfo as a whole, discarding any local edits such as currency
    /// or follow-count changes made since the last refresh.
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshPlayerInfo(Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponsePlayerInfo>(new GameMessages.HttpRequestPlayerInfo(), OnHttpPlayerInfo, onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback RefreshTopOne(Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.HttpRequestRanks ranks = new GameMessages.HttpRequestRanks();
        ranks.rankType = 3;
        ranks.startID = 0;
        ranks.endID = 0;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseRanks>(ranks, OnHttpTopOneInfo, onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback RefreshStore(Delegates.VoidCallback onComplete = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseSkinStore>(new GameMessages.HttpRequestSkinStore(), OnHttpSkinStore, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback RefreshNotice(Delegates.VoidCallback onComplete = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseNotice>(new GameMessages.HttpRequestNotice(), OnHttpNotice, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback RefreshGradeSummary(Delegates.VoidCallback onComplete = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseGradeSummaryRank>(new GameMessages.HttpRequestGradeSummaryRank(), OnHttpGradeSummary, onComplete, null);
    }

    /// <summary>
    /// guideIds and the requested field names are both taken from GuideTable in the same order, and
    /// OnHttpGuide pairs response values with ids by index, so values[i] must answer fields[i].
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshGuide(Delegates.VoidCallback onComplete = null)
    {
        int[] guideIds = LocalResources.GuideTable.Select(_ => _.Id).ToArray();
        var request = new GameMessages.HttpRequestGetStorage();
        request.fields = LocalResources.GuideTable.Select(_ => _.FlagName).ToArray();
        // The lambda captures the id array built above so the handler can map each returned value
        // back to its guide.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseGetStorage>(request, _ => OnHttpGuide(_, guideIds), onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback RefreshPhotoList(Delegates.VoidCallback onComplete = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponsePhotoList>(new GameMessages.HttpRequestPhotoList(), OnHttpPhotoList, onComplete, null);
    }

    /// <summary>
    /// On success OnHttpBuySkin adds the skin locally and subtracts its store prices, so
    /// SkinStoreInfo must already list this skin.
    /// </summary>
    public static GameMessages.HttpAsyncCallback BuySkin(int skinID, Delegates.VoidCallback onComplete = null)
    {
        GameMessages.HttpRequestBuySkin buy = new GameMessages.HttpRequestBuySkin();
        buy.skinID = skinID;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBuySkin>(buy, OnHttpBuySkin, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback ChangeSkin(int skinID, Delegates.VoidCallback onComplete = null)
    {
        GameMessages.HttpRequestChangeSkin skin = new GameMessages.HttpRequestChangeSkin();
        skin.skinID = skinID;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseChangeSkin>(skin, OnHttpChangeSkin, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback SubmitAdvice(string text, Delegates.VoidCallback onComplete = null)
    {
        GameMessages.HttpRequestSubmitAdvice advice = new GameMessages.HttpRequestSubmitAdvice();
        advice.advice = text;
        // Reads the account name from LoginInfo, so this may only be called after a login has
        // succeeded.
        advice.accountName = LoginInfo.accountName;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(advice, null, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback ChangeSexAndAge(int sex, int age, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.HttpRequestResetSexAge reset = new GameMessages.HttpRequestResetSexAge();
        reset.age = age;
        reset.sex = sex;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseResetSexAge>(reset, OnHttpChangeSexAndAge, onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback ChangeAccountName(string newName, string phone, string authCode, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.HttpRequestResetAccountName reset = new GameMessages.HttpRequestResetAccountName();
        reset.newAccountName = newName;
        reset.phone = phone;
        reset.phoneAuthCode = authCode;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseResetAccountName>(reset, OnHttpChangeAccountName, onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback ChangePassword(string newPassword, string phone, string authCode, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.PlatformRequestResetPassword reset = new GameMessages.PlatformRequestResetPassword();
        reset.newPassword = newPassword;
        reset.phone = phone;
        reset.phoneAuthCode = authCode;
        return GameHttpManager.Inst.Send<GameMessages.PlatformResponseResetPassword>(reset, OnHttpChangePassword, onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback ChangeIcon(int id, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        // The id is captured for the handler, which looks up the matching icon URL in PhotoList
        // rather than taking it from the response.
        int iconId = id;
        GameMessages.HttpRequestChangePlayerIcon request = new GameMessages.HttpRequestChangePlayerIcon();
        request.id = iconId;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, _ => OnHttpChangeIcon(iconId), onComplete, onFailure);
    }

    /// <summary>
    /// Four steps: the start request stores upload URLs, sign and id in UploadPhotoInfo, two
    /// uploads send JPG encodings of the icon and full textures, and the end request registers the
    /// photo. The later steps are lambdas, so UploadPhotoInfo is read and the textures are encoded
    /// only when each step is called.
    /// </summary>
    public static GameMessages.HttpAsyncCallback UploadPhoto(Texture2D icon, Texture2D full, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameHttpSequence sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.HttpResponseStartUploadPhoto>(new GameMessages.HttpRequestStartUploadPhoto(), OnHttpStartUploadPhoto));
        // JPG quality comes from GameSettings at the moment this step is called, cast to int for
        // EncodeToJPG.
        sequence.Add(() => GameUploadManager.Inst.Upload(UploadPhotoInfo.uploadIconURL, UploadPhotoInfo.sign, icon.EncodeToJPG((int)GameSettings.Inst.m_PhotoQuality)));
        sequence.Add(() => GameUploadManager.Inst.Upload(UploadPhotoInfo.uploadFullURL, UploadPhotoInfo.sign, full.EncodeToJPG((int)GameSettings.Inst.m_PhotoQuality)));
        sequence.Add(() =>
        {
            GameMessages.HttpRequestEndUploadPhoto end = new GameMessages.HttpRequestEndUploadPhoto();
            end.id = UploadPhotoInfo.id;
            return GameHttpManager.Inst.Send<GameMessages.HttpResponseEndUploadPhoto>(end, OnHttpEndUploadPhoto);
        });
        // Unlike the login flows, a failure here goes straight to onFailure without restoring any
        // state.
        return sequence.Run(onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback DeletePhoto(int id, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        int photoId = id;
        GameMessages.HttpRequestDeletePhoto request = new GameMessages.HttpRequestDeletePhoto();
        request.id = photoId;
        // The handler removes the photo from PhotoList locally by id, so the list stays in step
        // with the server without being fetched again.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, _ => OnHttpDeletePhoto(photoId), onComplete, onFailure);
    }

    public static GameMessages.HttpAsyncCallback Follow(uint id, Delegates.VoidCallback onComplete = null)
    {
        uint idTmp = id;
        GameMessages.HttpRequestFollow f = new GameMessages.HttpRequestFollow();
        f.followRoleID = idTmp;
        // The response's friend flag decides whether the role is also added to friendIDs in the
        // local follow list.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseFollow>(f, _ => OnHttpFollow(_.friend, idTmp), onComplete);
    }

    public static GameMessages.HttpAsyncCallback CancelFollow(uint id, Delegates.VoidCallback onComplete = null)
    {
        uint idTmp = id;
        GameMessages.HttpRequestCancelFollow c = new GameMessages.HttpRequestCancelFollow();
        c.followRoleID = idTmp;
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(c, _ => OnHttpCancelFollow(idTmp), onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback SendFlower(uint id, Delegates.VoidCallback onComplete = null)
    {
        uint idTmp = id;
        GameMessages.HttpRequestSendFlower request = new GameMessages.HttpRequestSendFlower();
        request.receiverRoleID = id;
        // On success the flower cost from Settings is subtracted from local gold; Settings must
        // have been loaded, which Login does through RefreshSettings.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, _ =>
        {
            ChangeLocalCurrency(-Settings.flowerCostCoin, 0, 0);
            Debug.Log("SendFlower:" + idTmp);
        }, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback SendVoiceChat(Delegates.VoidCallback onComplete = null)
    {
        GameMessages.HttpRequestVoiceChat request = new GameMessages.HttpRequestVoiceChat();
        // Subtracts the voice chat cost from local gold using Settings, which must therefore
        // already be loaded.
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, _ =>
        {
            ChangeLocalCurrency(-Settings.voiceChatCostCoin, 0, 0);
        }, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback SetGuide(int guideID, Delegates.VoidCallback onComplete = null)
    {
        // The guide must exist in GuideTable; its flag name is the server storage field whose
        // value marks the guide as done.
        var flagName = LocalResources.GuideTable.Get(guideID).FlagName;

        int guideIDTmp = guideID;
        GameMessages.HttpRequestSetStorage request = new GameMessages.HttpRequestSetStorage();
        request.field = flagName;
        // OnHttpGuide treats any non-empty stored value as complete, so "1" reads back as true on
        // the next RefreshGuide.
        request.value = "1";
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseBase>(request, _ =>
        {
            // Set locally only after the server accepts the write, so a failed request leaves the
            // flag false.
            _complete[guideIDTmp] = true;
        }, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback RefreshShareInfo(Delegates.VoidCallback onComplete = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseShareInfo>(new GameMessages.HttpRequestShareInfo(), OnHttpShareInfo, onComplete, null);
    }

    public static GameMessages.HttpAsyncCallback RefreshFollowList(Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.HttpRequestFollowList request = new GameMessages.HttpRequestFollowList();
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowList>(request, OnHttpFollowList, onComplete, onFailure);
    }

    /// <summary>
    /// Copies the four counters into the existing PlayerInfo rather than replacing it, so every
    /// other field survives; no completion or failure callbacks are passed.
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshRelationCount()
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseRelationCount>(new GameMessages.HttpRequestRelationCount(),
            _ =>
            {
                PlayerInfo.followNum = _.followNum;
                PlayerInfo.fansNum = _.fansNum;
                PlayerInfo.flowerSenderNum = _.flowerSenderNum;
                PlayerInfo.flowerTotalNum = _.flowerTotalNum;
                Invoke(OnPlayerInfoChanged);
            }, null, null);
    }

    /// <summary>
    /// Replaces Settings as a whole; no Changed event exists for it, so readers pick up the new
    /// costs on their next access.
    /// </summary>
    public static GameMessages.HttpAsyncCallback RefreshSettings(Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        return GameHttpManager.Inst.Send<GameMessages.HttpResponseSettings>(new GameMessages.HttpRequestSettings(), _ =>
        {
            Settings = _;
            Debug.Log("RefreshSettings");
        }, onComplete, onFailure);
    }

    /// <summary>
    /// Drops every owned skin whose expiredTime is 0. The index advances only when nothing is
    /// removed, because RemoveAt shifts the next element into slot i. Callbacks fire only if
    /// something was actually removed.
    /// </summary>
    public static void ValidateLocalOwnedSkin()
    {
        bool remove = false;
        // Example: expiredTime values [0, 5, 0, 0]. At i = 0 the first entry is removed giving [5,
        // 0, 0]; i moves to 1; both remaining zeros are removed at index 1, leaving [5] and remove
        // set to true.
        for ( int i = 0; i < PlayerInfo.skinsOwned.Length; )
        {
            if (PlayerInfo.skinsOwned[i].expiredTime == 0)
            {
                remove = true;
                ArrayUtility.RemoveAt<GameMessages.SkinInfo>(ref PlayerInfo.skinsOwned, i);
            }
            else
            {
                ++i;
            }
        }
        if (remove)
        {
            Invoke(OnPlayerInfoChanged);
        }
    }

    /// <summary>
    /// Every platform response, whatever request produced it, marks the platform as Official and
    /// becomes the source of the openID and openKey that Login sends next.
    /// </summary>
    private static void OnPlatformLogin(GameMessages.PlatformResponseLogin _)
    {
        LoginPlatformID = GameMessages.PlatformID.Official;
        PlatformLoginInfo = _;
        Debug.Log("OnPlatformLogin:openID=" + PlatformLoginInfo.openID);
    }

    /// <summary>
    /// Besides storing the response, this syncs UtcTimeStamp.NetworkStamp to the server time and
    /// moves the account to the front of the remembered list.
    /// </summary>
    private static void OnHttpLogin(GameMessages.HttpResponseLogin _)
    {
        LoginInfo = _;
        UtcTimeStamp.NetworkStamp = _.serverTimeStamp;
        string key;
        // LoginPlatformID was set by Login just before the request; a tourist is remembered by its
        // device id, which is the same value TouristLogin sent as openID.
        if (LoginPlatformID == GameMessages.PlatformID.Tourist)
        {
            key = VirtualUniqueDeviceID.DeviceID;
        }
        else
        {
            key = PlatformLoginInfo.loginKey;
        }
        UpdateHistoryAccounts(_.accountName, key, LoginPlatformID);
        Invoke(OnLoginInfoChanged);
        Debug.Log("OnHttpLogin:roleID=" + LoginInfo.roleID);
    }

    private static void OnHttpPlayerInfo(GameMessages.HttpResponsePlayerInfo _)
    {
        PlayerInfo = _;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpPlayerInfo:accountName=" + _.publicInfo.accountName);
    }

    private static void OnHttpTopOneInfo(GameMessages.HttpResponseRanks _)
    {
        TopOne = _;
        Invoke(OnTopOneChanged);
        Debug.Log("OnHttpTopOneInfo:" + _.names.Length);
    }

    private static void OnHttpSkinStore(GameMessages.HttpResponseSkinStore _)
    {
        SkinStoreInfo = _;
        Invoke(OnStoreInfoChanged);
        Debug.Log("OnHttpSkinStore:" + _.skins.Length);
    }

    /// <summary>
    /// PhotoList's iconURL, reviewState and id arrays are parallel by index. When the player has no
    /// icon yet, the first photo whose review state is Finish becomes the icon: with reviewState
    /// [x, Finish, Finish] and id [7, 8, 9], ChangeIcon(8) is sent.
    /// </summary>
    private static void OnHttpPhotoList(GameMessages.HttpResponsePhotoList _)
    {
        PhotoList = _;
        if (string.IsNullOrEmpty(PlayerInfo.publicInfo.iconURL))
        {
            int iconphotoid = -1;
            for ( int i = 0; i < _.iconURL.Length; ++i )
            {
                if (_.reviewState[i] == (int)GameMessages.PhotoReviewState.Finish)
                {
                    iconphotoid = _.id[i];
                    break;
                }
            }
            // -1 marks that no finished photo was found, so no request is sent.
            if (iconphotoid != -1)
            {
                ChangeIcon(iconphotoid);
            }
        }
        Invoke(OnPhotoListChanged);
        Debug.Log("OnHttpPhotoList");
    }

    private static void OnHttpShareInfo(GameMessages.HttpResponseShareInfo _)
    {
        Debug.Log("OnHttpShareInfo");
        ShareInfo = _;
        // Diamonds are overwritten with the response's total rather than added to; only
        // OnShareInfoChanged is raised, not OnPlayerInfoChanged.
        PlayerInfo.diamonds = _.newDiamonds;
        Invoke(OnShareInfoChanged);
    }

    private static void OnHttpBuySkin(GameMessages.HttpResponseBuySkin _)
    {
        // The skin is added with the server's expiry before the prices are looked up; each cost is
        // negated so ChangeLocalCurrency subtracts it.
        AddLocalOwnedSkin(_.skin.skinID, _.skin.expiredTimeStamp);
        GameMessages.SkinStoreItemInfo item = FindSkinStoreItemInfo(_.skin.skinID);
        ChangeLocalCurrency(-item.costCoin, -item.costDiamond, -item.costCoupon);
        Debug.Log("OnHttpBuySkin:" + _.skin.skinID);
    }

    /// <summary>
    /// Only switches to a skin already in skinsOwned; see ChangeLocalUsingSkin for what happens
    /// when the id is missing.
    /// </summary>
    private static void OnHttpChangeSkin(GameMessages.HttpResponseChangeSkin _)
    {
        ChangeLocalUsingSkin(_.skinID);
        Debug.Log("OnHttpChangeSkin:" + _.skinID);
    }

    private static void OnHttpNotice(GameMessages.HttpResponseNotice _)
    {
        NoticeInfo = _;
        Debug.Log("OnHttpNotice");
        Invoke(OnNoticeChanged);
    }

    private static void OnHttpGradeSummary(GameMessages.HttpResponseGradeSummaryRank _)
    {
        GradeSummaryInfo = _;
        Debug.Log("OnHttpGradeSummary");
    }

    /// <summary>
    /// Dictionary indexing throws KeyNotFoundException for an id that is not in GuideTable, since
    /// only table ids receive entries.
    /// </summary>
    public static bool IsGuideComplete(int guideID)
    {
        return _complete[guideID];
    }

    /// <summary>
    /// Flags are only ever set to true here, never reset, so a guide marked locally by SetGuide
    /// stays complete even if the server value comes back empty.
    /// </summary>
    private static void OnHttpGuide(GameMessages.HttpResponseGetStorage _, int[] guideIds)
    {
        for (int i = 0; i < guideIds.Length; ++i)
        {
            var v = _.values[i];
            if (!string.IsNullOrEmpty(v))
            {
                _complete[guideIds[i]] = true;
            }
        }
        Debug.Log("OnHttpGuide");
    }

    private static void OnHttpChangeSexAndAge(GameMessages.HttpResponseResetSexAge _)
    {
        PlayerInfo.publicInfo.sex = _.sex;
        PlayerInfo.publicInfo.age = _.age;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpResetSexAndAge");
    }

    private static void OnHttpChangeAccountName(GameMessages.HttpResponseResetAccountName _)
    {
        // The old entry is removed under the current name before that name is overwritten below;
        // doing it later would look up the new name and leave the old entry behind.
        LocalPlayerDatabase.DeleteHistoryAccount(LoginInfo.accountName);
        // A null name from the server is stored as an empty string in all three places.
        string accountName = _.newAccountName == null ? string.Empty : _.newAccountName;
        PlatformLoginInfo.accountName = accountName;
        LoginInfo.accountName = accountName;
        PlayerInfo.publicInfo.accountName = accountName;
        // Re-added at the front of history with the existing loginKey and platform, then both
        // login and player listeners are notified.
        LocalPlayerDatabase.UpdateHistoryAccounts(accountName, PlatformLoginInfo.loginKey, LoginPlatformID);
        Invoke(OnLoginInfoChanged);
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpChangeAccountName");
    }

    private static void OnHttpChangePassword(GameMessages.PlatformResponseResetPassword _)
    {
        // UpdateHistoryAccounts matches by name, so this replaces the stored key for the account
        // with the new one and records it as Official.
        LocalPlayerDatabase.UpdateHistoryAccounts(_.accountName, _.loginKey, GameMessages.PlatformID.Official);
        Debug.Log("OnHttpChangePassword");
    }

    private static void OnHttpStartUploadPhoto(GameMessages.HttpResponseStartUploadPhoto _)
    {
        UploadPhotoInfo = _;
    }

    /// <summary>
    /// The four PhotoList arrays must stay parallel, so each gets exactly one value appended at the
    /// same new last index.
    /// </summary>
    private static void OnHttpEndUploadPhoto(GameMessages.HttpResponseEndUploadPhoto _)
    {
        ArrayUtility.Add<string>(ref PhotoList.fullURL, _.fullURL);
        ArrayUtility.Add<string>(ref PhotoList.iconURL, _.iconURL);
        ArrayUtility.Add<int>(ref PhotoList.reviewState, _.reviewState);
        ArrayUtility.Add<int>(ref PhotoList.id, _.id);
        Invoke(OnPhotoListChanged);
        // PlayerInfo is then reloaded from the server as a whole, replacing the local object.
        RefreshPlayerInfo();
        Debug.Log("OnHttpEndUploadPhoto");
    }

    /// <summary>
    /// Removes the same index from all four parallel arrays; if the id is not found nothing is
    /// removed, but listeners are still notified and player info is still refreshed.
    /// </summary>
    private static void OnHttpDeletePhoto(int id)
    {
        for (int i = 0; i < PhotoList.id.Length; ++i)
        {
            if (PhotoList.id[i] == id)
            {
                ArrayUtility.RemoveAt<string>(ref PhotoList.iconURL, i);
                ArrayUtility.RemoveAt<string>(ref PhotoList.fullURL, i);
                ArrayUtility.RemoveAt<int>(ref PhotoList.reviewState, i);
                ArrayUtility.RemoveAt<int>(ref PhotoList.id, i);
                break;
            }
        }
        Invoke(OnPhotoListChanged);
        RefreshPlayerInfo();
        Debug.Log("OnHttpDeletePhoto");
    }

    /// <summary>
    /// If the id is not in PhotoList the icon URL becomes null, which OnHttpPhotoList later reads
    /// as having no icon.
    /// </summary>
    private static void OnHttpChangeIcon(int id)
    {
        string iconURLTmp = null;
        for (int i = 0; i < PhotoList.id.Length; ++i )
        {
            if (PhotoList.id[i] == id)
            {
                iconURLTmp = PhotoList.iconURL[i];
                break;
            }
        }
        PlayerInfo.publicInfo.iconURL = iconURLTmp;
        Invoke(OnPlayerInfoChanged);
        Debug.Log("OnHttpChangeIcon");
    }

    /// <summary>
    /// Follows must already be loaded; the duplicate check keeps followIDs unique and followNum
    /// counting only roles that were newly added.
    /// </summary>
    private static void OnHttpFollow(bool friend, uint roleID)
    {
        if (!IsInFollowList(roleID))
        {
            ArrayUtility.Add<uint>(ref Follows.followIDs, roleID);
            if (friend)
            {
                ArrayUtility.Add<uint>(ref Follows.friendIDs, roleID);
            }
            ++PlayerInfo.followNum;
            Invoke(OnPlayerInfoChanged);
            Invoke(OnFollowListChanged);
            Debug.Log(string.Format("OnHttpFollow:{0}, friend={1}", roleID, friend));
        }
    }

    private static void OnHttpCancelFollow(uint roleID)
    {
        // Remove reports whether the id was present, so a repeated cancel neither decrements
        // followNum twice nor fires events.
        if (ArrayUtility.Remove<uint>(ref Follows.followIDs, roleID))
        {
            ArrayUtility.Remove<uint>(ref Follows.friendIDs, roleID);
            --PlayerInfo.followNum;
            Invoke(OnPlayerInfoChanged);
            Invoke(OnFollowListChanged);
            Debug.Log("OnHttpCancelFollow:" + roleID);
        }
    }

    private static void OnHttpFollowList(GameMessages.HttpResponseFollowList _)
    {
        Follows = _;
        Invoke(OnFollowListChanged);
        Debug.Log("OnHttpFollowList");
    }

    /// <summary>
    /// Removes only the first entry with this name; the list is saved and OnHistoryAccountsChanged
    /// raised even when nothing matched.
    /// </summary>
    public static void DeleteHistoryAccount(string accountName)
    {
        for ( int i = 0; i < HistoryAccounts.Count; ++i )
        {
            if (HistoryAccounts[i].accountName == accountName)
            {
                HistoryAccounts.RemoveAt(i);
                break;
            }
        }
        SaveHistoryAccounts();
    }

    /// <summary>
    /// Each account is written as a line of name, key and platform name separated by tabs, so names
    /// and keys must not contain tab or newline characters. Only the first Tourist entry is kept:
    /// [A Official, T1 Tourist, T2 Tourist] writes A and T1.
    /// </summary>
    public static void SaveHistoryAccounts()
    {
        bool hasTourist = false;
        StringBuilder sb = new StringBuilder(256);
        foreach (var item in HistoryAccounts)
        {
            if (item.pfID == GameMessages.PlatformID.Tourist && hasTourist)
            {
                continue;
            }
            sb.AppendFormat("{0}\t{1}\t{2}\n", new object[] { item.accountName, item.loginKey, item.pfID.ToString() });

            if (item.pfID == GameMessages.PlatformID.Tourist)
            {
                hasTourist = true;
            }
        }
        PlayerPrefs.SetString("HistoryAccounts", sb.ToString());
        PlayerPrefs.Save();
        Invoke(OnHistoryAccountsChanged);
    }

    /// <summary>
    /// LoginPlatformID is set before sending because OnHttpLogin reads it to decide which key to
    /// remember. The later steps are lambdas that return the refresh calls' own callbacks, loading
    /// player info, follow list and settings after the login response is stored.
    /// </summary>
    private static GameMessages.HttpAsyncCallback Login(string openID, string openKey, GameMessages.PlatformID pfID, Delegates.VoidCallback onComplete = null, Delegates.VoidCallback onFailure = null)
    {
        GameMessages.HttpRequestLogin login = new GameMessages.HttpRequestLogin();
        login.openID = openID;
        login.openKey = openKey;
        login.pfID = (int)pfID;
        LoginPlatformID = pfID;
        GameHttpSequence sequence = new GameHttpSequence();
        sequence.Add(() => GameHttpManager.Inst.Send<GameMessages.HttpResponseLogin>(login, OnHttpLogin));
        sequence.Add(() => RefreshPlayerInfo());
        sequence.Add(() => RefreshFollowList());
        sequence.Add(() => RefreshSettings());
        return sequence.Run(onComplete, onFailure);
    }

    /// <summary>
    /// Returns the first entry with this name, or null when none matches.
    /// </summary>
    public static HistoryAccount FindHistoryAccount(string accountName)
    {
        for (int i = 0; i < HistoryAccounts.Count; ++i)
        {
            if (HistoryAccounts[i].accountName == accountName)
            {
                return HistoryAccounts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan of followIDs; before the follow list has been loaded every role reads as not
    /// followed.
    /// </summary>
    public static bool IsInFollowList(uint roleID)
    {
        if (Follows == null)
        {
            return false;
        }
        for (int i = 0; i < Follows.followIDs.Length; ++i )
        {
            if (Follows.followIDs[i] == roleID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends without checking for an existing entry with the same skinID, then notifies player
    /// listeners.
    /// </summary>
    private static void AddLocalOwnedSkin(int skinID, int expiredTimeStamp)
    {
        GameMessages.SkinInfo skin = new GameMessages.SkinInfo();
        skin.skinID = skinID;
        skin.expiredTimeStamp = expiredTimeStamp;
        ArrayUtility.Add<GameMessages.SkinInfo>(ref PlayerInfo.skinsOwned, skin);
        Invoke(OnPlayerInfoChanged);
    }

    /// <summary>
    /// Reads PlayerInfo.skinsOwned, so player info must be loaded; a linear scan by skinID.
    /// </summary>
    public static bool IsSkinOwned(int skinID)
    {
        var skins = PlayerInfo.skinsOwned;
        for (int i = 0; i < skins.Length; ++i)
        {
            if (skins[i].skinID == skinID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// currentSkin is set to the owned entry itself; if the id is not owned currentSkin is
    /// unchanged, but listeners are still notified.
    /// </summary>
    private static void ChangeLocalUsingSkin(int skinID)
    {
        for ( int i = 0; i < PlayerInfo.skinsOwned.Length; ++i )
        {
            if (PlayerInfo.skinsOwned[i].skinID == skinID)
            {
                PlayerInfo.currentSkin = PlayerInfo.skinsOwned[i];
                break;
            }
        }
        Invoke(OnPlayerInfoChanged);
    }

    /// <summary>
    /// Linear scan of the store list; returns null when the skin is not sold.
    /// </summary>
    public static GameMessages.SkinStoreItemInfo FindSkinStoreItemInfo(int skinID)
    {
        for ( int i = 0; i < SkinStoreInfo.skins.Length; ++i )
        {
            if (SkinStoreInfo.skins[i].skinID == skinID)
            {
                return SkinStoreInfo.skins[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Deltas are added as given, so callers pass negative values to spend: gold 100 with addGold
    /// -30 leaves 70. No floor is applied.
    /// </summary>
    private static void ChangeLocalCurrency(int addGold, int addDiamond, int addCoupon)
    {
        PlayerInfo.gold += addGold;
        PlayerInfo.diamonds += addDiamond;
        PlayerInfo.coupons += addCoupon;
        Invoke(OnPlayerInfoChanged);
    }

    /// <summary>
    /// Reverses SaveHistoryAccounts. The trailing newline leaves an empty last piece, which splits
    /// into one field and is skipped like any line without exactly three fields.
    /// </summary>
    private static List<HistoryAccount> GetHistoryAccounts()
    {
        var historyAccounts = new List<HistoryAccount>();

        string str = PlayerPrefs.GetString("HistoryAccounts");
        if (string.IsNullOrEmpty(str))
        {
            return historyAccounts;
        }

        bool hasTourist = false;
        string[] accounts = str.Split('\n');
        foreach (string account in accounts)
        {
            string[] arr = account.Split('\t');
            if (arr.Length == 3)
            {
                var item = new HistoryAccount();
                item.accountName = arr[0];
                item.loginKey = arr[1];
                // Enum.Parse throws ArgumentException on a platform name the enum does not define,
                // which would stop loading in the static constructor.
                item.pfID = (GameMessages.PlatformID)Enum.Parse(typeof(GameMessages.PlatformID), arr[2]);
                // As when saving, only the first Tourist entry is kept, so at most one tourist
                // account is listed.
                if (item.pfID == GameMessages.PlatformID.Tourist)
                {
                    if (hasTourist)
                    {
                        continue;
                    }
                    hasTourist = true;
                }
                historyAccounts.Add(item);
            }
        }

        return historyAccounts;
    }

    /// <summary>
    /// Removes the first entry with the same name, or any Tourist entry when a tourist is being
    /// added, then inserts the new entry at index 0. This keeps one entry per name, at most one
    /// tourist, and the most recent account first.
    /// </summary>
    private static void UpdateHistoryAccounts(string accountName, string loginKey, GameMessages.PlatformID pfID)
    {
        for(int i = 0; i < HistoryAccounts.Count; ++i )
        {
            if (HistoryAccounts[i].accountName == accountName || (pfID == GameMessages.PlatformID.Tourist && HistoryAccounts[i].pfID == GameMessages.PlatformID.Tourist))
            {
                HistoryAccounts.RemoveAt(i);
                break;
            }
        }
        HistoryAccount newItem = new HistoryAccount();
        newItem.accountName = accountName;
        newItem.loginKey = loginKey;
        newItem.pfID = pfID;
        HistoryAccounts.Insert(0, newItem);
        SaveHistoryAccounts();
    }

    /// <summary>
    /// Shared null check so each handler can raise an event that has no listeners.
    /// </summary>
    private static void Invoke(Delegates.VoidCallback callback)
    {
        if ( callback != null )
        {
            callback();
        }
    }

    /// <summary>
    /// Fills a false entry for every guide in GuideTable on first use; later calls return at once
    /// because s_complete is no longer null.
    /// </summary>
    private static void InitializeGuideValues()
    {
        if (s_complete == null)
        {
            s_complete = new Dictionary<int, bool>();
            for (int i = 0; i < LocalResources.GuideTable.Count; ++i)
            {
                var guide = LocalResources.GuideTable[i];
                s_complete[guide.Id] = false;
            }
        }
    }

    /// <summary>
    /// Replaces the list rather than clearing it, then saves, which writes an empty string to
    /// PlayerPrefs and notifies listeners.
    /// </summary>
    public static void ClearHistoryAccounts()
    {
        LocalPlayerDatabase.HistoryAccounts = new List<HistoryAccount>();
        LocalPlayerDatabase.SaveHistoryAccounts();
        Debug.Log("ClearHistoryAccounts");
    }

    /// <summary>
    /// One remembered login: the name shown to the player, the key used to sign in again, and the
    /// platform it belongs to.
    /// </summary>
    public class HistoryAccount
    {
        public string accountName;
        public string loginKey;
        public GameMessages.PlatformID pfID;
    }

    /// <summary>
    /// Records the login-related statics at construction so a failed login sequence can put them
    /// back. The recorded values are those from the moment the wrapper was built, not from the
    /// moment the failure happens.
    /// </summary>
    private class LoginFailureWrapper
    {
        public string accountName;

        public GameMessages.PlatformID LoginPlatformIDPre;
        public GameMessages.PlatformResponseLogin PlatformLoginInfoPre;
        public GameMessages.HttpResponseLogin LoginInfoPre;
        public GameMessages.HttpResponsePlayerInfo PlayerInfoPre;
        public Delegates.VoidCallback onFailure;

        public LoginFailureWrapper(string name = null, Delegates.VoidCallback onFailure = null)
        {
            this.accountName = name;
            this.LoginPlatformIDPre = LocalPlayerDatabase.LoginPlatformID;
            this.PlatformLoginInfoPre = LocalPlayerDatabase.PlatformLoginInfo;
            this.LoginInfoPre = LocalPlayerDatabase.LoginInfo;
            this.PlayerInfoPre = LocalPlayerDatabase.PlayerInfo;
            this.onFailure = onFailure;
        }

        /// <summary>
        /// Order: drop the attempted account from history, restore the four recorded fields, notify
        /// login and player listeners, and only then call the caller's onFailure, so that callback
        /// sees the restored state.
        /// </summary>
        public void OnFailure()
        {
            LocalPlayerDatabase.DeleteHistoryAccount(this.accountName);
            LocalPlayerDatabase.LoginPlatformID = LoginPlatformIDPre;
            LocalPlayerDatabase.PlatformLoginInfo = PlatformLoginInfoPre;
            LocalPlayerDatabase.LoginInfo = LoginInfoPre;
            LocalPlayerDatabase.PlayerInfo = PlayerInfoPre;
            Invoke(LocalPlayerDatabase.OnLoginInfoChanged);
            Invoke(LocalPlayerDatabase.OnPlayerInfoChanged);

            if (this.onFailure != null)
            {
                this.onFailure();
            }
        }

        /// <summary>
        /// Lets a wrapper be passed wherever a failure VoidCallback is expected, as in
        /// sequence.Run(onComplete, log); the resulting delegate is bound to this instance's
        /// OnFailure.
        /// </summary>
        public static implicit operator Delegates.VoidCallback(LoginFailureWrapper wrapper)
        {
            return wrapper.OnFailure;
        }
    }
}
