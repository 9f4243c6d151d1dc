namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the head dress replies.
    /// </summary>
    public static class PROTOCAL
    {
        public const ushort REQUEST_GET_HEAD_DRESS_INFO = 3021;
        public const ushort REQUEST_BUY_HEAD_DRESS = 3022;
        public const ushort REQUEST_SET_HEAD_DRESS = 3023;
    }
}
