/*
 * Tests the pause menu and other UI through sessions that At starts at a given furthest level with
 * the tutorial seen. Private fields of the UI, the Game and the board are read by reflection to
 * see texts, images and active objects, and the State line and said lines show the rest. The tests
 * cover pause blur and kept mute, the skip button, level select wrap and held-arrow repeat,
 * hold-to-reset, when the rate prompt appears and what its answers do, language choice, the back
 * button quit dialog, and opened links.
 */
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>The menus: pause, level select, reset progress, rate prompt, language, back button and quit, and links.</summary>
public class MenuTests
{
    const string Ask = "call UIRateItNow.AttemptRateItNow", Hold = "call HoldDownButton.downState true";

    static void Has(Play p, string t) => Assert.Contains(t, p.State);

    /// <summary>
    /// The field is found by name, public or not. A wrong name gives a null field and so throws.
    /// </summary>
    static T Get<T>(object o, string f) => (T)o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// Level and seenTutorial go first, then any extra key/value pairs, and the session is begun.
    /// </summary>
    static Play At(int level, params object[] more) => new Play().Saved(new object[] { "Level", level, "seenTutorial", 1 }.Concat(more).ToArray()).Begin();
    static string Selected(Play p) => Get<Text>(p.Game.UI, "m_currentLevelText").text;
    static bool Shown(Play p, string f) => Get<GameObject>(p.Game.UI, f).activeSelf;
    static string Board(Play p) => Get<Text>(Get<BackingBoard>(p.Game, "m_backingBoard"), "m_levelText").text;
    static int Dialogs(Play p) => p.Lines.Count(l => l.StartsWith("dialog: "));
    static Image Fill() => Get<Image>(Object.FindObjectOfType(typeof(HoldDownButton)), "m_filledImage");
    static bool Blur(Play p) => p.Game.Camera.GetComponent<BlurOptimized>().enabled;
    /// <summary>
    /// The sum is zero only when both the master and the playlist volume are zero.
    /// </summary>
    static float Volume() => MasterAudio.MasterVolumeLevel + MasterAudio.PlaylistMasterVolume;

    /// <summary>
    /// Steps frames until the selected level text changes, capped at 100, and returns how many
    /// frames that took.
    /// </summary>
    static int Step(Play p) { string s = Selected(p); int n = 0; for (; Selected(p) == s && n < 100; n++) EngineHost.Step(); return n; }

    [Fact]
    public void PauseBlursAndMuteIsKept()
    {
        using var p = At(2);
        p.Do("call UI.PauseTime", "call UI.ToggleAudio");
        Has(p, "muted=True language=English paused=True timeScale=0");
        Assert.True(Blur(p) && Shown(p, "m_audioToggleImage"));
        Assert.Equal("$0.99", Get<Text>(p.Game.UI, "m_buyPriceText").text);
        Assert.Equal(0f, Volume());
        p.Do("exit EnableGame");
        Has(p, "paused=False timeScale=1");
        Assert.False(Blur(p));
        // After a restart, mute is still on and the volume is still zero.
        p.Start();
        Assert.True(p.Game.Muted);
        Assert.Equal(0f, Volume());
    }

    /// <summary>
    /// A furthest level of 9 played at 9 can be skipped; replaying 3 cannot; and the 175 row gets
    /// no skip even on its furthest level.
    /// </summary>
    [Theory, InlineData(9, 9, true), InlineData(9, 3, false), InlineData(175, 175, false)]
    public void SkipOnlyOnTheFurthestNonEndlessLevel(int furthest, int level, bool skip)
    {
        using var p = At(furthest);
        p.Game.GoToLevel(level);
        p.Do("call UI.PauseTime");
        Assert.Equal(skip, Get<Button>(p.Game.UI, "m_pauseIAPButton").interactable);
    }

    [Fact]
    public void LevelSelectWrapsAndApplyGoesThere()
    {
        using var p = At(9, "Perfect", "1");
        p.Game.GiveAdAssistChances(3);
        p.Do("call UI.PauseTime", "call UI.SetupCurrentLevel");
        // The level text is one-based, so saved index 9 shows 10.
        Assert.Equal("10", Selected(p));
        Assert.True(Shown(p, "m_levelPerfectStarNotComplete"));
        // Next from the furthest level wraps to 1. Two previous steps then give 10 and 9, and
        // applying lands on level=9 and clears the ad-assist chances.
        p.Do("call UI.NextLevelSelect");
        Assert.Equal("1", Selected(p));
        Assert.True(Shown(p, "m_levelPerfectStar") && !Shown(p, "m_levelPerfectStarNotComplete"));
        p.Do("call UI.PreviousLevelSelect", "call UI.PreviousLevelSelect", "call UI.ApplyLevelSelect", "exit EnableGame", "frames 120");
        Has(p, "level=9 challenge=1 state=Idle");
        Assert.Equal(0, p.Game.GetAdAssistChances());
    }

