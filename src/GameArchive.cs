/*
 * Holds the player's saved progress as plain records that convert to and from Hashtables, the form
 * MiniJSON reads and writes. TeachArchive keeps one LevelArchiveData per level ID for a single
 * user. It is built either from a server list, which is then written to PlayerPrefs, or from the
 * JSON stored under "TeachArchive" plus the uid. Every change through SaveLevelArchive rewrites
 * the whole list to PlayerPrefs, so the stored copy matches the in-memory dictionary.
 * ExerciseArchiveData is the same kind of record for an exercise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExerciseArchiveData
{
    public ExerciseArchiveData()
    {
    }
    /// <summary>
    /// Reads the keys that ToHashtable writes; Convert.ToInt32 turns a missing key's null into 0,
    /// so an absent count reads as 0 instead of throwing.
    /// </summary>
    public ExerciseArchiveData(Hashtable table)
    {
        ID = table["id"] as string;
        EnterCount = Convert.ToInt32(table["enter_count"]);
        Score = Convert.ToInt32(table["history_score"]);
        TopicCount = Convert.ToInt32(table["history_topic_count"]);
    }
    public Hashtable ToHashtable()
    {
        Hashtable table = new Hashtable();
        table.Add("id", ID);
        table.Add("enter_count", EnterCount);
        table.Add("history_score", Score);
        table.Add("history_topic_count", TopicCount);
        return table;
    }

    public string ID;
    public int EnterCount;
    public int Score;
    public int TopicCount;
}

public class TeachArchive
{
    private const string SAVE_KEY_TEACH_ARCHIVE = "TeachArchive";

    private string _currentUid;
    private Dictionary<string, LevelArchiveData> _allArchive;

    /// <summary>
    /// Replaces any local state with the decoded server list and at once overwrites the local copy
    /// for this uid, so a later TeachArchive(uid) reads the same records.
    /// </summary>
    public TeachArchive(string uid, ArrayList serverData)
    {
        _currentUid = uid;
        _allArchive = DecodeTeachArchive(serverData);
        SaveArchiveToLocal();
    }

    /// <summary>
    /// Loads the copy written by SaveArchiveToLocal; with nothing stored, the archive starts empty
    /// rather than null, so lookups and saves work at once.
    /// </summary>
    public TeachArchive(string uid)
    {
        _currentUid = uid;
        string localArchiveStr = GetLocalTeachArchive(uid);
        if (!string.IsNullOrEmpty(localArchiveStr))
        {
            ArrayList list = MiniJSON.jsonDecode(localArchiveStr) as ArrayList;
            _allArchive = DecodeTeachArchive(list);
        }
        else
        {
            _allArchive = new Dictionary<string, LevelArchiveData>();
        }
    }

    /// <summary>
    /// Entries with the same level ID collapse into one, the later entry in the list replacing the
    /// earlier; a null list yields an empty dictionary.
    /// </summary>
    private Dictionary<string, LevelArchiveData> DecodeTeachArchive(ArrayList list)
    {
        Dictionary<string, LevelArchiveData> dic = new Dictionary<string, LevelArchiveData>();
        if (list != null)
        {
            for (int index = 0; index < list.Count; index++)
            {
                LevelArchiveData data = new LevelArchiveData(list[index] as Hashtable);
                if (dic.ContainsKey(data.LevelID))
                    dic[data.LevelID] = data;
                else
                    dic.Add(data.LevelID, data);
            }
        }
        return dic;
    }

    /// <summary>
    /// Returns an empty string when nothing is stored for this uid, which the uid constructor
    /// treats as no archive.
    /// </summary>
    public string GetLocalTeachArchive(string uid)
    {
        string archiveJson = "";
        string saveKey = SAVE_KEY_TEACH_ARCHIVE + uid;
        if (PlayerPrefs.HasKey(saveKey))
            archiveJson = PlayerPrefs.GetString(saveKey);

        return archiveJson;
    }

    public void ClearLocalTeachArchive(string uid)
    {
        string saveKey = SAVE_KEY_TEACH_ARCHIVE + uid;
        if (PlayerPrefs.HasKey(saveKey))
            PlayerPrefs.DeleteKey(saveKey);
    }

    /// <summary>
    /// Sums TopicCount over every stored level; ProxyGame adds the exercise archive's count to
    /// this.
    /// </summary>
    public int GetAlreadyDoneTopicCount()
    {
        int cnt = 0;
        if (_allArchive != null)
        {
            foreach (var data in _allArchive.Values)
            {
                cnt += data.TopicCount;
            }
        }
        return cnt;
    }

    /// <summary>
    /// Null means the level has no record; LevelInfo keeps that as UserInfo and
    /// LessonInfo.PassLevelCnt counts only non-null records as passed.
    /// </summary>
    public LevelArchiveData GetLevelArchive(string levelID)
    {
        LevelArchiveData archive = null;
        if (_allArchive.ContainsKey(levelID))
        {
            archive = _allArchive[levelID];
        }
        return archive;
    }

    /// <summary>
    /// Inserts or replaces by LevelID and then persists the full list, so callers need no separate
    /// save step.
    /// </summary>
    public void SaveLevelArchive(LevelArchiveData data)
    {
        if (_allArchive.ContainsKey(data.LevelID))
            _allArchive[data.LevelID] = data;
        else
            _allArchive.Add(data.LevelID, data);

        SaveArchiveToLocal();
    }

    private void SaveArchiveToLocal()
    {
        string saveKey = SAVE_KEY_TEACH_ARCHIVE + _currentUid;

        ArrayList list = new ArrayList();
        foreach (var data in _allArchive.Values)
        {
            list.Add(data.ToHashtable());
        }
        string json = MiniJsonExtensions.toJson(list);
        PlayerPrefs.SetString(saveKey, json);
    }
}

public class LevelArchiveData
{
    public ELEVELTYPE Type { get; private set; }
    public string LevelID { get; private set; }
    public string LessonID { get; private set; }
    public int IndexInLesson { get; private set; }
    public string ModuleID { get; private set; }
    public int TopicCount;
    public string UpdateTime;
    public LevelArchiveData(ELEVELTYPE type, string levelID, string moduleID, string lessonID, int indexInLesson)
    {
        Type = type;
        ModuleID = moduleID;
        LessonID = lessonID;
        IndexInLesson = indexInLesson;
        LevelID = levelID;
    }
    /// <summary>
    /// Type is optional: an entry without "type" keeps the enum's default value. Missing numeric
    /// keys become 0 through Convert.ToInt32, and missing strings become null.
    /// </summary>
    public LevelArchiveData(Hashtable table)
    {
        if (table.Contains("type"))
            Type = (ELEVELTYPE)Convert.ToInt32(table["type"]);
        ModuleID = table["module_id"] as string;
        LessonID = table["lesson_id"] as string;
        IndexInLesson = Convert.ToInt32(table["index"]);
        LevelID = table["level_id"] as string;
        TopicCount = Convert.ToInt32(table["topic_count"]);
        UpdateTime = table["update_time"] as string;
    }
    public Hashtable ToHashtable()
    {
        Hashtable table = new Hashtable();
        table.Add("type", (int)Type);
        table.Add("module_id", ModuleID);
        table.Add("lesson_id", LessonID);
        table.Add("index", IndexInLesson);
        table.Add("level_id", LevelID);
        table.Add("topic_count", TopicCount);
        table.Add("update_time", UpdateTime);
        return table;
    }
}
