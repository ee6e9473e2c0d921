/*
 * Fades a sprite's LocalTransparency between 0 and 1 toward the direction set by IsFadeIn, taking
 * FadeInTime or FadeOutTime seconds. Update moves mFadeValue one step per frame and writes it to
 * LocalTransparency. LateUpdate then copies that value into mFadeValueUpdated, and the IsFadedIn,
 * IsFadedOut and IsFading queries read only this copy. Changing direction resets the copy to a
 * sentinel, so those queries report no finished fade until the next LateUpdate. A finished
 * fade-out deactivates the game object, and each direction change or SetFadeNow call reactivates
 * it so Update can run again.
 */
using UnityEngine;

namespace Union.Visuals
{
    [AddComponentMenu("Union/Sprites/Fader Sprite")]
    public class FaderSprite : AnySprite
    {
        #region Properties: IsFadeIn (converter), IsFading (common)

        private bool mIsFadeIn = false;

        public bool IsFadeIn {
            get {
                return mIsFadeIn;
            }
            set {
                if (mIsFadeIn == value) {
                    return;
                }
                mIsFadeIn = value;
                // The sentinel keeps IsFadedIn and IsFadedOut false until LateUpdate records a
                // fresh value for the new direction.
                mFadeValueUpdated = FadeValueUpdated_Invalid;
                // Reactivation is needed because LateUpdate switches the object off once it is
                // fully faded out, which would stop Update from ever moving the value back.
                gameObject.SetActive(true);
            }
        }

        public bool IsFadeOut {
            get {
                return !IsFadeIn;
            }
            set {
                IsFadeIn = !value;
            }
        }

        public bool IsFadedIn {
            get {
                return mFadeValueUpdated != FadeValueUpdated_Invalid && mFadeValueUpdated >= 1F;
            }
            set {
                SetFadeNow(value);
            }
        }

        public bool IsFadedOut {
            get {
                return mFadeValueUpdated != FadeValueUpdated_Invalid && mFadeValueUpdated <= 0F;
            }
            set {
                SetFadeNow(!value);
            }
        }

        /// <summary>
        /// True whenever the recorded value has not reached the current target, including the
        /// frames between a direction change and the next LateUpdate.
        /// </summary>
        public bool IsFading {
            get {
                if (mIsFadeIn) {
                    if (!IsFadedIn) {
                        return true;
                    }
                }
                else {
                    if (!IsFadedOut) {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region Initialization (Awake, Load)

        public bool IsFadeInDefault;
        public float FadeInTime = 1.0F;
        public float FadeOutTime = 1.0F;
        private float mFadeValue = -1F;
        /// <summary>
        /// Holds the sentinel until LateUpdate copies mFadeValue into it.
        /// </summary>
        private float mFadeValueUpdated = FadeValueUpdated_Invalid;

        private static float FadeValueUpdated_Invalid = -100F;

        private void AwakeFading()
        {
            gameObject.SetActive(true);

            mIsFadeIn = IsFadeInDefault;
            mFadeValue = mIsFadeIn ? 1F : 0F;
            mFadeValueUpdated = FadeValueUpdated_Invalid;
        }

        private void LoadFading()
        {

        }

        /// <summary>
        /// Jumps straight to the end of the fade and applies the transparency at once instead of
        /// waiting for Update; the recorded value still stays invalid until the next LateUpdate.
        /// </summary>
        public void SetFadeNow(bool isFadeIn)
        {
            gameObject.SetActive(true);

            mIsFadeIn = isFadeIn;
            mFadeValue = mIsFadeIn ? 1F : 0F;
            LocalTransparency = mFadeValue;
            mFadeValueUpdated = FadeValueUpdated_Invalid;
        }

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();

            AwakeFading();
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadFading();
        }

        protected virtual  void Update()
        {
            // The target is 1 when fading in and 0 when fading out.
            float r = mIsFadeIn ? 1F : 0F;

            if (mFadeValue != r) {
            
                float dt = Time.deltaTime;
                // слишком долгие тики пропускать не нужно
                if (dt >= 0.1F) {
                    // With FadeOutTime 1, a 0.5 s frame still moves the value by only 0.1.
                    dt = 0.1F;
                }

                if (mFadeValue < r) {
                    if (FadeInTime > 0F) {
                        // Example: FadeInTime 0.5 at 50 frames per second adds 0.02 / 0.5 = 0.04
                        // per frame, so a full fade takes 25 frames.
                        mFadeValue += dt / FadeInTime;
                    }
                    else {
                        // A zero or negative time snaps the value to the target in one frame.
                        mFadeValue = r;
                    }
                    // дрейф
                    if (mFadeValue > r) {
                        mFadeValue = r;
                    }
                }

                else {
                    if (FadeOutTime > 0F) {
                        mFadeValue -= dt / FadeOutTime;
                    }
                    else {
                        mFadeValue = r;
                    }
                    // дрейф
                    if (mFadeValue < r) {
                        mFadeValue = r;
                    }
                }
            
            }


            LocalTransparency = mFadeValue;
        }

        protected virtual void LateUpdate()
        {
            // The exact comparison with 0F holds because Update clamps the value to exactly 0 at
            // the end of a fade-out.
            mFadeValueUpdated = mFadeValue;
            if (mFadeValueUpdated == 0F && !mIsFadeIn) {
                gameObject.SetActive(false);
            }
        }
        #endregion
    }
}
