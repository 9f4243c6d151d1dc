/// <summary>
/// Kind of cell in the lesson chooser.
/// </summary>
public enum EUITEACHLEVELITEMTYPE
{
    Empty,
    ModuleName,
    Normal,
    FreeLevel,
    Suggest,
    ComingSoon,
}
