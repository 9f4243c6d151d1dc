/*
 * Holds one lesson record from an XML node: id, name, description, and two string arrays for
 * levels and videos. Any absent element leaves its field null.
 */
using System.Xml;

public class LessonData
{
    private string _id;
    private string _name;
    private string _describe;
    private string[] _levels;
    private string[] _videos;

    public string Id
    {
        get { return _id; }
    }

    public string Name
    {
        get { return _name; }
    }

    public string Describe
    {
        get { return _describe; }
    }

    public string[] Levels
    {
        get { return _levels; }
    }

    public string[] Videos
    {
        get { return _videos; }
    }

    public LessonData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            _id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("name") != null)
        {
            _name = vXml.SelectSingleNode("name").InnerText;
        }
        if (vXml.SelectSingleNode("describe") != null)
        {
            _describe = vXml.SelectSingleNode("describe").InnerText;
        }
        if (vXml.SelectSingleNode("levels") != null)
        {
            // Levels and videos are '|'-separated lists: "a|b|c" gives three entries, "a||b" keeps
            // an empty middle entry, and an empty element gives one empty string rather than an
            // empty array.
            _levels = vXml.SelectSingleNode("levels").InnerText.Split('|');
        }
        if (vXml.SelectSingleNode("videos") != null)
        {
            _videos = vXml.SelectSingleNode("videos").InnerText.Split('|');
        }
    }
}
