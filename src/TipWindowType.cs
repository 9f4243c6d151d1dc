/// <summary>
/// Layout of the tip window.
/// </summary>
public enum TipWindowType
{
    Normal,
}
