using System.Collections.Generic;
using UnityEngine;
using Common = Union.Common;
using Union.Visuals;
using Union.Common;

namespace Bs
{
	public class BsMap : LoadableComponent, BsPerformanceListener
	{
		public static bool IsPOTPixels = true;
		public enum BlobShapes
		{
			Circle = 0,
			Triangle,
			Diamond,
		}

		public AnySprite Colors;
		public AnySprite Height;
		public AnySprite Layer;
		public AnySprite ClearLayer;
		/// <summary>
		/// Grid-position jitter, in blob cells, that BuildChunkInMap adds to each blob's column and
		/// row through Random.RangeAround before sampling colors; 0 keeps blobs on the exact hex
		/// grid.
		/// </summary>
		public float MapPosRandom;
		public BlobShapes BlobShape;
		/// <summary>
		/// Extra jitter applied after a blob is accepted, scaled by blobsViewDistance on each axis
		/// (x, y and z), so it moves the mesh vertex without changing which pixel was sampled.
		/// </summary>
		public float BlobPosRandom;
		/// <summary>
		/// Column count of the blob grid. With IsRelativeInBlobs it is a ratio that interpolates
		/// between the mode's resolution range minimum and maximum; otherwise it is an absolute
		/// count used only when it is at least 2. Below that threshold, the count is derived from
		/// the other axis and the view aspect.
		/// </summary>
		public float BlobsWidthDivider;
		public BsBlobMesh MeshSource;
		/// <summary>
		/// When the Height sprite gives no valid pixels, PrepareMapBuilding builds a height map
		/// from the color pixels instead, via CreateHeightMapByPixels.
		/// </summary>
		public bool IsZSmoothOnPixels;
		/// <summary>
		/// Selects the mode used throughout: true moves layers as 2D slidings with depth parallax,
		/// false rotates layer meshes by Euler angles taken from their sliding. SetMixed and
		/// RefreshMixed throw when this is false and IsYLocked is also false.
		/// </summary>
		public bool IsZSliding;
		/// <summary>
		/// In rotation mode, restricts layers to turning about the vertical axis: sliding.y is
		/// forced to 0 and only sliding.x maps to an angle.
		/// </summary>
		public bool IsYLocked;


		public enum UIColorSets
		{
			Auto = 0,
			Custom,
			White,
			Black,
			LightColor,
			DarkColor,
		}

		public enum UIShadowAlphas
		{
			Auto = 0,
			Minimum,
			Little,
			Medium,
			Intense,
			Strong,
			Full,
		}

		/// <summary>
		/// Auto lets GetColorSet classify the base color by brightness and saturation; Custom makes
		/// the getters return this map's own CursorMaterial, CursorColor and related fields; the
		/// other values pick a fixed palette from GameInfo.
		/// </summary>
		public UIColorSets UIColorSet;
		public Material CursorMaterial;
		public UIShadowAlphas ShadowAlpha;

		public UIColorSets UICompletedColorSet;
		public UIShadowAlphas CompletedShadowAlpha;

		public bool IsWhiteEffect;

		/// <summary>
		/// If this is empty at load, it is filled from child components. In every case the entries
		/// are then replaced by clones parented to this transform.
		/// </summary>
		public BsMapLayer[] Layers = new BsMapLayer[0];

		/// <summary>
		/// Fraction of the screen view width and height the colors image should fill; a zero
		/// component is left out of the scale choice in CalcMapIndentAndScale.
		/// </summary>
		public Vector2 MapFitting = Vector2.one;
		public Vector2 MapIndent = Vector2.zero;
		public Vector2 ZoomFitting = Vector2.zero;
		public Vector2 ZoomIndent = Vector2.zero;
		/// <summary>
		/// Alpha cut-off on a 0 to 255 scale, converted to colorsTransparencyLimit by dividing by
		/// 255 (128 gives about 0.502). Color and height pixels with alpha at or below it produce
		/// no blob.
		/// </summary>
		public int TransparencyLimit = 128;
		public Vector2 MirroringOnBorder = Vector2.zero;
		public bool IsMapOnFittingAreaOnly = true;
		public bool IsRelativeInBlobs = true;
		/// <summary>
		/// Row count of the blob grid, read the same way as BlobsWidthDivider, before it is
		/// stretched by BlobsHexaHeightRatio.
		/// </summary>
		public float BlobsHeightDivider = 0.5f;
		/// <summary>
		/// Strength of the rounded falloff on the x and y axes, used both by the generated height
		/// map and by the sphere-like radius of rotation mode; 0 on an axis turns the falloff off
		/// there.
		/// </summary>
		public Vector2 ZSmoothRatio = Vector2.one;
		public float ZMultiplier = 1f;
		/// <summary>
		/// Amount of extra per-layer shift tied to layer sliding in RefreshMap; in sliding mode
		/// LoadMap overwrites it with a random value.
		/// </summary>
		public float ShuffleRatio = 0.1f;
		/// <summary>
		/// Position in 0..1 on the sliding-screens scale: 0 maps to the minimum ratio times the
		/// center value, 0.5 to the center, 1 to the maximum ratio times the center.
		/// </summary>
		public float SlidingScreensRatio = 0.5f;
		/// <summary>
		/// When non-empty, LoadMap replaces the layers with one clone of the first layer per entry,
		/// each covering the hue range from its color to the next one, wrapping at the end.
		/// </summary>
		public Color[] ColorLayers = new Color[0];

		/// <summary>
		/// The color fields below count as defined only when their alpha is above 0; GetBaseColor
		/// and GetShadowColor fall through to the next source otherwise.
		/// </summary>
		public Color CursorColor;
		public Color SelectionColor;
		public Color ReadyColor;
		public Color ClearColor;
		public Color TextColor;
		public Color TextBGColor;
		public Color ShadowColor;
		public Color CompletedColor;

		/// <summary>
		/// In rotation mode, the view rect is narrowed by this fraction of its height on each side
		/// before fitting; for a height of 10 that trims 1.75 from the left and 1.75 from the
		/// right.
		/// </summary>
		public static float MapFittingYLockedBorderOnX = 0.175f;

		/// <summary>
		/// Seconds spent in the current control state; ProcessControl resets it to 0 on every state
		/// change.
		/// </summary>
		private float controlTimer = 0f;
		private int xLastBuildBlobsMapIndex = -1;

		/// <summary>
		/// Current clear-layer opacity. Appearing and movement only lower it (through the
		/// SetClearTransparency methods), and RefreshMap raises it back toward
		/// MapClearTransparencyMax over time.
		/// </summary>
		private float mClearTransparency = 1f;
		/// <summary>
		/// Orientation of the colors sprite and the sprite behind it; in rotation mode FitLayers
		/// flips it by 180 degrees on each axis whose fit center is the half turn.
		/// </summary>
		private Quaternion mColorsRotation = Quaternion.identity;
		/// <summary>
		/// Backing value for ColorsTransparency; set to 0 on reset and when the fit orientation
		/// changes, then eased up by FitLayers as layers come close to fitting.
		/// </summary>
		private float mColorsTransparency = 1f;
		private bool xIsNoLerping = false;
		private bool xLerpingL = false;
		private Vector2 xVL = Vector2.zero;

		public Vector2 ThumbCenter = Vector2.one / 2f;
		public float ThumbSizeRatio = 0.16f;
		/// <summary>
		/// ZoomIndent components at or below this value are ignored by CalcZoomIndentAndScale.
		/// </summary>
		public static float InvalidIndentValue = -1000f;
		/// <summary>
		/// Row spacing of the hexagonal blob grid relative to column spacing; the row count is
		/// divided by it, and because it is below 1, odd rows are shifted half a cell in
		/// BuildChunkInMap.
		/// </summary>
		public static float BlobsHexaHeightRatio = Mathf.Sqrt(3) / 2;
		public static float Sqrt3 = Mathf.Sqrt(3);
		public static int[] ThumbSizeDividers = new int[]{ 1, 2, 4, 10 };
		/// <summary>
		/// State machine states. BuildBegin, AppearBegin and DisappearBegin are only entered
		/// through SetControl and pass straight on to their working states inside the same
		/// ProcessControl call.
		/// </summary>
		public enum Controls
		{
			Awaking = 0,
			StandBy,
			BuildBegin,
			BuildMeasuring,
			BuildHardTillSoft,
			BuildSoft,
			BuildFinished,
			AppearBegin,
			Appearing,
			AppearingFast,
			AppearFinished,
			DisappearBegin,
			Disappearing,
			DisappearFinished,
			Finished,
		}

		public BsMap()
		{
		}

		public BsGame Game
		{
			get;
			set;
		}

		public Common.RandomList Random
		{
			get;
			set;
		}

		public Vector2 ColorsSize
		{
			get
			{
				return colorsPixelsOriginalSize;
			}
		}

		public AnySprite ClearLayerMasked
		{
			get
			{
				return mClearLayerMasked;
			}
		}

		private float mSlidingScreens = -1;

		/// <summary>
		/// A positive value assigned here overrides the configured value; LoadMap stores a random
		/// value here in sliding mode and -1 otherwise, which falls back to SlidingScreensDefined.
		/// </summary>
		public float SlidingScreens
		{
			get
			{
				if (mSlidingScreens > 0f) {
					return mSlidingScreens;
				}

				return SlidingScreensDefined;
			}

			set
			{
				mSlidingScreens = value;
			}
		}

		/// <summary>
		/// Piecewise linear around GameInfo.BenefitSlidingScreensCenter. For example, with center
		/// 4, min ratio 0.5 and SlidingScreensRatio 0.25, the lower branch gives 4 * (0.5 * 0.5 +
		/// 0.5) = 3; a ratio of 0.5 gives exactly the center, and 1 gives center times the max
		/// ratio.
		/// </summary>
		public float SlidingScreensDefined
		{
			get
			{
				float scrTmp;

				float scrMiddle = GameInfo.BenefitSlidingScreensCenter;

				float scrRatio = Mathf.Clamp01(SlidingScreensRatio);

				if (scrRatio < 0.5f) {
					scrTmp = scrMiddle * (scrRatio * 2f * (1f - GameInfo.MapSlidingScreensRatioMin) + GameInfo.MapSlidingScreensRatioMin);
				} else {
					scrTmp = scrMiddle * ((scrRatio - 0.5f) * 2f * (GameInfo.MapSlidingScreensRatioMax - 1f) + 1f);
				}

				return scrTmp;
			}
		}

		/// <summary>
		/// Nearest depth factor a blob can have in sliding mode: 0.5 for two or fewer screens,
		/// otherwise the reciprocal, so 4 screens gives 0.25. Fit distances and blob depths are
		/// scaled by it.
		/// </summary>
		public float ZSlidingMin
		{
			get
			{
				if (SlidingScreens <= 2f) {
					return 0.5f;
				} else {
					return 1f / SlidingScreens;
				}
			}
		}

		public bool IsMixed
		{
			get;
			private set;
		}

		/// <summary>
		/// Shared by all instances. PrepareMapBuilding fills the first blobsRandomMapLength entries
		/// with a shuffled 0..n-1 sequence; BuildChunkInMap walks it to pick blobs in scattered
		/// order and also reads it as a cheap pseudo-random source.
		/// </summary>
		private static int[] blobsRandomMap = new int[1];

		/// <summary>
		/// The minimum needed for building and refreshing: a mesh source, a colors sprite and at
		/// least one layer. Nearly every public operation returns early when this is false.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (MeshSource == null || Colors == null || Layers.Length <= 0) {
					return false;
				}

