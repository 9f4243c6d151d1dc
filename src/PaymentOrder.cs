/*
 * Gathers one purchase into a single object that is passed between payment steps. The constructor
 * fixes the channel, product and coupon and puts the order in the Init state. Later steps fill in
 * the server, order and platform fields. The outcome reaches the caller only through ResultHandle,
 * which forwards it with the order itself to the callback given at construction.
 */
using UnityEngine;
using UnityFramework;

/**
 * 【归一化 充值对象】
 * 
 * 主要是为了兼容第三方SDK所需参数，同时保持一个操作入口而设计
 */
public class PaymentOrder
{
    /**
     * 充值订单的 状态列表
     */
    public EPAYMENTORDER_STATE State { get; set; }

    /**
     * 充值方式
     */
    public EPAYMENT_CHANNEL Channel { get; protected set; }

    /**
     * 服务器信息
     */
    public string ServerInfo { get; set; }

    /**
     * 订单信息
     */
    public string OrderInfo { get; set; }

	/**
     * 订单价格
     */
    public string Price { get; set; }

	/**
     * 产品ID
     */
    public string ProductId { get; private set; }

	/**
	 * 优惠券ID
	 */
	public string CouponId { get; set; }

    /**
     *产品相关信息
     */
    public PaymentProductInfo ProductInfo { get; }

    /**
     * 平台充值ID
     */
    public string PlatformPaymentId { get; set; }
	
	/**
     * 平台充值参数
     */
    public string PlatformPayInfo { get; set; }

    /**
     * 充值结果回调
     */
    protected Callback<EPAYMENT_RESULT, PaymentOrder> _resultHandle = t_ReultHandle;
    
    /**
     * 默认构建函数（固定参数）
     */
	public PaymentOrder(EPAYMENT_CHANNEL channel, Callback<EPAYMENT_RESULT, PaymentOrder> callback, PaymentProductInfo proInfo, int couponId) 
    {
        State = EPAYMENTORDER_STATE.Init;
        Channel = channel;
        _resultHandle = callback;
        ProductInfo = proInfo;
        // proInfo must not be null, because its Productid is read here and stored as text.
        // CouponId likewise holds couponId as a decimal string, so 0 becomes "0".
        ProductId = ProductInfo.Productid.ToString();
        CouponId = couponId.ToString();
    }

    /// <summary>
    /// 设置支付结果
    /// </summary>
    /// <param name="result">Result.</param>
    public void ResultHandle(EPAYMENT_RESULT result)
    {
        // Passes this order as the second argument, so one callback can tell apart several orders
        // it serves.
        _resultHandle (result, this);
    }

    /// <summary>
    /// Initial value of _resultHandle, and it throws. The constructor replaces it with the supplied
    /// callback before any call can reach it.
    /// </summary>
    private static void t_ReultHandle(EPAYMENT_RESULT res, PaymentOrder value)
    {
        throw new System.Exception("支付结果回调处理未实现");
    }

}
