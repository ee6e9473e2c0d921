/*
 * Holds the inspector settings, derived properties and private state that the other parts of
 * BsGame work on. That state covers the action state machine, pausing, in-game controls, the
 * tutorial, hints, the lobby, shop, completion, rating, settings, trophies, UI input, music,
 * performance, the accelerometer and photo levels, plus test and debug switches whose names start
 * with x. The tap-free and eco properties read the current user prefs on every access. The
 * tap-free setters write back to the prefs and mark them dirty only when a value actually changes.
 * LoadAction resets the action and pause state before play. UpdateAction then advances the current
 * action by PerformanceTime on each update.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Union.Common;
using static Union.Services.Purchaser;
using Union.Visuals;

namespace Bs {
	public partial class BsGame : LoadableComponent, BsPerformanceListener {

		/// <summary>
		/// Public fields are serialized by Unity, so a scene or prefab can override these defaults.
		/// </summary>
		public string WarningPrefs = "WARNING";
		public float WarningTime = 10.0f;
		public RandomList Random;

		public AnySprite WarningContainer;

		public float UpdateTime { get; set; }
		/// <summary>
		/// Derived on every read from CurrentLevel, so it is null whenever no level is set and
		/// follows CurrentLevel without separate bookkeeping.
		/// </summary>
		public BsPackageInfo CurrentPackage { get { if (CurrentLevel == null) return null; return CurrentLevel.Package; } }
		public BsLevelInfo CurrentLevel { get; private set; }
		public BsGameProperties Game;
		public BsLobbyProperties Lobby;
		public BsSettingsProperties Settings;
		public BsTrophiesProperties Trophies;
		public BsAccelerometerProperties Accelerometer;
		/// <summary>
		/// Not stored on this component; every access goes through BsGlobals.PersistenceGlobals.
		/// </summary>
		public BsFader Fader { get { return BsGlobals.PersistenceGlobals.Fader; } }
		public BsGameInfo GameInfo { get; private set; }
		public BsLobbyInfo LobbyInfo { get; private set; }
		public bool IsPaused { get { return mIsPaused; } }
		/// <summary>
		/// Writes go through SetTimeScale instead of assigning mTimeScale directly. LoadAction, in
		/// contrast, writes mTimeScale = 1 directly and so skips whatever SetTimeScale does.
		/// </summary>
		public float TimeScale { get { return mTimeScale; } set { SetTimeScale(value); } }
		/// <summary>
		/// Picks the eco-mode UI background when IsECO is true, otherwise the normal one. Both come
		/// from GameInfo, which must already be set.
		/// </summary>
		public Color BGColor { get { if (IsECO) return GameInfo.UIBackgroundColorInEcoMode; return GameInfo.UIBackgroundColor; } }
		public bool IsECO {
			get {
				// Read from the current user prefs each time, so a change to EcoMode shows up at
				// once with no cached copy.
				var userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				if (userPrefs.EcoMode) return true;
				return false;
			}
		}

		/// <summary>
		/// Static and device-dependent. It is false on any non-mobile platform, and on mobile it is
		/// true only if Unity's SystemInfo reports an accelerometer.
		/// </summary>
		public static bool IsTapFreeSupported {
			get {
				if (!Globals.IsMobile) return false;
				return SystemInfo.supportsAccelerometer;
			}
		}

		public bool IsTapFree {
			get {
				var userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				if (userPrefs.TapFreeMode) return true;
				return false;
			}
			// On devices without support, any assigned value becomes false. For example, on
			// desktop with TapFreeMode stored as true, setting true still stores false, sets
			// TapFreeModeAtFirst and marks the prefs dirty.
			set {
				if (!IsTapFreeSupported) {
					value = false;
				}
				var userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				// The early return means TapFreeModeAtFirst is raised and the prefs are dirtied
				// only on a real change of TapFreeMode.
				if (userPrefs.TapFreeMode == value) return;
				userPrefs.TapFreeMode = value;
				userPrefs.TapFreeModeAtFirst = true;
				BsPersistenceGlobals.CurrentPrefs.SetDirty();
			}
		}

		public bool IsTapFreeAtFirst {
			get {
				var userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				if (userPrefs.TapFreeModeAtFirst) return true;
				return false;
			}
			// Same pattern as IsTapFree, but without a support check: an unchanged value returns
			// before the prefs are marked dirty.
			set {
				var userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				if (userPrefs.TapFreeModeAtFirst == value) return;
				userPrefs.TapFreeModeAtFirst = value;
				BsPersistenceGlobals.CurrentPrefs.SetDirty();
			}
		}

		/// <summary>
		/// Forwards to GameInfo, so it throws if read before GameInfo has been assigned.
		/// </summary>
		public bool IsDepthColoring { get => GameInfo.IsDepthColoring; }

		/// <summary>
		/// Only code inside BsGame can change the current action. LoadAction sets it to Loading,
		/// and UpdateAction and ProcessAction dispatch on it.
		/// </summary>
		public BsGame.Actions Action {
			get; private set;
		}

		/// <summary>
		/// Resets the per-play state before a level runs: action, timers, every pause flag and
		/// counter, and time scale. It also hands each in-game button to AddButtonToUI with false,
		/// and configures optional background sprites and the main camera.
		/// </summary>
		private void LoadAction() {
			// Logs only when logging is on and the Action bit is set in the xLog flag mask.
			if (xIsLog && (xLog & xLogs.Action) != 0) { xPrintLog(xLogs.Action, "LoadAction").xPrintLn(); }
			Action = BsGame.Actions.Loading;
			actionTimer = 0.0f;
			// All four pause sources are cleared together so a pause left over from an earlier
			// session cannot carry into the new one.
			mIsPaused = false;
			pausesCounter = 0;
			isPausedByUnity = false;
			isPausedByLostingFocus = false;
			// Set on the field, so the SetTimeScale path used by the TimeScale setter does not run
			// here.
			mTimeScale = 1.0f;

			AddButtonToUI(Game.TopText, false);
			AddButtonToUI(Game.NextLevel, false);
			AddButtonToUI(Game.BackToLobby, false);
			AddButtonToUI(Game.ShareLobby, false);
			AddButtonToUI(Game.HintButton, false);
			AddButtonToUI(Game.HintHelpButton, false);
			AddButtonToUI(Game.TapFreeButton, false);
			AddButtonToUI(Game.StopButton, false);
			AddButtonToUI(Game.Sliding360Button, false);
			AddButtonToUI(Game.TutorialPlayButton, false);
			AddButtonToUI(Game.TapFreeSelectPhone, false);
			AddButtonToUI(Game.TapFreeSelectText, false);
			AddButtonToUI(Game.TapFreeSelectYesText, false);
			AddButtonToUI(Game.TapFreeSelectNoText, false);
			AddButtonToUI(Game.TapFreeBottomText, false);

			// HiderBG and FinishedMapBGSprite are optional; each step runs only when one is
			// assigned. HiderBG is loaded before being deactivated.
			if (Game.HiderBG != null) {
				Game.HiderBG.LoadComponent();
				Game.HiderBG.gameObject.SetActive(false);
			}
			if (Game.FinishedMapBGSprite != null) {
				Game.FinishedMapBGSprite.gameObject.SetActive(false);
			}
			// A direct cast, so it throws InvalidCastException if the main camera is not an
			// OrthoCamera.
			var mainCamera = (Union.Visuals.OrthoCamera)BsGlobals.Current.MainCamera;
			// Passes true only when the game info's map clear type is ClearFlagsImageEffect; every
			// other clear type passes false.
			mainCamera.SetClearFlagsImageEffect(GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect);
		}

		/// <summary>
		/// Runs the current action with the measured PerformanceTime, then counts the update. A
		/// ProcessAction call therefore sees the count from before the current update.
		/// </summary>
		private void UpdateAction() {
			ProcessAction(Action, PerformanceTime);
			actionUpdateCounter++;
		}

		/// <summary>
		/// Reset to zero by LoadAction; the action processing code reads and advances it.
		/// </summary>
		private float actionTimer;
		private int actionUpdateCounter;
		private BsLevelInfo finishedLevelInfo;
		private bool finishedMapColorsIsShareable;
		private AnySprite finishedMapColorsSprite;
		private Vector2 finishedMapColorsSize = Vector2.zero;
		/// <summary>
		/// Name kept as declared; defaults to black until a finished map sets it.
		/// </summary>
		private Color finsihedMapClearColor = Color.black;
		private Vector3 finishedMapColorsOriginalCenter = Vector3.zero;
		private Vector3 finishedMapColorsOriginalScale = Vector3.one;
		private Vector3 finishedMapColorsZoomCenter = Vector3.zero;
		private float finishedMapColorsZoomScale = 1.0f;
		private AnySprite finishedMapClearSprite;
		private AnySprite mapBorderContainer;
		/// <summary>
		/// Both arrays are allocated with four slots up front; their elements start null until
		/// filled.
		/// </summary>
		private AnySprite[] mapBorderShaderSprites = new AnySprite[4];
		private AnySprite[] mapBorderStretchedSprites = new AnySprite[4];
		private ParticleSprite selectedCompletePx;

		/// <summary>
		/// Re-runs the current action with zero elapsed time, which lets its logic apply without
		/// advancing time-based values.
		/// </summary>
		private void ProcessAction() {
			ProcessAction(Action, 0.0f);
		}

		/// Pause part

		private bool mIsPaused;
		/// <summary>
		/// Cleared together with mIsPaused and the two source flags in LoadAction.
		/// </summary>
		private int pausesCounter;
		private bool isPausedByLostingFocus;
		private bool isPausedByUnity;
		private float mTimeScale;

		/// Game parts
		private BsGameInfo.HelpMasks helpOnTopText = BsGameInfo.HelpMasks.NotDefined;

		private ControlActions controlAction;
		private float controlTimer;
		private float controlTime;
		private bool controlIsEnabled;
		private bool controlTouch1IsDown;
		private bool controlTouch1WasDown;
		private bool controlTouch1WasPressedDownInDragRect;
		private Vector2 controlTouch1Pos = Vector2.zero;
		private Vector2 controlTouch1LastPos = Vector2.zero;
		private Vector2 controlArrowKeysSpeed = Vector2.zero;
		private Vector2 controlArrowControlSpeed = Vector2.zero;
		private bool controlTouch2IsDown;
		private bool controlTouch2WasDown;
		private Vector2 controlTouch2Pos = Vector2.zero;
		private Vector2 controlTouch2LastPos = Vector2.zero;
		private Rect controlDragRect = default(Rect);
		private int controlDragFrameIndex;
		/// <summary>
		/// The drag move and time buffers start with a single slot each, matching the equivalent UI
		/// drag buffers further down.
		/// </summary>
		private Vector2[] controlDragFrameMoves = new Vector2[1];
		private float[] controlDragFrameTimes = new float[1];
		private Vector2 controlDragSpeed = Vector2.zero;
		private Vector2 controlDragLastMovement = Vector2.zero;
		private bool controlLeaningIsControlling;
		private float controlLeaningTimer;
		private Vector2 controlLeaningSpeedingValue = Vector2.zero;
		private float controlLeaningPauseRatio;
		private Material controlButtonMaterial;
		private Color controlButtonNormalColor = Color.white;
		private Color controlButtonSelectionColor = Color.white;
		private Color controlButtonReadyColor = Color.green;
		private Color controlButtonTextColor = Color.white;
		private Color controlButtonTextBGColor = Color.white;
		private float controlSlidingTransparency;
		private float controlMLYTransparency;
		private AnySprite controlMLCurrentLayerSprite;
		/// <summary>
		/// Both dictionaries are keyed by layer number and start empty. controlMLLayerSelectors
		/// starts as an empty array rather than null.
		/// </summary>
		private Dictionary<int, AnySprite> controlMLLayerSpritesByLayerNumber = new Dictionary<int, AnySprite>();
		private Dictionary<int, BsGameLayerSelector[]> controlMLLayerSelectorsByLayerNumber = new Dictionary<int, BsGameLayerSelector[]>();
		private BsGameLayerSelector[] controlMLLayerSelectors = new BsGameLayerSelector[0];

		/// Tutorial of B360
		private bool controlTutorialIsClosing;
		/// <summary>
		/// State for the B360 tutorial hand and side-arrow animations.
		/// </summary>
		private float controlTutorialHandTransparency;
		private float controlTutorialHandAnimationCounter;
		private float controlTutorialHandAnimationValue;
		private BsGameLayerSelector controlTutorialHandOnLayerSelector;
		private float controlTutorialSideArrowsTransparency;

		/// <summary>
		/// Fields used to measure sliding speed in the tutorial: collected move and time, a target
		/// move and the last sampled point.
		/// </summary>
		private float controlMeasureSlidingSpeedTimer;
		private float controlMeasureSlidingSpeedPlayTimer;
		private float controlMeasureSlidingSpeedCollectedMove;
		private float controlMeasureSlidingSpeedCollectedTime;
		private Vector2 controlMeasureSlidingSpeedTargetMove = Vector2.zero;
		private Vector2 controlMeasureSlidingSpeedLastPoint = Vector2.zero;
		private BsGame.ControlTutorialActions controlTutorialAction;
		private float controlTutorialTimer;
		private float controlTutorialTimer2;
		private float controlTutorialRealTimer;
		private ControlTutorialMovements controlTutorialMovement;

		/// <summary>
		/// Hint state: current hint action and timers, whether a hint was used, a target point and
		/// a counter.
		/// </summary>
		private BsGame.ControlHintActions controlHintAction;
		private float controlHintTimer;
		private float controlHintTime;
		private bool controlHintWasUsed;
		private float controlHintBestFittingReached;
		private Vector2 controlHintTarget = Vector2.zero;
		private int controlHintCounter;

		private ControlArrowsActions controlArrowsAction;
		private float controlArrowsTimer;
		private bool ccIsMoving;
		private Vector2 ccMoveFrom = Vector2.zero;
		private Vector2 ccMoveTarget = Vector2.zero;

		/// <summary>
		/// Map play timing: a start flag, the total play timer and the timer of the last chunk.
		/// </summary>
		private bool mapTimerIsStarted;
		private float mapPlayTimer;
		private float mapPlayLastChunkTimer;

		/// Share of LastScreens
		private bool shareLogosAreResized;

		private float lobbyActionTimer;
		private AnySprite lobbyPackagesSprite;
		/// <summary>
		/// Starts as an empty array; lobbyPackagesByPackageID gives lookup of the same packages by
		/// their string ID.
		/// </summary>
		private BsLobbyPackage[] lobbyPackages = new BsLobbyPackage[0];
		private Dictionary<string, BsLobbyPackage> lobbyPackagesByPackageID = new Dictionary<string, BsLobbyPackage>();
		private Vector2 lobbyUIDragMovement = Vector2.zero;
		private Vector2 lobbyUIDragSpeed = Vector2.zero;
		private bool lobbyUIPressedOn;
		private BsLobbyPackage lobbyUIPressedOnPackage;
		private BsLobbyLevel lobbyUIPressedOnLevel;
		private BsLobbyLevel lobbyUIPressedOnLevelNoFiltered;
		private float lobbyPackageDistance = 1.0f;
		private float lobbyPackagesOffset;
		private float lobbyPackagesOffsetMinX;
		private float lobbyPackagesOffsetMaxX;
		private float lobbyPackagesOffsetToPage;
		private float lobbyPackagesOffsetToPageSpeed;
		private float lobbyPackagesOffsetAtZoomingIn;
		private BsLobbyPackage lobbyZoomedPackage;
		/// <summary>
		/// Zoom state for a lobby package, including whether it was zoomed to open the shop and
		/// whether that was caused by clicking a completed level.
		/// </summary>
		private bool lobbyZoomedForShopping;
		private bool lobbyZoomedForShoppingBecauseClickedOnCompletedLevel;
		private float lobbyZoomedRatio;
		private float lobbyZoomedRatio0;
		private float lobbyZoomedAppearance;
		private BsGame.LobbyFinishings lobbyFinishing;
		private BsLobbyLevel lobbyFinishedLevel;
		private bool lobbyActionWasFullscreen;

		private BsGame.ShopActions shopAction;
		private float shopActionTimer;
		private float shopLinesAppearance;
		private BsLobbyPackageShop shopSelected;
		private BsPackageInfo shopPackage;
		/// <summary>
		/// Shop purchase tracking: in-progress flag, wait timer, current and next message texts,
		/// last purchase event and error, and counters for initialization attempts.
		/// </summary>
		private bool shopPurchasingIsInProgress;
		private float shopPurchasingWaitingTimer;
		private string shopPurchasingMessageTitle;
		private string shopPurchasingMessageDesc;
		private string shopPurchasingMessageNextTitle;
		private string shopPurchasingMessageNextDesc;
		private int shopPersistenceDataUpdateCounter;
		private PurchaseEvents shopPurchasingLastEvent;
		private PurchaseErrors shopPurchasingLastError;
		private int shopInitAttemptIndexInALoop;
		private int shopInitAttemptCounter;

		private float shopOffsetRatio;

		private BsGame.CompleteActions completeAction;
		private float completeActionTimer;
		private BsPackageInfo completePackage;
		private float completeAppearance;
		private float completeOffsetRatio;
		private ParticleSprite[] completeEffectPxs;

		private BsGame.RateActions rateAction;
		private float rateActionTimer;
		private BsPackageInfo ratePackage;
		private float rateAppearance;
		private float rateOffsetRatio;

		/// <summary>
		/// Language codes start empty; settingsLanguageTextsByCode maps each code to its display
		/// text.
		/// </summary>
		private string[] settingsLanguageCodes = new string[0];
		private Dictionary<string, string> settingsLanguageTextsByCode = new Dictionary<string, string>();
		private float settingsActionTimer;
		private BsGame.SettingsFinishings settingsFinishing;
		private bool settingsIsFullscreen;
		private float settingsFullscreenTimer;
		/// <summary>
		/// The counter and the input string used for cheat toggling in the settings screen.
		/// </summary>
		private int settingsCheatOnOffCounter;
		private string settingsCheatInput;

		private float trophiesActionTimer;
		private float trophiesActionTime;
		private BsGame.TrophiesFinishings trophiesFinishing;
		/// <summary>
		/// Starts at 1; it gives the sign of the trophies finish zoom.
		/// </summary>
		private float trophiesFinishZoomDirection = 1.0f;
		private float trophiesFinishZoomRatio;
		private float trophiesFinishScreenTimeoutTimer;
		private BsTrophyPlace[] trophyPlaces;
		private bool trophyIsAdded;
		private bool trophiesAreAllCollected;
		private ParticleSprite[] trophiesFinishEffectPxs;

		/// On Mobil
		private bool uiIsInteracting;
		/// <summary>
		/// UI touch state mirrors the in-game control touch fields but is kept separate, so lobby
		/// and menu input do not share state with gameplay input.
		/// </summary>
		private bool uiTouch1IsDown;
		private bool uiTouch1WasDown;
		private bool uiTouch1WasPressedDownInDragRect;
		private bool uiTouch1IsOnScreen;
		private bool uiTouch2IsDown;
		private bool uiTouch2WasDown;
		private Vector2 uiTouch1Pos = Vector2.zero;
		private Vector2 uiTouch1LastPos = Vector2.zero;
		private Vector2 uiTouch2Pos = Vector2.zero;
		private Vector2 uiTouch2LastPos = Vector2.zero;
		private Rect uiDragRect = default(Rect);
		private int uiDragFrameIndex;
		private Vector2[] uiDragFrameMoves = new Vector2[1];
		private float[] uiDragFrameTimes = new float[1];
		private Vector2 uiDragSpeed = Vector2.zero;
		private Vector2 uiDragLastMovement = Vector2.zero;
		private Material uiButtonMaterial;
		private Color uiButtonNormalColor = Color.white;
		private Color uiButtonSelectionColor = Color.white;
		private Color uiButtonReadyColor = Color.green;
		private Color uiButtonTextColor = Color.white;
		private Color uiButtonTextBGColor = Color.white;
		private Color uiButtonShadowColor = Color.black;
		/// <summary>
		/// Buttons registered for UI handling; starts empty.
		/// </summary>
		private List<BsButton> mButtons = new List<BsButton>();
		/// <summary>
		/// Lookup tables for UI texts keyed by formatting tag and for numbers keyed by ID.
		/// </summary>
		private Dictionary<string, string> uiTextsByFormatingTags = new Dictionary<string, string>();
		private Dictionary<string, float> uiNumbersByID = new Dictionary<string, float>();

		private MusicActions musicAction;
		/// <summary>
		/// Starts at -1, outside every array index, so no music track is selected at first.
		/// mMusicName starts null for the same reason.
		/// </summary>
		private int musicIndex = -1;
		private string mMusicName = null;
		/// <summary>
		/// Public list of game music names; empty unless assigned in the inspector.
		/// </summary>
		public string[] GameMusics = new string[0];

		private PerformanceModes performanceMode;
		/// <summary>
		/// These start at -1, a value no index or elapsed time takes, so their first real value
		/// stands out from the initial one.
		/// </summary>
		private int performanceIdleIndex = -1;
		private float performanceIdleTimer;
		private float mPerformanceFrameTime = -1;
		private float mPerformanceTime = -1;
		private float[] benefitPlayTimeRatios;
		private int benefitPlayTimesNumber;
		/// <summary>
		/// The leaning limit defaults to one on both axes; the leaning unit vectors track the last,
		/// current and target tilt.
		/// </summary>
		private Vector2 leaningLimit = Vector2.one;
		private Vector3 leaningUnitLast = Vector3.zero;
		private Vector3 leaningUnitCurrent = Vector3.zero;
		private Vector3 leaningUnitTarget = Vector3.zero;
		private Vector3 wantedDeadZone = Vector3.zero;
		private Rect lastViewRect = default(Rect);

		// accelerometer
		private bool isAccelerometerEnabled;
		/// <summary>
		/// Calibration matrix kept with the accelerometer enabled flag.
		/// </summary>
		private Matrix4x4 calibrationMatrix;

		private BsPackageInfo myPhotosPackage;
		private bool myPhotosIsSelecting = false;
		/// <summary>
		/// Photo file naming: a fixed data file name, image files built from the prefix and the
		/// .jpg suffix, and thumbnails with the -t.png suffix.
		/// </summary>
		public const string MyPhotosDataFileName = "myphotos.dat";
		public const string MyPhotosDataFilePrefix = "myphoto";
		public const string MyPhotosDataFileSuffix = ".jpg";
		public const string MyPhotosThumbFileSuffix = "-t.png";
		public const int MyPhotosThumbnailDominantColorBits = 3;
		/// <summary>
		/// The level indices start at -1 and the textures start null until a photo level is loaded.
		/// </summary>
		private int myPhotosLevelIndex = -1;
		private Texture2D myPhotosCurrentMapImage = null;
		private Texture2D myPhotosCurrentMapImageOnFinished = null;
		private int myPhotosCurrentMapImageOnLevelIndex = -1;
		private Texture2D[] myPhotosThumbTextures = null;
		private string myPhotosInsertingMediaPath = null;
		private BsMyPhotosData myPhotosData;

		/// <summary>
		/// Unity's Header attribute groups the test fields under this heading in the inspector.
		/// </summary>
		[Header("------ TEST ------")]
		public bool xIsGameTest;

		//Test features
		public bool xIsReplayOn = false;
		/// <summary>
		/// Test switches that mark levels or packages as completed, speed up or block completion,
		/// and set a starting benefit value.
		/// </summary>
		public bool  xAllLevelsCompleted = false;

		public bool xAllPackagesCompletedIfLevels = false;
		public bool xAllFreeLevelsCompleted = false;
		public bool xAllLevelsNonTrophyLevelsCompleted = false;
		public string xAllLevelsCompletedExceptPackageID = string.Empty;
		public bool xIsFastComplete = false;
		public bool xIsFastHint = false;
		public bool xIsNoComplete = false;
		public bool xIsNoCompleteOnColors;
		public float xBenefitStart = -1.0f;

		// capture features
		public Camera xCaptureCamera;
		/// <summary>
		/// Capture helpers: a camera, a cursor sprite, a mouse fade value and a timer for keeping
		/// the cursor shown.
		/// </summary>
		public AnySprite xCaptureCursor;
		public float xCaptureMouseFade;
		private float xCaptureCursorKeepTimer;
		public bool xIsCaptureCursor;

		//Test Random Sample Options
		public bool xIsSROptions = false;
		/// <summary>
		/// Autoplayer switches, with its own time scale and map play time ratio.
		/// </summary>
		public bool xIsAutoplayer;
		public float xAutoplayerTimeScale = 1.0f;
		public float xAutoplayerMapPlayTimeRatio = 1.0f;

		//Test Autolevels
		public bool xIsAutolevels = false;
		/// <summary>
		/// Autolevel settings: package and level IDs, path, directory and indexing options,
		/// screenshot names, state and counters starting at -1.
		/// </summary>
		public string xAutolevelsPackageID;
		public string xAutolevelsLevelID;
		public string xAutolevelsPath;
		public bool xAutolevelsIsPackageDir = false;
		public bool xAutolevelsIsPackageIndexing = false;
		public string xAutolevelsInGameShotName;
		public string xAutolevelsCompletedShotName;
		public string xAutolevelsNextLevelShotName;
		private xAutolevelsStates xAutolevelsState;
		public int xAutolevelsLevelIndexPackage = -1;
		public int xAutolevelsPackageCounter = -1;
		public int xAutolevelsLevelCounter = -1;

		public bool xNoDepthClearing = false;

		public BsFrameCanvas xCanvas;
		public InputField xSlidingScreensInput;
		public InputField xShuffleInput;
		public Text xNameText;
		public bool xIsTestButton;
		public bool xTestIsVisible;

		//Test Logs
		[EnumFlag] public xLogs xLog;
		public bool xIsLog = true;
		public bool xLogIsStackTraced = false;
		public bool xLogOnConsole = true;
		public BsImageButton xLogButton;
		public BsImageButton xLogButton2;
		/// <summary>
		/// Both builders are created once and reused for composing log text.
		/// </summary>
		private StringBuilder xLogBuilder = new StringBuilder();
		private StringBuilder xLogLineBuilder = new StringBuilder();
		private string xCollectedLog = string.Empty;

		public BsCheckboxButton xAutoplayerButton;

		// Test FPS
		public bool xIsFPSOn;
		/// <summary>
		/// FPS test display settings and timer.
		/// </summary>
		public float xFPSTime = 60.0f;
		private float xFPSTimer;

		// Test Depth
		public bool xIsDepthTest;
		public BsCheckboxButton xDepthTestButton;
		public string xTestScene;
		public BsImageButton xTestSceneButton;

		// Debug Values
		public AnySprite xDebugContainerSprite;
		/// <summary>
		/// Debug text display: number of lines shown, display time and the collected texts.
		/// </summary>
		public TextMeshProSprite xDebugText;
		public int xDebugTextLines = 3;
		public float xDebugTime = 10.0f;
		public BsCheckboxButton xTestButton;
		private float xDebugTimer;
		private List<string> xDebugTexts = new List<string>();

		private float xRandomFrameRatesTimer;
		private int xRandomFrameRatesLastIndex;

		// Beta
		public GameObject xContainerToBetaTest;
		public int xDateYearBetaTest = 201999;
		public int xDateMonthBetaTest = 6;
		public int xDateDayBetaTest = 5;
		public float xTimeToBetaTest = 3600;
		public Text xTimeToBetaText;
		/// <summary>
		/// Constant prefs key for storing beta test time.
		/// </summary>
		public const string xTimeToBetaTestPrefs = "BETA-time2";
		private float xTimerToBetaTest;
		private float xSaveTimerToBetaTest;
		private bool testWasVisible;

		public Slider xBenefitSlider;
		public Text xBenefitValue;
		public Text xBenefitScreenValue;
		public float xLastMapPlayTime = 0.0f;
		public Toggle xDepthColoring;
		/// <summary>
		/// Starts at -100, a value the benefit slider code can tell apart from a real slider
		/// reading.
		/// </summary>
		private float xBenefitSliderValue = -100.0f;
	}
}
