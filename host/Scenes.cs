using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Union.Common;
using Union.Visuals;

namespace Bs.Host
{
	////-- scenes
	////
	//// purpose: the editor's scene files, which the first commit lacks, built in code from the project's classes:
	//// the title scene "BsTitle" (globals and the SceneLoader-tagged BsTitle) and "main.v04.1" (globals, persistence
	//// with the lobby catalogue and the fader, BsGame with its properties), plus the prefabs and pictures they use
	internal partial class Scenes
	{
		#region names

		public const string TitleScene = "BsTitle";
		public const string MainScene = "main.v04.1";

		public static readonly string[] Tags = new string[] { "Globals", "PersistenceGlobals", "SceneLoader", AlphaJPGManager.Tag };

		// the game's music: Resources.Load(MusicPath + name) gives an object with an AudioSource, which plays a silent clip
		public const string MusicPath = "Music/";
		public static readonly string[] Musics = new string[] { "music-1", "music-2" };
		private const float MusicLength = 90f;

		// the platform the globals are told to use (BsGlobals.xUsePlatform), e.g. Phone; NotSelected lets the engine's tell
		public Globals.Platforms UsePlatform = Globals.Platforms.NotSelected;

		#endregion

		#region the catalogue

		// packages of the lobby: id, name, type, state, number of levels; whether completing it wins a trophy, for a
		// trophy package the package whose trophy unlocks its levels, and for a sold package its shop ID
		private struct Package
		{
			public string ID, Name, ShopID;
			public BsPackageInfo.Types Type;
			public BsPackageInfo.States State;
			public int Levels;
			public bool HasTrophy;
			public string TrophyPackageID;
		}

		private static readonly Package[] Packages = new Package[]
		{
			new Package { ID = "myphotos", Name = "My photos", Type = BsPackageInfo.Types.MyPhotos, State = BsPackageInfo.States.Locked, Levels = 3, ShopID = "myphotos" },
			new Package { ID = "first", Name = "First steps", Type = BsPackageInfo.Types.TutorialFree, State = BsPackageInfo.States.Playable, Levels = 3, HasTrophy = true },
			new Package { ID = "garden", Name = "Garden", Type = BsPackageInfo.Types.Free, State = BsPackageInfo.States.Playable, Levels = 6, HasTrophy = true },
			new Package { ID = "city", Name = "City", Type = BsPackageInfo.Types.Free, State = BsPackageInfo.States.Locked, Levels = 4 },
			new Package { ID = "bonus", Name = "Bonus", Type = BsPackageInfo.Types.Trophy, State = BsPackageInfo.States.Playable, Levels = 3, TrophyPackageID = "first" },
		};

		// the level map prefabs by level ID, the blob mesh prefab and the my-photos prefabs (assets: built once, kept over scene loads)
		private Dictionary<string, BsMap> mMapPrefabs = new Dictionary<string, BsMap>();
		private BsBlobMesh mBlobMeshPrefab;
		private BsMap mMyPhotosMapPrefab;
		private AnySprite mMyPhotosThumbPrefab;

		// the trophy prefabs by package ID: a container with the trophy's picture ("base"), shown once the package is completed
		private Dictionary<string, AnySprite> mTrophyPrefabs = new Dictionary<string, AnySprite>();

		// shared pictures by name
		private Dictionary<string, Sprite> mSprites = new Dictionary<string, Sprite>();

		#endregion

		#region assets

