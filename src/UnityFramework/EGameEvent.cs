namespace UnityFramework
{
    /// <summary>
    /// Broadcast key of the profile edit result.
    /// </summary>
    public enum EGameEvent
    {
        UpdateUserInfoResult = 1011,
    }
}
