using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityFramework;

public static class CmdRequestData
{
    /// <summary>
    /// Entry point for handlers. A null handle is treated as a network failure, so callers never
    /// get null back and only need to check ErrorCode or the data fields.
    /// </summary>
    public static NetResultData GetResultData(HttpHandle handle,bool isArray = false)
    {
        NetResultData data;
        if (handle != null)
        {
            // A non-null handle still counts as a network failure when its Result is null or
            // empty, because the string overload checks for that.
            data = GetResultData(handle.Result,isArray);
        }
        else
        {
            data = new NetResultData();
            data.ErrorCode = EERRORCODE.NetError;
            data.Msg = "网络连接失败，请重试";
        }

        return data;
    }

    /// <summary>
    /// Reads the server envelope {"status":..,"msg":..,"data":..}. isArray chooses whether data
    /// goes to ResultDataList (a JSON array) or ResultData (a JSON object); the other field is not
    /// set. A missing or wrongly typed data field leaves both unset, which is why handlers test the
    /// data field before using it.
    /// </summary>
    public static NetResultData GetResultData(string netStr, bool isArray = false)
    {
        NetResultData result = new NetResultData();
        if (!string.IsNullOrEmpty(netStr))
        {
            try
            {
                // Escapes are decoded before parsing, so the JSON parser sees literal characters.
                // If the decoded text is not a JSON object, ht is null and the result comes back
                // with nothing read from it.
                Hashtable ht = MiniJSON.jsonDecode(Decode(netStr)) as Hashtable;
                if (ht != null)
                {
                    if (ht.ContainsKey("status"))
                    {
                        // Convert.ToInt32 accepts a number or a numeric string, so both "status":0
                        // and "status":"0" map to the same EERRORCODE value.
                        result.ErrorCode = (EERRORCODE)System.Convert.ToInt32(ht["status"]);
                    }

                    if (ht.ContainsKey("msg"))
                    {
                        result.Msg = ht["msg"] as string;
                    }

                    if (ht.ContainsKey("data"))
                    {
                        if (isArray)
                        {
                            result.ResultDataList = HashtableUtility.GetSafeArrayListValue(ht, "data", null);
                        }
                        else
                        {
                            // A non-array handler that receives an array in data gets neither
                            // field set, because GetHashtableValue is asked for a Hashtable.
                            result.ResultData = HashtableUtility.GetHashtableValue(ht, "data", null);
                        } 
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Parse and conversion errors are only logged. The caller still gets a result,
                // which may hold the status or msg read before the exception.
                Debug.LogError(ex.Message.ToString());
            }

        }
        else
        {
            // Empty text gets the same error code and message as a null handle, so the UI shows
            // one network-failure message for both cases.
            result.ErrorCode = EERRORCODE.NetError;
            result.Msg = "网络连接失败，请重试";
        }

        return result;
    }

    public static string Decode(string s)
    {
        if (s != null)
        {
            string str = System.Text.RegularExpressions.Regex.Replace(s, "(\\\\u|\\\\\\\\u)([0-9a-f]{4})", delegate (System.Text.RegularExpressions.Match m)
           {
               return ((char)System.Convert.ToInt32(m.Groups[2].Value, 16)).ToString();
           });

            System.Console.WriteLine(str);
            return str;
        }

        return s;
    }

    /// <summary>
    /// Percent-encodes every UTF-8 byte, including letters and digits, so the output always has
    /// three characters per byte. A null input throws from Encoding.GetBytes; AESEncryptAndEncode
    /// checks for that before calling.
    /// </summary>
    public static string Encode(string s)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);

        for (int i = 0; i < bytes.Length; i++)
        {
            // Convert.ToString(byte, 16) gives lowercase hex without padding, so PadLeft keeps
            // small bytes at two digits. Example: "A" (byte 65) gives "%41", newline (byte 10)
            // gives "%0a", and "é" (bytes 0xC3 0xA9) gives "%c3%a9".
            builder.Append("%" + System.Convert.ToString(bytes[i], 16).PadLeft(2, '0'));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Null or empty input returns an empty string without encrypting. Otherwise the AES ciphertext
    /// string is percent-encoded so it can be placed in a request.
    /// </summary>
    public static string AESEncryptAndEncode(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }

        return Encode(CustomEncryption.AESEncryptor.AESEncrypt_net(s));
    }

    /// <summary>
    /// 隐私协议
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodePrivacy(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("隐私协议请求回调：" + handle.Result);
        }

        // The null check above only guards the log call. GetResultData handles a null handle
        // itself, so result is never null here.
        NetResultData result = GetResultData(handle);

        // Only a JSON object in data counts as success. On failure PrivacyInited and PrivacyInfo
        // keep their previous values.
        if (result.ResultData != null)
        {
            ProxyNetData.Instance.PrivacyInited = true;

            // Convert.ToInt32 of a missing key (null) gives 0, so an absent is_popup means no
            // popup. Any nonzero value turns the popup on.
            int isPopup = System.Convert.ToInt32(result.ResultData["is_popup"]);
            string privacyURL = result.ResultData["privacy_url"] as string;
            string protocolURL = result.ResultData["protocol_url"] as string;
            string version = result.ResultData["version"] as string;

            PrivacyInfo info = new PrivacyInfo() { Popup = isPopup == 0 ? false : true, Privacy_url = privacyURL, Protocol_url = protocolURL, Version = version};
            ProxyNetData.Instance.PrivacyInfo = info;
        }
    }

