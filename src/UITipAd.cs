/*
 * Home-screen popup ad. Each time it is shown, it increments a per-day counter in PlayerPrefs,
 * loads the popup ad picture if that hasn't succeeded yet, and schedules an automatic close when
 * the ad has a positive Time. The picture callback picks one of two frames by ImageType. A texture
 * 8 pixels wide or less is treated as a bad download: an error is flagged and the cached file is
 * deleted and fetched again. WaitAdImageGot lets a caller wait until the picture loads, fails, or
 * 1.5 seconds pass. The static CheckShowTimes compares today's count against the ad's Number
 * limit.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/*
* 描述：UI提示-广告
 */
public class UITipAd : UIBase
{
    [SerializeField] private GameObject AdRoot;
    [SerializeField] private Image CustomWindow;
    [SerializeField] private RawImage CustomImage;

    [SerializeField] private RawImage FrameImage;
    [SerializeField] private Button TipClickBtn;
    [SerializeField] private Button CloseAdBtn;

    /// <summary>
    /// Starts as an empty record, so the Time check in OnVisible has something to read before
    /// InitAdPic replaces it.
    /// </summary>
    private HomePopAdInfo popAd = new HomePopAdInfo();

    private RawImage targetImage;

    private Callback finishCallback;

    private const string _tipAdShowTimesKey = "tipAdShowTimesKey";

    public bool IsAdPicLoadSucess { get; private set; }
    private bool isLoadOverTime;
    private bool imageError;

    public override void OnCreate()
    {
        base.OnCreate();

        FrameImage.gameObject.SetActive(false);
        CustomWindow.gameObject.SetActive(false);
        RegisterButton();
    }

    public override void OnVisible()
    {
        base.OnVisible();

        // Counts this display toward today's total.
        TodayShowedTimes(1);

        if (!IsAdPicLoadSucess)
            InitAdPic();

        if (popAd != null && popAd.Time > 0)
            StartCoroutine(CloseAd(popAd.Time));
    }

    public override void OnStop()
    {
        base.OnStop();
        if (finishCallback != null)
            finishCallback();
    }

    public override void OnBackPressed()
    {
        CloseBtnClick();
    }

    //注册按钮
    private void RegisterButton()
    {
        TipClickBtn.onClick.AddListener(OnAdTipClick);
        CloseAdBtn.onClick.AddListener(CloseBtnClick);
    }

    public void SetFinishCallback(Callback callback)
    {
        finishCallback = callback;
    }

    //等待获得广告图片
    public IEnumerator WaitAdImageGot()
    {
        // Returns at once if a picture is already on screen.
        if (targetImage != null && targetImage.texture != null && IsAdPicLoadSucess)
            yield break;

        InitAdPic();
        isLoadOverTime = false;
        // The timeout runs on the shared CoroutineManager and is stopped there once waiting ends,
        // whatever the reason.
        Coroutine c = CoroutineManager.Instance.StartCoroutine(GetImageOverTime());
        // Polls once per frame until the picture loads, the timeout fires, or the picture callback
        // flags a bad image.
        while (!IsAdPicLoadSucess)
        {
            if (isLoadOverTime || imageError)
            {
                break;
            }

            yield return null;
        }

        if (c != null)
            CoroutineManager.Instance.StopCoroutine(c);
    }

    IEnumerator GetImageOverTime()
    {
        yield return new WaitForSeconds(1.5f);
        // The timeout is only flagged if no texture has reached the chosen image by then.
        if (targetImage == null || targetImage.texture == null)
        {
            Debug.Log("获取图片超时");
            isLoadOverTime = true;
        }
    }

    //初始化广告图片
    void InitAdPic()
    {
        if (ProxyNetData.Instance.HomeAdInited)
        {
            EUSERTYPE userType = ProxyPlayer.Instance.CurrentUserType;
            popAd = ProxyNetData.Instance.HomeAdInfo.GetPopAD(userType);
        }

        // Closes the popup when no popup ad exists for the current user type.
        if (popAd == null)
        {
            UIManager.Instance.CloseUI(this);
            return;
        }

        popAd.GetPic(GetTipAdPic);
    }

