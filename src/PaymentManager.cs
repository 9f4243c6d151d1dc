/*
 * Runs in-app purchases as a Unity singleton. It caches the product list and runs one payment
 * order at a time through three steps: a server order request, a native platform payment call and
 * a server-side payment check. It also settles leftover and restored store orders. Every step is
 * asynchronous, and the steps meet through BroadcastManager listeners keyed by numeric message
 * ids, each handler removing itself once it has the reply it wants. The shared _currentEvent order
 * carries state from step to step, and outcomes are reported through its ResultHandle. Native
 * replies for payments, leftover orders and restores all arrive on id 9, so those handlers filter
 * on msg_type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using CustomEncryption;
using UnityEngine;
using UnityFramework;
using ZXing;
using ZXing.QrCode;

/// <summary>
/// At most one order lives in _currentEvent, and only TryCancelPayment and OnSingletonInit clear
/// it. After an order succeeds or fails, RequestPaymentToServer keeps answering PaymentCollision
/// until TryCancelPayment is called. Delayed checks use Invoke and CancelInvoke with the method
/// name as a string, so renaming CheckPlatformPaymentServerResult or WeChatPauseHandle breaks them
/// without a compile error.
/// </summary>
[MonoSingletonPath("[Payment]/PaymentManager")]
public class PaymentManager : MonoBehaviour, ISingleton
{
    private static PaymentManager _instance;
    /// <summary>
    /// Each reply handler compares this order's Channel with its own channel to decide whether a
    /// reply belongs to it.
    /// </summary>
    private PaymentOrder _currentEvent = null; //正在进行的支付订单
    /// <summary>
    /// Set by IEServerCheckTimeout when the 15-second wait for a payment check reply runs out.
    /// RequestCheckPlatformPaymentServerResultMsg reads it to drop one late reply and then resets
    /// it.
    /// </summary>
    private bool _serverCheckTimeout;
    /// <summary>
    /// Handle of the running timeout coroutine, which nulls it when it finishes. Stopping it when a
    /// reply arrives keeps the timeout from reporting NetConErr after a real answer.
    /// </summary>
    private Coroutine co_serverCheckTimeout;

    /// <summary>
    /// Optional source of the EnterBy value sent with each server order request. When left null,
    /// the request carries EPAYMENTENTERWAY.UnKnow.
    /// </summary>
    public PaymentEnterWay PaymentEnterWay;
    
    #region 应用商品

    /// <summary>
    /// 商品信息列表
    /// </summary>
    private List<PaymentProductInfo> _productList;

    /// <summary>
    /// Non-null means a product request is in flight with callers waiting. SetProductInfo invokes
    /// and clears it.
    /// </summary>
    private Callback<PaymentProductInfo[]> _productRefreshCallback;
    #endregion


    public static PaymentManager Instance
    {
        get { return MonoSingletonProperty<PaymentManager>.Instance; }
    }

    /// <summary>
    /// Resets the order and gives the product cache an empty, non-null list, so GetProductInfo can
    /// call ToArray before any product reply arrives.
    /// </summary>
    public void OnSingletonInit()
    {
        _currentEvent = null;
        _productList = new List<PaymentProductInfo>();
    }

    #region 商品信息管理

    /// <summary>
    /// 主动发起商品刷新流程
    /// </summary>
    public void RefreshProductInfo(Callback<PaymentProductInfo[]> cb = null)
    {
        // While a refresh is pending, the new callback is chained onto the delegate and no second
        // request is sent; all chained callbacks then receive the same result in SetProductInfo.
        // If the first caller passes null, the field stays null and the next call starts another
        // request. For example, RefreshProductInfo() followed by RefreshProductInfo(cb) sends two
        // requests.
        if (_productRefreshCallback != null)
        {
            _productRefreshCallback += cb;
            return;
        }

        _productRefreshCallback = cb;
        // A logged-in user's PAuth token goes with the product request; otherwise null is passed
        // and the request is still made.
        if (ProxyPlayer.Instance.IsLogin)
            ProxyNetData.Instance.GetProductInfo(ProxyPlayer.Instance.CurrentUserInfo.PAuth);
        else
            ProxyNetData.Instance.GetProductInfo(null);
    }

    /// <summary>
    /// Receives the product reply and replaces the cache wholesale. A null list becomes an empty
    /// one, so HasProductList reads false and GetProductInfo returns an empty array instead of
    /// throwing.
    /// </summary>
    public void SetProductInfo(List<PaymentProductInfo> list)
    {
        _productList = list;
        if (_productList == null)
        {
            _productList = new List<PaymentProductInfo>();
        }

        foreach (PaymentProductInfo info in _productList)
        {
            Debug.Log("获得商品id = " + info.Productid);
        }

        // Every chained callback gets the same array. The field is reset afterwards, so the next
        // RefreshProductInfo sends a fresh request.
        if (_productRefreshCallback != null)
        {
            _productRefreshCallback(GetProductInfo());
            _productRefreshCallback = null;
        }

        // The broadcast on id 3017 goes out on every product reply, even when no refresh callback
        // was pending.
        BroadcastManager.Broadcast((ushort)3017);
    }

    /// <summary>
    /// List.ToArray makes a copy, so callers can't change the cached list through the returned
    /// array.
    /// </summary>
    public PaymentProductInfo[] GetProductInfo()
    {
        return _productList.ToArray();
    }

    /// <summary>
    /// False both before any product reply and after a null or empty one.
    /// </summary>
    public bool HasProductList
    {
        get { return _productList != null && _productList.Count > 0; }
    }
    #endregion

    #region 服务器申请订单
    /// <summary>
    /// 向游戏服务器请求支付订单
    /// </summary>
    /// <param name="productInfo"></param>
    /// <param name="channel"></param>
    /// <param name="couponID"></param>
    /// <param name="handle"></param>
    public void RequestPaymentToServer(PaymentProductInfo productInfo, EPAYMENT_CHANNEL channel, int couponID, Callback<EPAYMENT_RESULT, PaymentOrder> handle)
    {
        //前置条件判断
        //1、网络联通情况
        if (DeviceManager.Instance.NetworkState == (ENETWORKTYPE)PublicDefines.ENETWORK_TYPE.NONE)
        {
            // Every early rejection reports through handle with a null order and leaves
            // _currentEvent untouched. A call made while offline or logged out therefore never
            // blocks later orders.
            handle(EPAYMENT_RESULT.NetConErr, null);
            return;
        }
        //2、是否已登录（可进入支付界面，但是要提示登录
        //3、有没正在进行的支付事件
        if (!ProxyPlayer.Instance.IsLogin)
        {
            handle(EPAYMENT_RESULT.NotLogin, null);
            return;
        }

        if (_currentEvent != null)
        {
            // An order stays current until TryCancelPayment clears it, so this also rejects a new
            // purchase after the previous one has already finished.
            handle(EPAYMENT_RESULT.PaymentCollision, null);
            return;
        }

        //可以向服务器发起请求了 附带信息
        //交易事件建立
        _currentEvent = new PaymentOrder(channel, handle, productInfo, couponID);
        // The order is made current before RequestServerOrder runs, because the channel reply
        // handlers find it through _currentEvent rather than through a parameter.
        if (_currentEvent != null)
        {
            if (channel == EPAYMENT_CHANNEL.ApplePay)
            {
                RequestServerOrder(_currentEvent, PaymentEnterWay == null ? EPAYMENTENTERWAY.UnKnow : PaymentEnterWay.EnterBy);
            }
            else
            {
                RequestServerOrder(_currentEvent, PaymentEnterWay == null ? EPAYMENTENTERWAY.UnKnow : PaymentEnterWay.EnterBy);
            }
        }
        else
        {
            handle(EPAYMENT_RESULT.Unknown, null);
            return;
        }
    }


	/// <summary>
	/// Returns false only while a server payment check is awaited for a channel other than
	/// WXCodeInter; a WXCodeInter order may be abandoned mid-poll. Otherwise it cancels any pending
	/// Invoke of CheckPlatformPaymentServerResult, which ends the WXCodeInter polling loop, and
	/// drops the order so RequestPaymentToServer accepts a new one. Listeners already registered
	/// for the dropped order stay in place, so their replies later find _currentEvent null or
	/// holding another channel.
	/// </summary>
	public bool TryCancelPayment()
	{
		// Example: after an ApplePay native reply with resultStatus 3, the order sits in
		// PaymentServerCheck_Wait with no check running, and this returns false. A WXCodeInter
		// order in the same state is still cancelled.
		if (_currentEvent != null && _currentEvent.State == EPAYMENTORDER_STATE.PaymentServerCheck_Wait && _currentEvent.Channel != EPAYMENT_CHANNEL.WXCodeInter)
			return false;

		// Uses the method-name form that matches Invoke_CheckPlatformPaymentServerResult; the two
		// must name the same method.
		CancelInvoke("CheckPlatformPaymentServerResult"); // 取消计算器，不再去计算

		_currentEvent = null;
		return true;
	}
	#endregion

	#region 服务端订单请求
	/// <summary>
	/// Subscribes the handler for the order's channel to that channel's message id, then sends the
	/// order request, so the handler is in place whenever the reply is broadcast. The order must be
	/// in ReadyToSell; any other state reports PaymentStateErr and sends nothing. The send's
	/// immediate return value always goes to ResultHandle. None_Result keeps ServerRequest_Wait,
	/// and Unrealized, which is also the value for an unlisted channel, sets ServerRequest_Fail. An
	/// exception sets ServerRequest_Fail and reports Unknown.
	/// </summary>
	private void RequestServerOrder(PaymentOrder order, EPAYMENTENTERWAY enterway = EPAYMENTENTERWAY.UnKnow)
    {
        try
        {
            if (order.State != EPAYMENTORDER_STATE.ReadyToSell)
            {
                //异常状态
                order.ResultHandle(EPAYMENT_RESULT.PaymentStateErr);

                return;
            }

            Debug.Log("向服务端发起订单请求" + order);
            // The state leaves ReadyToSell before the send, so calling again with the same order
            // fails the check above.
            order.State = EPAYMENTORDER_STATE.ServerRequest_Wait;
            EPAYMENT_RESULT returnResult = EPAYMENT_RESULT.Unrealized;
            if (order.Channel == EPAYMENT_CHANNEL.Interface4)
            {
                BroadcastManager.AddListener<string>((ushort)4000, RequestInterface4ServerMsg);
                // Each channel enum maps to a fixed channel string for the server. Interface4 goes
                // out as interface4, WXInter as interface2 and WXCodeInter as interface3.
                // HuaweiInter goes out as interface11, DangbeiInter as interface9, HuanTVInter as
                // interface13 and HisenseInter as interface14.
                string channel = "interface4";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.WXInter)
            {
                BroadcastManager.AddListener<string>((ushort)4002, RequestInterface2ServerMsg);
                string channel = "interface2";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.WXCodeInter)
            {
                BroadcastManager.AddListener<string>((ushort)4004, RequestInterface3ServerMsg);
                string channel = "interface3";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.ApplePay)
            {
                BroadcastManager.AddListener<string>((ushort)4005, RequestApplePayServerMsg);
                // ApplePay uses its own request, which also carries the device UUID and sends no
                // channel string.
                returnResult = ProxyNetData.Instance.InitPaymentAppleRequset(order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, DeviceEventHandle.Instance.GetDeviceUUID(), enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.HuaweiInter)
            {
                BroadcastManager.AddListener<string>((ushort)4007, RequestHuaweiInterServerMsg);
                string channel = "interface11";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.DangbeiInter)
            {
                BroadcastManager.AddListener<string>((ushort)4009, RequestDangbeiInterServerMsg);
                string channel = "interface9";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.HuanTVInter)
            {
                BroadcastManager.AddListener<string>((ushort)4011, RequestHuanTVInterServerMsg);
                string channel = "interface13";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else if (order.Channel == EPAYMENT_CHANNEL.HisenseInter)
            {
                BroadcastManager.AddListener<string>((ushort)4013, RequestHisenseInterServerMsg);
                string channel = "interface14";
                returnResult = ProxyNetData.Instance.InitPaymentRequset(channel, order.ProductId, order.CouponId, ProxyPlayer.Instance.CurrentUserInfo.PAuth, enterway);
            }
            else
            {
                returnResult = EPAYMENT_RESULT.Unrealized;
            }

            if (returnResult == EPAYMENT_RESULT.None_Result)
            {
                order.State = EPAYMENTORDER_STATE.ServerRequest_Wait;
            }
            else if (returnResult == EPAYMENT_RESULT.Unrealized)
            {
                order.State = EPAYMENTORDER_STATE.ServerRequest_Fail;
            }
            // Reported even on None_Result, so the caller sees the send outcome now and the server
            // order result later through the reply handler.
            order.ResultHandle(returnResult);
        }
        catch
        {
            order.State = EPAYMENTORDER_STATE.ServerRequest_Fail;
            order.ResultHandle(EPAYMENT_RESULT.Unknown);
        }
    }

    //Interface4通用接口订单请求回调
    private void RequestInterface4ServerMsg(string msg)
    {
        // Handles the order reply for Interface4 on id 4000. Each of these cases ends in
        // OnRequsetServerOrderResult(false, ...): no current order (PaymentStateErr), an empty
        // message, a non-success ErrorCode or missing ResultData (ServerOrderErr). On success,
        // payinfo is stored as OrderInfo for the native call and orderid as PlatformPaymentId,
        // which the later generic payment check needs. Any other exception also maps to
        // ServerOrderErr.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            // A reply while another channel's order is current is dropped, and this channel's
            // listener is removed.
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.Interface4)
            {
                // The listener is removed before parsing, so a parse failure below still leaves
                // this one-shot listener unsubscribed.
                BroadcastManager.RemoveListener<string>((ushort)4000, RequestInterface4ServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                // The raw reply is kept on the order as ServerInfo even when it later proves to be
                // an error.
                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    // Interface4 takes payinfo as a ready string. The other non-ApplePay channels
                    // serialize a Hashtable to JSON instead.
                    string payInfo = data.ResultData["payinfo"] as string;
                    _currentEvent.OrderInfo = payInfo;
                    _currentEvent.PlatformPaymentId = data.ResultData["orderid"] as string;
                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);

                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4000, RequestInterface4ServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestInterface2ServerMsg Exception = " + e.Message);
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //Inter2订单请求回调
    private void RequestInterface2ServerMsg(string msg)
    {
        // Handles the WXInter order reply on id 4002 and follows the Interface4 handler. The
        // difference is that payinfo arrives as a Hashtable and is re-serialized with
        // MiniJsonExtensions.toJson before it becomes OrderInfo for the native call.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4002, RequestInterface2ServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    string payInfo = MiniJsonExtensions.toJson(data.ResultData["payinfo"] as Hashtable);
                    _currentEvent.OrderInfo = payInfo;
                    _currentEvent.PlatformPaymentId = data.ResultData["orderid"] as string;

                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4002, RequestInterface2ServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestInterface2ServerMsg Exception = " + e.Message);
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //Inter3扫码订单请求回调
    private void RequestInterface3ServerMsg(string msg)
    {
        // Handles the WXCodeInter order reply on id 4004. Success needs code_url, sign, price and
        // orderid; a missing price throws NullReferenceException on ToString and ends as
        // ServerOrderErr. code_url becomes OrderInfo, which is what the order holds when
        // ShowNativeCode is later reported. The order goes on only when
        // MD5Translation.EncodeWXCodeInterUrl returns true for the url and sign.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXCodeInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4004, RequestInterface3ServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    string codeUrl = data.ResultData["code_url"] as string;
                    //包名签名etc...
                    string sign = data.ResultData["sign"] as string;
                    // ToString accepts price as a JSON number or a string, so either form is
                    // stored as text.
                    string price = data.ResultData["price"].ToString();
                    string platformOrderId = data.ResultData["orderid"] as string;
                    // These fields are written before the signature test, so a rejected order
                    // still carries them.
                    _currentEvent.OrderInfo = codeUrl;
                    _currentEvent.Price = price;
                    _currentEvent.PlatformPaymentId = platformOrderId;
                    //签名检查不通过则订单异常
                    if (CustomEncryption.MD5Translation.EncodeWXCodeInterUrl(codeUrl, sign))
                    {
                        Debug.Log("签名验证成功");
                    }
                    else
                    {
                        Debug.Log("签名验证失败");
                        throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                    }

                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4004, RequestInterface3ServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestInterface2ServerMsg Exception = " + e.Message);
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //华为渠道计费订单请求回调
    private void RequestHuaweiInterServerMsg(string msg)
    {
        // Handles the HuaweiInter order reply on id 4007. The whole orderinfo Hashtable is sent to
        // the native call as JSON, and the platform order id is read from inside it rather than
        // from the top level. A missing orderinfo makes the lookup fail and ends as
        // ServerOrderErr.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.HuaweiInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4007, RequestHuaweiInterServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    Hashtable orderInfoData = (data.ResultData["orderinfo"] as Hashtable);

                    string orderInfo = MiniJsonExtensions.toJson(orderInfoData);
                    _currentEvent.OrderInfo = orderInfo;
                    _currentEvent.PlatformPaymentId = orderInfoData["orderid"] as string;
                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4007, RequestHuaweiInterServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestInterface11ServerMsg Exception = " + e.Message);
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //当贝渠道计费订单请求回调
    private void RequestDangbeiInterServerMsg(string msg)
    {
        // Handles the DangbeiInter order reply on id 4009. The payinfo Hashtable becomes JSON
        // OrderInfo, and the top-level orderid becomes PlatformPaymentId. Unexpected exceptions
        // are mapped to ServerOrderErr without being logged.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.DangbeiInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4009, RequestDangbeiInterServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    Hashtable payInfo = (data.ResultData["payinfo"] as Hashtable);

                    string orderInfo = MiniJsonExtensions.toJson(payInfo);
                    _currentEvent.OrderInfo = orderInfo;
                    _currentEvent.PlatformPaymentId = data.ResultData["orderid"] as string;
                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4009, RequestDangbeiInterServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception)
        {
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }
    
    //欢TV渠道计费订单请求回调
    private void RequestHuanTVInterServerMsg(string msg)
    {
        // Handles the HuanTVInter order reply on id 4011, parsed the same way as the DangbeiInter
        // reply.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.HuanTVInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4011, RequestHuanTVInterServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    Hashtable payInfo = (data.ResultData["payinfo"] as Hashtable);

                    string orderInfo = MiniJsonExtensions.toJson(payInfo);
                    _currentEvent.OrderInfo = orderInfo;
                    _currentEvent.PlatformPaymentId = data.ResultData["orderid"] as string;
                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4011, RequestHuanTVInterServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception)
        {
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //海信TV渠道计费订单请求回调
    private void RequestHisenseInterServerMsg(string msg)
    {
        // Handles the HisenseInter order reply on id 4013, parsed the same way as the DangbeiInter
        // reply.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.HisenseInter)
            {
                BroadcastManager.RemoveListener<string>((ushort)4013, RequestHisenseInterServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    Hashtable payInfo = (data.ResultData["payinfo"] as Hashtable);

                    string orderInfo = MiniJsonExtensions.toJson(payInfo);
                    _currentEvent.OrderInfo = orderInfo;
                    _currentEvent.PlatformPaymentId = data.ResultData["orderid"] as string;
                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4013, RequestHisenseInterServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception)
        {
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }

    //应用商店订单请求回调
    private void RequestApplePayServerMsg(string msg)
    {
        // Handles the ApplePay order reply on id 4005. The user's Id is added to orderinfo as uid
        // before it is serialized into OrderInfo for the native ApplePay call. An empty or absent
        // orderid leaves PlatformPaymentId unset and still counts as success. The (string) cast
        // throws InvalidCastException for a non-string orderid, which ends as ServerOrderErr.
        try
        {
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.ApplePay)
            {
                BroadcastManager.RemoveListener<string>((ushort)4005, RequestApplePayServerMsg);

                if (string.IsNullOrEmpty(msg))
                {
                    throw new PaymentException(EPAYMENT_RESULT.ServerOrderErr);
                }

                _currentEvent.ServerInfo = msg;
                NetResultData data = CmdRequestData.GetResultData(msg);
                if (data.ErrorCode == EERRORCODE.RequestSuccess && data.ResultData != null)
                {
                    Hashtable orderInfoHashtable = (data.ResultData["orderinfo"] as Hashtable);
                    // Hashtable.Add throws ArgumentException when orderinfo already has a uid key,
                    // so such a reply fails as ServerOrderErr instead of having uid overwritten.
                    orderInfoHashtable.Add("uid", ProxyPlayer.Instance.CurrentUserInfo.Id);
                    string payInfo = MiniJsonExtensions.toJson(orderInfoHashtable);
                    _currentEvent.OrderInfo = payInfo;
                    if (!string.IsNullOrEmpty((string)orderInfoHashtable["orderid"]))
                    {
                        _currentEvent.PlatformPaymentId = orderInfoHashtable["orderid"] as string;
                    }

                    OnRequsetServerOrderResult(true, EPAYMENT_RESULT.ServerOrderInitSuccess);
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerOrderErr);
                }
            }
            else
            {
                BroadcastManager.RemoveListener<string>((ushort)4005, RequestApplePayServerMsg);
                return;
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerOrderResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestInterface2ServerMsg Exception = " + e.Message);
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerOrderErr);
        }
    }


    //依服务器返回结果决定下一步
    private void OnRequsetServerOrderResult(bool successed, EPAYMENT_RESULT resultType)
    {
        // Common end of every order reply handler. With no current order it calls TryCancelPayment
        // and reports to no one. On success it sets ServerRequest_Success and hands straight to
        // RequsetPlatformPayment without reporting, so the caller's next report comes from the
        // platform step. On failure it sets ServerRequest_Fail and reports resultType.
        if (_currentEvent == null)
        {
            TryCancelPayment();
            return;
        }

        if (successed)
        {
            _currentEvent.State = EPAYMENTORDER_STATE.ServerRequest_Success;
        }
        else
        {
            _currentEvent.State = EPAYMENTORDER_STATE.ServerRequest_Fail;
        }

        Debug.Log((successed ? "订单初始化成功" : "订单初始化失败") + " = " + resultType.ToString());
        if (_currentEvent.State == EPAYMENTORDER_STATE.ServerRequest_Success)
        {
            RequsetPlatformPayment();
        }
        else
        {
            _currentEvent.ResultHandle(resultType);
        }
    }
    #endregion

    #region 发起平台调用
    /// <summary>
    /// Starts the native payment for the current order, which by now holds OrderInfo from the order
    /// reply. Most channels set WaitPaymentRequest, subscribe PlatformPaymentResult to id 9 and
    /// call their named native function with OrderInfo. WXCodeInter makes no native call; it
    /// reports ShowNativeCode while OrderInfo holds code_url, then polls the server. An unlisted
    /// channel does nothing and stays in ServerRequest_Success.
    /// </summary>
    public void RequsetPlatformPayment()
    {
        if (_currentEvent == null)
        {
            return;
        }

        if (_currentEvent.Channel == EPAYMENT_CHANNEL.Interface4)
        {
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            // Interface4 switches to portrait before the native call. PlatformPaymentResult
            // switches back to LandscapeLeft once a pay message arrives.
            Screen.orientation = ScreenOrientation.Portrait;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            //进入中间件支付，发送订单
            DeviceEventHandle.Instance.CallFunction("AskForInterface4Pay", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXInter)
        {
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("AskForInterface2Pay", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXCodeInter)
        {
            // Reported before the state change. The first server check runs 3 seconds later
            // through Invoke.
            _currentEvent.ResultHandle(EPAYMENT_RESULT.ShowNativeCode);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            Invoke_CheckPlatformPaymentServerResult();
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.ApplePay)
        {
            Debug.Log("向苹果发起支付请求，传参：" + _currentEvent.OrderInfo);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("ApplePay", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.HuaweiInter)
        {
            Debug.Log("向华为发起Inter请求，传参：" + _currentEvent.OrderInfo);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("AskForHuaweiInter", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.DangbeiInter)
        {
            Debug.Log("向dangbei发起Inter请求，传参：" + _currentEvent.OrderInfo);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("AskForDBInter", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.HuanTVInter)
        {
            Debug.Log("向欢TV发起Inter请求，传参：" + _currentEvent.OrderInfo);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("AskForHuanTVInter", _currentEvent.OrderInfo);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.HisenseInter)
        {
            Debug.Log("向海信TV发起Inter请求，传参：" + _currentEvent.OrderInfo);
            _currentEvent.State = EPAYMENTORDER_STATE.WaitPaymentRequest;
            BroadcastManager.AddListener<string>((ushort)9, PlatformPaymentResult);
            DeviceEventHandle.Instance.CallFunction("AskForHisenseInter", _currentEvent.OrderInfo);
        }
    }

    //平台支付结果
    private void PlatformPaymentResult(string result)
    {
        // Native results arrive URL-escaped, so they are unescaped before JSON decoding. Messages
        // on id 9 whose msg_type lacks "pay" belong to other flows and are ignored, with the
        // listener kept. For a pay message the listener is removed and landscape restored before
        // the order is checked, so both happen even when no order is current.
        result = Uri.UnescapeDataString(result);
        Debug.Log("PlatformPaymentResult = " + result);

        Hashtable datahash = MiniJSON.jsonDecode(result) as Hashtable;
        string paymstr = (datahash["msg_type"] as string);
        if (!paymstr.Contains("pay"))
        {
            return;
        }
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        BroadcastManager.RemoveListener<string>((ushort)9, PlatformPaymentResult);

        if (_currentEvent == null)
        {
            Debug.Log("未创建订单实例");
            return;
        }

        if (datahash == null || datahash.Count == 0)
        {
            Debug.Log("未创建订单实例");
            _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
            _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            return;
        }

        // Branches on the channel string the native side reports, not on the order's Channel. For
        // interface4 or inter1, resultStatus 9000 and 8000 both count as client success. Success
        // sets PaymentServerCheck_Wait, reports ClientPaySuccess and starts the server check at
        // once; any other status reports ClientPayFail.
        if (datahash["channel"].Equals("interface4") ||
            datahash["channel"].Equals("inter1"))
        {
            string resultstatus = datahash["resultStatus"] as string;
            Debug.Log("resultStatus:" + resultstatus);
            if (resultstatus.Equals("9000"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();

            }
            else if (resultstatus.Equals("8000"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();

            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else if (datahash["channel"].Equals("interface2") ||
            datahash["channel"].Equals("inter2"))
        {
            //resultstatus== 0	成功
            //resultstatus == - 1	发生可知错误，此时req_errcode和req_errmsg有返回值
            //resultstatus == - 2	错误，此时req_errcode和req_errmsg有返回值
            //resultstatus == 1	用户取消
            //resultstatus == 2	发送失败
            //resultstatus == 4	参数错误
            //resultstatus == 5	未安装微信
            //resultstatus == 6	不支持微信api
            //resultstatus == 7	其它错误
            //resultstatus == 8	支付超时
            string resultstatus = datahash["resultStatus"] as string;
            // Only resultStatus 0 leads to the server check. Every listed error code, and any
            // unlisted value, gives ClientPayFail alike.
            if (resultstatus.Equals("0"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();

            }
            else if (resultstatus.Equals("-1"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("-2"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("1"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("2"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("4"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("5"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("6"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("7"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else if (resultstatus.Equals("8"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

            }
        }
        else if (datahash["channel"].Equals("inter3"))
        {
            string resultstatus = datahash["resultStatus"] as string;
            if (resultstatus.Equals("0"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);
                string resultInfo = datahash["resultInfo"] as string;
                // Every backslash is stripped, so {\"productId\":\"p1\"} becomes
                // {"productId":"p1"}. The HuaweiInter branch of CheckPlatformPaymentServerResult
                // JSON-decodes this value for purchaseToken, productId and accountFlag.
                _currentEvent.PlatformPayInfo = resultInfo.Replace("\\", "");

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();
            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else if (datahash["channel"].Equals("dangbei"))
        {
            // dangbei and huantv report success as resultStatus 1, and hisense as PAYMENT_SUCCESS;
            // any other value fails the payment.
            if ((datahash["resultStatus"] as string).Equals("1"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();
            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else if (datahash["channel"].Equals("huantv"))
        {
            if ((datahash["resultStatus"] as string).Equals("1"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();
            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else if (datahash["channel"].Equals("hisense"))
        {
            if ((datahash["resultStatus"] as string).Equals("PAYMENT_SUCCESS"))
            {
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();
            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else if (datahash["channel"].Equals("applepay"))
        {
            string resultstatus = datahash["resultStatus"] as string;
            // Statuses 1 and 3 both store the Base64 form of resultInfo.key as PlatformPayInfo,
            // which the ApplePay server check requires to be non-empty. Status 1 starts the check
            // now. Status 3 reports ClientPayWaitConfirm and leaves the order in
            // PaymentServerCheck_Wait with no check or timeout running, so TryCancelPayment
            // refuses it.
            if (resultstatus.Equals("1"))
            {
                string identifier = (datahash["resultInfo"] as Hashtable)["key"] as string;
                _currentEvent.PlatformPayInfo = GetBase64String(identifier);
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPaySuccess);

                //检查服务器是否已经处理完毕
                CheckPlatformPaymentServerResult();
            }
            else if (resultstatus.Equals("3"))
            {
                //苹果屏幕要求，需友好弹出“等待上游确认”类似提示窗口
                string identifier = (datahash["resultInfo"] as Hashtable)["key"] as string;
                _currentEvent.PlatformPayInfo = GetBase64String(identifier);
                _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayWaitConfirm);
            }
            else
            {
                _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
            }
        }
        else
        {
            // An unrecognized channel string fails the payment rather than being ignored.
            _currentEvent.State = EPAYMENTORDER_STATE.ClientPay_Fail;
            _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);

        }
    }
    #endregion

    #region 发起服务端检查
    /// <summary>
    /// Schedules one check 3 seconds ahead. Each WXCodeInter retry schedules the next one, which
    /// forms the polling loop that CancelInvoke in TryCancelPayment stops.
    /// </summary>
    public void Invoke_CheckPlatformPaymentServerResult()
    {
        Invoke("CheckPlatformPaymentServerResult", 3.0f);
    }

    /// <summary>
    /// Asks the server whether the current order was paid; the reply comes to
    /// RequestCheckPlatformPaymentServerResultMsg on id 4006. The state is set to
    /// PaymentServerCheck_Wait first. When offline it reports NetConErr and returns false before
    /// any timer starts. Past that point a 15-second IEServerCheckTimeout starts. ApplePay and
    /// HuaweiInter need PlatformPayInfo from the native result; other channels need
    /// PlatformPaymentId from the order reply. An empty value reports ServerPayCheckFail and
    /// returns false; true means the request went out.
    /// </summary>
    public bool CheckPlatformPaymentServerResult()
    {
        if (_currentEvent == null)
        {
            return false;
        }

        _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;
        if (DeviceManager.Instance.NetworkState == (ENETWORKTYPE)PublicDefines.ENETWORK_TYPE.NONE)
        {
            _currentEvent.ResultHandle(EPAYMENT_RESULT.NetConErr);
            return false;
        }

        _serverCheckTimeout = false;
        co_serverCheckTimeout = StartCoroutine(IEServerCheckTimeout());
        if (_currentEvent.Channel == EPAYMENT_CHANNEL.ApplePay)
        {
            Debug.Log("ApplePay 异步验证支付订单 = " + _currentEvent.PlatformPayInfo);
            if (string.IsNullOrEmpty(_currentEvent.PlatformPayInfo))
            {
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ServerPayCheckFail);
                return false;
            }
            //苹果不重试
            BroadcastManager.AddListener<string>((ushort)4006, RequestCheckPlatformPaymentServerResultMsg);
            ProxyNetData.Instance.CheckPaymentAppleOrderPayed(ProxyPlayer.Instance.CurrentUserInfo.PAuth, DeviceEventHandle.Instance.GetDeviceUUID(), _currentEvent.PlatformPaymentId, _currentEvent.PlatformPayInfo, _currentEvent.ProductId);
        }
        else if (_currentEvent.Channel == EPAYMENT_CHANNEL.HuaweiInter)
        {
            Debug.Log("huawei 异步验证支付订单 = " + _currentEvent.PlatformPayInfo);
            if (string.IsNullOrEmpty(_currentEvent.PlatformPayInfo))
            {
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ServerPayCheckFail);
                return false;
            }
            //华为不重试
            BroadcastManager.AddListener<string>((ushort)4006, RequestCheckPlatformPaymentServerResultMsg);
            // PlatformPayInfo is the backslash-stripped resultInfo JSON kept by the inter3 branch
            // of PlatformPaymentResult. Its purchaseToken is passed in the orderId position.
            Hashtable info = MiniJSON.jsonDecode(_currentEvent.PlatformPayInfo) as Hashtable;
            string orderId = info["purchaseToken"] as string;
            string productId = info["productId"] as string;
            string accountFlag = info["accountFlag"] as string;
            ProxyNetData.Instance.CheckPaymentHuaweiOrderPayed(ProxyPlayer.Instance.CurrentUserInfo.PAuth, orderId, productId, accountFlag);
        }

        else
        {
            Debug.Log("异步验证支付订单 = " + _currentEvent.PlatformPaymentId);
            if (string.IsNullOrEmpty(_currentEvent.PlatformPaymentId))
            {
                _currentEvent.ResultHandle(EPAYMENT_RESULT.ServerPayCheckFail);
                return false;
            }
            BroadcastManager.AddListener<string>((ushort)4006, RequestCheckPlatformPaymentServerResultMsg);
            // The generic check sends only PlatformPaymentId and PAuth, so it serves every channel
            // whose order reply gave an orderid, including each WXCodeInter poll.
            ProxyNetData.Instance.CheckPaymentOrderPayed(_currentEvent.PlatformPaymentId, ProxyPlayer.Instance.CurrentUserInfo.PAuth);
        }
        return true;
    }

    //订单服务器请求结果
    private void RequestCheckPlatformPaymentServerResultMsg(string msg)
    {
        // A reply that arrives before the 15-second mark stops the timer and clears the flag.
        if (co_serverCheckTimeout != null)
        {
            StopCoroutine(co_serverCheckTimeout);
            _serverCheckTimeout = false;
        }

        // The flag is true only when the timer has already fired, and in that case it has nulled
        // its handle, so the stop above was skipped. Such a late reply is dropped once and the
        // flag reset.
        if (_serverCheckTimeout)
        {
            _serverCheckTimeout = false;
            return;
        }

        try
        {
            //对通知渠道的频道订阅事件进行取消
            BroadcastManager.RemoveListener<string>((ushort)4006, RequestCheckPlatformPaymentServerResultMsg);
            if (_currentEvent == null)
            {
                throw new PaymentException(EPAYMENT_RESULT.PaymentStateErr);
            }
            Debug.Log("Request Msg = " + msg);
            if (string.IsNullOrEmpty(msg))
            {
                throw new PaymentException(EPAYMENT_RESULT.ServerPayCheckFail);
            }

            NetResultData data = CmdRequestData.GetResultData(msg);
            // AlreadyPayed is the only success, and TransactionIDExits fails as
            // ServerRestorePayCheckFail. For WXCodeInter any other code is treated as not yet
            // paid: another check is scheduled 3 seconds later with no report. Every other channel
            // fails with ServerPayCheckFail.
            if (data.ErrorCode == EERRORCODE.AlreadyPayed)
            {
                OnRequsetServerPaymentResult(true, EPAYMENT_RESULT.ServerPayCheckSuccess);
                return;
            }
            else if (data.ErrorCode == EERRORCODE.TransactionIDExits)
            {
                OnRequsetServerPaymentResult(false, EPAYMENT_RESULT.ServerRestorePayCheckFail);
            }
            else
            {
                if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXCodeInter)
                {
                    Invoke_CheckPlatformPaymentServerResult();
                }
                else
                {
                    throw new PaymentException(data.ErrorCode, EPAYMENT_RESULT.ServerPayCheckFail);
                }
            }
        }
        catch (PaymentException e)
        {
            OnRequsetServerPaymentResult(false, e.Result);
        }
        catch (Exception e)
        {
            Debug.Log("RequestCheckPlatformPaymentServerResultMsg error = " + e.Message);
            // Unexpected exceptions go through OnRequsetServerOrderResult, leaving the order in
            // ServerRequest_Fail with ServerPayCheckFail reported.
            OnRequsetServerOrderResult(false, EPAYMENT_RESULT.ServerPayCheckFail);
        }
    }

    /// <summary>
    /// Final step of a payment. Success sets PaymentServerCheck_Success and reports
    /// ServerPayCheckSuccess; failure sets PaymentServerCheck_Fail and reports the given result.
    /// Either way the order stays current until TryCancelPayment runs.
    /// </summary>
    private void OnRequsetServerPaymentResult(bool successful, EPAYMENT_RESULT result)
    {
        if (_currentEvent == null)
        {
            TryCancelPayment();
            return;
        }

        Debug.Log((successful ? "服务器验证支付成功" : "服务器验证支付失败") + " = " + result.ToString());

        if (successful)
        {
            _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Success;
            _currentEvent.ResultHandle(EPAYMENT_RESULT.ServerPayCheckSuccess);

        }
        else
        {
            _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Fail;
            _currentEvent.ResultHandle(result);
        }
    }
    #endregion

    #region 静态函数
    /// <summary>
    /// Encodes with Encoding.Default, then Base64. For ASCII input such as "ab", the bytes 0x61
    /// 0x62 give "YWI="; non-ASCII text depends on the runtime's default encoding. A null str
    /// throws ArgumentNullException from GetBytes.
    /// </summary>
    private string GetBase64String(string str)
    {
        byte[] strBytes = System.Text.Encoding.Default.GetBytes(str);
        return Convert.ToBase64String(strBytes, 0, strBytes.Length);
    }

    //二维码生成
    public static Color32[] GeneQRCode(string formatStr, int width, int height)
    {
        // Renders formatStr as a QR code through ZXing at the requested width and height, with
        // UTF-8 text and no margin, and returns the pixels as Color32 values. It is static and
        // touches no manager state.
        QrCodeEncodingOptions options = new QrCodeEncodingOptions
        {
            CharacterSet = "UTF-8",
            Width = width,
            Height = height,
            Margin = 0
        };

        var writer = new BarcodeWriter()
        {
            Format = BarcodeFormat.QR_CODE,
            Options = options,
        };

        return writer.Write(formatStr);
    }

    /// <summary>
    /// Returns the current order's channel enum name, e.g. "WXCodeInter", or null when there is no
    /// order. A finished order that was never cancelled still answers here.
    /// </summary>
    public string OrderChannel()
    {
        if (_currentEvent == null)
        {
            return null;
        }
        else
        {
            return _currentEvent.Channel.ToString();
        }
    }

    /// <summary>
    /// Unity passes true on pause and false on resume, so the false branch runs on returning to the
    /// app, and WeChatPauseHandle runs 0.2 seconds later.
    /// </summary>
    private void OnApplicationPause(bool focus)
    {
        if (focus == false)
        {
            //微信支付内嵌，用代码检查APP暂停方法替代网页回调
            Invoke("WeChatPauseHandle", 0.2f);
        }
    }

    /// <summary>
    /// On resume, a WXInter order still waiting for its native result is checked with the server
    /// directly. PlatformPaymentResult is unsubscribed first, so a later native pay message can't
    /// start a second check. If the check can't be sent, ClientPayFail is reported after whatever
    /// CheckPlatformPaymentServerResult already reported.
    /// </summary>
    private void WeChatPauseHandle()
    {

        if (_currentEvent != null)
        {
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXInter)
            {
                if (_currentEvent.State == EPAYMENTORDER_STATE.WaitPaymentRequest)
                {
                    Debug.Log("微信回应用时自动验单");
                    BroadcastManager.RemoveListener<string>((ushort)9, PlatformPaymentResult);
                    _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;

                    if (CheckPlatformPaymentServerResult())
                    {
                        Debug.Log("用户订单已生成 等待服务端异步验证");
                    }
                    else
                    {
                        _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Resume check like WeChatPauseHandle that also covers Interface4 orders.
    /// PlatformPaymentResult is unsubscribed first, so a later native pay message can't start a
    /// second check.
    /// </summary>
    private void IosPauseHandle()
    {
        if (_currentEvent != null)
        {
            if (_currentEvent.Channel == EPAYMENT_CHANNEL.WXInter || _currentEvent.Channel == EPAYMENT_CHANNEL.Interface4)
            {
                if (_currentEvent.State == EPAYMENTORDER_STATE.WaitPaymentRequest)
                {
                    Debug.Log("微信支付宝回应用时自动验单");
                    BroadcastManager.RemoveListener<string>((ushort)9, PlatformPaymentResult);
                    _currentEvent.State = EPAYMENTORDER_STATE.PaymentServerCheck_Wait;

                    if (CheckPlatformPaymentServerResult())
                    {
                        Debug.Log("用户订单已生成 等待服务端异步验证");
                    }
                    else
                    {
                        _currentEvent.ResultHandle(EPAYMENT_RESULT.ClientPayFail);
                    }
                }
            }
        }
    }
    #endregion

    #region 未完成订单
    /// <summary>
    /// 未完成订单
    /// </summary>
    private Callback<EUNFINISHEDORDERSTATE> _onUnfinishedOrderDealDone;

    /// <summary>
    /// Order id and Base64 key of a leftover order being checked. They are cleared when the server
    /// answers with any error code and kept when the reply is empty.
    /// </summary>
    private string _unfinishedOrderId;
    private string _unfinishedOrderPayinfo;

    /// <summary>
    /// Stores the one-shot callback, replacing any earlier one, and subscribes
    /// PlatformUnfinishedOrder to id 9. A result comes only when a native message whose msg_type
    /// contains UnfinishOrder arrives there; this method sends nothing to the native side.
    /// </summary>
    public void DealUnfinishedOrder(Callback<EUNFINISHEDORDERSTATE> onDone)
    {
        _onUnfinishedOrderDealDone = onDone;
        Debug.Log("检查是否有漏单");

        BroadcastManager.AddListener<string>((ushort)9, PlatformUnfinishedOrder);
        Debug.LogError("漏单接口未调用");
    }

    /// <summary>
    /// resultStatus 0 reports None, 3 reports Wait, 1 sends a server check, and any other value
    /// clears the stored ids and reports None. For inter3, CheckPaymentHuaweiOrderPayed uses
    /// purchaseToken, productId and accountFlag from the top level of the message. Other channels
    /// take orderid and the Base64 of key from resultInfo and use the ApplePay check with product
    /// "2".
    /// </summary>
    private void PlatformUnfinishedOrder(string result)
    {
        System.Collections.Hashtable datahash = MiniJSON.jsonDecode(result) as System.Collections.Hashtable;
        if (!(datahash["msg_type"] as string).Contains("UnfinishOrder"))
        {
            return;
        }

        BroadcastManager.RemoveListener<string>((ushort)9, PlatformUnfinishedOrder);

        Debug.Log("处理漏单：" + result);
        string resultstatus = datahash["resultStatus"] as string;
        if (resultstatus.Equals("0"))
        {
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.None);
        }
        else if (resultstatus.Equals("1"))
        {
            if (datahash["channel"].Equals("inter3"))
            {
                //inter3使用huawei验单
                string orderId = datahash["purchaseToken"] as string;
                string productId = datahash["productId"] as string;
                string accountFlag = datahash["accountFlag"] as string;
                BroadcastManager.AddListener<string>((ushort)4006, RequestCheckUnfinishedOrderServerResultMsg);
                ProxyNetData.Instance.CheckPaymentHuaweiOrderPayed(ProxyPlayer.Instance.CurrentUserInfo.PAuth, orderId, productId, accountFlag);
            }
            else
            {
                Hashtable resultInfo = datahash["resultInfo"] as System.Collections.Hashtable;

                _unfinishedOrderId = resultInfo["orderid"] as string;
                string identifier = resultInfo["key"] as string;
                _unfinishedOrderPayinfo = GetBase64String(identifier);

                BroadcastManager.AddListener<string>((ushort)4006, RequestCheckUnfinishedOrderServerResultMsg);
                ProxyNetData.Instance.CheckPaymentAppleOrderPayed(ProxyPlayer.Instance.CurrentUserInfo.PAuth, DeviceEventHandle.Instance.GetDeviceUUID(), _unfinishedOrderId, _unfinishedOrderPayinfo, "2");
            }
        }
        else if (resultstatus.Equals("3"))
        {
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.Wait);
        }
        else
        {
            _unfinishedOrderId = null;
            _unfinishedOrderPayinfo = null;
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.None);
        }
    }

    //漏单服务器请求结果
    private void RequestCheckUnfinishedOrderServerResultMsg(string msg)
    {
        // AlreadyPayed first asks for fresh user info from the server and reports Success once
        // that call returns, whatever status it gives. TransactionIDExits gives RestoreFail, other
        // codes give Fail, and an empty reply gives NetError.
        BroadcastManager.RemoveListener<string>((ushort)4006, RequestCheckUnfinishedOrderServerResultMsg);

        Debug.Log("服务端漏单检查结果 = " + msg);
        if (string.IsNullOrEmpty(msg))
        {
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.NetError);
            return;
        }

        NetResultData data = CmdRequestData.GetResultData(msg);
        Debug.Log("Unfinished msg = " + data.Msg + " errorcode = " + data.ErrorCode);
        if (data.ErrorCode == EERRORCODE.AlreadyPayed)
        {
            ProxyPlayer.Instance.GetUserInfoFromServer((EERRORCODE status) =>
            {
                _unfinishedOrderId = null;
                _unfinishedOrderPayinfo = null;
                OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.Success);
            });
        }
        else if (data.ErrorCode == EERRORCODE.TransactionIDExits)
        {
            _unfinishedOrderId = null;
            _unfinishedOrderPayinfo = null;
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.RestoreFail);
        }
        else
        {
            OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE.Fail);
            _unfinishedOrderId = null;
            _unfinishedOrderPayinfo = null;
        }
    }

    /// <summary>
    /// One-shot: the callback is cleared after its call, so later results with no new
    /// DealUnfinishedOrder go nowhere.
    /// </summary>
    private void OnUnfinishedOrderDealDone(EUNFINISHEDORDERSTATE state)
    {
        if (_onUnfinishedOrderDealDone != null)
        {
            _onUnfinishedOrderDealDone(state);
        }
        _onUnfinishedOrderDealDone = null;
    }
    #endregion

    #region 恢复购买
    /// <summary>
    /// 恢复购买订单
    /// </summary>
    private Callback<ERESTOREORDERSTATE> _onRestoredOrderDealDone;
    private string _restoreOrderId;
    private string _restoreOrderPayinfo;
    /// <summary>
    /// Explicitly started restore. It stores the one-shot callback, subscribes
    /// PlatformRestoreAppleOrder to id 9 and asks the native side to run RestoreAppleOrder.
    /// </summary>
    public void DealRestoredOrder(Callback<ERESTOREORDERSTATE> onDone)
    {
        _onRestoredOrderDealDone = onDone;
        Debug.Log("恢复购买");

        BroadcastManager.AddListener<string>((ushort)9, PlatformRestoreAppleOrder);
        DeviceEventHandle.Instance.CallFunction("RestoreAppleOrder");
    }




    /// <summary>
    /// Unlike the leftover-order handler, msg_type must equal iosRestoreOrder exactly. resultStatus
    /// 1 sends the orderid and Base64 key to the ApplePay check with product "2", 0 reports None,
    /// and anything else reports Fail.
    /// </summary>
    private void PlatformRestoreAppleOrder(string result)
    {
        Hashtable datahash = MiniJSON.jsonDecode(result) as Hashtable;
        if (!(datahash["msg_type"] as string).Equals("iosRestoreOrder"))
        {
            return;
        }

        BroadcastManager.RemoveListener<string>((ushort)9, PlatformRestoreAppleOrder);

        Debug.Log("恢复购买订单：" + result);
        string resultstatus = datahash["resultStatus"] as string;
        if (resultstatus.Equals("1"))
        {
            Hashtable resultInfo = datahash["resultInfo"] as System.Collections.Hashtable;

            _restoreOrderId = resultInfo["orderid"] as string;
            string identifier = resultInfo["key"] as string;
            _restoreOrderPayinfo = GetBase64String(identifier);

            BroadcastManager.AddListener<string>((ushort)4006, RequestRestoredOrderServerResultMsg);
            ProxyNetData.Instance.CheckPaymentAppleOrderPayed(ProxyPlayer.Instance.CurrentUserInfo.PAuth, DeviceEventHandle.Instance.GetDeviceUUID(), _restoreOrderId, _restoreOrderPayinfo, "2");
        }
        else if (resultstatus.Equals("0"))
        {
            OnRestoredOrderDealDone(ERESTOREORDERSTATE.None);
        }
        else
        {
            OnRestoredOrderDealDone(ERESTOREORDERSTATE.Fail);
        }
    }

    //恢复购买服务器请求结果
    private void RequestRestoredOrderServerResultMsg(string msg)
    {
        // The order id is captured before the fields are cleared, so it can still be passed to
        // RemoveApplePayOrderId below. AlreadyPayed and TransactionIDExits both count as settled
        // by the server and drop the id on the native side, but only AlreadyPayed reports Success.
        BroadcastManager.RemoveListener<string>((ushort)4006, RequestRestoredOrderServerResultMsg);

        Debug.Log("服务端恢复购买检查结果 = " + msg);
        string restoreOrderId = _restoreOrderId;
        _restoreOrderId = null;
        _restoreOrderPayinfo = null;
        if (string.IsNullOrEmpty(msg))
        {
            OnRestoredOrderDealDone(ERESTOREORDERSTATE.NetError);
            return;
        }

        NetResultData data = CmdRequestData.GetResultData(msg);
        if (data.ErrorCode == EERRORCODE.AlreadyPayed ||
        data.ErrorCode == EERRORCODE.TransactionIDExits)
        {
            //服务器确认完成，从订单队列中移除该ID
            DeviceEventHandle.Instance.CallFunction("RemoveApplePayOrderId", restoreOrderId);
        }

        if (data.ErrorCode == EERRORCODE.AlreadyPayed)
        {
            OnRestoredOrderDealDone(ERESTOREORDERSTATE.Success);
        }
        else
        {
            OnRestoredOrderDealDone(ERESTOREORDERSTATE.Fail);
        }
    }

    /// <summary>
    /// One-shot like OnUnfinishedOrderDealDone: a second result without a new DealRestoredOrder
    /// goes nowhere.
    /// </summary>
    private void OnRestoredOrderDealDone(ERESTOREORDERSTATE state)
    {
        if (_onRestoredOrderDealDone != null)
        {
            _onRestoredOrderDealDone(state);
        }
        _onRestoredOrderDealDone = null;
    }
    #endregion


    /// <summary>
    /// Started once for each sent check. After 15 seconds it raises the flag, unsubscribes the
    /// check handler and reports NetConErr without changing the order state. The order stays in
    /// PaymentServerCheck_Wait, so TryCancelPayment keeps refusing non-WXCodeInter orders.
    /// </summary>
    private IEnumerator IEServerCheckTimeout()
    {
        yield return new WaitForSeconds(15f);
        _serverCheckTimeout = true;
        BroadcastManager.RemoveListener<string>((ushort)4006, RequestCheckPlatformPaymentServerResultMsg);

        if (_currentEvent!=null)
        {
            _currentEvent.ResultHandle(EPAYMENT_RESULT.NetConErr);    
        }
        co_serverCheckTimeout = null;
    }
}
