/*
 * Fetches the user's coupon list from the server and keeps the unused entries owned by the current
 * user in memory. A request subscribes to the coupon-list message, starts a five-second timeout
 * and sends the request. Whichever of the response and the timeout comes first runs the queued
 * callbacks once and clears them. Requests made while one is pending only join its callback chain.
 * Each handled response rebuilds the list and the count of valid coupons, then broadcasts the
 * refresh message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

//优惠券
public class ProxyCoupon : ProxyBase
{
    private const ushort MSG_COUPON_LIST = 3007;
    private const ushort MSG_COUPON_REFRESH = 1019;

    private static ProxyCoupon _instance;
    public static ProxyCoupon Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProxyCoupon();
            }

            return _instance;
        }
    }

    private List<CouponInfo> _couponList;
    public List<CouponInfo> CouponList { get { return _couponList; } }

    private Callback _getCouponCallback;
    private Coroutine co_GetCouponTimeout;
    private bool _refresh;
    private int _canUseCouponCnt;
    public int CanUseCouponCount { get { return _canUseCouponCnt; } }

    protected ProxyCoupon() : base(EPROXYTYPE.ProxyCoupon)
    {

    }

    /// <summary>
    /// Runs from the ProxyBase constructor, so the list exists before Instance returns.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        _canUseCouponCnt = 0;
        _couponList = new List<CouponInfo>();
    }

    //直接返回index对应的coupon，不管是否可用
    public CouponInfo GetCoupon(int index)
    {
        if (_couponList != null && _couponList.Count > index && index >= 0)
            return _couponList[index];

        return null;
    }

    /// <summary>
    /// Removes only the first coupon with a matching Id; CanUseCouponCount is left unchanged.
    /// </summary>
    public void RemoveCoupon(int couponId)
    {
        if (_couponList != null)
        {
            int index = -1;
            for (int i = 0; i < _couponList.Count; i++)
            {
                if (_couponList[i].Id == couponId)
                {
                    index = i;
                    break;
                }

            }
            if (index != -1)
            {
                _couponList.RemoveAt(index);
            }

        }

    }

    /// <summary>
    /// A non-null _getCouponCallback means a request is in flight: the new callback is appended and
    /// no second request or timeout is started.
    /// </summary>
    public void GetCouponFromServer(Callback getCouponCb, bool refresh = true)
    {
        // Forced to false when no user is logged in.
        _refresh = ProxyPlayer.Instance.IsLogin ? refresh : false;

        if (_getCouponCallback != null)
        {
            _getCouponCallback += getCouponCb;
            return;
        }
        BroadcastManager.AddListener<string>(MSG_COUPON_LIST, GetCouponCallback);
        _getCouponCallback = getCouponCb;
        co_GetCouponTimeout = CoroutineManager.Instance.StartCoroutine(GetCouponTimeout());

        ProxyNetData.Instance.RequestGetCouponList(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
    }

    /// <summary>
    /// Stopping the timeout first keeps it from running the callbacks a second time.
    /// </summary>
    private void GetCouponCallback(string resultStr)
    {
        BroadcastManager.RemoveListener<string>(MSG_COUPON_LIST, GetCouponCallback);
        if (co_GetCouponTimeout != null)
        {
            CoroutineManager.Instance.StopCoroutine(co_GetCouponTimeout);
            co_GetCouponTimeout = null;
        }
        if (!string.IsNullOrEmpty(resultStr))
        {
            NetResultData result = CmdRequestData.GetResultData(resultStr, true);
            // Both the success and the fail code take this branch, so either replaces the list; an
            // empty or missing result list leaves it empty.
            if (result.ErrorCode == EERRORCODE.RequestSuccess || result.ErrorCode == EERRORCODE.RequestFail)
            {
                _couponList.Clear();
                _canUseCouponCnt = 0;
                ArrayList couponList = result.ResultDataList;
                if (couponList == null || couponList.Count == 0)
                    Debug.Log("没有优惠券");
                else
                {
                    for (int i = 0; i < couponList.Count; i++)
                    {
                        Hashtable info = couponList[i] as Hashtable;

                        // Entries marked used, or owned by a uid other than the current user's,
                        // are skipped before anything else is read.
                        if ((info["is_use"] as String).Equals("1")) { continue; }//优惠券已使用        

                        string uId = ProxyPlayer.Instance.CurrentUserInfo.Id;

                        if (!(info["uid"] as String).Equals(uId)) { continue; }//优惠券非本用户所有

                        int id = System.Convert.ToInt32(info["id"]);
                        string name = info["title"] as string;
                        string desc = info["desc"] as string;
                        int value = System.Convert.ToInt32(info["coupon_value"]);
                        int couponType = System.Convert.ToInt32(info["coupon_type"]);
                        int isValid = System.Convert.ToInt32(info["is_valid"]);
                        string validTime = info["valid_time"] as string;

                        // is_valid 1 counts toward CanUseCouponCount; coupons with other values
                        // are still added to the list.
                        if (isValid == 1)
                            _canUseCouponCnt += 1;

                        CouponInfo data = new CouponInfo()
                        {
                            Id = id,
                            Name = name,
                            Desc = desc,
                            Value = value,
                            CouponType = couponType,
                            IsValid = isValid,
                            ValidTime = validTime
                        };
                        _couponList.Add(data);

                    }
                }
            }
            else
                Debug.Log("优惠券获取失败");
        }
        // Callbacks run after the list is rebuilt, so they see the new data; the refresh broadcast
        // goes out even when the response was empty or unparsed.
        if (_getCouponCallback != null)
        {
            _getCouponCallback();
            _getCouponCallback = null;
        }

        BroadcastManager.Broadcast(MSG_COUPON_REFRESH);
    }

    /// <summary>
    /// On timeout the callbacks run with the list unchanged; the message listener stays registered,
    /// so a late response still rebuilds the list and broadcasts, with no callbacks left to run.
    /// </summary>
    private IEnumerator GetCouponTimeout()
    {
        yield return new WaitForSeconds(5f);
        Debug.Log("获取优惠券超时");
        if (_getCouponCallback != null)
        {
            _getCouponCallback();
            _getCouponCallback = null;
        }

        co_GetCouponTimeout = null;
    }

    public void ClearAllCoupon()
    {
        _canUseCouponCnt = 0;
        if (_couponList != null)
            _couponList.Clear();
    }
}

public class CouponInfo
{
    public int Id;
    public float Value;
    public string Name;
    public string ValidTime;
    public string Desc;
    public int CouponType;
    public int IsValid;

    public CouponInfo()
    {
        Id = 0;
        Value = 0;
        Name = "";
        Desc = "";
        CouponType = 0;
        IsValid = 0;
        ValidTime = "";
    }

    /// <summary>
    /// Copies each field of the given coupon.
    /// </summary>
    public CouponInfo(CouponInfo infoTmp)
    {
        Id = infoTmp.Id;
        Value = infoTmp.Value;
        Name = infoTmp.Name;
        Desc = infoTmp.Desc;
        CouponType = infoTmp.CouponType;
        IsValid = infoTmp.IsValid;
        ValidTime = infoTmp.ValidTime;
    }
}
