/*
 * Tests of the menu system built on the MenuWorld fixture. Each test adds menus, targets and
 * widgets under the menu root, calls Run, then advances simulated time with Step and checks menu,
 * transition, music, scene and widget state. Targets are appended to the control in the form the
 * editor stores them. Finish ends a transition that would otherwise wait forever and runs the
 * frame that opens the next menu. Most tests end with AssertNoException, which scans the Logged
 * lines for one starting with "Exception".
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
    /// <summary>
    /// A menu scene as the editor would hold it: Globals with the desktop platform, BsPersistenceGlobals and a
    /// MenuControlScene with a plain default transition ("Fade"). It is built inactive and switched on by Run.
    /// </summary>
    public abstract class MenuWorld : Engine
    {
        /// <summary>
        /// The three roots that Run activates, plus the Globals, persistence and menu-control
        /// components on them; Fade is the control's default transition made by BuildMenus.
        /// </summary>
        protected GameObject GlobalsObject, PersistenceObject, MenusObject;
        protected Globals Globals;
        protected BsPersistenceGlobals Persistence;
        protected MenuControlScene Control;
        protected MenuTransition Fade;

        /// <summary>
        /// Globals and persistence are built before the menus. Each component is kept with its
        /// GameObject so Run can switch the three on in that same order.
        /// </summary>
        protected MenuWorld()
        {
            Globals = NewGlobals(Globals.Platforms.Desktop);
            GlobalsObject = Globals.gameObject;

            Persistence = NewPersistence();
            PersistenceObject = Persistence.gameObject;

            Control = BuildMenus(out Fade);
            MenusObject = Control.gameObject;
        }

        /// <summary>
        /// Static so a scene-loading callback can build a second menu control without the fixture,
        /// as the scene test does for "game". The fade node is a child of the control and becomes
        /// its DefaultTransition. Targets starts as an empty array so Target can copy and extend
        /// it.
        /// </summary>
        protected static MenuControlScene BuildMenus(out MenuTransition fade)
        {
            var control = Node("Menus", null).AddComponent<MenuControlScene>();
            fade = Node("Fade", control.transform).AddComponent<MenuTransition>();
            control.DefaultTransition = fade;
            control.Targets = new MenuTarget[0];
            return control;
        }

        /// <summary>
        /// With no parent the component goes under the menus root, so it is switched on with the
        /// menu control when Run activates MenusObject.
        /// </summary>
        protected T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Node(name, parent ?? MenusObject.transform).AddComponent<T>();
        }

        /// <summary>
        /// Each call copies the current targets, appends one and assigns a new array, so targets
        /// keep the order of the calls. The scene test passes no Menu and gives a scene and menu
        /// name instead.
        /// </summary>
        protected static void Target(MenuControlScene control, string name, Menu menu = null, string sceneName = null, string menuName = null, string transitionType = null)
        {
            // strings as the editor serializes them: empty, never null
            var targets = new List<MenuTarget>(control.Targets);
            targets.Add(new MenuTarget { Name = name, Menu = menu, SceneName = sceneName ?? "", MenuName = menuName ?? "", TransitionType = transitionType ?? "" });
            control.Targets = targets.ToArray();
        }

        /// <summary>
        /// Adds the target to the fixture's own control.
        /// </summary>
        protected void Target(string name, Menu menu = null, string sceneName = null, string menuName = null, string transitionType = null)
        {
            Target(Control, name, menu, sceneName, menuName, transitionType);
        }

        /// <summary>A message box named as in the inspector (a box with no name would answer a hide request).</summary>
        protected T Box<T>(string name, Menu menu) where T : MessageBox
        {
            var box = Add<T>(name, menu.transform);
            box.Name = name;
            return box;
        }

        /// <summary>
        /// Sets the unformatted text; the tests read the shown text back through Text.
        /// </summary>
        protected TextMeshProSprite Text(string name, Transform parent, string text)
        {
            var sprite = Add<TextMeshProSprite>(name, parent);
            sprite.UnformatedText = text;
            return sprite;
        }

        /// <summary>Switches the scene on and runs its first frame.</summary>
        protected void Run()
        {
            GlobalsObject.SetActive(true);
            PersistenceObject.SetActive(true);
            MenusObject.SetActive(true);
            Step();
        }

        /// <summary>
        /// Runs frames of frame seconds until seconds are covered; the 0.0001 margin keeps float
        /// drift from adding an extra frame. Step(0.06f) runs frames at time 0, 0.02 and 0.04, then
        /// stops once time reaches about 0.06. Step() runs one frame, and Step(29f, 0.1f) runs
        /// about 290.
        /// </summary>
        protected static void Step(float seconds = 0.02f, float frame = 0.02f)
        {
            for (float time = 0f; time < seconds - 0.0001f; time += frame)
                EngineHost.Step(frame);
        }

        protected void AssertNoException()
        {
            // List.Find gives the first logged line starting with "Exception", or null when there
            // is none; only null passes.
            Assert.Null(Logged.Find(line => line.StartsWith("Exception")));
        }

        /// <summary>Ends the running transition (a plain one waits for it) and runs the frame that opens the next menu.</summary>
        protected void Finish(MenuControlScene control = null)
        {
            (control ?? Control).FinishTransition();
            Step();
        }
    }

    public class MenuTests : MenuWorld
    {
        /// <summary>Records the menu events its menu sends it.</summary>
        class EventsItem : MenuItem
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Counts the frames in which the menu gave this item an active update.
            /// </summary>
            public int ActiveUpdates;

            public override void OnMenuIsLoading() { base.OnMenuIsLoading(); Events.Add("Loading"); }
            public override void OnMenuIsStarting() { Events.Add("Starting"); }
            public override void OnMenuIsEnabled() { Events.Add("Enabled"); }
            public override void OnMenuIsDisabled() { Events.Add("Disabled"); }
            public override void OnMenuIsActiveUpdating() { ActiveUpdates++; }
        }

        void Music(string name)
        {
            // With this prefix, a menu whose MusicName is "theme" is looked up as the resource
            // "Music/theme".
            Persistence.MusicSourcePathAndPrefix = "Music/";
            var music = new GameObject(name);
            EngineHost.MarkAsPrefab(music);
            // A 60-second stereo clip, 44100 × 60 = 2,646,000 samples at 44100 Hz, long enough to
            // still be playing when the test checks.
            music.AddComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 60, 2, 44100, false);
            EngineHost.RegisterResource("Music/" + name, music);
        }

        void Level(int index, string sceneName, string menuName)
        {
            var level = new GameObject("level-" + index);
            EngineHost.MarkAsPrefab(level);
            var source = level.AddComponent<LevelSource>();
            source.Index = index;
            source.SceneName = sceneName;
            source.MenuName = menuName;
            // The path is the LevelSourcePathAndPrefix "Levels/level-" that the level test sets,
            // followed by the index.
            EngineHost.RegisterResource("Levels/level-" + index, level);
        }

        [Fact]
        public void TransitionToTargetOpensItsMenuWhenTheTransitionEndsAndPlaysItsMusic()
        {
            var main = Add<Menu>("Main");
            main.DefaultTransitionTargetName = "main";
            main.MusicName = Menu.StopMusicName;
            var options = Add<Menu>("Options");
            options.MusicName = "theme";
            Music("theme");
            Control.FirstMenu = main;
            Target("main", main);
            Target("options", options);
            Run();
            Assert.Same(main, Control.ActiveMenu);
            Assert.True(main.gameObject.activeSelf);
            Assert.False(options.gameObject.activeSelf);

            // The next music is chosen as soon as the transition is asked for, before any frame
            // runs.
            Assert.True(Control.TransitionTo("options"));
            Assert.Equal("theme", Persistence.NextMusic);
            // A plain transition does not end on its own: after a second the old menu is still
            // active and the new one only waits as NextMenu.
            Step(1f);
            Assert.Same(main, Control.ActiveMenu);
            Assert.Same(options, Control.NextMenu);
            Assert.Same(Fade, Control.ActiveTransition);
            Finish();
            Assert.Same(options, Control.ActiveMenu);
            Assert.Null(Control.ActiveTransition);
            Assert.False(main.gameObject.activeSelf);
            Assert.True(options.gameObject.activeSelf);
            Step(3f);
            Assert.Equal("theme", Persistence.CurrentMusic);
            Assert.True(Persistence.IsMusicPlaying());

            // Asking for the menu that is already active gives false and starts no transition.
            Assert.False(Control.TransitionTo("options"));
            Assert.True(Control.TransitionBack());
            // Main's music is StopMusicName, so going back leaves no next music.
            Assert.Null(Persistence.NextMusic);
            Finish();
            Assert.Same(main, Control.ActiveMenu);
            // An unknown target name throws rather than returning false.
            Assert.Throws<UnityException>(() => Control.TransitionTo("nowhere"));
            AssertNoException();
        }

        [Fact]
        public void TargetInAnotherSceneIsLoadedThroughPersistenceAndOpensItsMenuThere()
        {
            Control.FirstMenu = Add<Menu>("Main");
            Target("play", sceneName: "game", menuName: "Hud");
            // The outgoing scene's Globals names this control for transitions; the loaded scene
            // names its own control the same way.
            Globals.TransitionMenuControl = Control;
            MenuControlScene game = null;
            Menu hud = null;
            // Runs when "game" is loaded. It builds that scene's Globals and menu control, with
            // "Start" as the first menu and "Hud" as a second one, and switches them on.
            EngineHost.RegisterScene("game", () =>
            {
                var globals = NewGlobals(Globals.Platforms.Desktop);
                game = BuildMenus(out _);
                game.FirstMenu = Add<Menu>("Start", game.transform);
                hud = Add<Menu>("Hud", game.transform);
                globals.TransitionMenuControl = game;
                globals.gameObject.SetActive(true);
                game.gameObject.SetActive(true);
            });
            Run();

            Assert.True(Control.TransitionTo("play"));
            // A target with a scene name records the scene to load as NextScene.
            Assert.Equal("game", Control.NextScene);
            Finish();
            // Finish sets off the load; the extra 0.1 s of frames lets the new scene come up.
            Step(0.1f);
            Assert.Equal("game", SceneManager.GetActiveScene().name);
            // The control of the new scene has consumed the menu name handed over through
            // persistence, and it opens "Hud" next instead of its first menu "Start".
            Assert.Null(Persistence.NextMenuName);
            Assert.True(Persistence != null); // kept over the load
            Assert.Same(hud, game.NextMenu);
            Finish(game);
            Assert.Same(hud, game.ActiveMenu);
            AssertNoException();
        }

        [Fact]
        public void LevelTargetsGoToTheSceneAndMenuOfTheLevelSource()
        {
            // Level targets look up LevelSource prefabs under this prefix, as registered by Level.
            Persistence.LevelSourcePathAndPrefix = "Levels/level-";
            // Level 0 has an empty menu name. Only "forest" is registered as a scene because only
            // that one is loaded.
            Level(0, "intro", "");
            Level(2, "forest", "Hud");
            EngineHost.RegisterScene("forest", () => { });
            Control.FirstMenu = Add<Menu>("Main");
            // Special scene names: the first level, the level with index 2, and the last played
            // level.
            Target("first", sceneName: "<FirstLevel>");
            Target("second", sceneName: "<Level.2>");
            Target("last", sceneName: "<LastPlayedLevel>");
            Run();

            Assert.True(Control.TransitionTo("first"));
            Assert.Equal("intro", Control.NextScene);
            Control.CancelTransition();
            Assert.True(Control.TransitionTo("last")); // none played yet: the first level
            Assert.Equal("intro", Control.NextScene);
            Control.CancelTransition();
            // Once a last played index is set, <LastPlayedLevel> resolves to that level's scene.
            Persistence.Prefs.CurrentUser.LastPlayedLevelIndex = 2;
            Assert.True(Control.TransitionTo("last"));
            Assert.Equal("forest", Control.NextScene);
            Control.CancelTransition();
            Assert.True(Control.TransitionTo("second"));
            Assert.Equal("forest", Control.NextScene);
            Finish();
            // When the transition ends, level 2's menu name waits in persistence. Forest's
            // callback builds no menu control, and the scene change shows one frame later.
            Assert.Equal("Hud", Persistence.NextMenuName);
            Step();
            Assert.Equal("forest", SceneManager.GetActiveScene().name);
            AssertNoException();
        }

        [Fact]
        public void MenuSceneWithoutDefaultTransitionDoesNotStart()
        {
            // Without a default transition the control logs an exception on start and opens no
            // menu.
            Control.DefaultTransition = null;
            Control.FirstMenu = Add<Menu>("Main");
            Run();
            Assert.Contains(Logged, line => line.StartsWith("Exception") && line.Contains("Default transition must have been defined"));
            Assert.Null(Control.ActiveMenu);
        }

        [Fact]
        public void MenuStatusFollowsTheTransitionAndItsItemsGetTheEvents()
        {
            var main = Add<Menu>("Main");
            var mainItem = Add<EventsItem>("Item", main.transform);
            var button = Add<Button>("Button", main.transform);
            var options = Add<Menu>("Options");
            var optionsItem = Add<EventsItem>("Item", options.transform);
            Control.FirstMenu = main;
            Target("options", options);
            Run();
            Assert.Equal(Menu.ControlStatus.Active, main.CurrentControlStatus);
            Assert.Equal(Menu.ControlStatus.Inactive, options.CurrentControlStatus);
            // On start every item gets Loading, Starting and Disabled; only the first menu's item
            // then gets Enabled.
            Assert.Equal(new[] { "Loading", "Starting", "Disabled", "Enabled" }, mainItem.Events);
            Assert.Equal(new[] { "Loading", "Starting", "Disabled" }, optionsItem.Events);
            Step(0.1f);
            // Active updates go only to items of the active menu.
            Assert.True(mainItem.ActiveUpdates > 0);
            Assert.Equal(0, optionsItem.ActiveUpdates);
            Assert.True(button.interactable);

            // "name~seconds" waits, without interaction, before the transition begins
            main.TransitionTo("options~0.5");
            Assert.Equal(Menu.ControlStatus.TransitionWaiting, main.CurrentControlStatus);
            // While the menu waits, its buttons are not interactable.
            Assert.False(button.interactable);
            // 0.4 s is under the 0.5 s wait, so no transition has started yet. 0.2 s more passes
            // it and the fade starts, putting both menus in Transition status.
            Step(0.4f);
            Assert.Null(Control.ActiveTransition);
            Step(0.2f);
            Assert.Same(options, Control.NextMenu);
            Assert.Equal(Menu.ControlStatus.Transition, main.CurrentControlStatus);
            Assert.Equal(Menu.ControlStatus.Transition, options.CurrentControlStatus);

            Finish();
            Assert.Equal(Menu.ControlStatus.Inactive, main.CurrentControlStatus);
            Assert.Equal(Menu.ControlStatus.Active, options.CurrentControlStatus);
            // After the switch, each item's last event matches its menu's new state.
            Assert.Equal("Disabled", mainItem.Events[mainItem.Events.Count - 1]);
            Assert.Equal("Enabled", optionsItem.Events[optionsItem.Events.Count - 1]);
            AssertNoException();
        }

        [Fact]
        public void ConjureTransitionSwitchesMenusOnAccomplishingAndEndsOnFinishIt()
        {
            var main = Add<Menu>("Main");
            var options = Add<Menu>("Options");
            var conjure = Add<ConjureTransition>("Conjure");
            Control.FirstMenu = main;
            // The transition type picks a transition by name: "Conjure" finds the node of that
            // name under the menus, while an unknown type falls back to the default Fade.
            Target("options", options, transitionType: "Conjure");
            Target("main", main, transitionType: "Unknown");
            Run();
            Assert.Same(conjure, Control.GetTarget("options").Transition);
            Assert.Same(Fade, Control.GetTarget("main").Transition);

            // AccomplishTransitionTo takes a menu name and a transition type. With the conjure
            // transition the menu objects swap at once, but ActiveMenu stays main until Finish.
            Assert.True(Control.AccomplishTransitionTo("Options", "Conjure"));
            Assert.Same(conjure, Control.ActiveTransition);
            Assert.False(main.gameObject.activeSelf);
            Assert.True(options.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Step(1f);
            Assert.Same(main, Control.ActiveMenu);
            Finish();
            Assert.Same(options, Control.ActiveMenu);
            Assert.Equal(MenuTransition.ControlStatus.Inactive, conjure.CurrentStatus);
            AssertNoException();
        }

        [Fact]
        public void MessageBoxFadesInWithItsTextsAndAnotherBoxReplacesIt()
        {
            var main = Add<Menu>("Main");
            var info = Box<MessageBox>("Info", main);
            // Gives the box a sprite, so its fade can be followed through MainSprite's
            // transparency.
            info.gameObject.AddComponent<AnySprite>();
            info.TitleText = Text("Title", info.transform, "Information");
            info.DescriptionText = Text("Description", info.transform, "Nothing new.");
            var other = Box<MessageBox>("Other", main);
            other.DescriptionText = Text("Description", other.transform, "Something else.");
            Control.FirstMenu = main;
            Run();
            Assert.False(info.gameObject.activeSelf);
            Assert.Null(main.ActiveMessageBox);

            // The text passed to Show replaces the description; the title keeps the text set up
            // front.
            info.Show("Saved.");
            Assert.Same(info, main.ActiveMessageBox);
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal("Saved.", info.DescriptionText.Text);
            Assert.Equal("Information", info.TitleText.Text);
            // Partway through the fade in the box is still activating, with transparency between
            // 0.3 and 0.7. After 0.3 s more it is fully shown.
            Step(0.24f);
            Assert.Equal(MessageBox.Actions.Activating, info.CurrentAction);
            Assert.InRange(info.MainSprite.LocalTransparency, 0.3f, 0.7f);
            Step(0.3f);
            Assert.Equal(MessageBox.Actions.Active, info.CurrentAction);
            Assert.Equal(1f, info.MainSprite.LocalTransparency);

            // Showing another box makes it the active one at once; the first box goes off within
            // 0.6 s.
            other.Show();
            Assert.Same(other, main.ActiveMessageBox);
            Assert.Equal("Something else.", other.DescriptionText.Text);
            Step(0.6f);
            Assert.False(info.gameObject.activeSelf);
            Assert.Equal(MessageBox.Actions.Active, other.CurrentAction);

            // Closing clears ActiveMessageBox at once, while the box fades out and goes inactive
            // over the next frames.
            other.Close(MessageBox.Results.Ok);
            Assert.Null(main.ActiveMessageBox);
            Step(0.6f);
            Assert.False(other.gameObject.activeSelf);
            Assert.Equal(MessageBox.Actions.Inactive, other.CurrentAction);
            AssertNoException();
        }

        [Fact]
        public void WaitingProgressBarGivesUpAfterItsTimeoutAndClearsThePurchaseRequests()
        {
            var main = Add<Menu>("Main");
            var bar = Add<WaitingProgressBar>("Waiting", main.transform);
            // The menu's progress bar, which ShowProgressBar turns on.
            main.ProgressBar = bar;
            var box = Box<MessageBox>("Info", main);
            Control.FirstMenu = main;
            Run();
            Assert.False(bar.IsActive);

            main.ShowProgressBar();
            Assert.True(bar.IsActive);
            // A message box shown over the bar hides it within 0.6 s.
            box.Show();
            Step(0.6f);
            Assert.False(bar.IsActive);
            Assert.False(bar.gameObject.activeSelf);
            box.Close();

            // a store request (as a store would report it) keeps the bar waiting up to its timeout
            Persistence.OnPurchasingEvent(null, Purchaser.PurchaseEvents.PurchaseIsStarted, Purchaser.PurchaseErrors.NoError);
            Assert.Equal(1, Persistence.PurchaserRequestCounter);
            bar.IsWaiting = true;
            Assert.True(bar.IsActive);
            // 290 frames of 0.1 s (29 s) leave the bar waiting. 1.5 s more (30.5 s in all) passes
            // its timeout, which ends the wait and resets the request counter to 0.
            Step(29f, 0.1f);
            Assert.True(bar.IsWaiting);
            Assert.Equal(1, Persistence.PurchaserRequestCounter);
            Step(1.5f, 0.1f);
            Assert.False(bar.IsWaiting);
            Assert.Equal(0, Persistence.PurchaserRequestCounter);
            Step(0.6f);
            Assert.False(bar.gameObject.activeSelf);
            AssertNoException();
        }

        [Fact]
        public void CheckboxClickSwitchesItsButtonsAndCallsTheCallbackOfTheNewState()
        {
            // Made outside any menu. Awake is called by hand before the callbacks are set, and the
            // object keeps the type name, which is why the calls read "CheckboxButton".
            var checkbox = Make<CheckboxButton>();
            checkbox.On = Make<Button>("On");
            checkbox.Off = Make<Button>("Off");
            checkbox.IsOnDefault = true;
            checkbox.Awake();
            checkbox.OnCallback = new EventTrigger.TriggerEvent();
            checkbox.OffCallback = new EventTrigger.TriggerEvent();
            var calls = new List<string>();
            // data.selectedObject is the checkbox's own object in both callbacks.
            checkbox.OnCallback.AddListener(data => calls.Add("on:" + data.selectedObject.name));
            checkbox.OffCallback.AddListener(data => calls.Add("off:" + data.selectedObject.name));
            Step();
            Assert.True(checkbox.IsOn);
            Assert.True(checkbox.On.gameObject.activeSelf);
            Assert.False(checkbox.Off.gameObject.activeSelf);

            // Setting IsClickedOn to true flips the state from on to off and calls OffCallback.
            checkbox.IsClickedOn = true;
            Assert.False(checkbox.IsOn);
            Assert.False(checkbox.On.gameObject.activeSelf);
            Assert.True(checkbox.Off.gameObject.activeSelf);
            // Of these two assignments only one flips the state back on, so OnCallback runs once
            // and the list holds just two calls.
            checkbox.IsClickedOn = true;
            checkbox.IsClickedOn = false;
            Assert.True(checkbox.IsOn);
            Assert.Equal(new[] { "off:CheckboxButton", "on:CheckboxButton" }, calls);
        }

        [Fact]
        public void NumberButtonCountsItsTextTowardsTheValueInTimedSteps()
        {
            var main = Add<Menu>("Main");
            var number = Add<AddNumberButton>("Coins", main.transform);
            number.TextSprite = Text("Text", number.transform, "");
            // Each timed step closes 50% of the gap between the shown value and the target, one
            // step every 0.1 s.
            number.IncreasingStepPercent = 50;
            number.IncreasingTime = 0.1f;
            Control.FirstMenu = main;
            Run();
            // Setting DisplayedValue shows it at once, without counting.
            number.DisplayedValue = 10;
            Assert.Equal("10", number.TextSprite.Text);

            // Going from 10 to 20, the first frame shows 15 (half of 10). 0.06 s later it is still
            // 15, under the 0.1 s step time. After another 0.1 s, 15 plus half of 5 shows 17, and
            // a second later it has reached 20.
            number.Value = 20;
            Step();
            Assert.Equal("15", number.TextSprite.Text);
            Step(0.06f);
            Assert.Equal("15", number.TextSprite.Text);
            Step(0.1f);
            Assert.Equal("17", number.TextSprite.Text);
            Step(1f);
            Assert.Equal("20", number.TextSprite.Text);

            // A smaller value is not counted down: it shows at once.
            number.Value = 4;
            Step();
            Assert.Equal("4", number.TextSprite.Text);
            AssertNoException();
        }
    }
}
