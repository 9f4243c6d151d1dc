namespace UnityFramework
{
    /// <summary>
    /// Network reachability; the callers' several spellings of one state share its value (as NetworkReachability numbers them).
    /// </summary>
    public enum ENETWORKTYPE
    {
        None = 0,
        NONE = 0,
        NotReachable = 0,
        MOBILE_NET = 1,
        WWAN = 1,
        ReachableViaCarrierDataNetwork = 1,
        WIFI = 2,
    }
}
