namespace UnityFramework
{
    /// <summary>
    /// Kind of user an ad targets, the server's "user_type" number (All = 0; None, the user without consent, matches no ad type).
    /// </summary>
    public enum EUSERTYPE
    {
        None = -1,
        All = 0,
        New = 1,
        NotBuy = 2,
        InExerienceDateNotBuy = 3,
        ExerienceDateDueNotBuy = 4,
        AlreadyBuy = 5,
    }
}
