/*
 * Fakes depth for a sprite by scaling, shifting and fading it against how far its Transform has
 * moved toward the camera along z from a reference depth. When the camera loads, LoadPlan records
 * the reference depth and the forward, back and shadow sprites' offsets, rotations and scales.
 * RefreshPlan then reapplies those values around the Transform on each camera late update. It
 * shows whichever of the forward or back sprite matches the Transform's facing and hides the
 * other. ProjectPoint, ProjectSize and ProjectZ all share projectionCenter, so AdjustPlan
 * re-centers every later projection.
 */
using UnityEngine;


namespace Union.Visuals
{
	[AddComponentMenu("Union/Sprites/Plan Sprite")]
	public class PlanSprite : AnySprite
	{
		public AnySprite ForwardSprite = null;
		public AnySprite BackSprite = null;
		public AnySprite ShadowContainerSprite = null;
		public AnySprite ShadowSprite = null;
		public Transform Transform = null;
		public bool IsPositionProjected = false;
		public bool IsScaleProjected = false;
		public bool IsShadowProjected = false;
		public bool IsTransparencyProjected = false;
		public float ShadowFadeZMin = 0;
		public float ShadowFadeTransparencyAtZMin = 0;
		public float Focus = 1;
		public Vector3 PositionOffsetByZ = Vector3.zero;
		public Vector3 ShadowOffsetByZ = Vector3.zero;
		public static float MinimumDistanceToFocus = 0.00001f;
		/// <summary>
		/// x and y follow the camera, but z is the Transform's own depth at load or adjust time, so
		/// later z movement is measured from there.
		/// </summary>
		private Vector3 projectionCenter = Vector3.zero;
		private Vector3 forwardOffset = Vector3.zero;
		private Quaternion forwardRotation = Quaternion.identity;
		private Vector3 forwardScale = Vector3.one;
		private Vector3 backOffset = Vector3.zero;
		private Quaternion backRotation = Quaternion.identity;
		private Vector3 backScale = Vector3.one;
		private Vector3 shadowOffset = Vector3.zero;
		private Quaternion shadowRotation = Quaternion.identity;
		private Vector3 shadowOriginalScale = Vector3.one;
		private float shadowTransparency = 1;
		private void LoadPlan()
		{
			if (Transform == null)
			{
				Transform = base.transform;
			}
			projectionCenter = new Vector3(MainCamera.transform.position.x, MainCamera.transform.position.y, Transform.position.z);
			if (ForwardSprite != null)
			{
				forwardOffset = ForwardSprite.transform.position - Transform.position;
				// Rotations are stored relative to the Transform so RefreshPlan can reapply them
				// as stored * Transform.rotation.
				forwardRotation = ForwardSprite.transform.rotation * Quaternion.Inverse(Transform.rotation);
				forwardScale = ForwardSprite.transform.localScale;
			}
			if (BackSprite != null)
			{
				backOffset = BackSprite.transform.position - Transform.position;
				backRotation = BackSprite.transform.rotation * Quaternion.Inverse(Transform.rotation);
				backScale = BackSprite.transform.localScale;
			}
			if (ShadowContainerSprite != null)
			{
				shadowOffset = ShadowContainerSprite.transform.position - Transform.position;
				shadowOriginalScale = ShadowContainerSprite.transform.localScale;
				shadowTransparency = ShadowContainerSprite.LocalTransparency;
				if (ShadowSprite != null)
				{
					shadowRotation = ShadowSprite.transform.rotation;
				}
				else
				{
					shadowRotation = ShadowContainerSprite.transform.rotation;
				}
			}
		}
		public void AdjustPlan()
		{
			projectionCenter = new Vector3(MainCamera.transform.position.x, MainCamera.transform.position.y, Transform.position.z);
		}
		public void RefreshPlan()
		{
			// Only movement toward negative z counts; for example, center z 5 and object z 3 give
			// d = -2, so the offsets below are scaled by 2.
			float d = Transform.position.z - projectionCenter.z;
			if (d > 0)
			{
				d = 0;
			}
			Vector3 position;
			if (IsPositionProjected)
			{
				position = ProjectPoint(Transform.position);
			}
			else
			{
				position = Transform.position;
			}
			position += -d * PositionOffsetByZ;
			Vector2 forwardSize;
			if (IsScaleProjected)
			{
				forwardSize = ProjectSize(Transform.localScale, position.z);
			}
			else
			{
				forwardSize = Vector2.one;
			}
			AnySprite showSprite;
			AnySprite hideSprite;
			Vector3 showOffset;
			Quaternion showRotation;
			Vector3 showInternalScale;
			// An unrotated Transform's back vector has z = -1, so the forward sprite shows;
			// turning it half around flips this to the back sprite.
			if ((Transform.rotation * Vector3.back).z < 0)
			{
				showSprite = ForwardSprite;
				hideSprite = BackSprite;
			}
			else
			{
				showSprite = BackSprite;
				hideSprite = ForwardSprite;
			}
			// If the chosen side has no sprite, the other one is shown instead so something stays
			// visible.
			if (showSprite == null)
			{
				showSprite = hideSprite;
				hideSprite = null;
			}
			if (hideSprite != null)
			{
				hideSprite.gameObject.SetActive(false);
			}
			if (showSprite != null)
			{
				showSprite.gameObject.SetActive(true);
				if (showSprite == ForwardSprite)
				{
					showOffset = forwardOffset;
					showRotation = forwardRotation;
					showInternalScale = forwardScale;
				}
				else
				{
					showOffset = backOffset;
					showRotation = backRotation;
					showInternalScale = backScale;
				}
				// Vector2.Scale leaves z at zero here; z is taken from Transform.localScale on the
				// next assignment.
				showInternalScale = Vector2.Scale(showInternalScale, Transform.lossyScale);
				showSprite.transform.position = position + showOffset;
				showSprite.transform.rotation = showRotation * Transform.rotation;
				showSprite.transform.localScale = new Vector3(showInternalScale.x * forwardSize.x, showInternalScale.y * forwardSize.y, Transform.localScale.z);
				if (IsTransparencyProjected)
				{
					showSprite.LocalTransparency = Transparency;
				}
				if (ShadowContainerSprite != null)
				{
					ShadowContainerSprite.transform.position = position + shadowOffset + ShadowOffsetByZ * -d;
					Vector3 shadowScale;
					if (IsShadowProjected)
					{
						shadowScale = new Vector3(shadowOriginalScale.x * forwardSize.x, shadowOriginalScale.y * forwardSize.y, 0);
					}
					else
					{
						// When the shadow is not projected it shrinks as the sprite grows; with
						// scale projection off, forwardSize is one and the scale is unchanged.
						shadowScale = new Vector3(shadowOriginalScale.x / forwardSize.x, shadowOriginalScale.y / forwardSize.y, 0);
					}
					ShadowContainerSprite.transform.localScale = Vector3.Scale(shadowScale, Transform.lossyScale);
					// This holds the transparency gap until the branches below turn it into the
					// final value.
					float shadowTransparencyRatio = ShadowFadeTransparencyAtZMin - shadowTransparency;
					if (shadowTransparencyRatio == 0 || d >= 0)
					{
						shadowTransparencyRatio = shadowTransparency;
					}
					else if (d <= ShadowFadeZMin)
					{
						shadowTransparencyRatio = ShadowFadeTransparencyAtZMin;
					}
					else
					{
						// This is a linear fade between the loaded transparency and
						// ShadowFadeTransparencyAtZMin. For example, loaded 1, target 0.2,
						// ShadowFadeZMin -4 and d -2 give -2 / -4 * -0.8 + 1 = 0.6.
						shadowTransparencyRatio = d / ShadowFadeZMin * shadowTransparencyRatio + shadowTransparency;
					}
					if (IsTransparencyProjected)
					{
						shadowTransparencyRatio *= Transparency;
					}
					ShadowContainerSprite.LocalTransparency = shadowTransparencyRatio;
					//transfer the rotation
					if (ShadowSprite != null)
					{
						ShadowSprite.transform.rotation = shadowRotation * Transform.rotation;
					}
					else
					{
						ShadowContainerSprite.transform.rotation = shadowRotation * Transform.rotation;
					}
				}
			}
		}
		public Vector3 ProjectPoint(Vector3 v)
		{
			return new Vector3(ProjectValue(v.x - projectionCenter.x, v.z) + projectionCenter.x, ProjectValue(v.y - projectionCenter.y, v.z) + projectionCenter.y, ProjectZ(v.z));
		}
		public Vector2 ProjectSize(Vector2 v, float z)
		{
			// Depths past the center are clamped so they project at scale one.
			z = ProjectZ(z);
			return new Vector2(ProjectValue(v.x, z), ProjectValue(v.y, z));
		}
		public float ProjectZ(float z)
		{
			return Mathf.Min(z, projectionCenter.z);
		}
		/// <summary>
		/// Scales x by Focus / (Focus + z - center). For example, Focus 10 and z two units below
		/// center give 10 / 8, so x = 4 becomes 5.
		/// </summary>
		public float ProjectValue(float x, float z)
		{
			if (Focus <= 0 || z >= projectionCenter.z)
			{
				return x;
			}
			float d = Focus + (z - projectionCenter.z);
			// Depths at or beyond Focus in front of the center would divide by zero or flip sign,
			// so the divisor is floored at MinimumDistanceToFocus.
			if (d <= MinimumDistanceToFocus)
			{
				d = MinimumDistanceToFocus;
			}
			return x * (Focus / d);
		}
		protected override void OnCameraIsLoaded()
		{
			base.OnCameraIsLoaded();
			// The values captured by LoadPlan must exist before RefreshPlan uses them.
			LoadPlan();
			RefreshPlan();
			RefreshOnLateUpdate();
		}
		public override void OnCameraIsLateUpdating()
		{
			base.OnCameraIsLateUpdating();
			RefreshOnLateUpdate();
			// Refresh is skipped while the object is inactive in the hierarchy.
			if (gameObject.activeInHierarchy)
			{
				RefreshPlan();
			}
		}
	}
}
