/*
 * Holds the game's tunable settings in one Unity component: inspector fields cover the map,
 * controls, UI, lobby, shop, sounds, texts, cheat codes, performance and the "benefit" parameters.
 * Many settings come in per-device or per-mode variants, and read-only properties pick one at each
 * read. Device choice checks Globals flags in a fixed order: phone first, then tablet or a small
 * desktop display, then everything else. Mode choice follows IsDepthColoring. The only state the
 * class writes is the tooltip-seen bit masks: IsHelp reads them, while SetHelp and ClearAllHelps
 * change them on BsPersistenceGlobals.CurrentUserPrefs and then mark CurrentPrefs dirty.
 */
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

using Union.Common;
using Union.Visuals;


namespace Bs
{
	/// <summary>
	/// Overrides only OnComponentIsLoaded; the rest is data. Public instance fields are serialized
	/// by Unity, so values saved in a scene or prefab replace the initializers written here. The
	/// initializers only seed a newly added or reset component, so editing a default in code does
	/// not change components that already exist.
	/// </summary>
	public class BsGameInfo : LoadableComponent
	{
		/// <summary>
		/// Chosen per component through MapClearType. Unity stores enum fields by their numeric
		/// value, so inserting a member ahead of an existing one would shift what already-saved
		/// components select.
		/// </summary>
		public enum MapClearTypes
		{
			None,
			DepthOnly,
			RenderTexture,
			DepthOnlyOnSolid,
			ClearFlagsImageEffect,
		}


		/// <summary>
		/// Switches each BenefitSliding... getter between its DepthColoring_ and Normal_ field, and
		/// each BenefitDepthColorRandomizer... getter between its DepthColoring_ field and zero.
		/// With the shipped defaults both sliding sets hold equal numbers, so the visible
		/// difference is the randomizer values.
		/// </summary>
		public bool IsDepthColoring;


		#region Greetings

		/// <summary>
		/// Static fields are shared by every instance and are not serialized by Unity, so they keep
		/// these initializer values rather than per-scene inspector values.
		/// </summary>
		public static float BenefitCenter = 0.5f;
		[Header("My Photos")]
		[Header("Greetings")]
		public static int GreetingsUnlockedLevelNumber = 5;

		#endregion


		#region インスペクタ変数（Scene loading 関係）

		public string  SceneLoaderTag = "SceneLoader";

		#endregion


		[Header("Map")]

		public bool  MapPlayOnZoomed;
		public bool  MapPlayOnZoomedOnMyPhotos;

		public MapClearTypes MapClearType = MapClearTypes.DepthOnlyOnSolid;       // クリア

		/// <summary>
		/// The plain offset defaults to zero and the depth-coloring variant to 0.2. Unlike the
		/// Benefit getters, no property in this class chooses between the two.
		/// </summary>
		public float  MapClearTransparencyOffset;
		public float  MapClearTransparencyOffsetForDepthColoring = 0.2f;
		/// <summary>
		/// Black, White, LightColor and DarkColor is the same four-way color-set suffix used by
		/// MapClearColorOnColorSet... and the ControlCursor, Selection, Ready, Text, TextBG, Shadow
		/// and CompletedShadow colors. A new color set therefore needs a field in each of those
		/// groups.
		/// </summary>
		public Material  ControlCursorMaterialOnColorSetBlack;
		public Material  ControlCursorMaterialOnColorSetWhite;
		public Material  ControlCursorMaterialOnColorSetLightColor;
		public Material  ControlCursorMaterialOnColorSetDarkColor;
		public AnimationCurve  ControlMLYButtonAppearScaleCurve;
		public AnimationCurve  ControlMLYButtonSeletionScaleCurve;
		public float  CompleteEffectBorderToScreen;


		#region インスペクタ変数（Mask）

		[Header("Masks")]
		
		public AnySprite  MaskClearSprite;
		
		#endregion




		#region LobbyLevel インスペクタ変数

		public float LobbyLevelIconNormalTransparency;
		public float LobbyLevelCompletedIconNormalTransparency;

		#endregion


		#region Trophies インスペクタ変数

		[Header("Trophies")]

		public Color  TrophiesEmptyColor;
		public Color  TrophiesShadowColor;

		#endregion


		#region UI インスペクタ変数

		[Header("User interface")]

		public Material  UIMaterial;

		public float  UIButtonPressedKeepTime;

		public bool TextLevelCompletedIsEnabled;

		#endregion
	


		#region インスペクタ変数（Sound）

		[Header("Sounds, music")]

		public AudioSource  SoundButtonPressed;
		public AudioSource  SoundButtonReleased;
		public AudioSource  SoundDisabledButton;
		public AudioSource  SoundSelectPackage;
		public AudioSource  SoundSelectLevel;
		public AudioSource  SoundPagePrev;
		public AudioSource  SoundPageNext;
		public AudioSource  SoundZoomIn;
		public AudioSource  SoundZoomOut;
		public AudioSource  SoundMessageThankYou;
		public AudioSource  SoundMessageWarning;
		public AudioSource  SoundTutorialPopUp;
		public AudioSource  SoundHintCharged;
		public AudioSource  SoundHintMoving;
		/// <summary>
		/// Unlike the other sound entries, this is an array, so several sources can be assigned. It
		/// has no initializer and starts with whatever the inspector holds.
		/// </summary>
		public AudioSource[]  SoundGameComplete;
		public AudioSource  SoundPackageComplete;
		public AudioSource  SoundTrophiesFinish;

		public string  MusicTrophiesFinishWait;

		/// <summary>
		/// The defaults pair a time of 1 with a volume factor of 0.25 for the music around the
		/// package-complete sound.
		/// </summary>
		public float  SoundPackageCompleteMusicQuietTime = 1f;
		public float  SoundPackageCompleteMusicQuietVolume = 0.25f;

		#endregion




		#region インスペクタ変数（URL）

		[Header("URL")]

		public string  URLPrivacyPolicy = "https://www.studio.example/privacy-policy/";
		public string  URLSupport = "https://www.studio.example/home/support?from=dotsee-app/";


		#endregion




		#region インスペクタ変数（Actions）

		//	コントロール
		public float  Mobile_TouchDragRectBorderToScreen = 1.5f;	// ４隅にある、マップ位置判定に反応しないエリア
		/// <summary>
		/// The desktop border is 0.1 against 1.5 on mobile. Both values are read only through
		/// ControlDragRectBorderToScreen and UIDragRectBorderToScreen below.
		/// </summary>
		public float  Desktop_TouchDragRectBorderToScreen = 0.1f;			// 同上
		public Vector2  Mobile_TouchPosWhileUp = new Vector2( -100f, 0f );

		/// <summary>
		/// Both getters read the same two fields, so editing either border moves the control and UI
		/// edge zones together. For example, on mobile both return 1.5.
		/// </summary>
		public float ControlDragRectBorderToScreen { get { return Globals.IsMobile ? Mobile_TouchDragRectBorderToScreen : Desktop_TouchDragRectBorderToScreen; } }
		public float UIDragRectBorderToScreen { get { return Globals.IsMobile ? Mobile_TouchDragRectBorderToScreen : Desktop_TouchDragRectBorderToScreen; } }

		/// <summary>
		/// A ratio, so the default of 1 leaves whatever wait it scales unchanged on desktop.
		/// </summary>
		public float  DesktopHintWaitRatioBeforeShow = 1f;