    [Fact]
    public void HeldArrowRepeatsFasterUntilStopped()
    {
        using var p = At(60);
        p.Do("call UI.PauseTime", "call UI.SetupCurrentLevel", "call UI.StartLeftTimer");
        // Holding left repeats after about 42 frames, then about 12, then 6, and after 17 more
        // repeats it settles at 2 frames.
        Assert.InRange(Step(p), 42, 43);
        Assert.InRange(Step(p), 12, 13);
        Assert.InRange(Step(p), 6, 7);
        for (int i = 0; i < 17; i++) Step(p);
        Assert.Equal(new[] { 2, 2, 2 }, new[] { Step(p), Step(p), Step(p) });
        p.Do("call UI.StopTimer", "frames 60", "call UI.StartRightTimer");
        // 61 minus 23 steps leaves 38, and nothing moves during the 60 frames after stopping. The
        // right arrow starts the slow first repeat again.
        Assert.Equal("38", Selected(p));
        Assert.InRange(Step(p), 42, 43);
        Assert.Equal("39", Selected(p));
    }

    [Theory, InlineData(175, true), InlineData(174, false)]
    public void AllPerfectNeedsEveryLevel(int ones, bool shown)
    {
        // 175 ones show the all-perfect object; 174 ones padded with a 0 do not.
        using var p = At(9, "Perfect", new string('1', ones).PadRight(175, '0'));
        p.Do("call UI.SetupCurrentLevel");
        Assert.Equal(shown, Shown(p, "m_perfectObject"));
    }

    [Fact]
    public void HeldResetStartsOver()
    {
        using var p = At(9, "Perfect", "111", "Reset", 2);
        p.Do("call UI.PauseTime", Hold, "frames 60");
        // After 60 frames the button is only partly filled; 45 more frames complete the reset.
        Assert.InRange(Fill().fillAmount, 0.5f, 0.99f);
        p.Do("frames 45");
        Has(p, "level=1 ");
        Has(p, "furthest=1 perfects=0");
        Assert.Equal(0f, Fill().fillAmount);
        // The saved Reset count goes from 2 to 3, and seenTutorial is deleted, so the tutorial
        // shows again.
        Assert.Equal(3, PlayerPrefs.GetInt("Reset"));
        Assert.False(PlayerPrefs.HasKey("seenTutorial"));
    }

    [Fact]
    public void EarlyReleaseDoesNothing()
    {
        using var p = At(9);
        p.Do(Hold, "frames 60", "call HoldDownButton.downState false", "frames 60");
        Assert.Equal(0f, Fill().fillAmount);
        // The released hold is not credited: 115 frames of the new hold still leave furthest at
        // 10, and 10 more reset it.
        p.Do(Hold, "frames 115");
        Has(p, "furthest=10");
        p.Do("frames 10");
        Has(p, "furthest=1 ");
    }

    [Fact]
    public void LevelFourteenAsksForARating()
    {
        using var p = At(13);
        p.Do("pull 2.5");
        p.Until(() => p.State.Contains("challenge=2 state=Idle"));
        p.Do("pull 2.9");
        Assert.True(p.Until(() => p.Said("dialog: Enjoying the game?")));
        Has(p, "level=15");
        p.Do("dialog Rate it now");
        Assert.True(p.Said("url: market://details?id="));
    }

    [Theory, InlineData(3, 0, 14), InlineData(170, 0, 174), InlineData(20, 30, 30)]
    public void PromptLevel(int level, int earlier, int popAt)
    {
        using var p = earlier == 0 ? At(level) : At(level, "rateTime", 1, "RateNowUpgrade11", earlier);
        // The rows give a prompt at 14 from level 3 (the key stays 0), at 174 from 170, and at a
        // stored 30 from 20. At the start, the key is set to that level only when the level is
        // above 14.
        Assert.Equal(level > 14 ? popAt : 0, PlayerPrefs.GetInt("RateNowUpgrade11"));
        for (int d = 0; d < 2; d++)
        {
            p.Game.GoToLevel(popAt - 1 + d);
            p.Do(Ask);
            // One level before popAt asks nothing; popAt asks once.
            Assert.Equal(d, Dialogs(p));
        }
    }

