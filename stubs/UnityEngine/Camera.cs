// Stand-in for the Unity engine (UnityEngine): Camera. Nothing is rendered; the camera keeps its settings and does
// the orthographic screen-to-world conversion over its pixel rectangle (the screen, or its target texture, times rect).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public sealed class Camera : Behaviour
	{
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public int cullingMask { get; set; } = -1;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		#region Registry
		////-- the first enabled camera tagged "MainCamera"
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.IsLive && camera.gameObject.tag == "MainCamera") { return camera; }
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.IsLive) { cameras.Add(camera); }
				}
				return cameras.ToArray();
			}
		}

		private bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}
		#endregion

		#region Pixels
		////-- rect (clamped to 0..1) over the target: the screen, or the target texture
		private Rect PixelRect
		{
			get
			{
				float targetWidth = (targetTexture != null) ? targetTexture.width : Screen.width;
				float targetHeight = (targetTexture != null) ? targetTexture.height : Screen.height;
				float xMin = Mathf.Clamp01(rect.xMin), xMax = Mathf.Clamp01(rect.xMax);
				float yMin = Mathf.Clamp01(rect.yMin), yMax = Mathf.Clamp01(rect.yMax);
				return new Rect(xMin * targetWidth, yMin * targetHeight, (xMax - xMin) * targetWidth, (yMax - yMin) * targetHeight);
			}
		}

		public int pixelWidth
		{
			get { return (int)Math.Round(PixelRect.width); }
		}

		public int pixelHeight
		{
			get { return (int)Math.Round(PixelRect.height); }
		}

		////-- orthographic: the view is 2*orthographicSize high, aspect times as wide, centred on the camera; z is the distance ahead
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pixelRect = PixelRect;
			float aspect = pixelRect.width / pixelRect.height;
			float viewX = (position.x - pixelRect.x) / pixelRect.width * 2f - 1f;
			float viewY = (position.y - pixelRect.y) / pixelRect.height * 2f - 1f;
			Vector3 local = new Vector3(viewX * orthographicSize * aspect, viewY * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}
		#endregion

		public void Render()
		{
		}
	}
}
