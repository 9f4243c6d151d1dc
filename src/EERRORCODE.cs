/// <summary>
/// Reply status of the game server ({status,msg,data}); the values are the protocol's.
/// </summary>
public enum EERRORCODE
{
    RequestFail = 0,
    RequestSuccess = 1,
    NetError = 2,
    NoLogin = 101,
    PauthError = 102,
    PauthTooLong = 103,
    DeviceDiff = 104,
    AlreadyPayed = 201,
    TransactionIDExits = 202,
    BUYLESSONFAILD = 203,
}
