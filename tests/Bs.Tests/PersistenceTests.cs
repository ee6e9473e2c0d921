/*
 * Exercises the persistence hub: the prefs statics, the window sizing and saving over time, scene
 * and menu switching, language terms, music fades, store purchases and unlocks, the fade colour,
 * the ReviewManager answers and the prefs that survive a restart. Each test boots globals and a
 * BsPersistenceGlobals, then advances time with Run or Step and checks state, the log or
 * PlayerPrefs. Restarts are simulated with EngineHost.Reset and a second Boot, so only what was
 * written to PlayerPrefs carries over. Helpers build the music resources, the store products and a
 * scene of menus that several tests share.
 */
using System.Linq;
using Bs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Union.Common;
using Union.Services;
using Xunit;
using Events = Union.Services.Purchaser.PurchaseEvents;
using Errors = Union.Services.Purchaser.PurchaseErrors;
using ItemTypes = Bs.BsPersistencePurchaserProduct.ItemTypes;
using PackageStates = Bs.BsPackageInfo.States;
using Platforms = Union.Common.Globals.Platforms;

namespace Bs.Tests
{
    /// <summary>The persistence hub, its Bs part and the prefs it keeps in PlayerPrefs.</summary>
    public class PersistenceTests : GlobalsEngine
    {
        /// <summary>
        /// Shortcut to the current user's prefs typed as the Bs kind, read fresh on each access so
        /// it follows a new Boot.
        /// </summary>
        static BsPersistenceUserPrefs User
        {
            get { return BsPersistenceGlobals.CurrentUserPrefs; }
        }

        /// <summary>
        /// Turns the two out values into one tuple so a test can compare both in a single Assert;
        /// taking the event also consumes it, so a second call sees the next one or none.
        /// </summary>
        static (Events, Errors) TakeEvent(PersistenceGlobals persistence)
        {
            Events lastEvent;
            Errors lastError;
            persistence.TakeLastEventAndError(out lastEvent, out lastError);
            return (lastEvent, lastError);
        }

        #region prefs access

        [Fact]
        public void PrefsStaticsReachTheCurrentUserAndItsLevel()
        {
            var persistence = Boot();

            // The static accessors must give the very same objects that the booted instance holds.
            Assert.Same(persistence.Prefs, PersistenceGlobals.CurrentPrefs);
            Assert.Same(persistence.Prefs.CurrentUser, PersistenceGlobals.CurrentUserPrefs);
            // A first boot stamps the user's first run with today's date.
            Assert.Equal(Toolkit.CurrentDateYearsAndDays, User.FirstRunYearsAndDays);

            persistence.Prefs.FirstLevelIndex = 2;
            Assert.Equal(2, PersistenceGlobals.CurrentLevelIndex);
            // Once a last played level is set it wins over the first level index: 2 is reported
            // before, 4 after.
            User.LastPlayedLevelIndex = 4;
            Assert.Equal(4, PersistenceGlobals.CurrentLevelIndex);
            Assert.Equal(4, PersistenceGlobals.CurrentUserLevelPrefs.Index);

            // With both indexes at -1 there is no level to pick, and the getter throws instead of
            // returning -1.
            User.LastPlayedLevelIndex = -1;
            persistence.Prefs.FirstLevelIndex = -1;
            Assert.Throws<UnityException>(() => PersistenceGlobals.CurrentLevelIndex);
        }

        #endregion

        #region window

        [Fact]
        public void AfterHalfASecondTheWindowFitsTheDesktopWithABorderAndIsSaved()
        {
            EngineHost.SetScreen(1000, 800);
            var persistence = Boot();
            // Nothing switches during the first 0.4 s; the switch happens between 0.4 s and 0.6 s.
            Run(0.4f);
            Assert.DoesNotContain(Logged, line => line.StartsWith("Switching"));

            Run(0.2f);
            // A 1000x800 desktop scaled by 0.875 gives the 875x700 window, a border of one eighth
            // on each axis.
            Assert.Contains("Switching to windowed:875x700, desktop:1000x800, border zoomed:0.875", Logged);
            // The switch alone has not saved yet; the save shows up only after a further 0.5 s.
            Assert.False(persistence.Prefs.IsAnySaved);
            Run(0.5f);
            Assert.True(persistence.Prefs.IsAnySaved);
        }

