/*
 * Reads core teaching-module records from XML and stores them by id. Each record holds an id, a
 * name, a '|'-separated list of lessons and a display index. A repeated id is logged and dropped,
 * so the first one loaded wins. Modules can be looked up by id, and GetAllData returns a fresh
 * array sorted by index.
 */
using System.Collections.Generic;
using System.Xml;
using UnityFramework;
/// <summary>
/// 核心教学模块数据
/// </summary>
public class TeachModuleData
{
    private string _id;
    private string _name;
    private string[] _lessons;
    private int _index;
    public string Id => _id;            //ID
    public string Name => _name;        //名称
    public string[] Lessons => _lessons; //课次
    public int Index => _index;         //收集页面显示的标签位置从小到大排序

    /// <summary>
    /// The node must not be null, since the first SelectSingleNode call runs on it without a check.
    /// A missing child leaves its field null, or 0 for the index.
    /// </summary>
    public TeachModuleData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            this._id = vXml.SelectSingleNode("id").InnerText;
        }

        if (vXml.SelectSingleNode("name") != null)
        {
            this._name = vXml.SelectSingleNode("name").InnerText;
        }

        if (vXml.SelectSingleNode("lessons") != null)
        {
            // For example, "L1|L2|L3" gives three lessons; empty text gives one empty string.
            this._lessons = vXml.SelectSingleNode("lessons").InnerText.Split('|');
        }
        if (vXml.SelectSingleNode("index") != null)
        {
            // int.Parse throws if the index text is not an integer.
            this._index = int.Parse(vXml.SelectSingleNode("index").InnerText);
        }
    }

}


/// <summary>
/// 核心教学模块数据加载类
/// </summary>
public class TeachModuleXToData : DataBasicXml
{
    /// <summary>
    /// 描述信息，K键，V值 
    /// </summary>
    private Dictionary<string, TeachModuleData> _dataDic;

    public TeachModuleXToData()
    {
        _dataDic = new Dictionary<string, TeachModuleData>();
        GetXmlFromPath("data/gamedata", "teachModule", true);
    }

    //解析
    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);
        TeachModuleData myInfo = new TeachModuleData(childxml);
        if (_dataDic.ContainsKey(myInfo.Id))
        {
            XMDebug.LogError("[TeachModuleDataXML]核心教学模块ID重复：" + myInfo.Id);
            return;
        }
        _dataDic.Add(myInfo.Id, myInfo);
    }

    /// <summary>
    /// 根据描述编号获取核心教学模块数据
    /// </summary>
    public TeachModuleData GetDataById(string id)
    {
        if (_dataDic.ContainsKey(id))
        {
            return _dataDic[id];
        }
        else
        {
            XMDebug.LogError("[TeachModuleDataXML]核心教学模块数据不存在：" + id);
            return null;
        }
    }


    /// <summary>
    /// 获取所有核心教学模块数据
    /// </summary>
    /// <returns></returns>
    public TeachModuleData[] GetAllData()
    {
        // Works on a copy each call, so the stored dictionary is never reordered. An empty store
        // returns an empty array because the outer loop never runs.
        TeachModuleData[] infoArray = new TeachModuleData[_dataDic.Count];
        _dataDic.Values.CopyTo(infoArray, 0);

        // A bubble sort, ascending by Index; with strict > equal indices keep their copied order.
        // For example, [3,1,2] becomes [1,3,2] and then [1,2,3] in the first pass.
        for (int i = 0; i < infoArray.Length - 1; i++)
        {
            for (int j = 0; j < infoArray.Length - 1 - i; j++)
            {
                if (infoArray[j].Index > infoArray[j + 1].Index)
                {
                    TeachModuleData exchange = infoArray[j];
                    infoArray[j] = infoArray[j + 1];
                    infoArray[j + 1] = exchange;
                }
            }
        }
        return infoArray;
    }

}
