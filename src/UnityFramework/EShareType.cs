namespace UnityFramework
{
    /// <summary>
    /// Kind of content to share.
    /// </summary>
    public enum EShareType
    {
        WebPage,
        Image,
    }
}
