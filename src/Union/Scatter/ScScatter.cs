/*
 * Scatters scaled, rotated copies of source units over the area of this object's renderer bounds,
 * projected onto one of three axis planes. AwakeMap builds an ScMap over that area, with a fine
 * grid 2^FineDividing cells wide, and AwakeUnits and AwakeScattering then allocate the unit lists
 * and a fixed table of random values, so these three must run in that order. Source units register
 * through their own AddToScatter, which leads to OnUnitIsAdded. ScatterAllSources runs to
 * completion in one call. It re-places auto-placing units, sorts the rest into buckets by size
 * step and by hue/saturation bins of an optional filter sprite, and then walks sizes from largest
 * to smallest. At each position it asks the map for a place, instantiates a candidate copy, and
 * keeps it only if the map reports no overlap.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Union.Scatter 
{
	/// <summary>
	/// Subclasses can override OnUnitIsAdded, OnUnitIsRemoved and the two scatter hooks. Set-up
	/// runs through LoadableComponent's awaking and loading callbacks, or directly inside
	/// ScatterAllSources when the application is not playing.
	/// </summary>
	public class ScScatter : LoadableComponent {
		/// <summary>
		/// Each value is the base-2 log of a grid width in cells: D128 = 7 gives 1 &lt;&lt; 7 = 128
		/// cells across the plane.
		/// </summary>
		public enum Dividings { D16 = 4, D32 = 5, D64 = 6, D128 = 7, D256 = 8, D512 = 9, D1024 = 10, D2048 = 11, D4096 = 12 };
		
		/// <summary>
		/// Selects the curve ToScatteringDistribution applies to the linear position. Every curve
		/// maps 0 to 0 and 1 to 1; the non-linear ones keep sizes small over most of the range.
		/// </summary>
		public enum ScatteringDistributions {
			Linear, Logaritmic, LogaritmicFast, Exp, ExpFast, ExpHyper,
		}

		/// <summary>
		/// FineDividing must not be below RoughDividing, or GetDividingsNumber drops to zero or
		/// below and GetDivindingsInOrder throws for every index.
		/// </summary>
		public Dividings FineDividing = Dividings.D128;
		public Dividings RoughDividing = Dividings.D16;

		public enum Planes { xy, zy, xz };
		/// <summary>
		/// Chooses which two world axes form the scatter plane; the remaining axis is filled from
		/// the bounds minimum in the conversion helpers.
		/// </summary>
		public Planes Plane;
		
		public bool IsAutoScatteringAtStart = true;

		public float BorderOnFine;

		/// <summary>
		/// Each entry is a root whose ScUnit children become scatter sources.
		/// </summary>
		public GameObject[] Units;
		/// <summary>
		/// When set, copies are parented here and shifted by this object's offset from the scatter
		/// object after placement.
		/// </summary>
		public GameObject TargetObject;
		
		/// <summary>
		/// Minimum corner of the renderer bounds, expressed in plane coordinates.
		/// </summary>
		private Vector2 offsetOnPlane = Vector2.zero;
		/// <summary>
		/// Plane size; AwakeMap stretches its height so that fine cells are square.
		/// </summary>
		private Vector2 sizeOnPlane = Vector2.zero;
		/// <summary>
		/// Fine grid dimensions in cells; this stays zero until AwakeMap succeeds.
		/// </summary>
		private Vector2 sizeOnFineMap = Vector2.zero;
		/// <summary>
		/// Plane length of one fine cell. With a 10-unit wide plane and 128 cells this is 0.078125.
		/// </summary>
		public float FineUnit { get { return sizeOnPlane.x / sizeOnFineMap.x; } }
		
		/// <summary>
		/// The same seed refills the random table identically and picks the same start index, so
		/// scattering repeats when the other inputs stay the same.
		/// </summary>
		public int ScatteringSeed = 1;
		public int ScatteringSteps = 100;
		public int ScatteringNonPlacedSteps = 5000;
        [MinMaxRange(0, 10f, 1f)]
        public MinMaxRange ScatteringSize = new MinMaxRange(1f, 1f);
		/// <summary>
		/// Number of size buckets; values below 1 are treated as 1.
		/// </summary>
		public int ScatteringSizeStepCounter = 10;

		public ScatteringDistributions ScatteringDistribution;
		public float ScatteringBorderForUnits;
		public bool IsScatteringUnitOnce;

		/// <summary>
		/// Palette entries used are indices ScatteringColorsFirst up to ScatteringColorsFirst +
		/// ScatteringColorsNumber - 1, so that span must fit in the array.
		/// </summary>
		public Color[] ScatteringColors;
		public int ScatteringColorsFirst;
		public int ScatteringColorsNumber;
		/// <summary>
		/// Hue and saturation jitter ranges are given in percent and divided by 100 before use.
		/// </summary>
		public float ScatteringColorHueRange;
		public float ScatteringColorSaturationRange;
		/// <summary>
		/// Matched by substring: a unit is skipped if its FilterName occurs anywhere in this
		/// string.
		/// </summary>
		public string ExcludededFilterNames;
		/// <summary>
		/// Its texture pixels form the color filter map, and BuildColorFiltering replaces the shown
		/// sprite with a quantized copy.
		/// </summary>
		public SpriteRenderer FilterColorSprite;
		
		/// <summary>
		/// The odds area limit is (width × p/100) × (height × p/100). For a 100 × 50 plane at 10
		/// percent that is 10 × 5 = 50 square units of placed area before the odds are rebuilt.
		/// </summary>
		public float OddsMapByPlacingPercent = 10f;
		/// <summary>
		/// The odds grid level is chosen for this percentage of the current unit size.
		/// </summary>
		public float OddsMapResolutionPercentToUnitSize = 10f;
		public int OddsMapByPlacingCounter = 25;
		/// <summary>
		/// Each time the excluded-place count reaches a multiple of this value, the odds are
		/// rebuilt.
		/// </summary>
		public int OddsMapByExcludedCounter = 15;
		
		/// <summary>
		/// Hue and saturation bin counts. Unit masks keep one bit per bin in an int.
		/// </summary>
		public int FilterColorHueMapResolution = 32;
		/// <summary>
		/// Number of bins by which a unit's hue and saturation ranges are widened on each side.
		/// </summary>
		public int FilterColorHueRangeOnMapResolution = 1;
		public int FilterColorSaturationMapResolution = 6;
		public int FilterColorSaturationRangeOnMapResolution = 1;
		/// <summary>
		/// Percent threshold for the relative unit density of a color bin; bins below it borrow
		/// units from neighbouring bins.
		/// </summary>
		public float FilterColorMapUnitsMinRatio = 25f;

		/// <summary>
		/// These four values set the grid that SetCopiedMap gives each source, which limits how
		/// near copies of one unit may be to each other.
		/// </summary>
		public float RepeatingUnitDistanceMin;
		public float RepeatingUnitDistanceMax = 10f;
		public float RepeatingUnitDistanceRatioBySize = 1f;
		public int RepeatingUnitDistanceDivider = 1;
		
		/// <summary>
		/// These three values give the default cap on copies per source when the unit sets no
		/// positive cap of its own.
		/// </summary>
		public int CopyingUnitNumberMinimum = 1;
		public int CopyingUnitNumberMaximum = -1;
		public float CopyingUnitNumberReciprocRatioBySize = 1f;
		
		private ScMap map = null;
		/// <summary>
		/// World minimum corner of the renderer bounds. The conversion helpers use it for the axis
		/// off the plane.
		/// </summary>
		private Vector3 offset;
		private Vector3 size;
		
		/// <summary>
		/// Registered units, both originals and accepted copies. RefreshAll and ScatterAllSources
		/// iterate it.
		/// </summary>
		private List<ScUnit> sourceUnits;
		private List<ScUnit> placedUnits;
		/// <summary>
		/// Four ints per fine cell, sized in AwakeUnits and handed out through
		/// GetMapOverlappingPlaces.
		/// </summary>
		private int[] mapOverlappingPlaces;
		
		/// <summary>
		/// Lets Update start auto scattering on the first frame only.
		/// </summary>
		private bool isFirst = true;

		public bool xIsGizmo = true;
		public bool xIsGizmoDrewOnUnits = true;
		public enum xGizmoDraws { FineMap, Map512, AllMaps, OddsMap, ColorMap };
		public xGizmoDraws xGizmoDraw = xGizmoDraws.AllMaps;

		public float xScatteringProcessPercent = 0f;
		public int xScatteringProcessUnitsStepIndex = -1;
		public float xScatteringProcessPos = 0f;
		public float xScatteringProcessSize = 0f;
		public int xScatteringProcessUnits = 0;
		public int xScatteringProcessUnitsInSelected = 0;
		public bool xScatteringPause = false;
		/// <summary>
		/// Above 0 the scatter phases are logged; at 2 or more each source's copy grid is logged as
		/// well.
		/// </summary>
		public int xDebugLevel = 0;

		private bool mIsScatteringRunning = false;
		
		/// <summary>
		/// Setting true starts a full scatter that returns only when finished; the guard blocks
		/// re-entry while one is running. Setting false while running stops the placement loop at
		/// its next check.
		/// </summary>
		public bool IsScatteringRunning {
			get { return mIsScatteringRunning; }
			set { 
				if (value) {
					if (mIsScatteringRunning)
						return;
					mIsScatteringRunning = true;
					ScatterAllSources();
				} 
				else {
					mIsScatteringRunning = false;
				}
			}
		}
		
		/// <summary>
		/// A pre-filled table of random values. ScatteringRandom walks it cyclically from
		/// randomIndex1.
		/// </summary>
		private float[] randomValues;
		private int randomIndex1;
		private static int randomValuesNumber = 400000;
		private static int randomIndex1Step = 1;
		
		/// <summary>
		/// Takes the bounds from this object's renderer, or from the first child renderer if it has
		/// none.
		/// </summary>
		private void AwakeMap() {
			Renderer _renderer = GetComponent<Renderer>();
			if (_renderer == null) {
				_renderer = GetComponentInChildren<Renderer>();
			}
			if (_renderer != null) {
				offset = _renderer.bounds.min;
				size = _renderer.bounds.size;
				offsetOnPlane = ConvertWorldOffsetToPlane(offset);
				sizeOnPlane = ConvertWorldOffsetToPlane(size);
			}

			// With no renderer or a flat bounds area, map stays null and the conversion helpers
			// return zeros.
			if (sizeOnPlane.x <= 0f || sizeOnPlane.y <= 0f)
				return;

            // Example: a 10 × 3 plane at D128 gives a width of 128 and a height of ceil(128 × 0.3)
            // = ceil(38.4) = 39 cells.
            int fineMapWidth = 1 << (int)FineDividing;
            int fineMapHeight = Mathf.CeilToInt(fineMapWidth * sizeOnPlane.y / sizeOnPlane.x);
			
			sizeOnFineMap = new Vector2(fineMapWidth, fineMapHeight);
            // Continuing the example, the height becomes 10 × 39 / 128 = 3.046875, so each cell is
            // 0.078125 square.
            sizeOnPlane.y = sizeOnPlane.x * sizeOnFineMap.y / sizeOnFineMap.x;
            size = ConvertPlaneOffsetToWorld(sizeOnPlane, 0f);
			
			map = new ScMap(this);
			// The whole area is registered at its center with the adjusted size.
			map.SetByRect(offsetOnPlane + sizeOnPlane * 0.5f, sizeOnPlane, 0f, 0f, false, null, new Rect(), false, null, 0, 0, 0);
		}
		
		/// <summary>
		/// Drops the axis normal to the plane; the zy plane puts world z into x.
		/// </summary>
		public Vector2 ConvertWorldOffsetToPlane(Vector3 worldOffset) {
			if (Plane == Planes.xy)
				return new Vector2(worldOffset.x, worldOffset.y);
			else if (Plane == Planes.zy)
				return new Vector2(worldOffset.z, worldOffset.y);
			else if (Plane == Planes.xz)
				return new Vector2(worldOffset.x, worldOffset.z);
			else
			    return Vector2.zero;
		}
		
		/// <summary>
		/// Returns the Euler component about the plane's normal axis.
		/// </summary>
		public float ConvertWorldAngleToPlane(Vector3 worldEulerAngles) {
			if (Plane == Planes.xy)
				return worldEulerAngles.z;
			else if (Plane == Planes.zy)
				return worldEulerAngles.x;
			else if (Plane == Planes.xz)
				return worldEulerAngles.y;
			else
			    return 0f;
		}

		/// <summary>
		/// Inverse of ConvertWorldOffsetToPlane. The normal axis is taken from the bounds minimum
		/// plus highOffset.
		/// </summary>
		public Vector3 ConvertPlaneOffsetToWorld(Vector2 planeOffset, float highOffset = 0f) {
			if (Plane == Planes.xy)
				return new Vector3(planeOffset.x, planeOffset.y, offset.z + highOffset);
			else if (Plane == Planes.zy)
				return new Vector3(offset.x + highOffset, planeOffset.y, planeOffset.x);
			else if (Plane == Planes.xz)
				return new Vector3(planeOffset.x, offset.y + highOffset, planeOffset.y);
			else
				return Vector3.zero;
		}
		
		public Vector3 ConvertPlaneAngleToWorld(float planeAngle) {
			if (Plane == Planes.xy)
				return new Vector3(0f, 0f, planeAngle);
			else if (Plane == Planes.zy)
				return new Vector3(planeAngle, 0f, 0f);
			else if (Plane == Planes.xz)
				return new Vector3(0f, planeAngle, 0f);
			else
				return Vector3.zero;
		}

		/// <summary>
		/// Floors the relative position into cells. With the plane at x 0..10 and 128 cells, x = 5
		/// gives 64. Points outside the area give negative or out-of-range indices, since nothing
		/// clamps them.
		/// </summary>
		public void ConvertPlanePosToFineMap(out int fineX, out int fineY, Vector2 planePos) {
			if (map == null) {
				fineX = 0;
				fineY = 0;
				return;
			}
			Vector2 offsetRelative = planePos - offsetOnPlane;
			fineX = Mathf.FloorToInt(offsetRelative.x * sizeOnFineMap.x / sizeOnPlane.x);
			fineY = Mathf.FloorToInt(offsetRelative.y * sizeOnFineMap.y / sizeOnPlane.y);
		}
		
		/// <summary>
		/// Rounds up, so a partial cell counts as a whole one: a size of 0.1 at 0.078125 per cell
		/// gives 2.
		/// </summary>
		public void ConvertPlaneSizeToFineMap(out int fineWidth, out int fineHeight, Vector2 planeSize) {
			if (map == null) {
				fineWidth = 0;
				fineHeight = 0;
				return;
			}
			fineWidth = Mathf.CeilToInt(planeSize.x * sizeOnFineMap.x / sizeOnPlane.x);
			fineHeight = Mathf.CeilToInt(planeSize.y * sizeOnFineMap.y / sizeOnPlane.y);
		}

		/// <summary>
		/// Returns the minimum corner of the cell, not its center.
		/// </summary>
		public Vector2 ConvertFineMapPosToPlane(int fineX, int fineY) {
			if (map == null)
				return Vector2.zero;
			float offsetX = (float)fineX * sizeOnPlane.x / sizeOnFineMap.x;
			float offsetY = (float)fineY * sizeOnPlane.y / sizeOnFineMap.y;
			return new Vector2(offsetX, offsetY) + offsetOnPlane;
		}

		public Vector2 ConvertFineMapSizeToPlane(int fineWidth, int fineHeight) {
			if (map == null)
				return Vector2.zero;
			float offsetX = (float)fineWidth * sizeOnPlane.x / sizeOnFineMap.x;
			float offsetY = (float)fineHeight * sizeOnPlane.y / sizeOnFineMap.y;
			return new Vector2(offsetX, offsetY);
		}

		/// <summary>
		/// Example: D128 fine and D16 rough give 7 - 4 + 1 = 4 levels.
		/// </summary>
		public int GetDividingsNumber() {
			int dividingsNumber = (int)FineDividing - (int)RoughDividing + 1;
			return dividingsNumber;
		}
		
		/// <summary>
		/// Index 0 is the fine level and each step up is one level coarser: with D128 fine, index 1
		/// gives D64. Indices beyond the rough level throw.
		/// </summary>
		public Dividings GetDivindingsInOrder(int dividingIndex) {
			if (dividingIndex < 0)
				throw new UnityException("Wrong dividing index!");
			dividingIndex = (int)FineDividing - dividingIndex;
			if (dividingIndex < (int)RoughDividing)
				throw new UnityException("Wrong dividing index!");
			return (Dividings)dividingIndex;
		}

		/// <summary>
		/// Clamps to the configured levels, then returns cells per side: with D128 fine, D16 gives
		/// 1 &lt;&lt; 3 = 8.
		/// </summary>
		public int GetDividerToFine(Dividings dividing) {
			if (dividing > FineDividing)
				dividing = FineDividing;
			else if (dividing < RoughDividing)
				dividing = RoughDividing;
			int dividingMark = (int)FineDividing - (int)dividing;
			
			return 1 << dividingMark;
		}
		
		/// <summary>
		/// Uses the same clamp as GetDividerToFine and returns the level index counted from fine.
		/// </summary>
		public int GetDividingIndex(Dividings dividing) {
			if (dividing > FineDividing)
				dividing = FineDividing;
			else if (dividing < RoughDividing)
				dividing = RoughDividing;

			return (int)FineDividing - (int)dividing;
		}
		
		/// <summary>
		/// Counts how many halvings bring the size, in whole fine cells, down to 1. A size of 5
		/// cells goes 5→2→1, so the level is 2. Sizes under one cell give 0, the result is capped
		/// at the coarsest level, and negative sizes give -1.
		/// </summary>
		public int GetDividingIndexForSize(float size) {
			if (size < 0)
				return -1;
			
			int sizeInUnits = Mathf.FloorToInt(size / FineUnit);
			int mark = 0;
			while (sizeInUnits > 1) {
				sizeInUnits = sizeInUnits >> 1;
				mark++;
			}
			
			int dividingsNumber = GetDividingsNumber();
			if (mark > dividingsNumber - 1)
				mark = dividingsNumber - 1;
			
			return mark;
		}
		
		/// <summary>
		/// Needs map from AwakeMap, because the buffer is sized from the fine map.
		/// </summary>
		private void AwakeUnits() {
			sourceUnits = new List<ScUnit>();
			placedUnits = new List<ScUnit>();
			
			ScOneMap fineMap = map.GetFineMap();
			mapOverlappingPlaces = new int[fineMap.width * fineMap.height * 4];
		}
		
		/// <summary>
		/// Registration goes through each unit's AddToScatter, not by adding to sourceUnits
		/// directly.
		/// </summary>
		private void StartUnits() {
			foreach (GameObject _unitObject in Units) {
				if (_unitObject == null)
					continue;
				ScUnit[] unitList = LoadableComponent.LoadChildren<ScUnit>(_unitObject);
				foreach (ScUnit unit in unitList) {
					unit.AddToScatter(this);
				}
			}
		}

		public void AddSource(ScUnit unit) {
			if (unit == null)
				return;
			unit.AddToScatter(this);
		}
		
		public void RemoveSource(ScUnit unit) {
			if (unit == null)
				return;
			unit.RemoveFromScatter();
		}
		
		/// <summary>
		/// There is no duplicate check, so the same unit added twice is listed twice.
		/// </summary>
		public virtual void OnUnitIsAdded(ScUnit unit) {
			sourceUnits.Add(unit);
		}
		
		public virtual void OnUnitIsRemoved(ScUnit unit) {
			sourceUnits.Remove(unit);
		}
		
		/// <summary>
		/// A quick rejection test run before the full overlap check. A negative checking size, a
		/// negative level or a missing level all pass; otherwise only an Empty field at the
		/// checking center passes.
		/// </summary>
		public bool CheckPlaceAtCenter(ScUnit unit) {
			if (unit == null)
				return false;
			if (unit.AdvanceCheckingSize < 0f)
				return true;
			
			int advanceCheckingIndex = unit.GetDividingIndexOfAdvanceChecking();
			if (advanceCheckingIndex < 0) {
				return true;
			}
			ScOneMap advanceCheckingMap = map.GetOneMap(advanceCheckingIndex);
			if (advanceCheckingMap == null) {
				return true;
			}

			Vector2 center = unit.GetCenterOfAdvanceCheckingOnScatter();
			int fineX, fineY;
			ConvertPlanePosToFineMap(out fineX, out fineY, center);
			
			return (map.GetOneMapFieldAtFinePos(advanceCheckingMap, fineX, fineY) == ScMap.Fields.Empty);
		}
		
		/// <summary>
		/// Registers a unit that belongs elsewhere before testing it against the occupied map.
		/// </summary>
		public bool IsAvailableToPlace(ScUnit unit) {
			if (unit == null)
				return false;

			if (unit.Scatter != this)
				AddSource(unit);
			
			if (map.IsOverlapping(unit.Map))
				return false;

			return true;
		}
		
		/// <summary>
		/// With isPlacingForced the unit is placed even when it overlaps, and the overlap is only
		/// logged.
		/// </summary>
		public bool TryPlace(ScUnit unit, bool isPlacingForced = false) {
			if (unit == null)
				return false;
			
			if (unit.Scatter != this)
				AddSource(unit);
			
			if (map.IsOverlapping(unit.Map)) {
				if (isPlacingForced == false)
					return false;
				else
					if (xDebugLevel > 0)
						Debug.Log("Unit will be placed but overlapping something:" + unit);
			}
			Place(unit);
			
			return true;
		}
		
		public int[] GetMapOverlappingPlaces() {
			return mapOverlappingPlaces;
		}

		/// <summary>
		/// Calls happen in a fixed order: the unit is told before placement, added to the list and
		/// the map, then told after.
		/// </summary>
		public void Place(ScUnit unit) {
			if (unit == null)
				return;
			
			if (unit.Scatter != this)
				AddSource(unit);
			unit.OnUnitWillBePlaced();

			placedUnits.Add(unit);
			map.Add(unit.Map);
			
			unit.OnUnitIsPlaced();
		}
		
		public void Clear() {
			// Takes a snapshot and empties the list before the callbacks run. With nothing placed
			// it returns early, leaving the map untouched.
			ScUnit[] units = placedUnits.ToArray();
			if (units.Length <= 0)
				return;
			
			placedUnits.Clear();
			foreach (ScUnit unit in units) {
				unit.OnUnitIsNotPlaced();
			}
			map.Fill(false);
		}
		
		/// <summary>
		/// Re-places every auto-placing unit, forced even if overlapping. Units that are not
		/// auto-placing are left for scattering. When odds are enabled, the odds are then rebuilt
		/// at level 0.
		/// </summary>
		public void RefreshAll() {
			Clear();
			foreach (ScUnit unit in sourceUnits) {
				unit.SetupContainerData();
				if (unit.IsAutoPlacingInScatter) {
					unit.RefreshMap();
					TryPlace(unit, true);
				}
			}
			if (OddsMapByPlacingPercent > 0f || OddsMapByPlacingCounter > 0) {
				map.CreateOdds(0);
			}
		}
		
		/// <summary>
		/// Resetting the filter arrays makes the next BuildColorFiltering read the sprite again.
		/// </summary>
		private void AwakeScattering() {
			randomValues = new float[randomValuesNumber];
			SetScatteringSeed(ScatteringSeed);

			filterColorMap = null;
			filterColorHueAndSatMap = null;
		}
		
		/// <summary>
		/// Random.InitState reseeds Unity's shared generator, so other users of UnityEngine.Random
		/// see the reseeded sequence too.
		/// </summary>
		public void SetScatteringSeed(int seedValue) {
			UnityEngine.Random.InitState(seedValue);
			for (int i = 0; i < randomValuesNumber; i++)
			{
				randomValues[i] = UnityEngine.Random.Range(0f, 1f);
			}
			randomIndex1 = UnityEngine.Random.Range(0, randomValuesNumber);
		}
		
		/// <summary>
		/// Wraps to the table start after the last entry, so the sequence repeats every
		/// randomValuesNumber calls.
		/// </summary>
		public float ScatteringRandom() {
			float result = randomValues[randomIndex1];
			randomIndex1 += randomIndex1Step;
			if (randomIndex1 >= randomValuesNumber)
				randomIndex1 -= randomValuesNumber;
			return result;
		}
		
		/// <summary>
		/// Maps a table value linearly onto min..max.
		/// </summary>
		public float ScatteringRandom(float min, float max) {
			float nominal = ScatteringRandom();
			return nominal * (max - min) + min;
		}

		/// <summary>
		/// Returns min through max - 1. For (0, 4), a value of 0.999 gives 3, and 1.0 would give 4,
		/// which is clamped to 3.
		/// </summary>
		public int ScatteringRandom(int min, int max) {
			float nominal = ScatteringRandom();
			int value = Mathf.FloorToInt(nominal * (max - min)) + min;
			if (value < min)
				value = min;
			else
				if (value > max - 1)
					value = max - 1;
			return value;
		}
		
		/// <summary>
		/// Marks fully transparent pixels, which get no color bin.
		/// </summary>
		private static int FilterColorMapEmpty = -1;
		private Color[] filterColorMap = null;
		/// <summary>
		/// Per-pixel bin index, computed as hue bin × saturation resolution + saturation bin.
		/// </summary>
		private int[] filterColorHueAndSatMap = null;
		private int filterColorHueAndSatMapWidth = 0;
		private int filterColorHueAndSatMapHeight = 0;
		
		/// <summary>
		/// Runs once per filter reset and needs a sprite. GetPixels also needs the texture to be
		/// readable.
		/// </summary>
		public void BuildColorFiltering () {
			if (filterColorHueAndSatMap != null)
				return;
			if (FilterColorSprite == null)
				return;
			
			Texture2D filterColorTexture = FilterColorSprite.sprite.texture;
			filterColorMap = filterColorTexture.GetPixels();
			
			int hueAndSatMapWidth = filterColorTexture.width;
			int hueAndSatMapHeight = filterColorTexture.height;
			filterColorHueAndSatMap = new int[hueAndSatMapWidth * hueAndSatMapHeight];
			
			filterColorHueAndSatMapWidth = hueAndSatMapWidth;
			filterColorHueAndSatMapHeight = hueAndSatMapHeight;
			
			for (int y = 0; y < hueAndSatMapHeight; y++) {
				for (int x = 0; x < hueAndSatMapWidth; x++) {
					int index = x + y * hueAndSatMapWidth;
					int imageIndex = index;
					Color sourceColor = filterColorMap[imageIndex];
					if (sourceColor.a == 0f) {
						filterColorHueAndSatMap[index] = FilterColorMapEmpty;
					}
					else {
						HSBColor hsbColor = HSBColor.FromColor(sourceColor);
						// Example with 32 hue bins and 6 saturation bins: h 0.5 gives floor(15.5)
						// = 15, s 0.9 gives floor(4.5) = 4, so the index is 15 × 6 + 4 = 94.
						int hue = Mathf.FloorToInt(hsbColor.h * (FilterColorHueMapResolution - 1));
						int sat = Mathf.FloorToInt(hsbColor.s * (FilterColorSaturationMapResolution - 1));
						filterColorHueAndSatMap[index] = hue * FilterColorSaturationMapResolution + sat;
						
						// Stores the bin's center color at full brightness, so the filter map now
						// holds quantized colors rather than the source pixels.
						HSBColor hsbIndicatedColor = new HSBColor(
							((float)hue + 0.5f) / (FilterColorHueMapResolution - 1), 
							((float)sat + 0.5f) / (FilterColorSaturationMapResolution - 1),
							1f);
						filterColorMap[imageIndex] = hsbIndicatedColor.ToColor();
					}
				}
			}
			
			// Writes the quantized pixels into a new texture and swaps in a new sprite; the source
			// texture is left unchanged.
			filterColorTexture = Visuals.TextureX.CreateTexture2D(filterColorTexture.width, filterColorTexture.height, true, false);
			filterColorTexture.SetPixels(filterColorMap);
			filterColorTexture.Apply();
			
			FilterColorSprite.sprite = Sprite.Create(filterColorTexture, new Rect(0.0f, 0.0f, filterColorTexture.width, filterColorTexture.height), new Vector2(0.5f, 0.5f));
		}
		
		/// <summary>
		/// Maps a fine cell to a filter pixel by aligning both centers and using the smaller of the
		/// two pixel-per-cell scales, so the image keeps its aspect. Example: fine 128 × 64 with a
		/// 256 × 256 image gives scales 2 and 4, so 2 is used and cell (64, 32) maps to (128, 128).
		/// Returns -1, -1 outside the image. With no filter built the width is 0, so it always
		/// returns -1.
		/// </summary>
		private void ConvertPlanePosToFilterColorMap(out int colorMapX, out int colorMapY, Vector2 nextPlace) {
			colorMapX = -1;
			colorMapY = -1;
			ConvertPlanePosToFineMap(out colorMapX, out colorMapY, nextPlace);
			
			float filterColorMapCenterX = filterColorHueAndSatMapWidth / 2f;
			float filterColorMapCenterY = filterColorHueAndSatMapHeight / 2f;
			
			float filterColorMapUnitX = (float)filterColorHueAndSatMapWidth / (float)map.FineMapWidth;
			float filterColorMapUnitY = (float)filterColorHueAndSatMapHeight / (float)map.FineMapHeight;
			
			if (filterColorMapUnitX > filterColorMapUnitY)
				filterColorMapUnitX = filterColorMapUnitY;
			else
				filterColorMapUnitY = filterColorMapUnitX;
			
			int mapCenterX = map.FineMapWidth / 2;
			int mapCenterY = map.FineMapHeight / 2;
			
			int filterColorMapX = Mathf.FloorToInt((colorMapX - mapCenterX) * filterColorMapUnitX + filterColorMapCenterX);
			int filterColorMapY = Mathf.FloorToInt((colorMapY - mapCenterY) * filterColorMapUnitY + filterColorMapCenterY);
			
			if (filterColorMapX < 0 || filterColorMapX >= filterColorHueAndSatMapWidth ||
				filterColorMapY < 0 || filterColorMapY >= filterColorHueAndSatMapHeight) {
				
				colorMapX = -1;
				colorMapY = -1;
				return;
			}
			
			colorMapX = filterColorMapX;
			colorMapY = filterColorMapY;
		}
		
		/// <summary>
		/// Example at linearPos 0.5: Logaritmic gives 1 - log10(50.5)/2 ≈ 0.148 and Exp gives
		/// (1/0.55 - 1)/9 ≈ 0.091, where Linear stays 0.5.
		/// </summary>
		private float ToScatteringDistribution(float linearPos) {
			float unitPos = linearPos;
			if (ScatteringDistribution == ScatteringDistributions.Logaritmic) {
                unitPos = 1f - Mathf.Log10((1f - linearPos) * (100f - 1f) + 1f) / 2f;
			}
			else if (ScatteringDistribution == ScatteringDistributions.LogaritmicFast) {
                unitPos = 1f - Mathf.Log10((1f - linearPos) * (10000f - 1f) + 1f) / 4f;
			}
			else if (ScatteringDistribution == ScatteringDistributions.Exp) {
				unitPos = (1f / (1f - linearPos * 0.9f) - 1f) / 9f;
			}
			else if (ScatteringDistribution == ScatteringDistributions.ExpFast) {
				unitPos = (1f / (1f - linearPos * 0.99f) - 1f) / 99f;
			}
			else if (ScatteringDistribution == ScatteringDistributions.ExpHyper) {
				unitPos = (1f / (1f - linearPos * 0.999f) - 1f) / 999f;
			}
			return unitPos;
		}
		
		/// <summary>
		/// Builds bit masks of the hue and saturation bins a unit accepts, from the first and last
		/// keys of its FilterColor gradient. Invalid resolutions or a null unit give 0 masks. A
		/// FreeColored unit gives all bits when a palette is in use. A gradient with no keys leaves
		/// both masks 0, so the unit joins no color bin.
		/// </summary>
		public void ConvertColorRangeToFilterColorHueAndSaturationMask(ScUnit unit, out int hueMask, out int saturationMask) {
			hueMask = 0;
			saturationMask = 0;
			
			if (FilterColorHueMapResolution <= 0 || FilterColorSaturationMapResolution <= 0 || unit == null)
				return;
			
			if (ScatteringColorsNumber > 0 && unit.FilterColorSet == ScUnit.FilterColorSettings.FreeColored) {
				hueMask = -1;
				saturationMask = -1;
				return;
			}

			GradientColorKey[] colorKeys = unit.FilterColor.colorKeys;
			if (colorKeys.Length <= 0)
				return;

			HSBColor from;
			HSBColor to;
			
			if (colorKeys.Length == 1) {
				from = to = HSBColor.FromColor(colorKeys[0].color);
			}
			else {
				from = HSBColor.FromColor(colorKeys[0].color);
				to = HSBColor.FromColor(colorKeys[colorKeys.Length - 1].color);
			}
			
			// Multiplies by the full resolution, and the modulo folds h = 1 back into bin 0.
			int hueFrom = Mathf.FloorToInt(from.h * (FilterColorHueMapResolution)) % FilterColorHueMapResolution;
			int hueTo = Mathf.FloorToInt(to.h * (FilterColorHueMapResolution)) % FilterColorHueMapResolution;
			// Orders the two hues and, when the span is half the wheel or more, swaps them so the
			// range wraps the short way. With 32 bins and hues 2 and 28, the span 26 ≥ 16, so the
			// range runs 28..31, 0..2.
			if (unit.FilterColorRangeMaxIs180D == true) {
				if (hueTo < hueFrom) {
					int hue = hueTo; hueTo = hueFrom; hueFrom = hue;
				}
				if (hueTo - hueFrom >= (FilterColorHueMapResolution / 2)) {
					int hue = hueTo; hueTo = hueFrom; hueFrom = hue;
				}
			}
			
			// Widening wraps around the hue wheel.
			if (FilterColorHueRangeOnMapResolution > 0) {
				hueFrom -= FilterColorHueRangeOnMapResolution;
				if (hueFrom < 0)
					hueFrom += FilterColorHueMapResolution;
				hueTo += FilterColorHueRangeOnMapResolution;
				if (hueTo >= FilterColorHueMapResolution)
					hueTo -= FilterColorHueMapResolution;
			}
			
			// Saturation is clamped and ordered, not wrapped.
			int saturationFrom = Mathf.FloorToInt(from.s * FilterColorSaturationMapResolution);
			if (saturationFrom >= FilterColorSaturationMapResolution)
				saturationFrom = FilterColorSaturationMapResolution - 1;
			int saturationTo = Mathf.FloorToInt(to.s * FilterColorSaturationMapResolution);
			if (saturationTo >= FilterColorSaturationMapResolution)
				saturationTo = FilterColorSaturationMapResolution - 1;

			if (saturationTo < saturationFrom) {
				int sat = saturationTo;
				saturationTo = saturationFrom;
				saturationFrom = sat;
			}
			
			if (FilterColorSaturationRangeOnMapResolution > 0) {
				saturationFrom -= FilterColorSaturationRangeOnMapResolution;
				if (saturationFrom < 0)
					saturationFrom = 0;
				saturationTo += FilterColorSaturationRangeOnMapResolution;
				if (saturationTo >= FilterColorSaturationMapResolution)
					saturationTo = FilterColorSaturationMapResolution - 1;
			}
			
			// Sets bits from hueFrom to hueTo, wrapping past the last bin, so from > to covers the
			// wrapped arc.
			if (FilterColorHueMapResolution > 0) {
				int hue = hueFrom;
				while (true) {
					hueMask |= (1 << hue);
					if (hue == hueTo)
						break;
					++hue;
					if (hue >= FilterColorHueMapResolution)
						hue = 0;
				}
			}
			
			if (FilterColorSaturationMapResolution > 0) {
				int sat = saturationFrom;
				while (true) {
					saturationMask |= (1 << sat);
					if (sat == saturationTo)
						break;
					++sat;
					if (sat >= FilterColorSaturationMapResolution)
						sat = 0;
				}
			}
		}
		
		private void ScatterAllSources() {
			mIsScatteringRunning = true;
			
			// In edit mode the awaking and loading callbacks have not run, so the map, lists and
			// random table are built here. Units are registered including inactive children.
			if (!Application.isPlaying) {
				AwakeMap();
				AwakeUnits();
				AwakeScattering();
				
				foreach (GameObject _unitObject in Units) {
					if (_unitObject == null)
						continue;
					ScUnit[] unitList = _unitObject.GetComponentsInChildren<ScUnit>(true);
					foreach (ScUnit unit in unitList) {
						unit.xAwakeEditorScattering();
						unit.AddToScatter(this);
					}
				}
			}
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Refreshing all units.");
			RefreshAll();
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Collecting units for scattering.");
			// Only units that are not auto-placing become sources. They are loaded and then
			// deactivated, so originals stay hidden and only activated copies show.
			List<ScUnit> sources = new List<ScUnit>();
			foreach (ScUnit unit in sourceUnits.ToArray()) {
				unit.LoadComponent();
				if (unit.IsAutoPlacingInScatter == false) {
					sources.Add(unit);
					unit.gameObject.SetActive(false);
				}
			}
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Building color filtering.");
			BuildColorFiltering();
			
			int unitColorMapWidthMax = 0;
			int unitColorMapHeightMax = 0;
			Color[] unitHueAndSatColorStandards = new Color[] {};
			int[] unitHueAndSatMap = null;
			int filterColorSourceCountTotal = 0;
			// Histogram of filter pixels per color bin; the total counts only opaque pixels.
			if (filterColorHueAndSatMap != null && FilterColorHueMapResolution > 0 && FilterColorSaturationMapResolution > 0) {
				unitHueAndSatMap = new int[FilterColorHueMapResolution * FilterColorSaturationMapResolution];
				foreach (int filterColorHueAndSatIndex in filterColorHueAndSatMap) {
					if (filterColorHueAndSatIndex < 0 || filterColorHueAndSatIndex >= unitHueAndSatMap.Length)
						continue;
					++unitHueAndSatMap[filterColorHueAndSatIndex];
					++filterColorSourceCountTotal;
				}
				
				// Gives each color bin its nearest palette color, with hue difference weighted 3×
				// and no hue wrap. Example: bin hue 0.5, sat 0.2 against color hue 0.45, sat 0.6
				// gives 0.05 × 3 + 0.4 = 0.55. A bin with no color nearer than 2 keeps white.
				if (ScatteringColorsNumber > 0) {
					float [] hueColors = new float[ScatteringColorsNumber];
					float [] satColors = new float[ScatteringColorsNumber];
					for (int i = 0; i < ScatteringColorsNumber; i++) {
						HSBColor c = HSBColor.FromColor(ScatteringColors[i + ScatteringColorsFirst]);
						hueColors[i] = c.h;
						satColors[i] = c.s;
					}

					const float HueToSat = 3f;
					unitHueAndSatColorStandards = new Color[FilterColorHueMapResolution * FilterColorSaturationMapResolution];
					
					for (int x = 0; x < FilterColorHueMapResolution; x++) {
						float hue = (float)x / (FilterColorHueMapResolution - 1);
						for (int y = 0; y < FilterColorSaturationMapResolution; y++) {
							float sat = (float)y / (FilterColorSaturationMapResolution - 1);
							float nearestDist = 2f;
							Color nearestColor = Color.white;
							for (int i = 0; i < ScatteringColorsNumber; i++) {
								float hueColor = hueColors[i];
								float satColor = satColors[i];
								float dist = Mathf.Abs(hueColor - hue) * HueToSat + Mathf.Abs(satColor - sat);
								if (dist < nearestDist) {
									nearestDist = dist;
									nearestColor = ScatteringColors[i + ScatteringColorsFirst];
								}
							}
							unitHueAndSatColorStandards[x * FilterColorSaturationMapResolution + y] = nearestColor;
						}
					}
					
					unitColorMapWidthMax = FilterColorHueMapResolution;
					unitColorMapHeightMax = FilterColorSaturationMapResolution;
				}
				else {
					unitColorMapWidthMax = FilterColorHueMapResolution;
					unitColorMapHeightMax = FilterColorSaturationMapResolution;
				}
			}
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Preparing steps.");
			int unitSizeDividilngsNumber = ScatteringSizeStepCounter;
			if (unitSizeDividilngsNumber < 1)
				unitSizeDividilngsNumber = 1;

			// Without a filter map there is a single color bucket.
			int unitColorDividingsNumber;
			if (unitColorMapWidthMax <= 0 || unitColorMapHeightMax <= 0)
				unitColorDividingsNumber = 1;
			else
				unitColorDividingsNumber = unitColorMapWidthMax * unitColorMapHeightMax;
			
			// Buckets are indexed as step × color bucket count + color bin index.
			List<ScUnit>[] sourcesBySteps = new List<ScUnit>[unitSizeDividilngsNumber * unitColorDividingsNumber];
			for (int i = 0; i < sourcesBySteps.Length; i++)
				sourcesBySteps[i] = new List<ScUnit>();
			
			float scatteringSizeMax = ScatteringSize.Max;
            float scatteringSizeMin = ScatteringSize.Min;
            float scatteringSizeInterval = scatteringSizeMax - scatteringSizeMin;
			
            float distBetweenDividings = (scatteringSizeMax - scatteringSizeMin) / unitSizeDividilngsNumber;
            float zPosOfBorder = distBetweenDividings;
			float comparingDistance = zPosOfBorder;
			float prevComparingDistance = zPosOfBorder;
			if (comparingDistance > prevComparingDistance)
				zPosOfBorder = comparingDistance;
			else
				zPosOfBorder = prevComparingDistance;
            
            // Holds N + 1 step boundaries from the curve. Linear with N = 10 and sizes 1..3 gives
            // 1, 1.2, …, 3.
            float[] unitStepSizes = new float[unitSizeDividilngsNumber + 1];
			for (int dividingIndex = 0; dividingIndex <= unitSizeDividilngsNumber; dividingIndex++) {
				float linearSize = (float)dividingIndex / unitSizeDividilngsNumber;
				if (linearSize < 0f)
					linearSize = 0f;
				else if (linearSize >= 1f)
					linearSize = 1f;
				float unitSize = ToScatteringDistribution(linearSize);
				
	            unitStepSizes[dividingIndex] = unitSize * scatteringSizeInterval + scatteringSizeMin;
			}
			double lastRealTime = Time.realtimeSinceStartup;
			int scatteringProcessUnits = 0;

			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Sorting units by steps, hue and sat values.");
			
            // Overall size extremes, used only for the log line; -1 marks a value not set yet.
            float unitWidthMin = -1f;
            float unitWidthMax = -1f;
            float unitHeightMin = -1f;
            float unitHeightMax = -1f;
            float unitWidth = -1f;
            float unitWidth2 = -1f;
            float unitHeight = -1f;
            float unitHeight2 = -1f;

			List<ScUnit>[] unitListsByHueSat = new List<ScUnit>[unitColorDividingsNumber];
			for (int i = 0; i < unitListsByHueSat.Length; i++)
				unitListsByHueSat[i] = new List<ScUnit>();
			foreach (ScUnit unit in sources) {
				if (string.IsNullOrEmpty(ExcludededFilterNames) == false && 
					string.IsNullOrEmpty(unit.FilterName) == false && 
					ExcludededFilterNames.Contains(unit.FilterName)) {
					continue;
				}

				// A valid SizeRange (min < max) gives absolute sizes; otherwise the unit's scatter
				// size times ScaleRange is used. IsSizeRangeForHeight makes width follow height.
				if (unit.SizeRange.Min < unit.SizeRange.Max) {
					unitHeight = unit.SizeRange.Min;
					unitHeight2 = unit.SizeRange.Max;
					if (unit.IsSizeRangeForHeight == true) {
						unitWidth = unitHeight;
						unitWidth2 = unitHeight2;
					}
					else {
						unitWidth = unit.SizeRange.Min;
						unitWidth2 = unit.SizeRange.Max;
					}
				}
				else {
					unitHeight = unit.SizeOnScatter.y * unit.ScaleRange.Min;
					unitHeight2 = unit.SizeOnScatter.y * unit.ScaleRange.Max;
					if (unit.IsSizeRangeForHeight == true) {
						unitWidth = unitHeight;
						unitWidth2 = unitHeight2;
					}
					else {
						unitWidth = unit.SizeOnScatter.x * unit.ScaleRange.Min;
						unitWidth2 = unit.SizeOnScatter.x * unit.ScaleRange.Max;
					}
				}
				
                if (unitWidthMin < 0f || unitWidth < unitWidthMin)
                    unitWidthMin = unitWidth;
                if (unitWidthMax < 0f || unitWidth2 > unitWidthMax)
                    unitWidthMax = unitWidth2;
                if (unitHeightMin < 0f || unitHeight < unitHeightMin)
					unitHeightMin = unitHeight;
                if (unitHeightMax < 0f || unitHeight2 > unitHeightMax)
					unitHeightMax = unitHeight2;

				// Finds the step that holds each of the four extents. A value on a shared boundary
				// ends up in the higher step, because later matches overwrite. Extents not found
				// fall back to step 0 for the low ends and the last step for the high ends.
				int stepMin, stepMax;
				int minStepPos, maxStepPos;
				if (distBetweenDividings <= 0f || unitSizeDividilngsNumber == 0) {
					stepMax = stepMin = 0;
					minStepPos = maxStepPos = 0;
				}
				else {
					stepMin = stepMax = -1;
					minStepPos = -1;
					maxStepPos = -1;
					
					float lastUnitStepSize = unitStepSizes[0];
					for (int i = 1; i <= unitSizeDividilngsNumber; i++) {
						float unitStepSize = unitStepSizes[i];
						
                        if (unitWidth >= lastUnitStepSize && unitWidth <= unitStepSize)
							stepMin = i - 1;
						if (unitWidth2 >= lastUnitStepSize && unitWidth2 <= unitStepSize)
							stepMax = i - 1;
                        if (unitHeight >= lastUnitStepSize && unitHeight <= unitStepSize)
							minStepPos = i - 1;
						if (unitHeight2 >= lastUnitStepSize && unitHeight2 <= unitStepSize)
							maxStepPos = i - 1;
						
						lastUnitStepSize = unitStepSize;
					}
					
					if (stepMin < 0)
						stepMin = 0;
					if (stepMax < 0)
						stepMax = unitSizeDividilngsNumber - 1;
					if (minStepPos < 0)
						minStepPos = 0;
					if (maxStepPos < 0)
						maxStepPos = unitSizeDividilngsNumber - 1;
				}
				
				// The unit's step range runs from the larger low index to the larger high index.
				if (stepMin > minStepPos)
					unit.stepMin = stepMin;
				else
					unit.stepMin = minStepPos;
				if (stepMax > maxStepPos)
					unit.stepMax = stepMax;
				else
					unit.stepMax = maxStepPos;
				if (unit.stepMax < 0)
					unit.stepMax = 0;
				
                // Units whose range ends up empty or outside the steps are logged and left out.
                if (unit.stepMin >= unitSizeDividilngsNumber || unit.stepMax < 0 || unit.stepMin > unit.stepMax) {
                    Debug.Log("Unit " + unit.name + " is skipped from scattering because out of size range:" + scatteringSizeMin + "," + scatteringSizeMax + ", unit size: (" + unitWidth + "," + unitHeight + ") - (" + unitWidth2 + "," + unitHeight2 + ")");
					continue;
				}

				if (unit.stepMin < 0)
					unit.stepMin = 0;
                if (unit.stepMax > unitSizeDividilngsNumber - 1)
                    unit.stepMax = unitSizeDividilngsNumber - 1;

				ConvertColorRangeToFilterColorHueAndSaturationMask(unit, out unit.hueMask, out unit.saturationMask);
				if (unitColorDividingsNumber == 1) {
					unitListsByHueSat[0].Add(unit);
				}
				else {
					// Adds the unit to every bin whose hue bit and saturation bit are both set.
					// Hue bits 3–4 with saturation bits 1–2 give 4 bins.
					for (int i = 0; i < unitColorMapWidthMax; i++) {
						if ((unit.hueMask & (1 << i)) != 0) {
							for (int j = 0; j < unitColorMapHeightMax; j++) {
								if ((unit.saturationMask & (1 << j)) != 0) {
									unitListsByHueSat[i * unitColorMapHeightMax + j].Add(unit);
								}
							}
						}
					}
				}
				
				// Example: average size 2, unit ratio 1, global ratio 1, minimum 0 and divider 1
				// give a distance of 2. The safe distance is then 2 × 1.5 / 3 = 1, so a 10 × 3.05
				// plane gets a 10 × 4 grid of 1 × 0.76 cells.
				if (RepeatingUnitDistanceRatioBySize > 0f && unit.RepeatingUnitDistanceRatio > 0f) {
					float avSize = (unitWidth + unitWidth2 + unitHeight + unitHeight2) / 4f;
					float repeatingDistance = avSize * unit.RepeatingUnitDistanceRatio;

					float repeatingDistanceNearest = RepeatingUnitDistanceMin + repeatingDistance * RepeatingUnitDistanceRatioBySize;
					if (repeatingDistanceNearest > RepeatingUnitDistanceMax)
						repeatingDistanceNearest = RepeatingUnitDistanceMax;
					
					float safeRepeatingDistance = repeatingDistanceNearest * 1.5f / (2 * RepeatingUnitDistanceDivider + 1);
					int mapWidth = Mathf.CeilToInt(sizeOnPlane.x / safeRepeatingDistance);
					if (mapWidth < 1)
						mapWidth = 1;
					int mapHeight = Mathf.CeilToInt(sizeOnPlane.y / safeRepeatingDistance);
					if (mapHeight < 1)
						mapHeight = 1;

					Vector2 unitRepeatingDistance = new Vector2(sizeOnPlane.x / mapWidth, sizeOnPlane.y / mapHeight);
					
					if (xDebugLevel >= 2) {
						Debug.Log("Copied map unit: " + unit.name + ", distance:" + repeatingDistanceNearest + ", div:" + RepeatingUnitDistanceDivider + ", map:" + mapWidth + "," + mapHeight + ", unit:" + unitRepeatingDistance);
					}
					unit.SetCopiedMap(unitRepeatingDistance, mapWidth, mapHeight, RepeatingUnitDistanceDivider);
				}
			}
			
			// Keeps the original bin members, so units borrowed below are drawn only from
			// neighbours' own units and not chained onward.
			ScUnit[][] unitArraysByHueSat = new ScUnit[unitColorDividingsNumber][];
			for (int i = 0; i < unitArraysByHueSat.Length; i++)
				unitArraysByHueSat[i] = unitListsByHueSat[i].ToArray();
			
			// For sparse bins, compares units per pixel in the bin with units per pixel overall,
			// as a percent. With 2 units on 50 pixels against 40 sources on 1000 pixels the result
			// is 100. With 1 unit on 100 pixels it is 25, which is not below a threshold of 25.
			for (int x = 0; x < unitColorMapWidthMax; x++) {
				for (int y = 0; y < unitColorMapHeightMax; y++) {
					List<ScUnit> unitListByHueSat = unitListsByHueSat[x * unitColorMapHeightMax + y];
					int unitSourcesCount = unitListByHueSat.Count;
					int filterColorSourceCount = unitHueAndSatMap[x * FilterColorSaturationMapResolution + y];
					if (filterColorSourceCount <= 0)
						continue;
					int scatteringUnitsPercent = (int)(100 * ((float)unitSourcesCount / filterColorSourceCount) / ((float)sources.Count / filterColorSourceCountTotal));
					if (scatteringUnitsPercent >= FilterColorMapUnitsMinRatio)
						continue;
					// Instance ids prevent a unit from being added to a bin twice.
					Dictionary<int, ScUnit> unitDictionaryByHueSat = new Dictionary<int, ScUnit>();
					foreach (ScUnit unit in unitListByHueSat) {
						unitDictionaryByHueSat.Add(unit.GetInstanceID(), unit);
					}
					
					// Caps the borrowing radius at 4 and so that 2r + 1 fits both bin dimensions;
					// 6 saturation bins give (6 - 1)/2 = 2.
					int filterColorMapExpendLimit = 4;
					if (filterColorMapExpendLimit * 2 + 1 > unitColorMapHeightMax)
						filterColorMapExpendLimit = (unitColorMapHeightMax - 1) / 2;
					if (filterColorMapExpendLimit * 2 + 1 > unitColorMapWidthMax)
						filterColorMapExpendLimit = (unitColorMapWidthMax - 1) / 2;
					// Visits rings of growing radius in diamond shape. xx shifts saturation, and
					// the remaining radius shifts hue to both sides, or to one bin when it is 0.
					// Saturation does not wrap, while hue wraps around the wheel. A wrapped index
					// is skipped if it would reach the bin itself or pass it.
					for (int limit = 1; limit <= filterColorMapExpendLimit; limit++) {
						for (int xx = -limit; xx <= limit; xx++) {
							int ny = y + xx;
							if (ny < 0 || ny >= unitColorMapHeightMax) {
								continue;
							}
							int xd = xx;
							if (xd < 0)
								xd = -xd;
							xd = limit - xd;
							int ax1 = x - xd;
							int ax2 = x + xd;
							int axd = ax2 - ax1;
							if (axd <= 0)
								axd = 1;
							// x division to odd map out of odd map:
							//    1    1111
							//   111  11 11
							//  11111 1   1
							//   222  2222 
							//    2
							for (int xa = ax1; xa <= ax2; xa += axd) {
								int nx = xa;
								if (nx < 0) {
									nx += unitColorMapWidthMax;
									if (nx <= x)
										continue;
								}
								else {
									if (nx >= unitColorMapWidthMax) {
										nx -= unitColorMapWidthMax;
										if (nx >= x)
											continue;
									}
								}
								ScUnit[] unitSourcesByHueSatOut = unitArraysByHueSat[nx * unitColorMapHeightMax + ny];
								if (unitSourcesByHueSatOut.Length <= 0)
									continue;
								
								foreach (ScUnit unit in unitSourcesByHueSatOut) {
									int unitId = unit.GetInstanceID();
									if (unitDictionaryByHueSat.ContainsKey(unitId))
										continue;
									unitDictionaryByHueSat.Add(unitId, unit);
									unitListByHueSat.Add(unit);
								}
								
								// Stops borrowing as soon as the density reaches the threshold.
								unitSourcesCount = unitListByHueSat.Count;
								scatteringUnitsPercent = (int)(100 * ((float)unitSourcesCount / filterColorSourceCount) / ((float)sources.Count / filterColorSourceCountTotal));
								if (scatteringUnitsPercent >= FilterColorMapUnitsMinRatio)
									break;
								if (ax1 == ax2)
									break;
							}
							if (scatteringUnitsPercent >= FilterColorMapUnitsMinRatio)
								break;
						}
						if (scatteringUnitsPercent >= FilterColorMapUnitsMinRatio)
							break;
					}
				}
			}

			// Puts each unit into every step bucket from stepMin to stepMax, once for each color
			// bin it belongs to.
			if (unitColorDividingsNumber == 1) {
				foreach (ScUnit unit in unitListsByHueSat[0]) {
					for (int i = unit.stepMin; i <= unit.stepMax; i++) {
						sourcesBySteps[i].Add(unit);
					}
				}
			}
			else {
				for (int x = 0; x < unitColorMapWidthMax; x++) {
					for (int y = 0; y < unitColorMapHeightMax; y++) {
						int unitColorDividingIndex = x * unitColorMapHeightMax + y;
						List<ScUnit> unitListByHueSat = unitListsByHueSat[unitColorDividingIndex];
						foreach (ScUnit unit in unitListByHueSat) {
							for (int i = unit.stepMin; i <= unit.stepMax; i++) {
								sourcesBySteps[i * unitColorDividingsNumber + unitColorDividingIndex].Add(unit);
							}
						}
					}
				}
			}
			
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Preparing is ready.");
			
			Debug.Log("Unit size range compared to steps:" + scatteringSizeMin + "," + scatteringSizeMax + ", total size: (" + unitWidthMin + "," + unitHeightMin + ") - (" + unitWidthMax + "," + unitHeightMax + ")");
			
			if (xDebugLevel > 0)
				Debug.Log("ScatterAllSources: Scattering...");
			
			int scatteringOddMapDivIndexPrevious = -1;
			int scatteringOddsDivNumber = 0;
			float scatteringOddsTotalArea = 0f;
			// Rebuilding the odds after this much placed area spreads later placements away from
			// where recent ones landed.
			float scatteringOddsTotalAreaLimit = sizeOnPlane.x * OddsMapByPlacingPercent / 100f * (sizeOnPlane.y * OddsMapByPlacingPercent / 100f);

			int scatteringDivIndexPrevious = -1;
			int scatteringColorDivNumberPrev = -1;
			List<ScUnit> usedUnits = null;
			// Reused scratch buffer for candidates; it grows to the candidate count plus 10 when
			// needed.
			ScUnit[] usedUnitsByColor = new ScUnit[10];
			// A successful placement moves down by 1/ScatteringSteps and a failure by
			// 1/ScatteringNonPlacedSteps, capped at the success step. With 100 and 5000, at most
			// about 101 copies are placed, and 5000 misses in a row walk the whole range.
			float hardSteps = 0;
			if (ScatteringSteps <= 0)
				hardSteps = 1;
			else
				hardSteps = 1f / ScatteringSteps;
			float scatteringStepDist = 0f;
			if (ScatteringNonPlacedSteps <= 0)
				scatteringStepDist = hardSteps;
			else {
				scatteringStepDist = 1f / ScatteringNonPlacedSteps;
				if (scatteringStepDist > hardSteps)
					scatteringStepDist = hardSteps;
			}

			// Starts at 1, the largest size, and ends once the position drops below 0.
			float linearPos = 1f;

			while (true) {
				if (mIsScatteringRunning == false)
					break;
				if (linearPos < 0f)
					break;
				
				float logSize = ToScatteringDistribution(linearPos);
				float unitSize = logSize * scatteringSizeInterval + scatteringSizeMin;
				int scatteringDivIndex;
				// Finds the size bucket for the current size. With boundaries 1, 1.2, …, 3, a size
				// of 2.5 lies between 2.4 and 2.6, giving bucket 7; the maximum size falls into
				// the last bucket.
				if (scatteringSizeInterval <= 0f || unitSizeDividilngsNumber <= 1 || ScatteringSteps <= 0) {
					scatteringDivIndex = 0;
				}
				else {
					float stepSize = unitStepSizes[0];
					
					if (unitSize <= stepSize) {
						scatteringDivIndex = 0;
					}
					else {
						int i = 1;
						while (true) {
							if (i >= unitSizeDividilngsNumber) {
								scatteringDivIndex = unitSizeDividilngsNumber - 1;
								break;
							}
							float nextStepSize = unitStepSizes[i];
							if (unitSize >= stepSize && unitSize <= nextStepSize) {
								scatteringDivIndex = i - 1;
								break;
							}
							stepSize = nextStepSize;
							
							++i;
						}
					}
				}
				
				if (OddsMapByPlacingPercent > 0f || OddsMapByPlacingCounter > 0) {
					// Excluded places are cleared whenever the size bucket changes.
					if (scatteringDivIndexPrevious != scatteringDivIndex) {
						scatteringDivIndexPrevious = scatteringDivIndex;
						map.ClearExcludedPlaces();
					}
					// Example: size 2.5 at 10 percent is 0.25, or floor(3.2) = 3 fine cells at
					// 0.078125, which gives level 1. A smaller index than before means a finer
					// level, and that also forces a rebuild.
					int divIndexSize = GetDividingIndexForSize(unitSize * OddsMapResolutionPercentToUnitSize / 100f);
					if (scatteringOddMapDivIndexPrevious == -1 || // init
					    scatteringOddMapDivIndexPrevious > divIndexSize || // new division size is bigger
						scatteringOddsTotalArea >= scatteringOddsTotalAreaLimit || // total area exeeds
						scatteringOddsDivNumber >= OddsMapByPlacingCounter) // counter of placements exeeds
					{
						scatteringOddMapDivIndexPrevious = divIndexSize;
						scatteringOddsTotalArea = 0f;
						scatteringOddsDivNumber = 0;
						map.CreateOdds(scatteringOddMapDivIndexPrevious);
					}
				}

				usedUnits = null;
				
				Vector2 nextPlace;
				int colorMapX = -1;
				int colorMapY = -1;
				int hueIndex = 0;
				int satIndex = 0;
				// In color mode the place is dealt first and its filter pixel picks the bucket. A
				// transparent or outside pixel leaves no candidates, so the place gets excluded.
				if (unitColorDividingsNumber > 1) {
					nextPlace = map.DealPlacebyOdds();
					ConvertPlanePosToFilterColorMap(out colorMapX, out colorMapY, nextPlace);
					
					int hueAndSat = FilterColorMapEmpty;
					if (colorMapX >= 0 && colorMapY >= 0) {
						hueAndSat = filterColorHueAndSatMap[colorMapX + colorMapY * filterColorHueAndSatMapWidth];
					}
					
					if (hueAndSat != FilterColorMapEmpty) {
					    hueIndex = hueAndSat / FilterColorSaturationMapResolution;
						satIndex = hueAndSat % FilterColorSaturationMapResolution;
						
						scatteringColorDivNumberPrev = scatteringDivIndex;
                        usedUnits = sourcesBySteps[scatteringColorDivNumberPrev * unitColorDividingsNumber + hueIndex * unitColorMapHeightMax + satIndex];
					}
				}
				else {
					if (scatteringColorDivNumberPrev != scatteringDivIndex || usedUnits == null) {
						scatteringColorDivNumberPrev = scatteringDivIndex;
						usedUnits = sourcesBySteps[scatteringColorDivNumberPrev];
					}
					nextPlace = map.DealPlacebyOdds();
				}
				
				// Copies the bucket into the buffer and passes it with the filled length to
				// Toolkit.ShuffleArray; candidates are then tried in buffer order.
				int usedUnitsByColorLength = 0;
				if (usedUnits != null) {
					if (usedUnits.Count > usedUnitsByColor.Length) {
						usedUnitsByColor = new ScUnit[usedUnits.Count + 10];
					}
					for (; usedUnitsByColorLength < usedUnits.Count; usedUnitsByColorLength++) {
						usedUnitsByColor[usedUnitsByColorLength] = usedUnits[usedUnitsByColorLength];
					}
					Toolkit.ShuffleArray<ScUnit>(usedUnitsByColor, 1, null, usedUnitsByColorLength);
				}
				ScUnit originalUnit = null;

				float unitWidthMin0 = 0f;
				float unitWidthMax0 = 0f;
				float unitHeightMin0 = 0f;
				float unitHeightMax0 = 0f;
				int takenUnitIndex;
				for (takenUnitIndex = 0; 
                        takenUnitIndex < usedUnitsByColorLength; 
                        takenUnitIndex++) {
					ScUnit takenUnit = usedUnitsByColor[takenUnitIndex];
					
					// Derives the candidate's extents the same way as during sorting.
					if (takenUnit.SizeRange.Min < takenUnit.SizeRange.Max) {
						unitHeightMin0 = takenUnit.SizeRange.Min;
						unitHeightMax0 = takenUnit.SizeRange.Max;
						if (takenUnit.IsSizeRangeForHeight == true) {
							unitWidthMin0 = unitHeightMin0;
							unitWidthMax0 = unitHeightMax0;
						}
						else {
							unitWidthMin0 = takenUnit.SizeRange.Min;
							unitWidthMax0 = takenUnit.SizeRange.Max;
						}
					}
					else {
						unitHeightMin0 = takenUnit.SizeOnScatter.y * takenUnit.ScaleRange.Min;
						unitHeightMax0 = takenUnit.SizeOnScatter.y * takenUnit.ScaleRange.Max;
						if (takenUnit.IsSizeRangeForHeight == true) {
							unitWidthMin0 = unitHeightMin0;
							unitWidthMax0 = unitHeightMax0;
						}
						else {
							unitWidthMin0 = takenUnit.SizeOnScatter.x * takenUnit.ScaleRange.Min;
							unitWidthMax0 = takenUnit.SizeOnScatter.x * takenUnit.ScaleRange.Max;
						}
					}
					
					float unitSizeOnScatter0 = (unitWidthMin0 + unitWidthMax0 + unitHeightMin0 + unitHeightMax0) / 4f;
						
                    // The unit's own cap wins if positive. Otherwise the cap is the global minimum
                    // plus floor(ratio / average size), limited by a positive global maximum. With
                    // minimum 1 and ratio 1, average 0.25 gives 5 and average 2 gives 1.
                    int repeatingUnitCopyCountMax;
					if (takenUnit.CopyingUnitNumberMaximum > 0)
						repeatingUnitCopyCountMax = takenUnit.CopyingUnitNumberMaximum;
					else {
						repeatingUnitCopyCountMax = CopyingUnitNumberMinimum;
						if (CopyingUnitNumberReciprocRatioBySize > 0f && unitSizeOnScatter0 > 0f) {
							repeatingUnitCopyCountMax += Mathf.FloorToInt(CopyingUnitNumberReciprocRatioBySize * (1f / unitSizeOnScatter0));
						}
						if (CopyingUnitNumberMaximum > 0 && repeatingUnitCopyCountMax > CopyingUnitNumberMaximum)
							repeatingUnitCopyCountMax = CopyingUnitNumberMaximum;
					}
					
					// An exhausted unit is removed from this bucket list, so that bucket stops
					// offering it. Other buckets still hold it.
					if (takenUnit.CopyingUnitCounter >= repeatingUnitCopyCountMax) {
						if (usedUnits != null)
							usedUnits.Remove(takenUnit);
						continue;
					}

					// The copy-distance test uses positions relative to the plane origin.
					Vector2 _nextPlace0 = nextPlace - offsetOnPlane;
					if (takenUnit.IsCopiedTooNearTo(_nextPlace0))
						continue;
					
					originalUnit = takenUnit;
					break;
				}
				
				// With odds active, a place that found no candidate is excluded, and the odds are
				// rebuilt at level -1 every OddsMapByExcludedCounter exclusions.
				if (originalUnit == null && scatteringOddMapDivIndexPrevious >= 0) {
					map.ExcludePlace(nextPlace);
					if (map.GetExcludedCounter() % OddsMapByExcludedCounter == 0)
						map.CreateOdds(-1);
				}
				
				float nextLinearPos = linearPos - hardSteps;
				ScUnit unit = null;
				bool isNewlyPlaced = false;
				// Used as a block to jump out of: any break leaves isNewlyPlaced false, and the
				// copy is then destroyed below.
				while (true) {
					if (originalUnit == null)
						break;
					unit = (ScUnit)Instantiate(originalUnit);
					unit.gameObject.SetActive(true);
					if (TargetObject != null) {
						unit.transform.parent = TargetObject.transform;
					}
					else {
						unit.transform.parent = originalUnit.transform.parent;
					}
					
					// Offset of the parent along the plane normal from the bounds minimum. Passed
					// as highOffset, it puts the copy at the parent's coordinate on that axis.
					float zPos = (Plane == Planes.zy) ? unit.transform.parent.position.x - offset.x : ((Plane == Planes.xz) ? unit.transform.parent.position.y - offset.y : unit.transform.parent.position.z - offset.z);
					
					unit.ActivateRenderer();

					// The copy is registered as a source while not auto-placing. Setting it to
					// auto after acceptance makes later RefreshAll calls re-place it instead of
					// scattering from it.
					unit.IsAutoPlacingInScatter = false;
					unit.AddToScatter(this);
					
					// Clamps the target size to the candidate's extents, then uses the smaller
					// axis scale so the aspect is kept. Scatter size (2, 1) at size 1.5 with width
					// 1..4 and height 0.5..2 gives scales 0.75 and 1.5, so 0.75 is used and the
					// copy becomes 1.5 × 0.75.
					float unitWidth1 = unitSize;
					if (unitWidth1 < unitWidthMin0)
						unitWidth1 = unitWidthMin0;
					if (unitWidth1 > unitWidthMax0)
						unitWidth1 = unitWidthMax0;
						
					float unitHeight1 = unitSize;
					if (unitHeight1 < unitHeightMin0)
						unitHeight1 = unitHeightMin0;
					if (unitHeight1 > unitHeightMax0)
						unitHeight1 = unitHeightMax0;
					
					float scaleWidth = unitWidth1 / originalUnit.SizeOnScatter.x;
					float scaleHeight = unitHeight1 / originalUnit.SizeOnScatter.y;
					float scale;
					if (scaleWidth < scaleHeight)
						scale = scaleWidth;
					else
						scale = scaleHeight;
					
					unitWidth1 = originalUnit.SizeOnScatter.x * scale;
					unitHeight1 = originalUnit.SizeOnScatter.y * scale;
					
					
					unit.transform.localScale = new Vector3(
						originalUnit.transform.localScale.x * scale, 
						originalUnit.transform.localScale.y * scale, 
						originalUnit.transform.localScale.z * scale);
					unit.transform.position = ConvertPlaneOffsetToWorld(nextPlace, zPos); // moved to origin of parent container
					
					float angleEuler = 0f;
					// With a step, angles are snapped from the minimum. Range 0..90 with step 30
					// gives 4 choices: 0, 30, 60, 90. With step 40, 120 is clamped to 90.
					if (unit.AngleRange.Max > unit.AngleRange.Min) {
						if (unit.AngleStep <= 0f) {
							angleEuler = ScatteringRandom(unit.AngleRange.Min, unit.AngleRange.Max);
						}
						else {
							int stepsNumber = Mathf.CeilToInt((unit.AngleRange.Max - unit.AngleRange.Min) / unit.AngleStep);
							if (stepsNumber < 0)
								stepsNumber = 0;
							angleEuler = ScatteringRandom(0, stepsNumber + 1) * unit.AngleStep + unit.AngleRange.Min;
							if (angleEuler > unit.AngleRange.Max)
								angleEuler = unit.AngleRange.Max;
						}
					}
					unit.transform.localEulerAngles = ConvertPlaneAngleToWorld(angleEuler);
					
					if (unit.SetupContainerData() == false)
						break;
					// The container size check fails only when a negative border shrinks the plane
					// below zero.
					float containerWidth = sizeOnPlane.x + unit.ContainerSizeOnScatter.x * ScatteringBorderForUnits;
					float containerHeight = sizeOnPlane.y + unit.ContainerSizeOnScatter.y * ScatteringBorderForUnits;
					if (containerWidth < 0f || containerHeight < 0f)
						break;
						
					++scatteringProcessUnits;
					
					// Cheap checks run first: the center test, then the copy distance at the final
					// position, and only then the map refresh and a non-forced TryPlace.
					if (CheckPlaceAtCenter(unit) == false)
						break;
					if (originalUnit.IsCopiedTooNearTo(ConvertWorldOffsetToPlane(unit.transform.position) - offsetOnPlane))
						break;
					
					unit.RefreshMap();
					if (TryPlace(unit, false) == false) {
						break;
					}
					
					isNewlyPlaced = true;
					break;
				}
				
				if (isNewlyPlaced == true) {
					linearPos = nextLinearPos;
					scatteringOddsDivNumber++;
					// Placed area counts toward the odds rebuild limit.
					scatteringOddsTotalArea += unit.SizeOnScatter.x * unit.SizeOnScatter.y;
				} 
				else {
					linearPos -= scatteringStepDist;
				}
				
				if (mIsScatteringRunning == false)
					break;
					
				double curRealTime = Time.realtimeSinceStartup;
				lastRealTime = curRealTime;
				
				if (isNewlyPlaced == true) {
					// The original receives the copy's map-relative position, as used by
					// IsCopiedTooNearTo.
					originalUnit.OnUnitIsPlacedByCopy(ConvertWorldOffsetToPlane(unit.transform.position) - offsetOnPlane);
					unit.IsAutoPlacingInScatter = true;
					
					if (TargetObject != null) {
						unit.transform.position += TargetObject.transform.position - transform.position;
					}

					// The palette color comes from the standard for the placement pixel's bin, or
					// from a random bin when the pixel is outside or transparent. Without
					// standards, a random palette entry is used. Hue jitter wraps around the
					// wheel, while saturation jitter is clamped to 0..1.
					if (ScatteringColorsNumber > 0) {
						Color scatteringColor = Color.white;
						if (unitHueAndSatColorStandards.Length > 0) {
							int pixelX;
							int pixelY;
							ConvertPlanePosToFilterColorMap(out pixelX, out pixelY, nextPlace);
							int indexInStandards;
							if (pixelX >= 0 && pixelY >= 0) {
								indexInStandards = filterColorHueAndSatMap[pixelX + pixelY * filterColorHueAndSatMapWidth];
							}
							else {
								indexInStandards = FilterColorMapEmpty;
							}
							if (indexInStandards == FilterColorMapEmpty) {
								indexInStandards = ScatteringRandom(0, unitHueAndSatColorStandards.Length);
							}
							
							scatteringColor = unitHueAndSatColorStandards[indexInStandards];
						}
						else {
							scatteringColor = ScatteringColors[ScatteringRandom(ScatteringColorsFirst, ScatteringColorsFirst + ScatteringColorsNumber)];
						}
						if (ScatteringColorHueRange > 0f || ScatteringColorSaturationRange > 0f) {
							HSBColor hsbColor = HSBColor.FromColor(scatteringColor);
							if (ScatteringColorHueRange > 0f) {
								float hueRange = ScatteringColorHueRange / 100;
								hsbColor.h += ScatteringRandom(-hueRange, hueRange);
								if (hsbColor.h < 0f)
									hsbColor.h = hsbColor.h + 1f;
								if (hsbColor.h > 1f)
									hsbColor.h = hsbColor.h - 1f;
							}
							if (ScatteringColorSaturationRange > 0f) {
								float satRange = ScatteringColorSaturationRange / 100;
								hsbColor.s += ScatteringRandom(-satRange, satRange);
								if (hsbColor.s < 0f)
									hsbColor.s = 0f;
								if (hsbColor.s > 1f)
									hsbColor.s = 1f;
							}
							scatteringColor = hsbColor.ToColor();
						}
						unit.Color = scatteringColor;
					}
					else if (unit.FilterColorSet == ScUnit.FilterColorSettings.FreeColored) {
						int fiterColorX, filterColorY;
						ConvertPlanePosToFilterColorMap(out fiterColorX, out filterColorY, nextPlace);
						if (fiterColorX >= 0 && filterColorY >= 0) {
							Color filterColor = filterColorMap[fiterColorX + filterColorY * filterColorHueAndSatMapWidth];
							unit.Color = filterColor;
						}
					}

					OnScatterUnitIsPlaced(unit, originalUnit);
				}
				else {
					// A rejected copy is detached, unregistered and destroyed, so only accepted
					// copies remain.
					if (unit != null) {
						unit.transform.parent = null;
						unit.RemoveFromScatter();
						Toolkit.Destroy(unit.gameObject);
					}
				}
			}
			
			// Logs sources that received no copies in this run.
			foreach (ScUnit unit in sources.ToArray()) {
				if (unit.CopyingUnitCounter <= 0) {
					Debug.Log("Not dealt:" + unit.gameObject);
				}
			}

			OnScatterIsFinished();
			
			mIsScatteringRunning = false;
		}
		
		/// <summary>
		/// Called once for each accepted copy with the source it was cloned from.
		/// </summary>
		protected virtual void OnScatterUnitIsPlaced(ScUnit unit, ScUnit originalUnit) {
		}

		protected virtual void OnScatterIsFinished() {
		}

		/// <summary>
		/// The call order matters: AwakeUnits needs the map from AwakeMap.
		/// </summary>
		protected override void OnComponentIsAwaking() {
			if (xDebugLevel > 0)
				Debug.Log("Scatter awaking.");
			base.OnComponentIsAwaking();

            AwakeMap();
			AwakeUnits();
			AwakeScattering();
		}

		protected override void OnComponentIsLoading() {
			if (xDebugLevel > 0)
				Debug.Log("Scatter loading.");

            base.OnComponentIsLoading();
			// Registers the children of each entry in Units as sources.
			StartUnits();
		}
		
		private void Update() {
			if (isFirst) {
				isFirst = false;
				
				if (xDebugLevel > 0)
					Debug.Log("Scatter first UPDATE.");
				if (IsAutoScatteringAtStart && !IsScatteringRunning)
				{
					// Scattering runs inside this first Update call, so that frame lasts until it
					// finishes.
					IsScatteringRunning = true;
				}
			}
		}
	}
}
