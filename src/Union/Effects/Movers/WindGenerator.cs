/*
 * Produces a gusting wind speed. currentAngle runs from 0 to 360 over the loop time, pausing
 * exactly on 180. It then climbs from 360 to 720 over the low time, at the low speed, before
 * restarting at 0. The speed follows a cosine ease between a low and a high value, re-rolled at 0
 * and 180. As a WindAssistant itself, a generator also adds any parent generator's speeds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Union.Common;
using Union.Visuals;

namespace Union.Effects.Movers {

	public class WindGenerator: WindAssistant {
		[MinMaxRange(0.1f, 10f, 1)]
		public MinMaxRange LoopTime = new MinMaxRange(5.0f, 10.0f);
		[MinMaxRange(0.1f, 10f, 1)]
		public MinMaxRange LowTime = new MinMaxRange(1.0f, 4.0f);

		[MinMaxRange(-10.0f, 10.0f, 0)]
		public MinMaxRange Speed = new MinMaxRange(0.0f, 1.0f);

		private float nextTime;
		/// <summary>
		/// Timer for re-rolling the loop and low times; nextTime is a third of a fresh LoopTime
		/// roll, and its start value 0 makes the first refresh roll at once.
		/// </summary>
		private float currentTime;

		private float currentAngle;
		private float currentLoopTime;
		private float currentLowTime;
		private float currentSpeedMin;
		private float currentSpeedMax;

		private float mCurrentSpeed;

		public WindGenerator() {
		}

		/// <summary>
		/// Refreshes before reading, then adds the speed of any parent generator.
		/// </summary>
		public float CurrentSpeed {
			get {
				RefreshWind();
				return mCurrentSpeed+WindSpeed;
			}
		}

		public float MinSpeed {
			get {
				return Speed.Min+WindMinSpeed;
			}
		}

		public float MaxSpeed {
			get {
				return Speed.Max+WindMaxSpeed;
			}
		}

		private void AwakeGenerator() {
		}

		private void UpdateGenerator() {
			currentTime += Time.deltaTime;

			if (currentAngle<360.0f) {
				float lastAngle = currentAngle;
				currentAngle += 360.0f*Time.deltaTime/currentLoopTime;
				// Snapping to exactly 180 lets RefreshWind's equality test re-roll the low value
				// on that frame.
				if (lastAngle<180.0f && currentAngle>=180.0f) {
					currentAngle = 180.0f;
				}
				if (currentAngle>360.0f) {
					currentAngle = 360.0f;
				}
			}
			else {
				if (currentLowTime>0) {
					currentAngle += 360.0f*Time.deltaTime/currentLowTime;
				}
				else {
					// A zero low time skips the pause.
					currentAngle = 720.0f;
				}
				if (currentAngle>=720.0f) {
					currentAngle = 0;
				}
			}

			RefreshWind();
		}

		private void RefreshWind() {
			if (currentTime>=nextTime) {
				currentTime -= nextTime;
				currentLoopTime = this.LoopTime.Value;
				currentLowTime = this.LowTime.Value;
				nextTime = LoopTime.Value/3.0f;
			}

			if (currentAngle==0.0f) {
				// New peak between the current low and Speed.Max; at 180 a new low is drawn
				// between Speed.Min and that peak.
				currentSpeedMax = UnityEngine.Random.Range(currentSpeedMin, Speed.Max);
			}
			if (currentAngle==180.0f) {
				currentSpeedMin = UnityEngine.Random.Range(Speed.Min, currentSpeedMax);
			}

			if (currentAngle==0 || currentAngle>=360.0f) {
				mCurrentSpeed = currentSpeedMin;
			}
			else {
				// Example: low 0.2, high 1, angle 90 → 0.2 + 0.8 × 0.5 = 0.6; at 180 it reaches
				// the high.
				mCurrentSpeed = currentSpeedMin + (currentSpeedMax-currentSpeedMin)*(1.0f-Mathf.Cos(currentAngle*Mathf.Deg2Rad))/2.0f;
			}
		}

		protected override void OnComponentIsAwaking() {
			base.OnComponentIsAwaking();
			AwakeGenerator();
		}

		protected override void Update() {
			base.Update();
			UpdateGenerator();
		}
	}

}
