/*
 * Drives the math world screens through scripted clicks, drags and waits, then checks both the UI
 * tree and the player record held by the test server. Each test seeds the server's starting EXP
 * and coins and signs in. It then opens the city list from the main menu and reads results from
 * two places: the Player object, which it also edits between steps to change what the server
 * answers, and sprite names or texts in the UI. The helpers build on each other: OpenLand2 calls
 * OpenCityList, and SaveHouseAndDecoration3 must run on the DIY screen that OpenLand2 leaves open.
 */
using System.IO;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

/// <summary>The math world: the city list and unlocking, the city map, decorating a land (views in src/Resources).</summary>
public class MathWorldTests : GameTest
{
    /// <summary>
    /// Path prefixes that end in a slash, so callers append a child name directly.
    /// </summary>
    private const string List = "UIRoot/UIMathWorldCityList/Cities/";
    private const string Diy = "UIRoot/UIMathWorldDIY/";

    /// <summary>Signs in a player who starts with that EXP and those coins and opens the city list from the main menu.</summary>
    private void OpenCityList(int exp, int coins = 0)
    {
        // Both values are set before SignInAtBoot, so the user created at sign-in starts with
        // them.
        Server.State.StartExp = exp;
        Server.State.StartCoins = coins;
        SignInAtBoot();
        Do("wait 3", "click UIRoot/UIMainMenu/_btnMathWorld", "wait 4");
    }

    /// <summary>Unlocks city 1 and opens the DIY screen of land 2 through the map's guide.</summary>
    private void OpenLand2(int coins)
    {
        // EXP 5 is enough to unlock city 1 (the level-one test below) but not city 2, which shows
        // LV3.
        OpenCityList(5, coins);
        // Clicking city 1 unlocks it and enters its map, and the map's guide button then opens
        // land 2's DIY screen.
        Do("click " + List + "City1/_clickBtn", "wait 8", "click UIRoot/UIMathWorldCityMap/_guidePanel/_guideClickBtn", "wait 5");
    }

    /// <summary>On land 2's DIY screen: builds the guide's house, then drags decoration 3 (12 coins) onto the land and saves.</summary>
    private void SaveHouseAndDecoration3()
    {
        // The drag moves the guide's hand by the given offset onto the land, and OkBtn saves; the
        // decorate tag then swaps the house list for the decoration list.
        Do("drag " + Diy + "Guide/Click -1100 -425", "wait 1", "click " + Diy + "Panel/OkBtn", "wait 2", "click " + Diy + "Tags/DecorateTag", "wait 1");
        // Container child 2 is the third decoration, Decorate3, which the list prices at 12 coins.
        Do("drag " + Diy + "DecorateList/Mask/Container/2 -1300 -450", "wait 1", "click " + Diy + "Panel/OkBtn", "wait 2");
    }

    /// <summary>
    /// The player is stored under this id, and tests edit the returned object directly; a change
    /// made between steps shows up in the next server answer, as the seeded land 3 shows on the
    /// map.
    /// </summary>
    private User Player
    {
        get { return Server.State.Users["10001"]; }
    }

    /// <summary>
    /// Returns null both for an inactive image and for one without a sprite, so Assert.Null covers
    /// hidden slots and empty ones alike.
    /// </summary>
    private static string Picture(string path)
    {
        Image image = EngineHost.Find(path).GetComponent<Image>();
        return image.gameObject.activeInHierarchy && image.sprite != null ? image.sprite.name : null;
    }

