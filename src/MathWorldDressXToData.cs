/*
 * Loads world-dress records from XML into a two-level lookup, keyed first by land dress type and
 * then by string id. Each node handed to DataToMyClass becomes a MathWorldDressData and is filed
 * under its type. Within one type, a repeated id is logged and dropped, so the first record loaded
 * wins. Records can then be read by type and id, as an array for one type, as the whole map, or by
 * scanning for a matching unlock city.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityFramework;

/// <summary>
/// 数学世界装扮物数据
/// </summary>
public class MathWorldDressXToData : DataBasicXml
{
    private Dictionary<MathWorld.LandDressType, Dictionary<string, MathWorldDressData>> _dataDic;

    public MathWorldDressXToData()
    {
        // The map is created before GetXmlFromPath is called, so it already exists when loading
        // reaches DataToMyClass.
        _dataDic = new Dictionary<MathWorld.LandDressType, Dictionary<string, MathWorldDressData>>();
        GetXmlFromPath("data/mathworld", "dress", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        MathWorldDressData myInfo = new MathWorldDressData(childxml);
        // A type's inner dictionary is created the first time a record of that type appears.
        if (!_dataDic.ContainsKey(myInfo.Type))
        {
            _dataDic.Add(myInfo.Type, new Dictionary<string, MathWorldDressData>());
        }
        Dictionary<string, MathWorldDressData> typeDic = _dataDic[myInfo.Type];
        // Ids are checked only within their own type, so the same id may exist under two different
        // types.
        if (typeDic.ContainsKey(myInfo.Id))
        {
            XMDebug.LogError("[MathWorldDressData]数学世界装扮Id重复：", myInfo.Type, this.ToString(), myInfo.Id);
            return;
        }
        typeDic.Add(myInfo.Id, myInfo);
    }

    /// <summary>
    /// 根据描述编号获取描述数据
    /// </summary>
    public MathWorldDressData GetDataById(MathWorld.LandDressType type, string id)
    {
        MathWorldDressData dressData = null;
        if (_dataDic.ContainsKey(type) && _dataDic[type].ContainsKey(id))
        {
            dressData = _dataDic[type][id];
        }
        else
        {
            // A missing type or a missing id both log an error and return null.
            XMDebug.LogError("[MathWorldDressData]数学世界装扮物数据不存在：", type.ToString(), id);
        }
        return dressData;
    }

    /// <summary>
    /// 获取指定类型的装扮列表
    /// </summary>
    public MathWorldDressData[] GetTypeData(MathWorld.LandDressType type)
    {
        // Returns null, not an empty array, when no record of this type was loaded, so callers
        // must check for null.
        MathWorldDressData[] dressDatas = null;
        if (_dataDic.ContainsKey(type))
        {
            dressDatas = new MathWorldDressData[_dataDic[type].Values.Count];
            _dataDic[type].Values.CopyTo(dressDatas, 0);
        }
        return dressDatas;
    }

    /// <summary>
    /// 获取所有装扮数据
    /// </summary>
    public Dictionary<MathWorld.LandDressType, Dictionary<string, MathWorldDressData>> GetAllData()
    {
        // Hands out the live map, so any change a caller makes to it is seen by every later
        // lookup.
        return _dataDic;
    }

    /// <summary>
    /// 获取一个城市解锁的装扮列表
    /// </summary>
    /// <returns></returns>
    public MathWorldDressData[] GetCityUnLockDressData(string cityId)
    {
        List<MathWorldDressData> dressDatas = new List<MathWorldDressData>();
        // Walks every record of every type and keeps the ones whose unlock city exactly matches;
        // an empty array comes back when nothing matches.
        foreach (var item in _dataDic)
        {
            foreach (var value in item.Value)
            {
                if (value.Value.UnlockCityid == cityId)
                {
                    dressDatas.Add(value.Value);
                }
            }
        }
        return dressDatas.ToArray();
    }
}
