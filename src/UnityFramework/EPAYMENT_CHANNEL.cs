namespace UnityFramework
{
    /// <summary>
    /// Payment channel; the first seven match the PayInterfaceInfoList numbers of their buttons.
    /// </summary>
    public enum EPAYMENT_CHANNEL
    {
        Interface4 = 0,
        ApplePay = 1,
        LiaInter = 2,
        WXInter = 3,
        WXCodeInter = 4,
        HuaweiInter = 5,
        DangbeiInter = 6,
        HuanTVInter = 7,
        HisenseInter = 8,
    }
}
