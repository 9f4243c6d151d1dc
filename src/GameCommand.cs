/// <summary>
/// Broadcast keys of the user data setters.
/// </summary>
public static class GameCommand
{
    public const ushort UpdateUserIcon = 1021;
    public const ushort UpdateCoinTotal = 1022;
    public const ushort UpdateHeadDress = 1023;
}
