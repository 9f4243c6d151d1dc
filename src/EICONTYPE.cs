/// <summary>
/// Corner icon of an ad or item, parsed from the server's icon text.
/// </summary>
public enum EICONTYPE
{
    None,
    New,
    Hot,
    Rec,
    Hd,
    Free,
}
