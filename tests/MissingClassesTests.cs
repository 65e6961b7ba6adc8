/*
 * Checks that the shake's LiquidPendulum stays undrained for 60 frames while upright, drains
 * within 60 frames at a 30-degree tilt, and stops draining at that tilt once its fill is set to
 * 0.2.
 */
using UnityEngine;
using Xunit;

/// <summary>The game's LiquidPendulum.</summary>
public class MissingClassesTests
{
    [Fact]
    public void TiltedCupPastWhatItsFillHoldsDrainsAndALevelOneDoesNot()
    {
        using (var play = new Play().Saved("seenTutorial", 1))
        {
            play.Start().Do("frames 120", "exit SplashFinish", "frames 80");
            LiquidPendulum liquid = play.Shake.GetComponent<LiquidPendulum>();
            Assert.False(play.Until(liquid.DrainedThisFrame, 60));
            play.Shake.transform.rotation = Quaternion.Euler(0, 0, 30);
            Assert.True(play.Until(liquid.DrainedThisFrame, 60));
            liquid.SetFillLevel(0.2f);
            play.Do("frames 2");
            Assert.False(play.Until(liquid.DrainedThisFrame, 60));
        }
    }
}
