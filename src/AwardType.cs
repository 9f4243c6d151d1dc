/// <summary>
/// Item reward type of a user level, the userlevel table's itemRewardType number (0 = no item).
/// </summary>
public enum AwardType
{
    HeadDress = 1,
    Roof = 2,
    House = 3,
    Decorate = 4,
}
