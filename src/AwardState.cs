/// <summary>
/// Claim state of a level reward.
/// </summary>
public enum AwardState
{
    NoCanGet,
    WaitGet,
    HavedGet,
}
