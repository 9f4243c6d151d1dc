/*
 * Exercises the host parts that mini-game scripts use, by copying a game's files into a bundle
 * folder and playing it through scripted input. Play boots as a guest, copies MiniGames/NAME from
 * the test output folder into bundle g1 and starts the lesson level. PlayExercise signs in, copies
 * the Score game into bundle g101 and starts the free exercise. Assertions read the Result text
 * that scripts append to, local positions, Spine tracks and playing sound clips. Many tests pause
 * with the back button and resume through the tip or pause window to show that input is ignored
 * while paused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using Xunit;

/// <summary>
/// The parts a mini-game's Lua script uses, each driven by the player's input through the host. The games are
/// content a run supplies (MiniGames/NAME: the game prefab's view and its script), played as the free lesson level
/// 1_1 (bundle games/g1) or, for the exercise boards, as the free exercise (bundle games/g101).
/// </summary>
public class MiniGamePartTests : GameTest
{
    /// <summary>
    /// Prefixes for the lesson and exercise game roots and for the tip window; Pencil is the object
    /// the writing part creates under its start and end icons.
    /// </summary>
    private const string Game = "[Game]/GameManager/GameController/LessonGame/";
    private const string Exercise = "[Game]/GameManager/GameController/ExerciseGame/";
    private const string Tip = "UIRoot/UITipWindow/Normal/";
    private const string Pencil = Game + "Writer/[StartEndIconLevel]/Pencil(Clone)";

    /// <summary>Boots to the main menu as a guest, supplies the mini-game as lesson game 1 and starts level 1_1.</summary>
    private void Play(string game)
    {
        BootToMainMenu();
        Supply(game, "g1");
        PlayerPrefs.SetInt("FirstEnter_UITeachLevel", 1);
        CloseAdIfShown();
        Do("click UIRoot/UIMainMenu/_guidePannel/_btnTeach", "wait 5", "click UIRoot/UITeachLevelChoose/_scroller/Mask/Container/5/_btn", "wait 2");
    }

    /// <summary>Signs in, supplies the exercise game and starts the free exercise.</summary>
    private void PlayExercise()
    {
        SignInAtBoot();
        Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1");
        Supply("Score", "g101");
        Do("click UIRoot/UIMainMenu/_btnExercise", "wait 3", "click UIRoot/UIExerciseChoose/_scroller/Mask/Container/0/_btn", "wait 3");
        // Confirms the tip window shown before the exercise round; the score test does the same
        // again after a restart.
        Do("click " + Tip + "BtnOK", "wait 1");
    }

    private void Supply(string game, string bundle)
    {
        // File.Copy without overwrite throws if a file of that name already exists, so each game
        // is supplied once per folder.
        string dir = GameBundleFolder(bundle);
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "MiniGames", game)))
        {
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        }
    }

    private static string Result
    {
        get { return TextAt(Game + "Result"); }
    }

    private static Vector3 At(string path)
    {
        return EngineHost.Find(path).transform.localPosition;
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Allows 0.01 units of error for positions that are still being tweened.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " expected, " + actual + " found");
    }

    private static List<string> Sounds
    {
        // A snapshot of the clips playing at this moment, by name.
        get { return AudioManager.Instance.PlayingSounds.Select(clip => clip.name).ToList(); }
    }

    [Fact]
    public void TapsOnTheApplesAndTheInvisibleNestCountOnceAndNotWhileTheGameIsPaused()
    {
        Play("Tap");
        // The second tap on Apple1 does not count again, and the tap on Apple2 lands while the
        // pause window is up, so only 1 is found.
        Do("click " + Game + "Apple1", "click " + Game + "Apple1", "click UIRoot/UIGameCommon/_btnBack", "wait 1", "click " + Game + "Apple2");
        Assert.Equal("found 1", Result);

        Do("click " + Tip + "BtnOK", "wait 1", "click " + Game + "Apple2", "click " + Game + "Nest", "wait 3");
        Assert.Equal("found 1,2,3", Result);
        // The nest's only Graphic is an Empty4Raycast, which catches taps without drawing
        // anything.
        Assert.IsType<Empty4Raycast>(EngineHost.Find(Game + "Nest").GetComponents<Graphic>().Single());
        Assert.NotNull(UIManager.Instance.GetLoadedUI(EUITYPE.TeachGameOver));
    }

    [Fact]
    public void DraggedFruitLandsOnItsTargetOrGoesBackAndATapIsNoDrop()
    {
        Play("Drag");
        // A tap is reported as a tap rather than a drop, and a drag that misses every target
        // returns the apple to the origin.
        Do("click " + Game + "Apple", "drag " + Game + "Apple 0 -600");
        Assert.Equal(Vector3.zero, At(Game + "Apple"));
        // The pear dropped at (600, -300) snaps to the basket at (600, 0); the last drag of the
        // apple, now on the plate, adds nothing to the result and leaves it at (0, -400).
        Do("drag " + Game + "Apple 0 -400", "drag " + Game + "Pear 600 -300", "drag " + Game + "Apple 600 400");

        Assert.Equal("Apple tapped; Apple back; Apple on plate; Pear in basket; Pear on basket", Result);
        Assert.Equal(new Vector3(0, -400, 0), At(Game + "Apple"));
        Assert.Equal(new Vector3(600, 0, 0), At(Game + "Pear"));
    }

    [Fact]
    public void TheBasketHearsFruitComeInStayAndGoOutButNotWhileTheGameIsPaused()
    {
        Play("Drag");
        // The first drag passes over the basket and out again, and the second ends in it; the stay
        // count then grows by about 30 during the one-second wait.
        Do("drag " + Game + "Apple 1000 0", "drag " + Game + "Apple 600 0", "wait 1");
        Assert.Equal("Apple in basket; Apple out of basket; Apple back; Apple in basket; Apple on basket", Result);
        int stays = int.Parse(TextAt(Game + "Basket/Stays"));
        Assert.InRange(stays, 30, 32);

        Do("click UIRoot/UIGameCommon/_btnBack", "wait 1");
        string paused = TextAt(Game + "Basket/Stays");
        Do("wait 1");
        Assert.Equal(paused, TextAt(Game + "Basket/Stays"));
        Do("click " + Tip + "BtnOK", "wait 1");
        // After resuming, more than 20 stays are added within one second, while the paused second
        // added none.
        Assert.True(int.Parse(TextAt(Game + "Basket/Stays")) > int.Parse(paused) + 20);
    }

    [Fact]
    public void ClockHandsFollowTheFingerCountFullTurnsAndATapIsNoTurn()
    {
        Play("Clock");
        // Each drag gives its path as offset pairs; only turns are reported, so a tap reports a
        // tap and adds no turn.
        Do("click " + Game + "Minute", "drag " + Game + "Minute 0 100 100 0 0 -100");
        Do("drag " + Game + "Hour 0 100 100 0 0 -200 -200 0 0 200 100 0", "drag " + Game + "Minute 100 0 0 100");
        string turns = "Minute tapped; Minute turned -90; Hour turned -360; Minute turned 45";
        Assert.Equal(turns, Result);

        // A drag during the pause adds nothing to the result.
        Do("click UIRoot/UIGameCommon/_btnBack", "wait 1", "drag " + Game + "Hour 0 100 100 0");
        Assert.Equal(turns, Result);
    }

    [Fact]
    public void TheRemoteTurnsTheFocusedHandAStepAPressAndOkEndsTheTurnOnceTheStepIsDone()
    {
        Play("Clock");
        // The first Return comes before the step is done and is ignored, so the hour hand ends
        // after two left steps of 30, which is 60. Up then moves the focus to the minute hand, and
        // one right step gives -30.
        Do("key DownArrow", "key LeftArrow", "key Return", "wait 0.5", "key LeftArrow", "wait 0.5", "key Return");
        Do("key UpArrow", "wait 0.5", "key RightArrow", "wait 0.5", "key Return");

        Assert.Equal("Hour turned 60; Minute turned -30", Result);
        // The remote's tip sits on the hand that has the focus.
        Assert.Equal(EngineHost.Find(Game + "Minute").transform.position, EngineHost.Find(Game + "Remote/Tip").transform.position);
    }

    [Fact]
    public void TheJoystickFliesTheBeeByFingerAndArrowKeysButNotWhileTheGameIsPaused()
    {
        Play("Bee");
        // Dragging the stick 200 units right moves the bee 6 steps, to x 52, and the up arrow adds
        // 10 to y.
        Do("drag " + Game + "Stick 200 0");
        Assert.Equal("bee flew 6 steps", Result);
        Assert.Equal(new Vector3(52, 0, 0), At(Game + "Bee"));
        Do("key UpArrow");
        Assert.Equal(new Vector3(52, 10, 0), At(Game + "Bee"));

        // While paused, neither the arrow key nor a stick drag moves the bee, and the stick's pad
        // is hidden.
        Do("click UIRoot/UIGameCommon/_btnBack", "wait 1", "key RightArrow", "drag " + Game + "Stick 200 0");
        Assert.Equal(new Vector3(52, 10, 0), At(Game + "Bee"));
        Assert.False(Shown(Game + "Stick/Pad"));
    }

    [Fact]
    public void DigitsAreWrittenStrokeByStrokeAndAWrongStrokeStartsOverWithTheWayShown()
    {
        Play("Write");
        Vector3 start = At(Pencil);
        // Drawing the 1 upward is wrong, so the pencil heads back down toward the stroke's start
        // and is more than 20 units lower after 0.25 s.
        Do("drag " + Pencil + " 0 230", "wait 0.25");
        Assert.Equal("wrong stroke of 1", Result);
        Assert.True(At(Pencil).y < start.y - 20);

        Do("wait 1", "drag " + Pencil + " 0 -230");
        // Once the 1 is written, the pencil waits at (-20, 100), where the 4's first stroke
        // begins, and it hides when the 4 is done.
        Assert.Equal(new Vector3(-20, 100, 0), At(Pencil));
        Do("drag " + Pencil + " -60 -120 20 0 150 0", "drag " + Pencil + " 0 -190");
        Assert.Equal("wrong stroke of 1; wrote 1 (41 points); wrote 4 (87 points)", Result);
        Assert.False(Shown(Pencil));
    }

    [Fact]
    public void StarsFillOneARightAnswerFlyingFromTheCardOrFromTheBottom()
    {
        Play("Quiz");
        // Rows of cloned items are addressed with #1, #2 and so on after the clone name.
        string row = Game + "Stars/Row/Item(Clone)#";
        Assert.Equal(new[] { true, true, true }, new[] { 1, 2, 3 }.Select(i => Shown(row + i + "/Dot")));
        Do("wait 1", "click " + Game + "Card1");
        // The first right answer's star starts at the card's world position. The second starts
        // near the bottom centre, which Near checks with a tolerance.
        Assert.Equal(new Vector3(660, 470, 0), EngineHost.Find(Game + "Stars/Fly").transform.position);
        Do("wait 2", "click " + Game + "Card2");
        Near(new Vector3(960, 1.4f, 0), EngineHost.Find(Game + "Stars/Fly").transform.position);
        Do("wait 2");

        // Two right answers fill stars 1 and 2, and the filled slot's dot is hidden.
        Assert.Equal(new[] { true, true, false }, new[] { 1, 2, 3 }.Select(i => Shown(row + i + "/Star")));
        Assert.False(Shown(row + "2/Dot"));
    }

    [Fact]
    public void CoinsFlyInAndTheCountAddsUp()
    {
        Play("Quiz");
        Do("wait 1", "click " + Game + "Card1", "wait 0.85");
        // The coin count is still climbing at 0.85 s (3) and reaches 10 a second later, when the
        // flying coin C3 is hidden.
        Assert.Equal("3", TextAt(Game + "Coins/Count"));
        Do("wait 1");
        Assert.Equal("10", TextAt(Game + "Coins/Count"));
        Assert.False(Shown(Game + "Coins/C3"));
    }

    [Fact]
    public void ExpIconsFlyInAndFillTheBar()
    {
        Play("Quiz");
        Assert.Equal("Lv:1", TextAt(Game + "Exp/Level"));
        Assert.Equal("grade_1", EngineHost.Find(Game + "Exp/Grade").GetComponent<Image>().sprite.name);
        Do("wait 1", "click " + Game + "Card1", "wait 2");
        Assert.Equal("5/15", TextAt(Game + "Exp/Value"));
        // 5 of 15 EXP puts the bar at 1/3, compared to 3 decimal places.
        Assert.Equal(1 / 3f, EngineHost.Find(Game + "Exp/Bar").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void TheTitleTakesOneOfItsPresetColoursEachQuestion()
    {
        Play("Quiz");
        var presets = new[] { "1,0,0", "0,0.5,1", "1,0.5,0" };
        var seen = new List<string> { TextAt(Game + "Title/Shade") };
        for (int i = 0; i < 2; i++)
        {
            // Card1 answers the first question and Card2 the second.
            Do("wait 1", "click " + Game + (i == 0 ? "Card1" : "Card2"), "wait 1");
            seen.Add(TextAt(Game + "Title/Shade"));
        }
        Assert.All(seen, shade => Assert.Contains(shade, presets));
        Color color = EngineHost.Find(Game + "Title").GetComponent<Text>().color;
        // The shade text holds the title colour's r, g and b joined by commas, so the last shade
        // must match the colour now shown.
        Assert.Equal(seen.Last(), string.Format("{0},{1},{2}", color.r, color.g, color.b));
    }

    [Fact]
    public void TheHeroShakesOnItsOwnTrackAtAWrongAnswerAndCheersAfreshAtARightOne()
    {
        Play("Quiz");
        Spine.AnimationState state = EngineHost.Find(Game + "Hero").GetComponent<SkeletonGraphic>().AnimationState;
        Do("wait 1", "click " + Game + "Card2");
        // The wrong answer's shake plays apart from track 0, which stays on idle.
        Assert.Equal("shake", TextAt(Game + "Hero/Pose"));
        Assert.Equal("idle", state.GetCurrent(0).Animation.Name);

        Do("click " + Game + "Card1");
        Assert.Equal("cheer", state.GetCurrent(0).Animation.Name);
        // A right answer plays cheer once on track 0 and leaves track 1 empty.
        Assert.False(state.GetCurrent(0).Loop);
        Assert.Null(state.GetCurrent(1));
    }

    [Fact]
    public void NumbersAreSpokenAsAChainOfClipsThatARightAnswerCutsShort()
    {
        Play("Quiz");
        Do("wait 1", "click " + Game + "Card1", "wait 0.6");
        var spoken = new List<string>();
        for (int i = 0; i < 2; i++)
        {
            // Adds only clips not yet collected, because a clip can still be playing at the next
            // one-second check.
            spoken.AddRange(Sounds.Where(s => s.StartsWith("n") && !spoken.Contains(s)));
            Do("wait 1");
        }
        // The right answer to question 1 is spoken as the chain n10 then n2.
        Assert.Equal(new[] { "n10", "n2" }, spoken);

        Do("click " + Game + "Card2", "wait 0.6");
        spoken.Clear();
        for (int i = 0; i < 5; i++)
        {
            spoken.AddRange(Sounds.Where(s => s.StartsWith("n")));
            Do("wait 1");
        }
        // Question 3 is spoken as a chain of five clips, collected once a second as each one
        // plays.
        Assert.Equal(new[] { "n3", "n100", "n4", "n10", "n7" }, spoken);
        Assert.EndsWith("Q2 says 2.0 s; cards in; right 12 yes; Q3 says 5.0 s; card in", Result);

        Do("click " + Game + "Card1");
        // Answering question 3 stops the whole chain.
        Assert.DoesNotContain(Sounds, s => s.StartsWith("n"));
    }

    [Fact]
    public void AnswerCardsComeUpSlideInAndDropAwayAsTheScriptCalls()
    {
        Play("Quiz");
        Do("wait 1");
        // Both cards come up to y -70, slide down to -250 for question 2, and for question 3 only
        // Card1 comes in at x 0.
        Assert.Equal(new Vector3(-300, -70, 0), At(Game + "Card1"));
        Assert.Equal(new Vector3(300, -70, 0), At(Game + "Card2"));
        Do("click " + Game + "Card1", "wait 1.5");
        Assert.Equal(new Vector3(-300, -250, 0), At(Game + "Card1"));
        Assert.Equal(new Vector3(300, -250, 0), At(Game + "Card2"));
        Do("click " + Game + "Card2", "wait 1.5");

        Assert.Equal(new Vector3(0, -450, 0), At(Game + "Card1"));
        Assert.Equal(new Vector3(300, -450, 0), At(Game + "Card2"));
        Assert.EndsWith("cards up; right 3 yes; Q2 says 2.0 s; cards in; right 12 yes; Q3 says 5.0 s; card in", Result);
        Do("click " + Game + "Card1", "wait 0.6");
        // Answering drops Card2 away, down to y -650, within 0.6 s.
        Assert.Equal(-650, At(Game + "Card2").y);
    }

    [Fact]
    public void TheHandPointsFromThePictureToTheRightCardAfterTheMaskFadesAndGoesAtTheAnswer()
    {
        Play("Quiz");
        Assert.StartsWith("hand sprites 3;", Result);
        Image mask = EngineHost.Find(Game + "Guide/Mask").GetComponent<Image>();
        // The guide mask starts at alpha 0.7 and is at 0.5 shortly after the second answer.
        Assert.Equal(0.7f, mask.color.a, 3);
        Do("wait 3");
        // After the mask fades, the hand sits on the picture at (0, 150) and the guide marks
        // Card1, the right card.
        Assert.Equal(new Vector3(0, 150, 0), At(Game + "Guide/Image/Hand"));
        Assert.Equal(new Vector3(-300, -70, 0), At(Game + "Guide/Image/Guide"));

        Do("click " + Game + "Card1", "wait 2");
        // After the first answer, the hand is moving toward the next right card and is near (150,
        // -50) at 2 s.
        Near(new Vector3(150, -50, 0), At(Game + "Guide/Image/Hand"));
        Do("click " + Game + "Card2", "wait 0.8");
        Assert.Equal(0.5f, mask.color.a, 3);
        Do("click " + Game + "Card1");
        // Tapping the answer while the guide shows ends the guide.
        Assert.False(Shown(Game + "Guide"));
    }

    [Fact]
    public void PicturesAndSoundsComeFromTheProvidersAndAMissingSoundIsReported()
    {
        Play("Quiz");
        Func<string> picture = () => EngineHost.Find(Game + "Picture").GetComponent<Image>().sprite.name;
        Assert.Equal("apple", picture());
        // A wrong then a right answer moves to the next picture, and the missing wrong-answer
        // sound is logged.
        Do("wait 1", "click " + Game + "Card2", "click " + Game + "Card1", "wait 1.5");
        Assert.Equal("pear", picture());
        Assert.Contains("不存在音频资源：oops", Log);

        // After Mute, the right answer's sound is reported missing in the log, and the result
        // records the answer without it.
        Do("click " + Game + "Mute", "click " + Game + "Card2", "wait 1.5");
        Assert.Equal("bee", picture());
        Assert.Contains("wrong 5, no oops sound; right 3 yes;", Result);
        Assert.Contains("; right 12;", Result);
        Assert.Contains("不存在音频资源：yes", Log);
    }

    [Fact]
    public void TheScoreBoardMarksTheFirstScoreAboveTheRecordOnceAndANewRoundClearsIt()
    {
        PlayExercise();
        Text score = EngineHost.Find(Exercise + "Score/Board/Value").GetComponent<Text>();
        // The score starts white and turns to (1, 0.8, 0) with the record sound at the first score
        // above the record.
        Assert.Equal(Color.white, score.color);
        Do("click " + Exercise + "Right");
        Assert.Equal(new Color(1, 0.8f, 0), score.color);
        Assert.Contains("record", Sounds);
        Do("wait 0.9", "click " + Exercise + "Right", "wait 0.2");
        // Each right answer adds 10, and passing the record a second time plays no sound.
        Assert.Equal("20", score.text);
        Assert.DoesNotContain("record", Sounds);

        // Restarting from the pause window and confirming the tip resets the score to 0 and its
        // colour to white.
        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1", "click UIRoot/UIGamePause/_btnRestart", "wait 3", "click " + Tip + "BtnOK", "wait 1");
        Assert.Equal("0", score.text);
        Assert.Equal(Color.white, score.color);
    }

    [Fact]
    public void TheLivesBoardGreysALifeAWrongAnswerAndHidesWhilePaused()
    {
        PlayExercise();
        string row = Exercise + "HP/Row/Heart(Clone)#";
        // Three hearts give a row 150 wide, and each wrong answer greys one heart from the end.
        Assert.Equal(150, EngineHost.Find(Exercise + "HP/Row").GetComponent<RectTransform>().sizeDelta.x);
        Do("click " + Exercise + "Wrong", "click " + Exercise + "Wrong");
        Assert.Equal(new[] { "heart", "heart_gone", "heart_gone" },
            new[] { 1, 2, 3 }.Select(i => EngineHost.Find(row + i).GetComponent<Image>().sprite.name));

        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1");
        Assert.False(Shown(Exercise + "HP/Row"));
        Do("click UIRoot/UIGamePause/_btnContinue", "wait 1");
        Assert.True(Shown(row + "3"));
    }

    [Fact]
    public void TheTopicBoardCountsTheQuestionsAndHidesWhilePaused()
    {
        PlayExercise();
        Assert.Equal("题目：1/5", TextAt(Exercise + "Topic/Board/Text"));
        Do("click " + Exercise + "Right", "click " + Exercise + "Wrong");
        // Each answer, right or wrong, moves on to the next question, so two answers go from
        // question 1 to question 3 of 5.
        Assert.Equal("题目：3/5", TextAt(Exercise + "Topic/Board/Text"));

        Do("click UIRoot/UIExerciseGame/_btnBack", "wait 1");
        Assert.False(Shown(Exercise + "Topic/Board"));
        Do("click UIRoot/UIGamePause/_btnContinue", "wait 1");
        Assert.True(Shown(Exercise + "Topic/Board/Text"));
    }
}
