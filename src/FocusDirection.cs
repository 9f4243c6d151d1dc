/// <summary>
/// Direction of a TV remote focus move.
/// </summary>
public enum FocusDirection
{
    Up,
    Down,
    Left,
    Right,
}
