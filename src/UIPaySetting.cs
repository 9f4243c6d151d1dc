/*
 * Runs the order-confirmation screen for buying one product: it picks the product named by the
 * intent, shows its prices, chooses a default coupon, shows only the payment buttons the server
 * allows, and hands the chosen channel, product and coupon id to PaymentManager. Every button
 * handler passes through the _handelAble gate. StartPay closes the gate, and it reopens when
 * CancelOrder gets a successful TryCancelPayment or when a QR code is shown. PaymentManager
 * reports progress through PaymentResultHandle, which closes the LoadingSimple overlay and turns
 * each result into a dialog, a server re-check, the QR window or the wait-check window.
 * _curProduct and _curUseCoupon are shared by the price, coupon and payment code, so both must be
 * set before SetTruePrice or StartPay runs.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/// <summary>
/// 购买设置界面
/// </summary>
public class UIPaySetting : UIBase
{
    #region UI成员
    [SerializeField] Text _txtAppName;
    [SerializeField] Text _txtTitle;
    [SerializeField] Text _txtDesc;
    [SerializeField] Text _txtOriginPrice;
    [SerializeField] Text _txtPersentPrice;
    [SerializeField] Text _txtCoupon;
    [SerializeField] Text _txtNoneCoupon;
    [SerializeField] Text _txtPrice;
    [SerializeField] UIButton _btnBack;
    [SerializeField] UIButton _btnCoupon;
    [SerializeField] UIButton _btnApple;
    [SerializeField] UIButton _btnLiaInter;
    [SerializeField] UIButton _btnWxInter;
    [SerializeField] UIButton _btnWxInterSweep;
    [SerializeField] UIButton _btnHuaweiInter;
    [SerializeField] UIButton _btnDangbeiInter;
    [SerializeField] UIButton _btnInter;

    [SerializeField] GameObject _apImg;
    [SerializeField] GameObject _morePayBg;
    [SerializeField] GameObject _singlePayBg;
    [SerializeField] GameObject _couponPannel;

    [SerializeField] GameObject _winQRCode;
    [SerializeField] UIButton _btnCloseCodeWin;
    [SerializeField] RawImage _imgQRCode;
    [SerializeField] Text _txtQRCodePrice;

    [SerializeField] GameObject _tipWaitCheck;
    [SerializeField] Text _txtTipWaitLoading;
    [SerializeField] UIButton _btnCloseTipWait;

    /// <summary>
    /// Guards OnCreate and OnDestroy so the click callbacks and the coupon broadcast listener are
    /// registered at most once and removed only if they were added.
    /// </summary>
    private bool _isAddListener = false;
    private PaymentProductInfo _curProduct;//当前选取的商品
    private CouponInfo _curUseCoupon;  //当前选用的优惠券

    /// <summary>
    /// Channel recorded by the last channel button or StartPay. OnBtnInterClick reuses it as is,
    /// and the NotLogin and ServerPayCheckFail branches read it.
    /// </summary>
    private EPAYMENT_CHANNEL _curChannel;

    /// <summary>
    /// Product id taken from the intent. When an intent has no "productid" extra, this keeps its
    /// value from an earlier opening. A failed parse leaves it at 0, because int.TryParse zeroes
    /// its out value on failure.
    /// </summary>
    private int _curProductID = -1;

    //支付二维码参数
    private const int QRCode_width = 256;
    /// <summary>
    /// Width and height of the generated QR texture, so the pixel buffer must hold 256 × 256 =
    /// 65536 colours.
    /// </summary>
    private const int QRCode_Height = 256;

    #endregion


    #region 系统函数
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            PaymentResultHandle(EPAYMENT_RESULT.iOSServerPayCheck, null);
        }
    }

    /// <summary>
    /// 创建
    /// </summary>
    public override void OnCreate()
    {
        // The first creation registers the click callbacks and the coupon-refresh listener. The
        // flag keeps a repeated OnCreate from stacking duplicate handlers.
        base.OnCreate();
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnCoupon.SetClickCallback(OnBtnCouponClick);
            _btnApple.SetClickCallback(OnBtnAppleClick);
            _btnLiaInter.SetClickCallback(OnBtnLiaInterClick);
            _btnWxInter.SetClickCallback(OnBtnWxInterClick);
            _btnWxInterSweep.SetClickCallback(OnBtnWxInterSweepClick);
            _btnHuaweiInter.SetClickCallback(OnBtnHuaweiInterClick);
            _btnDangbeiInter.SetClickCallback(OnBtnDangbeiInterClick);
            _btnInter.SetClickCallback(OnBtnInterClick);
            _btnBack.SetClickCallback(OnBtnBackClick);
            _btnCloseCodeWin.SetClickCallback(OnBtnCloseCodeWinClick);
            _btnCloseTipWait.SetClickCallback(OnBtnCloseTipWaitClick);

            // This listener is what re-renders coupon state and price when coupon data changes,
            // including after the fetch started in GetIntentHandle.
            BroadcastManager.AddListener((ushort)ENUBROADCASTTYPE.COUPON_DATA_REFRESH, OnCouponDataRefresh);
        }
    }

    /// <summary>
    /// 释放
    /// </summary>
    public override void OnDestroy()
    {
        // Mirrors OnCreate one-for-one. A handler added there and not removed here would keep a
        // reference to this destroyed UI.
        base.OnDestroy();
        if (_isAddListener)
        {
            _btnCoupon.RemoveClickCallback(OnBtnCouponClick);
            _btnApple.RemoveClickCallback(OnBtnAppleClick);
            _btnLiaInter.RemoveClickCallback(OnBtnLiaInterClick);
            _btnWxInter.RemoveClickCallback(OnBtnWxInterClick);
            _btnWxInterSweep.RemoveClickCallback(OnBtnWxInterSweepClick);
            _btnHuaweiInter.RemoveClickCallback(OnBtnHuaweiInterClick);
            _btnDangbeiInter.RemoveClickCallback(OnBtnDangbeiInterClick);
            _btnInter.RemoveClickCallback(OnBtnInterClick);
            _btnBack.RemoveClickCallback(OnBtnBackClick);
            _btnCloseCodeWin.RemoveClickCallback(OnBtnCloseCodeWinClick);
            _btnCloseTipWait.RemoveClickCallback(OnBtnCloseTipWaitClick);
            BroadcastManager.RemoveListener((ushort)ENUBROADCASTTYPE.COUPON_DATA_REFRESH, OnCouponDataRefresh);
            _isAddListener = false;
        }
    }

    /// <summary>
    /// 显示
    /// </summary>
    public override void OnVisible()
    {
        base.OnVisible();
        // Button visibility is recomputed on every show, so a changed PayInterfaceInfoList takes
        // effect the next time the screen appears.
        SetPayInterfaceBtnShow();
        // Pauses the GameRest pay timer while this screen is visible. OnStop turns it back on, and
        // the two must stay paired.
        GameRest.Instance.PayRunTimer = false;
        if (PaymentManager.Instance.PaymentEnterWay != null)
        {
            UmengHandle.Instance.Event(UmengEvent.pay, DataDef.GetEnterWayStr(PaymentManager.Instance.PaymentEnterWay.EnterBy));
        }
    }

    /// <summary>
    /// 接收到上一界面传值
    /// </summary>
    /// <param name="intent"></param>
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        // Without an intent there is no product to sell, so the screen closes itself at once.
        if (intent == null)
        {
            Debug.LogError("打开确认订单界面时未传参");
            UIManager.Instance.CloseUI(EUITYPE.PaySetting);
            return;
        }

        //是否具有商品ID
        if (intent.ExistExtra("productid"))
        {
            // The extra is cast to string, so a caller that stores a non-string value here would
            // throw an invalid-cast exception.
            int.TryParse((string)intent.GetExtra("productid"), out _curProductID);
        }

        //1.获取商品
        PaymentProductInfo[] arrInfo = PaymentManager.Instance.GetProductInfo();
        // With no product list nothing can be priced. The screen asks for a refresh, shows the
        // no-network toast and closes, and the user must reopen it.
        if (arrInfo == null || arrInfo.Length == 0)
        {
            Debug.LogError("商品列表为空，重新获取数据");
            PaymentManager.Instance.RefreshProductInfo();
            CmdNetStageWarring.ShowNoneNetWorkToast();
            UIManager.Instance.CloseUI(EUITYPE.PaySetting);
            return;
        }

        //获取指定商品信息
        _curProduct = null;
        // Linear search by id. If no product matches, for example when productid was never passed
        // and the field is still -1, the first product is used.
        for (int i = 0; i < arrInfo.Length; i++)
        {
            if (arrInfo[i].Productid == _curProductID)
            {
                _curProduct = arrInfo[i];
                break;
            }
        }
        if (_curProduct == null)
        {
            _curProduct = arrInfo[0];
        }
        SetProductInfo(_curProduct);

        //2.优惠券
        _couponPannel.SetActive(true);
        SetDefaultCoupon();
        SetTruePrice();
        // The coupon fetch starts only after the loading overlay has opened, and the overlay
        // closes in the fetch callback. Fresh coupon data then arrives through
        // OnCouponDataRefresh.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui)
        {
            ProxyCoupon.Instance.GetCouponFromServer(() =>
            {
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            });
        });
    }

    /// <summary>
    /// 暂定
    /// </summary>
    public override void OnStop()
    {
        base.OnStop();
        GameRest.Instance.PayRunTimer = true;
    }

    /// <summary>
    /// 返回键拦截
    /// </summary>
    public override void OnBackPressed()
    {
        // Back is ignored while the wait-check window is up, so the only way out of it is its own
        // close button.
        if (_tipWaitCheck.activeSelf)
        {
            return;
        }
        // An open QR window is closed first, which also tries to cancel the pending order, and the
        // screen itself stays open.
        if (_winQRCode.activeSelf)
        {
            OnBtnCloseCodeWinClick();
            return;
        }
        OnBtnBackClick();
    }
    #endregion


    #region 逻辑函数
    /// <summary>
    /// 关闭页面
    /// </summary>
    private void OnBtnBackClick()
    {
        // Locking before closing stops a second back press or click from running the
        // close-and-redirect twice.
        if (!_handelAble)
        {
            return;
        }
        _handelAble = false;
        UIManager.Instance.CloseUI(EUITYPE.PaySetting);
        // Leaving this screen always lands on BuyPage in BuyRollback mode without locking.
        // OpenInterH5 shows the same redirect.
        OpenInterH5();
    }

    /// <summary>
    /// 设置界面基本信息
    /// </summary>
    /// <param name="info"></param>
    private void SetProductInfo(PaymentProductInfo info)
    {
        // The app name is a fixed literal. Title, validity text and both price labels come
        // directly from the product info.
        _txtAppName.text = "猫小帅数学";
        _txtTitle.text = info.Title;
        _txtDesc.text = info.DueDateLabel;
        _txtPersentPrice.text = info.PresentPriceLabel;
        _txtOriginPrice.text = info.PriceLabel;
    }

    /// <summary>
    /// 设置优惠后价格(当前课程价格-优惠券)
    /// </summary>
    private void SetTruePrice()
    {
        // Subtracts the coupon value from PresentPrice and formats with "0.##", which drops
        // trailing zeros. For example, 99 − 20 shows "¥79" and 99.5 − 20 shows "¥79.5".
        if (_curUseCoupon != null)
        {
            float discountPrice = _curProduct.PresentPrice - _curUseCoupon.Value;
            _txtPrice.text = string.Format("¥{0}", discountPrice.ToString("0.##"));
        }
        else
        {
            _txtPrice.text = string.Format("¥{0}", _curProduct.PresentPrice.ToString("0.##"));
        }
    }

    /// <summary>
    /// 显示支付按钮
    /// </summary>
    private void SetPayInterfaceBtnShow()
    {
        // The server list holds channel option ids. An empty or missing list falls back to ids 2,
        // 3 and 4.
        List<int> payInterfaceList = ProxyNetData.Instance.PayInterfaceInfoList;
        if (payInterfaceList == null || payInterfaceList.Count == 0)
        {
            Debug.LogError("支付接口列表为空");
            payInterfaceList = new List<int>() { 2, 3, 4 };
        }
        //BuyPayInterOptionType
        _btnInter.gameObject.SetActive(payInterfaceList.Contains(0));
        _btnApple.gameObject.SetActive(payInterfaceList.Contains(1));
        _btnLiaInter.gameObject.SetActive(payInterfaceList.Contains(2));
        _btnWxInter.gameObject.SetActive(payInterfaceList.Contains(3));
        _btnWxInterSweep.gameObject.SetActive(payInterfaceList.Contains(4));
        _btnHuaweiInter.gameObject.SetActive(payInterfaceList.Contains(5));
        _btnDangbeiInter.gameObject.SetActive(payInterfaceList.Contains(6));

        //如果可用支付数量大于1，则显示多种支付背景
        if (payInterfaceList.Count > 1)
        {
            _morePayBg.SetActive(true);
            _singlePayBg.SetActive(false);
            _apImg.SetActive(true);
        }
        else
        {
            _morePayBg.SetActive(false);
            _singlePayBg.SetActive(true);
            _apImg.SetActive(false);
        }
    }

    /// <summary>
    /// 根据当前课程和拥有优惠券选择默认优惠券
    /// </summary>
    private void SetDefaultCoupon()
    {
        // Only coupon index 0 is considered, and only when IsValid equals 1. Products with
        // CanUseCoupn false never get a default coupon.
        if (_curProduct.CanUseCoupn)
        {
            CouponInfo info = ProxyCoupon.Instance.GetCoupon(0);
            if (info != null && info.IsValid == 1)
            {
                // The selection is held as a new CouponInfo built from the proxy's entry, not as
                // the proxy's entry itself.
                _curUseCoupon = new CouponInfo(info);
            }
            else
            {
                _curUseCoupon = null;
            }
        }
        else
        {
            _curUseCoupon = null;
        }
        // Only the coupon row is updated here. Callers follow up with SetTruePrice.
        SetCouponShow();
    }

    /// <summary>
    /// 优惠券点击
    /// </summary>
    private void OnBtnCouponClick()
    {
        if (!_handelAble)
        {
            return;
        }
        UIIntent intent = new UIIntent(EUITYPE.CouponListPage);
        intent.PutExtra("enterBy", ECouponListEntrance.PaySetting);
        // The list page gets the product's coupon eligibility and a callback. A null coupon passed
        // back means the user chose no coupon, and the callback then refreshes both the coupon row
        // and the price.
        intent.PutExtra("canUseCoupon", _curProduct.CanUseCoupn);
        Callback<CouponInfo> callback = delegate (CouponInfo coupon)
        {
            if (coupon != null)
            {
                _curUseCoupon = new CouponInfo(coupon);
            }
            else
            {
                _curUseCoupon = null;
            }
            SetCouponShow();
            SetTruePrice();
        };
        intent.PutExtra("chooseCallback", callback);
        UIManager.Instance.OpenUI(intent);
        UmengHandle.Instance.Event(UmengEvent.coupon_enter, "订单界面");
    }

    /// <summary>
    /// 设置优惠券显示
    /// </summary>
    private void SetCouponShow()
    {
        if (_curUseCoupon != null)
        {
            _txtNoneCoupon.gameObject.SetActive(false);
            _txtCoupon.gameObject.SetActive(true);
            _txtCoupon.text = string.Format("- ¥{0}", _curUseCoupon.Value.ToString("0.##"));
        }
        else
        {
            // Text changes only when nothing is selected. "Don't use a coupon" appears when the
            // product accepts coupons and usable ones exist; otherwise the row says none are
            // available.
            if (_curProduct.CanUseCoupn && ProxyCoupon.Instance.CanUseCouponCount > 0 && _curUseCoupon == null)
            {
                _txtNoneCoupon.text = "不使用优惠券";
            }
            else
            {
                _txtNoneCoupon.text = "暂无可用优惠券";
            }
            _txtNoneCoupon.gameObject.SetActive(true);
            _txtCoupon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 检测到优惠券数据刷新
    /// </summary>
    private void OnCouponDataRefresh()
    {
        // While a payment is running (_handelAble false), the selected coupon is kept because its
        // id was already sent with the order and is removed on success. Only the display is
        // redrawn.
        if (_handelAble)
        {
            SetDefaultCoupon();
        }
        else
        {
            SetCouponShow();
        }
        SetTruePrice();
    }

    /// <summary>
    /// Apple支付按钮点击
    /// </summary>
    private void OnBtnAppleClick()
    {
        if (!_handelAble)
        {
            return;
        }
        // Each channel button logs the pay_way analytics event with its own code before any check,
        // so the event fires even when network, install or login checks stop the purchase.
        UmengHandle.Instance.Event(UmengEvent.pay_way, "3");
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // The channel is stored before the login check, so it is still recorded when the login
        // dialog interrupts the purchase.
        _curChannel = EPAYMENT_CHANNEL.ApplePay;
        if (!ProxyPlayer.Instance.IsLogin)
        {
            // Apple Pay offers a guest purchase instead of requiring login. The other channels
            // show ShowNormalLoginDialog.
            ShowIOSGuestLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }

    /// <summary>
    /// 支付宝支付
    /// </summary>
    private void OnBtnLiaInterClick()
    {
        if (!_handelAble)
        {
            return;
        }
        UmengHandle.Instance.Event(UmengEvent.pay_way, "2");
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // The app-based channels first check that the payment app's package is installed, and they
        // abort with a toast if it is not.
        if (!DeviceEventHandle.Instance.IsInstalledPackage("com.eg.android.AlipayGphone"))
        {
            CommonUtil.ShowToast("您未安装支付宝，请选择其他方式支付");
            return;
        }
        _curChannel = EPAYMENT_CHANNEL.LiaInter;
        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }

        
        StartPay(_curChannel);
    }

    /// <summary>
    /// Same sequence as the other channel handlers: gate, analytics event, network check, install
    /// check, record the channel, login check, then StartPay.
    /// </summary>
    private void OnBtnWxInterClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.pay_way, "0");

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // Only this handler and OnBtnLiaInterClick check an installed package. The QR, Huawei and
        // Dangbei channels skip that step.
        if (!DeviceEventHandle.Instance.IsInstalledPackage("com.tencent.mm"))
        {
            CommonUtil.ShowToast("您未安装微信，请选择其他方式支付");
            return;
        }
        _curChannel = EPAYMENT_CHANNEL.WXInter;
        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }

    /// <summary>
    /// 微信扫码支付
    /// </summary>
    private void OnBtnWxInterSweepClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.pay_way, "1");

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // The QR channel is the one whose result arrives as ShowNativeCode, which opens the QR
        // window instead of a platform payment screen.
        _curChannel = EPAYMENT_CHANNEL.WXCodeInter;
        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }


    /// <summary>
    /// 华为支付
    /// </summary>
    private void OnBtnHuaweiInterClick()
    {
        if (!_handelAble)
        {
            return;
        }
        UmengHandle.Instance.Event(UmengEvent.pay_way, "4");
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        _curChannel = EPAYMENT_CHANNEL.HuaweiInter;
        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }

    /// <summary>
    /// Same sequence as OnBtnHuaweiInterClick, with no package-install check.
    /// </summary>
    private void OnBtnDangbeiInterClick()
    {
        if (!_handelAble)
        {
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.pay_way, "5");

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        _curChannel = EPAYMENT_CHANNEL.DangbeiInter;

        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }

    /// <summary>
    /// 代理支付按钮
    /// </summary>
    private void OnBtnInterClick()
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
        if (!ProxyPlayer.Instance.IsLogin)
        {
            ShowNormalLoginDialog();
            return;
        }
        StartPay(_curChannel);
    }

    /// <summary>
    /// 开始支付
    /// </summary>
    /// <param name="way"></param>
    private void StartPay(EPAYMENT_CHANNEL way)
    {
        // Locking here blocks every gated handler until CancelOrder succeeds or a QR code is
        // shown. This prevents a second order while one is in flight.
        _handelAble = false;
        _curChannel = way;

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui)
        {
            // The request is sent from inside the loading overlay's open callback. A coupon id of
            // -1 means no coupon, and the result-handling branches are the ones that close the
            // overlay again.
            int couponID = _curUseCoupon != null ? _curUseCoupon.Id : -1;
            PaymentManager.Instance.RequestPaymentToServer(_curProduct, way, couponID, PaymentResultHandle);
        });
    }

    /// <summary>
    /// 显示登录弹窗
    /// </summary>
    private void ShowNormalLoginDialog()
    {
        // The login button opens the login page. This screen stays open and is not unlocked, so
        // the purchase is only resumed by clicking a payment button again.
        ShowTipWindow("请登录后再进行购买", "登 录", () =>
        {
            UmengHandle.Instance.Event(UmengEvent.Login_enter, "订单确认界面");
            LoginManager.Instance.OpenLoginPage();
        },
        "取 消", null, null);
    }

    //ios未登录弹窗
    private void ShowIOSGuestLoginDialog()
    {
        ShowTipWindow("登录之后购买可以多设备共享课程\n直接购买，只可在本设备上使用课程", "登录购买",
            () =>
            {
                UmengHandle.Instance.Event(UmengEvent.Login_enter, "订单确认界面");
                LoginManager.Instance.OpenLoginPage();
            },
            "游客购买", () =>
            {
                // A guest purchase bypasses the login check and goes straight to StartPay on the
                // Apple channel.
                StartPay(EPAYMENT_CHANNEL.ApplePay);
            }, null);
    }

    /// <summary>
    /// 在线支付回调处理
    /// </summary>
    /// <param name="resultType">回调类型</param>
    /// <param name="order">支付订单</param>
    private void PaymentResultHandle(EPAYMENT_RESULT resultType, PaymentOrder order)
    {
        Debug.Log("【支付回调处理】resultType = " + resultType);
        if (order != null)
        {
            // order may be null, as the guard here shows. The branches that read order.State or
            // order.Channel dereference it without a check.
            Debug.Log("orderState = " + order.State);
        }

        switch (resultType)
        {
            case EPAYMENT_RESULT.UnfinishedOrderCheckSuccess:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

                // An unfinished order that checks out as paid means the course is already owned.
                // OK cancels the order and closes this screen.
                ShowTipWindow("您已经购买过该课程了", "去学习", () =>
                {
                    CancelOrder();
                    UIManager.Instance.CloseUI(EUITYPE.PaySetting);
                }, "", null, null);
                break;
            case EPAYMENT_RESULT.UnfinishedOrderCheckFail:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                // Retry reopens the loading overlay and asks for the server result again. Both
                // cancel and mask close run CancelOrder, which unlocks the screen.
                ShowTipWindow("检测到漏单\r\n请点击“重试”重新校验", "重 试",
                    () =>
                    {
                        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui)
                        {
                            PaymentManager.Instance.CheckPlatformPaymentServerResult();
                        });
                    },
                    "取 消", CancelOrder, CancelOrder);
                break;
            case EPAYMENT_RESULT.ClientPayWaitConfirm:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                ShowTipWindow("儿童模式下支付需要家长确认\r\n请在家长手机上确认后点击“重试”重新校验", "重 试",
                    () =>
                    {
                        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui)
                        {
                            PaymentManager.Instance.CheckPlatformPaymentServerResult();
                        });
                    },
                    "取 消", CancelOrder, CancelOrder);
                break;
            case EPAYMENT_RESULT.ServerRestorePayCheckFail:
                // A restore failure cancels first, then redirects to BuyPage through OpenInterH5,
                // from either the OK button or a mask close.
                CancelOrder();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                ShowTipWindow("恢复购买时发生问题请重试",
                    "知道了",
                    delegate
                    {
                        UIManager.Instance.CloseUI(EUITYPE.PaySetting);
                        OpenInterH5();
                    },
                    "",
                    null,
                    OpenInterH5);
                break;
            case EPAYMENT_RESULT.iOSServerPayCheck:
                // Shows the wait-check window and drops the loading overlay. The order stays open
                // and the screen stays locked until a later result or the window's close button.
                ShowTipWaitCheck();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                break;
            case EPAYMENT_RESULT.ShowNativeCode:
                // The QR payment keeps the order open. It ends through the close button of the QR
                // window (input is unlocked for it) or a later result callback.
                OpenWinCode(order);
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                _handelAble = true;
                break;
            case EPAYMENT_RESULT.ServerPayCheckSuccess:
                // Only an order in PaymentServerCheck_Success state counts as paid. Any other
                // state leaves the loading overlay and the lock as they are.
                if (order.State == EPAYMENTORDER_STATE.PaymentServerCheck_Success)
                {
                    Debug.Log("支付成功,同步用户信息");
                    ProxyPlayer.Instance.GetUserInfoFromServer((EERRORCODE code) =>
                    {
                        // CancelOrder runs only after user info is re-synced, so the unlock and
                        // the success window follow the refreshed account data.
                        CancelOrder();
                        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                        //恢复，蒙层处理会不正确
                        UIManager.Instance.OpenUI(EUITYPE.TipWinPaySuccess, (ui) =>
                        {
                            UIManager.Instance.CloseUI(EUITYPE.PaySetting);
                        });
                    });

                    // The coupon is removed right away, without waiting for the user-info
                    // callback. An id of -1 is passed when no coupon was used.
                    int couponID = _curUseCoupon != null ? _curUseCoupon.Id : -1;
                    ProxyCoupon.Instance.RemoveCoupon(couponID);

                    if (PaymentManager.Instance.PaymentEnterWay != null)
                    {
                        UmengHandle.Instance.Event(UmengEvent.pay_yes, DataDef.GetEnterWayStr(PaymentManager.Instance.PaymentEnterWay.EnterBy));
                    }
                }
                break;
            case EPAYMENT_RESULT.NetConErr:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                // The same callback serves the OK button and a mask close. It re-queries the
                // server only while the order awaits server check; otherwise it cancels the order.
                Callback okCallback = () =>
                {
                    if (order.State == EPAYMENTORDER_STATE.PaymentServerCheck_Wait)
                    {
                        //如果是微信则请求结果
                        Debug.Log("网络连接不通畅,再次请求服务端订单结果");
                        // The QR channel re-checks without the loading overlay, leaving the QR
                        // window usable. The other channels show loading during the re-check.
                        if (order.Channel == EPAYMENT_CHANNEL.WXCodeInter)
                        {
                            PaymentManager.Instance.CheckPlatformPaymentServerResult();
                        }
                        //如果是其他则loading
                        else
                        {
                            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui)
                            {
                                PaymentManager.Instance.CheckPlatformPaymentServerResult();
                            });
                        }
                    }
                    else
                    {
                        CancelOrder();
                    }
                };
                ShowTipWindow("网络连接不通畅\r\n请检查网络", "确 定", okCallback, "", null, okCallback);
                break;
            case EPAYMENT_RESULT.Device_diff:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                CancelOrder();
                LoginManager.Instance.DealLoginException(EERRORCODE.DeviceDiff);
                break;
            case EPAYMENT_RESULT.Pauth_too_long:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                CancelOrder();
                LoginManager.Instance.DealLoginException(EERRORCODE.PauthTooLong);
                break;
            case EPAYMENT_RESULT.NotLogin:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                CancelOrder();
                // CancelOrder has already run above. The Apple channel then shows a plain failure,
                // while other channels offer login again.
                if (_curChannel == EPAYMENT_CHANNEL.ApplePay)
                {
                    ShowTipWindow("支付失败", "确 定", CancelOrder, "", null, CancelOrder);
                    Debug.LogError("【苹果支付】返回code：not_login");
                }
                else
                {
                    ShowNormalLoginDialog();
                }
                break;
            case EPAYMENT_RESULT.PaymentCollision:
                // Only a toast: the loading overlay and the lock are left as they are, for the
                // first order's results to resolve.
                CommonUtil.ShowToast("请勿重复发起订单");
                break;
            case EPAYMENT_RESULT.AlreadyBuy:
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                CancelOrder();
                // The order is cancelled before the dialog opens. "Go study" re-syncs user info
                // and then closes this screen.
                ShowTipWindow("您已经购买过该课程了", "去学习", () =>
                {
                    ProxyPlayer.Instance.GetUserInfoFromServer((EERRORCODE c) =>
                    {
                        UIManager.Instance.CloseUI(EUITYPE.PaySetting);
                    });
                }, "", null, null);
                break;
            case EPAYMENT_RESULT.ServerPayCheckFail:
                //已支付但未校验
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                ShowTipWindow("支付校验失败\r\n请点击“重试”重新校验", "重 试", delegate
                {
                    // When the wait-check window or the QR flow is already showing its own waiting
                    // UI, the retry skips the loading overlay.
                    if (_tipWaitCheck.activeSelf || _curChannel == EPAYMENT_CHANNEL.WXCodeInter)
                    {
                        PaymentManager.Instance.CheckPlatformPaymentServerResult();
                    }
                    else
                    {
                        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
                        {
                            PaymentManager.Instance.CheckPlatformPaymentServerResult();
                        });
                    }

                }, "取 消", CancelOrder, CancelOrder);
                break;
            case EPAYMENT_RESULT.ServerOrderInitSuccess:
            // These are intermediate steps. Nothing changes, and the overlay stays until a later
            // result arrives.
            case EPAYMENT_RESULT.ClientPaySuccess:
                break;
            case EPAYMENT_RESULT.Unknown:
            case EPAYMENT_RESULT.PaymentStateErr:
            case EPAYMENT_RESULT.Unrealized:
            case EPAYMENT_RESULT.ServerOrderErr:
            case EPAYMENT_RESULT.ClientPayFail:
                // The failure results are handled by order state. Failed or not-yet-requested
                // orders show "payment failed", an order awaiting server check triggers another
                // query, and a successful order is left alone.
                switch (order.State)
                {
                    case EPAYMENTORDER_STATE.ServerRequest_Fail:
                    case EPAYMENTORDER_STATE.ClientPay_Fail:
                    case EPAYMENTORDER_STATE.WaitPaymentRequest:
                    case EPAYMENTORDER_STATE.PaymentServerCheck_Fail:
                        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                        ShowTipWindow("支付失败", "确 定", CancelOrder, "", null, CancelOrder);
                        break;
                    case EPAYMENTORDER_STATE.PaymentServerCheck_Wait:
                        PaymentManager.Instance.CheckPlatformPaymentServerResult();
                        break;
                    case EPAYMENTORDER_STATE.PaymentServerCheck_Success:
                    default:
                        break;
                }
                break;
            default:
                // Any result not listed above cancels the order and drops the overlay.
                CancelOrder();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                break;
        }
    }

    /// <summary>
    /// 取消订单
    /// </summary>
    private void CancelOrder()
    {
        // Unlocks only if PaymentManager accepts the cancel. When it refuses, the error is logged
        // and the screen stays locked.
        if (PaymentManager.Instance.TryCancelPayment())
        {
            if (_tipWaitCheck.gameObject.activeSelf)
            {
                HideTipWaitCheck();
            }
            _handelAble = true;
        }
        else
        {
            Debug.LogError("取消订单未成功");
        }
    }

    /// <summary>
    /// 退出至外链充值H5界面
    /// </summary>
    private void OpenInterH5()
    {
        // BuyPage is opened unlocked ("needLock" false) with the BuyRollback entry way. The back
        // button and the restore-failure dialog both use this.
        UIIntent intent = new UIIntent(EUITYPE.BuyPage);
        intent.PutExtra("needLock", false);
        intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyRollback);
        UIManager.Instance.OpenUI(intent);
    }
    #endregion


    #region 二维码界面逻辑
    /// <summary>
    /// 打开二维码展示小窗口
    /// </summary>
    /// <param name="order"></param>
    private void OpenWinCode(PaymentOrder order)
    {
        _winQRCode.SetActive(true);

        // The buffer comes from the order's OrderInfo at 256 × 256. SetPixels32 needs its length
        // to match width × height, and Apply uploads the pixels to the GPU.
        Color32[] buffer = PaymentManager.GeneQRCode(order.OrderInfo, QRCode_width, QRCode_Height);
        // A new texture is created for each QR code. Closing the window clears the RawImage's
        // reference to it.
        Texture2D texture = new Texture2D(QRCode_width, QRCode_Height);
        texture.SetPixels32(buffer);
        texture.Apply();
        _imgQRCode.texture = texture;
        // order.Price is divided by 100 for display, so a Price of 9900 shows as ¥99.
        _txtQRCodePrice.text = string.Format("<color=#4B4B4B>支付金额：</color><color=#FF5555>¥{0}</color>", (Convert.ToSingle(order.Price) / 100));
    }

    /// <summary>
    /// 关闭小窗口二维码
    /// </summary>
    private void OnBtnCloseCodeWinClick()
    {
        // This works only because ShowNativeCode reopens the gate. While a payment is locked, the
        // close button does nothing.
        if (!_handelAble)
        {
            return;
        }
        // The window is hidden only when the cancel is accepted. Otherwise the QR code stays up.
        if (PaymentManager.Instance.TryCancelPayment())
        {
            _winQRCode.SetActive(false);
            _imgQRCode.texture = null;
        }
    }
    #endregion


    #region 已支付但未校验 等待用户点击关闭
    /// <summary>
    /// 显示等待校验小窗口
    /// </summary>
    private void ShowTipWaitCheck()
    {
        _tipWaitCheck.SetActive(true);
        // The close button starts hidden and appears after 30 seconds. Invoke finds it by method
        // name, so renaming ShowBtnCloseTipWait would silently break this.
        _btnCloseTipWait.gameObject.SetActive(false);
        Invoke("ShowBtnCloseTipWait", 30);
        // Types ". . ." over 1.3 seconds. SetLoops(-1) repeats forever, which is why
        // HideTipWaitCheck must kill the tween.
        _txtTipWaitLoading.DOText(". . .", 1.3f, true, ScrambleMode.None, null).SetLoops(-1).SetEase(Ease.Linear);
    }

    /// <summary>
    /// 隐藏等待验证小窗口
    /// </summary>
    private void HideTipWaitCheck()
    {
        // Stops the endless tween, clears the text and cancels any pending Invoke, so the next
        // ShowTipWaitCheck again hides the button for the full 30 seconds.
        _txtTipWaitLoading.DOKill();
        _txtTipWaitLoading.text = "";
        _tipWaitCheck.SetActive(false);
        CancelInvoke("ShowBtnCloseTipWait");
    }

    /// <summary>
    /// 校验关闭小窗口点击
    /// </summary>
    private void OnBtnCloseTipWaitClick()
    {
        // This handler has no _handelAble check because the screen is locked whenever this window
        // is shown. The failure dialog's OK and mask close then run CancelOrder to unlock.
        if (PaymentManager.Instance.TryCancelPayment())
        {
            HideTipWaitCheck();
            ShowTipWindow("支付失败", "确 定", CancelOrder, "", null, CancelOrder);
        }
    }

    /// <summary>
    /// 显示小窗口关闭按钮
    /// </summary>
    private void ShowBtnCloseTipWait()
    {
        // Called only by name through Invoke from ShowTipWaitCheck.
        _btnCloseTipWait.gameObject.SetActive(true);
    }
    #endregion


    #region 公用函数
    /// <summary>
    /// 显示提示弹窗
    /// </summary>
    /// <param name="content"></param>
    /// <param name="txtOK"></param>
    /// <param name="okCallback"></param>
    /// <param name="txtCancel"></param>
    /// <param name="cancelCallback"></param>
    private void ShowTipWindow(string content, string txtOK, Callback okCallback, string txtCancel, Callback cancelCallback, Callback closeCalback)
    {
        // Builds a TipWindow intent. A button is added only when its label is non-empty, so
        // passing "" for txtCancel gives a one-button dialog.
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", content);
        //设置按钮1
        if (!string.IsNullOrEmpty(txtOK))
        {
            intent.PutExtra("btnOkName", txtOK);
            // Each wrapper closes the TipWindow before running the caller's callback, so a
            // callback that opens another TipWindow is not closed right away. A null callback just
            // closes the dialog.
            Callback tempCall = delegate {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                if (okCallback != null)
                {
                    okCallback();
                }
            };
            intent.PutExtra("btnOkCallback", tempCall);
        }
        //设置按钮2
        if (!string.IsNullOrEmpty(txtCancel))
        {
            intent.PutExtra("btnCancelName", txtCancel);

            Callback tempCall = delegate {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
            };
            intent.PutExtra("btnCancelCallback", tempCall);
        }
        //点击遮罩层关闭按钮
        if (closeCalback != null)
        {

            Callback tempCall = delegate {
                UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                if (closeCalback != null)
                {
                    closeCalback();
                }
            };

            intent.PutExtra("btnCloseCallback", tempCall);
        }




        // Opens the dialog with the same UIManager call used for every other screen this code
        // opens.
        UIManager.Instance.OpenUI(intent);
    }
    #endregion
}
