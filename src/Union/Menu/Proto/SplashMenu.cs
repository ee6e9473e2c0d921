/*
 * Shows a series of logos through a state machine advanced on each active update, optionally fades
 * a loading indicator, then transitions to a scene chosen from the user's continue place. Within
 * one frame the switch runs again each time the status changes, so instant states chain without
 * waiting, and every change resets menuStatusTimer. The loop stops on the first pass that leaves
 * the status unchanged. Null logo slots are skipped. The target transition falls back to the
 * Default place's entry, and on low-quality platforms a suffix is appended.
 */
using System;

using UnityEngine;

using Union.Common;
using Union.Services;
using Union.Visuals;

namespace Union.Menu.Proto
{
    /// <summary>
    /// Maps a continue place to a transition name; it is serializable so it can be edited as a list
    /// in the inspector.
    /// </summary>
    [Serializable]
    public class SplashContinueTransition
    {
        public PersistenceUserPrefs.ContinuePlaces Place;
        public string Transition;
    }

    public class SplashMenu : Menu
    {

        /// <summary>
        /// Seconds each logo stays fully shown.
        /// </summary>
        public float ShowTime = 1f;

        public GameObject[] Logos;

        public FaderSprite LogoFader;

        /// <summary>
        /// IsBeginingFadedIn shows the first logo without a fade-in; IsEndingFadedIn ends on the
        /// last logo without a fade-out.
        /// </summary>
        public bool IsBeginingFadedIn = false;
        public bool IsEndingFadedIn = false;

        public AnySprite LoadingProgressBar;

        /// <summary>
        /// Display time for the last logo when zero or more; a negative value uses ShowTime.
        /// </summary>
        public float ShowTimeForLast = -1f; //use ShowTime if <0

        /// <summary>
        /// Suffix appended to the target transition on low-quality platforms; empty disables it.
        /// </summary>
        public string LowPlatformTransitionExt = string.Empty;
        

        /// <summary>
        /// Later entries override earlier ones with the same place.
        /// </summary>
        public SplashContinueTransition[] ContinueTransitions;

        /// <summary>
        /// Defaults to SelectFirstLogo, the enum's zero value, so the sequence starts on the first
        /// active update.
        /// </summary>
        private MenuStatus menuStatus;

        /// <summary>
        /// Seconds since the current status was entered.
        /// </summary>
        private float menuStatusTimer;

        /// <summary>
        /// Show duration picked for the current logo.
        /// </summary>
        private float menuStatusTime;

        private int selectedLogoIndex;

        //
        // Methods
        //

        private bool SelectLogo()
        {
            // Activates only the logo at selectedLogoIndex and deactivates the other non-null
            // ones. It returns false if that slot is null or out of range. For Logos [A, null, B]
            // at index 0, A is active, B inactive, and the result is true.
            if (Logos == null)
            {
                return false;
            }

            bool isAnyLogoSelected = false;
            for (int idx = 0; idx < Logos.Length; ++idx)
            {
                GameObject go = Logos[idx];
                if (go == null)
                {
                    continue;
                }

                isAnyLogoSelected |= (idx == selectedLogoIndex);
                go.SetActive(idx == selectedLogoIndex);
            }

            return isAnyLogoSelected;
        }

        private bool IsNextLogo()
        {
            if (Logos == null)
            {
                return false;
            }

            // Looks ahead without moving selectedLogoIndex. For [A, null, B] at index 0 it skips
            // the null at 1 and finds B; at index 2 it returns false.
            for (int idx = selectedLogoIndex; ;)
            {
                if ((++idx) >= Logos.Length)
                {
                    return false;
                }

                GameObject go = Logos[idx];
                if (go == null)
                {
                    continue;
                }

                return true;
            }
        }

        private bool SelectNextLogo()
        {
            if (Logos == null)
            {
                return false;
            }
            for (; ; )
            {
                // Moves the field itself, skipping null slots. When it runs past the end, the
                // index stays at Logos.Length.
                if ((++selectedLogoIndex) >= Logos.Length)
                {
                    return false;
                }

                GameObject go = Logos[selectedLogoIndex];
                if (go == null)
                {
                    continue;
                }

                return SelectLogo();
            }
        }

