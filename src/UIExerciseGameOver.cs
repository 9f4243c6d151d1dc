/*
 * Shows the result screen after an exercise game, with separate win and lose panels filled from
 * extras passed in the opening UIIntent. A win runs a coroutine that plays the win animation and
 * then flies the earned coins into the coin display; a loss plays its sound and animation at once.
 * Restart looks up the exercise by the stored ID and, after a network check, repeats the payment
 * check done on the selection screen. Then it either restarts the game in place or quits back to
 * the selection screen with an upgrade dialog on top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIExerciseGameOver : UIBase
{
    [SerializeField]
    private UIButton _btnBack;

    [SerializeField]
    private CoinDisplayer _coinDisplayer;

    [SerializeField]
    private Animator _winAnima;

    [SerializeField]
    private Text _txtWinScore;

    [SerializeField]
    private Text _txtWinHistoryScore;

    [SerializeField]
    private Text _txtAddCoinCnt;

    [SerializeField]
    private UIButton _btnWinRestart;

    [SerializeField]
    private Transform _coin;

    [SerializeField]
    private Animator _loseAnima;

    [SerializeField]
    private Text _txtLoseScore;

    [SerializeField]
    private Text _txtLoseHistoryScore;

    [SerializeField]
    private UIButton _btnLoseRestart;

    [SerializeField]
    private AudioClip _audioGameWin;

    [SerializeField]
    private AudioClip _audioGameLose;

    /// <summary>
    /// Exercise ID taken from the intent; used to find the ExerciseInfo only when a restart is
    /// requested.
    /// </summary>
    private string _id;

    /// <summary>
    /// Cached lookup of _id, cleared whenever a new id arrives so a stale exercise is never
    /// restarted.
    /// </summary>
    private ExerciseInfo _info;

    private int _addCoinCnt;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnBack.SetClickCallback(OnBtnBackClick);
        _btnWinRestart.SetClickCallback(OnBtnRestartClick);
        _btnLoseRestart.SetClickCallback(OnBtnRestartClick);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnBack.RemoveClickCallback(OnBtnBackClick);
        _btnWinRestart.RemoveClickCallback(OnBtnRestartClick);
        _btnLoseRestart.RemoveClickCallback(OnBtnRestartClick);
        if (_audioGameWin != null)
        {
            _audioGameWin.UnloadAudioData();
            _audioGameWin = null;
        }
        if (_audioGameLose != null)
        {
            _audioGameLose.UnloadAudioData();
            _audioGameLose = null;
        }
    }

    public override void OnVisible()
    {
        base.OnVisible();
    }

    /// <summary>
    /// Every extra is optional: missing scores and coin counts default to 0 and a missing isWin
    /// counts as a loss. _addCoinCnt is the exception and keeps its previous value when absent.
    /// </summary>
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        if (intent.ExistExtra("id"))
        {
            _id = (string)intent.GetExtra("id");
            _info = null;
        }
        if (intent.ExistExtra("addCoinCnt"))
        {
            _addCoinCnt = (int)intent.GetExtra("addCoinCnt");
        }
        int historyScore = 0;
        if (intent.ExistExtra("historyScore"))
        {
            historyScore = (int)intent.GetExtra("historyScore");
        }
        int currentScore = 0;
        if (intent.ExistExtra("currentScore"))
        {
            currentScore = (int)intent.GetExtra("currentScore");
        }
        int showCoinCnt = 0;
        if(intent.ExistExtra("showCoinCnt"))
        {
            showCoinCnt = (int)intent.GetExtra("showCoinCnt");
        }
        // The display starts from the count given by the caller rather than the player's live
        // total, so the later coin animation can add the reward on top.
        _coinDisplayer.Init(showCoinCnt, false);
        bool isWin = false;
        if (intent.ExistExtra("isWin"))
        {
            isWin = (bool)intent.GetExtra("isWin");
        }
        if (isWin)
        {
            _loseAnima.gameObject.SetActive(false);
            _winAnima.gameObject.SetActive(true);
            _txtWinScore.text = currentScore.ToString();
            _txtWinHistoryScore.text = historyScore.ToString();
            _txtAddCoinCnt.text = _addCoinCnt.ToString();
            StartCoroutine(IE_WinAnima());
        }
        else
        {
            AudioManager.Instance.PlaySound(_audioGameLose, false, 1, null);
            _winAnima.gameObject.SetActive(false);
            _loseAnima.gameObject.SetActive(true);
            // The "Access" bool starts the panel's animator; the win panel sets the same parameter
            // inside the coroutine.
            _loseAnima.SetBool("Access", true);
            _txtLoseScore.text = currentScore.ToString();
            _txtLoseHistoryScore.text = historyScore.ToString();
        }
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        OnBtnBackClick();
    }

    /// <summary>
    /// Plays the win sound and animation, waits 1.5 s, hides the reward number, and starts the coin
    /// flight, which returns its duration. The coin is hidden 0.5 s before that animation ends; a 2
    /// s flight hides it after 1.5 s.
    /// </summary>
    private IEnumerator IE_WinAnima()
    {
        AudioManager.Instance.PlaySound(_audioGameWin, false, 1, null);
        _winAnima.SetBool("Access", true);
        yield return new WaitForSeconds(1.5f);
        _txtAddCoinCnt.gameObject.SetActive(false);
        float duration = _coinDisplayer.ShowCoinGetAnima(_coin.position, _addCoinCnt);
        yield return new WaitForSeconds(duration - 0.5f);
        _coin.gameObject.SetActive(false);
    }

    //点击退出按钮
    private void OnBtnBackClick()
    {
        BackeToUIExerciseChoose();
    }

    //点击再次挑战按钮按钮
    private void OnBtnRestartClick()
    {
        if(_info == null)
        {
            // Looked up lazily and only once per id; if the exercise no longer exists the restart
            // click does nothing.
            _info = ProxyGame.Instance.GetExerciseInfo(_id);
        }
        if (_info == null)
            return;
        if (!CmdNetStageWarring.CheckNetStage())       //没网时候提示
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // The payment result is handled in OnCheckPayDone after the loading screen has opened.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui =>
        {
            ProxyPlayer.Instance.CheckSectionPayed(OnCheckPayDone);
        });
    }

    // 检查会话类课程是否购买回调
    private void OnCheckPayDone(EERRORCODE code, ELESSONBUYSTATE buyState, bool neesShowExpireWin)
    {
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        // A login problem leaves the game entirely and returns to the selection screen.
        if (LoginManager.Instance.DealLoginException(code))     //处理登录的异常状态
        {
            BackeToUIExerciseChoose();
            return;
        }
        // Free exercises restart regardless of buy state or code.
        if (_info.IsFree)   //免费课程可以继续游戏
        {
            RestartGame(_info);
            return;
        }
        switch (buyState)
        {
            case ELESSONBUYSTATE.Yes:       //还可继续进行游戏
                RestartGame(_info);
                break;
            case ELESSONBUYSTATE.Expire:        //课程过期状态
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
                // After showing the dialog the game is quit and the selection screen reopened, so
                // the dialog appears over it.
                BackeToUIExerciseChoose();
                break;
            case ELESSONBUYSTATE.No:        //未购课程状态    
                {
                    var data = new UIIntent(EUITYPE.UpgradeDialog);
                    data.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
                    data.PutExtra("showType", (int)UpgradeType.ExercisePayBenefit);
                    UIManager.Instance.OpenUI(data);
                }
                BackeToUIExerciseChoose();
                break;
            default:
                // On other states the result screen stays open so the user can try again.
                CmdNetStageWarring.ShowNoneNetWorkToast();
                break;
        }
    }

    //重新开始游戏
    private void RestartGame(ExerciseInfo info)
    {
        var intent = new GameIntent();
        intent.Type = EGAME_TYPE.Exercise;
        intent.ID = info.ID;
        intent.Index = info.Data.Index;
        intent.NeedRookieGuide = ProxyGame.Instance.IsFirstEnter(EGAME_TYPE.Exercise, info.ID);
        intent.HistoryScore = info.UserInfo.Score;
        intent.GameID = info.GameData.Id;
        GameController.Instance.Begin(intent);
        // The new game is started before this screen closes.
        UIManager.Instance.CloseUI(EUITYPE.ExerciseGameOver);
    }

    //返回到练习挑战选项界面
    private void BackeToUIExerciseChoose()
    {
        // Quits the running game, closes this screen, and covers the switch with a loading screen
        // that is removed once the selection screen has opened.
        GameController.Instance.Quit();
        UIManager.Instance.CloseUI(EUITYPE.ExerciseGameOver);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
        UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, ui =>
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        });
    }
}
