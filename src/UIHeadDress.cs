/*
 * Lets the user preview and save an avatar and a head dress across several tabbed pages. OnCreate
 * wires buttons and broadcasts, scales the layout, shows coins and initialises every page.
 * GetIntentHandle then opens the store page, or on the first visit runs a guided tour across the
 * default-avatar and store pages. _handelAble acts as a lock shared by tab switching, previews, OK
 * and return: OK clears it until the page reports back, and navigation clears it while another
 * screen loads. A LoginDone broadcast refetches head dress data, rebuilds the pages and reopens
 * the page that was active.
 */
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// 头像装扮
/// </summary>
public class UIHeadDress : UIBase
{
    [SerializeField]
    private HeadDisplayer _headDisplayer;

    [SerializeField]
    private CoinDisplayer _coinDisplayer;

    [SerializeField]
    private AudioClip _welcomeClip;

    [SerializeField]
    private UIButton _returnBtn;

    [SerializeField]
    private UIButton _okBtn;

    [SerializeField]
    private HeadDressPageInfo[] _pageInfoArray;
    private HeadDressPageInfo _currentTagContent;

    [SerializeField]
    private RectTransform _contentPanel;

    [SerializeField]
    private Transform _buyFrame;

    private const string _guideKey = "HeadDressGuide";

    [SerializeField]
    private GameObject _guidePanel;
    [SerializeField]
    private UIButton _guideBtn;

    /// <summary>
    /// Holds the screen that opened this one, which the return button goes back to. It stays Task
    /// when the intent carries no EnterType.
    /// </summary>
    private EUITYPE _enterType = EUITYPE.Task;
        #region BGFrame

    public override void OnCreate()
    {
        base.OnCreate();

        AddListener();

        AdapterUI();

        InitCoin();

        InitPageInfo(true);
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);

        if (intent.ExistExtra("EnterType"))
        {
            _enterType = (EUITYPE)intent.GetExtra("EnterType");
        }

        AudioManager.Instance.PlaySound(_welcomeClip);

