/*
 * Runs the home menu. It wires the entrance buttons and broadcast events once in OnCreate and
 * removes them in OnDestroy. When shown, it refreshes the pay button, coupon badge, login panel
 * and server-driven buttons, and plays idle and periodic hint animations on the three main
 * entrances. Each click handler checks the inherited _handelAble flag and most of them clear it;
 * OnResume or a UI_HANDLE_ABLE broadcast naming this UI sets it again. First-time guides for the
 * teach and math world entrances are shown at most once each, and PlayerPrefs keys record that
 * they were shown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIMainMenu : UIBase
{
    [SerializeField]
    private UIButton _btnExercise;
    [SerializeField]
    private UIButton _btnTeach;
    [SerializeField]
    private UIButton _btnMathWorld;
    [SerializeField]
    private UIButton _btnParentCenter;
    [SerializeField]
    private UIButton _btnActivity;
    [SerializeField]
    private UIButton _btnQuestion;
    [SerializeField]
    private UIButton _btnBuy;
    [SerializeField]
    private UIButton _btnCartoon;
    [SerializeField]
    private UIButton _btnVideo;

    [SerializeField]
    private Transform _entrancePannel;
    [SerializeField]
    private Transform _guidePannel;
    [SerializeField]
    private Transform _guideHand;
    [SerializeField]
    private UIButton _btnGuide;

    [SerializeField]
    private SpineAnimation _spineTeach;
    [SerializeField]
    private SpineAnimation _spineExercise;
    [SerializeField]
    private SpineAnimation _spineMathWorld;

    [SerializeField]
    private Image _imgBtnPay;
    [SerializeField]
    private Sprite _imgResNotPay;
    [SerializeField]
    private Sprite _imgResPayed;
    [SerializeField]
    private GameObject _couponObj;
    [SerializeField]
    private UIButton _btnUserInfo;
    [SerializeField]
    private HeadDisplayer _headDisplayer;
    [SerializeField]
    private GameObject _noLoginObj;
    [SerializeField]
    private GameObject _loginedObj;
    [SerializeField]
    private EXPDisplayer _expDisplayer;
    [SerializeField]
    private Text _txtCoinCount;

    [SerializeField]
    private AudioClip _audioWelcome;
    [SerializeField]
    private AudioClip _audioExercise;
    [SerializeField]
    private AudioClip _audioTeach;
    [SerializeField]
    private AudioClip _audioMathWorld;

    [SerializeField]
    private UIButton _btnGm;

    /// <summary>
    /// Guards against registering the click and broadcast handlers twice if OnCreate runs more than
    /// once; OnDestroy only removes them while this is set.
    /// </summary>
    private bool _isAddListener = false;
    /// <summary>
    /// Handle of the running hint coroutine, kept so an entrance click can stop it; the coroutine
    /// resets it to null when it finishes.
    /// </summary>
    private Coroutine _entranceHintCor = null;

    /// <summary>
    /// PlayerPrefs keys whose presence alone marks a guide as already shown; the stored value is
    /// never read.
    /// </summary>
    private const string SAVE_KEY_TEACH_ENTRANCE_GUIDE = "TeachEntranceGuide";
    private const string SAVE_KEY_MATHWORLD_ENTRANCE_GUIDE = "MathWorldEntranceGuide";
    /// <summary>
    /// Id of the city checked in SetEntranceGuide, both for its unlock state and for its required
    /// level.
    /// </summary>
    private const string ID_FIRST_MATHCITY = "1";
    /// <summary>
    /// While true the back key is ignored; ShowEntranceGuide sets it and only HideEntranceGuide
    /// clears it.
    /// </summary>
    private bool _isShowingEntranceGuide = false;

    public override void OnCreate()
    {
        base.OnCreate();

        if (!_isAddListener)
        {
            _isAddListener = true;

            _btnExercise.SetClickCallback(OnBtnExerciseClick);
            _btnTeach.SetClickCallback(OnBtnTeachClick);
            _btnMathWorld.SetClickCallback(OnMathWorldClick);
            _btnParentCenter.SetClickCallback(OnBtnParentCenterClick);
            _btnActivity.SetClickCallback(OnBtnActivityClick);
            _btnUserInfo.SetClickCallback(OnBtnUserInfoClick);
            _btnQuestion.SetClickCallback(OnBtnQuestionClick);
            _btnBuy.SetClickCallback(OnBtnBuyClick);
            _btnCartoon.SetClickCallback(OnBtnCartoonClick);
            _btnVideo.SetClickCallback(OnBtnVideoClick);

            // Each broadcast handler must be removed in OnDestroy with the same delegate and the
            // same type arguments it was added with.
            BroadcastManager.AddListener<bool, EUITYPE>((ushort)BroadcastEvent.UI_HANDLE_ABLE, SetHandleAble);
            BroadcastManager.AddListener<bool>((ushort)BroadcastEvent.PLAYER_LOGIN_CALLBACK, LoginCallback);
            BroadcastManager.AddListener((ushort)BroadcastEvent.UI_USER_INFO_NEED_REFRESH, SetUserInfo);
            BroadcastManager.AddListener((ushort)BroadcastEvent.UI_COUPON_NEED_REFRESH, SetCoupon);
            BroadcastManager.AddListener((ushort)BroadcastEvent.CLIENT_RESUME_FROM_NET, PlayWelcomeSound);

            _btnGm.SetClickCallback(OnGMClick);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (_isAddListener)
        {
            _btnExercise.RemoveClickCallback(OnBtnExerciseClick);
            _btnTeach.RemoveClickCallback(OnBtnTeachClick);
            _btnMathWorld.RemoveClickCallback(OnMathWorldClick);
            _btnParentCenter.RemoveClickCallback(OnBtnParentCenterClick);
            _btnActivity.RemoveClickCallback(OnBtnActivityClick);
            _btnUserInfo.RemoveClickCallback(OnBtnUserInfoClick);
            _btnQuestion.RemoveClickCallback(OnBtnQuestionClick);
            _btnBuy.RemoveClickCallback(OnBtnBuyClick);
            _btnCartoon.RemoveClickCallback(OnBtnCartoonClick);
            _btnVideo.RemoveClickCallback(OnBtnVideoClick);

            BroadcastManager.RemoveListener<bool, EUITYPE>((ushort)BroadcastEvent.UI_HANDLE_ABLE, SetHandleAble);
            BroadcastManager.RemoveListener<bool>((ushort)BroadcastEvent.PLAYER_LOGIN_CALLBACK, LoginCallback);
            BroadcastManager.RemoveListener((ushort)BroadcastEvent.UI_USER_INFO_NEED_REFRESH, SetUserInfo);
            BroadcastManager.RemoveListener((ushort)BroadcastEvent.UI_COUPON_NEED_REFRESH, SetCoupon);
            BroadcastManager.RemoveListener((ushort)BroadcastEvent.CLIENT_RESUME_FROM_NET, PlayWelcomeSound);
            _btnGm.RemoveClickCallback(OnGMClick);

            _isAddListener = false;
        }

        // Each clip's audio data is unloaded when the menu is destroyed; the null checks skip
        // clips that are unassigned or already cleared.
        if (_audioWelcome != null)
        {
            _audioWelcome.UnloadAudioData();
            _audioWelcome = null;
        }

        if (_audioExercise != null)
        {
            _audioExercise.UnloadAudioData();
            _audioExercise = null;
        }

        if (_audioTeach != null)
        {
            _audioTeach.UnloadAudioData();
            _audioTeach = null;
        }

        if (_audioMathWorld != null)
        {
            _audioMathWorld.UnloadAudioData();
            _audioMathWorld = null;
        }
    }

    public override void OnVisible()
    {
        base.OnVisible();

        // The GM button is hidden only in release mode; in other modes it keeps its scene state.
        if (Client.Instance.mode == Client.ClientMode.Release)
        {
            _btnGm.gameObject.SetActive(false);
        }

        SetBtns();

        _spineTeach.Play("Idle", true);
        _spineExercise.Play("Idle", true);
        _spineMathWorld.Play("Idle", true);
        // The first hint attempt runs 5 s after the menu appears and then repeats every 7.2 s;
        // ShowEntranceHint skips an attempt while input is blocked.
        InvokeRepeating("ShowEntranceHint", 5f, 7.2f);

        if (ProxyPlayer.Instance.IsLogin)
        {
            // Coupons are requested only for logged-in players, and SetCoupon runs as the reply
            // callback to refresh the badge.
            ProxyCoupon.Instance.GetCouponFromServer(SetCoupon);
        }

        if (IS_FIRST_ENTER)
        {
            IS_FIRST_ENTER = false;
            UmengHandle.Instance.Event(UmengEvent.home);
        }

        SetEntranceGuide();
    }

    public override void OnResume()
    {
        // Re-enables input that a click handler cleared when it opened another UI.
        _handelAble = true;

        SetUserInfo();

        // The activation prompt opens only during the experience period, and only while the proxy
        // still reports that it needs showing.
        if (ProxyPlayer.Instance.CurrentUserInfo.GameInfo.IsInExperienceDate && ProxyPlayer.Instance.IsNeedShowExperienceActivete())
        {
            UIManager.Instance.OpenUI(EUITYPE.ExperienceActivate);
        }
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        // Back is ignored while another action holds the input lock or a first-time guide is on
        // screen.
        if (!_handelAble || _isShowingEntranceGuide)
        {
            return;
        }
        _handelAble = false;

        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", string.Format("确定退出{0}吗？", "猫小帅数学"));
        // The window's OK and close slots both run this, closing the window and unlocking input;
        // the cancel slot set below quits the application.
        Callback cancelCallback = () =>
        {
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
            _handelAble = true;
        };
        intent.PutExtra("btnOkName", "取消");
        intent.PutExtra("btnOkCallback", cancelCallback);
        intent.PutExtra("btnCloseCallback", cancelCallback);

        intent.PutExtra("btnCancelName", "确定");
        Callback okCallback = () =>
        {
            CommonUtil.FinishApplication();
        };
        intent.PutExtra("btnCancelCallback", okCallback);

        UIManager.Instance.OpenUI(intent);
    }

    private void SetHandleAble(bool bo, EUITYPE uiType)
    {
        // Only broadcasts naming this menu's UI type change the flag; all others are ignored.
        if (UIType == uiType)
        {
            _handelAble = bo;
        }
    }

    private void LoginCallback(bool isSuccess)
    {
        // A failed login leaves the profile panel as it was.
        if (isSuccess)
        {
            SetUserInfo();
        }
    }

    private void SetUserInfo()
    {
        // A lifetime VIP sees the paid sprite and never sees the coupon badge; otherwise the badge
        // shows when at least one coupon is usable.
        if (ProxyPlayer.Instance.IsForeverVIP)
        {
            _imgBtnPay.sprite = _imgResPayed;
            _couponObj.SetActive(false);
        }
        else
        {
            _imgBtnPay.sprite = _imgResNotPay;
            _couponObj.SetActive(ProxyCoupon.Instance.CanUseCouponCount > 0);
        }
        if (ProxyPlayer.Instance.IsLogin)
        {
            _noLoginObj.SetActive(false);
            _loginedObj.SetActive(true);
            UserAccountInfo info = ProxyPlayer.Instance.CurrentUserInfo;
            _headDisplayer.Init(info.UserIconId, info.GameInfo.HeadDress, true);
            int level = info.GameInfo.UserLevel;
            int curExp = info.GameInfo.EXP;
            // The bar's maximum is the experience for the next level, so a level 3 player is
            // measured against the requirement of level 4.
            int maxExp = XmlManager.Instance.UserLevelData.GetLevelExp(level + 1);
            _expDisplayer.SetData(level, curExp, maxExp);
            _txtCoinCount.text = info.GameInfo.CoinTotal.ToString();
        }
        else
        {
            _noLoginObj.SetActive(true);
            _loginedObj.SetActive(false);
        }
    }

    private void SetBtns()
    {
        // Once navigation data has loaded, server switches decide the activity, buy and cartoon
        // buttons; before that only buy is shown.
        if (ProxyNetData.Instance.NavigationInited)
        {
            NavigationInfo info = ProxyNetData.Instance.NavigationInfo;
            _btnActivity.gameObject.SetActive(info.IndexActivity.Switch);
            _btnBuy.gameObject.SetActive(info.IndexBuy.Switch);
            _btnCartoon.gameObject.SetActive(info.IndexCartoon.Switch);
        }
        else
        {
            _btnActivity.gameObject.SetActive(false);
            _btnCartoon.gameObject.SetActive(false);
            _btnBuy.gameObject.SetActive(true);
        }
    }

    private void SetCoupon()
    {
        // The null check guards calls that arrive through broadcasts or the server reply; the
        // condition matches the badge logic in SetUserInfo.
        if (_couponObj != null)
        {
            _couponObj.SetActive(!ProxyPlayer.Instance.IsForeverVIP && ProxyCoupon.Instance.CanUseCouponCount > 0);
        }
    }

    private void PlayWelcomeSound()
    {
        AudioManager.Instance.PlaySound(_audioWelcome);
    }

    private void OnBtnExerciseClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;

        if (_entranceHintCor != null)
        {
            StopCoroutine(_entranceHintCor);
        }

        AudioManager.Instance.PlaySound(_audioExercise);
        _spineExercise.Play("Click", false);
        // The screen switch starts after 1.7 s, while the click sound and animation play. The
        // loading screen opens first, then the exercise chooser loads behind it, and the menu and
        // loading screen close once the chooser is ready.
        Delay.DelayInvoke(this, delegate ()
        {
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase uiLoading)
            {
                UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, delegate (UIBase ui)
                {
                    UIManager.Instance.CloseUI(EUITYPE.MainMenu);
                    UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                });
            });
        }, 1.7f, true);

        UmengHandle.Instance.Event(UmengEvent.home_enter, "挑战练习");
    }

    private void OnBtnTeachClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;

        if (_entranceHintCor != null)
        {
            StopCoroutine(_entranceHintCor);
        }

        if (_isShowingEntranceGuide)
        {
            // Moves the hand back under the guide panel, hides that panel and returns this button
            // to the entrance panel.
            HideEntranceGuide(_btnTeach.transform);
        }

        AudioManager.Instance.PlaySound(_audioTeach);
        _spineTeach.Play("Click", false);
        // Waits 2.2 s instead of the exercise entrance's 1.7 s, then runs the same loading-screen
        // sequence to open the teach level chooser.
        Delay.DelayInvoke(this, delegate ()
        {
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase uiLoading)
            {
                UIManager.Instance.OpenUI(EUITYPE.TeachLevelChoose, delegate (UIBase ui)
                {
                    UIManager.Instance.CloseUI(EUITYPE.MainMenu);
                    UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                });
            });
        }, 2.2f, true);

        UmengHandle.Instance.Event(UmengEvent.home_enter, "核心课程");
    }

    private void OnMathWorldClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;

        if (_entranceHintCor != null)
        {
            StopCoroutine(_entranceHintCor);
        }
        if (_isShowingEntranceGuide)
        {
            HideEntranceGuide(_btnMathWorld.transform);
        }

        AudioManager.Instance.PlaySound(_audioMathWorld);
        _spineMathWorld.Play("Click", false);
        // Unlike the other two entrances, this one uses no loading screen: the city list opens
        // directly and the menu closes once the list has loaded.
        Delay.DelayInvoke(this, delegate ()
        {
            UIManager.Instance.OpenUI(EUITYPE.MathWorldCityList, delegate (UIBase ui)
            {
                UIManager.Instance.CloseUI(EUITYPE.MainMenu);
            });
        }, 2.2f, true);

        UmengHandle.Instance.Event(UmengEvent.home_enter, "数学世界");
    }

    private void OnBtnParentCenterClick()
    {
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;

        // The parent lock decides entry. The lock closes in either case, and only a passed check
        // opens settings and closes the menu.
        UIManager.Instance.OpenUI(EUITYPE.ParentLock, delegate (UIBase ui)
        {
            (ui as UIParentLock).InitData(delegate (bool canEnter, bool chooseError)
            {
                UIManager.Instance.CloseUI(EUITYPE.ParentLock);
                if (canEnter)
                {
                    UIManager.Instance.OpenUI(EUITYPE.Setting, delegate (UIBase a)
                    {
                        UIManager.Instance.CloseUI(EUITYPE.MainMenu);
                    });
                }
            });
        });

        UmengHandle.Instance.Event(UmengEvent.home_enter, "家长中心");
    }

    private void OnBtnActivityClick()
    {
        if (!_handelAble)
        {
            return;
        }
        // Without a network a toast is shown and input stays unlocked, because the flag is cleared
        // only after this check.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        _handelAble = false;
        UIManager.Instance.OpenUI(EUITYPE.TipActivity);

        UmengHandle.Instance.Event(UmengEvent.home_enter, "活动");
    }

    private void OnBtnBuyClick()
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
        // The buy page opens over the menu; unlike the entrance buttons, this handler does not
        // close the menu.
        _handelAble = false;
        UIIntent uiIntent = new UIIntent(EUITYPE.BuyPage);
        uiIntent.PutExtra("needLock", true);
        uiIntent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyMainMenu);
        UIManager.Instance.OpenUI(uiIntent);

        UmengHandle.Instance.Event(UmengEvent.home_enter, "购买");
    }

    private void OnBtnUserInfoClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.home_enter, "任务板");

        _handelAble = false;

        UIIntent intent = new UIIntent(EUITYPE.Task);
        intent.PutExtra("EnterType", EUITYPE.MainMenu);
        // The menu closes itself only after the task page has finished loading.
        intent.LoadDoneCallback = delegate (UIBase ui)
        {
            UIManager.Instance.CloseUI(this);
        };
        UIManager.Instance.OpenUI(intent);
    }

    private void OnBtnQuestionClick()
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

        // Opens a web view through the device bridge and leaves input unlocked, as the cartoon and
        // video buttons also do.
        UmengHandle.Instance.Event(UmengEvent.home_enter, "问号");
        // Appends a fixed query and fragment to the base question URL.
        DeviceEventHandle.Instance.CallFunction("ShowWebView", ProxyNetData.Instance.GetQuestionUrl() + "tab=0#/", "");
    }

    private void OnBtnCartoonClick()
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

        UmengHandle.Instance.Event(UmengEvent.home_enter, "动画城");
        // The URL and title come from the same server navigation data that SetBtns uses to show
        // this button.
        string url = ProxyNetData.Instance.NavigationInfo.IndexCartoon.Url;
        string title = ProxyNetData.Instance.NavigationInfo.IndexCartoon.Title;
        DeviceEventHandle.Instance.CallFunction("ShowWebView", url, title);
    }

    private void OnBtnVideoClick()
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

        UmengHandle.Instance.Event(UmengEvent.video_button, "首页");
        UIManager.Instance.OpenUI(EUITYPE.H5VideoPage);
    }

    private void OnGMClick()
    {
        if (_handelAble)
        {
            _handelAble = false;
            UIManager.Instance.OpenUI(EUITYPE.GM);
        }
    }

    private void ShowEntranceHint()
    {
        // No hint starts while input is locked, for example during the delay after an entrance
        // click.
        if (_handelAble)
        {
            _entranceHintCor = StartCoroutine(IE_ShowEntranceHint());
        }
    }

    private IEnumerator IE_ShowEntranceHint()
    {
        // Range with int arguments excludes the maximum, so index is 0, 1 or 2, picking one of the
        // three entrances each time.
        int index = UnityEngine.Random.Range(0, 3);
        SpineAnimation spine;
        if (index == 0)
        {
            spine = _spineTeach;
        }
        else if (index == 1)
        {
            spine = _spineExercise;
        }
        else
        {
            spine = _spineMathWorld;
        }

        spine.Play("Hint", false);
        // Waits 2.13 s for the hint animation, then returns to the looping idle animation.
        yield return new WaitForSeconds(2.13f);
        spine.Play("Idle", true);

        _entranceHintCor = null;
    }

    private void SetEntranceGuide()
    {
        // On the very first visit the teach guide is shown and recorded; the math world guide is
        // considered only on later visits.
        if (!PlayerPrefs.HasKey(SAVE_KEY_TEACH_ENTRANCE_GUIDE))
        {
            ShowEntranceGuide(_btnTeach.transform, false);
            PlayerPrefs.SetInt(SAVE_KEY_TEACH_ENTRANCE_GUIDE, 1);
        }
        else
        {
            if (!PlayerPrefs.HasKey(SAVE_KEY_MATHWORLD_ENTRANCE_GUIDE))
            {
                // If the first city is already unlocked, the guide is recorded as shown without
                // being displayed.
                if (ProxyMathWorld.Instance.IsCityHaveUnlock(ID_FIRST_MATHCITY))
                {
                    PlayerPrefs.SetInt(SAVE_KEY_MATHWORLD_ENTRANCE_GUIDE, 1);
                    return;
                }

                MathWorldCityData firstCityData = XmlManager.Instance.MathWorldCityData.GetDataById(ID_FIRST_MATHCITY);
                // Otherwise the guide shows once the player's level reaches the city's unlock
                // level, for example level 5 against an unlock level of 5. Below that nothing is
                // saved, so the check repeats on the next visit.
                if (firstCityData != null && ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel >= firstCityData.UnlockLevel)
                {
                    ShowEntranceGuide(_btnMathWorld.transform, true);
                    PlayerPrefs.SetInt(SAVE_KEY_MATHWORLD_ENTRANCE_GUIDE, 1);
                }
            }
        }
    }

    private void ShowEntranceGuide(Transform entrance, bool isMathWorld)
    {
        _isShowingEntranceGuide = true;
        // The button moves under the guide panel, and the hand becomes the button's child at its
        // origin, so the hand follows the button.
        entrance.SetParent(_guidePannel);
        _guideHand.SetParent(entrance);
        _guideHand.localPosition = Vector3.zero;
        _guidePannel.gameObject.SetActive(true);
    }

    private void HideEntranceGuide(Transform entrance)
    {
        // Reverses ShowEntranceGuide: the hand goes back to the guide panel before the panel is
        // hidden, and the button goes back to the entrance panel.
        _guideHand.SetParent(_guidePannel);
        entrance.SetParent(_entrancePannel);
        _guidePannel.gameObject.SetActive(false);
        _isShowingEntranceGuide = false;
    }

    /// <summary>
    /// Static, so it survives the menu being recreated and resets only when the app restarts; the
    /// home event is therefore recorded once per run.
    /// </summary>
    private static bool IS_FIRST_ENTER = true;
}
