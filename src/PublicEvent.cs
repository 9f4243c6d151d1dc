/// <summary>
/// Broadcast keys of the device messages and sharing.
/// </summary>
public static class PublicEvent
{
    public const ushort DeviceEvent = 9;
    public const ushort SendShareResult = 1014;
    public const ushort Global_ShowNagivation = 1015;
}
