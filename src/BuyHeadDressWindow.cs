/*
 * Runs a popup that spends coins on one head dress. Show fills in the image and price, stores the
 * result and study callbacks, and enables clicks. The OK button then goes through a coin check, a
 * network check and a purchase request, whose reply comes back as a BroadcastManager event.
 * _isCanClick gates both buttons so only one action runs per showing. The result callback gets
 * true after a successful purchase and false when the popup is closed.
 */
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

public class BuyHeadDressWindow : MonoBehaviour
{
    [SerializeField]
    private Image _headDressImg;
    [SerializeField]
    private Text _coinTxt;
    [SerializeField]
    private UIButton _okBtn;
    [SerializeField]
    private UIButton _closeBtn;
    [SerializeField]
    private Text _okBtnTxt;
    [SerializeField]
    private Text _noMoneyTxt;
    [SerializeField]
    private AudioClip _noMoney;

    HeadDressData _headDressData;
    Callback<bool> _resultCallback;
    Callback _toStudyCallback;

    /// <summary>
    /// Every path that hides the window or hands control elsewhere clears this flag. Only Show and
    /// a failed purchase reply set it back to true.
    /// </summary>
    bool _isCanClick;

    private void Awake()
    {
        _okBtn.SetClickCallback(OnOkClick);
        _closeBtn.SetClickCallback(OnCloseClick);
    }

    private void OnDestroy()
    {
        _okBtn.RemoveClickCallback(OnOkClick);
        _closeBtn.RemoveClickCallback(OnCloseClick);

        _resultCallback = null;
        _toStudyCallback = null;

        if (_noMoney != null)
        {
            _noMoney.UnloadAudioData();
            _noMoney = null;
        }
    }

    public void Show(Sprite sprite, HeadDressData data, Callback<bool> result,Callback toStudy)
    {
        _headDressData = data;
        _headDressImg.sprite = sprite;
        _coinTxt.text = _headDressData.Coin.ToString();

        // OnOkClick switches the coin text, warning text and button label in place, so each Show
        // resets them from any earlier showing.
        _coinTxt.gameObject.SetActive(true);
        _noMoneyTxt.gameObject.SetActive(false);

        _okBtnTxt.text = "确定兑换";
        
        _toStudyCallback = toStudy;

        _resultCallback = result;
        gameObject.SetActive(true);
        _isCanClick = true;
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }

    #region Action
    void OnOkClick()
    {
        if (_isCanClick == false)
            return;

        // This is the second click of the not-enough-coins flow. The warning is already visible,
        // so the click goes to the study callback instead of buying. Clicks stay disabled until
        // the next Show.
        if (_noMoneyTxt.gameObject.activeSelf)
        {
            _isCanClick = false;
            if (_toStudyCallback != null)
            {
                _toStudyCallback();
            }
            return;
        }

        // The first click without enough coins only switches the window into the warning state and
        // relabels the button, with no request sent. For example, 30 coins against a price of 50
        // lands here.
        if (ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal < _headDressData.Coin)
        {
            AudioManager.Instance.PlaySound(_noMoney);
            _coinTxt.gameObject.SetActive(false);
            _noMoneyTxt.gameObject.SetActive(true);

            _okBtnTxt.text = "去学习";
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        _isCanClick = false;
        // The listener is registered inside the load callback, just before the request, and
        // BuyHeadDressResult removes it so only one reply is handled.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            BroadcastManager.AddListener<NetResultData>((ushort)EBroadcastEvents.BuyHeadDress, BuyHeadDressResult);
            ProxyTask.Instance.OnBuyHeadDress(_headDressData.Id);
        });
    }

    public void BackPressed()
    {
        OnCloseClick();
    }

    void OnCloseClick()
    {
        if (_isCanClick == false)
            return;
        _isCanClick = false;
        Hide();
        if (_resultCallback != null)
        {
            _resultCallback(false);
        }
    }
    #endregion

    /// <summary>
    /// Hides the window without invoking the result callback, so the caller gets no true or false
    /// for this exchange.
    /// </summary>
    public void OnLoginDone(bool result)
    {
        _isCanClick = false;
        Hide();
    }

    void BuyHeadDressResult(NetResultData result)
    {
        BroadcastManager.RemoveListener<NetResultData>((ushort)EBroadcastEvents.BuyHeadDress, BuyHeadDressResult);

        // On failure the loading UI closes and clicks are re-enabled so the user can retry. On
        // success the window hides and reports true, leaving the loading UI open for the caller's
        // follow-up equip request to close.
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            Hide();
            if (_resultCallback != null)
            {
                _resultCallback(true);
            }
        }
        else
        {
            if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
            {
                CommonUtil.ShowToast(result.Msg);
            }
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            _isCanClick = true;
        }
    }
}
