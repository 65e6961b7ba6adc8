/*
 * Runs the cloud saved game end to end. Each Play gets a local save folder and a "cloud" folder
 * holding a Game.sav JSON file, which the host loads at the start and writes after slides. The
 * helpers build that folder, read it back and flick the shake until it is idle again, so every
 * assertion runs between settled slides. The tests cover how cloud values merge into local keys
 * and the jump dialog with its Change and Stay answers. They also cover the periodic reload, a
 * pending jump kept in OverrideSave, and the start migrations that use up OverrideSave and
 * Level_b3.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The cloud save: the Play Games saved game, its merge, the jump dialog and the start migrations.</summary>
public class CloudSaveTests
{
    /// <summary>
    /// Only the end of the dialog line is matched, so any title before " | " passes, but the
    /// question and both button labels must match exactly.
    /// </summary>
    private static bool JumpOffered(Play play) { return play.Lines.Any(l => l.StartsWith("dialog: ") && l.EndsWith(" | Your cloud save has a further level. Go there now? | Change / Stay")); }

    /// <summary>Flicks and waits until the shake waits on the bar again.</summary>
    private static void Slide(Play play, float pull)
    {
        // The invariant culture keeps the decimal point as "." whatever the machine's locale is,
        // so the command text is the same everywhere.
        play.Do("pull " + pull.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Waiting for Idle makes the next slide start only after this one has settled, including
        // any change of level or reset.
        play.Wait("state=Idle");
    }

    private static string CloudSave(string cloud) { return File.ReadAllText(Path.Combine(cloud, "Game.sav")); }

    /// <summary>
    /// The cloud folder sits inside the Play's own folder, so Dispose deletes it too. Calling this
    /// again overwrites Game.sav in place, which is how a test makes another device's write appear.
    /// </summary>
    private static string WriteCloud(Play play, string json)
    {
        string cloud = Path.Combine(play.Folder, "cloud");
        Directory.CreateDirectory(cloud);
        File.WriteAllText(Path.Combine(cloud, "Game.sav"), json);
        return cloud;
    }

    [Fact]
    public void DeviceBehindOnTheSameAccountIsOfferedTheJumpAfterASlideAndChangeGoesThere()
    {
        using (var a = new Play())
        using (var b = new Play())
        {
            // Device a writes into b's cloud folder, so both sessions share one file as if they
            // were on the same account.
            string cloud = Path.Combine(b.Folder, "cloud");
            a.Saved("Level", 8).Begin(cloud);
            Slide(a, 2.5f);
            Slide(a, 3f);
            Slide(a, 2.3f);
            Assert.Equal(9, a.Levels.ActiveLevelIndex);
            // The ninth perfect character is 1, so the level a has just finished (index 8) reached
            // the cloud as perfected.
            Assert.StartsWith("{\"Level\":9,\"infBest\":0,\"Perfect\":\"000000001", CloudSave(cloud));

            b.Saved("Level", 2).Begin(cloud);
            Assert.True(b.Said("cloud: loaded Game"));
            // At the start, b loads the further cloud level but neither asks nor moves; the offer
            // only comes after its first slide.
            Assert.False(b.Said("dialog:"));
            Assert.Equal(2, SaveManager.GetInt("Level"));
            Slide(b, 1.5f);
            Assert.True(JumpOffered(b));
            // The 120 frames let the level load finish. After that, the active level, the furthest
            // visited level and the saved Level all read 9, and no pending override is left
            // behind.
            b.Do("dialog Change", "frames 120");
            Assert.Equal(9, b.Levels.ActiveLevelIndex);
            Assert.Equal(9, b.Game.GetMaxLevelVisited());
            Assert.Equal(9, SaveManager.GetInt("Level"));
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));
        }
    }

    [Fact]
    public void NewDeviceSkipsOneSaveWhenTheJumpIsOfferedAndStayKeepsTheCloudLevelWithAForcedSave()
    {
        // Saved() with no keys makes a device with no earlier progress.
        using (var play = new Play().Saved())
        {
            string cloud = WriteCloud(play, "{\"Level\":9,\"infBest\":0,\"Perfect\":\"\"}");
            play.Begin(cloud);
            Slide(play, 2.5f);
            Assert.True(JumpOffered(play));
            Assert.Equal(1, play.Levels.ActiveLevelIndex);
            // The goal's save is skipped; the perfect and the level reached are saved.
            Assert.Equal(2, play.Lines.Count(l => l.StartsWith("cloud: saved")));
            // Until the player answers, the cloud holds the local level 1 and its perfect,
            // overwriting the 9 that was there.
            Assert.StartsWith("{\"Level\":1,\"infBest\":0,\"Perfect\":\"1", CloudSave(cloud));
            play.Lines.Clear();
            // Stay forces a save that writes the cloud's 9 back to both the cloud and the local
            // Level key. The player stays on level index 1, but 9 now counts as visited.
            play.Do("dialog Stay");
            Assert.True(play.Said("cloud: saved Game"));
            Assert.StartsWith("{\"Level\":9,", CloudSave(cloud));
            Assert.Equal(9, SaveManager.GetInt("Level"));
            Assert.Equal(1, play.Levels.ActiveLevelIndex);
            Assert.Equal(9, play.Game.GetMaxLevelVisited());
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));

            play.Lines.Clear();
            // After Stay, the next slide saves normally again.
            Slide(play, 2.5f);
            Assert.Equal(1, play.Levels.ActiveChallengeIndex);
            Assert.True(play.Said("cloud: saved Game"));
        }
    }

    [Fact]
    public void LowerCloudLevelAndBestLeaveTheLocalOnesAndOfferNoJump()
    {
        using (var play = new Play().Saved("Level", 12, "infBest", 7))
        {
            // Local values 12 and 7 are both higher than the cloud's 9 and 3, so neither is
            // replaced.
            play.Begin(WriteCloud(play, "{\"Level\":9,\"infBest\":3,\"Perfect\":\"\"}"));
            Assert.True(play.Said("log: JCloud!"));
            Slide(play, 1.5f);
            Assert.False(play.Said("dialog:"));
            Assert.Equal(12, SaveManager.GetInt("Level"));
            Assert.Equal(7, SaveManager.GetInt("infBest"));
            // The Game's in-memory best reads 0 even though 7 is saved. Only a best taken from the
            // cloud, as in the next test, also updates it.
            Assert.Equal(0, play.Game.GetBestInfiniteScore());
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));
        }
    }

    [Fact]
    public void CloudBestIsTakenWhenThereIsNoLocalOne()
    {
        using (var play = new Play().Saved("Level", 3))
        {
            play.Begin(WriteCloud(play, "{\"Level\":3,\"infBest\":4,\"Perfect\":\"\"}"));
            Assert.Equal(4, SaveManager.GetInt("infBest"));
            Assert.Equal(4, play.Game.GetBestInfiniteScore());
        }
    }

    [Fact]
    public void CloudPerfectsAreMergedAndEqualValuesAreLeftAlone()
    {
        using (var play = new Play().Saved("Level", 12, "infBest", 5, "Perfect", "0011"))
        {
            // The perfect strings merge by OR: 0011 and 1100 give 1111. Level and best are equal,
            // so the in-memory best stays 0 and no override is set.
            play.Begin(WriteCloud(play, "{\"Level\":12,\"infBest\":5,\"Perfect\":\"1100\"}"));
            Assert.StartsWith("1111", SaveManager.GetString("Perfect"));
            Assert.Equal(0, play.Game.GetBestInfiniteScore());
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));
        }
    }

    [Fact]
    public void EveryFifthSlideLoadsTheCloudAgainAndOffersTheOtherDevicesLevel()
    {
        using (var play = new Play().Saved("Level", 12))
        {
            string cloud = WriteCloud(play, "{\"Level\":12,\"infBest\":0,\"Perfect\":\"\"}");
            play.Begin(cloud);
            // The file is changed after the start, as if another device had reached level 30.
            WriteCloud(play, "{\"Level\":30,\"infBest\":0,\"Perfect\":\"\"}");
            // Four slides do not reload the cloud; the fifth does. It then stores 30 as a pending
            // OverrideSave and offers the jump.
            for (int i = 0; i < 4; i++) Slide(play, 1.5f);
            Assert.Equal(1, play.Lines.Count(l => l.StartsWith("cloud: loaded")));
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));
            Slide(play, 1.5f);
            Assert.Equal(2, play.Lines.Count(l => l.StartsWith("cloud: loaded")));
            Assert.Equal(30, PlayerPrefs.GetInt("OverrideSave"));
            Assert.True(JumpOffered(play));
        }
    }

    [Fact]
    public void JumpLeftPendingWhenTheAppClosesIsAppliedAtTheNextStart()
    {
        using (var play = new Play().Saved("Level", 2))
        {
            string cloud = WriteCloud(play, "{\"Level\":9,\"infBest\":0,\"Perfect\":\"\"}");
            play.Begin(cloud);
            Assert.Equal(2, SaveManager.GetInt("Level"));
            // Restarting without any slide applies the cloud's 9 at the new start and clears the
            // pending key.
            play.Start(cloud);
            Assert.Equal(9, play.Levels.ActiveLevelIndex);
            Assert.Equal(9, SaveManager.GetInt("Level"));
            Assert.False(PlayerPrefs.HasKey("OverrideSave"));
        }
    }

    [Fact]
    public void WithoutSignInSavesStayLocalAndNothingIsLoaded()
    {
        using (var play = new Play().Saved("cancelledAuthentication", 1))
        {
            string cloud = WriteCloud(play, "{\"Level\":9,\"infBest\":0,\"Perfect\":\"\"}");
            play.Begin(cloud);
            Slide(play, 2.5f);
            Assert.Equal(1, play.Levels.ActiveLevelIndex);
            Assert.Equal(1, SaveManager.GetInt("Level"));
            Assert.False(play.Said("cloud:"));
            // With sign-in cancelled, nothing is loaded or logged, and the cloud file keeps its 9
            // while the local level stays 1.
            Assert.StartsWith("{\"Level\":9,", CloudSave(cloud));
        }
    }

    /// <summary>-1: the key is not saved.</summary>
    [Theory]
    [InlineData(3, 9, -1, 9)]
    [InlineData(9, 3, -1, 9)]
    [InlineData(9, -1, 4, 4)]
    [InlineData(3, 20, 4, 4)]
    public void StartMigrationsRaiseWithOverrideSaveSetWithLevelB3AndRunOnce(int level, int overrideSave, int levelB3, int expected)
    {
        using (var play = new Play().Saved("Level", level))
        {
            // A negative value leaves the key unset. The rows show that OverrideSave only raises
            // the level (3 to 9, but 9 stays 9), while Level_b3 sets it outright (9 becomes 4) and
            // wins over OverrideSave (4, not 20). Both keys are gone after the start.
            if (overrideSave >= 0) PlayerPrefs.SetInt("OverrideSave", overrideSave);
            if (levelB3 >= 0) PlayerPrefs.SetInt("Level_b3", levelB3);
            play.Start();
            Assert.Equal(expected, play.Levels.ActiveLevelIndex);
            Assert.Equal(expected, SaveManager.GetInt("Level"));
            Assert.False(PlayerPrefs.HasKey("OverrideSave") || PlayerPrefs.HasKey("Level_b3"));
        }
    }
}
