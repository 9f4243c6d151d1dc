using System.IO;
using System.Xml;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Base of the XML data tables: reads a table file and hands each record (each element under the
    /// document's root element) to DataToMyClass, in file order.
    /// </summary>
    public abstract class DataBasicXml
    {
        protected virtual void DataToMyClass(XmlNode childxml)
        {
        }

        /// <summary>
        /// Reads path/rootNode.xml: with hotUpdate, the copy in the hot-update folder
        /// (PersistentDataPath/Platform/path/) where there is one; else the packaged one from Resources.
        /// </summary>
        protected void GetXmlFromPath(string path, string rootNode, bool hotUpdate)
        {
            string text = null;
            string hotFile = Path.Combine(Define_Path.PersistentDataPath, Define_Path.Platform, path, rootNode + ".xml");
            if (hotUpdate && File.Exists(hotFile))
            {
                text = File.ReadAllText(hotFile);
            }
            else
            {
                TextAsset asset = Resources.Load<TextAsset>(path + "/" + rootNode);
                if (asset != null)
                {
                    text = asset.text;
                }
            }
            if (text == null)
            {
                XMDebug.LogError("[DataBasicXml]数据表不存在：" + path + "/" + rootNode);
                return;
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            foreach (XmlNode child in document.DocumentElement.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    DataToMyClass(child);
                }
            }
        }
    }
}