		//	デスクトップの入力
		public float  DesktopMouseSpeedBorder = 2.5f;
		public float  DesktopMouseSpeedBorderRatioY = 5f;
		public float  DesktopSlidingArrowKeysSpeedRatioToMouseSpeedBorderRatio = 2f;
		public float  DesktopMLYArrowKeysSpeedRatioToMouseSpeedBorderRatio = 2f;
		public float  DesktopArrowKeysSpeedUp = 1f;
		public float  DesktopArrowKeysSpeedDown = 1f;
		/// <summary>
		/// A very small default (0.004) compared with the other desktop input ratios in this group.
		/// </summary>
		public float  DesktopTouchBorderRatio = 0.004f;

		#endregion


		[Header("Cheat")]
		public string CheatOnOffLine = "ssssmmmmeeee";


		#region Z オーダー

		[Header("Z order")]

		public float ZMapClearLayer = 25;
		/// <summary>
		/// The live map layers use z of 25 for the clear layer, 20 for colors behind and -20 for
		/// colors. The finished-map layers sit beyond them at -21, -22 and -23, one step apart in
		/// background, clear, colors order. Keeping these values distinct and in this order is what
		/// separates the layers along z.
		/// </summary>
		public float ZMapColorsBehind = 20;
		public float ZMapColors = -20;

		// Complete したマップ
		public float ZFinishedMapBGLayer = -21;
		public float ZFinishedMapClearLayer = -22;
		public float ZFinishedMapColors = -23;

		#endregion


		#region マップパラメーター

		/// <summary>
		/// Fixed at 100 and not serialized, so PixelUnit always comes to 1 / 100 = 0.01 world units
		/// per pixel.
		/// </summary>
		public float PixelPerUnit { get { return 100f; } }
		public float PixelUnit { get { return 1f / PixelPerUnit; } }

		/// <summary>
		/// These proxies re-read Globals on every access, so any getter built on them follows the
		/// current platform flags.
		/// </summary>
		public bool IsPhone { get { return Globals.IsPhone; } }
		public bool IsDesktop { get { return Globals.IsDesktop; } }
		/// <summary>
		/// True on a tablet, or on a desktop whose display Globals reports as mini or smaller. The
		/// device getters below test IsPhone before IsMini, so a device reporting both takes the
		/// phone value.
		/// </summary>
		public bool IsMini { get { return Globals.IsTablet || ( Globals.IsDesktop && Globals.IsDisplayMiniOrSmaller ); } }

		public Color  MapClearColorOnColorSetBlack = Color.black;
		public Color  MapClearColorOnColorSetWhite = Color.white;
		public Color  MapClearColorOnColorSetLightColor = Color.black;
		public Color  MapClearColorOnColorSetDarkColor = Color.white;

		// マップの完成写真などの出現演出のパラメータ
		public float  MapAppearingTime = 4f;
		public float  MapAppearingFastTime = 1f;
		public float  MapAppearingTransparencyOffsetBase = 0.85f;
		public float  MapAppearingMoveEffect = 75f;
		public float  MapAppearingMoveAngleMin = 27f;
		public float  MapAppearingMoveAngleMax = 147f;
		public float  MapAppearingMoveEffectMaxValue = 0.3f;
		public float  MapAppearingRotationAngleMin = 127f;
		public float  MapAppearingRotationAngleMax = 217f;
		public float  MapAppearingRotationEffectMaxValue = 0.5f;

		// マップの完成写真などの消えるパラメータ
		public float  MapDisappearingTime = 0.5f;

		public float  MapSlidingMixedLimit = 0.005f;

		public float  MapRotatingYLockedMixedLimit = 5f;

		/// <summary>
		/// 1.02 makes the clear layer fit 2 percent larger than an exact 1.0 fit.
		/// </summary>
		public float MapClearFitRatio = 1.02f;
		public float MapClearTransparencyMax = 1f;
		public float MapClearTransparencyMaxTime = 0.5f;

		public float MapClearTransparencyBySlidingMovement = 2f;
		public float MapClearTransparencyByMLYMovement = 2f;

		public float MapClearTransparencyByAppearing = 1.1f;

		public float Phone_MapClearTransparencyMinOnSliding = 0.25f;
		public float Phone_MapClearTransparencyMinOnMLY = 0.2f;

		public float Tablet_MapClearTransparencyMinOnSliding = 0.25f;
		public float Tablet_MapClearTransparencyMinOnMLY = 0.2f;

		public float NoPhone_MapClearTransparencyMinOnSliding = 0.175f;
		public float NoPhone_MapClearTransparencyMinOnMLY = 0.15f;

		/// <summary>
		/// The order of tests decides the result: IsPhone wins, then IsMini, then the NoPhone_
		/// value. For example, a small desktop display is not a phone but is IsMini, so it gets the
		/// Tablet_ value 0.25 rather than NoPhone_ 0.175.
		/// </summary>
		public float MapClearTransparencyMinOnSliding
		{
			get
			{
				if ( IsPhone ) return Phone_MapClearTransparencyMinOnSliding;
				if ( IsMini ) return Tablet_MapClearTransparencyMinOnSliding;
				return NoPhone_MapClearTransparencyMinOnSliding;
			}
		}

		/// <summary>
		/// Same phone, then mini, then rest order as the sliding minimum. The defaults give 0.2 on
		/// phone, 0.2 on tablet or small desktop, and 0.15 elsewhere.
		/// </summary>
		public float MapClearTransparencyMinOnMLY
		{
			get
			{
				if ( IsPhone ) return Phone_MapClearTransparencyMinOnMLY;
				if ( IsMini ) return Tablet_MapClearTransparencyMinOnMLY;
				return NoPhone_MapClearTransparencyMinOnMLY;
			}
		}

		// コントロールに対するマップの吸着のパラメータ
		public float  MapFitSlidingTearMove = 0.00025f;
		public float  MapFitSlidingTearOppositeDotLimit = 0.01f;
		public float  MapFitSlidingFitSpeedIfTearMove = 5f;
		public float  MapFitSlidingFitSpeed = 1.5f;
		public float  MapFitSlidingFitSpeedLimit = 0.1f;
		public float  MapFitSlidingFittingSpeedUp = 1f;
		public float  MapFitSlidingFittingTimeRatio = 2f;
		public float  MapFitSlidingFittingCoolDown = 4.0f;

		public float  MapFitMLYTearMove = 0.00025f;
		public float  MapFitMLYFitSpeedIfTearMove = 5f;
		public float  MapFitMLYFitSpeed = 1.5f;
		public float  MapFitMLYFitSpeedLimit = 0.1f;
		public float  MapFitMLYFittingSpeedUp = 1f;
		public float  MapFitMLYFittingTimeRatio = 2f;
		public float  MapFitMLYFittingCoolDown = 4.0f;

		public float MapFitColorsTransparencyDistanceRatio = 0.003f;
		public float MapFitColorsBehindTransparencyRatio = 2f;

		public float NoPhone_MapFitSlidingDistanceMax = 0.001f;
		public float NoPhone_MapFitSlidingDistanceFit = 0.0005f;
		public float NoPhone_MapFitMLYDistanceMax =  0.004f;
		public float NoPhone_MapFitMLYDistanceFit =  0.00025f;

