using System;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

public class AccountTests : GameTest
{
    private const string Page = "UIRoot/UISetting/AccountPage/";
    private const string Edit = Page + "_editPannel/";
    private const string Bind = "UIRoot/UIBindMobile/";

    /// <summary>
    /// The server's record is found by the client's current PAuth token, so asserts see what
    /// actually reached the server rather than the client's copy. After a token change this lookup
    /// no longer finds the old record.
    /// </summary>
    private User Player
    {
        get { return Server.FindUserByPauth(ProxyPlayer.Instance.CurrentUserInfo.PAuth); }
    }

    /// <summary>Main menu → parent lock (the picture of the shape its question names) → the account page.</summary>
    private void OpenAccountPage()
    {
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_btnParentCenter", "wait 1");
        // The parent lock names a shape in its question, and the right answer is the button named
        // by that shape's Id in ShapeData.
        string shape = TextAt("UIRoot/UIParentLock/QuestionT");
        Do("click UIRoot/UIParentLock/bg/" + XmlManager.Instance.ShapeData.List.Find(s => s.Shape == shape).Id, "wait 2");
    }

    /// <summary>Types the number, asks for a code and returns the code the server sent by SMS.</summary>
    private string AskCode(string mobile)
    {
        Do("type " + Bind + "_phoneIpf " + mobile, "click " + Bind + "_getCodeBtn", "wait 1");
        return Server.GetSmsCode(mobile);
    }

    [Fact]
    public void GuestPromptOpensTheAgreementPagesAndGoesOnAsAGuestWhenTheSignInIsCancelled()
    {
        Boot(2);
        // The two agreement buttons must open the web view with the server's agreement and privacy
        // pages, which shows up as device log lines.
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 8", "click UIRoot/UILogin/userAgreementBtn", "click UIRoot/UILogin/PrivacyBtn");
        Assert.Contains("[Android] ShowWebView " + Server.BaseUrl + "/udc/app/agreement/?app=xueshuxue  3", AndroidDevice.Lines);
        Assert.Contains("[Android] ShowWebView " + Server.BaseUrl + "/udc/app/privacy/?app=xueshuxue  3", AndroidDevice.Lines);

        AndroidDevice.Account = "";
        // Going on as a guest first asks for confirmation; OK leads to a second prompt that
        // suggests signing in, and Cancel there keeps the guest session.
        Do("click UIRoot/UILogin/touristsBtn", "click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");
        Assert.Equal("建议您使用登录", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
        Do("click UIRoot/UITipWindow/Normal/BtnCancel", "wait 3");
        Assert.True(Shown("UIRoot/UIMainMenu/_noLoginObj"));
        Assert.False(ProxyPlayer.Instance.IsLogin);
    }

    [Fact]
    public void SigningInOnTheAccountPageMovesTheGuestsLessonRecordsIntoTheAccount()
    {
        BootToMainMenu();
        // Saves a local lesson record with 3 done topics before any sign-in, so the record can
        // only reach the server through the sign-in.
        ProxyGame.Instance.TeachArchive.SaveLevelArchive(new LevelArchiveData(ELEVELTYPE.Normal, "1_1", "1", "1", 0) { TopicCount = 3 });
        OpenAccountPage();
        Do("click " + Page + "_unloginPannel/_btnLogin", "wait 2");

        Assert.Equal("ID:" + Player.Uid, TextAt(Page + "_loginPannel/_txtUid"));
        // The record is moved rather than copied and then lost: the server now holds the 3 topics,
        // the local "TeachArchive" key is gone, and the client still counts 3.
        Assert.Equal(3, Player.Teach["1_1"].TopicCount);
        Assert.Contains(DeviceEventHandle.Instance.GetDeviceUUID(), Server.State.Devices);
        Assert.False(PlayerPrefs.HasKey("TeachArchive"));
        Assert.Equal(3, ProxyGame.Instance.TeachArchive.GetAlreadyDoneTopicCount());
    }

    [Fact]
    public void TheProfileIsKeptAndReloadedFromTheServerAtTheNextStart()
    {
        SignInAtBoot();
        string uid = ProxyPlayer.Instance.CurrentUserInfo.Id;
        // The paid mark is set only on the server, so the permanent due date seen after the
        // restart can only come from reloading the profile there.
        Server.MarkUserPaid(uid);

        Restart();
        Boot(8);
        // No login screen after the restart means the saved token signed the player in by itself.
        Assert.Null(EngineHost.Find("UIRoot/UILogin"));
        OpenAccountPage();
        Assert.Equal("ID:" + uid, TextAt(Page + "_loginPannel/_txtUid"));
        Assert.Equal("课程期限：永久有效", TextAt(Page + "_loginPannel/_payInfoPannel/_txtDueDate"));
    }

    [Fact]
    public void AccountPageLogsOutAndSignsInASecondPlayer()
    {
        SignInAtBoot();
        string first = "ID:" + ProxyPlayer.Instance.CurrentUserInfo.Id;
        OpenAccountPage();
        Assert.Equal("已微信登录", TextAt(Page + "_loginPannel/_txtLoginType"));
        // A freshly signed-in player has not paid, so the due date is empty.
        Assert.Equal("", TextAt(Page + "_loginPannel/_payInfoPannel/_txtDueDate"));
        Do("click " + Page + "_loginPannel/_payInfoPannel/_btnCoupon");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.CouponListPage));
        UIManager.Instance.CloseUI(EUITYPE.CouponListPage);

