/*
 * Turns the camera into a per-frame hub for pointer input, ordered interactors, deferred
 * late-update callbacks and frame-rate control. Each Update first runs the battery-saving
 * frame-rate slide. It then reads touches or mouse buttons into two tracked pointers, divides
 * their positions by the camera's pixel height, raises down and up flags, and offers the result to
 * the interactors in the sorted linked list until one claims it. LateUpdate advances the
 * interaction index so the next frame is processed again. It then copies camera-late-update
 * components into the one-shot late-update ring whenever the transform-change index moved, and
 * drains and calls that ring. AwakeInteractions must run before the first Update, since it creates
 * the touch objects, list and dictionary that processing reads.
 */
using System;
using System.Collections.Generic;
using Union.Common;
using Union.Visuals;
using UnityEngine;
using UnityEngine.Events;
namespace Union.Visuals
{
    /// <summary>
    /// Use this whenever you need to has custom camera without some special parts of data or methods.
    /// </summary>
    [AddComponentMenu("Union/Cameras/Pure Camera")]
    public class PureCamera : LoadableComponent, IPureCameraInteractorHolder
    {
        // ----- FIELDS -----
        // ----- UNITY VISUAL -----
        public Camera EditorCamera;
        /// <summary>
        /// Bumped in Update whenever the transform reports a change. LateUpdate compares it with
        /// LatestCameraUpdateIndex to decide when camera-late-update components are queued. Being
        /// public, it can also be raised from outside to force that queuing.
        /// </summary>
        [HideInInspector]
        public int CameraUpdateIndex = 0;
        // ----- VISUAL -----
        private Camera mCamera;
        // ----- TOUCH ON SCREEN -----
        protected CommonTouch touch1, touch2;
        /// <summary>
        /// WasDown stays true from the accepted down until the matching up. DownIsHappened and
        /// UpIsHappened are true only in the frame in which ProcessInteractions raised them,
        /// because every pass resets them first.
        /// </summary>
        private bool touch1WasDown = false, touch1DownIsHappened = false, touch1UpIsHappened = false;
        /// <summary>
        /// Positions are in touch units, which are screen pixels divided by TouchScreenRatio.
        /// FirstPos is taken at the down, LastPos is the latest position, and MovePos sums the
        /// scaled deltas since the down.
        /// </summary>
        private Vector2 touch1FirstPos = new Vector2(), touch1LastPos = new Vector2(), touch1MovePos = new Vector2();
        private bool touch2WasDown = false, touch2DownIsHappened = false, touch2UpIsHappened = false;
        private Vector2 touch2FirstPos = new Vector2(), touch2LastPos = new Vector2(), touch2MovePos = new Vector2();
        /// <summary>
        /// Set when a pointer goes down over an EventSystem object. While it is set, no down or up
        /// flags are raised, and it is cleared only once neither pointer is touching.
        /// </summary>
        private bool touchDownIsHandledByEventSystem = false;
        /// <summary>
        /// Keys that, while held, overwrite touch1's accumulated move with a fixed vector each
        /// frame.
        /// </summary>
        private Dictionary<KeyCode, Vector2> touchMovesByKeyCode;
        /// <summary>
        /// Multipliers on per-frame deltas, chosen by whether input comes from touches or from the
        /// mouse.
        /// </summary>
        private float touchMoveRatioForTouch = 1.0f, touchMoveRatioForMouse = 1.0f;
        // ----- INTERACTION -----
        private int interactionUpdateIndex = 0, interactionProcessedIndex = -1;
        // Order by decreasing priority.
        private List<PureCameraInteractor> interactorsOrder = new List<PureCameraInteractor>();
        /// <summary>
        /// Kept sorted by ascending interactor Order through AdjustInteractor. Each interactor
        /// carries its own node, so membership is checked through the node's List.
        /// </summary>
        private LinkedList<PureCameraInteractor> interactorsInOrder;
        // State: LateUpdate queues.
        [NonSerialized]
        [HideInInspector]
        public PureCameraComponent FirstToLateUpdate;
        /// <summary>
        /// Both heads start circular doubly linked rings of components, in which a detached
        /// component's Next link points to itself. The first ring is emptied each LateUpdate; this
        /// second ring persists and is copied into the first whenever CameraUpdateIndex changes.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public PureCameraComponent FirstToCameraLateUpdate;
        /// <summary>
        /// Scratch list reused by UpdateComponentsOnLateUpdate, so that callbacks run over a
        /// snapshot taken after the one-shot ring has been emptied.
        /// </summary>
        private List<PureCameraComponent> components = new List<PureCameraComponent>();
        // ----- RENDERER CONTROL -----
        private CameraClearFlags storedClearFlags;
        /// <summary>
        /// Main camera's clear flags and culling mask as found at load, restored by StartRender.
        /// </summary>
        private int storedCullingMask;
        // Battery saving.
        public bool BatterySavingIsEnabled = true;
        /// <summary>
        /// Seconds used as the divisor when the rate slides down; a negative value drops straight
        /// to BatterySavingFrameRate.
        /// </summary>
        public float BatterySavingTargetingTime = 1.0f;
        /// <summary>
        /// Lowest frame rate the slide settles on.
        /// </summary>
        public float BatterySavingFrameRate = 10;
        /// <summary>
        /// Default hold at full rate, in seconds, used when SuspendBatterySaving gets zero or less.
        /// </summary>
        public float BatterySavingSuspendTime = 1.0f;
        private int storedVSyncCount; // Required.
        /// <summary>
        /// The frame rate that counts as full speed, derived from the vSync setting in
        /// LoadRenderControl and restored when saving or max performance stops.
        /// </summary>
        private float storedTargetFrameRate; // Required.
        // State: battery saving.
        private bool batterySavingIsOn;
        /// <summary>
        /// Current target while saving, moving from storedTargetFrameRate down toward
        /// BatterySavingFrameRate.
        /// </summary>
        private float batterySavingCurrentFrameRate;
        /// <summary>
        /// While paused, UpdateRenderControl neither counts down a hold nor lowers the rate.
        /// </summary>
        private bool batterySavingIsPaused;
        /// <summary>
        /// Seconds left before the slide may continue, counted down by frame time.
        /// </summary>
        private float batterySavingSuspendedTime;
        // Max performance.
        public float MaxPerformanceFrameRate = 60;
        // State: max performance.
        private bool maxPerformanceIsOn;
        // ----- PROPERTIES -----
        public Camera Camera
        {
            get
            {
                // Fetched from this GameObject on first use and cached. It is fetched again on
                // each access while it comes back null.
                if (mCamera == null)
                {
                    mCamera = GetComponent<Camera>();
                }
                return mCamera;
            }
        }
        // ----- TOUCH ON SCREEN -----
        public bool IsTouch
        {
            get
            {
                // Only Android and iPhone count as touch platforms; every other platform, the
                // editor included, reads the mouse.
                return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            }
        }
        public bool IsMouse
        {
            get
            {
                return !IsTouch;
            }
        }
        public bool Touch1IsTouching
        {
            get
            {
                return touch1.IsTouching();
            }
        }
        public Vector2 Touch1FirstPos
        {
            get
            {
                return touch1FirstPos;
            }
        }
        public Vector2 Touch1Pos
        {
            get
            {
                return touch1LastPos;
            }
        }
        public Vector2 Touch1Move
        {
            get
            {
                return touch1MovePos;
            }
            set
            {
                // Lets callers reset or consume the accumulated move, for example by setting it to
                // zero after applying it.
                touch1MovePos.Set(value.x, value.y);
            }
        }
        public bool Touch1IsDown
        {
            get
            {
                // True from the accepted down until the frame in which the up is raised.
                return touch1WasDown;
            }
        }
        public bool Touch1DownIsHappened
        {
            get
            {
                return touch1DownIsHappened;
            }
        }
        public bool Touch1UpIsHappened
        {
            get
            {
                return touch1UpIsHappened;
            }
        }
        public bool Touch2IsTouching
        {
            get
            {
                return touch2.IsTouching();
            }
        }
        public Vector2 Touch2FirstPos
        {
            get
            {
                return touch2FirstPos;
            }
        }
        public Vector2 Touch2Pos
        {
            get
            {
                return touch2LastPos;
            }
        }
        public Vector2 Touch2Move
        {
            get
            {
                return touch2MovePos;
            }
            set
            {
                touch2MovePos.Set(value.x, value.y);
            }
        }
        public bool Touch2IsDown
        {
            get
            {
                return touch2WasDown;
            }
        }
        public bool Touch2DownIsHappened
        {
            get
            {
                return touch2DownIsHappened;
            }
        }
        public bool Touch2UpIsHappened
        {
            get
            {
                return touch2UpIsHappened;
            }
        }
        public virtual float TouchScreenRatio
        {
            get
            {
                // Touch units are pixels divided by this value. With the default, a 1920x1080 view
                // maps a tap at pixel (960, 540) to (0.889, 0.5).
                return Camera.pixelHeight;
            }
        }
        public virtual float TouchXRatio
        {
            get
            {
                // Width of the touch space: 1920 by 1080 pixels gives 1.778, while TouchYRatio
                // gives a height of 1.
                return (float)Camera.pixelWidth / (float)Camera.pixelHeight;
            }
        }
        public virtual float TouchYRatio
        {
            get
            {
                return 1.0f;
            }
        }
        public Rect TouchScreenRect
        {
            get
            {
                // Covers every position a normalized pointer can take inside the view, from the
                // origin to (TouchXRatio, TouchYRatio).
                return new Rect(0.0f, 0.0f, TouchXRatio, TouchYRatio);
            }
        }
        // ----- INTERACTION -----
        public PureCameraInteractor FirstInteractor
        {
            get
            {
                // Head of the sorted list, which ProcessInteractions visits first; null when no
                // interactor is inserted.
                LinkedListNode<PureCameraInteractor> interactorNode = interactorsInOrder.First;
                if (interactorNode == null)
                {
                    return null;
                }
                return interactorNode.Value;
            }
        }
        public PureCameraInteractor LastInteractor
        {
            get
            {
                // Tail of the sorted list, holding the highest Order; null when the list is empty.
                LinkedListNode<PureCameraInteractor> interactorNode = interactorsInOrder.Last;
                if (interactorNode == null)
                {
                    return null;
                }
                return interactorNode.Value;
            }
        }
        // ----- METHODS -----
        // ----- TOUCH ON SCREEN -----
        private void AwakeInteractions()
        {
            // Creates the two touch trackers, the key map and the interactor list, and resets
            // every flag; ProcessInteractions reads all of them. Setting interactionProcessedIndex
            // below interactionUpdateIndex lets the first frame be processed.
            touch1 = new CommonTouch();
            touch2 = new CommonTouch();
            touch1WasDown = false;
            touch1DownIsHappened = false;
            touch1UpIsHappened = false;
            touch1FirstPos = new Vector2();
            touch1LastPos = new Vector2();
            touch1MovePos = new Vector2();
            touch2WasDown = false;
            touch2DownIsHappened = false;
            touch2UpIsHappened = false;
            touch2FirstPos = new Vector2();
            touch2LastPos = new Vector2();
            touch2MovePos = new Vector2();
            touchDownIsHandledByEventSystem = false;
            touchMoveRatioForTouch = 1.0f;
            touchMoveRatioForMouse = 1.0f;
            touchMovesByKeyCode = new Dictionary<KeyCode, Vector2>();
            interactionUpdateIndex = 0;
            interactionProcessedIndex = -1;
            interactorsInOrder = new LinkedList<PureCameraInteractor>();
        }
        public void SetMoveRatioForTouch(float moveRatio)
        {
            this.touchMoveRatioForTouch = moveRatio;
        }
        public void SetMoveRatioForMouse(float moveRatio)
        {
            this.touchMoveRatioForMouse = moveRatio;
        }
        public void SetMoveForKey(KeyCode keyCode, Vector2 move)
        {
            // Dictionary.Add throws for a key that is already mapped, so each key can be given a
            // move only once.
            touchMovesByKeyCode.Add(keyCode, new Vector2(move.x, move.y));
        }
        private void UpdateInteractions()
        {
            ProcessInteractions();
        }
        private void LateUpdateOnInteractions()
        {
            // Advancing the index after the frame lets the next ProcessInteractions call run.
            // Calls within the same frame see equal indices and return.
            interactionUpdateIndex++;
        }
        protected void ProcessInteractions()
        {
            // Process interactions, just once per frame.
            if (interactionUpdateIndex == interactionProcessedIndex)
            {
                return;
            }
            // Any later call in this frame returns at the check above, so derived classes may call
            // this early without processing twice.
            interactionProcessedIndex = interactionUpdateIndex;
            // Reciprocal of TouchScreenRatio, used to turn pixel positions and deltas into touch
            // units.
            float touchScreenRatio = 1.0f / this.TouchScreenRatio;
            // Fill states.
            // Only one, first here.
            if (touch1.Phase == CommonTouch.TouchPhases.Canceled || touch1.Phase == CommonTouch.TouchPhases.Ended)
            {
                // Pointers that ended or were canceled are cleared before new input is read.
                touch1.Clear();
            }
            if (touch2.Phase == CommonTouch.TouchPhases.Canceled || touch2.Phase == CommonTouch.TouchPhases.Ended)
            {
                touch2.Clear();
            }
            float touchMoveRatio;
            if (IsTouch)
            {
                if (Input.touchCount >= 2)
                {
                    // With two or more fingers only the first two are used; by default index 0
                    // feeds touch1 and index 1 feeds touch2.
                    Touch lastTouch = Input.GetTouch(0);
                    Touch newTouch = Input.GetTouch(1);
                    // The pair is swapped when touch1 already follows the finger at index 1 or
                    // touch2 follows the finger at index 0. This keeps each tracker on its finger
                    // when the order of the touches changes: finger ids [7, 3] with touch1
                    // tracking 3 give touch1 = 3 and touch2 = 7.
                    bool newTouchIs1 = true;
                    if (touch1.IsTouching() && touch1.FingerId == newTouch.fingerId)
                    {
                        newTouchIs1 = false;
                    }
                    if (touch2.IsTouching() && touch2.FingerId == lastTouch.fingerId)
                    {
                        newTouchIs1 = false;
                    }
                    if (newTouchIs1)
                    {
                        touch1.SetTouch(lastTouch);
                        touch2.SetTouch(newTouch);
                    }
                    else
                    {
                        touch1.SetTouch(newTouch);
                        touch2.SetTouch(lastTouch);
                    }
                }
                else if (Input.touchCount >= 1)
                {
                    // A single finger always goes to touch1 and ends any second pointer.
                    Touch newTouch = Input.GetTouch(0);
                    touch1.SetTouch(newTouch);
                    touch2.Clear();
                }
                else
                {
                    touch1.Clear();
                    touch2.Clear();
                }
                touchMoveRatio = touchMoveRatioForTouch;
            }
            else if (IsMouse)
            {
                // Using Stylus on TouchScreen has touch1 only.
                // AND thank God, there are three mouse buttons!
                touch1.SetMouse(0);
                // The second tracker is fed from mouse button 1 rather than from a second finger.
                touch2.SetMouse(1);
                touchMoveRatio = touchMoveRatioForMouse;
            }
            else
            {
                touch1.Clear();
                touch2.Clear();
                touchMoveRatio = 0.0f;
            }
            // True when the pointer is over an EventSystem object this frame. It blocks downs here
            // and ups in the no-touch branch.
            bool touchOverEventSystem = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() == true;
            // Edge flags last for one frame only.
            touch1DownIsHappened = false;
            touch1UpIsHappened = false;
            touch2DownIsHappened = false;
            touch2UpIsHappened = false;
            bool touch1IsTouching = touch1.IsTouching();
            bool touch2IsTouching = touch2.IsTouching();
            // A second pointer takes priority. Entering this branch ends a one-finger gesture by
            // raising touch1's up and clearing touch1WasDown.
            if (touch2IsTouching)
            {
                // A down that starts over UI is handed to the EventSystem and suppresses every
                // down and up until both pointers lift.
                if (!touch2WasDown && touchOverEventSystem)
                {
                    touchDownIsHandledByEventSystem = true;
                }
                if (!touch2WasDown && !touchDownIsHandledByEventSystem)
                {
                    touch2DownIsHappened = true;
                    touch2WasDown = true;
                    // On the two-pointer down both start positions are captured and both moves
                    // restart from zero, so both are measured from this down.
                    touch1FirstPos = touch1.Position * touchScreenRatio;
                    touch2FirstPos = touch2.Position * touchScreenRatio;
                    touch1MovePos.Set(0.0f, 0.0f);
                    touch2MovePos.Set(0.0f, 0.0f);
                }
                if (touch1WasDown && !touchDownIsHandledByEventSystem)
                {
                    touch1UpIsHappened = true;
                }
                touch1WasDown = false;
                // touch1 is tracked alongside touch2 only on touch platforms; with the mouse,
                // button 0 is not tracked here while this branch runs.
                if (IsTouch)
                {
                    touch1LastPos = touch1.Position * touchScreenRatio;
                    // Deltas are scaled by both the device ratio and the pixel reciprocal: a
                    // 54-pixel drag on a 1080-pixel-high view with ratio 1 adds 0.05.
                    touch1MovePos += touch1.DeltaPosition * (touchMoveRatio * touchScreenRatio);
                }
                touch2LastPos = touch2.Position * touchScreenRatio;
                touch2MovePos += touch2.DeltaPosition * (touchMoveRatio * touchScreenRatio);
            }
            else if (touch1IsTouching)
            {
                if (!touch1WasDown && touchOverEventSystem)
                {
                    touchDownIsHandledByEventSystem = true;
                }
                if (!touch1WasDown && !touchDownIsHandledByEventSystem)
                {
                    touch1WasDown = true;
                    touch1DownIsHappened = true;
                    touch1FirstPos = touch1.Position * touchScreenRatio;
                    touch1MovePos.Set(0.0f, 0.0f);
                    touch2MovePos.Set(0.0f, 0.0f);
                }
                // Going from two pointers back to one raises touch2's up together with a fresh
                // touch1 down, because touch1WasDown was cleared while two pointers were down.
                if (touch2WasDown && !touchDownIsHandledByEventSystem)
                {
                    touch2UpIsHappened = true;
                }
                touch2WasDown = false;
                touch1LastPos = touch1.Position * touchScreenRatio;
                touch1MovePos += touch1.DeltaPosition * (touchMoveRatio * touchScreenRatio);
            }
            else
            {
                // With nothing pressed, a pointer in the Over phase still updates touch1's
                // position and move.
                if (touch1.Phase == CommonTouch.TouchPhases.Over)
                {
                    touch1LastPos = touch1.Position * touchScreenRatio;
                    touch1MovePos += touch1.DeltaPosition * (touchMoveRatio * touchScreenRatio);
                }
                // Ups are raised only if the down was accepted and the pointer is not released
                // over UI.
                if (touch1WasDown && !touchDownIsHandledByEventSystem && !touchOverEventSystem)
                {
                    touch1UpIsHappened = true;
                }
                touch1WasDown = false;
                if (touch2WasDown && !touchDownIsHandledByEventSystem && !touchOverEventSystem)
                {
                    touch2UpIsHappened = true;
                }
                touch2WasDown = false;
            }
            // Held keys replace touch1's move rather than adding to it. When several are held, the
            // one enumerated last wins.
            if (touchMovesByKeyCode.Count > 0)
            {
                foreach (KeyValuePair<KeyCode, Vector2> keyValue in touchMovesByKeyCode)
                {
                    if (Input.GetKey(keyValue.Key) == true)
                    {
                        touch1MovePos.Set(keyValue.Value.x, keyValue.Value.y);
                    }
                }
            }
            // Interactor, which is exclusive.
            bool skip = false;
            // When UI is involved and any down or up happened this frame, every interactor is told
            // to skip instead of processing.
            if (touchDownIsHandledByEventSystem || touchOverEventSystem)
            {
                if (touch1DownIsHappened || touch1UpIsHappened || touch2DownIsHappened || touch2UpIsHappened)
                {
                    skip = true;
                }
            }
            
            PureCameraInteractor exclusiveInteractor = null;
            // The first interactor in list order that reports IsExclusive is moved to the front of
            // this frame's order.
            for (PureCameraInteractor interactor = FirstInteractor; interactor != null; interactor = interactor.Next)
            {
                if (interactor.IsExclusive == true)
                {
                    exclusiveInteractor = interactor;
                    break;
                }
            }
            // A first item in the order.
            interactorsOrder.Clear();
            if (exclusiveInteractor != null)
            {
                interactorsOrder.Add(exclusiveInteractor);
            }
            for (PureCameraInteractor interactor = FirstInteractor; interactor != null; interactor = interactor.Next)
            {
                if (interactor != exclusiveInteractor)
                {
                    interactorsOrder.Add(interactor);
                }
            }
            // Interactors are processed in order until one reports Touched, TouchedExclusive or
            // KeyExclusive; every one after it then gets SkipInteraction instead.
            PureCameraInteractor skippingInteractor = null;
            foreach (PureCameraInteractor interactor in interactorsOrder)
            {
                if (skip == true)
                {
                    interactor.SkipInteraction();
                    continue;
                }
                PureCameraInteractor.ProcessingResult processingResult = interactor.ProcessInteraction();
                if (processingResult == PureCameraInteractor.ProcessingResult.TouchedExclusive || processingResult == PureCameraInteractor.ProcessingResult.KeyExclusive)
                {
                    skip = true;
                    exclusiveInteractor = interactor;
                }
                if (processingResult == PureCameraInteractor.ProcessingResult.Touched)
                {
                    skip = true;
                }
                if (skip == true && skippingInteractor == null)
                {
                    skippingInteractor = interactor;
                }
            }
            // Interactors processed before the one that claimed the input are also sent
            // SkipInteraction afterwards. If skip held from the start, the first interactor is the
            // skipping one and this loop ends at once.
            if (skippingInteractor != null)
            {
                foreach (PureCameraInteractor interactor in interactorsOrder)
                {
                    if (skippingInteractor == interactor)
                    {
                        break;
                    }
                    interactor.SkipInteraction();
                }
            }
            // The EventSystem hold is released only once both pointers are up, so a gesture that
            // began on UI stays blocked for its whole length.
            if (touch1IsTouching == false && touch2IsTouching == false)
            {
                touchDownIsHandledByEventSystem = false;
            }
        }
        public virtual Vector3 TouchToWorldPoint(Vector2 touchPos)
        {
            // Converts touch units back to pixels by multiplying with TouchScreenRatio, then to
            // world space at zero distance from the camera.
            return Camera.ScreenToWorldPoint(new Vector3(touchPos.x * TouchScreenRatio, touchPos.y * TouchScreenRatio, 0));
        }
        public Vector2 TouchToScreenPoint(Vector2 touchPos)
        {
            // Inverse of the normalization in ProcessInteractions: (0.5, 0.5) on a 1080-pixel-high
            // view gives (540, 540).
            return new Vector2(touchPos.x * TouchScreenRatio, touchPos.y * TouchScreenRatio);
        }
        public Vector2 TouchToScreenSize(Vector2 touchSize)
        {
            return new Vector2(touchSize.x * TouchScreenRatio, touchSize.y * TouchScreenRatio);
        }
        public void AdjustInteractor(PureCameraInteractor current)
        {
            if (current == null)
            {
                throw new UnityException("Wrong parameters!");
            }
            // An interactor counts as inserted when its own node belongs to this list. A new
            // interactor starts its search from the head.
            bool inList = current.Node.List == interactorsInOrder;
            PureCameraInteractor prev, next;
            if (inList == true)
            {
                prev = current.Prev;
                next = current.Next;
            }
            else
            {
                prev = null;
                next = FirstInteractor;
            }
            int order;
            // Decides only the direction: -1 if current sorts before its left neighbour, +1 if it
            // sorts after its right neighbour, 0 if it already fits.
            while (true)
            {
                if (prev != null && current.Order < prev.Order)
                {
                    order = -1;
                    break;
                }
                if (next != null && current.Order > next.Order)
                {
                    order = +1;
                    break;
                }
                order = 0;
                break;
            }
            // An inserted interactor that fits stays where it is. A new one whose Order is not
            // above the head's goes in front of the head, or becomes the only node of an empty
            // list.
            if (order == 0)
            {
                if (inList == false)
                {
                    if (prev != null)
                    {
                        interactorsInOrder.AddAfter(prev.Node, current.Node);
                    }
                    else if (next != null)
                    {
                        interactorsInOrder.AddBefore(next.Node, current.Node);
                    }
                    else
                    {
                        interactorsInOrder.AddFirst(current.Node);
                    }
                }
                return;
            }
            // Removing the node first lets the walk below step over the neighbours without meeting
            // current itself.
            if (inList == true)
            {
                interactorsInOrder.Remove(current.Node);
            }
            if (order > 0)
            {
                // Walks right until the next Order is not below current's. Inserting 4 into [1, 3,
                // 5] stops with prev at 3 and gives [1, 3, 4, 5]; equal Orders end up before the
                // existing ones.
                while (true)
                {
                    prev = next;
                    next = prev.Next;
                    if (next == null)
                    {
                        break;
                    }
                    if (current.Order <= next.Order)
                    {
                        break;
                    }
                }
                interactorsInOrder.AddAfter(prev.Node, current.Node);
            }
            else
            {
                // Walks left until the previous Order is not above current's, so a move to the
                // left places equal Orders after the existing ones.
                while (true)
                {
                    next = prev;
                    prev = next.Prev;
                    if (prev == null)
                    {
                        break;
                    }
                    if (current.Order >= prev.Order)
                    {
                        break;
                    }
                }
                interactorsInOrder.AddBefore(next.Node, current.Node);
            }
        }
        public void TakeOutInteractor(PureCameraInteractor interactor)
        {
            if (interactor == null)
            {
                throw new UnityException("Wrong parameters!");
            }
            // The node must belong to this list, because LinkedList.Remove throws otherwise.
            interactorsInOrder.Remove(interactor.Node);
        }
        public virtual PureCameraInteractor.ProcessingResult OnInteractorIsProcessing(PureCameraInteractor interactor)
        {
            // Default hook result; derived cameras can override this and the skipping hook below.
            return PureCameraInteractor.ProcessingResult.NotHandled;
        }
        public virtual void OnInteractorIsSkipping(PureCameraInteractor interactor)
        {
        }
        // ----- LATE UPDATE -----
        public void RemoveComponentFromLateUpdate(PureCameraComponent component)
        {
            if (component == null)
            {
                return;
            }
            // A component with a null neighbour is taken as not linked into the ring and left
            // alone.
            PureCameraComponent next = component.NextToLateUpdate, prev = component.PrevToLateUpdate;
            if (next == null || prev == null)
            {
                return;
            }
            // The head moves on to the next node, or the ring becomes empty when this component
            // was its only member.
            if (component == FirstToLateUpdate)
            {
                if (next == component)
                {
                    FirstToLateUpdate = null;
                }
                else
                {
                    FirstToLateUpdate = next;
                }
            }
            // The links around the removed node are closed up. A lone member links only to itself,
            // so those updates are skipped for it.
            if (next != component)
            {
                next.PrevToLateUpdate = prev;
            }
            if (prev != component)
            {
                prev.NextToLateUpdate = next;
            }
        }
        public void AddComponentToLateUpdate(PureCameraComponent component)
        {
            if (component == null)
            {
                return;
            }
            // A component whose Next link is not itself is already in a ring. The head of a
            // one-member ring also links to itself, so both cases are ignored to avoid queuing
            // twice.
            if (component.NextToLateUpdate != component || component == FirstToLateUpdate)
            {
                return;
            }
            if (FirstToLateUpdate == null)
            {
                FirstToLateUpdate = component;
            }
            else
            {
                // New members go just before the head, at the tail of the circle, so the drain
                // runs them in the order they were added.
                PureCameraComponent next = FirstToLateUpdate, prev = next.PrevToLateUpdate;
                component.NextToLateUpdate = next;
                component.PrevToLateUpdate = prev;
                next.PrevToLateUpdate = component;
                prev.NextToLateUpdate = component;
            }
        }
        private void UpdateComponentsOnLateUpdate()
        {
            // Optimized, similar to removing.
            if (FirstToLateUpdate == null)
            {
                return;
            }
            components.Clear();
            while (true)
            {
                // Each pass unlinks the head and resets its links to itself, leaving it detached.
                // A callback can therefore add its component again, and it then runs in the next
                // LateUpdate, not in this loop.
                PureCameraComponent current = FirstToLateUpdate;
                if (current == null)
                {
                    break;
                }
                PureCameraComponent next = current.NextToLateUpdate;
                // A node that links to itself is the last one, so the ring is empty after it.
                if (next == current)
                {
                    next = null;
                }
                else
                {
                    PureCameraComponent prev = current.PrevToLateUpdate;
                    prev.NextToLateUpdate = next;
                    next.PrevToLateUpdate = prev;
                    current.PrevToLateUpdate = current;
                    current.NextToLateUpdate = current;
                }
                FirstToLateUpdate = next;
                components.Add(current);
            }
            // Callbacks run over the snapshot, so changes they make to the ring do not affect this
            // frame.
            foreach (PureCameraComponent component in components)
            {
                component.OnCameraIsLateUpdating();
            }
            components.Clear();
        }
        public void RemoveComponentFromCameraLateUpdate(PureCameraComponent component)
        {
            if (component == null)
            {
                return;
            }
            PureCameraComponent next = component.NextToCameraLateUpdate, prev = component.PrevToCameraLateUpdate;
            // Same unlinking as the late-update ring, but each null neighbour is tolerated on its
            // own.
            if (component == FirstToCameraLateUpdate)
            {
                if (next == component)
                {
                    FirstToCameraLateUpdate = null;
                }
                else
                {
                    FirstToCameraLateUpdate = next;
                }
            }
            if (next != null && next != component)
            {
                next.PrevToCameraLateUpdate = prev;
            }
            if (prev != null && prev != component)
            {
                prev.NextToCameraLateUpdate = next;
            }
        }
        public void AddComponentToCameraLateUpdate(PureCameraComponent component)
        {
            if (component == null)
            {
                return;
            }
            // Components that are already linked, and the head of a one-member ring, are ignored.
            if (component.NextToCameraLateUpdate != component || component == FirstToCameraLateUpdate)
            {
                return;
            }
            if (FirstToCameraLateUpdate == null)
            {
                FirstToCameraLateUpdate = component;
            }
            else
            {
                // Appended before the head, at the tail of the circle.
                PureCameraComponent next = FirstToCameraLateUpdate, prev = next.PrevToCameraLateUpdate;
                component.NextToCameraLateUpdate = next;
                component.PrevToCameraLateUpdate = prev;
                next.PrevToCameraLateUpdate = component;
                prev.NextToCameraLateUpdate = component;
            }
        }
        private void AddComponentsForCameraLateUpdateToLateUpdate()
        {
            if (FirstToCameraLateUpdate == null)
            {
                return;
            }
            // Walks the whole circle once, stopping when it returns to the head, and queues each
            // member into the one-shot ring; AddComponentToLateUpdate ignores members already
            // queued.
            PureCameraComponent current = FirstToCameraLateUpdate;
            while (true)
            {
                AddComponentToLateUpdate(current);
                PureCameraComponent next = current.NextToCameraLateUpdate;
                if (next == FirstToCameraLateUpdate)
                {
                    break;
                }
                current = next;
            }
        }
        // ----- RENDERER CONTROL -----
        private void LoadRenderControl()
        {
            // Battery saving.
            storedVSyncCount = QualitySettings.vSyncCount;
            // Full speed is the current target rate when vSync is off, and is taken as 60 or 30
            // for vSync counts of 1 and 2. Any other count leaves the previous value.
            if (QualitySettings.vSyncCount == 0)
            {
                storedTargetFrameRate = Application.targetFrameRate;
            }
            else if (QualitySettings.vSyncCount == 1)
            {
                storedTargetFrameRate = 60.0f;
            }
            else if (QualitySettings.vSyncCount == 2)
            {
                storedTargetFrameRate = 30.0f;
            }
            // Reset.
            storedClearFlags = Camera.main.clearFlags;
            // These are read from Camera.main, not from this component's Camera, and StartRender
            // and StopRender act on Camera.main as well.
            storedCullingMask = Camera.main.cullingMask;
            // Battery saving off.
            batterySavingIsOn = false;
            // Saving starts off until StartBatterySaving turns it on.
            batterySavingCurrentFrameRate = 0.0f;
            batterySavingSuspendedTime = 0.0f;
            // Max performance off.
            maxPerformanceIsOn = false;
        }
        public void StartRender()
        {
            Camera.main.clearFlags = storedClearFlags;
            Camera.main.cullingMask = storedCullingMask;
        }
        public void StopRender()
        {
            // With nothing cleared and no layer in the culling mask, the main camera draws nothing
            // new until StartRender.
            Camera.main.clearFlags = CameraClearFlags.Nothing;
            Camera.main.cullingMask = 0;
        }
        public void RenderOnce()
        {
            // Restores the stored settings just long enough for one manual Render call, then stops
            // drawing again.
            StartRender();
            Camera.main.Render();
            StopRender();
        }
        public void StartBatterySaving()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                // When Globals.Current.xNoFrameRates is true, every frame-rate method here returns
                // without changing anything.
                return;
            }
            if (BatterySavingIsEnabled == false)
            {
                return;
            }
            if (batterySavingIsOn == true)
            {
                return;
            }
            // Max performance.
            maxPerformanceIsOn = false;
            // Battery saving.
            batterySavingIsOn = true;
            // Starts from full speed with vSync off, so that Application.targetFrameRate is what
            // limits the rate. The hold that follows keeps full speed for BatterySavingSuspendTime
            // seconds before the slide begins.
            batterySavingCurrentFrameRate = storedTargetFrameRate;
            batterySavingIsPaused = false;
            Application.targetFrameRate = (int)batterySavingCurrentFrameRate;
            QualitySettings.vSyncCount = 0;
            SuspendBatterySaving();
        }
        public void StopBatterySaving()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            if (BatterySavingIsEnabled == false)
            {
                return;
            }
            if (batterySavingIsOn == false)
            {
                return;
            }
            // Restores the full-speed target and the original vSync count.
            batterySavingIsOn = false;
            batterySavingIsPaused = false;
            Application.targetFrameRate = (int)storedTargetFrameRate;
            QualitySettings.vSyncCount = storedVSyncCount;
        }
        public void PauseBatterySaving()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            if (BatterySavingIsEnabled == false)
            {
                return;
            }
            if (batterySavingIsPaused == true)
            {
                return;
            }
            // Pausing also extends the full-speed hold, which stays frozen until
            // UnpauseBatterySaving.
            batterySavingIsPaused = true;
            SuspendBatterySaving();
        }
        public void UnpauseBatterySaving()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            if (BatterySavingIsEnabled == false)
            {
                return;
            }
            if (batterySavingIsPaused == false)
            {
                return;
            }
            // Clearing the flag lets UpdateRenderControl resume the countdown and the slide.
            batterySavingIsPaused = false;
        }
        public void SuspendBatterySaving(float time = 0.0f)
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            if (BatterySavingIsEnabled == false)
            {
                return;
            }
            // Zero or a negative time means the default hold.
            if (time <= 0.0f)
            {
                time = BatterySavingSuspendTime;
            }
            // The hold only grows: asking for 0.5 s while 2 s remain keeps 2 s. It is recorded
            // even while saving is off.
            if (time > batterySavingSuspendedTime)
            {
                batterySavingSuspendedTime = time;
            }
            if (batterySavingIsOn == false)
            {
                return;
            }
            // If the slide has already lowered the rate, full speed is restored at once for the
            // hold.
            if (batterySavingCurrentFrameRate < storedTargetFrameRate)
            {
                batterySavingCurrentFrameRate = storedTargetFrameRate;
                Application.targetFrameRate = (int)batterySavingCurrentFrameRate;
            }
        }
        public void StartMaxPerformance()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            // Battery saving off.
            StopBatterySaving();
            // Max performance.
            maxPerformanceIsOn = true;
            // Stopping battery saving first keeps UpdateRenderControl from lowering this rate.
            // vSync is turned off so the fixed target applies.
            Application.targetFrameRate = (int)MaxPerformanceFrameRate;
            QualitySettings.vSyncCount = 0;
        }
        public void StopMaxPerformance()
        {
            // User settings.
            if (Globals.Current.xNoFrameRates == true)
            {
                return;
            }
            if (maxPerformanceIsOn == false)
            {
                return;
            }
            // Max performance.
            maxPerformanceIsOn = false;
            // Restores full speed and the original vSync count; nothing is done unless max
            // performance is on.
            Application.targetFrameRate = (int)storedTargetFrameRate;
            QualitySettings.vSyncCount = storedVSyncCount;
        }
        private void UpdateRenderControl()
        {
            // The loop runs only once; each break ends the update early.
            while (true)
            {
                // User settings.
                if (Globals.Current.xNoFrameRates == true)
                {
                    break;
                }
                if (BatterySavingIsEnabled == false)
                {
                    break;
                }
                if (batterySavingIsPaused == true)
                {
                    break;
                }
                // A running hold counts down by frame time and keeps the rate fixed. When it runs
                // out, the current saving rate is applied again and the slide continues in the
                // same frame.
                if (batterySavingSuspendedTime > 0.0f)
                {
                    batterySavingSuspendedTime -= Time.deltaTime;
                    if (batterySavingSuspendedTime > 0.0f)
                    {
                        break;
                    }
                    batterySavingSuspendedTime = 0.0f;
                    if (batterySavingIsOn == true)
                    {
                        Application.targetFrameRate = (int)batterySavingCurrentFrameRate;
                    }
                }
                if (batterySavingIsOn == false)
                {
                    break;
                }
                // Decreasing frame rate.
                if (batterySavingCurrentFrameRate > BatterySavingFrameRate)
                {
                    if (BatterySavingTargetingTime < 0.0f)
                    {
                        // An instant saving.
                        batterySavingCurrentFrameRate = BatterySavingFrameRate;
                    }
                    else
                    {
                        // Each TargetingTime seconds the rate falls by the full-speed rate, or by
                        // 15 if full speed is below 15. With 60 at full speed, a 1 s targeting
                        // time and a saving rate of 10, the target falls by 60 per second and
                        // reaches 10 after about 0.83 s.
                        float deltaStep = Time.deltaTime;
                        if (storedTargetFrameRate >= 15.0f)
                        {
                            deltaStep *= storedTargetFrameRate;  // 60, 30
                        }
                        else
                        {
                            deltaStep *= 15.0f;
                        }
                        batterySavingCurrentFrameRate -= deltaStep / BatterySavingTargetingTime;
                    }
                    // Clamped so the slide never goes below the saving rate; the target is then
                    // truncated to an integer.
                    if (batterySavingCurrentFrameRate < BatterySavingFrameRate)
                    {
                        batterySavingCurrentFrameRate = BatterySavingFrameRate;
                    }
                    Application.targetFrameRate = (int)batterySavingCurrentFrameRate;
                }
                break;
            }
        }
        // ----- COMPONENT METHODS -----
        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();
            // In Play mode.
            if (Application.isPlaying && EditorCamera != null)
            {
                // EditorCamera is passed to Toolkit.Destroy only while playing.
                Toolkit.Destroy(EditorCamera);
            }
            // Touch.
            AwakeInteractions();
        }
        protected override void OnComponentIsLoading()
        {
            // Render control reads the quality settings and Camera.main after the base loading
            // step.
            base.OnComponentIsLoading();
            // Renderer control.
            LoadRenderControl();
        }
        protected virtual void Update()
        {
            // Without a Camera component nothing is updated, including input and frame-rate
            // control.
            if (Camera == null)
            {
                return;
            }
            // Renderer control.
            UpdateRenderControl();
            // Touch.
            UpdateInteractions();
            // Check transform change.
            if (transform.hasChanged == true)
            {
                // hasChanged stays set until it is cleared, so it is reset here to catch the next
                // change; each change raises the index that LateUpdate watches.
                CameraUpdateIndex++;
                transform.hasChanged = false;
            }
        }
        /// <summary>
        /// Starts at -1 so the first LateUpdate always queues the camera-late-update components.
        /// </summary>
        int LatestCameraUpdateIndex = -1;
        protected virtual void LateUpdate()
        {
            // Touch.
            LateUpdateOnInteractions();
            // Order of execution.
            if (LatestCameraUpdateIndex != CameraUpdateIndex)
            {
                // Queuing happens before the drain below, so camera-late-update components run in
                // the same LateUpdate as the change.
                LatestCameraUpdateIndex = CameraUpdateIndex;
                AddComponentsForCameraLateUpdateToLateUpdate();
            }
            // LateUpdate execution.
            UpdateComponentsOnLateUpdate();
        }
    }
}
