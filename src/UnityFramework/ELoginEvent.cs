namespace UnityFramework
{
    /// <summary>
    /// Broadcast key of the login result heard by ActivityManager.
    /// </summary>
    public enum ELoginEvent
    {
        Login = 3005,
    }
}
