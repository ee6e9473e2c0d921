using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Union.Common;
using Union.Menu;
using Union.Menu.Proto;
using Union.Services;
using Union.Visuals;

namespace Bs.Host
{
	////-- menu scenes
	////
	//// purpose: the Union menu screens, which only a scene places, in a scene built in code: "BsMenus" (globals with the
	//// camera's fader and the services, persistence with the purchaser and the highscore manager, and a MenuControlScene
	//// with the splash, a plain ServiceMenu as the main menu, the settings, shop, highscores, achievements and
	//// advertising screens); their UI objects in their plainest form, wired to the screens' own methods
	internal class MenuScenes
	{
		#region names

		public const string Option = "menus";
		public const string MenusScene = "BsMenus";

		// the music of the main menu (one of the host's music resources) and the length of a transition's animation
		public const string MainMusic = "music-1";
		public const float TransitionLength = 0.5f;

		private Scenes mScenes;

		#endregion

		public MenuScenes(Scenes scenes)
		{
			mScenes = scenes;
		}

		#region menus scene

		public void BuildMenus()
		{
			var globals = BuildGlobals();
			var persistence = BuildPersistence();
			var menus = BuildControl();
			globals.GetComponent<Globals>().TransitionMenuControl = menus;

			globals.SetActive(true);
			persistence.SetActive(true);
			menus.gameObject.SetActive(true);
		}

		////-- the scenes' globals with the camera's fader, the advertiser and the Facebook manager (both unsupported)
		internal GameObject BuildGlobals()
		{
			var root = mScenes.BuildGlobals();
			var globals = root.GetComponent<Globals>();
			var camera = root.GetComponentInChildren<OrthoCamera>(true);
			var faderObject = Scenes.Node("Fader", camera.transform, new Vector3(0f, 0f, 1f));
			faderObject.AddComponent<SpriteRenderer>().sprite = mScenes.Plain("camera-fader", 8, 8, Color.black);
			faderObject.transform.localScale = new Vector3(400f, 250f, 1f);
			camera.FaderSprite = Scenes.Add<FaderSprite>(faderObject);

			globals.Advertiser = Scenes.Add<Advertiser>(Scenes.Node("Advertiser", root.transform, Vector3.zero));
			globals.FBManager = Scenes.Add<FBManager>(Scenes.Node("FBManager", root.transform, Vector3.zero));
			return root;
		}

		////-- the persistence globals (with the purchaser) and the highscore manager (both unsupported), and the path of the
		//// level sources
		internal GameObject BuildPersistence()
		{
			var root = mScenes.BuildPersistence();
			var persistence = root.GetComponent<PersistenceGlobals>();
			persistence.HighscoreManager = Scenes.Add<HighscoreManager>(Scenes.Node("HighscoreManager", root.transform, Vector3.zero));
			persistence.LevelSourcePathAndPrefix = SessionScenes.LevelPath;
			return root;
		}

		////-- the menu control with its transitions, the screens and a target for each
		private MenuControlScene BuildControl()
		{
			var control = Scenes.Add<MenuControlScene>(Scenes.Node("Menus", null, Vector3.zero));
			control.DefaultTransition = Transition<MenuTransition>("Fade", control.transform);
			Transition<ConjureTransition>("Conjure", control.transform);

			var targets = new List<MenuTarget>();
			var splash = BuildSplash(control.transform);
			control.FirstMenu = splash;
			targets.Add(Target("splash", splash, string.Empty));
			targets.Add(Target("main", BuildMain(control.transform), string.Empty));
			targets.Add(Target("settings", BuildSettings(control.transform), string.Empty));
			targets.Add(Target("shop", BuildShop(control.transform), string.Empty));
			targets.Add(Target("highscores", BuildHighscores(control.transform), string.Empty));
			targets.Add(Target("achievements", BuildAchievements(control.transform), "Conjure"));
			targets.Add(Target("advertising", BuildAdvertising(control.transform), string.Empty));
			targets.Add(new MenuTarget { Name = "play", SceneName = "<FirstLevel>", MenuName = string.Empty, TransitionType = string.Empty });
			control.Targets = targets.ToArray();
			return control;
		}

		private static MenuTarget Target(string name, Menu menu, string transitionType)
		{
			return new MenuTarget { Name = name, Menu = menu, SceneName = string.Empty, MenuName = string.Empty, TransitionType = transitionType };
		}

