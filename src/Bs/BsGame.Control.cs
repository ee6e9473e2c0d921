/*
 * Runs a per-update state machine for the on-screen touch controls, in one variant for sliding
 * control and one for the Y-locked multi-layer control, advancing controlAction and the fade
 * values it owns. Each call can pass through several states: a first switch shows, hides and
 * reacts to the shared buttons, and a second switch runs each state's entry work and timed fades.
 * The loop repeats while a state changes, with time zeroed after its first use so elapsed time
 * counts only once. The full elapsed time then goes to the layer selectors, tutorial, hint, arrows
 * and speed measurement before RefreshControl redraws.
 */
using UnityEngine;
using System;
using Union;
using Union.Common;

namespace Bs
{
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        #region Control Actions

        #region Parts

        #region Touch
        /// <summary>
        /// Moves the control state to newControlAction and advances it by time seconds, chaining
        /// through any states that change during this call; pass the current controlAction to just
        /// tick the active state.
        /// </summary>
        private void ProcessControl(ControlActions newControlAction, float time = 0f)
        {
            // Prelude
            var lastControlAction = controlAction;
            // Applying the requested action at once while lastControlAction keeps the old one lets
            // the first loop pass see the change and run that state's entry logic.
            controlAction = newControlAction;
            // Keeps the original frame time, because time is zeroed inside the loop while the
            // subsystems after the loop still need the full value.
            var deltaTime = time;
            // Each pass that changes controlAction loops again, so the new state's entry code runs
            // in this same call; the loop ends on the first pass that leaves the state unchanged.
            while (true)
            {
                var isNewControlAction = false;
                if (lastControlAction != controlAction)
                {
                    // Logs only when logging is on and the Control bit is set in xLog;
                    // controlTimer is printed before its reset, so it shows how long the previous
                    // state lasted.
                    if (xIsLog && ((xLog & xLogs.Control) != 0))
                    { 
                        this.xPrintLog(xLogs.Control, "ProcessControl").
                            xPrintLog("new control action:").
                            xPrintLog(controlAction).
                            xPrintLog(", last:").
                            xPrintLog(lastControlAction).
                            xPrintLog(", time:").
                            xPrintLog(controlTimer).
                            xPrintLn();
                    }
                    lastControlAction = controlAction;
                    // Both timers restart for the new state, and time is zeroed so the frame's
                    // elapsed time is not credited to a state that has only just begun.
                    controlTimer = 0f;
                    controlTime = 0f;
                    time = 0f;
                    isNewControlAction = true;
                }
                // On an entry pass time is already 0, so a new state starts counting on the next
                // call; for example, 0.016 s per call adds 0.016 to controlTimer from then on.
                controlTimer += time;

                // Sliding Control
                switch (controlAction)
                {
                    // These three sliding states share button visibility and button handling;
                    // SlidingClosed, SlidingReady and SlidingEnd are left out, so no buttons are
                    // handled once the control is closing.
                    case ControlActions.SlidingTutorial:
                    case ControlActions.SlidingAppear:
                    case ControlActions.SlidingWaiting:

                        // A change of control type mid-state sends the sliding control straight to
                        // its ending fade.
                        if (ControlType != ControlTypes.Sliding)
                        { 
                            controlAction = ControlActions.SlidingEnd;
                        }
                        else
                        {{
                                // Buttons are hidden while the map colors are above the threshold
                                // or the map is fitting or lerping to fit, and shown again
                                // otherwise.
                                if (CurrentMap.ColorsTransparency > GameInfo.ControlHidesButtonByColorsTransparency || CurrentMap.IsFitting() || CurrentMap.IsLerpingToFit())
                                {
                                    HideButton(Game.BackToLobby);
                                    HideButton(Game.StopButton);
                                    // During the tap-free or first sliding tutorial the tap-free
                                    // and tutorial buttons stay up, because those tutorials need
                                    // them.
                                    if (!IsTapFreeTutorial() && !IsSlidingFirstTutorial())
                                    {
                                        HideTapFreeButtons();
                                        HideTutorialButtons();
                                    }
                                }
                                else
                                {
                                    ShowButton(Game.BackToLobby);
                                    // The tap-free button is shown only when tap-free is on or was
                                    // on at the start; it is not hidden here otherwise.
                                    if (IsTapFree || IsTapFreeAtFirst)
                                    {
                                        ShowButton(Game.TapFreeButton);
                                    }
                                    // The stop button appears only while leaning is speeding and
                                    // the tap-free tutorial is not running.
                                    if (controlLeaningIsSpeeding && !IsTapFreeTutorial())
                                    {
                                        ShowButton(Game.StopButton);
                                        if (Game.StopButtonLayer != null)
                                        {
                                            // Opacity grows with the peak speeding value:
                                            // controlLeaningSpeedingMax 0.1 gives 0.25 + 0.2 =
                                            // 0.45, and 0.5 gives 1.25, clamped to 1.
                                            Game.StopButtonLayer.LocalTransparency = Mathf.Clamp01(0.25f + controlLeaningSpeedingMax / 0.5f);
                                        }
                                    }
                                    else
                                    {
                                        HideButton(Game.StopButton);
                                    }
                                }

                                // Buttons interactions
                                if (IsButtonReleasedOnce(Game.BackToLobby))
                                {
                                    // The else-if chain handles at most one button release per
                                    // pass; clearing the flag keeps the same release from being
                                    // handled again on a later pass.
                                    ClearButtonInteractedOnce(Game.BackToLobby);
                                    // The map is saved before leaving so progress is kept, then
                                    // the sliding control fades out through SlidingEnd.
                                    SaveCurrentMapToUserPrefs();
                                    controlAction = ControlActions.SlidingEnd;
                                }
                                else if (IsButtonReleasedOnce(Game.TapFreeButton))
                                {
                                    ClearButtonInteractedOnce(Game.TapFreeButton);
                                    // Toggling flips both the flag and its checkbox, then leaning
                                    // is recalibrated so the new mode starts from the current
                                    // tilt.
                                    IsTapFree = !IsTapFree;
                                    SetCheckbox(Game.TapFreeButton, IsTapFree);
                                    CallibrateLeaning();
                                }
                                else if (IsButtonReleasedOnce(Game.StopButton))
                                {
                                    ClearButtonInteractedOnce(Game.StopButton);
                                    // The stop button only recalibrates leaning and leaves the
                                    // state unchanged.
                                    CallibrateLeaning();
                                }
                                else if (CurrentMap.IsFitting())
                                {
                                    // Hack for tap over completed level in finger control
                                    if (xIsGameTest && xIsNoComplete)
                                    {
                                        break;
                                    }
                                    // A fitting map closes the sliding control; with no button
                                    // pressed this is the only way out of these three states
                                    // besides a control type change.
                                    controlAction = ControlActions.SlidingClosed;
                                }
                                else
                                {
                                    // Breaking here leaves the switch with the state unchanged, so
                                    // the second switch runs the current state's own logic.
                                    break;
                                }
                            }
                        }
                        break;

                    // Multilayerscylinder Control
                    case ControlActions.MLYFirstWaiting:
                    case ControlActions.MLYAppear:
                    case ControlActions.MLYTutorial:
                    case ControlActions.MLYLayers:

                        // The multi-layer variant mirrors the sliding block and sends a control
                        // type mismatch to MLYEnd.
                        if (ControlType != ControlTypes.MultiLayerYLocked)
                        {
                            controlAction = ControlActions.MLYEnd;
                        }
                        else
                        {
                            // Unlike the sliding variant, the tap-free button is always hidden
                            // here, with no exception for tutorials.
                            if (CurrentMap.ColorsTransparency > GameInfo.ControlHidesButtonByColorsTransparency || CurrentMap.IsFitting() || CurrentMap.IsLerpingToFit())
                            {
                                HideButton(Game.BackToLobby);
                                HideButton(Game.TapFreeButton);
                                HideButton(Game.StopButton);
                            }
                            else
                            {
                                ShowButton(Game.BackToLobby);
                                if (IsTapFree || IsTapFreeAtFirst)
                                {
                                    ShowButton(Game.TapFreeButton);
                                }
                                if (controlLeaningIsSpeeding && !IsTapFreeTutorial())
                                {
                                    ShowButton(Game.StopButton);
                                    if (Game.StopButtonLayer != null)
                                    {
                                        // Same formula as the sliding variant, but capped at 0.75:
                                        // controlLeaningSpeedingMax 0.3 gives 0.25 + 0.6 = 0.85,
                                        // which is clamped to 0.75.
                                        Game.StopButtonLayer.LocalTransparency = Mathf.Clamp(0.25f + controlLeaningSpeedingMax / 0.5f, 0f, 0.75f);
                                    }
                                }
                                else
                                {
                                    HideButton(Game.StopButton);
                                }
                            }

                            // Buttons interactions
                            if (IsButtonReleasedOnce(Game.BackToLobby))
                            {
                                ClearButtonInteractedOnce(Game.BackToLobby);
                                SaveCurrentMapToUserPrefs();
                                // Leaving for the lobby saves the map and fades the multi-layer
                                // control out quickly through MLYEnd.
                                controlAction = ControlActions.MLYEnd;
                            }
                            else if (IsButtonReleasedOnce(Game.TapFreeButton))
                            {
                                ClearButtonInteractedOnce(Game.TapFreeButton);
                                IsTapFree = !IsTapFree;
                                SetCheckbox(Game.TapFreeButton, IsTapFree);
                                CallibrateLeaning();
                            }
                            else if (IsButtonReleasedOnce(Game.StopButton))
                            {
                                ClearButtonInteractedOnce(Game.StopButton);
                                CallibrateLeaning();
                            }
                            else if (CurrentMap.IsFitting())
                            {
                                // Hack for tap over completed level in finger control
                                if (xIsGameTest && xIsNoComplete)
                                {
                                    break;
                                }
                                // A fitting map finishes the multi-layer control through MLYReady,
                                // which waits for the layer selectors to close.
                                controlAction = ControlActions.MLYReady;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;
                }
                // A state changed by the button logic skips the per-state switch on this pass;
                // with time zeroed, the next pass treats it as a new state.
                if (controlAction != lastControlAction)
                {
                    time = 0f;
                }
                else
                {
                    // Per-state logic: entry work is guarded by isNewControlAction, and each case
                    // either sets a new controlAction or leaves it, which ends the loop.
                    switch (controlAction)
                    {
                        case ControlActions.StandBy:
                            // Entering StandBy turns off any tutorial and hint left over from an
                            // active control.
                            if (isNewControlAction)
                            {
                                ProcessControlTutorial(ControlTutorialActions.Off);
                                ProcessControlHint(ControlHintActions.Off);
                            }
                            // The next-level tutorial appears once the complete screen has waited
                            // 3.25 pulse periods, for example 0.8 s × 3.25 = 2.6 s, only if that
                            // help is enabled; the tutorial check keeps it from restarting every
                            // call.
                            if (Action == Actions.CompleteWaitButtons && actionTimer >= GameInfo.CompleteNextLevelPulseTime * 3.25f &&
                                controlTutorialAction != ControlTutorialActions.NextLevel &&
                                GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlNextLevel))
                            {
                                ProcessControlTutorial(ControlTutorialActions.NextLevel);
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.SlidingBegin:
                            // SlidingBegin is a one-pass state that starts the begin tutorial and
                            // moves straight to SlidingTutorial, or to SlidingEnd if sliding is
                            // not the active control type.
                            if (ControlType != ControlTypes.Sliding)
                            {
                                controlAction = ControlActions.SlidingEnd;
                            }
                            else
                            {
                                ProcessControlTutorial(ControlTutorialActions.SlidingBegin);
                                controlAction = ControlActions.SlidingTutorial;
                                break;
                            }
                            break;

                        case ControlActions.SlidingTutorial:
                            if (isNewControlAction)
                            {
                                // Interactions are enabled once on entry; the state then holds
                                // until the tutorial leaves its three opening steps.
                                EnableInteractions();
                            }
                            if (controlTutorialAction != ControlTutorialActions.SlidingBegin &&
                                controlTutorialAction != ControlTutorialActions.SlidingFirst &&
                                controlTutorialAction != ControlTutorialActions.SlidingFirstClosing)
                            {
                                controlAction = ControlActions.SlidingAppear;
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.SlidingAppear:
                            // StopIdle is called on every pass while the sprite exists.
                            if (Game.ControlSlidingSprite != null)
                            {
                                StopIdle();
                            }
                            if (isNewControlAction)
                            {
                               // The hint starts once, as the slider begins to fade in.
                               ProcessControlHint(ControlHintActions.HintBegin);
                            }
                            if (Game.ControlSlidingSprite != null)
                            {
                                // Fades in over ControlSlidingButtonAppearTime: with 0.5 s and 0.1
                                // s per call, each call adds 0.2, reaching full opacity after five
                                // calls.
                                controlSlidingTransparency += time / GameInfo.ControlSlidingButtonAppearTime;
                                if (controlSlidingTransparency >= 1f)
                                {
                                    controlSlidingTransparency = 1f;
                                }
                                else
                                {
                                    // Holding controlTimer at 0 during the fade makes the wait
                                    // before the flash count only from full opacity.
                                    controlTimer = 0f;
                                }
                            }
                            else
                            {
                                // Without a sprite there is nothing to fade, so the state counts
                                // as fully shown at once.
                                controlSlidingTransparency = 1f;
                            }
                            if (controlSlidingTransparency >= 1f && controlTimer >= GameInfo.ControlSlidingButtonWaitBeforeFlash)
                            {
                                // After full opacity plus ControlSlidingButtonWaitBeforeFlash
                                // seconds the slider starts waiting for input.
                                controlAction = ControlActions.SlidingWaiting;
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.SlidingWaiting:
                            // Nothing happens here; leaving SlidingWaiting is handled by the
                            // button and fitting checks in the first switch.
                            break;

                        case ControlActions.SlidingClosed:
                            if (Game.ControlSlidingSprite != null)
                            {
                                StopIdle();
                            }
                            if (isNewControlAction)
                            {
                                // On closing, input is disabled and the game buttons are hidden
                                // except the tutorial and tap-free ones, which the tutorials may
                                // still need.
                                DisableInteractions();
                                HideGameButtonsButTutorialAndTapfree();
                                if (controlTutorialAction == ControlTutorialActions.SlidingFirst)
                                {
                                    // A running first sliding tutorial moves to its closing step
                                    // together with the control.
                                    ProcessControlTutorial(ControlTutorialActions.SlidingFirstClosing);
                                }
                            }
                            if (Game.ControlSlidingSprite != null)
                            {
                                // Fades out over the normal disappear time, calling StopIdle while
                                // any opacity remains; the value is floored at 0.
                                controlSlidingTransparency -= time / GameInfo.ControlSlidingButtonDisappearNormalTime;
                                if (controlSlidingTransparency <= 0f)
                                {
                                    controlSlidingTransparency = 0f;
                                }
                                else
                                {
                                    StopIdle();
                                }
                            }
                            else
                            {
                                controlSlidingTransparency = 0f;
                            }
                            // SlidingReady is reached only once neither the tap-free nor the first
                            // sliding tutorial is running; until then the fade continues here.
                            if (!IsTapFreeTutorial() && !IsSlidingFirstTutorial())
                            {
                                controlAction = ControlActions.SlidingReady;
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.SlidingReady:
                            if (Game.ControlSlidingSprite != null)
                            {
                                StopIdle();
                            }
                            if (isNewControlAction)
                            {
                                DisableInteractions();
                                // Unlike SlidingClosed, all game buttons are hidden here, tutorial
                                // and tap-free included.
                                HideGameButtons();
                            }
                            if (Game.ControlSlidingSprite != null)
                            {
                                // Continues the same normal-speed fade that SlidingClosed began,
                                // since the sprite may still be partly visible.
                                controlSlidingTransparency -= time / GameInfo.ControlSlidingButtonDisappearNormalTime;
                                if (controlSlidingTransparency <= 0f)
                                {
                                    controlSlidingTransparency = 0f;
                                }
                                else
                                {
                                    StopIdle();
                                }
                            }
                            else
                            {
                                controlSlidingTransparency = 0f;
                            }
                            break;

                        case ControlActions.SlidingEnd:
                            if (Game.ControlSlidingSprite != null)
                            {
                                StopIdle();
                            }
                            if (isNewControlAction)
                            {
                                // Ending turns off tutorial, hint and input once, on entry.
                                ProcessControlTutorial(ControlTutorialActions.Off);
                                ProcessControlHint(ControlHintActions.Off);
                                DisableInteractions();
                            }
                            // Fades with the fast disappear time; unlike the other sliding states,
                            // this runs whether or not the sliding sprite exists.
                            controlSlidingTransparency -= time / GameInfo.ControlSlidingButtonDisappearFastTime;
                            if (controlSlidingTransparency <= 0f)
                            {
                                controlSlidingTransparency = 0f;
                            }
                            else
                            {
                                StopIdle();
                            }
                            break;

                        case ControlActions.MLYBegin:
                            if (ControlType != ControlTypes.MultiLayerYLocked)
                            {
                                controlAction = ControlActions.MLYEnd;
                            }
                            else
                            {
                                // One-pass setup: selects the multi-layer control, enables input,
                                // starts tutorial and hint, then goes to MLYFirstWaiting in the
                                // same call.
                                SelectMultiLayerControl();
                                EnableInteractions();
                                ProcessControlTutorial(ControlTutorialActions.MLYBegin);
                                ProcessControlHint(ControlHintActions.HintBegin);
                                controlAction = ControlActions.MLYFirstWaiting;
                                break;
                            }
                            break;

                        case ControlActions.MLYFirstWaiting:
                            // The wait before the control appears uses the help duration when that
                            // tutorial help is enabled, otherwise the normal duration.
                            var firstWaitTime = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlMultiLayerYLockedTutorial) ?
                                GameInfo.ControlMLYButtonWaitBeforeAppearOnHelp : GameInfo.ControlMLYButtonWaitBeforeAppear;
                            // Maps with at most one layer check the one-layer help flag instead of
                            // the multi-layer one.
                            if (CurrentMap != null && CurrentMap.Layers.Length <= 1)
                            {
                                firstWaitTime = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlOneLayerYLockedTutorial) ? 
                                    GameInfo.ControlMLYButtonWaitBeforeAppearOnHelp : GameInfo.ControlMLYButtonWaitBeforeAppear;
                            }
                            // Any touch or leaning control shows the control at once; otherwise it
                            // appears when controlTimer reaches the wait time.
                            if (controlTouch1IsDown || uiTouch1IsDown ||
                                controlLeaningIsControlling)
                            {
                                controlAction = ControlActions.MLYAppear;
                            }
                            else if (controlTimer >= firstWaitTime)
                            {
                                controlAction = ControlActions.MLYAppear;
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.MLYAppear:
                            StopIdle();
                            // The multi-layer control is shown at full opacity immediately, with
                            // no fade in.
                            controlMLYTransparency = 1f;
                            if (isNewControlAction)
                            {
                                // On entry every layer selector gets its first-appear action, with
                                // -1 passed as the second argument.
                                SetActionOnLayerSelectors(BsGameLayerSelector.Actions.FirstAppear, -1);
                            }
                            // Leaning moves on here only while speeding, not just controlling as
                            // in MLYFirstWaiting.
                            if (controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding)
                            {
                                controlAction = ControlActions.MLYLayers;
                            }
                            else
                            {
                                break;
                            }
                            break;

                        case ControlActions.MLYLayers:
                            // Nothing happens here; leaving MLYLayers is handled by the first
                            // switch.
                            break;

                        case ControlActions.MLYReady:
                            if (isNewControlAction)
                            {
                                DisableInteractions();
                                HideGameButtons();
                            }

                            // Counts as all disabled only when every selector is Closed or
                            // JustClosed; an empty array also counts as all disabled.
                            var allMLLayerSelectorsDisabled = true;
                            foreach (var layerSelector in controlMLLayerSelectors)
                            {
                                if (layerSelector.Action != BsGameLayerSelector.Actions.Closed &&
                                    layerSelector.Action != BsGameLayerSelector.Actions.JustClosed)
                                {
                                    allMLLayerSelectorsDisabled = false;
                                }
                            }

                            if (!allMLLayerSelectorsDisabled)
                            {
                                // Resetting controlTimer while any selector is open makes the lerp
                                // wait count from the moment the last one closes.
                                controlTimer = 0f;
                            }
                            else if (controlMLLayerSelectors.Length <= 1)
                            {
                                // With one selector or none there is nothing to lerp between, so
                                // opacity drops to 0 at once.
                                controlMLYTransparency = 0f;
                            }
                            else
                            {
                                // After ControlMLYButtonNormalLerpTime the control fades over the
                                // normal disappear time, floored at 0, calling StopIdle while
                                // still visible.
                                if (controlTimer >= GameInfo.ControlMLYButtonNormalLerpTime)
                                {
                                    controlMLYTransparency -= time / GameInfo.ControlMLYButtonDisappearNormalTime;
                                    if (controlMLYTransparency <= 0f)
                                    {
                                        controlMLYTransparency = 0f;
                                    }
                                    else
                                    {
                                        StopIdle();
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            break;

                        case ControlActions.MLYEnd:
                            if (isNewControlAction)
                            {
                                ProcessControlTutorial(ControlTutorialActions.Off);
                                ProcessControlHint(ControlHintActions.Off);
                                DisableInteractions();
                            }

                            // Fades with the fast disappear time, floored at 0, calling StopIdle
                            // while still visible.
                            controlMLYTransparency -= time / GameInfo.ControlMLYButtonDisappearFastTime;
                            if (controlMLYTransparency <= 0f)
                            {
                                controlMLYTransparency = 0f;
                            }
                            else
                            {
                                StopIdle();
                            }
                            break;
                    }
                    // Zeroing time keeps a state reached in this pass from also consuming the
                    // frame's elapsed time.
                    time = 0f;
                    if (lastControlAction == controlAction)
                    {
                        break;
                    }
                }
            }

            // After the state settles, each layer selector, the tutorial, hint, arrows and the
            // sliding speed measurement advance by the full deltaTime.
            if (controlMLLayerSelectors.Length > 0)
            {
                foreach (var layerSelector in controlMLLayerSelectors)
                {
                    ProcessActionOnLayerSelector(layerSelector, BsGameLayerSelector.Actions.NotSelected, deltaTime);
                }
            }
            ProcessControlTutorial(controlTutorialAction, deltaTime);
            ProcessControlHint(controlHintAction, deltaTime);
            ProcessControlArrows(controlArrowsAction, deltaTime);
            ProcessMeasuringSlidingSpeed(deltaTime);
            // RefreshControl runs last, once per call, after all control states and fade values
            // for this call are final.
            RefreshControl();
        }
        #endregion

        #endregion

        #endregion
    }
}