		public float Tablet_MapFitSlidingDistanceMax = 0.001f;
		public float Tablet_MapFitSlidingDistanceFit = 0.0005f;
		public float Tablet_MapFitMLYDistanceMax =  0.004f;
		public float Tablet_MapFitMLYDistanceFit =  0.00025f;

		public float Phone_MapFitSlidingDistanceMax = 0.001f;
		public float Phone_MapFitSlidingDistanceFit = 0.0005f;
		public float Phone_MapFitMLYDistanceMax =  0.004f;
		public float Phone_MapFitMLYDistanceFit =  0.00025f;

		/// <summary>
		/// Same branch order as the transparency minimums. With the shipped defaults all three
		/// device sets are equal: 0.001 max and 0.0005 fit for sliding, 0.004 and 0.00025 for MLY.
		/// Device differences appear only after inspector edits.
		/// </summary>
		public float MapFitSlidingDistanceMax
		{
			get
			{
				if ( IsPhone ) return Phone_MapFitSlidingDistanceMax;
				if ( IsMini ) return Tablet_MapFitSlidingDistanceMax;
				return NoPhone_MapFitSlidingDistanceMax;
			}
		}

		public float MapFitSlidingDistanceFit
		{
			get
			{
				if ( IsPhone ) return Phone_MapFitSlidingDistanceFit;
				if ( IsMini ) return Tablet_MapFitSlidingDistanceFit;
				return NoPhone_MapFitSlidingDistanceFit;
			}
		}

		public float MapFitMLYDistanceMax
		{
			get
			{
				if ( IsPhone ) return Phone_MapFitMLYDistanceMax;
				if ( IsMini ) return Tablet_MapFitMLYDistanceMax;
				return NoPhone_MapFitMLYDistanceMax;
			}
		}

		public float MapFitMLYDistanceFit
		{
			get
			{
				if ( IsPhone ) return Phone_MapFitMLYDistanceFit;
				if ( IsMini ) return Tablet_MapFitMLYDistanceFit;
				return NoPhone_MapFitMLYDistanceFit;
			}
		}

		// 一周するためにかかる時間
		public float MapCompleteTime = 3f;

		/// <summary>
		/// The defaults bound the sliding ratio to a window from 0.75 to 1.25.
		/// </summary>
		public float MapSlidingScreensRatioMin = 0.75f;
		public float MapSlidingScreensRatioMax = 1.25f;

		public int NoPhone_MapBlobsSlidingResolutionRangeMin = 180;
		public int NoPhone_MapBlobsSlidingResolutionRangeMax = 280;
		public int NoPhone_MapBlobsMLYResolutionRangeMin = 100;
		public int NoPhone_MapBlobsMLYResolutionRangeMax = 200;

		public int TabletHQ_MapBlobsSlidingResolutionRangeMin = 180;
		public int TabletHQ_MapBlobsSlidingResolutionRangeMax = 280;
		public int TabletHQ_MapBlobsMLYResolutionRangeMin = 100;
		public int TabletHQ_MapBlobsMLYResolutionRangeMax = 200;

		public int Phone_MapBlobsSlidingResolutionRangeMin = 120;
		public int Phone_MapBlobsSlidingResolutionRangeMax = 220;
		public int Phone_MapBlobsMLYResolutionRangeMin = 80;
		public int Phone_MapBlobsMLYResolutionRangeMax = 150;

		/// <summary>
		/// This getter branches differently from the others. A mini device whose QualityOnTexture
		/// is 0 takes the TabletHQ_ set. A mini device at any other texture quality falls through
		/// to the Phone_ set. Only devices that are neither phone nor mini get NoPhone_. For
		/// example, a tablet at quality 1 gets 120, and the same tablet at quality 0 gets 180.
		/// </summary>
		public int MapBlobsSlidingResolutionRangeMin
		{
			get
			{
				if ( IsMini && Globals.PlatformQuality.QualityOnTexture == 0 ) return TabletHQ_MapBlobsSlidingResolutionRangeMin;
				if ( IsPhone || IsMini ) return Phone_MapBlobsSlidingResolutionRangeMin;
				return NoPhone_MapBlobsSlidingResolutionRangeMin;
			}
		}

		/// <summary>
		/// Uses the same branch order as the Min getter, so a device always gets Min and Max from
		/// one set. For example, a phone gets 120 to 220 and a desktop 180 to 280.
		/// </summary>
		public int MapBlobsSlidingResolutionRangeMax
		{
			get
			{
				if ( IsMini && Globals.PlatformQuality.QualityOnTexture == 0 ) return TabletHQ_MapBlobsSlidingResolutionRangeMax;
				if ( IsPhone || IsMini ) return Phone_MapBlobsSlidingResolutionRangeMax;
				return NoPhone_MapBlobsSlidingResolutionRangeMax;
			}
		}

		/// <summary>
		/// Same pattern for MLY: the defaults give 100 to 200 for TabletHQ_ and NoPhone_, and 80 to
		/// 150 for phones and lower-quality mini devices.
		/// </summary>
		public int MapBlobsMLYResolutionRangeMin
		{
			get
			{
				if ( IsMini && Globals.PlatformQuality.QualityOnTexture == 0 ) return TabletHQ_MapBlobsMLYResolutionRangeMin;
				if ( IsPhone || IsMini ) return Phone_MapBlobsMLYResolutionRangeMin;
				return NoPhone_MapBlobsMLYResolutionRangeMin;
			}
		}

		public int MapBlobsMLYResolutionRangeMax
		{
			get
			{
				if ( IsMini && Globals.PlatformQuality.QualityOnTexture == 0 ) return TabletHQ_MapBlobsMLYResolutionRangeMax;
				if ( IsPhone || IsMini ) return Phone_MapBlobsMLYResolutionRangeMax;
				return NoPhone_MapBlobsMLYResolutionRangeMax;
			}
		}


		//	MLY プレイされてから復元されるまでのリミット時間
		public float  MapPlayChunkTimeLimit = 3f;

		#endregion




		#region コントロール Drag

		// ドラッグ、フリック

		[Header("Control")]
		public int ControlDragFrameNumber = 3;
		/// <summary>
		/// Together with ControlDragFrameNumber, this sets how many recent frames and what weight
		/// are used for drag speed. The UI has its own pair, UIDragFrameNumber and
		/// UIDragFrameRatio.
		/// </summary>
		public float ControlDragFrameRatio = 0.6f;
		public float ControlDragMovementTimeMin = 0.001f;

		// 低速域の入出力
		public float ControlSlidingDragLowSpeed = 0.15f;
		/// <summary>
		/// Sliding input is described by two speed-to-ratio points, 0.15 to 0.1 at the low end and
		/// 1.0 to 0.9 at the high end. ControlSlidingDragMovementMax caps movement at 0.3.
		/// </summary>
		public float ControlSlidingDragLowRatio = 0.1f;
		public float ControlSlidingDragHighSpeed = 1.0f;
		public float ControlSlidingDragHighRatio = 0.9f;
		public float ControlSlidingDragMovementMax = 0.3f;

		// 低速域の入出力
		public float ControlMLYDragLowSpeed = 0.5f;
		/// <summary>
		/// MLY uses its own points, 0.5 to 0.25 and 20 to 2, with a movement cap of 3. These are an
		/// order of magnitude apart from the sliding values, so they are not interchangeable.
		/// </summary>
		public float ControlMLYDragLowRatio = 0.25f;
		public float ControlMLYDragHighSpeed = 20f;
		public float ControlMLYDragHighRatio = 2f;
		public float ControlMLYDragMovementMax = 3f;

