/*
 * Opens the in-app purchase page in a native web view, optionally behind a parent lock, and reacts
 * to what the page reports back. GetIntentHandle stores the lock flag and entry way, then Show
 * either asks the parent lock first or goes straight to OpenInterH5Page. That method checks
 * network and navigation data, builds the page URL with a version and an encrypted identity, and
 * asks the device layer to show it. The page's answer arrives as a JSON string on broadcast event
 * 9, and an onBuy message leads to the pay settings view, an order restore, or closing. A resume
 * with no such answer within 0.2 seconds closes the page.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityFramework;

public class UIBuyPage : UIBase
{
    /// <summary>
    /// Broadcast id carrying string messages from the native side; the handler is added just before
    /// the web view opens and removed once an onBuy message arrives or the page auto-closes.
    /// </summary>
    private const ushort CallFunctionWithValueEvent = 9;
    private const ushort CallFunctionEvent = 2;
    private const string ShowWebViewFunction = "ShowWebView";

    private bool _needLock = false;
    private EPAYMENTENTERWAY _enterWay = EPAYMENTENTERWAY.UnKnow;

    /// <summary>
    /// Set when an onBuy message has been handled; IE_AutoClose reads it to decide whether the page
    /// was left without an answer.
    /// </summary>
    private bool _hasCallbacked = false;

    /// <summary>
    /// Empty so the back key cannot close the page.
    /// </summary>
    public override void OnBackPressed()
    {
        
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        if(intent.ExistExtra("needLock"))
            _needLock = (bool)intent.GetExtra("needLock");
        if(intent.ExistExtra("enterWay"))
            _enterWay = (EPAYMENTENTERWAY)intent.GetExtra("enterWay");
        else
            _enterWay = EPAYMENTENTERWAY.UnKnow;

        Show();
    }

    /// <summary>
    /// Unity passes false when the application resumes, so this runs on coming back to the app, for
    /// example from the native web view.
    /// </summary>
    private void OnApplicationPause(bool focus)
    {
        //处理加载超时问题(超时之后会退出APP，此时基本都是从原生WKWebView跳过来，此处就可以完善体验)
        if(!focus)
        {
            StartCoroutine(IE_AutoClose());
        }
    }

    IEnumerator IE_AutoClose()
    {
        // The short wait gives a pending onBuy message time to arrive; without one the listener is
        // dropped and the page closes.
        yield return new WaitForSeconds(0.2f);
        if(!_hasCallbacked)
        {
            BroadcastManager.RemoveListener<string>(CallFunctionWithValueEvent, OnPlatformCallback);
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
        }
    }

    private void Show()
    {
        // With the lock, the page opens only if the parent lock reports canEnter; sound is stopped
        // and the web view opened at the end of the frame after the lock view closes, and a
        // refusal closes this page.
        if(_needLock)
        {
            UIManager.Instance.OpenUI(EUITYPE.ParentLock, delegate (UIBase ui) {

                ((UIParentLock)ui).InitData(delegate (bool canEnter, bool chooseError) {

                    UIManager.Instance.CloseUI(EUITYPE.ParentLock);

                    if(canEnter)
                    {
                        AudioManager.Instance.StopSound();
                        Delay.DelayEndOfFrame(this, OpenInterH5Page);
                    }
                    else
                    {
                        UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                    }
                });
            });
        }
        else
        {
            OpenInterH5Page();
        }
    }

    /// <summary>
    /// 打开内置H5
    /// </summary>
    private void OpenInterH5Page()
    {
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
            return;
        }

        // Missing navigation data starts a new fetch but still closes the page with the no-network
        // toast, so the user has to open it again once the data has loaded.
        if(!ProxyNetData.Instance.NavigationInited || string.IsNullOrEmpty(ProxyNetData.Instance.NavigationInfo.IndexBuy.Url))
        {
            //在购买里面看到有信号就能打开，否则就是没有(已进入游戏就确保有获取到导航数据)
            ProxyNetData.Instance.InitNavigation();
            CmdNetStageWarring.ShowNoneNetWorkToast();
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
            Debug.Log("ProxyNetData.Instance.NavigationInited=false");
            return;
        }

        //尽量确保商品一定拉到
        if(!ProxyNetData.Instance.PayInterfaceInited)
        {
            ProxyNetData.Instance.PayInterfaceInit();
        }
        if(!PaymentManager.Instance.HasProductList)
        {
            PaymentManager.Instance.RefreshProductInfo(null);
        }

        StringBuilder netPath = new StringBuilder(ProxyNetData.Instance.NavigationInfo.IndexBuy.Url);
        // Example: a base URL with no query gets ?v=<version>, one already holding ?a=1 gets
        // &v=<version>; either way a query now exists, so the identity below can always start with
        // &.
        if(ProxyNetData.Instance.NavigationInfo.IndexBuy.Url.Contains("?"))
        {
            netPath.Append("&v=").Append(ProxyNetData.Instance.GetServerVersion());  
        }
        else
        {
            netPath.Append("?v=").Append(ProxyNetData.Instance.GetServerVersion());  
        }

        // Taken before the identity is added, so the log line below never contains the encrypted
        // token or device id.
        string logPath = netPath.ToString();

        // A logged-in user is identified by the encrypted PAuth; otherwise the page gets the
        // encrypted device UUID.
        if(ProxyPlayer.Instance.IsLogin)
        {
            string encryptStr = CmdRequestData.AESEncryptAndEncode(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
            netPath.Append("&pauth=" + encryptStr);
        }
        else
        {
            string encryptStr = CmdRequestData.AESEncryptAndEncode(DeviceEventHandle.Instance.GetDeviceUUID());
            netPath.Append("&device_id=" + encryptStr);
        }

        string netPathStr = netPath.ToString();
        XMDebug.Log("打开购买页面 " + logPath);

        // The entry way is recorded for the payment flow and sent as an analytics event before the
        // page opens.
        PaymentManager.Instance.PaymentEnterWay = new PaymentEnterWay(_enterWay);
        UmengHandle.Instance.Event(UmengEvent.buy_enter, DataDef.GetEnterWayStr(_enterWay));

        // Reset and subscribe right before showing the page, so a flag left from an earlier
        // opening cannot stop the auto-close.
        _hasCallbacked = false;

        BroadcastManager.AddListener<string>(CallFunctionWithValueEvent, OnPlatformCallback);
        DeviceEventHandle.Instance.CallFunction(ShowWebViewFunction, netPathStr, "", 2);  


    }

    private void CloseWebView()
    {
        BroadcastManager.RemoveListener<string>(CallFunctionWithValueEvent, OnPlatformCallback);
        BroadcastManager.RemoveListener(CallFunctionEvent, this.CloseWebView);
    }

    private void OnPlatformCallback(string result)
    {
        XMDebug.Log("平台回调：" + result);

        // Messages that are not JSON objects or carry another msg_type are ignored and leave the
        // listener in place.
        Hashtable table = MiniJSON.jsonDecode(result) as Hashtable;
        if(table == null)
            return;
        string msgType = table["msg_type"] as string;
        if(!"onBuy".Equals(msgType))
            return;

        _hasCallbacked = true;

        BroadcastManager.RemoveListener<string>(CallFunctionWithValueEvent, OnPlatformCallback);

        string buyType = table["buy_result"] as string;

        // The network is checked after the message is accepted, so being offline at this point
        // closes the page.
        if(!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
            return;
        }

        // Buy forwards the optional productid to the pay settings view, Restore runs the restore
        // under a loading view, and OverTime or any other result closes the page.
        if(buyType.Equals("Buy"))
        {  
            UIIntent intent = new UIIntent(EUITYPE.PaySetting);
            if(table.ContainsKey("productid"))
            {
                intent.PutExtra("productid", table["productid"]);
            }
            UIManager.Instance.OpenUI(intent);
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
        }
        else if(buyType.Equals("Restore"))//恢复购买
        {
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, delegate (UIBase ui) 
            {
                PaymentManager.Instance.DealRestoredOrder(OnRestoreCallback);
            });
        }
        else if(buyType.Equals("OverTime"))//购买页加载超时
        {
            Debug.Log("购买页加载超时，自动关闭");
            CmdNetStageWarring.ShowNoneNetWorkToast();
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
        }
        else
        {
            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
        }
    }

    private void OnRestoreCallback(ERESTOREORDERSTATE result)
    {
        XMDebug.Log("Restored resultType = " + result);
        // Runs after the restore attempt; the loading view is closed first, then a tip window is
        // chosen by outcome.
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

        switch(result)
        {
            case ERESTOREORDERSTATE.None:
                {
                    // None offers to reopen the purchase page; declining or closing the tip closes
                    // the page.
                    ShowTipWindow("未购买该课程，是否购买？", "购买", delegate {

                        if(!CmdNetStageWarring.CheckNetStage())
                        {
                            CmdNetStageWarring.ShowNoneNetWorkToast();
                            return;
                        }

                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                        OpenInterH5Page();
                    },
                    "取消", 
                    delegate {
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                        UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                    },
                    delegate {
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                        UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                    });
                }
                break;
            case ERESTOREORDERSTATE.Success:
                {
                    //恢复成功，则直接刷新会员信息
                    XMDebug.Log("ApplePay 恢复购买成功 同步用户信息");
                    // User info is refreshed before confirming; the error code passed back is not
                    // checked, so the success tip shows either way.
                    ProxyPlayer.Instance.GetUserInfoFromServer(delegate(EERRORCODE c) {
                        ShowTipWindow("恢复购买成功", "确定", delegate {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                        }, null, null, delegate {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                        });
                    });
                }
                break;
            case ERESTOREORDERSTATE.Fail:
                {
                    // Fail reopens the purchase page from the tip's button; closing the tip closes
                    // the page.
                    ShowTipWindow("恢复购买时发生问题请重试", "知道了", 
                        delegate {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                            OpenInterH5Page();
                        }, null, null, 
                        delegate {
                            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                            UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                        });
                }
                break;
            default:
                {
                    // Any other state shows the no-network window and closes the page.
                    CmdNetStageWarring.ShowNoneNetWorkTipWindow(null, null);
                    UIManager.Instance.CloseUI(EUITYPE.BuyPage);
                }
                break;
        }
    }

    /// <summary>
    /// The cancel button and its callback are added only when a cancel label is given, and the
    /// close callback only when non-null; otherwise those extras stay unset.
    /// </summary>
    private void ShowTipWindow(string content, string okBtn, Callback okCallback, string cancelBtn, Callback cancelCallback, Callback closeCallback)
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", content);
        intent.PutExtra("btnOkName", okBtn);
        intent.PutExtra("btnOkCallback", okCallback);

        if(!string.IsNullOrEmpty(cancelBtn))
        {
            intent.PutExtra("btnCancelName", cancelBtn);
            intent.PutExtra("btnCancelCallback", cancelCallback);
        }

        if(closeCallback != null)
            intent.PutExtra("btnCloseCallback", closeCallback);

        UIManager.Instance.OpenUI(intent);
    }
}
