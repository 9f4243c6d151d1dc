/*
 * Shows the shared top bar of a game screen: a back button and the player's coin total. The coin
 * total is reloaded every time the UI becomes visible. The back button only broadcasts
 * UI_BTN_BACK_CLICK, and it is enabled or disabled by UI_HANDLE_ABLE_CHANGE messages whose UI type
 * matches this one.
 */
using UnityEngine;
using UnityFramework;

/// <summary>
/// 游戏界面的通用部分
/// </summary>
public class UIGameCommon : UIBase
{
    [SerializeField]
    private UIButton _btnBack;

    [SerializeField]
    private CoinDisplayer _coinDisplayer;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnBack.SetClickCallback(OnBtnBackClick);
        BroadcastManager.AddListener<bool, EUITYPE>(BroadCastType.UI_HANDLE_ABLE_CHANGE, SetHandleAble);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnBack.RemoveClickCallback(OnBtnBackClick);
        BroadcastManager.RemoveListener<bool, EUITYPE>(BroadCastType.UI_HANDLE_ABLE_CHANGE, SetHandleAble);
    }

    public override void OnVisible()
    {
        base.OnVisible();
        // Re-reads the coin total on each show, so coins earned in a previous game appear without
        // an animation.
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, false);
    }

    public override void OnStop()
    {
        base.OnStop();
    }

    public override void OnBackPressed()
    {
        OnBtnBackClick();
    }

    private void OnBtnBackClick()
    {
        if (_handelAble)
        {
            BroadcastManager.Broadcast(BroadCastType.UI_BTN_BACK_CLICK);
        }
    }

    private void SetHandleAble(bool handleAble, EUITYPE uiType)
    {
        // Ignores lock changes aimed at other UIs, since the same broadcast serves several
        // screens.
        if (UIType == uiType)
        {
            _handelAble = handleAble;
        }
    }
}
