using UnityEngine;
using Union.Common;
using Union.Menu;
using Union.Session;
using Union.Visuals;

namespace Bs.Host
{
	////-- session scenes
	////
	//// purpose: the Union session scene of the Bs template, which only a scene places, built in code: "BsSession" (the
	//// globals and persistence of the menus scene, a BsGameScene with its session, whose items hold the BsInteractors
	//// that the scene routes, and a menu control with the BsGameMenu in front of it), and the BsLevelSource resource
	//// that Globals.GetLevel loads, which names this scene
	internal class SessionScenes
	{
		#region names

		public const string SessionScene = "BsSession";
		public const string GameMenu = "Game";

		// PersistenceGlobals.LevelSourcePathAndPrefix, to which Globals.GetLevel adds the level's index
		public const string LevelPath = "Levels/level-";

		// the layer of the interactors, which the session's interactor holder takes
		private const int InteractiveLayer = 8;

		private Scenes mScenes;
		private MenuScenes mMenus;

		#endregion

		public SessionScenes(Scenes scenes, MenuScenes menus)
		{
			mScenes = scenes;
			mMenus = menus;
		}

		#region assets

		////-- the first level's source (the one "<FirstLevel>" leads to): this scene and its game menu
		public void BuildPrefabs()
		{
			var level = Scenes.Prefab<BsLevelSource>("level-0", source =>
			{
				source.Index = 0;
				source.SceneName = SessionScene;
				source.MenuName = GameMenu;
			});
			EngineHost.RegisterResource(LevelPath + level.Index, level.gameObject);
		}

		#endregion

		#region session scene

		public void BuildSession()
		{
			var globals = mMenus.BuildGlobals();
			var persistence = mMenus.BuildPersistence();
			var game = BuildGameScene();
			var menus = BuildControl(game);
			globals.GetComponent<Globals>().TransitionMenuControl = menus;

			globals.SetActive(true);
			persistence.SetActive(true);
			game.gameObject.SetActive(true);
			menus.gameObject.SetActive(true);
		}

		////-- the BsGameScene with its random list and musics, and its session: its items (a background and four frames,
		//// each with a BsInteractor) go to the items holder, the camera's interactor with its collider interactor holder
		private BsGameScene BuildGameScene()
		{
			var scene = Scenes.Add<BsGameScene>(Scenes.Node("GameScene", null, Vector3.zero));
			scene.GeneralRandomList = Scenes.Add<RandomList>(scene.gameObject);
			scene.GameMusics = Scenes.Musics;

			var holderObject = Scenes.Node("Interactors", scene.transform, Vector3.zero);
			holderObject.AddComponent<PureCameraInteractor>();
			var holder = Scenes.Add<ColliderInteractorHolder>(holderObject);
			holder.InteractiveLayerMask.value = 1 << InteractiveLayer;
			holder.IsTouch1Pressed = true;
			holder.IsTouch1Released = true;
			holder.IsTouch1Dragged = true;

			var session = Scenes.Add<Session>(Scenes.Node("Session", scene.transform, Vector3.zero));
			session.Name = "main";
			session.ItemsHolder = holderObject;
			session.AreAllItemsUnderItemsHolder = true;
			var items = Scenes.Node("Items", session.transform, Vector3.zero);
			session.ItemsAndSlices = items;
			Item<SessionBackground>("Background", items.transform, new Vector3(0f, 0f, 1f), BsInteractor.Functions.Background, mScenes.Plain("session-background", 160, 90, new Color(0.3f, 0.5f, 0.3f, 1f)), 10f);
			Item<SessionFrame>("Box", items.transform, new Vector3(-3f, 0f, 0f), BsInteractor.Functions.Box, mScenes.Plain("session-box", 150, 150, new Color(0.6f, 0.4f, 0.2f, 1f)), 1f);
			Item<SessionFrame>("Home", items.transform, new Vector3(-6.5f, 3.5f, 0f), BsInteractor.Functions.Home, mScenes.Disc("session-button", 80, Color.white), 1f);
			Item<SessionFrame>("Rules", items.transform, new Vector3(6.5f, 3.5f, 0f), BsInteractor.Functions.Rules, mScenes.Disc("session-button", 80, Color.white), 1f);
			Item<SessionFrame>("Continue", items.transform, new Vector3(6.5f, -3.5f, 0f), BsInteractor.Functions.Continue, mScenes.Disc("session-button", 80, Color.white), 1f);
			return scene;
		}

		////-- an item with its picture and its BsInteractor, whose box collider is the picture's
		private static T Item<T>(string name, Transform parent, Vector3 position, BsInteractor.Functions function, Sprite sprite, float scale) where T : SessionItem
		{
			var gameObject = Scenes.Node(name, parent, position);
			gameObject.layer = InteractiveLayer;
			gameObject.transform.localScale = new Vector3(scale, scale, 1f);
			gameObject.AddComponent<SpriteRenderer>().sprite = sprite;
			var item = Scenes.Add<T>(gameObject);
			var interactor = Scenes.Add<BsInteractor>(gameObject);
			interactor.Function = function;
			interactor.Collider = ColliderInteractor.Colliders.Box;
			return item;
		}

		////-- the menu control with the BsGameMenu (its texts, Level+, Level- and the way back to the main menu)
		private MenuControlScene BuildControl(BsGameScene scene)
		{
			var control = Scenes.Add<MenuControlScene>(Scenes.Node("GameMenus", null, Vector3.zero));
			control.DefaultTransition = MenuScenes.Transition<MenuTransition>("Fade", control.transform);

			var menu = MenuScenes.Screen<BsGameMenu>(GameMenu, control.transform, "game", null);
			menu.GameScene = scene;
			menu.LevelIndex = 1;
			menu.RestartText = Scenes.Text("RestartText", menu.transform, new Vector3(0f, 3.9f, 0f), "Level:1");
			menu.MovesText = Scenes.Text("MovesText", menu.transform, new Vector3(-3f, 3.9f, 0f), "Moves: 0");
			menu.ScoreText = Scenes.Text("ScoreText", menu.transform, new Vector3(3f, 3.9f, 0f), "Score: 0");
			menu.NoMoreMoves = Scenes.Picture("NoMoreMoves", menu.transform, Vector3.zero, null);
			mMenus.UIButton("Level+", menu.transform, "Level+", menu.IncreaseLevel);
			mMenus.UIButton("Level-", menu.transform, "Level-", menu.DecreaseLevel);
			mMenus.UIButton("MainMenu", menu.transform, "Main menu", () => menu.TransitionTo("main"));
			scene.Menu = menu;
			control.FirstMenu = menu;

			control.Targets = new MenuTarget[]
			{
				new MenuTarget { Name = "game", Menu = menu, SceneName = string.Empty, MenuName = string.Empty, TransitionType = string.Empty },
				new MenuTarget { Name = "main", SceneName = MenuScenes.MenusScene, MenuName = "Main", TransitionType = string.Empty },
			};
			return control;
		}

		#endregion
	}
}
