/*
 * Loads lessons from "data/gamedata" into a dictionary keyed by Id, keeping the first record for
 * each Id and logging any duplicates.
 */
using System.Xml;
using System.Collections.Generic;
using UnityFramework;

public class LessonXToData : DataBasicXml
{
    private Dictionary<string, LessonData> _dataDic;

    public LessonXToData() : base()
    {
        _dataDic = new Dictionary<string, LessonData>();

        GetXmlFromPath("data/gamedata", "lesson", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        LessonData item = new LessonData(childxml);

        if (_dataDic.ContainsKey(item.Id))
        {
            XMDebug.LogError(new object[] { "[LessonDataXML]课程ID重复：" + item.Id });
        }
        else
        {
            _dataDic.Add(item.Id, item);
        }
    }

    public LessonData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            // With no lesson loaded under id, the miss is logged and null is returned.
            XMDebug.LogError(new object[] { "[LessonDataXML]课程数据不存在：" + id });
            return null;
        }
    }
}
