/*
 * Lists every level's grade sprite, level and experience in a scroller, one LevelRewardRuleItem
 * per UserLevelData. Init stores the data and callback and sizes the scroller, and Show opens the
 * panel scrolled to the start. Closing by button or back press hides the panel and then runs the
 * finish callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelRewardRulePanel : MonoBehaviour
{
    [SerializeField]
    private YScroller _yScroller;
    [SerializeField]
    private UIButton _closeBtn;

    private List<UserLevelData> _userLevelDatas;
    private ResProvider _resProvider;
    private Callback _finishCallback;

    private void Awake()
    {
        _closeBtn.SetClickCallback(OnCloseClick);
    }

    private void OnDestroy()
    {
        _closeBtn.RemoveClickCallback(OnCloseClick);
    }

    /// <summary>
    /// The scroller is configured while the object is active, and the panel is left hidden
    /// afterward, so only Show makes it visible.
    /// </summary>
    public void Init(List<UserLevelData> levelDatas, ResProvider res, Callback finish)
    {
        _userLevelDatas = levelDatas;
        _resProvider = res;
        _finishCallback = finish;
        gameObject.SetActive(true);
        _yScroller.SetOnCellViewShowCallback(SetCellView);
        _yScroller.SetData(_userLevelDatas.Count);
        gameObject.SetActive(false);
    }

    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        (cell as LevelRewardRuleItem).SetData(_resProvider.GetSprite("Grade" + _userLevelDatas[dataIndex].Level), _userLevelDatas[dataIndex].Level, _userLevelDatas[dataIndex].Exp);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _yScroller.JumpToPos(0, 0);
    }

    private void OnCloseClick()
    {
        gameObject.SetActive(false);
        _finishCallback?.Invoke();
    }

    public void OnBackPressed()
    {
        OnCloseClick();
    }
}
