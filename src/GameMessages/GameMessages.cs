/*
 * Declares the messages the game sends and receives, as serializable classes holding only fields.
 * Classes with a MessageID attribute are sendable; those without one, such as BeanInfo,
 * SlitherHeadInfo and NameInfo, appear only as fields or array elements inside messages. Game
 * messages derive from CmdOrRpc or UdpCmdOrRpc. HTTP requests derive from HttpRequestBase or
 * HttpRequestCommon, whose generic argument names the response class. LightNet attributes set
 * binary encoding with Protocal, tag some sync messages Discardable, and pack chosen float fields
 * into 16-bit integers.
 */
using System;
using UnityEngine;
using LightNet;

namespace GameMessages
{
    /// <summary>
    /// One bean: its id, a packed position and a float value, sent as elements of RpcBeanRefresh
    /// and RpcBeanSpawned.
    /// </summary>
    [Serializable]
    public class BeanInfo
    {
        public uint id;
        /// <summary>
        /// Uses the same 200f argument as the slither head and body positions; MiniSlitherInfo.head
        /// and RpcSceneInitialize.initialPos carry no packing attribute.
        /// </summary>
        [PackFloatAsUInt16(200f)]
        public Vector2 pos;
        public float value;
    }

    /// <summary>
    /// Groups many bean ids under one skinID, so one entry covers several beans; used by the two
    /// BeanFromSlither messages.
    /// </summary>
    [Serializable]
    public class BeanFromSlitherInfo
    {
        public int skinID;
        public uint[] beanIDs;
    }

    /// <summary>
    /// State of one slither sent in RpcSlitherHeadSync; its body points travel separately in
    /// SlitherBodyInfo, keyed by id.
    /// </summary>
    [Serializable]
    public class SlitherHeadInfo
    {
        public uint id;

        public int skinID;

        /// <summary>
        /// Width is packed with 20f while length and score stay full floats.
        /// </summary>
        [PackFloatAsUInt16(20f)]
        public float width;

        public float length;
        public float score;
        /// <summary>
        /// playerRank and the two kill counts are 16-bit here; PlayerSummaryInfo keeps its kill
        /// counts as int.
        /// </summary>
        public UInt16 playerRank;

        public bool accelarating;

        /// <summary>
        /// The only field in this file packed with the signed Int16 form; every other packed field
        /// uses the UInt16 form.
        /// </summary>
        [PackFloatAsInt16(10f)]
        public Vector2 speed;

        [PackFloatAsUInt16(200f)]
        public Vector2 head;

        public Int16 continueKillCount;
        public Int16 totalKillCount;
    }

    [Serializable]
    public class SlitherBodyInfo
    {
        public uint id;

        /// <summary>
        /// The packing attribute sits on the array and applies the same 200f argument as the head
        /// position.
        /// </summary>
        [PackFloatAsUInt16(200f)]
        public Vector2[] points;
    }

    /// <summary>
    /// Id and an unpacked head position only, sent as an array in RpcMiniMapSync.
    /// </summary>
    [Serializable]
    public class MiniSlitherInfo
    {
        public uint id;
        public Vector2 head;
    }

    /// <summary>
    /// Entry of RpcRankSync.topRanks; the total player count is sent once on the message, not on
    /// each entry.
    /// </summary>
    [Serializable]
    public class RankInfo
    {
        public uint id;
        public float score;
        public int slitherNum;
    }

    /// <summary>
    /// Sent as an array in RpcNameSync and singly as playerNameInfo in RpcSceneInitialize; it
    /// carries team order and team name inline.
    /// </summary>
    [Serializable]
    public class NameInfo
    {
        public uint id;
        public string name;
        public bool npc;
        public int teamOrderID;
        public string teamName;
        public PlayerPublicInfo publicInfo;
    }

    /// <summary>
    /// Pairs a teamOrderID with a name, the same two values NameInfo holds as teamOrderID and
    /// teamName.
    /// </summary>
    [Serializable]
    public class TeamInfo
    {
        public int teamOrderID;
        public string name;
    }

    /// <summary>
    /// Used as an array in RpcGameOverRanks and as a single value in RpcGameOverSelfRank.
    /// </summary>
    [Serializable]
    public class PlayerSummaryInfo
    {
        public float length;
        public float maxLength;
        public int totalKillCount;
        public int continueKillCount;

        public uint id;
        public Int16 rank;
    }

