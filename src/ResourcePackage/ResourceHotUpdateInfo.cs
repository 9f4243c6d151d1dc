/*
 * Hot-update manifest model: a shared wildcard path, a version code, and one entry per resource
 * file holding folder, name, type, MD5, hot-update flag and version. The string constructor
 * decodes text through CmdRequestData.Decode and MiniJSON into these fields. WriteResourceInfo
 * goes the other way, building a Hashtable through ToJson and each item's ToHash, then writing it
 * as InfoFileName inside WildcardPath. Key names match in both directions, so a written manifest
 * reads back into the same fields.
 */
using UnityFramework;
using System.Collections.Generic;
using System.Collections;

namespace ResourcePackage
{
    /// <summary>
    /// 资源文件热更信息
    /// </summary>
    public class ResourceHotUpdateInfo
    {
        public const string InfoFileName = "ResourceHotUpdateInfo.txt";

        public List<ResourceHotUpdateItemInfo> ItemList = new List<ResourceHotUpdateItemInfo>();
        /// <summary>
        /// 通配符路径
        /// Json用
        /// 特殊转化
        /// </summary>
        public string WildcardPath;
        /// <summary>
        /// 热更内容统一版本号
        /// Json用
        /// </summary>
        public string VersionCode;

        /// <summary>
        /// Json用构造函数
        /// </summary>
        public ResourceHotUpdateInfo()
        {
        }

        public ResourceHotUpdateInfo(string jsonVale)
        {
            // Null or empty input, or input whose decoded JSON is not an object, leaves an empty
            // manifest with a null path and version.
            if (string.IsNullOrEmpty(jsonVale))
            {
                return;
            }
            jsonVale = CmdRequestData.Decode(jsonVale);
            System.Collections.Hashtable hashtable = MiniJSON.jsonDecode(jsonVale) as Hashtable;
            if (hashtable == null)
            {
                return;
            }
            WildcardPath = hashtable["WildcardPath"] as string;
            VersionCode = hashtable["VersionCode"] as string;
            // The "ItemInfo" key must hold an array, since its count is read without a check.
            ArrayList arr = hashtable["ItemInfo"] as ArrayList;
            for (int i = 0; i < arr.Count; i++)
            {
                var itemInfo = new ResourceHotUpdateItemInfo(arr[i] as Hashtable);
                ItemList.Add(itemInfo);
            }
        }

        public void WriteResourceInfo()
        {
            var jsonValue = ToJson();
            FileTool.WriteTxtFile(WildcardPath, InfoFileName, jsonValue);
        }
        private string ToJson()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("WildcardPath", WildcardPath);
            hashtable.Add("VersionCode", VersionCode);
            ArrayList arr = new ArrayList();
            for (int i = 0; i < ItemList.Count; i++)
            {
                arr.Add(ItemList[i].ToHash());
            }
            hashtable.Add("ItemInfo", arr);
            return hashtable.toJson();
        }
    }

    public class ResourceHotUpdateItemInfo
    {
        public string FolderPath;
        public string FileName;
        public string MD5;
        public bool HotUpdateResource;
        public short VersionCode;
        public ResourcePackageFileType FileType;

        /// <summary>
        /// 用于转Json无参初始化
        /// </summary>
        public ResourceHotUpdateItemInfo()
        {
            // The default here is 1, while the Hashtable constructor yields 0 when "VersionCode"
            // is absent.
            VersionCode = 1;
        }

        public ResourceHotUpdateItemInfo(Hashtable hashtable)
        {
            if (hashtable == null)
            {
                return;
            }
            FolderPath = hashtable["FolderPath"] as string;
            FileName = hashtable["FileName"] as string;
            // Missing keys read as null. Convert maps null to 0 for FileType and VersionCode and
            // to false for HotRes; the enum travels as its int value.
            FileType = (ResourcePackageFileType)System.Convert.ToInt32(hashtable["FileType"]);
            MD5 = hashtable["MD5"] as string;
            HotUpdateResource = System.Convert.ToBoolean(hashtable["HotRes"]);
            VersionCode = System.Convert.ToInt16(hashtable["VersionCode"]);
        }

        public Hashtable ToHash()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("FolderPath", FolderPath);
            hashtable.Add("FileName", FileName);
            hashtable.Add("FileType", (int)FileType);
            hashtable.Add("MD5", MD5);
            // Stored under the short key "HotRes", the same key the Hashtable constructor reads.
            hashtable.Add("HotRes", HotUpdateResource);
            hashtable.Add("VersionCode", VersionCode);
            return hashtable;
        }
    }
}
