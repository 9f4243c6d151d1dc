/*
 * Loads the exercise table from "data/gamedata" and keys its records by Id. Each node handed to
 * DataToMyClass becomes an ExerciseData; GetDataById fetches one and GetAllData returns all of
 * them sorted by Index. The dictionary is created before GetXmlFromPath so it exists if records
 * are delivered during that call.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityFramework;

public class ExerciseXToData : DataBasicXml
{
    private Dictionary<string, ExerciseData> _dataDic;

    public ExerciseXToData() : base()
    {
        _dataDic = new Dictionary<string, ExerciseData>();

        GetXmlFromPath("data/gamedata", "exercise", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        ExerciseData item = new ExerciseData(childxml);

        // The first record with a given Id is kept and later ones are logged and dropped; a record
        // with no id element has a null Id, which makes ContainsKey throw ArgumentNullException.
        if (_dataDic.ContainsKey(item.Id))
        {
            XMDebug.LogError(new object[] { "[ExerciseDataXML]挑战练习ID重复：" + item.Id });
        }
        else
        {
            _dataDic.Add(item.Id, item);
        }
    }

    public ExerciseData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            // An unknown id is logged and yields null, so callers must check the result.
            XMDebug.LogError(new object[] { "[ExerciseDataXML]挑战练习数据不存在：" + id });
            return null;
        }
    }

    public ExerciseData[] GetAllData()
    {
        // Builds a new array on each call and bubble-sorts it ascending by Index, swapping only on
        // a strictly greater Index, so equal indexes keep dictionary order; in the first pass 3,
        // 1, 2 becomes 1, 3, 2 and then 1, 2, 3, and an empty table returns an empty array.
        ExerciseData[] datas = new ExerciseData[_dataDic.Count];
        _dataDic.Values.CopyTo(datas, 0);

        //冒泡排序
        for (int i = 0; i < datas.Length - 1; i++)
            for (int j = 0; j < datas.Length - 1 - i; j++)
            {
                if (datas[j].Index > datas[j + 1].Index)
                {
                    ExerciseData temp = datas[j];
                    datas[j] = datas[j + 1];
                    datas[j + 1] = temp;
                }
            }

        return datas;
    }
}
