/// <summary>
/// 游戏意图
/// </summary>
public class GameIntent
{
    /// <summary>
    /// 游戏类型(核心教学/练习场)
    /// </summary>
    public EGAME_TYPE Type;
    /// <summary>
    /// 模块ID
    /// </summary>
    public string ModuleID;
    /// <summary>
    /// 关卡ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 匹配相图片目录是ID下的第几个
    /// </summary>
    public int Index;
    /// <summary>
    /// 游戏ID
    /// </summary>
    public string GameID;
    /// <summary>
    /// 关卡序号
    /// </summary>
    public int LevelIndex;
    /// <summary>
    /// 错题存档
    /// </summary>
    public string ErrorTopicData;
    /// <summary>
    /// 是否需要新手引导
    /// </summary>
    public bool NeedRookieGuide;
    /// <summary>
    /// 游戏运行历史分数
    /// </summary>
    public int HistoryScore;
}

/// <summary>
/// 游戏结果数据（用于存档）
/// </summary>
public class GameResultData
{
    /// <summary>
    /// 关卡ID
    /// </summary>
    public string LevelID;
    /// <summary>
    /// 该关卡总题目数
    /// </summary>
    public int TotalTopicCount;
    /// <summary>
    /// 答对题目的题目数
    /// </summary>
    public int RightTopicCount;
    /// <summary>
    /// 答错题目的题目数
    /// </summary>
    public int WrongTopicCount;
    /// <summary>
    /// 错的题目的数据（逗号分隔）
    /// </summary>
    public string WrongTopicData;
    /// <summary>
    /// 更新时间
    /// </summary>
    public string UpdateTime;
    /// <summary>
    /// 本关卡是否已通过
    /// </summary>
    public bool IsPass;
    /// <summary>
    /// 游戏得分
    /// </summary>
    public int Score;
}
