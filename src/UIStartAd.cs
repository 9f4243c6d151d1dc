/*
 * Runs the startup ad page. OnCreate wires the buttons and the close-startup broadcast and starts
 * fetching the picture through InitAdPic. InitAdPic picks the image URL by screen width and uses
 * _gettingAdPic to avoid overlapping requests. A caller can await WaitAdImageGot until the texture
 * arrives or a 5-second timer gives up, then call ShowStartAd. ShowStartAd either runs the
 * countdown or finishes at once, and each exit path ends in OnCloseBtnClicked, which invokes
 * OnAdFinish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIStartAd : UIBase
{
    [SerializeField] private GameObject AdRoot;//广告根节点
    [SerializeField] private RawImage AdImage;
    [SerializeField] private Button AdBtn;
    [SerializeField] private Button CloseAdBtn;
    private Texture2D _adTexture;
    /// <summary>
    /// Seconds the countdown runs before the ad closes on its own.
    /// </summary>
    private const float AdWaitTime = 5f;
    private float _passTime;
    public Callback OnAdFinish;
    /// <summary>
    /// Set true only by GetAdPicture when a texture is accepted, and never reset.
    /// </summary>
    public bool IsAdPicLoadSucess { get; private set; }
    /// <summary>
    /// True while a GetPic request is pending; InitAdPic returns early while it is set, and
    /// GetAdPicture clears it.
    /// </summary>
    private bool _gettingAdPic;
    //广告图片请求超过5秒的话 不再等待 直接退出广告页
    //特殊情况比如：广告图片服务器工作不正常，所有请求都在请求中，如果不退出广告页 那么就没有机会请求新的图片了
    private bool isLoadOverTime = false;
    public override void OnCreate()
    {
        base.OnCreate();
        AdBtn.onClick.AddListener(OnAdClick);
        CloseAdBtn.onClick.AddListener(OnCloseBtnClicked);
        AdImage.gameObject.SetActive(false);
        CloseAdBtn.gameObject.SetActive(false);
        _gettingAdPic = false;
        //获取广告图片
        if (AdImage.texture == null)
            InitAdPic();
        //监听框架发出的关闭启动页的事件
        BroadcastManager.AddListener((ushort)GameEvent.REQUEST_CLOSE_STARTUI, OnCloseBtnClicked); 
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
         BroadcastManager.RemoveListener((ushort)GameEvent.REQUEST_CLOSE_STARTUI, OnCloseBtnClicked);
    }
    /// <summary>
    /// 跳过广告
    /// </summary>
    private void OnCloseBtnClicked()
    {
        OnAdFinish?.Invoke();
        // The string form of StopCoroutine matches StartAd, which starts WaitTimePass by name.
        StopCoroutine("WaitTimePass");
    }


    /// <summary>
    /// Back presses do nothing on this page.
    /// </summary>
    public override void OnBackPressed()
    {
        
    }

    //等待广告图片可以获取到
    public IEnumerator WaitAdImageGot()
    {
        //是否已经有图片了
        if (AdImage.texture != null)
            yield break;
        InitAdPic();
        // Reset after InitAdPic so a timeout from an earlier wait does not end this one at once.
        isLoadOverTime = false;
        
        // The timer runs on CoroutineManager and is stopped below when the texture arrives first.
        Coroutine cor = CoroutineManager.Instance.StartCoroutine(GetImageOverTime());
        // Checks once per frame until GetAdPicture sets the texture or the timer sets
        // isLoadOverTime.
        while (AdImage.texture == null &&!isLoadOverTime)
        {
            yield return null;
        }

        if (cor != null)
        {
            CoroutineManager.Instance.StopCoroutine(cor);
        }
    }
    /// <summary>
    /// 获取图片，超时 超过五秒
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetImageOverTime()
    {
        yield return new WaitForSeconds(5f);
        if (AdImage.texture == null)
        {
            Debug.Log("获取图片超时");
            isLoadOverTime = true;
        }
    }
    public void ShowStartAd()
    {
        // The ad shows only with network, ad info and a loaded texture; otherwise it finishes at
        // once so startup goes on.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None &&
            ProxyNetData.Instance.StartAdInfo!=null && AdImage.texture != null)
        {
            StartAd();
        }
        else
        {
            OnCloseBtnClicked();
        }
    }
    /// <summary>
    /// 广告开始
    /// </summary>
    private void StartAd()
    {
        CloseAdBtn.gameObject.SetActive(true);
        _passTime = 0;
        AdRoot.SetActive(true);
        StartCoroutine("WaitTimePass");
    }
    private void OnRequestAdData(StartAdInfo ad)
    {
        InitAdPic();
    }
    private void OnAdClick()
    {
        if (!string.IsNullOrEmpty(ProxyNetData.Instance.StartAdInfo.Url)
            && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            DeviceEventHandle.Instance.CallFunction("ShowWebView",
                ProxyNetData.Instance.StartAdInfo.Url, ProxyNetData.Instance.StartAdInfo.Title);
            OnCloseBtnClicked();
        }
    }
    private IEnumerator WaitTimePass()
    {
        while (_passTime <AdWaitTime)
        {
            // The remaining time is rounded up; for example, _passTime 0.2 gives Ceil(4.8) = 5,
            // shown as 5s.
            CloseAdBtn.transform.GetComponentInChildren<Text>().text = "跳过（" + Mathf.Ceil(AdWaitTime - _passTime) + "s）";
            _passTime += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        OnCloseBtnClicked();
    }

    private void InitAdPic()
    {
        if (ProxyNetData.Instance.StartAdInfo != null)
        {
            if (_gettingAdPic)
                return;
            _gettingAdPic = true;
            //获取广告图片
            string adImageUrl;
            // Width up to 800 uses the small picture, 801 to 1280 the middle one and anything
            // wider the big one; a width of 1080, for example, picks the middle picture.
            if (Screen.width <= 800)
            {
                adImageUrl = ProxyNetData.Instance.StartAdInfo.SmallPicURL;
            }
            else if (Screen.width <= 1280)
            {
                adImageUrl = ProxyNetData.Instance.StartAdInfo.MiddlePicURL;
            }
            else
            {
                adImageUrl = ProxyNetData.Instance.StartAdInfo.BigPicURL;
            }
            // GetAdPicture receives the downloaded texture, or null.
            ProxyNetData.Instance.StartAdInfo.GetPic(adImageUrl, GetAdPicture);
        }
    }
    private void GetAdPicture(Texture2D pic)
    {
        // A null texture or one under 300 px wide is rejected, which leaves AdImage.texture unset
        // so ShowStartAd skips the ad.
        if (AdImage != null && pic != null && pic.width >= 300)
        {//图片加载成功
            IsAdPicLoadSucess = true;
            AdImage.texture = pic;
            AdImage.gameObject.SetActive(true);
        }
        // Cleared whether or not the picture was accepted, so a later InitAdPic can request again.
        _gettingAdPic = false;
    }
}