				return true;
			}
		}

		public bool IsBuilt
		{
			get;
			private set;
		}

		public BsGameInfo GameInfo
		{
			get
			{
				return BsGlobals.GameInfo;
			}
		}

		/// <summary>
		/// Test flags force 0 here, which hides the colors sprite in RefreshMap whatever the
		/// fitting state is.
		/// </summary>
		public float ColorsTransparency
		{
			get
			{
				if (Game.xIsGameTest && Game.xIsNoCompleteOnColors) {
					return 0f;
				}
				return mColorsTransparency;
			}
		}

		public Controls Control
		{
			get;
			private set;
		}

		/// <summary>
		/// Control is assigned directly because SetControl refuses Awaking. The loaders run in this
		/// order so the sprites and layers exist before ResetOperating positions them, and the
		/// final Awaking to StandBy transition is one SetControl accepts.
		/// </summary>
		public void LoadControl()
		{
			Control = Controls.Awaking;
			controlTimer = 0f;
			LoadMap();
			LoadBuilding();
			LoadOperating();
			SetControl(Controls.StandBy);
		}

		/// <summary>
		/// Transition table for external requests. From StandBy only the three Begin states are
		/// accepted; building states refuse everything except switching between the hard and soft
		/// budgets; Appearing can only be hurried into AppearingFast; finished states may only
		/// return to StandBy. Finished is not listed, so any target other than Awaking is accepted
		/// from it. An accepted request is processed immediately, and true is returned.
		/// </summary>
		public bool SetControl(Controls newControl)
		{
			if (newControl == Controls.Awaking) {
				return false;
			}

			switch (Control) {
				case Controls.Awaking:
					if (newControl != Controls.StandBy) {
						return false;
					}
					break;
				case Controls.StandBy:
					if (newControl != Controls.BuildBegin && newControl != Controls.AppearBegin && newControl != Controls.DisappearBegin) {
						return false;
					}
					break;
				case Controls.BuildBegin:
					return false;
				case Controls.BuildMeasuring:
					return false;
				case Controls.BuildHardTillSoft:
					if (newControl != Controls.BuildSoft) {
						return false;
					}
					break;
				case Controls.BuildSoft:
					if (newControl != Controls.BuildHardTillSoft) {
						return false;
					}
					break;
				case Controls.BuildFinished:
					if (newControl != Controls.StandBy) {
						return false;
					}
					break;
				case Controls.AppearBegin:
					return false;
				case Controls.Appearing:
					if (newControl != Controls.AppearingFast) {
						return false;
					}
					break;
				case Controls.AppearingFast:
					return false;
				case Controls.AppearFinished:
					if (newControl != Controls.StandBy) {
						return false;
					}
					break;
				case Controls.DisappearBegin:
					return false;
				case Controls.Disappearing:
					return false;
				case Controls.DisappearFinished:
					if (newControl != Controls.StandBy) {
						return false;
					}
					break;
			}

			ProcessControl(newControl);

			return true;
		}

		/// <summary>
		/// Per-frame driver: reruns the current state with the frame's performance time, so timers
		/// and budgets advance only through this call.
		/// </summary>
		public void UpdateControl()
		{
			ProcessControl(Control, Game.PerformanceTime);
		}

		/// <summary>
		/// Runs the current state and keeps looping while the state changes, so chained states such
		/// as BuildFinished, then BuildMap_End, then waiting, all execute in one call. Every state
		/// entered after the first one is run with zero elapsed time.
		/// </summary>
		private void ProcessControl(Controls newControl = Controls.Awaking, float time = 0f)
		{
			Controls lastControl = Control;
			Control = newControl;

			while (true) {
				bool isJustSetted = false;

				// On a change, the timer restarts and the elapsed time is dropped, so a freshly
				// entered state never consumes time that belonged to the previous one.
				if (lastControl != Control) {

					if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
						Game.xPrintLog(BsGame.xLogs.Map, "ProcessControl").xPrintLog("New control:").xPrintLog(Control).xPrintLog(", last:").xPrintLog(lastControl).xPrintLog(", time:").xPrintLog(controlTimer).xPrintLog(", build:").xPrintLog(buildBlobsMapIndex).xPrintLn();
						xLastBuildBlobsMapIndex = buildBlobsMapIndex;
					}

					lastControl = Control;
					controlTimer = 0f;
					time = 0;
					isJustSetted = true;
				} else if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
					if (xLastBuildBlobsMapIndex != buildBlobsMapIndex) {
						Game.xPrintLog(BsGame.xLogs.Map, "ProcessControl").xPrintLog("Current control:").xPrintLog(Control).xPrintLog(", time:").xPrintLog(controlTimer).xPrintLog(", build:").xPrintLog(buildBlobsMapIndex).xPrintLn();
						xLastBuildBlobsMapIndex = buildBlobsMapIndex;
					}
				}

				controlTimer += time;

				switch (Control) {
					case Controls.Awaking:
						Control = Controls.StandBy;
						break;

					// Clears operating state before preparing, so no half-faded colors or active
					// blobs from an earlier round remain while the new meshes are built.
					case Controls.BuildBegin:
						ResetOperating();
						BuildMap_Begin();
						Control = Controls.BuildMeasuring;
						break;

					// BuildMap_Measuring returns false once its measuring window is over (or the
					// build ended during it), so the machine moves to hard chunks. If the map
					// finished while measuring, the next call computes sizes and ProcessHard
					// returns false at once, so the loop falls through to BuildFinished in the
					// same frame.
					case Controls.BuildMeasuring:
						if (!BuildMap_Measuring(time)) {
							Control = Controls.BuildHardTillSoft;
						} else {
							break;
						}
						break;

					// Keeps building with the measured hard chunk size each frame; a caller may
					// swap to BuildSoft (and back) through SetControl to trade speed for frame
					// time.
					case Controls.BuildHardTillSoft:
						if (!BuildMap_ProcessHard(time)) {
							Control = Controls.BuildFinished;
						} else {
							break;
						}
						break;

					case Controls.BuildSoft:
						if (!BuildMap_ProcessSoft(time)) {
							Control = Controls.BuildFinished;
						} else {
							break;
						}
						break;

					// BuildMap_End runs only on the first entry; the state then waits here until a
					// caller requests StandBy.
					case Controls.BuildFinished:
						if (isJustSetted) {
							BuildMap_End();
						}
						break;

					// Blobs start at the fully hidden offset -2, the same value Disappearing ends
					// at. In sliding mode the move effect is a vector of length
					// MapAppearingMoveEffect at a random angle; in rotation mode it is two random
					// angles times PI/360, half the degree-to-radian factor, with the vertical one
					// forced to 0 when Y is locked.
					case Controls.AppearBegin:
						BlobsTransparencyOffset = -2f;
						BlobsIsOn = true;
						if (IsZSliding) {
							BlobsMoveEffect = Common.Toolkit.Rotate2D(Random.Range(GameInfo.MapAppearingMoveAngleMin, GameInfo.MapAppearingMoveAngleMax), Vector2.right) * GameInfo.MapAppearingMoveEffect;
						} else {
							BlobsMoveEffect = new Vector2(Random.Range(GameInfo.MapAppearingRotationAngleMin, GameInfo.MapAppearingRotationAngleMax), (IsYLocked ? 0f : Random.Range(GameInfo.MapAppearingRotationAngleMin, GameInfo.MapAppearingRotationAngleMax))) * Mathf.PI / 360f;
						}
						BlobsMoveEffectRatio = 0f;
						Control = Controls.Appearing;
						break;
					case Controls.Appearing:
						// Progress over MapAppearingTime, capped at 1. Below
						// MapAppearingTransparencyOffsetBase the offset climbs from -2 to -1,
						// above it from -1 to 0. With a base of 0.5, a blob ratio of 0.25 gives
						// -1.5 and 0.75 gives -0.5; the move effect shrinks linearly to 0 as
						// progress reaches 1.
						float ratio = controlTimer / GameInfo.MapAppearingTime;
						if (ratio >= 1f) {
							ratio = 1f;
						}

						float blobsRatio = ratio;
						if (!IsZSliding) {
							blobsRatio = Common.Toolkit.ExpRatio(blobsRatio, 0.75f);
						}

						if (blobsRatio >= GameInfo.MapAppearingTransparencyOffsetBase) {
							BlobsTransparencyOffset = (blobsRatio - GameInfo.MapAppearingTransparencyOffsetBase) / (1f - GameInfo.MapAppearingTransparencyOffsetBase) - 1f;
						} else {
							BlobsTransparencyOffset = blobsRatio / GameInfo.MapAppearingTransparencyOffsetBase - 2f;
						}
						if (IsZSliding) {
							BlobsMoveEffectRatio = (1f - ratio) * GameInfo.MapAppearingMoveEffectMaxValue;
						} else {
							BlobsMoveEffectRatio = (1f - ratio) * GameInfo.MapAppearingRotationEffectMaxValue;
						}

						SetClearTransparencyByAppearingRatio(ratio);

						if (ratio >= 1f) {
							Control = Controls.AppearFinished;
						} else {
							break;
						}
						break;
					case Controls.AppearingFast:
						// Moves both values toward 0 by the fraction time / MapAppearingFastTime
						// of the remaining gap each frame (Mathf.Lerp clamps that fraction to 1),
						// and ends once the time spent in this state reaches MapAppearingFastTime.
						BlobsTransparencyOffset = Mathf.Lerp(BlobsTransparencyOffset, 0, time / GameInfo.MapAppearingFastTime);
						BlobsMoveEffectRatio = Mathf.Lerp(BlobsMoveEffectRatio, 0, time / GameInfo.MapAppearingFastTime);

						float ratio2 = controlTimer / GameInfo.MapAppearingFastTime;
						SetClearTransparencyByAppearingRatio(ratio2);

						if (ratio2 >= 1f) {
							Control = Controls.AppearFinished;
						} else {
							break;
						}
						break;
					// Snaps to the final values in case a frame step stopped short of them.
					case Controls.AppearFinished:
						BlobsTransparencyOffset = 0;
						BlobsMoveEffectRatio = 0;
						SetClearTransparencyByAppearingRatio(1f);
						Control = Controls.StandBy;
						break;

					case Controls.DisappearBegin:
						Control = Controls.Disappearing;
						break;
					// In sliding mode with the colors sprite already fully opaque, blobs jump
					// straight to the hidden offset and finish in this call. Otherwise the offset
					// drops by time / MapDisappearingTime, so going from 0 to -2 takes twice
					// MapDisappearingTime.
					case Controls.Disappearing:
						if (IsZSliding && ColorsTransparency >= 1f) {
							BlobsTransparencyOffset = -2;
						}
						BlobsTransparencyOffset -= time / GameInfo.MapDisappearingTime;
						if (BlobsTransparencyOffset <= -2) {
							BlobsTransparencyOffset = -2;
							Control = Controls.DisappearFinished;
						} else {
							break;
						}
						break;
					case Controls.DisappearFinished:
						BlobsTransparencyOffset = -2;
						BlobsIsOn = false;
						Control = Controls.StandBy;
						break;
				}

				// Elapsed time is consumed by the first state only; any state chained afterwards
				// in this loop runs with 0.
				time = 0;

				if (lastControl == Control) {
					break;
				}
			}
		}

		/// <summary>
		/// Backing fields for the properties below, whose setters refresh the map only when the
		/// value really changes; ResetOperating writes these fields directly so it refreshes once
		/// instead of four times.
		/// </summary>
		private bool mBlobsIsOn = false;
		private float mBlobsTransparencyOffset = 0f;
		private float mMixedRatio = 0f;
		private float mBlobsMoveEffectRatio = 0.5f;
		private Vector2 mBlobsMoveEffect = Vector2.zero;
		private bool BlobsIsOn
		{
			get
			{
				return mBlobsIsOn;
			}
			set
			{
				if (mBlobsIsOn == value) {
					return;
				}

				mBlobsIsOn = value;
				RefreshMap();
			}
		}

		private float BlobsTransparencyOffset
		{
			get
			{
				return mBlobsTransparencyOffset;
			}
			set
			{
				if (mBlobsTransparencyOffset == value) {
					return;
				}

				mBlobsTransparencyOffset = value;
				RefreshMap();
			}
		}

		private float BlobsMoveEffectRatio
		{
			get
			{
				return mBlobsMoveEffectRatio;
			}
			set
			{
				if (mBlobsMoveEffectRatio == value) {
					return;
				}

				mBlobsMoveEffectRatio = value;
				RefreshMap();
			}
		}

		private Vector2 BlobsMoveEffect
		{
			get
			{
				return mBlobsMoveEffect;
			}
			set
			{
				if (mBlobsMoveEffect == value) {
					return;
				}

				mBlobsMoveEffect = value;
				RefreshMap();
			}
		}

		private float MixedRatio
		{
			get
			{
				return mMixedRatio;
			}
		}

		/// <summary>
		/// Called once from LoadControl; kept separate so reset logic lives only in ResetOperating.
		/// </summary>
		private void LoadOperating()
		{
			ResetOperating();
		}

		/// <summary>
		/// Restores play state to hidden blobs, zero colors fade, identity colors rotation and full
		/// clear opacity. Unless a scene clear layer was given, it chooses the masked clear layer's
		/// color from ClearColor when defined, or from the palette of the color set; Auto and
		/// Custom leave it unchanged.
		/// </summary>
		public void ResetOperating()
		{
			if (!IsValid) {
				return;
			}

			mClearTransparency = 1f;
			if (!clearLayerWasDefined) {
				if (mClearLayerMasked != null) {
					if (ClearColor.a > 0f) {
						mClearLayerMasked.Color = ClearColor;
					} else {
						switch (UIColorSet) {
							case UIColorSets.Black:
								mClearLayerMasked.Color = GameInfo.MapClearColorOnColorSetBlack;
								break;
							case UIColorSets.White:
								mClearLayerMasked.Color = GameInfo.MapClearColorOnColorSetWhite;
								break;
							case UIColorSets.LightColor:
								mClearLayerMasked.Color = GameInfo.MapClearColorOnColorSetLightColor;
								break;
							case UIColorSets.DarkColor:
								mClearLayerMasked.Color = GameInfo.MapClearColorOnColorSetDarkColor;
								break;
						}
					}
					mClearLayerMasked.transform.localPosition = new Vector3(mClearLayerMasked.transform.localPosition.x, mClearLayerMasked.transform.localPosition.y, GameInfo.ZMapClearLayer);
				} else if (ClearLayer != null && ClearColor.a > 0f) {
					ClearLayer.Color = ClearColor;
				}
			}
			// All Z values come from GameInfo so the draw order stays the same after every reset:
			// clear layer, colors behind, colors.
			if (ClearLayer != null) {
				ClearLayer.transform.localPosition = new Vector3(Colors.transform.localPosition.x, Colors.transform.localPosition.y, GameInfo.ZMapClearLayer);
			}

			Colors.transform.localPosition = new Vector3(Colors.transform.localPosition.x, Colors.transform.localPosition.y, GameInfo.ZMapColors);
			mColorsRotation = Quaternion.identity;
			mColorsTransparency = 0f;
			if (colorsBehindSprite != null) {
				colorsBehindSprite.transform.localPosition = new Vector3(Colors.transform.localPosition.x, Colors.transform.localPosition.y, GameInfo.ZMapColorsBehind);
			}

			mBlobsIsOn = false;
			mBlobsTransparencyOffset = 0f;
			mBlobsMoveEffectRatio = 0f;
			mBlobsMoveEffect = Vector2.zero;
			IsMixed = false;
			mMixedRatio = 0f;
			RefreshMap();
		}

		/// <summary>
		/// Per-frame refresh; passing the frame time lets the clear layer recover its opacity,
		/// which plain RefreshMap calls with time 0 never do.
		/// </summary>
		public void UpdateMap()
		{
			RefreshMap(Game.PerformanceTime);
		}

		private Union.Visuals.AnySprite mClearLayerMasked = null;

		private BsFrameTransform mClearLeftSideFrameTransform = null;
		private BsFrameTransform mClearRightSideFrameTransform = null;

		/// <summary>
		/// Recomputes the mixed ratio and then pushes every visual input. It sets colors-sprite
		/// visibility and rotation, and each layer's mesh activity, sliding or rotation, color and
		/// effect vectors. It also recovers clear-layer opacity over time and chooses the camera
		/// clearing that matches it.
		/// </summary>
		private void RefreshMap(float time = 0f)
		{
			if (!IsValid) {
				return;
			}

			RefreshMixed();

			if (Colors != null) {
				float cTransparency = ColorsTransparency;
				if (Game.xIsGameTest && Game.xIsNoCompleteOnColors) {
					cTransparency = 0f;
				}
				if (cTransparency <= 0f) {
					Colors.gameObject.SetActive(false);
					if (colorsBehindSprite != null) {
						colorsBehindSprite.gameObject.SetActive(false);
					}
				} else {
					Colors.gameObject.SetActive(true);
					Colors.LocalTransparency = cTransparency;
					if (colorsBehindSprite != null) {
						colorsBehindSprite.gameObject.SetActive(true);
						colorsBehindSprite.LocalTransparency = cTransparency * GameInfo.MapFitColorsBehindTransparencyRatio;
					}
				}
				Colors.transform.localRotation = mColorsRotation;
				if (colorsBehindSprite != null) {
					colorsBehindSprite.transform.localRotation = mColorsRotation;
				}
			}

			// BlobsMoveEffectRatio is wrapped into 0..1 and passed through Toolkit.GetLoopRatio
			// and ExpRatio before it scales the move effect vector, so it decides how much of the
			// appearing motion is still applied.
			Vector2 blobsMoveEffect = BlobsMoveEffect * Common.Toolkit.ExpRatio(Common.Toolkit.GetLoopRatio(Mathf.Repeat(BlobsMoveEffectRatio, 1f), 1f, 0f, true), 1f);

			foreach (BsMapLayer layer in Layers) {
				layer.Mesh.gameObject.SetActive(mBlobsIsOn);
				if (!mBlobsIsOn) {
					continue;
				}

				// Sliding mode. With depth coloring, the sliding goes to the shader in 0..1 units
				// and the move effect is divided by SlidingScreens; without it, both the sliding
				// and the shuffle term are scaled to view units by colorsViewSize. The shuffle
				// term is ShuffleRatio / 5 times a loop ratio of the layer's own sliding.
				if (IsZSliding) {
					if (Game.IsDepthColoring) {
						layer.Mesh.SetLayerProps(new Vector4(layer.Sliding.x + blobsMoveEffect.x / SlidingScreens, layer.Sliding.y + blobsMoveEffect.y / SlidingScreens, colorsViewOffset.x, colorsViewOffset.y));
						layer.MoveEffectsSlideXByAlpha = Common.Toolkit.GetLoopRatio(layer.Sliding.x, 1f, 0f, true) * ShuffleRatio / 5f;
						layer.MoveEffectsSlideYByAlpha = Common.Toolkit.GetLoopRatio(layer.Sliding.y, 1f, 0f, true) * ShuffleRatio / 5f;
					} else {
						layer.MoveEffectsSlideXByAlpha = blobsMoveEffect.x;
						layer.MoveEffectsSlideYByAlpha = blobsMoveEffect.y;
						layer.MoveEffectsSlideXByAlpha += Common.Toolkit.GetLoopRatio(layer.Sliding.x, 1f, 0, true) * colorsViewSize.x * ShuffleRatio / 5f;
						layer.MoveEffectsSlideYByAlpha += Common.Toolkit.GetLoopRatio(layer.Sliding.y, 1f, 0, true) * colorsViewSize.y * ShuffleRatio / 5f;
						layer.Mesh.SetLayerProps(new Vector4(layer.Sliding.x * colorsViewSize.x, layer.Sliding.y * colorsViewSize.y, colorsViewOffset.x, colorsViewOffset.y));
					}
				} else {
					layer.MoveEffectsSlideXByAlpha = blobsMoveEffect.x;
					layer.MoveEffectsSlideYByAlpha = blobsMoveEffect.y;

					// Rotation mode maps sliding 0..1 to a full turn: a sliding.x of 0.25 rotates
					// the layer mesh 90 degrees about Y, and without the Y lock sliding.y turns it
					// about X the same way.
					if (IsYLocked) {
						layer.Mesh.transform.localRotation = Quaternion.Euler(0f, layer.Sliding.x * 360f, 0f);
					} else {
						layer.Mesh.transform.localRotation = Quaternion.Euler(layer.Sliding.y * 360f, layer.Sliding.x * 360f, 0f);
					}
				}
				layer.Mesh.SetColor(layer.Color);

				// The third component adds the appearing/disappearing offset to the layer's own
				// alpha offset, so one value fades all layers together.
				Vector4 mapEffect = new Vector4(
					layer.ColorEffectsLerpAlpha,
					layer.ColorEffectsLerpColor,
					layer.ColorEffectsAlphaOffset + BlobsTransparencyOffset,
					0f);

				Vector4 otherEffect = new Vector4(
						layer.MoveEffectsSlideXByAlpha,
						layer.MoveEffectsSlideYByAlpha,
						layer.MoveEffectsScale,
						0f);

				layer.Mesh.SetEffectProps(mapEffect, otherEffect);
			}

			// Recovery rate is (MapClearTransparencyMax - MapClearTransparencyMinOnSliding) /
			// MapClearTransparencyMaxTime per second. For example, with max 1, min 0.4 and 2
			// seconds it rises 0.3 per second and stops at the max.
			if (mClearTransparency < GameInfo.MapClearTransparencyMax) {
				mClearTransparency += (GameInfo.MapClearTransparencyMax - GameInfo.MapClearTransparencyMinOnSliding) * time / GameInfo.MapClearTransparencyMaxTime;
				if (mClearTransparency > GameInfo.MapClearTransparencyMax) {
					mClearTransparency = GameInfo.MapClearTransparencyMax;
				}
			}

			if (mClearLayerMasked != null) {
				if (mClearTransparency <= 0f) {
					mClearLayerMasked.gameObject.SetActive(false);
				} else {
					mClearLayerMasked.gameObject.SetActive(true);
					if (Game.xIsGameTest && Game.xNoDepthClearing) {
						mClearLayerMasked.LocalTransparency = 1f;
						Game.ResetCameraClearByColor(ClearColor);
					} else if ((GameInfo.MapClearType == BsGameInfo.MapClearTypes.DepthOnlyOnSolid || GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect) && clearLayerWasDefined) {
						mClearLayerMasked.LocalTransparency = 1f;
						Game.ResetCameraClearByColor(ClearColor);
					} else {
						// Otherwise the current transparency is used, raised by a fixed offset in
						// depth-colored sliding. Only a fully opaque result clears the camera by
						// color; anything below switches the camera to depth clearing.
						float transparency = mClearTransparency;
						if (Game.IsDepthColoring && IsZSliding) {
							transparency = Mathf.Clamp01(transparency + GameInfo.MapClearTransparencyOffsetForDepthColoring);
						}
						mClearLayerMasked.LocalTransparency = transparency;
						if (transparency >= 1f) {
							Game.ResetCameraClearByColor(ClearColor);
						} else {
							Game.SetCameraClearByDepth(ClearColor, !clearLayerWasDefined);
						}
					}
				}

				// Whenever the masked copy exists, it is what gets drawn, so the source clear
				// layer is kept hidden.
				ClearLayer.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Priority: CompletedColor when completed and defined, then ShadowColor, then ClearColor.
		/// GetColorSet classifies the chosen color.
		/// </summary>
		private Color GetBaseColor(bool isCompleted, bool isForShadow = false)
		{
			Color color;

			if (isCompleted && CompletedColor.a > 0f) {
				color = CompletedColor;
			} else {
				if (ShadowColor.a > 0f) {
					color = ShadowColor;
				} else {
					color = ClearColor;
				}
			}

			return color;
		}

		/// <summary>
		/// Resolves Auto into a concrete set; other sets are returned as configured. Transparent
		/// base gives Black. For UI colors, when not sliding or when zoom fitting is set,
		/// brightness at most 0.075 gives Black and bright colors with saturation at most 0.2 give
		/// White. Then brightness at least 0.8 with saturation at most 0.4 gives LightColor, and
		/// the rest DarkColor. For example, b 0.9 and s 0.3 yields LightColor, while b 0.05 yields
		/// Black for UI but DarkColor for shadows. The while loop only serves as a block to break
		/// out of.
		/// </summary>
		private UIColorSets GetColorSet(bool isCompleted, bool isForShadow = false)
		{
			UIColorSets colorSet = isCompleted ? UICompletedColorSet : UIColorSet;
			Color color = GetBaseColor(isCompleted, isForShadow);

			if (colorSet == UIColorSets.Auto) {
				HSBColor hsb = new HSBColor(color);
				while (true) {
					if (color.a <= 0f) {
						colorSet = UIColorSets.Black;
						hsb = new HSBColor(Color.black);
						break;
					}

					if (!isForShadow) {
						if (!IsZSliding || ZoomFitting.x > 0f || ZoomFitting.y > 0) {
							if (hsb.b <= 0.075f) {
								colorSet = UIColorSets.Black;
								break;
							}
							if (hsb.b >= 0.8f && hsb.s <= 0.2f) {
								colorSet = UIColorSets.White;
								break;
							}
						}
					}

					if (hsb.b >= 0.8f && hsb.s <= 0.4f) {
						colorSet = UIColorSets.LightColor;
						break;
					}

					colorSet = UIColorSets.DarkColor;
					break;
				}
			}

			return colorSet;
		}

		/// <summary>
		/// Maps the resolved color set to a material: Custom returns the map's own CursorMaterial,
		/// the others the matching GameInfo material.
		/// </summary>
		public Material GetCursorMaterial(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return CursorMaterial;
				case UIColorSets.Black:
					return GameInfo.ControlCursorMaterialOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlCursorMaterialOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlCursorMaterialOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlCursorMaterialOnColorSetDarkColor;
			}

			return null;
		}

		/// <summary>
		/// Same pattern as GetCursorMaterial, and repeated by the selection, ready, text and text
		/// background getters below: Custom returns this map's field, every other set returns its
		/// GameInfo palette entry, and the final return gives transparent.
		/// </summary>
		public Color GetCursorColor(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return CursorColor;
				case UIColorSets.Black:
					return GameInfo.ControlCursorColorOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlCursorColorOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlCursorColorOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlCursorColorOnColorSetDarkColor;
			}

			return Color.clear;
		}

		public Color GetSelectionColor(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return SelectionColor;
				case UIColorSets.Black:
					return GameInfo.ControlSelectionColorOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlSelectionColorOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlSelectionColorOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlSelectionColorOnColorSetDarkColor;
			}

			return Color.clear;
		}

		public Color GetReadyColor(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return ReadyColor;
				case UIColorSets.Black:
					return GameInfo.ControlReadyColorOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlReadyColorOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlReadyColorOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlReadyColorOnColorSetDarkColor;
			}

			return Color.clear;
		}

		public Color GetTextColor(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return TextColor;
				case UIColorSets.Black:
					return GameInfo.ControlTextColorOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlTextColorOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlTextColorOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlTextColorOnColorSetDarkColor;
			}

			return Color.clear;
		}

		public Color GetTextBGColor(bool isCompleted)
		{
			UIColorSets colorSet = GetColorSet(isCompleted, false);
			switch (colorSet) {
				case UIColorSets.Custom:
					return TextBGColor;
				case UIColorSets.Black:
					return GameInfo.ControlTextBGColorOnColorSetBlack;
				case UIColorSets.White:
					return GameInfo.ControlTextBGColorOnColorSetWhite;
				case UIColorSets.LightColor:
					return GameInfo.ControlTextBGColorOnColorSetLightColor;
				case UIColorSets.DarkColor:
					return GameInfo.ControlTextBGColorOnColorSetDarkColor;
			}

			return Color.clear;
		}

		/// <summary>
		/// Auto has no case, so it yields a default all-zero color whose alpha of 0 callers read as
		/// "no defined shadow".
		/// </summary>
		private Color GetShadowColorByDefinedSet(UIColorSets colorSet, bool isCompleted)
		{
			Color color = new Color();

			switch (colorSet) {
				case UIColorSets.Custom:
					color = ShadowColor;
					break;
				case UIColorSets.Black:
					color = isCompleted ? GameInfo.ControlCompletedShadowColorOnColorSetBlack : GameInfo.ControlShadowColorOnColorSetBlack;
					break;
				case UIColorSets.White:
					color = isCompleted ? GameInfo.ControlCompletedShadowColorOnColorSetWhite : GameInfo.ControlShadowColorOnColorSetWhite;
					break;
				case UIColorSets.LightColor:
					color = isCompleted ? GameInfo.ControlCompletedShadowColorOnColorSetLightColor : GameInfo.ControlShadowColorOnColorSetLightColor;
					break;
				case UIColorSets.DarkColor:
					color = isCompleted ? GameInfo.ControlCompletedShadowColorOnColorSetDarkColor : GameInfo.ControlShadowColorOnColorSetDarkColor;
					break;
			}

			return color;
		}

		/// <summary>
		/// Auto keeps the color and only borrows the alpha of the shadow defined for the configured
		/// set, when that alpha is above 0; with an Auto set nothing changes. The fixed levels
		/// overwrite alpha with the matching GameInfo value and keep the RGB.
		/// </summary>
		private Color ApplyAlphaOnShadowColor(Color shadowColor, UIShadowAlphas shadowAlpha, bool isCompleted)
		{
			if (shadowAlpha == UIShadowAlphas.Auto) {
				UIColorSets definedSet = isCompleted ? UICompletedColorSet : UIColorSet;
				Color definedShadow = GetShadowColorByDefinedSet(definedSet, isCompleted);
				if (definedShadow.a > 0f) {
					shadowColor.a = definedShadow.a;
				}

				return shadowColor;
			}

			switch (shadowAlpha) {
				case UIShadowAlphas.Minimum:
					shadowColor.a = GameInfo.ControlShadowAlphaMinimum;
					break;
				case UIShadowAlphas.Little:
					shadowColor.a = GameInfo.ControlShadowAlphaLittle;
					break;
				case UIShadowAlphas.Medium:
					shadowColor.a = GameInfo.ControlShadowAlphaMedium;
					break;
				case UIShadowAlphas.Intense:
					shadowColor.a = GameInfo.ControlShadowAlphaIntense;
					break;
				case UIShadowAlphas.Strong:
					shadowColor.a = GameInfo.ControlShadowAlphaStrong;
					break;
				case UIShadowAlphas.Full:
					shadowColor.a = GameInfo.ControlShadowAlphaFull;
					break;
			}

			return shadowColor;
		}

		/// <summary>
		/// Order of sources: a defined CompletedColor when completed, then a defined ShadowColor,
		/// each with the configured alpha. Only when neither is defined is the palette shadow of
		/// the resolved set used.
		/// </summary>
		public Color GetShadowColor(bool isCompleted)
		{
			if (isCompleted && CompletedColor.a > 0f) {
				return ApplyAlphaOnShadowColor(CompletedColor, CompletedShadowAlpha, isCompleted);
			}

			if (ShadowColor.a > 0f) {
				return ApplyAlphaOnShadowColor(ShadowColor, ShadowAlpha, isCompleted);
			}

			UIColorSets colorSet = GetColorSet(isCompleted, true);
			Color color = GetShadowColorByDefinedSet(colorSet, isCompleted);
			// For the normal state, a defined ClearColor supplies the hue while the palette keeps
			// the alpha, so shadows follow the map's background color.
			if (!isCompleted && ClearColor.a > 0f) {
				float alpTmp = color.a;
				color = ClearColor;
				color.a = alpTmp;
			}

			// In sliding mode with zoom fitting, shadows are kept at least at the medium alpha.
			if (IsZSliding) {
				if (ZoomFitting.x > 0f || ZoomFitting.y > 0) {
					if (color.a < GameInfo.ControlShadowAlphaMedium) {
						color.a = GameInfo.ControlShadowAlphaMedium;
					}
				}
			}

			// An explicit alpha level overrides whatever alpha the palette shadow had.
			UIShadowAlphas shadowAlpha = isCompleted ? CompletedShadowAlpha : ShadowAlpha;
			if (shadowAlpha != UIShadowAlphas.Auto) {
				color = ApplyAlphaOnShadowColor(color, shadowAlpha, isCompleted);
			}

			return color;
		}

		/// <summary>
		/// Scrambles every layer: new offsets go to Sliding (resetting fitting speed and
		/// refreshing) or, with isNext, only to NextSliding with no refresh. Requires a built,
		/// valid map and throws for the unsupported mode.
		/// </summary>
		public void SetMixed(bool isNext = false)
		{
			if (!IsValid || !IsBuilt) {
				return;
			}

			if (IsZSliding) {
				foreach (BsMapLayer layer in Layers) {
					// Each layer moves along a random slice angle. Three bits of a single random
					// integer (bit 0, then bit 0 after dividing by 16, then bit 0 after dividing
					// by 8) choose whether to use the complementary angle and whether to flip x
					// and y. The length comes from GetBenefitRandomValue.
					float slincAng = Random.Range(GameInfo.BenefitSlidingMixSliceAngleRangeMin, GameInfo.BenefitSlidingMixSliceAngleRangeMax);
					int rnd = Random.Range(0, 789131) / 100;
					if ((rnd & 1) != 0) {
						slincAng = 90f - slincAng;
					}
					rnd /= 16;
					Vector2 movDir = Common.Toolkit.Rotate2D(slincAng, Vector2.right);
					if ((rnd & 1) != 0) {
						movDir.x = -movDir.x;
					}
					rnd /= 8;
					if ((rnd & 1) != 0) {
						movDir.y = -movDir.y;
					}
					movDir *= Game.GetBenefitRandomValue(GameInfo.BenefitSlidingMixRangeMin, GameInfo.BenefitSlidingMixRangeMax,
											   GameInfo.BenefitSlidingMixRange, Random);
					float mx = movDir.x;
					float my = movDir.y;
					// Negative components are stored as 1 plus the value, so slidings stay in the
					// same wrapped 0..1 space the rest of the class uses.
					if (mx < 0f) {
						mx = 1f + mx;
					}
					if (my < 0f) {
						my = 1f + my;
					}
					if (isNext) {
						layer.NextSliding = new Vector2(mx, my);
					} else {
						layer.Sliding = new Vector2(mx, my);
	
						layer.FittingSpeed = Vector2.zero;
					}
				}
			} else if (IsYLocked) {
				// The starting angle only decides the first direction. After that, each layer's
				// direction alternates: an angle below 180 makes the next one 360 minus a random
				// fraction of a turn, otherwise a random fraction itself. For example, starting at
				// 100 with fraction 0.2 the first layer gets 288, and then the next with fraction
				// 0.2 gets 72.
				float tmpAng = Random.Range(60f, 300f);

				foreach (BsMapLayer layer in Layers) {
					if (tmpAng < 180f) {
						tmpAng = 360f - Game.GetBenefitRandomValue(GameInfo.BenefitRotatingMixRangeMin, GameInfo.BenefitRotatingMixRangeMax, GameInfo.BenefitRotatingMixRange, Random) * 360f;
					} else {
						tmpAng = Game.GetBenefitRandomValue(GameInfo.BenefitRotatingMixRangeMin, GameInfo.BenefitRotatingMixRangeMax, GameInfo.BenefitRotatingMixRange, Random) * 360f;
					}

					if (isNext) {
						layer.NextSliding = new Vector2(tmpAng / 360f, 0f);
					} else {
						layer.Sliding = new Vector2(tmpAng / 360f, 0f);
	
						layer.FittingSpeed = Vector2.zero;
					}
				}
			} else {
				throw new UnityException("Not supported!");
			}

			if (!isNext) {
				RefreshMap();
			}

			if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
				Game.xPrintLog(BsGame.xLogs.Map, "SetMixed").xPrintLog("map:").xPrintLog(this, true).xPrintLn();
			}

			if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Benefit) != 0) {
				Game.xPrintLog(BsGame.xLogs.Benefit, "SetMixed").xPrintLog("benefit:").xPrintLog(Game.Benefit).xPrintLog(", map:").xPrintLog(this, true).xPrintLn();
			}
		}

		/// <summary>
		/// Puts every layer at its aligned position with no pending motion or queued sliding, then
		/// refreshes.
		/// </summary>
		public void SetSolved()
		{
			for (int i = 0; i < Layers.Length; i++) {
				BsMapLayer layer = Layers[i];
				layer.Sliding = Vector2.zero;
				layer.FittingSpeed = Vector2.zero;
				layer.NextSliding = Vector2.zero;
			}
			RefreshMap();

			if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
				Game.xPrintLog(BsGame.xLogs.Map, "SetSolved").xPrintLog("map:").xPrintLog(this, true).xPrintLn();
			}
		}

		/// <summary>
		/// Measures how far the layers are from alignment and sets IsMixed when the ratio reaches
		/// 1. In sliding mode each sliding is wrapped into -0.5..0.5 per axis and the lengths are
		/// summed. For example, (0.3, 0) and (0.8, 0) become 0.3 and -0.2, summing to 0.5, which
		/// with a limit of 0.4 gives 1.25 and counts as mixed.
		/// </summary>
		private void RefreshMixed()
		{
			IsMixed = false;
			mMixedRatio = 0f;

			if (!IsValid) {
				return;
			}

			if (IsZSliding) {
				for (int i = 0; i < Layers.Length; i++) {
					BsMapLayer layer = Layers[i];
					Vector2 sliding = layer.Sliding;
					sliding.x = Mathf.Repeat(sliding.x, 1f);
					sliding.y = Mathf.Repeat(sliding.y, 1f);
					if (sliding.x > 0.5f) {
						sliding.x--;
					}
					if (sliding.y > 0.5f) {
						sliding.y--;
					}
					mMixedRatio += sliding.magnitude;
				}
				mMixedRatio /= BsGlobals.GameInfo.MapSlidingMixedLimit;
			} else if (IsYLocked) {
				// Y-locked mode uses the largest angle between neighbouring layers, measured
				// through GetAngle180. The first layer is measured against 0 and folded so a half
				// turn counts as aligned: 150 degrees becomes 30.
				float lastSliding = 0f;
				for (int i = 0; i < Layers.Length; i++) {
					BsMapLayer layer = Layers[i];
					float sliding = layer.Sliding.x * 360f;
					float mageTmp = Mathf.Abs(Toolkit.GetAngle180(sliding - lastSliding));
					if (i == 0 && mageTmp >= 90f) {
						mageTmp = 180f - mageTmp;
					}
					mMixedRatio = Mathf.Max(mMixedRatio, mageTmp);
					lastSliding = sliding;
				}
				mMixedRatio /= BsGlobals.GameInfo.MapRotatingYLockedMixedLimit;
			} else {
				throw new UnityException("Not supported!");
			}

			IsMixed = mMixedRatio >= 1f;
		}

		/// <summary>
		/// A negative index means the first layer.
		/// </summary>
		public Vector2 GetSliding(int layerIndex = -1)
		{
			if (!IsBuilt || !IsValid) {
				return Vector2.zero;
			}

			BsMapLayer layer = (layerIndex < 0 ? Layers[0] : Layers[layerIndex]);
			return layer.Sliding;
		}

		/// <summary>
		/// Adds the move to the chosen layer's sliding with wrapping. With a negative index, all
		/// layers receive the first layer's new sliding, so their own offsets are replaced rather
		/// than shifted.
		/// </summary>
		public void SlideLayers(int layerIndex, Vector2 move)
		{
			if (!IsBuilt || !IsValid) {
				return;
			}

			BsMapLayer layer = (layerIndex < 0 ? Layers[0] : Layers[layerIndex]);

			Vector2 sliding = layer.Sliding;
			sliding.x = Mathf.Repeat(move.x + sliding.x, 1f);
			if (!IsYLocked) {
				sliding.y = Mathf.Repeat(move.y + sliding.y, 1f);
			} else {
				sliding.y = 0f;
			}

			if (layerIndex < 0) {
				foreach (BsMapLayer l in Layers) {
				
					l.Sliding = sliding;
				}
			} else {
				layer.Sliding = sliding;
			}
		}

		/// <summary>
		/// Only ever lowers the clear opacity. Progress 0 subtracts MapClearTransparencyByAppearing
		/// and progress 1 subtracts nothing, clamped between the mode's minimum and the max. For
		/// example, ratio 0.5 with factor 1 and offset 0 gives 0.5.
		/// </summary>
		private void SetClearTransparencyByAppearingRatio(float ratio)
		{
			if (!IsValid || !IsBuilt) {
				return;
			}

			float clearRatioMin = IsZSliding ? GameInfo.MapClearTransparencyMinOnSliding : GameInfo.MapClearTransparencyMinOnMLY;
			float newClear = Mathf.Clamp(1f - (1f - ratio) * GameInfo.MapClearTransparencyByAppearing + GameInfo.MapClearTransparencyOffset, clearRatioMin, GameInfo.MapClearTransparencyMax);
			if (newClear < mClearTransparency) {
				mClearTransparency = newClear;
			}
		}

		/// <summary>
		/// Same lowering rule, driven by movement length: faster movement makes the clear layer
		/// more see-through, and RefreshMap later brings it back.
		/// </summary>
		public void SetClearTransparencyBySlidingMovement(Vector2 movement)
		{
			if (!IsValid || !IsBuilt) {
				return;
			}

			float clearRatioMin = IsZSliding ? GameInfo.MapClearTransparencyMinOnSliding : GameInfo.MapClearTransparencyMinOnMLY;
			float ratio = IsZSliding ? GameInfo.MapClearTransparencyBySlidingMovement : GameInfo.MapClearTransparencyByMLYMovement;
			float newClear = Mathf.Clamp(1f - movement.magnitude * ratio + GameInfo.MapClearTransparencyOffset, clearRatioMin, GameInfo.MapClearTransparencyMax);
			if (newClear < mClearTransparency) {
				mClearTransparency = newClear;
			}
		}

		/// <summary>
		/// Wraps into 0..1 and enforces the Y lock; FitLayers passes every lerped sliding through
		/// it.
		/// </summary>
		public Vector2 GetCorrectedSliding(Vector2 sliding)
		{
			sliding.x = Mathf.Repeat(sliding.x, 1f);
			if (!IsYLocked) {
				sliding.y = Mathf.Repeat(sliding.y, 1f);
			} else {
				sliding.y = 0;
			}
			return sliding;
		}

		/// <summary>
		/// Sliding mode always fits to 0. In rotation mode the half turn is also a fit point: an
		/// axis wrapped into [0.25, 0.75) targets 0.5, otherwise 0, so 0.6 targets 0.5 and 0.8
		/// targets 0.
		/// </summary>
		public Vector2 GetCenterToFit(BsMapLayer layer)
		{
			Vector2 toFit = Vector2.zero;

			if (IsZSliding) {
				return toFit;
			}

			float x = Mathf.Repeat(layer.Sliding.x, 1f);
			if (x >= 0.25 && x < 0.75) {
				toFit.x = 0.5f;
			}
			if (!IsYLocked) {
				float y = Mathf.Repeat(layer.Sliding.y, 1f);
				if (y >= 0.25 && y < 0.75) {
					toFit.y = 0.5f;
				}
			}

			return toFit;
		}

		public Vector2 GetOffsetToFit(BsMapLayer layer, Vector2 centerToFit)
		{
			return GetOffsetTo(layer, centerToFit);
		}

		/// <summary>
		/// A negative index means the first layer; returns zero before the map is built.
		/// </summary>
		public Vector2 GetOffsetTo(int layerIndex, Vector2 target)
		{
			if (!IsBuilt || !IsValid) {
				return Vector2.zero;
			}

			BsMapLayer layer = (layerIndex < 0 ? Layers[0] : Layers[layerIndex]);

			return GetOffsetTo(layer, target);
		}

		/// <summary>
		/// Signed shortest wrapped offset from target to sliding, in (-0.5, 0.5] per axis: a
		/// sliding of 0.9 with target 0 gives -0.1.
		/// </summary>
		public Vector2 GetOffsetTo(BsMapLayer layer, Vector2 target)
		{
			if (layer == null) {
				return Vector2.zero;
			}

			Vector2 fit = new Vector2();

			fit.x = Mathf.Repeat(layer.Sliding.x - target.x, 1f);
			if (fit.x > 0.5f) {
				fit.x--;
			}

			if (!IsYLocked) {
				fit.y = Mathf.Repeat(layer.Sliding.y - target.y, 1f);
				if (fit.y > 0.5f) {
					fit.y--;
				}
			} else {
				fit.y = 0;
			}

			return fit;
		}

		/// <summary>
		/// A fitting layer wins at once; otherwise the last layer still lerping is taken. FitLayers
		/// aligns every layer to this layer's center so all layers settle on the same fit point (0
		/// or a half turn).
		/// </summary>
		public BsMapLayer GetFittingLayer()
		{
			BsMapLayer fittingLayer = null;
			for (int i = 0; i < Layers.Length; i++) {
				BsMapLayer layer = Layers[i];
				if (layer.IsFitting) {
					fittingLayer = layer;
					break;
				}
				if (layer.IsLerpingToFit) {
					fittingLayer = layer;
				}
			}
			return fittingLayer;
		}

		/// <summary>
		/// Sliding-mode distances shrink with ZSlidingMin, matching the scaling applied inside
		/// FitLayers.
		/// </summary>
		public float GetFitDistanceMax()
		{
			return (IsZSliding ? GameInfo.MapFitSlidingDistanceMax * ZSlidingMin : GameInfo.MapFitMLYDistanceMax);
		}

		/// <summary>
		/// Runs once per frame while layers settle. Each layer's fit state is cleared, then it is
		/// measured against the shared center: within dFit it snaps and counts as fitting, within
		/// dMax it is pulled toward the center, beyond that it is left alone. The controlled layer
		/// is skipped when the last move is a large tear, and also when isControlledExcludedToFit
		/// is set. Returns whether every layer fits.
		/// </summary>
		public bool FitLayers(int controlledLayerIndex, bool isControlledExcludedToFit, Vector2 lastMove, bool isAffectingColorsTransparency)
		{
			if (!IsValid || !IsBuilt) {
				return false;
			}

			bool isFitting = false;
			float lastMag = lastMove.magnitude;
			Vector2 lastDir = lastMove.normalized;
			float lTransparency = -1f;

			BsMapLayer fittingLayer = GetFittingLayer();
			Vector2 centerToFit = Vector2.zero;
			if (fittingLayer != null) {
				centerToFit = GetCenterToFit(fittingLayer);
			}

			for (int i = 0; i < Layers.Length; i++) {
				BsMapLayer layer = Layers[i];

				Vector2 lastSpeed = Vector2.zero;
				if (layer.IsLerpingToFit) {
					lastSpeed = layer.FittingSpeed;
				}

				layer.IsFitting = false;
				layer.IsLerpingToFit = false;
				layer.FittingValue = 1f;
				layer.FittingRatio = 1f;
				layer.FittingSpeed = Vector2.zero;

				float mag = 0f;
				float dMax = 0f;

				// The loop runs once and only gives break a target, so the tear and distance
				// checks can exit early while the code after the loop still runs.
				while (true) {
					if (fittingLayer == null) {
						centerToFit = GetCenterToFit(layer);
					}
					Vector2 toFit = GetOffsetToFit(layer, centerToFit);
					
					mag = toFit.magnitude;

					float dFit;
					float fittingUp;
					float fittingTime;
					float fittingCooldown;

					if (IsZSliding) {
						dMax = GameInfo.MapFitSlidingDistanceMax;
						// In sliding mode a fast drag on the controlled layer tears it free only
						// when moving away from the fit point; a dot product at or below the limit
						// means the move is not heading toward it.
						if (lastMag > GameInfo.MapFitSlidingTearMove && i == controlledLayerIndex) {
							float tearDot = Vector2.Dot(toFit, lastDir);
							if (tearDot <= GameInfo.MapFitSlidingTearOppositeDotLimit) {
								break;
							}
						}

						dFit = GameInfo.MapFitSlidingDistanceFit;
						fittingUp = GameInfo.MapFitSlidingFittingSpeedUp;
						fittingTime = GameInfo.MapFitSlidingFittingTimeRatio;
						fittingCooldown = GameInfo.MapFitSlidingFittingCoolDown;

						// All sliding distances and rates shrink with the nearest depth so the fit
						// feels the same on more screens.
						dMax *= ZSlidingMin;
						dFit *= ZSlidingMin;
						fittingUp *= ZSlidingMin;
						fittingCooldown *= ZSlidingMin;
					} else {
						dMax = GameInfo.MapFitMLYDistanceMax;

						if (lastMag > GameInfo.MapFitMLYTearMove && i == controlledLayerIndex) {
							break;
						}

						dFit = GameInfo.MapFitMLYDistanceFit;
						fittingUp = GameInfo.MapFitMLYFittingSpeedUp;
						fittingTime = GameInfo.MapFitMLYFittingTimeRatio;
						fittingCooldown = GameInfo.MapFitMLYFittingCoolDown;
					}

					layer.FittingValue = mag;
					layer.FittingRatio = 1f;
					if (mag > dMax) {
						break;
					}

					layer.IsFitting = mag <= dFit;
					// Linear position between the snap distance and the pull limit: with dFit
					// 0.02, dMax 0.1 and mag 0.06 the ratio is 0.5.
					layer.FittingRatio = (dMax > dFit ? Mathf.Clamp01((mag - dFit) / (dMax - dFit)) : 0f);

					layer.IsLerpingToFit = true;
					if (layer.IsFitting) {
						layer.FittingValue = 0;
						layer.FittingRatio = 0;
						if (i != controlledLayerIndex || !isControlledExcludedToFit) {
							layer.Sliding = centerToFit;
						}
						isFitting = true;
					} else {
						if (i != controlledLayerIndex || !isControlledExcludedToFit) {
							if (Game.PerformanceTime > 0f) {

								if (!Game.xIsGameTest || !xIsNoLerping) {

									Vector2 dDir = -toFit / mag;
									Vector2 lCur = layer.FittingSpeed;
									float dot = Vector2.Dot(lCur, dDir);
									Vector2 projection = dDir * dot;
									Vector2 rejection = lCur - projection;
									// Target speed covers fittingTime of the remaining distance
									// per second but never passes the center in one frame. For
									// example, mag 0.1, frame 0.02 s and fittingTime 5 give 0.5
									// per second, a step of 0.01; the speed along the center
									// direction grows by fittingUp per second up to that target.
									float desired = Mathf.Clamp(mag * Game.PerformanceTime * fittingTime, 0f, mag) / Game.PerformanceTime;
									if (dot < desired) {
										dot += fittingUp * Game.PerformanceTime;
									}
									if (dot > desired) {
										dot = desired;
									}

									// The part of the speed that is not aimed at the center is
									// damped by fittingCooldown per second, and the new sliding is
									// wrapped and Y-locked through GetCorrectedSliding.
									layer.FittingSpeed = dot * dDir + rejection * Mathf.Clamp01(1f - Game.PerformanceTime * fittingCooldown);
									layer.Sliding = GetCorrectedSliding(layer.Sliding + layer.FittingSpeed * Game.PerformanceTime);
								}
							}
						}
					}

					break;
				}

				// Per-layer fade input: 1 when fitting, otherwise falling to 0 at dMax times
				// MapFitColorsTransparencyDistanceRatio; with dMax 0.1, ratio 2 and mag 0.05 it is
				// 0.75. The smallest value over all layers drives the colors fade.
				float tr = (layer.IsFitting ? 1f : Mathf.Clamp01(1f - mag / (dMax * GameInfo.MapFitColorsTransparencyDistanceRatio)));
				if (lTransparency < 0f) {
					lTransparency = tr;
				} else {
					lTransparency = Mathf.Min(lTransparency, tr);
				}

				if (Game.xIsGameTest) {
					if (xVL != layer.Sliding || xLerpingL != layer.IsLerpingToFit) {
						xVL = layer.Sliding;
						xLerpingL = layer.IsLerpingToFit;
					}
				}
			}

			// In rotation mode a change of fit orientation flips the colors sprite and restarts
			// its fade from 0. The fade eases toward the target with factor frame time / 0.05, so
			// frames of 50 ms or more reach it at once. During Disappearing it is also pushed up
			// by frame time / 0.35.
			if (isAffectingColorsTransparency) {
				if (!IsZSliding) {
					Quaternion rTmp = Quaternion.Euler(
											(centerToFit.y > 0.25f && centerToFit.y < 0.75f ? 180f : 0f),
											(centerToFit.x > 0.25f && centerToFit.x < 0.75f ? 180f : 0f),
											0f
										);
					if (mColorsRotation != rTmp) {
						mColorsRotation = rTmp;
						mColorsTransparency = 0f;
					}
				}

				float ctr = Mathf.Clamp01(Common.Toolkit.ExpRatio(lTransparency, 0.5f));

				if (Control == Controls.Disappearing) {
					mColorsTransparency += (Game.PerformanceTime / 0.35f);
				}

				mColorsTransparency = Mathf.Clamp01(Mathf.Lerp(mColorsTransparency, ctr, (Game.PerformanceTime / 0.05f)));
			}

			RefreshMap();
			return IsFitting();
		}

		/// <summary>
		/// A negative index requires every layer to fit, which is also true for an empty layer
		/// list; an index past the end returns false.
		/// </summary>
		public bool IsFitting(int layerIndex = -1)
		{
			if (layerIndex < 0) {
				foreach (BsMapLayer layer in Layers) {
					if (!layer.IsFitting) {
						return false;
					}
				}

				return true;
			}

			if (layerIndex >= Layers.Length) {
				return false;
			}

			return Layers[layerIndex].IsFitting;
		}

		public bool IsLerpingToFit(int layerIndex = -1)
		{
			if (layerIndex < 0) {
				foreach (BsMapLayer layer in Layers) {
					if (!layer.IsLerpingToFit) {
						return false;
					}
				}

				return true;
			}

			if (layerIndex >= Layers.Length) {
				return false;
			}

			return Layers[layerIndex].IsLerpingToFit;
		}

		/// <summary>
		/// True only when every layer is either snapped or being pulled.
		/// </summary>
		public bool IsFittingOrLerpingToFit()
		{
			foreach (BsMapLayer layer in Layers) {
				if (!layer.IsLerpingToFit && !layer.IsFitting) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A negative index averages the fitting distance over all layers, 0 for none.
		/// </summary>
		public float GetFittingValue(int layerIndex = -1)
		{
			if (layerIndex < 0) {
				float tmpValue = 0f;
				if (Layers.Length > 0) {
					for (int i = 0; i < Layers.Length; i++) {
						tmpValue += GetFittingValue(i);
					}
					tmpValue /= Layers.Length;
				}
				return tmpValue;
			}

			if (layerIndex >= Layers.Length) {
				return 0f;
			}

			return Layers[layerIndex].FittingValue;
		}

		/// <summary>
		/// With a negative index, selectDir 0 averages the per-layer ratios, a negative selectDir
		/// takes the smallest (starting from 1), and a positive one the largest.
		/// </summary>
		public float GetFittingRatio(int layerIndex = -1, int selectDir = 0)
		{
			if (layerIndex < 0) {
				float tmpRatio = 0f;
				if (Layers.Length > 0) {
					if (selectDir == 0) {
						for (int i = 0; i < Layers.Length; i++) {
							tmpRatio += GetFittingRatio(i, 0);
						}
						tmpRatio /= Layers.Length;
					} else if (selectDir < 0) {
						tmpRatio = 1f;
						for (int i = 0; i < Layers.Length; i++) {
							tmpRatio = Mathf.Min(tmpRatio, GetFittingRatio(i, 0));
						}
					} else {
						tmpRatio = 0f;
						for (int i = 0; i < Layers.Length; i++) {
							tmpRatio = Mathf.Max(tmpRatio, GetFittingRatio(i, 0));
						}
					}
				}
				return tmpRatio;
			}

			if (layerIndex >= Layers.Length) {
				return 0f;
			}

			return Layers[layerIndex].FittingRatio;
		}

		/// <summary>
		/// A negative index flashes every layer. Ratio 0 gives scale 1 and no color blend, ratio 1
		/// gives flashScale and flashColorRatio. The flash color is stored on the layer whatever
		/// the ratio is.
		/// </summary>
		public void FlashLayer(int layerIndex, float ratio, float flashScale, float flashColorRatio, Color flashColor)
		{
			if (!IsValid || !IsBuilt) {
				return;
			}

			if (layerIndex < 0) {
				layerIndex = 0;
				for (; layerIndex < Layers.Length; layerIndex++) {
					FlashLayer(layerIndex, ratio, flashScale, flashColorRatio, flashColor);
				}
				return;
			}

			if (layerIndex >= Layers.Length) {
				return;
			}

			BsMapLayer layer = Layers[layerIndex];
			layer.MoveEffectsScale = Mathf.Lerp(1f, flashScale, ratio);

			layer.ColorEffectsLerpColor = Mathf.Lerp(0f, flashColorRatio, ratio);
			layer.Color = flashColor;
		}

		//
		//..........................................................
		//
		#region Building Map

		private bool buildIsStarted = false;
		/// <summary>
		/// Set by BuildChunkInMap returning false; BuildMap_End discards the meshes when the build
		/// stopped before this became true.
		/// </summary>
		private bool buildIsFinished = false;

		/// <summary>
		/// Real-time reference taken at each reset, so BuildMap_CollectTime can count stalls that
		/// frame times miss.
		/// </summary>
		private float buildFirstRealTime = 0f;
		private float buildCollectedTime = 0f;
		/// <summary>
		/// Budget units consumed since the last reset; together with buildCollectedTime it gives
		/// the measured throughput.
		/// </summary>
		private float buildCollectedSize = 0f;
		private float buildCollectedUpdateTime = 0f;

		/// <summary>
		/// Per-frame budgets in units, where a skipped transparent point costs 0.1, a point with no
		/// matching layer 0.4 and a created blob 1.
		/// </summary>
		private float buildHardChunkSize = buildHardChunkSizeMin;
		private float buildSoftChunkSize = buildSoftChunkSizeMin;

		/// <summary>
		/// Static per-brightness tables for depth coloring, with 256 bins: the start offset and
		/// width of each bin's depth band, rebuilt in PrepareMapBuilding.
		/// </summary>
		private static float[] depthColoringZOffsetByColor = new float[deptColoringColorNumber];
		private static float[] depthColoringZRatioByColor = new float[deptColoringColorNumber];
		private const int deptColoringColorNumber = 256;

		/// <summary>
		/// Hard chunks start at 2500 units, grow by 1.5 times per quick frame up to 25000, and aim
		/// at about 0.07 s of work.
		/// </summary>
		private const float buildHardChunkSizeMin = 2500;
		private const float buildHardChunkSizeMax = 25000;
		private const float buildHardChunkSizeInc = 1.5f;
		private const float buildHardUpdateTimeMin = 0.07f;

		/// <summary>
		/// Soft chunks start at 50 units, shrink by 0.9 on slow frames, and aim at about 0.01 s of
		/// work.
		/// </summary>
		private const float buildSoftChunkSizeMin = 50;
		private const float buildSoftChunkSizeDec = 0.9f;
		private const float buildSoftChunkTime = 0.01f;
		private const float buildSoftUpdateTimeMax = 0.034f;

		/// <summary>
		/// Length of the measuring window in seconds.
		/// </summary>
		private const float buildChunkStepTime = 0.2f;

		/// <summary>
		/// Position in blobsRandomMap where the incremental build resumes; it survives between
		/// frames and the hard and soft phases.
		/// </summary>
		private int buildBlobsMapIndex = 0;
		private int buildBlobsCounter = 0;

		/// <summary>
		/// Divisor that turns entries of blobsRandomMap into depth values in 0..1.
		/// </summary>
		public int blobsRandomMapLimit
		{
			get
			{
				return blobsRandomMapLength;
			}
		}

		/// <summary>
		/// Share of the depth range left to per-blob randomness in depth coloring; the rest is
		/// split between brightness bins. Zero outside sliding mode.
		/// </summary>
		public float DepthColorRandomizer
		{
			get;
			private set;
		}

		/// <summary>
		/// Only clears the build flags; any state from earlier builds is replaced by the next
		/// BuildMap_Begin.
		/// </summary>
		private void LoadBuilding()
		{
			buildIsStarted = false;
			buildIsFinished = false;
		}

		/// <summary>
		/// Prefab references are instantiated under this transform; scene objects are only loaded.
		/// Layer falls back to Colors. clearLayerWasDefined is true only for a clear layer already
		/// in the scene, not one made from a prefab.
		/// </summary>
		private void LoadMap()
		{
			IsBuilt = false;

			if (Colors == null) {
				Colors = LoadChild<AnySprite>();
			} else if (Common.Toolkit.IsPrefab(Colors)) {
				Colors = Common.Toolkit.InstantiateAndLoad(Colors, transform);
			} else {
				Colors.LoadAllComponents();
			}
			if (Height != null) {
				if (Common.Toolkit.IsPrefab(Height)) {
					Height = Common.Toolkit.InstantiateAndLoad(Height, transform);
				} else {
					Height.LoadAllComponents();
				}
			}
			if (Layer == null) {
				Layer = Colors;
			} else if (Common.Toolkit.IsPrefab(Layer)) {
				Layer = Common.Toolkit.InstantiateAndLoad(Layer, transform);
			} else {
				Layer.LoadAllComponents();
			}
			clearLayerWasDefined = false;
			if (ClearLayer != null) {
				if (Common.Toolkit.IsPrefab(ClearLayer)) {
					ClearLayer = Common.Toolkit.InstantiateAndLoad(ClearLayer, transform);
				} else {
					ClearLayer.LoadAllComponents();
					clearLayerWasDefined = true;
				}
				if (GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect) {
					if (Game.Game.DefaultMapClearLayerMaterialForClearFlagsImageEffect != null) {
						ClearLayer.Material = Game.Game.DefaultMapClearLayerMaterialForClearFlagsImageEffect;
					} else if (Game.Game.DefaultMapClearLayerMaterial != null) {
						ClearLayer.Material = Game.Game.DefaultMapClearLayerMaterial;
					}
				} else if (Game.Game.DefaultMapClearLayerMaterial != null) {
					ClearLayer.Material = Game.Game.DefaultMapClearLayerMaterial;
				}
			}
			if (MeshSource == null) {
				MeshSource = LoadChild<BsBlobMesh>();
			} else if (Common.Toolkit.IsPrefab(MeshSource)) {
				MeshSource = Common.Toolkit.InstantiateAndLoad(MeshSource, transform);
			} else {
				MeshSource.LoadAllComponents();
			}
			if (Colors != null) {
				colorsOriginialPos = Colors.transform.localPosition;
			}

			mSlidingScreens = -1f;
			DepthColorRandomizer = 0f;
			// Sliding mode randomizes the screen count and shuffle once per load. The depth
			// randomizer has a floor of BenefitDepthColorRandomizerForTwoScreens divided by
			// screens minus one, at least 1: a base of 0.3 with 4 screens gives a floor of 0.1.
			if (IsZSliding) {
				float scrTmp = SlidingScreensDefined;
				float hffRatio = ShuffleRatio;
				mSlidingScreens = Game.GetBenefitRandomValue(GameInfo.BenefitSlidingScreensMin,
					SlidingScreensDefined, GameInfo.BenefitSlidingScreensMax,
					GameInfo.BenefitSlidingScreensRange, Random);

				ShuffleRatio = Game.GetBenefitRandomValue(GameInfo.BenefitSlidingShuffleMin,
					GameInfo.BenefitSlidingShuffleMax,
					GameInfo.BenefitSlidingShuffleRange, Random);

				float rndTmp = Mathf.Clamp01(Game.GetBenefitRandomValue(GameInfo.BenefitDepthColorRandomizerMin,
					GameInfo.BenefitDepthColorRandomizerCenter, GameInfo.BenefitDepthColorRandomizerMax,
					GameInfo.BenefitDepthColorRandomizerRange, Random));

				float minRatio = GameInfo.BenefitDepthColorRandomizerForTwoScreens / Mathf.Max((mSlidingScreens - 1f), 1f);

				DepthColorRandomizer = Mathf.Max(rndTmp, minRatio);
		
				if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Benefit) != 0) {
					Game.xPrintLog(BsGame.xLogs.Benefit, "LoadMap").xPrintLog("benefit:").xPrintLog(Game.Benefit).xPrintLog(", or.screens:").xPrintLog(scrTmp).xPrintLog(", or.shuffle:").xPrintLog(hffRatio).xPrintLog(", randomizers:").xPrintLog(minRatio).xPrintLog("/").xPrintLog(rndTmp).xPrintLog("map:").xPrintLog(this, true).xPrintLn();
				}
			}

			if (Layers.Length <= 0) {
				Layers = GetComponentsInChildren<BsMapLayer>(true);
			}
			if (Layers.Length > 0) {
				// With three colors A, B and C, the clones cover A to B, B to C and C to A; all
				// are copies of the first layer, so only its other settings carry over.
				if (ColorLayers.Length > 0) {
					BsMapLayer firstLayer = Layers[0];
					BsMapLayer[] newLayers = new BsMapLayer[ColorLayers.Length];

					for (int i = 0; i < newLayers.Length; i++) {
						BsMapLayer layer = Common.Toolkit.Instantiate(Layers[0], transform);
						layer.ColorMin = ColorLayers[i];
						layer.ColorMax = ColorLayers[(i + 1) % ColorLayers.Length];
						newLayers[i] = layer;
					}

					Layers = newLayers;
				} else {
					// Layers are always cloned, so the loaded scene or prefab layers are never
					// modified directly.
					for (int i = 0; i < Layers.Length; i++) {
						Layers[i] = Common.Toolkit.Instantiate(Layers[i], transform);
					}
				}
			}
			foreach (BsMapLayer layer in Layers) {
				layer.Map = this;
				layer.LoadComponent();
				layer.LoadMesh();
			}

			if (Height != null) {
				Height.gameObject.SetActive(false);
			}
			if (Layer != null) {
				Layer.gameObject.SetActive(false);
			}
			if (Colors != null) {
				Colors.gameObject.SetActive(true);
			}
			if (ClearLayer != null) {
				ClearLayer.gameObject.SetActive(true);
			}

			// Clears before the child sweep, so the clones start with empty meshes and blobs.
			ClearMap();

			// Any direct child sprite that is not the colors sprite, the sprite behind it, the
			// clear layer or a layer is switched off.
			AnySprite[] sprites = Common.Toolkit.GetDirectChildren<AnySprite>(this);
			foreach (AnySprite sprite in sprites) {
				if (sprite == Colors || sprite == colorsBehindSprite) {
					continue;
				}
				if (sprite == ClearLayer) {
					continue;
				}

				bool isLayer = false;
				foreach (BsMapLayer layer in Layers) {
					if (layer.gameObject == sprite.gameObject) {
						isLayer = true;
						break;
					}
				}
				if (isLayer) {
					continue;
				}

				sprite.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Static queue of textures to destroy later; FlushTexturesFromGC empties it.
		/// </summary>
		private static List<Texture2D> mTexturesGC = new List<Texture2D>();

		public void ChangeColors(Texture2D colorsTexture = null)
		{
		}

		public static void AddTextureToGC(Texture2D texture)
		{
			mTexturesGC.Add(texture);
		}

		public static void FlushTexturesFromGC()
		{
			// The list is copied and cleared before destroying, so a texture queued during
			// destruction waits for the next flush.
			Texture2D[] gcArray = mTexturesGC.ToArray();
			mTexturesGC.Clear();
			for (int i = 0; i < gcArray.Length; i++) {
				Texture2D tex = gcArray[i];
				gcArray[i] = null;
				Common.Toolkit.DestroyObject(tex);
			}
		}

		/// <summary>
		/// Synchronous build: the budget resets to the hard minimum each pass, and the index keeps
		/// advancing until BuildChunkInMap reports the map is done.
		/// </summary>
		public void BuildMap()
		{
			PrepareMapBuilding();

			int blobsMapIndex = 0;
			while (true) {
				float chunkSize = buildHardChunkSizeMin;
				bool needsContinue = BuildChunkInMap(ref chunkSize, ref blobsMapIndex);
				if (!needsContinue) {
					break;
				}
			}

			FinishMapBuilding();
		}

		/// <summary>
		/// Restores the colors sprite position and empties every layer, then flushes the pixel
		/// wrappers that exist; it does nothing for an invalid map.
		/// </summary>
		public void ClearMap()
		{
			if (MeshSource == null || Colors == null || Layers.Length <= 0) {
				return;
			}

			Colors.transform.localPosition = colorsOriginialPos;

			for (int l = 0; l < Layers.Length; l++) {
				BsMapLayer layer = Layers[l];
				layer.ClearMeshes();
				layer.ClearBlobs();
				layer.IsFitting = false;
				layer.Color = Color.white;
			}
			if (colorPixels != null) {
				colorPixels.Flush(false);
			}
			if (layerPixels != null) {
				layerPixels.Flush(false);
			}
			if (heightPixels != null) {
				heightPixels.Flush(false);
			}
			if (clearLayerPixels != null) {
				clearLayerPixels.Flush(false);
			}
		}

		/// <summary>
		/// Fits an image of originalSize pixels into viewRect. Without zooming the larger axis
		/// scale is used (cover), with zooming the smaller (contain), with 100 as the "axis unset"
		/// value. For example, a fit area of 10 by 5, 200 by 200 pixels and pixel unit 0.01 give
		/// scales 5 and 2.5, so 5 without zoom and 2.5 with it.
		/// </summary>
		public void CalcMapIndentAndScale(out Vector2 pixelSize, out Vector2 pixelOffset, out float fitScale, out float pixelScaleFromView,
				out Vector3 spritePos, bool isZooming, Rect viewRect, Vector2 originalSize)
		{
			pixelSize = originalSize;
			pixelOffset = Vector2.zero;
			pixelScaleFromView = 1f;
			fitScale = 1f;
			spritePos = Vector3.zero;

			Vector2 mapFitting = MapFitting;
			if (!IsZSliding && MapFittingYLockedBorderOnX != 0f) {
				if (mapFitting.x == 0f) {
					mapFitting.x = mapFitting.y;
				}
				viewRect.x += MapFittingYLockedBorderOnX*viewRect.height;
				viewRect.width -= 2f*MapFittingYLockedBorderOnX*viewRect.height;
			}

			Vector2 fittingSize = new Vector2(viewRect.width * mapFitting.x, viewRect.height * mapFitting.y);
			float pixelUnit = GameInfo.PixelUnit;
			if (!isZooming) {
				float xscale = (mapFitting.x > 0f ? (fittingSize.x / (pixelSize.x * pixelUnit)) : 0f);
				float yscale = (mapFitting.y > 0f ? (fittingSize.y / (pixelSize.y * pixelUnit)) : 0f);
				fitScale = Mathf.Max(xscale, yscale);
				if (fitScale <= 0.001f) {
					fitScale = 1f;
				}
			} else {
				float xscale = (mapFitting.x > 0f ? (fittingSize.x / (pixelSize.x * pixelUnit)) : 100f);
				float yscale = (mapFitting.y > 0f ? (fittingSize.y / (pixelSize.y * pixelUnit)) : 100f);
				fitScale = Mathf.Min(xscale, yscale);
				if (fitScale >= 100f) {
					fitScale = 1f;
				}
			}
			pixelScaleFromView = 1f / (fitScale * pixelUnit);
			pixelOffset = Vector3.zero;
			spritePos = Vector3.zero;

			// When not zooming, the pixel rect is cropped to the fit area's aspect and MapIndent
			// moves the crop. With aspect 2 on a square 200 pixel image, height becomes 100 and
			// the y offset is 50 * (indent + 1): 0, 50 or 100 for indents -1, 0 and 1. spritePos
			// moves the sprite the opposite way to keep the kept part in place.
			if (IsMapOnFittingAreaOnly) {
				if (!isZooming) {
					float cropScale = fittingSize.x / fittingSize.y;
					float imageScale = pixelSize.x / pixelSize.y;
					if (imageScale < cropScale) {
						float oldY = pixelSize.y;
						pixelSize.y = pixelSize.x / cropScale;
						pixelOffset.y = ((oldY - pixelSize.y) / 2f) * (MapIndent.y + 1);
						spritePos.y = ((oldY - pixelSize.y) / 2f) * (-MapIndent.y) / pixelScaleFromView;
					} else {
						float oldX = pixelSize.x;
						pixelSize.x = pixelSize.y * cropScale;
						pixelOffset.x = ((oldX - pixelSize.x) / 2f) * (MapIndent.x + 1);
						spritePos.x = ((oldX - pixelSize.x) / 2f) * (-MapIndent.x) / pixelScaleFromView;
					}
				} else {
					// When zooming, the whole image is kept and MapIndent only shifts the sprite
					// within the spare fit area.
					Vector2 cropScale = pixelSize / pixelScaleFromView;
					spritePos.x += ((fittingSize.x - cropScale.x) / 2f) * MapIndent.x;
					spritePos.y += ((fittingSize.y - cropScale.y) / 2f) * MapIndent.y;
				}
			}
		}

		/// <summary>
		/// midSize is the largest view-aspect rect inside half of viewSize, maxSize the smallest
		/// one around it, and ZoomFitting blends between them. For a 16 by 9 view rect and viewSize
		/// 10 by 10, mid is 5 by 2.8125, max is 8.89 by 5, and with ZoomFitting 0 the scale is 8 /
		/// 5 = 1.6.
		/// </summary>
		public void CalcZoomIndentAndScale(out Vector2 zoomCenter, out float zoomScale, Rect viewRect, Vector2 viewSize)
		{
			if (!IsZSliding && MapFittingYLockedBorderOnX != 0f) {
				viewRect.x += MapFittingYLockedBorderOnX*viewRect.height;
				viewRect.width -= 2f*MapFittingYLockedBorderOnX*viewRect.height;
			}

			float vXY = viewRect.width / viewRect.height;

			Vector2 vHalf = viewRect.size * 0.5f;

			Vector2 zCenter = Vector2.zero;

			Vector2 halfSize = viewSize * 0.5f;
			Vector2 zFit = ZoomFitting;
			Vector2 zIndent = ZoomIndent;

			Vector2 midSize = halfSize;
			if (halfSize.x / halfSize.y > vXY) {
				midSize.x = halfSize.y * vXY;
			} else {
				midSize.y = halfSize.x / vXY;
			}
	
			Vector2 maxSize = halfSize;
			if (halfSize.x / halfSize.y < vXY) {
				maxSize.x = halfSize.y * vXY;
			} else {
				maxSize.y = halfSize.x / vXY;
			}

			Vector2 fit;
			fit.x = ((maxSize.x - midSize.x) * zFit.x + midSize.x);
			fit.y = ((maxSize.y - midSize.y) * zFit.y + midSize.y);

			// The smaller per-axis factor is applied to midSize, so the fitted rect keeps the view
			// aspect.
			float fitXY = Mathf.Min(fit.x / midSize.x, fit.y / midSize.y);
			fit = midSize * fitXY;

			// Indent shifts the center by the gap between half the image and the fitted rect. In
			// the example, ZoomIndent.y of 1 moves it by -2.1875, which becomes -3.5 after the 1.6
			// scale.
			Vector2 fitDiff = halfSize - fit;

			if (zIndent.x > InvalidIndentValue && zIndent.x != 0f && halfSize.x != fit.x) {
				zCenter.x -= zIndent.x * fitDiff.x;
			}
			if (zIndent.y > InvalidIndentValue && zIndent.y != 0f && halfSize.y != fit.y) {
				zCenter.y -= zIndent.y * fitDiff.y;
			}

			zoomScale = Mathf.Min(vHalf.x / fit.x, vHalf.y / fit.y);
			zoomCenter = zCenter * zoomScale;
		}

		private BsMapPixels colorPixels = null;
		/// <summary>
		/// Full pixel size of the colors image, exposed through ColorsSize and used as the input
		/// size for fitting.
		/// </summary>
		private Vector2 colorsPixelsOriginalSize = new Vector2();
		private BsMapPixels layerPixels = null;
		/// <summary>
		/// Clone of the colors sprite placed behind it, created once by FinishMapBuilding and faded
		/// with the colors at a fixed ratio.
		/// </summary>
		private AnySprite colorsBehindSprite = null;

		/// <summary>
		/// Computes everything BuildChunkInMap needs: fitted colors sprite, mirrored borders, view
		/// sizes, blob grid, shuffled order, depth-coloring tables and the masked clear layer.
		/// Without a main camera or valid color pixels it returns early and leaves earlier values
		/// in place.
		/// </summary>
		private void PrepareMapBuilding()
		{
			OrthoCamera mainCamera = (OrthoCamera)Globals.Current.MainCamera;
			if (mainCamera == null) {
				return;
			}

			colorPixels = new BsMapPixels(this, Colors, BsMapPixels.Settings.Default);
			if (!colorPixels.IsValid) {
				return;
			}

			colorsPixelsOriginalSize = new Vector2(colorPixels.Width, colorPixels.Height);
	
			// Set before the height map is generated, because CreateHeightMapByPixels uses this
			// limit to find opaque runs.
			colorsTransparencyLimit = (float)TransparencyLimit / 255f;

			Rect screenRect = mainCamera.GetViewRectOfFullScreen();

			Vector2 screenFitSize = new Vector2(screenRect.width*MapFitting.x, screenRect.height*MapFitting.y);
			float pixelUnit = GameInfo.PixelUnit;

			bool isZooming;
			// Rotation mode always fits by containing the image; sliding mode does so only when
			// zoomed play is on and ZoomFitting is set.
			if (!IsZSliding) {
				isZooming = true;
			} else {
				if (Game == null) {
					isZooming = false;
				} else {
					isZooming = Game.IsMapPlayOnZoomed && (ZoomFitting != Vector2.zero);
				}
			}

			CalcMapIndentAndScale(out colorsPixelSize, out colorsPixelOffset, out colorsFitScale, out colorsPixelScaleFromView,
									out colorsSpritePos, isZooming, screenRect, colorsPixelsOriginalSize);

			// Sliding mode adds a border of half the cropped image on each side: a 200 pixel width
			// becomes 400 with 100 on each side, filled by mirroring in
			// BuildMap_GetPixelPosAtViewPos.
			if (IsZSliding) {
				colorsMirroringPixelBorder.x = 0.5f;
				colorsMirroringPixelBorder.y = 0.5f;
				if (colorsMirroringPixelBorder.x > 0f) {
					colorsMirroringPixelBorder.x = colorsPixelSize.x * colorsMirroringPixelBorder.x;
				}
				if (colorsMirroringPixelBorder.y > 0f) {
					colorsMirroringPixelBorder.y = colorsPixelSize.y * colorsMirroringPixelBorder.y;
				}
			} else {
				colorsMirroringPixelBorder = Vector2.zero;
			}

			colorsFullPixelSize = new Vector2(colorsPixelSize.x + colorsMirroringPixelBorder.x*2f, colorsPixelSize.y + colorsMirroringPixelBorder.y*2f);
			colorsMovePixelSize = new Vector2(colorsPixelSize.x, colorsPixelSize.y);
			colorsViewPos = new Vector3(0f, 0f, colorsOriginialPos.z);
			// The view depth is derived from the width times MeshSource.ZRange; the offset below
			// centers view coordinates on the sprite.
			colorsViewSize = colorsFullPixelSize / colorsPixelScaleFromView;
			colorsViewSize.z = colorsViewSize.x * MeshSource.ZRange;
			colorsMoveViewSize = colorsMovePixelSize / colorsPixelScaleFromView;
			colorsMirroringViewBorder = colorsMirroringPixelBorder / colorsPixelScaleFromView;
			colorsViewOffset = colorsViewSize * -0.5f;
			colorsSpritePos += colorsViewPos;
			colorsSpriteScale = new Vector3(colorsFitScale, colorsFitScale, colorsFitScale);
			Colors.transform.localPosition = colorsSpritePos;
			Colors.transform.localScale = colorsSpriteScale;

			// Layers restart aligned and still before their meshes are prepared; only rotation
			// mode moves them onto the sprite position.
			foreach (BsMapLayer layer in Layers) {
				if (!IsZSliding) {
					layer.transform.localPosition = new Vector3(colorsSpritePos.x, colorsSpritePos.y, layer.transform.localPosition.z);
				}
				layer.transform.localRotation = Quaternion.identity;
				layer.Sliding = Vector2.zero;
				layer.FittingSpeed = Vector2.zero;
				layer.PrepareMesh();
			}

			layerPixels = new BsMapPixels(this, Layer, BsMapPixels.Settings.DontUpdateForSprite);
			heightPixels = new BsMapPixels(this, Height, BsMapPixels.Settings.DontUpdateForSprite);
			// A generated height map already carries the rounded falloff, so the falloff ratio
			// used during blob placement is cleared to avoid applying it twice.
			if (!heightPixels.IsValid && IsZSmoothOnPixels) {
				heightPixels = CreateHeightMapByPixels(colorPixels);
				heightSmoothRatio = Vector2.zero;
			} else {
				heightSmoothRatio = ZSmoothRatio;
			}

			float blobsRangeMin;
			float blobsRangeMax;
			if (IsZSliding) {
				blobsRangeMin = GameInfo.MapBlobsSlidingResolutionRangeMin;
				blobsRangeMax = GameInfo.MapBlobsSlidingResolutionRangeMax;
				// Border factor border * 2 / width + 1 is 2 for half-width borders, which doubles
				// the resolution range so blob density over the visible image stays the same.
				if (colorsMirroringPixelBorder.x > 0) {
					float border = colorsMirroringPixelBorder.x * 2f / (colorsPixelSize.x) + 1f;
					blobsRangeMin *= border;
					blobsRangeMax *= border;
				}
			} else {
				blobsRangeMin = GameInfo.MapBlobsMLYResolutionRangeMin;
				blobsRangeMax = GameInfo.MapBlobsMLYResolutionRangeMax;
			}
			if (!IsRelativeInBlobs) {
				if (BlobsWidthDivider >= 2f) {
					blobsMapWidth = (int)BlobsWidthDivider;
				} else {
					blobsMapWidth = 0;
				}
				if (BlobsHeightDivider >= 2f) {
					blobsMapHeight = (int)BlobsHeightDivider;
				} else {
					blobsMapHeight = 0;
				}
			} else {
				// Relative mode interpolates the range: a divider of 0.5 with range 40 to 80 gives
				// 60 columns.
				if (BlobsWidthDivider > 0f) {
					blobsMapWidth = (int)(BlobsWidthDivider * (blobsRangeMax - blobsRangeMin) + blobsRangeMin);
				} else {
					blobsMapWidth = 0;
				}
				if (BlobsHeightDivider > 0f) {
					blobsMapHeight = (int)(BlobsHeightDivider * (blobsRangeMax - blobsRangeMin) + blobsRangeMin);
				} else {
					blobsMapHeight = 0;
				}
			}
			// One missing axis is derived from the other through the view aspect, with a minimum
			// of 2; when both are missing there is no grid and preparation stops here.
			if (blobsMapHeight < 2) {
				if (blobsMapWidth < 2) {
					return;
				}
				blobsMapHeight = (int)(colorsViewSize.y / colorsViewSize.x * blobsMapWidth);
				if (blobsMapHeight < 2) {
					blobsMapHeight = 2;
				}
			}
			if (blobsMapWidth < 2) {
				blobsMapWidth = (int)(colorsViewSize.x / colorsViewSize.y * blobsMapHeight);
				if (blobsMapWidth < 2) {
					blobsMapWidth = 2;
				}
			}
			// Rows are stretched for the hexagonal layout: 60 becomes 69, since 60 / 0.866 is
			// about 69.3.
			blobsMapHeight = (int)(blobsMapHeight/BlobsHexaHeightRatio);
			blobsMapLength = blobsMapWidth*blobsMapHeight;
			blobsMapSize = new Vector2(blobsMapWidth, blobsMapHeight);
			blobsMapCenter = blobsMapSize*0.5f;
			blobsViewDistance.x = colorsViewSize.x / blobsMapSize.x;
			blobsViewDistance.y = colorsViewSize.y / blobsMapSize.y;
			blobsViewDistance.z = colorsViewSize.z / blobsMapSize.x;

			// Blob size is the same on all three axes, a MeshSource.SizeRatio fraction of the
			// column spacing.
			float blobSizeXY = MeshSource.SizeRatio.x * blobsViewDistance.x;
			blobsViewSize.x = blobSizeXY;
			blobsViewSize.y = blobSizeXY;
			blobsViewSize.z = blobSizeXY;
			blobsShaderSize = blobsViewSize;

			// The shared map grows with 25% headroom, so 4000 blobs allocate 5000 entries and
			// slightly larger later maps reuse it.
			if (blobsRandomMap.Length < blobsMapLength) {
				blobsRandomMap = new int[blobsMapLength*125/100];
			}
			blobsRandomMapLength = blobsMapLength;

			// Indices are filled in order and then shuffled, so chunked builds spread blobs across
			// the whole image instead of filling it row by row.
			for (int i = 0; i < blobsRandomMapLength; i++) {
				blobsRandomMap[i] = i;
			}
			Common.Toolkit.ShuffleArray(blobsRandomMap, 3, Random, blobsRandomMapLength);

			// Builds a brightness histogram weighted by alpha, normalizes it, and turns it into
			// cumulative bands scaled by 1 minus DepthColorRandomizer. If half the weight is in
			// bin 10 and half in bin 200 with randomizer 0.2, bin 10 starts at 0 with width 0.4,
			// and bin 200 starts at 0.4.
			if (Game.IsDepthColoring) {
				for (int i = 0; i < deptColoringColorNumber; i++) {
					depthColoringZOffsetByColor[i] = 0f;
					depthColoringZRatioByColor[i] = 0f;
				}

				Color32[] pixels = colorPixels.SourcePixels;
				int counter = System.Math.Min(pixels.Length, (colorPixels.SourcePixelsHeight*colorPixels.SourcePixelsWidth));
				float depthColorCounter = 0f;

				for (int i = 0; i < counter; i++) {
					Color32 color = pixels[i];

					float pixelVal = Mathf.Clamp01((float)(color.r + color.g + color.b)/((float)(deptColoringColorNumber*3)));
					float pixelTrn = Mathf.Clamp01(color.a/(float)deptColoringColorNumber);

					int colorNum = Mathf.FloorToInt(pixelVal*deptColoringColorNumber);
					if (colorNum < 0) {
						colorNum = 0;
					} else if (colorNum >= deptColoringColorNumber) {
						colorNum = 255;
					}

					depthColoringZRatioByColor[colorNum] += pixelTrn;
					depthColorCounter += pixelTrn;
				}

				float depthColorSummary = 0f;
				for (int i = 0; i < deptColoringColorNumber; i++) {
					float ratio = depthColoringZRatioByColor[i] / depthColorCounter;
					depthColoringZRatioByColor[i] = ratio;
					depthColorSummary += ratio;
				}
				depthColorCounter = depthColorSummary;

				float division = 1f - DepthColorRandomizer;
				float offset = 0f;
				for (int i = 0; i < deptColoringColorNumber; i++) {
					float depthCurrentRatio = depthColoringZRatioByColor[i] / depthColorCounter * division;
					depthColoringZRatioByColor[i] = depthCurrentRatio;
					depthColoringZOffsetByColor[i] = offset;
					offset += depthCurrentRatio;
				}
			}

			// The masked copy is rebuilt on every preparation. Its scale covers the larger of the
			// fit area and MapClearFitRatio of the screen, on the axis that needs more.
			if (ClearLayer != null) {
				if (mClearLayerMasked != null) {
					mClearLayerMasked = Common.Toolkit.Destroy(mClearLayerMasked);
				}
				ClearLayer.gameObject.SetActive(true);

				clearLayerPixels = new BsMapPixels(this, ClearLayer, BsMapPixels.Settings.Default);

				mClearLayerMasked = Common.Toolkit.InstantiateAndLoad(ClearLayer, transform, true);
				mClearLayerMasked.gameObject.SetActive(true);

				Vector2 clearPixelSize = screenFitSize;
				if (clearPixelSize.x < screenRect.size.x*GameInfo.MapClearFitRatio) {
					clearPixelSize.x = screenRect.size.x*GameInfo.MapClearFitRatio;
				}
				if (clearPixelSize.y < screenRect.size.y*GameInfo.MapClearFitRatio) {
					clearPixelSize.y = screenRect.size.y*GameInfo.MapClearFitRatio;
				}
				float xscale = clearPixelSize.x/(clearLayerPixels.Width * pixelUnit);
				float yscale = clearPixelSize.y/(clearLayerPixels.Height * pixelUnit);

				float clearFitScale = Mathf.Max(xscale, yscale);
				mClearLayerMasked.transform.localPosition = new Vector3(colorsViewPos.x, colorsViewPos.y, ClearLayer.transform.localPosition.z);
				mClearLayerMasked.transform.localScale = new Vector3(clearFitScale, clearFitScale, clearFitScale);

				// The side frames can only be fitted now that the masked copy and clearLayerPixels
				// exist.
				FitClearLayerSides();

				ClearLayer.gameObject.SetActive(false);

				if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
					Game.xPrintLog(BsGame.xLogs.Map, "PrepareMapBuilding").xPrintLog("sliding screens:").xPrintLog(SlidingScreens).xPrintLog(", shuffle:").xPrintLog(ShuffleRatio).xPrintLog(", blobs map:").xPrintLog(blobsMapSize).xPrintLog(", blob size:").xPrintLog(blobsViewSize).xPrintLn();
				}
			}
		}
		#endregion

		//
		//..........................................................
		//
		#region Building Blobs

		private Vector2 heightSmoothRatio = new Vector2();

		/// <summary>
		/// Budget costs charged per visited grid point, by outcome; see the chunk size fields.
		/// </summary>
		private float buildBlobsChunkUnit_ColorAlphaLimit = 0.1f;
		private float buildBlobsChunkUnit_NoLayer = 0.4f;
		private float buildBlobsChunkUnit_Blob = 1f;

		/// <summary>
		/// Colors sprite position at load, restored by ClearMap; its z also places the view.
		/// </summary>
		private Vector3 colorsOriginialPos = new Vector3();

		private float colorsTransparencyLimit = 1f;

		/// <summary>
		/// Border width in pixels on each side (sliding mode only); positions inside it are
		/// mirrored back into the image.
		/// </summary>
		private Vector2 colorsMirroringPixelBorder = new Vector2();
		private Vector2 colorsFullPixelSize = new Vector2();
		private Vector2 colorsMovePixelSize = new Vector2();

		/// <summary>
		/// Minus half of colorsViewSize, so grid positions plus this offset are centered on the
		/// sprite.
		/// </summary>
		private Vector3 colorsViewOffset = new Vector3();
		private Vector3 colorsViewPos = new Vector3();
		private Vector3 colorsViewSize = new Vector3();

		private Vector2 colorsMoveViewSize = Vector2.zero;
		private Vector2 colorsMirroringViewBorder = new Vector2();

		private float colorsFitScale = 1f;
		private Vector3 colorsSpritePos = new Vector3();
		private Vector3 colorsSpriteScale = new Vector3();

		/// <summary>
		/// Start of the cropped area inside the source image, added to every sampled pixel
		/// position.
		/// </summary>
		private Vector2 colorsPixelOffset = new Vector2();
		private Vector2 colorsPixelSize = new Vector2();
		/// <summary>
		/// Pixels per view unit; view distances are multiplied by it to address pixels.
		/// </summary>
		private float colorsPixelScaleFromView = 1f;

		private BsMapPixels heightPixels = null;

		private BsMapPixels clearLayerPixels = null;
		private bool clearLayerWasDefined = false;

		private int blobsMapLength = 0;
		private int blobsMapWidth = 0;
		private int blobsMapHeight = 0;

		private Vector2 blobsMapSize = new Vector2();
		private Vector2 blobsMapCenter = new Vector2();
		private int blobsRandomMapLength = 1;
		private Vector3 blobsViewDistance = new Vector3();
		private Vector3 blobsViewSize = new Vector3();
		private Vector2 blobsShaderSize = Vector2.one;

		/// <summary>
		/// Builds a half-resolution height map. Every horizontal run of opaque pixels adds a
		/// semicircle profile scaled by the x ratio, and every vertical run one scaled by the y
		/// ratio. For a 4-pixel run the values are about 1.32, 1.94, 1.94 and 1.32 times the ratio.
		/// </summary>
		private BsMapPixels CreateHeightMapByPixels(BsMapPixels sourcePixels)
		{
			if (sourcePixels == null) {
				return new BsMapPixels(this);
			}
			if (!sourcePixels.IsValid) {
				return new BsMapPixels(this);
			}
	
			int sourcePixelWidth = sourcePixels.Width/2;
			int sourcePixelHeight = sourcePixels.Height/2;

			float[] heightPowerByXY = new float[sourcePixelWidth*sourcePixelHeight];
			for (int a = 0; a < heightPowerByXY.Length; a++) {
				heightPowerByXY[a] = 0f;
			}
			Color32[] sourceColors = sourcePixels.CopyPixels(null, sourcePixelWidth, sourcePixelHeight);

			// Dividing by half the larger side makes a run across the whole image add about the
			// full ZSmoothRatio at its middle.
			float fitSize = Mathf.Max(sourcePixelWidth/2f, sourcePixelHeight/2f);
			float smoothRatioX = ZSmoothRatio.x/fitSize;
			float smoothRatioY = ZSmoothRatio.y/fitSize;

			for (int mainSide = 0; mainSide <= 1; mainSide++) {
				int sideMax = (mainSide == 1 ? sourcePixelHeight : sourcePixelWidth);
				float smoothRatio = (mainSide == 1 ? smoothRatioX : smoothRatioY);
				if (smoothRatio == 0f) {
					continue;
				}

				for (int sideIndex = 0; sideIndex < sideMax; sideIndex++) {
					int run = (mainSide == 1 ? sideIndex*sourcePixelWidth : sideIndex);
					int cmax = (mainSide == 1 ? sourcePixelWidth : sourcePixelHeight);
					int add = (mainSide == 1 ? 1 : sourcePixelWidth);
					for (int c = 0; c < cmax; ) {
						Color color = sourceColors[run + c * add];
						c++;
						if (color.a <= colorsTransparencyLimit) {
							continue;
						}

						int end = c;
						while (end < cmax) {
							color = sourceColors[run + end * add];
							if (color.a <= colorsTransparencyLimit) {
								break;
							}
							end++;
						}

						// Half-pixel bounds make the semicircle radius half the run length,
						// centered on the run; cc starts at the first opaque pixel of the run.
						float rr1 = c - 0.5f;
						float rr2 = end - 0.5f;
						float rMid = (rr1 + rr2) / 2f;
						float rmidr = (rr2 - rr1 + 1) / 2f;
						int cc = c - 1;
						for (float r = rr1; r <= rr2; r++) {
							float rc = Mathf.Abs(r - rMid);
							float rcR = rmidr * rmidr - rc * rc;
							if (rcR <= 0f) {
								rcR = 0f;
							}
							float rcAcR = Mathf.Sqrt(rcR);

							heightPowerByXY[run + cc * add] += rcAcR*smoothRatio;
							cc++;
						}

						c = end;
					}
				}
			}

			// Heights are normalized against the sum of both ratios. With ratios 1 and 1, a sum of
			// 2 gives 1, 1 gives 0.5 and 0 gives 0; any positive height is opaque.
			float sumOfRatios = ZSmoothRatio.x + ZSmoothRatio.y;
			float minOfRatios = Mathf.Min(1f, Mathf.Max(ZSmoothRatio.x, ZSmoothRatio.y));

			for (int run = 0; run < heightPowerByXY.Length; run++) {
				float useHeight = (sumOfRatios > 0f ? (1f - ((sumOfRatios - heightPowerByXY[run])/sumOfRatios)*minOfRatios) : 1f);
				byte heightToByte = (byte)Mathf.RoundToInt(useHeight*255f);
				byte blToByte = (useHeight > 0f ? (byte)255 : (byte)0);
				sourceColors[run] = new Color32(heightToByte, heightToByte, heightToByte, blToByte);
			}

			return new BsMapPixels(this, sourceColors, sourcePixelWidth, sourcePixelHeight);
		}

		/// <summary>
		/// Converts a view position to a pixel position. Inside a mirroring border, the overshoot
		/// is scaled by 2 times a position-keyed pseudo-random factor and reflected back inside.
		/// With a 100 border and width 200, a pixel x of 350 and factor 0.5 samples 150. The view
		/// position gets the same change when isTextureOrPosOffset is false.
		/// </summary>
		private Vector2 BuildMap_GetPixelPosAtViewPos(Vector2 viewPos, BsMapPixels pixels, bool isTextureOrPosOffset = true)
		{
			if (pixels == null) {
				return Vector2.zero;
			}
			if (!pixels.IsValid) {
				return Vector2.zero;
			}

			Vector2 pixelPos = (viewPos - (Vector2)colorsViewOffset) * colorsPixelScaleFromView;
			float px = pixelPos.x;
			float py = pixelPos.y;

			float xx = colorsPixelSize.x;
			float yy = colorsPixelSize.y;
			float xm = colorsMirroringPixelBorder.x;
			float ym = colorsMirroringPixelBorder.y;
			if (xm > 0) {
				float xOut = 0f;
				if (px < xm) {
					xOut = px - xm;
				} else if (px < xx + xm) {
					px -= xm;
				} else {
					xOut = px - (xx + xm);
				}

				if (xOut != 0f) {
					float xOutOld = xOut;
					xOut = xOut * 2f * GetRandomByMirroringOnBorder(pixelPos, 123);
					viewPos.x += (xOut - xOutOld) / colorsPixelScaleFromView;
	
					if (xOut < 0f) {
						px = -xOut;
					} else {
						px = xx - xOut;
					}
				}
			}
			if (ym > 0) {
				float yOut = 0f;
				if (py < ym) {
					yOut = py - ym;
				} else if (py < yy + ym) {
					py -= ym;
				} else {
					yOut = py - (yy + ym);
				}

				if (yOut != 0f) {
					float yOutOld = yOut;
					yOut = yOut * 2f * GetRandomByMirroringOnBorder(pixelPos, 123);
					viewPos.y += (yOut - yOutOld) / colorsPixelScaleFromView;

					if (yOut < 0f) {
						py = -yOut;
					} else {
						py = yy - yOut;
					}
				}
			}

			if (isTextureOrPosOffset) {
				return new Vector2(px, py) + colorsPixelOffset;
			} else {
				return viewPos;
			}
		}

		/// <summary>
		/// Rescales positions for wrappers of a different size than the colors pixels (such as the
		/// half-size height map), then truncates and clamps to the edge.
		/// </summary>
		private Color BuildMap_GetPixelColor(BsMapPixels pixels, Vector2 pixelsPos)
		{
			if (pixels == null) {
				return Color.clear;
			}
			if (!pixels.IsValid) {
				return Color.clear;
			}

			if (pixels.Width != colorPixels.Width) {
				pixelsPos.x *= (float)pixels.Width/(float)colorPixels.Width;
			}
			if (pixels.Height != colorPixels.Height) {
				pixelsPos.y *= (float)pixels.Height/(float)colorPixels.Height;
			}
			
			int pixX = (int)(pixelsPos.x);
			int pixY = (int)(pixelsPos.y);
	
			if (pixX < 0) {
				pixX = 0;
			} else if (pixX >= pixels.Width) {
				pixX = pixels.Width-1;
			}
			if (pixY < 0) {
				pixY = 0;
			} else if (pixY >= pixels.Height) {
				pixY = pixels.Height-1;
			}
	
			return pixels.SourcePixels[pixX + pixY * pixels.SourcePixelsWidth];
		}

		/// <summary>
		/// Like the overload above, but the coordinates are used as given, without rescaling to the
		/// wrapper's size.
		/// </summary>
		private Color BuildMap_GetPixelColor(BsMapPixels pixels, float px, float py)
		{
			if (pixels == null) {
				return Color.clear;
			}
			if (!pixels.IsValid) {
				return Color.clear;
			}

			int pixX = (int)(px);
			int pixY = (int)(py);
	
			if (pixX < 0) {
				pixX = 0;
			} else if (pixX >= pixels.Width) {
				pixX = pixels.Width-1;
			}
			if (pixY < 0) {
				pixY = 0;
			} else if (pixY >= pixels.Height) {
				pixY = pixels.Height-1;
			}

			return pixels.SourcePixels[pixX + pixY * pixels.SourcePixelsWidth];
		}

		/// <summary>
		/// View position to color, through the mirrored pixel mapping.
		/// </summary>
		private Color BuildMap_GetPixelColorAtViewPos(Vector3 viewPos, BsMapPixels pixels)
		{
			if (pixels == null) {
				return Color.clear;
			}
			if (!pixels.IsValid) {
				return Color.clear;
			}

			Vector2 pixelPos = BuildMap_GetPixelPosAtViewPos(viewPos, pixels);

			return BuildMap_GetPixelColor(pixels, pixelPos);
		}

		/// <summary>
		/// Averages two entries of the shuffled map picked from the position sum; the result is
		/// repeatable for the same shuffle.
		/// </summary>
		public int GetRandomByMirroringOnBorder(int mx, int my, int f)
		{
			int a = mx + my; 
			if (a < 0) {
				a = -a; 
			}
			return (blobsRandomMap[(a + f*13)%blobsRandomMapLength] + blobsRandomMap[(a + f*7)%blobsRandomMapLength]) / 2;
		}

		/// <summary>
		/// Same idea, normalized by the map length into 0..1; the mirroring code doubles it to a
		/// 0..2 factor.
		/// </summary>
		public float GetRandomByMirroringOnBorder(Vector2 pos, int f)
		{
			int a = Mathf.CeilToInt(Mathf.Abs(pos.x + pos.y));
			if (a < 0) {
				a = -a; 
			}
			return (float)((blobsRandomMap[(a + f*13)%blobsRandomMapLength] + blobsRandomMap[(a + f*7)%blobsRandomMapLength]) / 2) / (float)blobsRandomMapLength;
		}

		/// <summary>
		/// Writes one blob's triangle into its layer mesh. All three vertices take the blob
		/// position; UV1 gives each corner of an equilateral triangle whose inscribed circle has
		/// radius 0.5 around (0.5, 0.5), plus the blob size. UV2 carries the sliding parameters,
		/// and the colors are either white, one color on all corners, or one color per corner.
		/// </summary>
		private void RefreshOnBlobLayer(BsMapLayer layer, BsBlob blob, BsBlobLayer ly)
		{
			if (ly.VIndex < 0) {
				return;
			}

			MeshSprite mesh = null;
			int index = -1;
			if (!layer.Mesh.GetMeshAndVertex(out mesh, out index, ly.VIndex)) {
				return;
			}

			List<Vector4> uv1 = mesh.GetUV1s;
			uv1[index] = new Vector4(0.5f, -0.5f, blobsShaderSize.x, blobsShaderSize.y);
			uv1[index+1] = new Vector4(0.5f + 0.5f * Sqrt3, 1, blobsShaderSize.x, blobsShaderSize.y);
			uv1[index+2] = new Vector4(0.5f + -0.5f * Sqrt3, 1, blobsShaderSize.x, blobsShaderSize.y);

			List<Vector4> uv2 = mesh.GetUV2s;
			uv2[index] = ly.UV2;
			uv2[index+1] = ly.UV2;
			uv2[index+2] = ly.UV2;

			float vx = ly.VPos.x;
			float vy = ly.VPos.y;
			float vz = ly.VPos.z;

			List<Vector3> vertices = mesh.GetVertices;

			vertices[index] = new Vector3(vx, vy, vz);
			vertices[index+1] = new Vector3(vx, vy, vz);
			vertices[index+2] = new Vector3(vx, vy, vz);

			List<Color> colors = mesh.GetColors;
			if (ly.ColorsCount <= 0) {
				colors[index] = Color.white;
				colors[index+1] = Color.white;
				colors[index+2] = Color.white;
			} else if (ly.ColorsCount == 1) {
				colors[index] = ly.Colors[0];
				colors[index+1] = ly.Colors[0];
				colors[index+2] = ly.Colors[0];
			} else {
				for (int c = 0; c < ly.ColorsCount; c++) {
					colors[index+c] = ly.Colors[c];
				}
			}
		}
		#endregion
		#region Operating Map

		/// <summary>
		/// Stores the side frames and refits the mask right away if the masked clear layer already
		/// exists.
		/// </summary>
		public void SetClearLayerSides(BsFrameTransform clearLeftSideFrameTransform, BsFrameTransform clearRightSideFrameTransform)
		{
			mClearLeftSideFrameTransform = clearLeftSideFrameTransform;
			mClearRightSideFrameTransform = clearRightSideFrameTransform;
			FitClearLayerSides();
		}

		/// <summary>
		/// Finds where the inner edges of the left and right frames fall across the masked clear
		/// layer in 0..1. For example, 0.2 and 0.8 stretch the mask width by MaskSize.x / 0.6 and
		/// shift it by 0.2 of that. Vertically, a fixed 1.1 scale and 0.05 offset are used.
		/// </summary>
		private void FitClearLayerSides()
		{
			if (mClearLayerMasked == null || mClearLeftSideFrameTransform == null || mClearRightSideFrameTransform == null) {
				return;
			}

			if (GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect) {
				if (Game.Game.DefaultMapClearMaskedLayerMaterialForClearFlagsImageEffect != null) {
					mClearLayerMasked.Material = Game.Game.DefaultMapClearMaskedLayerMaterialForClearFlagsImageEffect;
				} else if (Game.Game.DefaultMapClearMaskedLayerMaterial != null) {
					mClearLayerMasked.Material = Game.Game.DefaultMapClearMaskedLayerMaterial;
				}
			} else if (Game.Game.DefaultMapClearMaskedLayerMaterial != null) {
				mClearLayerMasked.Material = Game.Game.DefaultMapClearMaskedLayerMaterial;
			}

			Rect bounds = new Rect();
			bounds.width = clearLayerPixels.Width * GameInfo.PixelUnit * mClearLayerMasked.transform.lossyScale.x;
			bounds.height = clearLayerPixels.Height * GameInfo.PixelUnit * mClearLayerMasked.transform.lossyScale.y;
			bounds.x = mClearLayerMasked.transform.position.x - bounds.width / 2f;
			bounds.y = mClearLayerMasked.transform.position.y - bounds.height / 2f;

			float left = (mClearLeftSideFrameTransform.CanvasRect.xMax - bounds.min.x) / bounds.size.x;
			float right = (mClearRightSideFrameTransform.CanvasRect.xMin - bounds.min.x) / bounds.size.x;

			Vector2 fromSize;
			fromSize.x = GameInfo.MaskSize.x/(right-left);
			fromSize.y = GameInfo.MaskSize.y/1.1f;

			Vector2 fromOffset;
			fromOffset.x = GameInfo.MaskOffset.x - left*fromSize.x;
			fromOffset.y = GameInfo.MaskOffset.y + 0.05f*fromSize.y;

			mClearLayerMasked.SetShaderTex(AnySprite.ShaderProps.MaskTex, GameInfo.MaskClearSprite.SpriteTexture);
			mClearLayerMasked.SetShaderTexUV(AnySprite.ShaderProps.MaskTex, fromOffset, fromSize);
			mClearLayerMasked.SetShaderTexUV(AnySprite.ShaderProps.MainClip, Vector2.zero, Vector2.one);

			RefreshMap();
		}
		#endregion
		//
		//..........................................................
		//
		#region Callbacks

		protected override void OnComponentIsLoaded()
		{
			// Nothing beyond the base loading is needed here.
			base.OnComponentIsLoaded();
		}

		/// <summary>
		/// Performance changes are refused while a build has started, so the build keeps its
		/// frame-rate setting.
		/// </summary>
		public bool OnPerformanceIsChanging(BsGlobals.PerformanceSettings newPerformance)
		{
			return !buildIsStarted;
		}

		public void OnPerformanceIsTerminated()
		{
		}

		/// <summary>
		/// Building blobs runs at 60 frames per second; any other setting restores the default
		/// frame rate.
		/// </summary>
		public void OnPerformanceIsChanged(BsGlobals.PerformanceSettings newPerformance)
		{
			if (newPerformance == BsGlobals.PerformanceSettings.BuildingBlobs) {
				BsGlobals.Current.SetFrameRate(this, 60);
			} else {
				BsGlobals.Current.SetDefaultFramerate(this);
			}
		}
		#endregion
		//
		//..........................................................
		//
		#region Public Methods

		public void BuildMap_Begin()
		{
			// Switches performance to blob building before preparing, then resets every counter,
			// budget and index, so measuring starts from a clean state.
			buildIsStarted = true;
			buildIsFinished = false;
			BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.BuildingBlobs);
	
			PrepareMapBuilding();
			BuildMap_ResetCollecting();
			buildBlobsMapIndex = 0;
			buildBlobsCounter = 0;
			buildCollectedSize = 0f;
			buildCollectedTime = 0f;
			buildCollectedUpdateTime = 0f;
			buildSoftChunkSize = buildSoftChunkSizeMin;
			buildHardChunkSize = buildHardChunkSizeMin;
		}

		/// <summary>
		/// An unfinished build is discarded by ClearMap; a finished one gets its meshes finalized
		/// and the map refreshed. Either way, the build flag is cleared.
		/// </summary>
		public void BuildMap_End()
		{
			if (!buildIsStarted) {
				return;
			}
	
			if (!buildIsFinished) {
				ClearMap();
				buildIsStarted = false;
				return;
			}

			if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
				Game.xPrintLog(BsGame.xLogs.Map, "BuildMap_End").xPrintLog("Successful, blobs:").xPrintLog(buildBlobsCounter).xPrintLog(", map index:").xPrintLog(buildBlobsMapIndex).xPrintLn();
			}
		
			FinishMapBuilding();

			RefreshMap();

			buildIsStarted = false;
		}

		private void BuildMap_ResetCollecting()
		{
			buildCollectedSize = 0f;
			buildCollectedTime = 0f;
			buildFirstRealTime = Time.realtimeSinceStartup;
			buildCollectedUpdateTime = 0f;
		}

		/// <summary>
		/// Uses the larger of summed frame times and real time since reset, so a slow frame is
		/// counted even when the frame time passed in is small.
		/// </summary>
		private void BuildMap_CollectTime(float time)
		{
			if (!buildIsStarted) {
				return;
			}
	
			buildCollectedUpdateTime += time;

			float realtimeNow = Time.realtimeSinceStartup;

			float realDiff = realtimeNow - buildFirstRealTime;

			buildCollectedTime = Mathf.Max(buildCollectedUpdateTime, realDiff);
		}

		/// <summary>
		/// Builds hard chunks while it measures throughput. After 0.2 s, or when building ends, it
		/// sets soft = units per 0.01 s and hard = units per 0.07 s, clamped. For example, 20000
		/// units in 0.2 s is 100000 per second, giving soft 1000 and hard 7000. It returns false
		/// once measuring is over.
		/// </summary>
		public bool BuildMap_Measuring(float time)
		{
			if (!buildIsStarted) {
				return false;
			}

			if (!buildIsFinished) {
				BuildMap_CollectTime(time);
			}
	
			if (buildIsFinished || buildCollectedTime >= buildChunkStepTime) {

				buildSoftChunkSize = buildCollectedSize * (buildSoftChunkTime / buildCollectedTime);
				if (buildSoftChunkSize < buildSoftChunkSizeMin) {

					buildSoftChunkSize = buildSoftChunkSizeMin;
				}

				buildHardChunkSize = Mathf.Clamp(buildHardUpdateTimeMin * (buildCollectedSize / buildCollectedTime), buildHardChunkSizeMin, buildHardChunkSizeMax);

				if (Game.xIsLog && (Game.xLog & BsGame.xLogs.Map) != 0) {
					Game.xPrintLog(BsGame.xLogs.Map, "BuildMap_Measuring").xPrintLog("isFinished:").xPrintLog(buildIsFinished).xPrintLog(", collected:").xPrintLog(buildCollectedSize).xPrintLog(", time:").xPrintLog(buildCollectedTime).xPrintLog(", hard:").xPrintLog(buildHardChunkSize).xPrintLog(", soft:").xPrintLog(buildSoftChunkSize).xPrintLn();
				}

				BuildMap_ResetCollecting();

				return false;
			}
	
			float partialChunkSize = buildHardChunkSize;
			buildIsFinished = !BuildChunkInMap(ref partialChunkSize, ref buildBlobsMapIndex);
			// Consumed units are the starting budget minus what remains; the remainder can go
			// below 0 by the cost of the last point, which is counted too.
			buildCollectedSize += (buildHardChunkSize - partialChunkSize);

			if (buildIsFinished) {
				return true;
			}
	
			// A quick frame grows the hard chunk by 1.5 times, up to the maximum, while measuring
			// continues.
			if (time <= buildHardUpdateTimeMin) {
				buildHardChunkSize *= buildHardChunkSizeInc;
				if (buildHardChunkSize > buildHardChunkSizeMax) {
					buildHardChunkSize = buildHardChunkSizeMax;
				}
			}
	
			return true;
		}

		/// <summary>
		/// A frame of 0.034 s or longer shrinks the soft chunk by 10%, so 1000 becomes 900, but
		/// never below 50.
		/// </summary>
		private bool BuildMap_ProcessSoft(float time)
		{
			if (!buildIsStarted) {
				return false;
			}

			if (buildIsFinished) {
				return false;
			}
	
			BuildMap_CollectTime(time);
	
			float partialChunkSize = buildSoftChunkSize;
			buildIsFinished = !BuildChunkInMap(ref partialChunkSize, ref buildBlobsMapIndex);
			buildCollectedSize += (buildSoftChunkSize - partialChunkSize);

			if (buildIsFinished) {
				return false;
			}

			if (time >= buildSoftUpdateTimeMax) {
				buildSoftChunkSize *= buildSoftChunkSizeDec;
				if (buildSoftChunkSize < buildSoftChunkSizeMin) {
					buildSoftChunkSize = buildSoftChunkSizeMin;
				}
			}

			return true;
		}

		/// <summary>
		/// Spends a fixed hard budget each frame; returns false when the map is complete.
		/// </summary>
		private bool BuildMap_ProcessHard(float time)
		{
			if (!buildIsStarted) {
				return false;
			}

			if (buildIsFinished) {
				return false;
			}
	
			float partialChunkSize = buildHardChunkSize;
			buildIsFinished = !BuildChunkInMap(ref partialChunkSize, ref buildBlobsMapIndex);

			return !buildIsFinished;
		}

		/// <summary>
		/// Walks the shuffled grid from blobIndex, charging each visited point by outcome. It
		/// returns true when the budget runs out with points left, and false when every point has
		/// been visited.
		/// </summary>
		private bool BuildChunkInMap(ref float chunkSize, ref int blobIndex)
		{
			if (!IsValid) {
				return false;
			}

			// One blob and blob layer are reused for every point; their values are copied into the
			// mesh by RefreshOnBlobLayer.
			BsBlob blob = new BsBlob();
			BsBlobLayer layer = new BsBlobLayer();
			blob.Layers.Add(layer);

			if (blobIndex < 0) {
				blobIndex = 0;
			}

			float unitUsage = 0f;
			// The cost of the previous point is deducted at the top of the loop, so every continue
			// below still pays the unitUsage set before it.
			for ( ; blobIndex < blobsRandomMapLength; ) {
				chunkSize -= unitUsage;
				unitUsage = 0f;
				if (chunkSize <= 0f) {
					return true;
				}

				int mapIndex = blobsRandomMap[blobIndex]%blobsMapLength;
				blobIndex++;

				int mapIndexX = mapIndex%blobsMapWidth;
				int mapIndexY = mapIndex/blobsMapWidth;

				// The shuffled entry at this grid cell, divided by the map length, serves as the
				// blob's repeatable random depth in 0..1.
				float depthRandom = (float)blobsRandomMap[mapIndexX + mapIndexY * blobsMapWidth]/(float)blobsRandomMapLimit;

				float posX = mapIndexX;
				float posY = mapIndexY;

				if (MapPosRandom != 0f) {
					posX += Random.RangeAround(0f, MapPosRandom, -1f, 1f);
					posY += Random.RangeAround(0f, MapPosRandom, -1f, 1f);
				}
				// Odd rows shift by half a cell to form the hexagonal layout.
				if (BlobsHexaHeightRatio < 1.0f && (mapIndexY & 1) != 0) {
					posX += 0.5f;
				}

				Vector3 isoViewPos = new Vector3();
				isoViewPos.x = blobsViewDistance.x * (posX + 0.5f);
				isoViewPos.y = blobsViewDistance.y * (posY + 0.5f);
				isoViewPos += colorsViewOffset;

				// A point rejected here for transparency costs the smallest unit.
				unitUsage = buildBlobsChunkUnit_ColorAlphaLimit;

				Vector2 screenPos = BuildMap_GetPixelPosAtViewPos(isoViewPos, colorPixels);

				Color color = BuildMap_GetPixelColor(colorPixels, screenPos);

				if (color.a <= colorsTransparencyLimit) {
					continue;
				}

				color.a = 1f; // NOTE: clear to 1, after transparency

				float useZRange = ZMultiplier;
				Vector2 useHeightSmoothRatio = ZSmoothRatio;

				// Height scales the usable depth by its gray level; transparent height pixels or a
				// depth factor of 0.005 or less produce no blob.
				if (heightPixels.IsValid) {
					Color colorFromHeight = BuildMap_GetPixelColor(heightPixels, screenPos);
					if (colorFromHeight.a <= colorsTransparencyLimit) {
						continue;
					}
	
					useZRange *= (colorFromHeight.r + colorFromHeight.g + colorFromHeight.b)/3f;
					if (useZRange <= 0.005f) {
						continue;
					}
	
					useHeightSmoothRatio = heightSmoothRatio;
				}

				// Sliding mode uses a flat radius of half the grid width. Rotation mode uses a
				// sphere-like radius: with smoothing (1, 1) and a point halfway to the edge on x,
				// 1 - 0.25 gives sqrt(0.75) times the half width. Points with 0.03 or less are
				// dropped.
				float pointTotRadiusR;
				if (IsZSliding) {
					pointTotRadiusR = blobsMapSize.x / 2f;
				} else {
					Vector2 usedMapSize = blobsMapSize*0.51f;

					Vector2 pointSmoothed;
					pointSmoothed.x = (posX - blobsMapCenter.x) / usedMapSize.x * useHeightSmoothRatio.x;
					pointSmoothed.y = (posY - blobsMapCenter.y) / usedMapSize.y * useHeightSmoothRatio.y;

					pointTotRadiusR = 1f - pointSmoothed.sqrMagnitude;
					if (pointTotRadiusR <= 0.03f) {
						continue;
					}
	
					pointTotRadiusR = Mathf.Sqrt(pointTotRadiusR) * blobsMapSize.x / 2f;
				}

				// The layer sprite, when valid, decides which layer receives the blob; otherwise
				// the blob's own color does.
				Color startPoint = layerPixels.IsValid ? BuildMap_GetPixelColor(layerPixels, screenPos) : color;

				// Depth coloring replaces the random depth with the brightness band's start plus a
				// random share of DepthColorRandomizer.
				if (IsZSliding && Game.IsDepthColoring) {
					float pkcTmp = Mathf.Clamp01((color.r + color.g + color.b)/3f);

					int colorNum = Mathf.FloorToInt(pkcTmp*deptColoringColorNumber);
					if (colorNum < 0) {
						colorNum = 0;
					} else if (colorNum >= deptColoringColorNumber) {
						colorNum = 255;
					}

					depthRandom = Mathf.Clamp01(depthColoringZOffsetByColor[colorNum] + depthRandom * DepthColorRandomizer);
				}

				// Depth runs from ZSlidingMin to maxOut, lowered by the height factor. With
				// ZSlidingMin 0.25 and depthRandom 0.5, depth is 0.625. depthLimited then spans 1
				// to maxOut / ZSlidingMin, here 1 to 4.
				if (IsZSliding) {
					float maxOut = 1f;
					if (useZRange != 1f) {
						maxOut = (maxOut - ZSlidingMin) * useZRange + ZSlidingMin;
					}

					float depth = depthRandom * (maxOut - ZSlidingMin) + ZSlidingMin;
					layer.MapZ = blobsMapCenter.x - depth * pointTotRadiusR;

					float depthCircled = (depth - ZSlidingMin)/(maxOut - ZSlidingMin);
					depthCircled = Mathf.Clamp01(Common.Toolkit.ExpRatio(depthCircled, 1f));
					float depthLimited = depthCircled * ((maxOut - ZSlidingMin) / ZSlidingMin) + 1f;
					float depthLimited1 = Mathf.Floor(depthLimited);
	
					if (Game.IsDepthColoring) {
						// Blobs with depthLimited below 2 always use the expanded layer size;
						// deeper ones take it only when a position- and depth-based test passes,
						// and otherwise repeat within the base size.
						bool isFitRanged = depthLimited1 < 2f ? true : ((posX + posY + depthCircled) * 137.27f) % depthLimited <= 1.75f;
						Vector2 layerByDepth = colorsMoveViewSize;
	
						if (isFitRanged) {
							float orderExpand = (depthLimited > 1f ? depthLimited : 1f);
							layer.VSlidingSize = colorsMoveViewSize * orderExpand;
							layer.VSlidingSpeed = orderExpand / depthLimited;
							layer.VSlidingRepeat = (depthRandom * 100f) % 1f;
							layerByDepth = layer.VSlidingSize;
						} else {
							layer.VSlidingSize = colorsMoveViewSize;
							layer.VSlidingSpeed = depthLimited;
							layer.VSlidingRepeat = depthLimited/depthLimited1;
							layerByDepth = layer.VSlidingSize * layer.VSlidingRepeat;
						}
	
						// Blobs that fall outside their layer's area after centering are dropped.
						Vector2 posIso = (Vector2)isoViewPos + layerByDepth/2f;
	
						if (posIso.x < 0f || posIso.x > layerByDepth.x ||
							posIso.y < 0f || posIso.y > layerByDepth.y) {
							continue;
						}
					} else {
						// Without depth coloring, the repeat is a random negative value and the
						// size is the full view scaled by speed over its whole part.
						layer.VSlidingSpeed = depthLimited;
						layer.VSlidingRepeat = -Random.Range(0.1f, 1f);
						layer.VSlidingSize = colorsViewSize * (layer.VSlidingSpeed / depthLimited1);
					}

				} else {
					// mixed limited layers:
					float mapZ = (depthRandom * 2f - 1f) * pointTotRadiusR;
					// Rotation mode places blobs in depth within plus or minus the sphere radius,
					// scaled by the height factor.
					layer.MapZ = useZRange * mapZ;

					layer.VSlidingRepeat = (depthRandom * 100f) % 1f;
				}

				// Picks the layer by hue, jittered by plus or minus ColorRandom. The first layer
				// whose range contains it wins; a range whose max is below its min wraps, so with
				// 0.9 to 0.1 a hue of 0.95 matches. Non-exclusive layers that miss are fallbacks,
				// and the one with the smaller distance to its farther range edge is kept.
				BsMapLayer fitLayer = null;
				float minRandom = 0f;
				foreach (BsMapLayer lyr in Layers) {
					Color basePoint = startPoint;

					if (basePoint.a == 0f) {
						continue;
					}

					Common.HSBColor hsbPoint = new Common.HSBColor(basePoint);
					float hueMove = Common.Toolkit.GetAngle360((hsbPoint.h + Random.Range(-lyr.ColorRandom, lyr.ColorRandom)) * 360f)/360f;

					if (lyr.HSBColorMax.h < lyr.HSBColorMin.h) {
						if (hueMove < lyr.HSBColorMax.h || hueMove > lyr.HSBColorMin.h) {
							fitLayer = lyr;
							break;
						}
					} else {
						if (hueMove >= lyr.HSBColorMin.h && hueMove <= lyr.HSBColorMax.h) {
							fitLayer = lyr;
							break;
						}
					}

					if (lyr.ColorIsExclusive) {
						continue;
					}
					
					float lMin = Mathf.Max(Mathf.Abs(hueMove - lyr.HSBColorMin.h), Mathf.Abs(hueMove - lyr.HSBColorMax.h));
					if (lMin < minRandom || fitLayer == null) {
						fitLayer = lyr;
						minRandom = lMin;
						continue;
					}
				}
				// A point with no matching layer costs 0.4 units and makes no blob.
				if (fitLayer == null) {
					unitUsage = buildBlobsChunkUnit_NoLayer;
					continue;
				}

				unitUsage = buildBlobsChunkUnit_Blob;

				blob.MapX = posX;
				blob.MapY = posY;

				Vector3 toFitPos = (Vector3)BuildMap_GetPixelPosAtViewPos(isoViewPos, colorPixels, false) - isoViewPos;

				layer.VIndex = -1;
				// Gradient blobs sample three neighbours at the triangle corners. Each is blended
				// toward the center color by 1 - 0.8 * alpha, so an opaque neighbour keeps 80% of
				// its own color; a transparent one becomes the center color with alpha 0.
				if (fitLayer.IsGradientColor) {
					layer.ColorsCount = 3; // NOTE: up-right-left
					if (layer.Colors.Length < 3) {
						layer.Colors = new Color[layer.ColorsCount];
					}

					float nextAlpha = 1f;
					float halfUnitX = blobsViewDistance.x * colorsPixelScaleFromView / 2f;
					float halfUnitY = blobsViewDistance.y * colorsPixelScaleFromView / Sqrt3;
					float doubleY = halfUnitY / 2f;

					Color next = BuildMap_GetPixelColor(colorPixels, screenPos.x, screenPos.y - halfUnitY);
					float nextA = next.a;
					if (nextA == 0f) {
						next = color;
					} else {
						next = Color.Lerp(next, color, 1f - nextA*0.8f);
					}
					next.a = nextA * nextAlpha;

					layer.Colors[0] = next;

					next = BuildMap_GetPixelColor(colorPixels, screenPos.x + halfUnitX, screenPos.y + doubleY);
					nextA = next.a;
					if (nextA == 0f) {
						next = color;
					} else {
						next = Color.Lerp(next, color, 1f - nextA*0.8f);
					}
					next.a = nextA * nextAlpha;

					layer.Colors[1] = next;

					next = BuildMap_GetPixelColor(colorPixels, screenPos.x - halfUnitX, screenPos.y + doubleY);
					nextA = next.a;
					if (nextA == 0f) {
						next = color;
					} else {
						next = Color.Lerp(next, color, 1 - nextA*0.8f);
					}
					next.a = nextA * nextAlpha;

					layer.Colors[2] = next;
				} else {
					layer.ColorsCount = 1;
					if (layer.Colors.Length < 1) {
						layer.Colors = new Color[layer.ColorsCount];
					}
					layer.Colors[0] = color;
				}

				Vector3 posAdded = new Vector3();
				// The final vertex position adds BlobPosRandom jitter on all three axes, with
				// depth measured in grid units times blobsViewDistance.z.
				posAdded.x = isoViewPos.x + blobsViewDistance.x * Random.RangeAround(0f, BlobPosRandom, -1f, 1f);
				posAdded.y = isoViewPos.y + blobsViewDistance.y * Random.RangeAround(0f, BlobPosRandom, -1f, 1f);
				posAdded.z = blobsViewDistance.z * (layer.MapZ + Random.RangeAround(0f, BlobPosRandom, -1f, 1f));

				layer.VPos = posAdded;

				// In free rotation, UV2 gets spherical data: distance from the origin, the angle
				// in the x-z plane, and the elevation after undoing that angle.
				if (!IsZSliding && !IsYLocked) {
					layer.VSlidingSpeed = layer.VPos.magnitude;

					Vector2 xy1 = new Vector2(layer.VPos.x, layer.VPos.z);

					layer.VSlidingSize.y = Common.Toolkit.GetAngle(xy1);

					xy1 = Common.Toolkit.Rotate2D(-layer.VSlidingSize.y, xy1);
					layer.VSlidingSize.x = Common.Toolkit.GetAngle(new Vector2(xy1.x, layer.VPos.y));
					layer.VSlidingRepeat = 1f;
				}

				layer.UV2 = new Vector4(layer.VSlidingSize.x, layer.VSlidingSize.y, layer.VSlidingSpeed, layer.VSlidingRepeat);

				layer.VSize = new Vector2(blobsViewSize.x / fitLayer.Mesh.UnitSize.x, blobsViewSize.y / fitLayer.Mesh.UnitSize.y);

				// When the mesh cannot give another triangle, the point is skipped but its blob
				// cost has already been charged.
				if (!fitLayer.Mesh.CreateTriangle(out layer.VIndex)) {
					continue;
				}

				RefreshOnBlobLayer(fitLayer, blob, layer);

				buildBlobsCounter++;
			}
	
			// Every grid point has been visited; callers treat this as the build being complete.
			return false;
		}

		/// <summary>
		/// Finalizes the meshes and puts the clear layers and colors sprite back at their GameInfo
		/// depths. It creates the behind-colors clone once and mirrors the colors sprite's active
		/// state. Setting IsBuilt last enables mixing, sliding and fitting.
		/// </summary>
		private void FinishMapBuilding()
		{
			foreach (BsMapLayer layer in Layers) {
				layer.FinishMesh();
			}
			if (mClearLayerMasked != null) {
				mClearLayerMasked.transform.localPosition = new Vector3(mClearLayerMasked.transform.localPosition.x, mClearLayerMasked.transform.localPosition.y, GameInfo.ZMapClearLayer);
			}
			if (ClearLayer != null) {
				ClearLayer.transform.localPosition = new Vector3(ClearLayer.transform.localPosition.x, ClearLayer.transform.localPosition.y, GameInfo.ZMapClearLayer);
			}
			if (Colors != null) {
				Colors.transform.localPosition = new Vector3(Colors.transform.localPosition.x, Colors.transform.localPosition.y, GameInfo.ZMapColors);

				if (colorsBehindSprite == null) {
					colorsBehindSprite = Common.Toolkit.InstantiateAndLoad(Colors, transform);
					colorsBehindSprite.gameObject.SetActive(true);
					colorsBehindSprite.transform.localPosition = new Vector3(Colors.transform.localPosition.x, Colors.transform.localPosition.y, GameInfo.ZMapColorsBehind);
					colorsBehindSprite.gameObject.SetActive(Colors.gameObject.activeSelf);
				}
			}
			IsBuilt = true;
		}
		#endregion
	}
}