		////-- a transition (its type is its name) with its animation
		internal static T Transition<T>(string name, Transform parent) where T : MenuTransition
		{
			var transition = Scenes.Add<T>(Scenes.Node(name, parent, Vector3.zero));
			transition.gameObject.AddComponent<TransitionAnimation>().Length = TransitionLength;
			return transition;
		}

		#endregion

		#region screens

		////-- the splash: two logos shown through its fader, then the loading bar fades and it goes on to the main menu
		private SplashMenu BuildSplash(Transform parent)
		{
			var splash = Screen<SplashMenu>("Splash", parent, string.Empty, null);
			splash.ShowTime = 1f;
			splash.Logos = new GameObject[] { Logo("Logo1", splash.transform, "Union"), Logo("Logo2", splash.transform, "Bs") };
			var faderObject = Scenes.Node("LogoFader", splash.transform, new Vector3(0f, 0f, -1f));
			faderObject.AddComponent<SpriteRenderer>().sprite = mScenes.Plain("logo-fader", 8, 8, Color.black);
			faderObject.transform.localScale = new Vector3(400f, 250f, 1f);
			splash.LogoFader = Scenes.Add<FaderSprite>(faderObject);
			splash.LogoFader.FadeInTime = 0.5f;
			splash.LogoFader.FadeOutTime = 0.5f;
			splash.LoadingProgressBar = Scenes.Picture("Loading", splash.transform, new Vector3(0f, -3f, 0f), mScenes.Plain("loading", 300, 20, Color.white));
			splash.ContinueTransitions = new SplashContinueTransition[] { new SplashContinueTransition { Place = PersistenceUserPrefs.ContinuePlaces.Default, Transition = "main" } };
			return splash;
		}

		private GameObject Logo(string name, Transform parent, string text)
		{
			var logo = Scenes.Picture(name, parent, Vector3.zero, mScenes.Disc("menu-logo", 300, new Color(0.95f, 0.55f, 0.2f, 1f)));
			Scenes.Text("text", logo.transform, new Vector3(0f, 0f, -0.1f), text);
			return logo.gameObject;
		}

		////-- the main menu: play (the first level's scene), a button to each screen and one that quits with its question
		private ServiceMenu BuildMain(Transform parent)
		{
			var main = Screen<ServiceMenu>("Main", parent, "main", "Main menu");
			main.MusicName = MainMusic;
			UIButton("Play", main.transform, "Play", () => main.TransitionTo("play"));
			UIButton("Settings", main.transform, "Settings", () => main.TransitionTo("settings"));
			UIButton("Shop", main.transform, "Shop", () => main.TransitionTo("shop"));
			UIButton("Highscores", main.transform, "Highscores", () => main.TransitionTo("highscores"));
			UIButton("Achievements", main.transform, "Achievements", () => main.TransitionTo("achievements"));
			UIButton("Advertising", main.transform, "Advertising", () => main.TransitionTo("advertising"));
			UIButton("Quit", main.transform, "Quit", main.QuitWithAsk);

			var quit = Box<MessageBox>("QuitBox", main, "Quit", "Do you want to quit the game?");
			UIButton("Yes", quit.transform, "Yes", () => quit.Close("Yes"));
			UIButton("No", quit.transform, "No", () => quit.Close("No"));
			main.MBQuit = quit;
			return main;
		}

		////-- the settings: music and sound sliders and toggles, fullscreen or window, and back
		private SettingsMenu BuildSettings(Transform parent)
		{
			var settings = Screen<SettingsMenu>("Settings", parent, "settings", "Settings");
			settings.MusicSlider = UISlider("MusicSlider", settings.transform, value => settings.MusicVolumeOnSlider = value);
			settings.MusicToggle = UIToggle("MusicToggle", settings.transform, isOn => settings.IsMusicOn = isOn);
			settings.SoundSlider = UISlider("SoundSlider", settings.transform, value => settings.SoundVolumeOnSlider = value);
			settings.SoundToggle = UIToggle("SoundToggle", settings.transform, isOn => settings.IsSoundOn = isOn);
			settings.FullscreenButtonSprite = UIButton("Fullscreen", settings.transform, "Fullscreen", () => settings.IsFullscreen = true).GetComponent<AnySprite>();
			settings.WindowButtonSprite = UIButton("Window", settings.transform, "Window", () => settings.IsFullscreen = false).GetComponent<AnySprite>();
			var tick = Scenes.Node("SliderTick", settings.transform, Vector3.zero).AddComponent<AudioSource>();
			tick.clip = AudioClip.Create("slider-tick", 4410, 1, 44100, false);
			settings.SliderTickSound = tick;
			UIButton("Back", settings.transform, "Back", settings.TransitionBack);
			return settings;
		}