        [Fact]
        public void TheWindowTakesTheUsersSizeOrAspectAndFullscreenTheWholeScreen()
        {
            EngineHost.SetScreen(1000, 800);
            var persistence = Boot();
            Run(0.6f);
            // The log is cleared after the first switch so that only the switches asked for below
            // are compared.
            Logged.Clear();

            // Aspect 0.5 on the 700 pixel height gives a 350 pixel width.
            User.ScreenAspect = 0.5f;
            persistence.IsFullscreenSet = 0;
            persistence.RefreshScreen();
            // A 1800x1400 user size is halved to 900x700 to match the 700 pixel height.
            User.ScreenWidth = 1800;
            User.ScreenHeight = 1400;
            persistence.IsFullscreenSet = 0;
            persistence.RefreshScreen();
            persistence.RefreshScreen(); // nothing asked
            // Only the part before the first comma is compared, so the desktop and zoom details
            // that follow are ignored.
            Assert.Equal(new[] { "Switching to windowed:350x700", "Switching to windowed:900x700" }, Logged.Select(line => line.Split(',')[0]));

            // Setting 1 asks for fullscreen; once it is applied the request goes back to -1.
            persistence.IsFullscreenSet = 1;
            persistence.RefreshScreen();
            Assert.True(Screen.fullScreen);
            Assert.Equal(-1, persistence.IsFullscreenSet);
        }

        #endregion

        #region scene switching

        [Fact]
        public void NextSceneIsLoadedAndTheSceneCopyOfThePersistenceIsDropped()
        {
            // Both scenes bring their own globals and persistence, so loading Game makes a second
            // persistence whose fate is checked below.
            EngineHost.RegisterScene("Lobby", () => { NewGlobals(Platforms.Desktop).gameObject.SetActive(true); NewPersistence().gameObject.SetActive(true); });
            EngineHost.RegisterScene("Game", () => { NewGlobals(Platforms.Desktop).gameObject.SetActive(true); NewPersistence().gameObject.SetActive(true); });
            EngineHost.LoadFirstScene("Lobby");
            EngineHost.Step(Frame);
            var persistence = BsGlobals.PersistenceGlobals;

            persistence.NextScene = "Game";
            // 0.1 s is enough for the scene load requested through NextScene to finish.
            Run(0.1f);

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Contains("Load scene:Game", Logged);
            // The persistence from the first scene survives the load and the copy made by the Game
            // scene is removed, so one object with the tag is left.
            Assert.Same(persistence, BsGlobals.PersistenceGlobals);
            Assert.Single(GameObject.FindGameObjectsWithTag("PersistenceGlobals"));
            // The request is cleared once served, so the same scene is not loaded again.
            Assert.Null(persistence.NextScene);
            Assert.Equal(1, User.GameRunNumber);
        }

        // A scene of globals whose menu control holds the menus "Home" and "Shop" and a plain transition "Fade".
        static Union.Menu.MenuControlScene MenuScene()
        {
            // The menus hang under the globals, and the transition is added first, so FirstMenu
            // picks up Home, the first child that carries a Menu.
            var globals = NewGlobals(Platforms.Desktop);
            var control = new GameObject("Menus").AddComponent<Union.Menu.MenuControlScene>();
            control.transform.SetParent(globals.transform, false);
            // An empty targets array rather than none.
            control.Targets = new Union.Menu.MenuTarget[0];
            control.DefaultTransition = new GameObject("Fade").AddComponent<Union.Menu.MenuTransition>();
            control.DefaultTransition.transform.SetParent(control.transform, false);
            foreach (var name in new[] { "Home", "Shop" })
                new GameObject(name).AddComponent<Union.Menu.Menu>().transform.SetParent(control.transform, false);
            control.FirstMenu = control.GetComponentInChildren<Union.Menu.Menu>(true);
            globals.TransitionMenuControl = control;
            globals.gameObject.SetActive(true);
            NewPersistence().gameObject.SetActive(true);
            return control;
        }

