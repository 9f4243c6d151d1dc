/*
 * Static network helpers: a reachability check against DeviceManager, toasts through CommonUtil,
 * and a no-network tip window. ShowNoneNetWorkTipWindow stores its callbacks in static fields and
 * wires the OK button to CancelBackFun, which resets the press counter and closes the window.
 * OkBackFun counts presses, reopening the window on the first and, on the second, running the
 * no-network callback, clearing both callbacks and closing.
 */
using UnityEngine;
using UnityFramework;


/// <summary>
/// 网络检测
/// </summary>
public class CmdNetStageWarring
{
    //网络连接重试次数
    private static int _clickTime = 0;
    /// <summary>
    /// Overwritten by every ShowNoneNetWorkTipWindow call, including with null.
    /// </summary>
    private static Callback _freshCallback;
    private static Callback _noNetCallback;

    /// <summary>
    /// 检查网络是否可用
    /// </summary>
    /// <returns></returns>
    public static bool CheckNetStage()
    {
        //NotReachable表示无网络
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.NotReachable)
        {
            // Only NotReachable counts as offline; every other state, carrier data included, is
            // treated as available.
            return false;
        }
        return true;
    }

    /// <summary>
    /// 显示网络连接问题Toast
    /// </summary>
    public static void ShowNoneNetWorkToast()
    {
        CommonUtil.ShowToast("网络连接失败，请重试");
    }

    /// <summary>
    /// 显示移动网络使用Toast
    /// </summary>
    public static void ShowMobileNetToast()
    {
        CommonUtil.ShowToast("您正在使用运营商网络");
    }

    /// <summary>
    /// 无网络时的提示
    /// </summary>
    public static void ShowNoneNetWorkTipWindow(Callback freshCallback = null,Callback noNetCallback = null)
    {
        _freshCallback = freshCallback;
        _noNetCallback = noNetCallback;
        
        //网络没有连接 弹窗提示
        UIIntent intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("content", "网络连接不通畅\r\n请检查网络");
        intent.PutExtra("btnOkName", "确定");
        // OK does not retry: it resets the counter and closes the window.
        Callback call = () =>
        {
            //更换点击规则，改为直接点击确定=取消连接重试，并关闭UI
            CancelBackFun();
        };
        intent.PutExtra("btnOkCallback", call);
        UIManager.Instance.OpenUI(intent);
    }

    /// <summary>
    /// 取消连接回调
    /// </summary>
    private static void CancelBackFun()
    {
        _clickTime = 0;
        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
    }

    /// <summary>
    /// 确定回调
    /// </summary>
    private static void OkBackFun()
    {
        //检查网络流程还是按照之前的流程
        CheckNetStage();
        // First call: count 1, the window is shown again with the same callbacks; second call:
        // count 2, reset to 0, _noNetCallback runs, both callbacks are cleared, window closes.
        _clickTime++;
        if (_clickTime >= 2)
        {
            _clickTime = 0;
            if (_noNetCallback != null)
            {
                _noNetCallback();
            }
            _noNetCallback = null;
            _freshCallback = null;
            UIManager.Instance.CloseUI(EUITYPE.TipWindow);
        }
        else
        {
            //重新显示弹窗（连续点击两次重试才关闭）
            ShowNoneNetWorkTipWindow(_freshCallback,_noNetCallback);
        }
    }
    
    /// <summary>
    /// Toasts only on two transitions: offline to carrier data, and any reachable state to offline;
    /// other transitions, such as offline to a non-carrier connection, show nothing.
    /// </summary>
    public static void NetworkStageChangedToast(ENETWORKTYPE lastStage, ENETWORKTYPE currentType)
    {
        //无网络，联网
        if (lastStage == ENETWORKTYPE.NotReachable && currentType == ENETWORKTYPE.ReachableViaCarrierDataNetwork)
        {
            //显示Toast提示：正在使用运营商网络
            CommonUtil.ShowToast("您正在使用运营商网络");
        }
        //断网
        else if (lastStage != ENETWORKTYPE.NotReachable && currentType == ENETWORKTYPE.NotReachable)
        {
            CommonUtil.ShowToast("网络连接失败，请重试");
        }
    }
}
