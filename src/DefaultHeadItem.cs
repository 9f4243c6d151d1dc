/*
 * Shows one selectable head image in a scroller cell and, on tap, reports the cell's DataIndex
 * through the callback last passed to SetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultHeadItem  : YScrollerCellView {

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
    void OnDestroy()
    {
        _btn.RemoveClickCallback(OnBtnClick);
    }

    /// <summary>
    /// Each call replaces the stored click callback, so a tap reports to whichever caller filled
    /// the cell last.
    /// </summary>
    public void SetData(Sprite head, bool isSelect,Callback<int> onClick)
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
