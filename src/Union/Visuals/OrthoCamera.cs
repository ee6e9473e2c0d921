/*
 * Drives an orthographic camera whose visible area is set by a view center, a view height and an
 * angle, and keeps it fitted to the pixel size of the camera or screen. On load,
 * OnComponentIsLoading checks the projection, applies the clear-flags effect and may send
 * rendering into a render texture that a second camera views through a renderer. LoadProjecting
 * then sets the first view from ViewDesignSize. Each Update calls UpdateScreen, which clamps the
 * aspect ratio to ViewCoreSize, stretches orthographicSize by the resulting scale and places
 * blackout borders. Helpers convert between touch, screen, relative, view and world coordinates,
 * and MakeScreenshot captures a frame, optionally isolating one object.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Union.Common;

namespace Union.Visuals
{
	[AddComponentMenu ("Union/Cameras/Ortho Camera")]
	public class OrthoCamera : PureCamera
	{
		/// <summary>
		/// LoadProjecting uses y as the first view height and throws if either component is zero or
		/// negative.
		/// </summary>
		public Vector2 ViewDesignSize = Vector2.one;
		/// <summary>
		/// The x/y ratio is the aspect ratio UpdateScreen clamps the view to; a y of zero or less
		/// makes it follow the real screen ratio.
		/// </summary>
		public Vector2 ViewCoreSize = Vector2.one; // Not 0 to make value valid

		/// <summary>
		/// Border P covers the positive side (above or right) and N the negative side (below or
		/// left); both are shown only while the view is stretched past the screen.
		/// </summary>
		public AutoScreenFitter ViewBlackoutBorderP;
		public AutoScreenFitter ViewBlackoutBorderN;
		public FaderSprite FaderSprite;

		/// <summary>
		/// Only a request: LoadRenderTexture turns the mode on only when RenderTexture,
		/// RenderTextureCamera and RenderTextureRenderer are all assigned.
		/// </summary>
		public bool IsRenderTextureOn = false;
		public Camera RenderTextureCamera;
		public Vector3 RenderTextureRendererPos = Vector3.zero;
		/// <summary>
		/// z pushes the renderer past the helper camera's near clip plane; x or y is divided by the
		/// texture ratio on load, and y sets the helper camera's orthographic size.
		/// </summary>
		public Vector3 RenderTextureRendererSize = Vector3.zero;
		public Renderer RenderTextureRenderer;
		public RenderTexture RenderTexture;
		/// <summary>
		/// Cached by LoadRenderTexture from the texture's pixel size, for rect and touch
		/// conversions.
		/// </summary>
		private Vector2 mRenderTextureSize = Vector2.zero;
		private float mRenderTextureAspectRatio = 1;

		public bool IsClearFlagsImageEffectOn = false;
		/// <summary>
		/// Applied state: copied from the inspector flag on load and changed later by
		/// SetClearFlagsImageEffect.
		/// </summary>
		private bool mIsClearFlagsImageEffectOn = false;
		private ClearFlagsImageEffect mClearFlagsImageEffect;

		/// <summary>
		/// Set true only at the end of a complete LoadRenderTexture; every pixel-size and
		/// view-height path branches on it.
		/// </summary>
		private bool mIsRenderTexture = false;

		public enum Orientations {
			NotSelected,
			Portrait,
			Landscape,
		}

		protected float mViewAngle = 0;

		public bool xNoLimits = false;

		/// <summary>
		/// MakeScreenshotAsynch sets this for the duration of a capture and then restores its
		/// earlier value.
		/// </summary>
		public bool xNoControl = false;

		/// <summary>
		/// Starts at -1 so the first UpdateScreen never matches the cached size.
		/// </summary>
		private int	mScreenWidth = -1;
		private int	mScreenHeight = -1;
		private float mAspectRatio = 1;
		/// <summary>
		/// Reading this may run UpdateScreen, so a changed pixel size also updates the scale and
		/// the borders before the ratio is returned.
		/// </summary>
		public float AspectRatio {
			get {
				UpdateScreen (false);
				return mAspectRatio;
			}
		}

		/// <summary>
		/// Uses the pixel size of the drawing camera when one exists, so a square view counts as
		/// Portrait; otherwise it falls back to Screen.orientation.
		/// </summary>
		public virtual Orientations CurrentOrientation {
			get {
				// When Screen.orientation is landscape, considual the screen is width but the camera has its own orientation.
				if (Camera != null || IsRenderTexture) {
					if (PixelWidth > PixelHeight) {
						return Orientations.Landscape;
					}
					else {
						return Orientations.Portrait;
					}
				}
				else {
					if (Screen.orientation == ScreenOrientation.LandscapeLeft 
						|| Screen.orientation == ScreenOrientation.LandscapeRight 
						|| Screen.orientation == ScreenOrientation.Landscape) {
						return Orientations.Landscape;
					}
					else {
						return Orientations.Portrait;
					}
				}
			}
		}

		/// <summary>
		/// Gets the width of the pixel.
		/// </summary>
		/// <value>The width of the pixel.</value>
		public int PixelWidth {
			// In render texture mode the helper camera's size is used, since the main camera draws
			// into the texture.
			get {
				if (IsRenderTexture) return RenderTextureCamera.pixelWidth;
				else if (Camera != null) return Camera.pixelWidth;
				else return Screen.currentResolution.width;
			}
		}

		/// <summary>
		/// Gets the height of the pixel.
		/// </summary>
		/// <value>The height of the pixel.</value>
		public int PixelHeight {
			get {
				if (IsRenderTexture) return RenderTextureCamera.pixelHeight;
				else if (Camera != null) return Camera.pixelHeight;
				else return Screen.currentResolution.height;
			}
		}

		/// <summary>
		/// Touch coordinates are scaled by pixel height on both axes; e.g. 1920x1080 gives an x
		/// ratio of about 1.78 and a y ratio of 1.
		/// </summary>
		public override float TouchScreenRatio {
			get {
				return PixelHeight;
			}
		}
		public override float TouchXRatio {
			get {
				return PixelWidth / (float)PixelHeight;
			}
		}
		public override float TouchYRatio {
			get {
				return 1;
			}
		}

		public bool IsRenderTexture {
			get { return mIsRenderTexture; }
		}

		/// <summary>
		/// Finds the effect on this object and adopts the inspector flag; the effect itself is
		/// switched only in play mode.
		/// </summary>
		private void LoadClearFlagsImageEffect() {
			mClearFlagsImageEffect = GetComponent<ClearFlagsImageEffect>();
			mIsClearFlagsImageEffectOn = IsClearFlagsImageEffectOn;
			if (!Application.isPlaying) return;
			//	Runtime
			if (mClearFlagsImageEffect != null) {
				mClearFlagsImageEffect.IsOn = mIsClearFlagsImageEffectOn;
			}
		}
		public void SetClearFlagsImageEffect(bool enabled) {
			mIsClearFlagsImageEffectOn = enabled;
			if (!Application.isPlaying) return;
			//	Runtime
			if (mClearFlagsImageEffect != null) {
				mClearFlagsImageEffect.IsOn = mIsClearFlagsImageEffectOn;
			}
		}

		/// <summary>
		/// Resets the mode first. If it is off or incomplete, the main camera renders to the screen
		/// and any helper camera and renderer are deactivated and destroyed, with the fields taking
		/// Toolkit.Destroy's result.
		/// </summary>
		private void LoadRenderTexture() {
			mIsRenderTexture = false;
			if (!Application.isPlaying) return;
			if (!IsRenderTextureOn || RenderTexture == null || RenderTextureCamera == null || RenderTextureRenderer == null) {
				Camera.targetTexture = null;
				if (RenderTextureCamera != null) {
					RenderTextureCamera.gameObject.SetActive(false);
					RenderTextureCamera = Toolkit.Destroy<Camera>(RenderTextureCamera);
				}
				if (RenderTextureRenderer != null) {
					RenderTextureRenderer.gameObject.SetActive(false);
					RenderTextureRenderer = Toolkit.Destroy<Renderer>(RenderTextureRenderer);
				}
				return;
			}
			RenderTextureCamera.gameObject.SetActive(true);
			RenderTextureRenderer.gameObject.SetActive(true);
			Camera.targetTexture = RenderTexture;
			mRenderTextureSize = new Vector2(RenderTexture.width, RenderTexture.height);
			mRenderTextureAspectRatio = mRenderTextureSize.x / mRenderTextureSize.y;
			// The renderer sits at the helper camera's position, moved along z past its near clip
			// plane by RenderTextureRendererSize.z.
			RenderTextureCamera.transform.position = RenderTextureRendererPos;
			Vector3 renderTexturePos = RenderTextureCamera.transform.position;
			renderTexturePos.z += RenderTextureCamera.nearClipPlane + RenderTextureRendererSize.z;
			RenderTextureRenderer.transform.position = renderTexturePos;
			// A texture of 512x1024 (ratio 0.5) gives localScale (2,1,1) and doubles size.x;
			// 1024x512 (ratio 2) gives (1,0.5,0.5) and halves size.y.
			if (mRenderTextureAspectRatio < 1) {
				RenderTextureRenderer.transform.localScale = new Vector3(1.0f / mRenderTextureAspectRatio, 1, 1);
				RenderTextureRendererSize.x /= mRenderTextureAspectRatio;
			}
			else {
				RenderTextureRenderer.transform.localScale = new Vector3(1, 1.0f / mRenderTextureAspectRatio, 1.0f / mRenderTextureAspectRatio);
				RenderTextureRendererSize.y /= mRenderTextureAspectRatio;
			}
			mIsRenderTexture = true;
		}
		/// <summary>
		/// Letterboxes the main camera inside the texture. With a screen ratio of 1.5 and a texture
		/// ratio of 2, the rect is 0.75 wide at x 0.125. With 2.5 against 2, it is 0.8 high at y
		/// 0.1, and orthographicSize comes from the view width instead.
		/// </summary>
		private void SetViewHeightByRenderTexture() {
			if (!IsRenderTexture) return;
			if (AspectRatio < mRenderTextureAspectRatio) {
				Camera.orthographicSize = mViewScaleToScreen * mViewHeight / 2;
				float mainCameraRectWidth = AspectRatio / mRenderTextureAspectRatio;
				Camera.rect = new Rect((1 - mainCameraRectWidth) / 2, 0, mainCameraRectWidth, 1);
				RenderTextureCamera.orthographicSize = RenderTextureRendererSize.y / 2;
			}
			else 
			{
				Camera.orthographicSize = mViewScaleToScreen * mViewWidth / (2 * mRenderTextureAspectRatio);
				float mainCameraRectHeight = mRenderTextureAspectRatio / AspectRatio;
				Camera.rect = new Rect(0, (1 - mainCameraRectHeight) / 2, 1, mainCameraRectHeight);
				RenderTextureCamera.orthographicSize = RenderTextureRendererSize.y / (2 * AspectRatio);
			}
		}

		/// <summary>
		/// In render texture mode the touch is mapped into the main camera's rect, measured in
		/// texture pixels, before ScreenToWorldPoint; otherwise the base conversion is used.
		/// </summary>
		public override Vector3 TouchToWorldPoint (Vector2 touchPos)
		{
			if (IsRenderTexture) {
				Rect toFattenCameraRect = Camera.rect;
				// Rect conversion
				toFattenCameraRect.x *= mRenderTextureSize.x;
				toFattenCameraRect.width *= mRenderTextureSize.x;
				toFattenCameraRect.y *= mRenderTextureSize.y;
				toFattenCameraRect.height *= mRenderTextureSize.y;
				// Px
				Vector2 touchPosPx;
				touchPosPx.x = toFattenCameraRect.x + touchPos.x * toFattenCameraRect.height;
				touchPosPx.y = toFattenCameraRect.y + touchPos.y * toFattenCameraRect.height;
				return Camera.ScreenToWorldPoint(new Vector3(touchPosPx.x, touchPosPx.y, 0));
			}
			else {
				return base.TouchToWorldPoint (touchPos);
			}
		}

		/// <summary>
		/// Order matters: the view height must be set before the forced UpdateScreen, whose scale
		/// change multiplies mViewHeight into orthographicSize.
		/// </summary>
		protected void LoadProjecting() {
			if (ViewDesignSize.x <= 0) {
				throw new UnityException("Wrong parameter:ViewDesignSize.x");
			}
			if (ViewDesignSize.y <= 0) {
				throw new UnityException("Wrong parameter:ViewDesignSize.y");
			}
			// Borders are loaded but hidden until UpdateScreen decides whether they are needed.
			if (ViewBlackoutBorderN != null) {
				ViewBlackoutBorderN.LoadAllComponents ();
				ViewBlackoutBorderN.gameObject.SetActive (false);
			}
			if (ViewBlackoutBorderP != null) {
				ViewBlackoutBorderP.LoadAllComponents ();
				ViewBlackoutBorderP.gameObject.SetActive (false);
			}
			SetViewPosition ((Vector2)(transform.position));
			SetViewHeight (ViewDesignSize.y);
			SetViewAngle (0);
			SetViewScaleToScreen (1);
			UpdateScreen (true);
		}

		/// <summary>
		/// Returns true only when the fit was recomputed. It does nothing outside play mode, and
		/// nothing when the size is unchanged unless forced. A zero size is cached but not applied,
		/// so it is not retried until the size changes.
		/// </summary>
		public bool UpdateScreen(bool isForced = false) {
			if (!Application.isPlaying) {
				return false;
			}
			int screenWidth = PixelWidth;
			int screenHeight = PixelHeight;
			if (mScreenWidth == screenWidth && mScreenHeight == screenHeight && !isForced) {
				return false;
			}
			mScreenWidth = screenWidth;
			mScreenHeight = screenHeight;
			if (screenWidth <= 0 || screenHeight <= 0) {
				return false;
			}
			mAspectRatio = (float)mScreenWidth / (float)mScreenHeight;
			float aspectRatioRef = 1;
			// Example: core 16:9 (about 1.778) on a 4:3 screen (about 1.333) gives a scale of
			// 1.333 and a clamped ratio of 1.778. The view keeps the core width and gains height.
			// On a wider screen the scale stays 1 and the real ratio is kept.
			if (ViewCoreSize.y > 0) {
				aspectRatioRef = ViewCoreSize.x / ViewCoreSize.y;
			}
			else {
				aspectRatioRef = mAspectRatio;
			}

			float viewScaleToScreen = 1;
			if (aspectRatioRef >= 1) {
				if (mAspectRatio < aspectRatioRef) {
					viewScaleToScreen = aspectRatioRef / mAspectRatio;
					mAspectRatio = aspectRatioRef;
				}
			}
			else {
				if (mAspectRatio > aspectRatioRef) {
					viewScaleToScreen = mAspectRatio / aspectRatioRef;
					mAspectRatio = aspectRatioRef;
				}
			}
			SetViewScaleToScreen(viewScaleToScreen);
			float blackBorder = 1f;
			// With a scale of 1.333, each border covers 0.167 of the screen height, outside the
			// 0..1 screen area: below it from -0.167 and above it from 1.
			float blackoutRatio = (viewScaleToScreen - blackBorder) / 2;
			if (ViewBlackoutBorderN != null) {
				if (viewScaleToScreen <= 1) {
					ViewBlackoutBorderN.gameObject.SetActive(false);
				}
				else {
					ViewBlackoutBorderN.gameObject.SetActive(true);
					if (mAspectRatio >= 1) {
						ViewBlackoutBorderN.ScreenArea = new Rect(0, -blackoutRatio, 1, blackoutRatio);
					}
					else {
						ViewBlackoutBorderN.ScreenArea = new Rect(-blackoutRatio, 0, blackoutRatio, 1);
					}
					ViewBlackoutBorderN.RefreshFitting();
				}
			}
			if (ViewBlackoutBorderP != null) {
				if (viewScaleToScreen <= 1) {
					ViewBlackoutBorderP.gameObject.SetActive(false);
				}
				else {
					ViewBlackoutBorderP.gameObject.SetActive(true);
					if (mAspectRatio >= 1) {
						ViewBlackoutBorderP.ScreenArea = new Rect(0, 1, 1, blackoutRatio);
					}
					else {
						ViewBlackoutBorderP.ScreenArea = new Rect(1, 0, blackoutRatio, 1);
					}
					ViewBlackoutBorderP.RefreshFitting();
				}
			}
			// CameraUpdateIndex is advanced only when the fit actually changed.
			CameraUpdateIndex += 1;
			return true;
		}
    
		private Rect ConvertViewRectToRelative(Rect viewRect, Rect basicRect) {
			Rect relativeRect = new Rect();
			if (basicRect.width > 0 && viewRect.width > 0) {
				relativeRect.x = (viewRect.x - basicRect.x) / basicRect.width;
				relativeRect.width = viewRect.width / basicRect.width;
			}
			else {
				relativeRect.x = viewRect.x;
				relativeRect.width = viewRect.width;
			}
			if (basicRect.height > 0 && viewRect.height > 0) {
				relativeRect.y = (viewRect.y - basicRect.y) / basicRect.height;
				relativeRect.height = viewRect.height / basicRect.height;
			}
			else {
				relativeRect.y = viewRect.y;
				relativeRect.height = viewRect.height;
			}
			return relativeRect;
		}
		private Rect ConvertRelativeRectToView(Rect relativeRect, Rect basicRect) {
			Rect viewRect = new Rect();
			if (basicRect.width > 0 && relativeRect.width > 0) {
				viewRect.x = relativeRect.x * basicRect.width + basicRect.x;
				viewRect.width = relativeRect.width * basicRect.width;
			}
			else {
				viewRect.x = relativeRect.x;
				viewRect.width = relativeRect.width;
			}
			if (basicRect.height > 0 && relativeRect.height > 0) {
				viewRect.y = relativeRect.y * basicRect.height + basicRect.y;
				viewRect.height = relativeRect.height * basicRect.height;
			}
			else {
				viewRect.y = relativeRect.y;
				viewRect.height = relativeRect.height;
			}
			return viewRect;
		}
		/** 
		 * Change rect by isSizeOnly:
		 * true) change size but keep the center
		 * false) change all
		 */
		private Rect ChangeRectFullyOrSizeOnly(Rect originalRect, Rect newRect, bool isSizeOnly) {
			if (!isSizeOnly) {
				return newRect;
			}
			if (originalRect.width <= 0 || originalRect.height <= 0) {
				return newRect;
			}
			if (newRect.width > 0) {
				newRect.x = originalRect.center.x - newRect.width / 2;
			}
			if (newRect.height > 0) {
				newRect.y = originalRect.center.y - newRect.height / 2;
			}
			return newRect;
		}
		/// <summary>
		/// Only the rect's center and height are used; the width follows from the aspect ratio.
		/// </summary>
		private void SetViewTo(Rect viewRect) {
			SetViewTo(viewRect.center, viewRect.height);
		}
		private void SetViewTo(Vector2 center, float height) {
			SetViewPosition(center);
			SetViewHeight(height);
		}

		/// <summary>
		/// Derived from the clamped aspect ratio after a screen refresh, so it stays consistent
		/// with orthographicSize.
		/// </summary>
		protected float mViewWidth {
			get {
				UpdateScreen (false);
				return mViewHeight * AspectRatio;
			}
		}
		protected Vector2 mViewCenter = Vector2.zero;
		protected float mViewHeight = 1f;

		/// <summary>
		/// Set view to target
		/// </summary>
		/// <param name="viewPos">View position.</param>
		public void SetViewPosition(Vector2 viewPos) {
			if (!Application.isPlaying) return;
			mViewCenter = viewPos;
			transform.position = new Vector3(viewPos.x, viewPos.y, transform.position.z);
		}
		public Vector2 GetViewPosition() {
			return mViewCenter;
		}

		/// <summary>
		/// Set view height of camera
		/// </summary>
		/// <param name="viewHeight">View height.</param>
		public void SetViewHeight(float viewHeight) {
			if (!Application.isPlaying) return;
			mViewHeight = viewHeight;
			if (IsRenderTexture) {
				SetViewHeightByRenderTexture();
			}
			else {
				Camera.orthographicSize = mViewScaleToScreen * mViewHeight / 2;
			}
		}

		public float GetViewWidth() {
			return mViewWidth;
		}

		public float GetViewHeight() {
			return mViewHeight;
		}

		/// <summary>
		/// Width for any height at the current clamped ratio, without changing the view.
		/// </summary>
		public float GetViewWidth(float viewHeight) {
			UpdateScreen (false);
			return viewHeight * AspectRatio;
		}

		/* It doesn't cover rotation angle */
		public Rect GetViewRect(Vector2 viewPos, float viewHeight) {
			Vector2 viewSize = new Vector2(GetViewWidth(viewHeight), viewHeight);
			return new Rect(viewPos - viewSize/2, viewSize);
		}

		/// <summary>
		/// Extra vertical stretch from UpdateScreen; 1 means the screen already matches the core
		/// ratio.
		/// </summary>
		protected float mViewScaleToScreen = 1;

		/// <summary>
		/// Set view angle
		/// </summary>
		/// <param name="viewAngle">View angle.</param>
		public void SetViewAngle(float viewAngle) {
			if (!Application.isPlaying) return;
			mViewAngle = viewAngle;
			Camera.transform.localRotation = GetViewRotation ();
		}

		public float GetViewAngle() {
			return mViewAngle;
		}
		public Quaternion GetViewRotation() {
			if (mViewAngle == 0) {
				return Quaternion.identity;
			}
			else {
				return Quaternion.Euler(0, 0, mViewAngle);
			}
		}
		public Quaternion GetViewInverseRotation() {
			if (mViewAngle == 0) {
				return Quaternion.identity;
			}
			else {
				return Quaternion.Euler(0, 0, -mViewAngle);
			}
		}

		/// <summary>
		/// Set scale of view and screen.
		/// </summary>
		/// <param name="viewScaleToScreen">
		/// View scale to screen.
		/// </param>
		public void SetViewScaleToScreen(float viewScaleToScreen) {
			if (!Application.isPlaying) return;
			mViewScaleToScreen = viewScaleToScreen;
			if (IsRenderTexture) {
				SetViewHeightByRenderTexture();
			}
			else {
				Camera.orthographicSize = mViewScaleToScreen * mViewHeight/2;
			}
		}

		/// <summary>
		/// World to view point.
		/// </summary>
		public Vector2 WorldToViewPoint(Vector3 worldPos) {
			Vector3 viewPos = transform.InverseTransformPoint(worldPos);
			return (Vector2)viewPos;
		}

		public Vector2 WorldToViewSize(Vector3 worldSize) {
			Vector3 viewSize = transform.InverseTransformVector(worldSize);
			return (Vector2)viewSize;
		}

		public Vector3 ViewToWorldPoint(Vector2 viewPos) {
			return transform.TransformPoint(viewPos);
		}

		public Vector3 ViewToWorldSize(Vector2 viewSize) {
			return transform.TransformVector(viewSize);
		}

		/// <summary>
		/// Relative to view point.
		/// </summary>
		/// <returns>The to view point.</returns>
		/// <param name="relativePos">Relative position.</param>
		public Vector2 RelativeToViewPoint(Vector2 relativePos) {
			Vector2 relativePointInMetre = (Vector2)transform.InverseTransformVector(relativePos);
			return Vector2.Scale(relativePointInMetre, new Vector2(mViewWidth, mViewHeight));
		}

		/// <summary>
		/// View to relative point.
		/// </summary>
		/// <returns>The to relative point.</returns>
		/// <param name="viewPos">View position.</param>
		public Vector2 ViewToRelativePoint(Vector2 viewPos) {
			Vector2 relativePoint = Vector2.Scale(viewPos, new Vector2(1.0f/mViewWidth, 1.0f/mViewHeight));
			return (Vector2)transform.TransformVector(relativePoint);
		}

		/// <summary>
		/// Relative to view size.
		/// </summary>
		/// <returns>The to view size.</returns>
		/// <param name="relativeSize">Relative size.</param>
		public Vector2 RelativeToViewSize(Vector2 relativeSize) {
			return Vector2.Scale(relativeSize, new Vector2(mViewWidth, mViewHeight));
		}

		/// <summary>
		/// View to relative size.
		/// </summary>
		/// <returns>The to relative size.</returns>
		/// <param name="viewSize">View size.</param>
		public Vector2 ViewToRelativeSize(Vector2 viewSize) {
			return Vector2.Scale(viewSize, new Vector2(1.0f/mViewWidth, 1.0f/mViewHeight));
		}

		/// <summary>
		/// Touch to view point.
		/// </summary>
		public Vector2 TouchToViewPoint(Vector2 touchPos) {
			return ScreenToViewPoint(TouchToScreenPoint(touchPos));
		}

		/// <summary>
		/// Touch to view size.
		/// </summary>
		public Vector2 TouchToViewSize(Vector2 touchSize) {
			return ScreenToViewSize(TouchToScreenSize(touchSize));
		}

		/// <summary>
		/// Screen to view point.
		/// </summary>
		public Vector2 ScreenToViewPoint(Vector2 screenPos) {
			Vector2 screenIndLent = new Vector2(
				(screenPos.x - PixelWidth/2f) / PixelWidth,
				(screenPos.y - PixelHeight/2f) / PixelHeight
			);
			return RelativeToViewPoint(screenIndLent);
		}

		/// <summary>
		/// Screen to view point.
		/// </summary>
		public Vector2 ScreenToViewPoint(Vector3 screenPos) {
			return ScreenToViewPoint((Vector2)screenPos);
		}

		/// <summary>
		/// View to screen point.
		/// </summary>
		public Vector3 ViewToScreenPoint(Vector2 viewPos) {
			return new Vector3(
				ViewToRelativePoint(viewPos).x * PixelWidth + PixelWidth/2f,
				ViewToRelativePoint(viewPos).y * PixelHeight + PixelHeight/2f,
				transform.position.z
			);
		}

		/// <summary>
		/// Screen to view size.
		/// </summary>
		public Vector2 ScreenToViewSize(Vector3 screenSize) {
			return (Vector2)(screenSize * (mViewHeight/PixelHeight));
		}

		/// <summary>
		/// View to screen size.
		/// </summary>
		public Vector2 ViewToScreenSize(Vector2 viewSize) {
			return viewSize / (mViewHeight/PixelHeight);
		}

		/// <summary>
		/// Gets the view rect of full screen.
		/// </summary>
		public Rect GetViewRectOfFullScreen() {
			return new Rect(mViewCenter.x - mViewWidth/2, mViewCenter.y - mViewHeight/2, mViewWidth, mViewHeight);
		}

		/// <summary>
		/// Gets the view rect of safe area of mobile phones.
		/// </summary>
		public Rect GetViewRectOfSafeArea() {
			Rect safeArea = Screen.safeArea;

			Vector2 screenCenter = ScreenToViewPoint(safeArea.center);
			Vector2 screenSize = ScreenToViewSize(safeArea.size);

			return new Rect(screenCenter.x - screenSize.x/2, screenCenter.y - screenSize.y/2, screenSize.x, screenSize.y);
		}

		/// <summary>
		/// An empty or null path returns without capturing; otherwise the work runs as a coroutine
		/// so it can wait for the end of the frame.
		/// </summary>
		public void MakeScreenshot(string filePath, bool isRenderingOnAllCameras = false, GameObject exclusiveObject = null, bool isFittingAllExclusiveSprites = false, int superSize = 1, Rect viewRect = default(Rect)) {
			if (string.IsNullOrEmpty(filePath)) {
				return;
			}
			StartCoroutine (MakeScreenshotAsynch (filePath, isRenderingOnAllCameras, exclusiveObject, isFittingAllExclusiveSprites, superSize, viewRect));
		}
		private IEnumerator MakeScreenshotAsynch(string filePath, bool isRenderingOnAllCameras = false, GameObject exclusiveObject = null, bool isFittingAllExclusiveSprites = false, int superSize = 1, Rect viewRect = default(Rect)) {
			bool wasNoControl = xNoControl;
			xNoControl = true;
			Transform parentTOfExclusive = null;
			GameObject[] rootObjects = null;
			Rect lastViewRect = new Rect (0, 0, 0, 0);
			if (exclusiveObject != null) {
				// Builds a view-space bounding box over every sprite with a renderer, inactive
				// ones included. It replaces viewRect only if the box has positive width and
				// height.
				if (isFittingAllExclusiveSprites) {
					AnySprite[] allSprites = exclusiveObject.GetComponentsInChildren<AnySprite>(true);
					Vector2 allMinPos = Vector2.zero;
					Vector2 allMaxPos = Vector2.zero;
					bool isFirst = true;
					for (int n = 0; n < allSprites.Length; n++) {
						AnySprite anySprite = allSprites[n];
                        if (anySprite.Renderer == null) {
                            continue;
                        }
						Bounds spriteBounds = anySprite.Renderer.bounds;
						Vector2 minPos = WorldToViewPoint(spriteBounds.min);
						Vector2 maxPos = WorldToViewPoint(spriteBounds.max);
						if (isFirst) {
							isFirst = false;
							allMinPos = minPos;
							allMaxPos = maxPos;
						}
						else {
							if (minPos.x < allMinPos.x) {
								allMinPos.x = minPos.x;
							}
							if (minPos.y < allMinPos.y) {
								allMinPos.y = minPos.y;
							}
							if (maxPos.x > allMaxPos.x) {
								allMaxPos.x = maxPos.x;
							}
							if (maxPos.y > allMaxPos.y) {
								allMaxPos.y = maxPos.y;
							}
						}
					}
					if (allMaxPos.x > allMinPos.x && allMaxPos.y > allMinPos.y) {
						viewRect = new Rect(allMinPos, allMaxPos-allMinPos);
					}
				}
				// The full-screen rect is saved only when the view is moved, and the restore step
				// checks for exactly that.
				if(viewRect.width > 0 && viewRect.height > 0) {
					lastViewRect = GetViewRectOfFullScreen();
					SetViewTo(viewRect);
					Debug.Log("Screen shot:" + viewRect.center.x + "," + viewRect.center.y + " - " + viewRect.width + "," + viewRect.height + " : " + filePath);
				}
				// The exclusive object is moved to the scene root so that deactivating the other
				// roots cannot hide it. The camera's root is found by walking up its parents.
				parentTOfExclusive = exclusiveObject.transform.parent;
				exclusiveObject.transform.SetParent(null);
				GameObject cameraRootObject = Camera.gameObject;
				for(;;) {
					Transform parent = cameraRootObject.transform.parent;
					if (parent == null) {
						break;
					}
					cameraRootObject = parent.gameObject;
				}
				rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects ();
				for (int n = 0; n < rootObjects.Length; n++) {
					GameObject rootObject = rootObjects [n];
					// The exclusive root, the camera's root and roots already inactive are nulled
					// out, so the restore loop reactivates only what this loop turned off.
					if (rootObject == exclusiveObject || rootObject == cameraRootObject || !rootObject.activeSelf) {
						rootObjects [n] = null;
					}
					else {
						rootObject.SetActive (false);
					}
				}
				exclusiveObject.SetActive (true);
			}
            // Waits until rendering for this frame has finished before capturing.
            yield return new WaitForEndOfFrame();
			// A superSize above 1 uses ScreenCapture at that multiplier. Otherwise a screen-sized
			// texture is rendered, read back and written as PNG.
			if (superSize > 1) {
				ScreenCapture.CaptureScreenshot (filePath, superSize);
			}
			else {
				RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
				RenderTexture mainTargetTexture = Camera.targetTexture;
				Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
				if (isRenderingOnAllCameras) {
					// Each camera renders into the shared texture in turn and gets its own target
					// back afterwards.
					foreach (Camera capturingCamera in Camera.allCameras) {
						RenderTexture capturingTarget = capturingCamera.targetTexture;
						capturingCamera.targetTexture = rt;
						capturingCamera.Render();
						capturingCamera.targetTexture = capturingTarget;
					}
				}
				else {
					Camera.targetTexture = rt;
					Camera.Render();
				}
				RenderTexture.active = rt;
				screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
				screenShot.Apply();
				System.IO.File.WriteAllBytes(filePath, screenShot.EncodeToPNG());
				if (!isRenderingOnAllCameras) {
					Camera.targetTexture = mainTargetTexture;
				}
				RenderTexture.active = null;
				Destroy(rt);
				Destroy(screenShot);
				yield return 0;
			}
			yield return 0;
			// Restores in reverse: root objects, the exclusive object's parent, the view, then the
			// control flag.
			if (rootObjects != null) {
				for (int n = 0; n < rootObjects.Length; n++) {
					GameObject rootObject = rootObjects [n];
					if (rootObject == null) {
						continue;
					}
					rootObject.SetActive (true);
				}
			}
			if (parentTOfExclusive != null) {
				exclusiveObject.transform.SetParent(parentTOfExclusive);
			}
			if (lastViewRect.width > 0 && lastViewRect.height > 0) {
				SetViewTo(lastViewRect);
			}
			xNoControl = wasNoControl;
		}


		/**
		 * Load
		 */
		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			if (!Camera.orthographic) {
				throw new UnityException("Please switch camera to Orthographic projection!");
			}
			this.LoadClearFlagsImageEffect();
			this.LoadRenderTexture();
			this.LoadProjecting();
			if (this.FaderSprite != null) {
				this.FaderSprite.LoadComponent ();
			}
		}

		/**
		 * Main LOOP
		 */
		protected override void Update() {
			if (Camera == null) {
				return;
			}
			base.Update ();
			UpdateScreen (false);
		}
	}
}
