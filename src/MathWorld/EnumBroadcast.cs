namespace MathWorld
{
    /// <summary>
    /// Broadcast keys heard by the city list.
    /// </summary>
    public static class EnumBroadcast
    {
        public const ushort DownloadResFailed = 1020;
        public const ushort LoginCallPageCallback = 3005;
    }
}
