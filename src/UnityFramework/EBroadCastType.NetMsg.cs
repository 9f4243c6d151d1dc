namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the server replies decoded in CmdRequestData.
    /// </summary>
    public enum EBroadCastType
    {
        EBCT_NETMSG_LOGINSERVERSUCCESS = 3004,
        EBCT_NETMSG_UPLOADCOMMONUSERDATA = 3006,
        EBCT_NETMSG_GETCOUPON = 3007,
        EBCT_NETMSG_GETCOMPILECODE = 3008,
        EBCT_NETMSG_BINDMOBILE = 3009,
        EBCT_NETMSG_UNBINDMOBILE = 3010,
        EBCT_NETMSG_ORDERCALLBACK = 4006,
    }
}
