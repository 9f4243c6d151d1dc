/*
 * The settings window: a row of tab toggles, each showing the page at the same index, plus back
 * and buy buttons. The opening intent can choose the starting tab and the window to return to.
 * Every tab switch goes through OnToggleChanged, which keeps the previous tab unless the network
 * check allows tab 3. The hardware back key is forwarded as a broadcast, and the active
 * SettingPage handles it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UISetting : UIBase
{
    [SerializeField]
    private UIButton _btnBack;
    [SerializeField]
    private UIButton _btnBuy;
    [SerializeField]
    private SettingToggle[] _toggles;
    [SerializeField]
    private GameObject[] _pages;

    /// <summary>
    /// -1 means no page has been shown yet. After that it indexes both _toggles and _pages, so
    /// those arrays have to line up.
    /// </summary>
    private int _currentPageIndex = -1;

    private bool _isAddListener;

    /// <summary>
    /// The window opened on back, replaced by the backToUI intent extra when that extra is present.
    /// </summary>
    private EUITYPE _backToUI = EUITYPE.MainMenu;

    public override void OnCreate()
    {
        base.OnCreate();
        if (!_isAddListener)
        {
            _btnBack.SetClickCallback(OnBtnBackClick);
            _btnBuy.SetClickCallback(OnBtnBuyClick);
            for (int i = 0; i < _toggles.Length; ++i)
            {
                _toggles[i].Toggle.onValueChanged.AddListener(OnToggleChanged);
            }
            _isAddListener = true;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_isAddListener)
        {
            _btnBack.RemoveClickCallback(OnBtnBackClick);
            _btnBuy.RemoveClickCallback(OnBtnBuyClick);
            for (int i = 0; i < _toggles.Length; ++i)
            {
                _toggles[i].Toggle.onValueChanged.RemoveListener(OnToggleChanged);
            }
            _isAddListener = false;
        }
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        if (intent.ExistExtra("backToUI"))
        {
            _backToUI = (EUITYPE)intent.GetExtra("backToUI");
        }
        if (intent.ExistExtra("enterTapIndex"))
        {
            // An index equal to or above the tab count falls through to tab 0. Setting isOn fires
            // OnToggleChanged, which shows the page.
            int idx = (int)intent.GetExtra("enterTapIndex");
            if (idx < _toggles.Length)
            {
                _toggles[idx].Toggle.isOn = true;
                return;
            }
        }
        _toggles[0].Toggle.isOn = true;
    }

    public override void OnBackPressed()
    {
        Debug.Log("家长中心 物理返回键点击");
        BroadcastManager.Broadcast((ushort)EBROADCASTTYPE.SETTING_ON_BACK_PRESSED);
    }

    private void OnToggleChanged(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        // The first toggle that is on is taken as the tab to show.
        int curTabIndex = -1;
        for (int i = 0; i < _toggles.Length; ++i)
        {
            if (_toggles[i].Toggle.isOn)
            {
                curTabIndex = i;
                break;
            }
        }
        // Tab 3 opens only when the network is up and the discovery data, including its banner ads
        // and news, has been loaded.
        if (3 == curTabIndex)
        {
            if (!CmdNetStageWarring.CheckNetStage() || (!ProxyNetData.Instance.DiscoverInited || null == ProxyNetData.Instance.DiscoveryInfo.BannerAds
                || null == ProxyNetData.Instance.DiscoveryInfo.News))
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                // Before any page is shown _currentPageIndex is -1, so the first tab is used instead.
                _toggles[-1 == _currentPageIndex ? 0 : _currentPageIndex].Toggle.isOn = true;
                return;
            }
        }
        // Selecting the current tab again changes nothing. Otherwise the old tab's graphics and
        // page are reset before the new ones are shown.
        if (_currentPageIndex != curTabIndex)
        {
            if (-1 != _currentPageIndex)
            {
                _toggles[_currentPageIndex].Normal.SetActive(true);
                _toggles[_currentPageIndex].Selected.SetActive(false);
                _pages[_currentPageIndex].SetActive(false);
            }
            _currentPageIndex = curTabIndex;
            _toggles[_currentPageIndex].Normal.SetActive(false);
            _toggles[_currentPageIndex].Selected.SetActive(true);
            _pages[_currentPageIndex].SetActive(true);
        }
    }

    private void OnBtnBackClick()
    {
        // _handelAble blocks repeated back clicks, so the return window is only opened once.
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;
        // The return window is opened first, and Setting is closed only in that window's open
        // callback.
        UIManager.Instance.OpenUI(_backToUI, (ui) =>
        {
            UIManager.Instance.CloseUI(EUITYPE.Setting);
        });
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

        // Opens the buy page with needLock false and the parent-buy entry way. This window stays
        // open under it.
        UIIntent intent = new UIIntent(EUITYPE.BuyPage);
        intent.PutExtra("needLock", false);
        intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyParents);
        UIManager.Instance.OpenUI(intent);
    }
}
