/*
 * Moves a float toward target values with a decaying cosine swing around a centre that slides from
 * an overshoot point to the target. Each transition lives in a unit. A new target that arrives
 * mid-transition keeps the running unit behind a fresh one through Prev, and CurrentValue adds the
 * older unit's leftover offset so the motion stays continuous. UpdateValue must run every frame:
 * it advances the chain oldest first, unlinks finished units and returns them to freeUnits for
 * reuse. ResetValue snaps to a value and pools the whole chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
    [Serializable]
    public class FollowerValueByOvershoot
    {
        /// <summary>
        /// The overshoot for a step is OvershootBase + OvershootRatio * |step|, scaled by
        /// SetValue's overshootRatio argument.
        /// </summary>
        public float OvershootBase;
        public float OvershootRatio;
        /// <summary>
        /// At or above OvershootReference, durations use TimeReference and LoopTimeReference; at
        /// zero they use the Min values, linear in between; a non-positive reference always picks
        /// the Reference values.
        /// </summary>
        public float OvershootReference = 1;

        public float TimeReference = 1;
        public float TimeMin = 1;

        public float LoopTimeReference = 1;
        public float LoopTimeMin = 1;

        public float FollowerMinDistance = 0.1f;

        /// <summary>
        /// SetValue and ResetValue clamp every value into these bounds.
        /// </summary>
        public float LimitMin = -1;
        public float LimitMax = -1;

        public float CurrentValue
        {
            get
            {
                // The newest unit starts at the previous unit's target, so adding the previous
                // unit's offset from that target reproduces where the older motion actually is.
                float result = this.unit.CurrentValue;
                if (this.unit.Prev != null)
                    result += this.unit.Prev.CurrentValue - this.unit.Prev.NextValue;
                return result;
            }

            set => this.ResetValue(value);
        }

        public float NextValue
        {
            get => this.unit.NextValue;
            set => this.SetValue(value);
        }

        public bool IsFollowing => this.unit.IsFollowing;

        /// <summary>
        /// Pool of released units; SetValue takes from the end.
        /// </summary>
        private List<FollowerValueByOvershootUnit> freeUnits = new List<FollowerValueByOvershootUnit>();
        private FollowerValueByOvershootUnit unit = new FollowerValueByOvershootUnit();

        public void SetLimitsOvershooted(float min, float max, float ratio = 0, float change = -1)
        {
            if (change < 0)
                change = (max - min) / 2;

            // Each bound is widened by ratio times the overshoot a step of that bound's size would
            // get: min 0, max 10, base 1, OvershootRatio 0.2 and ratio 0.5 give -0.5 and 11.5.
            this.LimitMin = min - (ratio * (this.OvershootBase + (this.OvershootRatio * min)));
            this.LimitMax = max + (ratio * (this.OvershootBase + (this.OvershootRatio * max)));
        }

        public void ResetValue(float value)
        {
            value = Mathf.Clamp(value, this.LimitMin, this.LimitMax);

            this.unit.IsFollowing = false;
            this.unit.CurrentValue = this.unit.NextValue = this.unit.OvershootValue = value;
            this.unit.OvershootOffset = 0;
            this.unit.Timer = 0;

            var current = this.unit;
            // Walks the Prev chain, unlinking and pooling each older unit, so only the newest unit
            // remains.
            while (true)
            {
                var prev = current.Prev;
                current.Prev = null;
                if (prev == null)
                    break;
                this.freeUnits.Add(prev);
                current = prev;
            }
        }

        public void SetValue(float value, float overshootRatio = 1)
        {
            value = Mathf.Clamp(value, this.LimitMin, this.LimitMax);
            // A repeated target is ignored, so the running swing is not restarted.
            if (this.unit.NextValue == value)
                return;

            // While a transition is running, the unit is kept as Prev and a pooled or new unit
            // starts from its target.
            if (this.unit.IsFollowing)
            {
                var last = this.unit;

                if (this.freeUnits.Count <= 0)
                    this.unit = new FollowerValueByOvershootUnit();
                else
                {
                    this.unit = this.freeUnits[this.freeUnits.Count - 1];
                    this.freeUnits.RemoveAt(this.freeUnits.Count - 1);
                }

                this.unit.Prev = last;
                this.unit.CurrentValue = this.unit.Prev.NextValue;
            }

            this.unit.IsFollowing = true;
            this.unit.NextValue = value;
            this.unit.OvershootValue = this.unit.CurrentValue;
            this.unit.OvershootOffset = 0;
            this.unit.Timer = 0;
            this.unit.LoopRatio = 0;

            float min;
            float max;
            // The allowed peak range spans this unit's centre plus or minus its amplitude and the
            // previous unit's centre, then is widened to include the limits.
            this.GetOverhootRange(this.unit, out min, out max);

            var diff = this.unit.NextValue - this.unit.CurrentValue;

            // Example: base 1, ratio 0.2 and a step from 0 to 10 give an overshoot of 3.
            var overshoot = (this.OvershootBase + (this.OvershootRatio * Mathf.Abs(diff))) * overshootRatio;

            if (diff > 0)
            {
                this.unit.OvershootOffset = overshoot;

                // The cosine reaches CurrentValue + 2 * offset at half a loop, so that is the
                // peak; with overshoot 3, start 0 and max 4, the offset drops to 2 and the peak to
                // 4.
                var next = this.unit.CurrentValue + (2 * this.unit.OvershootOffset);
                if (next > max)
                    this.unit.OvershootOffset = (max - this.unit.CurrentValue) / 2;
            }
            else
            {
                this.unit.OvershootOffset = -overshoot;

                var next = this.unit.CurrentValue + (2 * this.unit.OvershootOffset);
                if (next < min)
                    this.unit.OvershootOffset = (min - this.unit.CurrentValue) / 2;
            }

            this.unit.OvershootValue = this.unit.CurrentValue + this.unit.OvershootOffset;

            var reference = this.OvershootReference > 0
                ? Mathf.Clamp(overshoot / this.OvershootReference, 0, 1)
                : 1;
            // Duration uses the overshoot before capping, lerped from TimeMin to TimeReference.
            this.unit.Time = (reference * (this.TimeReference - this.TimeMin)) + this.TimeMin;

            Debug.Log("OVERSHOOT: current:" + this.unit.CurrentValue + ", next:" + this.unit.NextValue + ", overshoot:" + this.unit.OvershootValue + "/" + this.unit.OvershootOffset + " t:" + this.unit.Time);
        }

        public void UpdateValue()
        {
            this.UpdateUnit(this.unit);
        }

        private void UpdateUnit(FollowerValueByOvershootUnit current)
        {
            if (!current.IsFollowing)
                return;

            var prev = current.Prev;
            if (prev != null)
            {
                // Older units advance first; a finished one is pooled and unlinked so its offset
                // stops adding to CurrentValue.
                this.UpdateUnit(prev);
                if (!prev.IsFollowing)
                {
                    this.freeUnits.Add(prev);
                    current.Prev = null;
                }
            }

            current.Timer += Time.deltaTime;
            // Once Time has passed, the unit sits at its target but keeps following until its Prev
            // is released.
            if (current.Timer >= current.Time)
            {
                current.CurrentValue = current.OvershootValue = current.NextValue;
                current.OvershootOffset = 0;

                // release last unit
                if (current.Prev == null)
                    current.IsFollowing = false;
            }
            else
            {
                float overshootValue;
                float overshootSize;
                this.GetOvershootValueAndOffset(current, out overshootValue, out overshootSize);

                var reference = this.OvershootReference > 0
                    ? Mathf.Clamp(Mathf.Abs(overshootSize) / this.OvershootReference, 0, 1)
                    : 1;

                // Loop duration follows the current amplitude, so the period changes as the swing
                // decays.
                var loopTime = (reference * (this.LoopTimeReference - this.LoopTimeMin)) + this.LoopTimeMin;

                // LoopRatio wraps at 1; a non-positive loop time holds it at 0.
                current.LoopRatio = loopTime > 0
                    ? (current.LoopRatio + (Time.deltaTime / loopTime)) % 1
                    : 0;

                // At LoopRatio 0 this gives centre minus size, which is the start value; at half a
                // loop it reaches centre plus size.
                current.CurrentValue = overshootValue - (Mathf.Cos(current.LoopRatio * Mathf.PI * 2) * overshootSize);
            }
        }

        private void GetOverhootRange(FollowerValueByOvershootUnit current, out float min, out float max)
        {
            if (!current.IsFollowing)
                min = max = current.CurrentValue;
            else
            {
                float overshootValue;
                float overshootSize;
                this.GetOvershootValueAndOffset(current, out overshootValue, out overshootSize);

                var amplitude = Mathf.Abs(overshootSize);
                min = overshootValue - amplitude;
                max = overshootValue + amplitude;

                if (this.unit.Prev != null)
                {
                    float pOvershootValue;
                    float pOvershootSize;
                    this.GetOvershootValueAndOffset(this.unit.Prev, out pOvershootValue, out pOvershootSize);

                    min = Mathf.Min(min, pOvershootValue);
                    max = Mathf.Max(max, pOvershootValue);
                }
            }

            min = Mathf.Min(min, this.LimitMin);
            max = Mathf.Max(max, this.LimitMax);
        }

        private float GetTimeRatio(FollowerValueByOvershootUnit current)
        {
            if (!current.IsFollowing)
                return -1;

            // -1 marks an idle unit; a non-positive Time counts as already finished.
            return current.Time > 0 ? current.Timer / current.Time : 1;
        }

        private void GetOvershootValueAndOffset(FollowerValueByOvershootUnit current, out float overshootValue, out float overshootSize)
        {
            var timeRatio = this.GetTimeRatio(current);
            if (timeRatio < 0)
            {
                overshootValue = current.CurrentValue;
                overshootSize = 0;
            }
            else
            {
                // As timeRatio goes from 0 to 1, the centre slides linearly from OvershootValue to
                // NextValue and the amplitude shrinks from OvershootOffset to zero.
                overshootValue = current.NextValue - ((current.NextValue - current.OvershootValue) * (1 - timeRatio));
                overshootSize = -((-current.OvershootOffset) * (1 - timeRatio));
            }
        }
    }

    /// <summary>
    /// State of one transition; Prev links to the transition it interrupted.
    /// </summary>
    [SerializeField]
    public class FollowerValueByOvershootUnit {
        public bool IsFollowing;
        public float CurrentValue;
        public float NextValue;
        public float OvershootValue;
        public float OvershootOffset;
        public float Time;
        public float Timer;
        public float LoopRatio;
        public FollowerValueByOvershootUnit Prev;
    }
}
