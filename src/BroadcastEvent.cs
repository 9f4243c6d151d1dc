/// <summary>
/// Broadcast keys of the main menu, rest, head and network events.
/// </summary>
public static class BroadcastEvent
{
    public const ushort UI_HANDLE_ABLE = 1001;
    public const ushort CLIENT_RESUME_FROM_NET = 1002;
    public const ushort EVT_ENTER_WAIT_REST_TIME = 1005;
    /// <summary>
    /// EVT_GAME_REST and UI_REST_PANEL_OPENED are both 1007, so they name one key.
    /// </summary>
    public const ushort EVT_GAME_REST = 1007;
    public const ushort UI_REST_PANEL_OPENED = 1007;
    public const ushort EVT_REST_UI_CLOSE = 1008;
    public const ushort UI_USER_INFO_NEED_REFRESH = 1010;
    public const ushort MAIN_GUESTMODE_CHANGED = 1016;
    public const ushort UI_COUPON_NEED_REFRESH = 1019;
    /// <summary>
    /// Equal to GameCommand.UpdateUserIcon (1021), as EVT_HEAD_DRESS_CHANGED equals
    /// GameCommand.UpdateHeadDress (1023).
    /// </summary>
    public const ushort EVT_HEAD_CHANGED = 1021;
    public const ushort EVT_HEAD_DRESS_CHANGED = 1023;
    public const ushort NETWORK_NetWorkStateChange = 1024;
    /// <summary>
    /// LoginResult, PLAYER_LOGIN_CALLBACK and LevelResLoginHandle are all 3005, one key under three
    /// names.
    /// </summary>
    public const ushort LoginResult = 3005;
    public const ushort PLAYER_LOGIN_CALLBACK = 3005;
    public const ushort LevelResLoginHandle = 3005;
    /// <summary>
    /// Matches NoticeType.MathWorldUpdateLand (3015).
    /// </summary>
    public const ushort MathWorldUpdateLand = 3015;
}
