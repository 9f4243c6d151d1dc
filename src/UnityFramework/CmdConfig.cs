namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys heard by the level reward screens.
    /// </summary>
    public static class CmdConfig
    {
        public const ushort C2SLogin = 3005;
        public const ushort C2SGETLEVELREWARDINFO = 3024;
        public const ushort C2SGETLEVELREWARD = 3025;
    }
}
