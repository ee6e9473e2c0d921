/*
 * Component that Unity attaches only together with a MeshFilter and a PolygonCollider2D, and whose
 * callbacks also run in edit mode.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
	[RequireComponent(typeof (MeshFilter))]
	[RequireComponent(typeof (PolygonCollider2D))]
	[ExecuteInEditMode]
	public class Mesh2DColliderComponent : MonoBehaviour
	{
		private MeshFilter		filter;
		private PolygonCollider2D	polyCollider;

		public Mesh2DColliderComponent() {}

		private void Start()
		{
		}
	}
}
