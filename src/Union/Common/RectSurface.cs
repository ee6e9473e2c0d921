using UnityEngine;

namespace Union.Common
{
	/////////////////////////////////////////////////////////////////
	/// <summary>Defines a rectangle based on a GameObject position</summary>
	[UnityEngine.AddComponentMenu("Union/Rect Surface")]
	public class RectSurface
		:
		Union.Common.LoadableComponent
	{
		/// <summary>The name of the surface (optional)</summary>
		public string RectName;

		/// <summary>The rectangle based on object position in Unity (World Y	<>		2D  Local Y)</summary>
		public Rect Rect = new Rect();

		/// <summary>Local min (bottom left)</summary>
		public Vector3 LocalMin { get { return new Vector3(Rect.min.x, Rect.min.y, 0); } }

		/// <summary>Local max (top right)</summary>
		public Vector3 LocalMax { get { return new Vector3(Rect.max.x, Rect.max.y, 0); } }

		/// <summary>Transformed world min (bottom left)</summary>
		public Vector3 WorldMin { get { return transform.TransformPoint(LocalMin); } }

		/// <summary>Transformed world max (top right)</summary>
		public Vector3 WorldMax { get { return transform.TransformPoint(LocalMax); } }

		/// <summary>World rect</summary>
		/// <value>The world rect.</value>
		public Rect WorldRect 
		{ 
			get
			{
				Vector3 min = WorldMin, max = WorldMax;
				// Built from the two transformed corners only. Rotation makes it differ from the
				// true bounds, and a flip or half turn gives a negative width or height. Z is
				// dropped.
				return new Rect(min.x, min.y, max.x - min.x, max.y - min.y); 
			}
		}
	}
}
