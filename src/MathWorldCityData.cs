/*
 * Holds one city record from an XML node: id, the level at which it unlocks, and the asset bundle
 * and prefab names. Missing elements leave their fields null or 0.
 */
using System.Xml;

public class MathWorldCityData
{
    private string id;
    private int unlockLevel;
    private string assetBundleName;
    private string prefabName;

    public string Id
    {
        get { return id; }
    }

    public int UnlockLevel
    {
        get { return unlockLevel; }
    }

    public string AssetBundleName
    {
        get { return assetBundleName; }
    }

    public string PrefabName
    {
        get { return prefabName; }
    }

    public MathWorldCityData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("unlockLevel") != null)
        {
            // Without an unlockLevel element the value stays 0; non-numeric text makes int.Parse
            // throw FormatException.
            unlockLevel = int.Parse(vXml.SelectSingleNode("unlockLevel").InnerText);
        }
        if (vXml.SelectSingleNode("assetBundleName") != null)
        {
            assetBundleName = vXml.SelectSingleNode("assetBundleName").InnerText;
        }
        if (vXml.SelectSingleNode("prefabName") != null)
        {
            prefabName = vXml.SelectSingleNode("prefabName").InnerText;
        }
    }
}
