/*
 * Gates review prompts and passes their outcomes on. Each prompt entry point returns early until
 * the first Update marks the component loaded, and also when IsReviewing is off. The alert
 * callbacks skip that gate and send a Results value to Listener. ShowTimedRatingByIOSNativeRating
 * reads the stored first-run and last-review day values to decide whether a day threshold has been
 * crossed. If so, it saves the current day as the last review day and then requests the native
 * review.
 */
using UnityEngine;
using Union.Common;

namespace Union.Services
{
    using static Union.Common.Globals;
    public class ReviewManager : MonoBehaviour
    {
        /// <summary>
        /// The outcome passed to Listener.OnReviewIsClosed; Nothing is the default zero value, and
        /// none of the callbacks here sends it.
        /// </summary>
        public enum Results
        {
            Nothing,

            DeclineToRate,
            Rated,
            RemindLater
        }

        public ReviewListener Listener;

        [Header("Common settings")]
        public bool IsReviewing = true;

        [Tooltip("Turn on debug to report conditions check log.\nThis will help to understand why a dialog doesn't appear after calling Show method.")]
        public bool logDebugMessages = true;

        [Tooltip("Number of hours to wait before prompting a dialog after the former one was displayed.\n\nFor example, a value of 12.5 means that the user won't see a rate prompt at least first 12 and a half hours after dismissing the former one.")]
        public float postponeCooldownInHours = 22f;

        [Tooltip("Check internet connection before prompting a dialog. This makes sense because user won't be able to rate the app without an internet connection.")]
        public bool requireInternetConnection = true;

        public string TitleText;
        public string MessageText;

        public string RateButtonText;
        public string RateLaterButtonText;
        public string CancelButtonText;

        [Header("RateBox: DISPLAY CONDITIONS")]
        [Tooltip("Minimum number of sessions before prompting a dialog.\nThe counter increases every time the game starts.")]
        public int minSessionCount;

        [Tooltip("Minimum number of a custom events before prompting a dialog.\nThe custom counter increases every time RateBox.IncrementCustomCounter function is called.")]
        public int minCustomEventsCount;

        [Tooltip("Number of hours to wait before prompting a dialog after the application was first time started.\n\nFor example, a value of 2.5 means that the user won't see a rate prompt at least first 2 and a half hours after the installation.")]
        public float delayAfterInstallInHours;

        [Tooltip("Number of hours to wait before prompting a dialog after the application was started. \n\nFor example, a value of 0.2 means that the user won't see a rate prompt at least first 12 minutes (0.2 * 60) after the applications starts.")]
        public float delayAfterLaunchInHours;

        [Header("RateBox: RATE URLS")]
        [Tooltip("Apple AppStore app id.\nThe url will be https://itunes.apple.com/app/id{iTunesAppId}")]
        public string appStoreAppId = string.Empty;

        [Tooltip("Your app bundle id for Google Playe Market.\nThe url will be https://play.google.com/store/apps/details?id={playMarketAppBundleId}")]
        public string playMarketAppBundleId = string.Empty;

        [Header("RateBox: Settings")]
        [Tooltip("Use new iOS SKStoreReviewController if available")]
        public bool useIOSReview;

        [Header("RateBox: Custom window")]
        [Tooltip("Show custom UI window instead of native alerts")]
        public GameObject customUIWindow;

        [Header("RateBox: DEBUG (Unity Editor Only)")]
        [Tooltip("Clear statistics on start.\nSometimes you don't want RateBox to store statistics permanently, for instance, if you reject the prompt once, you will never see it again.\nThis behavior is not always desired when debugging, so by enabling 'Clear On Start' you can start from the blank state every time you launch the app in the Unity Editor." +
            "")]
        public bool clearOnStart;

        /// <summary>
        /// Day thresholds counted from the first run: a first prompt, a second prompt, and a repeat
        /// every RepeatAfterDays; a value of zero or below turns that rule off.
        /// </summary>
        [Header("IOS Native Reviewing")]
        public int IOSNative_FirstAfterDays;
        public int IOSNative_SecondAfterDays;
        public int IOSNative_RepeatAfterDays;

        /// <summary>
        /// When above zero, replaces the current day value with the first-run day plus this many
        /// days, and lets the timed check run even though native review is not reported as
        /// supported.
        /// </summary>
        public int xIOSNative_CurrentDays;

        /// <summary>
        /// Set on the first Update; the gated methods ignore calls made before then, including any
        /// made from Awake or Start.
        /// </summary>
        private bool isLoaded;

        public void Build()
        {
            RefreshTexts();
        }

        public void RefreshTexts()
        {
            if (!IsReviewing || !isLoaded) {
                return;
            }
        }

        public void UserDidSignificantEvent(bool canPromptForRating = false)
        {
            if (!IsReviewing || !isLoaded) {
                return;
            }

            // ShowRating and GoRating work the same way: once past the gate, each only logs its
            // call when PersistenceGlobals.xIsConsole is set.
            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: UserDidSignificantEvent:" + canPromptForRating);
            }
        }

