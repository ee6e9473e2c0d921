/*
 * Animates a position from where it is now to a target over Duration seconds, either linearly,
 * through Toolkit.GetSmoothRatio, or by jumping at once. Set places the position without motion
 * and stops any move, and MoveBegin starts a move from the current position. The owner then calls
 * Move with each frame's time until IsMoving turns false. A single value lives in x, and a 2D
 * value in x and y with z at 0, so Position1 and Position3 read the same store.
 */
using System;
using UnityEngine;

namespace Union.Common
{
    /// <summary>
    /// Moves a value (Position1) or a point (Position3) to a target over a time.
    /// </summary>
    [Serializable]
    public class Tween
    {
        public enum Types
        {
            Nope,       // jumps to the target at once
            Linear,
            Smooth,
        }

        public Types Type = Types.Smooth;
        public float Duration = 1f;

        private Vector3 mFrom;
        private Vector3 mTo;
        private Vector3 mPosition;
        private float mTimer;
        private bool mIsMoving;

        public bool IsMoving { get { return mIsMoving; } }
        public Vector3 Position3 { get { return mPosition; } }
        public float Position1 { get { return mPosition.x; } }

        public void Set(Vector2 position)
        {
            SetPosition(new Vector3(position.x, position.y, 0f));
        }

        public void Set(float position)
        {
            SetPosition(new Vector3(position, 0f, 0f));
        }

        /// <summary>
        /// Copies only the curve settings; the position and any move in progress are kept.
        /// </summary>
        public void SetPath(Tween path)
        {
            Type = path.Type;
            Duration = path.Duration;
        }

        public void MoveBegin(Vector2 target)
        {
            MoveBeginTo(new Vector3(target.x, target.y, 0f));
        }

        public void MoveBegin(float target)
        {
            MoveBeginTo(new Vector3(target, 0f, 0f));
        }

        public void Move(float dt)
        {
            if (!mIsMoving) {
                return;
            }

            // Reaching or passing Duration snaps exactly onto the target and ends the move, so it
            // never overshoots: with Duration 1, a timer of 0.9 plus a dt of 0.2 ends at mTo.
            mTimer += dt;
            if (mTimer >= Duration) {
                SetPosition(mTo);
                return;
            }

            float ratio = mTimer / Duration;
            // Linear keeps the raw ratio: Duration 2 and a timer of 0.5 go a quarter of the way.
            if (Type == Types.Smooth) {
                ratio = Toolkit.GetSmoothRatio(ratio);
            }
            mPosition = Vector3.Lerp(mFrom, mTo, ratio);
        }

        private void SetPosition(Vector3 position)
        {
            mPosition = mFrom = mTo = position;
            mTimer = 0f;
            mIsMoving = false;
        }

        private void MoveBeginTo(Vector3 target)
        {
            // A move started during another one begins from the current interpolated position, not
            // from the old start, so retargeting does not jump.
            mFrom = mPosition;
            mTo = target;
            mTimer = 0f;
            mIsMoving = true;
            // Nope or a non-positive Duration finishes at once, leaving IsMoving false before Move
            // is ever called.
            if (Type == Types.Nope || Duration <= 0f) {
                SetPosition(mTo);
            }
        }
    }
}
