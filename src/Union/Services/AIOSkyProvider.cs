/*
 * Holds named sky presets and moves the active preset from one to another over time.
 * SetSkyTransition checks a name against Sets, activates the GameObject and records the target in
 * nextSet. Each Update then advances a timer until the target becomes currentSet and the
 * transition clears. A non-null nextSet refuses further requests, so only one transition runs at a
 * time. Loading starts an immediate transition to DefaultSet when one is named.
 */
using UnityEngine;

namespace Union.Services
{
    [System.Serializable]
    public class AIOSkySet
    {
        [Header("Common")]
        public string       Name;
        public Material     Material;

        /// <summary>
        /// The order values make the 10-pixel space draw above the header in the Inspector.
        /// </summary>
        [Space(10, order=1), Header("Camera", order=2)]
        public bool         cameraAdjust;
        public float        cameraFOV = 100.0f;

        [Space(10, order=1), Header("Sun/Moon", order=2)]
        public bool         sunMoonAdjust;
        /// <summary>
        /// Range only limits the Inspector slider; values assigned from code are not clamped.
        /// </summary>
        [Range(0.025f, 1.0f)]public float    moonScale = 0.1f;
        public float        sunIntensity; 
        [Range(-10.0f, 10)] public float    masterTimeScale = 1.0f;
        [Range(0, 24)]      public float    sunHour;

        [Space(10), Header("Ambient/Environment Lighting Overrider")]
        public bool         ambientOverrider;
        [Range(0.0f, 1.0f)] public float    ambientIntensity = 0.5f; 
        [Range(0.0f, 1.0f)] public float    ambientOffset = 0.2f;    

        [Space(10), Header("Sun Shafts")]
        public bool         sunShaftsEnable;
        [Range(0.10f, 1.0f)]    public float        ssDistanceFalloff = 0.75f;   
        [Range(1.0f, 10.0f)]    public float        ssBlurSize = 2.5f;		       
        [Range(0.0f, 10.0f)]    public float        ssIntensity = 1.15f;  

        [Space(10), Header("Lens Flare")]
        public bool         lensFlareEnable;
        [Range(0, 100)]     public float        lfBrightness = .5f;
        public Color        lfColor = Color.white;
    }

    public class AIOSkyProvider : Common.LoadableComponent
    {
        #region Configuration
        /// <summary>
        /// Prefers the component returned by Common.Toolkit.GetRootComponent and falls back to a
        /// scene-wide FindObjectOfType search, which returns null when no instance exists.
        /// </summary>
        public static AIOSkyProvider    Provider  
        { get
            {
                AIOSkyProvider skyProvider = Common.Toolkit.GetRootComponent<AIOSkyProvider>();
                if (skyProvider != null) {
                    return skyProvider;
                }

                return FindObjectOfType<AIOSkyProvider>();
            }
        }

        /// <summary>
        /// True from an accepted SetSkyTransition call until UpdateTransition commits the target
        /// and clears nextSet.
        /// </summary>
        public bool            IsTransition     { get { return nextSet != null; } }

        public Camera   SkyCamera {
            get {
                return null;
            }
        }

        public string   CurrentSetName {
            get {
                if (currentSet == null) {
                    return null;
                }

                return currentSet.Name;
            }
        }

        public string   NextSetName {
            get {
                if (nextSet == null) {
                    return null;
                }

                return nextSet.Name;
            }
        }
        #endregion

        #region Management
        /// <summary>
        /// GetSet searches these in order, so with duplicate names the earliest entry wins.
        /// </summary>
        public AIOSkySet[]  Sets = new AIOSkySet[] {};

        public string       DefaultSet;

        //--[ Controller Defines ]--

        private AIOSkySet   currentSet;
        /// <summary>
        /// The pending target, its duration and the time elapsed toward it; a non-null nextSet is
        /// what marks a transition as running.
        /// </summary>
        private AIOSkySet   nextSet;
        private float       nextTime;
        private float       nextTimer;

        private AnimationCurve  nextCurve;

        //--[ Controller Methods ]--

        private void LoadSky()
        {
            // Clearing both first keeps IsTransition false, so the request below cannot be
            // refused, and lets the default set become currentSet at once.
            currentSet = null;
            nextSet = null;

            if (!string.IsNullOrEmpty(DefaultSet)) {
                SetSkyTransition(DefaultSet);
            }
        }

        /// <summary>
        /// Returns null for a null or empty name and for a name that matches no set; the comparison
        /// is exact and case-sensitive.
        /// </summary>
        private AIOSkySet GetSet(string setName)
        {
            if (string.IsNullOrEmpty(setName)) {
                return null;
            }

            foreach (AIOSkySet set in Sets) {
                if (set.Name == setName) {
                    return set;
                }
            }

            return null;
        }

        public void ActivateSky(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public bool SetSkyTransition(string setName, float time = 0.0f, AnimationCurve curve = null)
        {
            // Check to see if we're currently processing a transition

            if (IsTransition) {
                // A request made during a transition is refused, not queued; the caller must retry
                // once IsTransition turns false.
                return false;
            }

            // Attempt to get the new set

            AIOSkySet set = GetSet(setName);

            if (set == null) {
                return false;
            }

            // Make sure the sky is active

            ActivateSky(true);

            // Set the transition state

            if (currentSet == null) {
                // With no current set, the target becomes current right away, so the first Update
                // clears the transition whatever the time.
                currentSet = set;
            }

            nextSet = set;
            nextTime = time;
            nextCurve = curve;
            nextTimer = 0.0f;

            return true;
        }

        private void UpdateTransition()
        {
            // If we're not processing then don't waste time!

            if (nextSet == null) {
                return;
            }

            // Update the timer and check to see if we reached the next set time

            nextTimer += Time.deltaTime;

            // Example: with time 2 at 60 frames per second, nextTimer passes 2 after about 120
            // frames and the target becomes current; a time of 0 commits on the first Update.
            if (nextTimer >= nextTime) {

                currentSet = nextSet;
                nextTimer = 0.0f;
            }

            // Finish the transition

            if (nextSet == currentSet) {
                // Also reached without waiting when the target already equals currentSet, as in a
                // transition to the set already shown.
                nextSet = null;
            }
        }

        /// <summary>
        /// Returns early when the name is unknown or the set has no material; this method changes
        /// none of the provider's state.
        /// </summary>
        public void ResetByMaterial(string setName)
        {
            AIOSkySet set = GetSet(setName);

            if (set == null) {
                return;
            }

            if (set.Material == null) {
                return;
            }
        }
        #endregion

        #region Implementation
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadSky();
        }

        /// <summary>
        /// Drives the transition timer once per frame; Unity skips Update while the GameObject is
        /// inactive, so a pending transition waits until it is active again.
        /// </summary>
        void Update()
        {
            UpdateTransition();
        }
        #endregion
    }
}