		////-- the shop: an item to buy and one for an ad (both hidden by the shop's own refresh), its buttons, its boxes and
		//// the progress bar that waits for the store
		private ShopMenu BuildShop(Transform parent)
		{
			var shop = Screen<ShopMenu>("Shop", parent, "shop", "Shop");
			shop.AdvertisingTransition = "advertising";
			var myPhotos = Item<ShopItem>("MyPhotos", shop.transform, "My photos", "Your own pictures as levels", "1.99");
			myPhotos.Type = ShopItem.Types.PurchaserProduct;
			myPhotos.PurchaserName = "myphotos";
			var ad = Item<ShopItem>("FreeLevel", shop.transform, "Free level", "Watch an ad for a level", string.Empty);
			ad.Type = ShopItem.Types.Advertising;

			UIButton("Buy", shop.transform, "Buy My photos", () => shop.PurchaseItem(myPhotos));
			UIButton("WatchAd", shop.transform, "Watch an ad", () => shop.ShowAdOnItem(ad));
			shop.RestorePurchasesButton = UIButton("Restore", shop.transform, "Restore purchases", shop.RestoreAll).GetComponent<AnySprite>();
			shop.HomeButtonSprite = UIButton("Home", shop.transform, "Home", () => shop.TransitionTo("main")).GetComponent<AnySprite>();

			shop.MBPurchaseFailed = OkBox("PurchaseFailed", shop, "Purchase failed", "The purchase could not be made.");
			shop.MBConnectionFailed = OkBox("ConnectionFailed", shop, "No connection", "The store cannot be reached.");
			shop.MBPurchaseSuccessed = OkBox("PurchaseDone", shop, "Thank you", "The purchase is done.");
			shop.ProgressBar = Bar<WaitingProgressBar>("Waiting", shop, "Connecting to the store...");
			return shop;
		}

