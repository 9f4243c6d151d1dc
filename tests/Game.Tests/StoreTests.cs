/*
 * Tests the purchase flow from the main-menu Buy button: the parental lock, the web store page and
 * its native messages, the checkout screen, and the order records and paid state kept on the
 * server. The tests play the platform's part by posting native PlatformCallback and page messages,
 * by changing the Android device's installed packages and network type, and by marking orders paid
 * on the server. ReadQrCode decodes the checkout's drawn QR texture with ZXing so that the encoded
 * payment link can be compared with the server's URL. OnlyOrder expects exactly one stored order,
 * so the tests that call it place a single order.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class StoreTests : GameTest
{
    /// <summary>
    /// Path prefix of the checkout screen. Element names are appended to it, for example Checkout +
    /// "_txtPrice".
    /// </summary>
    private const string Checkout = "UIRoot/UIPaySetting/";

    /// <summary>Boots past the privacy dialog and the start ad, signs in and closes the home pop-up ad.</summary>
    private void BootSignedIn()
    {
        SignInAtBoot();
        // The wait lets the main menu settle after the pop-up closes, before the first click.
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1");
    }

    /// <summary>Main menu Buy, the parental lock, then the store page's Buy message for a product.</summary>
    private static void OpenCheckout(int productId)
    {
        Do("click UIRoot/UIMainMenu/_btnBuy");
        // PickShape(true) passes the parental lock, and the store web page opens after that.
        PickShape(true);
        // Posts the onBuy message the store page would send with buy_result "Buy". The product id
        // is spliced into the JSON as a string, which opens checkout for that product.
        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"Buy\",\"productid\":\"" + productId + "\"}", "wait 1");
    }

    /// <summary>The text of the QR code drawn on the RawImage at path, read as a phone's camera would.</summary>
    private static string ReadQrCode(string path)
    {
        // The cast expects the RawImage to hold a Texture2D. Any other texture type throws here.
        Texture2D texture = (Texture2D)EngineHost.Find(path).GetComponent<RawImage>().texture;
        // The buffer holds one byte per pixel: the Gray8 layout that the luminance source reads.
        byte[] gray = new byte[texture.width * texture.height];
        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                // Texture2D pixel rows start at the bottom, while the decoder expects rows from
                // the top, so rows are flipped. With a height of 4, y = 0 lands in row 3. Only the
                // red channel is kept, scaled from 0..1 to 0..255, as the gray level.
                gray[(texture.height - 1 - y) * texture.width + x] = (byte)(texture.GetPixel(x, y).r * 255);
            }
        }
        var source = new ZXing.RGBLuminanceSource(gray, texture.width, texture.height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
        // The null-conditional returns null when decode gives no result, so a failed read shows up
        // as a failed equality check instead of an exception.
        return new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)))?.Text;
    }

    private Order OnlyOrder()
    {
        // Single throws when the server holds zero orders or more than one, so each caller also
        // checks that exactly one order was created.
        return Server.State.Orders.Values.Single();
    }

    [Fact]
    public void BuyButtonOpensTheStorePageBehindTheParentLockAndItsBuyMessageOpensCheckout()
    {
        BootSignedIn();
        Assert.True(Shown("UIRoot/UIMainMenu/_couponObj"));
        Do("click UIRoot/UIMainMenu/_btnBuy");
        Assert.True(Shown("UIRoot/UIParentLock"));
        PickShape(true);
        // The web view URL must point at the local server's buy page and carry the user's pauth.
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/buy?app=game&v=1.0.0&pauth=") && l.EndsWith(" 2"));

        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"Buy\",\"productid\":\"2\"}", "wait 1");
        // The Buy message replaces the store page with checkout, so UIBuyPage is gone while
        // checkout shows product 2's title, coupon and price.
        Assert.Null(EngineHost.Find("UIRoot/UIBuyPage"));
        Assert.Equal("One year", TextAt(Checkout + "_txtTitle"));
        Assert.Equal("- ¥10", TextAt(Checkout + "_txtCoupon"));
        Assert.Equal("¥158", TextAt(Checkout + "_txtPrice"));
    }

    [Fact]
    public void AScanToPayOrderStaysUnpaidUntilTheServerMarksItPaidThenSuccessAndTheProfileShow()
    {
        BootSignedIn();
        OpenCheckout(3);
        // Product 3 has no usable coupon, and its full price of 298 is recorded on the order
        // below.
        Assert.Equal("暂无可用优惠券", TextAt(Checkout + "_txtNoneCoupon"));
        Do("click " + Checkout + "_btnWxInterSweep", "wait 4");
        Order order = OnlyOrder();
        // Compares channel, price and paid flag as one tuple, so a failure reports all three
        // together. The order must exist but still be unpaid.
        Assert.Equal(("interface3", 298.0, false), (order.Channel, order.Price, order.Paid));
        Assert.Contains("¥298", TextAt(Checkout + "_winQRCode/_txtQRCodePrice"));
        // The QR code must encode the server's pay URL for this order id, so scanning it would pay
        // this exact order.
        Assert.Equal(Server.BaseUrl + "/pay/qr?orderid=" + order.OrderId, ReadQrCode(Checkout + "_winQRCode/_imgQRCode"));

        // The order is paid on the server only, and the wait gives checkout time to learn of it by
        // asking the server again.
        Server.MarkOrderPaid(order.OrderId);
        Do("wait 4");
        Assert.True(Shown("UIRoot/UITipWinPaySuccess"));
        Assert.Null(EngineHost.Find("UIRoot/UIPaySetting"));
        Assert.True(ProxyPlayer.Instance.IsForeverVIP);
        Do("click UIRoot/UITipWinPaySuccess/_okBtn", "wait 1");
        // Buying product 3 makes the user a permanent VIP, and the coupon entry then disappears
        // from the main menu.
        Assert.False(Shown("UIRoot/UIMainMenu/_couponObj"));
    }

    [Fact]
    public void ClosingTheQrCodeStopsAskingTheServer()
    {
        BootSignedIn();
        OpenCheckout(1);
        Do("click " + Checkout + "_btnWxInterSweep", "wait 1", "click " + Checkout + "_winQRCode/_btnCloseCodeWin");
        Assert.False(Shown(Checkout + "_winQRCode"));
        // The order is paid after the QR window is closed. No success tip after five seconds means
        // checkout stopped checking the order.
        Server.MarkOrderPaid(OnlyOrder().OrderId);
        Do("wait 5");
        Assert.Null(EngineHost.Find("UIRoot/UITipWinPaySuccess"));
    }

    [Theory]
    [InlineData("_btnLiaInter", "com.eg.android.AlipayGphone", "interface4", "AskForInterface4Pay")]
    [InlineData("_btnWxInter", "com.tencent.mm", "interface2", "AskForInterface2Pay")]
    public void AnAppPaymentTheSdkCancelsEndsInNotPaid(string button, string app, string channel, string sdkCall)
    {
        BootSignedIn();
        OpenCheckout(1);
        // The target app is not installed yet, so the click only toasts, and the empty order list
        // confirms that nothing was sent.
        Do("click " + Checkout + button);
        Assert.Contains("[Android] MakeToast", AndroidDevice.Lines.Last());
        Assert.Empty(Server.State.Orders);

        // Registers the app's package on the device so the second click gets past the install
        // check.
        AndroidDevice.InstalledPackages.Add(app);
        Do("click " + Checkout + button, "wait 1");
        Assert.Equal((channel, 15.0, false), (OnlyOrder().Channel, OnlyOrder().Price, OnlyOrder().Paid));
        // The SDK call logged on Android must carry the id of the order the server just stored.
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] " + sdkCall + " ") && l.Contains(OnlyOrder().OrderId));
        // The SDK does not complete the payment, so the client shows the failure tip, and the
        // order stays unpaid, as checked above.
        Assert.Equal("支付失败", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
    }

    [Fact]
    public void TheCouponChosenAtCheckoutGoesIntoThePriceAndTheOrder()
    {
        BootSignedIn();
        OpenCheckout(1);
        Do("click " + Checkout + "_btnCoupon", "wait 1");
        Transform list = EngineHost.Find("UIRoot/UICouponListPage/_grid").transform;
        // The coupon list shows two coupons, and the second one, named "Friend coupon", is chosen
        // by switching its toggle directly.
        Assert.Equal(2, list.childCount);
        Assert.Equal("Friend coupon", list.GetChild(1).Find("_nameText").GetComponent<Text>().text);
        list.GetChild(1).Find("_chooseTge").GetComponent<Toggle>().isOn = true;
        Do("click UIRoot/UICouponListPage/_backBtn", "wait 1");
        Assert.Equal("- ¥20", TextAt(Checkout + "_txtCoupon"));
        Assert.Equal("¥5", TextAt(Checkout + "_txtPrice"));

        Do("click " + Checkout + "_btnWxInterSweep", "wait 1");
        // The order stores the reduced price of 5 and the chosen coupon's id, 2, so the coupon
        // travels with the order.
        Assert.Equal((5.0, 2), (OnlyOrder().Price, OnlyOrder().CouponId));
        Assert.Contains("¥5<", TextAt(Checkout + "_winQRCode/_txtQRCodePrice"));
    }

    [Fact]
    public void TheParentCentreCouponListUsesACouponOnTheStorePage()
    {
        BootSignedIn();
        var intent = new UIIntent(EUITYPE.CouponListPage);   // as the account page's coupon button opens it
        intent.PutExtra("enterBy", ECouponListEntrance.ParentCenter);
        UIManager.Instance.OpenUI(intent);
        Do("wait 1");
        Assert.Equal("我的优惠券", TextAt("UIRoot/UICouponListPage/_title"));
        // Changes the first coupon's ValidTime on the server to a past date, and the refresh
        // button then makes the list load the coupons again.
        Server.State.Users.Values.Single().Coupons[1].ValidTime = "2000-01-01";
        Do("click UIRoot/UICouponListPage/_refreshBtn", "wait 1");
        Assert.False(Shown("UIRoot/UICouponListPage/_grid/_couponItemTmp(Clone)#1/_expireText") || Shown("UIRoot/UICouponListPage/_unUse/_unUseTge"));
        Assert.True(Shown("UIRoot/UICouponListPage/_grid/_couponItemTmp(Clone)#2/_expireText"));
        Assert.Equal("可使用", TextAt("UIRoot/UICouponListPage/_grid/_couponItemTmp(Clone)/_stateText"));
        // Using a coupon from the parent-centre list closes the list and goes straight to the
        // store page, and the payment entry way becomes CouponPage.
        Do("click UIRoot/UICouponListPage/_grid/_couponItemTmp(Clone)/_useBtn", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UICouponListPage"));
        Assert.Null(EngineHost.Find("UIRoot/UIParentLock"));
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/buy?"));
        Assert.Equal(EPAYMENTENTERWAY.CouponPage, PaymentManager.Instance.PaymentEnterWay.EnterBy);
    }

    [Fact]
    public void RestoreWithNothingBoughtOffersTheStoreAgain()
    {
        BootSignedIn();
        Do("click UIRoot/UIMainMenu/_btnBuy");
        PickShape(true);
        // A Restore result makes the client ask Android to restore store orders. With nothing
        // bought, the user is asked whether to buy.
        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"Restore\"}", "wait 1");
        Assert.Contains("[Android] RestoreAppleOrder", AndroidDevice.Lines);
        Assert.Equal("未购买该课程，是否购买？", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");
        // Two ShowWebView lines mean that accepting the prompt opened the store page a second
        // time.
        Assert.Equal(2, AndroidDevice.Lines.Count(l => l.StartsWith("[Android] ShowWebView")));
        Assert.True(Shown("UIRoot/UIBuyPage"));
    }

    [Fact]
    public void AStorePageThatTimesOutClosesWithTheNetworkToast()
    {
        BootSignedIn();
        Do("click UIRoot/UIMainMenu/_btnBuy");
        PickShape(true);
        // An OverTime result closes the store page and leaves the network-failure toast as the
        // last Android line.
        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"OverTime\"}", "wait 1");
        Assert.Equal("[Android] MakeToast 网络连接失败，请重试", AndroidDevice.Lines.Last());
        Assert.Null(EngineHost.Find("UIRoot/UIBuyPage"));
    }

    [Fact]
    public void ClosingTheParentLockClosesTheStore()
    {
        BootSignedIn();
        Do("click UIRoot/UIMainMenu/_btnBuy", "click UIRoot/UIParentLock/_closeBtn", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UIBuyPage"));
        // Closing the lock must stop the store before any web view is requested.
        Assert.DoesNotContain(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView"));
    }

    [Theory]
    [InlineData(false, EUNFINISHEDORDERSTATE.Fail)]
    [InlineData(true, EUNFINISHEDORDERSTATE.Success)]
    public void AnUnfinishedOrderCountsOnlyWhenTheServerHasItPaid(bool paid, EUNFINISHEDORDERSTATE expected)
    {
        BootSignedIn();
        OpenCheckout(3);
        // Places an unpaid scan-to-pay order and closes the QR window, so the only way to confirm
        // the order is the unfinished-order check below.
        Do("click " + Checkout + "_btnWxInterSweep", "wait 1", "click " + Checkout + "_winQRCode/_btnCloseCodeWin");
        if (paid)
        {
            Server.MarkOrderPaid(OnlyOrder().OrderId);
        }
        EUNFINISHEDORDERSTATE state = EUNFINISHEDORDERSTATE.None;
        // The callback is registered before the page message is posted so that the result is
        // captured.
        PaymentManager.Instance.DealUnfinishedOrder(s => state = s);
        // Posts an UnfinishOrder message for the stored order. The outcome depends only on whether
        // the server has the order paid, and VIP status follows it.
        AndroidDevice.PageMessage("{\"msg_type\":\"UnfinishOrder\",\"channel\":\"applepay\",\"resultStatus\":\"1\",\"resultInfo\":{\"orderid\":\"" + OnlyOrder().OrderId + "\",\"key\":\"receipt\"}}");
        Do("wait 1");
        Assert.Equal(expected, state);
        Assert.Equal(paid, ProxyPlayer.Instance.IsForeverVIP);
    }

    [Fact]
    public void ComingBackFromTheStorePageWithoutBuyingClosesIt()
    {
        BootSignedIn();
        Do("click UIRoot/UIMainMenu/_btnBuy");
        PickShape(true);
        // Pausing and resuming the app with no buy message in between makes the store page close.
        Do("pause", "resume", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UIBuyPage"));
    }

    [Fact]
    public void AGuestAtCheckoutIsAskedToSignIn()
    {
        BootToMainMenu();
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1");
        OpenCheckout(2);
        // A guest's store URL carries a device id, and checkout then refuses to order until the
        // user signs in.
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView") && l.Contains("&device_id="));
        Do("click " + Checkout + "_btnWxInterSweep", "wait 1");
        Assert.Equal("请登录后再进行购买", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.Empty(Server.State.Orders);
    }

    [Fact]
    public void WithoutNetworkCheckoutSendsNoOrder()
    {
        BootSignedIn();
        OpenCheckout(2);
        // The network type is set to 0 after checkout has opened. The wait before clicking gives
        // the client time to see it, so the order request is refused with a toast.
        AndroidDevice.NetworkType = 0;
        Do("wait 1", "click " + Checkout + "_btnWxInterSweep", "wait 1");
        Assert.Equal("[Android] MakeToast 网络连接失败，请重试", AndroidDevice.Lines.Last());
        Assert.Empty(Server.State.Orders);
    }

    [Fact]
    public void TheUpgradeDialogShowsTheServersOfferAndLeadsToTheStoreBehindTheLock()
    {
        BootSignedIn();
        var intent = new UIIntent(EUITYPE.UpgradeDialog);   // as a locked exercise opens it
        intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Upgrade);
        // The showType of 1 makes the dialog show the server's offer text on its confirm button.
        // The showType of 2 in the next test shows the expiry text with no confirm button.
        intent.PutExtra("showType", 1);
        UIManager.Instance.OpenUI(intent);
        Do("wait 1");
        Assert.Equal("Join now", TextAt("UIRoot/UIUpgradeDialog/_txtBtn"));
        Do("click UIRoot/UIUpgradeDialog/_btnConfirm", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UIUpgradeDialog"));
        // Confirming closes the dialog, and the store is still behind the parental lock. The
        // upgrade entry way is kept for the payment.
        PickShape(true);
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView"));
        Assert.Equal(EPAYMENTENTERWAY.BuyExercise_Upgrade, PaymentManager.Instance.PaymentEnterWay.EnterBy);
    }

    [Fact]
    public void AGuestWhoseCourseExpiredGetsTheTextNotice()
    {
        BootToMainMenu();
        var intent = new UIIntent(EUITYPE.UpgradeDialog);
        intent.PutExtra("enterWay", EPAYMENTENTERWAY.BuyExercise_Expire);
        intent.PutExtra("showType", 2);
        UIManager.Instance.OpenUI(intent);
        Do("frames 1");
        Assert.Equal("您购买的课程已到期\n请注意续期哦", TextAt("UIRoot/UIUpgradeDialog/_defaultExpireWin/_txtDefaultExpire"));
        Assert.False(Shown("UIRoot/UIUpgradeDialog/_btnConfirm"));
    }

    [Fact]
    public void ATrialAccountSeesTheTrialNoticeOnce()
    {
        SignInAtBoot();
        // Marks the account as a trial ending seven days from now. The game is restarted and
        // booted again so that it reads this status at start-up.
        Server.MarkUserTrial(ProxyPlayer.Instance.CurrentUserInfo.Id, System.DateTimeOffset.Now.AddDays(7).ToUnixTimeSeconds());
        Restart();
        Boot(8);
        // The due date is computed the same way, from the local clock, in the yyyy.MM.dd form the
        // notice shows.
        string end = System.DateTime.Now.AddDays(7).ToString("yyyy.MM.dd");
        Assert.Equal("课程有效期至：" + end, TextAt("UIRoot/UIExperienceActivate/_txtDueDate"));
        // After the notice is closed, the store is opened and left through the lock. The notice
        // must not come back.
        Do("click UIRoot/UIExperienceActivate/_btnClose", "click UIRoot/UIMainMenu/_btnBuy", "click UIRoot/UIParentLock/_closeBtn", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UIExperienceActivate"));
    }
}
