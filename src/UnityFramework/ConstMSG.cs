namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the start-up sequence.
    /// </summary>
    public static class ConstMSG
    {
        public const ushort ON_TIKTOK_NOTE_SHOW = 1001;
        public const ushort GAME_LAUNCH_FINISH = 1009;
        public const ushort ON_DOWNLOAD_CHECK_DONE = 1017;
    }
}
