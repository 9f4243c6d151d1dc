/*
 * Keeps the math world's client-side state: an archive of cities and their lands, the player's
 * owned decoration items with their "new" markers, and a sprite provider for those decorations
 * that is loaded on first request. Server data arrives through the Update methods, which build or
 * replace records from hashtables and, for lands and single dress items, broadcast a notice. The
 * getters read those records back and return null when a key is missing. Unlocked cities and the
 * last decorated city live in the player's game info, and changes to them are saved locally
 * through ProxyPlayer. The archive and dress methods use objects created in Init, and
 * GetDressSprite needs GetDressProvider to have reported success first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityFramework;
using MathWorld;

/// <summary>
/// 数学城中相关数据
/// </summary>
public class ProxyMathWorld : ProxyBase
{
    /// <summary>
    /// Created on the first read of Instance, not at declaration.
    /// </summary>
    private static ProxyMathWorld _instance;
    public static ProxyMathWorld Instance
    {
        get 
        {
            if (_instance == null)
            {
                _instance = new ProxyMathWorld();
            }
            return _instance; 
        }
    }

    private MathWorldArchive _archiveInfo;
    private MathWorldDressAsset _dressAsset;

    /// <summary>
    /// Bundle path that GetDressProvider loads, together with the asset name "DressAsset".
    /// </summary>
    public const string DRESS_ASSETBUNDLE_NAME = "mathworld/dressasset";
    /// <summary>
    /// Null until a load succeeds, and null again after ReleaseDressProvider.
    /// </summary>
    private ResMathWorldDressProvider _dressProvider;

    public ProxyMathWorld() :base(EPROXYTYPE.ProxyMathWorld)
    {

    }

    public MathWorldDressXToData DressXmlData
    {
        get { return XmlManager.Instance.MathWorldDressData; }
    }

    protected override void Init()
    {
        base.Init();
        // Any earlier archive and dress data is replaced with empty objects.
        _archiveInfo = new MathWorldArchive();
        _dressAsset = new MathWorldDressAsset();
    }

   
    /// ================================与服务器交互==========================

    public void OnSendServerRequest(RequestBase request)
    {
        ProxyNetData.Instance.SendMathWorldRequest(request);
    }

    /// <summary>
    /// 返回玩家当前解锁的城市id
    /// </summary>
    public List<string> UnlockedCityIdList()
    {
        return ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UnlockedCity;
    }

    /// <summary>
    /// 城市是否解锁
    /// </summary>
    public bool IsCityHaveUnlock(string city)
    {
        bool bRet = false;
        var unlockList = UnlockedCityIdList();
        // A null list is treated as no city unlocked.
        if (unlockList != null && unlockList.Contains(city))
        {
            bRet = true;
        }
        return bRet;
    }

    /// <summary>
    /// 解锁一个城市
    /// </summary>
    public void AddUnlockCity(string cityid)
    {
        // Empty ids and ids already in the list are ignored, as is a null list, so a local save
        // happens only when a city is actually added.
        if (!string.IsNullOrEmpty(cityid))
        {
            var unlockList = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UnlockedCity;
            if (unlockList != null && !unlockList.Contains(cityid))
            {
                unlockList.Add(cityid);
                ProxyPlayer.Instance.SaveLocalUserInfo();
            }
        }
    }

    /// <summary>
    /// 返回最近一次布置城市id
    /// </summary>
    public string GetLastDressCityId()
    {
        return ProxyPlayer.Instance.CurrentUserInfo.GameInfo.LastDressCityId;
    }

    /// <summary>
    /// 返回对应city存档信息
    /// </summary>
    public CityArchive GetCityArchive(string id)
    {
        // An empty id is logged and gives null, while a missing city or a null dictionary gives
        // null without a log.
        if (string.IsNullOrEmpty(id))
        {
            XMDebug.LogError("异常：获取城市存档时id为空");
            return null;
        }
        CityArchive cityInfo = null;
        if (_archiveInfo.CityInfoDic != null)
            _archiveInfo.CityInfoDic.TryGetValue(id,out cityInfo);
        return cityInfo;
    }

    /// <summary>
    /// 更新城市存档数据
    /// </summary>
    public void UpdateCityArchive(string cityId, Hashtable hashtable)
    {
        // A null table removes the city's archive. Otherwise an existing archive is refilled in
        // place, or a new one is created and stored first.
        if (hashtable != null)
        {
            CityArchive cityInfo = null;
            if (!_archiveInfo.CityInfoDic.TryGetValue(cityId, out cityInfo))
            {
                cityInfo = new CityArchive(cityId);
                _archiveInfo.CityInfoDic[cityId] = cityInfo;
            }
            cityInfo.InitFromHashtable(hashtable);
        }
        else
        {
            if (_archiveInfo.CityInfoDic.ContainsKey(cityId))
                _archiveInfo.CityInfoDic.Remove(cityId);
        }
    }


    /// <summary>
    /// 返回对应土地存档信息
    /// </summary>
    public LandArchive GetLandArchive(string cityId, string landId)
    {
        if (string.IsNullOrEmpty(cityId)
            || string.IsNullOrEmpty(landId))
        {
            XMDebug.LogError("异常：获取土地存档时id为空");
            return null;
        }

        LandArchive landInfo = null;
        var cityInfo = GetCityArchive(cityId);
        if (cityInfo != null)
        {
            landInfo = cityInfo.GetLandArchiveInfo(landId);
        }
        return landInfo;
    }

    /// <summary>
    /// 更新土地存档数据
    /// </summary>
    public void UpdateLandArchiveInfo(string cityId, string landId, Hashtable landTable)
    {
        // All three values are required, and if any is missing the error is logged and nothing
        // changes.
        if (string.IsNullOrEmpty(cityId) ||
            string.IsNullOrEmpty(landId) ||
            landTable == null)
        {
            XMDebug.LogError("更新数学世界土地数据,必要数据为空，更新失败!");
            return;
        }

        CityArchive cityInfo = null;
        // The city is created on demand, so a land update can arrive before any update for its
        // city.
        if (!_archiveInfo.CityInfoDic.TryGetValue(cityId,out cityInfo))
        {
            cityInfo = new CityArchive(cityId);
            _archiveInfo.CityInfoDic[cityId] = cityInfo;
        }

        LandArchive landInfo = null;
        // A new land is registered through AddLand instead of being written into LandInfoDic here.
        if (!cityInfo.LandInfoDic.TryGetValue(landId, out landInfo))
        {
            landInfo = new LandArchive(landId);
            cityInfo.AddLand(landInfo);
        }

        landInfo.InitFromHashtable(landTable);
        // The notice goes out only after the land has been refilled, so listeners read the new
        // values. After it, the city is recorded as the last decorated one and saved.
        BroadcastManager.Broadcast(NoticeType.MathWorldUpdateLand, cityId, landId);
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.LastDressCityId = cityId;
        ProxyPlayer.Instance.SaveLocalUserInfo();
    }

    /// <summary>
    /// 更新装扮物品总数据
    /// </summary>
    public void UpdateDressAsset(Hashtable hashtable)
    {
        // The whole asset is replaced, so earlier items and new markers are dropped even when the
        // table is null, which leaves an empty asset.
        _dressAsset = new MathWorldDressAsset();
        if (hashtable != null)
        {
            _dressAsset.InitFromHashtable(hashtable);
        }
    }

    /// <summary>
    /// 更新装扮物品对应的数据
    /// </summary>
    public void UpdateDressInfo(Hashtable hashtable)
    {
        if (hashtable != null)
        {
            // Missing keys fall back to type 0, id "" and count 0. For example,
            // {"dress_type":2,"id":"a","count":3} becomes UpdateDressInfo((LandDressType)2, "a",
            // 3), followed by a broadcast of that type and id.
            LandDressType type = (LandDressType)(HashtableUtility.GetSafeIntValue(hashtable, "dress_type", 0));
            string id = HashtableUtility.GetSafeStringValue(hashtable, "id","");
            int count = HashtableUtility.GetSafeIntValue(hashtable, "count",0);
            _dressAsset.UpdateDressInfo(type, id, count);
            BroadcastManager.Broadcast(NoticeType.MathWorldUpdateDress, type, id);
        }
    }


    /// <summary>
    /// 获取装饰物的新领取属性
    /// </summary>
    public List<string> GetDressNewTag(LandDressType type)
    {
        if (_dressAsset != null && _dressAsset.NewDressIdDic != null && _dressAsset.NewDressIdDic.ContainsKey(type))
        {
            // The list stored in the dictionary is returned, so a later RemoveDressNewTag also
            // changes a list the caller already holds.
            return _dressAsset.NewDressIdDic[type];
        }
        return null;
    }

    /// <summary>
    /// 去掉装饰物的新领取属性
    /// </summary>
    public void RemoveDressNewTag(LandDressType type, string id)
    {
        if ( _dressAsset != null && _dressAsset.NewDressIdDic != null)
        {
            List<string> idList = null;
            if (_dressAsset.NewDressIdDic.TryGetValue(type, out idList) && idList != null && idList.Contains(id))
            {
                idList.Remove(id);
            }
        }
    }

    /// <summary>
    /// 返回对应类型的装饰物的数量信息
    /// </summary>
    public Dictionary<string, MathWorldDressInfo> GetDressInfoDicByType(LandDressType landDressType)
    {
        if (_dressAsset != null && _dressAsset.DressDic.ContainsKey(landDressType))
        {
            return _dressAsset.DressDic[landDressType];
        }
        return null;
    }

    /// <summary>
    /// 返回对应装饰物的数量信息
    /// </summary>
    public MathWorldDressInfo GetDressInfo(LandDressType type, string id)
    {
        MathWorldDressInfo info = null;
        if (_dressAsset != null && _dressAsset.DressDic != null
            && _dressAsset.DressDic.ContainsKey(type))
        {
            // Info stays null when the type or the id is absent.
            _dressAsset.DressDic[type].TryGetValue(id, out info);
        }
        return info;
    }

    /// <summary>
    /// 加载图片提供者
    /// </summary>
    public void GetDressProvider(System.Action<bool> callback)
    {
        // When the provider is already loaded, the callback runs at once with true and nothing is
        // reloaded.
        if (_dressProvider != null)
        {
            callback.Invoke(true);
            return;
        }

        AssetItem item = new AssetItem(DRESS_ASSETBUNDLE_NAME, "DressAsset");
        // On success, the first loaded object is taken as a GameObject and its provider component
        // is initialized. The caller is told before the item is unloaded.
        item.SetHotUpdate(true).SetFinishCallBack((asset) =>
        {
            if (asset.AssetStage == UnityFramework.EASSETSTAGE.EXIST)
            {
                GameObject go = asset.AssetObjectDic[asset.AssetNameList[0]] as GameObject;
                _dressProvider = go.GetComponent<ResMathWorldDressProvider>();
                _dressProvider.Init();
                callback.Invoke(true);
                ResourcesManager.Instance.UnLoad(item);
            }
            else
            {
                // The provider stays null on failure, so a later call tries the load again.
                callback.Invoke(false);
                Debug.LogError("数学世界图片资源加载失败");
            }
        }, null, null);
        ResourcesManager.Instance.Load(item);
    }

    /// <summary>
    /// 返回已加载的图片的指定类型里的图片
    /// </summary>
    public Sprite GetDressSprite(LandDressType type, string id)
    {
        // The provider is used without a null check, so a successful GetDressProvider must come
        // first. A missing sprite is logged and returned as null.
        Sprite sprite = _dressProvider.GetDressSprite(type, id);
        if (sprite == null)
        {
            XMDebug.Log(type.ToString(),id,"图片资源未找到");
        }
        return sprite;
    }

    /// <summary>
    /// 释放Provider持有的资源
    /// </summary>
    public void ReleaseDressProvider()
    {
        if (_dressProvider != null)
        {
            // Once released, the next GetDressProvider call loads the bundle again.
            _dressProvider.Release();
            _dressProvider = null;
        }
    }
}