        [Fact]
        public void AfterTheSceneIsLoadedItsMenuControlTransitionsToTheNextMenu()
        {
            Union.Menu.MenuControlScene control = null;
            EngineHost.RegisterScene("Lobby", () => MenuScene());
            // Only the Game scene keeps its control, so the assertion sees the menus of the loaded
            // scene and not those of Lobby.
            EngineHost.RegisterScene("Game", () => control = MenuScene());
            EngineHost.LoadFirstScene("Lobby");
            EngineHost.Step(Frame);
            var persistence = BsGlobals.PersistenceGlobals;

            // The menu name is set before the scene so it is waiting when the new scene's menu
            // control starts.
            persistence.NextMenuName = "Shop";
            persistence.NextScene = "Game";
            Run(0.1f);

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.False(persistence.IsSceneLoading);
            // After the load the menu name is consumed and handed to the new control, which moves
            // towards Shop.
            Assert.Null(persistence.NextMenuName);
            Assert.Equal("Shop", control.NextMenu.name);
        }

        #endregion

        #region localisation

        [Fact]
        public void TermsAreReadInTheCurrentLanguage()
        {
            var persistence = Boot();
            var globals = BsGlobals.Current;

            Assert.Equal("en", persistence.LanguageCode);
            Assert.Equal("Loading...", globals.GetLanguageValue("Title.Loading"));
            // With the prefix set, keys are looked up with "Title." in front, so "Loading" reaches
            // the same term as "Title.Loading".
            globals.LanguageKeyPrefix = "Title.";
            Assert.True(globals.HasLanguage("Loading"));
            Assert.Equal("Loading...", globals.GetLanguageValue("Loading"));

            // Passing false suppresses the warning for an unknown key; the default call logs it
            // with the full prefixed key.
            Assert.Null(globals.GetLanguageValue("Nothing", false));
            Assert.DoesNotContain(Logged, line => line.Contains("Unknown language key"));
            Assert.Null(globals.GetLanguageValue("Nothing"));
            Assert.Contains("Warning: Unknown language key requested:Title.Nothing", Logged);
        }

        [Fact]
        public void TheUsersLanguageCodeBecomesAnAvailableOne()
        {
            var persistence = Boot();
            // An uppercase code is saved and then the engine restarts, to see how the next boot
            // reads it.
            User.LanguageCode = "EN";
            persistence.Prefs.SaveForced();
            EngineHost.Reset();

            persistence = Boot();
            // On the next boot the stored "EN" is turned into the available "en", and an unknown
            // "xx" is refused in favour of "en".
            Assert.Equal("en", User.LanguageCode);
            persistence.LanguageCode = "xx";
            Assert.Equal("en", persistence.LanguageCode);
            Assert.Equal(new[] { "en" }, persistence.GetAvailableLanguageCodes());
            // The global PlayerPrefs entry still holds the "EN" written earlier; the mapping to
            // "en" is not written back there.
            Assert.Equal("EN", PlayerPrefs.GetString(PersistenceGlobals.GlobalLanguageCode, null));
        }

        [Fact]
        public void FloatTextsKeepZeroToSixFractions()
        {
            var persistence = Boot();

            // The number of fractions is kept within 0 to 6: -3 becomes 0 and gives "1", 9 becomes
            // 6 and gives "1.250000".
            Assert.Equal("1.25", persistence.GetFloatText(1.25f, 2));
            Assert.Equal("1", persistence.GetFloatText(1.25f, -3));
            Assert.Equal("1.250000", persistence.GetFloatText(1.25f, 9));
        }

        #endregion

        #region music