		////-- the prefabs: a map for each level with its pictures, the blob mesh the maps are drawn with (its mesh sprite with
		//// the two UV sets and the vertex colours that BsMap fills), the my-photos map and thumb, the trophies and the music resources
		public void BuildPrefabs()
		{
			mBlobMeshPrefab = Prefab<BsBlobMesh>("BlobMesh", root =>
			{
				var blob = Node("blob", root.transform, Vector3.zero);
				var blobSprite = Add<MeshSprite>(blob);
				blobSprite.HasComplexUVs = true;
				blobSprite.HasColorOnVertices = true;
				blob.SetActive(false);
			});

			int number = 0;
			foreach (Package package in Packages)
			{
				if (package.HasTrophy)
				{
					mTrophyPrefabs[package.ID] = Prefab<AnySprite>("trophy-" + package.ID, root => Picture("base", root.transform, Vector3.zero, Plain("trophy", 100, 140, new Color(1f, 0.8f, 0.2f, 1f))));
				}
				if (package.Type == BsPackageInfo.Types.MyPhotos)
				{
					continue;
				}
				for (int i = 1; i <= package.Levels; i++)
				{
					string levelID = package.ID + "-" + i;
					int levelNumber = number++;
					bool isYLocked = package.Levels > 4 && i > package.Levels / 2;
					mMapPrefabs[levelID] = Prefab<BsMap>("map-" + levelID, root => FillMap(root, levelID, levelNumber, true, isYLocked));
				}
			}

			mMyPhotosMapPrefab = Prefab<BsMap>("map-myphotos", root => FillMap(root, "myphotos", 0, false, false));
			mMyPhotosThumbPrefab = Prefab<AnySprite>("thumb-myphotos", root => root.gameObject.AddComponent<SpriteRenderer>().sprite = Plain("thumb", 64, 64, Color.white));

			foreach (string music in Musics)
			{
				var audio = Prefab<AudioSource>(music, source => source.clip = AudioClip.Create(music, (int)(MusicLength * 44100), 2, 44100, false));
				EngineHost.RegisterResource(MusicPath + music, audio.gameObject);
			}
		}

		////-- a level's map: its colours, layer and height pictures, three layers told apart by hue (red, green, blue), 64
		//// blobs across; the layers slide together in depth (Sliding), or each turns about the vertical axis (MultiLayerYLocked)
		private void FillMap(BsMap map, string levelID, int number, bool hasPictures, bool isYLocked)
		{
			map.IsZSliding = !isYLocked;
			map.IsYLocked = isYLocked;
			map.IsRelativeInBlobs = false;
			map.BlobsWidthDivider = 64;
			if (hasPictures)
			{
				map.Colors = Picture("colors", map.transform, Vector3.zero, Pictures.Sprite(Pictures.LevelColors(levelID, number)));
				map.Layer = Picture("layer", map.transform, Vector3.zero, Pictures.Sprite(Pictures.LevelLayer(levelID, number)));
				map.Height = Picture("height", map.transform, Vector3.zero, Pictures.Sprite(Pictures.LevelHeight(levelID, number)));
			}
			else
			{
				map.Colors = Picture("colors", map.transform, Vector3.zero, null);
			}
			////-- hue ranges: 0.9..0.23 (red), 0.23..0.56 (green), 0.56..0.9 (blue)
			var rangeColors = new Color[] { new Color(1f, 0f, 0.6f, 1f), new Color(0.62f, 1f, 0f, 1f), new Color(0f, 0.64f, 1f, 1f) };
			for (int i = 0; i < rangeColors.Length; i++)
			{
				var layer = Add<BsMapLayer>(Node("layer-" + (i + 1), map.transform, Vector3.zero));
				layer.ColorMin = rangeColors[i];
				layer.ColorMax = rangeColors[(i + 1) % rangeColors.Length];
			}
		}

		#endregion

		#region title scene

		public void BuildTitle()
		{
			var globals = BuildGlobals();

			var titleObject = Node("Title", null, Vector3.zero);
			titleObject.tag = "SceneLoader";
			var title = Add<BsTitle>(titleObject);
			title.Random = Add<RandomList>(titleObject);
			title.LogoMesh = Add<MeshSprite>(Node("logo-mesh", titleObject.transform, Vector3.zero));
			title.LogoSprite = Picture("logo", titleObject.transform, Vector3.zero, Sprite("logo", () => Pictures.Disc("logo", 300, new Color(0.95f, 0.55f, 0.2f, 1f))));

			globals.SetActive(true);
			titleObject.SetActive(true);
		}

		#endregion

		#region main scene

		public void BuildMain()
		{
			var globals = BuildGlobals();
			var persistence = BuildPersistence();
			var game = BuildGame();

			globals.SetActive(true);
			persistence.SetActive(true);
			game.SetActive(true);
		}

