/*
 * Keeps the day's task list and a flag telling whether a level reward is waiting, both rebuilt
 * together from a server Hashtable.
 */
using System.Collections;
using System.Collections.Generic;

public class TaskInfo
{
    public List<TaskMessage> TaskList
    {
        get;
        private set;
    }

    public bool HaveWaitGetLevelReward
    {
        get;
        private set;
    }

    public TaskInfo()
    {
        TaskList = new List<TaskMessage>();
    }

    public void InitFromHashtable(Hashtable hashtable)
    {
        // Cleared first, so a null table leaves an empty list; in that case the flag is also reset
        // and an error is logged.
        TaskList.Clear();

        if (hashtable != null)
        {
            HaveWaitGetLevelReward = HashtableUtility.GetSafeBoolValue(hashtable, "waitget_levelreward", false);

            // Each element becomes a TaskMessage in server order. TaskMessage parsing never sets
            // Index, so every task's Index stays 0.
            Hashtable[] infos = HashtableUtility.GetArrayValueByArrayList<Hashtable>(hashtable, "task_list", new Hashtable[] { });

            if (infos != null)
            {
                for (int i = 0; i < infos.Length; i++)
                {
                    TaskMessage message = new TaskMessage();
                    message.InitFromHashtable(infos[i]);
                    TaskList.Add(message);
                }
            }
        }
        else
        {
            HaveWaitGetLevelReward = false;

            XMDebug.LogError("今日任务内容获取为空!");
        }
    }
}
