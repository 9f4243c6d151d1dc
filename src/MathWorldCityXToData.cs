/*
 * Loads city records from "data/mathworld" into a dictionary keyed by Id, keeping the first record
 * for each Id and logging duplicates. Records can be fetched one at a time, with null for unknown
 * ids, or all at once.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityFramework;

public class MathWorldCityXToData : DataBasicXml
{
    private Dictionary<string, MathWorldCityData> _dataDic;

    public MathWorldCityXToData() : base()
    {
        _dataDic = new Dictionary<string, MathWorldCityData>();

        GetXmlFromPath("data/mathworld", "city", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        MathWorldCityData item = new MathWorldCityData(childxml);

        if (_dataDic.ContainsKey(item.Id))
        {
            XMDebug.LogError(new object[] { "[MathWorldCity]数学世界城市Id重复：" + item.Id });
        }
        else
        {
            _dataDic.Add(item.Id, item);
        }
    }

    public MathWorldCityData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            XMDebug.LogError(new object[] { "[MathWorldCity]数学世界城市数据不存在：" + id });
            return null;
        }
    }

    public MathWorldCityData[] GetAllData() {

        // Returns a new array in dictionary enumeration order, with no sorting.
        MathWorldCityData[] datas = new MathWorldCityData[_dataDic.Count];
        _dataDic.Values.CopyTo(datas, 0);

        return datas;
    }
}
