namespace UnityFramework
{
    /// <summary>
    /// Payment channel. LiaInter (the Alipay button) is the same channel as Interface4: PaymentManager
    /// orders, pays and checks Alipay through Interface4 (Alipay's 9000/8000 codes).
    /// </summary>
    public enum EPAYMENT_CHANNEL
    {
        Interface4 = 0,
        ApplePay = 1,
        LiaInter = Interface4,
        WXInter = 3,
        WXCodeInter = 4,
        HuaweiInter = 5,
        DangbeiInter = 6,
        HuanTVInter = 7,
        HisenseInter = 8,
    }
}
