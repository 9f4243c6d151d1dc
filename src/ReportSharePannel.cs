/*
 * Builds the shareable report card: SetData fills in the user's name, days, topic count and
 * percentage, then PrepareSharePic hides the buttons, shows the code panel and captures the UI
 * camera to a PNG. ReportPage calls GetSharePic, which shows the panel, captures it and hides it
 * again, returning the file path. The platform buttons capture again before each share and check
 * that the file exists. _anchorObjs is shown and hidden together with this panel.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class ReportSharePannel : MonoBehaviour
{
    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private HeadDisplayer _headDisplayer;
    [SerializeField] private Text _txtNick;
    [SerializeField] private Text _txtLearnDay;
    [SerializeField] private Text _txtTopicCnt;
    [SerializeField] private Text _txtPercent;
    [SerializeField] private GameObject _shareBtnPannel;
    [SerializeField] private UIButton _btnClose;
    [SerializeField] private UIButton _btnWechat;
    [SerializeField] private UIButton _btnMoment;
    [SerializeField] private UIButton _btnQQ;
    [SerializeField] private UIButton _btnQZone;
    [SerializeField] private GameObject _codePannel;
    [SerializeField] private GameObject _anchorObjs;

    private bool _isAddListener;
    private const string FILE_NAME = "ReportShare";
    private string _folderPath;
    private string _sharePicLocalPath;

    private void Awake()
    {
        // Paths are built in Awake, so they are set before GetSharePic or any share button uses
        // them. Every capture targets the same ReportShare.png path.
        _folderPath = Define_Path.PersistentDataPath + "/" + Define_Path.Platform + "/Texture/Share";
        _sharePicLocalPath = _folderPath + "/" + FILE_NAME + ".png";
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnClose.SetClickCallback(OnBtnCloseClick);
            _btnWechat.SetClickCallback(OnBtnWechatClick);
            _btnMoment.SetClickCallback(OnBtnMomentClick);
            _btnQQ.SetClickCallback(OnBtnQQClick);
            _btnQZone.SetClickCallback(OnBtnQZoneClick);
        }
    }

    void OnDestroy()
    {
        if (_isAddListener)
        {
            _btnClose.RemoveClickCallback(OnBtnCloseClick);
            _btnWechat.RemoveClickCallback(OnBtnWechatClick);
            _btnMoment.RemoveClickCallback(OnBtnMomentClick);
            _btnQQ.RemoveClickCallback(OnBtnQQClick);
            _btnQZone.RemoveClickCallback(OnBtnQZoneClick);
            _isAddListener = false;
        }
    }

    private void OnEnable()
    {
        _anchorObjs.SetActive(true);
    }

    private void OnDisable()
    {
        _anchorObjs.SetActive(false);
    }

    /// <summary>
    /// 获取分享图
    /// </summary>
    public string GetSharePic(int topicCnt)
    {
        // The order matters: SetData fills and activates the panel, the capture needs it visible,
        // and the panel is then hidden. The path is returned whether or not a file was written.
        SetData(topicCnt);
        PrepareSharePic();
        gameObject.SetActive(false);
        return _sharePicLocalPath;
    }

    private void SetData(int topicCnt)
    {
        UserAccountInfo info = ProxyPlayer.Instance.CurrentUserInfo;
        _headDisplayer.Init(info.UserIconId, info.GameInfo.HeadDress, true, false);
        _txtNick.text = info.UserName;
        _txtLearnDay.text = info.GameInfo.PlayDays.ToString();
        _txtTopicCnt.text = topicCnt.ToString();
        // Example: topicCnt 609 gives 609 / 1218 = 0.5, shown as "50%"; the "{0:0}" format rounds
        // to a whole number.
        float percent = (topicCnt * 1f) / 1218;
        _txtPercent.text = string.Format("{0:0}%", percent * 100);
        gameObject.SetActive(true);
    }

    private void OnBtnCloseClick()
    {
        gameObject.SetActive(false);
    }

    private void OnBtnWechatClick()
    {
        Share(ESharePlatform.WeChat);
    }

    private void OnBtnMomentClick()
    {
        Share(ESharePlatform.WeChatMoments);
    }

    private void OnBtnQQClick()
    {
        Share(ESharePlatform.QQ);
    }

    private void OnBtnQZoneClick()
    {
        Share(ESharePlatform.QQZone);
    }

    /// <summary>
    /// Captures again before sharing so the image matches the panel as it now stands, and stops
    /// with an error log if no file exists at the path.
    /// </summary>
    private void Share(ESharePlatform platform)
    {
        PrepareSharePic();
        if (!File.Exists(_sharePicLocalPath))
        {
            Debug.LogError("分享图片不存在");
            return;
        }

        ShareContent content = new ShareContent();
        content.SetShareType(EShareType.Image);
        content.SetImagePath(_sharePicLocalPath);
        ShareManager.Instance.Share(platform, content);
    }

    /// <summary>
    /// Buttons are hidden and the code panel is shown only for the capture, and the UI is then
    /// restored. The rect scale goes back to its saved value, while _anchorObjs is reset to
    /// Vector3.one.
    /// </summary>
    private void PrepareSharePic()
    {
        _shareBtnPannel.SetActive(false);
        _btnClose.gameObject.SetActive(false);
        _codePannel.SetActive(true);
        Vector3 scale = _rectTransform.localScale;

        Rect rect = new Rect(0f, 0f, Screen.width, Screen.height);
        // Screens wider than 1280 are scaled down and captured in a centred rect. Example:
        // 1920x1080 gives factor 0.667 and a 1280x720 rect at x 320, y 180.
        if (Screen.width > 1280)
        {
            float factor = 1280f / Screen.width;
            _rectTransform.localScale *= factor;
            _anchorObjs.transform.localScale *= factor;
            rect.width = 1280f;
            rect.height = Screen.height * factor;
            rect.x = (Screen.width - rect.width) / 2f;
            rect.y = (Screen.height - rect.height) / 2f;
        }
        CaptureScreenUtility.CaptureScreen(UIManager.Instance.UICamera(), _folderPath, FILE_NAME, rect, true);

        _rectTransform.localScale = scale;
        _anchorObjs.transform.localScale = Vector3.one;
        _shareBtnPannel.SetActive(true);
        _btnClose.gameObject.SetActive(true);
        _codePannel.SetActive(false);
    }
}