		////-- BsGlobals (tagged Globals) with the desktop and phone BsPlatformGlobals, the orthographic main camera and the event system
		internal GameObject BuildGlobals()
		{
			var root = Node("Globals", null, Vector3.zero);
			root.tag = "Globals";
			var globals = Add<BsGlobals>(root);
			globals.xUsePlatform = UsePlatform;

			var cameraObject = Node("Main Camera", root.transform, new Vector3(0f, 0f, -10f));
			cameraObject.tag = "MainCamera";
			cameraObject.AddComponent<Camera>().orthographic = true;
			var orthoCamera = Add<OrthoCamera>(cameraObject);
			orthoCamera.ViewDesignSize = new Vector2(16f, 9f);
			orthoCamera.ViewCoreSize = new Vector2(16f, 9f);

			var platform = Add<BsPlatformGlobals>(Node("Desktop", root.transform, Vector3.zero));
			platform.Platform = Globals.Platforms.Desktop;
			platform.MainCamera = orthoCamera;
			var phone = Add<BsPlatformGlobals>(Node("Phone", root.transform, Vector3.zero));
			phone.Platform = Globals.Platforms.Phone;
			phone.MainCamera = orthoCamera;

			var eventSystem = Node("EventSystem", root.transform, Vector3.zero).AddComponent<EventSystem>();

			globals.GlobalCamera = orthoCamera;
			globals.EventSystem = eventSystem;
			return root;
		}

		////-- BsPersistenceGlobals (tagged PersistenceGlobals) with the game info, the lobby catalogue and the fader
		internal GameObject BuildPersistence()
		{
			var root = Node("PersistenceGlobals", null, Vector3.zero);
			root.tag = "PersistenceGlobals";
			var persistence = Add<BsPersistenceGlobals>(root);
			persistence.MusicSourcePathAndPrefix = MusicPath;

			persistence.GameInfo = Add<BsGameInfo>(Node("GameInfo", root.transform, Vector3.zero));
			////-- the scale curves of the layer selectors, plain: from 0 to 1 over their time
			persistence.GameInfo.ControlMLYButtonAppearScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			persistence.GameInfo.ControlMLYButtonSeletionScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

			var lobbyInfo = Add<BsLobbyInfo>(Node("LobbyInfo", root.transform, Vector3.zero));
			foreach (Package package in Packages)
			{
				var packageInfo = Add<BsPackageInfo>(Node(package.ID, lobbyInfo.transform, Vector3.zero));
				packageInfo.PackageID = package.ID;
				packageInfo.Name = package.Name;
				packageInfo.Type = package.Type;
				packageInfo.State = package.State;
				packageInfo.ShopID = package.ShopID ?? string.Empty;
				AnySprite trophyPrefab;
				if (mTrophyPrefabs.TryGetValue(package.ID, out trophyPrefab))
				{
					packageInfo.Trophy = Add<BsPackageTrophyProperties>(Node("trophy", packageInfo.transform, Vector3.zero));
					packageInfo.Trophy.ContainerSprite = trophyPrefab;
					packageInfo.Trophy.BaseSprite = trophyPrefab.transform.GetChild(0).GetComponent<AnySprite>();
				}
				for (int i = 1; i <= package.Levels; i++)
				{
					string levelID = package.ID + "-" + i;
					var levelInfo = Add<BsLevelInfo>(Node(levelID, packageInfo.transform, Vector3.zero));
					levelInfo.LevelID = levelID;
					levelInfo.State = BsLevelInfo.States.Locked;
					levelInfo.TrophyPackageID = package.TrophyPackageID ?? string.Empty;
					BsMap map;
					if (mMapPrefabs.TryGetValue(levelID, out map))
					{
						levelInfo.MapPrefab = map;
					}
				}
			}
			persistence.LobbyInfo = lobbyInfo;
			BuildPurchaser(persistence);

			var fader = Add<BsFader>(Node("Fader", root.transform, Vector3.zero));
			fader.Sprite = Picture("fader", fader.transform, Vector3.zero, Plain("fader", 8, 8, Color.white));
			fader.Sprite.transform.localScale = new Vector3(400f, 250f, 1f);
			persistence.Fader = fader;
			return root;
		}

		////-- BsGame with the properties of the game, the lobby, the settings and the trophies, and the first-run warning
		private GameObject BuildGame()
		{
			var root = Node("Game", null, Vector3.zero);
			var game = Add<BsGame>(root);
			game.Random = Add<RandomList>(root);
			game.GameMusics = Musics;

			var warning = Add<AnySprite>(Node("Warning", root.transform, new Vector3(0f, 0f, -1f)));
			Picture("panel", warning.transform, Vector3.zero, Plain("panel", 8, 8, Color.black)).transform.localScale = new Vector3(200f, 112f, 1f);
			Text("text", warning.transform, new Vector3(0f, 0f, -0.1f), "Warning: this game shows moving dots of colour.");
			game.WarningContainer = warning;

			game.Game = BuildGameProperties(root.transform);
			game.Lobby = BuildLobbyProperties(root.transform);
			game.Settings = BuildSettingsProperties(root.transform);
			game.Trophies = BuildTrophiesProperties(root.transform);
			game.Accelerometer = Add<BsAccelerometerProperties>(Node("Accelerometer", root.transform, Vector3.zero));
			////-- the tilt's limit sideways (the class's default, zero, would hold every tilt at rest)
			game.Accelerometer.LeaningLimitDefault = new Vector2(0.5f, 0.5f);
			return root;
		}

