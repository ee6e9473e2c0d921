using System;
using UnityEngine;
using Union;

namespace Union.Common {
	/// <summary>
	/// The precious value contains fix value, random value, linking along with time.
	/// Precious value is a piece of math computation for 3D solid objects.
	/// </summary>
	[Serializable]
	public class ValuePicker
	{
		/// <summary>
		/// Minimal range value.
		/// </summary>
		public float RangeMin;

		/// <summary>
		/// Maximal range value.
		/// </summary>
		public float RangeMax;

		/// <summary>
		/// Special chance value along with range.
		/// The default curve is linear and in fact uniform.
		/// </summary>
		public AnimationCurve RangeChance = AnimationCurve.Linear(0, 0, 1, 1);

		/// <summary>
		/// Minimal linking time value.
		/// </summary>
		public float TimeMin;

		/// <summary>
		/// Maximal linking time value.
		/// </summary>
		public float TimeMax;

		/// <summary>
		/// Special value along with ratio between from value to target value.
		/// The default curve is linear and in fact uniform.
		/// </summary>
		public AnimationCurve LinkCurve = AnimationCurve.Linear(0, 0, 1, 1);

		/// <summary>
		/// The optional assigned random instance.
		/// It will be used to randomize the linking value and the linking time.
		/// </summary>
		public RandomList Random;

		private float mValue;
		private float startValue;
		private float endValue;
		private float time;
		private float ratio;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ValuePicker() {
			// All range fields are still 0 here, so Set() picks 0.
			LoadValue();
			Set();
		}

		/// <summary>
		/// Creates a new instance with fix value.
		/// </summary>
		/// <param name="value">Fix value.</param>
		public ValuePicker(float value) {
			RangeMin = RangeMax = value;
			LoadValue();
			Set(value);
		}

		/// <summary>
		/// Creates a new instance with linking range.
		/// </summary>
		/// <param name="rangeMin">Minimal range value.</param>
		/// <param name="rangeMax">Maximal range value.</param>
		public ValuePicker(float rangeMin, float rangeMax) {
			RangeMin = rangeMin;
			RangeMax = rangeMax;
			LoadValue();
			Set();
		}

		/// <summary>
		/// Gets or sets the picked value.
		/// Gets the precious value, and directly sets the value without any process.
		/// </summary>
		public float Value {
			get {
				return mValue; 
			}
			set {
				Set(value);
			}
		}

		/// <summary>
		/// Does this precious value linking to target or setting other values?
		/// </summary>
		public bool IsLinking {
			get {
				// A ratio of -1 marks "not linking"; Set, StopLinking and finished links all reset
				// it to -1.
				return ratio >= 0;
			}
		}

		/// <summary>
		/// Does this precious value constantly accurate value?
		/// </summary>
		public bool IsFix {
			get {
				// Counts as fixed when either the range or the time bounds collapse to one value.
				return RangeMax == RangeMin || TimeMax == TimeMin;
			}
		}

		/// <summary>
		/// Does this precious value just has value zero as fix value?
		/// </summary>
		public bool IsZero {
			get {
				return IsFix && RangeMin == 0;
			}
		}


		private void LoadValue() {
			startValue = endValue = mValue;
			time = 0;
			ratio = -1;
		}

		/// <summary>
		/// Copies parameters to another instance.
		/// </summary>
		/// <param name="other">Another instance.</param>
		public void CopyTo(ValuePicker other) {
			if (other == null) {
				return;
			}

			other.RangeMin = RangeMin;
			other.RangeMax = RangeMax;
			// Curves get new instances built from their keys so later edits to one picker's curves
			// leave the other's alone; Random stays one shared reference.
			other.RangeChance = new AnimationCurve(RangeChance.keys);
			other.TimeMin = TimeMin;
			other.TimeMax = TimeMax;
			other.LinkCurve = new AnimationCurve(LinkCurve.keys);

			other.Random = Random;

			other.mValue = mValue;
			other.startValue = startValue;
			other.endValue = endValue;
			other.time = time;
			other.ratio = ratio;
		}


		/// <summary>
		/// Picks a random value.
		/// </summary>
		/// <param name="randomList">Random instance.</param>
		/// <returns>A random value.</returns>
		public float Pick(RandomList randomList = null) {
			if (RangeMin == RangeMax) {
				return RangeMin;
			}
			if (randomList == null) {
				randomList = Random;
			}
			
			if (randomList == null) {
				// With no random source, this uses ratio 0.5. With the default linear curve, range
				// 2..6 gives 4.
				return Pick(0.5f);
			}

			float result = Pick(randomList.Range());

			return result;
		}