		// 移動が止まった後の慣性
		public float ControlDragCoolDownTime   = 0.35f;
		/// <summary>
		/// The cool-down limit is 0.2 here, the same as UIDragCoolDownLimit, and both cool-down
		/// times are 0.35. The control set adds separate speed and high-speed entries that the UI
		/// set lacks.
		/// </summary>
		public float ControlDragCoolDownLimit = 0.2f;
		public float ControlDragCoolDownSpeed = 3f;
		public float ControlDragCoolDownHighSpeedTime = 0.35f;
		public float ControlDragCoolDownHighSpeed = 10f;

		// コントロールの色
		public Color  ControlCursorColorOnColorSetBlack = Color.white;
		public Color  ControlCursorColorOnColorSetWhite = Color.black;
		public Color  ControlCursorColorOnColorSetLightColor = Color.white;
		public Color  ControlCursorColorOnColorSetDarkColor = Color.black;
		public Color  ControlSelectionColorOnColorSetBlack = Color.white;
		public Color  ControlSelectionColorOnColorSetWhite = Color.black;
		public Color  ControlSelectionColorOnColorSetLightColor = Color.white;
		public Color  ControlSelectionColorOnColorSetDarkColor = Color.black;
		public Color  ControlReadyColorOnColorSetBlack = Color.green;
		public Color  ControlReadyColorOnColorSetWhite = Color.green;
		public Color  ControlReadyColorOnColorSetLightColor = Color.green;
		public Color  ControlReadyColorOnColorSetDarkColor = Color.green;

		public Color  ControlTextColorOnColorSetBlack = Color.white;
		public Color  ControlTextColorOnColorSetWhite = Color.white;
		public Color  ControlTextColorOnColorSetLightColor = Color.white;
		public Color  ControlTextColorOnColorSetDarkColor = Color.white;
		public Color  ControlTextBGColorOnColorSetBlack = Color.white;
		public Color  ControlTextBGColorOnColorSetWhite = Color.white;
		public Color  ControlTextBGColorOnColorSetLightColor = Color.white;
		public Color  ControlTextBGColorOnColorSetDarkColor = Color.white;

		/// <summary>
		/// Shadow strength lives in the alpha: the White set is fully transparent (alpha 0),
		/// LightColor is strongest at 0.45, and Black and DarkColor use 0.2. The Completed set
		/// repeats the same values.
		/// </summary>
		public Color  ControlShadowColorOnColorSetBlack = new Color( 0, 0, 0, 0.2f );
		public Color  ControlShadowColorOnColorSetWhite = new Color( 0, 0, 0, 0 );
		public Color  ControlShadowColorOnColorSetLightColor = new Color( 0, 0, 0, 0.45f );
		public Color  ControlShadowColorOnColorSetDarkColor = new Color( 0, 0, 0, 0.2f );

		public Color  ControlCompletedShadowColorOnColorSetBlack = new Color( 0, 0, 0, 0.2f );
		public Color  ControlCompletedShadowColorOnColorSetWhite = new Color( 0, 0, 0, 0 );
		public Color  ControlCompletedShadowColorOnColorSetLightColor = new Color( 0, 0, 0, 0.45f );
		public Color  ControlCompletedShadowColorOnColorSetDarkColor = new Color( 0, 0, 0, 0.2f );

		/// <summary>
		/// The alpha steps rise from Minimum 0.15 through Little 0.25, Medium 0.5, Intense 0.65 and
		/// Strong 0.8 to Full 1.
		/// </summary>
		public float  ControlShadowAlphaMinimum = 0.15f;    // LCD 表示でシャドウがちゃんと見えるため
		public float  ControlShadowAlphaLittle = 0.25f;
		public float  ControlShadowAlphaMedium = 0.5f;
		public float  ControlShadowAlphaIntense = 0.65f;
		public float  ControlShadowAlphaStrong = 0.8f;
		public float  ControlShadowAlphaFull = 1f;

		// インスペクタ変数
		public float  ControlSlidingButtonWaitBeforeAppearOnHelp = 1;
		/// <summary>
		/// Three values are kept for when the sliding button appears: 1 on help, 3 normally, and 3
		/// after a touch. The help variant is the shortest.
		/// </summary>
		public float  ControlSlidingButtonWaitBeforeAppear = 3;
		public float  ControlSlidingButtonWaitAfterTouch = 3;
		public float  ControlSlidingButtonAppearTime = 3;
		public float  ControlSlidingButtonDisappearNormalTime = 2.5f;
		public float  ControlSlidingButtonDisappearFastTime = 0.5f;
		public float  ControlSlidingButtonWaitBeforeFlash = 5;
		public float  ControlSlidingButtonFlashTime = 3;
		public float  ControlSlidingClearRatioByMovement = 1;
		public float  ControlSlidingDragRatioByMovement = 0.04f;
		public float  ControlSlidingHintWaitRatioBeforeShowFirst = 1;
		public float  ControlSlidingHintWaitRatioBeforeShowAfterUsed = 1;
		public float  ControlSlidingHintFitRatio = 0.025f;
		public float  ControlSlidingHintFitPPRatio = 0.1f;
		public float  ControlSlidingHintFitPPMin = 0.01f;
		public float  ControlSlidingHintFittingLimitToBack = 0.5f;


		// インスペクタ変数
		public float  ControlMLYButtonWaitBeforeAppearOnHelp = 0.5f;
		/// <summary>
		/// The MLY appear waits are both 0.5, much shorter than the sliding button's 1 and 3.
		/// </summary>
		public float  ControlMLYButtonWaitBeforeAppear = 0.5f;
		public float  ControlMLYButtonAppearTime = 1.5f;
		public float  ControlMLYButtonAppearLayerOffsetTime = 0.5f;
		public float  ControlMLYButtonDisappearNormalTime = 2.5f;
		public float  ControlMLYButtonDisappearFastTime = 0.5f;
		public float  ControlMLYButtonFlashTime = 0.4f;		// フラッシュは +out
		public float  ControlMLYButtonNormalScale = 0.7f;
		public float  ControlMLYButtonNormalLerpTime = 0.5f;
		public float  ControlMLYButtonOverScale = 0.75f;
		public float  ControlMLYButtonOverLerpTime = 0.5f;
		public float  ControlMLYButtonSelectionRadius = 1f;
		public float  ControlMLYButtonSelectionTime = 0.75f;
		public float  ControlMLYButtonSelectionLerpTime = 0.5f;
		public float  ControlMLYButtonSelectionScale = 1f;
		public float  ControlMLYButtonSelectionSideDistanceRatio = 1.4f;
		public float  ControlMLYButtonSelectionNumberScaleRatio = 2f;
		public float  ControlMLYButtonSelectionFlashScale = 1.25f;
		public float  ControlMLYButtonSelectionFlashColorScale = 0.5f;
		public Color  ControlMLYButtonSelectionFlashColor = Color.white;
		public Color  ControlMLYButtonClosedFlashColor = Color.green;
		public float  ControlMLYButtonClosedSideDistanceRatio = 0.45f;			// 中心から、操作ボタンモデルの長さと半径の和で割った距離

