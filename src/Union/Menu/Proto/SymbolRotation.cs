/*
 * Turns its transform around the Z axis in discrete jumps of one step angle, building up rotation
 * time between jumps so speed stays independent of frame rate.
 */
using UnityEngine;

using Union.Common;

namespace Union.Menu.Proto
{
    public class SymbolRotation : LoadableComponent
    {

        public bool IsRotating = true;

        public float Speed = 1f;

        public float TotalSteps = 8f;

        private float stepAngle;

        private float stepInRotation;

        private float speedAngle;

        private float currentAngle;

        private static float oneCircleDegree = 360f;

        //
        // Events
        //

        //
        // Loading
        //

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            // Speed is in full turns per second.
            speedAngle = Speed * oneCircleDegree;

            if (TotalSteps > 0)
            {
                // For example, 8 steps gives 45° per jump; a non-positive count falls back to 1°
                // steps.
                stepAngle = oneCircleDegree / TotalSteps;
            }
            else
            {
                stepAngle = 1;
            }
        }

        //
        // Updating
        //

        private void Update()
        {
            if (!IsRotating)
            {
                return;
            }

            stepInRotation += speedAngle * Time.deltaTime;

            // With Speed 1, 8 steps and 0.1 s frames, 36° builds up without a jump; the next frame
            // reaches 72°, jumps 45° and carries 27°.
            if (stepInRotation >= stepAngle)
            {
                while (stepInRotation >= stepAngle)
                {
                    currentAngle += stepAngle;
                    stepInRotation -= stepAngle;
                }

                if (currentAngle >= oneCircleDegree)
                {
                    currentAngle = 0;
                }

                transform.localRotation = Quaternion.Euler(new Vector3(0, 0,-currentAngle));
            }

        } //update
    }

}
