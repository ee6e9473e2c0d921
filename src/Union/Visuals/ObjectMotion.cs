/*
 * Tweens a target's local position, rotation and scale between stored start and end poses. The
 * tween is driven by a ratio from 0 to 1 and by a CurrentState that records which pose the motion
 * rests at or leaves from. Each Update or FixedUpdate, as chosen by _RunMode, UpdateMotion
 * advances the ratio while playing, Motion detects arrival and stops, and SetMotionState writes
 * the interpolated pose to the Target transform. SetMotionState also pushes this state and ratio
 * to sub motions, which map it onto their own time window through ParentMotion. Pose fields left
 * at their sentinel values leave that channel untouched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Union.Visuals
{
    [AddComponentMenu("Union/Object Motion")]
    public class ObjectMotion : MonoBehaviour
    {
        /// <summary>
        /// Optional object to move; when it is left empty, the component moves its own GameObject.
        /// </summary>
        public GameObject TargetObject;

        public GameObject Target
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed object as null, so a
                // destroyed target falls back to this GameObject as well.
                if (TargetObject == null)
                {
                    return gameObject;
                }
                return TargetObject;
            }
        }

        /// <summary>
        /// Pose the ratio is measured from: at ratio 0 the target sits at this state's pose, and as
        /// the ratio rises it moves toward the other pose.
        /// </summary>
        private CurrentStates CurrentState;
        /// <summary>
        /// Copied into CurrentState by Start, so the target snaps to this pose when the component
        /// starts.
        /// </summary>
        public CurrentStates onStartState;

        /// <summary>
        /// Sentinels marking a pose field as unset; Vector3Motion and QuaternionMotion return the
        /// current transform value unchanged when either end equals them. Unity's vector and
        /// quaternion equality is approximate, so a value very close to a sentinel also counts as
        /// unset.
        /// </summary>
        public static Vector3 InvalidVector3 = new Vector3(0.0f, 0.0f, 99999.0f);
        public static Vector4 InvalidVector4 = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
        public static Quaternion InvalidQuaternion = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// When set, position follows MotionCurvePosition instead of GeneralMotionCurve; the
        /// rotation and scale flags work the same way with their own curves.
        /// </summary>
        public bool CustomPositionTween;
        public Vector3 position_Start = InvalidVector3;
        public Vector3 position_End = InvalidVector3;

        public bool CustomRotationTween;
        public Quaternion rotation_Start = InvalidQuaternion;
        public Quaternion rotation_End = InvalidQuaternion;

        public bool CustomScaleTween;
        public Vector3 scale_Start = InvalidVector3;
        public Vector3 scale_End = InvalidVector3;

        public bool CustomChildTween;

        /// <summary>
        /// Offset in seconds into the parent's GeneralMotionTime at which this motion's window
        /// opens when it is driven as a sub motion (see ParentMotion).
        /// </summary>
        public float StartAtParentTime;

        /// <summary>
        /// Enables propagation in SetMotionState; the list of sub motions is rebuilt from the
        /// hierarchy on each call.
        /// </summary>
        public bool HasSubMotions;

        public RunMode _RunMode = RunMode.FixedUpdate;

        public int GeneralOrderIndex = -1;
        /// <summary>
        /// The sign sets direction: positive moves the ratio up toward the other pose, and negative
        /// moves it back toward 0. StartProgress and Motion flip the sign, so the value changes at
        /// runtime.
        /// </summary>
        public float GeneralMotionSpeed = 1.0f;
        /// <summary>
        /// Seconds for a full 0 to 1 run at speed 1; UpdateMotion divides by it.
        /// </summary>
        public float GeneralMotionTime = 1.0f;
        public AnimationCurve GeneralMotionCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        public AnimationCurve MotionCurvePosition = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
        public AnimationCurve MotionCurveRotation = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
        public AnimationCurve MotionCurveScale = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
        public AnimationCurve MotionCurveChild = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        /// <summary>
        /// Progress from CurrentState's pose toward the other pose. It may leave 0..1 for one step
        /// before Motion resets or clamps it, and the interpolators clamp it as well.
        /// </summary>
        private float mStateRatio;

        private bool mIsPlaying;

        /// <summary>
        /// Setting 0 or below snaps to the current state's own pose, and 1 or above jumps to the
        /// opposite pose with ratio 0. Values in between are stored and passed to Motion, which
        /// only writes the pose while playing; a stopped component keeps the value until the next
        /// SetMotionState.
        /// </summary>
        public float StateRatio
        {
            set
            {
                if (mStateRatio == value)
                {
                    return;
                }
                if (value <= 0.0f)
                {
                    if (CurrentState == CurrentStates.Start)
                    {
                        SetToStart();
                    }
                    else if (CurrentState == CurrentStates.End)
                    {
                        SetToEnd();
                    }
                }
                else if (value >= 1.0f)
                {
                    if (CurrentState == CurrentStates.Start)
                    {
                        SetToEnd();
                    }
                    else if (CurrentState == CurrentStates.End)
                    {
                        SetToStart();
                    }
                }
                else
                {
                    mStateRatio = value;
                    Motion();
                }
            }
            get
            {
                return mStateRatio;
            }
        }

        public bool IsAtStart
        {
            set
            {
                if (value)
                {
                    SetToStart();
                }
            }
            // True only when resting at the start pose; mid-run the ratio is nonzero, so this is
            // false.
            get
            {
                return (CurrentState == CurrentStates.Start) && (mStateRatio == 0.0f);
            }
        }

        public bool IsGoingToStart
        {
            set
            {
                if (value)
                {
                    StartProgress(States.Start);
                    return;
                }
                StopProgress();
            }
            // From the Start state a negative speed heads back to the start pose, while from the
            // End state a positive speed heads toward it.
            get
            {
                if (!IsPlaying)
                {
                    return false;
                }
                if (CurrentState == CurrentStates.Start)
                {
                    return GeneralMotionSpeed < 0.0f;
                }
                return GeneralMotionSpeed > 0.0f;
            }
        }

        public bool IsAtEnd
        {
            set
            {
                if (value)
                {
                    SetToEnd();
                }
            }
            get
            {
                return (CurrentState == CurrentStates.End) && (mStateRatio == 0.0f);
            }
        }

        public bool IsGoingToEnd
        {
            set
            {
                if (value)
                {
                    StartProgress(States.End);
                    return;
                }
                StopProgress();
            }
            // Mirror of IsGoingToStart: from End, a negative speed returns to the end pose, and
            // from Start, a positive speed heads toward it.
            get
            {
                if (!IsPlaying)
                {
                    return false;
                }
                if (CurrentState == CurrentStates.End)
                {
                    return GeneralMotionSpeed < 0.0f;
                }
                return GeneralMotionSpeed > 0.0f;
            }
        }

        public bool IsMotion
        {
            // True whenever the ratio has left the rest pose, whether or not playback is running.
            get
            {
                return mStateRatio > 0.0f;
            }
        }

        public bool IsPlaying
        {
            set
            {
                // Ignored when unchanged, so setting true while already playing does not re-run
                // StartProgress.
                if (mIsPlaying == value)
                {
                    return;
                }
                if (value)
                {
                    // No target state is given, so the current speed sign decides the direction.
                    StartProgress();
                    return;
                }
                StopProgress();
            }
            get
            {
                return mIsPlaying;
            }
        }

        /// <summary>
        /// Unity calls this once before the first frame update; it applies onStartState at ratio 0
        /// so the target begins at that pose.
        /// </summary>
        void Start()
        {
            CurrentState = onStartState;
            mStateRatio = 0.0f;
            SetMotionState();
        }

        /// <summary>
        /// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep, so UpdateMotion
        /// advances correctly in either mode.
        /// </summary>
        void FixedUpdate()
        {
            if (_RunMode == RunMode.FixedUpdate)
            {
                UpdateMotion();
            }
        }

        void Update()
        {
            if (_RunMode == RunMode.Update)
            {
                UpdateMotion();
            }
        }

        /// <summary>
        /// Jumps to the start pose without a tween; the playing flag is left as it is.
        /// </summary>
        public void SetToStart()
        {
            CurrentState = CurrentStates.Start;
            mStateRatio = 0.0f;
            SetMotionState();
        }

        public void SetToEnd()
        {
            CurrentState = CurrentStates.End;
            mStateRatio = 0.0f;
            SetMotionState();
        }

        /// <summary>
        /// Aims the speed sign at the requested pose. If the motion already rests at that pose, the
        /// speed is made negative so the ratio runs back toward 0; otherwise it is made positive to
        /// run toward 1. States.None keeps the current sign. The pose is reapplied at once so sub
        /// motions sync before the first update.
        /// </summary>
        public void StartProgress(States toState = States.None)
        {
            if (toState != States.None)
            {
                CurrentStates requestState = toState == States.Start ? CurrentStates.Start : CurrentStates.End;
                if (CurrentState == requestState)
                {
                    if (GeneralMotionSpeed > 0)
                    {
                        GeneralMotionSpeed = -GeneralMotionSpeed;
                    }
                }
                else
                {
                    if (GeneralMotionSpeed < 0)
                    {
                        GeneralMotionSpeed = -GeneralMotionSpeed;
                    }
                }
            }

            mIsPlaying = true;
            SetMotionState();
        }

        public void StopProgress()
        {
            mIsPlaying = false;
        }

        void UpdateMotion()
        {
            if (!mIsPlaying)
            {
                return;
            }
            if (GeneralMotionSpeed == 0)
            {
                return;
            }

            // Example: GeneralMotionTime 2 and speed 1 at a 0.02 s step add 0.01 per step,
            // reaching 1 after 100 steps; speed -1 subtracts instead.
            mStateRatio += Time.deltaTime / GeneralMotionTime * GeneralMotionSpeed;

            Motion();
        }

        /// <summary>
        /// Maps the parent's ratio into this motion's window, while a sub motion that is playing
        /// itself keeps its own progress. In the End state the same window is measured from the
        /// parent's other end. Example with parent time 2, child time 1, StartAtParentTime 0.2 and
        /// parent ratio 0.5: Start gives (0.5-0.1)/0.5 = 0.8, and End gives (0.5-0.4)/0.5 = 0.2.
        /// Results outside 0..1 are clamped by the interpolators, which hold the child at a pose.
        /// </summary>
        void ParentMotion(ObjectMotion parent)
        {
            if (mIsPlaying)
            {
                return;
            }

            // The child adopts the parent's state so its interpolators read start and end in the
            // same orientation as the parent.
            CurrentState = parent.CurrentState;

            if (CurrentState == CurrentStates.Start)
            {
                float time = StartAtParentTime / parent.GeneralMotionTime;
                float activeTime = GeneralMotionTime / parent.GeneralMotionTime;
                mStateRatio = (parent.mStateRatio - time) / activeTime;
            }
            else
            {
                float time = (parent.GeneralMotionTime - (StartAtParentTime + GeneralMotionTime)) / parent.GeneralMotionTime;
                float activeTime = GeneralMotionTime / parent.GeneralMotionTime;

                mStateRatio = (parent.mStateRatio - time) / activeTime;
            }
            SetMotionState();
        }

        /// <summary>
        /// Ends a run. Reaching 1 while moving forward swaps CurrentState to the pose just reached,
        /// negates the speed and resets the ratio to 0, so the same pose is now described from its
        /// new state. Running back to 0 or below clamps at 0 on the original pose. Either way
        /// playback stops, and the pose is then applied.
        /// </summary>
        void Motion()
        {
            if (!mIsPlaying)
            {
                return;
            }
            if (GeneralMotionSpeed == 0)
            {
                return;
            }

            if (GeneralMotionSpeed > 0)
            {
                if (mStateRatio >= 1.0f)
                {
                    CurrentState = CurrentState == CurrentStates.Start ? CurrentStates.End : CurrentStates.Start;
                    GeneralMotionSpeed = -GeneralMotionSpeed;
                    mStateRatio = 0.0f;

                    mIsPlaying = false;
                }
            }
            else if (GeneralMotionSpeed < 0)
            {
                if (mStateRatio <= 0.0f)
                {
                    mStateRatio = 0.0f;
                    mIsPlaying = false;
                }
            }

            SetMotionState();
        }

        /// <summary>
        /// Writes all three channels on every call; position gets its flag and curve through the
        /// short overload, rotation inside QuaternionMotion, and scale passes them directly.
        /// </summary>
        void SetMotionState()
        {
            Target.transform.localPosition = Vector3Motion(Target.transform.localPosition, this.position_Start, this.position_End, mStateRatio);
            Target.transform.localRotation = QuaternionMotion(Target.transform.localRotation, this.rotation_Start, this.rotation_End, mStateRatio);
            Target.transform.localScale = Vector3Motion(Target.transform.localScale, this.scale_Start, this.scale_End, mStateRatio, CustomScaleTween, MotionCurveScale);

            if (HasSubMotions)
            {
                foreach (ObjectMotion motion in SubMotions)
                {
                    motion.ParentMotion(this);
                }
            }
        }

        /// <summary>
        /// Collects the ObjectMotion returned by GetComponent on each direct child, then every
        /// other ObjectMotion on this same GameObject; a new array is built on each access.
        /// </summary>
        ObjectMotion[] SubMotions
        {
            get
            {
                if (!HasSubMotions)
                {
                    return new ObjectMotion[0];
                }

                List<ObjectMotion> motions = new List<ObjectMotion>();

                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Transform child = this.transform.GetChild(i);
                    ObjectMotion ccMotion = child.GetComponent<ObjectMotion>();
                    if (ccMotion != null)
                    {
                        motions.Add(ccMotion);
                    }
                }

                ObjectMotion[] gcMotions;
                gcMotions = gameObject.GetComponents<ObjectMotion>();
                foreach (ObjectMotion motion in gcMotions)
                {
                    if (motion == this)
                    {
                        continue;
                    }
                    motions.Add(motion);
                }

                return motions.ToArray();
            }
        }

        /// <summary>
        /// Position overload that supplies CustomPositionTween and MotionCurvePosition.
        /// </summary>
        Vector3 Vector3Motion(Vector3 current, Vector3 start, Vector3 end, float ratio)
        {
            return Vector3Motion(current, start, end, ratio, CustomPositionTween, MotionCurvePosition);
        }

        private Vector3 Vector3Motion(Vector3 current, Vector3 start, Vector3 end, float ratio, bool customTween, AnimationCurve customCurve)
        {
            if (start == InvalidVector3 || end == InvalidVector3)
            {
                return current;
            }

            if (ratio < 0.0f)
            {
                ratio = 0.0f;
            }
            else if (ratio > 1.0f)
            {
                ratio = 1.0f;
            }

            // In the Start state, ratio 0 maps to start and 1 maps to end; in the End state the
            // roles swap, so ratio 0 is always the pose named by CurrentState.
            if (CurrentState == CurrentStates.Start)
            {
                if (ratio <= 0.0f)
                {
                    return start;
                }
                else if (ratio >= 1.0f)
                {
                    return end;
                }

                if (customTween)
                {
                    // Unity's Lerp clamps its parameter to 0..1, so curve values outside that
                    // range hold at the end poses instead of overshooting.
                    return Vector3.Lerp(start, end, customCurve.Evaluate(ratio));
                }

                return Vector3.Lerp(start, end, GeneralMotionCurve.Evaluate(ratio));
            }

            if (ratio <= 0.0f)
            {
                return end;
            }
            else if (ratio >= 1.0f)
            {
                return start;
            }

            if (customTween)
            {
                return Vector3.Lerp(end, start, customCurve.Evaluate(ratio));
            }

            return Vector3.Lerp(end, start, GeneralMotionCurve.Evaluate(ratio));
        }

        Quaternion QuaternionMotion(Quaternion current, Quaternion start, Quaternion end, float ratio)
        {
            // Quaternion components are compared as a Vector4, so the sentinel check uses Vector4
            // equality.
            if (ToVector4(start) == InvalidVector4 || ToVector4(end) == InvalidVector4)
            {
                return current;
            }

            if (ratio < 0.0f)
            {
                ratio = 0.0f;
            }
            else if (ratio > 1.0f)
            {
                ratio = 1.0f;
            }

            if (CurrentState == CurrentStates.Start)
            {
                if (ratio <= 0.0f)
                {
                    return start;
                }
                else if (ratio >= 1.0f)
                {
                    return end;
                }

                if (CustomRotationTween)
                {
                    return Quaternion.Lerp(start, end, MotionCurveRotation.Evaluate(ratio));
                }

                return Quaternion.Lerp(start, end, GeneralMotionCurve.Evaluate(ratio));
            }

            // End state: the reverse of the block above, running from end to start.
            if (ratio <= 0.0f)
            {
                return end;
            }
            else if (ratio >= 1.0f)
            {
                return start;
            }

            if (CustomRotationTween)
            {
                return Quaternion.Lerp(end, start, MotionCurveRotation.Evaluate(ratio));
            }

            return Quaternion.Lerp(end, start, GeneralMotionCurve.Evaluate(ratio));
        }

        /// <summary>
        /// Copies x, y, z and w in order so the quaternion can be compared with InvalidVector4.
        /// </summary>
        Vector4 ToVector4(Quaternion _q)
        {
            return new Vector4(_q.x, _q.y, _q.z, _q.w);
        }
    }
}
