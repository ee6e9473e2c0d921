/*
 * Runs two lobby overlays for a package, a completion panel and a rating panel, and gates the
 * settings screen's actions, all inside BsGame. Each overlay has four steps. Load registers its
 * elements hidden and resets its state. Setup binds a package and enters Selected. Update feeds
 * PerformanceTime into a Process loop each frame. Refresh maps the appearance value (0 to 1) onto
 * the background sprite and, for the completion panel, its particles. Each Process loop runs any
 * chain of state changes within one call, applying the frame time only to the first state.
 * SetSettings accepts a new settings action only from Standby, Off or Finished.
 */
using Union;
using Union.Common;
using Union.Visuals;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bs
{
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////
        #region Lobby

        ////////////////////////////////////////////////////////////////////////////////////////////////
        #region Package Complete

        private void LoadComplete()
        {
            // Logs only when logging is on and the Complete bit is set in the xLog mask; the other
            // logging blocks follow the same pattern with their own bit.
            if (xIsLog && (xLog & xLogs.Complete) != 0)
            {
                xPrintLog(xLogs.Complete, "LoadCompletes").xPrintLn();
            }

            // The panel root is switched on while its parts load and switched off again further
            // down, so the panel stays hidden until SetupCompleteOnPackage turns it on.
            if (Lobby.PackageComplete.Sprite != null)
            {
                Lobby.PackageComplete.Sprite.gameObject.SetActive(true);
                Lobby.PackageComplete.Sprite.LoadAllComponents();
            }

            // These elements are registered here once; the state machine later shows and hides
            // these same elements through ShowButton and HideButton.
            AddButtonToUI(Lobby.PackageComplete.Title, false);
            AddButtonToUI(Lobby.PackageComplete.Trophy, false);
            AddButtonToUI(Lobby.PackageComplete.Desc, false);
            AddButtonToUI(Lobby.PackageComplete.PlayButton, false);

            if (Lobby.PackageComplete.EffectPx != null)
            {
                Lobby.PackageComplete.EffectPx.LoadAllComponents();
                // The particle children are cached for later use. The list is only filled when
                // EffectPx exists, and both places that iterate it check EffectPx first.
                completeEffectPxs = Lobby.PackageComplete.EffectPx.LoadChildren<ParticleSprite>();
            }

            if (Lobby.PackageComplete.BGSprite != null)
            {
                Lobby.PackageComplete.BGSprite.LoadAllComponents();
            }

            if (Lobby.PackageComplete.Sprite != null)
            {
                Lobby.PackageComplete.Sprite.gameObject.SetActive(false);
            }

            // Starts with no bound package, so IsCompleteSelected reports false until a package is
            // set up.
            completePackage = null;
            completeAction = CompleteActions.NotSelected;
            completeActionTimer = 0;
            completeAppearance = 0;
        }

        private void UpdateComplete()
        {
            // Per-frame entry: re-runs the current action with this frame's elapsed time.
            ProcessComplete(PerformanceTime);
        }

        private void ProcessComplete(float time)
        {
            // Passing the current action means no transition on the first pass, so actionChanged
            // stays false and no entry work repeats.
            ProcessComplete(completeAction, time);
        }

        private void ProcessComplete(CompleteActions newAction, float time = 0)
        {
            // The previous action is kept so the loop can tell whether the requested action is
            // new, which triggers that state's one-time entry work.
            var last = completeAction;
            completeAction = newAction;

            // Each pass handles one state. The loop repeats only when a case moves completeAction,
            // and ends on the first pass that leaves it unchanged.
            for (; ; )
            {
                bool actionChanged = false;
                if (last != completeAction)
                {
                    if (xIsLog && (xLog & xLogs.Complete) != 0)
                    {
                        xPrintLog(xLogs.Complete, "ProcessComplete").xPrintLog("new action:").xPrintLog(completeAction).xPrintLog(", last:").xPrintLog(last).xPrintLog(", time:").xPrintLog(completeActionTimer).xPrintLn();
                    }
                    last = completeAction;
                    // Zeroing both the state timer and the pass time makes a newly entered state
                    // start at zero, so the frame time is not counted in two states.
                    completeActionTimer = 0;
                    time = 0;
                    actionChanged = true;
                }

                // completeActionTimer is the time spent in the current state; Disappearing uses it
                // as a minimum duration.
                completeActionTimer += time;
                switch (completeAction)
                {
                    case CompleteActions.NotSelected:
                        {
                            if (actionChanged)
                            {
                                // Entering NotSelected resets the panel. Here the action is
                                // already NotSelected, so ClearComplete does not call back into
                                // ProcessComplete and the recursion stops.
                                ClearComplete();
                            }
                        }
                        break;

                    // Selected does no work and changes no state; it only advances when
                    // ProcessComplete is called with another action.
                    case CompleteActions.Selected:
                        {
                        }
                        break;

                    case CompleteActions.Appearing:
                        {
                            // IsCompleteSelected is false once the package is null, and it also
                            // calls ClearShop when the action still says otherwise. Losing the
                            // package at any point therefore drops the panel back to NotSelected.
                            if (!IsCompleteSelected())
                            {
                                completeAction = CompleteActions.NotSelected;
                            }
                            else
                            {

                                // Entry work for Appearing, run once: show the four elements,
                                // lower the music for the configured time and volume, and play the
                                // completion sound.
                                if (actionChanged)
                                {
                                    ShowButton(Lobby.PackageComplete.Title);
                                    ShowButton(Lobby.PackageComplete.Trophy);
                                    ShowButton(Lobby.PackageComplete.Desc);
                                    ShowButton(Lobby.PackageComplete.PlayButton);

                                    SetMusicQuiet(GameInfo.SoundPackageCompleteMusicQuietTime, GameInfo.SoundPackageCompleteMusicQuietVolume);
                                    PlaySound(GameInfo.SoundPackageComplete);
                                }

                                // Play is issued on every pass through Appearing and StandBy, not
                                // only on entry.
                                if (Lobby.PackageComplete.EffectPx != null)
                                {
                                    Lobby.PackageComplete.EffectPx.Particle.Play();
                                }

                                if (completeAppearance < 1)
                                {
                                    StopIdle();

                                    // Linear fade-in. For example, with
                                    // LobbyUIZoomedAppearanceTime 1 and frames of 0.25, the value
                                    // goes 0.25, 0.5, 0.75, 1. The entry pass adds nothing because
                                    // its time was zeroed above.
                                    completeAppearance += time / GameInfo.LobbyUIZoomedAppearanceTime;
                                    if (completeAppearance >= 1)
                                    {
                                        completeAppearance = 1;
                                    }
                                    // RefreshShop runs after each step of the ramp, as well as in
                                    // Disappearing.
                                    RefreshShop();
                                }

                                // Once fully shown, the panel moves to StandBy in this same call;
                                // the loop's next pass handles StandBy with zero time.
                                if (completeAppearance >= 1)
                                {
                                    completeAction = CompleteActions.StandBy;
                                }
                                else
                                {
                                    // This break leaves only the switch. The action is unchanged,
                                    // so the check after the switch then ends the loop.
                                    break;
                                }
                            }
                        }
                        break;

                    case CompleteActions.StandBy:
                        {
                            // Idle is stopped on every pass while the panel waits for the play
                            // button.
                            StopIdle();

                            if (!IsCompleteSelected())
                            {
                                completeAction = CompleteActions.NotSelected;
                            }
                            else
                            {
                                if (Lobby.PackageComplete.EffectPx != null)
                                {
                                    Lobby.PackageComplete.EffectPx.Particle.Play();
                                }

                                // The press is cleared at once so the same press is not seen again
                                // on the next frame.
                                if (IsButtonPressedOnce(Lobby.PackageComplete.PlayButton))
                                {
                                    ClearButtonInteractedOnce(Lobby.PackageComplete.PlayButton);

                                    // completePackage is non-null here because IsCompleteSelected
                                    // passed. There are three routes: a tutorial package pages the
                                    // lobby to the next package, a package with trophy levels
                                    // pages to its first trophy-level package, and any other
                                    // package finishes the lobby into the trophies. These match
                                    // the three texts chosen in SetupCompleteOnPackage.
                                    if (completePackage.Type == BsPackageInfo.Types.TutorialFree)
                                    {
                                        // The lobby is only paged when the target package is found
                                        // in it; the zoom-out happens either way.
                                        var packageInLobby = GetPackageInLobby(LobbyInfo.NextPackage(completePackage.PackageID));
                                        if (packageInLobby != null)
                                        {
                                            SetLobbyPaging(packageInLobby.ScrollOffsetInLobby);
                                        }

                                        ProcessLobby(LobbyActions.ZoomingOut);
                                    }
                                    else if (completePackage.HasTrophyLevels && completePackage.TrophyLevelsFirstPackage != null)
                                    {
                                        var packageInLobby = GetPackageInLobby(completePackage.TrophyLevelsFirstPackage);
                                        if (packageInLobby != null)
                                        {
                                            SetLobbyPaging(packageInLobby.ScrollOffsetInLobby);
                                        }

                                        ProcessLobby(LobbyActions.ZoomingOut);
                                    }
                                    else
                                    {
                                        SetLobbyFinishing(LobbyFinishings.Trophies);
                                    }

                                    // Every route then starts hiding the panel.
                                    completeAction = CompleteActions.Disappearing;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        break;

                    case CompleteActions.Disappearing:
                        {
                            // Entry work: hide the elements and stop the particles, once.
                            if (actionChanged)
                            {
                                HideButton(Lobby.PackageComplete.Title);
                                HideButton(Lobby.PackageComplete.Trophy);
                                HideButton(Lobby.PackageComplete.Desc);
                                HideButton(Lobby.PackageComplete.PlayButton);
                                if (Lobby.PackageComplete.EffectPx != null)
                                {
                                    Lobby.PackageComplete.EffectPx.Particle.Stop();
                                }
                            }

                            if (completeAppearance > 0)
                            {
                                StopIdle();

                                // Linear fade-out over UIButtonDisappearingTime, clamped at 0.
                                completeAppearance -= time / GameInfo.UIButtonDisappearingTime;
                                if (completeAppearance <= 0)
                                {
                                    completeAppearance = 0;
                                }
                                RefreshShop();
                            }

                            // Both conditions are needed. For example, with a time of 0.5 and
                            // frames of 0.25, the entry pass sets the timer to 0. The next frames
                            // give appearance 0.5 then 0 and timer 0.25 then 0.5, so Disappeared
                            // is reached on the second frame.
                            if (completeAppearance <= 0 && completeActionTimer >= GameInfo.UIButtonDisappearingTime)
                            {
                                completeAction = CompleteActions.Disappeared;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;

                    case CompleteActions.Disappeared:
                        {
                            // Disappeared holds until the package is cleared;
                            // IsCompleteDisappeared reports this state to other callers.
                            if (!IsCompleteSelected())
                            {
                                completeAction = CompleteActions.NotSelected;
                            }
                            else
                            {
                            }
                        }
                        break;
                }

                if (last == completeAction)
                {
                    break;
                }

                // Later passes in the same call are state changes only and must not apply the
                // frame time again.
                time = 0;
            }

            // Refreshing once after the loop settles shows only the final state's appearance.
            RefreshComplete();
        }

        /// <summary>
        /// Treats a null package as not selected whatever the action says. In that case it calls
        /// ClearShop, so this query can change state.
        /// </summary>
        public bool IsCompleteSelected()
        {
            if (completePackage == null)
            {
                if (completeAction != CompleteActions.NotSelected)
                {
                    ClearShop();
                }
                return false;
            }
            return completeAction != CompleteActions.NotSelected;
        }

        /// <summary>
        /// True only when a package is bound and the panel has finished hiding.
        /// </summary>
        public bool IsCompleteDisappeared()
        {
            if (!IsCompleteSelected())
            {
                return false;
            }

            return completeAction == CompleteActions.Disappeared;
        }        

        /// <summary>
        /// Returns 0 when no panel is bound; otherwise returns the ratio that
        /// SetupCompleteOnPackage sets to 1.
        /// </summary>
        public float GetCompleteOffsetRatio()
        {
            if (!IsCompleteSelected())
            {
                return 0;
            }

            return completeOffsetRatio;
        }

        /// <summary>
        /// The order matters. The refresh runs while the package is still bound, so the background
        /// is switched off and the particle alpha is set to 0 before IsCompleteSelected starts
        /// returning false.
        /// </summary>
        private void ClearComplete()
        {
            HideButton(Lobby.PackageComplete.Title);
            HideButton(Lobby.PackageComplete.Trophy);
            HideButton(Lobby.PackageComplete.Desc);
            HideButton(Lobby.PackageComplete.PlayButton);

            completeAppearance = 0;

            RefreshComplete();

            // Because of the IsCompleteSelected check, this logs only when a panel was actually
            // up.
            if (xIsLog && (xLog & xLogs.Complete) != 0 && IsCompleteSelected())
            {
                xPrintLog(xLogs.Complete, "ClearComplete").xPrintLn();
            }
            completePackage = null;

            // Forces the state machine to NotSelected. That re-enters this method once, through
            // the NotSelected entry, and stops there because the action is then NotSelected.
            if (completeAction != CompleteActions.NotSelected)
            {
                ProcessComplete(CompleteActions.NotSelected, 0);
            }
        }

        /// <summary>
        /// Applies the same package checks as SetupCompleteOnPackage but binds nothing and changes
        /// no state. Unlike Setup, it does not reject MyPhotos packages.
        /// </summary>
        private bool IsCompleteOnPackage(BsPackageInfo packageInfo)
        {
            if (packageInfo == null)
            {
                return false;
            }

            if (xIsLog && (xLog & xLogs.Complete) != 0)
            {
                xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("package:").xPrintLog(packageInfo, true).xPrintLn();
            }

            // All levels must be completed before the panel qualifies.
            bool areAllCompleted = packageInfo.AreAllLevelsCompleted();
            if (!areAllCompleted)
            {
                if (xIsLog && (xLog & xLogs.Complete) != 0)
                {
                    xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("not completed yet").xPrintLn();
                }
                return false;
            }

            // A package already stored as Completed does not qualify again.
            if (packageInfo.State == BsPackageInfo.States.Completed)
            {
                if (xIsLog && (xLog & xLogs.Complete) != 0)
                {
                    xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("it's completed but presented").xPrintLn();
                }
                return false;
            }

            return true;
        }

        private bool SetupCompleteOnPackage(BsPackageInfo packageInfo)
        {
            // Clears first, so any previous panel is reset even when this call then returns false.
            ClearComplete();

            if (packageInfo == null)
            {
                return false;
            }

            if (xIsLog && (xLog & xLogs.Complete) != 0)
            {
                xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("package:").xPrintLog(packageInfo, true).xPrintLn();
            }

            bool areAllCompleted = packageInfo.AreAllLevelsCompleted();
            if (!areAllCompleted)
            {
                if (xIsLog && (xLog & xLogs.Complete) != 0)
                {
                    xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("not completed yet").xPrintLn();
                }
                return false;
            }

            if (packageInfo.State == BsPackageInfo.States.Completed)
            {
                if (xIsLog && (xLog & xLogs.Complete) != 0)
                {
                    xPrintLog(xLogs.Complete, "SetupCompleteOnPackage").xPrintLog("it's completed but presented").xPrintLn();
                }
                return false;
            }

            // MyPhotos packages never get a completion panel.
            if (packageInfo.Type == BsPackageInfo.Types.MyPhotos)
            {
                return false;
            }

            // Marks the package Completed through LobbyInfo, which is the state the check above
            // rejects on later calls.
            LobbyInfo.StorePackage(packageInfo, BsPackageInfo.States.Completed);
            
            completePackage = packageInfo;
            // GetCompleteOffsetRatio returns this value while the package is bound.
            completeOffsetRatio = 1;

            if (Lobby.PackageComplete.Sprite != null)
            {
                Lobby.PackageComplete.Sprite.gameObject.SetActive(true);
            }

            // Picks one of the configured titles at random. When the list is empty the title text
            // is left as it was.
            if (GameInfo.TextPackageCompleted.Length > 0)
            {
                SetButtonText(Lobby.PackageComplete.Title, Random.Range(GameInfo.TextPackageCompleted));
            }

            // These branches use the same conditions as the play-button routes in StandBy, so the
            // texts describe what pressing the button will do.
            if (completePackage.Type == BsPackageInfo.Types.TutorialFree)
            {
                if (Lobby.PackageComplete.Desc != null)
                {
                    Lobby.PackageComplete.Desc.Text = GameInfo.TextPackageCompletedByTutorialText;
                }

                if (Lobby.PackageComplete.PlayButton != null)
                {
                    Lobby.PackageComplete.PlayButton.Text = GameInfo.TextPackageCompletedByTutorialButton;
                }
            }
            else if (completePackage.HasTrophyLevels && completePackage.TrophyLevelsFirstPackage != null)
            {
                if (Lobby.PackageComplete.Desc != null)
                {
                    Lobby.PackageComplete.Desc.Text = GameInfo.TextPackageCompletedByGiftLevelsText;
                }

                if (Lobby.PackageComplete.PlayButton != null)
                {
                    Lobby.PackageComplete.PlayButton.Text = GameInfo.TextPackageCompletedByGiftLevelsButton;
                }
            }
            else
            {
                if (Lobby.PackageComplete.Desc != null)
                {
                    Lobby.PackageComplete.Desc.Text = GameInfo.TextPackageCompletedByTrophyRoomText;
                }

                if (Lobby.PackageComplete.PlayButton != null)
                {
                    Lobby.PackageComplete.PlayButton.Text = GameInfo.TextPackageCompletedByTrophyRoomButton;
                }
            }

            // The trophy display is rebuilt: old children are destroyed first. The package's
            // Complete object is preferred, and its ContainerSprite is the fallback.
            if (Lobby.PackageComplete.TrophyContainer != null)
            {
                Toolkit.DestroyChildren(Lobby.PackageComplete.TrophyContainer.gameObject);
                if (completePackage.Trophy != null)
                {
                    if (completePackage.Trophy.Complete != null)
                    {
                        Toolkit.InstantiateAndLoad(completePackage.Trophy.Complete, Lobby.PackageComplete.TrophyContainer.transform);
                    }
                    else if (completePackage.Trophy.ContainerSprite != null)
                    {
                        Toolkit.InstantiateAndLoad(completePackage.Trophy.ContainerSprite, Lobby.PackageComplete.TrophyContainer.transform);
                    }
                }
                if (Lobby.PackageComplete.Trophy != null)
                {
                    Lobby.PackageComplete.Trophy.RefreshButton();
                }
            }

            if (completePackage.Trophy != null)
            {
                // Only packages with a trophy report a new trophy.
                SetNewTrophyAdded();
            }

            if (Lobby.PackageComplete.EffectPx != null)
            {
                // The particle emission area is fitted to the visible screen, which is read from
                // the main camera as an OrthoCamera.
                var orthoCamera = (OrthoCamera)BsGlobals.Current.MainCamera;
                if (orthoCamera != null)
                {
                    var rect = orthoCamera.GetViewRectOfFullScreen();

                    foreach (var particleSprite in completeEffectPxs)
                    {
                        // Unity's particle module structs write through to their system, so
                        // changing the local copy is enough.
                        var particleShape = particleSprite.Particle.shape;
                        if (particleShape.shapeType == ParticleSystemShapeType.Rectangle
                            || particleShape.shapeType == ParticleSystemShapeType.Box
                            || particleShape.shapeType == ParticleSystemShapeType.BoxEdge
                            || particleShape.shapeType == ParticleSystemShapeType.BoxShell
                            )
                        {
                            // Width and height are shrunk by the border and z is kept. For
                            // example, a 10×6 view with a border of 1 gives a 9×5 emitter. Other
                            // shape types are left as they are.
                            particleShape.scale = new Vector3(rect.width - Lobby.PackageComplete.EffectBorderToScreen, rect.height - Lobby.PackageComplete.EffectBorderToScreen, particleShape.scale.z);
                        }
                    }
                }
            }

            // ClearComplete above has already driven the action to NotSelected, so this enters
            // Selected without running any Appearing work.
            if (completeAction == CompleteActions.NotSelected)
            {
                ProcessComplete(CompleteActions.Selected, 0);
            }
            else
            {
            }

            RefreshComplete();

            return true;
        }

        /// <summary>
        /// Maps completeAppearance onto the visuals. The background is off at 0; otherwise it is on
        /// with transparency equal to the appearance, so 0.5 means half transparent.
        /// </summary>
        private void RefreshComplete()
        {
            if (!IsCompleteSelected())
            {
                return;
            }

            if (Lobby.PackageComplete.BGSprite!= null)
            {
                if (completeAppearance <= 0)
                {
                    Lobby.PackageComplete.BGSprite.gameObject.SetActive(false);
                }
                else
                {
                    Lobby.PackageComplete.BGSprite.gameObject.SetActive(true);
                    Lobby.PackageComplete.BGSprite.LocalTransparency = completeAppearance;
                }
            }

            if (Lobby.PackageComplete.EffectPx != null)
            {
                foreach (var particleSprite in completeEffectPxs)
                {
                    var colorBySpeed = particleSprite.Particle.colorBySpeed;
                    // The particles fade together with the panel: colour by speed becomes a single
                    // white with alpha equal to the appearance.
                    var particleColor = new Color(1, 1, 1, completeAppearance);
                    colorBySpeed.color = new ParticleSystem.MinMaxGradient(particleColor);
                }
            }
        }

        #endregion Package Complete

        ////////////////////////////////////////////////////////////////////////////////////////////////
        #region Package Rate

        private void LoadRate()
        {
            // The rate panel logs under the Shop bit, not under its own.
            if (xIsLog && (xLog & xLogs.Shop) != 0)
            {
                xPrintLog(xLogs.Shop, "LoadRates").xPrintLn();
            }

            // As with the completion panel, the root is on only while its parts load.
            if (Lobby.PackageRate.Sprite != null)
            {
                Lobby.PackageRate.Sprite.gameObject.SetActive(true);
                Lobby.PackageRate.Sprite.LoadAllComponents();
            }

            AddButtonToUI(Lobby.PackageRate.Title, false);
            AddButtonToUI(Lobby.PackageRate.Desc, false);
            AddButtonToUI(Lobby.PackageRate.Button, false);

            if (Lobby.PackageRate.Sprite != null)
            {
                Lobby.PackageRate.Sprite.gameObject.SetActive(false);
            }

            // Starts unbound, so IsRateSelected reports false until a package is bound.
            ratePackage = null;
            rateAction = RateActions.NotSelected;
            rateActionTimer = 0;
            rateAppearance = 0;
        }

        private void UpdateRate()
        {
            ProcessRate(PerformanceTime);
        }

        private void ProcessRate(float time)
        {
            ProcessRate(rateAction, time);
        }

        /// <summary>
        /// Runs the same settle-in-one-call loop as ProcessComplete: on a state change the timer
        /// and pass time are zeroed and the entry work runs once, and the loop exits when a pass
        /// changes nothing.
        /// </summary>
        private void ProcessRate(RateActions newAction, float time = 0)
        {
            var last = rateAction;
            rateAction = newAction;

            for (; ; )
            {
                bool actionChanged = false;
                if (last != rateAction)
                {
                    if (xIsLog && (xLog & xLogs.Shop) != 0)
                    {
                        xPrintLog(xLogs.Shop, "ProcessRate").xPrintLog("new action:").xPrintLog(rateAction).xPrintLog(", last:").xPrintLog(last).xPrintLog(", time:").xPrintLog(rateActionTimer).xPrintLn();
                    }
                    last = rateAction;
                    rateActionTimer = 0;
                    time = 0;
                    actionChanged = true;
                }

                rateActionTimer += time;
                switch (rateAction)
                {
                    case RateActions.NotSelected:
                        {
                            if (actionChanged)
                            {
                                ClearRate();
                            }
                        }
                        break;

                    case RateActions.Selected:
                        {
                        }
                        break;

                    case RateActions.Appearing:
                        {
                            // Losing the package, or a ClearShop triggered by the check, sends the
                            // panel back to NotSelected.
                            if (!IsRateSelected())
                            {
                                rateAction = RateActions.NotSelected;
                            }
                            else
                            {
                                if (actionChanged)
                                {
                                    // The rate panel shows its three elements on entry but plays
                                    // no sound and changes no music.
                                    ShowButton(Lobby.PackageRate.Title);
                                    ShowButton(Lobby.PackageRate.Desc);
                                    ShowButton(Lobby.PackageRate.Button);
                                }

                                if (rateAppearance < 1)
                                {
                                    StopIdle();

                                    // Same linear fade-in as the completion panel, using
                                    // LobbyUIZoomedAppearanceTime and clamped at 1.
                                    rateAppearance += time / GameInfo.LobbyUIZoomedAppearanceTime;
                                    if (rateAppearance >= 1)
                                    {
                                        rateAppearance = 1;
                                    }
                                    RefreshShop();
                                }

                                if (rateAppearance >= 1)
                                {
                                    rateAction = RateActions.StandBy;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        break;

                    case RateActions.StandBy:
                        {
                            StopIdle();

                            if (!IsRateSelected())
                            {
                                rateAction = RateActions.NotSelected;
                            }
                            else
                            {
                                // The press is consumed at once. A pre-question rate event is
                                // recorded, and the panel goes to TextsFadingOut rather than
                                // Disappearing.
                                if (IsButtonPressedOnce(Lobby.PackageRate.Button))
                                {
                                    ClearButtonInteractedOnce(Lobby.PackageRate.Button);

                                    BsGlobals.PersistenceGlobals.TrackRateEventPreQuestion();
                                    rateAction = RateActions.TextsFadingOut;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        break;

                    case RateActions.Disappearing:
                        {
                            if (actionChanged)
                            {
                                HideButton(Lobby.PackageRate.Title);
                                HideButton(Lobby.PackageRate.Desc);
                                HideButton(Lobby.PackageRate.Button);
                            }

                            if (rateAppearance > 0)
                            {
                                StopIdle();

                                // Fade-out is clamped at 0. Unlike the completion panel, this
                                // branch does not call RefreshShop.
                                rateAppearance -= time / GameInfo.UIButtonDisappearingTime;
                                if (rateAppearance <= 0)
                                {
                                    rateAppearance = 0;
                                }
                            }

                            // Disappeared needs both zero appearance and at least
                            // UIButtonDisappearingTime in this state.
                            if (rateAppearance <= 0 && rateActionTimer >= GameInfo.UIButtonDisappearingTime)
                            {
                                rateAction = RateActions.Disappeared;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;

                    case RateActions.Disappeared:
                        {
                            // Disappeared holds until the package is cleared.
                            if (!IsRateSelected())
                            {
                                rateAction = RateActions.NotSelected;
                            }
                            else
                            {
                            }
                        }
                        break;

                    case RateActions.TextsFadingOut:
                        {
                            if (actionChanged)
                            {
                                HideButton(Lobby.PackageRate.Title);
                                HideButton(Lobby.PackageRate.Desc);
                                HideButton(Lobby.PackageRate.Button);
                            }

                            // If the zoomed lobby package is a MyPhotos package, the offset
                            // animation is skipped and the panel goes straight to Disappeared.
                            if (lobbyZoomedPackage != null && lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.MyPhotos)
                            {
                                rateAction = RateActions.Disappeared;
                            }
                            else
                            {
                                // The offset falls as the state timer grows against
                                // ShopScrollOffsetChangeTime, shaped by GetSmoothRatio. When it
                                // reaches 0 or below it is clamped to 0 and the panel is done.
                                rateOffsetRatio = 1.0f - Toolkit.GetSmoothRatio(rateActionTimer / GameInfo.ShopScrollOffsetChangeTime);
                                if (rateOffsetRatio <= 0)
                                {
                                    rateAction = RateActions.Disappeared;
                                    rateOffsetRatio = 0;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        break;
                }

                if (last == rateAction)
                {
                    break;
                }

                // Later passes in the same call apply no time, so each frame's time is counted
                // once.
                time = 0;
            }

            RefreshRate();
        }

        /// <summary>
        /// Like IsCompleteSelected: a null package counts as not selected and triggers ClearShop
        /// when the action still says otherwise.
        /// </summary>
        public bool IsRateSelected()
        {
            if (ratePackage == null)
            {
                if (rateAction != RateActions.NotSelected)
                {
                    ClearShop();
                }
                return false;
            }
            return rateAction != RateActions.NotSelected;
        }        

        public bool IsRateDisappeared()
        {
            if (!IsRateSelected())
            {
                return false;
            }

            return rateAction == RateActions.Disappeared;
        }

        /// <summary>
        /// Returns 0 when no rate package is bound; otherwise returns the offset driven by
        /// TextsFadingOut.
        /// </summary>
        public float GetRateOffsetRatio()
        {
            if (!IsRateSelected())
            {
                return 0;
            }

            return rateOffsetRatio;
        }

        /// <summary>
        /// The refresh runs while the package is still bound, so the background is switched off
        /// before the package is dropped.
        /// </summary>
        private void ClearRate()
        {
            HideButton(Lobby.PackageRate.Title);
            HideButton(Lobby.PackageRate.Desc);
            HideButton(Lobby.PackageRate.Button);

            rateAppearance = 0;

            RefreshRate();

            if (xIsLog && (xLog & xLogs.Shop) != 0 && IsRateSelected())
            {
                xPrintLog(xLogs.Shop, "ClearRate").xPrintLn();
            }
            ratePackage = null;

            // Forces NotSelected. The NotSelected entry calls back into this method once, and the
            // recursion stops because the action is then NotSelected.
            if (rateAction != RateActions.NotSelected)
            {
                ProcessRate(RateActions.NotSelected, 0);
            }
        }

        private void SetRateDialogContent()
        {
        }

        private bool SetupRateOnPackage(BsPackageInfo packageInfo)
        {
            // Any previous rate panel is cleared before the new package is checked.
            ClearRate();

            if (packageInfo == null)
            {
                return false;
            }

            if (xIsLog && (xLog & xLogs.Shop) != 0)
            {
                xPrintLog(xLogs.Shop, "SetupRateOnPackage").xPrintLog("package:").xPrintLog(packageInfo, true).xPrintLn();
            }

            // A package qualifies for rating only once at least one of its levels is completed.
            if (!packageInfo.IsAnyLevelCompleted())
            {
                if (xIsLog && (xLog & xLogs.Shop) != 0)
                {
                    xPrintLog(xLogs.Shop, "SetupRateOnPackage").xPrintLog("rating only if any level is completed").xPrintLn();
                }
                return false;
            }

            if (packageInfo.Type == BsPackageInfo.Types.MyPhotos)
            {
                return false;
            }

            return false;
        }

        private void RefreshRate()
        {
            if (!IsRateSelected())
            {
                return;
            }

            if (Lobby.PackageRate.BGSprite!= null)
            {
                if (rateAppearance <= 0)
                {
                    Lobby.PackageRate.BGSprite.gameObject.SetActive(false);
                }
                else
                {
                    Lobby.PackageRate.BGSprite.gameObject.SetActive(true);
                    Lobby.PackageRate.BGSprite.LocalTransparency = rateAppearance;
                }
            }
        }

        #endregion Package Rate

        #endregion Lobby

        ////////////////////////////////////////////////////////////////////////////////////////////////
        #region Settings

        private SettingsActions settingsAction { get; set; }

        /// <summary>
        /// Prepares the settings screen: loads the canvas and refreshes its transforms, loads the
        /// background and container, and registers every mobile and desktop control.
        /// </summary>
        private void LoadSettings()
        {
            if (xIsLog && (xLog & xLogs.Lobby) != 0)
            {
                xPrintLog(xLogs.Lobby, "LoadSettings").xPrintLn();
            }

            if (Settings.Canvas != null)
            {
                Settings.Canvas.LoadComponent();
                Settings.Canvas.Transform.LoadHy();
                Settings.Canvas.Transform.RefreshAllTransform();
            }

            if (Settings.BGSprite != null)
            {
                Settings.BGSprite.LoadComponent();
            }

            if (Settings.ContainerSprite != null)
            {
                Settings.ContainerSprite.LoadAllComponents();
            }

            AddButtonToUI(Settings.TopText, false);
            AddButtonToUI(Settings.BackButton, false);
            AddButtonToUI(Settings.MessageTitle, false);
            AddButtonToUI(Settings.MessageDesc, false);
            AddButtonToUI(Settings.Mobile_SoundButton, false);
            AddButtonToUI(Settings.Mobile_MusicButton, false);
            AddButtonToUI(Settings.Mobile_EcoButton, false);
            AddButtonToUI(Settings.Mobile_TapFreeButton, false);
            AddButtonToUI(Settings.Mobile_PrivacyButton, false);
            AddButtonToUI(Settings.Mobile_RateUsButton, false);
            AddButtonToUI(Settings.Mobile_LanguageButton, false);
            AddButtonToUI(Settings.Mobile_RestorePurchasesButton, false);
            AddButtonToUI(Settings.Desktop_SoundButton, false);
            AddButtonToUI(Settings.Desktop_MusicButton, false);
            AddButtonToUI(Settings.Desktop_FullscreenButton, false);
            AddButtonToUI(Settings.Desktop_EcoButton, false);
            AddButtonToUI(Settings.Desktop_LanguageButton, false);

            // Pending button interactions are dropped so a press made before the screen loaded is
            // not acted on.
            ClearUIButtonInteractions();

            // Starts in Loading. SetSettings rejects every request from that state, so the first
            // transition has to come from ProcessSettings.
            settingsAction = SettingsActions.Loading;
            settingsFinishing = SettingsFinishings.NotSelected;

            // The cheat canvas and input start hidden, and their counter and input text are reset.
            if (Settings.CheatCanvas != null)
            {
                Settings.CheatCanvas.gameObject.SetActive(false);
            }

            if (Settings.CheatInputField != null)
            {
                Settings.CheatInputField.gameObject.SetActive(false);
            }
            settingsCheatOnOffCounter = 0;
            settingsCheatInput = null;
        }

        /// <summary>
        /// Acts as a transition table on the current action: Standby accepts Reloading or Off, Off
        /// accepts Reloading or Standby, and Finished accepts Reloading or Off. Every other current
        /// state rejects. For example, from Loading a request for Off returns false and changes
        /// nothing.
        /// </summary>
        private bool SetSettings(SettingsActions newAction)
        {
            switch (settingsAction)
            {
                case SettingsActions.Standby:
                    {
                        if (newAction != SettingsActions.Reloading && newAction != SettingsActions.Off)
                        {
                            return false;
                        }
                    }
                    break;

                case SettingsActions.Off:
                    {
                        if (newAction != SettingsActions.Reloading && newAction != SettingsActions.Standby)
                        {
                            return false;
                        }
                    }
                    break;
                case SettingsActions.Finished:
                    {
                        if (newAction != SettingsActions.Reloading && newAction != SettingsActions.Off)
                        {
                            return false;
                        }
                    }
                    break;

                default:
                    {
                        return false;
                    }
            }

            // Accepted actions are applied at once with zero elapsed time.
            ProcessSettings(newAction, 0);
            return true;
        }

        /// <summary>
        /// Off and Standby count as ready. Finished also accepts Reloading in SetSettings but is
        /// not reported here.
        /// </summary>
        private bool IsSettingsReadyToReload()
        {
            if (settingsAction == SettingsActions.Off || settingsAction == SettingsActions.Standby)
            {
                return true;
            }
            return false;
        }

        private bool IsSettingsReadyToFadeIn()
        {
            return settingsAction == SettingsActions.Standby;
        }

        /// <summary>
        /// True only when the screen has finished and its recorded finishing is Lobby.
        /// </summary>
        private bool IsSettingsFinishedByLobby()
        {
            if (settingsAction != SettingsActions.Finished)
            {
                return false;
            }

            return settingsFinishing == SettingsFinishings.Lobby;
        }

        private void UpdateSettings()
        {
            // Per-frame entry: advances the current settings action by this frame's time.
            ProcessSettings(settingsAction, PerformanceTime);
        }

        private void ProcessSettings()
        {
            // Re-runs the current action without advancing time.
            ProcessSettings(settingsAction, 0);
        }

        #endregion Settings
    }
}
