/*
 * Attaches a unit to a ScScatter and builds the unit's occupancy map (ScMap) on the scatter's
 * plane from its form: a rotated rectangle, a sphere, a texture or a sprite. On loading,
 * StartScatter finds the scatter and AddToScatter calls SetupContainerData, which converts the
 * transform into plane center, size, rotation and border and marks the map dirty. RefreshMap then
 * builds the map lazily. Placement is a handshake: OnUnitWillBePlaced locks the map,
 * OnUnitIsPlaced records the placement, and OnUnitIsNotPlaced undoes it. A coarse grid of copy
 * positions lets IsCopiedTooNearTo reject places next to earlier copies, and the Refresh*OnSource
 * methods derive filter colors, a cropped rect and an alpha map from the source texture.
 */
using System;
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Union.Scatter
{
  public class ScUnit : LoadableComponent
  {
    public GameObject ScatterObject;
    public Forms Form = Forms.CubeOne;
    public Texture2D FormTexture;
    public SpriteRenderer FormSprite;
    public bool IsFormInactive = true;
    public float BorderOnFine;
    public bool IsAutoPlacingInScatter;
    public bool IsSizeRangeForHeight;
    [MinMaxRange(0, 10, 1)]
    public MinMaxRange SizeRange = new MinMaxRange(0, 0);
    [MinMaxRange(0, 10, 1)]
    public MinMaxRange ScaleRange = new MinMaxRange(1, 1);
    [MinMaxRange(-180, 180, 0)]
    public MinMaxRange AngleRange = new MinMaxRange(0, 0);
    public float AngleStep = 1f;
    public float AdvanceCheckingSize;
    public Vector2 AdvanceCheckingOffset = new Vector2(0, 0);
    public int CopyingUnitNumberMaximum = -1;
    /// <summary>
    /// A value of zero or below turns copy tracking off: SetCopiedMap allocates no grid and
    /// IsCopiedTooNearTo always answers false.
    /// </summary>
    public float RepeatingUnitDistanceRatio = 1f;
    public string FilterName;
    public FilterColorSettings FilterColorSet;
    [SerializeField]
    public Gradient FilterColor = new Gradient();
    public bool FilterColorRangeMaxIs180D = true;
    [Range(0f, 100f)]
    public float FilterColorBySource;
    [Range(0f, 100f)]
    public float FilterColorSaturationMin;
    [Range(0f, 90f)]
    public float FilterColorHueBorder;
    public Rect UsedRectOnSource;
    public float UserRectBorder;
    /// <summary>
    /// Row data produced by RefreshAlphaMapOnSource, with its dimensions in the next two fields;
    /// SetupContainerData does not read it, but RefreshMap passes it to ScMap.SetByRect.
    /// </summary>
    public int[] AlphaMap;
    public int AlphaMapWidth;
    public int AlphaMapHeight;
    [Range(1, 32)]
    public int AlphaMapDivider = 1;
    /// <summary>
    /// Neighbourhood radius in grid cells for IsCopiedTooNearTo; SetCopiedMap raises it to at least
    /// 1.
    /// </summary>
    protected int copiedUnitMapDivider = 1;
    protected ScScatter mScatter;
    /// <summary>
    /// Set by OnUnitIsPlaced and cleared by OnUnitIsNotPlaced; while true, RemoveFromScatter and
    /// OnUnitWillBePlaced throw.
    /// </summary>
    protected bool mIsPlacedInScatter;
    /// <summary>
    /// Row-major grid of cells that hold a copy, indexed as x + y * copiedUnitMapWidth; null until
    /// SetCopiedMap runs.
    /// </summary>
    protected bool[] copiedUnitMap;
    protected int copiedUnitMapWidth;
    protected int copiedUnitMapHeight;
    protected Vector2 copiedUnitMapSize = Vector2.zero;
    protected int copiedUnitCounter;
    [NonSerialized]
    [HideInInspector]
    public int stepMin;
    [NonSerialized]
    [HideInInspector]
    public int stepMax;
    [NonSerialized]
    [HideInInspector]
    public int hueMask;
    [NonSerialized]
    [HideInInspector]
    public int saturationMask;
    protected ScMap mMap;
    /// <summary>
    /// Set by AwakeMap, ClearContainerData and SetupContainerData, and cleared only when RefreshMap
    /// builds a map for a known form.
    /// </summary>
    protected bool isMapDirty;
    protected Vector2 mCenterOnScatter = Vector2.zero;
    protected Vector2 mSizeOnScatter = Vector2.one;
    protected float mRotationOnScatter;
    /// <summary>
    /// Border in plane units: the chosen fine border multiplied by the scatter's FineUnit.
    /// </summary>
    protected float mBorderOnScatter;
    protected Vector2 mContainerSizeOnScatter = Vector2.one;
    /// <summary>
    /// Only written for SphereOne, as half of the larger plane size axis.
    /// </summary>
    protected float mRadiusOnPlane;
    protected Texture2D mTextureOnScatter;
    /// <summary>
    /// Pixel rectangle inside mTextureOnScatter that the map is built from; empty for CubeOne and
    /// SphereOne.
    /// </summary>
    protected Rect mTextureRect;
    protected AnySprite mFormSprite;

    public ScScatter Scatter
    {
      get
      {
        return mScatter;
      }
    }

    public int CopyingUnitCounter
    {
      get
      {
        return copiedUnitCounter;
      }
    }

    public ScMap Map
    {
      get
      {
        return mMap;
      }
    }

    public Vector2 CenterOnScatter
    {
      get
      {
        return mCenterOnScatter;
      }
    }

    public Vector2 SizeOnScatter
    {
      get
      {
        return mSizeOnScatter;
      }
    }

    public float RotationOnScatter
    {
      get
      {
        return mRotationOnScatter;
      }
    }

    public Vector2 ContainerSizeOnScatter
    {
      get
      {
        return mContainerSizeOnScatter;
      }
    }

    public bool xIsGizmo;
    public bool xIsPlacingChecker;
    public bool xWasPlacingChecker;

    /// <summary>
    /// Applies only to the Sprite form. It prefers the AnySprite cached by SetupContainerData and
    /// falls back to setting the SpriteRenderer color directly.
    /// </summary>
    public Color Color
    {
      set
      {
        if (Form != Forms.Sprite)
        {
          return;
        }
        if (mFormSprite != null)
        {
          mFormSprite.Color = value;
        }
        else
        {
          var formSprite = FormSprite;
          if (formSprite == null)
          {
            formSprite = GetComponent<SpriteRenderer>();
          }
          if (formSprite != null)
          {
            formSprite.color = value;
          }
        }
      }
    }

    /// <summary>
    /// Does nothing once a scatter is attached. An explicit ScatterObject must hold a ScScatter or
    /// this throws. Otherwise the nearest ScScatter among the parents is used and its LoadComponent
    /// is called before adding. With no scatter found, the unit silently stays unattached.
    /// </summary>
    private void StartScatter()
    {
      if (mScatter != null)
      {
        return;
      }

      ScScatter scatter;
      if (ScatterObject != null)
      {
        scatter = LoadComponent<ScScatter>(ScatterObject);
        if (scatter == null)
        {
          throw new UnityException("Defined Scatter object is not a ScScatter implementation:" + ScatterObject);
        }
      }
      else
      {
        scatter = GetComponentInParent<ScScatter>();
        if (scatter == null)
        {
          return;
        }
        scatter.LoadComponent();
      }
      AddToScatter(scatter);
    }

    /// <summary>
    /// Re-adding the current scatter is a no-op. Switching to another scatter detaches first, which
    /// throws while the unit is placed. Passing null only detaches: it returns before
    /// SetupContainerData, so the previous container data stays in place.
    /// </summary>
    public void AddToScatter(ScScatter scatter)
    {
      if (mScatter != null)
      {
        if (scatter == mScatter)
        {
          return;
        }

        RemoveFromScatter();
      }

      mScatter = scatter;
      if (mScatter == null)
      {
        return;
      }

      mScatter.OnUnitIsAdded(this);
      SetupContainerData();
    }

    /// <summary>
    /// The map is deleted and the field cleared before OnUnitIsRemoved runs, so during that
    /// callback this unit's Scatter property already returns null.
    /// </summary>
    public void RemoveFromScatter()
    {
      if (mScatter == null)
      {
        return;
      }

      if (mIsPlacedInScatter)
      {
        throw new UnityException("Placed Unit can't be removed from Scatter but:" + this);
      }

      DeleteMap();
      ScScatter scScatter = mScatter;
      mScatter = null;
      scScatter.OnUnitIsRemoved(this);
    }

    /// <summary>
    /// Only the first call with valid sizes allocates the grid; later calls return while
    /// copiedUnitMap is non-null, until xAwakeEditorScattering resets it. mapSize is the size of
    /// one cell, so a place (5, 3) with mapSize (2, 2) falls in cell (2, 1).
    /// </summary>
    public void SetCopiedMap(Vector2 mapSize, int mapWidth, int mapHeight, int mapDivider)
    {
      if (copiedUnitMap != null || RepeatingUnitDistanceRatio <= 0.0 || (mapWidth <= 0 || mapHeight <= 0))
      {
        return;
      }

      copiedUnitMap = new bool[mapWidth * mapHeight];
      copiedUnitMapWidth = mapWidth;
      copiedUnitMapHeight = mapHeight;
      copiedUnitMapDivider = mapDivider < 1 ? 1 : mapDivider;
      copiedUnitMapSize = mapSize;
    }

    /// <summary>
    /// Scans a square of (2 * divider + 1) cells on each side around the place's cell and skips
    /// cells outside the grid. With divider 1 and place cell (2, 1), cells x 1..3 and y 0..2 are
    /// tested. It answers false until at least one copy has been counted.
    /// </summary>
    public bool IsCopiedTooNearTo(Vector2 place)
    {
      if (copiedUnitCounter <= 0 || copiedUnitMap == null || RepeatingUnitDistanceRatio <= 0.0)
      {
        return false;
      }

      int cellX = Mathf.FloorToInt(place.x / copiedUnitMapSize.x);
      int cellY = Mathf.FloorToInt(place.y / copiedUnitMapSize.y);
      for (int y = cellY - copiedUnitMapDivider; y <= cellY + copiedUnitMapDivider; ++y)
      {
        if (y >= 0 && y < copiedUnitMapHeight)
        {
          for (int x = cellX - copiedUnitMapDivider; x <= cellX + copiedUnitMapDivider; ++x)
          {
            if (x >= 0 && x < copiedUnitMapWidth && copiedUnitMap[x + y * copiedUnitMapWidth])
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// The counter grows for every copy, even with no grid or when the place lies outside it. Only
    /// places inside the grid mark their cell.
    /// </summary>
    public virtual void OnUnitIsPlacedByCopy(Vector2 copiedPlace)
    {
      ++copiedUnitCounter;
      if (copiedUnitMap == null)
      {
        return;
      }

      int cellX = Mathf.FloorToInt(copiedPlace.x / copiedUnitMapSize.x);
      int cellY = Mathf.FloorToInt(copiedPlace.y / copiedUnitMapSize.y);
      if (cellX < 0 || cellX >= copiedUnitMapWidth)
      {
        return;
      }

      if (cellY < 0 || cellY >= copiedUnitMapHeight)
      {
        return;
      }

      copiedUnitMap[cellX + cellY * copiedUnitMapWidth] = true;
    }

    /// <summary>
    /// Requires an unplaced unit with an existing, unlocked map, which means SetupContainerData
    /// must have created it. Locking the map is the only state change here; the placed flag is set
    /// later by OnUnitIsPlaced.
    /// </summary>
    public virtual void OnUnitWillBePlaced()
    {
      if (mIsPlacedInScatter)
      {
        throw new UnityException("Unit can't be placed because it is already placed!");
      }

      if (mMap == null)
      {
        throw new UnityException("Unit can't be placed because it has no map!");
      }

      if (mMap.IsLocked)
      {
        throw new UnityException("Unit can't be placed because its map is locked!");
      }

      mMap.IsLocked = true;
    }

    public virtual void OnUnitIsPlaced()
    {
      mIsPlacedInScatter = true;
    }

    /// <summary>
    /// Requires a completed placement; it clears the flag and unlocks the map so the unit can be
    /// placed again.
    /// </summary>
    public virtual void OnUnitIsNotPlaced()
    {
      if (!mIsPlacedInScatter)
      {
        throw new UnityException("Unit can't be placed because it is already placed!");
      }

      mIsPlacedInScatter = false;
      if (mMap != null)
      {
        mMap.IsLocked = false;
      }
    }

    private void AwakeMap()
    {
      isMapDirty = true;
    }

    public void DeleteMap()
    {
      if (mMap == null)
      {
        return;
      }
      mMap.DeleteMaps();
      mMap = null;
    }

    /// <summary>
    /// Zeroes all plane data and marks the map dirty, but keeps the existing mMap object.
    /// </summary>
    public void ClearContainerData()
    {
      isMapDirty = true;
      mCenterOnScatter = Vector2.zero;
      mSizeOnScatter = Vector2.zero;
      mRotationOnScatter = 0f;
      mBorderOnScatter = 0f;
      mContainerSizeOnScatter = Vector2.zero;
      mRadiusOnPlane = 0f;
      mTextureOnScatter = null;
      mTextureRect = new Rect();
    }

    /// <summary>
    /// Returns false and clears the data when no scatter is attached. The recomputation always
    /// marks the map dirty, so the next RefreshMap rebuilds it.
    /// </summary>
    public bool SetupContainerData()
    {
      if (mScatter == null)
      {
        ClearContainerData();
        return false;
      }

      isMapDirty = true;
      // The unit's own fine border is used unless it is negative or smaller than the scatter's, so
      // the effective value is the larger of the two. For example, own 0.5 and scatter 1 gives 1,
      // which is then multiplied by FineUnit.
      float border = BorderOnFine;
      if (border < 0.0 || mScatter.BorderOnFine > border)
      {
        border = mScatter.BorderOnFine;
      }

      mBorderOnScatter = border * mScatter.FineUnit;
      mCenterOnScatter = mScatter.ConvertWorldOffsetToPlane(transform.position);
      mSizeOnScatter = mScatter.ConvertWorldOffsetToPlane(transform.lossyScale);
      mRotationOnScatter = mScatter.ConvertWorldAngleToPlane(transform.localEulerAngles);
      mTextureOnScatter = null;
      mTextureRect = new Rect();
      mContainerSizeOnScatter = Vector2.zero;
      // CubeOne uses no texture. Texture uses the whole FormTexture when one is assigned.
      if (Form == Forms.CubeOne || Form == Forms.Texture)
      {
        if (Form == Forms.Texture && FormTexture != null)
        {
          mTextureOnScatter = FormTexture;
          mTextureRect = new Rect(0.0f, 0.0f, FormTexture.width, FormTexture.height);
        }
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mContainerSizeOnScatter = mMap.GetContainerSizeByRect(mCenterOnScatter, mSizeOnScatter, mRotationOnScatter, mBorderOnScatter);
      }
      // Spheres ignore rotation; a plane size of (2, 3) gives a diameter of 3 and a radius of 1.5.
      if (Form == Forms.SphereOne)
      {
        mRotationOnScatter = 0f;
        float diameter = mSizeOnScatter.x;
        if (diameter < mSizeOnScatter.y)
        {
          diameter = mSizeOnScatter.y;
        }

        mRadiusOnPlane = diameter / 2f;
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mContainerSizeOnScatter = mMap.GetContainerSizeBySphere(mCenterOnScatter, mRadiusOnPlane, mBorderOnScatter);
      }
      // A Sprite unit needs a SpriteRenderer with a sprite and a texture, or this throws.
      if (Form == Forms.Sprite)
      {
        if (FormSprite == null)
        {
          FormSprite = GetComponent<SpriteRenderer>();
        }
        if (FormSprite == null)
        {
          throw new UnityException("There is no sprite component on this Unit:" + this);
        }
        mFormSprite = FormSprite.GetComponent<AnySprite>();
        if (FormSprite.sprite == null)
        {
          throw new UnityException("There is no sprite component on this Unit:" + this);
        }
        if (FormSprite.sprite.texture == null)
        {
          throw new UnityException("There is no texture on sprite component on this Unit:" + this);
        }
        mTextureOnScatter = FormSprite.sprite.texture;
        // A positive-width UsedRectOnSource is clamped to the sprite's rect; width 0 means the
        // whole sprite rect is used.
        if (UsedRectOnSource.width > 0.0)
        {
          mTextureRect = UsedRectOnSource;
          if (mTextureRect.xMin < FormSprite.sprite.rect.xMin)
          {
            mTextureRect.xMin = FormSprite.sprite.rect.xMin;
          }
          if (mTextureRect.yMin < FormSprite.sprite.rect.yMin)
          {
            mTextureRect.yMin = FormSprite.sprite.rect.yMin;
          }
          if (mTextureRect.xMax > FormSprite.sprite.rect.xMax)
          {
            mTextureRect.xMax = FormSprite.sprite.rect.xMax;
          }
          if (mTextureRect.yMax > FormSprite.sprite.rect.yMax)
          {
            mTextureRect.yMax = FormSprite.sprite.rect.yMax;
          }
        }
        else
        {
          mTextureRect = new Rect(FormSprite.sprite.rect.x, FormSprite.sprite.rect.y, FormSprite.sprite.rect.width, FormSprite.sprite.rect.height);
        }
        // Turns the scale into plane size by multiplying with the used rect's size in world units:
        // a scale of 1 and a 64 pixel wide rect at 100 pixels per unit gives 0.64.
        mSizeOnScatter.x *= mTextureRect.width / FormSprite.sprite.pixelsPerUnit;
        mSizeOnScatter.y *= mTextureRect.height / FormSprite.sprite.pixelsPerUnit;
        // Moves the center from the sprite pivot, where the transform sits, to the middle of the
        // used rect. With the pivot on the rect's left edge the x factor is 0 / 64 - 0.5 = -0.5,
        // so the center moves right by half the size.
        Vector2 pivotOffset = new Vector2(-mSizeOnScatter.x * ((FormSprite.sprite.pivot.x + FormSprite.sprite.rect.x - mTextureRect.x) / mTextureRect.width - 0.5f), -mSizeOnScatter.y * ((FormSprite.sprite.pivot.y + FormSprite.sprite.rect.y - mTextureRect.y) / mTextureRect.height - 0.5f));
        // The pivot offset is rotated by the unit's plane angle around z before it is applied.
        pivotOffset = (Vector2)(Quaternion.Euler(new Vector3(0.0f, 0.0f, mRotationOnScatter)) * pivotOffset);
        mCenterOnScatter += pivotOffset;
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mContainerSizeOnScatter = mMap.GetContainerSizeByRect(mCenterOnScatter, mSizeOnScatter, mRotationOnScatter, mBorderOnScatter);
      }
      return true;
    }

    /// <summary>
    /// Rebuilds the map only when it is dirty, creating it if it was deleted, and uses the same
    /// form-specific parameters that SetupContainerData computed. Any other form returns early and
    /// leaves the map dirty.
    /// </summary>
    public void RefreshMap()
    {
      if (!isMapDirty)
      {
        return;
      }
      if (Form == Forms.CubeOne || Form == Forms.Texture)
      {
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mMap.SetByRect(mCenterOnScatter, mSizeOnScatter, mRotationOnScatter, mBorderOnScatter, true, mTextureOnScatter, mTextureRect, false, AlphaMap, AlphaMapWidth, AlphaMapHeight, AlphaMapDivider);
        isMapDirty = false;
      }
      else if (Form == Forms.SphereOne)
      {
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mMap.SetBySphere(mCenterOnScatter, mRadiusOnPlane, mBorderOnScatter, true);
        isMapDirty = false;
      }
      else
      {
        if (Form != Forms.Sprite)
        {
          return;
        }
        if (mMap == null)
        {
          mMap = new ScMap(mScatter);
        }
        mMap.SetByRect(mCenterOnScatter, mSizeOnScatter, mRotationOnScatter, mBorderOnScatter, true, mTextureOnScatter, mTextureRect, false, AlphaMap, AlphaMapWidth, AlphaMapHeight, AlphaMapDivider);
        isMapDirty = false;
      }

      // Reached only after a map was built, so this hides the unit's renderer when IsFormInactive
      // is set.
      if (isMapDirty || !IsFormInactive)
      {
        return;
      }

      var renderer = GetComponent<Renderer>();
      if (!(renderer != null))
      {
        return;
      }

      renderer.enabled = false;
    }

    /// <summary>
    /// One-way switch: clearing IsFormInactive also stops later RefreshMap calls from hiding the
    /// renderer again.
    /// </summary>
    public void ActivateRenderer()
    {
      if (!IsFormInactive)
      {
        return;
      }

      IsFormInactive = false;
      var renderer = GetComponent<Renderer>();
      if (!(renderer != null))
      {
        return;
      }

      renderer.enabled = true;
    }

    /// <summary>
    /// A negative AdvanceCheckingSize disables the offset. Otherwise the offset is relative to the
    /// plane size: size (2, 4) with offset (0.5, 0) moves the center by (1, 0).
    /// </summary>
    public Vector2 GetCenterOfAdvanceCheckingOnScatter()
    {
      if (AdvanceCheckingSize < 0.0)
      {
        return mCenterOnScatter;
      }
      return mCenterOnScatter + new Vector2(mSizeOnScatter.x * AdvanceCheckingOffset.x, mSizeOnScatter.y * AdvanceCheckingOffset.y);
    }

    /// <summary>
    /// Returns -1 when advance checking is off. Otherwise the size is scaled by the smaller plane
    /// axis: 0.5 with size (2, 4) gives 1, which the scatter maps to a dividing index.
    /// </summary>
    public int GetDividingIndexOfAdvanceChecking()
    {
      if (AdvanceCheckingSize < 0.0)
      {
        return -1;
      }
      float checkingSize = AdvanceCheckingSize;
      if (mSizeOnScatter.x < mSizeOnScatter.y)
      {
        checkingSize *= mSizeOnScatter.x;
      }
      else
      {
        checkingSize *= mSizeOnScatter.y;
      }

      return Scatter.GetDividingIndexForSize(checkingSize);
    }

    /// <summary>
    /// Derives a hue range h1..h2 and a saturation, on a 0..1 scale, from the source texture or,
    /// without one, from the renderer's material color, and writes them into the two keys of
    /// FilterColor. Texture form expects FormTexture to be assigned.
    /// </summary>
    public void RefreshFilterColorBySource()
    {
      if (FilterColorBySource <= 0.0 || FilterColorSet == FilterColorSettings.FreeColored)
      {
        return;
      }
      float h1 = 0.0f;
      float h2 = 1f;
      float saturation = 0.0f;
      AnySprite anySprite = null;
      Texture2D texture = null;
      Rect rect = new Rect();
      if (Form == Forms.Texture)
      {
        texture = FormTexture;
        rect = new Rect(0.0f, 0.0f, (float) texture.width, (float) texture.height);
      }
      else if (Form == Forms.Sprite)
      {
        var formSprite = FormSprite;
        if (formSprite == null)
        {
          formSprite = GetComponent<SpriteRenderer>();
        }
        if (formSprite != null)
        {
          texture = formSprite.sprite.texture;
          rect = new Rect(formSprite.sprite.rect.x, formSprite.sprite.rect.y, formSprite.sprite.rect.width, formSprite.sprite.rect.height);
          anySprite = formSprite.GetComponent<AnySprite>();
        }
      }
      if (texture != null)
      {
        TextureX.CalculateTopRangeOfHueOnTexture(out h1, out h2, out saturation, texture, rect, 360, FilterColorBySource, FilterColorSaturationMin);
      }
      else
      {
        var renderer = GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null)
        {
          var hsbColor = new HSBColor(renderer.sharedMaterial.color);
          h1 = hsbColor.h;
          h2 = h1;
          saturation = hsbColor.s;
        }
      }
      // Widens the range by the border in degrees and wraps past the ends: a border of 18 turns h1
      // = 0.02 into 0.02 - 0.05 + 1 = 0.97.
      if (FilterColorHueBorder > 0.0)
      {
        h1 -= FilterColorHueBorder / 360f;
        if (h1 < 0.0)
        {
          ++h1;
        }

        h2 += FilterColorHueBorder / 360f;
        if (h2 > 1.0)
        {
          --h2;
        }
      }
      // AllFixed leaves the gradient as it is.
      if (FilterColorSet == FilterColorSettings.AllFixed)
      {
        return;
      }

      // The gradient must have exactly two color and two alpha keys; otherwise default keys at
      // times 0 and 1 with full alpha replace them.
      GradientColorKey[] colorKeys = FilterColor.colorKeys;
      if (colorKeys.Length != 2)
      {
        colorKeys = new GradientColorKey[2];
        colorKeys[0].time = 0.0f;
        colorKeys[1].time = 1f;
      }
      GradientAlphaKey[] alphaKeys = FilterColor.alphaKeys;
      if (alphaKeys.Length != 2)
      {
        alphaKeys = new GradientAlphaKey[2];
        alphaKeys[0].alpha = 1f;
        alphaKeys[0].time = 0.0f;
        alphaKeys[1].alpha = 1f;
        alphaKeys[1].time = 1f;
      }
      Color color1 = colorKeys[0].color;
      Color color2 = colorKeys[1].color;
      // For HSB-shaded sprites, both hues pass through the sprite's shader conversion and the two
      // resulting saturations are averaged.
      if (anySprite != null && (anySprite.ShaderType == AnySprite.ShaderTypes.HSB || anySprite.ShaderType == AnySprite.ShaderTypes.HSBShadow))
      {
        Color color3 = new HSBColor(h1, saturation, 1f).ToColor();
        Color color4 = new HSBColor(h2, saturation, 1f).ToColor();
        Color hsbSpritePixel1 = anySprite.GetHSBSpritePixel(color3);
        Color hsbSpritePixel2 = anySprite.GetHSBSpritePixel(color4);
        var hsbColor1 = new HSBColor(hsbSpritePixel1);
        var hsbColor2 = new HSBColor(hsbSpritePixel2);
        h1 = hsbColor1.h;
        h2 = hsbColor2.h;
        saturation = (float)((hsbColor1.s + (double)hsbColor2.s) / 2f);
      }
      var hsbColor3 = new HSBColor(color1);
      var hsbColor4 = new HSBColor(color2);
      // HueFixed keeps the hues already in the gradient; SaturationFixed keeps the average of its
      // two saturations.
      if (FilterColorSet == FilterColorSettings.HueFixed || FilterColorSet == FilterColorSettings.AllFixed)
      {
        h1 = hsbColor3.h;
        h2 = hsbColor4.h;
      }
      if (FilterColorSet == FilterColorSettings.SaturationFixed || FilterColorSet == FilterColorSettings.AllFixed)
      {
        saturation = (float)((hsbColor3.s + (double)hsbColor4.s) / 2f);
      }
      // Both keys are written at full brightness.
      colorKeys[0].color = new HSBColor(h1, saturation, 1f).ToColor();
      colorKeys[1].color = new HSBColor(h2, saturation, 1f).ToColor();
      FilterColor.SetKeys(colorKeys, alphaKeys);
    }

    /// <summary>
    /// Stores the texture area found by TextureX, using UserRectBorder, for the Texture or Sprite
    /// source. Without a texture it stores an empty rect, which SetupContainerData treats as using
    /// the whole sprite rect.
    /// </summary>
    public void RefreshUsedRectOnSource()
    {
      Texture2D texture = null;
      Rect rect = new Rect();
      if (Form == Forms.Texture)
      {
        texture = FormTexture;
        rect = new Rect(0.0f, 0.0f, (float) texture.width, (float) texture.height);
      }
      else if (Form == Forms.Sprite)
      {
        var formSprite = FormSprite;
        if (formSprite == null)
        {
          formSprite = GetComponent<SpriteRenderer>();
        }
        if (formSprite != null)
        {
          texture = formSprite.sprite.texture;
          rect = new Rect(formSprite.sprite.rect.x, formSprite.sprite.rect.y, formSprite.sprite.rect.width, formSprite.sprite.rect.height);
        }
      }
      if (texture != null)
      {
        UsedRectOnSource = TextureX.CalculateUsedRectOnTexture(texture, rect, UserRectBorder);
      }
      else
      {
        UsedRectOnSource = new Rect();
      }
    }

    /// <summary>
    /// Uses the same clamping of UsedRectOnSource as SetupContainerData, so the alpha map covers
    /// the same pixels as mTextureRect. Without a texture the map and its size are cleared.
    /// </summary>
    public void RefreshAlphaMapOnSource()
    {
      Texture2D texture = null;
      Rect sourceRect = new Rect();
      if (Form == Forms.Texture)
      {
        texture = FormTexture;
        sourceRect = new Rect(0.0f, 0.0f, texture.width, texture.height);
      }
      else if (Form == Forms.Sprite)
      {
        var formSprite = FormSprite;
        if (formSprite == null)
        {
          formSprite = GetComponent<SpriteRenderer>();
        }
        if (formSprite != null)
        {
          texture = formSprite.sprite.texture;
          if (UsedRectOnSource.width > 0.0)
          {
            sourceRect = UsedRectOnSource;
            if (sourceRect.xMin < formSprite.sprite.rect.xMin)
            {
              sourceRect.xMin = formSprite.sprite.rect.xMin;
            }
            if (sourceRect.yMin < formSprite.sprite.rect.yMin)
            {
              sourceRect.yMin = formSprite.sprite.rect.yMin;
            }
            if (sourceRect.xMax > formSprite.sprite.rect.xMax)
            {
              sourceRect.xMax = formSprite.sprite.rect.xMax;
            }
            if (sourceRect.yMax > formSprite.sprite.rect.yMax)
            {
              sourceRect.yMax = formSprite.sprite.rect.yMax;
            }
          }
          else
          {
            sourceRect = new Rect(formSprite.sprite.rect.x, formSprite.sprite.rect.y, formSprite.sprite.rect.width, formSprite.sprite.rect.height);
          }
        }
      }
      if (texture != null)
      {
        TextureX.CreateAlphaMapOnTexture(texture, sourceRect, 0.01f, AlphaMapDivider, out AlphaMap, out AlphaMapWidth, out AlphaMapHeight);
      }
      else
      {
        AlphaMap = null;
        AlphaMapWidth = 0;
        AlphaMapHeight = 0;
      }
    }

    /// <summary>
    /// Awake only marks the map dirty; attaching to a scatter waits for loading.
    /// </summary>
    protected override void OnComponentIsAwaking()
    {
      base.OnComponentIsAwaking();
      AwakeMap();
    }

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      StartScatter();
    }

    /// <summary>
    /// Resets copy tracking and placement state and drops the map reference without calling
    /// DeleteMaps or notifying the previous scatter, then marks the map dirty and attaches again.
    /// </summary>
    public void xAwakeEditorScattering()
    {
      copiedUnitMap = null;
      copiedUnitMapWidth = 0;
      copiedUnitMapHeight = 0;
      copiedUnitCounter = 0;
      mIsPlacedInScatter = false;
      mScatter = null;
      if (mMap != null)
      {
        mMap = null;
      }
      AwakeMap();
      StartScatter();
    }

    /// <summary>
    /// None lets the source decide both hue and saturation, HueFixed and SaturationFixed keep one
    /// part from the gradient, AllFixed leaves the gradient unchanged, and FreeColored skips the
    /// refresh entirely.
    /// </summary>
    public enum FilterColorSettings
    {
      None,
      HueFixed,
      SaturationFixed,
      AllFixed,
      FreeColored,
    }

    public enum Forms
    {
      CubeOne,
      SphereOne,
      Sprite,
      Texture,
    }
  }
}