        // A music resource: an object with a looping AudioSource (or without one).
        static void MusicResource(string name, bool hasAudio = true)
        {
            // Marked as a prefab and registered under "Music/" so the persistence can load it by
            // name from resources.
            var music = new GameObject(name);
            EngineHost.MarkAsPrefab(music);
            if (hasAudio)
            {
                var audio = music.AddComponent<AudioSource>();
                // 60000 samples at 1000 Hz make a 60 s mono clip, long enough to play through
                // every test.
                audio.clip = AudioClip.Create(name, 60 * 1000, 1, 1000, false);
                audio.loop = true;
            }
            EngineHost.RegisterResource("Music/" + name, music);
        }

        /// <summary>
        /// Registers two playable tracks and sets a global music volume of 0.8, which every
        /// expected volume below is scaled by.
        /// </summary>
        static BsPersistenceGlobals BootWithMusic(string defaultMusic)
        {
            MusicResource("theme");
            MusicResource("other");
            var persistence = NewPersistence();
            persistence.MusicSourcePathAndPrefix = "Music/";
            persistence.DefaultMusicName = defaultMusic;
            persistence.MusicGlobalVolume = 0.8f;
            return Boot(NewGlobals(Platforms.Desktop), persistence);
        }

        [Fact]
        public void DefaultMusicIsLoadedFromResourcesAndFadesInToUserTimesGlobalVolume()
        {
            var persistence = BootWithMusic("theme");
            // The target volume is the user's 0.5 times the global 0.8, that is 0.4.
            User.MusicVolume = 0.5f;
            var audio = persistence.GetCurrentMusicAudio();

            Assert.Equal("theme", persistence.CurrentMusic);
            Assert.True(audio.isPlaying);
            // The music audio is created as a child of the persistence object.
            Assert.Same(persistence.transform, audio.transform.parent);
            Run(0.5f);
            // Halfway through the 1 s fade-in the volume is half the target, 0.5 * 0.5 * 0.8 =
            // 0.2, and the music does not count as playing until the fade ends.
            Assert.Equal(0.5f * 0.5f * 0.8f, audio.volume, 3);
            Assert.False(persistence.IsMusicPlaying());

            Run(0.5f);
            Assert.True(persistence.IsMusicPlaying());
            Assert.Equal(0.4f, audio.volume, 3);
        }

        [Fact]
        public void QuietMusicGoesDownToItsVolumeForItsTimeAndBack()
        {
            var persistence = BootWithMusic("theme");
            // The default user volume of 1 leaves a full volume of 0.8 once the fade-in is done.
            Run(1.0f);
            var audio = persistence.GetCurrentMusicAudio();

            persistence.SetMusicQuiet(2f, 0.25f);
            Run(0.5f);
            // The volume drops from 1 towards 0.25 over 1 s, so after 0.5 s it is 0.625 of 0.8,
            // that is 0.5.
            Assert.Equal(0.8f * (0.25f + 0.75f * 0.5f), audio.volume, 3);
            Run(1.5f);
            // At 2 s the quiet level of 0.25, that is 0.2, has been held; by 4 s it has risen back
            // to the full 0.8.
            Assert.Equal(0.8f * 0.25f, audio.volume, 3);
            Run(2.0f);
            Assert.Equal(0.8f, audio.volume, 3);
        }

        [Fact]
        public void NewMusicWaitsForTheOldToFadeOutAndMissingMusicKeepsTheOld()
        {
            var persistence = BootWithMusic("theme");
            Run(1.0f);
            var theme = persistence.GetCurrentMusicAudio();

            // A track that cannot be found does not stop or replace the one playing.
            persistence.PlayMusic("missing");
            EngineHost.Step(Frame);
            Assert.Equal("theme", persistence.CurrentMusic);
            Assert.True(persistence.IsMusicPlaying());

            persistence.PlayMusicFast("other");
            Run(0.5f); // a frame to load it, then the fast fade out (1 s)
            Assert.Equal("theme", persistence.CurrentMusic);
            // Part way through the fast fade-out the old track is at 0.55 of its 0.8, and the new
            // one only takes over once the fade is done.
            Assert.Equal(0.8f * 0.55f, theme.volume, 3);
            Run(0.6f);
            Assert.Equal("other", persistence.CurrentMusic);
            // Unity's equality treats a destroyed object as null, so this shows the old track's
            // audio was destroyed.
            Assert.True(theme == null);

            persistence.StopMusic();
            // After stopping, the fade-out ends with no current track.
            Run(2.0f);
            Assert.Null(persistence.CurrentMusic);
            Assert.False(persistence.IsMusicPlaying());
        }

