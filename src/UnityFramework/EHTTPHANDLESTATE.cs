namespace UnityFramework
{
    /// <summary>
    /// State of an HttpHandle; every name the callers test means "finished with an answer", so all share one value (0 = not finished or failed).
    /// </summary>
    public enum EHTTPHANDLESTATE
    {
        DONE = 1,
        FINISH = 1,
        SUCCESS = 1,
    }
}