        // A stored 1 means the guide has already started once, so it is skipped. Any other value,
        // including the default 0 for a missing key, starts the guide.
        if (PlayerPrefs.GetInt(_guideKey) == 1)
        {
            _guidePanel.gameObject.SetActive(false);
            OnDressTagClick(GetPageInfo(HeadDressPageType.HeadDressStore));
        }
        else
        {
            ShowGuide();
        }
    }

    public override void OnResume()
    {
        _handelAble = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        RemoveListener();

        if (_welcomeClip != null)
        {
            _welcomeClip.UnloadAudioData();
            _welcomeClip = null;
        }
    }

    public override void OnBackPressed()
    {
        // Back is ignored while the guide panel is up. Otherwise the current page may consume it
        // first, for example by closing its popup, before the screen returns.
        if (_guidePanel.activeSelf)
            return;

        if (_currentTagContent == null || !_currentTagContent.View.BackPressedEvent())
        {
            OnReturnClick();
        }
    }

    void AddListener()
    {
        _returnBtn.SetClickCallback(OnReturnClick);
        _okBtn.SetClickCallback(OnOkClick);

        BroadcastManager.AddListener<bool>((ushort)EBroadcastEvents.LoginDone, OnLoginDone);

        foreach (var item in _pageInfoArray)
        {
            item.Btn.SetClickCallback(() => { OnDressTagClick(item); });

            // Each View must be the component type that matches its PageType, or the cast throws
            // InvalidCastException. This switch also routes page clicks to PreviewHead or
            // PreviewHeadDress.
            switch (item.PageType)
            {
                case HeadDressPageType.DefaultHead:
                    ((DefaultHeadView)item.View).SetHeadClick(PreviewHead);
                    break;
                case HeadDressPageType.MyHeadDress:
                    ((MyHeadDressView)item.View).SetHeadDressClick(PreviewHeadDress);
                    break;
                case HeadDressPageType.HeadDressStore:
                    HeadDressStoreView headDressStoreView = (HeadDressStoreView)item.View;
                    headDressStoreView.SetHeadDressClick(PreviewHeadDress);
                    headDressStoreView.SetToTeachLevelChooseClick(ToTeachLevelChoose);
                    break;
            }
        }
    }

    void RemoveListener()
    {
        _returnBtn.RemoveClickCallback(OnReturnClick);
        _okBtn.RemoveClickCallback(OnOkClick);

        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastEvents.LoginDone, OnLoginDone);

        foreach (var item in _pageInfoArray)
        {
            // All callbacks are removed because the per-page lambdas added in AddListener have no
            // stored reference to remove them by.
            item.Btn.RemoveAllClickCallback();
        }
    }

    private void AdapterUI()
    {
        // Below a root height of 720, the content and buy frame are scaled down, and page heights
        // are divided by the same rate so they still fill the screen. For example, a root height
        // of 600 gives a rate of about 0.833, and with the content anchored 100 down, pageHeight
        // is (600 − 100) / 0.833 = 600 local units, rendered as 500. At a height of 800 the rate
        // stays 1 and pageHeight is 700.
        float adaptRate = 1;
        if (UIRoot.UIRootSize.y < 720f)
        {
            adaptRate = UIRoot.UIRootSize.y / 720f;
            _contentPanel.transform.localScale *= adaptRate;
            _buyFrame.transform.localScale *= adaptRate;
        }

        float pageHeight = (UIRoot.UIRootSize.y - Mathf.Abs(_contentPanel.anchoredPosition.y)) / adaptRate;

        _contentPanel.sizeDelta = new Vector2(_contentPanel.sizeDelta.x, pageHeight);
        foreach (var item in _pageInfoArray)
        {
            // Each page's height is the content height minus the page's own vertical offset inside
            // the content panel.
            RectTransform tranAuto = item.View.GetComponent<RectTransform>();

            tranAuto.sizeDelta = new Vector2(tranAuto.sizeDelta.x, pageHeight - Mathf.Abs(tranAuto.anchoredPosition.y));
        }
    }

    /// <summary>
    /// 初始化所有页面信息
    /// </summary>
    private void InitPageInfo(bool isDataRequestSuccsee = true)
    {
        foreach (var item in _pageInfoArray)
        {
            item.SelectState(false);
            item.View.Init(isDataRequestSuccsee);
        }

        // Clearing this keeps the next OnDressTagClick from being skipped as a click on the
        // current page.
        _currentTagContent = null;
    }
    #endregion

    /// <summary>
    /// 初始化金币信息
    /// </summary>
    void InitCoin()
    {
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal,true);
    }

    void ShowGuide()
    {
        _guidePanel.gameObject.SetActive(true);

        // The key is written before the guide runs, so a guide that is interrupted is not shown
        // again.
        PlayerPrefs.SetInt(_guideKey, 1);
        PlayerPrefs.Save();

        StartCoroutine(ShowGuideProcedure());
    }

    IEnumerator<WaitForSeconds> ShowGuideProcedure()
    {
        OnDressTagClick(GetPageInfo(HeadDressPageType.DefaultHead));

        // ShowGuide reads the first cell's position, so it runs half a second after the default
        // avatar page is opened.
        yield return new WaitForSeconds(0.5f);

        // True means the default page guide ended with a successful save, and the guide button
        // moves onto the store tab. False, from an empty list or a failed save, ends the guide.
        _currentTagContent.View.ShowGuide(_guideBtn, _okBtn.transform.position, (result) =>
        {
            if (result)
            {
                _guideBtn.SetClickCallback(OnGuideStoreClick);
                _guideBtn.transform.position = (GetPageInfo(HeadDressPageType.HeadDressStore).Btn.transform.position);
            }
            else
                _guidePanel.gameObject.SetActive(false);
        });
    }

    void OnGuideStoreClick()
    {
        OnDressTagClick(GetPageInfo(HeadDressPageType.HeadDressStore));
        _guideBtn.RemoveClickCallback(OnGuideStoreClick);

        //切换兑换装扮到做任务兑换装扮的引导--一期修改--
        _currentTagContent.View.ShowGuide(_guideBtn, _okBtn.transform.position, (result1) =>
        {
            // The store guide's result is ignored, and the panel closes once its single click has
            // selected the first entry.
            _guidePanel.gameObject.SetActive(false);
        });
    }

    HeadDressPageInfo GetPageInfo(HeadDressPageType type)
    {
        for (int i = 0; i < _pageInfoArray.Length; i++)
        {
            if (_pageInfoArray[i].PageType == type)
                return _pageInfoArray[i];
        }

        // Logs an error and returns null when no page in the array has this type.
        XMDebug.LogError(type.ToString(), "类型页面找不到");
        return null;
    }

    #region Action
    void OnDressTagClick(HeadDressPageInfo tagList)
    {
        // Clicks are ignored while input is locked or when the page is already current.
        if (!_handelAble || _currentTagContent == tagList)
            return;

        if (_currentTagContent != null)
        {
            _currentTagContent.SelectState(false);
        }

        _currentTagContent = tagList;
        _currentTagContent.View.UpdateView();

        _currentTagContent.SelectState(true);

        UserAccountInfo user = ProxyPlayer.Instance.CurrentUserInfo;
        // Switching tabs resets the preview to the saved avatar and dress, dropping any unsaved
        // preview from the previous page.
        SetHeadShow(user.UserIconId, user.GameInfo.HeadDress);

        if (tagList.PageType == HeadDressPageType.HeadDressStore)
        {
            UmengHandle.Instance.Event(UmengEvent.head_page, "兑换装扮");
        }
        else if (tagList.PageType == HeadDressPageType.MyHeadDress)
        {
            UmengHandle.Instance.Event(UmengEvent.head_page, "已有装扮");
        }
        else if (tagList.PageType == HeadDressPageType.DefaultHead)
        {
            UmengHandle.Instance.Event(UmengEvent.head_page, "头像");
        }
    }

    void OnReturnClick()
    {
        if (!_handelAble)
            return;

        // Input stays locked because both branches end with this screen closed. When another
        // screen is opened, the close waits until it has loaded.
        _handelAble = false;

        if (_enterType == EUITYPE.Setting)
        {
            UIManager.Instance.CloseUI(this);
        }
        else
        {
            UIIntent uiIntent = new UIIntent(_enterType);
            uiIntent.LoadDoneCallback = (ui) =>
            {
                UIManager.Instance.CloseUI(this);
            };
            UIManager.Instance.OpenUI(uiIntent);
        }

        UmengHandle.Instance.Event(UmengEvent.head_return);
    }

    void OnOkClick()
    {
        if (!_handelAble)
            return;

        UmengHandle.Instance.Event(UmengEvent.head_button, "0");

        if (_currentTagContent != null)
        {
            _handelAble = false;
            // Input stays locked until the page invokes this callback, whatever the result.
            _currentTagContent.View.OnOkBtnClick((result) =>
            {
                _handelAble = true;
            });
        }
    }

    /// <summary>
    /// 返回登陆完成
    /// </summary>
    /// <param name="result"></param>
    void OnLoginDone(bool result)
    {

        // The store page is the one reopened when no page was active.
        HeadDressPageType pageType = HeadDressPageType.HeadDressStore;
        if (_currentTagContent != null)
        {
            _currentTagContent.View.OnLoginDone(result);
            pageType = _currentTagContent.PageType;
        }

        // Only a successful login refetches data. The listener is added before the loading UI
        // opens, and the request goes out from the loading callback.
        if (result)
        {
            Callback<NetResultData> onGetHeadDress = null;
            onGetHeadDress = (netResultData) =>
            {
                //解决loadingShow与close不匹配问题
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

                BroadcastManager.RemoveListener<NetResultData>((ushort)EBroadcastEvents.GetHeadDress, onGetHeadDress);

                if (netResultData.ErrorCode == EERRORCODE.RequestSuccess)
                {
                    InitPageInfo();
                }
                else
                {
                    if (!LoginManager.Instance.DealLoginException(netResultData.ErrorCode))
                    {
                        CommonUtil.ShowToast("网络不太好哦");
                    }
                    // After a failure, the pages are rebuilt with isDataRequestSuccsee false, so
                    // the store page lists nothing.
                    ProxyTask.Instance.HeadDressInfo.NetworkErrorHandle();
                    InitPageInfo(false);
                }
                // The lock is released before reopening the page because OnDressTagClick ignores
                // clicks while locked. InitPageInfo has already cleared the current page, so the
                // same page can reopen.
                _handelAble = true;
                OnDressTagClick(GetPageInfo(pageType));
            };
            BroadcastManager.AddListener<NetResultData>((ushort)EBroadcastEvents.GetHeadDress, onGetHeadDress);

            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
            {
                ProxyTask.Instance.OnGetHeadDressFormServer();
            });
        }
    }

    void SetHeadShow(string headId, string headDressId)
    {
        _headDisplayer.Init(headId, headDressId, true, true);
    }

    /// <summary>
    /// Refused while locked, so a page's selection cannot move during a request. Otherwise it
    /// previews the id with the saved dress and lets the page mark it as selected.
    /// </summary>
    void PreviewHead(string id, Callback<string> callback)
    {
        if (_handelAble == false)
            return;
        SetHeadShow(id, ProxyPlayer.Instance.CurrentUserInfo.GameInfo.HeadDress);

        if (callback != null)
        {
            callback(id);
        }
    }

    void PreviewHeadDress(string id, Callback<string> callback)
    {
        if (_handelAble == false)
            return;
        SetHeadShow(ProxyPlayer.Instance.CurrentUserInfo.UserIconId, id);
        if (callback != null)
        {
            callback(id);
        }
    }

    void ToTeachLevelChoose()
    {
        // Input is locked while the next screen loads. After it loads this screen closes, and the
        // Setting screen closes too when it was the entry point.
        _handelAble = false;

        UIIntent uiIntent = new UIIntent(EUITYPE.TeachLevelChoose);
        uiIntent.LoadDoneCallback = (ui) =>
        {
            if (_enterType == EUITYPE.Setting)
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting);
            }
            UIManager.Instance.CloseUI(this);
        };
        UIManager.Instance.OpenUI(uiIntent);
    }
    #endregion
}

