/*
 * Loads head dress records from "data/headdress" into a list in the order they are delivered, with
 * no duplicate check.
 */
using System.Xml;
using System.Collections.Generic;
using UnityFramework;

public class HeadDressXToData : DataBasicXml
{
    private List<HeadDressData> _headDressDatas;
    public HeadDressXToData() : base()
    {
        _headDressDatas = new List<HeadDressData>();
        GetXmlFromPath("data/headdress", "headDress", true);
    }

    protected override void DataToMyClass(XmlNode childxml)
    {
        base.DataToMyClass(childxml);

        HeadDressData item = new HeadDressData(childxml);
        _headDressDatas.Add(item);
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by a caller affect it.
    /// </summary>
    public List<HeadDressData> GetAllHeadDressDatas()
    {
        return _headDressDatas;
    }
}