        [Fact]
        public void MusicWithoutAnAudioSourceThrows()
        {
            MusicResource("silent", false);
            var persistence = NewPersistence();
            persistence.MusicSourcePathAndPrefix = "Music/";
            persistence.DefaultMusicName = "silent";
            Boot(NewGlobals(Platforms.Desktop), persistence);

            // A track without an AudioSource makes the load throw; the exception is logged and no
            // track becomes current.
            Assert.Contains(Logged, line => line.StartsWith("Exception: UnityEngine.UnityException: Wrong typed source of music"));
            Assert.Null(persistence.CurrentMusic);
        }

        #endregion

        #region purchases, unlocks

        /// <summary>
        /// Lists a one-package product unlocking city and garden, a MegaCollection product, and a
        /// disabled Replay product; after boot city is Locked and garden Completed, so the tests
        /// can tell which states a purchase changes.
        /// </summary>
        static BsPersistenceGlobals BootWithProducts(bool hasPurchaser)
        {
            var persistence = NewPersistence();
            if (hasPurchaser)
                persistence.Purchaser = persistence.gameObject.AddComponent<Purchaser>();
            persistence.BsPurchaserProducts = new[]
            {
                new BsPersistencePurchaserProduct { PurchaserName = "city", Type = ItemTypes.OneCollection, PackageIDs = new[] { "city", "garden" } },
                new BsPersistencePurchaserProduct { PurchaserName = "mega", Type = ItemTypes.MegaCollection },
                new BsPersistencePurchaserProduct { PurchaserName = "off", Type = ItemTypes.Replay, IsEnabled = false },
            };
            Boot(NewGlobals(Platforms.Desktop), persistence);
            User.SeekPackageInfo("city").State = PackageStates.Locked;
            User.SeekPackageInfo("garden").State = PackageStates.Completed;
            return persistence;
        }

        [Fact]
        public void WithTheStorelessPurchaserAPurchaseFailsAndThePackageStaysLocked()
        {
            var persistence = BootWithProducts(true);
            int updates = persistence.PersistenceUpdateCounter;
            // After 2.5 s the purchaser has had its 2 s to start, yet with no store it is still
            // not initialised.
            Run(2.5f); // the purchaser is initialised after 2 s

            Assert.False(persistence.IsInitialized);
            Assert.False(persistence.PurchaseItem("city"));
            Assert.Equal((Events.PurchaseIsFailed, Errors.PurchasingIsUnavailable), TakeEvent(persistence));
            Assert.Equal(PackageStates.Locked, User.SeekPackageInfo("city").State);
            // The failed purchase still bumps the update counter, so anything watching the
            // persistence sees the new event.
            Assert.True(persistence.PersistenceUpdateCounter > updates);
        }

        [Fact]
        public void WithoutPurchaserPurchaseAndRestoreReportUnavailable()
        {
            var persistence = BootWithProducts(false);

            Assert.False(persistence.PurchaseItem("city"));
            Assert.Equal((Events.PurchaseIsFailed, Errors.PurchasingIsUnavailable), TakeEvent(persistence));
            Assert.False(persistence.RestoreAll());
            Assert.Equal((Events.RestorationIsFailed, Errors.PurchasingIsUnavailable), TakeEvent(persistence));
            // Each event is handed out once: after both have been taken there is none left.
            Assert.False(persistence.TakeLastEventAndError(out _, out _));
            // Without a purchaser no request is made at all.
            Assert.Equal(0, persistence.PurchaserRequestCounter);
        }

