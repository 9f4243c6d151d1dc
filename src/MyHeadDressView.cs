/*
 * Lists the head dresses the player owns, highlights the selected one and applies the selection on
 * OK. Init binds the owned-id list and sizes the scroller, and UpdateView selects the player's
 * current head dress. Clicks forward the id plus SetCurrentSelect to the registered handler, and
 * OnOkBtnClick sends the chosen id to the server. A successful buy reply resizes the scroller from
 * the same stored list, so Init must run before one arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class MyHeadDressView : BaseHeadView
{
    [SerializeField]
    private ResProvider _headDressResProvider;

    private YScroller _yScroller;
    private Callback<string, Callback<string>> _headDressClick;

    private List<string> _haveDressIdList;

    private string _currentSelectId;

    private void Awake()
    {
        _yScroller = GetComponent<YScroller>();
        _yScroller.SetOnCellViewShowCallback(SetCellView);
        BroadcastManager.AddListener<NetResultData>((ushort)PROTOCAL.REQUEST_BUY_HEAD_DRESS, OnBuyHeadDressDone);
    }

    private void OnDestroy()
    {
        BroadcastManager.RemoveListener<NetResultData>((ushort)PROTOCAL.REQUEST_BUY_HEAD_DRESS, OnBuyHeadDressDone);
    }

    public override void Init(bool isDataRequestSuccsee = true)
    {
        _haveDressIdList = ProxyTask.Instance.HeadDressInfo.HaveDressIdList;
        _yScroller.SetData(_haveDressIdList.Count);
    }

    private void OnBuyHeadDressDone(NetResultData netResult)
    {
        if (netResult.ErrorCode == EERRORCODE.RequestSuccess)
        {
            _yScroller.SetData(_haveDressIdList.Count);
        }
    }

    public override void UpdateView()
    {
        SetCurrentSelect(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.HeadDress);
    }

    private void SetCurrentSelect(string current)
    {
        _currentSelectId = current;
        // Refresh redraws the visible cells, and SetCellView marks the one whose id equals
        // _currentSelectId.
        _yScroller.Refresh();
    }

    public void SetHeadDressClick(Callback<string, Callback<string>> click)
    {
        _headDressClick = click;
    }

    /// <summary>
    /// The handler gets SetCurrentSelect as a callback, which it can call to move the highlight and
    /// refresh the list.
    /// </summary>
    private void OnHeadDressClick(int index)
    {
        _headDressClick?.Invoke(_haveDressIdList[index], SetCurrentSelect);
    }

    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        (cell as MyHeadDressItem).SetData(_headDressResProvider.GetSprite(_haveDressIdList[dataIndex]), _haveDressIdList[dataIndex] == _currentSelectId, OnHeadDressClick);
    }

    public override void OnOkBtnClick(Callback<bool> okFinishResult)
    {
        base.OnOkBtnClick(okFinishResult);

        // An id not in the owned list, including a null selection, fails without a request, and so
        // does a missing network; each case reports false.
        if (!_haveDressIdList.Contains(_currentSelectId))
        {
            XMDebug.Log("设置头像装扮id:" + _currentSelectId + "列表里没找到");
            okFinishResult?.Invoke(false);
            return;
        }
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            okFinishResult?.Invoke(false);
            return;
        }

        // The reply listener is added and the update sent only once the loading UI has opened. The
        // reply closes the loading UI, removes the listener and reports true on success or false
        // on failure, with the toast skipped when DealLoginException handles the code.
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
        {
            BroadcastManager.AddListener<NetResultData>((ushort)PROTOCAL.REQUEST_SET_HEAD_DRESS, OnSetHeadDressDone);
            ProxyTask.Instance.OnUpdateHeadDress(_currentSelectId);
        });

        void OnSetHeadDressDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            BroadcastManager.RemoveListener<NetResultData>((ushort)PROTOCAL.REQUEST_SET_HEAD_DRESS, OnSetHeadDressDone);
            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                CommonUtil.ShowToast(result.Msg);
                okFinishResult?.Invoke(true);
            }
            else
            {
                if (!LoginManager.Instance.DealLoginException(result.ErrorCode))
                {
                    CommonUtil.ShowToast(result.Msg);
                }
                okFinishResult?.Invoke(false);
            }
        }
    }
}
