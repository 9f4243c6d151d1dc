/*
 * The data of one task: id, description, type, state and coin reward parsed from a Hashtable, plus
 * an Index sort field that parsing never sets.
 */
using System.Collections;

public class TaskMessage
{
    /// <summary>
    /// 任务Id
    /// </summary>
    public string Id
    {
        get;
        set;
    }

    /// <summary>
    /// 任务描述
    /// </summary>
    public string Describe
    {
        get;
        set;
    }

    /// <summary>
    /// 任务类型
    /// </summary>
    public TaskType TaskType
    {
        get;
        set;
    }

    /// <summary>
    /// 任务状态
    /// </summary>
    public TaskState TaskState
    {
        get;
        set;
    }

    /// <summary>
    /// 金币奖励
    /// </summary>
    public int CoinReward
    {
        get;
        set;
    }

    /// <summary>
    /// 排序字段
    /// </summary>
    public int Index
    {
        get;
        set;
    }

    public void InitFromHashtable(Hashtable hashtable)
    {
        // On a null table nothing is assigned, so the properties keep their prior values (null
        // strings and zeros on a new instance) and an error is logged.
        if (hashtable != null)
        {
            Id = HashtableUtility.GetSafeStringValue(hashtable, "id", "");
            Describe = HashtableUtility.GetSafeStringValue(hashtable, "desc", "");
            // Integer codes are cast straight to the enums. A missing key gives 0, and an
            // undefined code is kept as an out-of-range enum value, not rejected.
            TaskType = (TaskType)HashtableUtility.GetSafeIntValue(hashtable, "task_type", 0);
            TaskState = (TaskState)HashtableUtility.GetSafeIntValue(hashtable, "task_state", 0);
            CoinReward = HashtableUtility.GetSafeIntValue(hashtable, "coin_reward", 0);
        }
        else
        {
            XMDebug.LogError("今日任务具体任务信息为空!");
        }
    }
}
