/*
 * Holds one game record from an XML node: an id, a level count, and the asset bundle and prefab
 * names. Each field comes from its same-named child element when present and otherwise stays null
 * or 0.
 */
using System.Xml;

public class GameData
{
    private string _id;
    private int _levelCount;
    private string _assetBundleName;
    private string _prefabName;

    public string Id
    {
        get { return _id; }
    }

    public int LevelCount
    {
        get { return _levelCount; }
    }

    public string AssetBundleName
    {
        get { return _assetBundleName; }
    }

    public string PrefabName
    {
        get { return _prefabName; }
    }

    /// <summary>
    /// Needs a non-null node; a non-numeric levelCount makes int.Parse throw FormatException.
    /// </summary>
    public GameData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            _id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("levelCount") != null)
        {
            _levelCount = int.Parse(vXml.SelectSingleNode("levelCount").InnerText);
        }
        if (vXml.SelectSingleNode("assetBundleName") != null)
        {
            _assetBundleName = vXml.SelectSingleNode("assetBundleName").InnerText;
        }
        if (vXml.SelectSingleNode("prefabName") != null)
        {
            _prefabName = vXml.SelectSingleNode("prefabName").InnerText;
        }
    }
}
