/*
 * Holds the current user's teach and exercise archives, builds info objects from XML config,
 * remembers which games have been entered and caches corner marks fetched from the server. Init
 * loads the entered-game list from PlayerPrefs and requests the marks asynchronously.
 * OnMarkDatasGetDone fills _markDatas, and GetMarkData reads it by a key made of the mark type's
 * name followed by an ID. Info constructors read the archives, so SetPlayerArchive must run before
 * building them. They also copy marks when constructed, so objects built before the marks arrive
 * have none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

public class ProxyGame : ProxyBase
{
    private static ProxyGame _instance;
    public static ProxyGame Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProxyGame();
            }
            return _instance;
        }
    }

    public TeachArchive TeachArchive { get; private set; }
    public ExerciseArchive ExerciseArchive { get; private set; }

    protected ProxyGame() : base(EPROXYTYPE.ProxyGame)
    {
    }

    /// <summary>
    /// The dictionary is created before the request so that GetMarkData and the response handler
    /// always find it.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        InitAlreadyEnterGame();
        _markDatas = new Dictionary<string, MarkData>();
        ProxyNetData.Instance.GetMarkDatas(OnMarkDatasGetDone);
    }

    /// <summary>
    /// Loads both archives from local storage for this uid; the other overload installs archives
    /// built elsewhere.
    /// </summary>
    public void SetPlayerArchive(string uid)
    {
        TeachArchive = new TeachArchive(uid);
        ExerciseArchive = new ExerciseArchive(uid);
    }

    public void SetPlayerArchive(TeachArchive teach, ExerciseArchive exercise)
    {
        TeachArchive = teach;
        ExerciseArchive = exercise;
    }

    /// <summary>
    /// Both archives must be set through SetPlayerArchive first; each is null until then.
    /// </summary>
    public int GetAlreadyDoneTopicCnt()
    {
        return TeachArchive.GetAlreadyDoneTopicCount() + ExerciseArchive.GetAlreadyDoneTopicCount();
    }

    /// 获取模块
    public TeachModuleInfo[] GetAllTeachModuleInfo()
    {
        // One TeachModuleInfo per configured module, in config order.
        TeachModuleData[] datas = XmlManager.Instance.TeachModuleData.GetAllData();
        TeachModuleInfo[] infos = new TeachModuleInfo[datas.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            infos[i] = new TeachModuleInfo(datas[i]);
        }
        return infos;
    }

    /// 获取专项训练
    public ExerciseInfo[] GetAllExerciseInfo()
    {
        ExerciseData[] datas = XmlManager.Instance.ExerciseData.GetAllData();
        ExerciseInfo[] infos = new ExerciseInfo[datas.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            infos[i] = new ExerciseInfo(datas[i]);
        }
        return infos;
    }

    /// <summary>
    /// Returns null for an unknown exercise ID instead of building an info object.
    /// </summary>
    public ExerciseInfo GetExerciseInfo(string id)
    {
        ExerciseData data = XmlManager.Instance.ExerciseData.GetDataById(id);
        if (data != null)
        {
            return new ExerciseInfo(data);
        }
        else
        {
            return null;
        }
    }

    /// 游戏进入记录    
    private const string SAVE_KEY_ALREADY_ENTER_GAME = "AlreadyEnterGame";
    private List<string> _alreadyEnterGame;
    /// <summary>
    /// Stored as one '|'-joined string; each key is the game type's name followed by the ID.
    /// </summary>
    private void InitAlreadyEnterGame()
    {
        _alreadyEnterGame = new List<string>();
        if (PlayerPrefs.HasKey(SAVE_KEY_ALREADY_ENTER_GAME))
        {
            string[] enterKeys = PlayerPrefs.GetString(SAVE_KEY_ALREADY_ENTER_GAME).Split('|');
            _alreadyEnterGame.AddRange(enterKeys);
        }
    }

    /// <summary>
    /// Adds the key once and rewrites the whole '|'-joined string to PlayerPrefs; a key already
    /// present changes nothing.
    /// </summary>
    public void SetGameAlreadyEnter(EGAME_TYPE gameType, string id)
    {
        string key = gameType.ToString() + id;
        if (!_alreadyEnterGame.Contains(key))
        {
            _alreadyEnterGame.Add(key);
            string newSaveKeys = "";
            for (int i = 0; i < _alreadyEnterGame.Count; i++)
            {
                if (i == 0)
                {
                    newSaveKeys = _alreadyEnterGame[i];
                }
                else
                {
                    newSaveKeys = newSaveKeys + "|" + _alreadyEnterGame[i];
                }

                PlayerPrefs.SetString(SAVE_KEY_ALREADY_ENTER_GAME, newSaveKeys);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// True when the key was never recorded, or when the list has not been created.
    /// </summary>
    public bool IsFirstEnter(EGAME_TYPE gameType, string id)
    {
        string key = gameType.ToString() + id;
        return _alreadyEnterGame == null || !_alreadyEnterGame.Contains(key);
    }

    /// 角标
    private Dictionary<string, MarkData> _markDatas;
    /// <summary>
    /// Returns null when no mark exists for this type and ID, which includes any call made before
    /// the server response arrives.
    /// </summary>
    public MarkData GetMarkData(EMARK_TYPE markType, string id)
    {
        MarkData data = null;
        string key = markType.ToString() + id;
        if (_markDatas.ContainsKey(key))
        {
            data = _markDatas[key];
        }
        return data;
    }

    /// <summary>
    /// Each of the three groups is optional, and a later entry with the same key replaces an
    /// earlier one. Any exception during parsing is caught, leaving whatever marks were stored up
    /// to that point.
    /// </summary>
    private void OnMarkDatasGetDone(HttpHandle handle)
    {
        if (handle != null)
        {
            XMDebug.Log("获取角标回调：" + handle.Result);
        }
        try
        {
            NetResultData result = CmdRequestData.GetResultData(handle, false);
            if (result.ResultData != null)
            {
                //视频课
                if (result.ResultData.Contains("teach"))
                {
                    ArrayList teachData = result.ResultData["teach"] as ArrayList;
                    if (teachData != null)
                    {
                        for (int i = 0; i < teachData.Count; i++)
                        {
                            Hashtable tmp = teachData[i] as Hashtable;
                            string lessonID = tmp["lesson_id"] as string;
                            int levelIndex = Convert.ToInt32(tmp["level_index"]);
                            string icon = tmp["icon"] as string;
                            string time = tmp["update_time"] as string;
                            MarkData data = new MarkData(icon, time);
                            string key = "";
                            // level_index 0 marks the lesson itself; otherwise the key is
                            // "lessonID-level_index", e.g. lesson "3" with index 2 gives
                            // TeachLevel + "3-2", which LevelInfo looks up for the level at
                            // IndexInLesson 1.
                            if (levelIndex == 0)
                            {
                                key = EMARK_TYPE.TeachLesson.ToString() + lessonID;
                            }
                            else
                            {
                                key = EMARK_TYPE.TeachLevel.ToString() + lessonID + "-" + levelIndex;
                            }

                            if (_markDatas.ContainsKey(key))
                                _markDatas[key] = data;
                            else
                                _markDatas.Add(key, data);
                        }
                    }
                }
                //语文视频课
                if (result.ResultData.Contains("teachVideo"))
                {
                    ArrayList teachData = result.ResultData["teachVideo"] as ArrayList;
                    for (int i = 0; i < teachData.Count; i++)
                    {
                        Hashtable tmp = teachData[i] as Hashtable;
                        string id = tmp["id"] as string;
                        string icon = tmp["icon"] as string;
                        string time = tmp["update_time"] as string;
                        MarkData data = new MarkData(icon, time);
                        // Video marks are keyed by video ID alone, matching the key LevelInfo
                        // builds for video levels.
                        string key = EMARK_TYPE.TeachVideoLevel.ToString() + id;
                        if (_markDatas.ContainsKey(key))
                            _markDatas[key] = data;
                        else
                            _markDatas.Add(key, data);
                    }
                }
                //专项训练
                if (result.ResultData.Contains("exercise"))
                {
                    ArrayList teachData = result.ResultData["exercise"] as ArrayList;
                    for (int i = 0; i < teachData.Count; i++)
                    {
                        Hashtable tmp = teachData[i] as Hashtable;
                        string id = tmp["id"] as string;
                        string icon = tmp["icon"] as string;
                        string time = tmp["update_time"] as string;
                        MarkData data = new MarkData(icon, time);
                        string key = EMARK_TYPE.Exercise.ToString() + id;
                        if (_markDatas.ContainsKey(key))
                            _markDatas[key] = data;
                        else
                            _markDatas.Add(key, data);
                    }
                }
            }
        }
        catch (Exception)
        {

        }
    }
}

public class MarkData
{
    public EICONTYPE Type;
    public string UpdateTimeStamp;
    /// <summary>
    /// An empty or unrecognised icon name gives EICONTYPE.None; the time string is stored as given.
    /// </summary>
    public MarkData(string icon, string time)
    {
        UpdateTimeStamp = time;
        if (string.IsNullOrEmpty(icon))
        {
            Type = EICONTYPE.None;
        }
        else
        {
            switch (icon)
            {
                case "New":
                    Type = EICONTYPE.New;
                    break;
                case "Hot":
                    Type = EICONTYPE.Hot;
                    break;
                case "Rec":
                    Type = EICONTYPE.Rec;
                    break;
                case "Hd":
                    Type = EICONTYPE.Hd;
                    break;
                case "Free":
                    Type = EICONTYPE.Free;
                    break;
                default:
                    Type = EICONTYPE.None;
                    break;
            }
        }
    }
}
