namespace UnityFramework
{
    /// <summary>
    /// Target of an ad's url, the server's "type" number (0 = plain portrait web page).
    /// </summary>
    public enum ENETURLTYPE
    {
        LandScape = 1,
        Activity = 2,
        ActivityParentCheck = 3,
        ActivityNeedLogin = 4,
        BuyPage = 5,
        InAppUI = 6,
        InAppGame = 7,
    }
}