    [Fact]
    public void ALevelOnePlayerUnlocksTheFirstCityAndEntersIt()
    {
        OpenCityList(5);
        Assert.Equal("LV3", TextAt(List + "City2/_unlockLevelTxt"));

        Do("click " + List + "City1/_clickBtn", "wait 8");

        // Unlocking city 1 stores it as the only unlocked city and grants six dresses.
        Assert.Equal(new[] { "1" }, Player.UnlockedCities);
        Assert.Equal(6, Player.Dresses.Count);
        Assert.True(Shown("UIRoot/UIMathWorldCityMap/City1(Clone)/Lands/Land1"));
        // Entering the map unloads the city list.
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.MathWorldCityList));

        const string animal = "UIRoot/UIMathWorldCityMap/City1(Clone)/Animals/Animal";
        Transform walker = EngineHost.Find(animal).transform;
        float walked = walker.localPosition.x;
        // Tapping the walking animal stops it on an Idle animation: at 0.5 s after the tap it has
        // moved further right than before, at 0.9 s it has not moved, and by 1.9 s it walks right
        // again with Move.
        Do("wait 1", "click " + animal, "wait 0.5");
        Vector3 stopped = walker.localPosition;
        Spine.AnimationState state = walker.GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState;
        Assert.True(stopped.x > walked && state.GetCurrent(0).Animation.Name.StartsWith("Idle"));
        Do("wait 0.4");
        Assert.Equal(stopped, walker.localPosition);
        Do("wait 1");
        Assert.True(walker.localPosition.x > stopped.x && state.GetCurrent(0).Animation.Name == "Move");
    }

    [Fact]
    public void TheMapBuildsEachLandAsTheServerStoredItAndATapOpensItsDecorating()
    {
        OpenCityList(5, 7);
        Do("click " + List + "City1/_clickBtn", "wait 8", "click UIRoot/UIMathWorldCityMap/_returnBtn", "wait 4");
        // Seeds land 3 while the list is showing: house 1, roof 2, and decoration slot 2 holding
        // decoration 1. The Decorate key is the slot and its value is the decoration, so Deco2
        // shows Decorate1 and Deco1 stays empty.
        Player.Cities["1"]["3"] = new Land { LandId = "3", HouseId = "1", RoofId = "2", Decorate = { ["2"] = "1" } };

        Do("click " + List + "City1/_clickBtn", "wait 8");
        const string land = "UIRoot/UIMathWorldCityMap/City1(Clone)/Lands/Land3/";
        Assert.Equal("House1", Picture(land + "_houseImg"));
        Assert.Equal("Roof2", Picture(land + "_roofImg"));
        Assert.Equal("Decorate1", Picture(land + "Deco2"));
        Assert.Null(Picture(land + "Deco1"));
        Assert.False(Shown("UIRoot/UIMathWorldCityMap/_guidePanel"));

        Do("click UIRoot/UIMathWorldCityMap/City1(Clone)/Lands/Land3", "wait 5");
        Assert.Equal("House1", Picture(Diy + "Guide/Panel/House"));
        // 7 is the coin count given to OpenCityList.
        Assert.Equal("7", TextAt(Diy + "_coinDisplayer/_txtCount"));
    }

    [Fact]
    public void DraggingTheGuidedHouseOntoTheLandAndSavingStoresTheLand()
    {
        OpenLand2(0);
        Assert.True(Shown(Diy + "Guide/Click"));

        Do("drag " + Diy + "Guide/Click -1100 -425", "wait 1", "click " + Diy + "Panel/OkBtn", "wait 2");

        // Dress keys have the form kind:id, with 2 for houses and 3 for decorations in the keys
        // these tests use; after the save, house 2's entry holds 0 and is no longer marked new.
        Assert.Equal("2", Player.Cities["1"]["2"].HouseId);
        Assert.Equal(0, Player.Dresses["2:2"]);
        Assert.DoesNotContain("2:2", Player.NewDresses);
        Assert.Equal("House2", Picture("UIRoot/UIMathWorldCityMap/City1(Clone)/Lands/Land2/_houseImg"));
        Assert.False(Shown(Diy + "Guide"));
    }

    [Fact]
    public void TheListsShowTheUnlockedCitysDressesThoseForEveryCityAndRewardsOnlyWhenOwned()
    {
        OpenCityList(5);
        Do("click " + List + "City1/_clickBtn", "wait 8");
        // Seeded after the map opens but before the DIY screen, which reads it when its lists are
        // built.
        Player.Dresses["2:4"] = 1;
        Do("click UIRoot/UIMathWorldCityMap/_guidePanel/_guideClickBtn", "wait 5");

        const string houses = Diy + "HouseList/Mask/Container/";
        // The guided house 2 comes first with a new tag, then the owned houses 1 and 4, and the
        // list has no fourth item.
        Assert.Equal(new[] { "House2", "House1", "House4" }, new[] { Picture(houses + "0/_dressImg"), Picture(houses + "1/_dressImg"), Picture(houses + "2/_dressImg") });
        Assert.True(Shown(houses + "0/NewTag"));
        Assert.Null(EngineHost.Find(houses + "3"));
        Do("click " + Diy + "Tags/DecorateTag", "wait 1");
        Assert.Equal("Decorate3", Picture(Diy + "DecorateList/Mask/Container/2/_dressImg"));
        Assert.Equal("12", TextAt(Diy + "DecorateList/Mask/Container/2/_coinTxt"));
    }

    [Fact]
    public void ADecorationThePlayerLacksIsBoughtWithCoinsBeforeTheLandIsSaved()
    {
        OpenLand2(12);
        SaveHouseAndDecoration3();

        // 12 coins minus the decoration's price of 12 leaves 0, and the land's slot 1 now holds
        // decoration 3.
        Assert.Equal(0, Player.Coins);
        Assert.Equal("3", Player.Cities["1"]["2"].Decorate["1"]);
        Assert.Equal(0, Player.Dresses["3:3"]);
        Assert.Equal("0", TextAt(Diy + "_coinDisplayer/_txtCount"));
    }

    [Fact]
    public void TooFewCoinsSavesNothingAndLeadsToTheExercises()
    {
        // 11 coins is one short of the 12 the decoration costs.
        OpenLand2(11);
        SaveHouseAndDecoration3();

        Assert.True(Shown(Diy + "CoinTip/Bg/GoExerciseGuide"));
        Assert.Null(Picture(Diy + "Panel/Deco1"));
        Assert.Empty(Player.Cities["1"]["2"].Decorate);
        Assert.Equal(11, Player.Coins);

        Do("click " + Diy + "CoinTip/Bg/GoExerciseBtn", "wait 3");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.ExerciseChoose));
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.MathWorldCityMap));
    }

    [Fact]
    public void APurchaseTheServerRefusesSavesNothing()
    {
        OpenLand2(12);
        // The client still shows the 12 coins it loaded, but the server now holds 3, so the server
        // refuses the purchase and shows a toast.
        Player.Coins = 3;
        SaveHouseAndDecoration3();

        Assert.Contains("[Android] MakeToast 金币不足", AndroidDevice.Lines);
        Assert.Empty(Player.Cities["1"]["2"].Decorate);
        Assert.Null(Picture(Diy + "Panel/Deco1"));
        Assert.False(Shown(Diy + "Panel/OkBtn"));
    }

    [Fact]
    public void ACityAboveThePlayersLevelSendsThePlayerToLearn()
    {
        // With EXP 0 even city 1 is locked, and the tip's OK button leads to the teach level list.
        OpenCityList(0);
        Do("click " + List + "City1/_clickBtn", "wait 1");
        Assert.Equal("等级不够哦，快去学习吧", TextAt("UIRoot/UITipWindow/Normal/TxtContent"));

        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 2");
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.TeachLevelChoose));
        Assert.Empty(Player.UnlockedCities);
    }

    [Fact]
    public void AnUnlockTheServerRefusesLeavesTheCityLocked()
    {
        OpenCityList(5);
        // The list was built while the player had EXP 5, so the client lets the click through and
        // the server, now seeing 0, refuses the unlock.
        Player.Exp = 0;
        Do("click " + List + "City1/_clickBtn", "wait 3");

        Assert.Contains("[Android] MakeToast 等级不够哦，快去学习吧", AndroidDevice.Lines);
        Assert.Empty(Player.UnlockedCities);
        Assert.Equal(MathWorld.CityChooseState.WaitUnLock, EngineHost.Find(List + "City1").GetComponent<MathWorld.CityChooseItem>().State);
        Assert.Null(UIManager.Instance.GetLoadedUI(EUITYPE.MathWorldCityMap));
    }

    [Fact]
    public void AGuestIsAskedToSignInAndThenFindsTheCityOpenToUnlock()
    {
        // Starts as a guest; StartExp is set before the sign-in that the tip offers.
        BootToMainMenu();
        Server.State.StartExp = 5;
        Do("click UIRoot/UITipAd/CloseAdBtn", "click UIRoot/UIMainMenu/_btnMathWorld", "wait 4", "click " + List + "City1/_clickBtn", "wait 1");
        Assert.Equal("登录提示", TextAt("UIRoot/UITipWindow/Normal/TxtTitle"));
        Assert.Equal("LV1", TextAt(List + "City1/_unlockLevelTxt"));

        Do("click UIRoot/UITipWindow/Normal/BtnOK", "wait 4");
        Assert.Equal(MathWorld.CityChooseState.WaitUnLock, EngineHost.Find(List + "City1").GetComponent<MathWorld.CityChooseItem>().State);
        // After sign-in the level label is emptied and the city waits to be unlocked.
        Assert.Equal("", TextAt(List + "City1/_unlockLevelTxt"));
    }

    [Fact]
    public void AComingSoonCityOnlySaysSo()
    {
        OpenCityList(5);
        // Dragging the list 1000 units right brings city 3 into reach.
        Do("drag UIRoot/UIMathWorldCityList 1000 0", "wait 1", "click " + List + "City3/_clickBtn", "wait 1");

        Assert.Contains("[Android] MakeToast 正在努力开发中", AndroidDevice.Lines);
        Assert.Empty(Player.UnlockedCities);
    }

    [Fact]
    public void ALevelThreePlayerUnlocksTheSecondCityAndDecoratesItWithItsOwnDresses()
    {
        OpenCityList(30);
        Do("click " + List + "City1/_clickBtn", "wait 8", "click UIRoot/UIMathWorldCityMap/_returnBtn", "wait 4");
        Do("click " + List + "City2/_clickBtn", "wait 8");
        // Entering city 2 writes its bundle to the data folder, and the bundle's content is its
        // own path plus a newline.
        Assert.Equal("mathworld/city2\n", File.ReadAllText(Path.Combine(DataDir, "Android", "mathworld", "city2")));
        Do("click UIRoot/UIMathWorldCityMap/City2(Clone)/Lands/Land1", "wait 5");
        Do("drag " + Diy + "Guide/Click -1100 -425", "wait 1", "click " + Diy + "Panel/OkBtn", "wait 2");

        Assert.Equal(new[] { "1", "2" }, Player.UnlockedCities);
        Assert.Equal("3", Player.Cities["2"]["1"].HouseId);
        // City 2's DIY screen uses Ground2 and its own house 3.
        Assert.Equal("Ground2", Picture(Diy + "Panel/Ground"));
    }
}
