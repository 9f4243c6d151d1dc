/// <summary>
/// Where a purchase was started; its name is sent to the server as channel.
/// </summary>
public enum EPAYMENTENTERWAY
{
    UnKnow,
    BuyMainMenu,
    BuyParents,
    BuyRollback,
    CouponPage,
    BuyTeach_Upgrade,
    BuyExercise_Upgrade,
    BuyTeach_Expire,
    BuyExercise_Expire,
    Activity,
    VideoTeach,
}
