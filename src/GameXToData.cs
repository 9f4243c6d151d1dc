/*
 * Loads the game table from "data/gamedata" into a dictionary keyed by Id, keeping the first
 * record for each Id and logging later duplicates; GetDataById looks records up and returns null
 * when one is absent.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityFramework;

public class GameXToData : DataBasicXml
{
    private Dictionary<string, GameData> _dataDic;

    public GameXToData() : base()
    {
        _dataDic = new Dictionary<string, GameData>();

        GetXmlFromPath("data/gamedata", "game", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        GameData item = new GameData(childxml);

        if (_dataDic.ContainsKey(item.Id))
        {
            XMDebug.LogError(new object[] { "[GameDataXML]游戏ID重复：" + item.Id });
        }
        else
        {
            _dataDic.Add(item.Id, item);
        }
    }

    public GameData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            // A missing id of "x" returns null without logging; any other missing id is logged.
            if (!id.Equals("x"))
            {
                XMDebug.LogError(new object[] { "[GameDataXML]游戏数据不存在：" + id });
            }
            return null;
        }
    }
}
