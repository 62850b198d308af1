/*
 * Holds the user-facing strings as static fields, grouped into tips, message-box texts, and labels
 * and format templates. Nothing in this class assigns them, so each stays null until filled from
 * elsewhere, and game code reads them directly when showing tips and dialogs.
 */
using UnityEngine;

public class Localization
{
    /// <summary>
    /// Tip strings go to UILobby.Current.ShowTips together with a display time in seconds.
    /// </summary>
    public static string TipsInvalidPhone;
    public static string TipsInvalidPhoneAuthCode;
    public static string TipsInvalidName;
    public static string TipsInvalidPassword;
    public static string TipsPhoneAuthCodeSent;
    public static string TipsGetAutoCode;
    public static string TipsAccountAdded;
    public static string TipsAccountSwitched;
    public static string TipsAccountBound;
    public static string TipsAccountNameChanged;
    public static string TipsPasswordChanged;
    public static string TipsAdviceEmpty;
    public static string TipsAdviceSent;
    public static string TipsDisconnected;
    public static string TipsGameLogined;
    public static string TipsNoEnoughMoney;
    public static string TipsBuySkinSucceed;
    public static string TipsMusicOn;
    public static string TipsMusicOff;
    public static string TipsQualityOn;
    public static string TipsQualityOff;
    public static string TipsPhotoUploaded;
    public static string TipsPhotoDeleted;
    public static string TipsIconChanged;
    public static string TipsNotInGame;
    public static string TipsFollowCancel;
    public static string TipsFollowSuccess;
    public static string TipsReGetRewardSuccess;
    public static string TipsShareLinkCopySuccess;
    public static string TipsContact1CopySuccess;
    public static string TipsContact2CopySuccess;
    /// <summary>
    /// Shown for one second by the first Escape press; a second press within the window exits.
    /// </summary>
    public static string TipsQuit;
    public static string TipsFlowerSent;
    public static string TipsContainsSensitiveWord;
    public static string TipsNameTooShort;
    public static string TipsNameTooLong;
    /// <summary>
    /// Shown for two seconds when the server's name or skin for the local slither differs from the
    /// login request, outside witness and team modes.
    /// </summary>
    public static string TipsUseNewNameOrSkinLater;
    public static string TipsInvalidExchangeCode;
    public static string TipsExchangeRewardFormat;
    public static string TipsStartLogin;
    public static string TipsEnterGuide;
    public static string TipsSwiperOn;
    public static string TipsSwiperOff;

    /// <summary>
    /// Message-box strings are passed to ShowMessageBoxOK as message, button and title in that
    /// order. MsgBoxOK and MsgBoxTitle are the button and caption of every in-game box in
    /// InGameSceneMP.
    /// </summary>
    public static string MsgBoxTitle;
    public static string MsgBoxOK;
    public static string MsgBoxConfirm;
    public static string MsgBoxCancel;
    public static string MsgBoxRetry;
    public static string MsgBoxDelete;
    public static string MsgBoxReLogin;
    /// <summary>
    /// Shown on resume when the app was paused longer than m_MaxPauseTime; its OK returns to the
    /// lobby.
    /// </summary>
    public static string MsgBoxLongLeaveGame;
    public static string MsgBoxTouristLogin;
    public static string MsgBoxQuit;
    public static string MsgBoxQuitMessage;
    public static string MsgBoxDeleteAccount;
    public static string MsgBoxSwitchAccount;
    public static string MsgBoxHttpError;
    public static string MsgBoxSkinExpired;
    public static string MsgBoxOtherInGame;
    public static string MsgBoxEnterInGame;
    public static string MsgBoxDeletePhoto;
    public static string MsgBoxDeletePhotoAsIcon;
    public static string MsgBoxCancelFollow;
    public static string MsgBoxConsidering;
    /// <summary>
    /// Shown one second after a disconnect that happens before game over, unless a remote error was
    /// already reported.
    /// </summary>
    public static string MsgBoxRoomClosed;
    public static string MsgBoxDownloadConfirm;
    /// <summary>
    /// Shown when no local controller exists m_MaxPlayerCreateWaitTime seconds after a respawn.
    /// </summary>
    public static string MsgBoxPlayerNotCreated;

    public static string Coin;
    public static string Diamond;
    public static string Coupon;
    /// <summary>
    /// Names ending in Format are string.Format templates, filled in by the code that shows them.
    /// </summary>
    public static string RankFormat;
    public static string ScoreFormat;
    public static string ReSpawnFormat;
    public static string AgeFormat;
    public static string RegionFormat;
    public static string PhotoNumFormat;
    public static string FansNumFormat;
    public static string FollowNumFormat;
    public static string FlowerNumFormat;
    public static string PageNumFormat;
    public static string Retrieving;
    public static string AddAccount;
    public static string NotInRank;
    public static string Male;
    public static string Female;
    public static string PlayerSpaceFormat;
    public static string NewFansFormat;
    public static string NewFlowersFormat;
    public static string ErrorNoSign;
    public static string ErrorUnknown;
    /// <summary>
    /// Takes a single argument, the watcher's name, and is shown for one second when a new watcher
    /// joins.
    /// </summary>
    public static string WitnessWatchingFormat;
    public static string RuleTitleFormat;
    public static string RuleTitleNextFormat;
    public static string CurrentRankFormat;
    public static string NextRankFormat;
    public static string CountFormat;
    public static string NoteContent;
    public static string TodayTopLen;
    public static string HandSwitchLeft;
    public static string HandSwitchRight;
    public static string BulletScreenTooFast;
    public static string FlowerReceiveNumFormat;
    public static string BulletScreenOn;
    public static string BulletScreenOff;
    public static string BulletScreenSend;
    public static string BulletScreenOffTip;
    public static string FlowerConfirmFormat;
    public static string SensitiveReplacement;
    public static string Contact1Format;
    public static string Contact2Format;
    public static string DownloadComplete;
    public static string DownloadProgressFormat;

    public static string RegisterDiamondReward;
    public static string NewSeasonStartTime;

    public static string HitBoundTip;
    public static string HitSomeOneTip;

    public static string YouAreSpeaking;
    public static string VoiceChatOn;
    public static string VoiceChatOff;

    public static string ContinuousKill;
    public static string TotalKill;
    public static string VoiceSend;

    public static string MicrophoneNotAvailble;
}
