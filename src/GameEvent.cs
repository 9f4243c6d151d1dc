/// <summary>
/// Broadcast keys of the start ad, the lesson chooser and the editor test.
/// </summary>
public static class GameEvent
{
    public const ushort REQUEST_CLOSE_STARTUI = 1003;
    public const ushort REFRESH_TEACH = 1010;
    public const ushort GameQuit = 2002;
    public const ushort LOGIN = 3005;
}
