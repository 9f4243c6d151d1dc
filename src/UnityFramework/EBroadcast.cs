namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the GM panel and the teaching-video page.
    /// </summary>
    public enum EBroadcast
    {
        PlatformCall = 9,
        Gm_Gotopic = 2005,
    }
}
