/*
 * Drives a chain of spring-loaded joints. Each JointRotator takes as parent the JointRotator that
 * Toolkit.GetAnyParent returns for its transform, or itself when there is none, which marks the
 * root. Only the root acts in Update, and it recurses into the children that name it as parent, so
 * each joint is moved after its parent. A joint's angle is mCurrentAngle, a spring part that
 * swings back to zero, plus mAdditionalAngle, an offset set from outside. When the control angle
 * moves, the spring part is shifted the opposite way, so the joint lags and then springs back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Union.Common;
using Union.Visuals;

namespace Union.Effects.Movers {

	public class JointRotator: MoverAssistant {

		public Vector3 Axis = Vector3.forward;

		[MinMaxRange(-180.0f, 180.0f, 0)]
		public MinMaxRange MarginAngle = new MinMaxRange(-15.0f, 15.0f);
		
		[Range(0, 10)]
		public float FollowForce = 0.5f;
		[Range(0, 100)]
		public float SubsidePercent = 1.0f;

		/// <summary>
		/// Holds this very component for the root; Parent hides that by returning null.
		/// </summary>
		private JointRotator tpParent;
		/// <summary>
		/// Filled by GetComponentsInChildren, so it includes this object's own JointRotator and
		/// every deeper descendant, not only direct children.
		/// </summary>
		private JointRotator[] tcChildren;

		private float mAdditionalAngle;
		/// <summary>
		/// Control angle seen at the last refresh; the difference to the new value is how far the
		/// control moved.
		/// </summary>
		private float lastControlAngle;

		private float mCurrentAngle;
		private float currentSpeed;

		private Quaternion baseRotation = Quaternion.identity;

		public JointRotator() {
		}

		public JointRotator Parent {
			get {
				if (tpParent == null) {
					RefreshHy();
				}
				if (tpParent == this) {
					return null;
				}
				return tpParent;
			}
		}

		public JointRotator[] Children {
			get {
				if (tcChildren == null) {
					RefreshHy();
				}
				return tcChildren;
			}
		}

		public float JointAngle {
			get {
				return mCurrentAngle+mAdditionalAngle;
			}
			// Clamps the total and stores only the spring part. Example: margin -15..15,
			// additional 5, set 20 → clamped to 15 → mCurrentAngle 10.
			set {
				if (value<MarginAngle.Min) { value = MarginAngle.Min; }
				if (value>MarginAngle.Max) { value = MarginAngle.Max; }
				mCurrentAngle = value-mAdditionalAngle;
			}
		}

		/// <summary>
		/// Own offset plus the parent's total angle; for a root only the own offset.
		/// </summary>
		public float ControlAngle {
			get {
				float angle = mAdditionalAngle;
				if (Parent != null) {
					angle += Parent.JointAngle;
				}
				return angle;
			}
		}

		public float AdditionalAngle {
			get {
				return mAdditionalAngle;
			}
			set {
				mAdditionalAngle = value;
				if (mAdditionalAngle<MarginAngle.Min) { mAdditionalAngle = MarginAngle.Min; }
				if (mAdditionalAngle>MarginAngle.Max) { mAdditionalAngle = MarginAngle.Max; }
				RefreshRotation();
			}
		}

		/// <summary>
		/// Later rotations are applied on top of this authored pose, and seeding lastControlAngle
		/// keeps the first refresh from seeing a jump.
		/// </summary>
		private void AwakeRotation() {
			baseRotation = transform.localRotation;
			lastControlAngle = ControlAngle;
		}

		private void LoadRotation() {
			RefreshHy();
		}

		protected void RefreshHy() {
			if (transform.parent != null) {
				tpParent = Toolkit.GetAnyParent<JointRotator>(transform);
			}
			if (tpParent == null) {
				tpParent = this;
			}
			tcChildren = this.GetComponentsInChildren<JointRotator>();
		}

		private void UpdateRotation() {
			if (tpParent != this) {
				return;
			}
			UpdateRotationByParent();
		}

		protected void UpdateRotationByParent() {
			OnJointRotatorIsUpdating();

			RefreshJointAngleOnlyHere();
			float range = MarginAngle.Size;
			if (range>0) {
				// Spring pull toward zero. Damping by SubsidePercent applies only while moving
				// toward zero, and the speed is zeroed if damping would flip its sign. Example:
				// angle 10, force 0.5, dt 0.1 → speed -0.5, damped by 0.05 to -0.45.
				float distance = -mCurrentAngle*FollowForce;
				currentSpeed += distance*Time.deltaTime;
				if (mCurrentAngle*currentSpeed<0) {
					currentSpeed += -currentSpeed*SubsidePercent*Time.deltaTime;
					if (mCurrentAngle*currentSpeed>=0) {
						currentSpeed = 0;
					}
				}

				float speed = currentSpeed;
				// Inside the last quarter of the range, speed toward a margin shrinks linearly to
				// zero at the edge. Example: range 30, approach 7.5, 3 degrees left → speed × 0.4.
				float approachRange = range/4f;
				float diff = JointAngle-MarginAngle.Min;
				if (diff<approachRange && speed<0) {
					if (diff<0) {
						diff = 0;
					}
					speed *= diff/approachRange;
				}
				diff = MarginAngle.Max-JointAngle;
				if (diff<approachRange && speed>0) {
					if (diff<0) {
						diff = 0;
					}
					speed *= diff/approachRange;
				}
				mCurrentAngle += speed*Time.deltaTime;
				// Clamping goes through the JointAngle setter, so only the spring part changes.
				if (JointAngle<MarginAngle.Min) { JointAngle = MarginAngle.Min; }
				if (JointAngle>MarginAngle.Max) { JointAngle = MarginAngle.Max; }
			}
			transform.localRotation = baseRotation*Quaternion.AngleAxis(JointAngle, Axis);

			foreach (JointRotator child in tcChildren) {
				// Skips its own entry and descendants owned by another joint; those are reached
				// through that joint.
				if (child.gameObject == this.gameObject || child.Parent != this) {
					continue;
				}
				child.UpdateRotationByParent();
			}
		}

		protected virtual void OnJointRotatorIsUpdating() {
		}

		/// <summary>
		/// Example: the parent swings by +4 → mCurrentAngle drops by 4, so the joint
		/// counter-rotates before the spring pulls it back. A change in the own offset is offset
		/// the same way, so JointAngle stays the same at first. With a zero-size margin the spring
		/// part is held at 0.
		/// </summary>
		public void RefreshJointAngleOnlyHere() {
			float angle = ControlAngle;
			float diff = angle-lastControlAngle;
			lastControlAngle = angle;
			float range = MarginAngle.Size;
			if (range<=0) {
				mCurrentAngle = 0;
			}
			else {
				mCurrentAngle -= diff;
			}
		}

		/// <summary>
		/// Applies the unclamped sum and recurses into every entry of tcChildren except its own,
		/// whatever their Parent.
		/// </summary>
		public void RefreshRotation() {
			RefreshJointAngleOnlyHere();
			transform.localRotation = baseRotation*Quaternion.AngleAxis(mCurrentAngle+mAdditionalAngle, Axis);
			foreach (JointRotator child in tcChildren) {
				if (child.gameObject == this.gameObject) {
					continue;
				}
				child.RefreshRotation();
			}
		}

		protected override void OnComponentIsAwaking() {
			base.OnComponentIsAwaking();
			AwakeRotation();
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadRotation();
		}

		protected override void Update() {
			base.Update();
			UpdateRotation();
		}
	}

}
