/*
 * Pause screen for an exercise game that offers quit, continue and restart. The intent supplies
 * the game type, the exercise id and the quit and continue callbacks, and quit and continue simply
 * run those callbacks. Restart looks up the exercise, shows a loading screen and checks payment
 * through ProxyPlayer. It then restarts the game, opens an upgrade dialog and returns to exercise
 * selection, or re-enables the buttons after a network toast. _handelAble is cleared on the first
 * accepted tap, so later taps are ignored until a failure path sets it back.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIGamePause : UIBase {

    [SerializeField]
    private UIButton _btnQuit;
    [SerializeField]
    private UIButton _btnRestart;
    [SerializeField]
    private UIButton _btnContinue;

    private Callback _onQuit;
    private Callback _onContinue;

    private EGAME_TYPE _type;
    private string _id;
    private ExerciseInfo _info;
    public override void OnCreate()
    {
        base.OnCreate();
        _btnQuit.SetClickCallback(OnBtnQuitClick);
        _btnRestart.SetClickCallback(OnBtnRestartClick);
        _btnContinue.SetClickCallback(OnBtnContinueClick);
        _info = null;
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnQuit.RemoveClickCallback(OnBtnQuitClick);
        _btnRestart.RemoveClickCallback(OnBtnRestartClick);
        _btnContinue.RemoveClickCallback(OnBtnContinueClick);
    }
    public override void OnVisible()
    {
        base.OnVisible();
    }
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        if (intent.ExistExtra("gameType"))
        {
            _type = (EGAME_TYPE)intent.GetExtra("gameType");
        }
        if (intent.ExistExtra("id"))
        {
            _id = (string)intent.GetExtra("id");
            // A new id drops the cached exercise, so the restart path looks it up again instead of
            // reusing the previous one.
            _info = null;
        }
        if (intent.ExistExtra("quitCallback"))
        {
            _onQuit = (Callback)intent.GetExtra("quitCallback");
        }
        if (intent.ExistExtra("continueCallback"))
        {
            _onContinue = (Callback)intent.GetExtra("continueCallback");
        }
    }
    public override void OnStop()
    {
        base.OnStop();
    }
    /// <summary>
    /// Left empty, so the back key does nothing while paused and the player has to use one of the
    /// buttons.
    /// </summary>
    public override void OnBackPressed()
    {

    }
    void OnBtnQuitClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;
        if (_onQuit != null)
        {
            _onQuit();
        }
        UmengHandle.Instance.Event(UmengEvent.exercise_game_button, "退出");
    }
    void OnBtnContinueClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;
        if (_onContinue != null)
        {
            _onContinue();
        }
        UmengHandle.Instance.Event(UmengEvent.exercise_game_button, "继续");
    }
    void OnBtnRestartClick()
    {
        if (!_handelAble)
        {
            return;
        }
        // The restart event is reported before the checks, so it is sent even when the restart is
        // then abandoned.
        UmengHandle.Instance.Event(UmengEvent.exercise_game_button, "重玩");
        if (_info == null)
        {
            _info = ProxyGame.Instance.GetExerciseInfo(_id);
        }
        // A missing exercise or an unset game type returns with _handelAble still true, so the
        // buttons stay usable.
        if (_info == null)
        {
            return;
        }
        if (_type == EGAME_TYPE.None)
        {
            return;
        }
        _handelAble = false;

        // The payment check starts only after the loading screen has opened; OnCheckPayDone closes
        // that screen again.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) {
            ProxyPlayer.Instance.CheckSectionPayed(OnCheckPayDone);
        });
    }
    void OnCheckPayDone(EERRORCODE code, ELESSONBUYSTATE buyState, bool neesShowExpireWin)
    {
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        if (LoginManager.Instance.DealLoginException(code))
        {
            BackeToUIExerciseChoose();
            return;
        }
        // Free exercises ignore the purchase state: only BUYLESSONFAILD blocks the restart, and it
        // re-enables the buttons so the player can retry.
        if (_info.IsFree)
        {
            if (code == EERRORCODE.BUYLESSONFAILD)
            {//免费题目并且网络失败
                _handelAble = true;
                CmdNetStageWarring.ShowNoneNetWorkToast();
            }
            else
            {
                RestartGame(_info);
            }
            return;
        }
        switch (buyState)
        {
            case ELESSONBUYSTATE.Yes:
                RestartGame(_info);
                break;
            case ELESSONBUYSTATE.Expire:
                // An expired purchase opens the upgrade dialog with showType 2 and the expire
                // entry way when neesShowExpireWin is set, and otherwise the same dialog as the
                // not-bought case; both paths then leave the game.
                if (neesShowExpireWin)
                {//续费窗口
                    UIIntent intent0 = new UIIntent(EUITYPE.UpgradeDialog);
                    intent0.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Expire);
                    intent0.PutExtra("showType", 2);
                    UIManager.Instance.OpenUI(intent0);
                }
                else
                {
                    UIIntent intent1 = new UIIntent(EUITYPE.UpgradeDialog);
                    intent1.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
                    intent1.PutExtra("showType", 1);
                    UIManager.Instance.OpenUI(intent1);
                }
                BackeToUIExerciseChoose();
                break;
            case ELESSONBUYSTATE.No:
                {//升级课程窗口
                    UIIntent intent = new UIIntent(EUITYPE.UpgradeDialog);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
                    intent.PutExtra("showType", 1);
                    UIManager.Instance.OpenUI(intent);
                }
                BackeToUIExerciseChoose();
                break;
            // Any other state is treated like a network failure and re-enables the buttons.
            default:
                {
                    _handelAble = true;
                    CmdNetStageWarring.ShowNoneNetWorkToast();
                }
                break;
        }
    }
    void RestartGame(ExerciseInfo info)
    {
        UmengHandle.Instance.FailLevel("exercise-" + info.ID);
        GameIntent intent = new GameIntent();
        intent.Type = _type;
        intent.ID = info.ID;
        intent.Index = info.Data.Index;
        // The rookie guide is requested only when ProxyGame reports this type and exercise as
        // entered for the first time.
        intent.NeedRookieGuide = ProxyGame.Instance.IsFirstEnter(_type, info.ID);
        intent.HistoryScore = info.UserInfo.Score;
        intent.GameID = info.GameData.Id;

        GameController.Instance.Begin(intent);
        UIManager.Instance.CloseUI(EUITYPE.GamePause);
    }
    void BackeToUIExerciseChoose()
    {
        // The game is quit and the pause screen closed first; the loading screen then covers the
        // wait until ExerciseChoose opens and its callback closes it.
        GameController.Instance.Quit();
        UIManager.Instance.CloseUI(EUITYPE.GamePause);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
        UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, delegate (UIBase ui) {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        });

        UmengHandle.Instance.FailLevel("exercise-" + _info.ID);
    }

}