		/// <summary>
		/// Picks a special value by preassigned range chance.
		/// </summary>
		/// <param name="ratio">The ratio along range min and max.</param>
		/// <returns>A special value.</returns>
		public float Pick(float ratio) {
			if (RangeMin == RangeMax) {
				return RangeMin;
			}
			ratio = Mathf.Clamp01(ratio);
			// With range 2..6 and a curve value of 0.25, this gives 2 + 4 * 0.25 = 3.
			float result = RangeMin + (RangeMax - RangeMin) * RangeChance.Evaluate(ratio);

			return result;
		}

		/// <summary>
		/// Gets ratio of a value along range.
		/// </summary>
		/// <param name="value">The value to be checked.</param>
		/// <returns>The ratio of a value.</returns>
		public float GetRatio(float value) {

			// When RangeMin equals RangeMax this returns before the division, so there is no
			// divide by zero.
			if (value <= RangeMin) {
				return 0;
			}
			if (value >= RangeMax) {
				return 1;
			}

			// With range 2..6 and value 3, this gives (3 - 2) / 4 = 0.25.
			return (value - RangeMin) / (RangeMax - RangeMin);
		}
		
		/// <summary>
		/// Picks a new value and setting new results without linking to new value.
		/// </summary>
		/// <param name="randomList">Random instance.</param>
		public void Set(RandomList randomList = null) {
			Set(Pick(randomList));
		}

		/// <summary>
		/// Picks a new value and setting new results without linking to new value.
		/// </summary>
		/// <param name="ratio">The ratio along range min and max.</param>
		public void SetByRatio(float ratio) {
			Set(Pick(ratio));
		}

		/// <summary>
		/// Sets valuse directly.
		/// </summary>
		/// <param name="value">The value assigned.</param>
		public void Set(float value) {
			value = Mathf.Clamp(value, RangeMin, RangeMax);
			mValue = value;
			startValue = endValue = mValue;
			time = 0;
			ratio = -1;
		}

		/// <summary>
		/// Picks a new value and linking to new value by picked time.
		/// </summary>
		/// <param name="randomList">Random instance.</param>
		public void LinkTo(RandomList randomList = null) {
			LinkTo(Pick(randomList));
		}

		/// <summary>
		/// Linking to assigned value by picked time.
		/// </summary>
		/// <param name="value">The value to be linking.</param>
		public void LinkTo(float value) {
			value = Mathf.Clamp(value, RangeMin, RangeMax);
			startValue = mValue;
			endValue = value;
			// Without Random this uses the midpoint of the time bounds, so 1..3 gives 2.
			time = Random != null? Random.Range(TimeMin, TimeMax): (TimeMin + TimeMax)/2;
			ratio = 0;
			// Applied at once so a non-positive time jumps straight to the target.
			ProcessLinking();
		}

		/// <summary>
		/// Stopping to linking to target immediately.
		/// </summary>
		public void StopLinking() {
			if (!IsLinking) {
				return;
			}
			// Leaves the value where the link has reached, or at the target if the ratio is
			// already 1 or more.
			ProcessLinking();
			time = 0;
			ratio = -1;
		}

		/// <summary>
		/// Updates linking process.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public void UpdateValue(float deltaTime) {
			if (IsLinking) {
				// A time of 0 would divide by zero; ProcessLinking then snaps to the target
				// instead.
				if (time > 0) {
					// With time 2 and deltaTime 0.5, the ratio grows by 0.25.
					ratio += deltaTime / time;
				}
				ProcessLinking();
			}
		}

		private void ProcessLinking() {
			if (!IsLinking) {
				return;
			}
			if(ratio >= 1 || time <= 0) {
				mValue = endValue;
				time = 0;
				ratio = -1;
				return;
			}
			ratio = Mathf.Clamp01(ratio);
			mValue = Mathf.Lerp(startValue, endValue, LinkCurve.Evaluate(ratio));

		}

		/// <summary>
		/// Gets next value if linking to assgined target.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <returns>The value after the next delta time, or zero if not linking.</returns>
		public float GetNextValue(float deltaTime) {
			if (!IsLinking) {
				return 0;
			}
			// Returns 0, not the current value, when idle, finished or given no positive delta.
			if (ratio >= 1 || time <= 0 || deltaTime <= 0) {
				return 0;
			}
			// Reads ahead without changing ratio or the value.
			float nextRatio = Mathf.Clamp01(ratio + deltaTime / time);
			return Mathf.Lerp(startValue, endValue, LinkCurve.Evaluate(nextRatio));
		}
	}
}
