namespace UnityFramework
{
    /// <summary>
    /// State of a payment order.
    /// </summary>
    public enum EPAYMENTORDER_STATE
    {
        Init,
        ReadyToSell,
        WaitPaymentRequest,
        ServerRequest_Wait,
        ServerRequest_Success,
        ServerRequest_Fail,
        ClientPay_Fail,
        PaymentServerCheck_Wait,
        PaymentServerCheck_Success,
        PaymentServerCheck_Fail,
    }
}
