namespace UnityFramework
{
    /// <summary>
    /// Platform to share to.
    /// </summary>
    public enum ESharePlatform
    {
        QQ,
        QQZone,
        WeChat,
        WeChatMoments,
    }
}
