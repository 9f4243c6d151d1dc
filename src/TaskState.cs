/// <summary>
/// State of a daily task, the server's "task_state" number.
/// </summary>
public enum TaskState
{
    Unfinished = 0,
    WaitGetReward = 1,
    HavedGetReward = 2,
}