		private BsGameProperties BuildGameProperties(Transform parent)
		{
			var properties = Add<BsGameProperties>(Node("GameProperties", parent, Vector3.zero));
			var ui = properties.transform;
			properties.TopText = Button<BsTextButton>("TopText", ui, new Vector3(0f, 3.9f, -2f), BsButton.Types.GameText);
			properties.BackToLobby = Button<BsImageButton>("BackToLobby", ui, new Vector3(-7.2f, 3.9f, -2f), BsButton.Types.GameButton);
			properties.HintButton = Button<BsImageButton>("HintButton", ui, new Vector3(7.2f, 3.9f, -2f), BsButton.Types.GameButton);
			properties.HintHelpButton = Button<BsTextButton>("HintHelpButton", ui, new Vector3(4.5f, 3.9f, -2f), BsButton.Types.GameText);
			properties.StopButton = Button<BsImageButton>("StopButton", ui, new Vector3(-7.2f, -3.9f, -2f), BsButton.Types.GameButton);
			properties.NextLevel = Button<BsImageButton>("NextLevel", ui, new Vector3(7.2f, -3.9f, -2f), BsButton.Types.GameButton);
			properties.ShareLobby = Button<BsImageButton>("ShareLobby", ui, new Vector3(0f, -3.9f, -2f), BsButton.Types.GameButton);
			properties.Sliding360Button = Button<BsImageButton>("Sliding360Button", ui, new Vector3(-2f, -3.3f, -2f), BsButton.Types.GameButton);
			properties.TutorialPlayButton = Button<BsTextButton>("TutorialPlayButton", ui, new Vector3(0f, -3.3f, -2f), BsButton.Types.GameButton);

			////-- the tutorial's hand, which the layer tutorial puts on a layer selector
			properties.TutorialHandSprite = Picture("TutorialHand", ui, new Vector3(0f, 0f, -2.5f), Disc("tutorial-hand", 40, Color.white));
			properties.ControlMultiLayerYLockedSprite = BuildLayerSelectors(ui);
			properties.DefaultMapMeshSource = mBlobMeshPrefab;
			BuildTapFree(properties);
			return properties;
		}

		////-- the layer selectors of a three-layer map (BsGame looks them up by the number of layers, then by layer): a disc
		//// with its side marks and its number for each layer
		private AnySprite BuildLayerSelectors(Transform parent)
		{
			var control = Add<AnySprite>(Node("ControlMLY", parent, new Vector3(0f, 0f, -2f)));
			int layers = Pictures.LayerColors.Length;
			var selectors = Add<AnySprite>(Node(layers.ToString(), control.transform, Vector3.zero));
			for (int i = 1; i <= layers; i++)
			{
				var selector = Picture(i.ToString(), selectors.transform, new Vector3((i - (layers + 1) / 2f) * 2f, -2.6f, 0f), Disc("layer-selector", 60, Color.white));
				Picture("left", selector.transform, new Vector3(-0.5f, 0f, 0f), Disc("layer-side", 16, Color.white));
				Picture("right", selector.transform, new Vector3(0.5f, 0f, 0f), Disc("layer-side", 16, Color.white));
				Text("number", selector.transform, new Vector3(0f, 0f, -0.1f), i.ToString());
			}
			return control;
		}

