namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the resource download.
    /// </summary>
    public static class ConstDefine
    {
        public const ushort OnStopCopyAsync = 1020;
        public const ushort OnMonitorNetworkChanged = 1024;
    }
}
