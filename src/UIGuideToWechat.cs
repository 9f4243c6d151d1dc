/*
 * Dialog that sends the player to another installed app. The go button checks for the package
 * first and shows a toast if it is missing; otherwise it asks the native side to jump there and
 * closes the dialog.
 */
using UnityEngine;
using UnityFramework;

public class UIGuideToWechat : UIBase
{

    [SerializeField]
    private UIButton _btnGo;
    [SerializeField]
    private UIButton _btnClose;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnGo.SetClickCallback(OnBtnGoClick);
        _btnClose.SetClickCallback(OnBtnCloseClick);
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnGo.RemoveClickCallback(OnBtnGoClick);
        _btnClose.RemoveClickCallback(OnBtnCloseClick);
    }
    public override void OnVisible()
    {
        base.OnVisible();
    }
    public override void OnStop()
    {
        base.OnStop();
    }
    public override void OnBackPressed()
    {
        // The back key behaves exactly like the close button.
        OnBtnCloseClick();
    }

    void OnBtnGoClick()
    {
        bool hasWechatApp = DeviceEventHandle.Instance.IsInstalledPackage("com.tencent.mm");
        if (!hasWechatApp)
        {
            CommonUtil.ShowToast("请安装微信客户端");
        }
        else
        {
            DeviceEventHandle.Instance.CallFunction("JumpToOtherPackage", "com.tencent.mm");
            // The dialog closes only after the jump request; when the package is missing it stays
            // open.
            UIManager.Instance.CloseUI(EUITYPE.GuideToWechat);
        }
    }
    void OnBtnCloseClick()
    {
        UIManager.Instance.CloseUI(EUITYPE.GuideToWechat);
    }
}
