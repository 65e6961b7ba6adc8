/*
 * Tests sound feedback, debug keys, the clock and small scene helpers by driving a `Play` and
 * reading live components. Private fields are read by reflection through `F`. `Live` picks the
 * running copy of a named component and skips objects under a root named `Assets`. Angles are
 * compared by `Same` modulo 360, so wrapped Euler values still match.
 */
using System;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.SetPropertyUtility;
using Xunit;

public class SoundAndHelpersTests
{
    /// <summary>
    /// Reads a private instance field by name. A misspelt name makes `GetField` return null and the
    /// call throw.
    /// </summary>
    static object F(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    static T Live<T>(string name) where T : Component => EngineHost.AllComponents().OfType<T>().First(c => c.name == name && c.transform.root.name != "Assets");
    static Play Level(int level) => new Play().Saved("Level", level, "seenTutorial", 1).Begin();
    /// <summary>
    /// Wraps the angle difference into [-180, 180) before comparing. For a = 0 and b = 360, (-360 %
    /// 360 + 540) % 360 - 180 = 0, so they match. For 359 and 1, the result is -2, so they do not.
    /// </summary>
    static bool Same(float a, float b) => Math.Abs(((a - b) % 360 + 540) % 360 - 180) < 0.01f;

    [Fact]
    public void SlideSoundFollowsSpeedPausesAndStopsOnLock()
    {
        using var p = Level(0);
        p.Do("pull 2.5", "frames 20");
        var voice = Live<SoundGroupVariation>("Slide1");
        var slide = voice.VarAudio;
        float speed = p.Shake.GetComponent<Rigidbody2D>().velocity.magnitude;
        var audio = p.Game.AudioController;
        // The sliding voice must carry the controller's volume and pitch for the shake's current
        // speed, to two decimal places.
        Assert.Equal(audio.GetVolumeForSliding(speed), slide.volume, 2);
        Assert.Equal(audio.GetPitchForSliding(speed), slide.pitch, 2);
        p.Do("call UI.PauseTime", "frames 2");
        Assert.True(slide.isPaused);
        p.Do("call UI.ResumeTime", "frames 2");
        Assert.False(slide.isPaused);
        // Once the shake stops and the next level starts, the slide voice must fall silent within
        // 400 frames.
        Assert.True(p.Until(() => !voice.IsPlaying, 400));
        Assert.Contains("state=NextLevel", p.State);
    }

    [Fact]
    public void GoalHumRisesInTheGoalFadesAfterTheShakeLeavesAndStopsWithTheShake()
    {
        using var p = Level(0);
        // A pull of 3.2 carries the shake into the goal and out past x = 6.5. The hum must rise
        // above 0.05 volume while the shake is there, then stop.
        p.Do("pull 3.2");
        Assert.True(p.Until(() => EngineHost.AllComponents().OfType<SoundGroupVariation>().Any(v => v.name == "GoalShineHum" && v.VarAudio.volume > 0.05f), 120));
        var hum = Live<SoundGroupVariation>("GoalShineHum");
        Assert.True(p.Until(() => !hum.IsPlaying, 300));
        Assert.True(p.Shake.transform.position.x > 6.5f);
        p.Wait("state=Idle");
        p.Lines.Clear();
        // Skipping to the next level with key L while the hum may be running must log its stop.
        p.Do("pull 2.5", "frames 60", "key L");
        Assert.True(p.Said("sound: GoalShineHum stop") && p.Levels.ActiveLevelIndex == 1);
    }

    [Theory]
    [InlineData(3, false, "ShakeSlideIce_03 vol=0.29")]
    [InlineData(4, false, "ShakeTap1_05_general vol=0.29")]
    [InlineData(0, true, "Slide1 vol=0.00")]
    public void IceMudAndMutedSlideSounds(int level, bool muted, string sound)
    {
        // Level 3 expects the ice slide sound and level 4 the tap sound, while muting on level 0
        // keeps the slide sound playing at volume 0.
        using var p = Level(level);
        if (muted) p.Do("call UI.ToggleAudio");
        p.Do("pull 2.5", "frames 40");
        Assert.True(p.Said("sound: " + sound));
    }

    [Fact]
    public void SpillShowsOnTheTiltedSideAndLandingHitFollowsVerticalSpeed()
    {
        using var p = Level(0);
        ParticleSystem left = Live<ParticleSystem>("SpillLeft"), right = Live<ParticleSystem>("SpillRight");
        // A tilt of +30 degrees must spill on the right only; after that spill ends, -40 degrees
        // must spill on the left only.
        p.Shake.transform.rotation = Quaternion.Euler(0, 0, 30);
        p.Do("frames 5");
        Assert.True(right.isPlaying && !left.isPlaying);
        Assert.True(p.Until(() => !right.isPlaying, 120));
        p.Shake.transform.rotation = Quaternion.Euler(0, 0, -40);
        p.Do("frames 5");
        Assert.True(left.isPlaying && !right.isPlaying);

        Rigidbody2D body = p.Shake.GetComponent<Rigidbody2D>();
        body.position = new Vector2(1.5f, -0.5f);
        p.Do("frames 2");
        // The expected landing hit logs volume 0.50 for a downward speed of 0.5.
        body.velocity = new Vector2(0, -0.5f);
        Assert.True(p.Until(() => p.Said("sound: ShakeTap1_05_general vol=0.50 pitch=1.00"), 120));
    }

    [Fact]
    public void DebugKeysMoveLevelsAndChallengesResetAndOfferAnAd()
    {
        using var p = Level(1);
        // The challenges of levels 11 and 12 are cleared before key K moves on from level 11
        // (index 11 of `m_levels`), which the test expects to leave it on challenge 1.
        foreach (int i in new[] { 11, 12 }) p.Levels.m_levels[i].m_challenges.Clear();
        p.Do("key L", "frames 120", "key K", "frames 120");
        Assert.Contains("level=11 challenge=1", p.State);
        p.Do("key J", "frames 120", "key RightArrow", "frames 120", "key RightArrow", "frames 120");
        Assert.Contains("level=2 challenge=2", p.State);
        p.Do("key LeftArrow", "frames 120");
        Assert.Contains("level=2 challenge=1", p.State);
        // Key R must reset to level 1 with furthest 1, and key A must pause and play the ad
        // animation.
        p.Do("key R", "frames 120", "key A", "frames 2");
        Assert.Matches("level=1 challenge=1 .* furthest=1 ", p.State);
        Assert.True(p.Said("anim: Pause showAd") && p.Game.UI.IsPaused());
    }

    [Fact]
    public void PowerSweepLogsOutcomeSharesWhenStoppedOrDone()
    {
        using var p = Level(0);
        // The first stop of the sweep must report everything as stopped. The later full sweep's
        // line must show three percentages that each start with a digit from 1 to 9, so none of
        // them is zero.
        p.Do("key G", "frames 400", "key G", "frames 300", "key G");
        Assert.True(p.Said("log: 100.00% stopped, 0.00% fell, 0.00% goal, "));
        p.Until(() => p.Lines.Count(l => l.EndsWith("% goal, ")) == 2, 20000);
        Assert.Matches(@"^log: ([1-9][0-9.]*% \w+, ){3}$", p.Lines.Last(l => l.EndsWith("% goal, ")));
    }

    [Fact]
    public void DigitsFlickAtOneThirdEntriesHideBoardPartAndLogoAndBTakesAShot()
    {
        using var p = Level(0);
        // Counts how many of two objects are active: the backing board's first child and the
        // background logo.
        Func<int> shown = () => new[] { ((Component)F(p.Game, "m_backingBoard")).transform.GetChild(0), ((GameObject)F(p.Game, "m_background")).transform.FindChild("Logo") }
            .Count(t => t.gameObject.activeSelf);
        // Entering options twice and the shake screen twice leaves both shown. One more of each
        // hides both.
        p.Do("call UI.OptionsEntered", "call UI.OptionsEntered", "call UI.ShakeEntered", "call UI.ShakeEntered");
        Assert.Equal(2, shown());
        p.Do("call UI.OptionsEntered", "call UI.ShakeEntered");
        Assert.Equal(0, shown());
        // Typing the digits 0, 2 and 5 sets the debug force to 0.25. A second 0 must apply force
        // and advance the level, and both objects must stay hidden.
        p.Do("key Alpha0", "key Alpha2", "key Alpha5", "frames 30");
        Assert.Equal(0.25f, p.Shake.DebugForce(), 3);
        p.Do("key Alpha0");
        Assert.True(p.Until(() => p.Levels.ActiveLevelIndex == 1, 600) && shown() == 0 && p.Said("log: Adding 299.99997 force"));
        p.Do("key L", "frames 2", "key B");
        Assert.True(shown() == 0 && p.Said("log: screenshot /Users/devuser/Desktop/STS"));
    }

    [Fact]
    public void ClockSetsTheTimeAfterItsCountdownAndOnResume()
    {
        using var p = Level(0);
        // The big hand sits at -6 degrees per minute, and the little hand at half a degree per
        // minute of the 12-hour day. At 3:30 that is -180 and -(180 + 30) / 2 = -105.
        Transform big = Live<RectTransform>("BigHand"), little = Live<RectTransform>("LittleHand");
        // The hands were set at most a minute ago, so they show this minute or the one before.
        Func<bool> right = () => { var now = DateTime.Now; return new[] { now, now.AddMinutes(-1) }.Any(t => Same(big.eulerAngles.z, -6f * t.Minute) && Same(little.eulerAngles.z, -(t.Hour % 12 * 60 + t.Minute) / 2f)); };
        // A rotation of 0.25 degrees matches no time, because the big hand lands only on multiples
        // of 6 and the little hand only on multiples of 0.5.
        Action wrong = () => big.rotation = little.rotation = Quaternion.Euler(0, 0, 0.25f);
        Assert.True(right());
        wrong();
        // After 3000 frames the clock must still show the wrong rotation, and within 600 more it
        // must reset itself.
        p.Do("frames 3000");
        Assert.False(right());
        p.Do("frames 600");
        Assert.True(right());
        // A 60-second countdown keeps the timer from firing in the next frame, so only the resume
        // can put the hands right.
        Scene.Set(Live<Clock>("Clock"), "m_timeToUpdate", 60f);
        wrong();
        p.Do("pause", "resume", "frames 1");
        Assert.True(right());
    }

    [Fact]
    public void SceneHelpersDoTheirOneThing()
    {
        using var p = new Play().Saved("seenTutorial", 1).Start();
        Camera main = Live<Camera>("Main Camera"), ui = Live<Camera>("UI Camera");
        main.transform.localPosition = ui.transform.localPosition = new Vector3(0, 0, -10);
        ui.orthographicSize = 1;
        p.Do("frames 120", "exit SplashFinish", "frames 60", "call UI.PauseTime");
        // Each helper must have set its value: the main camera's x, the UI camera's x and
        // orthographic size, and the shake's centre of mass.
        Assert.True(main.transform.localPosition == new Vector3(5, 0, -10) && ui.transform.localPosition.x == 0 && Math.Abs(ui.orthographicSize - 2.8125f) < 1e-4
            && p.Shake.GetComponent<Rigidbody2D>().centerOfMass == new Vector2(0, 0.3f));
        Assert.True(Live<RectTransform>("MainPanel").gameObject.activeSelf && !Live<RectTransform>("HelpPanel").gameObject.activeSelf);
        Assert.StartsWith("Mascot", Live<Image>("Mascot").sprite.name);
        float speed = Live<Animator>("Dancer").speed;
        Assert.True(speed >= 0.8f && speed <= 1.2f && speed != 1);

        Transform credits = Live<RectTransform>("Credits");
        p.Do("call ToggleImage.Toggle Credits");
        Assert.True(credits.gameObject.activeSelf);
        // After the toggle the credits must no longer be in their name order.
        Assert.NotEqual("Credit1Credit2Credit3Credit4", string.Concat(credits.Cast<Transform>().Select(t => t.name)));
        p.Do("call ToggleImage.Toggle Credits");
        Assert.False(credits.gameObject.activeSelf);

        Transform swirl = Live<RectTransform>("LoadingSwirl");
        float z = swirl.eulerAngles.z;
        // The pop effect must survive while time is paused and be destroyed soon after time
        // resumes. A destroyed Unity object tests false.
        var effect = GameObject.Instantiate((GameObject)F(p.Game, "m_popEffect"));
        p.Do("frames 70");
        Assert.True(Same(z + 60, swirl.eulerAngles.z) && effect);
        p.Do("call UI.ResumeTime", "frames 55");
        Assert.True(effect);
        p.Do("frames 10");
        Assert.False(effect);

        p.Do("call Shakeopedia.Populate", "scroll 2", "frames 2");
        Transform content = Live<RectTransform>("Content");
        // After scrolling to page 2, only the shown page's first child is active. Scrolling back
        // to page 1 turns its first child on again.
        Assert.True(!content.GetChild(1).GetChild(0).gameObject.activeSelf && content.GetChild(2).GetChild(0).gameObject.activeSelf);
        p.Do("scroll 1", "frames 2");
        Assert.True(content.GetChild(1).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void ChartboostSettingsReachTheAndroidBridge()
    {
        using var p = new Play().Saved().Start();
        ChartboostConfig.Instance.setAppId("id1");
        ChartboostConfig.Instance.setAppSignature("sig1");
        // Setting the ad app id and signature must each reach the Android bridge as a logged call.
        string bridge = "android: com.supersonic.unity.androidbridge.AndroidBridge.getInstance().setChartboostApp";
        Assert.True(p.Said(bridge + "Id(id1)") && p.Said(bridge + "Signature(sig1)"));
    }

    [Fact]
    public void SetPropertyUtilitySetsOnlyChanges()
    {
        Color c = Color.red;
        int i = 3;
        string s = null;
        // Each setter returns false and leaves the value alone when the new value equals the old
        // one, including null for null. Otherwise it assigns the new value and returns true.
        Assert.False(SetColor(ref c, Color.red) || SetStruct(ref i, 3) || SetClass(ref s, null));
        Assert.True(SetColor(ref c, Color.white) && c.b == 1);
        Assert.True(SetStruct(ref i, 4) && i == 4);
        Assert.True(SetClass(ref s, "a") && s == "a" && !SetClass(ref s, "a"));
    }
}
