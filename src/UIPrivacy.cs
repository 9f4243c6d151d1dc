/*
 * Shows the privacy consent popup and tracks consent in PlayerPrefs. The "Privacy" int holds 1
 * after agreement and 0 otherwise. "PrivacyUpdateVersion" holds the policy version last accepted,
 * or "-1" when it was unknown. The static helpers seed these keys and decide whether the popup or
 * an update prompt is needed. Agreeing records the server version and runs CloseFunc, closing
 * resets consent and finishes the application, and the two link buttons load the policy text into
 * an inner panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityFramework;
public class UIPrivacy : UIBase
{
    [SerializeField] private Button CloseBtn;
    [SerializeField] private Button AgreeBtn;
    [SerializeField] private Button UseBtn;
    [SerializeField] private Button PrivacyBtn;
    [SerializeField] private GameObject PrivacyPanel;
    [SerializeField] private Button BackBtn;
    [SerializeField] private Text Title;
    [SerializeField] private Text Content;
    [SerializeField] private ScrollRect ScrollRect;

    public Callback CloseFunc;

    public override void OnCreate ()
    {
        base.OnCreate ();
        CloseBtn.onClick.AddListener (OnClose);
        AgreeBtn.onClick.AddListener (OnAgree);
        UseBtn.onClick.AddListener (OnUseAgreement);
        PrivacyBtn.onClick.AddListener (OnPrivacy);
        BackBtn.onClick.AddListener (OnBack);
        PrivacyPanel.SetActive (false);
    }

    public override void OnVisible ()
    {
        base.OnVisible ();
    }

    public override void OnResume ()
    {
        base.OnResume ();
    }

    public override void OnPause ()
    {
        base.OnPause ();
    }

    public override void OnDestroy ()
    {
        base.OnDestroy ();
        CloseBtn.onClick.RemoveListener (OnClose);
        AgreeBtn.onClick.RemoveListener (OnAgree);
        UseBtn.onClick.RemoveListener (OnUseAgreement);
        PrivacyBtn.onClick.RemoveListener (OnPrivacy);
        BackBtn.onClick.RemoveListener (OnBack);
    }

    public override void OnBackPressed ()
    {
        OnBack ();
    }

    /// <summary>
    /// 初始化游戏版本
    /// </summary>
    public static void InitLocalVersion ()
    {
        // The version is seeded only once. It is "-1" when offline or when server privacy info is
        // missing, and the server version otherwise.
        if(!PlayerPrefs.HasKey("PrivacyUpdateVersion"))
        {
            if(DeviceManager.Instance.NetworkState == ENETWORKTYPE.NONE)
            {
                PlayerPrefs.SetString("PrivacyUpdateVersion","-1");
            }else if(ProxyNetData.Instance.PrivacyInfo != null)
            {
                PlayerPrefs.SetString("PrivacyUpdateVersion",ProxyNetData.Instance.PrivacyInfo.Version);
            }
            else
            {
                PlayerPrefs.SetString("PrivacyUpdateVersion", "-1");
            }
        }
    }

    /// <summary>
    /// 校验是否需要弹出可见性判断
    /// </summary>
    public static bool CheckShowed ()
    {
        // Returns true only when a nonzero consent flag is stored. On first run it also creates
        // the key with 0.
        int isShow = 0;
        if (PlayerPrefs.HasKey ("Privacy"))
        {
            isShow = PlayerPrefs.GetInt ("Privacy");
        }
        else
        {
            PlayerPrefs.SetInt ("Privacy",0);
        }
        if(isShow != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 校验隐私与条款是否有版本更新
    /// </summary>
    public static bool SheckUpdateVersion()
    {
        if(ProxyNetData.Instance.PrivacyInfo == null)
        {
            return false;
        }
        string locVersion = PlayerPrefs.GetString("PrivacyUpdateVersion");
        string serVersion = ProxyNetData.Instance.PrivacyInfo.Version;
        // Both version strings must be integers for int.Parse. Example: local "3" and server "5"
        // give an update; local "5" and server "5" do not.
        int MarkNum = int.Parse(locVersion);
        bool isUpdate = int.Parse(serVersion) > MarkNum;
        // A local "-1" means the version was never known. No update is reported, and the server
        // version is stored so later checks compare against it.
        if(locVersion == "-1")
        {
            //特殊情况处理
            isUpdate = false;
            if(ProxyNetData.Instance.PrivacyInfo != null)
            {
                PlayerPrefs.SetString("PrivacyUpdateVersion",ProxyNetData.Instance.PrivacyInfo.Version);
            }
        }
        return isUpdate;
    }

    private void OnAgree ()
    {
        
        // Marks consent and records the accepted version before closing, so CheckShowed and
        // SheckUpdateVersion will not ask again for this version.
        if (PlayerPrefs.GetInt ("Privacy") == 0)
        {
            PlayerPrefs.SetInt ("Privacy",1);
        }
        if(ProxyNetData.Instance.PrivacyInfo != null)
        {
            PlayerPrefs.SetString("PrivacyUpdateVersion",ProxyNetData.Instance.PrivacyInfo.Version);
        }
        UIManager.Instance.CloseUI (this);
        if(CloseFunc != null)
        {
            CloseFunc ();
        }
    }

    private void OnClose ()
    {
        // Declining clears consent and asks the device layer to end the application.
        if(PlayerPrefs.GetInt ("Privacy") == 1)
        {
            PlayerPrefs.SetInt ("Privacy",0);
        }
        DeviceEventHandle.Instance.CallFunction ("FinishApplication");
    }

    private void OnBack ()
    {
        PrivacyPanel.SetActive (false);
    }

    private void OnPrivacy ()
    {
        SetInfo(PrivacyType.Privacy);
        ScrollRect.verticalNormalizedPosition = 1f;
        PrivacyPanel.SetActive(true);
    }

    private void OnUseAgreement ()
    {
        SetInfo(PrivacyType.UseAgreement);
        ScrollRect.verticalNormalizedPosition = 1f;
        PrivacyPanel.SetActive(true);
    }

    public void SetInfo (PrivacyType privacyType)
    {
        Title.text = privacyType == PrivacyType.Privacy?"用户隐私政策":"用户协议";
        // Stopping earlier loads ensures that only the latest requested document writes into
        // Content.
        StopAllCoroutines();
        StartCoroutine(GetData(privacyType));
    }

    /// <summary>
    /// 根据权限类型获取数据
    /// </summary>
    private IEnumerator GetData(PrivacyType privacyType)
    {
        string url = string.Empty;
        // The remote text is used only when a network is present and privacy info exists. A
        // request error, or no connection, falls back to the bundled Resources text named after
        // the enum value.
        if(DeviceManager.Instance.NetworkState != ENETWORKTYPE.NONE && ProxyNetData.Instance.PrivacyInfo != null)
        {
            url = privacyType == PrivacyType.Privacy?ProxyNetData.Instance.PrivacyInfo.Privacy_url:ProxyNetData.Instance.PrivacyInfo.Protocol_url;
            UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            if(www.error == null)
            {
                if(www.isDone)
                {
                    Content.text = www.downloadHandler.text;
                }
            }else
            {
                TextAsset ta = Resources.Load<TextAsset>("Privacy/"+privacyType.ToString());
                Content.text = ta.text;
            }
        }else
        {
            TextAsset ta = Resources.Load<TextAsset>("Privacy/"+privacyType.ToString());
            Content.text = ta.text;
            yield return null;
        }

    }

}
