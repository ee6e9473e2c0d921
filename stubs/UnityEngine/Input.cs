// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase, KeyCode (Unity's numbers). The state is set
// by the host (EngineHost.SetKey/SetMouse/SetTouches/SetAcceleration); a key or button that went down (or up) since
// the last frame reads as "down" ("up") until the end of the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only these key codes are defined here, while Unity's KeyCode has many more keys; the numbers
	/// of the codes listed match Unity's.
	/// </summary>
	public enum KeyCode
	{
		None = 0,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Input
	{
		private static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
		private static bool sMouse, sMouseDown, sMouseUp;
		private static Vector3 sMousePosition;
		private static Touch[] sTouches = new Touch[0];
		private static Vector3 sAcceleration;

		public static bool anyKey
		{
			// Only the left mouse button is tracked, so no other mouse button can make anyKey or
			// anyKeyDown true here; in Unity any held mouse button counts.
			get { return sKeys.Count > 0 || sMouse; }
		}

		public static bool anyKeyDown
		{
			get { return sKeysDown.Count > 0 || sMouseDown; }
		}

		public static bool GetKey(KeyCode key)
		{
			return sKeys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return sKeysDown.Contains(key);
		}

		#region Mouse (the left button only)
		public static Vector3 mousePosition
		{
			get { return sMousePosition; }
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && sMouse;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && sMouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && sMouseUp;
		}
		#endregion

		#region Touches, accelerometer
		public static int touchCount
		{
			get { return sTouches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])sTouches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return sTouches[index];
		}

		public static Vector3 acceleration
		{
			get { return sAcceleration; }
		}
		#endregion

		#region Host
		internal static void SetKey(KeyCode key, bool down)
		{
			if (!down) { sKeys.Remove(key); }
			else if (sKeys.Add(key)) { sKeysDown.Add(key); }
		}

		internal static void SetMouse(Vector2 position, bool down)
		{
			sMousePosition = position;
			if (down && !sMouse) { sMouseDown = true; }
			if (!down && sMouse) { sMouseUp = true; }
			sMouse = down;
		}

		internal static void SetTouches(Touch[] touches)
		{
			sTouches = (Touch[])touches.Clone();
		}

		internal static void SetAcceleration(Vector3 acceleration)
		{
			sAcceleration = acceleration;
		}

		internal static void EndOfFrame()
		{
			sKeysDown.Clear();
			sMouseDown = false;
			sMouseUp = false;
		}

		internal static void Reset()
		{
			sKeys.Clear();
			EndOfFrame();
			sMouse = false;
			sMousePosition = Vector3.zero;
			sTouches = new Touch[0];
			sAcceleration = Vector3.zero;
		}
		#endregion
	}
}