    /// <summary>
    /// 版本更新
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodeVerUpdate(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("版本更新请求回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);

        // PrivacyInfo and VerUpInfo are replaced only on success, but VerUpdateTryLoad below is
        // set in every case.
        if (result.ResultData != null)
        {
            ProxyNetData.Instance.VerUpdateInited = true;

            string url = result.ResultData["url"] as string;
            string verStr = result.ResultData["version"] as string;
            int force = System.Convert.ToInt32(result.ResultData["force"]);
            string intro = result.ResultData["desp"] as string;

            // Only force equal to exactly 1 makes the update mandatory. Any other value, or a
            // missing key (which converts to 0), makes it optional.
            VerUpInfo info = new VerUpInfo { URL = url, Version = verStr, Force = (force == 1), };

            if (intro != null)
            {
                // The description arrives with HTML line breaks. Example: "Fixes<br>Speed" is
                // shown as two lines. A null desp leaves Intro at its default.
                info.Intro = intro.Replace("<br>", "\n");
            }

            ProxyNetData.Instance.VerUpInfo = info;
        }

        // Set whether or not parsing succeeded. It tells waiting code that the request has
        // finished, while VerUpdateInited tells whether real data arrived.
        ProxyNetData.Instance.VerUpdateTryLoad = true;
    }

    /// <summary>
    /// 启动广告
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodeStartAd(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("启动广告请求回调：" + handle.Result);
        }

        // The start-ad endpoint returns a JSON array, so isArray is true and the list field is
        // checked instead of ResultData.
        NetResultData result = GetResultData(handle,true);

        if (result.ResultDataList != null)
        {
            ProxyNetData.Instance.StartAdInited = true;

            // Ads are grouped by user_type. When two entries share a type, the later one replaces
            // the earlier one.
            Dictionary<EUSERTYPE, StartAdInfo> startAdDict = new Dictionary<EUSERTYPE, StartAdInfo>();
            for (int i = 0; i < result.ResultDataList.Count; i++)
            {
                Hashtable adHt = result.ResultDataList[i] as Hashtable;

                string title = adHt["title"] as string;
                string url = adHt["url"] as string;
                string smallImageURL = adHt["small_pic"] as string;
                string middleImageURL = adHt["middle_pic"] as string;
                string bigImageURL = adHt["big_pic"] as string;
                EUSERTYPE eUserType = (EUSERTYPE)System.Convert.ToInt32(adHt["user_type"]);

                StartAdInfo info = new StartAdInfo();
                info.Title = title;
                info.Url = url;
                info.SmallPicURL = smallImageURL;
                info.MiddlePicURL = middleImageURL;
                info.BigPicURL = bigImageURL;
                info.UserType = eUserType;

                if (startAdDict.ContainsKey(eUserType))
                {
                    startAdDict[eUserType] = info;
                }
                else
                {
                    startAdDict.Add(eUserType, info);
                }
            }

            // Chooses the ad for the current user type, then falls back to the EUSERTYPE.All
            // entry. If neither exists, StartAdInfo is left unchanged. Example: entries for the
            // current type and for All give the current type's ad. An entry only for All gives the
            // All ad.
            EUSERTYPE eCurType = ProxyPlayer.Instance.CurrentUserType;
            if (startAdDict.ContainsKey(eCurType))
            {
                ProxyNetData.Instance.StartAdInfo = startAdDict[eCurType];
            }
            else if (startAdDict.ContainsKey(EUSERTYPE.All))
            {
                ProxyNetData.Instance.StartAdInfo = startAdDict[EUSERTYPE.All];
            }
        }

        // Marks that the attempt finished, even on network failure, unlike StartAdInited, which
        // needs a data array.
        ProxyNetData.Instance.StartAdTryLoad = true;
    }

