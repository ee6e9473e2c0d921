/*
 * Shows or hides a stack of layers by the main orthographic camera's view height, fading each
 * layer in over a band above its threshold. Layers are walked from last to first. After a layer
 * marked IsFullCovering is shown fully opaque, every earlier entry is hidden. Hiding moves a layer
 * sideways by InvisibleOffset from its saved position, or deactivates it when the offset is zero.
 * Refresh runs when the camera loads and on each camera late update while active.
 */
using Union.Common;
using UnityEngine;

namespace Union.Visuals
{
	public class OrthoZoomLayers : PureCameraComponent
	{
		public OrthoZoomLayer[] Layers;
		/// <summary>
		/// A nonzero value hides layers by moving them and keeps them active; zero hides them by
		/// deactivation.
		/// </summary>
		public float InvisibleOffset = 1000;

		private void LoadLayers() {
			for (int n = Layers.Length - 1; n >= 0; n--) {
				OrthoZoomLayer layerInfo = Layers[n];
				if (layerInfo.LayerObject == null) {
					continue;
				}
				// The original position is saved only in offset mode, where it is needed to move
				// layers back.
				if (InvisibleOffset != 0) {
					layerInfo.LayerOriginalPosition = layerInfo.LayerObject.transform.position;
					layerInfo.LayerObject.SetActive(true);
				}
			}
			RefreshLayers();
		}

		public void RefreshLayers() {
			if (Layers == null) return;
			float viewHeight = ((OrthoCamera)MainCamera).GetViewHeight();
			bool isInvisible = false;
			for (int n = Layers.Length - 1; n >= 0; n--) {
				OrthoZoomLayer layerInfo = Layers[n];
				if (layerInfo.LayerObject == null) {
					continue;
				}
				if (isInvisible) {
					if (InvisibleOffset != 0) {
						layerInfo.LayerObject.transform.position = new Vector3(layerInfo.LayerOriginalPosition.x + InvisibleOffset, layerInfo.LayerOriginalPosition.y, layerInfo.LayerOriginalPosition.z);
					}
					else {
						layerInfo.LayerObject.SetActive(false);
					}
					continue;
				}
				// A layer appears only once the view height reaches its VisibleHeight.
				if (viewHeight < layerInfo.VisibleHeight) {
					if (InvisibleOffset != 0) {
						layerInfo.LayerObject.transform.position = new Vector3(layerInfo.LayerOriginalPosition.x + InvisibleOffset, layerInfo.LayerOriginalPosition.y, layerInfo.LayerOriginalPosition.z);
					}
					else {
						layerInfo.LayerObject.SetActive(false);
					}
					continue;
				}
				float transparency;
				if (layerInfo.FadingOnViewHeight <= 0) {
					transparency = 1;
				}
				else {
					// Example: view height 12, VisibleHeight 10, FadingOnViewHeight 4 gives a
					// transparency of 0.5; at a height of 14 or more it reaches 1.
					transparency = viewHeight - layerInfo.VisibleHeight;
					transparency /= layerInfo.FadingOnViewHeight;
					if (transparency > 1) transparency = 1;
				}
				if (InvisibleOffset != 0) {
					layerInfo.LayerObject.transform.position = layerInfo.LayerOriginalPosition;
				}
				else {
					layerInfo.LayerObject.SetActive(true);
				}
				if (layerInfo.LayerSprite != null) {
					layerInfo.LayerSprite.LocalTransparency = transparency;
				}
				if (transparency >= 1 && layerInfo.IsFullCovering) {
					isInvisible = true;
				}
			}
		}

		protected override void OnCameraIsLoaded() {
			base.OnCameraIsLoaded ();
			LoadLayers();
		}
		
		public override void OnCameraIsLateUpdating() {
			base.OnCameraIsLateUpdating ();
			if (gameObject.activeInHierarchy) {
				RefreshLayers();
			}
		}
	}

	[System.Serializable]
	public class OrthoZoomLayer {
		public Vector3 LayerOriginalPosition;
		public GameObject LayerObject;
		public float VisibleHeight;
		public float FadingOnViewHeight = 1;
		public bool IsFullCovering = true;
		private AnySprite mLayerSprite;
		/// <summary>
		/// Loaded once from LayerObject and cached; null while no object is assigned.
		/// </summary>
		public AnySprite LayerSprite {
			get {
				if (LayerObject == null) {
					return null;
				}
				if (mLayerSprite == null) {
					mLayerSprite = LoadableComponent.LoadComponent<AnySprite>(LayerObject);
				}
				return mLayerSprite;
			}
		}
	}
}
