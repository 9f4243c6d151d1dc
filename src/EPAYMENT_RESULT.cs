/// <summary>
/// Result of a payment step.
/// </summary>
public enum EPAYMENT_RESULT
{
    /// <summary>
    /// With no values given, members number 0 to 21 in the order listed, so None_Result (0) is what
    /// an unset result holds.
    /// </summary>
    None_Result,
    Unknown,
    Unrealized,
    NetConErr,
    NotLogin,
    Device_diff,
    Pauth_too_long,
    AlreadyBuy,
    PaymentCollision,
    PaymentStateErr,
    ServerOrderInitSuccess,
    ServerOrderErr,
    ShowNativeCode,
    ClientPaySuccess,
    ClientPayFail,
    ClientPayWaitConfirm,
    iOSServerPayCheck,
    ServerPayCheckSuccess,
    ServerPayCheckFail,
    ServerRestorePayCheckFail,
    UnfinishedOrderCheckSuccess,
    UnfinishedOrderCheckFail,
}
