/*
 * Lesson-mode game that adds settlement and an exit flow on top of GameBase. Begin opens the
 * common game UI and records the entry and analytics; Pause asks before leaving. On finish, test
 * runs show a result with all values zero, while other runs compute coin and experience targets,
 * then upload them when logged in or save them locally. The upload reply may override those
 * targets before SaveArchive stores them; IE_GameFinish then shows the result and any level-up,
 * after which BackeToUITeachLevelChoose quits through GameController.
 */
using UnityEngine;
using UnityFramework;

/// <summary>
/// 核心教学游戏
/// </summary>
public class LessonGame : GameBase
{
    /// <summary>
    /// Non-null once settlement has started; OnGameFinish uses it to ignore repeated finish calls
    /// in one run.
    /// </summary>
    private LevelArchiveData _currentArchive;
    /// <summary>
    /// Holds the before and target totals shown by IE_GameFinish; an upload reply may change its
    /// targets.
    /// </summary>
    private LessonGameResultShowData _resultShowData;
    // 是否正在发送网络请求
    private bool _isWaitting;

    public override void Begin(GameIntent intent, Callback<GameResultData> gameFinishCallback)
    {
        base.Begin(intent, gameFinishCallback);
        // Cleared on every begin, including restarts, so the finish guard and the wait flag start
        // fresh.
        _currentArchive = null;
        _resultShowData = null;
        _isWaitting = false;
        UIManager.Instance.OpenUI(EUITYPE.GameCommon);

        // The entry key is the GameID and level index joined by an underscore, e.g. GameID G1 at
        // level 2 gives G1_2.
        ProxyGame.Instance.SetGameAlreadyEnter(EGAME_TYPE.Lesson, _curGameIntent.GameID + "_" + _curGameIntent.LevelIndex);
        UmengHandle.Instance.StartLevel(GetUmengLevelID());
    }

    public override void Quit()
    {
        base.Quit();
        _currentArchive = null;
        _resultShowData = null;
    }