		////-- the highscores: the title, the scope buttons, the list with its item prototype, the name box, the
		//// connection-failed box and a progress bar
		private HighscoreBoardMenu BuildHighscores(Transform parent)
		{
			var board = Screen<HighscoreBoardMenu>("Highscores", parent, "highscores", null);
			board.TitleText = Scenes.Text("Title", board.transform, new Vector3(0f, 3.9f, 0f), "Highscores");
			board.GlobalScopeTitleText = "Best of all time";
			board.DailyScopeTitleText = "Best of today";
			board.ViewGlobalScopeButtonSprite = UIButton("AllTime", board.transform, "All time", board.ViewGlobalScope).GetComponent<AnySprite>();
			board.ViewDailyScopeButtonSprite = UIButton("Today", board.transform, "Today", board.ViewDailyScope).GetComponent<AnySprite>();
			board.HomeButtonSprite = UIButton("Home", board.transform, "Home", () => board.TransitionTo("main")).GetComponent<AnySprite>();

			var scroll = Scenes.Node("Scroll", board.transform, Vector3.zero);
			board.ScrollRect = scroll.AddComponent<ScrollRect>();
			var list = Scenes.Node("List", scroll.transform, Vector3.zero);
			board.ItemLayoutGroupScaler = list.AddComponent<LayoutGroupScaler>();
			var item = Scenes.Add<HighscoreBoardItem>(Scenes.Node("Item", list.transform, Vector3.zero));
			item.RankText = Scenes.Text("Rank", item.transform, Vector3.zero, "1");
			item.NameText = Scenes.Text("Name", item.transform, Vector3.zero, "Name");
			item.ScoreText = Scenes.Text("Score", item.transform, Vector3.zero, "0");
			item.ProfileImage = Scenes.Node("Profile", item.transform, Vector3.zero).AddComponent<Image>();
			board.ItemPrototype = item;

			var submit = Box<HighscoreSubmitWithNameMessageBox>("SubmitName", board, "New highscore", "Enter your name");
			submit.ScoreTextSprite = Scenes.Text("ScoreLabel", submit.transform, Vector3.zero, "Score");
			submit.ScoreValueTextSprite = Scenes.Text("Score", submit.transform, Vector3.zero, string.Empty);
			submit.GlobalRankTextSprite = Scenes.Text("GlobalRankLabel", submit.transform, Vector3.zero, "All time");
			submit.GlobalRankValueTextSprite = Scenes.Text("GlobalRank", submit.transform, Vector3.zero, string.Empty);
			submit.DailyRankTextSprite = Scenes.Text("DailyRankLabel", submit.transform, Vector3.zero, "Today");
			submit.DailyRankValueTextSprite = Scenes.Text("DailyRank", submit.transform, Vector3.zero, string.Empty);
			submit.NameInputField = Scenes.Node("NameInput", submit.transform, Vector3.zero).AddComponent<TMPro.TMP_InputField>();
			submit.NameTextSprite = Scenes.Text("Name", submit.transform, Vector3.zero, string.Empty);
			submit.WarningOffensiveNameTextSprite = Scenes.Text("WarningOffensive", submit.transform, Vector3.zero, "This name is not allowed.");
			submit.WarningWrongNameTextSprite = Scenes.Text("WarningWrong", submit.transform, Vector3.zero, "Please enter a name.");
			submit.WarningReservedNameTextSprite = Scenes.Text("WarningReserved", submit.transform, Vector3.zero, "This name is taken.");
			submit.YesButtonSprite = UIButton("Submit", submit.transform, "Submit", board.SubmitScore).GetComponent<AnySprite>();
			submit.NoButtonSprite = UIButton("Cancel", submit.transform, "Cancel", board.SubmitScoreIsCancelled).GetComponent<AnySprite>();
			board.MBHighscoreSubmitWithName = submit;

			board.MBConnectionFailed = OkBox("ConnectionFailed", board, "No connection", "The highscores cannot be reached.");
			board.ProgressBar = Bar<ProgressBar>("Progress", board, "Loading the highscores...");
			return board;
		}

		////-- the achievements: an item for each of the game's achievements (hidden by the screen's own refresh), a button
		//// that collects the first, and home
		private AchivementsMenu BuildAchievements(Transform parent)
		{
			var achievements = Screen<AchivementsMenu>("Achievements", parent, "achievements", "Achievements");
			var list = Scenes.Node("List", achievements.transform, Vector3.zero);
			achievements.ItemLayoutGroupScaler = list.AddComponent<LayoutGroupScaler>();
			AchivementItem first = null;
			foreach (string name in System.Enum.GetNames(typeof(BsPersistenceUserPrefs.Achivements)))
			{
				if (name == "None" || name == "AllAchivements")
				{
					continue;
				}
				var item = Scenes.Add<AchivementItem>(Scenes.Node(name, list.transform, Vector3.zero));
				item.AchivementName = name;
				Scenes.Text("Name", item.transform, Vector3.zero, name);
				item.CollectedSprite = Scenes.Picture("Collected", item.transform, Vector3.zero, mScenes.Disc("achievement-on", 40, Color.green));
				item.NotCollectedSprite = Scenes.Picture("NotCollected", item.transform, Vector3.zero, mScenes.Disc("achievement-off", 40, new Color(0.5f, 0.5f, 0.5f, 1f)));
				first = first ?? item;
			}
			UIButton("Collect", achievements.transform, "Collect " + first.AchivementName, () => achievements.CollectItem(first));
			achievements.HomeButtonSprite = UIButton("Home", achievements.transform, "Home", () => achievements.TransitionTo("main")).GetComponent<AnySprite>();
			return achievements;
		}

		////-- the advertising screen: it shows an ad when it opens and closes when the ad is done (or cannot be shown)
		private AdvertisingMenu BuildAdvertising(Transform parent)
		{
			var advertising = Screen<AdvertisingMenu>("Advertising", parent, "advertising", "Advertising");
			advertising.CloseTransition = "main";
			UIButton("Close", advertising.transform, "Close", advertising.CloseNow);
			return advertising;
		}

		#endregion

		#region building blocks

