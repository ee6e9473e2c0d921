/*
 * Tests the title screen and the menu screens in a built scene. TitleTests builds a title object
 * and desktop globals, steps the engine in 0.05 s frames and measures how long it takes for the
 * main scene to become active. ScreenTests puts a Main menu and one screen into a MenuWorld, runs
 * it, steps time and checks transitions, message boxes, user volumes and saved PlayerPrefs values.
 * Both rely on state shared through the base classes: EngineHost, Control, Persistence, Globals
 * and the Logged lines, where any logged exception fails a test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Union.Common;
using Union.Menu;
using Union.Menu.Proto;
using Union.Services;
using Union.Visuals;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The title: BsTitle loads "main.v04.1" in the background and lets it in when its show is over.</summary>
    public class TitleTests : Engine
    {
        /// <summary>
        /// The title component under test, kept so that tests can change its timings and check that
        /// it survives the load.
        /// </summary>
        BsTitle mTitle;

        /// <summary>
        /// The tags are defined before anything is tagged. The registered loader builds a second
        /// set of globals and activates it when "main.v04.1" is loaded.
        /// </summary>
        public TitleTests()
        {
            EngineHost.DefineTags("Globals", "PersistenceGlobals", "SceneLoader");
            EngineHost.RegisterScene("main.v04.1", () => TitleGlobals().SetActive(true));
            var globals = TitleGlobals();
            var title = Node("Title", null);
            title.tag = "SceneLoader";
            mTitle = title.AddComponent<BsTitle>();
            title.AddComponent<RandomList>();
            mTitle.LogoMesh = Child<MeshSprite>("LogoMesh", title.transform);
            mTitle.LogoSprite = Child<AnySprite>("Logo", title.transform);
            // Globals are activated before the title, so they are in place when the title's object
            // becomes active.
            globals.SetActive(true);
            title.SetActive(true);
        }

        // Globals with the desktop platform, its orthographic main camera and the event system.
        static GameObject TitleGlobals()
        {
            var globals = Node("Globals", null);
            globals.tag = "Globals";
            // The same orthographic camera is given to the desktop platform as its MainCamera and
            // to BsGlobals as its GlobalCamera.
            var bsGlobals = globals.AddComponent<BsGlobals>();
            var camera = Child<Camera>("Camera", globals.transform);
            camera.orthographic = true;
            camera.gameObject.tag = "MainCamera";
            var orthoCamera = camera.gameObject.AddComponent<OrthoCamera>();
            var platform = Child<BsPlatformGlobals>("Desktop", globals.transform);
            platform.Platform = Globals.Platforms.Desktop;
            platform.MainCamera = orthoCamera;
            bsGlobals.GlobalCamera = orthoCamera;
            bsGlobals.EventSystem = Child<EventSystem>("EventSystem", globals.transform);
            return globals;
        }

        /// <summary>
        /// Makes a new node with the given name under the parent and returns the added component,
        /// not the node.
        /// </summary>
        static T Child<T>(string name, Transform parent) where T : Component
        {
            return Node(name, parent).AddComponent<T>();
        }

        // Runs frames of 0.05 s until the main scene is the active one, a tap held from tapTime on; the time it took.
        float LoadMain(float tapTime = -1f)
        {
            float time = 0f;
            // The 30 s cap ends the loop even if the scene never becomes active; the returned time
            // of about 30 then fails every range that the tests assert.
            while (SceneManager.GetActiveScene().name != "main.v04.1" && time < 30f)
            {
                // From tapTime on, the mouse is held down at the screen centre (640, 360) on every
                // frame; a negative tapTime means no tap at all.
                if (tapTime >= 0f && time >= tapTime)
                    EngineHost.SetMouse(new Vector2(640f, 360f), true);
                EngineHost.Step(0.05f);
                time += 0.05f;
            }
            // Any logged line that starts with "Exception" fails the test, even if the scene did
            // load.
            Assert.Null(Logged.Find(line => line.StartsWith("Exception")));
            return time;
        }

        [Fact]
        public void TitleActivatesTheLoadedMainSceneWhenItsShowIsOverAndStaysAlive()
        {
            // One frame is enough for the title to log its Appearing action.
            EngineHost.Step(0.05f);
            Assert.Contains("Title action:Appearing", Logged);
            // With no tap, the load takes 8.5 to 11 s. Afterwards the title is still alive, is
            // still the object tagged SceneLoader, and its logo is shown fully opaque.
            float time = LoadMain();
            Assert.InRange(time, 8.5f, 11f);
            Assert.Contains("Title action:GameLoadingWaiting", Logged);
            Assert.True(mTitle != null);
            Assert.Same(mTitle.gameObject, GameObject.FindGameObjectWithTag("SceneLoader"));
            Assert.True(mTitle.LogoSprite.gameObject.activeSelf);
            Assert.Equal(1f, mTitle.LogoSprite.LocalTransparency);
        }

        [Fact]
        public void TapShortensTheWaitForTheMainScene()
        {
            // Holding a tap from 3 s on brings the wait down to 5.5 to 8 s, against 8.5 to 11 s
            // without a tap.
            Assert.InRange(LoadMain(tapTime: 3f), 5.5f, 8f);
        }

        [Fact]
        public void SafetyTimeLetsTheMainSceneInBeforeALongAnimationEnds()
        {
            // Even with a 60 s map animation, the main scene comes in after 12 to 17 s, so the
            // wait has a cap that does not depend on how long the animation is.
            mTitle.MapAppearingTime = 60f;
            Assert.InRange(LoadMain(), 12f, 17f);
        }
    }

    /// <summary>The menu screens, each placed in a menu scene the way the editor would hold it.</summary>
    public class ScreenTests : MenuWorld
    {
        /// <summary>
        /// Read afresh on each use, so it always gives the current user of the persistence prefs.
        /// </summary>
        PersistenceUserPrefs User
        {
            get { return Persistence.Prefs.CurrentUser; }
        }

        // A "Main" menu to start on and come back to, and the screen under test reached from it by its target.
        T Screen<T>(string name) where T : Menu
        {
            // Main is the first menu and the target "main", so Open("main") brings a test back to
            // it.
            var main = Add<Menu>("Main");
            main.DefaultTransitionTargetName = "main";
            Control.FirstMenu = main;
            Target("main", main);
            var screen = Add<T>(name);
            Target(name, screen);
            return screen;
        }

        void Open(string name)
        {
            // TransitionTo has to accept the name. Finish then completes the transition, so the
            // screen is the active menu before the test asserts anything.
            Assert.True(Control.TransitionTo(name));
            Finish();
        }

        [Fact]
        public void SplashShowsItsLogosInTurnThenGoesWhereTheUserContinues()
        {
            var splash = Add<SplashMenu>("Splash");
            var first = Node("Studio", splash.transform);
            var second = Node("Publisher", splash.transform);
            splash.Logos = new[] { first, second };
            // Each continue place is mapped to a transition target, and the splash follows the one
            // that matches the user's ContinuePlace.
            splash.ContinueTransitions = new[]
            {
                new SplashContinueTransition { Place = PersistenceUserPrefs.ContinuePlaces.Default, Transition = "home" },
                new SplashContinueTransition { Place = PersistenceUserPrefs.ContinuePlaces.Map, Transition = "map" },
            };
            Target("home", Add<Menu>("Home"));
            var map = Add<Menu>("Map");
            Target("map", map);
            Control.FirstMenu = splash;
            Run();
            // This is set after Run but before the logos end, because the splash reads it only
            // when it continues.
            User.ContinuePlace = PersistenceUserPrefs.ContinuePlaces.Map;

            // Timeline: at 0.5 s only the first logo shows, at 1.5 s only the second, still with
            // no transition, and at 2.5 s Map is queued as the next menu.
            Step(0.5f);
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);
            Step(1f);
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
            Assert.Null(Control.ActiveTransition);
            Step(1f);
            Assert.Same(map, Control.NextMenu);
            Finish();
            Assert.Same(map, Control.ActiveMenu);
            AssertNoException();
        }

        [Fact]
        public void QuitAsksFirstThenSavesThePrefsAndQuits()
        {
            var menu = Add<ServiceMenu>("Main");
            menu.MBQuit = Box<MessageBox>("Quit", menu);
            Control.FirstMenu = menu;
            Run();

            menu.QuitWithAsk();
            Assert.Same(menu.MBQuit, menu.ActiveMessageBox);
            // Answering "No" closes the box and leaves the game running.
            menu.MBQuit.Close("No");
            Step(0.6f);
            Assert.False(EngineHost.QuitRequested);

            User.MusicVolume = 0.25f;
            // The prefs are marked dirty so that the quit path has an unsaved change of 0.25 to
            // write.
            Persistence.Prefs.SetDirty();
            menu.QuitWithAsk();
            Step(0.6f);
            // "Yes" does not quit at once. After a further 0.6 s the quit is requested and 0.25
            // has been saved under the first user's key.
            menu.MBQuit.Close("Yes");
            Assert.False(EngineHost.QuitRequested);
            Step(0.6f);
            Assert.True(EngineHost.QuitRequested);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("User.0.MusicVolume", 1f));

            // without a question box it quits at once
            EngineHost.QuitRequested = false;
            // With no question box, QuitWithAsk requests the quit straight away.
            menu.MBQuit = null;
            menu.QuitWithAsk();
            Assert.True(EngineHost.QuitRequested);
            AssertNoException();
        }

        [Fact]
        public void ShopHidesItsItemsAndAFailedPurchaseEndsInAFailureBox()
        {
            Persistence.Purchaser = Add<Purchaser>("Purchaser", PersistenceObject.transform);
            // The purchaser name "full" is mapped to the mega-collection item type that the Full
            // shop item refers to.
            Persistence.BsPurchaserProducts = new[]
            {
                new BsPersistencePurchaserProduct { PurchaserName = "full", Type = BsPersistencePurchaserProduct.ItemTypes.MegaCollection },
            };
            Globals.Advertiser = Add<Advertiser>("Advertiser", GlobalsObject.transform);
            var shop = Screen<ShopMenu>("shop");
            shop.AdvertisingTransition = "main";
            var full = Add<ShopItem>("Full", shop.transform);
            full.PurchaserName = "full";
            var free = Add<ShopItem>("Free", shop.transform);
            free.Type = ShopItem.Types.Advertising;
            shop.ProgressBar = Add<ProgressBar>("Progress", shop.transform);
            shop.MBConnectionFailed = Box<MessageBox>("ConnectionFailed", shop);
            shop.MBPurchaseFailed = Box<MessageBox>("PurchaseFailed", shop);
            Run();
            Open("shop");
            // Both items are hidden when the shop opens. The progress bar is active 2.1 s later.
            Assert.False(full.gameObject.activeSelf);
            Assert.False(free.gameObject.activeSelf);
            Step(2.1f);
            Assert.True(shop.IsProgressBarActive);

            // unavailable purchasing is told as a failed connection; the shop stays while it waits for the store
            full.PurchaseIt();
            Step();
            Assert.Same(shop.MBConnectionFailed, shop.ActiveMessageBox);
            shop.MBConnectionFailed.Close();
            Step(0.6f);
            Assert.Null(Control.ActiveTransition);

            // without that box the purchase-failed box tells it, and closing it leaves the shop
            shop.MBConnectionFailed = null;
            full.PurchaseIt();
            Step();
            Assert.Same(shop.MBPurchaseFailed, shop.ActiveMessageBox);
            shop.MBPurchaseFailed.Close();
            Step(0.6f);
            Assert.Equal("Main", Control.NextMenu.name);
            Assert.False(full.gameObject.activeSelf);
            AssertNoException();
        }

        [Fact]
        public void SettingsSlidersAndTogglesSetTheUserVolumesWhichAreSavedOnLeaving()
        {
            var settings = Screen<SettingsMenu>("settings");
            // Empty language arrays let the screen open with no language buttons to handle.
            settings.LanguageCodes = new string[0];
            settings.LanguageButtons = new AnySprite[0];
            settings.MusicSlider = Add<Slider>("MusicSlider", settings.transform);
            settings.MusicSlider.maxValue = 10f;
            settings.MusicToggle = Add<CheckboxButton>("MusicToggle", settings.transform);
            settings.SliderTickSound = Add<AudioSource>("Tick", settings.transform);
            // A tick clip of 4410 samples at 44100 Hz, which lasts 0.1 s, so that the slider sound
            // can be checked with isPlaying.
            settings.SliderTickSound.clip = AudioClip.Create("tick", 4410, 1, 44100, false);
            Run();
            Open("settings");
            // A full user volume of 1 shows as the slider's maximum, 10.
            Assert.Equal(10f, settings.MusicSlider.value);

            // The slider value is divided by its maximum: 4 of 10 gives a volume of 0.4. Moving it
            // also turns the toggle on and plays the tick.
            settings.MusicVolumeOnSlider = 4f;
            Assert.Equal(0.4f, User.MusicVolume, 4);
            Assert.True(settings.MusicToggle.IsOn);
            Assert.True(settings.SliderTickSound.isPlaying);
            // Turning music off sets the volume and the slider to 0. Turning it on again brings
            // back the earlier 0.4.
            settings.IsMusicOn = false;
            Assert.Equal(0f, User.MusicVolume);
            Assert.Equal(0f, settings.MusicSlider.value);
            Assert.False(settings.MusicToggle.IsOn);
            settings.IsMusicOn = true;
            Assert.Equal(0.4f, User.MusicVolume, 4);
            // A slider value of 25, beyond the maximum of 10, still gives a volume of only 1.
            settings.MusicVolumeOnSlider = 25f;
            Assert.Equal(1f, User.MusicVolume);
            // Turning the sound off also mutes the AudioListener.
            settings.IsSoundOn = false;
            Assert.Equal(0f, User.SoundVolume);
            Assert.Equal(0f, AudioListener.volume);

            // While the screen is open, PlayerPrefs still reads 1. Leaving it to main saves the
            // 0.7 set by the slider at 7.
            settings.MusicVolumeOnSlider = 7f;
            Assert.Equal(1f, PlayerPrefs.GetFloat("User.0.MusicVolume", 1f));
            Open("main");
            Assert.Equal(0.7f, PlayerPrefs.GetFloat("User.0.MusicVolume", 1f), 4);
            AssertNoException();
        }

        [Fact]
        public void HighscoreBoardTellsTheConnectionFailedAndLeavesWhenTheBoxIsClosed()
        {
            // Opening the board registers it as the manager's listener and shows the
            // connection-failed box at once. Closing the box leads to Main, and once the
            // transition finishes the listener is cleared.
            Persistence.HighscoreManager = Add<HighscoreManager>("Highscores", PersistenceObject.transform);
            var board = Screen<HighscoreBoardMenu>("board");
            board.MBConnectionFailed = Box<MessageBox>("ConnectionFailed", board);
            Run();
            Open("board");
            Assert.Same(board, Persistence.HighscoreManager.Listener);
            Assert.Same(board.MBConnectionFailed, board.ActiveMessageBox);

            board.MBConnectionFailed.Close();
            Step(0.6f);
            Assert.Equal("Main", Control.NextMenu.name);
            Finish();
            Assert.Null(Persistence.HighscoreManager.Listener);
            AssertNoException();
        }

        [Fact]
        public void CollectingAnAchievementSetsItsBitAndSavesIt()
        {
            // Each item names an achievement, and "FlewToTheMoon" is one that no bit is known for.
            var achievements = Add<AchivementsMenu>("Achievements");
            var fast = Add<AchivementItem>("Fast", achievements.transform);
            fast.AchivementName = "CompletedLevelInTime_3";
            var week = Add<AchivementItem>("Week", achievements.transform);
            week.AchivementName = "PlayedConsecutivelyDays_7";
            var unknown = Add<AchivementItem>("Unknown", achievements.transform);
            unknown.AchivementName = "FlewToTheMoon";
            Control.FirstMenu = achievements;
            Run();
            // The item is hidden until it has been collected.
            Assert.False(fast.gameObject.activeSelf);

            // Known names return true, even when collected again, and the unknown name returns
            // false. Between them the two known names set the bits worth 1 and 8, giving 0x9, and
            // the mask is saved at once.
            Assert.True(fast.CollectIt());
            Assert.True(week.CollectIt());
            Assert.False(unknown.CollectIt());
            Assert.True(fast.CollectIt());
            Assert.Equal(0x9, User.AchivementsMask);
            Assert.Equal(0x9, PlayerPrefs.GetInt("User.0.AchivementsMask", 0));
            AssertNoException();
        }

        [Fact]
        public void AdvertisingScreenGoesBackWhenTheAdIsNotReady()
        {
            // The stub advertiser is never ready, so opening the ads screen sends the user
            // straight back to Main.
            Globals.Advertiser = Add<Advertiser>("Advertiser", GlobalsObject.transform);
            Screen<AdvertisingMenu>("ads");
            Run();
            Open("ads");
            Assert.Equal("Main", Control.NextMenu.name);
            Finish();
            Assert.Equal("Main", Control.ActiveMenu.name);
            AssertNoException();
        }
    }
}
