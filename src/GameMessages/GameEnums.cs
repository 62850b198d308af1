namespace GameMessages
{
    /// <summary>
    /// Login platform, sent as pfID. Saved in the account history by name.
    /// </summary>
    public enum PlatformID
    {
        Tourist = 0,
        Official = 1,
    }

    /// <summary>
    /// Why an SMS code is requested (PlatformRequestPhoneAuthCode.reason).
    /// </summary>
    public enum PhoneAuthCodeReason
    {
        Register = 0,
        Login = 1,
        ChangePassword = 2,
        ChangeNickName = 3,
    }

    /// <summary>
    /// Social list shown; FOLLOW and FANS are sent as HttpRequestFollowDetails.followType, SEARCH
    /// lists search results and requests nothing.
    /// </summary>
    public enum FollowType
    {
        FOLLOW = 0,
        FANS = 1,
        SEARCH = 2,
    }

    /// <summary>
    /// Leaderboard kind, sent as HttpRequestRanks.rankType. The lobby's top-one banner asks for 3,
    /// today's longest snake.
    /// </summary>
    public enum RankType
    {
        CHAMPING_DAY_RANK = 0,
        CHAMPING_WEEK_RANK = 1,
        CHAMPING_ALL_RANK = 2,
        LENGTH_DAY_RANK = 3,
        LENGTH_WEEK_RANK = 4,
        LENGTH_ALL_RANK = 5,
        KILL_DAY_RANK = 6,
        KILL_WEEK_RANK = 7,
        KILL_ALL_RANK = 8,
        FANS_DAY_RANK = 9,
        FANS_WEEK_RANK = 10,
        FANS_ALL_RANK = 11,
        FLOWER_DAY_RANK = 12,
        FLOWER_WEEK_RANK = 13,
        FLOWER_ALL_RANK = 14,
        GRADE_RANK = 15,
        GRADE_LAST_RANK = 16,
        GRADE_CUP_RANK = 17,
    }

    /// <summary>
    /// Photo review state (HttpResponsePhotoList.reviewState): 0 is in review, 1 rejected, and
    /// Finish an approved photo that may become the icon.
    /// </summary>
    public enum PhotoReviewState
    {
        Finish = 2,
    }
}
