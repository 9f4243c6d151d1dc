/// <summary>
/// Broadcast keys of the exercise screens.
/// </summary>
public static class BroadCastType
{
    /// <summary>
    /// The same number as BroadcastEvent.UI_HANDLE_ABLE, so both names give one broadcast key.
    /// </summary>
    public const ushort UI_HANDLE_ABLE_CHANGE = 1001;
    public const ushort EXERCISE_STATUS_CHANGE = 1010;
    public const ushort UI_BTN_BACK_CLICK = 2001;
    public const ushort EXERCISE_HP_CHANGE = 2006;
    public const ushort EXERCISE_SCORE_CHANGE = 2007;
    public const ushort EXERCISE_TOPIC_CHANGE = 2008;
    public const ushort EXERCISE_INFO_HIDE_CHANGE = 2009;
    /// <summary>
    /// 3005 is also BroadcastEvent.LoginResult, BroadcastType.USER_LOGIN and GameEvent.LOGIN, so
    /// login listeners under each name share this key.
    /// </summary>
    public const ushort HTTPREQUEST_LOGIN_STATE_CHANGE = 3005;
}
