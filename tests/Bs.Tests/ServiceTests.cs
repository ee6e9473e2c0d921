/*
 * Tests the outside-service components against their stub behaviour. Each service is added under
 * the persistence or globals object, the world is run, and time is stepped. The tests then check
 * that purchasing finds no store, ads report NotReady, Facebook and highscores are unsupported,
 * the review manager only logs and forwards answers, and the sky provider moves from set to set
 * over the frames. Results are read from component state, from the current user's prefs, from
 * PlayerPrefs and from the Logged lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Union.Common;
using Union.Menu.Proto;
using Union.Services;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The outside services: stubs by design, tested for exactly what they do and nothing more.</summary>
    public class ServiceTests : MenuWorld
    {
        /// <summary>
        /// Listener that records each ad result in the order it arrives, so that a test can compare
        /// the whole sequence.
        /// </summary>
        class AdResults : AdvertiserListener
        {
            public readonly List<Advertiser.ShowResults> Results = new List<Advertiser.ShowResults>();

            public void OnAdvertisingEvent(Advertiser.ShowResults showResult)
            {
                Results.Add(showResult);
            }
        }

        /// <summary>
        /// Read afresh on each use, so it always gives the current user of the persistence prefs.
        /// </summary>
        PersistenceUserPrefs User
        {
            get { return Persistence.Prefs.CurrentUser; }
        }

        [Fact]
        public void PurchaserHasNoStoreSoAPurchaseIsNeverPaid()
        {
            var purchaser = Add<Purchaser>("Purchaser", PersistenceObject.transform);
            var replay = Add<PurchaserProduct>("replay", purchaser.transform);
            Persistence.Purchaser = purchaser;
            Persistence.BsPurchaserProducts = new[]
            {
                new BsPersistencePurchaserProduct { PurchaserName = "replay", Type = BsPersistencePurchaserProduct.ItemTypes.Replay },
            };
            Run();
            // Run makes the persistence the purchaser's listener.
            Assert.Same(Persistence, purchaser.Listener);
            // Frames of 0.1 s over 2.5 s go past the 2 s start of purchasing, yet the purchaser
            // stays uninitialised and has no products.
            Step(2.5f, 0.1f); // the persistence initialises the purchasing after 2 s
            Assert.False(purchaser.IsInitialized);
            Assert.Empty(purchaser.Products);
            Assert.Null(purchaser.GetProductByName("replay"));

            ((BsPersistenceUserPrefs)User).IsReplay = false;
            purchaser.Purchase(replay);
            Assert.False(purchaser.RestorePurchaseManually(replay));
            purchaser.RestorePurchases();
            Step(1f, 0.1f);
            Assert.False(Persistence.TakeLastEventAndError(out _, out _));
            Assert.False(((BsPersistenceUserPrefs)User).IsReplay);
            Assert.Equal(0, Persistence.PurchaserRequestCounter);
            AssertNoException();
        }

        [Fact]
        public void ProductsTakeTheIdOfTheStoreOfThePlatformAndRestoringIsNeverOffered()
        {
            var purchaser = Make<Purchaser>();
            var product = Add<PurchaserProduct>("full", purchaser.transform);
            product.GooglePlayId = "google.full";
            product.IOSAppStoreId = "ios.full";
            product.FacebookStoreId = "facebook.full";
            product.MacAppStoreId = "mac.full";
            product.WindowsStoreId = "windows.full";
            // Each row pairs a runtime platform with the store it should select and the product id
            // for that store.
            var stores = new (RuntimePlatform, Purchaser.Stores, string)[]
            {
                (RuntimePlatform.Android, Purchaser.Stores.GooglePlay, "google.full"),
                (RuntimePlatform.IPhonePlayer, Purchaser.Stores.IOSAppStore, "ios.full"),
                (RuntimePlatform.WebGLPlayer, Purchaser.Stores.FacebookStore, "facebook.full"),
                (RuntimePlatform.OSXPlayer, Purchaser.Stores.MacAppStore, "mac.full"),
                (RuntimePlatform.WindowsPlayer, Purchaser.Stores.WindowsStore, "windows.full"),
            };
            foreach (var (platform, store, id) in stores)
            {
                // Store and SelectStoreId are read after each change of platform. Restoring is
                // unsupported on all five platforms.
                EngineHost.Platform = platform;
                Assert.Equal(store, purchaser.Store);
                Assert.Equal(id, product.SelectStoreId());
                Assert.False(purchaser.IsRestoreSupported);
            }
        }

        [Fact]
        public void AdvertiserReportsNotReadyForEveryAd()
        {
            var advertiser = Add<Advertiser>("Advertiser", GlobalsObject.transform);
            advertiser.DefaultZone = "rewardedVideo";
            Globals.Advertiser = advertiser;
            Run();
            var listener = new AdResults();
            advertiser.Listener = listener;
            // EnableAd leaves the advertiser disabled and not ready.
            advertiser.EnableAd();
            Assert.False(advertiser.IsEnabled);
            Assert.False(advertiser.IsReadyToAdvert);

            // Each show call reports NotReady to the listener, in call order: plain ad first, then
            // rewarded ad.
            advertiser.ShowAd();
            advertiser.ShowRewardedAd();
            Assert.Equal(new[] { Advertiser.ShowResults.NotReady, Advertiser.ShowResults.NotReady }, listener.Results);
            AssertNoException();
        }

        [Fact]
        public void FacebookIsUnsupportedSoLoginAndScoresGoNowhere()
        {
            var facebook = Add<FBManager>("Facebook", GlobalsObject.transform);
            Globals.FBManager = facebook;
            var menu = Add<ServiceMenu>("Main");
            Control.FirstMenu = menu;
            Run();
            // Run registers the first menu as the Facebook listener.
            Assert.Same(menu, facebook.Listener);

            menu.LoginToFB();
            Assert.False(FBManager.IsFBSupported);
            Assert.False(facebook.IsLoggedIn);
            // The ranked score is kept by the user prefs at 500, while the Facebook score stays 0
            // and the friends list stays empty.
            User.NewRankedScoreFromGame(500);
            Assert.Equal(500, User.RankedScore);
            Assert.Equal(0, facebook.Score);
            Assert.Empty(facebook.Friends);
            // With no Facebook manager left, the invite dialog must not throw.
            Globals.FBManager = null;
            menu.FBInviteDialog();
            AssertNoException();
        }

        [Fact]
        public void HighscoreManagerOnlyLogsThatItsDefineIsMissing()
        {
            var highscores = Add<HighscoreManager>("Highscores", PersistenceObject.transform);
            Persistence.HighscoreManager = highscores;
            Run();
            // With logging off, InitAndLoad logs nothing. With xLogging on, it logs the message
            // about the missing define.
            highscores.InitAndLoad();
            Assert.DoesNotContain(Logged, line => line.StartsWith("HIGHSCORE"));
            highscores.xLogging = true;
            highscores.InitAndLoad();
            Assert.Contains("HIGHSCORE: InitAndLoad(): The Union_Highscore defined is missing!", Logged);

            // Every query fails: setting a table or a user returns false and a user lookup returns
            // null.
            Assert.False(HighscoreManager.IsHighscoreSupported);
            Assert.False(highscores.IsHighscoreAvailable);
            Assert.False(highscores.SetTable("scores"));
            Assert.False(highscores.SetUser("me", 100));
            Assert.Null(highscores.GetUser(HighscoreManager.ScopeNameForGlobal, "me"));
            AssertNoException();
        }

        [Fact]
        public void ReviewManagerOnlyLogsRatingRequestsAndForwardsTheAnswersToPersistence()
        {
            var review = Add<ReviewManager>("Review", PersistenceObject.transform);
            Persistence.ReviewManager = review;
            // xIsConsole is set here before Run, ahead of the rating calls below.
            Persistence.xIsConsole = true;
            Run();
            Assert.Same(Persistence, review.Listener);

            // Each of the three rating calls shows only as a log line with its argument.
            Persistence.ShowRating(true);
            Persistence.GoRating();
            Persistence.UserDidSignificantEventForRating(true);
            Assert.Contains("ReviewManager: ShowRating:True", Logged);
            Assert.Contains("ReviewManager: GoRating:False", Logged);
            Assert.Contains("ReviewManager: UserDidSignificantEvent:True", Logged);

            // The alert callback raises the request counter to 1 and leaves the last result at
            // Nothing. Declining records DeclineToRate and turns off the user's IsReviewing.
            review.OnDisplayAlert();
            Assert.Equal(1, Persistence.ReviewRequestCounter);
            Assert.Equal(ReviewManager.Results.Nothing, Persistence.ReviewLastResult);
            review.OnDeclineToRate();
            Assert.Equal(ReviewManager.Results.DeclineToRate, Persistence.ReviewLastResult);
            Assert.False(User.IsReviewing);

            // a user who declined is not asked again
            Logged.Clear();
            // After the decline, a significant event reaches the review manager with nothing
            // logged.
            Persistence.UserDidSignificantEventForRating(true);
            Assert.DoesNotContain(Logged, line => line.StartsWith("ReviewManager"));
            AssertNoException();
        }

        [Fact]
        public void NativeReviewComesOnlyOnTheConfiguredDaysAfterTheFirstRun()
        {
            var review = Add<ReviewManager>("Review", PersistenceObject.transform);
            // The first native review is due 3 days after the first run, and repeats are spaced 10
            // days apart.
            review.IOSNative_FirstAfterDays = 3;
            review.IOSNative_RepeatAfterDays = 10;
            Persistence.ReviewManager = review;
            Run();
            Step();
            // The day of the first run, which the review days below are counted from.
            int firstDay = User.FirstRunYearsAndDays;

            // native review is unsupported here: only the debug day override runs the day arithmetic
            review.xIOSNative_CurrentDays = 0;
            review.ShowTimedRatingByIOSNativeRating();
            Assert.Equal(-1, User.LastReviewingYearsAndDays);

            // Debug day mapped to the expected day of the last review, counted from the first run:
            // day 2 is too early (-1), day 3 records 3, day 9 keeps 3, and day 10 records 10.
            var expected = new Dictionary<int, int> { { 2, -1 }, { 3, 3 }, { 9, 3 }, { 10, 10 } };
            foreach (var dayLast in expected)
            {
                review.xIOSNative_CurrentDays = dayLast.Key;
                review.ShowTimedRatingByIOSNativeRating();
                Assert.Equal(dayLast.Value < 0 ? -1 : firstDay + dayLast.Value, User.LastReviewingYearsAndDays);
            }
            // The last review day is saved in PlayerPrefs under the first user's key.
            Assert.Equal(firstDay + 10, PlayerPrefs.GetInt("User.0.LastReviewingYearsAndDays", -1));
            AssertNoException();
        }

        [Fact]
        public void SkyTransitionAdvancesWithTheFramesToTheNextSet()
        {
            var sky = Make<AIOSkyProvider>();
            sky.Sets = new[] { new AIOSkySet { Name = "day" }, new AIOSkySet { Name = "night" } };
            sky.DefaultSet = "day";
            // After one frame the sky has registered itself as the global provider and shows the
            // default "day" set.
            Step();
            Assert.Same(sky, AIOSkyProvider.Provider);
            Assert.Equal("day", sky.CurrentSetName);
            Assert.False(sky.IsTransition);

            // A 1 s transition to "night" is accepted, and a second request during it is refused.
            Assert.True(sky.SetSkyTransition("night", 1f));
            Assert.False(sky.SetSkyTransition("day"));
            // Halfway through, "day" is still current with "night" next. After 1.1 s in all,
            // "night" is current and the transition is over.
            Step(0.5f);
            Assert.Equal("day", sky.CurrentSetName);
            Assert.Equal("night", sky.NextSetName);
            Step(0.6f);
            Assert.Equal("night", sky.CurrentSetName);
            Assert.False(sky.IsTransition);

            // An unknown set name is refused. A request for a known set reactivates a sky that was
            // turned off, and "day" is current after one more frame.
            Assert.False(sky.SetSkyTransition("storm"));
            sky.ActivateSky(false);
            Assert.False(sky.gameObject.activeSelf);
            Assert.True(sky.SetSkyTransition("day"));
            Assert.True(sky.gameObject.activeSelf);
            Step();
            Assert.Equal("day", sky.CurrentSetName);
        }
    }
}
