/*
 * Bends a JointRotator with the wind. Each time the joint chain updates it, the speed from the
 * WindAssistant on the same object is mapped linearly onto AngleAtWindMin..AngleAtWindMax. The
 * result is written to AdditionalAngle, which clamps to the margin and refreshes rotation.
 */
using System;
using UnityEngine;

using Union.Common;

namespace Union.Effects.Movers {

	[RequireComponent(typeof(WindAssistant))]
	public class WindRotator: JointRotator {
		[Range(-180, 180f)]
		public float AngleAtWindMin;
		[Range(-180, 180f)]
		public float AngleAtWindMax;

		private WindAssistant tcWindAssistant;

		public WindRotator() {
		}

		public WindAssistant WindAssistant {
			get {
				return tcWindAssistant;
			}
		}

		public WindGenerator Wind {
			get {
				if (tcWindAssistant==null) {
					return null;
				}
				return tcWindAssistant.Wind;
			}
		}

		private void LoadWind() {
			tcWindAssistant = this.LoadComponent<WindAssistant>();
		}

		private void UpdateWind() {
			if (tcWindAssistant == null) {
				return;
			}
			float speed = tcWindAssistant.WindSpeed;
			float speedMin = tcWindAssistant.WindMinSpeed;
			float speedMax = tcWindAssistant.WindMaxSpeed;
			float speedRange = speedMax-speedMin;
			if (speedRange == 0) {
				// With no speed range, the offset is reset.
				AdditionalAngle = 0;
				return;
			}
			// Example: speeds 0..2, current 0.5, angles -10..20 → -10 + 30 × 0.25 = -2.5.
			AdditionalAngle = AngleAtWindMin + (AngleAtWindMax-AngleAtWindMin)*((speed-speedMin)/(speedMax-speedMin));
		}

		protected override void OnJointRotatorIsUpdating() {
			base.OnJointRotatorIsUpdating();
			UpdateWind();
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadWind();
		}
	}

}
