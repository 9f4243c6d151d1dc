namespace UnityFramework
{
    /// <summary>
    /// Result of restoring purchases.
    /// </summary>
    public enum ERESTOREORDERSTATE
    {
        None,
        Success,
        Fail,
        NetError,
    }
}
