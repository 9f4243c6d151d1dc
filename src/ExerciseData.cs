/*
 * Holds one exercise record built from an XML node. Each field is copied from the child element of
 * the same name when that element exists, and otherwise stays at its default: null for the
 * strings, 0 for the index. Values are exposed only through getters, so a record is fixed once
 * constructed.
 */
using System.Xml;

public class ExerciseData
{
    private string _id;
    private string _LevelID;
    private int _index;
    private string _name;
    private string _describe;
    private string _points;

    public string Id
    {
        get { return _id; }
    }

    public string LevelID
    {
        get { return _LevelID; }
    }

    public int Index
    {
        get { return _index; }
    }

    public string Name
    {
        get { return _name; }
    }

    public string Describe
    {
        get { return _describe; }
    }
    public string Points
    {
        get { return _points; }
    }

    /// <summary>
    /// Requires a non-null node, since every lookup calls vXml directly.
    /// </summary>
    public ExerciseData(XmlNode vXml = null)
    {
        if(vXml.SelectSingleNode("id")!=null)
        {
            _id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("LevelID") != null)
        {
            _LevelID = vXml.SelectSingleNode("LevelID").InnerText;
        }
        if (vXml.SelectSingleNode("index") != null)
        {
            // Index sets the order in ExerciseXToData.GetAllData; non-numeric text makes int.Parse
            // throw FormatException.
            _index = int.Parse(vXml.SelectSingleNode("index").InnerText);
        }
        if (vXml.SelectSingleNode("name") != null)
        {
            _name = vXml.SelectSingleNode("name").InnerText;
        }
        if (vXml.SelectSingleNode("describe") != null)
        {
            _describe = vXml.SelectSingleNode("describe").InnerText;
        }
        if (vXml.SelectSingleNode("points") != null)
        {
            _points = vXml.SelectSingleNode("points").InnerText;
        }
    }
}
