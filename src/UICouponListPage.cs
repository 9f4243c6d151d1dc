/*
 * Builds the coupon list page from the coupons held by ProxyCoupon. GetIntentHandle reads the
 * entrance, the can-use flag and a selection callback from the intent, then Refresh rebuilds the
 * items, configures them for that entrance and resizes the scroll area. From the parent center
 * every coupon gets a use button that opens the buy page. From pay setting only coupons with
 * IsValid equal to 1 are listed, as toggles, and the chosen coupon (or null for "not used") is
 * passed back through the callback when the page closes. The refresh button reloads coupons from
 * the server behind a loading window and rebuilds the list in GetCouponCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

//优惠券页面
public class UICouponListPage : UIBase
{
    //奖励券列表
    private ECouponListEntrance _curEntrance;
    [SerializeField] private UIButton _backBtn;
    [SerializeField] private UIButton _refreshBtn;
    [SerializeField] private Text _title;
    [SerializeField] private RectTransform _unUse;
    [SerializeField] private RectTransform _scrollRect;
    [SerializeField] private RectTransform _grid;
    [SerializeField] private GameObject _contentBg;
    [SerializeField] private GameObject _noneImg;
    [SerializeField] private ToggleGroup _tgeGroup;
    [SerializeField] private Toggle _unUseTge;
    [SerializeField] private RectTransform _couponParent;
    [SerializeField] private UICouponItem _couponItemTmp;
    /// <summary>
    /// Owns the instantiated items; SpawnCouponItem destroys and clears them before each rebuild.
    /// </summary>
    private List<UICouponItem> _couponItemList;
    private UICouponItem _curChooseItem;
    /// <summary>
    /// Id of the chosen coupon, -1 meaning pick the first listed coupon or, after the unused
    /// toggle, no coupon.
    /// </summary>
    private int _curChooseId;
    private Callback<CouponInfo> _chooseCouponCallback;
    private bool _canUseCoupon;
    /// <summary>
    /// Scale captured in OnCreate; ScreenFit multiplies this base instead of the current scale, so
    /// repeated fits do not compound.
    /// </summary>
    private Vector3 _originScale = Vector3.one;
    
    public override void OnCreate()
    {
        base.OnCreate();
        _backBtn.SetClickCallback(OnBackBtnClicked);
        _refreshBtn.SetClickCallback(OnRefreshClicked);
        _originScale = _scrollRect.localScale;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _backBtn.RemoveClickCallback(OnBackBtnClicked);
        _refreshBtn.RemoveClickCallback(OnRefreshClicked);
    }

    public override void OnBackPressed()
    {
        OnBackBtnClicked();
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);

        if (intent.ExistExtra("enterBy"))
        {
            _curEntrance = (ECouponListEntrance) intent.GetExtra("enterBy");
        }

        if (intent.ExistExtra("canUseCoupon"))
        {
            _canUseCoupon = (bool) intent.GetExtra("canUseCoupon");
        }

        if (intent.ExistExtra("chooseCallback"))
        {
            _chooseCouponCallback = (Callback<CouponInfo>) intent.GetExtra("chooseCallback");
        }
        Refresh();
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void Refresh()
    {
        //生成优惠券列表
        SpawnCouponItem();
        switch (_curEntrance)
        {
            case ECouponListEntrance.ParentCenter:
                ParentCenterEnter();
                break;
            case ECouponListEntrance.PaySetting:
                // Opening resets the choice so the first coupon is preselected; GetCouponCallback
                // skips this reset, so a server refresh keeps the earlier choice if that coupon is
                // still listed.
                _curChooseId = -1;
                PaySettingEnter();
                break;
        }
        ScreenFit();
    }

    /// <summary> 生成优惠券列表 </summary>
    private void SpawnCouponItem()
    {
        if (null == _couponItemList)
        {
            _couponItemList = new List<UICouponItem>();
        }
        
        //删逻辑：删除原有优惠券
        for (int i = 0; i < _couponItemList.Count; i++)
        {
            if (null != _couponItemList[i])
            {
                Destroy(_couponItemList[i].gameObject);
            }
        }

        // The list is cleared even on the empty-coupon path below, so the entrance setup and
        // ScreenFit then find no items and skip their layout work.
        _couponItemList.Clear();
        
        List<CouponInfo> couponList = ProxyCoupon.Instance.CouponList;
        //无券逻辑
        if (null == couponList || couponList.Count <= 0)
        {
            _noneImg.SetActive(true);
            _contentBg.SetActive(false);
            return;
        }
        
        //加逻辑
        //——家长端直接拉全部券列表
        if (_curEntrance == ECouponListEntrance.ParentCenter)
        {
            _noneImg.SetActive(false);
            _contentBg.SetActive(true);
            for (int i = 0; i < couponList.Count; i++)
            {
                CouponInfo couponInfo = couponList[i];
                if (null != couponInfo)
                {
                    UICouponItem item = Instantiate(_couponItemTmp, _grid);
                    item.Init(couponInfo);
                    _couponItemList.Add(item);
                }
            }
        }
        //——购买页面拉可用优惠券
        else if (_curEntrance == ECouponListEntrance.PaySetting)
        {
            // When the caller disallows coupons nothing is listed and the empty image shows, even
            // if valid coupons exist.
            if (_canUseCoupon)
            {
                bool hasCouponCanUse = false;
                for (int i = 0; i < couponList.Count; i++)
                {
                    CouponInfo couponInfo = couponList[i];
                    if (null != couponInfo && couponInfo.IsValid == 1)
                    {
                        hasCouponCanUse = true;
                        UICouponItem item = Instantiate(_couponItemTmp, _grid);
                        item.Init(couponInfo);
                        _couponItemList.Add(item);
                    }
                }
                _noneImg.SetActive(!hasCouponCanUse);
                _contentBg.SetActive(hasCouponCanUse);
            }
            else
            {
                _noneImg.SetActive(true);
                _contentBg.SetActive(false);
            }
        }
    }

    /// <summary> 家长端相关入口设置 </summary>
    private void ParentCenterEnter()
    {
        _title.text = "我的优惠券";
        _unUse.gameObject.SetActive(false);
        if (null != _couponItemList && _couponItemList.Count > 0)
        {
            _scrollRect.anchoredPosition = new Vector2(0, SCROLLER_ANCHOR_Y_PARENTCENTER);
            for (int i = 0; i < _couponItemList.Count; i++)
            {
                _couponItemList[i].gameObject.SetActive(true);
                _couponItemList[i].SetButtonShow(OnUseBtnClicked);
            }
        }
    }

    /// <summary> 购买设置入口代码 </summary>
    private void PaySettingEnter()
    {
        _title.text = "可用优惠券";
        if (null != _couponItemList && _couponItemList.Count > 0)
        {
            _unUse.gameObject.SetActive(true);
            // Listeners are removed before isOn is reset so the reset does not run a handler left
            // from an earlier setup, then the handler is added back to select no coupon.
            _unUseTge.onValueChanged.RemoveAllListeners();
            _unUseTge.isOn = false;
            _unUseTge.onValueChanged.AddListener((boo) =>
            {
                OnChooseTgeValueChanged(boo, null);
            });
            _scrollRect.anchoredPosition = new Vector2(0, SCROLLER_ANCHOR_Y_PAYSETTING);
            bool chosen = false;
            for (int i = 0; i < _couponItemList.Count; i++)
            {
                _couponItemList[i].gameObject.SetActive(true);
                // Example: ids 7, 9, 12 with _curChooseId -1 select 7 and store 7, so 9 and 12 are
                // turned off; with _curChooseId 9 only 9 is selected.
                if (_curChooseId == -1 || _curChooseId == _couponItemList[i].CouponInfo.Id)
                {
                    _curChooseItem = _couponItemList[i];
                    _curChooseId = _couponItemList[i].CouponInfo.Id;
                    _couponItemList[i].SetToggleShow(true, OnChooseTgeValueChanged);
                    chosen = true;
                    continue;
                }
                _couponItemList[i].SetToggleShow(false, OnChooseTgeValueChanged);
            }

            // A stored id that is no longer in the list matches nothing, so the first coupon
            // becomes the choice.
            if (!chosen)
            {
                _curChooseItem = _couponItemList[0];
                _curChooseId = _couponItemList[0].CouponInfo.Id;
                _couponItemList[0].SetToggleShow(true, OnChooseTgeValueChanged);
            }
        }
        else
        {
            _unUse.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starting Y of the scroll area for each entrance; ScreenFit reads the anchored Y that the
    /// entrance setup has just applied.
    /// </summary>
    private const float SCROLLER_ANCHOR_Y_PARENTCENTER = -138.4f;
    private const float SCROLLER_ANCHOR_Y_PAYSETTING = -244.4f;

    /// <summary> 屏幕适配 </summary>
    private void ScreenFit()
    {
        //计算ScrollView高度，使其铺满屏幕
        if (null != _couponItemList && _couponItemList.Count > 0)
        {
            float bottomEmptySpace = 40;
            float width = _scrollRect.sizeDelta.x;
            // Ratio of the screen's aspect to the 1280x720 reference: 1920x1080 gives 1, so the
            // height is 720 - 138.4 - 40 = 541.6 for the parent center.
            float adapteRatio = 1280f * Screen.height / (720f * Screen.width); 
            float adapteHeight = 720 * adapteRatio;
            float height = adapteHeight + _scrollRect.anchoredPosition.y - bottomEmptySpace;

            
            float ratio = 16f / 9f;
            float rt = Screen.width * 1f / (Screen.height * 1f);
            // Only screens wider than 16:9 are scaled. For 2340x1080 the ratio is about 0.82, so
            // the anchored Y -138.4 becomes about -113.6 and the height becomes 590.8 - 113.6 - 40
            // = 437.2, which is divided by 0.82 to about 533 because the shrunken scale is applied
            // on top of sizeDelta.
            if (Mathf.Abs(rt - ratio) > 0.0001 && rt > ratio)
            {
                _scrollRect.localScale = _originScale * adapteRatio;
                _scrollRect.anchoredPosition = new Vector2(_scrollRect.anchoredPosition.x,
                    _scrollRect.anchoredPosition.y * adapteRatio);
                height = adapteHeight + _scrollRect.anchoredPosition.y - bottomEmptySpace;
                height /= 1f - (1f - adapteRatio);

            }
            _scrollRect.sizeDelta = new Vector2(width, height);
        }
    }

    #region 点击回调
    
    /// <summary> 点击返回按钮 </summary>
    private void OnBackBtnClicked()
    {
        // _handelAble blocks a second tap from closing the page twice while the close is in
        // progress.
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;

        if (_curEntrance == ECouponListEntrance.PaySetting)
        {
            //如果支付设置中拉起此页面，那么此页面不解绑
            if (null != _chooseCouponCallback)
            {
                // Passes the chosen coupon, or null when none is chosen or the unused toggle was
                // picked.
                _chooseCouponCallback(null == _curChooseItem ? null : _curChooseItem.CouponInfo);
            }
        }
        UIManager.Instance.CloseUI(EUITYPE.CouponListPage);
    }
    
    /// <summary> 点击刷新按钮 </summary>
    private void OnRefreshClicked()
    {
        if (!_handelAble)
        {
            return;
        }
        UmengHandle.Instance.Event(UmengEvent.coupon_refresh);
        //网络检查
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
        }
        else
        {
            // The server request starts only once the loading window has opened; GetCouponCallback
            // closes that window after the rebuild.
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui =>
            {
                ProxyCoupon.Instance.GetCouponFromServer(GetCouponCallback, true);
            });
        }
    }

    /// <summary> 点击使用按钮 </summary>
    private void OnUseBtnClicked()
    {
        if (!_handelAble)
        {
            return;
        }
        //网络检查
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        
        _handelAble = false;
        UIIntent intent = new UIIntent(EUITYPE.BuyPage);
        intent.PutExtra("needLock", false);
        intent.PutExtra("enterWay",EPAYMENTENTERWAY.CouponPage);
        UIManager.Instance.OpenUI(intent);
        UIManager.Instance.CloseUI(EUITYPE.CouponListPage);
    }

    /// <summary> TGE值改变 </summary>
    private void OnChooseTgeValueChanged(bool boo, UICouponItem item)
    {
        // Turn-off events are ignored; the toggle being turned on carries the new choice, and a
        // null item records -1.
        if (boo)
        {
            _curChooseItem = item;
            if (null != _curChooseItem)
            {
                _curChooseId = _curChooseItem.CouponInfo.Id;
            }
            else
            {
                _curChooseId = -1;
            }
        }
    }
    #endregion

    #region 回调
    
    private void GetCouponCallback()
    {
        SpawnCouponItem();
        switch (_curEntrance)
        {
            case ECouponListEntrance.ParentCenter:
                ParentCenterEnter();
                break;
            case ECouponListEntrance.PaySetting:
                PaySettingEnter();
                break;
        }
        ScreenFit();
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
    }
    
    #endregion
}
