/*
 * Shows either a buy dialog or a course-expiry dialog, chosen by the showType intent extra, and
 * sends the player to the purchase page. GetIntentHandle reads the extras, lays out the dialog
 * with SetShow and logs an analytics event; SetShow shows a built-in image and button text at
 * once, and remote dialog info can later replace them, with its picture arriving through
 * OnImgGetDone. Three buttons lead to OpenInterH5 and two to OnBtnColseClick, both guarded by
 * _handelAble so a second tap after a successful one is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIUpgradeDialog : UIBase
{
    [SerializeField]
    private UIButton _btnImg;
    [SerializeField]
    private UIButton _btnConfirm;
    [SerializeField]
    private UIButton _btnClose;
    [SerializeField]
    private UIButton _btnDefaultExpire;
    [SerializeField]
    private UIButton _btnCloseDefaultExpire;

    [SerializeField]
    private Text _txtBtn;
    [SerializeField]
    private RawImage _img;
    [SerializeField]
    private Texture2D[] _defaultImgs;
    [SerializeField]
    private GameObject _defaultExpireWin;
    [SerializeField]
    private Text _txtDefaultExpire;

    /// <summary>
    /// 2 selects the expiry layout and any other value the buy layout; it keeps its value when a
    /// later intent lacks the extra.
    /// </summary>
    private int _showType = 1;

    private EPAYMENTENTERWAY _enterWay;


    public override void OnCreate()
    {
        base.OnCreate();

        _btnImg.SetClickCallback(OpenInterH5);
        _btnDefaultExpire.SetClickCallback(OpenInterH5);
        _btnConfirm.SetClickCallback(OpenInterH5);
        _btnClose.SetClickCallback(OnBtnColseClick);
        _btnCloseDefaultExpire.SetClickCallback(OnBtnColseClick);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        _btnImg.RemoveClickCallback(OpenInterH5);
        _btnDefaultExpire.RemoveClickCallback(OpenInterH5);
        _btnConfirm.RemoveClickCallback(OpenInterH5);
        _btnClose.RemoveClickCallback(OnBtnColseClick);
        _btnCloseDefaultExpire.RemoveClickCallback(OnBtnColseClick);
    }
    public override void OnVisible()
    {
        base.OnVisible();
        // The GameRest timer is paused while this dialog is visible and resumed in OnStop.
        GameRest.Instance.RunTimer = false;
    }
    public override void OnStop()
    {
        base.OnStop();
        GameRest.Instance.RunTimer = true;
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        if (intent.ExistExtra("enterWay"))
        {
            _enterWay = (EPAYMENTENTERWAY)intent.GetExtra("enterWay");
        }

        if (intent.ExistExtra("showType"))
        {
            _showType = (int)intent.GetExtra("showType");
        }

        // Layout runs before the analytics event; showType 2 logs the expiry event, anything else
        // the buy event.
        SetShow();

        //umeng统计
        if (_showType == 2)
        {
            UmengHandle.Instance.Event(UmengEvent.window_daoqi, null);
        }
        else
        {
            UmengHandle.Instance.Event(UmengEvent.window_buy, null);
        }
    }

    public override void OnBackPressed()
    {
        OnBtnColseClick();
    }

    private void SetShow()
    {
        _img.gameObject.SetActive(false);

        if (_showType == 2)
        {
            // A player who is not logged in gets only the text expiry window, with no image, no
            // main-layout buttons and no remote picture request.
            if (!ProxyPlayer.Instance.IsLogin)
            {
                _img.gameObject.SetActive(false);
                _btnClose.gameObject.SetActive(false);
                _btnConfirm.gameObject.SetActive(false);
                _defaultExpireWin.SetActive(true);
                _txtDefaultExpire.text = "您购买的课程已到期\n请注意续期哦"; 
                return;
            }

            _defaultExpireWin.SetActive(false);
            _btnClose.gameObject.SetActive(true);
            _btnConfirm.gameObject.SetActive(true);
            // Built-in image index 1 serves expiry and index 0 buy, so _defaultImgs needs at least
            // two entries.
            _img.texture = _defaultImgs[1];
            _img.gameObject.SetActive(true);
            _txtBtn.text = "立即查看";

            var info = ProxyNetData.Instance.ExpireDialogInfo;

            if (info!=null)
            {
                // A remote button text replaces the default only when it is non-empty.
                _txtBtn.text = string.IsNullOrEmpty(info.TxtBtn) ? _txtBtn.text : info.TxtBtn;
                info.GetPic(OnImgGetDone);
            }

        }
        else
        {
            _defaultExpireWin.SetActive(false);
            _btnClose.gameObject.SetActive(true);
            _btnConfirm.gameObject.SetActive(true);
            _img.texture = _defaultImgs[0];
            _img.gameObject.SetActive(true);
            _txtBtn.text = "立即购买";

            var info = ProxyNetData.Instance.BuyDialogInfo;

            if (info != null)
            {
                _txtBtn.text = string.IsNullOrEmpty(info.TxtBtn) ? _txtBtn.text : info.TxtBtn;
                info.GetPic(OnImgGetDone);
            }
        }            
    }

    private void OnImgGetDone(Texture2D texture)
    {
        // The null check uses Unity's overloaded equality, so a picture arriving after the
        // RawImage is destroyed is dropped; otherwise it also restores the main layout and hides
        // the expiry window.
        if (texture!=null && _img!=null)
        {
            _img.texture = texture;
            _img.gameObject.SetActive(true);
            _btnClose.gameObject.SetActive(true);
            _btnConfirm.gameObject.SetActive(true);
            _defaultExpireWin.SetActive(false);
        }
    }

    private void OnBtnColseClick()
    {
        if (!_handelAble)
        {
            return;
        }

        _handelAble = false;
        UIManager.Instance.CloseUI(EUITYPE.UpgradeDialog, null);
    }

    private void OpenInterH5()
    {
        if (!_handelAble)
        {
            return;
        }

        // Offline taps show a toast and leave _handelAble set, so the player can retry.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _handelAble = false;
        //open buy page
        var intent = new UIIntent(EUITYPE.BuyPage);
        // The buy page is opened before this dialog closes, with needLock true and the entry point
        // taken from the intent.
        intent.PutExtra("needLock", true);
        intent.PutExtra("enterWay",_enterWay);
        UIManager.Instance.OpenUI(intent);

        UIManager.Instance.CloseUI(EUITYPE.UpgradeDialog, null);
    }       
}
