/*
 * Tests of the endless score, the ad assist, the interstitial and the skip-level purchase, each
 * driving a game session through Play: saved prefs are set before Begin or Start, string commands
 * go through Do, and results are read from the State and Lines text or from private fields. Slide
 * pulls with a chosen strength and waits until the game settles or pauses, so the pull sizes pick
 * which goal is reached or force a crash. Store replaces NPBinding.Billing so that a purchase
 * completes at once with a chosen verification state. Scene.Set overwrites private tuning fields
 * so that a single condition can be varied at a time.
 */
using System.Reflection;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>The endless level, the ad assist, the interstitial and the skip-level purchase.</summary>
public class AdsTests
{
    /// <summary>
    /// Reads a private instance field by name; a wrong name makes GetField return null, so the test
    /// fails with a NullReferenceException rather than an assertion message.
    /// </summary>
    private static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    private static bool Blocked() => ((GameObject)Get(Game.Instance.UI, "m_blocker")).activeSelf;
    private static string Price() => ((UnityEngine.UI.Text)Get(Game.Instance.UI, "m_buyPriceText")).text;
    private static float Points() => (float)Get(Game.Instance.AdController, "m_currentPoints");
    /// <summary>
    /// Setting seenTutorial to 1 along with the level lets the session begin without the tutorial.
    /// </summary>
    private static Play At(int level) => new Play().Saved("Level", level, "seenTutorial", 1).Begin();

    // Pulls, then waits for the next shake on the bar or a pause.
    private static void Slide(Play p, float pull)
    {
        p.Do("pull " + pull);
        // Fails the test if neither the Idle state nor a pause appears within the limit passed to
        // Until.
        Assert.True(p.Until(() => p.State.Contains("state=Idle") || p.Game.UI.IsPaused(), 2000));
    }

    // The endless challenge k has its goal at 6, 7 or 8 by k % 3.
    private static void EndlessGoal(Play p) => Slide(p, new[] { 2.5f, 2.75f, 3f }[p.Levels.ActiveChallengeIndex % 3]);

    /// <summary>
    /// Completes every purchase at once as PURCHASED with the verification state held in m_check,
    /// so a test can switch between a verified and an unverified purchase.
    /// </summary>
    private class Store : Billing
    {
        public eBillingTransactionVerificationState m_check;
        public bool m_blocked;

        public override void BuyProduct(string productId)
        {
            // Sampled before the transaction is raised, so it records whether the input blocker
            // was up while the purchase was pending.
            m_blocked = Blocked();
            RaiseTransactionInfo(new[] { new BillingTransaction(productId, eBillingTransactionState.PURCHASED, m_check) }, null);
        }
    }

    [Fact]
    public void EndlessGoalScoresAndKeepsTheBestAndACrashResetsTheScore()
    {
        using (var play = At(175))
        {
            EndlessGoal(play);
            Assert.Contains("endless=1 best=1", play.State);
            Assert.Equal(1, PlayerPrefs.GetInt("infBest"));
            Assert.True(play.Said("social: score LEADERBOARD_ID_INFINITE 1"));
            // A pull of 5 is used throughout as a crash; the score drops to 0 while the saved best
            // stays at 1.
            Slide(play, 5);
            Assert.Contains("endless=0 best=1", play.State);
        }
    }

    [Fact]
    public void MissesAndAFailOfferTheAdWhoseAssistsEachCrashUses()
    {
        using (var play = At(8))
        {
            Slide(play, 2.6f);
            Slide(play, 2.85f);
            // The two near goals and the five weak pulls build up the ad points before the crash
            // at strength 5 makes the pause screen offer the ad.
            for (int i = 0; i < 5; i++) Slide(play, 1);
            Slide(play, 5);
            Assert.True(play.Said("anim: Pause showAd"));
            // Offering the ad spends the collected points.
            Assert.Equal(0f, Points());
            play.Do("call UI.WatchAd", "exit EnableGame");
            Assert.True(play.Said("anim: AdAssist showExtras"));
            play.Wait("state=Idle");
            // This crash uses up an assist, so the challenge stays at 3 and 2 assists remain.
            Slide(play, 5);
            Assert.Contains("challenge=3 state=Idle", play.State);
            Assert.Equal(2, play.Game.GetAdAssistChances());
        }
    }

