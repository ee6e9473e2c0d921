/*
 * Inspector-set layout data and asset references for the lobby screen. It covers the canvas and
 * backgrounds, how packages are placed, dragged and zoomed, the sizing of the level icon grid, and
 * the sprite names used for level sub-images. It also holds the text alpha values, the buttons,
 * and the shop, completion, rating and My Photos settings. It holds data only; no logic runs here.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    public class BsLobbyProperties : LoadableComponent
    {
        public BsFrameCanvas Canvas;
        public AnySprite ContainerSprite;
        public AnySprite BGSprite;
        public GameObject Sources;

        // Since this is LOBBY, we have most vars here:  array sizes, offsets, etc as public variables
        public Vector3 PackagesOffsetInLobby = Vector3.zero;
        public int PackagesOnSide = +1;
        public float PackageDistanceRatio = 1f;
        /// <summary>
        /// Defaults to an empty rectangle, so it must be set in the inspector to cover any area.
        /// </summary>
        public Rect PackagesDragRect = new Rect();

        // Display Strings
        public TextMeshProSprite PackageNameSprite;
        public Vector3 PackageNameOffset = Vector3.zero;
        public Rect PackageInteractiveRect = new Rect();

        public AnySprite PackageReadyIcon;
        public AnySprite PackageLockedIcon;
        public AnySprite PackageNewIcon;
        public Vector3 PackageIconOffset = Vector3.zero;
        public Rect PackageIconInteractiveRect = new Rect();

        public Transform PackageSideZoomTransform;
        /// <summary>
        /// Default zoom factor of 2 for a zoomed package.
        /// </summary>
        public float PackageZoomScale = 2f;
        public Vector3 PackageZoomOffset = Vector3.zero;
        public TextMeshProSprite PackageZoomedNameSprite;
        public Vector3 PackageZoomedNameOffset = Vector3.zero;

        public AnySprite LevelIcon;
        /// <summary>
        /// Defaults to at most 5 lines of level icons.
        /// </summary>
        public int LevelLinesMax = 5;
        public Vector2 LevelDistance = Vector2.one;

        public Vector2 LevelIconSize = Vector2.one;
        public Color LevelEmptyColor = Color.white;
        /// <summary>
        /// Default aspect of 16/9, about 1.78.
        /// </summary>
        public float LevelScreenAspect = 16f / 9f;
        public float LevelInteractiveRadius = 1f;
        
        /// <summary>
        /// These strings are names, defaulting to "empty", "lock", "index", "thumb", "ready",
        /// "over" and "loop", not display text.
        /// </summary>
        public string LevelBase = "empty";
        public string LevelLocked = "lock";
        public string LevelIndex = "index";
        /// <summary>
        /// Alpha defaults for level index text: 0.25 when locked, 0.15 when completed and 0.5
        /// otherwise.
        /// </summary>
        public float LevelIndexLockedTransparency = 0.25f;
        public float LevelIndexCompletedTransparency = 0.15f;
        public float LevelIndexNormalTransparency = 0.5f;
        public string LevelThumb = "thumb";
        public float LevelThumbBorder = 5f;
        public string LevelReady = "ready";
        public string LevelOver = "over";
        public string LevelSelected = "loop";

        // APPs
        public BsTextButton TopText;
        public BsTextButton BottomText;
        public BsTextButton PlayButton;
        public BsImageButton PrevPage;
        public BsImageButton NextPage;
        public BsImageButton BackButton;
        public BsImageButton SettingsButton;
        public BsImageButton TrophiesButton;
        public BsImageButton ExitButton;
        public BsImageButton ShopButton;

        public BsLobbyPackageShop[] PackageShops;

        public BsTextButton ShopMessageTitle;
        public BsTextButton ShopMessageDesc;

        public BsLobbyPackageComplete PackageComplete;
        public BsLobbyPackageRate PackageRate;

        // My Photos
        public BsImageButton MyPhotosButton;
        public BsTextButton MyPhotosInsertButton;
        public BsTextButton MyPhotosInsertText;

        public AnySprite MyPhotosThumbPrefab;

        public BsMap MyPhotosMapPrefab;
        /// <summary>
        /// Default upper limits of 2000 wide and 1000 high for My Photos maps.
        /// </summary>
        public int MyPhotosMapWidthMax = 2000;
        public int MyPhotosMapHeightMax = 1000;
    }
}
