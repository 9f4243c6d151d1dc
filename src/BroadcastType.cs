/// <summary>
/// Broadcast keys of the parent centre pages.
/// </summary>
public static class BroadcastType
{
    public const ushort CLICK_HARDWARE_BACK = 1004;
    public const ushort OnBackPressed = 1004;
    public const ushort USER_INFO_UPDATE = 1010;
    public const ushort USER_LOGIN = 3005;
}
