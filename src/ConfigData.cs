/*
 * Holds data models filled from server config Hashtables: ad and link entries, feature switches,
 * share settings, grouped ad sets and network results. NetAdInfo carries most of the behaviour.
 * Its Hashtable constructor copies known keys into fields, GetPic serves an image from a local
 * cache folder or downloads it, merging callbacks that wait on the same file name, and OnAdClick
 * routes a click by UrlType. The grouping classes HomeAdInfo, ParentCenterInfo and DiscoveryInfo
 * pick entries by user type and fall back to, or add, entries marked All. The parsing constructors
 * catch any exception and log it, so fields read after a bad value keep their defaults.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using DG.Tweening;
using DG.Tweening.Core;
using UnityFramework;
using Spine.Unity;


/// <summary>
/// One ad or link entry. Each instance keeps its own _loadPicCallBack map, so merging of pending
/// downloads happens only among GetPic calls on the same object.
/// </summary>
public class NetAdInfo
{
    /// <summary>
    /// URL转向界面类型
    /// </summary>
    public ENETURLTYPE UrlType;

    /// <summary>
    /// url
    /// </summary>
    public string Url;

    /// <summary>
    /// 跳转页面标题
    /// </summary>
    public string Title;

    /// <summary>
    /// 描述
    /// </summary>
    public string Desc;

    /// <summary>
    /// 图片地址
    /// </summary>
    public string ImageURL;

    /// <summary>
    /// 图标类型
    /// </summary>
    public EICONTYPE IconType;

    /// <summary>
    /// 广告投放目标类型
    /// </summary>
    public EUSERTYPE UserType;

    /// <summary>
    /// 请求图片回调事件
    /// </summary>
    private Dictionary<string, Callback<Texture2D>> _loadPicCallBack = new Dictionary<string, Callback<Texture2D>>();

    /// <summary>
    /// Leaves every field at its default: enums at their zero value and strings null.
    /// </summary>
    public NetAdInfo()
    {

    }

    /// <summary>
    /// Each key is read only if present, so a missing key keeps the default. All reads share one
    /// try block, so a bad early value also leaves every later field unset. For example, a
    /// non-numeric "type" leaves Url, Title and the rest unset.
    /// </summary>
    public NetAdInfo(Hashtable data)
    {
        if (data != null)
        {
            try
            {
                if (data.ContainsKey("type"))
                {
                    // Convert.ToInt32 accepts a boxed number or a numeric string. The cast does no
                    // range check, so an unknown number gives an enum value that OnAdClick sends
                    // to its default branch.
                    UrlType = (ENETURLTYPE)Convert.ToInt32(data["type"]);
                }

                if (data.ContainsKey("url"))
                {
                    // "as string" yields null rather than throwing when the value is not a string.
                    Url = data["url"] as string;
                }

                if (data.ContainsKey("title"))
                {
                    Title = data["title"] as string;
                }

                if (data.ContainsKey("desc"))
                {
                    Desc = data["desc"] as string;
                }

                if (data.ContainsKey("pic"))
                {
                    ImageURL = data["pic"] as string;
                }

                if (data.ContainsKey("icon"))
                {
                    var tempIconType = data["icon"] as string;

                    // Matching is exact and case-sensitive. For example, "Hot" gives Hot, but
                    // "hot", an empty string, null or an unknown name all give None.
                    if (string.IsNullOrEmpty(tempIconType))
                    {
                        IconType = EICONTYPE.None;
                    }
                    else
                    {
                        switch (tempIconType)
                        {
                            case "New":
                                IconType = EICONTYPE.New;
                                break;
                            case "Hot":
                                IconType = EICONTYPE.Hot;
                                break;
                            case "Rec":
                                IconType = EICONTYPE.Rec;
                                break;
                            case "Hd":
                                IconType = EICONTYPE.Hd;
                                break;
                            case "Free":
                                IconType = EICONTYPE.Free;
                                break;
                            default:
                                IconType = EICONTYPE.None;
                                break;
                        }
                    }
                }

                if (data.ContainsKey("user_type"))
                {
                    // Parsed like "type": a number cast straight to the enum with no range check.
                    UserType = (EUSERTYPE)Convert.ToInt32(data["user_type"]);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged. The object stays partly filled and is still returned
                // to the caller.
                XMDebug.LogError(e.Message.ToString());
            }
        }
    }

    /// <summary>
    /// Without an ImageURL the callback gets null at once and no request is made.
    /// </summary>
    public void GetPic(Callback<Texture2D> callBack)
    {
        if (string.IsNullOrEmpty(ImageURL))
        {
            if (callBack != null)
            {
                callBack(null);
            }
        }
        else
        {
            GetPic(ImageURL, callBack);
        }
    }

    public void GetPic(string url, Callback<Texture2D> callBack)
    {
        var tempFiles = url.Split('/');
        if (tempFiles.Length != 0)
        {
            var name = tempFiles[tempFiles.Length - 1];
            Texture2D tex = UnityFramework.FileTool.LoadTextureFile(Define_Path.NetPicSavePath, name);
            // A cached file is used directly only if it loads and is wider than 8 pixels.
            if (tex != null)
            {
                if (tex.width > 8)
                {
                    if (callBack != null)
                    {
                        callBack(tex);
                    }
                }
                else
                {
                    // A texture 8 pixels wide or less is taken as a bad cache entry. The file is
                    // deleted and GetPic runs again, which now misses the cache and downloads.
                    UnityFramework.FileTool.DeleteFile(Define_Path.NetPicSavePath, name);
                    GetPic(url, callBack);
                }
            }
            else
            {
                if (callBack != null)
                {
                    // If a download for this name is already pending on this object, the new
                    // callback joins the existing multicast delegate and no second request is
                    // sent. RequestPic later calls all joined callbacks once. For example, two
                    // callers asking for b.png share one download.
                    if (this._loadPicCallBack.ContainsKey(name))
                    {
                        this._loadPicCallBack[name] = (Callback<Texture2D>)Delegate.Combine(this._loadPicCallBack[name], callBack);
                        return;
                    }
                    this._loadPicCallBack.Add(name, callBack);
                    HttpHandle handle = new HttpHandle(url, new Callback<HttpHandle>(this.RequestPic), EHTTPACTIONHANDLETYPE.File);
                    handle.FileName = name;
                    handle.Path = Define_Path.NetPicSavePath;
                    NetworkManager.Instance.HttpAction(handle);
                }
                else
                {
                    // With no callback the file is still fetched into the cache, but nothing is
                    // registered. RequestPic then finds no entry, and repeated calls are not
                    // merged.
                    HttpHandle handle = new HttpHandle(url, new Callback<HttpHandle>(this.RequestPic), EHTTPACTIONHANDLETYPE.File);
                    handle.FileName = name;
                    handle.Path = Define_Path.NetPicSavePath;
                    NetworkManager.Instance.HttpAction(handle);
                }
            }
        }
        else
        {
            if (callBack != null)
            {
                callBack(null);
            }
        }
    }

    /// <summary>
    /// Completion handler passed to each HttpHandle built in GetPic. On success it loads the saved
    /// file and hands the texture to every waiting callback. It then removes the entry so the next
    /// GetPic either hits the cache or starts a fresh request.
    /// </summary>
    private void RequestPic(HttpHandle handle)
    {
        if (handle != null && handle.State == EHTTPHANDLESTATE.SUCCESS)
        {
            Texture2D tex = UnityFramework.FileTool.LoadTextureFile(Define_Path.NetPicSavePath, handle.FileName);
            if (_loadPicCallBack.ContainsKey(handle.FileName))
            {
                _loadPicCallBack[handle.FileName](tex);
                _loadPicCallBack.Remove(handle.FileName);
            }
        }
        else
        {
            // On failure the waiting callbacks get null and any file under that name is deleted,
            // so a later GetPic does not treat it as cached.
            UnityEngine.Debug.LogError("加载图片失败 URL = " + ImageURL);
            if (_loadPicCallBack.ContainsKey(handle.FileName))
            {
                _loadPicCallBack[handle.FileName](null);
                _loadPicCallBack.Remove(handle.FileName);
            }
            UnityFramework.FileTool.DeleteFile(Define_Path.NetPicSavePath, handle.FileName);
        }
    }

    /// <summary>
    /// 广告点击响应
    /// </summary>
    public void OnAdClick()
    {
        // When the network check fails, only a toast is shown and nothing else runs.
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }

        // An empty Url makes the click do nothing for every UrlType, including BuyPage, which does
        // not use Url.
        if (!string.IsNullOrEmpty(Url))
        {
            switch (UrlType)
            {
                // LandScape and the default branch both call the native "ShowWebView" function.
                // LandScape passes an empty title and 3, the default passes Title and 0.
                case ENETURLTYPE.LandScape:
                    //跳转H5页面,横屏模式
                    DeviceEventHandle.Instance.CallFunction("ShowWebView", Url, "", 3);
                    return;
                case ENETURLTYPE.Activity:
                    {
                        //跳转到活动专用H5浏览界面
                        ActivityManager.Instance.OpenActivityH5(Url);
                        return;
                    }
                // The H5 page opens only after the parent lock reports canEnter. The lock UI is
                // closed whatever the outcome.
                case ENETURLTYPE.ActivityParentCheck:
                    {
                        //跳转到活动专用H5浏览界面,验证家长锁
                        UnityFramework.UIManager.Instance.OpenUI(UnityFramework.EUITYPE.ParentLock, ui =>
                         {
                             (ui as UIParentLock).InitData((canEnter, chooseError) =>
                             {
                                 UnityFramework.UIManager.Instance.CloseUI(UnityFramework.EUITYPE.ParentLock);
                                 if (canEnter)
                                 {
                                     ActivityManager.Instance.OpenActivityH5(Url);
                                 }
                             });
                         });
                        return;
                    }
                case ENETURLTYPE.ActivityNeedLogin:
                    {
                        // A logged-out user gets a tip window whose OK and close buttons both just
                        // close it, and the activity is not opened.
                        if (!ProxyPlayer.Instance.IsLogin)
                        {
                            UnityFramework.UIIntent tipWindowIntent = new UnityFramework.UIIntent(UnityFramework.EUITYPE.TipWindow);
                            tipWindowIntent.PutExtra("tipWindowType", TipWindowType.Normal);
                            tipWindowIntent.PutExtra("content", "账号未登录，请登录后参与");

                            Callback closeCb = () =>
                            {
                                UnityFramework.UIManager.Instance.CloseUI(UnityFramework.EUITYPE.TipWindow);
                            };
                            tipWindowIntent.PutExtra("btnOkName", "知道了");
                            tipWindowIntent.PutExtra("btnOkCallback", closeCb);
                            tipWindowIntent.PutExtra("btnCloseCallback", closeCb);

                            UnityFramework.UIManager.Instance.OpenUI(tipWindowIntent);
                            return;
                        }
                        ActivityManager.Instance.OpenActivityH5(Url);
                    }
                    break;
                // Opens the purchase page with needLock set and the Activity entry way. Url only
                // has to pass the empty check above.
                case ENETURLTYPE.BuyPage:
                    {
                        UnityFramework.UIIntent payIntent = new UnityFramework.UIIntent(UnityFramework.EUITYPE.BuyPage);
                        payIntent.PutExtra("needLock", true);
                        payIntent.PutExtra("enterWay", EPAYMENTENTERWAY.Activity);
                        UnityFramework.UIManager.Instance.OpenUI(payIntent);
                    }
                    break;
                default:
                    //跳转H5页面,竖屏模式
                    DeviceEventHandle.Instance.CallFunction("ShowWebView", Url, Title, 0);
                    break;
            }
        }
    }
}

/// <summary>
/// A feature switch with an optional title and link. Its parsing follows NetAdInfo: present keys
/// only, inside one try block.
/// </summary>
public class SwitchInfo
{
    /// <summary>
    /// 开关
    /// </summary>
    public bool Switch;

    /// <summary>
    /// 标题
    /// </summary>
    public string Title;

    /// <summary>
    /// url
    /// </summary>
    public string Url;

    /// <summary>
    /// URL转向界面类型
    /// </summary>
    public ENETURLTYPE UrlType;

    public SwitchInfo()
    {
        // Defaults to off, so a missing or unparsable config disables the feature.
        Switch = false;
    }

    public SwitchInfo(Hashtable data)
    {
        if (data != null)
        {
            try
            {
                if (data.ContainsKey("switch"))
                {
                    // Unboxing with (bool) throws unless the value is a boxed bool, for example 1
                    // or "true". The catch then leaves title, link and type unset.
                    Switch = (bool)data["switch"];
                }

                if (data.ContainsKey("title"))
                {
                    Title = data["title"] as string;
                }

                if (data.ContainsKey("link"))
                {
                    // Read from the "link" key, not "url" as in NetAdInfo.
                    Url = data["link"] as string;
                }

                if (data.ContainsKey("type"))
                {
                    UrlType = (ENETURLTYPE)Convert.ToInt32(data["type"]);
                }
            }
            catch (Exception e)
            {
                XMDebug.LogError(e.Message.ToString());
            }
        }
    }
}

/// <summary>
/// Plain field holder with no parsing code in this file.
/// </summary>
public class PrivacyInfo
{
    /// <summary>
    /// 是否开启隐私协议验证
    /// </summary>
    public bool Popup;

    /// <summary>
    /// 隐私政策URL
    /// </summary>
    public string Privacy_url;

    /// <summary>
    /// 用户协议URL
    /// </summary>
    public string Protocol_url;

    /// <summary>
    /// 版本
    /// </summary>
    public string Version;
}

/// <summary>
/// Plain field holder for update information. Nothing here reads or checks Force or Version.
/// </summary>
public class VerUpInfo
{
    /// <summary>
    /// url
    /// </summary>
    public string URL;

    /// <summary>
    /// 版本
    /// </summary>
    public string Version;

    /// <summary>
    /// 是否需要强更
    /// </summary>
    public bool Force;

    /// <summary>
    /// 简介
    /// </summary>
    public string Intro;
}

/// <summary>
/// Adds three launch-image URLs for different screen sizes. It declares only the implicit default
/// constructor, so the base Hashtable parsing is not reachable through it and its fields must be
/// assigned directly.
/// </summary>
public class StartAdInfo : NetAdInfo
{
    /// <summary>
    /// 启动图片1080x1920
    /// </summary>
    public string SmallPicURL;
    /// <summary>
    /// 启动图片1080x1794
    /// </summary>
    public string MiddlePicURL;
    /// <summary>
    /// 启动图片1080x2100
    /// </summary>
    public string BigPicURL;
}

/// <summary>
/// Groups the per-screen SwitchInfo flags with one ShareInfo for the share button.
/// </summary>
public class NavigationInfo
{
    /// <summary>
    /// 游客是否要登录
    /// </summary>
    public SwitchInfo VisitorLogin;
    /// <summary>
    /// 首页图书动漫右角落显示
    /// </summary>
    public SwitchInfo IndexCartoon;
    /// <summary>
    /// 首页活动栏目是否显示
    /// </summary>
    public SwitchInfo IndexActivity;
    /// <summary>
    /// 首页购买栏目是否显示
    /// </summary>
    public SwitchInfo IndexBuy;
    /// <summary>
    /// 家长中心IOS入口是否显示
    /// </summary>
    public SwitchInfo ParentIosGoodEnter;
    /// <summary>
    /// 家长中心关于我们，了解更多应用
    /// </summary>
    public SwitchInfo ParentAboutUsMoreAPP;
    /// <summary>
    /// 家长中心关于我们，分享按钮
    /// </summary>
    public ShareInfo ParentAboutUsShare;
}

/// <summary>
/// Share settings, parsed like SwitchInfo: a missing or unparsable "switch" leaves sharing off.
/// </summary>
public class ShareInfo
{
    /// <summary>
    /// 开关
    /// </summary>
    public bool Switch;

    /// <summary>
    /// 标题
    /// </summary>
    public string Title;

    /// <summary>
    /// url
    /// </summary>
    public string Link;

    /// <summary>
    /// url
    /// </summary>
    public string ImgUrl;

    /// <summary>
    /// 描述
    /// </summary>
    public string Desc;

    public ShareInfo()
    {
        Switch = false;
    }

    public ShareInfo(Hashtable data)
    {
        if (data != null)
        {
            try
            {
                if (data.ContainsKey("switch"))
                {
                    // The same strict bool unboxing as SwitchInfo. A non-bool value skips all the
                    // later keys.
                    Switch = (bool)data["switch"];
                }

                if (data.ContainsKey("title"))
                {
                    Title = data["title"] as string;
                }

                if (data.ContainsKey("link"))
                {
                    Link = data["link"] as string;
                }

                if (data.ContainsKey("pic"))
                {
                    // The image comes from "pic" and the description from "share_desc".
                    ImgUrl = data["pic"] as string;
                }

                if (data.ContainsKey("share_desc"))
                {
                    Desc = data["share_desc"] as string;
                }
            }
            catch (Exception e)
            {
                XMDebug.LogError(e.Message.ToString());
            }
        }
    }
}

/// <summary>
/// 首页广告
/// </summary>
public class HomeAdInfo
{
    /// <summary>
    /// 弹窗广告
    /// </summary>
    public Dictionary<EUSERTYPE, HomePopAdInfo> PopAd;

    /// <summary>
    /// 活动列表
    /// </summary>
    public NetAdInfo[] ActivityList;

    /// <summary>
    /// Returns the exact user-type entry if there is one, else the All entry, else null. For
    /// example, with PopAd holding only All, any user type gets the All ad. A null dictionary also
    /// gives null.
    /// </summary>
    public HomePopAdInfo GetPopAD(EUSERTYPE userType)
    {
        HomePopAdInfo info = null;
        if (PopAd != null)
        {
            if (PopAd.ContainsKey(userType))
            {
                info = PopAd[userType];
            }
            else if (PopAd.ContainsKey(EUSERTYPE.All))
            {
                info = PopAd[EUSERTYPE.All];
            }
        }
        return info;
    }

    /// <summary>
    /// Keeps array order and returns an empty list when ActivityList is null. With includeTypeAll,
    /// entries marked All are added next to exact matches. If userType is itself All and
    /// includeTypeAll is true, each All entry passes both checks and is added twice.
    /// </summary>
    public List<NetAdInfo> GetActivityList(EUSERTYPE userType, bool includeTypeAll = true)
    {
        List<NetAdInfo> result = new List<NetAdInfo>();
        if (ActivityList != null)
        {
            for (int i = 0; i < ActivityList.Length; i++)
            {
                if (includeTypeAll && ActivityList[i].UserType == EUSERTYPE.All)
                {
                    result.Add(ActivityList[i]);
                }
                if (ActivityList[i].UserType == userType)
                {
                    result.Add(ActivityList[i]);
                }
            }
        }
        return result;
    }
}

/// <summary>
/// Pop-up ad that adds display settings to NetAdInfo. Nothing in this file reads Time or Number.
/// </summary>
public class HomePopAdInfo : NetAdInfo
{
    /// <summary>
    /// 1本地图片，2远程图片
    /// </summary>
    public int ImageType;

    /// <summary>
    /// 持续时间
    /// </summary>
    public float Time;

    /// <summary>
    /// 显示次数
    /// </summary>
    public int Number;
}

/// <summary>
/// 家长中心
/// </summary>
public class ParentCenterInfo
{
    /// <summary>
    /// 报告图片
    /// </summary>
    public NetAdInfo ReporteImg;

    /// <summary>
    /// 小朋友人数
    /// </summary>
    public string UserCount;

    /// <summary>
    /// 应用简介
    /// </summary>
    public string AppDesc;

    /// <summary>
    /// 公司简介
    /// </summary>
    public string CompanyDesc;

    /// <summary>
    /// 家长账号
    /// </summary>
    public Dictionary<EUSERTYPE, NetAdInfo> AccountAD;

    /// <summary>
    /// 关于我们
    /// </summary>
    public Dictionary<EUSERTYPE, NetAdInfo> AboutUsAD;

    /// <summary>
    /// Same lookup as GetPopAD: exact user type first, then All, else null.
    /// </summary>
    public NetAdInfo GetAccountAD(EUSERTYPE userType)
    {
        NetAdInfo info = null;
        if (AccountAD != null)
        {
            if (AccountAD.ContainsKey(userType))
            {
                info = AccountAD[userType];
            }
            else if (AccountAD.ContainsKey(EUSERTYPE.All))
            {
                info = AccountAD[EUSERTYPE.All];
            }
        }
        return info;
    }

    /// <summary>
    /// Same fallback as GetAccountAD, applied to AboutUsAD.
    /// </summary>
    public NetAdInfo GetAboutUsAD(EUSERTYPE userType)
    {
        NetAdInfo info = null;
        if (AboutUsAD != null)
        {
            if (AboutUsAD.ContainsKey(userType))
            {
                info = AboutUsAD[userType];
            }
            else if (AboutUsAD.ContainsKey(EUSERTYPE.All))
            {
                info = AboutUsAD[EUSERTYPE.All];
            }
        }
        return info;
    }
}

/// <summary>
/// 发现页面
/// </summary>
public class DiscoveryInfo
{
    /// <summary>
    /// 发现页面推荐广告
    /// </summary>
    public NetAdInfo[] BannerAds;

    /// <summary>
    /// 游戏新闻
    /// </summary>
    public NetAdInfo[] News;

    /// <summary>
    /// Same filter as HomeAdInfo.GetActivityList, applied to BannerAds, including the double add
    /// when userType is All.
    /// </summary>
    public List<NetAdInfo> GetBannerAds(EUSERTYPE userType, bool includeTypeAll = true)
    {
        List<NetAdInfo> result = new List<NetAdInfo>();
        if (BannerAds != null)
        {
            for (int i = 0; i < BannerAds.Length; i++)
            {
                if (includeTypeAll && BannerAds[i].UserType == EUSERTYPE.All)
                {
                    result.Add(BannerAds[i]);
                }
                if (BannerAds[i].UserType == userType)
                {
                    result.Add(BannerAds[i]);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same filter applied to News. A null array gives an empty list.
    /// </summary>
    public List<NetAdInfo> GetNews(EUSERTYPE userType, bool includeTypeAll = true)
    {
        List<NetAdInfo> result = new List<NetAdInfo>();
        if (News != null)
        {
            for (int i = 0; i < News.Length; i++)
            {
                if (includeTypeAll && News[i].UserType == EUSERTYPE.All)
                {
                    result.Add(News[i]);
                }
                if (News[i].UserType == userType)
                {
                    result.Add(News[i]);
                }
            }
        }
        return result;
    }
}

/// <summary>
/// 升级页面
/// </summary>
public class UpgradeAdInfo : NetAdInfo
{
    /// <summary>
    /// 弹窗类型
    /// </summary>
    public int DialogType;

    /// <summary>
    /// 升级按钮文本
    /// </summary>
    public string TxtBtn;
}

/// <summary>
/// Result of a network call: an error code and message plus either a single Hashtable or a list.
/// Nothing in this file checks which of the two is filled.
/// </summary>
public class NetResultData
{
    /// <summary>
    /// 错误码
    /// </summary>
    public EERRORCODE ErrorCode;

    /// <summary>
    /// 返回错误描述
    /// </summary>
    public string Msg;

    /// <summary>
    /// 单个返回对象
    /// </summary>
    public Hashtable ResultData;

    /// <summary>
    ///  返回对象集合
    /// </summary>
    public ArrayList ResultDataList;
}