    public override void Pause()
    {
        // Input is locked at once, but the game clock stops only after the dialog has loaded,
        // through its load callback.
        HandleAble = false;
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.LoadDoneCallback = ui =>
        {
            Time.timeScale = 0;
            _pause?.Invoke();
        };
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "确定退出学习吗？\n退出后本次学习记录可能会丢失哦");
        Callback returnOkCallback = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            Time.timeScale = 1;
            Continue();
        };
        // The OK slot is labelled cancel and resumes the game, as does closing the window; the
        // cancel slot, labelled confirm, leaves the level.
        intent.PutExtra("btnOkName", "取消");
        intent.PutExtra("btnOkCallback", returnOkCallback);
        intent.PutExtra("btnCloseCallback", returnOkCallback);

        intent.PutExtra("btnCancelName", "确定");
        Callback returnCancelCallback = () =>
        {
            Time.timeScale = 1;
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            BackeToUITeachLevelChoose();
            // Leaving this way is reported as a failed level.
            UmengHandle.Instance.FailLevel(GetUmengLevelID());
        };
        intent.PutExtra("btnCancelCallback", returnCancelCallback);
        UIManager.Instance.OpenUI(intent);
    }

    public override void OnGameFinish(GameResultData resultData)
    {
        // A second finish after settlement has begun is dropped.
        if (_currentArchive != null)
        {
            return;
        }
        base.OnGameFinish(resultData);

        // Test runs skip settlement and saving; the zeros make the result screen show no gains and
        // no level-up.
        if (_curGameIntent.Type == EGAME_TYPE.Test)
        {
            _resultShowData = new LessonGameResultShowData();
            _resultShowData.LastCoinCount = 0;
            _resultShowData.TargetCoinCount = 0;
            _resultShowData.LastEXP = 0;
            _resultShowData.TargetEXP = 0;
            _resultShowData.LastUserLevel = 0;
            _resultShowData.TargetUserLevel = 0;
            StartCoroutine(IE_GameFinish(_resultShowData));
        }
        else
        {
            ResutDataSettlement(resultData);
        }
    }


    private void ResutDataSettlement(GameResultData resultData)
    {
        // 完成游戏后记录玩游戏的次数
        ProxyPlayer.Instance.AddTodayLearnPlayTimes();

        string levelId = resultData.LevelID;
        // Archive keyed by the result's level ID and tagged with the intent's module, lesson ID
        // and index.
        _currentArchive = new LevelArchiveData(ELEVELTYPE.Normal, levelId,
            _curGameIntent.ModuleID, _curGameIntent.ID, _curGameIntent.Index);
        _currentArchive.TopicCount = resultData.TotalTopicCount;
        _currentArchive.UpdateTime = resultData.UpdateTime;

        int addCoinCnt, addEXPCnt;
        // A level with no saved archive targets 5 more coins and 5 more experience; a replay
        // targets the current totals, so nothing is added. Example: 120 coins and 40 experience
        // give targets 125 and 45 the first time, and 120 and 40 on a replay.
        if (ProxyGame.Instance.TeachArchive.GetLevelArchive(levelId) == null)
        {
            addCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal + 5;
            addEXPCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP + 5;
        }
        else
        {
            addCoinCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;
            addEXPCnt = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP;
        }

        _resultShowData = new LessonGameResultShowData();
        _resultShowData.LastCoinCount = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;
        _resultShowData.TargetCoinCount = addCoinCnt;
        _resultShowData.LastEXP = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP;
        _resultShowData.TargetEXP = addEXPCnt;
        _resultShowData.LastUserLevel = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel;
        // The target level is looked up from the target experience; IsLevelUp compares it with the
        // current level.
        _resultShowData.TargetUserLevel = XmlManager.Instance.UserLevelData.GetLevel(addEXPCnt);

        // Logged-in users save only after the server accepts the upload; guests save locally at
        // once.
        if (ProxyPlayer.Instance.IsLogin)
        {
            UploadResultData();
        }
        else
        {
            SaveArchive(addCoinCnt, addEXPCnt, _currentArchive);
        }
        // Reported as finished here, before any upload result is known.
        UmengHandle.Instance.FinishLevel(GetUmengLevelID());
    }

    /// <summary>
    /// 上传游戏结果数据
    /// </summary>
    private void UploadResultData()
    {
        // With no network the retry dialog opens without contacting the server.
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.NONE)
        {
            ShowTipWindow();
            return;
        }
        // Set before the request so OnUplaodDataDone can tell its reply is still wanted; the
        // dialog's give-up button clears it.
        _isWaitting = true;
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui => 
        {
            // The request is sent only once the loading screen has opened.
            ProxyNetData.Instance.UploadSingleTeachArchive(ProxyPlayer.Instance.CurrentUserInfo.PAuth,
            _currentArchive.ModuleID, _currentArchive.LessonID, _currentArchive.IndexInLesson, _currentArchive.LevelID, _currentArchive.TopicCount, _currentArchive.UpdateTime, (int)_currentArchive.Type,
            OnUplaodDataDone);
        });
    }

    private void OnUplaodDataDone(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("核心教学关卡结算接口回调：" + handle.Result);
        }
        // Replies that arrive after _inited is cleared or after the wait was abandoned are
        // ignored.
        if (!_inited || !_isWaitting)
        {
            return;
        }
        _isWaitting = false;
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        NetResultData resultData = CmdRequestData.GetResultData(handle);
        // On success, the server's coin and experience totals replace the local targets where they
        // differ, and the result is then saved.
        if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // 返回的结算数据与之前本地的不符就以服务端为准
            if (resultData.ResultData != null)
            {
                if (resultData.ResultData.Contains("coin_total"))
                {
                    int targetCoin = System.Convert.ToInt32(resultData.ResultData["coin_total"]);
                    if (targetCoin != _resultShowData.TargetCoinCount)
                    {
                        Debug.LogError("核心教学关卡结算：本地结算【金币总数】与服务端下发的不一致");
                        _resultShowData.TargetCoinCount = targetCoin;
                    }
                }

                if (resultData.ResultData.Contains("exp"))
                {
                    int targetEXP = System.Convert.ToInt32(resultData.ResultData["exp"]);
                    if (targetEXP != _resultShowData.TargetEXP)
                    {
                        Debug.LogError("核心教学关卡结算：本地结算【总经验值】与服务端下发的不一致");
                        _resultShowData.TargetEXP = targetEXP;
                    }
                }
            }
            SaveArchive(_resultShowData.TargetCoinCount, _resultShowData.TargetEXP, _currentArchive);
        }
        else if (LoginManager.Instance.DealLoginException(resultData.ErrorCode))
        {
            // A login error that the login manager handles sends the user back to level choose
            // without saving.
            BackeToUITeachLevelChoose();
        }
        else
        {
            // Any other error offers the retry dialog again.
            ShowTipWindow();
        }
    }

    /// <summary>
    /// 网络异常的时候弹出提示窗
    /// </summary>
    private void ShowTipWindow()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "没有网络了\n点一点重试，保存本关数据");
        Callback returnDesCallback = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            _isWaitting = false;
            BackeToUITeachLevelChoose();
        };
        intent.PutExtra("btnCancelName", "不保存");
        intent.PutExtra("btnCancelCallback", returnDesCallback);

        intent.PutExtra("btnOkName", "重试");
        Callback returnOkCallback = () =>
        {
            // Retry goes ahead only when the network check passes; otherwise the dialog stays
            // open.
            if (CmdNetStageWarring.CheckNetStage())
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                UploadResultData();
            }
        };
        intent.PutExtra("btnOkCallback", returnOkCallback);
        UIManager.Instance.OpenUI(intent);
    }

    private void SaveArchive(int targetCoinCnt, int targetEXP, LevelArchiveData archive)
    {
        // The archive is stored and the user's coin and experience totals are overwritten with the
        // targets before the result sequence starts.
        ProxyGame.Instance.TeachArchive.SaveLevelArchive(archive);
        // 更新金币与经验信息
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = targetCoinCnt;
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP = targetEXP;
        ProxyPlayer.Instance.SaveLocalUserInfo();

        Debug.LogFormat("核心教学关卡结算：存档保存 【金币总数】{0}，【总经验值】{1}，【是否首次通关】{2}", targetCoinCnt, targetEXP, _resultShowData.NeedShowAdd);
        StartCoroutine(IE_GameFinish(_resultShowData));
    }

    private System.Collections.IEnumerator IE_GameFinish(LessonGameResultShowData showData)
    {
        UIManager.Instance.CloseUI(EUITYPE.GameCommon);
        UIIntent gameOverIntent = new UIIntent(EUITYPE.TeachGameOver);
        gameOverIntent.PutExtra("needShowAdd", showData.NeedShowAdd);
        gameOverIntent.PutExtra("initCoinCnt", showData.LastCoinCount);
        gameOverIntent.PutExtra("addCoinCnt", showData.AddCoinCount);
        gameOverIntent.PutExtra("initGrade", showData.LastUserLevel);
        gameOverIntent.PutExtra("initEXPValue", showData.LastEXP);
        // Looks up the experience for the level after the one held before this run.
        gameOverIntent.PutExtra("nextEXPValue", XmlManager.Instance.UserLevelData.GetLevelExp(showData.LastUserLevel + 1));
        gameOverIntent.PutExtra("addEXPCnt", showData.AddEXP);
        UIManager.Instance.OpenUI(gameOverIntent);
        // The result screen stays four seconds before closing.
        yield return new WaitForSeconds(4);
        UIManager.Instance.CloseUI(EUITYPE.TeachGameOver);

        // With a level-up, the level-up screen opens 0.1 s later and leaving waits for it to
        // close; otherwise the user leaves at once.
        if (showData.IsLevelUp)
        {
            yield return new WaitForSeconds(0.1f);
            UIIntent levelUpIntent = new UIIntent(EUITYPE.LevelUp);
            levelUpIntent.PutExtra("level", showData.TargetUserLevel);
            Callback closeCallback = () => 
            {
                BackeToUITeachLevelChoose();
            };
            levelUpIntent.PutExtra("closeCallback", closeCallback);
            UIManager.Instance.OpenUI(levelUpIntent);
        }
        else
        {
            BackeToUITeachLevelChoose();
        }
    }


    private void BackeToUITeachLevelChoose()
    {
        // 如果是测试模式，则直接退出游戏，回到游戏测试界面
        if (_curGameIntent.Type == EGAME_TYPE.Test)
        {
            // Quit runs before the broadcast, so the game is already torn down when test listeners
            // react.
            GameController.Instance.Quit();
            BroadcastManager.Broadcast(GameEvent.GameQuit);
        }
        else
        {
            // Test runs leave through GameQuit to the test screen. Other runs reopen level
            // choose and hide the loader once it has loaded.
            UIManager.Instance.CloseUI(EUITYPE.GameCommon);

            // `23 10 31` 改为打开关卡时开启等待界面，结束后再关闭
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);

            UIIntent intent = new UIIntent(EUITYPE.TeachLevelChoose);
            intent.PutExtra("isBackFromGame", true);
            intent.LoadDoneCallback = ui =>
            {
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            };
            UIManager.Instance.OpenUI(intent);
            // The game is quit right after level choose is requested; the loading screen closes
            // from that screen's load callback.
            GameController.Instance.Quit();
        }
    }

    private string GetUmengLevelID()
    {
        // Example: module M, lesson ID L and index 0 give teach-M-L-1, since the index is counted
        // from 1 here.
        return "teach-" + _curGameIntent.ModuleID + "-" + _curGameIntent.ID + "-" + (_curGameIntent.Index + 1);
    }
}


