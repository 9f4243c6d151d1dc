/*
 * Store cell for one head dress that shows its icon and price, switches between the not-owned and
 * owned markers, shows the selection marker, and reports its DataIndex on tap through the callback
 * set in SetData.
 */
using UnityEngine;
using UnityEngine.UI;
public class HeadDressStoreItem : YScrollerCellView {

    [SerializeField]
    private GameObject _selectObj;
    [SerializeField]
    private Image _headDressIcon;
    [SerializeField]
    private GameObject _noBuy;
    [SerializeField]
    private Text _coinTxt;
    [SerializeField]
    private GameObject _haveBuy;
    [SerializeField]
    private UIButton _btn;

    private Callback<int> _onClickCallback;

    void Awake()
    {
        _btn.SetClickCallback(OnBtnClick);
    }
    void OnDestroy()
    {
        _btn.RemoveClickCallback(OnBtnClick);
    }
    public void SetData(Sprite sprite, bool isSelect, bool isHave, int coin, Callback<int> onClick)
    {
        _headDressIcon.sprite = sprite;
        // _noBuy and _haveBuy follow the same flag in opposite directions, so exactly one of them
        // is active after each call.
        _noBuy.SetActive(!isHave);
        _haveBuy.SetActive(isHave);
        _selectObj.SetActive(isSelect);
        _coinTxt.text = coin.ToString();
        _onClickCallback = onClick;
    }

    void OnBtnClick()
    {
        if (_onClickCallback != null)
        {
            _onClickCallback(DataIndex);
        }
    }
}
