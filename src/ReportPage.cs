/*
 * Shows the user's learning report page: a profile header, counts, a per-module progress list, a
 * horizontal exercise list and an optional advert image. Refresh pulls all values from the player,
 * game and net-data singletons whenever the page is enabled or a login succeeds. It switches
 * between a logged-out panel and the full report. Item views are pooled and grown on demand, and
 * the list sizes feed SetContentHeight, which sizes the scroll content. The share button passes
 * the current topic count to ReportSharePannel, which captures an image before the share UI opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class ReportPage : MonoBehaviour
{
    /// <summary>
    /// Fixed part of the scroll content height; SetContentHeight adds the advert height and the
    /// learn list height to it.
    /// </summary>
    private const int CONTENT_HEIGHT_BASE = 768;
    private const int CONTENT_HEIGHT_AD = 222;

    [SerializeField] private ScrollRect _scroller;
    [SerializeField] private GameObject _scrollBar;
    [SerializeField] private RectTransform _content;
    [SerializeField] private Text _txtNick;
    [SerializeField] private Text _txtLearnDay;
    [SerializeField] private Text _txtTopicCnt;
    [SerializeField] private Text _txtUserCnt;
    [SerializeField] private HeadDisplayer _headDisplayer;
    [SerializeField] private Image _imgSex;
    [SerializeField] private Sprite[] _sexIcons;
    [SerializeField] private GameObject _unloginPannel;
    [SerializeField] private UIButton _btnLogin;
    [SerializeField] private GameObject _loginPannel;
    [SerializeField] private RawImage _imgAD;
    [SerializeField] private UIButton _btnAD;
    [SerializeField] private ReportLearnDataItem _learnDataItemPrefab;
    [SerializeField] private RectTransform _learnDataContainer;
    [SerializeField] private UnityEngine.UI.VerticalLayoutGroup _learnDataLayoutGroup;
    [SerializeField] private ReportExerciseDataItem _exerciseDataItemPrefab;
    [SerializeField] private RectTransform _exerciseDataContainer;
    [SerializeField] private UnityEngine.UI.HorizontalLayoutGroup _exerciseDataLayoutGroup;
    [SerializeField] private ScrollRect _exerciseScroller;
    [SerializeField] private ResProvider _exerciseGameImgRes;
    [SerializeField] private UIButton _btnShare;
    [SerializeField] private ReportSharePannel _sharePannel;

    /// <summary>
    /// Guards the registration so Awake and OnDestroy add and remove the button and broadcast
    /// callbacks once each.
    /// </summary>
    private bool _isAddListener;

    private List<ReportLearnDataItem> _learnDataItems;
    private List<ReportExerciseDataItem> _exerciseDataItems;
    private int _topicCnt;

    /// <summary>
    /// Registers the button and broadcast handlers once; OnDestroy undoes exactly this set.
    /// </summary>
    void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnAD.SetClickCallback(OnBtnADClick);
            _btnLogin.SetClickCallback(OnBtnLoginClick);
            _btnShare.SetClickCallback(OnBtnShareClick);
            BroadcastManager.AddListener((ushort)EBroadcastManager.EMessageType.MsgView_MainMenuBack, OnBackPressed);
            BroadcastManager.AddListener<bool>((ushort)EBroadcastManager.EMessageType.MsgLoginAccount, LoginCallback);
        }
    }

    void OnDestroy()
    {
        if (_isAddListener)
        {
            _btnAD.RemoveClickCallback(OnBtnADClick);
            _btnLogin.RemoveClickCallback(OnBtnLoginClick);
            _btnShare.RemoveClickCallback(OnBtnShareClick);
            BroadcastManager.RemoveListener((ushort)EBroadcastManager.EMessageType.MsgView_MainMenuBack, OnBackPressed);
            BroadcastManager.RemoveListener<bool>((ushort)EBroadcastManager.EMessageType.MsgLoginAccount, LoginCallback);
            _isAddListener = false;
        }
    }

    /// <summary>
    /// Rebuilds the whole page each time it becomes active, so data changed while it was hidden
    /// shows up.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// The broadcast reaches this page even when it is hidden, so only an active page reacts. It
    /// opens the main menu and closes the Setting UI in the open callback.
    /// </summary>
    private void OnBackPressed()
    {
        if (gameObject.activeSelf)
        {
            UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting);
            });
        }
    }

    /// <summary>
    /// Ignores failed logins and hidden pages; a hidden page refreshes anyway in OnEnable.
    /// </summary>
    private void LoginCallback(bool isSuccess)
    {
        if (isSuccess && gameObject.activeSelf)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        UserAccountInfo info = ProxyPlayer.Instance.CurrentUserInfo;
        _txtNick.text = info.UserName;
        // Index 1 is used for Girl and index 0 for any other value, so _sexIcons needs at least
        // two sprites.
        _imgSex.sprite = (info.UserSex == (int)TeachEnum.UserSexType.Girl) ? _sexIcons[1] : _sexIcons[0];
        _headDisplayer.Init(info.UserIconId, info.GameInfo.HeadDress, true, true);
        _txtLearnDay.text = info.GameInfo.PlayDays.ToString();
        _topicCnt = ProxyGame.Instance.GetAlreadyDoneTopicCnt();
        _txtTopicCnt.text = _topicCnt.ToString();
        // The user count label is hidden both when the parent-center data is not ready and when
        // its count string is null or empty.
        if (ProxyNetData.Instance.ParentCenterInited)
        {
            string userCount = ProxyNetData.Instance.ParentCenterInfo.UserCount;
            if (string.IsNullOrEmpty(userCount))
            {
                _txtUserCnt.gameObject.SetActive(false);
            }
            else
            {
                _txtUserCnt.text = userCount;
                _txtUserCnt.gameObject.SetActive(true);
            }
        }
        else
        {
            _txtUserCnt.gameObject.SetActive(false);
        }

        // Logged out: scroll is reset to the top and locked, and only the login prompt panel is
        // shown.
        if (!ProxyPlayer.Instance.IsLogin)
        {
            _scroller.verticalNormalizedPosition = 1f;
            _scroller.enabled = false;
            _scrollBar.SetActive(false);
            _unloginPannel.SetActive(true);
            _loginPannel.SetActive(false);
        }
        else
        {
            _scroller.enabled = true;
            _scrollBar.SetActive(true);
            _unloginPannel.SetActive(false);
            _loginPannel.SetActive(true);
            // The advert stays hidden until OnImgLoadDone receives a texture, so a missing URL or
            // failed load leaves no empty advert space.
            _btnAD.gameObject.SetActive(false);

            if (ProxyNetData.Instance.ParentCenterInited && !string.IsNullOrEmpty(ProxyNetData.Instance.ParentCenterInfo.ReporteImg.ImageURL))
            {
                ProxyNetData.Instance.ParentCenterInfo.ReporteImg.GetPic(OnImgLoadDone);
            }

            SetLearnData();
            SetExerciseData();
            // Reset to the top after both lists are rebuilt, because rebuilding changes the
            // content height.
            _scroller.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Runs when the advert download finishes. It shows the advert only for a non-null texture and
    /// then regrows the content by CONTENT_HEIGHT_AD.
    /// </summary>
    private void OnImgLoadDone(Texture2D pic)
    {
        if (pic != null && _imgAD != null)
        {
            _imgAD.texture = pic;
            _btnAD.gameObject.SetActive(true);
            SetContentHeight();
        }
    }

    /// <summary>
    /// Fills the first infos.Length pooled items and activates them; pooled items beyond that count
    /// stay hidden from PrepareLearnDataItems.
    /// </summary>
    private void SetLearnData()
    {
        TeachModuleInfo[] infos = ProxyGame.Instance.GetAllTeachModuleInfo();
        PrepareLearnDataItems(infos.Length);
        for (int i = 0; i < infos.Length; i++)
        {
            _learnDataItems[i].SetData(infos[i].Data.Name, infos[i].GetTotalLevelCnt(), infos[i].GetPassLevelCnt());
            _learnDataItems[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Grows the pool to at least totalCnt items but never shrinks it; when the pool is already
    /// larger, addCnt is negative and nothing is created. All items are hidden so the caller
    /// activates only the ones it fills.
    /// </summary>
    private void PrepareLearnDataItems(int totalCnt)
    {
        if (_learnDataItems == null)
        {
            _learnDataItems = new List<ReportLearnDataItem>();
        }
        int addCnt = totalCnt - _learnDataItems.Count;
        for (int i = 0; i < addCnt; i++)
        {
            ReportLearnDataItem item = Instantiate(_learnDataItemPrefab);
            item.RectTransform.SetParent(_learnDataContainer, false);
            _learnDataItems.Add(item);
        }
        for (int i = 0; i < _learnDataItems.Count; i++)
        {
            _learnDataItems[i].gameObject.SetActive(false);
        }
        // Example: top padding 10, item height 100, spacing 20 and 3 modules give 10 + 120 * 3 =
        // 370. The parent gets the same size, and SetContentHeight reads this height.
        float height = _learnDataLayoutGroup.padding.top + (_learnDataItemPrefab.RectTransform.sizeDelta.y + _learnDataLayoutGroup.spacing) * totalCnt;
        _learnDataContainer.sizeDelta = new Vector2(_learnDataContainer.sizeDelta.x, height);
        ((RectTransform)_learnDataContainer.parent.transform).sizeDelta = _learnDataContainer.sizeDelta;
        SetContentHeight();
    }

    private void SetExerciseData()
    {
        ExerciseInfo[] infos = ProxyGame.Instance.GetAllExerciseInfo();
        List<ExerciseInfo> validInfos = new List<ExerciseInfo>();
        // Exercises whose GameData is null are skipped, so item indexes follow validInfos and not
        // infos.
        for (int i = 0; i < infos.Length; i++)
        {
            if (infos[i].GameData != null)
            {
                validInfos.Add(infos[i]);
            }
        }
        PrepareExerciseDataItems(validInfos.Count);
        for (int i = 0; i < validInfos.Count; i++)
        {
            // The sprite is looked up by name, built from the exercise id.
            _exerciseDataItems[i].SetData(validInfos[i].Data.Name, validInfos[i].UserInfo.EnterCount, _exerciseGameImgRes.GetSprite("UI_ExerciseImg_" + validInfos[i].Data.Id));
            _exerciseDataItems[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same pooling as PrepareLearnDataItems, but it sizes the container's width from left padding,
    /// item width and spacing.
    /// </summary>
    private void PrepareExerciseDataItems(int totalCnt)
    {
        if (_exerciseDataItems == null)
        {
            _exerciseDataItems = new List<ReportExerciseDataItem>();
        }
        int addCnt = totalCnt - _exerciseDataItems.Count;
        for (int i = 0; i < addCnt; i++)
        {
            ReportExerciseDataItem item = Instantiate(_exerciseDataItemPrefab);
            item.RectTransform.SetParent(_exerciseDataContainer, false);
            _exerciseDataItems.Add(item);
        }
        for (int i = 0; i < _exerciseDataItems.Count; i++)
        {
            _exerciseDataItems[i].gameObject.SetActive(false);
        }
        float width = _exerciseDataLayoutGroup.padding.left + (_exerciseDataItemPrefab.RectTransform.sizeDelta.x + _exerciseDataLayoutGroup.spacing) * totalCnt;
        _exerciseDataContainer.sizeDelta = new Vector2(width, _exerciseDataContainer.sizeDelta.y);

        // Horizontal scrolling is enabled only for more than 4 items and then starts at the left
        // edge; with 4 or fewer it is locked.
        if (totalCnt > 4)
        {
            _exerciseScroller.enabled = true;
            _exerciseScroller.horizontalNormalizedPosition = 0f;
        }
        else
        {
            _exerciseScroller.enabled = false;
        }
    }

    /// <summary>
    /// Example: a 370-high learn list with the advert shown gives 768 + 222 + 370 = 1360. It must
    /// run after the learn container is sized, because it reads that height.
    /// </summary>
    private void SetContentHeight()
    {
        float height = CONTENT_HEIGHT_BASE;
        if (_btnAD.gameObject.activeSelf)
        {
            height += CONTENT_HEIGHT_AD;
        }
        height += _learnDataContainer.sizeDelta.y;
        _content.sizeDelta = new Vector2(_content.sizeDelta.x, height);
    }

    private void OnBtnADClick()
    {
        UIManager.Instance.OpenUI(EUITYPE.GuideToWechat);
    }

    /// <summary>
    /// Without a network it shows a toast and stops. Otherwise it logs an analytics event and opens
    /// the login page; a later MsgLoginAccount broadcast triggers LoginCallback.
    /// </summary>
    private void OnBtnLoginClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        UmengHandle.Instance.Event(UmengEvent.Login_enter, "学习报告");
        LoginManager.Instance.OpenLoginPage();
    }

    /// <summary>
    /// GetSharePic captures the image at once and returns its local path. The Share UI is then
    /// opened with that path and the image share type.
    /// </summary>
    private void OnBtnShareClick()
    {
        string localPicPath = _sharePannel.GetSharePic(_topicCnt);

        UIIntent intent = new UIIntent(EUITYPE.Share);
        intent.PutExtra("type", EShareType.Image);
        intent.PutExtra("localPicUrl", localPicPath);
        intent.PutExtra("enterWay", "share_study");
        UIManager.Instance.OpenUI(intent);
    }
}
