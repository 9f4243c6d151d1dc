namespace UnityFramework
{
    /// <summary>
    /// Purchase state of a lesson or exercise section.
    /// </summary>
    public enum ELESSONBUYSTATE
    {
        None,
        Yes,
        No,
        Expire,
    }
}
