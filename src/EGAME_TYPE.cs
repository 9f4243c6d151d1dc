/// <summary>
/// Kind of game being played.
/// </summary>
public enum EGAME_TYPE
{
    None,
    Lesson,
    Exercise,
    Test,
}