    //获得首页提示广告的图片
    void GetTipAdPic(Texture2D texture)
    {
        if (texture != null && AdRoot != null)
        {
            // The width check rejects tiny images as broken downloads.
            if (texture.width > 8)
            {
                AdRoot.SetActive(true);
                // ImageType 1 uses the custom window; any other value uses the plain frame. Only
                // the chosen one is activated.
                if (popAd.ImageType == 1)
                {
                    targetImage = CustomImage;
                    FrameImage.gameObject.SetActive(false);
                    CustomWindow.gameObject.SetActive(true);
                }
                else
                {
                    targetImage = FrameImage;
                    CustomWindow.gameObject.SetActive(false);
                    FrameImage.gameObject.SetActive(true);
                }

                targetImage.texture = texture;
                IsAdPicLoadSucess = true;
            }
            else
            {
                XMDebug.Log("首页广告下载图片尺寸小于8X8,", texture.width, "X", texture.height);
                imageError = true;

                // The cache file name is the last URL segment, so ".../x/pic.png" gives "pic.png".
                string[] strs = popAd.ImageURL.Split('/');
                if (strs.Length > 0)
                {
                    string fileName = strs[strs.Length - 1];

                    // 先删掉下载出来的但是错误的图片,如果有正确的再创建
                    FileTool.DeleteFile(Define_Path.NetPicSavePath, fileName);

                    // 下载图片
                    HttpHandle picDownLoadHandle =
                        NetworkManager.HttpLoadFileAction(popAd.ImageURL, Define_Path.NetPicSavePath, fileName);
                    NetworkManager.Instance.HttpAction(picDownLoadHandle);
                }
            }
        }
    }

    //点击广告图片
    void OnAdTipClick()
    {
        // In-app targets skip the general network check; the H5 video page checks the network on
        // its own.
        if (popAd.UrlType == ENETURLTYPE.InAppUI || popAd.UrlType == ENETURLTYPE.InAppGame)
        {
            GoToFuncInApp();
            return;
        }

        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        // External links need a non-empty Url. Coroutines are stopped so the pending auto close
        // does not run after this close.
        if (popAd != null && !string.IsNullOrEmpty(popAd.Url))
        {
            popAd.OnAdClick();
            StopAllCoroutines();
            UIManager.Instance.CloseUI(this);
        }
    }

    void GoToFuncInApp()
    {
        if (popAd.UrlType == ENETURLTYPE.InAppUI)
        {
            // For in-app UI targets, Url holds the numeric value of an EUITYPE.
            EUITYPE ui = (EUITYPE) int.Parse(popAd.Url);
            if (ui == EUITYPE.H5VideoPage)
            {
                if (!CmdNetStageWarring.CheckNetStage())
                {
                    CmdNetStageWarring.ShowNoneNetWorkToast();
                    return;
                }

                StopAllCoroutines();
                UIManager.Instance.CloseUI(EUITYPE.TipAd);
                UIManager.Instance.OpenUI(EUITYPE.H5VideoPage);
            }
            else
            {
                // Opens a loading screen first, then the target UI. Once the target is open, this
                // ad, the main menu and the loading screen are closed.
                UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, (uiLoading) =>
                {
                    UIManager.Instance.OpenUI(ui, (UIBase _ui) =>
                    {
                        StopAllCoroutines();
                        UIManager.Instance.CloseUI(EUITYPE.TipAd);
                        UIManager.Instance.CloseUI(EUITYPE.MainMenu);
                        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                    });
                });
            }
        }
    }

    IEnumerator CloseAd(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        UIManager.Instance.CloseUI(this);
    }

    /// <summary>
    /// 今天展示次数，
    /// </summary>
    /// <param name="addTimes"></param>
    /// <returns></returns>
    public static int TodayShowedTimes(int addTimes = 0)
    {
        int times = 0;
        // The key includes today's short date string, so each day starts a new count.
        string saveKey = _tipAdShowTimesKey + DateTime.Now.ToShortDateString();
        if (PlayerPrefs.HasKey(saveKey))
        {
            times = PlayerPrefs.GetInt(saveKey);
        }

        int tempTImes = times + addTimes;
        PlayerPrefs.SetInt(saveKey, tempTImes);
        PlayerPrefs.Save();
        // Returns the count before adding. For example, with 2 stored and addTimes 1, it saves 3
        // and returns 2. A call with 0 still writes the key.
        return times;
    }
    
    //今天是否可以展示
    public static bool CheckShowTimes()
    {
        bool canShow = false;
        int showNumber = -1;
        int times = TodayShowedTimes();
        if (ProxyNetData.Instance.HomeAdInited)
        {
            EUSERTYPE userType = ProxyPlayer.Instance.CurrentUserType;
            HomePopAdInfo popAD = ProxyNetData.Instance.HomeAdInfo.GetPopAD(userType);
            if (popAD != null)
                showNumber = popAD.Number;
        }

        // A Number of 0 means no daily limit. The -1 default, left when there is no data or no
        // popup ad, blocks showing. Any other value is a daily cap: with Number 3 and 3 shows so
        // far, it returns false.
        if (showNumber == 0)
        {
            canShow = true;
        }
        else if (showNumber == -1)
        {
            canShow = false;
        }
        else
        {
            canShow = times < showNumber;
        }

        return canShow;
    }

    //外接方法/退出按钮
    void CloseBtnClick()
    {
        // Closes only while the base-class handling flag allows it. The back press also comes
        // through here.
        if (_handelAble)
        {
            UIManager.Instance.CloseUI(this);
        }
    }
}