        [Fact]
        public void AStoreSuccessUnlocksTheListedLockedPackagesAndSaves()
        {
            var persistence = BootWithProducts(true);
            var product = persistence.gameObject.AddComponent<PurchaserProduct>();
            product.Name = "city";
            User.IsReplay = false;

            // The store's success event is called directly, since no store answers here.
            persistence.OnPurchasingEvent(product, Events.PurchaseIsSuccessed, Errors.NoError);

            Assert.Equal((Events.PurchaseIsSuccessed, Errors.NoError), TakeEvent(persistence));
            Assert.False(persistence.TakeLastEventAndError(out _, out _));
            // Only the Locked package listed by the product is made Playable; the Completed one
            // keeps its state.
            Assert.Equal(PackageStates.Playable, User.SeekPackageInfo("city").State);
            Assert.Equal(PackageStates.Completed, User.SeekPackageInfo("garden").State);
            Assert.False(User.IsReplay);
            // The unlock is saved at once: the stored list holds city as Playable with an empty
            // last level ID.
            Assert.Contains("[city,Playable,]", PlayerPrefs.GetString("User.0.PackageInfos", ""));

            product.Name = "mega";
            // The MegaCollection product turns on replay for the user.
            persistence.OnPurchasingEvent(product, Events.PurchaseIsSuccessed, Errors.NoError);
            Assert.True(User.IsReplay);
        }

        [Fact]
        public void AStoreSuccessForAnUnknownOrDisabledProductFails()
        {
            var persistence = BootWithProducts(true);
            var product = persistence.gameObject.AddComponent<PurchaserProduct>();
            User.IsReplay = false;

            foreach (var name in new[] { "unknown", "off" })
            {
                product.Name = name;
                persistence.OnPurchasingEvent(product, Events.PurchaseIsSuccessed, Errors.NoError);
                // A success for these products leaves two events; the first is skipped and the
                // second must be the failure with ProductIsUnavailable.
                TakeEvent(persistence);
                Assert.Equal((Events.PurchaseIsFailed, Errors.ProductIsUnavailable), TakeEvent(persistence));
            }
            Assert.False(User.IsReplay);
            // Neither product changes the user or causes a save.
            Assert.False(persistence.Prefs.IsAnySaved);
        }

        [Fact]
        public void FadeColorIsKeptInPlayerPrefsForTheFaderOfTheNextRun()
        {
            Boot();
            Assert.Equal(Color.black, BsPersistenceGlobals.FadeColor);
            var color = new Color(0.25f, 0.5f, 0.75f, 1f);
            // The colour is written to PlayerPrefs, which is why it is still there after the
            // restart below.
            BsPersistenceGlobals.FadeColor = color;
            EngineHost.Reset();

            var persistence = NewPersistence();
            var fader = new GameObject("Fader").AddComponent<BsFader>();
            fader.transform.SetParent(persistence.transform, false);
            persistence.Fader = fader;
            Boot(NewGlobals(Platforms.Desktop), persistence);
            // The fader of the next run takes the kept colour both as its default and as its
            // current colour.
            Assert.Equal(color, fader.DefaultColor);
            Assert.Equal(color, fader.Color);
        }

        #endregion

        #region review

        [Fact]
        public void RatingEndsTheReviewingAndSavesItButRemindLaterKeepsIt()
        {
            var persistence = NewPersistence();
            var review = persistence.ReviewManager = persistence.gameObject.AddComponent<ReviewManager>();
            Boot(NewGlobals(Platforms.Desktop), persistence);

            // Asking to be reminded later keeps the user in the IsReviewing state.
            review.OnRemindLater();
            Assert.Equal(ReviewManager.Results.RemindLater, persistence.ReviewLastResult);
            Assert.True(User.IsReviewing);

            review.OnRate();
            Assert.Equal(ReviewManager.Results.Rated, persistence.ReviewLastResult);
            Assert.False(User.IsReviewing);
            // Rating ends it and saves 0; the default of 1 makes a missing key fail the check.
            Assert.Equal(0, PlayerPrefs.GetInt("User.0.IsReviewing", 1));
        }

        #endregion

