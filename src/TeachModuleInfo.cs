/*
 * Builds a module's lesson list from config and adds up level counts across it. Both counts cover
 * only playable levels, not videos. GetPassLevelCnt counts those with an archive record, so it can
 * be set against GetTotalLevelCnt for module progress.
 */
using System.Collections.Generic;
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

        // A lesson ID without config is left out; the index passed to LessonInfo stays its
        // position in the module's list.
        List<LessonInfo> lessons = new List<LessonInfo>();
        for (int i = 0; i < data.Lessons.Length; i++)
        {
            LessonData lessonData = XmlManager.Instance.LessonData.GetDataById(data.Lessons[i]);
            if (lessonData != null)
                lessons.Add(new LessonInfo(lessonData, ID, i));
        }
        Lessons = lessons.ToArray();
    }

    /// <summary>
    /// Lessons skipped for missing config add to neither total.
    /// </summary>
    public int GetTotalLevelCnt()
    {
        int cnt = 0;
        for (int i = 0; i < Lessons.Length; i++)
        {
            cnt += Lessons[i].Levels.Length;
        }
        return cnt;
    }

    public int GetPassLevelCnt()
    {
        int cnt = 0;
        for (int i = 0; i < Lessons.Length; i++)
        {
            cnt += Lessons[i].PassLevelCnt();
        }
        return cnt;
    }
}