		private BsLobbyProperties BuildLobbyProperties(Transform parent)
		{
			var properties = Add<BsLobbyProperties>(Node("LobbyProperties", parent, Vector3.zero));
			var ui = properties.transform;
			properties.ContainerSprite = Add<AnySprite>(Node("Container", ui, new Vector3(0f, 0.2f, 0f)));
			properties.PackagesDragRect = new Rect(-6.6f, -2.6f, 13.2f, 5.6f);
			properties.PackageNameOffset = new Vector3(0f, 2.1f, 0f);
			properties.PackageInteractiveRect = new Rect(-2.4f, -1.8f, 4.8f, 4.2f);
			properties.PackageIconOffset = new Vector3(2f, 2.1f, 0f);
			properties.PackageIconInteractiveRect = new Rect(1.6f, 1.7f, 0.8f, 0.8f);
			properties.LevelDistance = new Vector2(1.3f, 1.3f);
			properties.LevelIconSize = new Vector2(1f, 1f);
			properties.LevelInteractiveRadius = 0.6f;

			////-- the sources the lobby copies its icons and names from (inactive, as BsGame switches them on only to copy)
			var sources = Node("Sources", ui, Vector3.zero);
			properties.Sources = sources;
			properties.PackageNameSprite = Text("PackageName", sources.transform, Vector3.zero, string.Empty);
			properties.PackageLockedIcon = Picture("PackageLocked", sources.transform, Vector3.zero, Plain("package-locked", 40, 40, new Color(0.3f, 0.3f, 0.3f, 1f)));
			properties.PackageReadyIcon = Picture("PackageReady", sources.transform, Vector3.zero, Disc("package-ready", 40, Color.green));
			properties.PackageNewIcon = Picture("PackageNew", sources.transform, Vector3.zero, Disc("package-new", 40, new Color(1f, 1f, 0f, 1f)));
			properties.LevelIcon = BuildLevelIcon(sources.transform, properties);
			sources.SetActive(false);

			properties.TopText = Button<BsTextButton>("TopText", ui, new Vector3(0f, 3.9f, -2f), BsButton.Types.UIText);
			properties.BottomText = Button<BsTextButton>("BottomText", ui, new Vector3(0f, -3.3f, -2f), BsButton.Types.UIText);
			properties.PlayButton = Button<BsTextButton>("PlayButton", ui, new Vector3(0f, -3.3f, -2f), BsButton.Types.UIButton);
			properties.PrevPage = Button<BsImageButton>("PrevPage", ui, new Vector3(-7.2f, 0f, -2f), BsButton.Types.UIButton);
			properties.NextPage = Button<BsImageButton>("NextPage", ui, new Vector3(7.2f, 0f, -2f), BsButton.Types.UIButton);
			properties.BackButton = Button<BsImageButton>("BackButton", ui, new Vector3(-5.8f, 3.9f, -2f), BsButton.Types.UIButton);
			properties.SettingsButton = Button<BsImageButton>("SettingsButton", ui, new Vector3(-7.2f, 3.9f, -2f), BsButton.Types.UIButton);
			properties.TrophiesButton = Button<BsImageButton>("TrophiesButton", ui, new Vector3(7.2f, 3.9f, -2f), BsButton.Types.UIButton);
			properties.ExitButton = Button<BsImageButton>("ExitButton", ui, new Vector3(-7.2f, -3.9f, -2f), BsButton.Types.UIButton);
			properties.ShopButton = Button<BsImageButton>("ShopButton", ui, new Vector3(5.8f, -3.9f, -2f), BsButton.Types.UIButton);
			properties.MyPhotosButton = Button<BsImageButton>("MyPhotosButton", ui, new Vector3(7.2f, -3.9f, -2f), BsButton.Types.UIButton);
			properties.MyPhotosInsertButton = Button<BsTextButton>("MyPhotosInsertButton", ui, new Vector3(3.6f, -3.3f, -2f), BsButton.Types.UIButton);
			properties.MyPhotosInsertText = Button<BsTextButton>("MyPhotosInsertText", ui, new Vector3(0f, -4f, -2f), BsButton.Types.UIText);
			properties.MyPhotosMapPrefab = mMyPhotosMapPrefab;
			properties.MyPhotosThumbPrefab = mMyPhotosThumbPrefab;

			////-- the panel of a completed package: its title, the package's trophy (put into the trophy's plate), a text and a button
			var complete = properties.PackageComplete;
			complete.Sprite = Add<AnySprite>(Node("PackageComplete", ui, Vector3.zero));
			var panel = complete.Sprite.transform;
			complete.Title = Button<BsTextButton>("Title", panel, new Vector3(0f, 2.6f, -2f), BsButton.Types.UIText);
			complete.Trophy = Button<BsImageButton>("Trophy", panel, new Vector3(0f, 0.6f, -2f), BsButton.Types.UIText);
			complete.TrophyContainer = complete.Trophy.Sprite;
			complete.Desc = Button<BsTextButton>("Desc", panel, new Vector3(0f, -1.6f, -2f), BsButton.Types.UIText);
			complete.PlayButton = Button<BsTextButton>("PlayButton", panel, new Vector3(0f, -3.3f, -2f), BsButton.Types.UIButton);
			BuildPackageShops(properties);
			return properties;
		}

