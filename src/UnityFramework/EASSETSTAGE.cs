namespace UnityFramework
{
    /// <summary>
    /// Load stage of an AssetItem; every name the callers test means "loaded", so all share one value (0 = not loaded).
    /// </summary>
    public enum EASSETSTAGE
    {
        DONE = 1,
        EXIST = 1,
        FINISH = 1,
        LOADASSET_SCCUESS = 1,
        LOADED = 1,
        SUCCESS = 1,
    }
}
