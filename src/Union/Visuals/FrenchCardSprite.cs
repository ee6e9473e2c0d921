/*
 * A card component that holds references to the child sprites assembled by
 * FrenchCardSource.CreateCard, together with Position, RotationAngle and RotationDirection, which
 * FrenchCardSource.RefreshCard turns into transforms. StartMotion sets up an eased move from one
 * pose to another. Each UpdateMotion call advances it by Time.deltaTime, and RefreshMotion
 * computes the pose and asks Source to relayout the card. Motion state is reset when the component
 * loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Union.Visuals
{
    [AddComponentMenu("Union/Visuals/French Card Sprite")]
    public class FrenchCardSprite : AnySprite
    {
        #region Fields

        [NonSerialized]
        [HideInInspector]
        public FrenchCardSource Source;

        /// <summary>
        /// Filled by CreateCard and not serialized, so it is empty on a freshly loaded template.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public List<TextMeshProSprite> Letters = new List<TextMeshProSprite>();
        public AnySprite AdditionalSignSprite;
        [NonSerialized]
        [HideInInspector]
        public List<AnySprite> SignSprites = new List<AnySprite>();

        public AnySprite BackSprite;
        public AnySprite BaseSprite;
        public AnySprite BaseShadowSprite;

        #endregion

        #region Parameters

        #region Rotate

        public enum RotationDirections
        {
            X,
            Y,
        }

        /// <summary>
        /// RotationAngle is in degrees; RefreshCard applies its cosine to the y scale for X and to
        /// the x scale for Y.
        /// </summary>
        public RotationDirections RotationDirection;
        public Single RotationAngle;

        #endregion

        #region Position

        /// <summary>
        /// This is the local position RefreshCard applies; negative z turns on the perspective
        /// enlargement and shadow shift there.
        /// </summary>
        public Vector3 Position = Vector3.zero;

        #endregion

        #region Back/forward Transparency

        public AnySprite ForwardContainer;
        public AnySprite BackwardContainer;

        #endregion

        #endregion

        #region Motion

        private Boolean mIsMotioning;

        private Vector3 motionPosStart = Vector3.zero;
        private Vector3 motionPosTarget = Vector3.zero;
        private Vector3 motionOffsetMiddle = Vector3.zero;
        private Single motionAngleStart;
        private Single motionAngleTarget;
        private Single motionSpeed;
        private Single motionRatio;

        private void LoadMotions()
        {
            mIsMotioning = false;
        }
        /// <summary>
        /// Example: a time of 2 and a timeOffset of 0.5 give a speed of 0.5 per second and a
        /// starting ratio of -0.25, so the card holds its start pose for 0.5 s and arrives 2.5 s
        /// after the call. A time of zero or less sets the ratio to 1, so the next refresh puts the
        /// card at its target and ends the motion.
        /// </summary>
        public void StartMotion(float time, float timeOffset, Vector3 posStart, Vector3 posTarget, Vector3 offsetMiddle, float angleStart, float angleTarget)
        {
            mIsMotioning = true;

            if (time > 0F) {
                motionSpeed = 1F / time;
                motionRatio = -timeOffset / time;
            } else {
                motionSpeed = 0F;
                motionRatio = 1F;
            }
            
            motionPosStart = posStart;
            motionPosTarget = posTarget;
            motionOffsetMiddle = offsetMiddle;
            motionAngleStart = angleStart;
            motionAngleTarget = angleTarget;
        }

        public Boolean IsMotioning()
        {
            return mIsMotioning;
        }

        /// <summary>
        /// Nothing in this class calls this; its owner must call it once per frame for the motion
        /// to advance.
        /// </summary>
        public void UpdateMotion()
        {
            if (!mIsMotioning) {
                return;
            }

            motionRatio += motionSpeed * Time.deltaTime;
            if (motionRatio >= 1F) {
                motionRatio = 1F;
            }

            RefreshMotion();
        }

        public void RefreshMotion()
        {
            if (!mIsMotioning) {
                return;
            }

            Single r = motionRatio;
            if (r < 0F) {
                r = 0F;
            }
            else if (r > 1) {
                r = 1F;
            }
            // posSinc eases from 0 to 1 with zero speed at both ends, while offsetSinc rises to 1
            // at the halfway point and falls back to 0, which bends the path into an arc by
            // offsetMiddle. At r = 0.5 the card sits midway between start and target plus the
            // whole offsetMiddle.
            Single offsetSinc = Mathf.Sin(r * Mathf.PI);
            Single posSinc = (1F - Mathf.Cos(r * Mathf.PI)) / 2F;

            Vector3 p = Vector3.Lerp(motionPosStart, motionPosTarget, posSinc);
            p += Vector3.Lerp(Vector3.zero, motionOffsetMiddle, offsetSinc);
            Single a = Mathf.Lerp(motionAngleStart, motionAngleTarget, posSinc);

            Position = p;
            RotationAngle = a;

            if (Source != null) {
                Source.RefreshCard(this);
            }

            // The flag is cleared only after the final pose is applied, so the target is always
            // reached exactly.
            if (motionRatio >= 1F) {
                mIsMotioning = false;
            }
        }

        #endregion

        #region Component

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();

        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadMotions();
        }

        #endregion
    }
}
