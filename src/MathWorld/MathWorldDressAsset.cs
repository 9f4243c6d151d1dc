/*
 * Tracks the user's owned dress items grouped by type and then id, plus the ids marked as new for
 * each type. InitFromHashtable rebuilds both maps from a server reply and also writes the reply's
 * coin value onto the current player. UpdateDressInfo later sets one item's count.
 * MathWorldDressInfo is the per-item record, filled either directly or from a reply entry.
 */
using System.Collections;
using System.Collections.Generic;

namespace MathWorld
{
    /// <summary>
    /// 数学世界物品
    /// </summary>
    public class MathWorldDressAsset
    {
        /// <summary>
        /// 用户拥有的城市物品
        /// </summary>
        public Dictionary<LandDressType, Dictionary<string, MathWorldDressInfo>> DressDic
        {
            get;
            private set;
        }

        /// <summary>
        /// 新物品
        /// </summary>
        public Dictionary<LandDressType, List<string>> NewDressIdDic
        {
            get;
            private set;
        }

        public MathWorldDressAsset()
        {
            DressDic = new Dictionary<LandDressType, Dictionary<string, MathWorldDressInfo>>();
            NewDressIdDic = new Dictionary<LandDressType, List<string>>();
        }

        public void InitFromHashtable(Hashtable hashtable)
        {
            // Both maps are emptied, so a reload replaces earlier data rather than merging.
            DressDic.Clear();
            NewDressIdDic.Clear();

            // Unlike BuyDressRequest, no missing-key sentinel is used: the coin total is set to
            // whatever GetSafeIntValue returns for "coin".
            int coin = HashtableUtility.GetSafeIntValue(hashtable, "coin");
            ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coin;
            ArrayList dressArrayList = HashtableUtility.GetSafeArrayListValue(hashtable, "new_dressid");
            if (dressArrayList != null)
            {
                for (int i = 0; i < dressArrayList.Count; i++)
                {
                    Hashtable dressHashtable = dressArrayList[i] as Hashtable;
                    if (dressHashtable != null)
                    {
                        // The int is cast without a range check, so a value outside
                        // LandDressType's members is still used as a key.
                        LandDressType dressType = (LandDressType)HashtableUtility.GetSafeIntValue(dressHashtable, "dress_type");
                        string id = HashtableUtility.GetSafeStringValue(dressHashtable, "id");
                        // Entries without an id are skipped.
                        if (!string.IsNullOrEmpty(id))
                        {
                            if (NewDressIdDic.ContainsKey(dressType) == false)
                            {
                                NewDressIdDic.Add(dressType, new List<string>());
                            }
                            // Repeated ids are kept once, in first-seen order.
                            if (NewDressIdDic[dressType].Contains(id) == false)
                            {
                                NewDressIdDic[dressType].Add(id);
                            }
                        }
                    }
                }
            }

            ArrayList assetArrayList = HashtableUtility.GetSafeArrayListValue(hashtable, "dress_data");
            if (assetArrayList != null)
            {
                for (int i = 0; i < assetArrayList.Count; i++)
                {
                    Hashtable dressHashtable = assetArrayList[i] as Hashtable;
                    if (dressHashtable != null)
                    {
                        MathWorldDressInfo dressInfo = new MathWorldDressInfo(dressHashtable);
                        if (DressDic.ContainsKey(dressInfo.DressType) == false)
                        {
                            DressDic.Add(dressInfo.DressType, new Dictionary<string, MathWorldDressInfo>());
                        }
                        // A later entry with the same type and id replaces the earlier record.
                        DressDic[dressInfo.DressType][dressInfo.Id] = dressInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the type group on demand. It then either changes the count of an existing record
        /// in place, so code holding that record sees the new value, or adds a new record. For
        /// example, an owned item at count 1 updated with 3 becomes 3, not 4.
        /// </summary>
        public void UpdateDressInfo(LandDressType type, string id, int count)
        {
            if (!DressDic.ContainsKey(type))
            {
                DressDic.Add(type, new Dictionary<string, MathWorldDressInfo>());
            }

            if (DressDic[type].ContainsKey(id))
            {
                DressDic[type][id].Count = count;
            }
            else
            {
                DressDic[type].Add(id, new MathWorldDressInfo(type, id, count));
            }
        }
    }

    /// <summary>
    /// 数学世界装扮物数据
    /// </summary>
    public class MathWorldDressInfo
    {
        /// <summary>
        /// 装扮物Id
        /// </summary>
        public string Id;

        /// <summary>
        /// 用户装扮物数量
        /// </summary>
        public int Count;

        /// <summary>
        /// 装扮物类型
        /// </summary>
        public LandDressType DressType;

        public MathWorldDressInfo(LandDressType type, string id, int count)
        {
            DressType = type;
            Id = id;
            Count = count;
        }

        public MathWorldDressInfo(Hashtable hashtable)
        {
            InitFromHashtable(hashtable);
        }

        public void InitFromHashtable(Hashtable hashtable)
        {
            // A null table leaves the defaults: a null Id, a Count of 0 and the enum's zero value.
            if (hashtable == null)
            {
                return;
            }
            Id = HashtableUtility.GetSafeStringValue(hashtable, "id");
            Count = HashtableUtility.GetSafeIntValue(hashtable, "count");
            DressType = (LandDressType)HashtableUtility.GetSafeIntValue(hashtable, "dress_type");
        }
    }
}
