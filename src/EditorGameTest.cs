/*
 * Editor test panel that boots the framework, launches games from typed or preset parameters, and
 * previews land decoration. Awake starts the IE_Init coroutine, hooks the buttons and listens for
 * GameQuit. Every launch goes through StartGame, which hides this panel until OnGameQuit closes
 * the game screens and shows it again. A separate path waits for the dress provider in Start
 * before enabling the DIY button, which builds a LandArchive from three inputs and hands it to
 * landItem.
 */
using UnityEngine;
using SimpleJSON;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

using UnityFramework;

using MathScript.Game;

/// <summary>
/// 编辑器游戏测试界面
/// </summary>
public class EditorGameTest : MonoBehaviour
{
    private const string resPath = "Assets/ResourcesHot/";

    #region 单元测试

    [Header("单元测试")]
    [SerializeField]
    private UIButton _btnStart;
    [SerializeField]
    private InputField _levelId;
    [SerializeField]
    private InputField _gameId;
    [SerializeField]
    private InputField _levelIndex;
    [SerializeField]
    private Toggle _needRookieGuide;

    #endregion

    #region 集成测试

    [Header("集成测试")]
    [SerializeField]
    private UIButton _btn1;
    [SerializeField]
    private UIButton _btn2;
    [SerializeField]
    private UIButton _btn3;
    [SerializeField]
    private UIButton _btn4;

    #endregion

    private GameBase _currentGame;

    #region 装修课数据测试

    [Header("装修课测试")]
    [SerializeField]
    private InputField _house;
    [SerializeField]
    private InputField _roof;
    [SerializeField]
    private InputField _decorate;
    [SerializeField]
    private Button _diy;
    [SerializeField]
    private MathWorld.CityLandItem landItem;
    #endregion
    private bool _isTVFitModuleLoadDone;

    /// <summary>
    /// 初始化
    /// 加载必要和常用配置
    /// </summary>
    void Awake()
    {
        StartCoroutine(IE_Init());

        _btnStart.SetClickCallback(OnBtnStartClick);

        _btn1.SetClickCallback(OnBtn1Click);
        _btn2.SetClickCallback(OnBtn2Click);
        _btn3.SetClickCallback(OnBtn3Click);
        _btn4.SetClickCallback(OnBtn4Click);

        // 添加游戏退出
        BroadcastManager.AddListener(GameEvent.GameQuit, OnGameQuit);
        DeviceEventHandle.Instance.CallFunction("HideSplash");
    }

    /// <summary>
    /// 游戏初始化
    /// </summary>
    private IEnumerator IE_Init()
    {
        ULog.Instance.Init();
        // The steps run strictly in order: each yield waits for the previous manager, and the
        // hot-update load path is set before the local hot-update data is initialised.
        yield return XmlManager.Instance.WaitParseXml(OnXmlParseProgress);
        yield return UIManager.Instance.Init();
        yield return ConfigManager.Instance.Init();
        ResourcesHotUpdateManager.Instance.SetHotUpdateLoadPath(ResourcesManager.ERESOURCES_LOAD_HOT_PATH.PersistentDataPath);
        yield return ResourcesHotUpdateManager.Instance.InitLocalHotupdateResouseCode(null, false);
        // Read after the hot-update init has run, so asset bundles take the path that init left in
        // place.
        AssetBundleManager.Instance.HotUpdatePath = ResourcesHotUpdateManager.Instance.HotUpdatePath;
        ResourcesManager.Instance.UseHotUpdateResources = true;
        UIManager.Instance.LoadUI(EUITYPE.LoadingSimple);
        ProxyPlayer.Instance.TestLogin();
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
        _btnStart.RemoveClickCallback(OnBtnStartClick);

        // 移除游戏退出
        BroadcastManager.RemoveListener(GameEvent.GameQuit, OnGameQuit);
    }

