/*
 * Shows the list of per-level rewards, lets the player claim the ones that are ready, and plays
 * the coin or item result. On intent, it loads every level row except level 0, sets up the rule
 * panel and scroller, and calls Init. Init reads the claimed and claimable level lists from
 * ProxyTask. GetAwardState compares each row against those lists to decide how the row is drawn
 * and what a click does. A claim registers a one-shot broadcast listener before asking the server.
 * The reply updates the coin total or opens the item panel. A successful re-login refetches the
 * lists and runs Init again.
 */
using UnityEngine;
using UnityFramework;
using UnityEngine.UI; 
using System;
using System.Collections.Generic;

public class UILevelReward : UIBase
{
    [SerializeField] private GameObject _guide;
    [SerializeField] private LevelRewardItem _guideItem;
    [SerializeField] private UIButton _returnBtn;
    [SerializeField] private UIButton _helpBtn;
    [SerializeField] private CoinDisplayer _coinDisplayer;
    [SerializeField] private YScroller _yScroller;
    [SerializeField] private LevelRewardRulePanel _rulePanel;
    [SerializeField] private GameObject _coinAwardPanel;
    [SerializeField] private Text _rewardCoinTxt;
    [SerializeField] private LevelRewardItemPanel _levelRewardItemPanel;
    [SerializeField] private ResProvider _resProvider;
    [SerializeField] private Transform _ruleFrame;
    [SerializeField] private Transform _itemRewardFrame;

    /// <summary>
    /// Rows shown in the scroller, in the order the XML manager returns them; scroller index i maps
    /// to _userLevelDatas[i].
    /// </summary>
    private List<UserLevelData> _userLevelDatas;
    /// <summary>
    /// Assigned directly from ProxyTask in Init, with no copy made here; GetAwardState reads these
    /// two lists every time a row is drawn.
    /// </summary>
    private List<int> _havedGetLevelId;
    private List<int> _waitGetLevelId;
    /// <summary>
    /// True while the first-claim guide is on screen; OnReturnClick, and so the back key, is
    /// ignored until the guide item is tapped.
    /// </summary>
    private bool _isShowingGuide;

    private EUITYPE _enterType = EUITYPE.Task;
    private const string SAVE_KEY_GET_REWARD_GUIDE = "GetLevelRewardGuide";//是否领取奖励引导完成
    public override void OnCreate()
    {
        base.OnCreate();
        AdapterUI();
        AddListener();
    }

    /// <summary>
    /// 屏幕分辨率小于720时缩小规则框和奖励框
    /// </summary>
    private void AdapterUI()
    {
        if(UIRoot.UIRootSize.y < 720)
        {
            // Scales both frames by screen height over 720, so a 540-high root gives 0.75; at 720
            // or more they keep their size.
            float s = UIRoot.UIRootSize.y / 720;
            _ruleFrame.transform.localScale *= s;
            _itemRewardFrame.transform.localScale *= s;
        }
    }

    private void AddListener()
    {
        _returnBtn.SetClickCallback(OnReturnClick);
        _helpBtn.SetClickCallback(OnHelpClick);
        // Kept for the lifetime of the view and removed in RemoveListener, so a re-login while
        // this screen is open triggers OnLoginDone.
        BroadcastManager.AddListener<bool>(CmdConfig.C2SLogin, OnLoginDone);
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);

        if(intent.ExistExtra("EnterType"))
        {
            // Remembers where the player came from, so return and failure paths can go back there;
            // without the extra it stays Task.
            _enterType = (EUITYPE)intent.GetExtra("EnterType");
        }

