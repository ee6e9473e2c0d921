/*
 * Turns collider touch and key events into Interactions values for the owning SessionItem, which
 * first inspects and then handles each one. Each event handler fills the Current fields and asks
 * Item whether to accept the event. For press, drag and release, the handler returns true when the
 * item handles it; otherwise it resets the level and defers to the base class. Hover takes three
 * steps: before-checking marks the pass as Over, each over-hit records position, inside flag and
 * level, and after-checking dispatches once. Preparing for the next interaction copies the Current
 * fields into the Last fields and resets the Current ones.
 */
using System;
using Union.Common;
using Union.Visuals;
using UnityEngine;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Interactor")]
    public class SessionItemInteractor : ColliderInteractor
    {
        /// <summary>
        /// Kind of event reported to the item in the current pass; None means nothing has been
        /// recorded since the last reset.
        /// </summary>
        public enum Interactions
        {
            None,

            KeyDown,

            Pressed,

            Released,

            Cancelled,

            Dragging,

            Over
        }

        public bool IsTouch1Dragged;

        public bool IsTouch1Over;

        public bool IsKeyPressed;

        /// <summary>
        /// Cached result of the Item lookup; while no SessionItem is found it stays null and the
        /// lookup repeats on every access.
        /// </summary>
        protected SessionItem tpItem;

        [NonSerialized, HideInInspector] public Interactions LastInteractions;

        [NonSerialized, HideInInspector] public bool LastTouch1IsInside;

        /// <summary>
        /// Level -1 marks a touch that is outside or not taken by the item; 0 is set for a press or
        /// an inside drag or release, and hover stores the level it is given.
        /// </summary>
        [NonSerialized, HideInInspector] public int LastTouch1Level;

        [NonSerialized, HideInInspector] public Interactions CurrentInteractions;

        [NonSerialized, HideInInspector] public bool CurrentTouch1IsInside;

        [NonSerialized, HideInInspector] public int CurrentTouch1Level;

        [NonSerialized, HideInInspector] public KeyCode CurrentKeyCode;

        /// <summary>
        /// IsTouch1Pressed gates press and drag handling and, together with IsTouch1Dragged, cancel
        /// handling; IsTouch1Released gates release handling only.
        /// </summary>
        public bool IsTouch1Pressed = true;

        public bool IsTouch1Released = true;

        [NonSerialized, HideInInspector] public Vector3 LastTouch1Pos = Vector3.zero;

        [NonSerialized, HideInInspector] public Vector3 LastTouch1PosInside = Vector3.zero;

        [NonSerialized, HideInInspector] public Vector3 CurrentTouch1Pos = Vector3.zero;

        public SessionItem Item
        {
            get
            {
                // Looks on this GameObject first and then up the parents, so an interactor on a
                // child collider reports to the nearest SessionItem above it.
                if (tpItem == null)
                {
                    tpItem = LoadComponent<SessionItem>(gameObject);
                    if (tpItem == null)
                    {
                        tpItem = LoadAnyParent<SessionItem>(gameObject);
                    }
                }

                return tpItem;
            }
        }

        /// <summary>
        /// While the touch is outside, the last position seen inside is returned instead, e.g.
        /// dragging out of the collider keeps reporting the point where the touch left it.
        /// </summary>
        public Vector3 CurrentTouch1PosInside => CurrentTouch1IsInside ? CurrentTouch1Pos : LastTouch1PosInside;

        private void SetLastByCurrent()
        {
            LastInteractions = CurrentInteractions;
            LastTouch1IsInside = CurrentTouch1IsInside;
            LastTouch1Level = CurrentTouch1Level;
            LastTouch1Pos = CurrentTouch1Pos;
            // Only an inside position updates LastTouch1PosInside, so it keeps the latest inside
            // point across passes spent outside.
            if (LastTouch1IsInside)
            {
                LastTouch1PosInside = CurrentTouch1Pos;
            }

            // Resetting here means a handler that is gated off leaves CurrentInteractions at None
            // for the new pass.
            CurrentInteractions = Interactions.None;
            CurrentTouch1Pos = Vector3.zero;
            CurrentTouch1IsInside = false;
            CurrentTouch1Level = -1;
            CurrentKeyCode = KeyCode.None;
        }

        public override void OnColliderInteractorIsPreparingToNextInteraction()
        {
            base.OnColliderInteractorIsPreparingToNextInteraction();
            SetLastByCurrent();
        }

        public override bool OnColliderInteractorIsKeyDown(KeyCode keyCode)
        {
            if (IsKeyPressed)
            {
                CurrentInteractions = Interactions.KeyDown;
                CurrentKeyCode = keyCode;
                // The item's answer is not used: key presses always fall through to the base
                // result.
                if (Item != null && Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions))
                {
                    Item.OnSessionItemIsInteracted(this, CurrentInteractions);
                }
            }

            return base.OnColliderInteractorIsKeyDown(keyCode);
        }

        public override bool OnColliderInteractorIsPressedOn(Vector3 pos)
        {
            if (IsTouch1Pressed)
            {
                CurrentInteractions = Interactions.Pressed;
                CurrentTouch1Pos = pos;
                CurrentTouch1IsInside = true;
                CurrentTouch1Level = 0;
                if (Item != null && Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions) &&
                    Item.OnSessionItemIsInteracted(this, CurrentInteractions))
                {
                    return true;
                }

                // Reverting the level to -1 records that no item took the touch before the base
                // class handles it.
                CurrentTouch1Level = -1;
            }

            return base.OnColliderInteractorIsPressedOn(pos);
        }

        public override bool OnColliderInteractorIsDraggingOn(Vector3 pos, bool isInside)
        {
            if (IsTouch1Pressed)
            {
                CurrentInteractions = Interactions.Dragging;
                CurrentTouch1Pos = pos;
                CurrentTouch1IsInside = isInside;
                // A drag outside the collider gets level -1, so CurrentTouch1PosInside falls back
                // to the last inside point.
                CurrentTouch1Level = isInside ? 0 : -1;
                if (Item != null && Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions) &&
                    Item.OnSessionItemIsInteracted(this, CurrentInteractions))
                {
                    return true;
                }

                CurrentTouch1Level = -1;
            }

            return base.OnColliderInteractorIsDraggingOn(pos, isInside);
        }

        public override bool OnColliderInteractorIsReleasedOn(Vector3 pos, bool isInside)
        {
            if (IsTouch1Released)
            {
                CurrentInteractions = Interactions.Released;
                CurrentTouch1Pos = pos;
                CurrentTouch1IsInside = isInside;
                CurrentTouch1Level = isInside ? 0 : -1;
                if (Item != null && Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions) &&
                    Item.OnSessionItemIsInteracted(this, CurrentInteractions))
                {
                    return true;
                }

                CurrentTouch1Level = -1;
            }

            return base.OnColliderInteractorIsReleasedOn(pos, isInside);
        }

        public override void OnColliderInteractorIsBeforeOverChecking()
        {
            if (IsTouch1Over)
            {
                CurrentInteractions = Interactions.Over;
                // Clears the touch data so only over-hits of this pass fill it; with no hits the
                // item still receives Over with position zero and level -1.
                CurrentTouch1Pos = Vector3.zero;
                CurrentTouch1IsInside = false;
                CurrentTouch1Level = -1;
            }
        }

        public override void OnColliderInteractorIsAfterOverChecking()
        {
            // Dispatches only if Over is still the current interaction, i.e. no other event
            // replaced it after the before-checking step.
            if (IsTouch1Over && CurrentInteractions == Interactions.Over && Item != null &&
                Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions))
            {
                Item.OnSessionItemIsInteracted(this, CurrentInteractions);
            }
        }

        public override bool OnColliderInteractorIsOverOn(Vector3 pos, bool isOver, int level)
        {
            var retv = base.OnColliderInteractorIsOverOn(pos, isOver, level);
            // Each hit overwrites the previous one, so the item sees the last hit reported before
            // after-checking, and true is returned whenever Over is being tracked.
            if (IsTouch1Over && CurrentInteractions == Interactions.Over)
            {
                CurrentTouch1Pos = pos;
                CurrentTouch1IsInside = isOver;
                CurrentTouch1Level = level;
                retv = true;
            }

            return retv;
        }

        public override void OnColliderInteractorIsCancelledOn()
        {
            // Cancellation is forwarded when either press or drag tracking is on; the touch fields
            // are left as they were.
            if (IsTouch1Pressed || IsTouch1Dragged)
            {
                CurrentInteractions = Interactions.Cancelled;
                if (Item != null && Item.OnSessionItemIsInspectingToBeInteracted(this, CurrentInteractions))
                {
                    Item.OnSessionItemIsInteracted(this, CurrentInteractions);
                }
            }

            base.OnColliderInteractorIsCancelledOn();
        }
    }
}
