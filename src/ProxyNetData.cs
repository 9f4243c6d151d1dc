/*
 * Builds and sends the app's HTTP requests to its backend through one shared proxy object. Every
 * request starts from the base URL chosen at construction and adds a query of r, m and ac keys
 * plus the fixed server version and client string. It attaches the common header dictionary and
 * hands an HttpHandle with a completion callback to NetworkManager.HttpAction; that callback, a
 * CmdRequestData method or the caller's onDone, handles the response. The startup loaders are
 * guarded by their Inited flags and the network state, and run again as a group when the network
 * comes back. Most POST form values first pass through CmdRequestData.AESEncryptAndEncode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Events;
using XMLog;

using UnityFramework;
using UnityEngine.Networking;

/// <summary>
/// 数据代理，负责和静态数据服，资源配置服，登录服的通信
/// </summary>
public partial class ProxyNetData : ProxyBase
{
    /// <summary>
    /// Single shared instance, created lazily by Instance and cleared again by End.
    /// </summary>
    private static ProxyNetData _instance;
    public static ProxyNetData Instance
    {
        get
        {
            // The first access runs the constructor, which reads Client, ConfigManager and
            // DeviceManager, so those must already be set up by then; after End clears the field,
            // the next access builds a new proxy that reads them again.
            if (_instance == null)
            {
                _instance = new ProxyNetData();
            }
            return _instance;
        }
    }

    //当前使用的服务器
    private string _usingHttpUrl = null;
    /// <summary>
    /// 服务器网络功能版本
    /// </summary>
    private string _serverVersion = null;
    /// <summary>
    /// 当前系统
    /// </summary>
    private string _clientStr = null;
    /// <summary>
    /// 网络通用请求头部信息
    /// </summary>
    private Dictionary<string, string> _comHeader = null;

    #region 内部网络数据
    /// <summary>
    /// 隐私政策信息已经完成
    /// </summary>
    public bool PrivacyInited = false;
    /// <summary>
    /// 隐私政策内容
    /// </summary>
    public PrivacyInfo PrivacyInfo = null;
    /// <summary>
    /// 尝试加载标志（避免无网络导致用户无法进入应用问题）
    /// </summary>
    public bool VerUpdateTryLoad = false;
    /// <summary>
    /// 版本更新信息已经完成
    /// </summary>
    public bool VerUpdateInited = false;
    /// <summary>
    /// 版本更新信息
    /// </summary>
    public VerUpInfo VerUpInfo = null;
    /// <summary>
    /// 尝试加载标志（避免无网络导致用户无法进入应用问题）
    /// </summary>
    public bool StartAdTryLoad = false;
    /// <summary>
    /// 开始广告信息已经完成
    /// </summary>
    public bool StartAdInited = false;
    /// <summary>
    /// 开始广告信息
    /// </summary>
    public StartAdInfo StartAdInfo = null;
    /// <summary>
    /// 尝试加载标志（避免无网络导致用户无法进入应用问题）
    /// </summary>
    public bool NavigationTryLoad = false;
    /// <summary>
    /// 导航开关信息已经完成
    /// </summary>
    public bool NavigationInited = false;
    /// <summary>
    /// 导航开关信息
    /// </summary>
    public NavigationInfo NavigationInfo = null;
    /// <summary>
    /// 主界面海报信息已经完成
    /// </summary>
    public bool HomeAdInited = false;
    /// <summary>
    /// 主页面海报信息
    /// </summary>
    public HomeAdInfo HomeAdInfo = null;
    /// <summary>
    /// 家长中心数据已经完成
    /// </summary>
    public bool ParentCenterInited = false;
    /// <summary>
    /// 家长中心数据
    /// </summary>
    public ParentCenterInfo ParentCenterInfo = null;
    /// <summary>
    /// 发现界面数据已经完成
    /// </summary>
    public bool DiscoverInited = false;
    /// <summary>
    /// 发现界面
    /// </summary>
    public DiscoveryInfo DiscoveryInfo = null;
    /// <summary>
    /// 订单支付界面弹出的支付接口信息已经完成
    /// </summary>
    public bool PayInterfaceInited = false;
    /// <summary>
    /// 订单支付界面弹出的支付接口信息
    /// </summary>
    public List<int> PayInterfaceInfoList = null;
    /// <summary>
    /// 升级广告信息已经完成
    /// </summary>
    public bool UpgradeAdInited = false;
    /// <summary>
    /// 会员购买弹窗
    /// </summary>
    public UpgradeAdInfo BuyDialogInfo = null;
    /// <summary>
    /// 会员到期弹窗
    /// </summary>
    public UpgradeAdInfo ExpireDialogInfo = null;
    #endregion

    /// <summary>
    /// Fixes everything the request methods share: the base URL, the version and client query
    /// values, and the header dictionary. Nothing here changes after construction, so a different
    /// server environment takes effect only through a new instance.
    /// </summary>
    public ProxyNetData() : base(EPROXYTYPE.ProxyNetData)
    {

        // Internal and External select the two test base URLs; any other environment value falls
        // through to the regular HttpURLHead.
        if(MonoSingleton<Client>.Instance.serverEnv == Client.ServerEnv.Internal)
        {
            _usingHttpUrl = ConfigManager.Instance.HttpURLHead_Test_Internal;
        }
        else if (MonoSingleton<Client>.Instance.serverEnv == Client.ServerEnv.External)
        {
            _usingHttpUrl = ConfigManager.Instance.HttpURLHead_Test_External;
        }
        else
        {
            _usingHttpUrl = ConfigManager.Instance.HttpURLHead;
        }
        // Sent as the v query value on every request and returned by GetServerVersion.
        _serverVersion = "1.0.0";
        _comHeader = new Dictionary<string, string>();
        _comHeader.Add("App-Agent", "xueshuxue");
        _comHeader.Add("Package-Source", ConfigManager.Instance.Channel);
        _comHeader.Add("App-Version", ConfigManager.Instance.Version);

        // Only the device model goes through CmdRequestData.Encode; the system version and the
        // config values are stored as they are. Dictionary.Add throws on a duplicate key, so each
        // header name can be added only once here.
        _comHeader.Add("Device-Model", CmdRequestData.Encode(DeviceManager.Instance.CurrentDevice.Model));
        _comHeader.Add("System-Version", DeviceManager.Instance.CurrentDevice.OSVersion);
        // The client string is fixed to android whatever platform runs the code, and every request
        // sends it as the client query value.
        _clientStr = "android";
    

        // Logs the header summary from GetHeaderInfo once for each construction.
        Debug.Log(GetHeaderInfo());
    }

    protected override void End()
    {
        base.End();
        // Cleared after the base teardown so Instance stops returning this ended proxy.
        _instance = null;
    }

    protected override void AddListener()
    {
        base.AddListener();
        // Subscribes to network state changes; ReleaseListener must remove the handler with the
        // same event id and the same two type arguments for the removal to match this
        // registration.
        BroadcastManager.AddListener<ENETWORKTYPE,ENETWORKTYPE>((ushort)BroadcastEvent.NETWORK_NetWorkStateChange, NetworkStateChanged);
    }

    protected override void ReleaseListener()
    {
        base.ReleaseListener();
        BroadcastManager.RemoveListener<ENETWORKTYPE, ENETWORKTYPE>((ushort)BroadcastEvent.NETWORK_NetWorkStateChange, NetworkStateChanged);
    }

    /// <summary>
    /// 网络状态发生变化
    /// </summary>
    /// <param name="lastStage"></param>
    /// <param name="currentType"></param>
    private void NetworkStateChanged(ENETWORKTYPE lastStage, ENETWORKTYPE currentType)
    {
        // Only a change from no connection to some connection triggers a reload; switching between
        // connected types does nothing. Each loader then skips data whose Inited flag is already
        // set, so only data still missing is requested again.
        if(lastStage == ENETWORKTYPE.None && currentType != ENETWORKTYPE.None)
        {
            InitCommonNetInfos();
        }
    }

    /// <summary>
    /// 获取服务器网络功能版本
    /// </summary>
    public string GetServerVersion()
    {
        return _serverVersion;
    }

    /// <summary>
    /// 获取通用网络请求头部信息
    /// </summary>
    public string GetHeaderInfo()
    {
        // Example: with the constructor's entries the text lists App-Agent, Package-Source,
        // App-Version, Device-Model and System-Version as name:value lines in the order the
        // dictionary enumerates them, followed by Client:android and ServerVersion:1.0.0.
        StringBuilder str = new StringBuilder("\n\r【网络请求头部信息&参数】");
        foreach(KeyValuePair<string,string> pair in _comHeader)
        {
            str.AppendFormat("\n\r{0}:{1}", pair.Key, pair.Value);
        }
        str.AppendFormat("\n\rClient:{0}", _clientStr);
        str.AppendFormat("\n\rServerVersion:{0}", _serverVersion);
        return str.ToString();
    }

    public string GetLoginUrlHead()
    {
        // string.Replace swaps every occurrence of the marker and returns the base unchanged when
        // the marker is absent. Only xsxApp is replaced here, so a following /? stays: a base
        // ending in xsxApp/? ends in udc/app/login/? instead.
        return _usingHttpUrl.Replace("xsxApp", "udc/app/login");
    }

    public string GetQuestionUrl()
    {
        return _usingHttpUrl.Replace("xsxApp", "udc/app/xueshuxue/question");
    }

    public string GetAgreementUrl()
    {
        // These three replace the marker together with its /? and add their own query start, so a
        // base ending in xsxApp/? ends in udc/app/agreement/?app=xueshuxue. A base where xsxApp is
        // not followed by /? comes back unchanged.
        return _usingHttpUrl.Replace("xsxApp/?", "udc/app/agreement/?app=xueshuxue");
    }

    public string GetPrivacyUrl()
    {
        return _usingHttpUrl.Replace("xsxApp/?", "udc/app/privacy/?app=xueshuxue");
    }

    public string GetTeachingVideoUrl()
    {
        return _usingHttpUrl.Replace("xsxApp/?", "udc/wap/teach/?app=sx");
    }
    #region 内部通用网络数据请求
    /// <summary>
    /// 初始化内部网络数据
    /// </summary>
    public void InitCommonNetInfos()
    {
        // Runs the startup loaders in this order. Each one sends nothing when its data is already
        // marked loaded or the device is offline, so repeated calls only request what is missing.
        // The privacy policy is not in this group and is loaded only through InitPrivacy.
        InitStartAd();
        InitVerUpdate();
        InitNavigation();
        InitHomeAd();
        InitUpgradeAd();
        InitParentCenter();
        InitDiscover();
        PayInterfaceInit();
    }

    /// <summary>
    /// 获得隐私政策
    /// </summary>
    public void InitPrivacy()
    {
        // Skips the request when the policy is already marked loaded or there is no connection,
        // and nothing records that it was skipped.
        if (!PrivacyInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "init");
            getDatas.Add("ac", "getPrivacy");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            // The handle is built without a request type argument, and decoding the response is
            // left to CmdRequestData.DecodePrivacy.
            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodePrivacy);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }

    /// <summary>
    /// 获得版本更新信息
    /// </summary>
    private void InitVerUpdate()
    {
        // When the data is already loaded or the device is offline, no request goes out and
        // VerUpdateTryLoad is set instead; a request that is sent leaves that flag as it was.
        if (!VerUpdateInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "versionUpdate");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeVerUpdate);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            VerUpdateTryLoad = true;
        }
    }
    /// <summary>
    /// 获得开始广告信息
    /// </summary>
    private void InitStartAd()
    {
        // Same guard as InitVerUpdate, with StartAdTryLoad set only when the request is skipped.
        if (!StartAdInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "Start_ads");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeStartAd);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            StartAdTryLoad = true;
        }
    }

    /// <summary>
    /// 获得导航开关信息
    /// </summary>
    public void InitNavigation()
    {
        // Same pattern again: NavigationTryLoad is set only when no request is sent.
        if (!NavigationInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "NavigationSwitch");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeNavigation);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            NavigationTryLoad = true;
        }
    }

    /// <summary>
    /// 获得主页面海报
    /// </summary>
    private void InitHomeAd()
    {
        // The home ad, parent centre, discovery and pay interface loaders have no try-load flag,
        // so a skipped request leaves no trace.
        if (!HomeAdInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "Home_pop_ads");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeHomeAd);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }

    /// <summary>
    /// 获得家长中心数据
    /// </summary>
    private void InitParentCenter()
    {
        if (!ParentCenterInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "ParentCenter2");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeParentCenter);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }

    /// <summary>
    /// 获得发现界面数据
    /// </summary>
    private void InitDiscover()
    {
        if (!DiscoverInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "page");
            getDatas.Add("ac", "Discovery");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeDiscover);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }

    /// <summary>
    /// Sends the device id with no network check, passing null where the other handles take a
    /// completion callback.
    /// </summary>
    public void SyncDeviceToService(string deviceId)
    {
        Dictionary<string, string> url = new Dictionary<string, string>();
        url.Add("r", "api");
        url.Add("m", "info");
        url.Add("ac", "setdevice");
        url.Add("v", _serverVersion);
        url.Add("client", _clientStr);
        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, url);

        Dictionary<string, string> form = new Dictionary<string, string>();
        // The device id is AES-encrypted and encoded before being posted as device_id.
        form.Add("device_id", CmdRequestData.AESEncryptAndEncode(deviceId));

        HttpHandle hHandle = new HttpHandle(urlStr, null, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// Posts a login to the user module with form fields chosen by loginMode. These fields go
    /// through CmdRequestData.Encode only, not AESEncryptAndEncode as in most other POST methods.
    /// </summary>
    public void LoginServer(string loginMode, string deviceid, string code, string accesstoken, string openid)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "user");
        getDatas.Add("ac", "Login");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> postData = new Dictionary<string, string>();
        postData.Add("login_mode", CmdRequestData.Encode(loginMode));
        postData.Add("device_id", CmdRequestData.Encode(deviceid));
        // Exact, case-sensitive match, and loginMode must not be null because Equals is called on
        // it. qq and huawei send openid and access_token, weixin sends code, and any other value
        // is logged as an error.
        if (loginMode.Equals("qq"))
        {
            postData.Add("openid", CmdRequestData.Encode(openid));
            postData.Add("access_token", CmdRequestData.Encode(accesstoken));
        }
        else if (loginMode.Equals("weixin"))
        {
            postData.Add("code", CmdRequestData.Encode(code));
        }
        else if (loginMode.Equals("huawei"))
        {
            postData.Add("openid", CmdRequestData.Encode(openid));
            postData.Add("access_token", CmdRequestData.Encode(accesstoken));
        }
        else
        {
            Debug.LogError("登录模式字符串有误：" + loginMode);
        }

        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);
        Debug.Log("登录服务器：" + urlStr);

        // The response is handled by CmdRequestData.LoginServerDone.
        HttpHandle hHandle = new HttpHandle(urlStr, CmdRequestData.LoginServerDone, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postData);
        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 支付界面同时弹出的支付接口信息
    /// </summary>
    public void PayInterfaceInit()
    {
        if (!PayInterfaceInited && DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "order");
            getDatas.Add("ac", "interface1");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodePayInterface);
            hHandle.SetHeader(_comHeader);
            NetworkManager.Instance.HttpAction(hHandle);
        }
    }
    #endregion

    #region 支付购买相关
    /// <summary>
    /// 获取会员权益信息和vip状态
    /// </summary>
    /// <param name="pauth">不传为未登录确定为普通用户</param>
    public void GetProductInfo(string pauth=null)
    {
        // Offline, it returns with no request and no callback.
        if (DeviceManager.Instance.NetworkState == ENETWORKTYPE.None)
        {
            return;
        }
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "getProductInfo");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);
        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        // pauth is posted only when non-empty; without it the request carries just the device id
        // from GetDeviceUUID.
        if (!string.IsNullOrEmpty(pauth))
        {
            postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        }
        postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(DeviceEventHandle.Instance.GetDeviceUUID()));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.DecodeProductInfo,EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 发起支付请求
    /// </summary>
    public EPAYMENT_RESULT InitPaymentRequset(string func, string productid, string couponId,string pauth, EPAYMENTENTERWAY payEnter)
    {
        // No network check here. func becomes the ac value, so it picks the server endpoint as
        // well as the number stored on the handle below.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", func);
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        string uri = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("productid", CmdRequestData.AESEncryptAndEncode(productid));
        postDatas.Add("channel", CmdRequestData.AESEncryptAndEncode(payEnter.ToString()));
        postDatas.Add("couponid", CmdRequestData.AESEncryptAndEncode(couponId));
        postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(DeviceEventHandle.Instance.GetDeviceUUID()));

        HttpHandle hHandle = new HttpHandle(uri, CmdRequestData.RequestPaymentData, EHTTPACTIONHANDLETYPE.Post);
        // Each recognised func maps to one fixed number stored as the handle's CustomParameter.
        // interface4 and interface6 share one number, interface2 and interface7 share another, and
        // each of the rest has its own.
        if (func.Equals("interface4") || func.Equals("interface6"))
        {
            hHandle.CustomParameter = (ushort)4000;
        }
        else if (func.Equals("interface2") || func.Equals("interface7"))
        {
            hHandle.CustomParameter = (ushort)4002;

        }
        else if (func.Equals("interface3"))
        {
            //支付宝
            hHandle.CustomParameter = (ushort)4004;
        }
        else if (func.Equals("interface11"))
        {
            //微信二维码支付
            hHandle.CustomParameter = (ushort)4007;
        }
        else if (func.Equals("interface9"))
        {
            //英文区微信支付
            hHandle.CustomParameter = (ushort)4009;
        }
        else if (func.Equals("interface13"))
        {
            //谷歌支付
            hHandle.CustomParameter = (ushort)4011;
        }
        else if (func.Equals("interface14"))
        {
            //华为支付
            hHandle.CustomParameter = (ushort)4013;
        }
        else
        {
            //暂不处理
            return EPAYMENT_RESULT.Unrealized;
        }
        // Reached only for a recognised func. An unrecognised one returns Unrealized before any
        // header, form or send, so nothing goes out.
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        Debug.Log("请求下单：" + uri);

        NetworkManager.Instance.HttpAction(hHandle);
        // Returned as soon as the request is queued and before any response arrives, so it reports
        // only that the order request went out.
        return EPAYMENT_RESULT.ServerOrderInitSuccess;
    }

    public void CheckPaymentOrderPayed(string orderid, string pauth)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "OrderHasBeenPaid");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("orderid", CmdRequestData.AESEncryptAndEncode(orderid));

        // This completion method also handles the Huawei and Apple order checks below.
        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.RequestPaymentOrderPayed, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);

        NetworkManager.Instance.HttpAction(hHandle);
    }
    /// <summary>
    /// 检测华为支付订单状态
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="purchaseToken"></param>
    /// <param name="huaweiProductId"></param>
    /// <param name="accountFlag"></param>
    public void CheckPaymentHuaweiOrderPayed(string pauth, string purchaseToken, string huaweiProductId, string accountFlag)
    {
        // Uses the fixed endpoint interface12 and posts pauth, the purchase token, the product id
        // and the account flag, each AES-encrypted and encoded.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "interface12");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        string uri = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("purchaseToken", CmdRequestData.AESEncryptAndEncode(purchaseToken));
        postDatas.Add("productId", CmdRequestData.AESEncryptAndEncode(huaweiProductId));
        postDatas.Add("accountFlag", CmdRequestData.AESEncryptAndEncode(accountFlag));

        HttpHandle hHandle = new HttpHandle(uri, CmdRequestData.RequestPaymentOrderPayed, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 发起支付请求
    /// </summary>
    /// <param name="productid">产品Id</param>
    /// <param name="couponId">优惠劵Id</param>
    /// <param name="pauth"></param>
    /// <param name="deviceid"></param>
    /// <param name="payEnter">支付方式</param>
    public EPAYMENT_RESULT InitPaymentAppleRequset(string productid, string couponId, string pauth,string deviceid, EPAYMENTENTERWAY payEnter)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "ApplePay");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("productid", CmdRequestData.AESEncryptAndEncode(productid));
        postDatas.Add("channel", CmdRequestData.AESEncryptAndEncode(payEnter.ToString()));
        postDatas.Add("couponid", CmdRequestData.AESEncryptAndEncode(couponId));
        postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(deviceid));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.RequestPaymentData, EHTTPACTIONHANDLETYPE.Post);
        // Endpoint and CustomParameter are fixed here, the device id comes from the caller rather
        // than GetDeviceUUID, and the method returns ServerOrderInitSuccess once the request is
        // queued.
        hHandle.CustomParameter = (ushort)4005;
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        NetworkManager.Instance.HttpAction(hHandle);
        return EPAYMENT_RESULT.ServerOrderInitSuccess;
    }

    /// <summary>
    ///apple内购，检测订单是否完成支付
    /// </summary>
    /// <param name="orderid"></param>
    /// <param name="pauth"></param>
    /// <param name="deviceid"></param>
    /// <param name="payRevertInfo"></param>
    public void CheckPaymentAppleOrderPayed(string pauth, string deviceid, string orderid, string payRevertInfo, string productId)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "ApplePayValidate");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

        Dictionary<string, string> form = new Dictionary<string, string>();
        // The parameter order differs from the form order, so callers must pass pauth first, then
        // deviceid, orderid, payRevertInfo and productId.
        form.Add("device_id", CmdRequestData.AESEncryptAndEncode(deviceid));
        form.Add("orderid", CmdRequestData.AESEncryptAndEncode(orderid));
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        form.Add("pay_revert_info", CmdRequestData.AESEncryptAndEncode(payRevertInfo));
        form.Add("productid", CmdRequestData.AESEncryptAndEncode(productId));

        HttpHandle hHandle = new HttpHandle(urlStr, CmdRequestData.RequestPaymentOrderPayed, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);

        NetworkManager.Instance.HttpAction(hHandle);
    }

    public void CheckSectionPayed(string productid,string pauth,Callback<HttpHandle> onDone)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "IsPayThisSection");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("productid", CmdRequestData.AESEncryptAndEncode(productid));

        // The caller's onDone is the completion callback, so the response goes straight back to
        // the caller.
        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), onDone,EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        // The plain, unencrypted product id is kept on the handle so it travels with the response
        // to onDone.
        hHandle.CustomParameter = productid;

        NetworkManager.Instance.HttpAction(hHandle);
    }

    public void CheckSectionPayedForGuest(string productid,string deviceid,  Callback<HttpHandle> onDone)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "order");
        getDatas.Add("ac", "TempUserIsPayThisSection");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);

        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        // Guest variant: the device id takes the place of pauth and the endpoint differs, and the
        // product id is again kept on the handle.
        postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(deviceid));
        postDatas.Add("productid", CmdRequestData.AESEncryptAndEncode(productid));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), onDone, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        hHandle.CustomParameter = productid;
        NetworkManager.Instance.HttpAction(hHandle);
    }

    #endregion

    #region 个人信息相关
    /// <summary>
    /// 获得会员个人信息
    /// </summary>
    /// <param name="pauth"></param>
    public void GetUserInfo(string pauth,Callback<HttpHandle> onDone)
    {
        // Offline, onDone is invoked at once with null instead of a handle, so callbacks must
        // accept a null argument.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "info");
            getDatas.Add("ac", "getUserInfo");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);
            Dictionary<string, string> postDatas = new Dictionary<string, string>();
            // With a pauth only pauth is posted; otherwise a device_id field is posted in its
            // place.
            if (!string.IsNullOrEmpty(pauth))
            {
                postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            }
            else
            {
                string uuid = "";
                postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(uuid));
                Debug.Log("用户设备id：" + uuid);
            }

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(postDatas);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            onDone?.Invoke(null);
        }
    }
    /// <summary>
    /// 修改个人信息
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="nick"></param>
    /// <param name="birth"></param>
    /// <param name="sex"></param>
    /// <param name="usericon"></param>
    public void SetUserInfo(string pauth, string nick="", string birth="", string sex="", string usericon="")
    {
        // Offline, nothing is sent and no callback runs.
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "info");
            getDatas.Add("ac", "setUserInfo");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            Dictionary<string, string> postDatas = new Dictionary<string, string>();
            // pauth is always posted; each profile field is added only when non-empty, so an empty
            // string cannot be sent for any of them.
            postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
            if (!string.IsNullOrEmpty(nick))
            {
                postDatas.Add("nick", CmdRequestData.AESEncryptAndEncode(nick));
            }
            if (!string.IsNullOrEmpty(birth))
            {
                postDatas.Add("birth", CmdRequestData.AESEncryptAndEncode(birth));
            }
            if (!string.IsNullOrEmpty(sex))
            {
                postDatas.Add("sex", CmdRequestData.AESEncryptAndEncode(sex));
            }
            if (!string.IsNullOrEmpty(usericon))
            {
                postDatas.Add("usericon", CmdRequestData.AESEncryptAndEncode(usericon));
            }
            // The result goes to CmdRequestData.UploadCommonUserDataDone rather than to a caller's
            // callback.
            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), CmdRequestData.UploadCommonUserDataDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(postDatas);

            NetworkManager.Instance.HttpAction(hHandle);
        }
    }

    /// <summary>
    /// 请求游客的个人信息
    /// </summary>
    /// <param name="onDone"></param>
    public void GetGuestInfo(Callback<HttpHandle> onDone)
    {
        if (DeviceManager.Instance.NetworkState != ENETWORKTYPE.None)
        {
            Dictionary<string, string> getDatas = new Dictionary<string, string>();
            getDatas.Add("r", "api");
            getDatas.Add("m", "info");
            getDatas.Add("ac", "getTempUserInfo");
            getDatas.Add("v", _serverVersion);
            getDatas.Add("client", _clientStr);

            Dictionary<string, string> postDatas = new Dictionary<string, string>();
            postDatas.Add("device_id", CmdRequestData.AESEncryptAndEncode(DeviceEventHandle.Instance.GetDeviceUUID()));

            HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), onDone, EHTTPACTIONHANDLETYPE.Post);
            hHandle.SetHeader(_comHeader);
            hHandle.SetPostValue(postDatas);
            NetworkManager.Instance.HttpAction(hHandle);
        }
        else
        {
            // Offline, onDone is never called; MAIN_GUESTMODE_CHANGED is broadcast with an empty
            // string instead.
            BroadcastManager.Broadcast<string>((ushort)BroadcastEvent.MAIN_GUESTMODE_CHANGED, "");
        }
    }
    #endregion

    #region 账户及隐私设置
    /// <summary>
    /// 设置用户隐私选项（开启后，不允许家长端被他人查询学习情况）
    /// </summary>
    /// <param name="switchValue"></param>
    public void SetUserPrivacyPushValue(string pauth, int switchValue, Callback<HttpHandle> callback)
    {
        // No network check; the request is queued whatever the connection state.
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "info");
        getDatas.Add("ac", "updatePrivacy");
        getDatas.Add("v", _serverVersion);
        getDatas.Add("client", _clientStr);
        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        // The switch value is posted as its decimal string, encrypted, while the raw int is kept
        // as CustomParameter and travels with the handle to the callback.
        postDatas.Add("privacy", CmdRequestData.AESEncryptAndEncode(switchValue.ToString()));

        HttpHandle hHandle = new HttpHandle(HttpHandle.SpliceUrl(_usingHttpUrl, getDatas), callback, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        hHandle.CustomParameter = switchValue;
        NetworkManager.Instance.HttpAction(hHandle);
        
    }

    /// <summary>
    /// 获取手机验证码
    /// </summary>
    /// <param name="pauth"></param>
    /// <param name="phoneNum"></param>
    /// <param name="type"></param>
    public void RequestGetMobileCode(string pauth, string phoneNum, string type)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "SMS");
        getDatas.Add("ac", "SendBindCode");
        getDatas.Add("client", _clientStr);
        getDatas.Add("v", _serverVersion);
        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        form.Add("mobile", CmdRequestData.AESEncryptAndEncode(phoneNum));
        // type is forwarded as given and encrypted like the other fields; the response goes to
        // CmdRequestData.GetMobileCode.
        form.Add("type", CmdRequestData.AESEncryptAndEncode(type));

        HttpHandle hHandle = new HttpHandle(urlStr, CmdRequestData.GetMobileCode, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(form);
        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 绑定手机号
    /// </summary>
    public void RequestBindMobile(string pauth, string phoneNum, string code)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "user");
        getDatas.Add("ac", "BindMobile");
        getDatas.Add("client", _clientStr);
        getDatas.Add("v", _serverVersion);
        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);

        Debug.Log("绑定电话：" + urlStr);


        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("mobile", CmdRequestData.AESEncryptAndEncode(phoneNum));
        // Binding and unbinding post the same three fields and differ only in ac and their
        // CmdRequestData handler.
        postDatas.Add("mobile_code", CmdRequestData.AESEncryptAndEncode(code));

        Debug.Log("电话号码：" + phoneNum);

        HttpHandle hHandle = new HttpHandle(urlStr, CmdRequestData.BindMobile, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        NetworkManager.Instance.HttpAction(hHandle);
    }

    /// <summary>
    /// 解绑手机号
    /// </summary>
    public void RequestUnBindMobile(string pauth, string phoneNum, string code)
    {
        Dictionary<string, string> getDatas = new Dictionary<string, string>();
        getDatas.Add("r", "api");
        getDatas.Add("m", "user");
        getDatas.Add("ac", "UnbindMobile");
        getDatas.Add("client", _clientStr);
        getDatas.Add("v", _serverVersion);
        string urlStr = HttpHandle.SpliceUrl(_usingHttpUrl, getDatas);


        Dictionary<string, string> postDatas = new Dictionary<string, string>();
        postDatas.Add("pauth", CmdRequestData.AESEncryptAndEncode(pauth));
        postDatas.Add("mobile", CmdRequestData.AESEncryptAndEncode(phoneNum));
        postDatas.Add("mobile_code", CmdRequestData.AESEncryptAndEncode(code));

        HttpHandle hHandle = new HttpHandle(urlStr, CmdRequestData.UnBindMobile, EHTTPACTIONHANDLETYPE.Post);
        hHandle.SetHeader(_comHeader);
        hHandle.SetPostValue(postDatas);
        NetworkManager.Instance.HttpAction(hHandle);
    }

    #endregion

}
