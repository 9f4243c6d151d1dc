/// <summary>
/// State of sending feedback.
/// </summary>
public enum SendState
{
    None,
    Success,
    Failed,
}
