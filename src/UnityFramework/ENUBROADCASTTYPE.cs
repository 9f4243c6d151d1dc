namespace UnityFramework
{
    /// <summary>
    /// Broadcast key of the coupon refresh heard by the pay screen.
    /// </summary>
    public enum ENUBROADCASTTYPE
    {
        COUPON_DATA_REFRESH = 1019,
    }
}
