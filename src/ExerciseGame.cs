/*
 * Runs one exercise-game session and its settlement. Begin opens the game UI, blocks input and,
 * after a short delay, shows a window of knowledge points whose OK button starts play through the
 * script-supplied StartGame action. During play, changes to score, HP, topic and info visibility
 * are passed to the display components as broadcasts. When the game finishes, Test games quit and
 * broadcast the end of the examination. Other games record the entry, report the level as finished
 * or failed to analytics, and upload the result behind a loading screen. A successful reply
 * updates the local archive and coin total and opens the game-over screen, while no network or an
 * error reply offers a retry or leaving without saving.
 */
using System;
using UnityEngine;
using UnityFramework;

/// <summary>
/// 挑战游戏结果显示数据
/// </summary>
public class ExerciseGameResultShowData
{
    /// <summary>
    /// LastCoinCount is the coin total held before settlement and TargetCoinCount is the total
    /// returned by the server; with 100 and 120, IsWin is true and AddCoinCount is 20, while equal
    /// totals give no win and 0.
    /// </summary>
    public int LastCoinCount;
    public int TargetCoinCount;
    public int HistoryScore;
    public int CurrentScore;

    /// <summary>
    /// 是否获胜
    /// </summary>
    public bool IsWin { get { return TargetCoinCount > LastCoinCount; } }
    
    /// <summary>
    /// 获取金币总数
    /// </summary>
    public int AddCoinCount { get { return TargetCoinCount - LastCoinCount; } } 
}

/// <summary>
/// 挑战游戏
/// </summary>
public class ExerciseGame : GameBase
{
    /// <summary>
    /// HPDisplayer.Awake also reads this value to build its initial row of HP icons.
    /// </summary>
    public const int HP_INIT = 3;       //初始 hp
    
    /// <summary>
    /// Looked up from scriptEnv only on a Begin where _inited is false, then reused; invoked with
    /// ?. so nothing happens if it is null.
    /// </summary>
    private Action _startGame;
    /// <summary>
    /// Non-null once a result has been taken for settlement; OnGameFinish ignores further finish
    /// calls while it is set, and Begin and Quit clear it.
    /// </summary>
    private GameResultData _currentGameResultData; 
    /// <summary>
    /// Set just before an upload is sent and cleared when its reply is handled or the player
    /// chooses not to save; OnUplaodDataDone drops replies while it is false.
    /// </summary>
    private bool _isWaitting;

    /// <summary>
    /// 开始游戏
    /// </summary>
    public override void Begin(GameIntent intent, Callback<GameResultData> gameFinishCallback)
    {
        //执行一次初始化函数
        if(!_inited) 
        {
            // Runs only while _inited is false, so the delegate is fetched once and kept for later
            // sessions.
            scriptEnv.Get<string , Action>("StartGame", out _startGame);
        }

        // Cleared before base.Begin so that this session's first OnGameFinish is accepted.
        _currentGameResultData = null;

        base.Begin(intent, gameFinishCallback);
        UIManager.Instance.OpenUI(EUITYPE.ExerciseGame);
        // Input stays blocked while the knowledge-point window is shown, before the game is
        // started.
        HandleAble = false;

        //启动游戏说明
        Delay.DelayInvoke(this, ShowStartWin, 0.1f, false);

        // Reports the level start under the id "exercise-<ID>" built by GetUmengLevelID.
        UmengHandle.Instance.StartLevel(GetUmengLevelID());
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public override void Quit()
    {
        base.Quit();
        _currentGameResultData = null;
        UIManager.Instance.CloseUI(EUITYPE.ExerciseGame);
    }

    #region Helper method
    
    /// <summary>
    /// 暂停
    /// </summary>
    public override void Pause()
    {
        //点击暂停按钮，暂时挂起游戏
        HandleAble = false;

        //打开暂停界面
        UIIntent intent = new UIIntent(EUITYPE.GamePause);

        //注意：同层级UI间打开前后的先后关系区别
        intent.LoadDoneCallback = (UIBase ui) =>
        {
            // Time is frozen and the game-logic pause hook is called only after the pause UI has
            // finished loading.
            Time.timeScale = 0;
            _pause?.Invoke();   //游戏逻辑中的暂停（可用于玩家子对象的暂停等等）
        };

        //设置参数
        intent.PutExtra("gameType", _curGameIntent.Type);
        intent.PutExtra("id", _curGameIntent.ID);

        // Quitting from the pause menu is reported as a failed level, and control goes through
        // BackeToUIExerciseChoose, so Test games end the examination instead of returning to the
        // chooser.
        Callback politeQuit = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.GamePause, null);
            BackeToUIExerciseChoose();
            UmengHandle.Instance.FailLevel(GetUmengLevelID()); 
        };
        intent.PutExtra("quitCallback", politeQuit);

