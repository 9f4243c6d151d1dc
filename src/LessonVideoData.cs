/*
 * Holds one lesson video record from an XML node: id, name, short name and url, all kept as text.
 * Each field comes from its same-named child element and stays null when that element is absent;
 * the node must be non-null because every lookup calls it directly.
 */
using System.Xml;

public class LessonVideoData
{
    private string _id;
    private string _name;
    private string _shortName;
    private string _url;

    public string Id
    {
        get { return _id; }
    }

    public string Name
    {
        get { return _name; }
    }

    public string ShortName
    {
        get { return _shortName; }
    }

    public string Url
    {
        get { return _url; }
    }

    public LessonVideoData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            _id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("name") != null)
        {
            _name = vXml.SelectSingleNode("name").InnerText;
        }
        if (vXml.SelectSingleNode("shortName") != null)
        {
            _shortName = vXml.SelectSingleNode("shortName").InnerText;
        }
        if (vXml.SelectSingleNode("url") != null)
        {
            _url = vXml.SelectSingleNode("url").InnerText;
        }
    }
}
