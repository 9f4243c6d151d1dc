/*
 * Records which EPAYMENTENTERWAY value a payment flow was entered by. The value is set at
 * construction and can be changed later.
 */
using UnityEngine;
using UnityFramework;

/**
 * 【充值模块 充值入口相关信息记录类】
 * 
 */
public class PaymentEnterWay
{

    public EPAYMENTENTERWAY EnterBy { get; set; }

    public PaymentEnterWay(EPAYMENTENTERWAY enterWay)
    {
        EnterBy = enterWay;
    }

}
