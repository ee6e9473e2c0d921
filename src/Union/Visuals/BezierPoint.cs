using System;
using UnityEngine;

namespace Union.Visuals
{
	/// <summary>
	/// A point of a bezier line with its handles (relative to the point), its color and size.
	/// </summary>
	[Serializable]
	public class BezierPoint
	{
		public Vector3 P;
		public Vector3 HPrev;
		public Vector3 HNext;
		public Color Color = Color.white;
		public Vector3 Size = Vector3.one;

		/// <summary>
		/// The point of the cubic segment from this point to the next one at time t (0..1).
		/// </summary>
		public Vector3 GetPointAtTime( float t, BezierPoint next )
		{
			// Cubic Bernstein form; the four control points are P, P + HNext, next.P + next.HPrev
			// and next.P, so t = 0 gives P and t = 1 gives next.P.
			float u = 1f - t;
			return P * ( u * u * u )
				+ ( P + HNext ) * ( 3f * u * u * t )
				+ ( next.P + next.HPrev ) * ( 3f * u * t * t )
				+ next.P * ( t * t * t );
		}
	}
}
