/*
 * Wanders an object inside mMotionBounds by steering. Starting picks a random offset in the
 * bounds, a speed, a heading and a tilt. Every MotionChangeTime seconds it sets new targets: a
 * speed, a heading turned by MotionTurnStep toward whichever side points more toward the center,
 * and a tilt stepped toward the opposite half of MotionAngle. Between changes, values ease from
 * source to target with SmoothStep, motion near the edges is damped, and position and z rotation
 * are written each frame while IsOn.
 */
using System;
using UnityEngine;

using Union.Common;

namespace Union.Effects.Movers {

	public class ZigZagMover: BoundsMover {
		[MinMaxRange(0, 1, 1)]
		public MinMaxRange MotionSpeed = new MinMaxRange(0.01f, 0.03f);
		[MinMaxRange(0, 19, 1)]
		public MinMaxRange MotionTurnStep = new MinMaxRange(45, 90);
		[MinMaxRange(-180, 180, 0)]
		public MinMaxRange MotionAngle = new MinMaxRange(-5.0f, 5.0f);
		[MinMaxRange(0, 19, 1)]
		public MinMaxRange MotionAngleStep = new MinMaxRange(5, 25);
		[MinMaxRange(0, 5, 1)]
		public MinMaxRange MotionChangeTime = new MinMaxRange(3, 6);

		protected Vector3 currentOffset;
		protected float currentSpeed;
		protected float currentDirectionAngle;
		protected float currentAngle;
		protected float timer;
		protected float targetTime;
		protected float sourceSpeed;
		protected float sourceDirectionAngle;
		protected float sourceAngle;
		protected float targetSpeed;
		protected float targetDirectionAngle;
		protected float targetAngle;

		public ZigZagMover() {
		}

		private void StartMotion() {
			currentOffset = new Vector3(
				mMotionBounds.center.x+UnityEngine.Random.Range(-mMotionBounds.extents.x, mMotionBounds.extents.x),
				mMotionBounds.center.y+UnityEngine.Random.Range(-mMotionBounds.extents.y, mMotionBounds.extents.y),
				mMotionBounds.center.z+UnityEngine.Random.Range(-mMotionBounds.extents.z, mMotionBounds.extents.z)
			);
			currentSpeed = this.MotionSpeed.Value;
			currentDirectionAngle = UnityEngine.Random.Range(0.0f, 360.0f);
			currentAngle = this.MotionAngle.Value;
			// With targetTime 0, the first update sets targets at once.
			targetTime = 0;
			timer = 0;
		}

		private void UpdateMotion() {
			if (!IsOn) {
				return;
			}

			if (timer >= targetTime) {
				// Change speed and motion angle
				timer = 0;
				targetTime = this.MotionChangeTime.Value;
				sourceSpeed = currentSpeed;
				sourceDirectionAngle = currentDirectionAngle;
				sourceAngle = currentAngle;
				targetSpeed = this.MotionSpeed.Value;
				// Points from the current offset to the bounds center.
				Vector2 center = new Vector2(
					mMotionBounds.center.x-currentOffset.x,
					mMotionBounds.center.y-currentOffset.y
				);
				
				float stepAngle = MotionTurnStep.Value;
				// Choose correct direction
				float angle1 = sourceDirectionAngle+stepAngle;
				Vector2 dir1 = new Vector2(
					Mathf.Cos(angle1*Mathf.Deg2Rad),
					Mathf.Sin(angle1*Mathf.Deg2Rad)
				);
				float dot1 = Vector2.Dot(dir1,center);
				float angle2 = sourceDirectionAngle-stepAngle;
				Vector2 dir2 = new Vector2(
					Mathf.Cos(angle2*Mathf.Deg2Rad),
					Mathf.Sin(angle2*Mathf.Deg2Rad)
				);
				float dot2 = Vector2.Dot(dir2,center);
				// The larger dot product is the turn aimed more toward the center. Example:
				// heading 0, center straight up → +90 gives 1, -90 gives -1, so 90 is picked.
				if (dot1>dot2) {
					targetDirectionAngle = angle1;
				}
				else {
					targetDirectionAngle = angle2;
				}
				// Choose target angle
				if (sourceAngle < MotionAngle.Center) {
					targetAngle += MotionAngleStep.Value;
					if (targetAngle > MotionAngle.Max) {
						targetAngle = MotionAngle.Max;
					}
				}
				else {
					targetAngle -= MotionAngleStep.Value;
					if (targetAngle < MotionAngle.Min) {
						targetAngle = MotionAngle.Min;
					}
				}
			}
			else {
				// Capping keeps the ease factor at most 1.
				timer += Time.deltaTime;
				if (timer > targetTime) {
					timer = targetTime;
				}
			}

			Quaternion directionAngleQ = Quaternion.Euler(new Vector3(0, 0, currentDirectionAngle));
			Vector3 motionVector = directionAngleQ*new Vector3(currentSpeed*Time.deltaTime, 0, 0);
			Vector3 currentDelta = currentOffset-mMotionBounds.center;
			if (mMotionBounds.extents.x > 0) {
				float halfExtentsX = mMotionBounds.extents.x/2.0f;
				// d is how far past half the extent the offset lies. Example: extent 4, half 2,
				// offset 3 → d 0.5 halves outward motion; at 4 it stops, and beyond it the factor
				// turns negative and pushes back.
				float d = (Mathf.Abs(currentDelta.x)-halfExtentsX)/halfExtentsX;
				if (d >= 0 && motionVector.x*currentDelta.x >= 0) {
					motionVector.x *= (1-d);
				}
			}
			if (mMotionBounds.extents.y > 0) {
				float halfExtentsY = mMotionBounds.extents.y/2.0f;
				float d = (Mathf.Abs(currentDelta.y)-halfExtentsY)/halfExtentsY;
				if (d >= 0 && motionVector.y*currentDelta.y >= 0) {
					motionVector.y *= (1-d);
				}
			}
			currentOffset += motionVector;
			float t = Mathf.SmoothStep(0, 1, timer/targetTime);
			currentSpeed = Mathf.Lerp(sourceSpeed, targetSpeed, t);
			currentDirectionAngle = Mathf.LerpAngle(sourceDirectionAngle, targetDirectionAngle, t);
			currentAngle = Mathf.LerpAngle(sourceAngle, targetAngle, t);

			// Position is set from originalPosition, and the tilt replaces the local euler angles.
			transform.position = originalPosition+currentOffset;
			transform.localEulerAngles = new Vector3(0, 0, currentAngle);
		}

		public override void OnEffectIsStarted() {
			base.OnEffectIsStarted();
			StartMotion();
		}

		protected override void OnEffectIsChangedOnOff() {
			base.OnEffectIsChangedOnOff();
		}

		protected override void Update() {
			base.Update();
			UpdateMotion();
		}
	}

}