/// <summary>
/// 核心教学游戏结算界面展示数据
/// </summary>
public class LessonGameResultShowData
{
    /// <summary>
    /// 之前的金币总数
    /// </summary>
    public int LastCoinCount;
    /// <summary>
    /// 本次完成后获得的金币总数
    /// </summary>
    public int TargetCoinCount;
    /// <summary>
    /// 之前的经验值总数
    /// </summary>
    public int LastEXP;
    /// <summary>
    /// 本次完成后获得的经验值总数
    /// </summary>
    public int TargetEXP;
    /// <summary>
    /// 之前的等级
    /// </summary>
    public int LastUserLevel;
    /// <summary>
    /// 本次完成后达到的等级
    /// </summary>
    public int TargetUserLevel;

    /// <summary>
    /// 是否需要显示+经验值的文本
    /// </summary>
    public bool NeedShowAdd { get { return TargetEXP > LastEXP; } }

    /// <summary>
    /// 增加的金币数量
    /// </summary>
    public int AddCoinCount { get { return TargetCoinCount - LastCoinCount; } }
    /// <summary>
    /// 增加的经验值数量
    /// </summary>
    public int AddEXP { get { return TargetEXP - LastEXP; } }
    
    /// <summary>
    /// 等级是否升级了
    /// </summary>
    public bool IsLevelUp { get { return TargetUserLevel > LastUserLevel; } }
}
