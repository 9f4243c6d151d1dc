/*
 * Runs a store page that lists priced head dresses, previews the chosen one, and either equips it
 * or buys it first through BuyHeadDressWindow. Init builds the list from configuration data and
 * the owned id list. SetCellView draws each cell with its selected flag, owned flag and price.
 * Clicks go to the handler set through SetHeadDressClick, which commits the selection by calling
 * SetCurrentSelect. OnOkBtnClick opens the buy window for unowned entries, and a successful
 * purchase triggers the same equip request that owned entries send directly. The equip reply is
 * handled by one self-removing listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

/// <summary>
/// 装扮商店
/// </summary>
public class HeadDressStoreView : BaseHeadView
{
    [SerializeField]
    private ResProvider _headDressResProvider;
    [SerializeField]
    private BuyHeadDressWindow _buyHeadDressWindow;

    private YScroller _yScroller;
    private List<HeadDressData> _headDressDatas;
    private string _currentSelectId;

    /// <summary>
    /// Holds the owned ids. It decides the owned flag on each cell and which branch OnOkBtnClick
    /// takes.
    /// </summary>
    private List<string> _haveHeadDressIdList;

    private Callback<string, Callback<string>> _headDressClick;
    private Callback _teachLevelChooseClick;

    private void Awake()
    {
        _buyHeadDressWindow.gameObject.SetActive(false);
        _yScroller = GetComponent<YScroller>();
        _yScroller.SetOnCellViewShowCallback(SetCellView);       
    }

    public override void Init(bool isDataRequestSuccsee = true)
    {
        // The list is rebuilt on every call. When the data request failed it stays empty and the
        // scroller shows no cells.
        _headDressDatas = new List<HeadDressData>();

        if (isDataRequestSuccsee)
        {
            List<HeadDressData> allHeadDressDatas = XmlManager.Instance.HeadDressXToData.GetAllHeadDressDatas();
            _haveHeadDressIdList = ProxyTask.Instance.HeadDressInfo.HaveDressIdList;

            List<HeadDressData> haveHeadDressDatas = new List<HeadDressData>();
            // Entries with a price of zero or less are excluded entirely. Unowned entries are kept
            // in configuration order.
            for (int i = 0; i < allHeadDressDatas.Count; i++)
            {
                if (allHeadDressDatas[i].Coin > 0)
                {
                    if (!_haveHeadDressIdList.Contains(allHeadDressDatas[i].Id))
                        _headDressDatas.Add(allHeadDressDatas[i]);//未拥有的装扮列表
                    else
                        haveHeadDressDatas.Add(allHeadDressDatas[i]);//已拥有的装扮列表
                }
            }

            // Owned entries are appended in the order of the owned id list, not configuration
            // order. For example, configuration A(10), B(0), C(5), D(20) with owned ids D, C gives
            // the list A, D, C, and B is dropped for its zero price.
            for (int i = 0; i < _haveHeadDressIdList.Count; i++)
            {
                for (int j = 0; j < haveHeadDressDatas.Count; j++)
                {
                    if (_haveHeadDressIdList[i] == haveHeadDressDatas[j].Id)
                    {
                        _headDressDatas.Add(haveHeadDressDatas[j]);//已拥有的装扮按顺序放在数组最后
                        break;
                    }
                }
            }
        }

        _yScroller.SetData(_headDressDatas.Count);
    }

    public override bool BackPressedEvent()
    {
        // While the buy window is open, the back press closes that window and is reported as
        // consumed.
        if (_buyHeadDressWindow.gameObject.activeSelf)
        {
            _buyHeadDressWindow.BackPressed();
            return true;
        }
        return false;
    }

    public void SetHeadDressClick(Callback<string, Callback<string>> click)
    {
        _headDressClick = click;
    }

    public void SetToTeachLevelChooseClick(Callback click)
    {
        _teachLevelChooseClick = click;
    }

    public override void UpdateView()
    {
        SetCurrentSelect(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.HeadDress);
    }

    void SetCurrentSelect(string current)
    {
        _currentSelectId = current;
        //存在购买装扮成功后刷新套用框的操作，所以需要调用refresh
        _yScroller.Refresh();
    }

    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        (cell as HeadDressStoreItem).SetData(
            _headDressResProvider.GetSprite(_headDressDatas[dataIndex].Id),
            _headDressDatas[dataIndex].Id == _currentSelectId,
            _haveHeadDressIdList.Contains(_headDressDatas[dataIndex].Id),
            _headDressDatas[dataIndex].Coin,
            OnHeadDressClick);
    }

    void OnHeadDressClick(int index)
    {
        if (_headDressClick != null)
        {
            _headDressClick(_headDressDatas[index].Id, SetCurrentSelect);
        }
    }

    void ToTeachLevelChooseCallback()
    {
        if (_teachLevelChooseClick != null)
        {
            _teachLevelChooseClick();
        }
    }

    /// <summary>
    /// Searches linearly over the displayed list only. An empty selection, or an id not in the list
    /// such as a zero-price dress, yields null.
    /// </summary>
    HeadDressData GetHeadDressDataById(string id)
    {
        for (int i = 0; i < _headDressDatas.Count; i++)
        {
            if (_headDressDatas[i].Id == id)
                return _headDressDatas[i];
        }
        return null;
    }

    #region Action
    public override void OnOkBtnClick(Callback<bool> okFinishResult)
    {
        base.OnOkBtnClick(okFinishResult);

        // The handler is built before the branch so the buy route and the owned route share it. It
        // unregisters itself on its first reply and closes the loading UI whatever the result.
        Callback<NetResultData> updateHeadDressResult = null;
        updateHeadDressResult = (netResult) =>
        {
            BroadcastManager.RemoveListener<NetResultData>((ushort)EBroadcastEvents.UpdateHeadDress, updateHeadDressResult);

            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

            if (netResult.ErrorCode == EERRORCODE.RequestSuccess)
            {
                CommonUtil.ShowToast(netResult.Msg);
                if (okFinishResult != null)
                {
                    okFinishResult(true);
                }
            }
            else
            {
                if (!LoginManager.Instance.DealLoginException(netResult.ErrorCode))
                {
                    CommonUtil.ShowToast(netResult.Msg);
                }

                if (okFinishResult != null)
                {
                    okFinishResult(false);
                }
            }
        };

        HeadDressData data = GetHeadDressDataById(_currentSelectId);
        if (data == null)
        {
            XMDebug.Log("兑换头像设置头像装扮id:" + _currentSelectId + "列表里没找到");

            if (okFinishResult != null)
            {
                okFinishResult(false);
            }

            return;
        }

        if (!_haveHeadDressIdList.Contains(_currentSelectId))
        {
            //没有拥有 打开兑换确认界面
            _buyHeadDressWindow.Show(_headDressResProvider.GetSprite(data.Id), data, (result) => {
                // True means the purchase succeeded, so the equip request follows at once. The
                // loading UI opened by the buy window stays up until updateHeadDressResult closes
                // it. Refresh redraws the cells after the purchase.
                if (result)
                {
                    BroadcastManager.AddListener<NetResultData>((ushort)EBroadcastEvents.UpdateHeadDress, updateHeadDressResult);
                    ProxyTask.Instance.OnUpdateHeadDress(_currentSelectId);

                    _yScroller.Refresh();
                }
                else
                {
                    if (okFinishResult != null)
                    {
                        okFinishResult(false);
                    }
                }
            }, ToTeachLevelChooseCallback);
        }
        else
        {

            // Only the owned route checks the network here. The buy route relies on
            // BuyHeadDressWindow checking before it purchases.
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                if (okFinishResult != null)
                {
                    okFinishResult(false);
                }
                return;
            }

            //已经拥有了 直接请求换装 默认换装处理的结果为弹窗
            UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (ui) =>
            {
                BroadcastManager.AddListener<NetResultData>((ushort)EBroadcastEvents.UpdateHeadDress, updateHeadDressResult);
                ProxyTask.Instance.OnUpdateHeadDress(_currentSelectId);
            });
        }
    }

    public override void OnLoginDone(bool result)
    {
        base.OnLoginDone(result);
        // Login completion is forwarded only while the buy window is shown, and that window then
        // hides without reporting a result.
        if (_buyHeadDressWindow.gameObject.activeSelf)
        {
            _buyHeadDressWindow.OnLoginDone(result);
        }
    }
    #endregion

    //显示引导
    public override void ShowGuide(UIButton guideBtn, Vector2 okBtnPos, Callback<bool> result)
    {
        base.ShowGuide(guideBtn, okBtnPos, result);
        if (_headDressDatas.Count == 0)
        {
            result(false);
        }
        else
        {
            guideBtn.transform.position = _yScroller.GetItemContentPos(0);
            // This is a one-step guide. The click selects the first listed entry and reports true
            // at once, without any purchase or equip request.
            guideBtn.SetClickCallback(() =>
            {
                OnHeadDressClick(0);

                result(true);
            }
           );
        }
    }
}
