/*
 * Reads user-level rows from XML, each with an id, a level, the experience needed, a coin reward
 * and an item reward type and id. The loader keeps the rows in load order with no sorting or
 * duplicate check. GetLevel and GetLevelExp scan every row, so row order matters to them only when
 * a level repeats. GetUserLevelDataByLevel returns the first matching row.
 */
using System.Xml;
using System.Collections.Generic;
using UnityFramework;
/// <summary>
/// 用户等级数据.
/// </summary>
public class UserLevelData
{
    /// <summary>
    /// 用户等级 Id
    /// </summary>
    private string _id;
    /// <summary>
    /// 等级
    /// </summary>
    private int _level;
    /// <summary>
    /// 所需经验值
    /// </summary>
    private int _exp;
    /// <summary>
    /// 金币奖励值（金币）
    /// </summary>
    private int _coinReward;
    /// <summary>
    /// 物品奖励类型
    ///  0 没有道具奖励
    /// 1 衣服换装道具
    /// 2 房间道具
    /// 3 房间墙纸
    /// 4 地板
    /// 5 气泡形状和边框
    /// 6 聊天炫光效果
    /// 7 栋栋狗装扮道具
    /// 8 栋栋狗语言包
    /// 9其他物品（钥匙道具、船票、机器人组件等）
    /// </summary>
    private int _itemRewardType;
    /// <summary>
    /// 物品奖励Id
    /// </summary>
    private string _itemRewardId;

    /// <summary>
    /// 用户等级 Id
    /// </summary>
    public string Id
    {
        get { return _id; }
    }

    /// <summary>
    /// 等级
    /// </summary>
    public int Level
    {
        get { return _level; }
    }

    /// <summary>
    /// 所需经验值
    /// </summary>
    public int Exp
    {
        get { return _exp; }
    }

    /// <summary>
    /// 金币奖励值（金币）
    /// </summary>
    public int CoinReward
    {
        get { return _coinReward; }
    }

    /// <summary>
    /// 物品奖励类型
    /// 0 没有道具奖励
    /// 1 衣服换装道具
    /// 2 房间道具
    /// 3 房间墙纸
    /// 4 地板
    /// 5 气泡形状和边框
    /// 6 聊天炫光效果
    /// 7 栋栋狗装扮道具
    /// 8 栋栋狗语言包
    /// 9其他物品（钥匙道具、船票、机器人组件等）
    /// </summary>
    public int ItemRewardType
    {
        get { return _itemRewardType; }
    }

    /// <summary>
    /// 物品奖励Id
    /// </summary>
    public string ItemRewardId
    {
        get { return _itemRewardId; }
    }
    /// <summary>
    /// The node must not be null. Each numeric child goes through int.Parse, which throws on
    /// non-numeric text, and a missing child leaves 0 or null.
    /// </summary>
    public UserLevelData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            this._id = vXml.SelectSingleNode("id").InnerText;
        }

        if (vXml.SelectSingleNode("level") != null)
        {
            this._level = int.Parse(vXml.SelectSingleNode("level").InnerText);
        }

        if (vXml.SelectSingleNode("exp") != null)
        {
            this._exp = int.Parse(vXml.SelectSingleNode("exp").InnerText);
        }

        if (vXml.SelectSingleNode("coinReward") != null)
        {
            this._coinReward = int.Parse(vXml.SelectSingleNode("coinReward").InnerText);
        }

        if (vXml.SelectSingleNode("itemRewardType") != null)
        {
            this._itemRewardType = int.Parse(vXml.SelectSingleNode("itemRewardType").InnerText);
        }

        if (vXml.SelectSingleNode("itemRewardId") != null)
        {
            this._itemRewardId = vXml.SelectSingleNode("itemRewardId").InnerText;
        }
    }
}

/// <summary>
/// 用户等级数据
/// </summary>
public class UserLevelXToData : DataBasicXml
{
    List<UserLevelData> _userLevelDatas;

    public UserLevelXToData()
    {
        _userLevelDatas = new List<UserLevelData>();
        GetXmlFromPath("data/user", "userlevel", true);
    }

    //解析
    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);
        UserLevelData userLevelData = new UserLevelData(childxml);
        _userLevelDatas.Add(userLevelData);
    }

    /// <summary>
    /// 根据当前Exp计算符合条件的最高Level
    /// </summary>
    /// <returns></returns>
    public int GetLevel(int exp)
    {
        // Picks the highest Level whose Exp threshold is at or below exp, in any row order. For
        // example, with rows (1,0), (2,100) and (3,250), an exp of 180 gives 2. The result is 0 if
        // exp is below every threshold or there are no rows.
        int level = 0;
        for (int i = 0; i < _userLevelDatas.Count; i++)
        {
            if (exp >= _userLevelDatas[i].Exp && level < _userLevelDatas[i].Level)
            {
                level = _userLevelDatas[i].Level;
            }
        }
        return level;
    }

    /// <summary>
    /// 获得所有用户等级数据。
    /// </summary>
    /// <returns>所有用户等级数据。</returns>
    public List<UserLevelData> GetAllUserLevelDatas()
    {
        // Returns the live list, not a copy.
        return _userLevelDatas;
    }

    /// <summary>
    /// 根据所指定等级层级获取经验值，若未找到则返回最大经验值
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public int GetLevelExp(int level)
    {
        // -1 marks "level not found". If the level is absent, the largest Exp over all rows is
        // returned instead, for example 250 for level 9 with the rows above. With no rows the
        // result is 0. If a level appears twice, the last match wins.
        int levelExp = -1;
        int maxExp = 0;
        for (int i = 0; i < _userLevelDatas.Count; i++)
        {
            if (maxExp < _userLevelDatas[i].Exp)
            {
                maxExp = _userLevelDatas[i].Exp;
            }

            if (level == _userLevelDatas[i].Level)
            {
                levelExp = _userLevelDatas[i].Exp;
            }
        }

        if (levelExp == -1)
        {
            levelExp = maxExp;
        }

        return levelExp;
    }

    /// <summary>
    /// 根据玩家等级获取用户等级数据。
    /// </summary>
    /// <param name="level">玩家等级。</param>
    /// <returns>用户等级数据。</returns>
    public UserLevelData GetUserLevelDataByLevel(int level)
    {
        // Stops at the first matching row and returns null when no row has this level.
        UserLevelData result = null;
        for (int i = 0; i < _userLevelDatas.Count; i++)
        {
            if (level == _userLevelDatas[i].Level)
            {
                result = _userLevelDatas[i];
                break;
            }
        }

        return result;
    }
}
