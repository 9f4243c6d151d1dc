/*
 * GM payment panel that shows whether the player currently has lesson authority, opens the
 * PaySetting screen with a fixed product id for either buy button, and can invert the local
 * purchase state. Button listeners are attached once in Start. The status label is refreshed from
 * ProxyPlayer on every OnEnable, which on first activation runs before Start.
 */
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

public class GMPay : MonoBehaviour {
    [SerializeField]
    private Button _btnBuy1;
    [SerializeField]
    private Button _btnBuy2;
    [SerializeField]
    private Button _btnPay;
    [SerializeField]
    private Button _changePayBtn;
    [SerializeField]
    private Text _payStateTxt;

    [SerializeField]
    private Dropdown _payResultCode;
    [SerializeField]
    private Dropdown _payResultState;
    [SerializeField]
    private Toggle _payResultNeedShow;

    private bool _isAddListener = false;

    void Start()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _changePayBtn.onClick.AddListener(OnChangePayBtnClick);
            _btnBuy1.onClick.AddListener(OnBtnBuy1Click);
            _btnBuy2.onClick.AddListener(OnBtnBuy2Click);
            _btnPay.onClick.AddListener(OnBtnPayClick);
        }
    }
    void OnEnable()
    {
        SetShow();
    }
    void OnDestroy()
    {
        if (_isAddListener)
        {
            _changePayBtn.onClick.RemoveListener(OnChangePayBtnClick);
            _btnBuy1.onClick.RemoveListener(OnBtnBuy1Click);
            _btnBuy2.onClick.RemoveListener(OnBtnBuy2Click);
            _isAddListener = false;
        }
    }

    void SetShow()
    {
        _payStateTxt.text = ProxyPlayer.Instance.HasLessonAuthory ? "已购买" : "未购买";
    }
    void OnBtnBuy1Click()
    {
        UIIntent intent = new UIIntent(EUITYPE.PaySetting);
        // The product id travels as the "productid" extra of the intent, and BuyPage is closed
        // after PaySetting has been asked to open.
        intent.PutExtra("productid", "6");
        UIManager.Instance.OpenUI(intent);
        UIManager.Instance.CloseUI(EUITYPE.BuyPage);
    }

    void OnBtnBuy2Click()
    {
        UIIntent intent = new UIIntent(EUITYPE.PaySetting);
        intent.PutExtra("productid", "7");
        UIManager.Instance.OpenUI(intent);
        UIManager.Instance.CloseUI(EUITYPE.BuyPage);
    }

    void OnBtnPayClick()
    {
    }
    void OnChangePayBtnClick()
    {
        // hasQixi is the inverse of the flag read at click time, and both the DueDate written and
        // the label are chosen from it, so the label shows the opposite of what SetShow would show
        // for the pre-click state.
        bool hasQixi = !ProxyPlayer.Instance.HasLessonAuthory;
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.DueDate = hasQixi ? "0" : "";
        _payStateTxt.text = hasQixi ? "已购买" : "未购买";
        Debug.Log("使用GM修改购买状态，duedate：" + ProxyPlayer.Instance.CurrentUserInfo.GameInfo.DueDate);
    }
}
