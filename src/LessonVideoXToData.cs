/*
 * Loads lesson video records from "data/gamedata" into a dictionary keyed by Id; the first record
 * for an Id wins and later duplicates are only logged.
 */
using System.Xml;
using System.Collections.Generic;
using UnityFramework;

public class LessonVideoXToData : DataBasicXml
{
    private Dictionary<string, LessonVideoData> _dataDic;

    public LessonVideoXToData() : base()
    {
        _dataDic = new Dictionary<string, LessonVideoData>();

        GetXmlFromPath("data/gamedata", "lessonVideo", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        LessonVideoData item = new LessonVideoData(childxml);

        if (_dataDic.ContainsKey(item.Id))
        {
            XMDebug.LogError(new object[] { "[LessonVideoDataXML]课程视频ID重复：" + item.Id });
        }
        else
        {
            _dataDic.Add(item.Id, item);
        }
    }

    public LessonVideoData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            // An unknown id is logged and returns null, so each caller must handle a null result.
            XMDebug.LogError(new object[] { "[LessonDataXML]课程视频数据不存在：" + id });
            return null;
        }
    }
}
