/*
 * Walks the first start of a fresh install from the privacy prompt to the guest main menu, and
 * checks that the start-up screens are unloaded and the privacy consent is kept in PlayerPrefs.
 */
using UnityEngine;
using UnityFramework;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootGoesThroughPrivacyStartAdAndGuestPromptToTheMainMenu()
    {
        Boot(2);
        Assert.True(Shown("UIRoot/UIPrivacy"));
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 2");
        Assert.True(Shown("UIRoot/UIStartAd/CloseAdBtn"));
        // The start ad is not clicked; within these six seconds it gives way to the login screen.
        Do("wait 6");
        Assert.True(Shown("UIRoot/UILogin/touristsBtn"));
        Do("click UIRoot/UILogin/touristsBtn", "click UIRoot/UITipWindow/Normal/BtnCancel", "wait 3");

        Assert.True(Shown("UIRoot/UIMainMenu/_btnExercise"));
        Assert.True(Shown("UIRoot/UIMainMenu/_noLoginObj"));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.UpdateRes));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.StartAd));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.Login));
        Assert.True(PlayerPrefs.HasKey("Privacy"));
    }
}
