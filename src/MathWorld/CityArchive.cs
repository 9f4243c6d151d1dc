/*
 * Holds the saved state of one city as a map from land id to LandArchive, read from and written
 * back to Hashtables under "cityid" and "land_data". The first partial declaration builds and
 * serializes the archive; ToHashtable emits the same keys InitFromHashtable reads, so a written
 * table can be parsed back. The second declaration handles lookup, adding lands and the city's
 * completion check, which defers to each LandArchive.IsCompletion.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace MathWorld
{
    /// <summary>
    /// 单个城市存档
    /// </summary>
    public partial class CityArchive
    {
        #region 属性
        public string CityId
        {
            get; private set;
        }

        /// <summary>
        /// 土地存档数据
        /// </summary>
        public Dictionary<string, LandArchive> LandInfoDic
        {
            get;
            private set;
        }
        #endregion

        public CityArchive(Hashtable hashtable)
        {
            // The map must exist before InitFromHashtable, which starts by clearing it.
            LandInfoDic = new Dictionary<string, LandArchive>();
            InitFromHashtable(hashtable);
        }

        public CityArchive(string cityId)
        {
            CityId = cityId;
            LandInfoDic = new Dictionary<string, LandArchive>();
        }

        /// <summary>
        /// 从后台发来的数据中初始化
        /// </summary>
        /// <param name="hashtable"></param>
        public void InitFromHashtable(Hashtable hashtable)
        {
            // Clearing first makes a repeated load replace the previous lands instead of merging
            // with them.
            LandInfoDic.Clear();

            CityId = HashtableUtility.GetSafeStringValue(hashtable, "cityid");
            ArrayList landsData = HashtableUtility.GetSafeArrayListValue(hashtable, "land_data");
            if (landsData != null)
            {
                for (int i = 0; i < landsData.Count; i++)
                {
                    LandArchive landArchive = new LandArchive(landsData[i] as Hashtable);
                    // Assigning through the indexer lets a duplicate land id in the data overwrite
                    // the earlier entry rather than throw.
                    LandInfoDic[landArchive.LandId] = landArchive;
                }
            }
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("cityid", CityId);

            ArrayList roadData = new ArrayList();
            // With no lands an empty "land_data" list is still written, so the key is present
            // either way.
            if (LandInfoDic.Count > 0)
            {
                var lands = LandInfoDic.Values.ToArray();
                for (int i = 0; i < lands.Length; i++)
                {
                    roadData.Add(lands[i].ToHashtable());
                }
            }
            hashtable.Add("land_data", roadData);
            return hashtable;
        }
    }

    /// <summary>
    /// 城市存档数据
    /// </summary>
    public partial class CityArchive
    {
        /// <summary>
        /// 获得土地存档数据
        /// </summary>
        /// <param name="landId"></param>
        /// <returns></returns>
        public LandArchive GetLandArchiveInfo(string landId)
        {
            // Null or empty ids give null, as do ids not in the map.
            if (string.IsNullOrEmpty(landId))
            {
                return null;
            }
            LandArchive landArchive = null;
            if (LandInfoDic != null)
            {
                LandInfoDic.TryGetValue(landId, out landArchive);
            }
            return landArchive;
        }

        /// <summary>
        /// 添加土地存档数据
        /// </summary>
        /// <param name="landArchive"></param>
        public void AddLand(LandArchive landArchive)
        {
            // Null archives or ones without a land id are ignored; an archive with an existing id
            // replaces the stored one.
            if (landArchive != null && !string.IsNullOrEmpty(landArchive.LandId))
            {
                LandInfoDic[landArchive.LandId] = landArchive;
            }
        }

        /// <summary>
        /// 是否数学世界建筑物建设完成
        /// </summary>
        /// <param name="landCount"></param>
        /// <returns></returns>
        public bool IsCompletion(int landCount)
        {
            // True only when at least landCount lands are stored and every stored land reports
            // complete. For example, landCount 3 with two lands gives false, and three lands where
            // one lacks a house id also give false.
            bool isCompletion = true;
            if (LandInfoDic.Count >= landCount)
            {
                foreach (var keyValuePair in LandInfoDic)
                {
                    if (keyValuePair.Value.IsCompletion() == false)
                    {
                        isCompletion = false;
                        break;
                    }
                }
            }
            else
            {
                isCompletion = false;
            }
            return isCompletion;
        }
    }
}
