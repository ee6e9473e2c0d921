// Stand-in for the Unity engine (UnityEngine): Color, Color32, ColorUtility and Gradient with its keys, with the
// members the game calls. Color == compares as a Vector4 (approximately); Color -> Color32 rounds clamp01(c) * 255.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b) : this(r, g, b, 1f)
		{
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static bool operator ==(Color a, Color b) { return (Vector4)a == (Vector4)b; }
		public static bool operator !=(Color a, Color b) { return !(a == b); }

		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
		public override bool Equals(object other) { return other is Color && Equals((Color)other); }
		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	[Serializable]
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		public static implicit operator Color(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}

		private static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
	}

	public static class ColorUtility
	{
		/// "RRGGBBAA" in upper-case hex.
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
	}

	/// Holds its keys; a new gradient runs from opaque white to opaque white, as in Unity.
	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] mColorKeys;
		private GradientAlphaKey[] mAlphaKeys;

		public Gradient()
		{
			mColorKeys = new GradientColorKey[2];
			mColorKeys[0].color = mColorKeys[1].color = Color.white;
			mColorKeys[1].time = 1f;
			mAlphaKeys = new GradientAlphaKey[2];
			mAlphaKeys[0].alpha = mAlphaKeys[1].alpha = 1f;
			mAlphaKeys[1].time = 1f;
		}

		public GradientColorKey[] colorKeys { get { return (GradientColorKey[])mColorKeys.Clone(); } }
		public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])mAlphaKeys.Clone(); } }

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			mColorKeys = (GradientColorKey[])colorKeys.Clone();
			mAlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
		}
	}
}
