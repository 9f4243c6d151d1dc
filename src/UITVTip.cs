/*
 * Shows a tip window that the close button and the back key both dismiss through OnBtnCloseClick,
 * which asks UIManager to close TVTip; the click callback is registered in OnCreate and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UITVTip : UIBase
{
    [SerializeField]
    private UIButton _btnClose;

    public override void OnCreate()
    {
        base.OnCreate();

        _btnClose.SetClickCallback(OnBtnCloseClick);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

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
        OnBtnCloseClick();
    }

    private void OnBtnCloseClick()
    {
        UIManager.Instance.CloseUI(EUITYPE.TVTip, null);
    }
}
