namespace UnityFramework
{
    /// <summary>
    /// Result of checking an unfinished order.
    /// </summary>
    public enum EUNFINISHEDORDERSTATE
    {
        None,
        Wait,
        Success,
        Fail,
        RestoreFail,
        NetError,
    }
}
