/*
 * Converts colours between RGB and hue, saturation and brightness, with the hue stored as a
 * fraction of the colour circle rather than in degrees. ToColor maps back using the same six
 * sectors that FromColor uses, and Add combines two values component by component.
 */
using System;
using UnityEngine;

namespace Union.Common
{
	/// <summary>
	/// A colour as hue, saturation, brightness and alpha, each in 0..1.
	/// </summary>
	[Serializable]
	public struct HSBColor {
		public float h;
		public float s;
		public float b;
		public float a;

		public HSBColor(float h, float s, float b, float a = 1f) {
			this.h = h;
			this.s = s;
			this.b = b;
			this.a = a;
		}

		public HSBColor(Color col) {
			this = FromColor(col);
		}

		public static HSBColor FromColor(Color color) {
			float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
			float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
			float delta = max - min;

			HSBColor ret = new HSBColor(0f, 0f, max, color.a);
			// Black (max 0) and grey (delta 0) have no hue or saturation, so both stay 0 and only
			// brightness and alpha carry over.
			if (max <= 0f || delta <= 0f) {
				return ret;
			}

			ret.s = delta / max;
			if (color.r >= max) {
				// The raw hue is in sixths. Pure yellow (1,1,0) has r as max, so h = (1-0)/1 = 1,
				// which becomes 1/6 after the division below.
				ret.h = (color.g - color.b) / delta;
			} else if (color.g >= max) {
				ret.h = 2f + (color.b - color.r) / delta;
			} else {
				ret.h = 4f + (color.r - color.g) / delta;
			}
			// Repeat folds negative hues into 0..1: magenta (1,0,1) gives -1, then -1/6, then 5/6.
			ret.h = Mathf.Repeat(ret.h / 6f, 1f);
			return ret;
		}

		public Color ToColor() {
			if (s <= 0f) {
				return new Color(b, b, b, a);
			}

			// Repeat wraps a hue of 1 to 0 (red), which keeps sector in 0..5; f is the position
			// within that sector.
			float h6 = Mathf.Repeat(h, 1f) * 6f;
			int sector = Mathf.FloorToInt(h6);
			float f = h6 - sector;
			float p = b * (1f - s);
			float q = b * (1f - s * f);
			float t = b * (1f - s * (1f - f));

			switch (sector % 6) {
				case 0: return new Color(b, t, p, a);
				case 1: return new Color(q, b, p, a);
				case 2: return new Color(p, b, t, a);
				case 3: return new Color(p, q, b, a);
				case 4: return new Color(t, p, b, a);
				default: return new Color(b, p, q, a);
			}
		}

		/// <summary>
		/// Exact float comparison, so colours after a conversion round trip may differ in the last
		/// bits and compare unequal.
		/// </summary>
		public static bool operator ==(HSBColor c1, HSBColor c2) {
			return c1.h == c2.h && c1.s == c2.s && c1.b == c2.b && c1.a == c2.a;
		}

		public static bool operator !=(HSBColor c1, HSBColor c2) {
			return !(c1 == c2);
		}

		// Adds the components, the hue goes around, the others stay in 0..1.
		public static HSBColor Add(HSBColor c1, HSBColor c2) {
			return new HSBColor(
				Mathf.Repeat(c1.h + c2.h, 1f),
				Mathf.Clamp01(c1.s + c2.s),
				Mathf.Clamp01(c1.b + c2.b),
				Mathf.Clamp01(c1.a + c2.a));
		}
	}
}
