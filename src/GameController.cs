/*
 * Runs one mini-game at a time as a scene-wide singleton: Begin records a GameIntent, then either
 * restarts the running game in place or quits it and starts the Prepare coroutine. Prepare
 * downloads the game's asset bundle, loads the game prefab and, for lesson and exercise games, a
 * music clip, then waits until the load callbacks bring _needLoadResCnt back to zero. If no game
 * component was created it takes the OnHotUpdateResDownloadFail path back to the choosing screen;
 * otherwise it closes loading screens and StartGame hands the intent to the GameBase. Quit tears
 * the game down and releases its audio and unused assets.
 */
using System.Collections;
using UnityEngine;
using UnityFramework;


/// <summary>
/// 游戏控制器
/// </summary>
public partial class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null before this object wakes and
    /// after it is destroyed; the last instance to wake replaces any earlier one.
    /// </summary>
    private static GameController _instance;
    /// <summary>
    /// 游戏场景专用相机
    /// </summary>
    public Camera GameSceneCamera;

    /// <summary>
    /// 游戏是否已开始
    /// </summary>
    private bool _isGameStarted;
    /// <summary>
    /// 游戏是否已开始
    /// </summary>
    public bool IsGameStarted { get { return _isGameStarted; } }
    /// <summary>
    /// 当前的游戏意图
    /// </summary>
    private GameIntent _curGameIntent;
    /// <summary>
    /// 当前打开的游戏脚本
    /// </summary>
    private GameBase _curGame;
    /// <summary>
    /// 游戏背景音乐
    /// </summary>
    private AudioClip _bgm;
    /// <summary>
    /// 需要加载完毕的资源数量
    /// </summary>
    private int _needLoadResCnt;
    /// <summary>
    /// 始终显示游戏调试按钮
    /// </summary>
    private bool _isAwaysShowGM;


    public static GameController Instance { get { return _instance; } }

    private void Awake()
    {
        _instance = this;
        // Back-to-index broadcasts pause the running game through AskForQuit; GM topic jumps are
        // forwarded to it.
        BroadcastManager.AddListener(ENotifyID.BACK_INDEX_SCENE, AskForQuit);
        BroadcastManager.AddListener<int>((ushort)EBroadcast.Gm_Gotopic, GMGotoTopic);
    }

    private void OnDestroy()
    {
        _instance = null;
        BroadcastManager.RemoveListener(ENotifyID.BACK_INDEX_SCENE, AskForQuit);
        BroadcastManager.RemoveListener<int>((ushort)EBroadcast.Gm_Gotopic, GMGotoTopic);
    }

    /// <summary>
    /// 开始加载并开始游戏（由外部UIController直接调用）
    /// </summary>
    public void Begin(GameIntent gameIntent)
    {
        // Undoes any pause that left the time scale at 0 before the new or restarted game runs.
        Time.timeScale = 1;
        // 此时已经开始游戏,且请求游戏并未改变
        if (_isGameStarted && gameIntent.GameID.Equals(_curGameIntent.GameID))
        {
            if (_curGame == null)
            {
                // Still loading: the running Prepare starts the game with this intent.
                Init(gameIntent);
                return;
            }
            // The same game is already loaded: it is reset and begun again without reloading
            // assets, and StartGame(true) leaves the music alone.
            _curGame.Reset();
            Init(gameIntent);
            StartGame(true);
        }
        else
        {
            // A different game, or none yet: a loaded current game is quit first, then a full load
            // starts.
            if (_isGameStarted && _curGame != null)
            {
                Quit();
            }
            Init(gameIntent);
            StartCoroutine(Prepare());
        }
        // Set even while loading, so a second Begin for the same GameID takes the first branch;
        // Quit and OnHotUpdateResDownloadFail clear it.
        _isGameStarted = true;
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void Quit()
    {
        // Expects a loaded game, since _curGame is used without a check.
        _curGame.Quit();
        _isGameStarted = false;
        Destroy(_curGame.gameObject);
        _curGame = null;
        // 继续音乐
        AudioManager.Instance.ContinueSound();
        // 停止游戏音乐
        AudioManager.Instance.StopSound();
        AudioManager.Instance.StopMusic();
        GameManager.Instance.PlayCommonBgm();
        // 销毁游戏背景音乐
        if (_bgm != null)
        {
            // Frees the clip's sample data; its bundle was already scheduled for unloading five
            // seconds after loading in OnBgmLoaded.
            _bgm.UnloadAudioData();
            _bgm = null;
        }
        // 卸载无用资源
        Resources.UnloadUnusedAssets();
        // Follows the asset unload so managed memory left by the destroyed game is collected as
        // well.
        System.GC.Collect();

        Time.timeScale = 1;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Init(GameIntent gameIntent)
    {
        _curGameIntent = gameIntent;
    }

    /// <summary>
    /// 资源准备
    /// </summary>
    private IEnumerator Prepare()
    {
        // Lesson games wait 0.3 s and then close level choose; exercise games open a simple
        // loading screen; other types do neither.
        if (_curGameIntent.Type == EGAME_TYPE.Lesson)
        {
            yield return new WaitForSeconds(0.3f);
            UIManager.Instance.CloseUI(EUITYPE.TeachLevelChoose);
        }
        else if (_curGameIntent.Type == EGAME_TYPE.Exercise)
        {
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
        }

        // 下载资源
        GameData gameConfig = XmlManager.Instance.GameData.GetDataById(_curGameIntent.GameID);
        // The stop broadcast is heard only while the download runs, so a failure there ends this
        // load through OnHotUpdateResDownloadFail.
        BroadcastManager.AddListener(ConstDefine.OnStopCopyAsync, OnHotUpdateResDownloadFail);
        yield return ResourcesHotUpdateManager.Instance.IE_CheckAndDownloadRes(new string[] { gameConfig.AssetBundleName });
        BroadcastManager.RemoveListener(ConstDefine.OnStopCopyAsync, OnHotUpdateResDownloadFail);

        // The load finishes asynchronously; OnGameLoaded creates _curGame when it completes.
        AssetItem gameAssetItem = new AssetItem(gameConfig.AssetBundleName, gameConfig.PrefabName).SetHotUpdate(true)
            .SetFinishCallBack(OnGameLoaded);
        ResourcesManager.Instance.Load(gameAssetItem);
        // One count for each pending load. The matching callback lowers it once, on success or on
        // failure.
        _needLoadResCnt++;

        // 加载游戏背景音乐
        string bgmName = null;
        // Only lesson and exercise games get music; any other type leaves bgmName null, so only
        // the prefab is counted and the counter reaches 1 instead of 2.
        if (_curGameIntent.Type == EGAME_TYPE.Lesson)
        {
            bgmName = "LessonGameBgm";
        }
        else if (_curGameIntent.Type == EGAME_TYPE.Exercise)
        {
            bgmName = "ExerciseGameBgm";
        }
        if (!string.IsNullOrEmpty(bgmName))
        {
            gameAssetItem = new AssetItem("audio/bgm", bgmName).SetHotUpdate(true)
            .SetFinishCallBack(OnBgmLoaded);
            ResourcesManager.Instance.Load(gameAssetItem);
            _needLoadResCnt++;
        }

        // 循环等待资源加载
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        // Example: a lesson game raises the counter to 2; OnGameLoaded and OnBgmLoaded each lower
        // it by one, and the loop ends at 0.
        while (_needLoadResCnt > 0)
        {
            yield return waitForEndOfFrame;
        }

        // The prefab failed to load or had no GameBase component, so the same path as a download
        // failure is taken.
        if (_curGame == null)
        {
            OnHotUpdateResDownloadFail();
            yield break;
        }

        if (_curGameIntent.Type == EGAME_TYPE.Lesson)
        {
            // For lessons the loading screen stays a further second, and a short pause follows its
            // closing.
            yield return new WaitForSeconds(1);
            UIManager.Instance.CloseUI(EUITYPE.LoadingGame);
            yield return new WaitForSeconds(0.15f);
        }
        else if (_curGameIntent.Type == EGAME_TYPE.Exercise)
        {
            UIManager.Instance.CloseUI(EUITYPE.MainMenu);
            UIManager.Instance.CloseUI(EUITYPE.ExerciseChoose);
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        }
        // A frame for the new game's Start (its Lua script) before Begin.
        yield return null;

        // Only reached once the game prefab has loaded, so _curGame is set at this point.
        StartGame(false);
    }

    private void OnGameLoaded(AssetItem item)
    {
        // The load is over, whether it succeeded or not.
        _needLoadResCnt--;
        if (item == null)
        {
            Debug.LogError("关卡资源加载失败");
            return;
        }
        if (item.AssetStage == EASSETSTAGE.DONE)
        {
            // The first asset name in the item is taken as the game prefab; the clone is parented
            // under this controller.
            GameObject obj = Instantiate(item.AssetObjectDic[item.AssetNameList[0]] as GameObject, transform);
            GameObjectTool.ReplaceNameWithoutClone(obj);
            // _curGame stays null if the prefab has no GameBase, which Prepare treats as a
            // failure.
            _curGame = obj.GetComponent<GameBase>();
            // The bundle is released as soon as the instance exists.
            ResourcesManager.Instance.UnLoad(item);
        }
        else
        {
            Debug.LogError("关卡资源加载失败:" + item.AssetBundleName);
        }
    }

    private void OnBgmLoaded(AssetItem item)
    {
        // The load is over, whether it succeeded or not.
        _needLoadResCnt--;
        if (item == null)
        {
            Debug.LogError("背景音乐资源加载失败");
            return;
        }
        if (item.AssetStage == EASSETSTAGE.DONE)
        {
            _bgm = item.AssetObjectDic[item.AssetNameList[0]] as AudioClip;
            // The unload is delayed 5 s rather than done at once, which leaves the clip time to
            // start before its bundle is released.
            // 延迟释放
            Delay.DelayInvoke(CoroutineManager.Instance, () => { ResourcesManager.Instance.UnLoad(item); }, 5f);
        }
        else
        {
            Debug.LogError("背景音乐资源加载失败:" + item.AssetBundleName);
        }
    }

    private void OnHotUpdateResDownloadFail()
    {
        // Removed here as well because this can run from the broadcast itself while Prepare is
        // still waiting on the download.
        BroadcastManager.RemoveListener(ConstDefine.OnStopCopyAsync, OnHotUpdateResDownloadFail);
        // Ends Prepare, so no half-loaded game starts.
        StopAllCoroutines();
        // Clearing the flag sends the next Begin, even for the same GameID, down the full load
        // path.
        _isGameStarted = false;

        // Returns to where the game was launched: level choose for lessons and exercise choose for
        // exercises, each closing its loading screen once open; test runs broadcast GameQuit
        // instead.
        if (_curGameIntent.Type == EGAME_TYPE.Lesson)
        {
            UIIntent intent = new UIIntent(EUITYPE.TeachLevelChoose);
            intent.PutExtra("isBackFromGame", true);
            intent.LoadDoneCallback = (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.LoadingGame);
            };
            UIManager.Instance.OpenUI(intent);
        }
        else if (_curGameIntent.Type == EGAME_TYPE.Exercise)
        {
            UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            });
        }
        else if (_curGameIntent.Type == EGAME_TYPE.Test)
        {
            BroadcastManager.Broadcast(GameEvent.GameQuit);
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    private void StartGame(bool isRestart)
    {
        if (!isRestart)
        {
            // Music starts only on a fresh start; a restart keeps whatever is already playing.
            AudioManager.Instance.PlayMusic(_bgm);
            AudioManager.Instance.PlayMusic();
        }
        // The callback passed here only logs the result counts.
        _curGame.Begin(_curGameIntent, OnGameFinish);
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    private void OnGameFinish(GameResultData resultData)
    {
        if (resultData == null)
        {
            Debug.LogError("通关，游戏结果数据为空！");
        }
        else
        {
            Debug.LogFormat("通关，已完成题数：{0}；答对题数：{1}；答错题数：{2}；得分：{3}", resultData.TotalTopicCount, resultData.RightTopicCount, resultData.WrongTopicCount, resultData.Score);
        }
    }

    private void AskForQuit()
    {
        // 如果点击事件不处理
        if (!_curGame.HandleAble)
            return;
        // What pausing shows is left to the game; LessonGame opens an exit confirmation.
        _curGame.Pause();
    }

    private void GMGotoTopic(int index)
    {
        // GM jumps are ignored while a game is still loading or after it has quit.
        if (_curGame != null && _isGameStarted)
        {
            _curGame.GMGotoTopic(index);
        }
    }
}


// GM模式
public partial class GameController
{
    public void SetGMButton()
    {
        // Toggles the GM button that OnGUI draws.
        _isAwaysShowGM = !_isAwaysShowGM;
    }
    private void OnGUI()
    {
        if (!_isAwaysShowGM)
            return;
        // Clicking opens the GM window with its showTap extra set to 2.
        if (GUI.Button(new Rect(200, 0, 200, 100), "<size=30>GM</size>"))
        {
            var intent = new UIIntent(EUITYPE.GM);
            intent.PutExtra("showTap", 2);
            UIManager.Instance.OpenUI(intent);
        }
    }
}