    /// <summary>
    /// Has no Protocal attribute, like CmdReSpawn; one message carries the auth key, identity,
    /// skin, reconnect flag, room and team choice and the voice-chat flag.
    /// </summary>
    [Serializable]
    [MessageID(10001)]
    public class CmdLogin : CmdOrRpc
    {
        public string gameAuthKey;
        public string name;
        public int skinID;
        public bool reconnect;
        public uint roleID;
        public uint time;
        public PlayerPublicInfo publicInfo;
        public uint followID;
        public int room;
        public int teamID;
        public bool useVoiceChat;
    }

    [Serializable]
    [MessageID(10002)]
    public class CmdReSpawn : CmdOrRpc
    {
    }

    /// <summary>
    /// Of the commands, only CmdTurn, CmdAccelarate and CmdLoginUdp derive from UdpCmdOrRpc.
    /// </summary>
    [Serializable]
    [MessageID(8101)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdTurn : UdpCmdOrRpc
    {
        public Vector2 targetDir;
    }

    [Serializable]
    [MessageID(8102)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdAccelarate : UdpCmdOrRpc
    {
        /// <summary>
        /// An instance created without setting start sends false.
        /// </summary>
        public bool start = false;
    }

    /// <summary>
    /// Carries one int i, the same shape as RpcPong (9015).
    /// </summary>
    [Serializable]
    [MessageID(8103)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdPing : CmdOrRpc
    {
        public int i;
    }

    [Serializable]
    [MessageID(8104)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdPause : CmdOrRpc
    {
        public bool pause;
    }

    [Serializable]
    [MessageID(8105)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdSceneLoadComplete : CmdOrRpc
    {
    }

    [Serializable]
    [MessageID(8106)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdDie : CmdOrRpc
    {
        public uint killer;
    }

    [Serializable]
    [MessageID(8107)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdSendWords : CmdOrRpc
    {
        public int wordID;
    }

    /// <summary>
    /// One chunk of voice bytes with a sequence number and an end flag; RpcVoiceData derives from
    /// this class, so changing these fields changes both messages.
    /// </summary>
    [Serializable]
    [MessageID(8108)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdVoiceChat : CmdOrRpc
    {
        public uint id;
        public int seq;
        public bool end;
        public byte[] data;
    }

    [Serializable]
    [MessageID(8109)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdWantVoiceChat : CmdOrRpc
    {
        public int durationSec;
    }

    [Serializable]
    [MessageID(8110)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdEndVoiceChat : CmdOrRpc
    { }

    [Serializable]
    [MessageID(8111)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdLoginUdp : UdpCmdOrRpc
    {
        /// <summary>
        /// The initializer reads LocalPlayerDatabase.LoginInfo.roleID when the instance is
        /// constructed, so the login info must hold the role id first; a later change does not
        /// reach an existing instance.
        /// </summary>
        public uint roleID = LocalPlayerDatabase.LoginInfo.roleID;
    }

    [Serializable]
    [MessageID(8112)]
    [Protocal(ProtocalKind.Binary)]
    public class CmdUseVoiceChat : CmdOrRpc
    {
        public bool use;
    }

    #region common rpc

    /// <summary>
    /// The only message numbered in the 20001 range, and it has no Protocal attribute.
    /// </summary>
    [Serializable]
    [MessageID(20001)]
    public class RpcInfoSync : CmdOrRpc
    {
        public string info;
        public int repeatTimes;
        public int intervalSec;
        public int durationSec;
        public int type;
    }

    #endregion






    /// <summary>
    /// Numbered 8020, outside the 9002 to 9027 range that the other binary Rpc classes use.
    /// </summary>
    [Serializable]
    [MessageID(8020)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcError : CmdOrRpc
    {
        public int errorState;
    }

    /// <summary>
    /// Among the Rpc classes only this one and RpcLoginUdpConfirmed derive from UdpCmdOrRpc; body
    /// sync at 9003 uses CmdOrRpc.
    /// </summary>
    [Serializable]
    [MessageID(9002)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcSlitherHeadSync : UdpCmdOrRpc
    {
        public SlitherHeadInfo[] slithers;
    }

    [Serializable]
    [MessageID(9003)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcSlitherBodySync : CmdOrRpc
    {
        public SlitherBodyInfo[] slithers;
    }

    /// <summary>
    /// The Refresh messages (9004, 9006) are tagged Discardable, while the matching Spawned
    /// messages (9005, 9007) are not.
    /// </summary>
    [Serializable]
    [MessageID(9004)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcBeanRefresh : CmdOrRpc
    {
        public BeanInfo[] beans;
    }

    [Serializable]
    [MessageID(9005)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcBeanSpawned : CmdOrRpc
    {
        public BeanInfo[] beans;
    }

    [Serializable]
    [MessageID(9006)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcBeanFromSlitherRefresh : CmdOrRpc
    {
        public BeanFromSlitherInfo[] beans;
    }

    [Serializable]
    [MessageID(9007)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcBeanFromSlitherSpawned : CmdOrRpc
    {
        public BeanFromSlitherInfo[] beans;
    }

    /// <summary>
    /// beanIDs and slitherIDs are separate arrays, and kill is a single flag for the whole message.
    /// </summary>
    [Serializable]
    [MessageID(9008)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcBeanDevoured : CmdOrRpc
    {
        public bool kill;
        public uint[] beanIDs;
        public uint[] slitherIDs;
    }

    /// <summary>
    /// Carries one NameInfo for the local player, alongside scene radius, timers and the starting
    /// position.
    /// </summary>
    [Serializable]
    [MessageID(9009)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcSceneInitialize : CmdOrRpc
    {
        public float sceneRadius;
        public int timeTotal;
        public int timeLeft;
        public float collisionDistance;
        public Vector2 initialPos;
        public NameInfo playerNameInfo;
    }

    [Serializable]
    [MessageID(9010)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcNameSync : CmdOrRpc
    {
        public NameInfo[] names;
    }

    /// <summary>
    /// Has no Protocal attribute, like CmdReSpawn.
    /// </summary>
    [Serializable]
    [MessageID(9011)]
    public class RpcReSpawn : CmdOrRpc
    {
        public uint playerID;
    }

    /// <summary>
    /// Discardable like the other periodic sync messages, unlike RpcGameOverRanks just below.
    /// </summary>
    [Serializable]
    [MessageID(9012)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcRankSync : CmdOrRpc
    {
        public RankInfo[] topRanks;
        public int totalPlayerNum;
    }

    [Serializable]
    [MessageID(9013)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcGameOverRanks : CmdOrRpc
    {
        public PlayerSummaryInfo[] ranks;
    }

    [Serializable]
    [MessageID(9014)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcMiniMapSync : CmdOrRpc
    {
        public MiniSlitherInfo[] slithers;
    }

    [Serializable]
    [MessageID(9015)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcPong : CmdOrRpc
    {
        public int i;
    }

    [Serializable]
    [MessageID(9016)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcGameOver : CmdOrRpc
    {
        public int maxScore;
        public int maxContinueKill;
    }

    /// <summary>
    /// RpcWitnessTotal and RpcWitnessMy are Discardable; RpcWitnessNewAdd and RpcWitnessWords are
    /// not.
    /// </summary>
    [Serializable]
    [MessageID(9017)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcWitnessTotal : CmdOrRpc
    {
        public int num;
    }

    [Serializable]
    [MessageID(9018)]
    [Discardable]
    [Protocal(ProtocalKind.Binary)]
    public class RpcWitnessMy : CmdOrRpc
    {
        public int num;
    }

    [Serializable]
    [MessageID(9019)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcGameOverSelfRank : CmdOrRpc
    {
        public PlayerSummaryInfo rank;
    }

    [Serializable]
    [MessageID(9020)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcWitnessNewAdd : CmdOrRpc
    {
        public uint id;
        public string name;
    }

    [Serializable]
    [MessageID(9021)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcWitnessWords : CmdOrRpc
    {
        public uint type;
        public uint id;
        public string name;
        public int wordID;
    }

    /// <summary>
    /// Player ids and names are two separate arrays next to one word id and one int param.
    /// </summary>
    [Serializable]
    [MessageID(9022)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcSysInfoWords : CmdOrRpc
    {
        public uint[] playerIDs;
        public string[] names;
        public int wordID;
        public int param;
    }

    /// <summary>
    /// Inherits id, seq, end and data from CmdVoiceChat and only changes the message id.
    /// </summary>
    [Serializable]
    [MessageID(9023)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcVoiceData : CmdVoiceChat
    { }

    [Serializable]
    [MessageID(9024)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcWantVoiceChat : CmdOrRpc
    {
        public bool isAllow;
    }

    [Serializable]
    [MessageID(9025)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcVoiceChatStatus : CmdOrRpc
    {
        /// <summary>
        /// Field name roldID differs from the roleID used elsewhere, so code matching by name must
        /// use this spelling.
        /// </summary>
        public uint roldID;
    }

    /// <summary>
    /// Has no fields; receiving the message id is the whole content.
    /// </summary>
    [Serializable]
    [MessageID(9026)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcLoginUdpConfirmed : UdpCmdOrRpc
    { }

    [Serializable]
    [MessageID(9027)]
    [Protocal(ProtocalKind.Binary)]
    public class RpcKiller : CmdOrRpc
    {
        public uint killer;
    }

    /// <summary>
    /// Five platform requests, 50001 to 50005, all name PlatformResponseLogin as their response
    /// type.
    /// </summary>
    [Serializable]
    [MessageID(50001)]
    public class PlatformRequestPasswordLogin : HttpRequestBase<PlatformResponseLogin>
    {
        public string accountName;
        public string password;
    }

    [Serializable]
    [MessageID(50002)]
    public class PlatformRequestAutoLogin : HttpRequestBase<PlatformResponseLogin>
    {
        public string accountName;
        public string loginKey;
    }

    [Serializable]
    [MessageID(50003)]
    public class PlatformRequestPhoneLogin : HttpRequestBase<PlatformResponseLogin>
    {
        public string phone;
        public string phoneAuthCode;
        public string newPassword;
    }

    /// <summary>
    /// openID and pfID identify the account to bind; phone, auth code and password are extra
    /// values.
    /// </summary>
    [Serializable]
    [MessageID(50004)]
    public class PlatformRequestBind : HttpRequestBase<PlatformResponseLogin>
    {
        public string openID;
        public int pfID;

        public string phone;// 绑定账号用
        public string phoneAuthCode;
        public string password;
    }

    [Serializable]
    [MessageID(50005)]
    public class PlatformRequestTouristBind : HttpRequestBase<PlatformResponseLogin>
    {
        public string openID;
        public string openkey;
        public int pfID;
        public string deviceID;
    }

    /// <summary>
    /// Returned for password, auto, phone and tourist login and for binding; it carries both
    /// loginKey and openKey.
    /// </summary>
    [Serializable]
    public class PlatformResponseLogin : HttpResponseBase
    {
        public string accountName;
        public string openID;
        public string openKey;
        public string loginKey;
        public string phone;
    }

    /// <summary>
    /// Gets a plain HttpResponseBase back; reason is a bare int.
    /// </summary>
    [Serializable]
    [MessageID(50010)]
    public class PlatformRequestPhoneAuthCode : HttpRequestBase<HttpResponseBase>
    {
        public string phone;
        public int reason;
    }

    /// <summary>
    /// Has its own response carrying accountName and loginKey.
    /// </summary>
    [Serializable]
    [MessageID(50011)]
    public class PlatformRequestResetPassword : HttpRequestBase<PlatformResponseResetPassword>
    {
        public string newPassword;
        public string phone;
        public string phoneAuthCode;
    }

    [Serializable]
    public class PlatformResponseResetPassword : HttpResponseBase
    {
        public string accountName;
        public string loginKey;
    }

    /// <summary>
    /// Each field is its own array rather than an array of records.
    /// </summary>
    [Serializable]
    public class HttpResponsePhotoList : HttpResponseBase
    {
        public int[] id;
        public string[] iconURL;
        public string[] fullURL;
        public int[] reviewState;
    }

    /// <summary>
    /// Game HTTP requests use HttpRequestCommon and are numbered 30023 to 30047.
    /// </summary>
    [Serializable]
    [MessageID(30023)]
    public class HttpRequestChangePlayerIcon : HttpRequestCommon<HttpResponseBase>
    {
        public int id;
    }

    [Serializable]
    [MessageID(30024)]
    public class HttpRequestDeletePhoto : HttpRequestCommon<HttpResponseBase>
    {
        public int id;
    }

    /// <summary>
    /// Has no fields; the message id alone selects the data returned in HttpResponseShareInfo.
    /// </summary>
    [Serializable]
    [MessageID(30026)]
    public class HttpRequestShareInfo : HttpRequestCommon<HttpResponseShareInfo>
    { }

    [Serializable]
    public class HttpResponseShareInfo : HttpResponseBase
    {
        public int todayGetShareReward;
        public int allCanGetShareReward;
        public int allGetShareReward;
        public int newDiamonds;
    }

    [Serializable]
    [MessageID(30027)]
    public class HttpRequestReGetShareReward : HttpRequestCommon<HttpResponseReGetShareReward>
    {
        public string otherAccount;
        public string otherPhone;
    }

    /// <summary>
    /// Declared as its own type even though it adds no fields to HttpResponseBase.
    /// </summary>
    [Serializable]
    public class HttpResponseReGetShareReward : HttpResponseBase
    { }

    /// <summary>
    /// Has no fields and expects only a plain HttpResponseBase.
    /// </summary>
    [Serializable]
    [MessageID(30030)]
    public class HttpRequestHeartbeat : HttpRequestCommon<HttpResponseBase>
    { }

    [Serializable]
    [MessageID(30031)]
    public class HttpRequestModuleStatus : HttpRequestCommon<HttpResponseModuleStatus>
    { }

    /// <summary>
    /// module and status are separate int arrays.
    /// </summary>
    [Serializable]
    public class HttpResponseModuleStatus : HttpResponseBase
    {
        public int[] module;
        public int[] status;
    }

    /// <summary>
    /// Sets one field name to one string value per request.
    /// </summary>
    [Serializable]
    [MessageID(30040)]
    public class HttpRequestSetStorage : HttpRequestCommon<HttpResponseBase>
    {
        public string field;
        public string value;
    }

    /// <summary>
    /// Asks for several field names at once; HttpResponseGetStorage returns values as an array of
    /// strings.
    /// </summary>
    [Serializable]
    [MessageID(30041)]
    public class HttpRequestGetStorage : HttpRequestCommon<HttpResponseGetStorage>
    {
        public string[] fields;
    }

    [Serializable]
    public class HttpResponseGetStorage : HttpResponseBase
    {
        public string[] values;
    }


    [Serializable]
    [MessageID(30042)]
    public class HttpRequestSendFlower : HttpRequestCommon<HttpResponseBase>
    {
        public uint receiverRoleID;
    }

    [Serializable]
    [MessageID(30043)]
    public class HttpRequestFlowerDetails : HttpRequestCommon<HttpResponseFlowerDetails>
    {
        public int startID;
        public int endID;
        /// <summary>
        /// Like CmdLoginUdp, the role id is read from LocalPlayerDatabase when the request object
        /// is constructed.
        /// </summary>
        public uint requestRoleID = LocalPlayerDatabase.LoginInfo.roleID;
    }

    /// <summary>
    /// Returns public info, role ids and flower counts as three separate arrays.
    /// </summary>
    [Serializable]
    public class HttpResponseFlowerDetails : HttpResponseBase
    {
        public PlayerPublicInfo[] publicInfo;
        public uint[] roleID;
        public int[] flowerNum;
    }

    [Serializable]
    [MessageID(30044)]
    public class HttpRequestSettings : HttpRequestCommon<HttpResponseSettings>
    { }

    /// <summary>
    /// Carries costs, feature flags, a grade limit and an AreaIP array in one response.
    /// </summary>
    [Serializable]
    public class HttpResponseSettings : HttpResponseBase
    {
        public int flowerCostCoin;
        public bool enableSharing;
        public bool enableExchange;
        public int voiceChatCostCoin;
        public int redPointAccountGradeLimit;
        public AreaIP[] areaIPs;
    }

    [Serializable]
    [MessageID(30045)]
    public class HttpRequestExchangeRewards : HttpRequestCommon<HttpResponseExchangeRewards>
    {
        public string exchangeCode;
    }

    /// <summary>
    /// Rewards are reported as separate coin, diamond and coupon counts.
    /// </summary>
    [Serializable]
    public class HttpResponseExchangeRewards : HttpResponseBase
    {
        public int rewardCoin;
        public int rewardDiamond;
        public int rewardCoupon;
    }

    [Serializable]
    [MessageID(30046)]
    public class HttpRequestGradeSummaryRank : HttpRequestCommon<HttpResponseGradeSummaryRank>
    { }

    /// <summary>
    /// isValid is an int, not a bool, and newSeasonStartTime arrives as a string.
    /// </summary>
    [Serializable]
    public class HttpResponseGradeSummaryRank : HttpResponseBase
    {
        public int isValid;
        public string newSeasonStartTime;
        public int rewardCoin;
        public int rewardDiamond;
        public int lastSeasonRank;
        public int newSeasonRank;
        public int cupNum;
    }

    /// <summary>
    /// Has no fields and expects a plain HttpResponseBase.
    /// </summary>
    [Serializable]
    [MessageID(30047)]
    public class HttpRequestVoiceChat : HttpRequestCommon<HttpResponseBase>
    { }
}
