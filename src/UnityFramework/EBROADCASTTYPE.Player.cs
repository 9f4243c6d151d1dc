namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the player proxy and the parent centre.
    /// </summary>
    public enum EBROADCASTTYPE
    {
        SETTING_ON_BACK_PRESSED = 1004,
        PlayRestTimeMinute = 1005,
        PlayRestTimes = 1006,
        UserInfoRefresh = 1010,
        UPLOAD_PRIVACY_PUSH_VALUE_DONE = 1010,
        UpdateUserInfoDone = 1011,
        BindMobileDone = 1012,
        UnBindMobileDone = 1013,
        SHARE_CALL_BACK = 1014,
        RequestUpdateUserInfoDone = 3006,
        RequestBindMobileDone = 3009,
        RequestUnBindMobileDone = 3010,
    }
}
