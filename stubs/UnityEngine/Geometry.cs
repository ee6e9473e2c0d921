// Stand-in for the Unity engine (UnityEngine): Rect, Bounds and LayerMask, with the members the game calls.
// Rect keeps x, y, width and height; setting xMin/yMin keeps the opposite edge, as in Unity. Rect == is exact.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float mX;
		private float mY;
		private float mWidth;
		private float mHeight;

		public Rect(float x, float y, float width, float height)
		{
			mX = x;
			mY = y;
			mWidth = width;
			mHeight = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
		{
		}

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

		public float x { get { return mX; } set { mX = value; } }
		public float y { get { return mY; } set { mY = value; } }
		public float width { get { return mWidth; } set { mWidth = value; } }
		public float height { get { return mHeight; } set { mHeight = value; } }

		public float xMin { get { return mX; } set { mWidth = xMax - value; mX = value; } }
		public float yMin { get { return mY; } set { mHeight = yMax - value; mY = value; } }
		public float xMax { get { return mX + mWidth; } set { mWidth = value - mX; } }
		public float yMax { get { return mY + mHeight; } set { mHeight = value - mY; } }

		public Vector2 position { get { return new Vector2(mX, mY); } set { mX = value.x; mY = value.y; } }
		public Vector2 size { get { return new Vector2(mWidth, mHeight); } set { mWidth = value.x; mHeight = value.y; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }

		public Vector2 center
		{
			get { return new Vector2(mX + mWidth / 2f, mY + mHeight / 2f); }
			set { mX = value.x - mWidth / 2f; mY = value.y - mHeight / 2f; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		/// <summary>
		/// == goes through Equals, which uses float.Equals, so two rects with a NaN in the same
		/// field compare equal here, whereas Unity's Rect == compares each field with float == and
		/// gives false for any NaN.
		/// </summary>
		public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
		public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }

		public bool Equals(Rect other)
		{
			return mX.Equals(other.mX) && mY.Equals(other.mY) && mWidth.Equals(other.mWidth) && mHeight.Equals(other.mHeight);
		}

		public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
		public override int GetHashCode() { return HashCode.Combine(mX, mY, mWidth, mHeight); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mX, mY, mWidth, mHeight);
		}
	}

	/// An axis-aligned box kept as centre and half size.
	[Serializable]
	public struct Bounds
	{
		private Vector3 mCenter;
		private Vector3 mExtents;

		public Bounds(Vector3 center, Vector3 size)
		{
			mCenter = center;
			mExtents = size * 0.5f;
		}

		public Vector3 center { get { return mCenter; } set { mCenter = value; } }
		public Vector3 size { get { return mExtents * 2f; } set { mExtents = value * 0.5f; } }
		/// <summary>
		/// extents, min and max have no setter here, while Unity's Bounds lets each of them be set
		/// (setting min or max moves the centre and extents).
		/// </summary>
		public Vector3 extents { get { return mExtents; } }
		public Vector3 min { get { return mCenter - mExtents; } }
		public Vector3 max { get { return mCenter + mExtents; } }
	}

	[Serializable]
	public struct LayerMask
	{
		private int mMask;

		/// Set by the host where Unity's scene data would set it.
		public int value { get { return mMask; } set { mMask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.mMask; }
	}
}
