/*
 * Runs the per-frame control step: it picks which map layer is being slid, reads touch, mouse,
 * arrow keys and a second touch into per-frame drag samples, and turns them into a drag speed.
 * That speed comes from live dragging, from coasting down, or from accelerometer leaning, and a
 * moving hint can override it. The result is stored on the active layer selector or on the game,
 * and the map layers are then slid and fitted. Frames share state through the control* fields:
 * previous touch positions and down flags, a ring buffer of drag moves and times, and leaning
 * timers. Because each call shifts the current touch values into the "last" fields and uses
 * PerformanceTime as the frame time, it must run exactly once per frame.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
	public partial class BsGame : LoadableComponent, BsPerformanceListener
	{
		/// <summary>
		/// Reads input, updates the drag ring buffer, computes dragSpeed, and then applies the
		/// resulting movement through CurrentMap.SlideLayers and FitLayers.
		/// </summary>
		private void UpdateControl()
		{
			// FIND MIN & MAX:

			bool isSliding = false;

			// -1 means no layer; minIndex is the layer actually sliding and maxIndex is the
			// candidate to select once a drag starts. Both use LayerIndex - 1 so they address
			// CurrentMap.Layers directly.
			int minIndex = -1;
			BsGameLayerSelector minSelector = null;
			int maxIndex = -1;
			BsGameLayerSelector maxSelector = null;

			// With no control type the indices stay -1 and isSliding stays false, so the speed can
			// only cool down further on.
			if (ControlType == ControlTypes.NotSelected)
			{
			}
			else if (ControlType == ControlTypes.Sliding)
			{
				isSliding = true;
				// Sliding moves all layers together, so layer 0 acts as the sliding index.
				maxIndex = minIndex = 0;
			}
			else if (ControlType == ControlTypes.MultiLayerYLocked)
			{
				// Only the first selector in a selected state counts, because the loop breaks on
				// it.
				foreach (BsGameLayerSelector selector in controlMLLayerSelectors)
				{
					if (selector.Action == BsGameLayerSelector.Actions.Selected || selector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
					{
						isSliding = true;
						minIndex = selector.LayerIndex - 1;
						minSelector = selector;
						break;
					}
				}
				maxIndex = minIndex;
				maxSelector = minSelector;
				// When nothing is selected yet, the first selector in a FirstAppear, Normal or
				// Over state becomes the candidate that a drag, a lean or a hint will select.
				if ((maxIndex < 0) && (controlMLLayerSelectors.Length > 0))
				{
					foreach (BsGameLayerSelector selector in controlMLLayerSelectors)
					{
						if (selector.Action == BsGameLayerSelector.Actions.FirstAppear || selector.Action == BsGameLayerSelector.Actions.Normal || selector.Action == BsGameLayerSelector.Actions.Over)
						{
							maxIndex = selector.LayerIndex - 1;
							maxSelector = selector;
							break;
						}
					}
				}
			}
			else
				throw new UnityException("Not implemented!");

			// KEYS ARROW, TOUCH AND MOUSE:

			bool isMouseFreezed = false;

			if (IsControlInteracting)
			{
				var cam = (OrthoCamera)Globals.Current.MainCamera;
				if (cam != null)
				{
					Vector2 pos;
					bool isInScreen;
					bool isDown;
					bool isInBorders;
					{
						Vector2 touch = cam.Touch1Pos;
						Rect screenRect = cam.TouchScreenRect;
						isInScreen = screenRect.Contains(touch);
						pos = cam.TouchToWorldPoint(touch);
						isDown = cam.Touch1IsDown;
						float borderRatio = GameInfo.DesktopTouchBorderRatio;
						// True when the touch lies within borderRatio of any edge; with width 1000
						// and ratio 0.05, that is x < 50 or x > 950.
						isInBorders = (touch.x < screenRect.x + screenRect.width * borderRatio) || (touch.y < screenRect.y + screenRect.height * borderRatio) || (touch.x > screenRect.x + screenRect.width * (1f - borderRatio)) || (touch.y > screenRect.y + screenRect.height * (1f - borderRatio));
					}
					// The current values move into the "last" fields before they are overwritten;
					// without this order the per-frame move computed later would always be zero.
					controlTouch1WasDown = controlTouch1IsDown;
					controlTouch1LastPos = controlTouch1Pos;
					// On desktop, a held mouse button still counts as down outside the touch rect,
					// so drags that leave the rect keep going.
					controlTouch1IsDown = isDown && (isInScreen || Globals.IsDesktop);
					controlTouch1Pos = pos;
					if (Globals.IsDesktop)
					{
						// In fullscreen, a pointer resting in the border band blocks the live-drag
						// branch of the speed calculation below.
						isMouseFreezed = Screen.fullScreen && isInBorders;

						// X is divided by the aspect ratio; with aspect 2 and a Y ratio of 0.1
						// this gives (0.05, 0.1).
						Vector2 mouseSpeedBorderRatio = new Vector2(GameInfo.DesktopMouseSpeedBorderRatioY / cam.AspectRatio, GameInfo.DesktopMouseSpeedBorderRatioY);
						bool isKeysPressed = false;
						float keysAxesRatio = 1f;
						Vector2 axes = Vector2.zero;
						bool isStopControlByTouch2 = false;

						// On desktop a held second touch works as an analog stick.
						// controlTouch2Pos still holds last frame's value here, because touch 2 is
						// only refreshed further down.
						if (controlTouch2IsDown)
						{
							float arrowKeysControlSpeedLimit = 4f;
							float arrowKeysControlOffset = 0.5f;

							// Dead Zone Rescaling
							{
								axes = new Vector2(controlTouch2Pos.x, controlTouch2Pos.y);
								if (Mathf.Abs(axes.x) < arrowKeysControlOffset)
								{
									axes.x = 0f;
								}
								else
								{
									// Subtracts the 0.5 dead zone and scales by the 4 limit: x =
									// 2.5 gives 2.0 / 4 = 0.5, x = 4.5 gives 1.0, and x = -1 gives
									// -0.125.
									axes.x = Mathf.Clamp((axes.x - Mathf.Sign(axes.x) * arrowKeysControlOffset) / arrowKeysControlSpeedLimit, -1f, 1f);
								}

								if (Mathf.Abs(axes.y) < arrowKeysControlOffset)
								{
									axes.y = 0f;
								}
								else
								{
									axes.y = Mathf.Clamp((axes.y - Mathf.Sign(axes.y) * arrowKeysControlOffset) / arrowKeysControlSpeedLimit, -1f, 1f);
								}
							}

							// The stick's magnitude is passed to SpeedUpAndDown as keysAxesRatio;
							// values at or below 0.001 count as no input.
							keysAxesRatio = axes.magnitude;
							if (keysAxesRatio <= 0.001f)
							{
								keysAxesRatio = 0f;
								axes = Vector2.zero;
							}
							else
							{
								isKeysPressed = true;
							}

							isStopControlByTouch2 = true;
						}
						else if (!controlTouch1IsDown)
						{
							// Arrow keys are read only while touch 1 is up. When both keys of a
							// pair are held, the later check wins (Right over Left, Down over Up).
							// The signs are inverted because the synthetic drag below moves
							// opposite to the speed.
							if (Input.GetKey(KeyCode.LeftArrow))
							{
								axes.x = +1f;
							}
							if (Input.GetKey(KeyCode.RightArrow))
							{
								axes.x = -1f;
							}
							if (Input.GetKey(KeyCode.UpArrow))
							{
								axes.y = -1f;
							}
							if (Input.GetKey(KeyCode.DownArrow))
							{
								axes.y = +1f;
							}

							if (axes != Vector2.zero)
							{
								if (controlTutorialAction == ControlTutorialActions.ArrowKeys)
								{
									GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlArrowKeysTutorialUsed);
								}

								// Normalizing keeps diagonals from being faster: (1, 1) becomes
								// about (0.707, 0.707).
								axes = axes.normalized;
								isKeysPressed = true;
							}
						}
						// With contol
						else if (controlArrowsAction == ControlArrowsActions.Control)
						{
							axes = controlArrowControlSpeed;
							keysAxesRatio = controlArrowControlSpeed.magnitude;
							isKeysPressed = true;
						}
						// With mouse
						else
						{
							// A real mouse drag discards any key momentum.
							controlArrowKeysSpeed = Vector2.zero;
						}

						controlArrowKeysSpeed = Toolkit.SpeedUpAndDown(controlArrowKeysSpeed, axes, GameInfo.DesktopArrowKeysSpeedUp, GameInfo.DesktopArrowKeysSpeedDown, Time.deltaTime, keysAxesRatio, isStopControlByTouch2);

						// This injects a synthetic drag. Touch 1 is forced down, and the last
						// position is offset so that pos - lastPos equals -speed * scale *
						// deltaTime. The drag-rect flag is set so the drag check below passes. A
						// touch that is not really down gets position zero as a fixed origin.
						if (controlArrowKeysSpeed != Vector2.zero || isKeysPressed)
						{
							if (!controlTouch1IsDown)
							{
								controlTouch1Pos = Vector2.zero;
							}

							controlTouch1IsDown = true;
							float sensitiveMultiplierBySliding = CurrentMap != null ? (CurrentMap.IsZSliding ? GameInfo.DesktopSlidingArrowKeysSpeedRatioToMouseSpeedBorderRatio : GameInfo.DesktopMLYArrowKeysSpeedRatioToMouseSpeedBorderRatio) : GameInfo.DesktopSlidingArrowKeysSpeedRatioToMouseSpeedBorderRatio;
							controlTouch1LastPos = controlTouch1Pos + Vector2.Scale(controlArrowKeysSpeed, mouseSpeedBorderRatio * sensitiveMultiplierBySliding * Time.deltaTime);
							controlTouch1WasPressedDownInDragRect = true;
						}
					}
					else
					{
						// Non-desktop platforms never keep key or arrow-control speeds.
						controlArrowKeysSpeed = Vector2.zero;
						controlArrowControlSpeed = Vector2.zero;
					}

					if (xIsGameTest && xCaptureMouseFade > 0f && controlTouch1IsDown && controlTouch1WasDown)
					{
						// In game tests the position eases toward the new value; with fade 10 and
						// deltaTime 0.016, it covers 16% of the gap from the last position.
						controlTouch1Pos = Vector2.Lerp(controlTouch1LastPos, controlTouch1Pos, xCaptureMouseFade * Time.deltaTime);
					}

					// On mobile, the first frame of a touch sets last equal to current, so no jump
					// is made from a stale position. While up, the position rests at
					// Mobile_TouchPosWhileUp.
					if (Globals.IsMobile && !controlTouch1WasDown)
					{
						if (!controlTouch1IsDown)
						{
							controlTouch1Pos = GameInfo.Mobile_TouchPosWhileUp;
						}
						controlTouch1LastPos = controlTouch1Pos;
					}

					// TOUCH 2:

					Vector2 pos2;
					bool isDown2;
					{
						Vector2 touch = cam.Touch2Pos;
						pos2 = cam.TouchToWorldPoint(touch);
						isDown2 = cam.Touch2IsDown;
					}

					controlTouch2WasDown = controlTouch2IsDown;
					controlTouch2LastPos = controlTouch2Pos;
					// isInScreen here is the value computed from touch 1 above.
					controlTouch2IsDown = isDown2 && isInScreen;
					controlTouch2Pos = pos2;
					if (Globals.IsMobile && !controlTouch2WasDown)
					{
						if (!controlTouch2IsDown)
						{
							controlTouch2Pos = GameInfo.Mobile_TouchPosWhileUp;
						}
						controlTouch2LastPos = controlTouch2Pos;
					}

					// Any touch ends idle mode and tells the map an interaction took place.
					if (controlTouch1IsDown || controlTouch2IsDown)
					{
						StopIdle();
						NoticeMapAboutGameInteractionWasHappened();
					}
				}

				// DRAG

				ApplyDraggingIsGoingOn(false, controlArrowKeysSpeed != Vector2.zero || controlArrowsAction == ControlArrowsActions.Control);

				// A drag needs touch 1 down in this frame and the previous one, and the drag-rect
				// flag set either elsewhere or by the key input above.
				bool isDragging = controlTouch1WasPressedDownInDragRect && controlTouch1WasDown && controlTouch1IsDown;

				if (isDragging)
				{
					// Dragging with no active layer selects the candidate; if the selector
					// accepts, it becomes the active sliding layer for this frame.
					if (!isSliding && maxIndex >= 0)
					{
						ProcessActionOnLayerSelector(maxSelector, BsGameLayerSelector.Actions.Selected);
						if (maxSelector.Action == BsGameLayerSelector.Actions.Selected || maxSelector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
						{
							isSliding = true;
							minIndex = maxIndex;
							minSelector = maxSelector;
						}
					}
				}

				if (isDragging)
				{
					// Advances the ring buffer before writing, so controlDragFrameIndex always
					// points at the newest sample.
					controlDragFrameIndex = (controlDragFrameIndex + 1) % controlDragFrameMoves.Length;
					Vector2 move = controlTouch1Pos - controlTouch1LastPos;
					{
						float moveMax = isSliding ? (CurrentMap.IsZSliding ? GameInfo.ControlSlidingDragMovementMax : GameInfo.ControlMLYDragMovementMax) : GameInfo.ControlMLYDragMovementMax;
						float moveCurrent = move.magnitude;
						if (moveCurrent > moveMax)
						{
							// Over-long moves keep their direction: (3, 4) with a max of 2 becomes
							// (1.2, 1.6).
							move *= moveMax / moveCurrent;
						}
						float perfTime = PerformanceTime;
						// The floor on frame time stops a very short frame from producing a huge
						// speed when moves are divided by time.
						if (perfTime < GameInfo.ControlDragMovementTimeMin) perfTime = GameInfo.ControlDragMovementTimeMin;
						controlDragFrameMoves[controlDragFrameIndex] = move;
						controlDragFrameTimes[controlDragFrameIndex] = perfTime;
					}
				}
				else
				{
					// Clearing the buffer when not dragging lets the next drag start without old
					// samples.
					for (int l = 0; l < controlDragFrameMoves.Length; l++)
					{
						controlDragFrameMoves[l] = Vector2.zero;
						controlDragFrameTimes[l] = 0f;
					}
					controlDragFrameIndex = 0;
				}
			}

			// PROCESSING

			ProcessControl(controlAction, PerformanceTime);

			//---

			Vector2 dragSpeed;

			// The speed carried over from earlier frames belongs to the active selector, or to the
			// game if there is none.
			if (minSelector != null)
			{
				dragSpeed = minSelector.ControlDragSpeed;
			}
			else
			{
				dragSpeed = controlDragSpeed;
			}

			Vector2 dragSpeedDrop = Vector2.zero;

			bool isControlHintTypeOfMoving = (controlHintAction == ControlHintActions.HintMoving || controlHintAction == ControlHintActions.HintMovingBegin);

			if (controlTouch1WasDown && !controlTouch2IsDown)
			{
				CallibrateLeaning();
			}

			controlLeaningIsControlling = false;
			controlLeaningSpeedingValue = Vector2.zero;

			// This loop always ends in a break, so it acts as a block that later steps can leave
			// early.
			for (; ; )
			{
				// Live drag speed is a weighted sum of moves over a weighted sum of times, newest
				// sample first, with the weight multiplied by ControlDragFrameRatio at each step;
				// with ratio 0.5 and three samples the weights are 1, 0.5 and 0.25.
				if (IsControlInteracting && controlTouch1IsDown && isSliding && !isControlHintTypeOfMoving && !isMouseFreezed)
				{
					Vector2 dragMove = Vector2.zero;
					float dragTime = 0f;
					float dragFactor = 1f;
					for (int t = 0; t < controlDragFrameMoves.Length; t++)
					{
						// The index wraps backward: index 0, t = 1 and length 4 give (0 - 1 + 4) %
						// 4 = 3.
						int index = (controlDragFrameIndex - t + controlDragFrameMoves.Length) % controlDragFrameMoves.Length;
						dragMove += controlDragFrameMoves[index] * dragFactor;
						dragTime += controlDragFrameTimes[index] * dragFactor;
						dragFactor *= GameInfo.ControlDragFrameRatio;
					}
					if (dragTime > 0f)
					{
						dragSpeed = dragMove / dragTime;
					}
					else
					{
						dragSpeed = Vector2.zero;
					}

					// Low Speed

					float dragSpeedRatio = dragSpeed.magnitude;

					float lowSpeedRatio = 1f;

					float lowSpeedMin =  CurrentMap.IsZSliding ? GameInfo.ControlSlidingDragLowSpeed         : GameInfo.ControlMLYDragLowSpeed;
					float lowSpeedMax =  CurrentMap.IsZSliding ? GameInfo.ControlSlidingDragLowRatio         : GameInfo.ControlMLYDragLowRatio;
					float highSpeedMin = CurrentMap.IsZSliding ? GameInfo.ControlSlidingDragHighSpeed        : GameInfo.ControlMLYDragHighSpeed;
					float highSpeedMax = CurrentMap.IsZSliding ? GameInfo.ControlSlidingDragHighRatio        : GameInfo.ControlMLYDragHighRatio;

					// The gain is the Low ratio below the low speed, the High ratio above the high
					// speed, and linear between; with low (1, 0.5) and high (3, 1.5), speed 2
					// gives 0.5 + 1.0 * 0.5 = 1.0.
					if (dragSpeedRatio <= lowSpeedMin)
					{
						lowSpeedRatio = lowSpeedMax;
					}
					else if (dragSpeedRatio >= highSpeedMin)
					{
						lowSpeedRatio = highSpeedMax;
					}
					else
					{
						lowSpeedRatio = lowSpeedMax + (highSpeedMax - lowSpeedMax) * ((dragSpeedRatio - lowSpeedMin) / (highSpeedMin - lowSpeedMin));
					}

					dragSpeed *= lowSpeedRatio;

					break;
				}
				else
				{
					float dragSpeedRatio = dragSpeed.magnitude;

					float slowSpeedRatio;

					// The decay time T runs from CoolDownTime up to HighSpeedTime as speed rises.
					// If the two speed thresholds are not ascending, T is the base time, which
					// also avoids a zero or negative divisor.
					if (dragSpeedRatio <= GameInfo.ControlDragCoolDownSpeed || GameInfo.ControlDragCoolDownSpeed >= GameInfo.ControlDragCoolDownHighSpeed)
					{
						slowSpeedRatio = GameInfo.ControlDragCoolDownTime;
					}
					else
					{
						float r = Mathf.Clamp01((dragSpeedRatio - GameInfo.ControlDragCoolDownSpeed) / (GameInfo.ControlDragCoolDownHighSpeed - GameInfo.ControlDragCoolDownSpeed));
						slowSpeedRatio = r * (GameInfo.ControlDragCoolDownHighSpeedTime - GameInfo.ControlDragCoolDownTime) + GameInfo.ControlDragCoolDownTime;
					}

					// Each frame multiplies the speed by 1 - dt/T; T = 0.5 and dt = 0.02 give
					// 0.96, and speeds below CoolDownLimit snap to zero.
					dragSpeed *= Mathf.Clamp01(1f - PerformanceTime / slowSpeedRatio);

					if (dragSpeed.magnitude <= GameInfo.ControlDragCoolDownLimit)
					{
						dragSpeed = Vector2.zero;
					}
				}

				// Leaning only drives the drag when taps are free, the accelerometer is on, a map
				// is loaded, no touch is down, and the sliding layer is not lerping to fit.
				if (!IsTapFree || !isAccelerometerEnabled || CurrentMap == null || controlTouch1IsDown || uiTouch1IsDown || (isSliding && CurrentMap.IsLerpingToFit(minIndex)))
				{
					break;
				}

				controlLeaningIsControlling = true;

				Vector2 lLast = LeaningLast;
				Vector2 lCurrent = LeaningCurrent;

				// Lean beyond an offset maps to 0..1 before ExpRatio: |x| = 0.2 with offset 0.1
				// gives 0.6 - 0.1 = 0.5.
				controlLeaningSpeedingValue.x = Mathf.Clamp01(Mathf.Abs(lCurrent.x) * 3f - Accelerometer.LeaningDragSpeedScaleByLeaningOffset);
				controlLeaningSpeedingValue.x = Toolkit.ExpRatio(controlLeaningSpeedingValue.x, 1f, 0.75f);
				if (!CurrentMap.IsYLocked)
				{
					controlLeaningSpeedingValue.y = Mathf.Clamp01(Mathf.Abs(lCurrent.y) * 3f - Accelerometer.LeaningDragSpeedScaleByLeaningOffset);
					controlLeaningSpeedingValue.y = Toolkit.ExpRatio(controlLeaningSpeedingValue.y, 1f, 0.75f);
				}
				else
				{
					controlLeaningSpeedingValue.y = 0f;
				}

				// This selects the candidate layer and updates minIndex for the fit and hint code.
				// isSliding is not changed here, so the check below still ends leaning for this
				// frame.
				if (controlLeaningIsSpeedingMore && (!isSliding && maxIndex >= 0))
				{
					ProcessActionOnLayerSelector(maxSelector, BsGameLayerSelector.Actions.Selected);
					if (maxSelector.Action == BsGameLayerSelector.Actions.Selected || maxSelector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
					{
						minIndex = maxIndex;
						minSelector = maxSelector;
					}
				}

				if (!isSliding)
				{
					controlLeaningIsControlling = false;
					controlLeaningSpeedingValue = Vector2.zero;
					controlLeaningTimer = 0f;
					controlLeaningPauseRatio = 0f;
					break;
				}

				// Leaning Pause
				if (Mathf.Abs(lCurrent.x - lLast.x) <= Accelerometer.LeaningPauseByLeaningOffset && Mathf.Abs(lCurrent.y - lLast.y) <= Accelerometer.LeaningPauseByLeaningOffset)
				{
					controlLeaningTimer += PerformanceTime;
					if (controlLeaningTimer > Accelerometer.LeaningPauseWait && controlLeaningPauseRatio < 1f)
					{
						controlLeaningPauseRatio += PerformanceTime / Accelerometer.LeaningPauseChangeTime;
						if (controlLeaningPauseRatio > 1f) controlLeaningPauseRatio = 1f;
					}
				}
				else
				{
					if (controlLeaningPauseRatio > 0f)
					{
						controlLeaningPauseRatio -= PerformanceTime / Accelerometer.LeaningPauseChangeTime;
						if (controlLeaningPauseRatio < 0f) controlLeaningPauseRatio = 0f;
					}
					controlLeaningTimer = 0f;
				}

				float leaningMultiplierBySlidingType = CurrentMap.IsZSliding ? Accelerometer.LeaningDragSpeedScaleByLeaning : Accelerometer.LeaningDragSpeedScaleByLeaningOnMLY;
				// The pause multiplier fades leaning output to zero as the pause ratio nears 1.
				float leaningPauseMultiplier = controlLeaningPauseRatio > 0f ? Mathf.Clamp01(1f - controlLeaningPauseRatio) : 1f;

				if (controlLeaningSpeedingValue.x > 0f)
				{
					// Each axis with a positive speeding value replaces the carried speed instead
					// of adding to it.
					dragSpeed.x = controlLeaningSpeedingValue.x * lCurrent.x * leaningMultiplierBySlidingType * leaningPauseMultiplier;
				}
				if (controlLeaningSpeedingValue.y > 0f)
				{
					dragSpeed.y = controlLeaningSpeedingValue.y * lCurrent.y * leaningMultiplierBySlidingType * leaningPauseMultiplier;
				}

				// The change in lean since last frame gives a direct nudge, weighted by 1 -
				// speeding so it counts most for small tilts. It is removed again before storing,
				// so it never becomes momentum.
				dragSpeedDrop.x = (1f - controlLeaningSpeedingValue.x) * ((lCurrent.x - lLast.x) * Accelerometer.LeaningDragSpeedScaleByMove) * leaningPauseMultiplier;
				dragSpeedDrop.y = (1f - controlLeaningSpeedingValue.y) * ((lCurrent.y - lLast.y) * Accelerometer.LeaningDragSpeedScaleByMove) * leaningPauseMultiplier;

				dragSpeed += dragSpeedDrop;

				if (dragSpeed != Vector2.zero)
				{
					StopIdle();
					NoticeMapAboutGameInteractionWasHappened();
				}
				break;
			}

			float desktopSpeedRatio = 1f;
			if (CurrentMap != null && Globals.IsDesktop)
			{
				// On desktop, while the map fits with an active layer, speed is scaled by the
				// map's fitting ratio.
				if (CurrentMap.IsFittingOrLerpingToFit() && minIndex >= 0)
				{
					desktopSpeedRatio = CurrentMap.GetFittingRatio(-1, 0);
				}

				dragSpeed *= desktopSpeedRatio;
			}

			switch (controlHintAction)
			{
				case ControlHintActions.HintMovingBegin:
					{
						// controlHintTime is set positive below when the hint starts, so this
						// setup runs only while it is not positive.
						if (controlHintTime > 0f) break;

						if ((!isSliding && maxIndex >= 0))
						{
							ProcessActionOnLayerSelector(maxSelector, BsGameLayerSelector.Actions.Selected);
							if (maxSelector.Action == BsGameLayerSelector.Actions.Selected || maxSelector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
							{
								minIndex = maxIndex;
								minSelector = maxSelector;
							}
						}

						BsMapLayer lCurrent = null;
						if (minIndex >= 0)
						{
							lCurrent = CurrentMap.Layers[minIndex];
						}
						BsMapLayer lFitting = CurrentMap.GetFittingLayer();

						// With no active layer, or when the active layer is already the fitting
						// one, there is nothing to show, and the hint goes straight to ready.
						if (lFitting == lCurrent || lCurrent == null)
						{
							ProcessControlHint(ControlHintActions.HintMovingReady);
							break;
						}

						Vector2 centerFit = Vector2.zero;

						if (lFitting != null)
						{
							centerFit = CurrentMap.GetCenterToFit(lFitting);
						}
						else
						{
							centerFit = CurrentMap.GetCenterToFit(lCurrent);
						}

						Vector2 offsetFit = CurrentMap.GetOffsetToFit(lCurrent, centerFit);

						Vector2 controlHintOffset;

						if (ControlType == ControlTypes.Sliding)
						{
							// For sliding, a perpendicular part is added to the fit offset, with a
							// minimum length and a random side, so the hint moves sideways as well
							// as toward the fit.
							Vector2 offsetFitPerpendicular = Toolkit.Rotate2D(90f, offsetFit * GameInfo.ControlSlidingHintFitPPRatio);
							float offsetFitPerpendicularMagnitude = offsetFitPerpendicular.magnitude;
							if (offsetFitPerpendicularMagnitude > 0f && offsetFitPerpendicularMagnitude < GameInfo.ControlSlidingHintFitPPMin)
							{
								offsetFitPerpendicular *= GameInfo.ControlSlidingHintFitPPMin / offsetFitPerpendicularMagnitude;
							}
							if (Random.Range() > 0.5f)
							{
								offsetFitPerpendicular = -offsetFitPerpendicular;
							}

							controlHintOffset = offsetFit * GameInfo.ControlSlidingHintFitRatio + offsetFitPerpendicular;
						}
						else
						{
							controlHintOffset = offsetFit * GameInfo.ControlMLYHintFitRatio;
						}

						float controlHintOffsetMax = CurrentMap.GetFitDistanceMax() * GameInfo.ControlHintFitRatioToFitDistance;
						float controlHintOffsetMagnitude = controlHintOffset.magnitude;
						// Offsets within the max are stretched to exactly the max, and tiny ones
						// take the fit direction; longer offsets are left unchanged. Multi-layer
						// mode reverses the direction.
						if (controlHintOffsetMagnitude <= controlHintOffsetMax)
						{
							if (controlHintOffsetMagnitude <= GameInfo.ControlHintFitRatioToFitDistanceMin)
							{
								controlHintOffset = offsetFit.normalized * controlHintOffsetMax;
							}
							else
							{
								controlHintOffset *= controlHintOffsetMax / controlHintOffsetMagnitude;
							}

							if (ControlType == ControlTypes.MultiLayerYLocked)
							{
								controlHintOffset = -controlHintOffset;
							}
						}

						if (xIsGameTest && xIsFastComplete)
						{
							controlHintOffset *= 0.01f;
						}

						controlHintTarget = CurrentMap.GetCorrectedSliding(centerFit + controlHintOffset);
						// The hint lasts at least ControlHintTimeLimit; a distance of 3 with a
						// speed limit of 2 gives 1.5 s when that exceeds the limit.
						controlHintTime = Mathf.Max(GameInfo.ControlHintTimeLimit, offsetFit.magnitude / GameInfo.ControlHintSpeedLimit); // Adding Distance Here

						ProcessControlHint(ControlHintActions.HintMoving);

						break;
					}
				case ControlHintActions.HintMoving:
					{
						BsMapLayer layerMoving = null;
						if (minIndex >= 0)
						{
							layerMoving = CurrentMap.Layers[minIndex];
						}

						// The hint ends when the map lerps to fit, when the player touches after
						// half the hint time, or when there is no active layer.
						if (CurrentMap.IsLerpingToFit(-1) ||
							(controlHintTimer > (controlHintTime / 2f) && IsControlInteracting && controlTouch1IsDown) ||
							layerMoving == null)
						{
							ProcessControlHint(ControlHintActions.HintMovingReady);
						}
						else if (xIsGameTest && xIsFastComplete)
						{
							layerMoving.Sliding = Vector2.Lerp(layerMoving.Sliding, controlHintTarget, PerformanceTime / 0.25f);
						}
						else
						{
							float tickCurrent = Toolkit.GetSmoothExpRatio(Mathf.Clamp01(controlHintTimer / controlHintTime));
							float tickNew = Toolkit.GetSmoothExpRatio(Mathf.Clamp01((controlHintTimer + PerformanceTime) / controlHintTime));
							// This is the fraction of the remaining offset to cover this frame;
							// eased ticks of 0.5 and then 0.6 give (0.6 - 0.5) / 0.5 = 0.2.
							// Dividing by PerformanceTime below turns it into a speed.
							float tickCheated = tickCurrent >= 1f ? 1f : ((tickNew - tickCurrent) / (1f - tickCurrent));

							Vector2 currentOffset = -CurrentMap.GetOffsetTo(minIndex, controlHintTarget);
							Vector2 dragTo = (currentOffset) * tickCheated / PerformanceTime;
							{
								// Dragging

								Vector2 dragToForControl = dragTo;
								// These divisors undo the factors applied when layers are slid
								// below, so the slide in this frame matches dragTo.
								if (ControlType == ControlTypes.Sliding)
								{
									dragToForControl *= 1f / (CurrentMap.ZSlidingMin * GameInfo.ControlSlidingDragRatioByMovement);
								}
								else if (ControlType == ControlTypes.MultiLayerYLocked)
								{
									dragToForControl *= 1f / GameInfo.ControlMLYDragRatioByMovement;
								}

								// Over the first 0.5 s of the hint timer, the speed blends from
								// the current drag speed into the hint's speed.
								dragSpeed = Vector2.Lerp(dragSpeed, dragToForControl, Mathf.Clamp01(controlHintTimer / (0.5f)));
								dragSpeedDrop = Vector2.zero;
							}
						}
						break;
					}
			}

			controlDragLastMovement = dragSpeed * PerformanceTime;
			// Moving more than PerformanceIdleMovementMax in one frame ends idle mode.
			if (controlDragLastMovement.magnitude > GameInfo.PerformanceIdleMovementMax)
			{
				StopIdle();
			}

			// controlDragSpeed Setter:

			if (minSelector != null)
			{
				// The leaning nudge is stored without its drop part, so only real momentum carries
				// into the next frame.
				minSelector.ControlDragSpeed = dragSpeed - dragSpeedDrop;
			}
			else
			{
				controlDragSpeed = dragSpeed - dragSpeedDrop;
			}
			if (ControlType == ControlTypes.MultiLayerYLocked)
			{
				// Inactive selectors coast down with the base cool-down time and snap to zero
				// below the limit.
				foreach (BsGameLayerSelector sel in controlMLLayerSelectors)
				{
					if (sel != minSelector)
					{
						sel.ControlDragSpeed *= Mathf.Clamp01(1f - PerformanceTime / GameInfo.ControlDragCoolDownTime);
						if (sel.ControlDragSpeed.magnitude <= GameInfo.ControlDragCoolDownLimit)
						{
							sel.ControlDragSpeed = Vector2.zero;
						}
					}
				}
			}

			if (ControlType == ControlTypes.Sliding)
			{
				// Sliding moves every layer (-1). FitLayers gets the drag only while a touch or
				// leaning is actively speeding.
				Vector2 drag = controlDragLastMovement * CurrentMap.ZSlidingMin * GameInfo.ControlSlidingDragRatioByMovement;
				CurrentMap.SlideLayers(-1, drag);
				CurrentMap.SetClearTransparencyBySlidingMovement(controlDragLastMovement * GameInfo.ControlSlidingClearRatioByMovement);
				CurrentMap.FitLayers(minIndex, isControlHintTypeOfMoving, IsControlInteracting && (controlTouch1IsDown || controlLeaningIsSpeeding) ? drag : Vector2.zero, true);
			}
			else if (ControlType == ControlTypes.MultiLayerYLocked)
			{
				foreach (BsGameLayerSelector sel in controlMLLayerSelectors)
				{
					// The active selector uses this frame's computed movement; the others move
					// with their own decaying speed.
					Vector2 movement = sel == minSelector ? controlDragLastMovement : (sel.ControlDragSpeed * PerformanceTime);
					Vector2 drag = movement * GameInfo.ControlMLYDragRatioByMovement;
					CurrentMap.SlideLayers(sel.LayerIndex - 1, drag);
					CurrentMap.SetClearTransparencyBySlidingMovement(movement * GameInfo.ControlMLYClearRatioByMovement);
				}
				CurrentMap.FitLayers(minIndex, (IsControlInteracting && (controlTouch1IsDown || controlLeaningIsSpeeding) && minSelector != null) || isControlHintTypeOfMoving, controlDragLastMovement * GameInfo.ControlMLYDragRatioByMovement, true);
			}
		}

		/// <summary>
		/// An overload that passes the current controlAction.
		/// </summary>
		private void ProcessControl()
		{
			ProcessControl(controlAction);
		}
	}
}