    /// <summary>
    /// 开始播放游戏
    /// </summary>
    private void OnBtnStartClick()
    {
        StartGame(_levelId.text, _gameId.text, _levelIndex.text, _needRookieGuide.isOn);
    }

    void StartGame(string levelID, string gameID, string levelIndex, bool needGuide)
    {
        var intent = new GameIntent();
        intent.Type = EGAME_TYPE.Test;
        // Empty inputs fall back to defaults: level "1", game "10004" and index 1. A non-numeric
        // index makes int.Parse throw FormatException before anything starts.
        intent.ID = string.IsNullOrEmpty(levelID) ? "1" : levelID;
        intent.GameID = string.IsNullOrEmpty(gameID) ? "10004" : gameID;
        intent.LevelIndex = string.IsNullOrEmpty(levelIndex) ? 1 : int.Parse(levelIndex);
        intent.NeedRookieGuide = needGuide;
        GameController.Instance.Begin(intent);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 退出游戏 显示游戏页面
    /// </summary>
    void OnGameQuit()
    {
        // 退出游戏
        UIManager.Instance.CloseUI(EUITYPE.GameCommon, null);
        UIManager.Instance.CloseUI(EUITYPE.ExerciseGame, null);
        // 显示游戏页面
        gameObject.SetActive(true);
    }

    private void OnXmlParseProgress(float progress)
    {
    }

    void Start()
    {
        // The DIY handler is registered only inside this callback, so the button does nothing
        // until GetDressProvider invokes it.
        ProxyMathWorld.Instance.GetDressProvider((bo) =>
        {
            _diy.onClick.AddListener(OnDIYClick);
        });

    }

    void OnDIYClick()
    {
        var archive = new MathWorld.LandArchive("1");
        var h = _house.text;
        var r = _roof.text;
        // Decorations are '|'-separated and keyed from "1": "a|b" gives DecorateDic["1"]="a" and
        // ["2"]="b". An empty field still yields one entry, "1" mapped to an empty string.
        var d = _decorate.text.Split('|');
        archive.HouseId = h;
        archive.RoofId = r;
        if (d != null)
        {
            for (int i = 0; i < d.Length; i++)
            {
                archive.DecorateDic[(i + 1).ToString()] = d[i];
            }
        }
       landItem.UpdateView(archive);
    }

    private void OnBtn1Click()
    {
        // Preset launch: the empty level ID falls back to "1", with game 7, level index 1 and the
        // rookie guide on; the other buttons differ only in game ID.
        StartGame("", "7", "1", true);
    }

    private void OnBtn2Click()
    {
        StartGame("", "35", "1", true);
    }
    
    private void OnBtn3Click()
    {
        StartGame("", "50", "1", true);
    }

    private void OnBtn4Click()
    {
        StartGame("", "8", "1", true);
    }

    IEnumerator LoadTVFitModule()
    {
        _isTVFitModuleLoadDone = false;
        // The finish callback sets the flag that the loop below polls each frame. Only a
        // successful load sets it, so after a failure the loop keeps waiting.
        var item = new AssetItem("prefabs/tvfit", "TVFit").SetHotUpdate(true).SetFinishCallBack(LoadTVFitModuleDone);
        ResourcesManager.Instance.Load(item);
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        while (!_isTVFitModuleLoadDone)
        {
            yield return waitForEndOfFrame;
        }
    }

    private void LoadTVFitModuleDone(AssetItem loadItem)
    {
        if (loadItem.AssetStage == EASSETSTAGE.SUCCESS)
        {
            // The "TVFit" entry is instantiated before the asset item is unloaded, so the instance
            // already exists when the item is released.
            GameObjectTool.ReplaceNameWithoutClone(Instantiate((GameObject)loadItem.AssetObjectDic["TVFit"]));
            _isTVFitModuleLoadDone = true;
            ResourcesManager.Instance.UnLoad(loadItem);
        }
        else
        {
            Debug.LogError("Load TVFit Fail");
        }
    }
}