		public float  ControlMLYClearRatioByMovement = 1;
		/// <summary>
		/// This value is negative, unlike the sliding counterpart ControlSlidingDragRatioByMovement
		/// at 0.04, so the sign is part of the setting.
		/// </summary>
		public float  ControlMLYDragRatioByMovement = -0.02f;
		public float  ControlMLYTutorialWaitBeforeShow = 1f;
		public float  ControlMLYTutorialWaitBetweenPhases = 1f;

		public float  ControlMLYHintWaitRatioBeforeShowFirst = 1f;
		public float  ControlMLYHintWaitRatioBeforeShowAfterUsed = 1;
		public float  ControlMLYHintFitRatio = 0.2f;
		public float  ControlMLYHintFittingLimitToBack = 0.5f;
	

		public float  ControlSpinTutorialWaitFirstOnHelp = 1f;
		public float  ControlSpinTutorialWaitControlledOnHelp = 3f;
		public float  ControlSpinTutorialWaitPresentedOnHelp = 15f;

		/// <summary>
		/// The spin tutorial has separate wait sets for help, tutorial and normal play. The normal
		/// first wait is 60, against 10 on tutorial and 1 on help.
		/// </summary>
		public float  ControlSpinTutorialWaitFirstOnTutorial = 10f;
		public float  ControlSpinTutorialWaitFirst = 60f;
		public float  ControlSpinTutorialWaitControlled = 10f;
		public float  ControlSpinTutorialWaitPresented = 60f;
		public float  ControlTutorialShowTime = 15f;
		public float  ControlTutorialShowFastTime = 7.5f;
		public float  ControlTutorialShowTimeMinOnHelp = 3f;


		public float  ControlHintTimeLimit = 5f;
		public float  ControlHintSpeedLimit = 5f;

		public float  ControlHintTutorialWaitFirst = 5f;
		public float  ControlHintTutorialWaitLaterTillUseOnHelp = 35f;
		public float  ControlHintTutorialWaitLaterTillUse = 80f;
		public float  ControlHintTutorialShowTime = 10;
		public float  ControlHintTimeRatioToBack = 0.25f;
		public float  ControlHintFitRatioToFitDistance = 1.25f;
		public float  ControlHintFitRatioToFitDistanceMin = 0.0001f;

		public float  ControlArrowKeysTutorialWaitFirst = 15f;
		public float  ControlArrowKeysTutorialShowTime = 12f;

		// なぞり負担軽減
		public int ControlTapFreeFirstAfterCompletedLevels = 2;
		public float ControlTapFreeTutorialSelectWait = 5f;
		public float ControlTapFreeTutorialCancelWait = 15f;
		public float ControlTapFreeTutorialOnOffWait = 7f;
		public float ControlTapFreeTutorialOnOffWaitMin = 5;
		public float ControlTapFreeTutorialPhonePulseTime = 3f;
		public float ControlTapFreeTutorialPhoneTransparencyMin = 0.25f;
		public float ControlTapFreeTutorialPhoneTransparencyByLeaningSpeed = 2;

		public float ControlHidesButtonByColorsTransparency = 0.05f;

		public float	TutorialHandAppearingTime = 0.5f;
		public float	TutorialHandDisappearingTime = 1.0f;
		public float	TutorialWaitBeforeShow = 5.0f;
		public float	TutorialHandAnimationLoopTime = 3f;
		public float	TutorialHandAnimationOffTime = 1.0f;
		public Vector3	TutorialHandOffsetOnNextLevel = Vector3.zero;

		#endregion




		#region パズル開始のパラメータ

		public float BeginLoadingWaitTime = 2f;

		#endregion




		#region パズル完成のパラメータ

		public float CompleteWaitBeforeNextButton = 2f;
		public float CompleteWaitMinimumBeforeNextButton = 3f;
		public float CompleteWaitAfterFadedOut = 1f;
		public float CompleteNextLevelPulseTime = 5f;
		public float CompleteSharePulseTime = 5f;

		public float CompleteEffectWhiteLimit = 2.75f;
		public float CompleteFullscreenTime = 6f;

		#endregion




		#region インスペクタ変数（Masks）

		/// <summary>
		/// Zero offset and unit size are the identity values for the mask placement.
		/// </summary>
		public Vector2 MaskOffset = Vector2.zero;
		public Vector2 MaskSize = Vector2.one;

		#endregion
	


		#region ロビー

		[Header("Lobby")]

		public float  LobbyUIDragMin = 0.1f;
		public float  LobbyUIDragMinIfZoomedIn = 0.5f;
		public float  LobbyUIDragStopStep = 0.01f;
		public float  LobbyUIPagingTime = 0.4f;
		public float  LobbyUIPagingNextStepDistance = 3f;
		public float  LobbyUIPagingStandByDistance = 0.1f;
		public float  LobbyUIPagingStopDistance = 0.02f;
		public float  LobbyUIPagingAcceleration = 300f;
		public float  LobbyUIPagingSpeedLimit = 250f;
		public float  LobbyUIZoomingTime = 1;
		public float  LobbyUIZoomedAppearanceTime = 1;
		public float  LobbyUIZoomedAppearanceHidingTime = 0.5f;
		public float  LobbyUIZoomingOutTime = 1;
		public float  LobbyUIZoomingOutPagingRatio = 0.8f;
		public float  LobbyUIUnlockingTime = 1;
		public float  LobbyUIUnlockingScale = 4;
		
		// アイテム
		public float  LobbyPackageNameNormalScale = 0.6f;
		public float  LobbyPackageNameOverScale = 0.85f;
		public float  LobbyPackageIconNormalScale = 0.6f;
		public float  LobbyPackageIconOverScale = 0.85f;
		public float  LobbyPackageSelectionToZoomInAtDistance = 0.15f;
		public float  LobbyPackageZoomedNameNormalScale = 0.4f;
		public float  LobbyLevelSelectionDistanceByPackageDistance = 0.35f;
		public float  LobbyLevelIconNormalScale = 1;
		public float  LobbyLevelIconOverScale = 1.15f;
		public float  LobbyLevelIconOverTransparency = 0.25f;
		public float  LobbyLevelCompletedIconOverTransparency = 1f;
		public float  LobbyLevelLockedTransparencyStep = 2.5f;

		/// <summary>
		/// Both are computed from Globals.IsMobile on each read and are not serialized, so neither
		/// can be set in the inspector.
		/// </summary>
		public bool   LobbyPackageSelectionIsZoomingIn { get { return Globals.IsMobile; } }			// モバイルのときだけ True
		public bool  LobbyLevelSelectionIsZoomedPackageOnly { get { return Globals.IsMobile; } }	// モバイルのときだけ　True

		#endregion




		#region Shop インスペクタ変数

		// お買い物

		[Header("Shop")]

		public int	ShopNormalLockedPackagesMinimumRatio = 75;
		/// <summary>
		/// The sale threshold of 65 sits below the normal 75. Both are ints, so they are
		/// whole-number ratios rather than fractions.
		/// </summary>
		public int	ShopSaleLockedPackagesMinimumRatio = 65;
		public int	ShopLinesMax = 3;