        #region prefs model

        [Fact]
        public void SavedPrefsAreFoundByTheNextRun()
        {
            var persistence = Boot();
            User.MusicVolume = 0.25f;
            User.TooltipsMask = 5;
            User.ContinuePlace = PersistenceUserPrefs.ContinuePlaces.Map;
            User.SeekPackageInfo("garden").State = PackageStates.Completed;
            User.SeekPackageInfo("garden").LastLevelID = "garden-3";
            User.SeekLevelInfo("garden-2").State = BsLevelInfo.States.Played;
            User.MyPhotosFileNames = new[] { "a.jpg", "b.jpg" };
            User.LastPlayedLevelIndex = 1;
            var level = (BsPersistenceUserLevelPrefs)User.SeekLevel(1);
            level.LastLevelID = "garden-2";
            level.MapSlidings = new[] { new Vector2(1.5f, -2f), Vector2.zero };
            // The forced save writes everything to PlayerPrefs before the restart, which is the
            // only thing the next boot can read.
            persistence.Prefs.SaveForced();
            EngineHost.Reset();

            Boot();
            // The second boot counts as the user's second run.
            Assert.Equal(2, User.GameRunNumber);
            Assert.Equal(0.25f, User.MusicVolume);
            Assert.Equal(5, User.TooltipsMask);
            Assert.Equal(PersistenceUserPrefs.ContinuePlaces.Map, User.ContinuePlace);
            Assert.Equal(PackageStates.Completed, User.SeekPackageInfo("garden").State);
            Assert.Equal("garden-3", User.SeekPackageInfo("garden").LastLevelID);
            Assert.Equal(BsLevelInfo.States.Played, User.SeekLevelInfo("garden-2").State);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, User.MyPhotosFileNames);
            level = (BsPersistenceUserLevelPrefs)BsPersistenceGlobals.CurrentUserLevelPrefs;
            Assert.Equal("garden-2", level.LastLevelID);
            // The level prefs come back through the current level, since the last played level
            // index 1 was saved with them.
            Assert.Equal(new[] { new Vector2(1.5f, -2f), Vector2.zero }, level.MapSlidings);
        }

        [Fact]
        public void SavedInfosWithoutStateOrWithAnUnknownOneAreSkipped()
        {
            Boot().Prefs.SaveForced();
            // In this list city has no state and garden has an unknown one, while forest is
            // complete.
            PlayerPrefs.SetString("User.0.PackageInfos", "[3][city][garden,Bogus,garden-1][forest,Playable,forest-2]");
            EngineHost.Reset();

            Boot();
            // City and garden fall back to NotLoaded, though garden still keeps its last level ID;
            // forest is read whole.
            Assert.Equal(PackageStates.NotLoaded, User.SeekPackageInfo("city").State);
            Assert.Equal(PackageStates.NotLoaded, User.SeekPackageInfo("garden").State);
            Assert.Equal("garden-1", User.SeekPackageInfo("garden").LastLevelID);
            Assert.Equal(PackageStates.Playable, User.SeekPackageInfo("forest").State);
            Assert.Equal("forest-2", User.SeekPackageInfo("forest").LastLevelID);
        }

        [Fact]
        public void DeletedStoredDatasLeaveADefaultUserAndNothingForTheNextRun()
        {
            var persistence = Boot();
            User.Name = "Ann";
            User.MusicVolume = 0.25f;
            persistence.Prefs.SaveForced();

            persistence.Prefs.DeleteStoredDatas();
            Assert.False(persistence.Prefs.IsAnySaved);
            // Deleting the stored data wipes PlayerPrefs and resets the music volume to 1, but the
            // user name set before is kept in memory.
            Assert.Equal("Ann", User.Name);
            Assert.Equal(1f, User.MusicVolume);
            EngineHost.Reset();

            Boot();
            // With nothing stored the next boot starts again at run 1 with the default volume.
            Assert.Equal(1, User.GameRunNumber);
            Assert.Equal(1f, User.MusicVolume);
        }

        #endregion
    }
}
