/*
 * Makes a sprite flicker by jittering its transparency with the wind speed of the WindAssistant on
 * the same object. Loading takes the WindAssistant first, then reads a base transparency from an
 * AnySprite or else a SpriteRenderer and clamps it into VibratingTransparency. Each Update maps
 * the speed to a 0..1 power, and every VibratingTime interval moves the transparency randomly
 * within a band around the base that widens with that power. At or below the minimum speed, the
 * base value is restored.
 */
using System;
using UnityEngine;

using Union.Common;
using Union.Visuals;

namespace Union.Effects.Movers {

	[RequireComponent(typeof(WindAssistant))]
	public class WindCandleLight: MoverAssistant {
		[MinMaxRange(0, 1)]
		public MinMaxRange VibratingTransparency = new MinMaxRange(0.25f, 0.75f);
		[MinMaxRange(0.01f,0.5f, 1)]
		public MinMaxRange VibratingTime = new MinMaxRange(0.1f, 0.2f);

		private AnySprite tcAnySprite;
		private SpriteRenderer tcRenderer;

		/// <summary>
		/// Center of the flicker band, kept inside VibratingTransparency.
		/// </summary>
		private float baseTransparency;
		private float currentTransparency;
		/// <summary>
		/// Countdown to the next random change.
		/// </summary>
		private float vibratingTimer;

		private WindAssistant tcWindAssistant;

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

		private void LoadVibrating() {
			tcAnySprite = this.LoadComponent<AnySprite>();
			if (tcAnySprite != null) {
				baseTransparency = tcAnySprite.LocalTransparency;
			}
			else {
				tcRenderer = GetComponent<SpriteRenderer>();
				if (tcRenderer != null) {
					baseTransparency = tcRenderer.color.a;
				}
				else {
					// With neither component, the base is 0 before clamping up to the Min, and
					// SetTransparency writes nothing.
					baseTransparency = 0;
				}
			}
			if (baseTransparency < VibratingTransparency.Min) {
				baseTransparency = VibratingTransparency.Min;
			}
			else if (baseTransparency > VibratingTransparency.Max) {
				baseTransparency = VibratingTransparency.Max;
			}
			currentTransparency = baseTransparency;
			vibratingTimer = 0;
		}

		private void SetTransparency() {
			if (tcAnySprite != null) {
				tcAnySprite.LocalTransparency = currentTransparency;
			}
			else if (tcRenderer != null) {
				// Keeps RGB and replaces only alpha.
				tcRenderer.color = new Color(tcRenderer.color.r, tcRenderer.color.g, tcRenderer.color.b, currentTransparency);
			}
		}

		private void ClearVibrating() {
			currentTransparency = baseTransparency;
			SetTransparency();
		}

		private void UpdateVibrating(float speed, float speedMin, float speedRange) {
			if (speed <= speedMin || speedRange <= 0) {
				// Show static flame
				ClearVibrating();
				return;
			}
			// Example: speed 3, min 1, range 4 → power 0.5.
			float powerPercent = (speed-speedMin)/speedRange;
			vibratingTimer -= Time.deltaTime;
			// A long frame can run several steps, so the number of changes follows elapsed time.
			while (vibratingTimer <= 0) {
				vibratingTimer += VibratingTime.Value;
				float changeRangeToMax = VibratingTransparency.Max-baseTransparency;
				float changeRangeToMin = baseTransparency-VibratingTransparency.Min;
				
				changeRangeToMax *= powerPercent;
				changeRangeToMin *= powerPercent;

				// Adds a random offset centered on zero with the full band width. Example: base
				// 0.5, range 0.25..0.75, power 0.5 → 0.125 each side, step in -0.125..0.125,
				// result clamped to 0.375..0.625.
				currentTransparency += UnityEngine.Random.Range(0, changeRangeToMax+changeRangeToMin) - (changeRangeToMax+changeRangeToMin)/2.0f;
				if (currentTransparency < baseTransparency-changeRangeToMin) {
					currentTransparency = baseTransparency-changeRangeToMin;
				}
				 else if (currentTransparency > baseTransparency+changeRangeToMax) {
					currentTransparency = baseTransparency+changeRangeToMax;
				}
				SetTransparency();
			}
		}

		private void LoadWind() {
			tcWindAssistant = this.LoadComponent<WindAssistant>();
			vibratingTimer = 0;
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
				ClearVibrating();
				return;
			}
			UpdateVibrating(speed, speedMin, speedRange);
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadWind();
			LoadVibrating();
		}

		protected override void Update() {
			base.Update();
			UpdateWind();
		}
	}

}
