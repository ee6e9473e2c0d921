/*
 * Gives device touches and the mouse one shape (an id, a phase, a position and a per-sample
 * movement) so input code can treat both alike. SetTouch copies a device touch as it is. SetMouse
 * works out the phase from the phase left by the previous call, so the same object has to be
 * reused across frames for Began, Moved and Ended to appear. Clear resets it to None, after which
 * the next mouse sample reports no movement.
 */
using UnityEngine;
namespace Union.Visuals
{
    /// <summary>
    /// A touch on screen, taken from a touch of the device or from a mouse button (the mouse with its button up is Over).
    /// </summary>
    public class CommonTouch
    {
        // ----- TYPES -----
        public enum TouchPhases
        {
            None,
            Began,
            Moved,
            Stationary,
            Ended,
            Canceled,
            Over
        }
        // ----- FIELDS -----
        private int fingerId = -1;
        /// <summary>
        /// None holds only after construction or Clear, and SetMouse reads it as having no previous
        /// position.
        /// </summary>
        private TouchPhases phase = TouchPhases.None;
        private Vector2 position = new Vector2();
        private Vector2 deltaPosition = new Vector2();
        // ----- PROPERTIES -----
        public int FingerId
        {
            get
            {
                return fingerId;
            }
        }
        public TouchPhases Phase
        {
            get
            {
                return phase;
            }
        }
        public Vector2 Position
        {
            get
            {
                return position;
            }
        }
        public Vector2 DeltaPosition
        {
            get
            {
                return deltaPosition;
            }
        }
        // ----- METHODS -----
        public void Clear()
        {
            fingerId = -1;
            phase = TouchPhases.None;
            position = new Vector2();
            deltaPosition = new Vector2();
        }
        public void SetTouch(Touch touch)
        {
            fingerId = touch.fingerId;
            position = touch.position;
            deltaPosition = touch.deltaPosition;
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    phase = TouchPhases.Began;
                    break;
                case TouchPhase.Moved:
                    phase = TouchPhases.Moved;
                    break;
                case TouchPhase.Stationary:
                    phase = TouchPhases.Stationary;
                    break;
                case TouchPhase.Ended:
                    phase = TouchPhases.Ended;
                    break;
                // Any other device phase, which in practice means Canceled, maps to Canceled.
                default:
                    phase = TouchPhases.Canceled;
                    break;
            }
        }
        public void SetMouse(int button)
        {
            // Input.mousePosition is a Vector3; assigning it to a Vector2 drops z.
            Vector2 newPosition = Input.mousePosition;
            // No move from a cleared touch.
            deltaPosition = (phase == TouchPhases.None) ? new Vector2() : newPosition - position;
            position = newPosition;
            // The button index serves as the id, so the left button reports 0.
            fingerId = button;
            // While the button is held, the first sample is Began and later ones are Moved or
            // Stationary, depending on this sample's delta. Once released, the first sample after
            // a touch is Ended and any further ones are Over, so Ended lasts exactly one call.
            if (Input.GetMouseButton(button))
            {
                if (IsTouching())
                {
                    phase = (deltaPosition.x != 0.0f || deltaPosition.y != 0.0f) ? TouchPhases.Moved : TouchPhases.Stationary;
                }
                else
                {
                    phase = TouchPhases.Began;
                }
            }
            else
            {
                phase = IsTouching() ? TouchPhases.Ended : TouchPhases.Over;
            }
        }
        /// <summary>
        /// None, Ended, Canceled and Over all count as not touching.
        /// </summary>
        public bool IsTouching()
        {
            return phase == TouchPhases.Began || phase == TouchPhases.Moved || phase == TouchPhases.Stationary;
        }
    }
}