		////-- a level icon: its base ("empty"), number ("index"), lock, thumb container, completed, over and selected marks
		private AnySprite BuildLevelIcon(Transform parent, BsLobbyProperties properties)
		{
			var icon = Add<AnySprite>(Node("LevelIcon", parent, Vector3.zero));
			Picture(properties.LevelBase, icon.transform, Vector3.zero, Disc("level", 64, new Color(0.8f, 0.8f, 0.8f, 1f)));
			Text(properties.LevelIndex, icon.transform, new Vector3(0f, 0f, -0.1f), string.Empty);
			Picture(properties.LevelLocked, icon.transform, new Vector3(0f, 0f, -0.2f), Plain("level-lock", 24, 24, new Color(0.3f, 0.3f, 0.3f, 1f)));
			Add<AnySprite>(Node(properties.LevelThumb, icon.transform, Vector3.zero));
			Picture(properties.LevelReady, icon.transform, new Vector3(0.25f, -0.25f, -0.2f), Disc("level-ready", 20, Color.green));
			Picture(properties.LevelOver, icon.transform, new Vector3(0f, 0f, 0.1f), Disc("level-over", 76, Color.white));
			Picture(properties.LevelSelected, icon.transform, new Vector3(0f, 0f, 0.1f), Disc("level-selected", 80, new Color(1f, 1f, 0f, 1f)));
			return icon;
		}

		private BsSettingsProperties BuildSettingsProperties(Transform parent)
		{
			var properties = Add<BsSettingsProperties>(Node("SettingsProperties", parent, Vector3.zero));
			var ui = properties.transform;
			properties.TopText = Button<BsTextButton>("TopText", ui, new Vector3(0f, 3.9f, -2f), BsButton.Types.UIText);
			properties.BackButton = Button<BsImageButton>("BackButton", ui, new Vector3(-7.2f, 3.9f, -2f), BsButton.Types.UIButton);
			properties.Desktop_SoundButton = Button<BsCheckboxButton>("SoundButton", ui, new Vector3(0f, 2f, -2f), BsButton.Types.UIButton);
			properties.Desktop_MusicButton = Button<BsCheckboxButton>("MusicButton", ui, new Vector3(0f, 1f, -2f), BsButton.Types.UIButton);
			properties.Desktop_FullscreenButton = Button<BsCheckboxButton>("FullscreenButton", ui, new Vector3(0f, 0f, -2f), BsButton.Types.UIButton);
			properties.Desktop_EcoButton = Button<BsCheckboxButton>("EcoButton", ui, new Vector3(0f, -1f, -2f), BsButton.Types.UIButton);
			properties.Desktop_LanguageButton = Button<BsTextButton>("LanguageButton", ui, new Vector3(0f, -2f, -2f), BsButton.Types.UIButton);
			properties.MessageTitle = Button<BsTextButton>("MessageTitle", ui, new Vector3(0f, -3.1f, -2f), BsButton.Types.UIText);
			properties.MessageDesc = Button<BsTextButton>("MessageDesc", ui, new Vector3(0f, -3.8f, -2f), BsButton.Types.UIText);
			BuildMobileSettings(properties);

			////-- the cheat input, which BsGame shows after the key sequence; ending its edit calls BsGame.OnCheatIsEntered
			properties.CheatInputField = Node("CheatInput", ui, new Vector3(0f, 0f, -3f)).AddComponent<TMPro.TMP_InputField>();
			return properties;
		}

