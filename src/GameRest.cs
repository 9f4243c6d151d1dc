/*
 * Counts play time and opens the Rest UI once a configured wait has elapsed, then starts counting
 * again. Init loads the wait from ProxyPlayer and hooks the application pause, focus and destroy
 * events plus two broadcasts. TimePassed advances the count only while every gating flag allows
 * it. Opening the tip, a broadcast that sets a new wait, and the Rest UI closing each reset the
 * elapsed time to zero. PlayTimesPermissions separately checks a play-count allowance.
 */
using UnityEngine;
using UnityFramework;

public class GameRest
{
    #region 标记相关

    // 是否在休息里面
    public bool IsResting = false;

    private bool _isPause = false;
    private bool _isFocus = true;
    /// <summary>
    /// This flag and payRunTimer must both stay true for TimePassed to count; PrintStatus reports
    /// their negation as "ignore timing" states.
    /// </summary>
    private bool runTimer = true;
    private bool payRunTimer = true;

    #endregion

    #region 与计时相关

    // 等待多长时间后进入休息状态
    private int _waitRestTime = 0;
    // 游戏已经度过的时间(秒)
    private float _passedTime = 0;

    #endregion

    #region private数据

    /// <summary>
    /// While this is true, time still accumulates but reaching the limit opens nothing. Once it is
    /// cleared with the limit already passed, the first TimePassed call opens the tip.
    /// </summary>
    private bool runRestTipInEnd = false;

    private bool _countTime = false;

    #endregion

    #region 对外访问参数

    public bool RunTimer {
        get { return runTimer; }
        set { runTimer = value; }
    }
    public bool PayRunTimer {
        get { return payRunTimer; }
        set { payRunTimer = value; }
    }
    public bool RunRestTipInEnd
    {
        get
        {
            return runRestTipInEnd;
        }
        set
        {
            runRestTipInEnd = value;
        }
    }

    #endregion



    public static GameRest Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new GameRest();
            }

            return _instance;
        }
    }
    private static GameRest _instance;

    #region 主要方法

    // 设置GamaRest 在游戏开始后
    public void Init()
    {
        // Init subscribes with += and OnGameDestroy removes the same handlers, so each Init should
        // be matched by one OnGameDestroy; a second Init without it adds duplicate handlers.
        InitRestTime();

        CoroutineManager.Instance.onApplicationPause += onApplicationPause;
        CoroutineManager.Instance.onApplicationFocus += onApplicationFocus;
        CoroutineManager.Instance.onDestroy += OnGameDestroy;
        BroadcastManager.AddListener<int>(BroadcastEvent.EVT_ENTER_WAIT_REST_TIME, SetWaitRestTime);
        BroadcastManager.AddListener(BroadcastEvent.EVT_REST_UI_CLOSE, OnRestUICloesd);
    }

    // 初始化WaitRestTime
    private void InitRestTime()
    {      
        SetWaitRestTime(ProxyPlayer.Instance.RestTime);
    }

    public void OnGameDestroy()
    {
        CoroutineManager.Instance.onApplicationPause -= onApplicationPause;
        CoroutineManager.Instance.onApplicationFocus -= onApplicationFocus;
        // This removes the handler from the event that invoked it, which completes undoing all
        // five subscriptions made in Init.
        CoroutineManager.Instance.onDestroy -= OnGameDestroy;
        BroadcastManager.RemoveListener(BroadcastEvent.EVT_REST_UI_CLOSE, OnRestUICloesd);
        BroadcastManager.RemoveListener<int>(BroadcastEvent.EVT_ENTER_WAIT_REST_TIME, SetWaitRestTime);
    }

    #endregion

    #region 生命周期相关方法

    // 游戏退到后台
    private void onApplicationPause(bool isPauses)
    {
        _isPause = isPauses;
    }
    // 按下home后回到app
    private void onApplicationFocus(bool isFocus)
    {
        _isFocus = isFocus;
    }

    #endregion

    // 时间计时已完成
    private void OnTimeComplete()
    {
        // 打开提示界面
        OpenTipPop();
    }

    private void OpenTipPop()
    {
        // Resetting before opening the UI restarts the count from zero, so TimePassed does not
        // reopen the Rest UI on every following tick.
        InitRestTime();

        UIManager.Instance.OpenUI(EUITYPE.Rest);
    }

    // Close按钮回调
    private void OKCallback()
    {
        InitRestTime();

        UIManager.Instance.OpenUI(EUITYPE.Rest);
    }

    // Cancel按钮回调
    private void CancelCallback()
    {
        InitRestTime();
    }

    private void OnRestUICloesd()
    {
        InitRestTime();
    }

    #region 时间计时相关

    private void SetWaitRestTime(int waitTime)
    {
        _passedTime = 0;
        // Minutes from the server become seconds, so 30 gives 1800. Any negative value other than
        // -1, such as -2 giving -120, turns counting off through _countTime.
        if (waitTime == -1) // -1 服务端配的一直不会进入休息提示
        {
            _waitRestTime = 365 * 24 * 3600; // 一年
        }
        else
        {
            _waitRestTime = waitTime * 60;
        }

        _countTime = _waitRestTime >= 0;
    }

    public void TimePassed(int pSecond)
    {
        if (_countTime && runTimer && payRunTimer && _isFocus && !_isPause)
        {
            // A tick that arrives while the app is paused or unfocused is dropped, not deferred.
            _passedTime += pSecond;

            if (_passedTime >= _waitRestTime)
            {
                if (!runRestTipInEnd)
                {
                    OnTimeComplete();
                }
            }
        }
    }
    #endregion

    #region 计时限制相关

    /// <summary>
    /// 游戏时间权限计算
    /// 
    /// 0  为帐号在一段时间内游戏的总时间
    /// -1 为帐号在一段时间内游戏时间无限制
    /// 大于0时应与GamePlayedToday进行对比好，当玩的时间少于总的允许玩的时间时，继续游戏
    /// 否则弹出提示。 进入到下个界面后，其中本游戏的计数不停止。
    /// </summary>
    /// <returns></returns>
    public bool PlayTimesPermissions() {
        // For example, 3 plays today against an allowance of 5 returns true, while 5 against 5
        // returns false.
        if (ProxyPlayer.Instance.RestPlayTimes == -1) {
            // 可以无限玩下去
            return true;
        }
        else {
            Debug.LogFormat("Today Learn Play Time is:{0},Rest Play Time is:{1}", ProxyPlayer.Instance.TodayLearnPlayTimes, ProxyPlayer.Instance.RestPlayTimes);
            return ProxyPlayer.Instance.TodayLearnPlayTimes < ProxyPlayer.Instance.RestPlayTimes;
        }
    }
    #endregion

    public void PrintStatus()
    {
        Debug.Log("=================[GameRest 各个参数当前值]================"
            + "\nTimeScale：" + Time.timeScale
            + "\n是否需要计时：" + _countTime.ToString()
            + "\n应用是否处在前台激活状态：" + _isFocus.ToString()
            + "\n应用是否处于后台状态：" + _isPause.ToString()
            + "\n可游戏时间：" + _waitRestTime
            + "\n已经度过的时间：" + _passedTime
            + "\n正处于弹窗界面忽略计时：" + (!runTimer).ToString()
            + "\n正处于支付界面忽略计时：" + (!payRunTimer).ToString()
            + "\n正常计时，但是在指定界面结束后弹出：" + (runRestTipInEnd).ToString()
            );
    }
}