		/// <summary>
		/// Both token strings are wrapped in dollar signs. Shop line texts must contain them
		/// exactly for a text replacement to find them.
		/// </summary>
		public string	ShopLineReplaceForLockedPackageCounter = "$PackageNumber$";
		public string	ShopLineReplaceForSavePercentage = "$SavePercentage$";
		
		public int	ShopOneCollectionBasePrice = 1;

		public float	ShopPurchasingWaitingTime = 20f;
		public float	ShopPurchasingWaitingTimeForInternet = 4f;
		/// <summary>
		/// The init waits are kept per attempt: 12 for the first, then 4 for the second and 8 for
		/// the third.
		/// </summary>
		public float	ShopPurchasingWaitingTimeForInit = 12f;
		public float	ShopPurchasingWaitingTimeForInit2ndAttempt = 4f;
		public float	ShopPurchasingWaitingTimeForInit3rdAttempt = 8f;
		public float	ShopRestorePurchasesAdditionalWaitingTime = 3;
		public float	ShopPurchasingThankYouTime = 5f;
		public float	ShopScrollOffsetChangeTime = 1f;
		
		#endregion




		#region Trophies インスペクタ変数

		public float	TrophiesButtonPulseTime = 5f;

		#endregion




		#region UI インスペクタ変数

		// カラー
		public Color  UIBackgroundColorInEcoMode = Color.black;
		/// <summary>
		/// Eco mode gets its own background color, black, while the normal background defaults to
		/// white.
		/// </summary>
		public Color  UIBackgroundColor = Color.white;
		public Color  UINormalColor = Color.white;
		public Color  UISelectionColor = Color.white;
		public Color  UIReadyColor = Color.green;
		public Color  UITextColor = Color.white;
		public Color  UITextBGColor = Color.white;
		public Color  UIShadowColor = Color.black;
		public Color  UIHighlightColor = Color.red;
		public Color  UIGreenColor = Color.green;
		public Color  UIRedColor = Color.red;
		public Color  UIBlueColor = Color.blue;

		public Color  UIBackgroundCompleteColor = Color.black;

		// ドラッグ、フリック
		public int UIDragFrameNumber = 3;
		public float UIDragFrameRatio = 0.6f;

		// 低速域の入出力
		public float UIDragLowSpeed = 0.2f;
		public float UIDragLowRatio = 0.75f;
		public float UIDragHighSpeed = 7.5f;
		public float UIDragHighRatio = 3f;
		public float UIDragMovementMax = 8f;
		public float UIDragMovementTimeMin = 0.001f;

		// 移動が止まった後の惰性
		public float UIDragCoolDownTime = 0.35f;
		public float UIDragCoolDownLimit = 0.2f;

		// ボタン
		public float  UIButtonOffScale = 0.5f;
		public float  UIButtonAppearingTime = 0.5f;			// TransMan が enable されるとき、Appear + In の合計がここで指定した時間になるように再生する
		public float  UIButtonDisappearingTime = 0.5f;
		public float  UIButtonAppearingFastTime = 0.25f;
		public float  UIButtonNormalScale = 0.75f;
		public float  UIButtonNormalTime = 0.75f;
		public float  UIButtonNormalScaleIfNonInteractive = 1f;
		public float  UIButtonOverScale = 1f;
		public float  UIButtonOverTime = 0.35f;
		public float  UIButtonPressedScale = 1f;
		public float  UIButtonPressedUpTime = 0.35f;
		public float  UIButtonPressedDownTime = 0.5f;
		public float  UIButtonPulseScale = 1f;
		public float  UIButtonPulseTime = 0.5f;
		/// <summary>
		/// The only int in the button timing group; it counts pulses rather than measuring time.
		/// </summary>
		public int UIButtonPulseLimit = 8;

		// 拡大表示
		public float  UIButtonEnlargedScale = 1.5f;
		/// <summary>
		/// A very small value (0.001) beside the 1.5 enlarged scale.
		/// </summary>
		public float  UIButtonEnlargedScaleNear = 0.001f;

		// テキスト
		public float UITextAppearingTime = 2;			// TransMan が enable されるとき、Appear + In の合計がここで指定した時間になるように再生する
		public float UITextDisappearingTime = 2;

		public float UIGameButtonAppearingTime = 0.5f;
		public float UIGameButtonDisappearingTime = 0.5f;
		public float UIGameTextAppearingTime = 2f;
		public float UIGameTextDisappearingTime = 2f;
	
		#endregion
	

		#region 言語、クレジットの文字列

		// 言語テキスト
		[Header("Texts, languages")]

		public string	TextLoading = "Loading...";

		// チュートリアル
		public string	TextSlidingTutorial = "Spin the magic cloud to reveal the picture";
		public string	TextMLYTutorialOneSelected = "Spin the magic cloud to reveal the picture";		// 操作ボタンを１個にしたタイプ（スピンもマルチも）
		public string	TextMLYTutorialOneReady = "Great!";												// 操作ボタンを１個にしたタイプ（スピンもマルチも）
		public string	TextMLYTutorialFirstLayer = "Select the layer you want to spin";
		public string	TextMLYTutorialFirstSelected = "Spin the magic cloud to reveal the picture";
		public string	TextMLYTutorialFirstReady = "The first layer is in place";
		public string	TextMLYTutorialNextLayer = "Select the next layer to spin";
		public string	TextHintTutorial = "Use Hint if you stuck";
		public string	TextTapFreeSelectText = "Try out the tap-free mode!";
		public string	TextTapFreeSelectNoText = "Not now";
		public string	TextTapFreeSelectYesText = "OK";
		public string	TextTapFreeOnText = "You can turn the tap-free mode on anytime.";
		public string	TextTapFreeOffText = "You can turn the tap-free mode off anytime.";
		public string	TextShareTutorial = "Share this picture with your friends.";
		
		// Desktop
		public string	TextArrowKeysTutorial = "You can use the arrow keys on your keyboard to move the dot cloud.";

		
		// 完成テキスト
		public string[]	TextLevelCompleted = new string[]{};

		public string	TextMyCollections = "My collections";

		public string	TextPlayButton = "Play";
		public string	TextZoomButton = "Play";

		public string	TextShopWaitingTitle = "Please wait...";
		public string	TextShopThankYouTitle = "Thank you";
		public string	TextShopThankYouDesc = "for supporting us!";
		/// <summary>
		/// Several title and description pairs default to the same text. Each is still its own
		/// serialized field, so the inspector can give each failure case its own wording.
		/// </summary>
		public string	TextShopNoInternetTitle = "No internet connection!";
		public string	TextShopNoInternetDesc = "No internet connection!";
		public string	TextShopPurchaseFailedTitle = "No internet connection!";
		public string	TextShopPurchaseFailedDesc = "No internet connection!";
		public string	TextShopPurchaseNotAvailableTitle = "No internet connection!";
		public string	TextShopPurchaseNotAvailableDesc = "No internet connection!";
		
		public string	TextSettings = "Settings";
		
		public string	TextTrophies = "My trophies";
		public string	TextTrophyLevelCompletePackageToUnlock = "Please complete an other collection  to unlock trophy levels.";
	
		public string	TextTrophiesFinishTop = "Congratulations!";
		public string	TextTrophiesFinishOK = "Lets chill out";
	
	
		// パッケージ完成のダイアログ
		public string[]	TextPackageCompleted = new string[]{};                               // 他のグループが残ってるとき