/// <summary>
/// Describes one tab as set in the inspector: its type, tab button, label, content view and the
/// objects shown while selected. SelectState toggles those objects and switches the label between
/// _selectColor and white.
/// </summary>
[System.Serializable]
public class HeadDressPageInfo
{
    public HeadDressPageType PageType;   //页面类型
    public UIButton Btn;    //选择页面的按钮
    [SerializeField]
    private Text _btnTxt;
    public BaseHeadView View;   //内容放在的地方

    [SerializeField]
    GameObject[] _selectObjs;
    Color _selectColor = new Color(169.0f / 255, 98.0f / 255, 50.0f / 255);

    //选择状态
    public void SelectState(bool bo)
    {
        if (_selectObjs != null)
            for (int i = 0; i < _selectObjs.Length; i++)
            {
                _selectObjs[i].SetActive(bo);
            }

        if (bo)
            _btnTxt.color = _selectColor;
        else
            _btnTxt.color = Color.white;
    }
}

/// <summary>
/// Gives every page hook a default that does nothing, so a page overrides only the hooks it uses.
/// BackPressedEvent returns true when the page consumed the back press.
/// </summary>
public class BaseHeadView : MonoBehaviour
{
    /// <summary>
    /// 初始化数据
    /// </summary>
    public virtual void Init(bool isDataRequestSuccsee = true) { }

    /// <summary>
    /// 界面打开的时候刷新
    /// </summary>
    public virtual void UpdateView() { }

    /// <summary>
    /// 确定按钮被点击时调用
    /// </summary>
    /// <param name="okFinishResult"></param>
    public virtual void OnOkBtnClick(Callback<bool> okFinishResult) { }

    //返回按钮被点击的时候处理
    public virtual bool BackPressedEvent()
    {
        return false;
    }

    /// <summary>
    /// 显示引导
    /// </summary>
    /// <param name="guideBtn"></param>
    /// <param name="okBtnPos"></param>
    public virtual void ShowGuide(UIButton guideBtn, Vector2 okBtnPos, Callback<bool> result)
    {

    }

    public virtual void OnLoginDone(bool result)
    {

    }
}
