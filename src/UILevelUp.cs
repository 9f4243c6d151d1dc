/*
 * Shows the level-up popup, then offers either closing or jumping to the level-reward screen. The
 * intent must carry "level"; without it the popup closes at once and invokes the optional close
 * callback. Refresh draws the grade icon and text and locks input for one second. On the first
 * visit per device it shows a guide, and the close button appears two seconds after that. Claiming
 * checks network and login, fetches reward info from the server, and on success opens the reward
 * screen as if entered from TeachLevelChoose.
 */
using UnityFramework;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UILevelUp : UIBase
{
    private const string SAVE_KEY_FIRST_ENTER_UILEVELUP = "FirsterEnterUILevelUp";
    [SerializeField]private GameObject _guideObj;
    [SerializeField]private UIButton _btnGetAward;
    [SerializeField]private UIButton _btnColse;
    [SerializeField]private UIButton _btnGuide;
    [SerializeField]private Text _txtLevel;
    [SerializeField]private Image _gradeIcon;
    [SerializeField]private ResProvider _gradeImgRes;
    [SerializeField]private AudioClip _audioLevelUp;

    /// <summary>
    /// Invoked whenever the popup closes itself, except on the path that opens the reward screen.
    /// </summary>
    private Callback _closeCallback;
    
    public override void OnCreate()
    {
        base.OnCreate();
        _btnGetAward.SetClickCallback(OnBtnGetAwardClick);
        _btnColse.SetClickCallback(OnBtnColseClick);
        _btnGuide.SetClickCallback(OnBtnGuideClick);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnGetAward.RemoveClickCallback(OnBtnGetAwardClick);
        _btnColse.RemoveClickCallback(OnBtnColseClick);
        _btnGuide.RemoveClickCallback(OnBtnGuideClick);

        if(_audioLevelUp != null)
        {
            // Frees the clip's loaded audio data when the popup is destroyed.
            _audioLevelUp.UnloadAudioData();
            _audioLevelUp = null;
        }
    }
    public override void OnVisible()
    {
        base.OnVisible();
        AudioManager.Instance.PlaySound(_audioLevelUp);
    }
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);

        if (intent.ExistExtra("closeCallback"))
        {
            _closeCallback = (Callback)intent.GetExtra("closeCallback");
        }

        if(intent.ExistExtra("level"))
        {
            int level = (int)intent.GetExtra("level");
            StartCoroutine(Refresh(level));
        }
        else
        {
            _closeCallback?.Invoke();
            UIManager.Instance.CloseUI(EUITYPE.LevelUp);
        }
        
    }

    private IEnumerator Refresh(int level)
    {
        _handelAble = false;
        // The sprite name is built from the level number, so level 3 loads "UI_Grade_3".
        _gradeIcon.sprite = _gradeImgRes.GetSprite("UI_Grade_" + level);
        _gradeIcon.gameObject.SetActive(true);
        _txtLevel.text = "Lv:" + level;
        yield return new WaitForSeconds(1.0f);
        _handelAble = true;

        if (!PlayerPrefs.HasKey(SAVE_KEY_FIRST_ENTER_UILEVELUP))
        {
            // Written before the guide is shown, so the guide appears only on the first level-up
            // on this device.
            PlayerPrefs.SetInt(SAVE_KEY_FIRST_ENTER_UILEVELUP, 1);
            _guideObj.SetActive(true);
        }
        yield return new WaitForSeconds(2.0f);
        // The close button appears three seconds after Refresh starts; until then the player can
        // only claim.
        _btnColse.gameObject.SetActive(true);
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    /// <summary>
    /// Left empty, so the back key cannot dismiss the popup.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    private void OnBtnGetAwardClick()
    {
        if (!_handelAble)
        {
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;
        _guideObj.SetActive(false);
        // A logged-out player gets the popup closed first, then the login exception handling.
        if (!ProxyPlayer.Instance.IsLogin)
        {
            _closeCallback?.Invoke();
            UIManager.Instance.CloseUI(EUITYPE.LevelUp);
            LoginManager.Instance.DealLoginException(EERRORCODE.NoLogin);
            return;
        }
        BroadcastManager.AddListener<NetResultData>(CmdConfig.C2SGETLEVELREWARDINFO, OnGetLevelRewardInfoDone);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (UIBase ui) =>
        {
            ProxyTask.Instance.OnGetLevelRewardInfoFormServer();
        });
 
        // A local function, so the same delegate instance is removed as was added.
        void OnGetLevelRewardInfoDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            BroadcastManager.RemoveListener<NetResultData>(CmdConfig.C2SGETLEVELREWARDINFO, OnGetLevelRewardInfoDone);

            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                var intent = new UIIntent(EUITYPE.LevelReward);
                intent.PutExtra("EnterType", EUITYPE.TeachLevelChoose);
                intent.LoadDoneCallback = (UIBase ui) =>
                {
                    // Any running game is quit only after the reward screen has loaded, and then
                    // this popup closes.
                    if (GameController.Instance.IsGameStarted)
                    {
                        GameController.Instance.Quit();
                    }
                    UIManager.Instance.CloseUI(EUITYPE.LevelUp);
                };
                UIManager.Instance.OpenUI(intent);
                UmengHandle.Instance.Event(UmengEvent.prize_enter, "升级页面");
            }
            else if(LoginManager.Instance.DealLoginException(result.ErrorCode))
            {
                _closeCallback?.Invoke();
                UIManager.Instance.CloseUI(EUITYPE.LevelUp);
            }
            else
            {
                CommonUtil.ShowToast(result.Msg);
            }

            _handelAble = true;
        }
    }

    private void OnBtnColseClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;
        _closeCallback?.Invoke();
        UIManager.Instance.CloseUI(EUITYPE.LevelUp);
    }

    private void OnBtnGuideClick()
    {
        // The guide button behaves exactly like the claim button.
        OnBtnGetAwardClick();
    }

}
