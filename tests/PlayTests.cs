/*
 * Plays the core loop from a fresh or seeded save: a flick by pull or by raw touch gestures,
 * goals, misses, crashes, level completion, the new shake card, bar building and the goal glow.
 * The helpers find live scene objects by type and name. The level and challenge numbers in the
 * State line are one-based and are polled with Wait or Until.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The flick, challenge outcomes, level complete, level building and the goal highlight.</summary>
public class PlayTests
{
    private static string Idle(int level, int challenge) { return "level=" + level + " challenge=" + challenge + " state=Idle"; }

    private static T[] All<T>() where T : Object { return Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

    private static int FilledDots()
    {
        // A progress dot counts as filled when its clone's alpha is exactly 1.
        return All<Image>().Count(d => d.name == "DotTemplate(Clone)" && d.color.a == 1);
    }

    private static SpriteRenderer Glow() { return All<SpriteRenderer>().Single(s => s.name == "Glow"); }

    /// <summary>
    /// The goal top colour is the second material of the mesh under the single Glow sprite.
    /// </summary>
    private static Color GoalTop() { return Glow().transform.parent.GetComponent<MeshRenderer>().materials[1].color; }

    private static bool Live(string name) { return All<GameObject>().Any(o => o.name == name); }
    private static bool Shown(Play play, string name) { return play.Game.UI.transform.FindChild("PopupParent").FindChild("PopUp").FindChild(name).gameObject.activeSelf; }

    [Fact]
    public void PullZoomsClicksSlidesIntoTheGoalCelebratesWipesAndLoadsTheNextLevelSaved()
    {
        using (var play = new Play().Begin())
        {
            float background = play.Game.GetBackground().transform.localPosition.x;
            play.Do("pull 2.5");
            // The pull zooms the camera past 3 and shifts the background.
            Assert.True(play.Game.Camera.orthographicSize > 3f);
            Assert.True(play.Game.GetBackground().transform.localPosition.x > background);
            Assert.True(play.Said("anim: PowerArrow(Clone) PopIn"));
            Assert.True(play.Said("sound: PullbackClick") && play.Said("sound: WhooshMedium"));
            play.Wait("state=NextLevelBarOff");
            // The shake stops in the goal, which glows fully, and the popup shows the perfect
            // star.
            Assert.InRange(play.Shake.transform.position.x, 5.5f, 6.5f);
            Assert.Equal(1f, Glow().color.a, 3);
            Assert.True(play.Said("anim: PopupParent Show"));
            Assert.True(Shown(play, "PerfectStar"));
            GameObject old = play.Game.GetBackground();
            // The whole level slides left, the old background is destroyed, and level 2 starts,
            // with index 1 saved and index 0 perfected.
            Assert.True(play.Until(() => play.Levels.transform.localPosition.x < -5f));

            Assert.True(play.Until(() => old == null));
            play.Wait(Idle(2, 1));
            Assert.Equal(1, SaveManager.GetInt("Level"));
            Assert.True(play.Levels.HasUserPerfectedLevel(0));
        }
    }

    [Theory]
    [InlineData("touch 288 348", "drag 900 348", "release")]
    [InlineData("touch 288 348", "release", "touch 288 348", "release", "touch 288 348", "release")]
    [InlineData("touch 150 348", "drag 0 348", "drag 0 348", "drag 0 348", "drag 0 348", "release")]
    public void ForwardDragThreeTapsOrLeftEdgePullShowTheHandInsteadOfAFlick(params string[] gesture)
    {
        using (var play = new Play().Begin())
        {
            play.Do(gesture).Do("frames 60");
            Assert.Single(play.Lines, l => l == "anim: TutorialHand Show");
            Assert.False(play.Said("sound: Whoosh"));
            Assert.Contains("state=Idle shake=(1.50, -1.00)", play.State);
            Assert.Equal(2.8125f, play.Game.Camera.orthographicSize, 3);
        }
    }

    [Fact]
    public void GoalFillsItsDotAndMovesTheShakeToTheNextStart()
    {
        using (var play = new Play().Saved("Level", 1, "seenTutorial", 1).Begin())
        {
            play.Do("pull 2.5");
            // Challenge 1's goal moves the shake back to the start of challenge 2 and fills one
            // dot while the level is still perfect.
            play.Wait(Idle(2, 2));
            Assert.Contains("shake=(1.50, -1.00)", play.State);
            Assert.True(play.Said("event: Slide:Target:2:1"));
            Assert.Equal(1, FilledDots());
            Assert.True(play.Levels.IsCurrentLevelPerfect());
        }
    }

    [Fact]
    public void MissResetsTheShakeKeepingFoamDepthAndCostsThePerfectStar()
    {
        using (var play = new Play().Begin())
        {
            // The short pull stops between the goals and triggers a reset.
            play.Do("pull 1.5");
            play.Wait("state=MilkshakeResetting");
            Assert.InRange(play.Shake.transform.position.x, 2.8f, 3.6f);
            Transform foam = All<Rigidbody2D>().Single(b => b.name == "Foam").transform;
            while (play.State.Contains("state=MilkshakeResetting"))
            {
                // The foam keeps its depth of -0.1 on every frame of the reset, and only one foam
                // body exists afterwards.
                Assert.Equal(-0.1f, foam.position.z, 4);
                play.Do("frames 1");
            }
            play.Wait(Idle(1, 1));
            Assert.Single(All<Rigidbody2D>(), b => b.name == "Foam");
            Assert.True(play.Said("event: Slide:Missed:1:1"));
            Assert.False(play.Levels.IsCurrentLevelPerfect());

            play.Do("pull 2.5");
            play.Wait("state=NextLevelBarOff");
            // Completing the level after a miss shows the default text instead of the star, and no
            // perfect is counted.
            Assert.False(Shown(play, "PerfectStar"));
            Assert.True(Shown(play, "DefaultText"));
            play.Wait(Idle(2, 1));
            Assert.Equal(0, play.Levels.GetPerfectCount());
        }
    }

    [Fact]
    public void FallShattersPopsTheDotsOneByOneAndRestartsTheLevel()
    {
        using (var play = new Play().Saved("Level", 2, "seenTutorial", 1).Begin())
        {
            // Two right arrows move to challenge 3, with two dots already filled.
            play.Do("key RightArrow", "key RightArrow");
            play.Wait(Idle(3, 3));
            Assert.Equal(2, FilledDots());
            play.Do("pull 5");
            Assert.True(play.Until(() => play.Said("event: Slide:Crash:3:3")));
            Assert.True(play.Shake.transform.position.x > 14f);
            Assert.True(play.Said("sound: SmashGlassMedium"));
            Assert.True(Live("BreakParticle(Clone)"));
            play.Do("frames 1");
            // The frame after the crash, the camera has moved from its resting position.
            Assert.NotEqual(new Vector3(5, 0, -10), play.Game.Camera.transform.localPosition);

            // The dots empty one at a time while the fail effect plays, and then challenge 1
            // returns without an ad.
            Assert.True(play.Until(() => FilledDots() == 1));
            Assert.Contains("state=RemovingChallengeProgress", play.State);
            Assert.True(Live("FailEffect(Clone)"));
            Assert.True(play.Until(() => FilledDots() == 0));
            play.Wait(Idle(3, 1));
            Assert.False(play.Said("anim: Pause showAd"));
        }
    }

    [Theory]
    [InlineData(9, -1, 2.8f, true, 11, 0)]
    [InlineData(12, 9, 2.8f, false, 11, 1)]
    [InlineData(174, -1, 2.3f, false, 176, 0)]
    public void NewShakeCardAfterEveryFifthLevelNotOnReplaysNorBeforeEndless(int saved, int replay, float pull, bool card, int next, int replays)
    {
        using (var play = new Play().Saved("Level", saved, "seenTutorial", 1).Begin())
        {
            if (replay >= 0) play.Do("call Game.GoToLevel " + replay, "frames 100");
            play.Do("pull " + pull);
            Assert.True(play.Until(() => play.Said("anim: PopupParent Show")));
            play.Do("frames 120");
            Assert.Equal(card, play.Said("anim: Pause newShake"));
            if (card) play.Do("call UI.ResumeTime");
            Assert.True(play.Until(() => play.State.Contains("level=" + next + " challenge=") && play.State.Contains("state=Idle")));
            Assert.Equal(replays, PlayerPrefs.GetInt("Replay"));
            Assert.Equal(System.Math.Max(saved, next - 1), SaveManager.GetInt("Level"));
        }
    }

    [Fact]
    public void BarMovesInThenTheShakeStandsOnItAndThePlatformMoves()
    {
        using (var play = new Play().Saved("Level", 7, "seenTutorial", 1).Start())
        {
            Transform bar = play.Levels.transform.FindChild("Bar");
            // The bar starts 15 to the right, slides in to 0, and the shake rests at the ray's bar
            // height.
            Assert.Equal(15f, bar.localPosition.x, 3);
            play.Do("frames 120", "exit SplashFinish", "frames 80");
            Assert.Equal(0f, bar.localPosition.x, 3);
            Assert.Equal(play.Levels.RayCast(1.5f, -1), play.Shake.transform.position.y, 3);

            Transform moving = bar.FindChild("Collider1");
            // Starting min at 1 and max at 0 means the platform must really reach both ends during
            // the 240 frames; the fixed group stays at 0.
            float min = 1, max = 0;
            for (int i = 0; i < 240; i++)
            {
                play.Do("frames 1");
                min = Mathf.Min(min, moving.localPosition.x);
                max = Mathf.Max(max, moving.localPosition.x);
            }
            Assert.True(min < 0.05f && max > 0.95f);
            Assert.Equal(0f, bar.FindChild("Collider0").localPosition.x);
        }
    }

    [Fact]
    public void GoalGlowsWhileTheShakeIsInItAndFadesWhenItLeaves()
    {
        using (var play = new Play().Begin())
        {
            play.Do("pull 5");
            Assert.True(play.Until(() => Glow().color.a > 0.05f));
            // While the shake is in the goal, the top uses the highlight colour. Once the shake
            // passes x 7, the glow fades to 0 within 30 frames and the top returns to the Goal
            // type's colour.
            Assert.Equal(play.Levels.m_properties.m_goalHighlightBarTopColor, GoalTop());
            Assert.True(play.Until(() => play.Shake.transform.position.x > 7f));
            Assert.True(Glow().color.a > 0f);
            Assert.True(play.Until(() => Glow().color.a == 0f, 30));
            Assert.Equal(play.Levels.GetObjectType("Goal").m_barTopColor, GoalTop());
        }
    }
}
