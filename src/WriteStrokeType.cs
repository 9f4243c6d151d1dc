/// <summary>
/// Shape of a handwriting stroke.
/// </summary>
public enum WriteStrokeType
{
    Bezier,
    Line,
    Dot,
}