    [Fact]
    public void PointsGrowByChallengeWithTheLastBonusAndTheLengthFactor()
    {
        using (var play = At(8))
        {
            AdController ads = play.Game.AdController;
            play.Levels.NextLevel();
            ads.AddSlide();
            ads.AddFail();
            // Here a slide and a fail in this challenge add 4 points in total, a slide in the next
            // challenge adds 5, and a fail with the length factor set to 1 adds another 20, giving
            // 29.
            Assert.Equal(4f, Points());
            play.Levels.NextLevel();
            ads.AddSlide();
            Assert.Equal(9f, Points());
            Scene.Set(ads, "m_failChallengeLengthMultiplier", 1f);
            ads.AddFail();
            Assert.Equal(29f, Points());
        }
    }

    [Fact]
    public void AdIsSuggestedOnlyWhenEveryConditionHolds()
    {
        using (var play = At(8))
        {
            AdController ads = play.Game.AdController;
            play.Levels.NextLevel();
            Scene.Set(ads, "m_currentPoints", 29f);
            // 29 points is below the threshold and 30 reaches it; each following step then breaks
            // one condition at a time: an assist still held, no network, a minimum level above the
            // current one, and a restarted level.
            Assert.False(ads.SuggestAd());
            Scene.Set(ads, "m_currentPoints", 30f);
            Assert.True(ads.SuggestAd());
            play.Game.GiveAdAssistChances(1);
            Assert.False(ads.SuggestAd());
            play.Game.ClearAdAssistChances();
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.False(ads.SuggestAd());
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Scene.Set(ads, "m_minLevel", 10);
            Assert.False(ads.SuggestAd());
            Scene.Set(ads, "m_minLevel", 9);
            Assert.True(ads.SuggestAd());
            play.Levels.RestartLevel();
            Assert.False(ads.SuggestAd());

            // In the endless level the third score is what makes the ad suggestible; two are not
            // enough.
            play.Levels.LoadLevel(Scene.EndlessLevel, 1);
            for (int i = 0; i < 2; i++) play.Game.AddInfiniteScore();
            Assert.False(ads.SuggestAd());
            play.Game.AddInfiniteScore();
            Assert.True(ads.SuggestAd());
        }
    }

    [Fact]
    public void EndlessRunGetsOneAdOfferThenACrashWithoutAssistsResetsTheScore()
    {
        using (var play = At(175))
        {
            for (int i = 0; i < 3; i++) play.Game.AddInfiniteScore();
            Slide(play, 5);
            // Three endless scores followed by a crash lead to WaitForAd instead of a reset, and
            // offering the ad clears the points.
            Assert.Contains("state=WaitForAd", play.State);
            Assert.Equal(0f, Points());
            play.Do("call UI.WatchAd", "exit EnableGame");
            play.Wait("state=Idle");
            for (int i = 0; i < 3; i++) Slide(play, 5);
            // The three crashes are absorbed by the assists and the score stays at 3; once the
            // assists are gone the extras are hidden, and the next crash resets the score and
            // clears m_infiniteSeenAd.
            Assert.Contains("endless=3 best=3 assists=0", play.State);
            Assert.True(play.Said("anim: AdAssist hideExtras"));
            Slide(play, 5);
            Assert.Contains("endless=0 best=3", play.State);
            Assert.False(play.Game.m_infiniteSeenAd);
        }
    }

