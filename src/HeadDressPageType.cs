/// <summary>
/// Tab of the head dress screen.
/// </summary>
public enum HeadDressPageType
{
    DefaultHead,
    MyHeadDress,
    HeadDressStore,
}
