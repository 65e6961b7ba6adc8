/*
 * Tests the shake book, shot sharing, leaderboards and achievements by seeding saved prefs,
 * starting a scripted `Play` and asserting on the lines it logs and on the scene objects it
 * builds. The helpers find UI parts by name prefix under the single `Shakeopedia` object. The
 * book's `Content` holds one extra page before the shake cards, so card `i + 1` shows group `i`.
 * Tests that need the book call `Opened`, which fills it once before any asserts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Shakeopedia, screenshot sharing, leaderboards and achievements.</summary>
public class SocialTests
{
    /// <summary>
    /// Depth-first search that returns the first transform in child order whose name starts with
    /// `name`, checking `t` itself first. It returns null if nothing matches, so `Text` and
    /// `GetComponent` calls on a missing part throw.
    /// </summary>
    private static Transform Part(Transform t, string name)
    {
        return t.name.StartsWith(name) ? t : t.Cast<Transform>().Select(c => Part(c, name)).FirstOrDefault(f => f != null);
    }

    private static Transform Book { get { return ((Component)Object.FindObjectOfType(typeof(Shakeopedia))).transform; } }
    private static Transform Card(int page) { return Part(Book, "Content").GetChild(page); }
    private static string Text(Transform t, string name) { return Part(t, name).GetComponent<Text>().text; }

    /// <summary>
    /// Compares only red, green and blue within 1e-4 and ignores alpha. Unity's `Color` addition
    /// does not clamp, so an expected colour such as `Color.white + group colour` may have channels
    /// above 1, like the locked stripe's (1, 2, 1).
    /// </summary>
    private static void Same(Color e, Color a) { Assert.Equal(new[] { e.r, e.g, e.b }, new[] { a.r, a.g, a.b }, (x, y) => System.Math.Abs(x - y) < 1e-4f); }
    private static string[] Social(Play play) { return play.Lines.Where(l => l.StartsWith("social:")).ToArray(); }

    /// <summary>
    /// Saves the level and the seen-tutorial flag so the tutorial does not pause the game, then
    /// fills the book and runs one frame so its cards exist before any lookup.
    /// </summary>
    private static Play Opened(int level)
    {
        return new Play().Saved("Level", level, "seenTutorial", 1).Begin().Do("call Shakeopedia.Populate", "frames 1");
    }

    [Fact]
    public void ShakeopediaCountsUnlockedShakesAndSharesCardOnScreen()
    {
        using (var play = Opened(12))
        {
            // The share happens while page 3 is on screen, so card 3 is the visible card.
            play.Do("scroll 3", "frames 1", "call ShakeCard[3].Share", "frames 1");
            Assert.Equal("3/35", Text(Book, "Count") + "/" + Text(Book, "Total"));
            Assert.True(play.Said("event: Share:Shakeopedia"));
            Assert.True(play.Said("share: Look at the shake I just unlocked! | http://share.example/app | image 512x512"));
        }
    }

    [Fact]
    public void UnlockedCardsNamedColouredNumberedLockedOnesGreyedUntappable()
    {
        using (var play = Opened(12))
        {
            LevelManager levels = play.Levels;
            Transform open = Card(3), locked = Card(4);
            Assert.Equal("Strawberry Swirl", Text(open, "Title"));
            Assert.Equal("Level 11", Text(open, "Level"));
            Assert.StartsWith("Shake3(", Part(open, "ImageParent").GetChild(0).name);
            // Card 3 is the fourth child of `Content`; after the one leading page, it shows group
            // 2, so its colours come from group 2.
            Same(Color.white + levels.GetColor1ForGroup(2), Part(open, "Stripe").GetComponent<Image>().color);
            Same(levels.GetColor2ForGroup(2), Part(open, "MenuLogo").GetComponent<MeshRenderer>().materials[1].color);

            Assert.Equal("Locked Shake", Text(locked, "Title"));
            Assert.Equal("Reach level 16 to unlock", Text(locked, "Recipe"));
            Assert.StartsWith("LockedShake", Part(locked, "ImageParent").GetChild(0).name);
            // The expected locked stripe has a green of 2, which only an unclamped sum can give;
            // `Same` checks it exactly within tolerance.
            Same(new Color(1, 2, 1), Part(locked, "Stripe").GetComponent<Image>().color);
            Same(Color.blue, Part(locked, "MenuLogo").GetComponent<MeshRenderer>().materials[1].color);
            Assert.False(Part(locked, "ShareButton").GetComponent<Button>().interactable);
        }
    }

    [Fact]
    public void PopulateAgainReplacesCardsAndFollowsFurthestLevel()
    {
        using (var play = Opened(4))
        {
            Assert.Equal("1", Text(Book, "Count"));
            // Reaching a further level and then filling the book again must raise the count. The
            // child count staying at `1 + GroupCount` shows that the old cards were replaced, not
            // appended.
            play.Do("pull 3.5", "frames 400", "exit EnableGame", "frames 60", "call Shakeopedia.Populate", "frames 1");
            Assert.Equal("2", Text(Book, "Count"));
            Assert.Equal(1 + Scene.GroupCount, Part(Book, "Content").childCount);
            Assert.Equal("Chocolate Dream", Text(Card(2), "Title"));
            Assert.Equal("Locked Shake", Text(Card(3), "Title"));
        }
    }

    [Fact]
    public void ShareButtonShowsOnlyOnPagesUpToTheFurthestGroup()
    {
        using (var play = Opened(12))
        {
            GameObject button = Part(Book, "TapToShareButton").gameObject;
            // Returning to page 1 after page 4 checks that the button comes back, not just that it
            // hides once. Pages 0 to 3 reach the furthest unlocked group when the saved level is
            // 12.
            foreach (int page in new[] { 0, 3, 4, 1 })
            {
                play.Do("scroll " + page, "frames 1");
                Assert.Equal(page <= 3, button.activeSelf);
            }
        }
    }

    [Fact]
    public void OffScreenCardSharesNothingNewShakeCardSharesAsNewShake()
    {
        using (var play = Opened(12))
        {
            // Card 4 is locked and card 2 is not on the current page 3, so neither call may share
            // or send an event.
            play.Do("scroll 3", "frames 1", "call ShakeCard[4].Share", "call ShakeCard[2].Share", "frames 2");
            Assert.False(play.Said("share:") || play.Said("event: Share"));
            // Card 0 is not on page 3 either, yet it is expected to share, logged under the
            // NewShake event, and to be the only share so far.
            play.Do("call ShakeCard[0].Share", "frames 1");
            Assert.True(play.Said("event: Share:NewShake"));
            Assert.Single(play.Lines, l => l.StartsWith("share:"));
        }
    }

    [Fact]
    public void ScreenshotHidesUIForTheFrameAndSharesLocalizedText()
    {
        using (var play = new Play().Saved("seenTutorial", 1).Begin())
        {
            // The UI camera goes off at once so the shot has no UI, and it must be back on two
            // frames later.
            play.Do("call UI.TakeScreenshot");
            Assert.False(play.Game.UICamera.enabled);
            play.Do("frames 2");
            Assert.True(play.Game.UICamera.enabled);
            Assert.Matches(@"^share: .+ #milkshakes \| http://bit.ly/1ULOhDp \| image 1920x1080$", play.Lines.Single(l => l.StartsWith("share:")));
        }
    }

    /// <summary>
    /// Each row crops to 16:9. At 1440x1080 the height becomes 1440 / 16 * 9 = 810, so top and
    /// bottom are cut. At 2560x1080 the width becomes 1080 / 9 * 16 = 1920, so the sides are cut.
    /// </summary>
    [Theory]
    [InlineData(1440, 1080, "Crop top and bottom", "image 1440x810")]
    [InlineData(2560, 1080, "Crop left and right", "image 1920x1080")]
    public void ScreenshotIsCroppedToSixteenByNine(int width, int height, string log, string image)
    {
        using (var play = new Play().Saved("seenTutorial", 1).Begin())
        {
            Screen.width = width; Screen.height = height;
            play.Do("call UI.TakeScreenshot", "frames 2");
            Assert.True(play.Said("log: " + log));
            Assert.EndsWith(image, play.Lines.Single(l => l.StartsWith("share:")));
        }
    }

    [Fact]
    public void LeaderboardsAndAchievementsOpenNewLevelReported()
    {
        using (var play = new Play().Saved("seenTutorial", 1).Begin())
        {
            play.Do("call UI.OpenLeaderboards", "call UI.OpenAchievements", "pull 2.5", "frames 400");
            // In xUnit's `Subset`, the first set is the superset. The three listed lines must all
            // appear among the social lines, and other social lines, such as a sign-in, may appear
            // too.
            Assert.Subset(Social(play).ToHashSet(), new[] { "social: leaderboards shown", "social: achievements shown", "social: score LEADERBOARD_ID_LEVEL 2" }.ToHashSet());
        }
    }

    [Fact]
    public void SignedOutReportsNothingAndSignsInToOpenTheUIs()
    {
        // A saved cancelled sign-in keeps the player signed out. Reaching a level reports nothing,
        // and opening either UI first signs in, in the exact order checked below.
        using (var play = new Play().Saved("seenTutorial", 1, "cancelledAuthentication", 1).Begin())
        {
            play.Do("pull 2.5", "frames 400");
            Assert.Equal(1, play.Game.GetMaxLevelVisited());
            Assert.False(play.Said("social:"));
            play.Do("call UI.OpenLeaderboards", "call UI.OpenAchievements");
            Assert.Equal(new[] { "social: signed in", "social: leaderboards shown", "social: achievements shown" }, Social(play));
        }
    }

    [Fact]
    public void SignInReportsPerfectsAndBestThenOnlyARisingBest()
    {
        // At start the sign-in reports the perfects count from the saved Perfect string and the
        // saved endless best of 1.
        using (var play = new Play().Saved("Level", 175, "seenTutorial", 1, "Perfect", "1101", "infBest", 1).Begin())
        {
            Assert.True(play.Said("social: score LEADERBOARD_ID_PERFECTS 3"));
            Assert.True(play.Said("social: score LEADERBOARD_ID_INFINITE 1"));
            play.Lines.Clear();
            // The first call does not beat the saved best of 1, so nothing is reported. The second
            // raises the best to 2, which is both reported and saved under `infBest`.
            play.Do("call Game.AddInfiniteScore");
            Assert.False(play.Said("social:"));
            play.Do("call Game.AddInfiniteScore");
            Assert.Equal(new[] { "social: score LEADERBOARD_ID_INFINITE 2" }, Social(play));
            Assert.Equal(2, PlayerPrefs.GetInt("infBest"));
        }
    }

    [Fact]
    public void LevelAchievementGivenOnceAcrossStartsOnlyInShippingBuild()
    {
        using (var play = new Play().Saved("seenTutorial", 1).Begin())
        {
            play.Do("call Game.GoToLevel 5", "frames 60");
            Assert.True(play.Said("social: achievement ACHIEVEMENT_ID_LEVEL_5 100"));
            // Starting again in the same `Play` and reaching level index 5 still reports the
            // score, here level 6, but must not grant the level achievement a second time.
            play.Begin().Do("call Game.GoToLevel 5", "frames 60");
            Assert.True(play.Said("social: score LEADERBOARD_ID_LEVEL 6"));
            Assert.False(play.Said("social: achievement"));
        }
        using (var play = new Play().Saved("seenTutorial", 1).Begin())
        {
            // Clearing the shipping flag by reflection must keep achievements from being sent
            // while scores are still reported.
            Scene.Set(play.Game, "m_shippingBuild", false);
            play.Do("call Game.GoToLevel 20", "frames 60");
            Assert.True(play.Said("social: score LEADERBOARD_ID_LEVEL 21"));
            Assert.False(play.Said("social: achievement"));
        }
    }

    [Fact]
    public void AllGroupsWithLastShakeEndlessWithLastLevel()
    {
        using (var play = new Play().Saved("Level", 169, "seenTutorial", 1).Begin())
        {
            // From saved level 169, two pulls must finish all groups and earn that achievement
            // without the endless one.
            play.Do("pull 2.5", "frames 300", "pull 2.8", "frames 300");
            Assert.True(play.Said("social: achievement ACHIEVEMENT_ID_ALL_GROUPS 100"));
            Assert.False(play.Said("social: achievement ACHIEVEMENT_ID_INFINITE"));
        }
        using (var play = new Play().Saved("Level", 174, "seenTutorial", 1).Begin())
        {
            play.Do("pull 2.3");
            // From saved level 174, one pull reaches the endless level, and the unlock must be the
            // only achievement line logged.
            Assert.True(play.Until(() => play.Levels.IsInfiniteLevel()));
            Assert.Equal("social: achievement ACHIEVEMENT_ID_INFINITE_UNLOCKED 100", Assert.Single(Social(play), l => l.Contains("achievement")));
        }
    }
}
