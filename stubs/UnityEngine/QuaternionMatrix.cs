// Stand-in for the Unity engine (UnityEngine): Quaternion and Matrix4x4, with the members the game and the other
// stand-ins (Transform, Net3dBool) use. Euler angles are degrees applied Z, then X, then Y; == on quaternions compares by dot.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// The angles (0..360) that Euler() turns back into this rotation.
		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2f * (y * z - w * x);
				float m02 = 2f * (x * z + w * y);
				float m22 = 1f - 2f * (x * x + y * y);
				float m10 = 2f * (x * y + w * z);
				float m11 = 1f - 2f * (x * x + z * z);
				float ex = (float)Math.Asin(Mathf.Clamp(-m12, -1f, 1f));
				float ey, ez;
				if (Math.Abs(m12) < 0.99999f)
				{
					ey = (float)Math.Atan2(m02, m22);
					ez = (float)Math.Atan2(m10, m11);
				}
				else
				{
					float m20 = 2f * (x * z - w * y);
					float m00 = 1f - 2f * (y * y + z * z);
					ey = (float)Math.Atan2(-m20, m00);
					ez = 0f;
				}
				return new Vector3(Mathf.Repeat(ex * Mathf.Rad2Deg, 360f), Mathf.Repeat(ey * Mathf.Rad2Deg, 360f), Mathf.Repeat(ez * Mathf.Rad2Deg, 360f));
			}
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis.Normalize();
			if (axis == Vector3.zero)
				return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float dot = Vector3.Dot(from, to);
			if (dot < -0.999999f)
			{
				// Half a turn about any axis square to from.
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1e-6f)
					axis = Vector3.Cross(Vector3.up, from);
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(from, to);
			return Normalized(new Quaternion(c.x, c.y, c.z, 1f + dot));
		}

		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		/// Interpolates the shorter way with t clamped, and normalises.
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float sign = Dot(a, b) < 0f ? -1f : 1f;
			return Normalized(new Quaternion(
				a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t,
				a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t));
		}

		private static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		private static Quaternion Normalized(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			if (m < 1e-5f)
				return identity;
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
		public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
		/// <summary>
		/// HashCode.Combine is seeded anew in each process, so these hash values change from run to
		/// run; Unity's hash mixes the component hashes with shifts and xors and gives other
		/// values.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
	}

	[Serializable]
	public struct Matrix4x4
	{
		// mRC: row R, column C.
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1f;
				return m;
			}
		}

		public bool isIdentity
		{
			get
			{
				float[,] a = ToArray();
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++)
						if (Math.Abs(a[r, c] - (r == c ? 1f : 0f)) > 1e-5f)
							return false;
				return true;
			}
		}

		/// The inverse (Gauss-Jordan with partial pivoting); all zero when the matrix is singular.
		public Matrix4x4 inverse
		{
			get
			{
				float[,] a = ToArray();
				float[,] inv = identity.ToArray();
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int r = c + 1; r < 4; r++)
						if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
							p = r;
					if (Math.Abs(a[p, c]) < 1e-12f)
						return new Matrix4x4();
					for (int k = 0; k < 4; k++)
					{
						float t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
						t = inv[c, k]; inv[c, k] = inv[p, k]; inv[p, k] = t;
					}
					float d = a[c, c];
					for (int k = 0; k < 4; k++)
					{
						a[c, k] /= d;
						inv[c, k] /= d;
					}
					for (int r = 0; r < 4; r++)
					{
						if (r == c)
							continue;
						float f = a[r, c];
						for (int k = 0; k < 4; k++)
						{
							a[r, k] -= f * a[c, k];
							inv[r, k] -= f * inv[c, k];
						}
					}
				}
				return FromArray(inv);
			}
		}

		/// Translation * rotation * scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 cx = q * new Vector3(s.x, 0f, 0f);
			Vector3 cy = q * new Vector3(0f, s.y, 0f);
			Vector3 cz = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cx.x; m.m01 = cy.x; m.m02 = cz.x; m.m03 = pos.x;
			m.m10 = cx.y; m.m11 = cy.y; m.m12 = cz.y; m.m13 = pos.y;
			m.m20 = cx.z; m.m21 = cy.z; m.m22 = cz.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		/// The point transformed by the affine part (no projective divide).
		public Vector3 MultiplyPoint3x4(Vector3 v)
		{
			return MultiplyVector(v) + new Vector3(m03, m13, m23);
		}

		public Matrix4x4 transpose
		{
			get
			{
				float[,] a = ToArray();
				float[,] t = new float[4, 4];
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++)
						t[c, r] = a[r, c];
				return FromArray(t);
			}
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			float[,] a = lhs.ToArray();
			float[,] b = rhs.ToArray();
			float[,] m = new float[4, 4];
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					for (int k = 0; k < 4; k++)
						m[r, c] += a[r, k] * b[k, c];
			return FromArray(m);
		}

		private float[,] ToArray()
		{
			return new float[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
		}

		private static Matrix4x4 FromArray(float[,] a)
		{
			Matrix4x4 m = new Matrix4x4();
			m.m00 = a[0, 0]; m.m01 = a[0, 1]; m.m02 = a[0, 2]; m.m03 = a[0, 3];
			m.m10 = a[1, 0]; m.m11 = a[1, 1]; m.m12 = a[1, 2]; m.m13 = a[1, 3];
			m.m20 = a[2, 0]; m.m21 = a[2, 1]; m.m22 = a[2, 2]; m.m23 = a[2, 3];
			m.m30 = a[3, 0]; m.m31 = a[3, 1]; m.m32 = a[3, 2]; m.m33 = a[3, 3];
			return m;
		}
	}
}
