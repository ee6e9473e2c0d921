/*
 * Places a component in the main camera's interactor list and forwards the camera's per-frame
 * calls to a holder component on the same object. On loading it finds the holder and takes the
 * camera from Globals.Current, then calls AdjustInteractor; on destruction it calls
 * TakeOutInteractor on that same camera. The interactor owns its LinkedListNode, so Next and Prev
 * walk whatever list the node is in, giving null at either end or when the node is in no list.
 */
using System;
using System.Collections.Generic;
using Union.Common;
using UnityEngine;
namespace Union.Visuals
{
    /// <summary>
    /// An interactor in the ordered list of its main camera, which processes or skips it each frame;
    /// the interactor hands both to the holder on its object (IPureCameraInteractorHolder).
    /// </summary>
    public class PureCameraInteractor : LoadableComponent
    {
        // ----- TYPES -----
        public enum ProcessingResult
        {
            /// <summary>
            /// Returned only when the object has no holder; every other result comes from the
            /// holder.
            /// </summary>
            NotHandled,
            Untouched,
            Touched,
            TouchedExclusive,
            KeyExclusive
        }
        // ----- FIELDS -----
        // Lower order is processed first.
        public int Order = 0;
        public bool IsExclusive = false;
        // ----- INTERACTION -----
        private IPureCameraInteractorHolder holder;
        private PureCamera mainCamera;
        /// <summary>
        /// A clone made by Instantiate starts with a null node and builds its own in Node, so it
        /// never shares the original's place in a list.
        /// </summary>
        [NonSerialized]
        private LinkedListNode<PureCameraInteractor> node;
        // ----- PROPERTIES -----
        public PureCamera MainCamera
        {
            get
            {
                return mainCamera;
            }
        }
        public LinkedListNode<PureCameraInteractor> Node
        {
            get
            {
                // The node is created on first use and then kept, so the same node stands for this
                // interactor each time the camera inserts or removes it.
                if (node == null)
                {
                    node = new LinkedListNode<PureCameraInteractor>(this);
                }
                return node;
            }
        }
        public PureCameraInteractor Next
        {
            get
            {
                LinkedListNode<PureCameraInteractor> nextNode = Node.Next;
                if (nextNode == null)
                {
                    return null;
                }
                return nextNode.Value;
            }
        }
        public PureCameraInteractor Prev
        {
            get
            {
                LinkedListNode<PureCameraInteractor> prevNode = Node.Previous;
                if (prevNode == null)
                {
                    return null;
                }
                return prevNode.Value;
            }
        }
        // ----- METHODS -----
        public ProcessingResult ProcessInteraction()
        {
            if (holder == null)
            {
                return ProcessingResult.NotHandled;
            }
            return holder.OnInteractorIsProcessing(this);
        }
        public void SkipInteraction()
        {
            if (holder != null)
            {
                holder.OnInteractorIsSkipping(this);
            }
        }
        // ----- COMPONENT METHODS -----
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            // Only the first holder on the object is used; with none, ProcessInteraction reports
            // NotHandled and SkipInteraction does nothing.
            holder = GetComponent<IPureCameraInteractorHolder>();
            Globals globals = Globals.Current;
            if (globals != null)
            {
                mainCamera = globals.MainCamera;
            }
            // Without Globals.Current or its camera, the interactor is not added to any list here.
            if (mainCamera != null)
            {
                mainCamera.AdjustInteractor(this);
            }
        }
        protected override void OnComponentIsDestroying()
        {
            base.OnComponentIsDestroying();
            // Uses the camera stored at loading, so the interactor leaves the list it joined even
            // if Globals' camera has changed since.
            if (mainCamera != null)
            {
                mainCamera.TakeOutInteractor(this);
            }
        }
    }
}
