/*
 * Saved state of one land plot: a roof id, a house id and a string map of decorations, read from
 * and written back to Hashtables under "landid", "roofid", "houseid" and "decorate_data".
 * IsCompletion decides whether the plot counts as built, and CityArchive.IsCompletion relies on it
 * for every stored land.
 */
using System.Collections;
using System.Collections.Generic;

namespace MathWorld
{
    /// <summary>
    /// 土地的存档数据
    /// </summary>
    public class LandArchive
    {
        #region 属性
        /// <summary>
        /// 土地id
        /// </summary>
        public string LandId { get; private set; }

        /// <summary>
        /// 屋顶id
        /// </summary>
        public string RoofId { get; set; }

        /// <summary>
        /// 房屋id
        /// </summary>
        public string HouseId { get; set; }

        /// <summary>
        /// 装饰物Id字典
        /// </summary>
        public Dictionary<string, string> DecorateDic { get; set; }
        #endregion

        public LandArchive(Hashtable hashtable)
        {
            // The map must exist before InitFromHashtable, which clears it first.
            DecorateDic = new Dictionary<string, string>();
            InitFromHashtable(hashtable);
        }

        public LandArchive(string landId)
        {
            LandId = landId;
            DecorateDic = new Dictionary<string, string>();
        }

        public void InitFromHashtable(Hashtable hashtable)
        {
            // Clearing makes a reload replace the decorations instead of adding to them.
            DecorateDic.Clear();

            LandId = HashtableUtility.GetSafeStringValue(hashtable, "landid");
            RoofId = HashtableUtility.GetSafeStringValue(hashtable, "roofid");
            HouseId = HashtableUtility.GetSafeStringValue(hashtable, "houseid");
            Hashtable decorateHashtable = HashtableUtility.GetHashtableValue(hashtable, "decorate_data");
            if (decorateHashtable != null)
            {
                foreach (DictionaryEntry de in decorateHashtable)
                {
                    // Keys and values are stored as their ToString text, whatever type they
                    // arrived as.
                    DecorateDic.Add(de.Key.ToString(), de.Value.ToString());
                }
            }
        }

        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("landid", LandId);
            hashtable.Add("roofid", RoofId);
            hashtable.Add("houseid", HouseId);
            // "decorate_data" is written even when empty, so the key is always present in the
            // output.
            Hashtable decorateHashtable = new Hashtable();
            foreach (var keyValuePair in DecorateDic)
            {
                decorateHashtable.Add(keyValuePair.Key, keyValuePair.Value);
            }
            hashtable.Add("decorate_data", decorateHashtable);
            return hashtable;
        }

        /// <summary>
        /// 该土地是否建设完成
        /// </summary>
        public bool IsCompletion()
        {
            // Complete only with at least one decoration and both roof and house ids non-empty.
            // For example, roof "r1", an empty house id and two decorations give false, as does
            // any plot with no decorations.
            bool isCompletion = true;
            if (DecorateDic != null && DecorateDic.Count > 0)
            {
                List<string> ids = new List<string>();
                ids.Add(RoofId);
                ids.Add(HouseId);
                foreach (var id in ids)
                {
                    if (string.IsNullOrEmpty(id))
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