		////-- a screen with its title (none for null), which names its own target as the target to go back to
		internal static T Screen<T>(string name, Transform parent, string target, string title) where T : Menu
		{
			var menu = Scenes.Add<T>(Scenes.Node(name, parent, Vector3.zero));
			menu.DefaultTransitionTargetName = target;
			if (title != null)
			{
				Scenes.Text("Title", menu.transform, new Vector3(0f, 3.9f, 0f), title);
			}
			return menu;
		}

		////-- a uGUI button: its plate, its label and what its onClick calls
		internal Button UIButton(string name, Transform parent, string label, UnityAction call)
		{
			var gameObject = Scenes.Node(name, parent, Vector3.zero);
			gameObject.AddComponent<SpriteRenderer>().sprite = mScenes.Plain("ui-button", 160, 40, new Color(0.5f, 0.5f, 0.5f, 1f));
			Scenes.Add<AnySprite>(gameObject);
			var button = gameObject.AddComponent<Button>();
			Scenes.Text("Label", gameObject.transform, new Vector3(0f, 0f, -0.1f), label);
			button.onClick.AddListener(call);
			return button;
		}

		////-- a slider from 0 to 1 whose onValueChanged goes to the screen
		private static Slider UISlider(string name, Transform parent, UnityAction<float> call)
		{
			var slider = Scenes.Node(name, parent, Vector3.zero).AddComponent<Slider>();
			slider.onValueChanged.AddListener(call);
			return slider;
		}

		////-- a checkbox: its On button (shown while on) switches it off and its Off button on, and its callbacks go to the screen
		private CheckboxButton UIToggle(string name, Transform parent, System.Action<bool> call)
		{
			var checkbox = Scenes.Node(name, parent, Vector3.zero).AddComponent<CheckboxButton>();
			checkbox.On = UIButton("On", checkbox.transform, "On", () => checkbox.IsClickedOn = true);
			checkbox.Off = UIButton("Off", checkbox.transform, "Off", () => checkbox.IsClickedOn = false);
			checkbox.OnCallback = new EventTrigger.TriggerEvent();
			checkbox.OnCallback.AddListener(data => call(true));
			checkbox.OffCallback = new EventTrigger.TriggerEvent();
			checkbox.OffCallback.AddListener(data => call(false));
			return checkbox;
		}

		////-- a message box named as its object, with its panel, title and description
		private T Box<T>(string name, Menu menu, string title, string description) where T : MessageBox
		{
			var box = Scenes.Add<T>(Scenes.Node(name, menu.transform, new Vector3(0f, 0f, -1f)));
			box.Name = name;
			box.MainSprite = Scenes.Picture("Panel", box.transform, Vector3.zero, mScenes.Plain("box-panel", 600, 300, new Color(0.2f, 0.2f, 0.2f, 1f)));
			box.TitleText = Scenes.Text("Title", box.transform, new Vector3(0f, 1f, -0.1f), title);
			box.DescriptionText = Scenes.Text("Description", box.transform, new Vector3(0f, 0f, -0.1f), description);
			return box;
		}

		private MessageBox OkBox(string name, Menu menu, string title, string description)
		{
			var box = Box<MessageBox>(name, menu, title, description);
			UIButton("OK", box.transform, "OK", () => box.Close());
			return box;
		}

		private T Bar<T>(string name, Menu menu, string title) where T : ProgressBar
		{
			var bar = Scenes.Add<T>(Scenes.Node(name, menu.transform, new Vector3(0f, 0f, -1f)));
			bar.MainSprite = Scenes.Picture("Panel", bar.transform, Vector3.zero, mScenes.Plain("bar-panel", 400, 60, new Color(0.2f, 0.2f, 0.2f, 1f)));
			bar.TitleText = Scenes.Text("Title", bar.transform, new Vector3(0f, 0f, -0.1f), title);
			return bar;
		}

		////-- a shop item with its title, description and price
		private static T Item<T>(string name, Transform parent, string title, string description, string price) where T : ShopItem
		{
			var item = Scenes.Add<T>(Scenes.Node(name, parent, Vector3.zero));
			item.TitleText = Scenes.Text("Title", item.transform, Vector3.zero, title);
			item.DescriptionText = Scenes.Text("Description", item.transform, Vector3.zero, description);
			item.PriceText = Scenes.Text("Price", item.transform, Vector3.zero, price);
			return item;
		}

		#endregion
	}
}