		public string	TextPackageCompletedByGiftLevelsText = "You won 5 new levels for free.";
		public string	TextPackageCompletedByGiftLevelsButton = "Play";

		public string	TextPackageCompletedByTrophyRoomText = "You got a new trophy.";
		public string	TextPackageCompletedByTrophyRoomButton = "Trophies";

		public string	TextPackageCompletedByTutorialText = "You got a new trophy.";
		public string	TextPackageCompletedByTutorialButton = "OK";


		// 共有時のタイトル
		public string	TextSharingSubject = "Nice picture from DOTSEE game";
		public string	TextSharingText = "I just completed a level and restored this nice image in DOTSEE game. You can download this game for FREE from Apple AppStore and from Google Play.";


		// 評価
		public string	TextRatingAskTitle = "Enjoying Dotsee?";
		public string	TextRatingAskTextApple = "Would you mind rating us in the App Store?";
		public string	TextRatingAskTextGoogle = "Would you mind rating us in the Google Play?";
		public string	TextRatingAskButton = "OK";
		public string	TextRatingDialogTitle = "Rate Dotsee";
		public string	TextRatingDialogMessage = "How would you rate Dotsee?";
		public string	TextRatingDialogLowRatingMessage = "That's bad. Would you like to give us some feedback instead?";
		public string	TextRatingDialogHighRatingMessage = "Awesome! Let's do it!";
		public string	TextRatingDialogPostponeButton = "Not Now";
		public string	TextRatingDialogRefuseButton = "Don't Ask Again";
		public string	TextRatingDialogRateButton = "Rate Now!";
		public string	TextRatingDialogCancelButton = "Cancel";
		public string	TextRatingDialogFeedbackButton = "Send Feedback";
		#endregion


		#region My Photos、ボタンの文字列

		public string	TextMyPhotosInsertButton = "Insert a photo";
		public string	TextMyPhotosInsertText = "Create your own collection";
		public string	TextMyPhotosChangeButton = "Change photo";
		public string	TextMyPhotosChangeText = "You can swap your photo to a new one.";
		public string	TextMyPhotosChangeFull = "Your album is full, you can swap a photo to a new one.";
		public string	TextMyPhotosSelectImage = "Select your image.";


		// ボタンテキスト
		public string	TextButtonBackToLobby = "Menu";
		public string	TextButtonTrophyRoom = "Trophies";
		public string	TextButtonSettings = "Settings";
		public string	TextButtonHint = "Hint";
		public string	TextButtonShare = "Share";
		public string	TextButtonExit = "Exit";


		#endregion


		#region アンロック

		/// <summary>
		/// All five cheat codes are compile-time concatenations of this prefix and a suffix.
		/// Changing the prefix changes every code together, and anything comparing input against
		/// them sees the combined constant.
		/// </summary>
		public const string CheatCode_Prefix = "23x";

		public const string CheatCode_AllCompleted = CheatCode_Prefix + "end";
		public const string CheatCode_BuyAll = CheatCode_Prefix + "full";
		public const string CheatCode_Reset = CheatCode_Prefix + "reset";
		public const string CheatCode_Replay = CheatCode_Prefix + "replay";
		public const string CheatCode_BuyOne = CheatCode_Prefix + "one";

		#endregion


		#region Benefit

		[Header("Benefit")]
		public float BenefitStart = 0.01f;

		/// <summary>
		/// BenefitStart (0.01) lies inside the 0.005 to 0.995 range set by BenefitMin and
		/// BenefitMax.
		/// </summary>
		public float BenefitMin = 0.005f;
		public float BenefitMax = 0.995f;

		/// <summary>
		/// The step-up and step-down maximums are both 0.05, but their reference ratios differ: 2
		/// for up and 1 for down.
		/// </summary>
		public float BenefitStepUpMax = 0.05f;
		public float BenefitStepUpReferenceRatio = 2f;

		public float BenefitStepDownMax = 0.05f;
		public float BenefitStepDownReferenceRatio = 1f;

		/// <summary>
		/// Defaults to a single entry of 1, so any weighting by play-time ratios starts with just
		/// one element.
		/// </summary>
		public float[] BenefitPlayTimeRatios = new float[]{ 1f };
		public int BenefitPlayNumberMin = 2;

		public float BenefitSlidingReferencePlayTime = 25f;
		public float BenefitSlidingReferencePlayTimeByScreens = 0.5f;

		public float BenefitMLYReferencePlayTime = 40f;
		public float BenefitMLYReferencePlayTimeByLayers = 5f;

		/// <summary>
		/// The DepthColoring_ fields are read only through the getters further down and only while
		/// IsDepthColoring is true. The defaults match the Normal_ set entry for entry.
		/// </summary>
		public float DepthColoring_BenefitSlidingScreensCenter = 5.9f;
		public float DepthColoring_BenefitSlidingScreensMin = 1.25f;
		public float DepthColoring_BenefitSlidingScreensMax = 13.37f;
		public float DepthColoring_BenefitSlidingScreensRange = 0.4f;

		public float DepthColoring_BenefitSlidingShuffleCenter = 0.283f;
		public float DepthColoring_BenefitSlidingShuffleMin = 0.517f;
		public float DepthColoring_BenefitSlidingShuffleMax = 0.132f;
		public float DepthColoring_BenefitSlidingShuffleRange = 0.075f;

		public float DepthColoring_BenefitDepthColorRandomizerCenter = 0.3f;
		public float DepthColoring_BenefitDepthColorRandomizerMin = 0.5f;
		public float DepthColoring_BenefitDepthColorRandomizerMax = 0.2f;
		public float DepthColoring_BenefitDepthColorRandomizerRange = 0.05f;
		/// <summary>
		/// Has no Normal_ counterpart; BenefitDepthColorRandomizerForTwoScreens returns it or zero.
		/// </summary>
		public float DepthColoring_BenefitDepthColorRandomizerForTwoScreens = 0.75f;

		public float Normal_BenefitSlidingScreensCenter = 5.9f;
		public float Normal_BenefitSlidingScreensMin = 1.25f;
		public float Normal_BenefitSlidingScreensMax = 13.37f;
		public float Normal_BenefitSlidingScreensRange = 0.4f;

		public float Normal_BenefitSlidingShuffleCenter = 0.283f;
		public float Normal_BenefitSlidingShuffleMin = 0.517f;
		public float Normal_BenefitSlidingShuffleMax = 0.132f;
		public float Normal_BenefitSlidingShuffleRange = 0.075f;

		public float BenefitSlidingMixSliceAngleRangeMin = 10f;
		public float BenefitSlidingMixSliceAngleRangeMax = 35f;
		public float BenefitSlidingMixRangeMin = 0.17f;
		public float BenefitSlidingMixRangeMax = 0.53f;
		
		public float BenefitSlidingMixRange = 0.19f;
		public float BenefitRotatingMixRangeMin = 0.09f;
		public float BenefitRotatingMixRangeMax = 0.26f;
		public float BenefitRotatingMixRange = 0.17f;
		
		public float BenefitHintUsingPlayTimeAdditionRatio = 0.25f;

		public float BenefitSlidingMeasuringSpeedMin = 0.25f;
		public float BenefitSlidingMeasuringSpeedMax = 0.75f;
		public float BenefitSlidingMeasuringSpeedReferenceTimeMin = 1f;
		public float BenefitSlidingMeasuringSpeedReferenceTimeMax = 3f;

