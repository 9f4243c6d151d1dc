namespace UnityFramework
{
    /// <summary>
    /// State of a payment order.
    /// </summary>
    public enum EPAYMENTORDER_STATE
    {
        Init,
        ReadyToSell = Init,   // a new order (PaymentOrder sets Init) is ready to sell (PaymentManager checks ReadyToSell)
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
