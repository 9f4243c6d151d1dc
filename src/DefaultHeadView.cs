/*
 * Lists the default avatar sprites in a YScroller and sends the chosen avatar id to the server.
 * Awake collects the sprite names, Init sizes the scroller, and SetCellView marks the cell whose
 * id equals _currentSelectId. A cell click passes the id and SetCurrentSelect to the handler set
 * by SetHeadClick, so the selection moves only if that handler calls back. OnOkBtnClick sends the
 * selected id and reports the outcome through its callback. ShowGuide runs a two-click tutorial
 * over the first cell and the OK button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

/// <summary>
/// 默认头像
/// </summary>
public class DefaultHeadView : BaseHeadView
{
    [SerializeField]
    private ResProvider _headResProvider;

    private YScroller _yScroller;
    private List<string> _headIdList;

    private string _currentSelectId;
    /// <summary>
    /// Receives the clicked id plus a callback that commits the selection. The handler can decline
    /// by not invoking that callback.
    /// </summary>
    private Callback<string, Callback<string>> _headClick;

    private void Awake()
    {
        _yScroller = GetComponent<YScroller>();
        _headIdList = new List<string>();
        // The provider can hold repeated names, and duplicates are skipped so each id gets exactly
        // one cell. The list order follows the provider's order.
        foreach (var item in _headResProvider.GetAllSprite())
        {
            if (!_headIdList.Contains(item.ResName))
            {
                _headIdList.Add(item.ResName);
            }
        }
        _yScroller.SetOnCellViewShowCallback(SetCellView);
    }

    public override void Init(bool isDataRequestSuccsee = true)
    {
        _yScroller.SetData(_headIdList.Count);
    }

    public void SetHeadClick(Callback<string, Callback<string>> click)
    {
        _headClick = click;
    }

    public override void UpdateView()
    {
        // Each time the page is shown, the selection resets to the user's saved icon id, dropping
        // any earlier unsaved pick.
        SetCurrentSelect(ProxyPlayer.Instance.CurrentUserInfo.UserIconId);
    }

    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        (cell as DefaultHeadItem).SetData(
            _headResProvider.GetSprite(_headIdList[dataIndex]),
            _headIdList[dataIndex] == _currentSelectId, OnHeadClick);
    }

    void OnHeadClick(int index)
    {
        if (_headClick != null)
        {
            _headClick(_headIdList[index], SetCurrentSelect);
        }
    }

    void SetCurrentSelect(string id)
    {
        _currentSelectId = id;
        _yScroller.Refresh();
    }

    #region Action
    public override void OnOkBtnClick(Callback<bool> okFinishResult)
    {
        base.OnOkBtnClick(okFinishResult);

        // If nothing is selected, for example when the saved icon id is empty, the method reports
        // false at once without sending a request.
        if (string.IsNullOrEmpty(_currentSelectId))
        {
            XMDebug.LogError("设置头像id为空");
            if (okFinishResult != null)
            {
                okFinishResult(false);
            }
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            if (okFinishResult != null)
            {
                okFinishResult(false);
            }
            return;
        }

        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            //解决loadingShow与close不匹配问题
            Callback<NetResultData> updateUserIconResult = null;
            // The variable is declared as null first so the lambda can refer to itself and
            // unregister on its first reply. This keeps one loading close paired with the one
            // loading open.
            updateUserIconResult = (result) =>
            {
                BroadcastManager.RemoveListener<NetResultData>((ushort)EBroadcastEvents.UpdateUserIcon, updateUserIconResult);
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

                if (result.ErrorCode == EERRORCODE.RequestSuccess)
                {
                    CommonUtil.ShowToast(result.Msg);

                    if (okFinishResult != null)
                    {
                        okFinishResult(true);
                    }
                   
                }
                else
                {
                    if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                    {
                        CommonUtil.ShowToast(result.Msg);
                    }
                    if (okFinishResult != null)
                    {
                        okFinishResult(false);
                    }
                }
            };
            BroadcastManager.AddListener<NetResultData>((ushort)EBroadcastEvents.UpdateUserIcon, updateUserIconResult);
            //--头像需要服务器验证--
            ProxyPlayer.Instance.UpdateUserIcon(_currentSelectId);
        });
    }
    #endregion

    //显示引导
    public override void ShowGuide(UIButton guideBtn, Vector2 okBtnPos, Callback<bool> result)
    {
        base.ShowGuide(guideBtn, okBtnPos, result);
        // An empty list ends the guide immediately with false.
        if (_headIdList.Count == 0)
        {
            result(false);
        }
        else
        {
            guideBtn.transform.position = _yScroller.GetItemContentPos(0);

            Callback xinShouYDOkClick = null;
            Callback xinShouYinDao = null;
            // The first guide click selects the first avatar and moves the guide button onto the
            // OK button. The second click saves the avatar and passes the server's outcome to
            // result.
            xinShouYinDao = () =>
            {
                OnHeadClick(0);
                guideBtn.RemoveClickCallback(xinShouYinDao);
                guideBtn.SetClickCallback(xinShouYDOkClick);
                guideBtn.transform.position = okBtnPos;
            };
            xinShouYDOkClick = () =>
            {
                UmengHandle.Instance.Event(UmengEvent.head_button, "0");
                guideBtn.RemoveClickCallback(xinShouYDOkClick);
                OnOkBtnClick((bo) => { result(bo); });
            };
            guideBtn.SetClickCallback(xinShouYinDao);
        }
    }
}