        public void ShowRating(bool isForced = false)
        {
            if (!IsReviewing || !isLoaded) {
                return;
            }

            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: ShowRating:" + isForced);
            }
        }

        public void GoRating(bool isForced = false)
        {
            if (!IsReviewing || !isLoaded) {
                return;
            }

            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: GoRating:" + isForced);
            }
        }

        /// <summary>
        /// The alert callbacks run without the IsReviewing and loaded gate, and only log when
        /// Listener is null.
        /// </summary>
        public void OnDisplayAlert()
        {
            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: OnDisplayAlert");
            }

            if (Listener != null) {
                Listener.OnReviewIsDisplaying();
            }
        }

        public void OnDeclineToRate()
        {
            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: OnDeclineToRate");
            }

            if (Listener != null) {
                Listener.OnReviewIsClosed(Results.DeclineToRate);
            }
        }

        public void OnRate()
        {
            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: OnRate");
            }

            if (Listener != null) {
                Listener.OnReviewIsClosed(Results.Rated);
            }
        }

        public void OnRemindLater()
        {
            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: OnRemindLater");
            }

            if (Listener != null) {
                Listener.OnReviewIsClosed(Results.RemindLater);
            }
        }

        public void ShowTimedRatingByIOSNativeRating()
        {
            if (!IsReviewing || !isLoaded) {
                return;
            }

            // Continues only when native review is supported or the day override is set;
            // IsIOSNativeReviewSupported returns false here, so the override must be above zero.
            if (!IsIOSNativeReviewSupported() && xIOSNative_CurrentDays <= 0) {
                return;
            }

            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: ShowTimedRatingByIOSNativeRating: It is supported.");
            }

            int currentDays = Toolkit.CurrentDateYearsAndDays;

            int firstDays = Common.PersistenceGlobals.CurrentUserPrefs.FirstRunYearsAndDays;

            // A negative first-run value is read as no first run recorded, so the current day
            // counts as the first day.
            if (firstDays < 0) {
                firstDays = currentDays;
            }

            int lastDays = Common.PersistenceGlobals.CurrentUserPrefs.LastReviewingYearsAndDays;

            // Clamps the last review to no earlier than the day before the first run. With no
            // earlier review, the relative value last becomes -1, so any positive first and second
            // thresholds still count as not yet passed.
            if (lastDays <= firstDays - 1) {
                lastDays = firstDays - 1;
            }

            if (xIOSNative_CurrentDays > 0) {
                currentDays = firstDays + xIOSNative_CurrentDays;
            }

            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: ShowTimedRatingByIOSNativeRating: current days:" + currentDays + ", first:" + firstDays + ", last:" + lastDays);
            }

            // A review was already requested on this day value, so the check stops here.
            if (currentDays == lastDays) {
                return;
            }

            // Differences of day values are used as days since the first run. Example: first run
            // 100, no review yet and current day 103 give now 3 and last -1.
            int now = currentDays - firstDays;
            int last = lastDays - firstDays;
            bool isTime = false;

            // With IOSNative_FirstAfterDays set to 3, the example fires: last -1 is below 3 and
            // now 3 reaches it. After 103 is saved, a later call has last 3, so this rule does not
            // fire again.
            if (IOSNative_FirstAfterDays > 0 && last < IOSNative_FirstAfterDays && now >= IOSNative_FirstAfterDays) {
                isTime = true;
            }

            if (IOSNative_SecondAfterDays > 0 && last < IOSNative_SecondAfterDays && now >= IOSNative_SecondAfterDays) {
                isTime = true;
            }

            // Fires when now enters a later repeat period. With repeat 30 and last 10, now 65
            // gives 65/30 = 2, which is greater than 10/30 = 0. Division truncates toward zero, so
            // last -1 falls in period 0 and the first repeat comes at now 30.
            if (IOSNative_RepeatAfterDays > 0 && now / IOSNative_RepeatAfterDays > last / IOSNative_RepeatAfterDays) {
                isTime = true;
            }

            if (PersistenceGlobals.xIsConsole) {
                Debug.Log("ReviewManager: ShowTimedRatingByIOSNativeRating: Is rating now:" + isTime);
            }

            if (!isTime) {
                return;
            }

            // Set last using year first
            Common.PersistenceGlobals.CurrentUserPrefs.LastReviewingYearsAndDays = currentDays;
            // Saved before the request, so a second call with the same day value stops at the
            // equality check, even if the request shows nothing.
            Common.PersistenceGlobals.CurrentPrefs.SaveForced();

            // Go
            RequestRatingByIOSNativeReview();
        }

        protected bool IsIOSNativeReviewSupported()
        {
            return false;
        }

        protected void RequestRatingByIOSNativeReview(bool isForced = false)
        {
        }

        private void Start()
        {
        }

        /// <summary>
        /// The loaded flag is set once, on the first frame, and RefreshTexts runs after it is set,
        /// so its gate passes.
        /// </summary>
        private void Update()
        {
            if (!isLoaded) {
                isLoaded = true;
                RefreshTexts();
            }
        }
    }
}
