/// <summary>
/// Kind of daily task, the server's "task_type" number (0 = unknown, goes nowhere).
/// </summary>
public enum TaskType
{
    FinishTeachLevelOnce = 1,
    FinishExerciseOnce = 2,
    DressMathWorldOnce = 3,
    CostCoin = 4,
}
