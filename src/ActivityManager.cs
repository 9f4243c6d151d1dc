/*
 * Opens activity web pages in a web view and handles the messages those pages send back through
 * the platform callback event. OpenActivityH5 remembers the URL, appends an encrypted pauth, an
 * app name and the server version as query parameters, and asks the device layer to show the web
 * view. DealPlatformCallback decodes JSON, ignores anything whose msg_type is not "activityh5",
 * and dispatches on msg to login, share, navigation, payment or restore handlers. After a
 * successful login the remembered URL is reopened so the page receives the new pauth. Restoring
 * purchases shows a loading screen, then a tip window chosen by the result.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityFramework;
using CustomEncryption;

/// <summary>
/// 活动H5管理
/// </summary>
public class ActivityManager
{
    /// <summary>
    /// Created on first read of Instance, and creating it is what subscribes DealPlatformCallback,
    /// so platform callbacks are handled only after something has touched Instance.
    /// </summary>
    private static ActivityManager _instance;
    public static ActivityManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ActivityManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Last URL passed to OpenActivityH5, stored even when empty; OnLoginCallback reopens it after
    /// a successful login.
    /// </summary>
    private string _currentUrl;

    private ActivityManager()
    {
        BroadcastManager.AddListener<string>((ushort)CEvent.PlatformCallback, DealPlatformCallback);
    }

    ~ActivityManager()
    {
        BroadcastManager.RemoveListener<string>((ushort)CEvent.PlatformCallback, DealPlatformCallback);
    }

    public void OpenActivityH5(string h5url)
    {
        // Stored before the empty check, so a later login reopens whatever was last requested,
        // including an empty URL that is then rejected again.
        _currentUrl = h5url;
        //如果H5地址是空的 不进行跳转
        if (string.IsNullOrEmpty(h5url))
        {
            Debug.LogError("活动页地址为空");
            return;
        }
        
        //拼接pauth，app，v;
        string pauth = ProxyPlayer.Instance.CurrentUserInfo.PAuth;
        string strPauth = "";
        // A missing pauth still produces the parameter, just with an empty value, e.g.
        // "page?pauth=&app=xueshuxue&v=..." for h5url "page".
        if (string.IsNullOrEmpty(pauth))
        {
            strPauth = "";
        }
        else
        {
            // Only the encrypted form of pauth goes into the URL.
            strPauth = AESEncryptor.AESEncrypt_yizhe(pauth);
        }
        // The parameters are always appended after a "?", e.g. h5url "page" with version V gives
        // "page?pauth=<encrypted>&app=xueshuxue&v=V".
        string H5urlNew = (new StringBuilder(h5url).Append("?pauth=").Append(strPauth)
            .Append("&app=xueshuxue").Append("&v=").Append(ProxyNetData.Instance.GetServerVersion())).ToString();
        // Logs the URL without the query, so the encrypted pauth does not appear in the log.
        Debug.Log("打开活动H5：" + h5url);
        DeviceEventHandle.Instance.CallFunction("ShowWebView", H5urlNew, "", (int)EWebViewType.Activity);
    }

    public void DealPlatformCallback(string content)
    {
        if (string.IsNullOrEmpty(content)) return;

        // The platform callback event carries other message types too; msg_type filters them
        // below.
        Hashtable ht = MiniJSON.jsonDecode(content) as Hashtable;
        string msgType = ht["msg_type"] as string;

        // Only messages tagged "activityh5" are handled here.
        if (!msgType.Equals("activityh5"))
        {
            return;
        }        

        string msg = ht["msg"] as string;

        // Exact matches are tested first; the pay and buy cases below use Contains, so they catch
        // any msg holding the prefix.
        if (msg.Equals("hd_login"))
        {
            DoLogin();
            return;
        }
        if (msg.Equals("hd_share"))
        {
            DoShare();
            return;
        }
        if (msg.Equals("hd_show_teach"))
        {
            //跳转讲解层级选择
            JumpToTeachChoose();
            return;
        }
        if (msg.Equals("hd_show_exercise"))
        {
            //跳转练习层级选择
            JumpToExerciseChoose();
            return;
        }
        if (msg.Equals("hd_show_mathworld"))
        {
            //跳转数学城层级选择
            JumpToMathWorld();
            return;
        }
        if (msg.Contains("hd_pay_"))
        {
            // The initial "6" is always overwritten; Replace strips every occurrence of the
            // prefix, e.g. "hd_pay_12" gives product id "12".
            string productid = "6";
            productid = msg.Replace("hd_pay_", "");
            DoPay(productid);
            return;
        }
        if (msg.Contains("buy_"))
        {
            string productid = "6";
            // Same extraction for the other prefix, e.g. "buy_7" gives "7"; checked after
            // "hd_pay_", so a msg with both prefixes takes the branch above.
            productid = msg.Replace("buy_", "");
            DoPay(productid);
            return;
        }
        if (msg.Equals("restore_records"))
        {
            DoRestore();
        }
    }
    
    private void DoLogin()
    {
        // Without a network the login page is not opened; only a toast is shown.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        // Subscribed before opening the page so the login result is caught; OnLoginCallback
        // removes it on the first result.
        BroadcastManager.AddListener<bool>((ushort)ELoginEvent.Login, OnLoginCallback);
        LoginManager.Instance.OpenLoginPage();
    }

    private void OnLoginCallback(bool isSuccess)
    {
        // Unsubscribes first, making the subscription one-shot whether login succeeded or not.
        BroadcastManager.RemoveListener<bool>((ushort)ELoginEvent.Login, OnLoginCallback);
        // On failure nothing else happens and the page keeps its old URL.
        if (isSuccess)
        {
            //登录成功，重新设置H5地址
            OpenActivityH5(_currentUrl);
        }
    }

    private void DoShare()
    {
        // Shares the parent about-us share info; with an empty link no share UI opens.
        ShareInfo shareInfo = ProxyNetData.Instance.NavigationInfo.ParentAboutUsShare;
        if (string.IsNullOrEmpty(shareInfo.Link))
        {
            return;
        }
        UIIntent intent = new UIIntent(EUITYPE.Share);
        intent.PutExtra("type", EShareType.WebPage);
        intent.PutExtra("title", shareInfo.Title);
        intent.PutExtra("desc", shareInfo.Desc);
        intent.PutExtra("url", shareInfo.Link);
        intent.PutExtra("imgUrl", shareInfo.ImgUrl);
        UIManager.Instance.OpenUI(intent);
    }
    
    /// <summary>
    /// 跳转讲解层级选择
    /// </summary>
    private void JumpToTeachChoose()
    {
        // The loading screen opens first and the target opens inside its callback; only once the
        // target is loaded are the earlier screens closed and the loading screen removed, so the
        // loading screen covers the transition.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (uiLoading)=> {
            UIManager.Instance.OpenUI(EUITYPE.TeachLevelChoose, (ui)=> {
                CloseLastUI();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            });
        });
    }

    /// <summary>
    /// 跳转练习层级选择
    /// </summary>
    private void JumpToExerciseChoose()
    {
        // Same loading-screen sequence as JumpToTeachChoose, targeting the exercise choose screen.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (uiLoading) => {
            UIManager.Instance.OpenUI(EUITYPE.ExerciseChoose, (ui) => {
                CloseLastUI();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            });
        });
    }

    /// <summary>
    /// 跳转数学城层级选择
    /// </summary>
    private void JumpToMathWorld()
    {
        // Same loading-screen sequence, targeting the math world city list.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (uiLoading) => {
            UIManager.Instance.OpenUI(EUITYPE.MathWorldCityList, (ui) => {
                CloseLastUI();
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            });
        });
    }

    /// <summary>
    /// 关闭之前的UI
    /// </summary>
    private void CloseLastUI()
    {
        // Each screen is closed only if it is currently loaded.
        if (UIManager.Instance.GetLoadedUI(EUITYPE.TipActivity))
        {
            UIManager.Instance.CloseUI(EUITYPE.TipActivity);
        }
        if (UIManager.Instance.GetLoadedUI(EUITYPE.MainMenu))
        {
            UIManager.Instance.CloseUI(EUITYPE.MainMenu);
        }
        if (UIManager.Instance.GetLoadedUI(EUITYPE.Setting))
        {
            UIManager.Instance.CloseUI(EUITYPE.Setting);
        }
    }

    public void DoPay(string productid)
    {
        // Closes the activity tip if loaded, records Activity as the payment entry way on
        // PaymentManager, then opens the pay setting screen with the product id.
        if (UIManager.Instance.GetLoadedUI(EUITYPE.TipActivity))
        {
            UIManager.Instance.CloseUI(EUITYPE.TipActivity);
        }
        PaymentManager.Instance.PaymentEnterWay = new PaymentEnterWay(EPAYMENTENTERWAY.Activity);
        UIIntent intentType = new UIIntent(EUITYPE.PaySetting);
        intentType.PutExtra("productid", productid);
        UIManager.Instance.OpenUI(intentType);
    }
    
    private void DoRestore()
    {
        // The restore request starts only after the loading screen is open; OnRestoreCallback
        // closes it.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, ui =>
        {
            PaymentManager.Instance.DealRestoredOrder(OnRestoreCallback);
        });
    }

    private void OnRestoreCallback(ERESTOREORDERSTATE result)
    {
        XMDebug.Log("Restored resultType = " + result);
        // Loading is closed before any result window opens.
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        switch (result)
        {
            // Not purchased: OK checks the network, then closes the tip and opens the buy page
            // with needLock false and enterWay BuyRollback; cancel and close only close the tip.
            case ERESTOREORDERSTATE.None:
                //未购买课程弹出购买提示
                ShowTipWindow("未购买该课程，是否购买？", "购买", () =>
                {
                    //先检查网络
                    if (!CmdNetStageWarring.CheckNetStage())
                    {
                        CmdNetStageWarring.ShowNoneNetWorkToast();
                        return;
                    }
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    UIIntent intent = new UIIntent(EUITYPE.BuyPage);
                    intent.PutExtra("needLock", false);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyRollback);
                    UIManager.Instance.OpenUI(intent);
                }, "取消", () => {   //取消回调
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                }, () => {  //Close 按钮回调    
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                });
                break;
            case ERESTOREORDERSTATE.Success:
                XMDebug.Log("ApplePay 恢复购买成功 同步用户信息");
                // Success: user info is refreshed from the server first, and the success window
                // appears only when that call returns.
                ProxyPlayer.Instance.GetUserInfoFromServer(c =>
                {
                    ShowTipWindow("恢复购买成功", "确定", () =>
                    {
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    }, null, null, () =>
                    {
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    });
                });
                break;
            case ERESTOREORDERSTATE.Fail:
                // Fail: no cancel button because cancelBtn is null; OK also leads to the buy page,
                // while the close button only closes the tip.
                ShowTipWindow("恢复购买时发生问题请重试", "知道了", () =>
                {
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    UIIntent intent = new UIIntent(EUITYPE.BuyPage);
                    intent.PutExtra("needLock", false);
                    intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyRollback);
                    UIManager.Instance.OpenUI(intent);
                }, null, null, () =>
                {
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                });
                break;
            default:
                // Any other result shows the no-network window with no callbacks.
                CmdNetStageWarring.ShowNoneNetWorkTipWindow();
                break;

        }
    }

    /// <summary>
    /// OK name and callback are always set; cancel extras are added only for a non-empty cancelBtn,
    /// and the close callback only when non-null.
    /// </summary>
    private void ShowTipWindow(string content, string okBtn, Callback okCallback, string cancelBtn, Callback cancelCallback, Callback closeCallback)
    {
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", content);
        intent.PutExtra("btnOkName", okBtn);
        intent.PutExtra("btnOkCallback", okCallback);
        if (!string.IsNullOrEmpty(cancelBtn))
        {
            intent.PutExtra("btnCancelName", cancelBtn);
            intent.PutExtra("btnCancelCallback", cancelCallback);
        }
        if (closeCallback != null)
        {
            intent.PutExtra("btnCloseCallback", closeCallback);
        }
        UIManager.Instance.OpenUI(intent);
    }
}
