/*
 * Holds one entry of a fetched product list. Only Productid is fixed, through the constructor;
 * every other field has a public setter and is filled in afterwards by whatever code reads the
 * list. Prices are kept twice: once as a float for arithmetic and once as a ready-made label
 * string for display. The due date follows the same pattern, with a raw value and a display label.
 * BuyState is a plain int whose values are not interpreted here. PermissionBuy and CanUseCoupn are
 * flags the purchase flow can read before offering a product.
 */
using UnityEngine;
using UnityFramework;

/*
{"msg_type":"get_product_info","list":[{"productid":12,"product_id":"500mr14.99","title":"500麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":14.99,"price_label":"￥14.99","present_price":7.49,"present_price_label":"￥7.49","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":13,"product_id":"600mr14.99","title":"600麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":14.99,"price_label":"￥14.99","present_price":9.99,"present_price_label":"￥9.99","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":14,"product_id":"800mr29.98","title":"800麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":29.98,"price_label":"￥29.98","present_price":19.99,"present_price_label":"￥19.99","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":15,"product_id":"1200mr29.98","title":"1200麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":29.98,"price_label":"￥29.98","present_price":24.99,"present_price_label":"￥24.99","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":16,"product_id":"1300mr29.98","title":"1300麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":29.98,"price_label":"￥29.98","present_price":27.49,"present_price_label":"￥27.49","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":17,"product_id":"2000mr59.99","title":"2000麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":59.99,"price_label":"￥59.99","present_price":54.99,"present_price_label":"￥54.99","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":18,"product_id":"2500mr59.99","title":"2500麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":59.99,"price_label":"￥59.99","present_price":49.99,"present_price_label":"￥49.99","buy_state":0,"permission_buy":true,"can_use_coupon":true},{"productid":19,"product_id":"2700mr99.98","title":"2700麦粒","due_date":"1708010005","due_date_label":"08月5日23:59到期","price":99.98,"price_label":"￥99.98","present_price":49.99,"present_price_label":"￥49.99","buy_state":0,"permission_buy":true,"can_use_coupon":true}]}
*/
/**
 * 【充值模块】拉取的产品信息
 */
public class PaymentProductInfo
{
    /// <summary>
    /// 获取产品列表时的返回列表
    /// </summary>
    public int Productid { get; private set; }

    /// <summary>
    /// Display title of the product, stored as received and not validated.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Raw due-date value kept as text, so no date parsing or time-zone handling happens in this
    /// class.
    /// </summary>
    public string DueDate { get; set; }

    /// <summary>
    /// Preformatted due-date text for display, kept separate from DueDate so the UI need not format
    /// it.
    /// </summary>
    public string DueDateLabel { get; set; }

    /// <summary>
    /// 每个产品的原始价格 ￥
    /// </summary>
    public float Price { get; set; }

    /// <summary>
    /// 每个产品的原始价格的标准格式 ￥
    /// </summary>
    public string PriceLabel { get; set; }


    /// <summary>
    /// 每个产品的现价 ￥
    /// </summary>
    public float PresentPrice { get; set; }

    /// <summary>
    /// 每个产品的现价的标准格式 ￥
    /// </summary>
    public string PresentPriceLabel { get; set; }

    /// <summary>
    /// 每个产品的购买状态
    /// </summary>
    public int BuyState { get; set; }

    /// <summary>
    /// 是否允许购买
    /// </summary>
    public bool PermissionBuy { get; set; }

    /// <summary>
    /// 能否使用优惠券
    /// </summary>
    public bool CanUseCoupn { get; set; }

    /// <summary>
    /// The id is the only required value, and nothing else is initialised here. Unset strings stay
    /// null, numbers stay 0 and flags stay false until a caller assigns them.
    /// </summary>
    public PaymentProductInfo(int id)
    {
        Productid = id;
    }
}
