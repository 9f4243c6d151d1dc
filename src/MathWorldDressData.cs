/*
 * Holds one dress record from an XML node: id, type, the city id that unlocks it and a coin value.
 */
using System.Xml;
using UnityFramework;

public class MathWorldDressData
{
    private string id;
    private string type;
    private string unlockCityid;
    private int coin;

    public string Id
    {
        get { return id; }
    }

    public MathWorld.LandDressType Type { get; private set; }

    public string UnlockCityid
    {
        get { return unlockCityid; }
    }

    public int Coin
    {
        get { return coin; }
    }

   

    public MathWorldDressData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("type") != null)
        {
            type = vXml.SelectSingleNode("type").InnerText;
        }
        if (vXml.SelectSingleNode("unlockCityid") != null)
        {
            unlockCityid = vXml.SelectSingleNode("unlockCityid").InnerText;
        }
        if (vXml.SelectSingleNode("coin") != null)
        {
            coin = int.Parse(vXml.SelectSingleNode("coin").InnerText);
        }

        // Type is parsed from the type text after all fields are read; Enum.Parse is
        // case-sensitive, throws ArgumentNullException when the type element is absent, and throws
        // ArgumentException when the text names no LandDressType member.
        Type = (MathWorld.LandDressType)System.Enum.Parse(typeof(MathWorld.LandDressType), type);
    }
}
