/*
 * Moves the session camera between places by tweening the view center and the view height.
 * MoveToNextPlace starts both tweens at the current place and sends them toward the target. Each
 * session update advances the tweens and refreshes the camera from their positions. Once both
 * tweens have stopped, the target is made the current place.
 */
using System;
using UnityEngine;
using Union.Common;

namespace Union.Session
{
    public class TweenCamera : SessionCamera
    {
        Tween placeCenterTweenToNextPlace = new Tween();
        Tween placeHeightTweenToNextPlace = new Tween();

        private void UpdateCamera()
        {
            if (NextPlace != null) {
                placeCenterTweenToNextPlace.Move(Time.deltaTime);
                placeHeightTweenToNextPlace.Move(Time.deltaTime);

                // The target is committed only when both tweens have stopped, so the slower tween
                // sets the length of the move.
                if (!placeCenterTweenToNextPlace.IsMoving && !placeHeightTweenToNextPlace.IsMoving) {
                    SetCurrentPlace(NextPlace);
                }

                RefreshCamera();
            }
        }

        public void MoveToNextPlace(SessionPlace nextPlace,
            Tween placeCenterTween = null, Tween placeHeightTween = null)
        {
            if (nextPlace == null) {
                return;
            }

            // A repeated request for the place already being moved to is ignored, so it does not
            // restart the tweens.
            if (mNextPlace == nextPlace) {
                return;
            }

            // Check the first place in session
            if (placeCenterTween == null || CurrentPlace == null) {
                // With no center tween, or no current place to start from, the camera jumps
                // straight to the target without tweening.
                SetCurrentPlace(nextPlace);
                return;
            }

            // Prepare
            mNextPlace = nextPlace;

            // Center (Position)

            placeCenterTweenToNextPlace.Set(CurrentPlace.Center);
            placeCenterTweenToNextPlace.SetPath(placeCenterTween);
            placeCenterTweenToNextPlace.MoveBegin(mNextPlace.Center);

            // Scale (Height)

            placeHeightTweenToNextPlace.Set(CurrentPlace.Height);

            if (placeHeightTween == null) {
                // With no height tween given, the height tween is set to the Nope type instead of
                // following a path.
                placeHeightTweenToNextPlace.Type = Tween.Types.Nope;
            } else {
                placeHeightTweenToNextPlace.SetPath(placeHeightTween);
            }

            placeHeightTweenToNextPlace.MoveBegin(mNextPlace.Height);

            Session.SetPlaceInPlay(mNextPlace);
        }

        #region Implementation

        protected override void OnCameraIsRefreshing()
        {
            base.OnCameraIsRefreshing();

            if (CurrentPlace == null) {
                return;
            }

            if (NextPlace == null) {
                MainCamera.SetViewPosition(CurrentPlace.Center);
                MainCamera.SetViewHeight(CurrentPlace.Height);
                MainCamera.SetViewAngle(CurrentPlace.Angle);
            } else {
                // The angle is not tweened during a move; only the branch above, which runs when
                // there is no next place, sets it.
                MainCamera.SetViewPosition(placeCenterTweenToNextPlace.Position3);
                MainCamera.SetViewHeight(placeHeightTweenToNextPlace.Position1);
            }
        }
      
        public override void OnSessionIsUpdating()
        {
            base.OnSessionIsUpdating();
 
            UpdateCamera();
        }
        #endregion
    }
}
