/*
 * Reads shape records from XML, each with an id, a shape string and a pixel-library path, and
 * collects them in load order with no duplicate check. The loader also keeps a call counter capped
 * at _CNT. It holds a caller-supplied list of recent shape ids, which it stores and hands back
 * without reading.
 */
using System.Xml;
using System.Collections.Generic;
using UnityFramework;


/// <summary>
/// 图形数据处理类
/// </summary>
public class Shapedata
{
    /// <summary>
    /// 图形Id
    /// </summary>
    private int _id;
    /// <summary>
    /// 图形
    /// </summary>
    private string _shape = "";
    /// <summary>
    /// 图形像素库路径
    /// </summary>
    private string _path = "";

    /// <summary>
    /// With a null node every field keeps its default: id 0, and empty shape and path.
    /// </summary>
    public Shapedata(XmlNode vXml = null)
    {
        if (vXml == null)
        {
            return;
        }

        if (vXml.SelectSingleNode("shape") != null)
        {
            this._shape = vXml.SelectSingleNode("shape").InnerText;
        }
        if (vXml.SelectSingleNode("path") != null)
        {
            this._path = vXml.SelectSingleNode("path").InnerText;
        }
        if (vXml.SelectSingleNode("id") != null)
        {
            // TryParse sets _id to 0 instead of throwing when the id text is not a number.
            int.TryParse(vXml.SelectSingleNode("id").InnerText, out this._id);
        }
    }

    /// <summary>
    /// 图形
    /// </summary>
    public string Shape
    {
        get { return _shape; }
    }
    /// <summary>
    /// Id
    /// </summary>
    public int Id
    {
        get { return _id; }
    }

    /// <summary>
    /// 图形像素库路径
    /// </summary>
    public string Path
    {
        get { return _path; }
    }

}

/// <summary>
/// 图形数据加载类
/// </summary>
public class ShapeXToData : DataBasicXml
{
    /// <summary>
    /// 所有图形信息
    /// </summary>
    private List<Shapedata> _list;

    public List<Shapedata> List { get { return _list; } }

    public ShapeXToData()
    {
        _list = new List<Shapedata>();
        GetXmlFromPath("data", "shape", false);
    }

    //解析
    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);
        Shapedata data = new Shapedata(childxml);
        _list.Add(data);
    }

    /// <summary>
    /// Static, so one limit is shared by every instance.
    /// </summary>
    private static int _CNT = 3;//连续取到图形的最大次数
    private int count;

    public void ResetCount()
    {
        count = 0;
    }

    public bool IsOverCount()
    {
        // The counter is raised before the check, so after ResetCount calls 1 and 2 return false,
        // and call 3 and every later call return true.
        count++;
        if (count < _CNT)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>最后X次的图形ID</summary>
    List<int> _LastID;
    public void SetList(List<int> LastID)
    {
        // Stores the caller's list reference, not a copy, so later changes the caller makes show
        // up through LastID.
        _LastID = LastID;
    }
    public List<int> LastID
    {
        get { return _LastID; }
    }
}