        //
        // Events
        //

        //
        // Loading
        //

        protected override void OnControlIsStarting()
        {
            base.OnControlIsStarting();
        }

        //
        // Updating
        //

        protected override void OnControlIsActiveUpdating()
        {
            base.OnControlIsActiveUpdating();

            // Time is added before the loop, and any status change in the loop resets it to 0, so
            // a newly entered state starts counting from the next frame.
            menuStatusTimer += Time.deltaTime;

            for (MenuStatus backStatus = menuStatus; ; )
            {
                if (backStatus != menuStatus)
                {
                    backStatus = menuStatus;
                    menuStatusTimer = 0;
                }

                switch (menuStatus)
                {
                    case MenuStatus.SelectFirstLogo:
                        {
                            selectedLogoIndex = 0;
                            // If slot 0 is null, splashing ends immediately, even when later slots
                            // hold logos.
                            if (!SelectLogo())
                            {
                                menuStatus = MenuStatus.SplashingEnded;
                                break;
                            }

                            // Starting faded in jumps straight to showing; otherwise the fader is
                            // first set faded in before the fade-in sequence.
                            if (IsBeginingFadedIn)
                            {
                                if (LogoFader != null)
                                {
                                    LogoFader.IsFadedOut = true;
                                }

                                menuStatus = MenuStatus.LogoShowingBegin;
                            }
                            else
                            {
                                if (LogoFader != null)
                                {
                                    LogoFader.IsFadedIn = true;
                                }

                                menuStatus = MenuStatus.LogoFadingInBegin;
                            }
                            break;
                        }

                    case MenuStatus.SelectNextLogo:
                        {
                            if (!SelectNextLogo())
                            {
                                menuStatus = MenuStatus.SplashingEnded;
                                break;
                            }

                            menuStatus = MenuStatus.LogoFadingInBegin;
                            break;
                        }

                    case MenuStatus.LogoFadingInBegin:
                        {
                            if (LogoFader == null)
                            {
                                menuStatus = MenuStatus.LogoFadingInEnd;
                                break;
                            }

                            LogoFader.IsFadeOut = true;
                            menuStatus = MenuStatus.LogoFadingIn;
                            break;
                        }

                    case MenuStatus.LogoFadingIn:
                        {
                            // This state has no timeout; it waits as long as the fader takes.
                            if (LogoFader.IsFadedOut)
                            {
                                menuStatus = MenuStatus.LogoFadingInEnd;
                                break;
                            }
                            break;
                        }
                    case MenuStatus.LogoFadingInEnd:
                        {
                            menuStatus = MenuStatus.LogoShowingBegin;
                            break;
                        }

                    case MenuStatus.LogoShowingBegin:
                        {
                            // With ShowTime 1 and ShowTimeForLast 3 for two logos, the first shows
                            // for 1 s and the last for 3 s.
                            menuStatusTime = ShowTime;
                            if (ShowTimeForLast >= 0)
                            {
                                if (!IsNextLogo())
                                {
                                    menuStatusTime = ShowTimeForLast;
                                }
                            }

                            menuStatus = MenuStatus.LogoShowing;
                            break;
                        }

                    case MenuStatus.LogoShowing:
                        {
                            if (menuStatusTimer < menuStatusTime)
                            {
                                break;
                            }

                            // Ending faded in on the last logo skips the fade-out and goes
                            // straight to the end of splashing.
                            if (IsEndingFadedIn && !IsNextLogo())
                            {
                                menuStatus = MenuStatus.SplashingEnded;
                                break;
                            }

                            menuStatus = MenuStatus.LogoFadingOutBegin;
                            break;
                        }

                    case MenuStatus.LogoFadingOutBegin:
                        {
                            if (LogoFader == null)
                            {
                                menuStatus = MenuStatus.LogoFadingOutEnd;
                                break;
                            }

                            LogoFader.IsFadeIn = true;
                            menuStatus = MenuStatus.LogoFadingOut;
                            break;
                        }


                    case MenuStatus.LogoFadingOut:
                        {
                            if (LogoFader.IsFadedIn)
                            {
                                menuStatus = MenuStatus.LogoFadingOutEnd;
                                break;
                            }
                            break;
                        }

                    case MenuStatus.LogoFadingOutEnd:
                        {
                            menuStatus = MenuStatus.SelectNextLogo;
                            break;
                        }

                    case MenuStatus.SplashingEnded:
                        {
                            // The loading indicator fade runs only if one is assigned; otherwise
                            // control goes directly to the transition.
                            if (LoadingProgressBar != null)
                            {
                                menuStatus = MenuStatus.LoadingFadingOut;
                            }
                            else
                            {
                                menuStatus = MenuStatus.TransitionToTarget;
                            }
                            break;
                        }

                    case MenuStatus.LoadingFadingOut:
                        {
                            const float FadeOutTimeLoading = 1f;
                            // The indicator fades linearly over one second. At 0.25 s alpha is
                            // 0.75, and once alpha reaches 0 it is clamped and the transition
                            // follows.
                            float loadingAlpha = 1 - menuStatusTimer / FadeOutTimeLoading;
                            if (loadingAlpha <= 0)
                            {
                                loadingAlpha = 0;
                            }
                            LoadingProgressBar.LocalTransparency = loadingAlpha;

                            if (loadingAlpha <= 0)
                            {
                                menuStatus = MenuStatus.TransitionToTarget;
                            }
                            break;
                        }

                    case MenuStatus.TransitionToTarget:
                        {
                            // Status becomes Finished before transitioning, so later frames stay
                            // idle and the transition is requested once.
                            menuStatus = MenuStatus.Finished;

                            {
                                Scene.TransitionTo(GetTargetTransitionAfterSplashes());
                            }
                            break;
                        }

                    case MenuStatus.Finished:
                        {
                            break;
                        }
                }

                // An unchanged status means the state is waiting for time or a fader, so the
                // frame's loop ends.
                if (backStatus == menuStatus)
                {
                    break;
                }
            }
        }