        // Cancel on the logout confirmation is what logs out.
        Do("click " + Page + "_loginPannel/_btnLogout", "click UIRoot/UITipWindow/Normal/BtnCancel", "wait 1");
        Assert.True(Shown(Page + "_unloginPannel/_btnLogin"));
        Assert.False(Shown(Page + "_loginPannel/_payInfoPannel/_btnCoupon") || Shown(Page + "_loginPannel/_headDisplayer/_headImg"));
        // Logging out also drops the coupons loaded for the first account.
        Assert.Empty(ProxyCoupon.Instance.CouponList);

        AndroidDevice.Account = "alice";
        Do("click " + Page + "_unloginPannel/_btnLogin", "wait 2");
        Assert.NotEqual(first, TextAt(Page + "_loginPannel/_txtUid"));
        Assert.Equal("ID:" + Player.Uid, TextAt(Page + "_loginPannel/_txtUid"));
        // The second sign-in, under a different device account, creates a second server user
        // instead of reusing the first one.
        Assert.Equal(2, Server.State.Users.Count);
    }

    [Fact]
    public void EditingTheProfileSendsNickSexAndBirthdayToTheServer()
    {
        SignInAtBoot();
        OpenAccountPage();
        // The emoji in the typed nickname is expected to be dropped. The drag on the year column
        // moves the date picker, and the "frames 2" steps let it settle before OK is pressed.
        Do("click " + Page + "_loginPannel/_btnEdit", "type " + Edit + "_inputNick 小明😀", "click " + Edit + "_toggleGirl",
            "click " + Edit + "_btnSetBirthday", "frames 2", "drag " + Edit + "_datePannel/Year 0 -80", "frames 2",
            "click " + Edit + "_datePannel/OkBtn", "click " + Edit + "_btnSave", "wait 1");

        DateTime now = DateTime.Now;
        Assert.Equal("小明", Player.Nick);
        Assert.Equal("2", Player.Sex);
        // The birthday is stored as year-month-day with month and day as plain integers (no
        // leading zero), four years before today's date.
        Assert.Equal((now.Year - 4) + "-" + now.Month + "-" + now.Day, Player.Birthday);
        Assert.Equal("小明", TextAt(Page + "_loginPannel/_txtNick"));
        // Sex "2" on the server is shown as the girl's title, and the four-year-old birthday is
        // shown as the age.
        Assert.Equal("小公主", TextAt(Page + "_loginPannel/_txtSex"));
        Assert.Equal("4岁", TextAt(Page + "_loginPannel/_txtAge"));
    }

    [Fact]
    public void ABirthdayBeforeThePickersFirstYearIsChangedToAYearPicked()
    {
        SignInAtBoot();
        ProxyPlayer.Instance.CurrentUserInfo.Birthday = "1998-5-6";
        OpenAccountPage();
        Do("click " + Page + "_loginPannel/_btnEdit", "type " + Edit + "_inputNick 小明",
            "click " + Edit + "_btnSetBirthday", "frames 2", "drag " + Edit + "_datePannel/Year 0 -80", "frames 2",
            "click " + Edit + "_datePannel/OkBtn", "click " + Edit + "_btnSave", "wait 1");

        // A stored birthday older than the picker's first year keeps its month and day, but the
        // year becomes the one picked by the same drag.
        Assert.Equal("2001-5-6", Player.Birthday);
    }

    [Fact]
    public void TaskBoardEditRefusesAnEmptyNicknameAndSavesNickAndSex()
    {
        SignInAtBoot();
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_btnUserInfo", "wait 2",
            "click UIRoot/UITask/_editorInfoBtn", "click UIRoot/UITask/_editUser/_btnSave");
        Assert.Contains("[Android] MakeToast 昵称不能为空", AndroidDevice.Lines);
        Assert.True(Shown("UIRoot/UITask/_editUser"));

        Do("type UIRoot/UITask/_editUser/_inputNick 小红", "click UIRoot/UITask/_editUser/_toggleGirl",
            "click UIRoot/UITask/_editUser/_btnSave", "wait 1");
        Assert.Equal("小红", TextAt("UIRoot/UITask/_nameTxt"));
        Assert.Equal("2", Player.Sex);
    }

    [Fact]
    public void AnIconChosenThroughTheHeadDressEntryIsSavedAndShown()
    {
        SignInAtBoot();
        OpenAccountPage();
        Do("click " + Page + "_loginPannel/_btnEdit", "click " + Edit + "_btnHeadDress", "wait 1",
            "click UIRoot/UIHeadDress/DefaultHeadView/Mask/Container/2/_btn", "click UIRoot/UIHeadDress/_okBtn", "wait 1");

        Assert.Equal("3", Player.Icon);
        Assert.Contains("[Android] MakeToast 修改成功", AndroidDevice.Lines);
        Assert.Equal("head_3", EngineHost.Find(Edit + "_headDisplayer/_headImg").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void BindingAndUnbindingAMobileNumberTakesTheCodeTheServerSent()
    {
        SignInAtBoot();
        OpenAccountPage();
        Do("click " + Page + "_loginPannel/_btnBind", "wait 1");
        // AskCode runs inside this string expression, so the code is requested and read from the
        // server before the code field is typed.
        Do("type " + Bind + "_codeIpf " + AskCode("13800138000"), "click " + Bind + "_okBtn", "wait 1");
        // The page masks the middle four digits of the bound number.
        Assert.Equal("已绑定138****8000", TextAt(Page + "_loginPannel/_btnUnBind/_txtBindPhone"));
        Assert.Equal("13800138000", Player.Mobile);

        Do("click " + Page + "_loginPannel/_btnUnBind", "wait 1");
        // Unbinding needs a new code for the same number, and BtnCancel on the confirmation then
        // carries the unbind out.
        Do("type " + Bind + "_codeIpf " + AskCode("13800138000"), "click " + Bind + "_okBtn", "click UIRoot/UITipWindow/Normal/BtnCancel", "wait 1");
        Assert.True(Shown(Page + "_loginPannel/_btnBind"));
        Assert.Equal("", Player.Mobile);
    }

    [Fact]
    public void DismissingTheUnbindConfirmationLeavesTheScreenUsable()
    {
        SignInAtBoot();
        OpenAccountPage();
        Do("click " + Page + "_loginPannel/_btnBind", "wait 1");
        Do("type " + Bind + "_codeIpf " + AskCode("13800138000"), "click " + Bind + "_okBtn", "wait 1");

        Do("click " + Page + "_loginPannel/_btnUnBind", "wait 1");
        // OK on the unbind confirmation backs out, so the number stays bound. The close button
        // must then still remove the bind window.
        Do("type " + Bind + "_codeIpf " + AskCode("13800138000"), "click " + Bind + "_okBtn", "click UIRoot/UITipWindow/Normal/BtnOK", "wait 1");
        Do("click " + Bind + "_closeBtn", "wait 1");
        Assert.Null(EngineHost.Find("UIRoot/UIBindMobile"));
        Assert.Equal("13800138000", Player.Mobile);
    }

    [Fact]
    public void BindingRefusesAMalformedNumberAnEmptyCodeAndAWrongCode()
    {
        SignInAtBoot();
        OpenAccountPage();
        Do("click " + Page + "_loginPannel/_btnBind", "wait 1");
        // A ten-digit number is refused before any request, so the server holds no code for it.
        Assert.Null(AskCode("1380013800"));

        string code = AskCode("13900139000");
        // Without a typed code the OK button is not interactable.
        Assert.False(EngineHost.Find(Bind + "_okBtn").GetComponent<Button>().interactable);
        // Types whichever of two six-digit codes differs from the one the server sent, so the code
        // is always wrong.
        Do("type " + Bind + "_codeIpf " + (code == "111111" ? "222222" : "111111"), "click " + Bind + "_okBtn", "wait 1");
        Assert.Contains("[Android] MakeToast 验证码错误", AndroidDevice.Lines);
        Assert.True(Shown(Bind + "_okBtn"));
        Assert.Equal("", Player.Mobile);
    }

    [Fact]
    public void ATokenTheServerNoLongerKnowsIsLoggedOutAfterTheNextStartWithTheLoginOffered()
    {
        SignInAtBoot();
        // Changing the token on the server's record makes the client's saved token unknown at the
        // next start.
        Player.Pauth = "revoked";

        Restart();
        Boot(8);
        Assert.Equal("登录信息已失效\n请重新登录", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));
        Assert.False(ProxyPlayer.Instance.IsLogin);
        Assert.True(Shown("UIRoot/UIMainMenu/_noLoginObj"));

        // Pressing OK on the expired-login notice offers the login, and the logged-in part of the
        // main menu is shown afterwards.
        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 2");
        Assert.True(Shown("UIRoot/UIMainMenu/_loginedObj"));
    }
}
