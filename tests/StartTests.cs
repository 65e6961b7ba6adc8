/*
 * Tests how a run begins. A player with no save gets the splash, sign-in and a paused tutorial. A
 * save resumes at the next level with its stats. A saved level past the end is clamped to the
 * endless level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The start from a save, the splash and the new player's tutorial.</summary>
public class StartTests
{
    [Fact]
    public void NewPlayerGetsTheTutorialWithTimePausedAndThenWaitsOnLevelOne()
    {
        using (var play = new Play().Start())
        {
            play.Do("frames 120");
            Assert.True(play.Said("sound: SplashAnimation"));
            play.Do("exit SplashFinish");
            Assert.True(play.Said("social: signed in"));
            // The tutorial stops the game by setting the time scale to 0.
            Assert.True(play.Game.UI.IsPaused());
            Assert.Equal(0f, Time.timeScale);
            play.Do("exit EnableGame", "frames 60");
            Assert.False(play.Game.UI.IsPaused());
            Assert.Contains("level=1 challenge=1 state=Idle shake=(1.50, -1.00)", play.State);
        }
    }

    [Fact]
    public void SaveAtLevelTwelveStartsAtLevelThirteenWithItsPerfectsAndSlides()
    {
        using (var play = new Play().Saved("Level", 12, "Perfect", "1101", "Slides", 30, "seenTutorial", 1))
        {
            play.Start().Do("frames 120", "exit SplashFinish", "frames 80");
            Assert.False(play.Game.UI.IsPaused());
            // Level indexes start at 0, so a saved level of 12 gives active index 12, shown as
            // level 13.
            Assert.Equal(12, play.Levels.ActiveLevelIndex);
            Assert.Equal(3, play.Levels.GetPerfectCount());
            play.Do("pull 1");
            // One pull adds a slide to the 30 that were saved, and the leaderboard gets 31.
            Assert.True(play.Said("social: score LEADERBOARD_ID_SLIDES 31"));
        }
    }

    [Fact]
    public void SavedLevelPastTheLastIsClampedToTheEndlessLevelOnARandomChallenge()
    {
        using (var play = new Play().Saved("Level", 200, "infBest", 9))
        {
            play.Start();
            Assert.Equal(Scene.EndlessLevel, play.Levels.ActiveLevelIndex);
            Assert.True(play.Levels.IsInfiniteLevel());
            Assert.Equal(9, play.Game.GetBestInfiniteScore());
            // The endless level's challenge is expected to match the value returned by
            // `NextRandomLevel`.
            Assert.Equal(play.Levels.NextRandomLevel(), play.Levels.ActiveChallengeIndex);
        }
    }
}