        string GetTargetTransitionAfterSplashes()
        {
            string transition = OnGettingTargetTransitionAfterSplashes();

            // The suffix is added only when both the transition and the suffix are non-empty;
            // transition X with suffix S becomes XS.
            if (Union.Common.Globals.PlatformQuality.IsLow && !string.IsNullOrEmpty(transition)
                && !string.IsNullOrEmpty(LowPlatformTransitionExt))
            {
                transition += LowPlatformTransitionExt;
            }

            return transition;
        }

        protected virtual string OnGettingTargetTransitionAfterSplashes()
        {
            // Without stored prefs, the Default place is used.
            PersistenceUserPrefs.ContinuePlaces place = PersistenceUserPrefs.ContinuePlaces.Default;

            PersistenceUserPrefs prefs = PersistenceGlobals.CurrentUserPrefs;
            if (prefs != null)
            {
                place = prefs.ContinuePlace;
            }

            string strDefTrans = null;
            string strTrans = null;
            // The loop remembers both the Default entry and the entry for the current place, with
            // later duplicates winning.
            foreach (SplashContinueTransition trans in ContinueTransitions)
            {
                if (trans.Place == PersistenceUserPrefs.ContinuePlaces.Default) //default
                {
                    strDefTrans = trans.Transition;
                }
                if (trans.Place == place)
                {
                    strTrans = trans.Transition;
                }
            }

            // An empty match falls back to the Default entry, which may itself be null or empty.
            if (string.IsNullOrEmpty(strTrans))
            {
                strTrans = strDefTrans;
                if (string.IsNullOrEmpty(strTrans))
                {
                    new UnityException("There is no transition defined after splash!");
                }
            }

            return strTrans;
        }

        //
        // Classes
        //

        public enum MenuStatus
        {
            /// <summary>
            /// SelectFirstLogo is 0 so a freshly created menu begins here; the order matches the
            /// normal flow from logo selection to Finished.
            /// </summary>
            SelectFirstLogo = 0,
            SelectNextLogo,
            LogoFadingInBegin,
            LogoFadingIn,
            LogoFadingInEnd,
            LogoShowingBegin,
            LogoShowing,
            LogoFadingOutBegin,
            LogoFadingOut,
            LogoFadingOutEnd,
            SplashingEnded,
            LoadingFadingOut,
            TransitionToTarget,
            Finished,
        }

    }

}
