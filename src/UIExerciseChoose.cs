/*
 * Shows the exercise selection screen: a scroller lists every exercise from ProxyGame plus one
 * trailing "coming soon" cell, and tapping a cell walks a chain of checks before starting a game.
 * A tap blocks input through the inherited _handelAble flag and then checks game data, network and
 * login, and records a click timestamp for marked items. It then remembers the chosen row in
 * _selectIndex, opens a loading screen and asks ProxyPlayer whether the course is paid. The
 * asynchronous OnCheckPayDone reads _selectIndex back and either enters the game or opens an
 * upgrade dialog. Every path that does not start a game sets _handelAble back to true so the list
 * becomes clickable again.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityFramework;

public class UIExerciseChoose : UIBase
{
    /// <summary>
    /// Prefix of the PlayerPrefs key that stores the last click time of a marked exercise; the
    /// exercise ID is appended, so each exercise has its own key.
    /// </summary>
    public const string SAVE_KEY_EXERCISE_GAME_CLICK = "ExerciseGameClick";

    /// <summary>
    /// Sprite name prefix in _imgs; for an exercise with ID "7" the cell sprite is looked up as
    /// "UI_ExerciseImg_7".
    /// </summary>
    private const string IMG_NAME = "UI_ExerciseImg_";

    [SerializeField]
    private UIButton _btnBack;

    [SerializeField]
    private CoinDisplayer _coinDisplayer;

    [SerializeField]
    private YScroller _scroller;

    [SerializeField]
    private ResProvider _imgs;

    [SerializeField]
    private Sprite _imgComingSoon;

    /// <summary>
    /// Guards subscription so OnCreate registers the callbacks once and OnDestroy removes them
    /// once.
    /// </summary>
    private bool _isAddListener = false;

    /// <summary>
    /// All exercise infos followed by one null entry; that last null is the "coming soon" cell, so
    /// Count is always the exercise count plus one.
    /// </summary>
    private List<ExerciseInfo> _scrolerDatas;

    /// <summary>
    /// Set just before the payment check so the asynchronous OnCheckPayDone knows which row was
    /// tapped.
    /// </summary>
    private int _selectIndex;    //选择的要进入的项的标记

    public override void OnCreate()
    {
        base.OnCreate();
        // The coin display starts from the player's current coin total when the UI is created.
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, true);
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnBack.SetClickCallback(OnBtnBackClick);
            _scroller.SetOnCellViewShowCallback(SetCellView);

            // A successful login re-fetches the list so cells reflect the logged-in user's data.
            BroadcastManager.AddListener<bool>(BroadCastType.HTTPREQUEST_LOGIN_STATE_CHANGE, LoginCallback);
            BroadcastManager.AddListener(BroadCastType.EXERCISE_STATUS_CHANGE, Refresh);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_isAddListener)
        {
            _btnBack.RemoveClickCallback(OnBtnBackClick);
            BroadcastManager.RemoveListener<bool>(BroadCastType.HTTPREQUEST_LOGIN_STATE_CHANGE, LoginCallback);
            BroadcastManager.RemoveListener(BroadCastType.EXERCISE_STATUS_CHANGE, Refresh);
            _isAddListener = false;
        }
        _scroller.Release();
    }

    public override void OnVisible()
    {
        base.OnVisible();
        // The list is rebuilt each time the screen becomes visible, not only on creation.
        UpdateScrollDatas();
        UmengHandle.Instance.Event(UmengEvent.exercise, null);
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        OnBtnBackClick();
    }

    private void LoginCallback(bool isSuccess)
    {
        if (isSuccess)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the data list first, then redraws, so the scroller never draws cells against the
    /// old count.
    /// </summary>
    private void Refresh()
    {
        UpdateScrollDatas();
        _scroller.Refresh();
    }

    //点击返回按钮
    private void OnBtnBackClick()
    {
        // Ignores repeated taps; the flag stays false afterwards because this screen is being
        // replaced by the main menu.
        if (!_handelAble)
            return;
        _handelAble = false;
        // This screen is closed only after the main menu has finished opening, so there is no
        // moment with neither screen shown.
        UIManager.Instance.OpenUI(EUITYPE.MainMenu, ui =>
        {
            UIManager.Instance.CloseUI(EUITYPE.ExerciseChoose);
        });
        UmengHandle.Instance.Event(UmengEvent.exercise_return, null);
    }

    /// <summary>
    /// Builds a new list every call, appends the null "coming soon" entry, and passes only the
    /// count to the scroller; cell contents are supplied later through SetCellView. With 3
    /// exercises the scroller gets 4 cells and index 3 is "coming soon".
    /// </summary>
    private void UpdateScrollDatas()
    {
        _scrolerDatas = new List<ExerciseInfo>();
        _scrolerDatas.AddRange(ProxyGame.Instance.GetAllExerciseInfo());
        _scrolerDatas.Add(null);
        _scroller.SetData(_scrolerDatas.Count, null);
    }

    // 设置每个cell信息显示
    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        var item = cell as ExerciseChooseScrollItem;
        var data = _scrolerDatas[dataIndex]; 
        // The last index holds the null entry, so it gets the fixed "coming soon" sprite instead
        // of a lookup by ID, which would dereference null.
        if (dataIndex == _scrolerDatas.Count - 1)
        {
            item.SetData(data, _imgComingSoon, OnScrollerItemClick);
        }
        else
        {
            item.SetData(data, _imgs.GetSprite(IMG_NAME + data.ID), OnScrollerItemClick);
        }
    }

    /// 点击某一个项
    private void OnScrollerItemClick(int dataIndex)
    {
        if (!_handelAble)
            return;
        // Locks input for the whole check chain; every early return below unlocks it again.
        _handelAble = false;
        var data = _scrolerDatas[dataIndex];
        if (data != null)
        {
            UmengHandle.Instance.Event(UmengEvent.exercise_game_enter, data.Data.Name);
            // Exercises with no game data only show a "still in development" toast and do not
            // continue.
            if (data.GameData == null)
            {
                CommonUtil.ShowToast("正在努力开发中~");
                _handelAble = true;
                return;
            }
            // For a marked exercise the current timestamp is saved under the per-exercise key and
            // the scroller is redrawn, so the mark can update immediately.
            if (data.Mark != null)
            {
                PlayerPrefs.SetString(SAVE_KEY_EXERCISE_GAME_CLICK + data.ID, TimeUtility.GetTimeStamp(System.DateTime.Now));
                PlayerPrefs.Save();
                _scroller.Refresh();
            }
            // Network is checked before login, so an offline user sees the network toast and not
            // the login prompt.
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                _handelAble = true;
                return;
            }
            if (!ProxyPlayer.Instance.IsLogin)
            {
                OpenLoginWin();
                _handelAble = true;
                return;
            }
            _selectIndex = dataIndex;
            // The payment check runs only after the loading screen has opened; its result arrives
            // in OnCheckPayDone.
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui =>
            {
                ProxyPlayer.Instance.CheckSectionPayed(OnCheckPayDone);
            });
        }
    }

    // 检查会话类课程是否购买回调
    private void OnCheckPayDone(EERRORCODE code, ELESSONBUYSTATE buyState, bool neesShowExpireWin)
    {
        // The loading screen opened in OnScrollerItemClick is closed first on every outcome.
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        _handelAble = false;
        if (LoginManager.Instance.DealLoginException(code))     //处理登录的异常状态
        {
            _handelAble = true;
            return;
        }
        // Free exercises skip the buy state entirely; a code equal to 0 shows the network toast
        // and unlocks input, any other code enters the game.
        if (_scrolerDatas[_selectIndex].IsFree)
        {
            if(code == 0)
            {
                _handelAble = true;
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }
            EnterGame(_scrolerDatas[_selectIndex]);
            return;
        }
        switch (buyState)
        {
            case ELESSONBUYSTATE.Yes:       //还可继续进行游戏
                EnterGame(_scrolerDatas[_selectIndex]);
                break;
            case ELESSONBUYSTATE.Expire:        //课程过期状态
                _handelAble = true;
                // The flag decides between the expiry dialog and the general upgrade dialog, which
                // is the same one shown for an unbought course.
                if (neesShowExpireWin)
                {
                    var data = new UIIntent(EUITYPE.UpgradeDialog);
                    data.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Expire);
                    data.PutExtra("showType", (int)UpgradeType.ExerciseExpire);
                    UIManager.Instance.OpenUI(data);
                }
                else
                {
                    var data = new UIIntent(EUITYPE.UpgradeDialog);
                    data.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
                    data.PutExtra("showType", (int)UpgradeType.ExercisePayBenefit);
                    UIManager.Instance.OpenUI(data);
                }
                break;
            case ELESSONBUYSTATE.No:        //未购课程状态    
                _handelAble = true;
                {
                    var data = new UIIntent(EUITYPE.UpgradeDialog);
                    data.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
                    data.PutExtra("showType", (int)UpgradeType.ExercisePayBenefit);
                    UIManager.Instance.OpenUI(data);
                }
                break;
            // Any other buy state is treated as a network failure.
            default:
                _handelAble = true;
                CmdNetStageWarring.ShowNoneNetWorkToast();
                break;
        }
    }

    // 开始播放
    private void EnterGame(ExerciseInfo info)
    {
        // On success input stays locked, since control passes to the game; the two early exits
        // unlock it.
        if(info == null)
        {
            _handelAble = true;
            return;
        }
        if (info.GameData == null)
        {
            CommonUtil.ShowToast("正在努力开发中~");
            _handelAble = true;
            return;
        }
        // The game is started with the exercise's ID, index, stored high score and game ID; the
        // rookie guide is requested only when ProxyGame reports a first entry for this exercise.
        var intent = new GameIntent();
        intent.Type = EGAME_TYPE.Exercise;
        intent.ID = info.ID;
        intent.Index = info.Data.Index;
        intent.NeedRookieGuide = ProxyGame.Instance.IsFirstEnter(EGAME_TYPE.Exercise, info.ID);
        intent.HistoryScore = info.UserInfo.Score;
        intent.GameID = info.GameData.Id;
        GameController.Instance.Begin(intent);
    }

    //未登录，打开登录提示界面
    private void OpenLoginWin()
    {
        var intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("title", "登录提示");
        intent.PutExtra("content", "为了学习进度保存和多设备共享\n请先登录哦");
        // The cancel and close buttons share one callback that just closes the tip window.
        Callback cancelCB = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        };
        intent.PutExtra("btnCancelName", "取消");
        intent.PutExtra("btnCancelCallback", cancelCB);
        intent.PutExtra("btnCloseCallback", cancelCB);
        intent.PutExtra("btnOkName", "登录");
        Callback okCB = () =>
        {
            // Without network the tip window stays open so the user can retry the login button.
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }
            UmengHandle.Instance.Event(UmengEvent.Login_enter, "挑战练习");
            LoginManager.Instance.OpenLoginPage();
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        };
        intent.PutExtra("btnOkCallback", okCB);
        UIManager.Instance.OpenUI(intent);
    }
}