        // The time scale is restored before Continue so that gameplay resumes at normal speed.
        Callback politeContinue = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.GamePause, null);
            Time.timeScale = 1;
            Continue();
        };
        intent.PutExtra("continueCallback", politeContinue);

        UIManager.Instance.OpenUI(intent);
    }
    
    public override void OnGameFinish(GameResultData resultData)
    {
        // A result is already being settled, so a repeated finish is ignored, including the base
        // handling.
        if(_currentGameResultData != null)
        {
            return;
        }
        base.OnGameFinish(resultData);

        //普通结束消息处理函数
        if(_curGameIntent.Type == EGAME_TYPE.Test)
        {
            // Test games skip the upload and the archive entirely.
            GameController.Instance.Quit();
            //考试游戏，直接通过广播通知考试中心，游戏结束
            BroadcastManager.Broadcast((ushort)EBroadcastType.EXAMINATION_OVER);
            return;
        }

        //结果数据结算处理函数
        ResutDataSettlement(resultData);
    }

    #endregion

    #region Public method

    /// <summary>
    /// 显示/隐藏 游戏内信息UI
    /// </summary>
    public void ShowOrHideUIGameInfo(bool isShow)
    {
        BroadcastManager.Broadcast((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, isShow);
    }

    /// <summary>
    /// 当分数改变
    /// </summary>
    public void OnScoreChange(int score)
    {
        // The comparison is strict: with a history score of 50, a score of 50 gives false and 51
        // gives true.
        bool higherThanHistory = (score > _curGameIntent.HistoryScore);
        BroadcastManager.Broadcast((ushort)EBroadcastType.GAME_EXERCISE_SCORE_CHANGE, score, higherThanHistory);
    }

    /// <summary>
    /// 当HP改变
    /// </summary>
    public void OnHPChange(int hp)
    {
        BroadcastManager.Broadcast((ushort)EBroadcastType.GAME_EXERCISE_HP_CHANGE, hp);
    }

    /// <summary>
    /// 切换题目
    /// </summary>
    public void SwitchTopic(int currentIndex, int totalCount)
    {
        BroadcastManager.Broadcast((ushort)EBroadcastType.GAME_EXERCISE_TOPIC_SWITCH, currentIndex, totalCount);
    }
    #endregion

    #region Optional

    /// <summary>
    /// 显示开始游戏窗口
    ///</summary>
    void ShowStartWin()
    {
        // Without exercise data for this ID, the game starts at once with no window.
        ExerciseData data = XmlManager.Instance.ExerciseData.GetDataById(_curGameIntent.ID);
        if(data == null)
        {
            _startGame?.Invoke();
            return;
        }

        //显示窗口
        string points = (data.Points ?? string.Empty).Replace("\\n", "\n\t\t\t"); ;
        // The stored points use a literal backslash-n sequence as a line break; each one became a
        // newline plus three tabs, and this prefix indents the first line the same way, so "A\nB"
        // shows as two lines both indented by three tabs.
        points = "\t\t\t" + points;

        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("title", "练习知识点");
        intent.PutExtra("content", points);
        intent.PutExtra("contentAnchor", TextAnchor.MiddleLeft);

        //开始游戏功能
        Callback okCB = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
            // Play starts only when the player confirms the window.
            _startGame?.Invoke();
        };
        intent.PutExtra("btnOkName", "开始游戏");
        intent.PutExtra("btnOkCallback", okCB);
        
        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// 游戏结束结果处理
    /// </summary>
    void ResutDataSettlement(GameResultData resultData)
    {
        // Stored before the upload so that later finish calls are ignored and the upload callback
        // can read the score, topic count and pass flag.
        _currentGameResultData = resultData;

        //设置想要进入的游戏已经进入过
        ProxyGame.Instance.SetGameAlreadyEnter(EGAME_TYPE.Exercise, _curGameIntent.ID);

        // The level counts as finished if it was passed or if the score strictly beats the
        // previous best; otherwise it is reported as failed.
        if(resultData.IsPass || resultData.Score > _curGameIntent.HistoryScore)
        {
            UmengHandle.Instance.FinishLevel(GetUmengLevelID());
        }
        else
        {
            UmengHandle.Instance.FailLevel(GetUmengLevelID());
        }

        //上传结果数据，在返回处理函数中进行相应存档操作
        UploadResultData();
    }

    /// <summary>
    /// 上传结果数据
    /// </summary>
    void UploadResultData()
    {
        // With no network, the upload is not attempted and the retry/no-save window opens
        // directly.
        if(DeviceManager.Instance.NetworkState == ENETWORKTYPE.None)
        {
            ShowTipWindow();
            return;
        }

        // The request is sent only after the loading screen has loaded, and the reply goes to
        // OnUplaodDataDone.
        _isWaitting = true;
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple,
            (UIBase ui) => {
                //发送结算
                ProxyNetData.Instance.UploadSingleExerciseArchive(ProxyPlayer.Instance.CurrentUserInfo.PAuth, _curGameIntent.ID,
                    _currentGameResultData.TotalTopicCount, _currentGameResultData.IsPass, _currentGameResultData.Score,
                                                                        _currentGameResultData.UpdateTime, OnUplaodDataDone);
            });
    }


    /// <summary>
    /// 上传结果数据回调
    /// </summary>
    void OnUplaodDataDone(HttpHandle handle)
    {
        // The handle may be null, so the raw result is logged only when there is one.
        if(handle != null)
        {
            Debug.Log("挑战游戏结算接口回调：" + handle.Result);
        }

        // Replies that arrive after the player chose not to save, or while _inited is false,
        // change nothing.
        if(!_inited || !_isWaitting)
        {
            return;
        }
        _isWaitting = false;
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple, null);

        NetResultData netRD = CmdRequestData.GetResultData(handle, false);
        if (netRD.ErrorCode == EERRORCODE.RequestSuccess && netRD.ResultData != null)
        {                                           
            //返回字段
            //"coin_total"      当前所持有的总金币
            //"history_score"   游戏key的当前累计积分 
            //"history_topic_count"     游戏key的当前累计题目量
            //"enter_count"     游戏key的当前累计进入次数

            int targetCoinCount = Convert.ToInt32(netRD.ResultData["coin_total"]);
            int targetHistoryScore = Convert.ToInt32(netRD.ResultData["history_score"]);
            int targetHistoryTopicCount = Convert.ToInt32(netRD.ResultData["history_topic_count"]);
            int enterCount = Convert.ToInt32(netRD.ResultData["enter_count"]);

            // The archive takes the server's accumulated totals for this game key, not this
            // session's raw figures.
            ExerciseArchiveData archive = new ExerciseArchiveData();
            archive.ID = _curGameIntent.ID;
            archive.Score = targetHistoryScore;
            archive.TopicCount = targetHistoryTopicCount;
            archive.EnterCount = enterCount;

            ExerciseGameResultShowData showData = new ExerciseGameResultShowData();
            // Read before SaveArchive overwrites CoinTotal; reading it afterwards would make
            // LastCoinCount equal the target and AddCoinCount 0.
            showData.LastCoinCount = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal;
            showData.TargetCoinCount = targetCoinCount;
            showData.HistoryScore = _curGameIntent.HistoryScore;
            showData.CurrentScore = _currentGameResultData.Score;

            SaveArchive(targetCoinCount, archive, showData);
        }
        else
        {
            // When DealLoginException returns true the player is sent back to the chooser; any
            // other error offers the retry window.
            if(LoginManager.Instance.DealLoginException(netRD.ErrorCode))
            {
                BackeToUIExerciseChoose();
            }
            else
            {
                ShowTipWindow();
            }
        }
    }

    /// <summary>
    /// 显示提示窗口
    /// </summary>
    void ShowTipWindow()
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        // Shown both when there is no network before an upload and when the reply is an error that
        // is not a login exception.
        intent.PutExtra("content", "没有网络了\n点一点重试，保存本关数据");

        //不保存退出功能
        Callback cancelCB = () =>{
            UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
            // Clearing the flag makes any reply that arrives later be ignored, so nothing is
            // saved.
            _isWaitting = false;
            BackeToUIExerciseChoose();
        };
        intent.PutExtra("btnCancelName", "不保存");
        intent.PutExtra("btnCancelCallback", cancelCB);

        //重试功能
        Callback okCB = () =>
        {
            // The window closes and the upload retries only if CheckNetStage passes; otherwise the
            // window stays open.
            if (CmdNetStageWarring.CheckNetStage())
            {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow, null);
                UploadResultData();
            }
        };
        intent.PutExtra("btnOkName", "重试");
        intent.PutExtra("btnOkCallback", okCB);
        
        UIManager.Instance.OpenUI(intent);

    }

    /// <summary>
    /// 保存存档
    /// </summary>
    void SaveArchive(int targetCoinCnt, ExerciseArchiveData archive, ExerciseGameResultShowData showData)
    {
        // The archive is saved, then the coin total is replaced and the user info is saved
        // locally, all before the result screen opens.
        ProxyGame.Instance.ExerciseArchive.SaveArchive(archive);
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = targetCoinCnt;
        ProxyPlayer.Instance.SaveLocalUserInfo();
        Debug.LogFormat("挑战游戏结算：存档保存 【金币总数】{0}【历史最高分】{1}【进入次数】{2}【历史最多题数】{3}",
                        targetCoinCnt, archive.Score, archive.EnterCount, archive.TopicCount);

        ShowResult(showData);
    }

    /// <summary>
    /// 显示结果界面
    /// </summary>
    void ShowResult(ExerciseGameResultShowData showData)
    {
        // Hides the in-game HP, score and topic displays through the info-visibility broadcast
        // before the result screen appears.
        ShowOrHideUIGameInfo(false);

        UIIntent intent = new UIIntent(EUITYPE.ExerciseGameOver);

        //传参
        intent.PutExtra("id", _curGameIntent.ID);
        intent.PutExtra("historyScore", showData.HistoryScore);
        intent.PutExtra("currentScore", showData.CurrentScore);

        intent.PutExtra("isWin", showData.IsWin);
        intent.PutExtra("addCoinCnt", showData.AddCoinCount);
        // The coin count before settlement is passed together with the amount added, rather than
        // the new total.
        intent.PutExtra("showCoinCnt", showData.LastCoinCount);

        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// 返回到ExerciseChoose
    /// </summary>
    void BackeToUIExerciseChoose()
    {
        //测试游戏直接退出处理
        if(_curGameIntent.Type == EGAME_TYPE.Test)
        {
            // Same path as the Test branch in OnGameFinish: quit and signal the end of the
            // examination.
            GameController.Instance.Quit();
            BroadcastManager.Broadcast((ushort)EBroadcastType.EXAMINATION_OVER);
            return;
        }

        // The loading screen covers the opening of ExerciseChoose and closes when it has loaded;
        // GameController.Quit runs straight after the request without waiting for that load.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, null);
        UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, (UIBase ui) =>
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple, null);
        });
        GameController.Instance.Quit();
    }

    #endregion

    /// <summary>
    /// 获取友盟ID
    /// </summary>
    string GetUmengLevelID()
    {
        // For an ID of 5 this gives "exercise-5", which is used for the start, finish and fail
        // analytics calls.
        return "exercise" + "-" + _curGameIntent.ID;
    }
}
