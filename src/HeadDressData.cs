/*
 * Holds one head dress record from an XML node: its id and an integer coin value, each left null
 * or 0 when its element is absent.
 */
using System.Xml;

public class HeadDressData
{
    private string _id;
    private int _coin;

    public string Id
    {
        get { return _id; }
    }

    public int Coin
    {
        get { return _coin; }
    }

    public HeadDressData(XmlNode vXml = null)
    {
        if (vXml.SelectSingleNode("id") != null)
        {
            _id = vXml.SelectSingleNode("id").InnerText;
        }
        if (vXml.SelectSingleNode("coin") != null)
        {
            _coin = int.Parse(vXml.SelectSingleNode("coin").InnerText);
        }
    }
}
