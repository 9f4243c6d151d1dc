using UnityFramework;

public class TeachModuleInfo
{
    public string ID { get; private set; }
    public TeachModuleData Data { get; private set; }
    public LessonInfo[] Lessons { get; private set; }
    public TeachModuleInfo(TeachModuleData data)
    {
        Data = data;
        ID = data.Id;

        // A lesson ID without config leaves a null entry at that position, so the index passed to
        // LessonInfo stays its position in the module's list.
        Lessons = new LessonInfo[data.Lessons.Length];
        for (int i = 0; i < Lessons.Length; i++)
        {
            LessonData lessonData = XmlManager.Instance.LessonData.GetDataById(data.Lessons[i]);
            if (lessonData != null)
                Lessons[i] = new LessonInfo(lessonData, ID, i);
        }
    }

    public int GetTotalLevelCnt()
    {
        int cnt = 0;
        for (int i = 0; i < Lessons.Length; i++)
        {
            if (Lessons[i] != null)
                cnt += Lessons[i].Levels.Length;
        }
        return cnt;
    }

    /// <summary>
    /// A level counts as passed when it has any saved record.
    /// </summary>
    public int GetPassLevelCnt()
    {
        int cnt = 0;
        for (int i = 0; i < Lessons.Length; i++)
        {
            if (Lessons[i] != null)
                cnt += Lessons[i].PassLevelCnt();
        }
        return cnt;
    }
}
