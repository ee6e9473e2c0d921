using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Union.Session
{
    /// <summary>
    /// Point needs the fixed point on image for zooming and panning, 
    /// especially these features are in mobile device
    /// </summary>
    [AddComponentMenu("Union/Session/Background")]
    public class SessionBackground : SessionItem
    {
        // runtime state
        private bool mIsLastTouch1Inside = false;
        /// <summary>
        /// Stays zero until the first Over interaction, so a zero here cannot be told apart from a
        /// real touch at the origin.
        /// </summary>
        private Vector3 mLastTouch1Pos = Vector3.zero;
        private Vector3 mLastTouch1PosInside = Vector3.zero;

        /// <summary>
        /// the ortho camera
        /// </summary>
        public OrthoCamera MainCamera
        {
            get
            {
                return this.Session.MainCamera;
            }
        }

        /// <summary>
        /// the last touch is inside 
        /// </summary>
        public bool IsLastTouch1Inside
        {
            get
            {
                return mIsLastTouch1Inside;
            }
        }

        /// <summary>
        /// the last touch position in scene
        /// </summary>
        public Vector3 LastTouch1Pos
        {
            get
            {
                return mLastTouch1Pos;
            }
        }

        /// <summary>
        /// the last touch position inside
        /// </summary>
        public Vector3 LastTouch1PosInside
        {
            get
            {
                return mLastTouch1PosInside;
            }
        }

        /// <summary>
        /// delegated when the touch state is updated
        /// </summary>
        protected virtual void OnTouchIsUpdated()
        {
        }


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


        #region override public functions for interacting with others

        /// <summary>
        /// delegated when the session item is interacted by some interactor
        /// </summary>
        /// <param name="interactor">the interactor</param>
        /// <param name="interaction">the type of interaction</param>
        /// <returns>is the interaction over</returns>
        public override bool OnSessionItemIsInteracted(SessionItemInteractor interactor, SessionItemInteractor.Interactions interaction)
        {
            // Only Over records touch state and always reports the interaction as over. Every
            // other interaction goes to the base class, whose result is returned.
            if (interaction == SessionItemInteractor.Interactions.Over)
            {
                // keep last touch state
                mLastTouch1Pos = interactor.CurrentTouch1Pos;
                // All three fields are written before OnTouchIsUpdated runs, so a subclass reading
                // the properties in that hook sees one consistent touch.
                mIsLastTouch1Inside = interactor.CurrentTouch1IsInside;
                mLastTouch1PosInside = interactor.CurrentTouch1PosInside;

                // output the message
                OnTouchIsUpdated();

                // done
                return true;
            }

            // process the event in super
            return base.OnSessionItemIsInteracted(interactor, interaction);
        }

        #endregion // override functions for interacting with others
    }
}