		private BsTrophiesProperties BuildTrophiesProperties(Transform parent)
		{
			var properties = Add<BsTrophiesProperties>(Node("TrophiesProperties", parent, Vector3.zero));
			var ui = properties.transform;
			properties.TopText = Button<BsTextButton>("TopText", ui, new Vector3(0f, 3.9f, -2f), BsButton.Types.UIText);
			properties.BackButton = Button<BsImageButton>("BackButton", ui, new Vector3(-7.2f, 3.9f, -2f), BsButton.Types.UIButton);
			properties.FinishTopText = Button<BsTextButton>("FinishTopText", ui, new Vector3(0f, 3.9f, -2f), BsButton.Types.UIText);
			properties.FinishOKText = Button<BsTextButton>("FinishOKText", ui, new Vector3(0f, -3.3f, -2f), BsButton.Types.UIButton);

			////-- a trophy place for each package with a trophy, side by side
			properties.ContainerSprite = Add<AnySprite>(Node("Container", ui, Vector3.zero));
			float x = -(mTrophyPrefabs.Count - 1) * 1.5f;
			foreach (Package package in Packages)
			{
				if (package.HasTrophy)
				{
					var place = Add<BsTrophyPlace>(Node("place-" + package.ID, properties.ContainerSprite.transform, new Vector3(x, 0f, -2f)));
					place.PackageID = package.ID;
					place.Sprite = Add<AnySprite>(place.gameObject);
					x += 3f;
				}
			}
			return properties;
		}

		#endregion

		#region building blocks

		////-- a game object, inactive until its scene is built, so that its components wake with their fields set as Unity's loader does
		internal static GameObject Node(string name, Transform parent, Vector3 localPosition)
		{
			var gameObject = new GameObject(name);
			if (parent == null)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.transform.SetParent(parent, false);
			}
			gameObject.transform.localPosition = localPosition;
			return gameObject;
		}

		////-- a component with the values Unity's serializer gives it
		internal static T Add<T>(GameObject gameObject) where T : Component
		{
			return Serialized.Fill(gameObject.AddComponent<T>());
		}

		////-- a prefab: built inactive, marked as an asset, then switched on as a prefab asset is
		internal static T Prefab<T>(string name, System.Action<T> fill) where T : Component
		{
			var root = Node(name, null, Vector3.zero);
			var component = Add<T>(root);
			fill(component);
			EngineHost.MarkAsPrefab(root);
			root.SetActive(true);
			return component;
		}

		////-- a sprite with a picture (none for a sprite whose picture is set later)
		internal static AnySprite Picture(string name, Transform parent, Vector3 localPosition, Sprite sprite)
		{
			var gameObject = Node(name, parent, localPosition);
			gameObject.AddComponent<SpriteRenderer>().sprite = sprite;
			return Add<AnySprite>(gameObject);
		}

		internal static TextMeshProSprite Text(string name, Transform parent, Vector3 localPosition, string text)
		{
			var textSprite = Add<TextMeshProSprite>(Node(name, parent, localPosition));
			textSprite.Text = text;
			return textSprite;
		}

		////-- a button: the button object, its plate ("sprite") and, for a text button, its text; the interactive rect is the plate
		private T Button<T>(string name, Transform parent, Vector3 localPosition, BsButton.Types type) where T : BsButton
		{
			bool isText = typeof(T) == typeof(BsTextButton);
			Vector2 size = isText ? new Vector2(3f, 0.7f) : new Vector2(0.9f, 0.9f);
			var button = Add<T>(Node(name, parent, localPosition));
			button.Type = type;
			button.ContainerRect = new Rect(-size / 2f, size);
			button.Sprite = Picture("sprite", button.transform, Vector3.zero, Plain("button-" + size.x + "x" + size.y, (int)(size.x * 100), (int)(size.y * 100), new Color(0.5f, 0.5f, 0.5f, 1f)));
			if (button is BsTextButton textButton)
			{
				textButton.TextSprite = Text("text", button.Sprite.transform, new Vector3(0f, 0f, -0.1f), string.Empty);
			}
			else if (button is BsCheckboxButton checkbox)
			{
				checkbox.OnSprite = Picture("on", button.Sprite.transform, new Vector3(0f, 0f, -0.1f), Disc("checkbox-on", 50, Color.green));
				checkbox.OffSprite = Picture("off", button.Sprite.transform, new Vector3(0f, 0f, -0.1f), Disc("checkbox-off", 50, Color.red));
			}
			return button;
		}

		internal Sprite Plain(string name, int width, int height, Color color)
		{
			return Sprite(name, () => Pictures.Plain(name, width, height, color));
		}

		internal Sprite Disc(string name, int size, Color color)
		{
			return Sprite(name, () => Pictures.Disc(name, size, color));
		}

		private Sprite Sprite(string name, System.Func<Texture2D> draw)
		{
			Sprite sprite;
			if (!mSprites.TryGetValue(name, out sprite))
			{
				sprite = Pictures.Sprite(draw());
				mSprites[name] = sprite;
			}
			return sprite;
		}

		#endregion
	}
}