    [Theory, InlineData("0", true), InlineData("1", false), InlineData("Later", false)]
    public void AnswersPutItOffForGood(string answer, bool store)
    {
        using var p = At(14);
        // Answer 0 opens the store, while 1 and Later do not. Whatever the answer, the second ask
        // in the same session and any ask after a restart show no dialog.
        p.Do(Ask, answer == "Later" ? "dialog Later" : "call UIRateItNow.OnDialogButtonPressed " + answer, Ask);
        Assert.Equal(store, p.Said("url: market://"));
        Assert.Equal(1, Dialogs(p));
        p.Begin().Do(Ask);
        Assert.Equal(0, Dialogs(p));
    }

    [Fact]
    public void SpanishIsShownAndKept()
    {
        using var p = At(9);
        p.Do("call UI.SetLanguage Spanish");
        Assert.Equal("Nivel 10", Board(p));
        p.Begin();
        Has(p, "language=Spanish");
        Assert.Equal("Nivel 10", Board(p));
    }

    [Theory, InlineData("Klingon", true), InlineData("", false)]
    public void UnknownLanguageIsRefused(string language, bool error)
    {
        using var p = At(9);
        p.Game.UI.SetLanguage(language);
        // An unknown name logs an error, an empty one logs nothing, and in both cases English
        // stays on with no Language key saved.
        Assert.Equal(error, p.Said("log: ERROR Unable to find language"));
        Has(p, "language=English");
        Assert.False(PlayerPrefs.HasKey("Language"));
        Assert.Equal("Level 10", Board(p));
    }

    [Fact]
    public void EscapeQuitsToTheBackground()
    {
        using var p = At(2);
        p.Do("key Escape", "dialog Yes");
        Assert.True(p.Said("dialog: Exit | Are you sure you want to quit the game?"));
        Assert.True(p.Said("android: com.unity3d.player.UnityPlayer.currentActivity.moveTaskToBack(True)"));
    }

    [Theory, InlineData(false, 1), InlineData(true, 0)]
    public void BackFiresOnDownOrUpAndNoCloses(bool onUp, int afterDown)
    {
        using var p = At(2);
        ((AndroidBackButton)Object.FindObjectOfType(typeof(AndroidBackButton))).m_fireOnUp = onUp;
        Input.SetKey(KeyCode.Escape, true);
        EngineHost.Step();
        Assert.Equal(afterDown, Dialogs(p));
        Input.SetKey(KeyCode.Escape, false);
        EngineHost.Step();
        Assert.Equal(1, Dialogs(p));
        // No closes the dialog, so the following Yes finds nothing to press and the app is not
        // sent to the background.
        p.Do("dialog No", "dialog Yes");
        Assert.True(p.Said("error: no open dialog has Yes"));
        Assert.False(p.Said("android:"));
    }

    [Fact]
    public void LinksOpen()
    {
        using var p = At(2);
        p.Do("call UI.GoToPublisherPage", "call UI.OpenURL a:1", "call BackingBoard.OpenURL b:2");
        var urls = p.Lines.Where(l => l.StartsWith("url: ")).ToList();
        Assert.StartsWith("url: https://play.google.com/store/search?q=pub:", urls[0]);
        Assert.Equal(new[] { "url: a:1", "url: b:2" }, urls.Skip(1));
    }

    [Theory, InlineData(false, true), InlineData(true, false)]
    public void SpecialLinkFallsBackUnlessLeft(bool leave, bool backup)
    {
        using var p = At(2);
        // The app link opens first. If the app is not left within the next 20 frames, the web link
        // opens as a backup; a pause and resume stop it.
        p.Do("call Game.OpenSpecialURL fb://page/1 https://fb.com/1", "frames 50");
        Assert.True(p.Said("url: fb://page/1") && !p.Said("url: https://fb.com/1"));
        if (leave) p.Do("pause", "resume");
        p.Do("frames 20");
        Assert.Equal(backup, p.Said("url: https://fb.com/1"));
    }
}
