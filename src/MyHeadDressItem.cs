/*
 * Cell for an owned head dress: SetData sets the icon and selection marker and stores the tap
 * callback, which receives this cell's DataIndex when the button attached in Awake is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyHeadDressItem : YScrollerCellView
{
    [SerializeField]
    private Image _headIcon;
    [SerializeField]
    private GameObject _selectObj;
    [SerializeField]
    private UIButton _btn;

    private Callback<int> _onClickCallback;

    void Awake()
    {
        _btn.SetClickCallback(OnBtnClick);
    }

    public void SetData(Sprite head, bool isSelect, Callback<int> onClick)
    {
        _headIcon.sprite = head;
        _selectObj.SetActive(isSelect);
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