    /// <summary>
    /// 开关控制
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodeNavigation(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("开关控制请求回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
 
        // Every switch key is optional. A missing key gets a default-constructed SwitchInfo or
        // ShareInfo, so none of NavigationInfo's switch fields is left null when parsing succeeds.
        if (result.ResultData != null)
        {
            NavigationInfo info = new NavigationInfo();
            if (result.ResultData.ContainsKey("visitorLogin"))
            {
                Hashtable visitorLoginHT = result.ResultData["visitorLogin"] as Hashtable;
                info.VisitorLogin = new SwitchInfo(visitorLoginHT);
            }
            else
            {
                info.VisitorLogin = new SwitchInfo();
            }

            if (result.ResultData.ContainsKey("indexCartoon"))
            {
                Hashtable cartoonHT = result.ResultData["indexCartoon"] as Hashtable;
                info.IndexCartoon = new SwitchInfo(cartoonHT);
            }
            else
            {
                info.IndexCartoon = new SwitchInfo();
            }

            if (result.ResultData.ContainsKey("indexActivity"))
            {
                Hashtable activityHT = result.ResultData["indexActivity"] as Hashtable;
                info.IndexActivity = new SwitchInfo(activityHT);
            }
            else
            {
                info.IndexActivity = new SwitchInfo();
            }

            if (result.ResultData.ContainsKey("indexBuy"))
            {
                Hashtable indexBuyHT = result.ResultData["indexBuy"] as Hashtable;
                info.IndexBuy = new SwitchInfo(indexBuyHT);
            }
            else
            {
                info.IndexBuy = new SwitchInfo();
            }
            if (result.ResultData.ContainsKey("iosGoodEnter"))
            {
                Hashtable indexBuyHT = result.ResultData["iosGoodEnter"] as Hashtable;
                info.ParentIosGoodEnter = new SwitchInfo(indexBuyHT);
            }
            else
            {
                info.ParentIosGoodEnter = new SwitchInfo();
            }
            if (result.ResultData.ContainsKey("parentMore"))
            {
                Hashtable indexBuyHT = result.ResultData["parentMore"] as Hashtable;
                info.ParentAboutUsMoreAPP = new SwitchInfo(indexBuyHT);
            }
            else
            {
                info.ParentAboutUsMoreAPP = new SwitchInfo();
            }

            if (result.ResultData.ContainsKey("parentShareFriends"))
            {
                Hashtable indexBuyHT = result.ResultData["parentShareFriends"] as Hashtable;
                info.ParentAboutUsShare = new ShareInfo(indexBuyHT);
            }
            else
            {
                info.ParentAboutUsShare = new ShareInfo();
            }

            // The info is stored before NavigationInited is set, so code that sees the flag also
            // finds the data.
            ProxyNetData.Instance.NavigationInfo = info;
            ProxyNetData.Instance.NavigationInited = true;
        }

        // Set on every outcome, so code that waits for navigation can continue even when the
        // request failed.
        ProxyNetData.Instance.NavigationTryLoad = true;
    }

    public static void DecodeHomeAd(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("首页广告请求回调：" + handle.Result);
        }
        NetResultData result = GetResultData(handle);

        if (result.ResultData != null)
        {
            // HomeAdInited is set before the fields are read. PopAd and ActivityList are filled
            // only when their keys exist.
            ProxyNetData.Instance.HomeAdInited = true;

            HomeAdInfo homeAdInfo = new HomeAdInfo();
            if (result.ResultData.ContainsKey("home_pop"))
            {
                // PopAd is created only when home_pop is present. Without the key it keeps
                // HomeAdInfo's default value.
                homeAdInfo.PopAd = new Dictionary<EUSERTYPE, HomePopAdInfo>();
                ArrayList homePop = result.ResultData["home_pop"] as ArrayList;
                if (homePop != null)
                {
                    for (int i = 0; i < homePop.Count; i++)
                    {
                        Hashtable popHt = homePop[i] as Hashtable;
                        HomePopAdInfo popAdInfo = new HomePopAdInfo();
                        // Each pop-ad field is optional. Absent keys leave the HomePopAdInfo
                        // defaults in place.
                        if (popHt.ContainsKey("type"))
                        {
                            popAdInfo.UrlType = (ENETURLTYPE)System.Convert.ToInt32(popHt["type"]);
                        }

                        if (popHt.ContainsKey("url"))
                        {
                            popAdInfo.Url = popHt["url"] as string;
                        }

                        if (popHt.ContainsKey("title"))
                        {
                            popAdInfo.Title = popHt["title"] as string;
                        }

                        if (popHt.ContainsKey("pic"))
                        {
                            popAdInfo.ImageURL = popHt["pic"] as string;
                        }

                        // Without user_type the entry is stored under the enum's default value.
                        if (popHt.ContainsKey("user_type"))
                        {
                            popAdInfo.UserType = (EUSERTYPE)System.Convert.ToInt32(popHt["user_type"]);
                        }

                        if (popHt.ContainsKey("pic_type"))
                        {
                            popAdInfo.ImageType = System.Convert.ToInt32(popHt["pic_type"]);
                        }

                        if (popHt.ContainsKey("show_time"))
                        {
                            popAdInfo.Time = System.Convert.ToInt32(popHt["show_time"]);
                        }

                        if (popHt.ContainsKey("daily_show_number"))
                        {
                            popAdInfo.Number = System.Convert.ToInt32(popHt["daily_show_number"]);
                        }

                        // One pop ad is kept per user type, and the last entry with the same type
                        // wins.
                        if (homeAdInfo.PopAd.ContainsKey(popAdInfo.UserType))
                        {
                            homeAdInfo.PopAd[popAdInfo.UserType] = popAdInfo;
                        }
                        else
                        {
                            homeAdInfo.PopAd.Add(popAdInfo.UserType,popAdInfo);
                        }
                    }
                }
            }

            if (result.ResultData.ContainsKey("activity"))
            {
                ArrayList adList = result.ResultData["activity"] as ArrayList;
                // An empty or missing activity array leaves ActivityList at its default instead of
                // creating a zero-length array.
                if (adList != null && adList.Count>0)
                {
                    homeAdInfo.ActivityList = new NetAdInfo[adList.Count];

                    for (int i = 0; i < adList.Count; i++)
                    {
                        NetAdInfo adInfo = new NetAdInfo(adList[i] as Hashtable);
                        homeAdInfo.ActivityList[i] = adInfo;
                    }
                }
            }

            ProxyNetData.Instance.HomeAdInfo = homeAdInfo;
        }
    }

