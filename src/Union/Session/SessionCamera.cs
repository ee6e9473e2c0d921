using UnityEngine;
using Union.Visuals;
using Union.Common;

namespace Union.Session
{
    /// <summary>
    /// The session item for controlling main camera
    /// </summary>
    public abstract class SessionCamera : SessionItem
    {
        // working attribute
        protected OrthoCamera mMainCamera = null;               // the main camera
        protected SessionPlace mCurrentPlace = null;            // the cursor position
        protected SessionPlace mNextPlace = null;               // the next position to by moving to


        protected SessionCamera()
        {
        }

        /// <summary>
        /// the item for controlling camera movement
        /// </summary>
        public OrthoCamera MainCamera
        {
            get
            {
                // Lazy load on first access. LoadCamera also resets both places to null, so the
                // first read of MainCamera drops any place set before the camera was loaded.
                if (mMainCamera == null)
                {
                    // auto load
                    this.LoadCamera();
                }

                return mMainCamera;
            }
        }

        /// <summary>
        /// has the camera is moving to the next defined position
        /// </summary>
        public bool IsMovingToNextPlace
        {
            get
            {
                // Always the opposite of IsControlable, since both depend only on whether a next
                // place is set.
                return mNextPlace != null;
            }
        }

        /// <summary>
        /// the camera is controllable by player
        /// </summary>
        public bool IsControlable
        {
            get
            {
                return mNextPlace == null;
            }
        }

        /// <summary>
        /// the current defined position
        /// </summary>
        public SessionPlace CurrentPlace
        {
            get
            {
                return mCurrentPlace;
            }
        }

        /// <summary>
        /// the next defined position
        /// </summary>
        public SessionPlace NextPlace
        {
            get
            {
                return mNextPlace;
            }
        }

        /// <summary>
        /// load camera
        /// </summary>
        private void LoadCamera()
        {
            // camera should be loaded
            if (mMainCamera == null)
            {
                // Never leaves a null camera behind: if no ortho camera is found it throws, so a
                // session without one fails here during OnSessionIsLoaded.
                mMainCamera = Globals.Current.LoadMainCamera<OrthoCamera>();
                if (mMainCamera == null)
                {
                    throw new UnityException("There is no ortho camera!");
                }
            }

            // initiating current position should not be done in activate phase of the script component
            mCurrentPlace = null;
            // Places start empty. They are set only later by StartCamera, after every session item
            // has finished loading.
            mNextPlace = null;
        }

        /// <summary>
        /// start game by initiate the camera state, can be delegate for session
        /// </summary>
        private void StartCamera()
        {
            // initiate to currently defined position
            if (!string.IsNullOrEmpty(this.Session.FilterPlaceBegin))
            {
                // Runs only when a begin place name is defined. If GetPlace gives null,
                // SetCurrentPlace returns and the camera keeps no current place.
                SetCurrentPlace(this.Session.GetPlace(this.Session.FilterPlaceBegin));
            }
        }

        /// <summary>
        /// inactivate camera
        /// </summary>
        private void InactivateCamera()
        {
        }

        /// <summary>
        /// activate camera
        /// </summary>
        private void ActivateCamera()
        {
            #region enforcely clear any control
            // Control is cleared before the refresh, so the refresh does not run on top of an
            // earlier control.
            this.ClearControlOnCamera();
            #endregion

            #region general stuff
            // refresh after any possible offsetting due to restoring from some crash
            this.RefreshCamera();
            #endregion
        }

        // public functions

        /// <summary>
        /// set current position, for camera controlling
        /// </summary>
        public void SetCurrentPlace(SessionPlace place)
        {
            // A null place changes nothing: the current place, the next place and the camera stay
            // as they were.
            if (place == null)
            {
                // invalid, nothing to do
                return;
            }

            #region clear any control on camera
            // Any control in progress is finished before the place changes.
            ClearControlOnCamera();
            #endregion

            #region refresh the new position
            // place, the new current place
            mCurrentPlace = place;
            // The next place is cleared before the hook, so subclasses see IsControlable as true
            // and the move as already done.
            mNextPlace = null;
            // The session learns the new place before the camera refreshes.
            OnCameraHasNewCurrentPlace();

            // refresh camera in the play
            this.Session.SetPlaceInPlay(mCurrentPlace);

            // refresh
            RefreshCamera();
            #endregion
        }

