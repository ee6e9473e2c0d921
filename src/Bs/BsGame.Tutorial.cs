/*
 * Runs the control tutorial as a state machine over controlTutorialAction, advanced by elapsed
 * time. Each call records the requested action, then loops. On a change of action the tutorial
 * timers are reset and the elapsed time is dropped. The first switch then animates the tutorial
 * hand and side arrows for the current action. The second switch shows or hides texts and buttons,
 * updates GameInfo help masks and may pick a new action. A pass that changes the action is
 * followed by another pass with zero time, so chained transitions and their entry steps all run in
 * one call.
 */
using UnityEngine;
using System;
using Union;
using Union.Common;

namespace Bs
{
	public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        /// <summary>
        /// Takes the action to enter and the seconds elapsed. The default time of 0 applies a
        /// transition without advancing any timer, and passing the current action keeps the state
        /// and only advances it.
        /// </summary>
        private void ProcessControlTutorial(ControlTutorialActions newControlTutorialAction, float time = 0)
        {
            // The previous action is captured before the assignment, so the check inside the loop
            // sees a change on the first pass, including one requested by the caller.
            var lastControlTutorialAction = controlTutorialAction;
            controlTutorialAction = newControlTutorialAction;

            // Each pass runs both switches, and passes repeat while a pass moves to a new action.
            // Only the first pass can carry nonzero time.
            while (true)
            {
                // True only on the pass right after an action change. The cases use it to run
                // one-time entry steps such as showing a text or positioning the hand.
                var anyActionChanged = false;

                if (lastControlTutorialAction != controlTutorialAction)
                {
                    // Logs the transition only when logging is on with the Tutorial flag set. The
                    // timer printed is the value from before the reset below.
                    if (xIsLog && (xLog & xLogs.Tutorial) != 0) xPrintLog(xLogs.Tutorial, "ProcessControlTutorial").xPrintLog("new tutorial action:").xPrintLog(controlTutorialAction).xPrintLog(", last:").xPrintLog(lastControlTutorialAction).xPrintLog(", move:").xPrintLog(controlTutorialMovement).xPrintLog(", time:").xPrintLog(controlTutorialTimer).xPrintLn();
                    lastControlTutorialAction = controlTutorialAction;
                    // All three timers restart from zero for the new action. The elapsed time is
                    // dropped so the entry pass does not count time spent in the previous action.
                    controlTutorialTimer = 0;
                    controlTutorialTimer2 = 0;
                    controlTutorialRealTimer = 0;
                    time = 0;
                    anyActionChanged = true;
                }

                // controlTutorialTimer is the per-action timer, which cases may cap or roll back.
                // controlTutorialTimer2 runs alongside it but is not capped by the input rules in
                // the wait states, so it keeps the full time spent in the action.
                controlTutorialTimer += time;
                controlTutorialTimer2 += time;
                // In this method the real timer is only reset on a change and advanced here.
                // Button pulses and the one-second exit timeouts read it instead of the adjustable
                // timer.
                controlTutorialRealTimer += time;

                // First switch handles hand and side arrow visuals only. It reads the action set
                // before this pass and does not change it, except in NextLevel, which can switch
                // to Off.
                switch (controlTutorialAction)
                {
                    // Actions with no hand animation fade the hand out.
                    case ControlTutorialActions.Off:
                    case ControlTutorialActions.SlidingBegin:
                    case ControlTutorialActions.SlidingFirst:
                    case ControlTutorialActions.SlidingFirstClosing:
                    case ControlTutorialActions.SlidingWait:
                    case ControlTutorialActions.MLYBegin:
                    case ControlTutorialActions.MLYDone:
                    case ControlTutorialActions.MLYWaitFirstLayer:
                    case ControlTutorialActions.MLYWaitFirstSelected:
                    case ControlTutorialActions.MLYWaitFirstReady:
                    case ControlTutorialActions.MLYShowFirstReady:
                    case ControlTutorialActions.MLYWaitNextLayer:
                    case ControlTutorialActions.MLYWaitOneSelected:
                    case ControlTutorialActions.HintBegin:
                    case ControlTutorialActions.Hint:
                    case ControlTutorialActions.HintEnd:
                    case ControlTutorialActions.TapFreeBegin:
                    case ControlTutorialActions.TapFree:
                    case ControlTutorialActions.TapFreeSelectionEnd:
                    case ControlTutorialActions.TapFreeShowButtonOn:
                    case ControlTutorialActions.TapFreeShowButtonOff:
                    case ControlTutorialActions.TapFreeEnd:
                        // The counter is set to 100, so the check below passes and the hand fades
                        // by time / TutorialHandDisappearingTime each call. For example, with a
                        // disappearing time of 0.5 and 0.1 seconds elapsed it loses 0.2. At zero
                        // the side arrows are hidden too; while the hand is still fading, StopIdle
                        // keeps being called.
                        controlTutorialHandAnimationCounter = 100;
                        if (controlTutorialHandAnimationCounter >= 0.5f)
                        {
                            controlTutorialHandTransparency -= time / GameInfo.TutorialHandDisappearingTime;
                            if (controlTutorialHandTransparency < 0) { controlTutorialHandTransparency = 0; controlTutorialSideArrowsTransparency = 0; }
                            else StopIdle();
                        }
                        break;

                    // Sliding hint: from ControlSlidingTutorialPos the hand moves along Y during
                    // the first half of a two-unit cycle and along X during the second half.
                    case ControlTutorialActions.SlidingShow:
                        if (anyActionChanged)
                        {
                            // Entry step: resets the animation and, when the hand sprite exists,
                            // places it on the start position. The sprite keeps its own z so its
                            // depth does not change.
                            controlTutorialIsClosing = false;
                            controlTutorialHandAnimationValue = 0;
                            controlTutorialHandAnimationCounter = 100;
                            controlTutorialSideArrowsTransparency = 0;

                            if (Game.TutorialHandSprite != null) { var p = (Vector3)Game.ControlSlidingTutorialPos; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                        }

                        // The hand appears once controlTutorialTimer passes
                        // TutorialWaitBeforeShow. It also appears right away if it is still partly
                        // visible from an earlier action, so a hand that is fading out fades back
                        // in instead of popping.
                        if (controlTutorialHandTransparency > 0 || controlTutorialTimer > GameInfo.TutorialWaitBeforeShow)
                        {
                            StopIdle();

                            // Fade in comes first: until transparency reaches 1 the case breaks
                            // out before moving the hand, so motion starts only when it is fully
                            // opaque. With TutorialHandAppearingTime 0.5 and 0.1 seconds per call
                            // this takes five calls.
                            if (controlTutorialHandTransparency < 1)
                            {
                                controlTutorialHandAnimationCounter = 0;
                                controlTutorialHandTransparency += time / GameInfo.TutorialHandAppearingTime;
                                if (controlTutorialHandTransparency > 1) controlTutorialHandTransparency = 1; else break;
                            }

                            // The animation value advances by time / TutorialHandAnimationLoopTime
                            // and wraps at 2; for example, 1.9 plus 0.3 becomes 0.2. Values below
                            // 1 drive handValueY from the fractional part, values from 1 drive
                            // handValueX, and the other axis stays 0.
                            var handAnimationValueFloat = time / GameInfo.TutorialHandAnimationLoopTime;
                            controlTutorialHandAnimationCounter += handAnimationValueFloat;
                            var handAnimationValue = controlTutorialHandAnimationValue + handAnimationValueFloat;
                            if (handAnimationValue >= 2) handAnimationValue %= 2;
                            controlTutorialHandAnimationValue = handAnimationValue;
                            var handValueX = controlTutorialHandAnimationValue >= 1 ? Toolkit.GetLoopRatio(controlTutorialHandAnimationValue % 1, 1, 0, true) : 0;
                            var handValueY = controlTutorialHandAnimationValue < 1 ? Toolkit.GetLoopRatio(controlTutorialHandAnimationValue % 1, 1, 0, true) : 0;

                            // The offset from the start position is the axis value times
                            // ControlSlidingTutorialMoveWidth, again keeping the hand's z.
                            if (Game.TutorialHandSprite != null) { var p = (Vector3)Game.ControlSlidingTutorialPos + new Vector3(handValueX, handValueY, 0) * Game.ControlSlidingTutorialMoveWidth; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                        }
                        break;

                    // Layer selection hint: the same fade-in as the sliding hint, but with
                    // horizontal motion only and with side arrows.
                    case ControlTutorialActions.MLYShowFirstSelected:
                    case ControlTutorialActions.MLYShowOneSelected:
                        if (anyActionChanged)
                        {
                            controlTutorialIsClosing = false;
                            controlTutorialHandAnimationValue = 0;
                            controlTutorialHandAnimationCounter = 100;
                            // Side arrows start half visible and are placed at
                            // ControlMLYTutorialSideArrowsPos on entry.
                            controlTutorialSideArrowsTransparency = 0.5f;

                            if (Game.TutorialHandSprite != null) { var p = (Vector3)Game.ControlMLYTutorialPos; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                            if (Game.TutorialSideArrowsSprite != null) { var p = (Vector3)Game.ControlMLYTutorialSideArrowsPos; p.z = Game.TutorialSideArrowsSprite.gameObject.transform.localPosition.z; Game.TutorialSideArrowsSprite.gameObject.transform.localPosition = p; }
                        }

                        if (controlTutorialHandTransparency > 0 || controlTutorialTimer > GameInfo.TutorialWaitBeforeShow)
                        {
                            StopIdle();

                            if (controlTutorialHandTransparency < 1)
                            {
                                controlTutorialHandAnimationCounter = 0;
                                controlTutorialHandTransparency += time / GameInfo.TutorialHandAppearingTime;
                                if (controlTutorialHandTransparency > 1) controlTutorialHandTransparency = 1; else break;
                            }

                            // Here the value wraps at 1, so every loop is a single horizontal
                            // stroke driven by Toolkit.GetLoopRatio.
                            var handAnimationValueFloat = time / GameInfo.TutorialHandAnimationLoopTime;
                            controlTutorialHandAnimationCounter += handAnimationValueFloat;
                            var handAnimationValue = controlTutorialHandAnimationValue + handAnimationValueFloat;
                            if (handAnimationValue >= 1) handAnimationValue %= 1;
                            controlTutorialHandAnimationValue = handAnimationValue;
                            var handValueX = Toolkit.GetLoopRatio(controlTutorialHandAnimationValue % 1, 1, 0, true);

                            if (Game.TutorialHandSprite != null) { var p = (Vector3)Game.ControlMLYTutorialPos + new Vector3(handValueX, 0, 0) * Game.ControlMLYTutorialMoveWidth; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                            // The arrows are most visible when the hand is mid-stroke: handValueX
                            // 0.5 gives 1, and handValueX 0 or 1 gives 0.5.
                            controlTutorialSideArrowsTransparency = 1f - Mathf.Abs(handValueX - 0.5f);
                        }
                        break;

                    // Points the hand at a layer selector and pulses its transparency instead of
                    // moving it.
                    case ControlTutorialActions.MLYShowFirstLayer:
                    case ControlTutorialActions.MLYShowNextLayer:
                        if (anyActionChanged)
                        {
                            // Entry resets the counter to 0. The code below sets it to 100 when it
                            // places or hides the hand, and MLYShowFirstLayer in the second switch
                            // waits for it to reach 0.5.
                            controlTutorialIsClosing = false;
                            controlTutorialHandAnimationValue = 0;
                            controlTutorialHandAnimationCounter = 0;
                        }

                        // The hand is dropped, and must fade out, while the player touches, leans
                        // or already has a selector selected. It is also dropped when the tracked
                        // selector reports Actions.Over.
                        var layerSelectorFound = true;
                        if (controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || IsAnyLayerSelectorSelected()) { controlTutorialHandOnLayerSelector = null; layerSelectorFound = false; }
                        if (controlTutorialHandOnLayerSelector != null && controlTutorialHandOnLayerSelector.Action == BsGameLayerSelector.Actions.Over) { controlTutorialHandOnLayerSelector = null; layerSelectorFound = false; }
                        // A new target selector is picked only after the hand has fully faded, so
                        // the hand never jumps between selectors while visible. GetLayerSelector
                        // may return null, which leaves the hand hidden.
                        if (controlTutorialHandOnLayerSelector == null && controlTutorialHandTransparency <= 0 && layerSelectorFound)
                        {
                            controlTutorialHandOnLayerSelector = GetLayerSelector(false, false);
                            // Moves the hand onto the chosen selector's sprite, keeping the hand's
                            // z, and restarts the animation.
                            if (controlTutorialHandOnLayerSelector != null) { controlTutorialIsClosing = false; controlTutorialHandAnimationCounter = 100; controlTutorialHandAnimationValue = 0; var p = controlTutorialHandOnLayerSelector.Sprite.gameObject.transform.localPosition; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                        }

                        // With no target, the hand fades out at the disappearing rate, clamped at
                        // 0.
                        if (!layerSelectorFound || controlTutorialHandOnLayerSelector == null)
                        {
                            controlTutorialHandAnimationCounter = 100;
                            controlTutorialHandTransparency -= time / GameInfo.TutorialHandDisappearingTime;
                            if (controlTutorialHandTransparency < 0) controlTutorialHandTransparency = 0; else StopIdle();
                        }
                        else
                        {
                            StopIdle();

                            var handAnimationValueFloat = time / GameInfo.TutorialHandAnimationLoopTime;
                            controlTutorialHandAnimationCounter += handAnimationValueFloat;
                            var handAnimationValue = controlTutorialHandAnimationValue + handAnimationValueFloat;
                            if (handAnimationValue >= 1) handAnimationValue %= 1;
                            controlTutorialHandAnimationValue = handAnimationValue;
                            // The value wraps at 1 and goes to Toolkit.GetLoopRatio directly. The
                            // result is a target for transparency, not for position.
                            var handValueX = Toolkit.GetLoopRatio(controlTutorialHandAnimationValue, 1, 0, true);

                            // Transparency eases toward the loop ratio with t = time / 0.2, which
                            // Mathf.Lerp clamps to 1. For example, 0.05 seconds moves it a quarter
                            // of the remaining distance.
                            controlTutorialHandTransparency = Mathf.Lerp(controlTutorialHandTransparency, handValueX, time / (0.2f));
                        }
                        break;

                    // Hand over the next level button on the completion screen, offset by
                    // TutorialHandOffsetOnNextLevel.
                    case ControlTutorialActions.NextLevel:
                        if (anyActionChanged)
                        {
                            controlTutorialIsClosing = false;
                            controlTutorialHandAnimationValue = 0;
                            controlTutorialHandAnimationCounter = 100;
                            controlTutorialSideArrowsTransparency = 0;

                            if (Game.TutorialHandSprite != null) { var p = Game.NextLevel.gameObject.transform.localPosition; p += GameInfo.TutorialHandOffsetOnNextLevel; p.z = Game.TutorialHandSprite.gameObject.transform.localPosition.z; Game.TutorialHandSprite.gameObject.transform.localPosition = p; }
                        }

                        // The pulse runs only while Action is CompleteWaitButtons. Otherwise the
                        // ControlNextLevel help mask is set and the tutorial turns Off, and the
                        // loop handles that as a change on the next pass.
                        if (Action == Actions.CompleteWaitButtons)
                        {
                            if (controlTutorialHandTransparency > 0 || controlTutorialTimer > GameInfo.TutorialWaitBeforeShow)
                            {
                                StopIdle();

                                var handAnimationValueFloat = time / GameInfo.CompleteNextLevelPulseTime;
                                controlTutorialHandAnimationCounter += handAnimationValueFloat;
                                var handAnimationValue = controlTutorialHandAnimationValue + handAnimationValueFloat;
                                if (handAnimationValue >= 1) handAnimationValue %= 1;
                                controlTutorialHandAnimationValue = handAnimationValue;

                                // The hand shows only in the last part of each
                                // CompleteNextLevelPulseTime cycle, and maxTime is the fraction
                                // before that part. With a pulse time of 3 and a loop time of 1,
                                // maxTime is 2/3. Values below 2/3 target 0, and 5/6 maps to (5/6
                                // − 2/3) / (1/3) = 0.5 before Toolkit.GetLoopRatio.
                                var maxTime = (GameInfo.CompleteNextLevelPulseTime - GameInfo.TutorialHandAnimationLoopTime) / GameInfo.CompleteNextLevelPulseTime;
                                var handValueX = controlTutorialHandAnimationValue < maxTime ? 0 : Toolkit.GetLoopRatio((controlTutorialHandAnimationValue - maxTime) / (1 - maxTime), 1, 0, true);

                                // Transparency eases toward that target at the same rate as the
                                // layer selector pulse.
                                controlTutorialHandTransparency = Mathf.Lerp(controlTutorialHandTransparency, handValueX, time / (0.2f));
                            }
                        }
                        else { GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlNextLevel); controlTutorialAction = ControlTutorialActions.Off; }
                        break;
                }


                // Computed once after the visual switch and shared by the cases of the second
                // switch.
                var anyControlHintMoving = controlHintAction == ControlHintActions.HintMoving || controlHintAction == ControlHintActions.HintMovingBegin;

                // Second switch handles text, buttons, help masks and transitions. Any assignment
                // to controlTutorialAction here makes the loop run again with zero time.
                switch (controlTutorialAction)
                {
                    case ControlTutorialActions.Off:
                        // Entering Off hides the top text and the tutorial buttons.
                        if (anyActionChanged) { HideButton(Game.TopText); HideTutorialButtons(true); }
                        break;

                    // Not a resting state: it routes at once to the waiting state of the current
                    // control type, marking the movement as Controlled. Other control types go to
                    // Off.
                    case ControlTutorialActions.BackToNormal:
                        if (ControlType == ControlTypes.Sliding) { controlTutorialAction = ControlTutorialActions.SlidingWait; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                        else if (ControlType == ControlTypes.MultiLayerYLocked)
                        {
                            // A map with at most one layer goes to the single-layer flow.
                            // Otherwise, including when CurrentMap is null, the tutorial goes to
                            // MLYDone.
                            if (CurrentMap != null && CurrentMap.Layers.Length <= 1) { controlTutorialAction = ControlTutorialActions.MLYWaitOneSelected; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                            else { controlTutorialAction = ControlTutorialActions.MLYDone; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                        }
                        else controlTutorialAction = ControlTutorialActions.Off;
                        break;

                    // Begin states wait for the top text to finish hiding and for more than one
                    // second in the state before their own text is shown.
                    case ControlTutorialActions.HintBegin:
                        if (anyActionChanged) { HideButton(Game.TopText); }
                        if (!IsButtonVisible(Game.TopText) && controlTutorialTimer > 1) controlTutorialAction = ControlTutorialActions.Hint;
                        break;

                    case ControlTutorialActions.Hint:
                        // Entry shows the hint text, plays the pop-up sound and enlarges the hint
                        // button.
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextHintTutorial); PlaySound(GameInfo.SoundTutorialPopUp); SetButtonEnlarged(Game.HintButton, true); }
                        // Pulses the hint button while real time modulo 2 is below 0.5, for
                        // example at 2.3 seconds but not at 3.0.
                        if (controlTutorialRealTimer % 2f < 0.5f) PulseButton(Game.HintButton, GameInfo.UIButtonPulseLimit);
                        // The hint ends in one of three ways. On timeout, the first-hint mask is
                        // set if IsHelp still reports it, otherwise the till-use mask. A moving
                        // hint sets both masks. A hint that is no longer charged sets neither.
                        if (controlTutorialTimer >= GameInfo.ControlHintTutorialShowTime)
                        {
                            if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst)) GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst);
                            else GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse);
                            controlTutorialAction = ControlTutorialActions.HintEnd;
                        }
                        else if (controlHintAction == ControlHintActions.HintMoving || controlHintAction == ControlHintActions.HintMovingBegin)
                        {
                            GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst);
                            GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse);
                            controlTutorialAction = ControlTutorialActions.HintEnd;
                        }
                        else if (controlHintAction != ControlHintActions.HintCharged) controlTutorialAction = ControlTutorialActions.HintEnd;
                        break;

                    case ControlTutorialActions.HintEnd:
                        if (anyActionChanged) { SetButtonEnlarged(Game.HintButton, false); HideButton(Game.TopText); }
                        // Waits for the text to hide, for at most one second of real time. A hint
                        // that is still charged has its timer reset, so the wait states count the
                        // hint delay from zero again.
                        if (!IsButtonVisible(Game.TopText) || controlTutorialRealTimer > 1)
                        {
                            if (controlHintAction == ControlHintActions.HintCharged) controlHintTimer = 0;
                            controlTutorialAction = ControlTutorialActions.BackToNormal;
                        }
                        break;

                    case ControlTutorialActions.TapFreeBegin:
                        if (anyActionChanged) { HideButton(Game.TopText); }
                        if (!IsButtonVisible(Game.TopText) && controlTutorialTimer > 1)
                        {
                            // Goes to TapFreeEnd instead of the prompt when IsTapFree is off.
                            if (!IsTapFree) controlTutorialAction = ControlTutorialActions.TapFreeEnd;
                            else controlTutorialAction = ControlTutorialActions.TapFree;
                        }
                        break;

                    // A yes or no prompt shown over a darkening background, with a pulsing phone
                    // image.
                    case ControlTutorialActions.TapFree:
                        if (anyActionChanged)
                        {
                            ShowButton(Game.TapFreeSelectPhone);
                            if (Game.TapFreeSelectPhoneContainer != null) Game.TapFreeSelectPhoneContainer.LocalTransparency = 1;
                            ShowText(Game.TapFreeSelectText, GameInfo.TextTapFreeSelectText);
                            ShowText(Game.TapFreeSelectYesText, GameInfo.TextTapFreeSelectYesText);
                            ShowText(Game.TapFreeSelectNoText, GameInfo.TextTapFreeSelectNoText);
                            if (Game.HiderBG != null) { Game.HiderBG.gameObject.SetActive(true); Game.HiderBG.LocalTransparency = 0; }
                            PlaySound(GameInfo.SoundTutorialPopUp);
                            // Timer2 starts far below zero and is set to 0 the first time the
                            // leaning speeds more. After that it advances only while leaning
                            // speeds, because the branch below subtracts the time added at the top
                            // whenever leaning is off.
                            controlTutorialTimer2 = -10000;
                        }
                        // Lerping toward 1.05 and then clamping lets the background actually reach
                        // 1 instead of only nearing it. t is PerformanceTime / 0.5.
                        if (Game.HiderBG != null) Game.HiderBG.LocalTransparency = Mathf.Clamp01(Mathf.Lerp(Game.HiderBG.LocalTransparency, 1.05f, PerformanceTime / 0.5f));
                        if (Game.TapFreeSelectPhoneContainer != null)
                        {
                            var targetTransparency = 1f;
                            // The phone pulses between ControlTapFreeTutorialPhoneTransparencyMin
                            // and 1, driven by the state timer. For example, a minimum of 0.4 and
                            // a loop ratio of 0.5 give 0.5 × 0.6 + 0.4 = 0.7.
                            targetTransparency = Toolkit.GetLoopRatio(controlTutorialTimer, GameInfo.ControlTapFreeTutorialPhonePulseTime, 0, true) * (1f - GameInfo.ControlTapFreeTutorialPhoneTransparencyMin) + GameInfo.ControlTapFreeTutorialPhoneTransparencyMin;
                            // While leaning speeds, the target is capped at 1 −
                            // controlLeaningSpeedingMax × the leaning factor, clamped between the
                            // minimum and 1. Stronger leaning therefore dims the phone.
                            if (controlLeaningIsSpeeding) targetTransparency = Mathf.Min(targetTransparency, Mathf.Clamp(1 - (controlLeaningSpeedingMax) * GameInfo.ControlTapFreeTutorialPhoneTransparencyByLeaningSpeed, GameInfo.ControlTapFreeTutorialPhoneTransparencyMin, 1));
                            Game.TapFreeSelectPhoneContainer.LocalTransparency = Mathf.Lerp(Game.TapFreeSelectPhoneContainer.LocalTransparency, targetTransparency, PerformanceTime / 0.35f);
                        }
                        if (controlLeaningIsSpeedingMore && controlTutorialTimer2 < 0) controlTutorialTimer2 = 0;
                        // Subtracting time undoes the increment at the top of the loop, so the
                        // phone pulse holds still while leaning speeds more.
                        if (controlLeaningIsSpeedingMore) controlTutorialTimer -= time;
                        else if (!controlLeaningIsSpeeding) controlTutorialTimer2 -= time;
                        // Yes leaves tap free on. No, or IsTapFree already being false, turns it
                        // off and updates the checkbox. Each branch clears the interaction flags
                        // of the buttons it handles.
                        if (IsButtonReleasedOnce(Game.TapFreeSelectYesText))
                        {
                            ClearButtonInteractedOnce(Game.TapFreeSelectPhone);
                            ClearButtonInteractedOnce(Game.TapFreeSelectText);
                            ClearButtonInteractedOnce(Game.TapFreeSelectYesText);
                            controlTutorialAction = ControlTutorialActions.TapFreeSelectionEnd;
                        }
                        else if (IsButtonReleasedOnce(Game.TapFreeSelectNoText) || !IsTapFree)
                        {
                            ClearButtonInteractedOnce(Game.TapFreeSelectNoText);
                            IsTapFree = false;
                            SetCheckbox(Game.TapFreeButton, IsTapFree);
                            controlTutorialAction = ControlTutorialActions.TapFreeSelectionEnd;
                        }
                        break;

                    case ControlTutorialActions.TapFreeSelectionEnd:
                        // Entry hides the prompt buttons and sets the ControlTapFreeTutorial help
                        // mask. Each pass fades the background toward 0.
                        if (anyActionChanged) { HideTutorialButtons(false); GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlTapFreeTutorial); }
                        if (Game.HiderBG != null) Game.HiderBG.LocalTransparency = Mathf.Clamp01(Mathf.Lerp(Game.HiderBG.LocalTransparency, -0.05f, PerformanceTime / 1f));
                        // Moves on once none of the three prompt texts is visible, or after more
                        // than one second even if one still is.
                        if (!((IsButtonVisible(Game.TapFreeSelectText) || IsButtonVisible(Game.TapFreeSelectYesText) || IsButtonVisible(Game.TapFreeSelectNoText)) && controlTutorialTimer <= 1))
                        {
                            // The next state matches the current IsTapFree value.
                            controlTutorialAction = IsTapFree ? ControlTutorialActions.TapFreeShowButtonOn : ControlTutorialActions.TapFreeShowButtonOff;
                        }
                        break;

                    case ControlTutorialActions.TapFreeShowButtonOn:
                    case ControlTutorialActions.TapFreeShowButtonOff:
                        // The On state shows TextTapFreeOffText and the Off state shows
                        // TextTapFreeOnText. In both, the tap free button is enlarged.
                        if (anyActionChanged) { ShowText(Game.TapFreeBottomText, controlTutorialAction == ControlTutorialActions.TapFreeShowButtonOn ? GameInfo.TextTapFreeOffText : GameInfo.TextTapFreeOnText); PlaySound(GameInfo.SoundTutorialPopUp); SetButtonEnlarged(Game.TapFreeButton, true); }
                        if (Game.HiderBG != null) Game.HiderBG.LocalTransparency = Mathf.Clamp01(Mathf.Lerp(Game.HiderBG.LocalTransparency, -0.05f, PerformanceTime / 1f));
                        if (controlTutorialRealTimer % 2f < 0.5f) PulseButton(Game.TapFreeButton, GameInfo.UIButtonPulseLimit);
                        // Releasing the bottom text toggles tap free and returns to
                        // TapFreeSelectionEnd, which then picks the state for the new value.
                        if (IsButtonReleasedOnce(Game.TapFreeBottomText))
                        {
                            ClearButtonInteractedOnce(Game.TapFreeBottomText);
                            IsTapFree = !IsTapFree;
                            SetCheckbox(Game.TapFreeButton, IsTapFree);
                            controlTutorialAction = ControlTutorialActions.TapFreeSelectionEnd;
                        }
                        else if (controlTutorialTimer >= GameInfo.ControlTapFreeTutorialOnOffWait || IsTapFree != (controlTutorialAction == ControlTutorialActions.TapFreeShowButtonOn))
                        {
                            ClearButtonInteractedOnce(Game.TapFreeBottomText);
                            controlTutorialAction = ControlTutorialActions.TapFreeEnd;
                        }
                        break;

                    case ControlTutorialActions.TapFreeEnd:
                        // Lasts one pass only: hides the tutorial buttons and hands back to
                        // BackToNormal in the same call.
                        SetButtonEnlarged(Game.TapFreeButton, true);
                        HideTutorialButtons(true);
                        controlTutorialAction = ControlTutorialActions.BackToNormal;
                        break;

                    case ControlTutorialActions.ArrowKeysBegin:
                        // The arrow key tip runs only on desktop; elsewhere the state returns to
                        // BackToNormal at once.
                        if (!Globals.IsDesktop) { controlTutorialAction = ControlTutorialActions.BackToNormal; break; }
                        if (anyActionChanged) { HideButton(Game.TopText); }
                        if (!IsButtonVisible(Game.TopText) && controlTutorialTimer > 1) controlTutorialAction = ControlTutorialActions.ArrowKeys;
                        break;

                    case ControlTutorialActions.ArrowKeys:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextArrowKeysTutorial); PlaySound(GameInfo.SoundTutorialPopUp); }
                        // Once the text is fully visible, the show mask is set if IsHelp still
                        // reports it.
                        if (IsButtonFullVisible(Game.TopText) && GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialShow)) GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialShow);
                        // The tip ends when its text is hidden, on timeout, or when the used mask
                        // no longer reports IsHelp. The last two cases set both masks.
                        if (!IsButtonVisible(Game.TopText)) controlTutorialAction = ControlTutorialActions.ArrowKeysEnd;
                        else if (controlTutorialTimer >= GameInfo.ControlArrowKeysTutorialShowTime || !GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialUsed))
                        {
                            GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialShow);
                            GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialUsed);
                            controlTutorialAction = ControlTutorialActions.ArrowKeysEnd;
                        }
                        break;

                    case ControlTutorialActions.ArrowKeysEnd:
                        if (anyActionChanged) HideButton(Game.TopText);
                        // Leaves when the text is gone or after one second of real time.
                        if (!IsButtonVisible(Game.TopText) || controlTutorialRealTimer > 1) controlTutorialAction = ControlTutorialActions.BackToNormal;
                        break;

                    case ControlTutorialActions.SlidingBegin:
                        // When the ControlSlidingTutorial mask does not report IsHelp, the intro
                        // screen is skipped and waiting starts with the First movement.
                        if (!GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial)) { controlTutorialAction = ControlTutorialActions.SlidingWait; controlTutorialMovement = ControlTutorialMovements.First; }
                        else controlTutorialAction = ControlTutorialActions.SlidingFirst;
                        break;

                    case ControlTutorialActions.SlidingFirst:
                        // Entry shows the intro text, the 360 button and the play button over the
                        // background, and plays the pop-up sound.
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextSlidingTutorial); ShowButton(Game.Sliding360Button); ShowText(Game.TutorialPlayButton, GameInfo.TextRatingAskButton); if (Game.HiderBG != null) { Game.HiderBG.gameObject.SetActive(true); Game.HiderBG.LocalTransparency = 0; } PlaySound(GameInfo.SoundTutorialPopUp); }
                        if (Game.HiderBG != null) Game.HiderBG.LocalTransparency = Mathf.Clamp01(Mathf.Lerp(Game.HiderBG.LocalTransparency, 1.05f, PerformanceTime / 0.5f));

                        var buttonReleased = false;
                        if (IsButtonReleasedOnce(Game.TutorialPlayButton)) { ClearButtonInteractedOnce(Game.TutorialPlayButton); buttonReleased = true; }
                        // The play button closes the intro at any time. The 360 button closes it
                        // only after two seconds in the state, though its release is consumed
                        // either way.
                        if (IsButtonReleasedOnce(Game.Sliding360Button)) { ClearButtonInteractedOnce(Game.Sliding360Button); if (controlTutorialTimer >= 2) buttonReleased = true; }
                        if (buttonReleased)
                        {
							controlTutorialAction = ControlTutorialActions.SlidingFirstClosing;
                        }
                        break;

					case ControlTutorialActions.SlidingFirstClosing:
						if (anyActionChanged) { HideButton(Game.TopText); HideButton(Game.Sliding360Button); HideButton(Game.TutorialPlayButton); }
						// Closing happens in stages. First it waits for all three buttons to hide,
						// then it fades the background toward 0 and deactivates it. On a pass
						// where the background is inactive or absent, it goes to SlidingWait as
						// Controlled.
						if (IsButtonVisible(Game.TopText) || IsButtonVisible(Game.Sliding360Button) || IsButtonVisible(Game.TutorialPlayButton)) break;
						if (Game.HiderBG != null && Game.HiderBG.gameObject.activeSelf) { Game.HiderBG.LocalTransparency = Mathf.Clamp01(Mathf.Lerp(Game.HiderBG.LocalTransparency, -0.05f, PerformanceTime / 1f)); if (Game.HiderBG.LocalTransparency <= 0) Game.HiderBG.gameObject.SetActive(false); }
                        else { controlTutorialAction = ControlTutorialActions.SlidingWait; controlTutorialMovement = ControlTutorialMovements.Controlled; break; }
						break;
					
					case ControlTutorialActions.SlidingWait:
                        if (anyActionChanged) HideButton(Game.TopText);
                        // Nothing is decided until the top text has finished its hide action.
                        if (!Game.TopText.IsActionDone) break;

                        // anyIsHelp (whether the sliding mask reports IsHelp) and anyIsPack
                        // (whether the level comes from a TutorialFree package) choose among the
                        // wait times below.
                        var anyIsHelp = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial);
                        var anyIsPack = false;
                        if (CurrentLevel != null && CurrentLevel.Package.Type == BsPackageInfo.Types.TutorialFree) anyIsPack = true;

                        // A charged hint takes priority. While the first-hint mask reports IsHelp,
                        // the hint starts after ControlHintTutorialWaitFirst; otherwise it starts
                        // after the till-use wait, chosen by anyIsHelp.
                        if (controlHintAction == ControlHintActions.HintCharged)
                        {
                            if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst)) { if (controlHintTimer >= GameInfo.ControlHintTutorialWaitFirst) { controlTutorialAction = ControlTutorialActions.HintBegin; break; } }
                            else if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse))
                            {
                                var anyTime = anyIsHelp ? GameInfo.ControlHintTutorialWaitLaterTillUseOnHelp : GameInfo.ControlHintTutorialWaitLaterTillUse;
                                if (controlHintTimer >= anyTime)
                                {
                                    controlTutorialAction = ControlTutorialActions.HintBegin; break;
                                }
                            }
                        }

                        // The tap free prompt comes next when tap free is on and its mask reports
                        // IsHelp.
                        if (IsTapFree && GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlTapFreeTutorial))
                        {
                            controlTutorialAction = ControlTutorialActions.TapFreeBegin;
                        }
                        else
                        {
                            // The arrow key tip needs desktop, the used mask, and timer2 past
                            // ControlArrowKeysTutorialWaitFirst. It also needs a map that is not
                            // fitting or lerping to fit, with a fitting value of at least 0.1.
                            // Timer2 is used because player input caps the state timer below.
                            if (Globals.IsDesktop && GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialUsed) && controlTutorialTimer2 >= GameInfo.ControlArrowKeysTutorialWaitFirst && CurrentMap != null && !CurrentMap.IsFitting(-1) && !CurrentMap.IsLerpingToFit(-1) && CurrentMap.GetFittingValue(-1) >= 0.1f) controlTutorialAction = ControlTutorialActions.ArrowKeysBegin;

                            // The wait before the sliding hint depends on how the last hint ended:
                            // First, Controlled when input closed it, or Presented when it timed
                            // out. Any other movement leaves the wait at 0, so the check below
                            // passes at once.
                            var anyWaitTime = 0f;
                            if (controlTutorialMovement == ControlTutorialMovements.First) anyWaitTime = anyIsHelp ? GameInfo.ControlSpinTutorialWaitFirstOnHelp : anyIsPack ? GameInfo.ControlSpinTutorialWaitFirstOnTutorial : GameInfo.ControlSpinTutorialWaitFirst;
                            else if (controlTutorialMovement == ControlTutorialMovements.Controlled) anyWaitTime = anyIsHelp ? GameInfo.ControlSpinTutorialWaitControlledOnHelp : GameInfo.ControlSpinTutorialWaitControlled;
                            else if (controlTutorialMovement == ControlTutorialMovements.Presented) anyWaitTime = anyIsHelp ? GameInfo.ControlSpinTutorialWaitPresentedOnHelp : GameInfo.ControlSpinTutorialWaitPresented;

                            if (controlTutorialTimer >= anyWaitTime)
                            {
                                controlTutorialAction = ControlTutorialActions.SlidingShow;
                            }
                            else if ((controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) && (controlTutorialMovement != ControlTutorialMovements.First || !anyIsHelp)) { if (controlTutorialTimer > anyWaitTime / 2) controlTutorialTimer = anyWaitTime / 2; }
                        }
                        break;

                    case ControlTutorialActions.SlidingShow:
                        // Entry shows the sliding text; the hand animation for this state runs in
                        // the first switch.
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextSlidingTutorial); PlaySound(GameInfo.SoundTutorialPopUp); }
                        var anyHelp = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial);
                        // Input latches controlTutorialIsClosing, and the entry step in the first
                        // switch clears it.
                        if (controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) controlTutorialIsClosing = true;
                        var anyIsClosing = controlTutorialIsClosing;
                        // While the sliding mask reports IsHelp, input cannot close the hint
                        // before ControlTutorialShowTimeMinOnHelp. Closing by input records
                        // Controlled and a timeout records Presented, which picks the next wait in
                        // SlidingWait.
                        if (anyIsClosing && anyHelp && controlTutorialTimer <= GameInfo.ControlTutorialShowTimeMinOnHelp) anyIsClosing = false;
                        if (anyIsClosing) { controlTutorialAction = ControlTutorialActions.SlidingWait; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                        else if (controlTutorialTimer >= GameInfo.ControlTutorialShowTime) { controlTutorialAction = ControlTutorialActions.SlidingWait; controlTutorialMovement = ControlTutorialMovements.Presented; }
                        break;

                    case ControlTutorialActions.MLYBegin:
                        // Maps with at most one layer use the single-layer flow, starting from
                        // First. All others, including a null CurrentMap, use the first-layer
                        // flow.
                        if (CurrentMap != null && CurrentMap.Layers.Length <= 1) { controlTutorialAction = ControlTutorialActions.MLYWaitOneSelected; controlTutorialMovement = ControlTutorialMovements.First; }
                        else controlTutorialAction = ControlTutorialActions.MLYWaitFirstLayer;
                        break;

                    // Resting state of the multi-layer flow. It leaves only for the hint tutorial
                    // or the tap free prompt, and uses the plain till-use wait.
                    case ControlTutorialActions.MLYDone:
                        if (anyActionChanged) { HideButton(Game.TopText); }
                        if (controlHintAction == ControlHintActions.HintCharged)
                        {
                            if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst)) { if (controlHintTimer >= GameInfo.ControlHintTutorialWaitFirst) { controlTutorialAction = ControlTutorialActions.HintBegin; break; } }
                            else if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse)) { if (controlHintTimer >= GameInfo.ControlHintTutorialWaitLaterTillUse) { controlTutorialAction = ControlTutorialActions.HintBegin; break; } }
                        }
                        if (IsTapFree && GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlTapFreeTutorial)) controlTutorialAction = ControlTutorialActions.TapFreeBegin;
                        break;

                    // Single-layer flow: it goes to MLYDone as soon as a selector is ready. While
                    // one is selected, the same hint check and wait rules as SlidingWait apply,
                    // using the one-layer help mask.
                    case ControlTutorialActions.MLYWaitOneSelected:
                        if (anyActionChanged) HideButton(Game.TopText);
                        if (!Game.TopText.IsActionDone) break;
                        if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYDone;
                        else if (IsAnyLayerSelectorSelected())
                        {
                            var anyIsHelp2 = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlOneLayerYLockedTutorial);
                            var anyIsPack2 = false;
                            if (CurrentLevel != null && CurrentLevel.Package.Type == BsPackageInfo.Types.TutorialFree) anyIsPack2 = true;

                            if (controlHintAction == ControlHintActions.HintCharged)
                            {
                                if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialFirst)) { if (controlHintTimer >= GameInfo.ControlHintTutorialWaitFirst) { controlTutorialAction = ControlTutorialActions.HintBegin; break; } }
                                else if (GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse))
                                {
                                    var anyTime = anyIsHelp2 ? GameInfo.ControlHintTutorialWaitLaterTillUseOnHelp : GameInfo.ControlHintTutorialWaitLaterTillUse;
                                    if (controlHintTimer >= anyTime)
                                    {
                                        controlTutorialAction = ControlTutorialActions.HintBegin; break;
                                    }
                                }
                            }

                            var anyWaitTime2 = 0f;
                            if (controlTutorialMovement == ControlTutorialMovements.First) anyWaitTime2 = anyIsHelp2 ? GameInfo.ControlSpinTutorialWaitFirstOnHelp : anyIsPack2 ? GameInfo.ControlSpinTutorialWaitFirstOnTutorial : GameInfo.ControlSpinTutorialWaitFirst;
                            else if (controlTutorialMovement == ControlTutorialMovements.Controlled) anyWaitTime2 = anyIsHelp2 ? GameInfo.ControlSpinTutorialWaitControlledOnHelp : GameInfo.ControlSpinTutorialWaitControlled;
                            else if (controlTutorialMovement == ControlTutorialMovements.Presented) anyWaitTime2 = anyIsHelp2 ? GameInfo.ControlSpinTutorialWaitPresentedOnHelp : GameInfo.ControlSpinTutorialWaitPresented;

                            if (controlTutorialTimer >= anyWaitTime2)
                            {
                                controlTutorialAction = ControlTutorialActions.MLYShowOneSelected;
                            }
                            else if ((controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) && (controlTutorialMovement != ControlTutorialMovements.First || !anyIsHelp2)) { if (controlTutorialTimer > anyWaitTime2 / 2) controlTutorialTimer = anyWaitTime2 / 2; }
                        }
                        break;

                    case ControlTutorialActions.MLYShowOneSelected:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextMLYTutorialOneSelected); PlaySound(GameInfo.SoundTutorialPopUp); }
                        var anyHelp2 = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlOneLayerYLockedTutorial);
                        if (controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) controlTutorialIsClosing = true;
                        if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYDone;
                        else
                        {
                            var anyIsClosing2 = controlTutorialIsClosing;
                            if (anyIsClosing2 && anyHelp2 && controlTutorialTimer <= GameInfo.ControlTutorialShowTimeMinOnHelp) anyIsClosing2 = false;
                            if (anyIsClosing2) { controlTutorialAction = ControlTutorialActions.MLYWaitOneSelected; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                            else if (controlTutorialTimer >= GameInfo.ControlTutorialShowTime) { controlTutorialAction = ControlTutorialActions.MLYWaitOneSelected; controlTutorialMovement = ControlTutorialMovements.Presented; }
                        }
                        break;

                    case ControlTutorialActions.MLYWaitFirstLayer:
                        // On entry, if the multi-layer mask does not report IsHelp, the flow skips
                        // to MLYDone. Otherwise the first match wins: ready, then selected, then
                        // the show timeout, which is held back while a hint is moving.
                        if (anyActionChanged && !GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlMultiLayerYLockedTutorial)) controlTutorialAction = ControlTutorialActions.MLYDone;
                        else if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYShowFirstReady;
                        else if (IsAnyLayerSelectorSelected()) controlTutorialAction = ControlTutorialActions.MLYWaitFirstSelected;
                        else if (controlTutorialTimer >= GameInfo.ControlMLYTutorialWaitBeforeShow && !anyControlHintMoving) controlTutorialAction = ControlTutorialActions.MLYShowFirstLayer;
                        break;

                    case ControlTutorialActions.MLYShowFirstLayer:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextMLYTutorialFirstLayer); PlaySound(GameInfo.SoundTutorialPopUp); }
                        // Waits for the hand animation counter from the first switch to reach 0.5,
                        // and for no hint to be moving, before reacting to a selected or ready
                        // selector.
                        if (controlTutorialHandAnimationCounter >= 0.5f && !anyControlHintMoving)
                        {
                            if (IsAnyLayerSelectorSelected()) controlTutorialAction = ControlTutorialActions.MLYWaitFirstSelected;
                            else if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYWaitFirstReady;
                        }
                        break;

                    case ControlTutorialActions.MLYWaitFirstSelected:
                        if (anyActionChanged) HideButton(Game.TopText);
                        if (!Game.TopText.IsActionDone) break;
                        if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYShowFirstReady;
                        else if (IsAnyLayerSelectorSelected())
                        {
                            // Same wait rules as SlidingWait, using the multi-layer mask, but
                            // without the hint check.
                            var anyIsHelp3 = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlMultiLayerYLockedTutorial);
                            var anyIsPack3 = false;
                            if (CurrentLevel != null && CurrentLevel.Package.Type == BsPackageInfo.Types.TutorialFree) anyIsPack3 = true;

                            var anyWaitTime3 = 0f;
                            if (controlTutorialMovement == ControlTutorialMovements.First) anyWaitTime3 = anyIsHelp3 ? GameInfo.ControlSpinTutorialWaitFirstOnHelp : anyIsPack3 ? GameInfo.ControlSpinTutorialWaitFirstOnTutorial : GameInfo.ControlSpinTutorialWaitFirst;
                            else if (controlTutorialMovement == ControlTutorialMovements.Controlled) anyWaitTime3 = anyIsHelp3 ? GameInfo.ControlSpinTutorialWaitControlledOnHelp : GameInfo.ControlSpinTutorialWaitControlled;
                            else if (controlTutorialMovement == ControlTutorialMovements.Presented) anyWaitTime3 = anyIsHelp3 ? GameInfo.ControlSpinTutorialWaitPresentedOnHelp : GameInfo.ControlSpinTutorialWaitPresented;

                            if (controlTutorialTimer >= anyWaitTime3)
                            {
                                controlTutorialAction = ControlTutorialActions.MLYShowFirstSelected;
                            }
                            else if ((controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) && (controlTutorialMovement != ControlTutorialMovements.First || !anyIsHelp3)) { if (controlTutorialTimer > anyWaitTime3 / 2) controlTutorialTimer = anyWaitTime3 / 2; }
                            
                        }
                        break;

                    case ControlTutorialActions.MLYShowFirstSelected:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextMLYTutorialFirstSelected); PlaySound(GameInfo.SoundTutorialPopUp); }
                        var anyHelp3 = GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlMultiLayerYLockedTutorial);
                        if (controlTouch1IsDown || uiTouch1IsDown || controlLeaningIsSpeeding || anyControlHintMoving) controlTutorialIsClosing = true;
                        // A ready selector leads to MLYWaitFirstReady, which then shows the ready
                        // text. Closing and timeout return to MLYWaitFirstSelected, as in the
                        // sliding flow.
                        if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYWaitFirstReady;
                        else
                        {
                            var anyIsClosing3 = controlTutorialIsClosing;
                            if (anyIsClosing3 && anyHelp3 && controlTutorialTimer <= GameInfo.ControlTutorialShowTimeMinOnHelp) anyIsClosing3 = false;
                            if (anyIsClosing3) { controlTutorialAction = ControlTutorialActions.MLYWaitFirstSelected; controlTutorialMovement = ControlTutorialMovements.Controlled; }
                            else if (controlTutorialTimer >= GameInfo.ControlTutorialShowTime) { controlTutorialAction = ControlTutorialActions.MLYWaitFirstSelected; controlTutorialMovement = ControlTutorialMovements.Presented; }
                        }
                        break;

                    case ControlTutorialActions.MLYWaitFirstReady:
                        if (anyActionChanged) HideButton(Game.TopText);
                        if (!Game.TopText.IsActionDone) break;
                        if (IsAnyLayerSelectorReady()) controlTutorialAction = ControlTutorialActions.MLYShowFirstReady;
                        break;

                    case ControlTutorialActions.MLYShowFirstReady:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextMLYTutorialFirstReady); PlaySound(GameInfo.SoundTutorialPopUp); }
                        // This text stays for the shorter ControlTutorialShowFastTime, or until a
                        // hint moves.
                        if (controlTutorialTimer >= GameInfo.ControlTutorialShowFastTime || anyControlHintMoving) controlTutorialAction = ControlTutorialActions.MLYWaitNextLayer;
                        break;

                    case ControlTutorialActions.MLYWaitNextLayer:
                        if (anyActionChanged) HideButton(Game.TopText);
                        if (!Game.TopText.IsActionDone) break;
                        // Shows the next layer text while GetLayerSelector(false, false) finds a
                        // selector; otherwise the flow is done.
                        if (GetLayerSelector(false, false) != null) controlTutorialAction = ControlTutorialActions.MLYShowNextLayer;
                        else controlTutorialAction = ControlTutorialActions.MLYDone;
                        break;

                    case ControlTutorialActions.MLYShowNextLayer:
                        if (anyActionChanged) { ShowText(Game.TopText, GameInfo.TextMLYTutorialNextLayer); PlaySound(GameInfo.SoundTutorialPopUp); }
                        // Ends when GetLayerSelector(true, false) finds a selector, when
                        // IsControlReady(true) holds, when a hint moves, or on the show timeout.
                        if (GetLayerSelector(true, false) != null || IsControlReady(true) || anyControlHintMoving) controlTutorialAction = ControlTutorialActions.MLYDone;
                        else if (controlTutorialTimer >= GameInfo.ControlTutorialShowTime)
                        {
                            controlTutorialAction = ControlTutorialActions.MLYDone;
                        }
                        break;
                }

                // Later passes carry no time, so only the first pass advances timers and
                // animations.
                time = 0;
                // Another pass runs only if this one changed the action. That pass sees the
                // change, resets the timers and runs the entry steps of the new action.
                if (lastControlTutorialAction != controlTutorialAction) continue; else break;
            }
        }
    }
}
