namespace UnityFramework
{
    /// <summary>
    /// Page type passed to the device's ShowWebView (callers pass 0, 2, 3 and 7 as numbers).
    /// </summary>
    public enum EWebViewType
    {
        Activity = 1,
    }
}