        /// <summary>
        /// to refresh
        /// </summary>
        public void RefreshCamera()
        {
            // is active
            if (!this.Session.IsActive)
            {
                // While the session is inactive this is a no-op. A place set in that time is only
                // shown by a later refresh, such as the one in ActivateCamera.
                return;
            }

            #region delegate refreshing
            // delegate
            OnCameraIsRefreshing();
            #endregion
        }

        /// <summary>
        /// to clear any control on the camera
        /// </summary>
        public void ClearControlOnCamera()
        {
            // is active
            if (!this.Session.IsActive)
            {
                // Also a no-op while inactive, so a control in progress is not finished until the
                // session is active again.
                return;
            }

            // something should be done in the future phases
            OnCameraIsFinishingTheControl();
        }


        #region declare functions for main camera

        /// <summary>
        /// delegated when the camera has new current place
        /// </summary>
        protected virtual void OnCameraHasNewCurrentPlace()
        {
        }

        /// <summary>
        /// delegated when the camera is refreshing
        /// </summary>
        protected virtual void OnCameraIsRefreshing()
        {
        }

        /// <summary>
        /// delegate to stop the camera control flag
        /// </summary>
        protected virtual void OnCameraIsFinishingTheControl()
        {
        }

        #endregion // declare functions for main camera


        #region override protected functions for item

        /// <summary>
        /// initialization when session is loaded
        /// </summary>
        protected override void OnSessionItemIsLoading()
        {
            // session item is loaded
            base.OnSessionItemIsLoading();
        }

        #endregion // override functions for item


        #region override public functions for item in session

        /// <summary>
        /// on session is loaded, prepare all basic stuffs <br/>
        /// It will be called by OnSessionIsLoaded() after called OnSessionItemIsLoading() of all session items
        /// </summary>
        public override void OnSessionIsLoaded()
        {
            // finish
            base.OnSessionIsLoaded();

            //load the camera
            LoadCamera ();
        }

        /// <summary>
        /// on session is already started, called by session when start <br/>
        /// It will be called by OnSessionIsStarted() after called OnSessionIsLoaded() of all session items
        /// </summary>
        public override void OnSessionIsStarted()
        {
            // finish
            base.OnSessionIsStarted();

            // start the camera
            StartCamera();
        }

        /// <summary>
        /// on session is in active state, called by session when active.
        /// This should include the basic initial stuffs anyway by default coding <br/>
        /// In decending stage, it will be called by OnItemIsInactivated(), after the state IsItemActivated was cleared
        /// </summary>
        public override void OnSessionIsInactive()
        {
            // finish
            base.OnSessionIsInactive();   // should be called at the beginning to keep resetting auto updating

            InactivateCamera();
            // Cleared after the base call and the camera inactivation, so the session stops
            // driving this item's updates last.
            this.IsUpdatingInSession = false;//the control is Session
        }

        /// <summary>
        /// on session is in active state, called by session when active.
        /// This should include the basic initial stuffs anyway by default coding <br/>
        /// In acending stage, it will calledOnItemIsActivated() after IsItemActivated was set
        /// </summary>
        public override void OnSessionIsActive()
        {
            // finish
            base.OnSessionIsActive();   // should be called at the beginning to keep updating

            //activating
            ActivateCamera();

            // Set only after ActivateCamera has cleared control and refreshed, so updating starts
            // from a settled camera.
            this.IsUpdatingInSession = true;//the control is Session
        }

        /// <summary>
        /// on session is in active state, called by session when active. This one should not include any 
        /// initial stuffs anyway. user should make the color blending to focus current stuff by copy from session
        /// </summary>
        public override void OnSessionIsUpdating()
        {
            // finish
            base.OnSessionIsUpdating();   // should be called at the beginning to keep updating

            // nothing
        }

        /// <summary>
        /// on session is in the update state and is required to get next "physics" updating <br/>
        /// This should include checking whether current period is complete and get ready for the next updating but 
        /// don't do the item state changing. Actual state changings should be implemented in subclass definition
        /// </summary>
        /// <returns>got ready for the next updating</returns>
        public override bool OnSessionIsGettingNextUpdating()
        {
            // skipping
            return true;
        }

        #endregion // override functions for item in session

    }
}
