// Stand-in for the Unity engine (UnityEngine): colliders. The 3D colliders only keep their values. The 2D ones answer
// point and circle tests in world space (offset, size and radius under the transform's position and scale, without
// rotation); a PolygonCollider2D, whose points Unity would make from the picture, stands for its renderer's bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}

	public class Collider : Component
	{
		public PhysicMaterial sharedMaterial { get; set; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }

		public bool OverlapPoint(Vector2 point)
		{
			return IsLive && OverlapsCircle(point, 0f);
		}

		internal bool IsLive
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}

		internal virtual bool OverlapsCircle(Vector2 point, float radius)
		{
			return false;
		}

		////-- a world box (centre, half size) against a circle
		internal static bool BoxOverlapsCircle(Vector2 center, Vector2 halfSize, Vector2 point, float radius)
		{
			float dx = Math.Max(Math.Abs(point.x - center.x) - halfSize.x, 0f);
			float dy = Math.Max(Math.Abs(point.y - center.y) - halfSize.y, 0f);
			return dx * dx + dy * dy <= radius * radius;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override bool OverlapsCircle(Vector2 point, float radius)
		{
			Vector3 scale = transform.lossyScale;
			Vector2 halfSize = new Vector2(size.x * Math.Abs(scale.x), size.y * Math.Abs(scale.y)) / 2f;
			return BoxOverlapsCircle(transform.TransformPoint(offset), halfSize, point, radius);
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override bool OverlapsCircle(Vector2 point, float radius)
		{
			Vector3 scale = transform.lossyScale;
			float worldRadius = this.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
			return (point - (Vector2)transform.TransformPoint(offset)).magnitude <= worldRadius + radius;
		}
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		internal override bool OverlapsCircle(Vector2 point, float radius)
		{
			Renderer renderer = GetComponent<Renderer>();
			if (renderer == null) { return false; }
			Bounds bounds = renderer.bounds;
			return BoxOverlapsCircle(bounds.center, bounds.extents, point, radius);
		}
	}

	public static class Physics2D
	{
		////-- every live collider on a layer of the mask that touches the circle
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
		{
			List<Collider2D> colliders = new List<Collider2D>();
			foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
			{
				if (collider.IsLive && ((1 << collider.gameObject.layer) & layerMask) != 0 && collider.OverlapsCircle(point, radius))
				{
					colliders.Add(collider);
				}
			}
			return colliders.ToArray();
		}
	}
}
