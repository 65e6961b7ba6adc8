using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The game's LiquidPendulum and CloudAndroid.</summary>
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

    [Fact]
    public void SavedGameFromTheCloudIsMergedAndEqualValuesAreLeftAlone()
    {
        using (var play = new Play().Saved("Level", 12, "infBest", 5, "Perfect", "0011"))
        {
            string cloud = Path.Combine(play.Folder, "cloud");
            Directory.CreateDirectory(cloud);
            File.WriteAllText(Path.Combine(cloud, "Game.sav"), "{\"Level\":20,\"infBest\":5,\"Perfect\":\"1100\"}");
            play.Start(cloud).Do("frames 120", "exit SplashFinish");
            Assert.Equal(12, SaveManager.GetInt("Level"));
            Assert.Equal(20, PlayerPrefs.GetInt("OverrideSave"));
            Assert.StartsWith("1111", SaveManager.GetString("Perfect"));
            Assert.Equal(0, play.Game.GetBestInfiniteScore());

            File.WriteAllText(Path.Combine(cloud, "Game.sav"), "{\"Level\":12,\"infBest\":8,\"Perfect\":\"\"}");
            CloudAndroid.LoadFromCloud("Game");
            Assert.Equal(8, SaveManager.GetInt("infBest"));
            Assert.Equal(8, play.Game.GetBestInfiniteScore());
        }
    }
}
