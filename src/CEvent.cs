/// <summary>
/// Broadcast keys of the device callback and the coin count.
/// </summary>
public enum CEvent
{
    PlatformCallback = 9,
    MathCoinChanged = 1022,
}
