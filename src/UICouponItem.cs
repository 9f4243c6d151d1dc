/*
 * Displays one coupon from a CouponInfo and offers it either as a selectable toggle or with a use
 * button. Init must run first: it fills the texts and background and keeps a copy of the info,
 * which SetButtonShow reads to decide what to show.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICouponItem : MonoBehaviour {

    /// <summary>
    /// Values of CouponInfo.IsValid: 1 usable, 2 expired; any other value counts as unusable
    /// without the expired label.
    /// </summary>
    private const int CouponValid = 1;
    private const int CouponExpired = 2;

    [SerializeField]
    private Image _bg;

    [SerializeField]
    private Text _valueText;

    [SerializeField]
    private Text _nameText;

    [SerializeField]
    private Text _dateText;

    [SerializeField]
    private Text _descText;

    [SerializeField]
    private Text _stateText;

    [SerializeField]
    private GameObject _expireText;

    [SerializeField]
    private Toggle _chooseTge;
    
    [SerializeField]
    private Button _useBtn;

    [SerializeField]
    private Sprite[] _bgSprite;

    private CouponInfo _couponInfo;

    private Callback<bool, UICouponItem> _tgeValueChangedCallback;
    private Callback _useBtnClickCallback;

    public CouponInfo CouponInfo
    {
        get
        {
            return _couponInfo;
        }
    }

    public void Init(CouponInfo info)
    {
        //是否有效
        if(info.IsValid == CouponValid)
        {
            _bg.sprite = _bgSprite[1];
            _stateText.text = "可使用";
        }
        else
        {
            _bg.sprite = _bgSprite[0];
            _stateText.text = "不可使用";
        }

        // Rich text draws the currency sign at size 42 ahead of the value.
        _valueText.text = string.Format("<size=42>¥</size>{0}", info.Value);
        _nameText.text = info.Name;
        _descText.text = info.Desc;
        _dateText.text = info.ValidTime;

        _couponInfo = new CouponInfo(info);
    }

    public void SetToggleShow(bool isOn, Callback<bool, UICouponItem> valueChangeCallback)
    {
        _useBtn.gameObject.SetActive(false);
        _expireText.gameObject.SetActive(false);

        _chooseTge.gameObject.SetActive(true);
        // isOn is set before the listener is added, so on a first call the initial state is not
        // reported through the callback.
        _chooseTge.isOn = isOn;

        _tgeValueChangedCallback = valueChangeCallback;
        _chooseTge.onValueChanged.AddListener(OnChooseTgeValueChanged);
    }

    private void OnChooseTgeValueChanged(bool value)
    {
        if(_tgeValueChangedCallback != null)
            _tgeValueChangedCallback(value, this);
    }

    public void SetButtonShow(Callback clickCallback)
    {
        _chooseTge.gameObject.SetActive(false);

        // An unusable coupon gets no button; the expired label appears only for value 2.
        if(_couponInfo.IsValid != CouponValid)
        {
            _useBtn.gameObject.SetActive(false);
            _expireText.SetActive(_couponInfo.IsValid == CouponExpired);
        }
        else
        {
            _useBtn.gameObject.SetActive(true);
            _useBtn.onClick.AddListener(OnUseBtnClicked);

            _useBtnClickCallback = clickCallback;
        }
    }

    private void OnUseBtnClicked()
    {
        if(_useBtnClickCallback != null)
            _useBtnClickCallback();
    }
}
