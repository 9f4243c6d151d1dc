/*
 * Joins static config records with per-user state for display. Each constructor looks up, once,
 * the game or video data, the user's archive record and a corner mark from ProxyGame. The
 * constructors read ProxyGame's archives, so SetPlayerArchive must have run first. Marks appear
 * only if ProxyGame's mark fetch finished before construction. LessonInfo builds a LevelInfo for
 * each playable level and each video, and decides which are free.
 */
using UnityEngine;
using UnityFramework;

public class ExerciseInfo
{
    public string ID { get; private set; }
    public ExerciseData Data { get; private set; }
    public GameData GameData { get; private set; }
    public ExerciseArchiveData UserInfo { get; private set; }
    public MarkData Mark { get; private set; }
    public bool IsFree { get; private set; }

    public ExerciseInfo(ExerciseData data)
    {
        ID = data.Id;
        Data = data;
        // The game ID is the part of the level ID before the first underscore, e.g. "12_3" gives
        // game "12".
        string gameID = data.LevelID.Split('_')[0];
        this.GameData = XmlManager.Instance.GameData.GetDataById(gameID);
        UserInfo = ProxyGame.Instance.ExerciseArchive.GetArchive(ID);
        // Only the exercise whose config Index is 1 is free.
        IsFree = data.Index == 1;
        Mark = ProxyGame.Instance.GetMarkData(EMARK_TYPE.Exercise, ID);
    }
}

public class LessonInfo
{
    public string ID { get; private set; }

    public LessonData Data { get; private set; }
    public string ModuleID { get; private set; }
    public int IndexInModule { get; private set; }
    public LevelInfo[] Levels { get; private set; }
    public LevelInfo[] VideoLevels { get; private set; }
    public MarkData Mark { get; private set; }
    public bool ContainFreeLevel { get; private set; }

    public LessonInfo(LessonData data, string moduleID, int index)
    {
        Data = data;
        ID = data.Id;
        ModuleID = moduleID;
        IndexInModule = index;
        ContainFreeLevel = false;
        Levels = new LevelInfo[data.Levels.Length];
        for (int i = 0; i < Levels.Length; i++)
        {
            string gameID = data.Levels[i].Split('_')[0];
            GameData gameData = XmlManager.Instance.GameData.GetDataById(gameID);
            // A level is free when it belongs to lesson "1" of module "1", or when it is the first
            // level (i 0) of the module's first lesson (index 0).
            bool isFree = (moduleID.Equals("1") && ID.Equals("1")) || (index == 0 && i == 0);
            Levels[i] = new LevelInfo(data.Levels[i], gameData, ModuleID, ID, i, isFree);
            if (isFree)
            {
                ContainFreeLevel = true;
            }
        }

        VideoLevels = new LevelInfo[data.Videos.Length];
        for (int i = 0; i < VideoLevels.Length; i++)
        {
            string videoID = data.Videos[i];
            LessonVideoData videoData = XmlManager.Instance.LessonVideo.GetDataById(videoID);
            // Only the video with ID "v_1_1" is free; any free level or video marks the whole
            // lesson as containing one.
            bool isFree = videoID.Equals("v_1_1");
            VideoLevels[i] = new LevelInfo(videoID, videoData, ModuleID, ID, i, isFree);
            if (isFree)
            {
                ContainFreeLevel = true;
            }
        }

        Mark = ProxyGame.Instance.GetMarkData(EMARK_TYPE.TeachLesson, ID);
    }

    /// <summary>
    /// Counts playable levels that have an archive record; videos are not counted.
    /// </summary>
    public int PassLevelCnt()
    {
        int cnt = 0;
        for (int i = 0; i < Levels.Length; i++)
        {
            if (Levels[i].UserInfo != null)
            {
                cnt++;
            }
        }
        return cnt;
    }
}

public class LevelInfo
{
    public ELEVELTYPE Type { get; private set; }
    public string LevelID { get; private set; }
    public string LessonID { get; private set; }
    public int IndexInLesson { get; private set; }
    public string ModuleID { get; private set; }
    public LevelArchiveData UserInfo;
    public MarkData Mark { get; private set; }
    public bool IsFree { get; private set; }
    /// <summary>
    /// Only normal levels can be available, and only when their game config was found; video levels
    /// always report false here.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            bool isAvailable = false;
            if (Type == ELEVELTYPE.Normal)
            {
                isAvailable = GameData != null;
            }
            return isAvailable;
        }
    }
    public GameData GameData { get; private set; }
    public int IndexInGame { get; private set; }
    public LessonVideoData VideoData { get; private set; }
    public bool IsVideoAvailable;

    public LevelInfo(string levelID, GameData data, string moduleID, string lessonID, int index, bool isFree)
    {
        GameData = data;
        LevelID = levelID;
        ModuleID = moduleID;
        LessonID = lessonID;
        IndexInLesson = index;
        // Takes the number after the first underscore, so "12_3" gives 3; an ID without an
        // underscore throws here.
        IndexInGame = int.Parse(levelID.Split('_')[1]);
        // The mark key uses a 1-based level number, matching the "lessonID-level_index" keys
        // ProxyGame builds from the server's teach marks.
        Mark = ProxyGame.Instance.GetMarkData(EMARK_TYPE.TeachLevel, lessonID + "-" + (index + 1));
        UserInfo = ProxyGame.Instance.TeachArchive.GetLevelArchive(levelID);
        IsFree = isFree;
        Type = ELEVELTYPE.Normal;
    }

    public LevelInfo(string levelID, LessonVideoData videoData, string moduleID, string lessonID, int index, bool isFree)
    {
        VideoData = videoData;
        LevelID = levelID;
        ModuleID = moduleID;
        LessonID = lessonID;
        IndexInLesson = index;
        IsFree = isFree;
        // Video marks are keyed by the video's own ID, unlike normal levels.
        Mark = ProxyGame.Instance.GetMarkData(EMARK_TYPE.TeachVideoLevel, levelID);
        UserInfo = ProxyGame.Instance.TeachArchive.GetLevelArchive(levelID);
        Type = ELEVELTYPE.Video;
    }
}
