/*
 * Builds and refreshes the task board screen. On creation it scales the layout for short screens,
 * wires the button callbacks and the login broadcast, and creates the dictionary of task rows.
 * Each time the screen becomes visible, Init hides every content panel. UpdateView then redraws
 * the user header, level bar, task content and coin total from the current player data.
 * _handelAble is cleared first, so the click handlers ignore input until the content load
 * finishes. UpdateAwardState swaps the level reward button's sprite and restarts its pulsing
 * animation whenever a level reward is waiting.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityFramework;

public partial class UITask : UIBase
{
    [SerializeField] private HeadDisplayer _headDisplayer;
    [SerializeField] private CoinDisplayer _coinDisplayer;
    [SerializeField] private EXPDisplayer _expDisplayer;
    [SerializeField] private Text _nameTxt;
    [SerializeField] private Image _sexImg;
    [SerializeField] private UIButton _editorInfoBtn;
    [SerializeField] private UIButton _levelRewardBtn;
    [SerializeField] private UIButton _headBtn;
    [SerializeField] private UIButton _returnBtn;
    [SerializeField] private EditUserInfo _editUser;
    [SerializeField] private Transform _editUserFrame;
    [SerializeField] private RectTransform _contentFrameRect;
    [SerializeField] private GameObject _coinAwardPanel;
    [SerializeField] private Text _coinAwardTxt;
    [SerializeField] private UIButton _toLoginBtn;
    [SerializeField] private GameObject _noLoginContent;
    [SerializeField] private UIButton _refreshTaskBtn;
    [SerializeField] private GameObject _getTaskFailContent;
    [SerializeField] private UIButton _getAllRewardBtn;
    [SerializeField] private GameObject _getAllRewardBgEnable;
    [SerializeField] private GameObject _getAllRewardBgDisable;
    [SerializeField] private Text _getAllRewardTxt;
    [SerializeField] private RectTransform _taskContent;
    [SerializeField] private GameObject _taskItemPrefab;
    [SerializeField] private RectTransform _taskParent;
    /// <summary>
    /// Maps each task id to its row on screen. It is refilled in UpdateContent and read when reward
    /// responses name the tasks to refresh. A duplicate id makes Add throw.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, TaskItem> _taskItemDic;
    #region Logic
    [SerializeField] private ResProvider _resProvider;
    /// <summary>
    /// Handles to the running pulse coroutine and its current tween, kept so UpdateAwardState can
    /// stop both before deciding again.
    /// </summary>
    private Coroutine _awardScaleCor;
    private DG.Tweening.Tweener _awardScaleTweener;

    [SerializeField] private RectTransform _scrollViewRect;
    public override void OnCreate()
    {
        base.OnCreate();
        AdapterUI();
        AddListener();
        _taskItemDic = new System.Collections.Generic.Dictionary<string, TaskItem>();
    }

    public override void OnVisible()
    {
        base.OnVisible();
        // Keeps input blocked until UpdateContent re-enables it, either after the task request
        // answers or after it shows the not-logged-in view.
        _handelAble = false;
        Init();
        UmengHandle.Instance.Event(UmengEvent.mission_enter);
    }

    /// <summary>
    /// 处理传入参数
    /// </summary>
    protected override void GetIntentHandle(UIIntent intent)
    {
        base.GetIntentHandle(intent);
        // The welcome sound plays only when the intent says the screen was entered from the main
        // menu; any other entry is silent.
        if (intent.ExistExtra("EnterType") && (EUITYPE)intent.GetExtra("EnterType") == EUITYPE.MainMenu)
        {
            AudioManager.Instance.PlaySound(_resProvider.GetAudioClip("Welcome"));
        }
    }

    public override void OnBackPressed()
    {
        // The back key closes the edit panel first. While the coin award panel is up, the key is
        // ignored, because ShowCoinAwardPanel hides that panel itself after its delay. Otherwise
        // the key acts like the return button, which is also gated by _handelAble.
        if (_editUser.gameObject.activeSelf)
        {
            _editUser.OnBackPressed();
        }
        else if (_coinAwardPanel.gameObject.activeSelf)
        {
            return;
        }
        else
        {
            OnReturnClick();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        RemoveListener();
    }

    /// <summary>
    /// On screens shorter than 720 units, the edit frame and scroll view are scaled down in
    /// proportion. The scroll view height is then set to fill from its anchored offset to the
    /// bottom, divided by the scale. Example: a root height of 600 gives scale 0.8333; with an
    /// anchored y of -100, the height is (600 - 100) / 0.8333 = 600 local units, which renders as
    /// 500.
    /// </summary>
    private void AdapterUI()
    {
        float adapterScale = 1;
        if (UIRoot.UIRootSize.y < 720f)
        {
            adapterScale = UIRoot.UIRootSize.y / 720f;
            // Multiplies the existing scale rather than replacing it, so any scale set in the
            // prefab is kept.
            _editUserFrame.transform.localScale *= adapterScale;
            _scrollViewRect.transform.localScale *= adapterScale;
        }

        float newHeight = (UIRoot.UIRootSize.y - Mathf.Abs(_scrollViewRect.anchoredPosition.y)) / adapterScale;
        _scrollViewRect.sizeDelta = new Vector2(_scrollViewRect.sizeDelta.x, newHeight);
    }

    private void AddListener()
    {
        _editorInfoBtn.SetClickCallback(OnEditorInfoClick);
        _levelRewardBtn.SetClickCallback(OnLevelRewardClick);
        _headBtn.SetClickCallback(OnHeadClick);
        _returnBtn.SetClickCallback(OnReturnClick);
        _toLoginBtn.SetClickCallback(OnToLoginClick);
        _refreshTaskBtn.SetClickCallback(OnRefreshTaskClick);
        _getAllRewardBtn.SetClickCallback(OnGetAllRewardClick);

        // LoginDone carries the login result. It is removed again in OnDestroy.
        BroadcastManager.AddListener<bool>((ushort)EBroadcastEvents.LoginDone, OnLoginDone);
    }

    private void RemoveListener()
    {
        _editorInfoBtn.RemoveClickCallback(OnEditorInfoClick);
        _levelRewardBtn.RemoveClickCallback(OnLevelRewardClick);
        _headBtn.RemoveClickCallback(OnHeadClick);
        _returnBtn.RemoveClickCallback(OnReturnClick);
        _toLoginBtn.RemoveClickCallback(OnToLoginClick);
        _refreshTaskBtn.RemoveClickCallback(OnRefreshTaskClick);
        _getAllRewardBtn.RemoveClickCallback(OnGetAllRewardClick);

        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastEvents.LoginDone, OnLoginDone);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Init()
    {
        _coinAwardPanel.gameObject.SetActive(false);
        _editUser.gameObject.SetActive(false);
        _taskContent.gameObject.SetActive(false);
        _getTaskFailContent.gameObject.SetActive(false);
        _noLoginContent.gameObject.SetActive(false);

        UpdateView();
    }

    /// <summary>
    /// 更新视图
    /// </summary>
    private void UpdateView()
    {
        UpdateUserInfo();
        UpdateLevelInfo();
        UpdateContent();
        _coinDisplayer.Init(GetUserInfo().GameInfo.CoinTotal, true);
    }

    /// <summary>
    /// 更新用户信息
    /// </summary>
    private void UpdateUserInfo()
    {
        var userInfo = GetUserInfo();
        _headDisplayer.Init(userInfo.UserIconId, userInfo.GameInfo.HeadDress, true, true);
        _nameTxt.text = userInfo.UserName;
        // A sex value of 2 shows the women icon; every other value shows the man icon.
        _sexImg.sprite = userInfo.UserSex == 2 ? _resProvider.GetSprite("Women") : _resProvider.GetSprite("Man");
    }

    /// <summary>
    /// 更新等级信息
    /// </summary>
    private void UpdateLevelInfo()
    {
        var userInfo = GetUserInfo();
        int grade = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel;
        int curEXP = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP;
        // The bar's maximum is the experience needed for the next level, looked up with grade + 1.
        int nextGradeMaxEXP = XmlManager.Instance.UserLevelData.GetLevelExp(grade + 1);

        _expDisplayer.SetData(grade, curEXP, nextGradeMaxEXP);
    }

    /// <summary>
    /// 更新奖品领取动画
    /// </summary>
    private void UpdateAwardState()
    {
        // Stops any previous pulse first, so repeated refreshes never leave two coroutines driving
        // the button. The live tween is killed without completing, and scale and rotation are
        // reset, so the button doesn't freeze mid-pulse.
        if (_awardScaleCor != null)
        {
            StopCoroutine(_awardScaleCor);
            if (_awardScaleTweener != null)
            {
                _awardScaleTweener.Kill(false);
                _levelRewardBtn.transform.localScale = Vector3.one;
                _levelRewardBtn.transform.eulerAngles = Vector3.zero;
            }
        }

        if (ProxyTask.Instance.TaskInfo.HaveWaitGetLevelReward)
        {
            _levelRewardBtn.GetComponent<Image>().sprite = _resProvider.GetSprite("HaveLevelAward");
            _awardScaleCor = StartCoroutine(AwardScale());
        }
        else
        {
            _levelRewardBtn.GetComponent<Image>().sprite = _resProvider.GetSprite("NoLevelAward");
        }

        // Resizes the button to whichever sprite was just assigned.
        _levelRewardBtn.GetComponent<Image>().SetNativeSize();
    }
    #endregion Logic
}