		/// <summary>
		/// For example, with IsDepthColoring true this returns
		/// DepthColoring_BenefitSlidingScreensCenter (5.9 by default), and with it false it returns
		/// Normal_BenefitSlidingScreensCenter.
		/// </summary>
		public float BenefitSlidingScreensCenter { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingScreensCenter : this.Normal_BenefitSlidingScreensCenter; } }
		public float BenefitSlidingScreensMin { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingScreensMin : this.Normal_BenefitSlidingScreensMin; } }
		public float BenefitSlidingScreensMax { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingScreensMax : this.Normal_BenefitSlidingScreensMax; } }
		public float BenefitSlidingScreensRange { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingScreensRange : this.Normal_BenefitSlidingScreensRange; } }

		public float BenefitSlidingShuffleCenter { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingShuffleCenter : this.Normal_BenefitSlidingShuffleCenter; } }
		public float BenefitSlidingShuffleMin { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingShuffleMin : this.Normal_BenefitSlidingShuffleMin; } }
		public float BenefitSlidingShuffleMax { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingShuffleMax : this.Normal_BenefitSlidingShuffleMax; } }
		public float BenefitSlidingShuffleRange { get { return this.IsDepthColoring ? this.DepthColoring_BenefitSlidingShuffleRange : this.Normal_BenefitSlidingShuffleRange; } }

		/// <summary>
		/// There are no Normal_ randomizer fields, so when IsDepthColoring is false all five
		/// randomizer getters return 0 regardless of the inspector.
		/// </summary>
		public float BenefitDepthColorRandomizerCenter { get { return this.IsDepthColoring ? this.DepthColoring_BenefitDepthColorRandomizerCenter : 0f; } }
		public float BenefitDepthColorRandomizerMin { get { return this.IsDepthColoring ? this.DepthColoring_BenefitDepthColorRandomizerMin : 0f; } }
		public float BenefitDepthColorRandomizerMax { get { return this.IsDepthColoring ? this.DepthColoring_BenefitDepthColorRandomizerMax : 0f; } }
		public float BenefitDepthColorRandomizerRange { get { return this.IsDepthColoring ? this.DepthColoring_BenefitDepthColorRandomizerRange : 0f; } }
		public float BenefitDepthColorRandomizerForTwoScreens { get { return this.IsDepthColoring ? this.DepthColoring_BenefitDepthColorRandomizerForTwoScreens : 0f; } }


		#endregion


		#region Helps

		/// <summary>
		/// Each member's numeric value is a bit index into the saved tooltip masks: values below 30
		/// address TooltipsMask bits, and values of 30 or more address TooltipsMask2 at value minus
		/// 30. The listed members occupy 0 to 9, so appending new ones keeps saved bits attached to
		/// the same tooltips, while reordering would reassign them.
		/// </summary>
		public enum HelpMasks {
			ControlSlidingTutorial,
			ControlOneLayerYLockedTutorial,
			ControlMultiLayerYLockedTutorial,
			ControlHintTutorialFirst,
			ControlHintTutorialTillUse,
			ControlNextLevel,
			ControlTapFreeTutorial,
			ControlShareTutorial,
			ControlArrowKeysTutorialShow,
			ControlArrowKeysTutorialUsed,


			NotDefined = 100,
		}

		/// <summary>
		/// Returns true while the tooltip's bit is still clear, meaning it has not been recorded as
		/// shown. For example, ControlHintTutorialFirst is 3, so this tests TooltipsMask &amp; (1
		/// &lt;&lt; 3) = 0x08, and a zero result gives true.
		/// </summary>
		public bool IsHelp( HelpMasks helpMask )
		{
			int i = (int)helpMask;
			if ( i < 30 ) return ( BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask & 0x01 << i ) == 0;
			// Rebases the value to a bit index within TooltipsMask2.
			i -= 30;
			return ( BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask2 & 0x01 << i ) == 0;
		}
		// いままでに表示されたことがないならば true。
		public bool SetHelp( HelpMasks helpMask )
		{
			// Reuses IsHelp, so a tooltip already marked returns false without writing anything. A
			// caller can show a tooltip only when this returns true to get one showing per user.
			bool IsNew = IsHelp( helpMask );
			if ( IsNew == false ) {return false;}
			int i = (int)helpMask;
			if ( i < 30 )
			{
				// The OR sets only this tooltip's bit and leaves every other recorded tooltip
				// intact.
				BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask |= 0x01 << i;
			} else {
				i -= 30;
				BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask2 |= 0x01 << i;
			}
			// Reached only when a bit actually changed, so repeated calls for the same tooltip
			// never mark the prefs dirty.
			BsPersistenceGlobals.CurrentPrefs.SetDirty();
			return true;
		}
		/// <summary>
		/// Zeroes both masks, after which IsHelp returns true for every tooltip again.
		/// </summary>
		public void ClearAllHelps()
		{
			// The early return skips the dirty mark when no tooltip has been recorded, so there is
			// nothing new to save.
			if ( BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask == 0 && BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask2 == 0 ) return;
			BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask = 0;
			BsPersistenceGlobals.CurrentUserPrefs.TooltipsMask2 = 0;
			BsPersistenceGlobals.CurrentPrefs.SetDirty();
		}

		#endregion




		#region Performance

		[Header("Performance")]

		public float[] PerformanceIdleTimes = new float[]{ 0.4f, 2f, 10f };
		/// <summary>
		/// The defaults pair three idle times (0.4, 2, 10) with three frame rates (30, 20, 12), in
		/// rising-time, falling-rate order. The normal rate of 60 sits above all of them.
		/// </summary>
		public int[] PerformanceIdleFramerates = new int[]{ 30, 20, 12 };
		public float PerformanceIdleMovementMax = 0.001f;
		public int PerformanceNormalFramerate = 60;

		/// <summary>
		/// The eco set follows the same three-entry shape with shorter times (0.4, 1.2, 5) and
		/// lower rates (30, 15, 10), and its normal rate is 30 instead of 60.
		/// </summary>
		public float[] PerformanceECOIdleTimes = new float[]{ 0.4f, 1.2f, 5f };
		public int[] PerformanceECOIdleFramerates = new int[]{ 30, 15, 10 };
		public int PerformanceECONormalFramerate = 30;

		#endregion




		#region Share

		[Header("Share, rating")]
		public int ShareTutorialAfterCompletedLevels = 3;
		/// <summary>
		/// The source height of 1200 is three times the optimal 400.
		/// </summary>
		public int ShareOptimalHeight = 400;
		public int ShareSourceHeight = 1200;
		/// <summary>
		/// The logo offsets are signed: two logos use -5, -5 and the game logo uses 5, 5.
		/// </summary>
		public int ShareCalreRenLogoX = -5;
		public int ShareCalreRenLogoY = -5;
		public int ShareGameLogoX = 5;
		public int ShareGameLogoY = 5;
		public int ShareNorronoGamesLogoX = -5;
		public int ShareNorronoGamesLogoY = -5;


		#endregion


		/// <summary>
		/// Adds no work beyond the base call. Any load-time setup for these settings would go after
		/// base.OnComponentIsLoaded().
		/// </summary>
		protected override void OnComponentIsLoaded()
		{
			base.OnComponentIsLoaded();
		}
	}
}
