namespace UnityFramework
{
    /// <summary>
    /// Screen the coupon list was opened from.
    /// </summary>
    public enum ECouponListEntrance
    {
        ParentCenter,
        PaySetting,
    }
}