        _userLevelDatas = new List<UserLevelData>(XmlManager.Instance.UserLevelData.GetAllUserLevelDatas());
        var v = XmlManager.Instance.UserLevelData.GetUserLevelDataByLevel(0);
        if(v != null)
        {
            // The level 0 row is dropped, so it never gets a cell or counts toward any index.
            _userLevelDatas.Remove(v);
        }
        _rulePanel.Init(_userLevelDatas, _resProvider, new Callback(RulePanelFinish));
        _yScroller.SetOnCellViewShowCallback(SetCellView);
        AudioManager.Instance.PlaySound(_resProvider.GetAudioClip("Welcome"));
        // Init also runs again after a re-login, which is why the list setup above sits outside
        // it.
        Init();
    }

    private void Init()
    {
        _coinAwardPanel.gameObject.SetActive(false);
        _levelRewardItemPanel.gameObject.SetActive(false);
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, false);
        _havedGetLevelId = ProxyTask.Instance.LevelRewardInfo.HavedGetRewardIdList;
        _waitGetLevelId = ProxyTask.Instance.LevelRewardInfo.WaitGetRewardIdList;
        // Rows must exist in the scroller before SetScrollerLocation jumps and SetGuide asks for a
        // row position.
        UpdateView();
        SetScrollerLocation();
        SetGuide();
    }

    /// <summary>
    /// 有可领取的奖励时滚动到第一个可领取奖励,否则滚动到当前等级奖励
    /// </summary>
    private void SetScrollerLocation()
    {
        int index = GetWaitAwardIndex();//第一个可领取奖励index
        if(index == -1)
        {
            // With nothing to claim, it uses the player's level minus one as the row: level 5
            // jumps to row 4.
            index = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel - 1;
        }
        _yScroller.JumpToPos(index, 0);
    }

    /// <summary>
    /// 得到第一个可领取奖励index
    /// </summary>
    /// <returns></returns>
    private int GetWaitAwardIndex()
    {
        // Stays -1 when the lists are absent or no row is claimable; callers test for -1.
        int index = -1;
        if (_userLevelDatas != null)
        {
            for (int i = 0; i < _userLevelDatas.Count; i++)
            {
                if (GetAwardState(_userLevelDatas[i]) == AwardState.WaitGet)
                {
                    index = i;
                    break;
                }
            }
        }
        return index;
    }
    
    private void SetGuide()
    {
        // The guide runs at most once per device: the key is written as soon as the guide is
        // shown, even if it is never tapped.
        if(!PlayerPrefs.HasKey(SAVE_KEY_GET_REWARD_GUIDE))
        {
            var index = GetWaitAwardIndex();
            if (index != -1)
            {

                _isShowingGuide = true;
                // The position is read at end of frame, after this frame's scroller updates, then
                // copied onto the guide item placed over the real row.
                Delay.DelayEndOfFrame(this, () =>_guideItem.transform.position = _yScroller.GetItemContentPos(index));
                // Tapping the guide item claims the row through OnAwardClick, then hides the guide
                // and unlocks the return button.
                _guideItem.SetData(_resProvider, _userLevelDatas[index],GetAwardState(_userLevelDatas[index]),(int idx)=> {
                    OnAwardClick(idx);
                    _guide.SetActive(false);
                    _isShowingGuide = false;
                });
                _guideItem.DataIndex = index;
                _guide.SetActive(true);
                PlayerPrefs.SetInt(SAVE_KEY_GET_REWARD_GUIDE, 1);
            }
        }
    }

    private void UpdateView()
    {
        _yScroller.SetData(_userLevelDatas.Count);
    }

   
    /// <summary>
    /// 返回
    /// </summary>
    private void OnReturnClick()
    {
       
        if (!_handelAble || _isShowingGuide)
        {
            return;
        }
        UmengHandle.Instance.Event(UmengEvent.prize_return);
        _handelAble = false;
        // When entered from TeachLevelChoose, it reopens that screen flagged as a return from game
        // and closes this view by type once it has loaded; every other entry type goes through
        // GoToUI.
        if(_enterType== EUITYPE.TeachLevelChoose)
        {
            var intent = new UIIntent(EUITYPE.TeachLevelChoose);
            intent.PutExtra("isBackFromGame", true);
            intent.LoadDoneCallback = (UIBase ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.LevelReward);
            };
            UIManager.Instance.OpenUI(intent);
        }
        else
        {
            GoToUI(_enterType);
        }
      
    }

    private void OnHelpClick()
    {
        if (!_handelAble)
        {
            return;
        }
        UmengHandle.Instance.Event(UmengEvent.prize_shuoming);
        _handelAble = false;
        // Input stays locked until the rule panel calls RulePanelFinish.
        _rulePanel.Show();
    }

    /// <summary>
    /// 奖励点击
    /// </summary>
    /// <param name="index"></param>
    private void OnAwardClick(int index)
    {
        if (!_handelAble)
        {
            return;
        }

        // Only WaitGet talks to the server; the other states just give feedback.
        switch (GetAwardState(_userLevelDatas[index]))
        {
            case AwardState.NoCanGet:
                CommonUtil.ShowToast("等级不够哦，快去学习吧");
                AudioManager.Instance.PlaySound(_resProvider.GetAudioClip("NoCanGet"));
                break;
            case AwardState.WaitGet:
                // Without a network connection the click ends here, and input stays unlocked.
                if(!CmdNetStageWarring.CheckNetStage())
                {
                    CmdNetStageWarring.ShowNoneNetWorkToast();
                    return;
                }

                _handelAble = false;
                // The listener is added before the loading UI opens, and the request goes out only
                // once that UI has loaded, so the reply cannot arrive unheard.
                BroadcastManager.AddListener<NetResultData>(CmdConfig.C2SGETLEVELREWARD, OnGetLevelRewardDone);
                UIManager.Instance.OpenUI(EUITYPE.LoadingSimple,(UIBase ui)=> {
                  
                    ProxyTask.Instance.OnGetLevelRewardFormServer(_userLevelDatas[index].Level);
                });
                break;
            case AwardState.HavedGet:
                CommonUtil.ShowToast("已领取");
                break;
        }
    }

    private void OnGetLevelRewardDone(NetResultData result)
    {
        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
        // The listener is removed on the first reply, so each claim click registers exactly one.
        BroadcastManager.RemoveListener<NetResultData>(CmdConfig.C2SGETLEVELREWARD, OnGetLevelRewardDone);
        if (result.ErrorCode == EERRORCODE.RequestSuccess)
        {
            // Redraws the visible cells so the claimed row picks up its new state from the
            // ProxyTask lists.
            _yScroller.Refresh();
            var level = HashtableUtility.GetSafeIntValue(result.ResultData, "level");
            var value = XmlManager.Instance.UserLevelData.GetUserLevelDataByLevel(level);
            if (value != null)
            {
                // A level with a coin reward shows coins; otherwise it is treated as an item
                // reward.
                bool isGetCion = value.CoinReward > 0;//获取的是否是金币
                if (isGetCion)
                {
                    int total = HashtableUtility.GetSafeIntValue(result.ResultData, "coin_total");
                    ShowCoinReward(total);
                }
                else
                {
                    ShowItemReward(value);
                }
            }
            else
            {
                XMDebug.LogError("等级不存在",level);
            }
            UmengHandle.Instance.Event(UmengEvent.prize_lingqu);
        }
        else if(LoginManager.Instance.DealLoginException(result.ErrorCode))
        {
            
        }
        else
        {
            CommonUtil.ShowToast(result.Msg);
        }
        // Input is unlocked on every reply path, including errors and login exceptions.
        _handelAble = true;
    }

    private void ShowCoinReward(int coinTotal)
    {
        // Shows the gain as the server total minus the local total, clamped at zero: server 150
        // and local 100 gives "X50".
        _rewardCoinTxt.text = "X" + Mathf.Clamp(coinTotal - ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, 0, int.MaxValue);
        _coinAwardPanel.gameObject.SetActive(true);
        AudioManager.Instance.PlaySound(_resProvider.GetAudioClip("GetCoin"));
        // Only after the gain is computed does the local total take the server value, get saved,
        // and get shown.
        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = coinTotal;
        ProxyPlayer.Instance.SaveLocalUserInfo();
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, false);
        // The coin panel hides itself after 2 seconds; OnBackPressed swallows the back key while
        // it is visible.
        Delay.DelayInvoke(this, () =>
        {
            _handelAble = true;
            _coinAwardPanel.gameObject.SetActive(false);
        }, 2);
    }

    private void ShowItemReward(UserLevelData levelData)
    {
        if(levelData.ItemRewardType != 0)
        {
            // The sprite name is the award type's enum name followed by the item id.
            var sp = _resProvider.GetSprite(((AwardType)levelData.ItemRewardType).ToString() + levelData.ItemRewardId);
            _levelRewardItemPanel.Show(sp,(AwardType)levelData.ItemRewardType, OnRewardItemOkClick);
        }
        else
        {
            // An ItemRewardType of 0 means the level has neither coins nor an item.
            XMDebug.LogError("错误：没有奖币奖励也没有物品奖励",levelData.Id);
        }
    }

    private void OnRewardItemOkClick(AwardType awardType)
    {
        // HeadDress opens the head-dress screen and the three building types open the city list;
        // any other type leaves this view open.
        if(awardType == AwardType.HeadDress)
        {
            GoToUI(EUITYPE.HeadDress);
        }
        else if(awardType == AwardType.Roof || awardType == AwardType.House || awardType == AwardType.Decorate)
        {
            GoToUI(EUITYPE.MathWorldCityList);
        }

    }
  
    private void RulePanelFinish()
    {
        _handelAble = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        RemoveListener();
    }

    public override void OnResume()
    {
        _handelAble = true;
    }

    public override void OnBackPressed()
    {
        // The back key closes the topmost overlay first, rule panel before item panel, and returns
        // from the screen only when none is open.
        if (_rulePanel.gameObject.activeSelf)
        {
            _rulePanel.OnBackPressed();
            return;
        }
        if (_levelRewardItemPanel.gameObject.activeSelf)
        {
            _levelRewardItemPanel.OnBackPressed();
            return;
        }
        if (_coinAwardPanel.gameObject.activeSelf)
        {
            return;
        }
        OnReturnClick();
    }

    private void RemoveListener()
    {
        _returnBtn.RemoveClickCallback(OnReturnClick);
        _helpBtn.RemoveClickCallback(OnHelpClick);
        BroadcastManager.RemoveListener<bool>(CmdConfig.C2SLogin, OnLoginDone);
    }

    /// <summary>
    /// Cell设置
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="dataIndex"></param>
    private void SetCellView(YScrollerCellView cell, int dataIndex)
    {
        // Every cell in this scroller is expected to be a LevelRewardItem.
        LevelRewardItem item = cell as LevelRewardItem;
        item.SetData(_resProvider, _userLevelDatas[dataIndex], GetAwardState(_userLevelDatas[dataIndex]),OnAwardClick);
    }

    /// <summary>
    /// 获得奖励状态
    /// </summary>
    /// <param name="levelData"></param>
    /// <returns></returns>
    private AwardState GetAwardState(UserLevelData levelData)
    {
        AwardState awardState = AwardState.NoCanGet;
        // A level is checked against the claimable list first, so a level in both lists shows as
        // WaitGet; a level in neither is NoCanGet.
        if (_waitGetLevelId.Contains(levelData.Level))
        {
            awardState = AwardState.WaitGet;
        }
        else if (_havedGetLevelId.Contains(levelData.Level))
        {
            awardState = AwardState.HavedGet;
        }
        return awardState;
    }


    private void GoToUI(EUITYPE uITYPE)
    {
        _handelAble = false;
        var intent = new UIIntent(uITYPE);
        intent.LoadDoneCallback = (UIBase ui) =>
        {
            // This instance closes only after the target UI reports it has loaded.
            UIManager.Instance.CloseUI(this);
        };
        UIManager.Instance.OpenUI(intent);
    }

    private void OnLoginDone(bool result)
    {
        if (result)
        {
            if(_levelRewardItemPanel.gameObject.activeSelf)
            {
                _levelRewardItemPanel.OnLoginDone(result);
            }
            // Input stays locked until the refetched reward info arrives.
            _handelAble = false;
            GetTaskRewardInfo();
        }
    }

    private void GetTaskRewardInfo()
    {
        BroadcastManager.AddListener<NetResultData>(CmdConfig.C2SGETLEVELREWARDINFO, OnGetLevelRewardInfoDone);
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (UIBase ui) =>
        {
            ProxyTask.Instance.OnGetLevelRewardInfoFormServer();
        });

        // A local function, so the same delegate instance is passed to both AddListener and
        // RemoveListener.
        void OnGetLevelRewardInfoDone(NetResultData result)
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
            BroadcastManager.RemoveListener<NetResultData>(CmdConfig.C2SGETLEVELREWARDINFO, OnGetLevelRewardInfoDone);

            if (result.ErrorCode == EERRORCODE.RequestSuccess)
            {
                // Success rebuilds the whole view from the new lists; failure leaves for the
                // screen the player entered from.
                Init();
                _handelAble = true;
            }
            else
            {
                CommonUtil.ShowToast("网络不太好哦");
                GoToUI(_enterType);
            }
        }
    }

}
