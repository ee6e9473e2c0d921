using System;
using Union.Common;
using UnityEngine;
namespace Union.Visuals
{
    /// <summary>
    /// A component late updated by its main camera: once after RefreshOnLateUpdate(), and each time the camera changes.
    /// </summary>
    public class PureCameraComponent : LoadableComponent
    {
        // ----- FIELDS -----
        // State: links in the LateUpdate queues of the camera, a component not queued links to itself.
        [NonSerialized]
        [HideInInspector]
        public PureCameraComponent NextToLateUpdate, PrevToLateUpdate;
        /// <summary>
        /// A second pair of links for the queue run each time the camera changes, so a component
        /// can sit in both queues at once.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public PureCameraComponent NextToCameraLateUpdate, PrevToCameraLateUpdate;
        // ----- CAMERA -----
        protected PureCamera mMainCamera;
        // ----- PROPERTIES -----
        public PureCamera MainCamera
        {
            get
            {
                return mMainCamera;
            }
        }
        // ----- METHODS -----
        public PureCameraComponent()
        {
            // A component starts in neither queue: linking to itself means "not queued" for both
            // pairs.
            NextToLateUpdate = PrevToLateUpdate = this;
            NextToCameraLateUpdate = PrevToCameraLateUpdate = this;
        }
        // ----- LATE UPDATE -----
        public void RefreshOnLateUpdate()
        {
            // Without a camera found while loading, the request is dropped, not kept for later.
            if (mMainCamera == null)
            {
                return;
            }
            mMainCamera.AddComponentToLateUpdate(this);
        }
        public void RemoveFromOnLateUpdate()
        {
            if (mMainCamera != null)
            {
                mMainCamera.RemoveComponentFromLateUpdate(this);
            }
            // The links are reset even without a camera, so the component always reads as not
            // queued afterwards.
            NextToLateUpdate = PrevToLateUpdate = this;
        }
        // Called after the main camera is found, the component is then late updated each time the camera changes.
        protected virtual void OnCameraIsLoaded()
        {
            // Only reached with mMainCamera set (OnComponentIsLoaded checks it); an override that
            // skips this base call leaves the component out of the camera-change queue.
            mMainCamera.AddComponentToCameraLateUpdate(this);
        }
        public virtual void OnCameraIsLateUpdating()
        {
        }
        // ----- COMPONENT METHODS -----
        protected override void OnComponentIsLoading()
        {
            // The base loading runs first; the camera then comes from Globals.Current, and if that
            // is not set up yet the camera stays null and the component is never late updated.
            base.OnComponentIsLoading();
            // Camera.
            Globals globals = Globals.Current;
            if (globals != null)
            {
                mMainCamera = globals.MainCamera;
            }
        }
        protected override void OnComponentIsLoaded()
        {
            base.OnComponentIsLoaded();
            // Registration waits until the component is loaded, so OnCameraIsLoaded overrides see
            // a loaded component.
            if (mMainCamera != null)
            {
                OnCameraIsLoaded();
            }
        }
        protected override void OnComponentIsDestroying()
        {
            base.OnComponentIsDestroying();
            // Both queues are left before destruction so the camera keeps no link to this
            // component.
            RemoveFromOnLateUpdate();
            if (mMainCamera != null)
            {
                mMainCamera.RemoveComponentFromCameraLateUpdate(this);
            }
            NextToCameraLateUpdate = PrevToCameraLateUpdate = this;
        }
    }
}
