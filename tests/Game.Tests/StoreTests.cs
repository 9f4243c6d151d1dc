using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class StoreTests : GameTest
{
    private const string Checkout = "UIRoot/UIPaySetting/";

    /// <summary>Boots past the privacy dialog and the start ad, signs in and closes the home pop-up ad.</summary>
    private void BootSignedIn()
    {
        Boot(2);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 8", "click UIRoot/UILogin/loginBtn", "wait 3", "click UIRoot/UITipAd/CloseAdBtn", "wait 1");
    }

    /// <summary>Picks the picture the parental lock asks for (the call its picture buttons make).</summary>
    private static void PassParentLock()
    {
        string asked = TextAt("UIRoot/UIParentLock/QuestionT");
        string id = XmlManager.Instance.ShapeData.List.First(s => s.Shape == asked).Id.ToString();
        ((UIParentLock)UIManager.Instance.GetLoadedUI(EUITYPE.ParentLock)).OnClick(EngineHost.Find("UIRoot/UIParentLock/bg/" + id));
        Do("wait 1");
    }

    /// <summary>Main menu Buy, the parental lock, then the store page's Buy message for a product.</summary>
    private static void OpenCheckout(int productId)
    {
        Do("click UIRoot/UIMainMenu/_btnBuy");
        PassParentLock();
        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"Buy\",\"productid\":\"" + productId + "\"}", "wait 1");
    }

    /// <summary>The text of the QR code drawn on the RawImage at path, read as a phone's camera would.</summary>
    private static string ReadQrCode(string path)
    {
        Texture2D texture = (Texture2D)EngineHost.Find(path).GetComponent<RawImage>().texture;
        byte[] gray = new byte[texture.width * texture.height];
        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                gray[(texture.height - 1 - y) * texture.width + x] = (byte)(texture.GetPixel(x, y).r * 255);
            }
        }
        var source = new ZXing.RGBLuminanceSource(gray, texture.width, texture.height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
        return new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)))?.Text;
    }

    private Order OnlyOrder()
    {
        return Server.State.Orders.Values.Single();
    }

    [Fact]
    public void BuyButtonOpensTheStorePageBehindTheParentLockAndItsBuyMessageOpensCheckout()
    {
        BootSignedIn();
        Assert.True(Shown("UIRoot/UIMainMenu/_couponObj"));
        Do("click UIRoot/UIMainMenu/_btnBuy");
        Assert.True(Shown("UIRoot/UIParentLock"));
        PassParentLock();
        Assert.Contains(AndroidDevice.Lines, l => l.StartsWith("[Android] ShowWebView http://127.0.0.1:" + Server.Port + "/page/buy?app=game&v=1.0.0&pauth=") && l.EndsWith(" 2"));

        Do("native PlatformCallback {\"msg_type\":\"onBuy\",\"buy_result\":\"Buy\",\"productid\":\"2\"}", "wait 1");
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
        Assert.Equal("暂无可用优惠券", TextAt(Checkout + "_txtNoneCoupon"));
        Do("click " + Checkout + "_btnWxInterSweep", "wait 4");
        Order order = OnlyOrder();
        Assert.Equal(("interface3", 298.0, false), (order.Channel, order.Price, order.Paid));
        Assert.Contains("¥298", TextAt(Checkout + "_winQRCode/_txtQRCodePrice"));
        Assert.Equal(Server.BaseUrl + "/pay/qr?orderid=" + order.OrderId, ReadQrCode(Checkout + "_winQRCode/_imgQRCode"));

        Server.MarkOrderPaid(order.OrderId);
        Do("wait 4");
        Assert.True(Shown("UIRoot/UITipWinPaySuccess"));
        Assert.Null(EngineHost.Find("UIRoot/UIPaySetting"));
        Assert.True(ProxyPlayer.Instance.IsForeverVIP);
        Do("click UIRoot/UITipWinPaySuccess/_okBtn", "wait 1");
        Assert.False(Shown("UIRoot/UIMainMenu/_couponObj"));
    }

    [Fact]
    public void ClosingTheQrCodeStopsAskingTheServer()
    {
        BootSignedIn();
        OpenCheckout(1);
        Do("click " + Checkout + "_btnWxInterSweep", "wait 1", "click " + Checkout + "_winQRCode/_btnCloseCodeWin");
        Assert.False(Shown(Checkout + "_winQRCode"));
        Server.MarkOrderPaid(OnlyOrder().OrderId);
        Do("wait 5");
        Assert.Null(EngineHost.Find("UIRoot/UITipWinPaySuccess"));
    }
}
