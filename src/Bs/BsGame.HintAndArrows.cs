/*
 * Runs the per-frame state machines for the control hint button and for the on-screen arrow keys,
 * plus a helper that forwards actions to layer selectors. Both state machines follow the same
 * loop. Each call stores the requested state, and every state entered during that call starts with
 * its timer at zero and an isFirst pass. The loop keeps re-running the switch until a pass leaves
 * the state unchanged, so several transitions can chain within one call. Elapsed time is only
 * added on the first pass and only when the requested state equals the current one. Both machines
 * keep their state, timers and derived values in fields between calls.
 */
using UnityEngine;
using Union;
using Union.Common;

namespace Bs
{
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        #region ------ CONTROLHINTS ------
        
        /// <summary>
        /// Passing a state that differs from the current one discards the given time, because
        /// entering a state zeroes both the timer and newTime. With the same state, time is added
        /// to controlHintTimer before the switch runs.
        /// </summary>
        private void ProcessControlHint(ControlHintActions newControlHintAction, float time = 0.0f)
        {
            var lastControlHintAction    = controlHintAction;
            controlHintAction            = newControlHintAction;
            float newTime                = time;

            // The loop ends on the first pass whose case leaves controlHintAction unchanged. For
            // example, HintBegin moves to HintCharging, the next pass enters HintCharging and
            // stays there, and the loop exits.
            do
            {
                bool isFirst = false;
                if (lastControlHintAction != controlHintAction)
                {
                    if (xIsLog && (xLog & xLogs.Hint) != 0)
                        xPrintLog(xLogs.Hint, "ProcessControlHint").xPrintLog("new hint action:").xPrintLog(controlHintAction).xPrintLog(", last:").xPrintLog(lastControlHintAction).xPrintLog(", time:").xPrintLog(controlHintTimer).xPrintLn();
                    
                    lastControlHintAction = controlHintAction;
                    controlHintTimer      = 0.0f;
                    newTime               = 0.0f;
                    isFirst               = true;
                }

                // This runs before the switch, so the timer keeps growing even in branches that
                // later break early, such as while the map is fitting.
                controlHintTimer += newTime;
                switch (controlHintAction)
                {
                    // Off only hides the buttons on entry. No case in this method leaves Off, so
                    // it ends the loop until another state is requested.
                    case ControlHintActions.Off:
                        if (isFirst)
                        {
                            HideButton(Game.HintButton);
                            HideButton(Game.HintHelpButton);
                        }
                        break;

                    // Starting a hint cycle clears controlHintWasUsed, so the next charge uses the
                    // longer first-time wait ratio. It then falls straight through to HintCharging
                    // in the same call.
                    case ControlHintActions.HintBegin:
                        controlHintWasUsed = false;

                        HideButton(Game.HintButton);
                        HideButton(Game.HintHelpButton);

                        controlHintAction = ControlHintActions.HintCharging;
                        break;

                    case ControlHintActions.HintCharging:
                        // The charge target is recomputed on every entry, which includes returning
                        // here from HintCharged or HintMovingBegin. The timer starts from zero
                        // again each time.
                        if (isFirst)
                        {
                            if (ControlType == ControlTypes.Sliding)
                            {
                                // Wait time is the reference play time scaled by one of two
                                // ratios, chosen by whether a hint was already used. For example,
                                // a reference of 120 with a ratio of 0.5 gives a target of 60. The
                                // fitting limit sets the starting "best" fitting value that later
                                // progress is compared against.
                                controlHintTime               = GameInfo.BenefitSlidingReferencePlayTime * (controlHintWasUsed ? GameInfo.ControlSlidingHintWaitRatioBeforeShowAfterUsed : GameInfo.ControlSlidingHintWaitRatioBeforeShowFirst);
                                controlHintBestFittingReached = GameInfo.ControlSlidingHintFittingLimitToBack;
                            }
                            else if (ControlType == ControlTypes.MultiLayerYLocked)
                            {
                                controlHintTime               = GameInfo.BenefitMLYReferencePlayTime * (controlHintWasUsed ? GameInfo.ControlMLYHintWaitRatioBeforeShowAfterUsed : GameInfo.ControlMLYHintWaitRatioBeforeShowFirst);
                                controlHintBestFittingReached = GameInfo.ControlMLYHintFittingLimitToBack;
                            }
                            else
                            {
                                // Control types other than sliding and multi-layer Y-locked get no
                                // hint. The break skips the rest of this case, and the next loop
                                // pass enters Off.
                                controlHintAction = ControlHintActions.Off;
                                break;
                            }
                            if (Globals.IsDesktop) controlHintTime *= GameInfo.DesktopHintWaitRatioBeforeShow;

                            if (xIsLog && (xLog & xLogs.Hint) != 0)
                                xPrintLog(xLogs.Hint, "ProcessControlHint").xPrintLog("start to charging till:").xPrintLog(controlHintTime).xPrintLog(", fit limit to back:").xPrintLog(controlHintBestFittingReached).xPrintLn();

                            HideButton(Game.HintButton);
                            HideButton(Game.HintHelpButton);

                            // In test builds with fast complete or fast hint set, the target
                            // shrinks to 1 so the button shows almost immediately.
                            if (xIsGameTest)
                            {
                                if (xIsFastComplete || xIsFastHint) 
                                    controlHintTime = 1.0f;
                            }
                        }

                        if (IsPlayTimerHalted())
                            controlHintTime -= newTime;

                        // With no map or during fitting, charging stops here without checking the
                        // target. The timer has still advanced, so the button can appear right
                        // after this wait ends.
                        if (CurrentMap == null)
                            break;

                        if (CurrentMap.IsFitting() || CurrentMap.IsLerpingToFit()) 
                            break;

                        // A lower fitting value than the best seen so far counts as progress.
                        // Progress caps the timer at (1 − ControlHintTimeRatioToBack) of the
                        // target. For example, with a target of 60 and a ratio of 0.25 the cap is
                        // 45, so a timer at 50 drops back to 45 and 15 more seconds are needed.
                        float fitting = CurrentMap.GetFittingValue();
                        if (fitting < controlHintBestFittingReached)
                        {
                            controlHintBestFittingReached = fitting;

                            var limitDecreasings = controlHintTime * (1.0f - GameInfo.ControlHintTimeRatioToBack);
                            if (controlHintTimer >= limitDecreasings)
                                controlHintTimer = limitDecreasings;
                        }

                        // Once the timer reaches the target, the next pass enters HintCharged.
                        if (controlHintTimer >= controlHintTime)
                            controlHintAction = ControlHintActions.HintCharged;
                        
                        break;
                    
                    case ControlHintActions.HintCharged:
                        // On entry the hint button is shown and its earlier interaction flag is
                        // cleared. This way only a release made after the button appears counts.
                        if (isFirst)
                        {
                            ShowButton(Game.HintButton);
                            ClearButtonInteractedOnce(Game.HintButton);
                            PlaySound(GameInfo.SoundHintCharged);
                        }

                        // Any of these conditions sends the machine back to HintCharging. That
                        // re-entry resets the timer and recomputes the target, so the full wait
                        // starts over.
                        if (CurrentMap == null)
                            controlHintAction = ControlHintActions.HintCharging;

                        else if (CurrentMap.ColorsTransparency > GameInfo.ControlHidesButtonByColorsTransparency || CurrentMap.IsFitting() || CurrentMap.IsLerpingToFit())
                            controlHintAction = ControlHintActions.HintCharging;

                        else if (IsButtonReleasedOnce(Game.HintButton) || IsButtonReleasedOnce(Game.HintHelpButton))
                        {
                            ClearButtonInteractedOnce(Game.HintButton);
                            ClearButtonInteractedOnce(Game.HintHelpButton);

                            ++controlHintCounter;

                            controlHintAction = ControlHintActions.HintMovingBegin;
                        }
                        break;

                    case ControlHintActions.HintMovingBegin:
                        // On entry both buttons are hidden, and controlHintTime and
                        // controlHintTarget are reset.
                        if (isFirst)
                        {
                            HideButton(Game.HintButton);
                            HideButton(Game.HintHelpButton);

                            controlHintTime   = 0.0f;
                            controlHintTarget = Vector2.zero;
                        }
                        
                        // If this state is still active one second after entry, it returns to
                        // HintCharging.
                        if (controlHintTimer >= 1.0f)
                            controlHintAction = ControlHintActions.HintCharging;
                        
                        break;

                    case ControlHintActions.HintMoving:
                        // Entering HintMoving marks the hint tutorial as done and applies the
                        // benefit for using a hint. It also sets controlHintWasUsed, so the next
                        // charge uses the after-used wait ratio.
                        if (isFirst)
                        {
                            GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlHintTutorialTillUse);

                            ApplyUsingAHintOnBenefit();

                            controlHintWasUsed = true;
                        }

                        // The state ends 0.1 seconds after controlHintTime. It passes through
                        // HintMovingReady, which goes straight on to HintCharging in the same
                        // call.
                        if (controlHintTimer >= controlHintTime + 0.1f)
                            controlHintAction = ControlHintActions.HintMovingReady;
                        
                        break;
                    
                    case ControlHintActions.HintMovingReady:
                        controlHintAction = ControlHintActions.HintCharging;
                        break;
                }

                // Later passes of the loop add no time, so a chain of transitions cannot count the
                // same elapsed time twice.
                newTime = 0.0f;

            } while (lastControlHintAction != controlHintAction);
        }

        #endregion

        #region ------ CONTROLARROWS ------

        /// <summary>
        /// Does nothing until both the map and the arrows container exist. Z-sliding maps use the
        /// container's default position and scale. Other maps use the offset and scale set for the
        /// multi-layer mode.
        /// </summary>
        private void SetArrowsControl()
        {
            if (CurrentMap == null) return;
            if (Game.ArrowsContainerSprite == null) return;

            if (CurrentMap.IsZSliding)
            {
                Game.ArrowsContainerSprite.transform.localPosition = Vector3.zero;
                Game.ArrowsContainerSprite.transform.localScale    = Vector3.one;
            }
            else
            {
                Game.ArrowsContainerSprite.transform.localPosition = Game.ArrowsContainerOffsetOnMLY;
                Game.ArrowsContainerSprite.transform.localScale    = Vector3.one * Game.ArrowsContainerScaleOnMLY;
            }

            // Each arrow and the center get the normal button color, and their shadows get the
            // text background color. Any sprite that is missing is skipped, and each shadow is
            // only colored when its arrow exists.
            if (Game.ArrowsCenterSprite != null)
            {
                Game.ArrowsCenterSprite.Color = controlButtonNormalColor;
                if (Game.ArrowsCenterShadowSprite != null) Game.ArrowsCenterShadowSprite.Color = controlButtonTextBGColor;
            }
            if (Game.ArrowsLeftSprite != null)
            {
                Game.ArrowsLeftSprite.Color = controlButtonNormalColor;
                if (Game.ArrowsLeftShadowSprite != null) Game.ArrowsLeftShadowSprite.Color = controlButtonTextBGColor;
            }
            if (Game.ArrowsRightSprite != null)
            {
                Game.ArrowsRightSprite.Color = controlButtonNormalColor;
                if (Game.ArrowsRightShadowSprite != null) Game.ArrowsRightShadowSprite.Color = controlButtonTextBGColor;
            }
            if (Game.ArrowsUpSprite != null)
            {
                Game.ArrowsUpSprite.Color = controlButtonNormalColor;
                if (Game.ArrowsUpShadowSprite != null) Game.ArrowsUpShadowSprite.Color = controlButtonTextBGColor;
            }
            if (Game.ArrowsDownSprite != null)
            {
                Game.ArrowsDownSprite.Color = controlButtonNormalColor;
                if (Game.ArrowsDownShadowSprite != null) Game.ArrowsDownShadowSprite.Color = controlButtonTextBGColor;
            }
        }

        /// <summary>
        /// Same loop pattern as the hint machine. A changed state zeroes controlArrowsTimer and
        /// drops the given time, and the loop repeats until a pass leaves controlArrowsAction
        /// unchanged.
        /// </summary>
        private void ProcessControlArrows(ControlArrowsActions newControlArrowsAction, float time = 0.0f)
        {
            var lastControlArrowsAction    = controlArrowsAction;
            controlArrowsAction            = newControlArrowsAction;
            float newTime                  = time;

            do
            {
                bool isFirst = false;
                if (lastControlArrowsAction != controlArrowsAction)
                {
                    if (xIsLog && (xLog & xLogs.Control) != 0)
                        xPrintLog(xLogs.Control, "ProcessControlArrows").xPrintLog("new arrows action:").xPrintLog(controlArrowsAction).xPrintLog(", last:").xPrintLog(lastControlArrowsAction).xPrintLog(", time:").xPrintLog(controlArrowsTimer).xPrintLn();
                    
                    lastControlArrowsAction = controlArrowsAction;
                    controlArrowsTimer      = 0.0f;
                    newTime                 = 0.0f;
                    isFirst                 = true;
                }

                controlArrowsTimer += newTime;
                // The target transparencies start at each sprite's current value. A state that
                // does not assign a target therefore leaves that sprite where it is, and a missing
                // sprite counts as 0.
                float activeTransparency = Game.ArrowsSprite      != null ? Game.ArrowsSprite.LocalTransparency      : 0.0f;
                float centerTransparency = Game.ArrowsCenterSprite!= null ? Game.ArrowsCenterSprite.LocalTransparency: 0.0f;
                float leftTransparency   = Game.ArrowsLeftSprite  != null ? Game.ArrowsLeftSprite.LocalTransparency  : 0.0f;
                float rightTransparency  = Game.ArrowsRightSprite != null ? Game.ArrowsRightSprite.LocalTransparency : 0.0f;
                float upTransparency     = Game.ArrowsUpSprite    != null ? Game.ArrowsUpSprite.LocalTransparency    : 0.0f;
                float downTransparency   = Game.ArrowsDownSprite  != null ? Game.ArrowsDownSprite.LocalTransparency  : 0.0f;

                bool arrowsIsEnable      = false;
                bool isZSliding          = false;
                bool isMLY               = false;
                if (CurrentMap != null)
                {
                    // Arrows are enabled only in the listed sliding or MLY control actions, and
                    // MLY also needs more than one layer. They also need control interaction, no
                    // arrow-keys tutorial showing, no visible tutorial play button, and no fitting
                    // or lerp in progress.
                    isZSliding      = CurrentMap.IsZSliding && (controlAction == ControlActions.SlidingWaiting || controlAction == ControlActions.SlidingBegin || controlAction == ControlActions.SlidingTutorial || controlAction == ControlActions.SlidingAppear);
                    isMLY           = !CurrentMap.IsZSliding && CurrentMap.Layers.Length > 1 && (controlAction == ControlActions.MLYBegin || controlAction == ControlActions.MLYFirstWaiting || controlAction == ControlActions.MLYAppear || controlAction == ControlActions.MLYTutorial || controlAction == ControlActions.MLYLayers);
                    arrowsIsEnable  = IsControlInteracting && !GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialShow) && !IsButtonVisible(Game.TutorialPlayButton) && (isZSliding || isMLY) && !CurrentMap.IsFittingOrLerpingToFit();
                }

                // Shadows are multiplied by this value when they are updated. It is 1 for
                // Z-sliding and 0 otherwise, so shadows only appear in Z-sliding.
                float arrowsAppearLimit  = isZSliding ? 1.0f : 0.0f;
                bool isArrowOver         = false;
                // The touch counts as over the arrows when its distance from the center sprite is
                // within ArrowsRadius. It can only be true when arrows are enabled.
                if (arrowsIsEnable && Game.ArrowsCenterSprite != null)
                    isArrowOver = (controlTouch1Pos - (Vector2)Game.ArrowsCenterSprite.transform.position).magnitude <= Game.ArrowsRadius;

                switch(controlArrowsAction)
                {
                    // Off zeroes every target and the speed. When arrows become enabled, it moves
                    // to WaitingFirst on the next pass.
                    case ControlArrowsActions.Off:
                        centerTransparency = leftTransparency = rightTransparency = upTransparency = downTransparency = activeTransparency = 0.0f;
                        controlArrowControlSpeed = Vector2.zero;
                        if(arrowsIsEnable) controlArrowsAction = ControlArrowsActions.WaitingFirst;
                        break;

                    case ControlArrowsActions.WaitingFirst:
                        if(!arrowsIsEnable) controlArrowsAction = ControlArrowsActions.Off;
                        else
                        {
                            // Up and down arrows are only active in Z-sliding. MLY moves only
                            // sideways, so only left and right stay.
                            if (isFirst) 
                            {
                                if (Game.ArrowsDownSprite != null) Game.ArrowsDownSprite.gameObject.SetActive(isZSliding);
                                if (Game.ArrowsUpSprite   != null) Game.ArrowsUpSprite.gameObject.SetActive(isZSliding);
                            }
                            controlArrowControlSpeed = Vector2.zero;
                            activeTransparency = centerTransparency = leftTransparency = rightTransparency = upTransparency = downTransparency = 0.0f;
                            // The arrows stay hidden for the first second after becoming enabled,
                            // then become Active.
                            if (controlArrowsTimer >= 1.0f) controlArrowsAction = ControlArrowsActions.Active;
                        }
                        break;
                    
                    case ControlArrowsActions.WaitingAfterSwipe:
                        if(!arrowsIsEnable) controlArrowsAction = ControlArrowsActions.Off;
                        else
                        {
                            controlArrowControlSpeed = Vector2.zero;
                            activeTransparency = 0.0f;
                            leftTransparency = rightTransparency = upTransparency = downTransparency = centerTransparency = Game.ArrowsInactiveTransparency;

                            // Any touch restarts the 0.5-second wait. While dimmed, the arrows
                            // stay at the inactive level until the player stops touching, unless
                            // the arrow-keys tutorial forces them Active.
                            if (controlTouch1IsDown || uiTouch1IsDown) controlArrowsTimer = 0.0f;
                            if (controlArrowsTimer >= 0.5f || controlTutorialAction == ControlTutorialActions.ArrowKeys) controlArrowsAction = ControlArrowsActions.Active;
                        }
                        break;

                    case ControlArrowsActions.Active:
                    case ControlArrowsActions.Pulsing:
                        if(!arrowsIsEnable) controlArrowsAction = ControlArrowsActions.Off;
                        else
                        {
                            controlArrowControlSpeed = Vector2.zero;
                            activeTransparency = 1.0f;
                            // Active uses the fixed normal transparency. Pulsing adds a looping
                            // ratio, scaled by (pulse − over), to the normal level. The loop
                            // length is 1.5 in the arrow-keys tutorial and 3.0 otherwise, and it
                            // counts from zero because entering Pulsing resets the timer.
                            float realNormalTransparency = controlArrowsAction != ControlArrowsActions.Pulsing ? Game.ArrowsNormalTransparency : ((Toolkit.GetLoopRatio(controlArrowsTimer, controlTutorialAction == ControlTutorialActions.ArrowKeys ? 1.5f : 3.0f) * (Game.ArrowsPulseTransparency - Game.ArrowsOverTransparency)) + Game.ArrowsNormalTransparency);
                            leftTransparency = rightTransparency = upTransparency = downTransparency = centerTransparency = realNormalTransparency;

                            // Transitions are checked in order: hovering wins first. Then a touch
                            // elsewhere dims the arrows, except in the tutorial. Only Active moves
                            // to Pulsing, after CompleteSharePulseTime or at once in the tutorial.
                            if (isArrowOver) controlArrowsAction = ControlArrowsActions.Over;
                            else if ((controlTouch1IsDown || controlTouch2IsDown) && controlTutorialAction != ControlTutorialActions.ArrowKeys) controlArrowsAction = ControlArrowsActions.WaitingAfterSwipe;
                            else if (controlArrowsAction != ControlArrowsActions.Pulsing && (controlArrowsTimer >= GameInfo.CompleteSharePulseTime || controlTutorialAction == ControlTutorialActions.ArrowKeys)) controlArrowsAction = ControlArrowsActions.Pulsing;
                        }
                        break;

                    case ControlArrowsActions.Over:
                    case ControlArrowsActions.Control:
                        // Control keeps running while the finger is held down, even outside
                        // ArrowsRadius. It only drops back to Active when the touch is released
                        // away from the arrows.
                        if (!arrowsIsEnable) controlArrowsAction = ControlArrowsActions.Off;
                        else if (!controlTouch1IsDown && !isArrowOver) controlArrowsAction = ControlArrowsActions.Active;
                        else
                        {
                            activeTransparency = 1.0f;
                            centerTransparency = Game.ArrowsNormalTransparency;
                            leftTransparency = rightTransparency = upTransparency = downTransparency = Game.ArrowsNormalTransparency;

                            Vector2 arrowsPos        = controlTouch1Pos - (Vector2)Game.ArrowsCenterSprite.transform.position;
                            float arrowsLength       = arrowsPos.magnitude;
                            // Touches inside ArrowsCenterRadius produce no movement and highlight
                            // only the center.
                            if (arrowsLength >= Game.ArrowsCenterRadius)
                            {
                                Vector2 arrowsNormal     = arrowsPos / Game.ArrowsRadius;
                                // Power ramps linearly from the center radius to the force radius
                                // and is clamped to 0..1. For example, with a center radius of 20,
                                // a force radius of 80 and a touch 50 away, (50 − 20) / 60 gives
                                // 0.5.
                                float powerRatio         = Mathf.Clamp01((arrowsLength - Game.ArrowsCenterRadius) / (Game.ArrowsForceRadius - Game.ArrowsCenterRadius));
                                // In Z-sliding a component within ±yLimit is treated as dead zone
                                // and zeroed. Otherwise the matching arrow is highlighted. MLY has
                                // a zero limit on x and always zeroes y, so only left and right
                                // can drive it.
                                float yLimit             = isZSliding ? Game.ArrowsCenterRadius : 0.0f;
                                if (isArrowOver || controlTouch1IsDown)
                                {
                                    if (arrowsNormal.x < -yLimit) leftTransparency = Game.ArrowsOverTransparency;
                                    else if (arrowsNormal.x > yLimit) rightTransparency = Game.ArrowsOverTransparency;
                                    else arrowsNormal.x = 0.0f;

                                    if (isMLY) arrowsNormal.y = 0.0f;
                                    else if (arrowsNormal.y < -yLimit) downTransparency = Game.ArrowsOverTransparency;
                                    else if (arrowsNormal.y > yLimit) upTransparency = Game.ArrowsOverTransparency;
                                    else arrowsNormal.y = 0.0f;
                                }
                                
                                if (controlTouch1IsDown)
                                {
                                    // Speed points opposite to the touch offset, along the kept
                                    // axes, with the ramped power as its length. It is only set
                                    // while the touch is held. A hover without touch highlights
                                    // the arrows but gives zero speed.
                                    controlArrowControlSpeed = arrowsNormal.normalized * -powerRatio;
                                    centerTransparency = Game.ArrowsOverTransparency;
                                }
                                else controlArrowControlSpeed = Vector2.zero;
                            }
                            else
                            {
                                controlArrowControlSpeed = Vector2.zero;
                                centerTransparency = Game.ArrowsOverTransparency;
                            }

                            // Pressing while hovering moves Over to Control and records that the
                            // arrow-keys tutorial was used. Releasing returns Control to Over.
                            if (isArrowOver && controlTouch1IsDown && controlArrowsAction == ControlArrowsActions.Over)
                            {
                                if (controlTutorialAction == ControlTutorialActions.ArrowKeys) GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialUsed);
                                controlArrowsAction = ControlArrowsActions.Control;
                            }
                            else if (!controlTouch1IsDown) controlArrowsAction = ControlArrowsActions.Over;
                        }
                        break;
                }
                // Each sprite eases from its current transparency toward its target, using the
                // appear and disappear times and this pass's elapsed time. The container object is
                // deactivated once its transparency reaches 0. Each shadow follows its arrow,
                // scaled by arrowsAppearLimit.
                if (Game.ArrowsSprite       != null) { float arrowsTransparency = Toolkit.ValueTo(Game.ArrowsSprite.LocalTransparency, activeTransparency, GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); Game.ArrowsSprite.gameObject.SetActive(arrowsTransparency > 0.0f); Game.ArrowsSprite.LocalTransparency = arrowsTransparency; }
                if (Game.ArrowsCenterSprite != null) { Game.ArrowsCenterSprite.LocalTransparency = Toolkit.ValueTo(Game.ArrowsCenterSprite.LocalTransparency, centerTransparency, GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); if (Game.ArrowsCenterShadowSprite != null) Game.ArrowsCenterShadowSprite.LocalTransparency = Game.ArrowsCenterSprite.LocalTransparency * arrowsAppearLimit; }
                if (Game.ArrowsLeftSprite   != null) { Game.ArrowsLeftSprite.LocalTransparency   = Toolkit.ValueTo(Game.ArrowsLeftSprite.LocalTransparency  , leftTransparency  , GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); if (Game.ArrowsLeftShadowSprite   != null) Game.ArrowsLeftShadowSprite.LocalTransparency   = Game.ArrowsLeftSprite.LocalTransparency   * arrowsAppearLimit; }
                if (Game.ArrowsRightSprite  != null) { Game.ArrowsRightSprite.LocalTransparency  = Toolkit.ValueTo(Game.ArrowsRightSprite.LocalTransparency , rightTransparency , GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); if (Game.ArrowsRightShadowSprite  != null) Game.ArrowsRightShadowSprite.LocalTransparency  = Game.ArrowsRightSprite.LocalTransparency  * arrowsAppearLimit; }
                if (Game.ArrowsUpSprite     != null) { Game.ArrowsUpSprite.LocalTransparency     = Toolkit.ValueTo(Game.ArrowsUpSprite.LocalTransparency    , upTransparency    , GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); if (Game.ArrowsUpShadowSprite     != null) Game.ArrowsUpShadowSprite.LocalTransparency     = Game.ArrowsUpSprite.LocalTransparency     * arrowsAppearLimit; }
                if (Game.ArrowsDownSprite   != null) { Game.ArrowsDownSprite.LocalTransparency   = Toolkit.ValueTo(Game.ArrowsDownSprite.LocalTransparency  , downTransparency  , GameInfo.ControlMLYButtonAppearTime, GameInfo.ControlMLYButtonDisappearNormalTime, newTime); if (Game.ArrowsDownShadowSprite   != null) Game.ArrowsDownShadowSprite.LocalTransparency   = Game.ArrowsDownSprite.LocalTransparency   * arrowsAppearLimit; }
                
                // Zeroed so that passes after a transition add no more time to the timer or the
                // easing.
                newTime = 0.0f;
            } while (lastControlArrowsAction != controlArrowsAction);
        }

        #endregion

        #region ------ LAYER SELECTOR ------
        
        /// <summary>
        /// A negative layerIndex, the default, applies the action to every selector. Otherwise only
        /// selectors whose LayerIndex matches receive it.
        /// </summary>
        private void SetActionOnLayerSelectors(BsGameLayerSelector.Actions newAction, int layerIndex = -1)
        {
            foreach(var i in controlMLLayerSelectors)
            {
                if(layerIndex < 0 || layerIndex == i.LayerIndex) ProcessActionOnLayerSelector(i, newAction);
            }
        }

        #endregion
    }
}