    public static void DecodeParentCenter(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("家长中心数据请求回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        if (result.ResultData != null)
        {
            ParentCenterInfo info = new ParentCenterInfo();
            // ReporteImg is always created, so its ImageURL can be set from report_img or left at
            // its default.
            info.ReporteImg = new NetAdInfo();

            if (result.ResultData.ContainsKey("report_img"))
            {
                info.ReporteImg.ImageURL = result.ResultData["report_img"] as string;
            }
            if(result.ResultData.ContainsKey("report_user_count"))
            {
                info.UserCount = result.ResultData["report_user_count"] as string;
            }
            if (result.ResultData.ContainsKey("aboutus_app_desc"))
            {
                info.AppDesc = result.ResultData["aboutus_app_desc"] as string;
            }
            if (result.ResultData.ContainsKey("aboutus_hzly_desc"))
            {
                info.CompanyDesc = result.ResultData["aboutus_hzly_desc"] as string;
            }

            // AccountAD and AboutUsAD are always set to a dictionary, possibly empty, so consumers
            // can look up keys without a null check.
            info.AccountAD = new Dictionary<EUSERTYPE, NetAdInfo>();

            if (result.ResultData.ContainsKey("myad"))
            {
                ArrayList accountList = result.ResultData["myad"] as ArrayList;
                if (accountList != null)
                {
                    for (int i = 0; i < accountList.Count; i++)
                    {
                        NetAdInfo adInfo = new NetAdInfo(accountList[i] as Hashtable);
                        // Keyed by the user type that NetAdInfo reads from its hashtable. A later
                        // ad for the same type replaces an earlier one.
                        if (info.AccountAD.ContainsKey(adInfo.UserType))
                        {
                            info.AccountAD[adInfo.UserType] = adInfo;
                        }
                        else
                        {
                            info.AccountAD.Add(adInfo.UserType, adInfo);
                        }
                    }
                }
            }
            info.AboutUsAD = new Dictionary<EUSERTYPE, NetAdInfo>();

            if (result.ResultData.ContainsKey("aboutus_ad"))
            {
                ArrayList aboutUsList = result.ResultData["aboutus_ad"] as ArrayList;
                if (aboutUsList != null)
                {
                    for (int i = 0; i < aboutUsList.Count; i++)
                    {
                        NetAdInfo adInfo = new NetAdInfo(aboutUsList[i] as Hashtable);

                        if (info.AboutUsAD.ContainsKey(adInfo.UserType))
                        {
                            info.AboutUsAD[adInfo.UserType] = adInfo;
                        }
                        else
                        {
                            info.AboutUsAD.Add(adInfo.UserType, adInfo);
                        }
                    }
                }
            }

            ProxyNetData.Instance.ParentCenterInfo = info;
            // Set after ParentCenterInfo is stored. On failure neither value changes.
            ProxyNetData.Instance.ParentCenterInited = true;
        }
    }

    public static void DecodeDiscover(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("发现页数据请求回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        if (result.ResultData != null)
        {
            DiscoveryInfo info = new DiscoveryInfo();

            if (result.ResultData.ContainsKey("banner_ad"))
            {
                ArrayList banner = result.ResultData["banner_ad"] as ArrayList;
                // Arrays are created only for non-empty lists, so BannerAds and News keep the
                // DiscoveryInfo defaults when the server sends nothing.
                if (banner != null && banner.Count > 0)
                {
                    info.BannerAds = new NetAdInfo[banner.Count];
                    for (int i = 0; i < banner.Count; i++)
                    {
                        NetAdInfo adInfo = new NetAdInfo(banner[i] as Hashtable);
                        info.BannerAds[i] = adInfo;
                    }
                }
            }

            if (result.ResultData.ContainsKey("news_list"))
            {
                ArrayList news = result.ResultData["news_list"] as ArrayList;
                if(news!=null && news.Count > 0)
                {
                    info.News = new NetAdInfo[news.Count];
                    for (int i = 0; i < news.Count; i++)
                    {
                        NetAdInfo adInfo = new NetAdInfo(news[i] as Hashtable);
                        info.News[i] = adInfo;
                    }
                }
            }

            ProxyNetData.Instance.DiscoveryInfo = info;
            // As with the other Inited flags, this is set only when data parsed as an object and
            // is never cleared here.
            ProxyNetData.Instance.DiscoverInited = true;
        }
    }

    public static void LoginServerDone(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("登录服务端回调:" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        // The data object is broadcast directly. It is null on network failure or when data is not
        // an object, so listeners must handle a null payload.
        BroadcastManager.Broadcast<Hashtable>((ushort)EBroadCastType.EBCT_NETMSG_LOGINSERVERSUCCESS, result.ResultData);
    }

    /// <summary>
    /// 获取支持的支付类型
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodePayInterface(HttpHandle handle)
    {
        if(handle != null)
        {
            Debug.Log("获取支付开关回调:" + handle.Result);
        }

        NetResultData result = GetResultData(handle,true);
        // Unlike the handlers above, this also requires the success status, so a failed status
        // with a data array is ignored.
        if(result.ErrorCode == EERRORCODE.RequestSuccess && result.ResultDataList != null)
        {
            ProxyNetData.Instance.PayInterfaceInited = true;

            List<int> tempInfoList = new List<int>();

            for (int i = 0; i < result.ResultDataList.Count; i++)
            {
                // Each array element becomes an int payment-type code. Example: data [1,3] gives
                // the list {1,3}, which replaces any previous list.
                tempInfoList.Add(System.Convert.ToInt32(result.ResultDataList[i]));
            }

            ProxyNetData.Instance.PayInterfaceInfoList = tempInfoList;
        }
    }

    /// <summary>
    /// 获取支付商品列表
    /// </summary>
    /// <param name="handle"></param>
    public static void DecodeProductInfo(HttpHandle handle)
    {
        if(handle != null)
        {
            Debug.Log("获取商品列表回调:" + handle.Result);
        }

        NetResultData result = GetResultData(handle,true);
        // The whole product list goes to PaymentManager in one call, and only when the status is a
        // success.
        if(result.ErrorCode == EERRORCODE.RequestSuccess && result.ResultDataList != null)
        {
            List<PaymentProductInfo> tempInfoList = new List<PaymentProductInfo>();

            for (int i = 0; i < result.ResultDataList.Count; i++)
            {
                Hashtable ht = result.ResultDataList[i] as Hashtable;
                // Convert.ToInt32 of a missing productid (null) gives 0 rather than an error.
                PaymentProductInfo info = new PaymentProductInfo(System.Convert.ToInt32(ht["productid"]));
                info.Title = ht["title"] as string;
                info.DueDate = ht["due_date"] as string;
                info.DueDateLabel = ht["due_date_label"] as string;
                info.Price = System.Convert.ToSingle(ht["price"]);
                info.PriceLabel = ht["price_label"] as string;
                info.PresentPrice = System.Convert.ToSingle(ht["present_price"]);
                info.PresentPriceLabel = ht["present_price_label"] as string;
                info.BuyState = System.Convert.ToInt32(ht["is_buy"]);
                // Convert.ToBoolean takes a JSON bool, a nonzero number or "true"/"false" text. A
                // missing key (null) gives false.
                info.PermissionBuy = System.Convert.ToBoolean(ht["permission_buy"]);
                info.CanUseCoupn = System.Convert.ToBoolean(ht["is_coupon"]);

                tempInfoList.Add(info);
            }

            PaymentManager.Instance.SetProductInfo(tempInfoList);
        }
    }

    /// <summary>
    /// 订单数据回调（服务端下单）
    /// </summary>
    /// <param name="handle"></param>
    public static void RequestPaymentData(HttpHandle handle)
    {
        if (handle != null)
        {
            // CustomParameter is printed before the null check on it, so it shows up in the log
            // even when unset.
            Debug.Log(handle.CustomParameter + " 获取订单回调：" + handle.Result);
        }

        if (handle != null)
        {
            if(handle.CustomParameter != null)
            {
                // The caller's CustomParameter is used as the broadcast message id. The raw,
                // undecoded Result is sent, so listeners parse the envelope themselves.
                BroadcastManager.Broadcast<string>((ushort)handle.CustomParameter, handle.Result);
            }
            else
            {
                Debug.LogError("RequestPaymentData : 未定义回调消息");
            }
        }
        else
        {
            // With a null handle or an unset CustomParameter, no broadcast is sent and only an
            // error is logged.
            Debug.LogError("RequestPaymentData : 网络请求回调handle为空");
        }

        
    }

    /// <summary>
    /// 苹果支付验单回调
    /// </summary>
    /// <param name="handle"></param>
    public static void RequestPaymentOrderPayed(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("验证订单回调：" + handle.Result);
        }

        // A broadcast is always sent. A null handle sends an empty string so the listener still
        // gets its callback and can treat it as a failure.
        if (handle != null)
        {
            BroadcastManager.Broadcast((ushort)EBroadCastType.EBCT_NETMSG_ORDERCALLBACK, handle.Result);
        }
        else
        {
            BroadcastManager.Broadcast((ushort)EBroadCastType.EBCT_NETMSG_ORDERCALLBACK, "");
        }
    }

    public static void UploadCommonUserDataDone(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("上传用户信息回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        // The full NetResultData is broadcast, including the NetError result when the request
        // failed, so listeners read ErrorCode and Msg.
        BroadcastManager.Broadcast<NetResultData>((ushort)EBroadCastType.EBCT_NETMSG_UPLOADCOMMONUSERDATA, result);
    }

    /// <summary>
    /// 获取手机验证码
    /// </summary>
    /// <param name="handle"></param>
    public static void GetMobileCode(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("获取手机验证码回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        BroadcastManager.Broadcast<NetResultData>((ushort)EBroadCastType.EBCT_NETMSG_GETCOMPILECODE, result);
    }

    /// <summary>
    /// 绑定手机
    /// </summary>
    /// <param name="handle"></param>
    public static void BindMobile(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("绑定手机回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        BroadcastManager.Broadcast<NetResultData>((ushort)EBroadCastType.EBCT_NETMSG_BINDMOBILE, result);
    }

    /// <summary>
    /// 解绑手机
    /// </summary>
    /// <param name="handle"></param>
    public static void UnBindMobile(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("解绑手机回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        BroadcastManager.Broadcast<NetResultData>((ushort)EBroadCastType.EBCT_NETMSG_UNBINDMOBILE, result);
    }

    /// <summary>
    /// 获取今日任务
    /// </summary>
    /// <param name="handle"></param>
    public static void GetTaskInfo(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("获取今日任务回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        // Task responses are parsed here and handed straight to ProxyTask, which reads the status
        // and data itself.
        ProxyTask.Instance.OnGetTaskDone(result);
    }

    /// <summary>
    /// 领取今日任务奖励
    /// </summary>
    /// <param name="handle"></param>
    public static void GetTaskReward(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("领取今日任务奖励回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        // Like the other task callbacks, the result is passed even on network failure, with
        // ErrorCode set to NetError.
        ProxyTask.Instance.GetTaskRewardDone(result);
    }

    /// <summary>
    /// 一键领取今日任务奖励
    /// </summary>
    /// <param name="handle"></param>
    public static void OnGetAllTaskReward(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("一键领取今日任务奖励回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnGetAllTaskRewardDone(result);
    }

    /// <summary>
    /// 获取等级奖励信息
    /// </summary>
    /// <param name="handle"></param>
    public static void GetLevelRewardInfo(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("等级奖励信息：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnGetLevelRewardInfoDone(result);
    }

    /// <summary>
    /// 领取等级奖励
    /// </summary>
    /// <param name="handle"></param>
    public static void GetLevelReward(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("领取等级奖励：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnGetLevelRewardDone(result);
    }

    /// <summary>
    /// 获取任务头像装扮
    /// </summary>
    /// <param name="handle"></param>
    public static void GetHeadDressInfo(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("头像装扮信息回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnGetHeadDressDone(result);
    }

    /// <summary>
    /// 兑换任务头像装扮
    /// </summary>
    /// <param name="handle"></param>
    public static void BuyHeadDress(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("兑换头像装扮回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnBuyHeadDressDone(result);
    }

    /// <summary>
    /// 更新任务头像装扮
    /// </summary>
    /// <param name="handle"></param>
    public static void UpdateHeadDress(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("更新头像装扮回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle);
        ProxyTask.Instance.OnUpdateHeadDressDone(result);
    }

    /// <summary>
    /// 领取商品优惠券
    /// </summary>
    /// <param name="handle"></param>
    public static void GetCouponList(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("获取优惠券回调：" + handle.Result);
        }

        if (handle != null)
        {
            // The raw response text is broadcast without parsing. A null handle sends an empty
            // string instead.
            BroadcastManager.Broadcast<string>((ushort)EBroadCastType.EBCT_NETMSG_GETCOUPON, handle.Result);
        }
        else
        {
            BroadcastManager.Broadcast<string>((ushort)EBroadCastType.EBCT_NETMSG_GETCOUPON, "");
        }
        
    }

    public static void DecodeUpgradeAd(HttpHandle handle)
    {
        if (handle != null)
        {
            Debug.Log("获取购买弹窗&过期弹窗设置回调：" + handle.Result);
        }

        NetResultData result = GetResultData(handle,true);
        if (result.ResultDataList != null)
        {
            // Both dialog infos are cleared first, so a dialog that is missing from this response
            // does not keep data from an earlier one.
            ProxyNetData.Instance.UpgradeAdInited = true;

            ProxyNetData.Instance.BuyDialogInfo = null;
            ProxyNetData.Instance.ExpireDialogInfo = null;

            for (int i = 0; i < result.ResultDataList.Count; i++)
            {
                Hashtable ht = result.ResultDataList[i] as Hashtable;

                int type = System.Convert.ToInt32(ht["type"]);
                string txtBtn = ht["btn_label"] as string;
                string imageUrl = ht["img_url"] as string;

                UpgradeAdInfo info = new UpgradeAdInfo();
                info.DialogType = type;
                info.TxtBtn = txtBtn;
                info.ImageURL = imageUrl;

                // Type 1 is the buy dialog and type 2 is the expire dialog. Other types are built
                // but not stored. If a type repeats, the last entry wins.
                if(type == 1)
                {
                    ProxyNetData.Instance.BuyDialogInfo = info;
                }
                else if(type == 2)
                {
                    ProxyNetData.Instance.ExpireDialogInfo = info;
                }
            }

        }
    }
}
