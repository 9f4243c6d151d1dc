/*
 * Serves dress sprites by type and id from lists assigned in the inspector. Init builds the
 * lookup, GetDressSprite reads it, and Release empties it and unloads the sprites. Init has to run
 * before the first lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MathWorld
{
    public class ResMathWorldDressProvider : MonoBehaviour
    {
        #region 属性
        [Header("房子图片得设置支持不规则点击")]
        [SerializeField]
        private List<MathWorldDressSpriteListRes> _dressSpriteList;

        private Dictionary<LandDressType, Dictionary<string, Sprite>> _dressSpriteDic;
        #endregion

        public void Init()
        {
            // With no lists configured it logs and returns without creating the lookup.
            if (_dressSpriteList == null || _dressSpriteList.Count == 0)
            {
                XMDebug.LogError("数学世界装扮物预制体没有任何图片资源!");
                return;
            }

            _dressSpriteDic = new Dictionary<LandDressType, Dictionary<string, Sprite>>();
            // Every enum value gets a map up front, so the indexing below cannot miss for a
            // defined type.
            foreach (LandDressType type in System.Enum.GetValues(typeof(LandDressType)))
            {
                if (!_dressSpriteDic.ContainsKey(type))
                {
                    _dressSpriteDic.Add(type, new Dictionary<string, Sprite>());
                }
            }

            foreach (var dressSpriteList in _dressSpriteList)
            {
                foreach (var dressSpriteRes in dressSpriteList.DressSpriteListRes)
                {
                    // The first sprite registered for an id wins; later duplicates are only
                    // logged.
                    if (!_dressSpriteDic[dressSpriteList.DressType].ContainsKey(dressSpriteRes.Id))
                    {
                        _dressSpriteDic[dressSpriteList.DressType].Add(dressSpriteRes.Id, dressSpriteRes.sprite);
                    }
                    else
                    {
                        XMDebug.LogError("数学世界装扮物图片id资源重复!", dressSpriteList.DressType.ToString(), dressSpriteRes.Id);
                    }
                }
            }
        }

        public Sprite GetDressSprite(LandDressType type, string id)
        {
            Sprite sprite = null;
            // An unknown type or id gives null.
            if (_dressSpriteDic.ContainsKey(type))
            {
                _dressSpriteDic[type].TryGetValue(id, out sprite);
            }
            return sprite;
        }

        public void Release()
        {
            // The lookup is cleared, not dropped, so later lookups return null. The serialized
            // references are also set to null, so a new Init would register null sprites.
            _dressSpriteDic.Clear();
            foreach (var dressSpriteList in _dressSpriteList)
            {
                foreach (var dressSpriteRes in dressSpriteList.DressSpriteListRes)
                {
                    // Entries already null are skipped.
                    if (dressSpriteRes.sprite != null)
                    {
                        Resources.UnloadAsset(dressSpriteRes.sprite);
                        dressSpriteRes.sprite = null;
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class MathWorldDressSpriteListRes
    {
        public LandDressType DressType;

        public List<MathWorldDressSpriteRes> DressSpriteListRes;
    }

    [System.Serializable]
    public class MathWorldDressSpriteRes
    {
        public string Id;
        public Sprite sprite;
    }
}