    [Fact]
    public void NewFifthLevelLoadsTheInterstitialShownOnceWhenTheTransitionEnds()
    {
        using (var play = At(18))
        {
            Slide(play, 2.35f);
            Assert.Contains("level=20 challenge=1", play.State);
            Assert.True(play.Said("ad: interstitial loaded"));
            // The transition exit is sent twice to check that the interstitial is still shown only
            // once and is no longer marked as loaded afterwards.
            play.Do("exit ShowFacebookTransition", "exit ShowFacebookTransition");
            Assert.Single(play.Lines, "ad: interstitial shown");
            Assert.False(play.Game.AdController.InterstitialLoaded);
        }
    }

    [Fact]
    public void SeventhReplayShowsTheInterstitialAfterTheTransitionButLevel175LoadsNone()
    {
        // A saved Replay count of 6 makes the next replayed goal the seventh, which shows the
        // interstitial and resets the count to 0.
        using (var play = new Play().Saved("Level", 20, "Replay", 6, "seenTutorial", 1).Begin())
        {
            play.Game.GoToLevel(0);
            play.Wait("state=Idle");
            Slide(play, 2.5f);
            Assert.Contains("level=2 challenge=1", play.State);
            Assert.True(play.Said("ad: interstitial shown"));
            Assert.Equal(0, PlayerPrefs.GetInt("Replay"));
        }
        // Start is used here without Begin, so the check only covers what loading at level 174
        // logs.
        using (var play = new Play().Saved("Level", 174).Start())
        {
            Assert.False(play.Said("ad: interstitial loaded"));
        }
    }

    [Fact]
    public void UnpaidSkipShowsThePriceThenPurchaseFailedAndTheLevelStays()
    {
        using (var play = At(2))
        {
            play.Do("call UI.PauseTime");
            // Without a Store, the default billing gives this price and a failed purchase, and the
            // input blocker must be down once the failure dialog is up.
            Assert.Equal("$0.99", Price());
            play.Do("call UI.PurchaseSkipLevel");
            Assert.True(play.Said("billing: buy skip_level"));
            Assert.Contains(I2.Loc.ScriptLocalization.Get("Purchase Failed"), Assert.Single(play.Lines, l => l.StartsWith("dialog: ")));
            Assert.False(Blocked());
            play.Do("dialog OK", "exit EnableGame", "frames 60");
            Assert.Contains("level=3 challenge=1 state=Idle", play.State);
        }
    }

    [Fact]
    public void PaidSkipBlocksInputAndCompletesTheLevelButAnUnverifiedOneFails()
    {
        using (var play = At(2))
        {
            // The first purchase fails verification and must raise exactly one dialog; the second
            // is verified and halves the points from 10 to 5 before the level is completed.
            var store = new Store { m_check = eBillingTransactionVerificationState.FAILED };
            NPBinding.Billing = store;
            play.Do("call UI.PauseTime", "call UI.PurchaseSkipLevel");
            Assert.True(store.m_blocked);
            Assert.Single(play.Lines, l => l.StartsWith("dialog: "));
            Scene.Set(play.Game.AdController, "m_currentPoints", 10f);
            store.m_check = eBillingTransactionVerificationState.SUCCESS;
            play.Do("call UI.PurchaseSkipLevel");
            Assert.Equal(5f, Points());
            play.Do("exit EnableGame");
            play.Wait("level=4 challenge=1 state=Idle");
        }
    }

    [Fact]
    public void WithoutProductsNoPriceShowsAndNothingIsBought()
    {
        using (var play = new Play().Saved("Level", 2, "seenTutorial", 1).Start())
        {
            NPSettings.Billing.Products = new BillingProduct[0];
            // The product list is emptied before the splash finishes, so the price text stays
            // empty and a purchase attempt sends nothing to billing.
            play.Do("frames 120", "exit SplashFinish", "frames 60", "call UI.PauseTime", "call UI.PurchaseSkipLevel");
            Assert.Equal("", Price());
            Assert.False(play.Said("billing: buy"));
        }
    }
}
