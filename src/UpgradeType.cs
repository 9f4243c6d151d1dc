/// <summary>
/// Upgrade dialog kind, its showType number (1 = buy, 2 = expired).
/// </summary>
public enum UpgradeType
{
    ExercisePayBenefit = 1,
    ExerciseExpire = 2,
}
