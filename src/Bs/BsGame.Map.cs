/*
 * Runs the multi-layer selector buttons as a per-frame state machine, draws the control and
 * tutorial sprites from the values it computes, samples how fast layer 0 slides, and loads,
 * deletes and restores the current map. ProcessActionOnLayerSelector reads the touch, key and
 * leaning fields and CurrentMap's fitting state, then writes each selector's Action, timer and
 * target scale, colour and transparency. RefreshControl later copies those selector values onto
 * sprites and map layer flashes. LoadCurrentMap deletes any existing map before building a new
 * one. RefreshCurrentMapFromUserPrefs only works once both CurrentLevel and CurrentMap exist.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Union.Common;
using Union.Visuals;

namespace Bs
{
    /// <summary> BS GameSetup </summary>
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
		#region Control

		/// <summary>
		/// Advances one selector by time seconds. A non-default newAction is forced first. The loop
		/// then repeats whenever a pass changes Action, so entry logic for the new state runs at
		/// once with actionJustChanged set. It also calls itself to deselect the other selectors.
		/// </summary>
		void ProcessActionOnLayerSelector(BsGameLayerSelector layerSelector, BsGameLayerSelector.Actions newAction = BsGameLayerSelector.Actions.NotSelected, float time = 0f)
		{
			var lastAction = layerSelector.Action;

			// NotSelected means "keep the current action". lastAction was captured before the
			// forced assignment, so a forced action counts as a change on the first pass and
			// resets ActionTimer.
			if (newAction != BsGameLayerSelector.Actions.NotSelected)
			{
				layerSelector.Action = newAction;
			}
			else
			{
				newAction = layerSelector.Action;
			}

			for (;;)
			{
				var actionJustChanged = false;

				if (lastAction != layerSelector.Action)
				{
					if (xIsLog && (xLog & xLogs.Control) != 0)
					{
						xPrintLog(xLogs.Control, "ProcessActionOnLayerSelector")
						.xPrintLog("layer:").xPrintLog(layerSelector.LayerIndex).xPrintLog(", new action:").xPrintLog(layerSelector.Action).xPrintLog(", last:").xPrintLog(lastAction).xPrintLog(", time:").xPrintLog(layerSelector.ActionTimer)
						.xPrintLn();
					}

					lastAction = layerSelector.Action;
					layerSelector.ActionTimer = 0f;

					actionJustChanged = true;
				}

				// After any transition time has been zeroed, so later passes in the same call add
				// nothing to the timer.
				layerSelector.ActionTimer += time;

				// The value -1000 marks a target as unset. The lerp block near the end skips every
				// unset target, so each state moves only the properties it assigns.
				const float d = -1000f;
				float numberTransparency = d;

				float lerpTime = 0f;
				float scaleRatio = d;
				float sideDistanceRatio = d;
				float numberScaleRatio = d;
				Color color = layerSelector.Color;

				float mapLayerFlashRatio = d;

				// Checks for selection input in FirstAppear, Normal and Over. On desktop, layers 1
				// to 6 map to the keypad or top-row digit keys, and other indices get no key. A
				// selection also happens when the touch goes down this frame inside the selection
				// radius of the sprite.
				switch (layerSelector.Action)
				{
					case BsGameLayerSelector.Actions.FirstAppear:
					case BsGameLayerSelector.Actions.Normal:
					case BsGameLayerSelector.Actions.Over:
					{
						var isSelected = false;

						if (Globals.IsDesktop)
						{
							KeyCode key1 = KeyCode.None;
							KeyCode key2 = KeyCode.None;

							switch (layerSelector.LayerIndex)
							{
								case 1: key1 = KeyCode.Keypad1; key2 = KeyCode.Alpha1; break;
								case 2: key1 = KeyCode.Keypad2; key2 = KeyCode.Alpha2; break;
								case 3: key1 = KeyCode.Keypad3; key2 = KeyCode.Alpha3; break;
								case 4: key1 = KeyCode.Keypad4; key2 = KeyCode.Alpha4; break;
								case 5: key1 = KeyCode.Keypad5; key2 = KeyCode.Alpha5; break;
								case 6: key1 = KeyCode.Keypad6; key2 = KeyCode.Alpha6; break;
							}

							if (key1 != KeyCode.None)
							{
								if (Input.GetKeyDown(key1))
								{
									isSelected = true;
								}
							}
							if (key2 != KeyCode.None)
							{
								if (Input.GetKeyDown(key2))
								{
									isSelected = true;
								}
							}
						}

						if (isSelected ||
							((controlTouch1WasDown == false && controlTouch1IsDown &&
							(controlTouch1Pos - (Vector2)layerSelector.Sprite.transform.position).magnitude <= GameInfo.ControlMLYButtonSelectionRadius)))
						{
							// Before this selector becomes Selected, any other selected one is
							// demoted: Selected goes to Normal and SelectedAndClosed goes to
							// Closed, each through a recursive call with zero time. The current
							// selector is in one of the three unselected states here, so it is
							// never demoted.
							foreach (var layerSelectorToDeselect in controlMLLayerSelectors)
							{
								if (layerSelectorToDeselect.Action == BsGameLayerSelector.Actions.Selected)
								{
									ProcessActionOnLayerSelector(layerSelectorToDeselect, BsGameLayerSelector.Actions.Normal);
								}
								if (layerSelectorToDeselect.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
								{
									ProcessActionOnLayerSelector(layerSelectorToDeselect, BsGameLayerSelector.Actions.Closed);
								}
							}

							layerSelector.Action = BsGameLayerSelector.Actions.Selected;
						}
						break;
					}
				}

				// A selection restarts the loop with zero time, so the Selected entry code runs in
				// this same call.
				if (lastAction != layerSelector.Action)
				{
					time = 0f;
					continue;
				}

				switch (layerSelector.Action)
				{
					case BsGameLayerSelector.Actions.Off:
					{
						break;
					}
					case BsGameLayerSelector.Actions.FirstAppear:
					{
						StopIdle();

						if (actionJustChanged)
						{
							// Starts transparency below zero, staggered by layer. For example,
							// with an offset time of 0.1 and an appear time of 0.5, layer 3 starts
							// at -(2 × 0.2) = -0.4. It therefore reaches full opacity later than
							// layer 1, because transparency rises by PerformanceTime / appear time
							// on every pass.
							layerSelector.Transparency = -((layerSelector.LayerIndex - 1) * (GameInfo.ControlMLYButtonAppearLayerOffsetTime / GameInfo.ControlMLYButtonAppearTime));
						}

						layerSelector.ScaleRatio = Toolkit.GetLerpOnCurve(layerSelector.ScaleRatio, GameInfo.ControlMLYButtonAppearScaleCurve, GameInfo.ControlMLYButtonNormalScale, 0f, time, layerSelector.ActionTimer, GameInfo.ControlMLYButtonAppearTime, 0f);

						// FirstAppear ends only when the selector is fully opaque and the appear
						// time has elapsed. A lone selector goes straight to Selected; otherwise
						// it goes to Normal.
						if (layerSelector.Transparency >= 1f && layerSelector.ActionTimer >= GameInfo.ControlMLYButtonAppearTime)
						{
							if (controlMLLayerSelectors.Length <= 1)
							{
								layerSelector.Action = BsGameLayerSelector.Actions.Selected;
							}
							else
							{
								layerSelector.Action = BsGameLayerSelector.Actions.Normal;
							}
							break;
						}
						break;
					}
					case BsGameLayerSelector.Actions.Normal:
					{
						if (actionJustChanged)
						{
							StopIdle();
						}

						lerpTime = GameInfo.ControlMLYButtonNormalLerpTime;
						scaleRatio = GameInfo.ControlMLYButtonNormalScale;
						sideDistanceRatio = 1f;
						numberScaleRatio = 1f;
						numberTransparency = 1f;
						color = controlButtonNormalColor;

						mapLayerFlashRatio = 0f;

						// The layer index is 1-based and map layers are 0-based, hence the
						// subtraction. Hovering within the radius, whether or not the touch is
						// pressed, gives Over. If the map is lerping that layer to fit, the
						// selector goes to Closed instead.
						if ((controlTouch1Pos - (Vector2)layerSelector.Sprite.transform.position).magnitude <= GameInfo.ControlMLYButtonSelectionRadius)
						{
							layerSelector.Action = BsGameLayerSelector.Actions.Over;
						}
						else if (CurrentMap.IsLerpingToFit(layerSelector.LayerIndex - 1))
						{
							layerSelector.Action = BsGameLayerSelector.Actions.Closed;
						}
						else
						{
							break;
						}
						break;
					}
					case BsGameLayerSelector.Actions.Over:
					{
						if (actionJustChanged)
						{
							StopIdle();
						}

						lerpTime = GameInfo.ControlMLYButtonOverLerpTime;
						scaleRatio = GameInfo.ControlMLYButtonOverScale;
						sideDistanceRatio = 1f;
						numberScaleRatio = 1f;
						numberTransparency = 1f;
						color = controlButtonNormalColor;

						mapLayerFlashRatio = 0f;

						// Leaving the radius returns to Normal before the fit check, so an Over
						// selector whose layer starts fitting is closed one pass later, from
						// Normal.
						if ((controlTouch1Pos - (Vector2)layerSelector.Sprite.transform.position).magnitude <= GameInfo.ControlMLYButtonSelectionRadius)
						{
						}
						else
						{
							layerSelector.Action = BsGameLayerSelector.Actions.Normal;
							break;
						}

						if (CurrentMap.IsLerpingToFit(layerSelector.LayerIndex - 1))
						{
							layerSelector.Action = BsGameLayerSelector.Actions.Closed;
						}
						else
						{
							break;
						}
						break;
					}
					case BsGameLayerSelector.Actions.Selected:
					case BsGameLayerSelector.Actions.SelectedAndClosed:
					{
						if (actionJustChanged)
						{
							StopIdle();
						}

						// On entry, the current scale is stored as the curve base. For example,
						// with a base of 0.8 and a selection scale of 1.2, the curve gets a span
						// of 0.4 on top of 0.8.
						if (actionJustChanged)
						{
							ClearInteractions();

							layerSelector.ScaleRatioBase = layerSelector.ScaleRatio;
						}

						lerpTime = GameInfo.ControlMLYButtonSelectionLerpTime;
						color = controlButtonSelectionColor;
						sideDistanceRatio = GameInfo.ControlMLYButtonSelectionSideDistanceRatio;
						numberScaleRatio = GameInfo.ControlMLYButtonSelectionNumberScaleRatio;
						numberTransparency = 1f;
						layerSelector.ScaleRatio = Toolkit.GetLerpOnCurve(layerSelector.ScaleRatio, GameInfo.ControlMLYButtonSeletionScaleCurve, GameInfo.ControlMLYButtonSelectionScale - layerSelector.ScaleRatioBase, layerSelector.ScaleRatioBase, time, layerSelector.ActionTimer, GameInfo.ControlMLYButtonSelectionTime, -1f);

						// The map layer flashes only when the map has more than one layer, and
						// only during the first FlashTime seconds of the state. mapLayerFlashRatio
						// stays unset here, so the final lerp does not overwrite this value.
						if (CurrentMap.Layers.Length <= 1)
						{
							layerSelector.MapLayerFlashRatio = 0f;
						}
						else
						{
							if (layerSelector.ActionTimer < GameInfo.ControlMLYButtonFlashTime)
							{
								layerSelector.MapLayerFlashRatio = Toolkit.GetLoopRatio(layerSelector.ActionTimer, GameInfo.ControlMLYButtonFlashTime, 0f, true);
							}
							else
							{
								layerSelector.MapLayerFlashRatio = 0f;
							}
						}

						// A SelectedAndClosed selector becomes Ready once its layer stops lerping
						// to fit. lastAction is synced so the loop ends this pass and the next
						// frame does not see a change or reset ActionTimer.
						if (layerSelector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
						{
							if (CurrentMap.IsLerpingToFit(layerSelector.LayerIndex - 1) == false)
							{
								layerSelector.Action = BsGameLayerSelector.Actions.Ready;
								lastAction = layerSelector.Action;
								break;
							}
							// When there is no active input (not interacting, or the touch is up
							// and leaning is not speeding), a true result from
							// CurrentMap.IsLerpingToFit(-1) closes the selector.
							if (IsControlInteracting == false || (controlTouch1IsDown == false && controlLeaningIsSpeeding == false))
							{
								if (CurrentMap.IsLerpingToFit(-1))
								{
									layerSelector.Action = BsGameLayerSelector.Actions.Closed;
									break;
								}
							}
						}
						else
						{
							if (IsControlInteracting == false || (controlTouch1IsDown == false && controlLeaningIsSpeeding == false))
							{
								if (CurrentMap.IsLerpingToFit(-1))
								{
									layerSelector.Action = BsGameLayerSelector.Actions.Closed;
									break;
								}
							}
							// A plain Selected selector becomes JustClosed once its own layer
							// starts lerping to fit, but only after the -1 check above has not
							// already closed it.
							if (IsControlInteracting == false || (controlTouch1IsDown == false && controlLeaningIsSpeeding == false))
							{
								if (CurrentMap.IsLerpingToFit(layerSelector.LayerIndex - 1))
								{
									layerSelector.Action = BsGameLayerSelector.Actions.JustClosed;
									break;
								}
							}
						}

						break;
					}

					case BsGameLayerSelector.Actions.JustClosed:
					case BsGameLayerSelector.Actions.Closed:
					{
						if (actionJustChanged)
						{
							StopIdle();
						}

						lerpTime = GameInfo.ControlMLYButtonNormalLerpTime;
						color = controlButtonReadyColor;
						scaleRatio = GameInfo.ControlMLYButtonNormalScale;
						sideDistanceRatio = GameInfo.ControlMLYButtonClosedSideDistanceRatio;
						numberScaleRatio = 1f;
						numberTransparency = 0f;

						// JustClosed flashes for FlashTime seconds and then becomes
						// SelectedAndClosed. lastAction is synced so ActionTimer keeps running,
						// and the checks below still run in this pass.
						if (layerSelector.Action == BsGameLayerSelector.Actions.JustClosed)
						{
							if (layerSelector.ActionTimer < GameInfo.ControlMLYButtonFlashTime)
							{
								layerSelector.MapLayerFlashRatio = Toolkit.GetLoopRatio(layerSelector.ActionTimer, GameInfo.ControlMLYButtonFlashTime, 0f, true);
							}
							else
							{
								layerSelector.MapLayerFlashRatio = 0f;
								layerSelector.Action = BsGameLayerSelector.Actions.SelectedAndClosed;
								lastAction = layerSelector.Action;
							}
						}

						// A fresh press inside the radius, either touch down or leaning speed,
						// reselects a closed selector as SelectedAndClosed after demoting the
						// others.
						if (controlTouch1WasDown == false)
						{
							if (controlTouch1IsDown || controlLeaningIsSpeeding)
							{
								if ((controlTouch1Pos - (Vector2)layerSelector.Sprite.transform.position).magnitude <= GameInfo.ControlMLYButtonSelectionRadius)
								{
									foreach (var layerSelectorToDeselect in controlMLLayerSelectors)
									{
										if (layerSelectorToDeselect.Action == BsGameLayerSelector.Actions.Selected)
										{
											ProcessActionOnLayerSelector(layerSelectorToDeselect, BsGameLayerSelector.Actions.Normal);
										}
										if (layerSelectorToDeselect.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
										{
											ProcessActionOnLayerSelector(layerSelectorToDeselect, BsGameLayerSelector.Actions.Closed);
										}
									}

									layerSelector.Action = BsGameLayerSelector.Actions.SelectedAndClosed;
									break;
								}
							}
						}

						// Closed and JustClosed go back to Normal once their layer no longer lerps
						// to fit.
						if (CurrentMap.IsLerpingToFit(layerSelector.LayerIndex - 1) == false)
						{
							layerSelector.Action = BsGameLayerSelector.Actions.Normal;
						}
						else
						{
							break;
						}
						break;
					}
				}

				// Transparency is clamped at 1. While it is still below 1 idle is stopped. While
				// it is negative (the stagger delay), ActionTimer is held at 0 so appear timing
				// starts only once the selector becomes visible.
				if (layerSelector.Action != BsGameLayerSelector.Actions.Off)
				{
					layerSelector.Transparency += this.PerformanceTime / GameInfo.ControlMLYButtonAppearTime;
					if (layerSelector.Transparency >= 1f)
					{
						layerSelector.Transparency = 1f;
					}
					else
					{
						if (layerSelector.Transparency < 0f)
						{
							layerSelector.ActionTimer = 0f;
						}

						StopIdle();
					}
				}

				// Moves each set target by time / lerpTime of the remaining distance. For example,
				// 0.02 s over a lerp time of 0.2 closes 10% of the gap, and the Lerp functions
				// clamp the fraction to 1. FirstAppear and Off never set lerpTime, so they skip
				// this block. The colour target defaults to the current colour, so it only moves
				// when a state changed it. The flash ratio uses a fixed 0.1 s.
				if (lerpTime > 0f)
				{
					if (scaleRatio != d)
					{
						layerSelector.ScaleRatio = Mathf.Lerp(layerSelector.ScaleRatio, scaleRatio, time / lerpTime);
					}
					if (sideDistanceRatio != d)
					{
						layerSelector.SideDistanceRatio = Mathf.Lerp(layerSelector.SideDistanceRatio, sideDistanceRatio, time / lerpTime);
					}
					if (numberScaleRatio != d)
					{
						layerSelector.NumberScaleRatio = Mathf.Lerp(layerSelector.NumberScaleRatio, numberScaleRatio, time / lerpTime);
					}
					if (numberTransparency != d)
					{
						layerSelector.NumberTransparency = Mathf.Lerp(layerSelector.NumberTransparency, numberTransparency, time / lerpTime);
					}
					if (color != layerSelector.Color)
					{
						layerSelector.Color = Color.Lerp(layerSelector.Color, color, time / lerpTime);
					}

					if (mapLayerFlashRatio != d)
					{
						layerSelector.MapLayerFlashRatio = Mathf.Lerp(layerSelector.MapLayerFlashRatio, mapLayerFlashRatio, time / 0.1f);
					}
				}

				time = 0f;

				// Ends only when a pass leaves Action unchanged. Otherwise the next pass handles
				// the new state with zero time.
				if (lastAction == layerSelector.Action)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Returns false for every control type other than MultiLayerYLocked, and also when there
		/// are no selectors.
		/// </summary>
		bool IsAnyLayerSelectorSelected()
		{
			if (ControlType != ControlTypes.MultiLayerYLocked)
				return (false);

			foreach (var layerSelector in controlMLLayerSelectors)
			{
				if (IsLayerSelectorSelected(layerSelector))
					return (true);
			}

			return (false);
		}

		bool IsAnyLayerSelectorReady()
		{
			if (ControlType != ControlTypes.MultiLayerYLocked)
				return (false);

			foreach (var layerSelector in controlMLLayerSelectors)
			{
				if (IsLayerSelectorReady(layerSelector))
					return (true);
			}

			return (false);
		}

		/// <summary>
		/// Selected means Selected or SelectedAndClosed. A null selector or another control type
		/// gives false.
		/// </summary>
		bool IsLayerSelectorSelected(BsGameLayerSelector layerSelector)
		{
			if (ControlType != ControlTypes.MultiLayerYLocked)
				return (false);
			if (layerSelector == null)
				return (false);

			if (layerSelector.Action == BsGameLayerSelector.Actions.Selected ||
				layerSelector.Action == BsGameLayerSelector.Actions.SelectedAndClosed)
			{
				return (true);
			}

			return (false);
		}
		/// <summary>
		/// Ready means Ready, Closed or JustClosed. This set shares no state with the selected set,
		/// so SelectedAndClosed is selected but not ready.
		/// </summary>
		bool IsLayerSelectorReady(BsGameLayerSelector layerSelector)
		{
			if (ControlType != ControlTypes.MultiLayerYLocked)
				return (false);
			if (layerSelector == null)
				return (false);

			if (layerSelector.Action == BsGameLayerSelector.Actions.Ready ||
				layerSelector.Action == BsGameLayerSelector.Actions.Closed ||
				layerSelector.Action == BsGameLayerSelector.Actions.JustClosed)
			{
				return (true);
			}

			return (false);
		}
		/// <summary>
		/// Returns the first selector whose selected and ready flags both equal the arguments, or
		/// null. For example, (false, true) finds a Closed, JustClosed or Ready selector. Because
		/// no state is both selected and ready, (true, true) always yields null.
		/// </summary>
		BsGameLayerSelector GetLayerSelector(bool isSelected, bool isReady)
		{
			if (ControlType != ControlTypes.MultiLayerYLocked)
				return (null);

			foreach (var layerSelector in controlMLLayerSelectors)
			{
				if (isReady != IsLayerSelectorReady(layerSelector))
					continue;

				if (isSelected != IsLayerSelectorSelected(layerSelector))
					continue;

				return (layerSelector);
			}

			return (null);
		}

		#endregion

		#region Control - Advance - Auto & Speed

		/// <summary>
		/// Resets the sliding-speed accumulators. When the map is z-sliding, layer 0's current
		/// Sliding becomes the baseline that the first sample is measured from. Call this before
		/// ProcessMeasuringSlidingSpeed.
		/// </summary>
		void StartMeasuringSlidingSpeed()
		{
			controlMeasureSlidingSpeedTargetMove = Vector2.zero;
			controlMeasureSlidingSpeedLastPoint = Vector2.zero;
			controlMeasureSlidingSpeedTimer = 0f;
			controlMeasureSlidingSpeedPlayTimer = 0f;

			controlMeasureSlidingSpeedCollectedMove = 0f;
			controlMeasureSlidingSpeedCollectedTime = 0f;

			if (CurrentMap == null)
				return;

			if (CurrentMap.IsZSliding == false)
				return;

			controlMeasureSlidingSpeedTargetMove = CurrentMap.Layers[0].Sliding;
			controlMeasureSlidingSpeedLastPoint = controlMeasureSlidingSpeedTargetMove;
		}
		/// <summary>
		/// Counts only play time that mapPlayTimer has advanced since the last call, so paused or
		/// stopped periods add nothing. It takes a sample once 0.25 s has accumulated.
		/// </summary>
		void ProcessMeasuringSlidingSpeed(float time)
		{
			if (mapTimerIsStarted == false)
				return;

			if (IsPaused)
				return;

			if (mapPlayTimer <= controlMeasureSlidingSpeedPlayTimer)
				return;

			// Caps the frame time at the play-timer advance. For example, a 0.05 s frame during
			// which play time advanced 0.03 s counts as 0.03 s.
			time = Mathf.Min(time, mapPlayTimer - controlMeasureSlidingSpeedPlayTimer);
			controlMeasureSlidingSpeedPlayTimer = mapPlayTimer;

			controlMeasureSlidingSpeedTimer += time;
			if (controlMeasureSlidingSpeedTimer < 0.25f)
				return;

			time = controlMeasureSlidingSpeedTimer;
			controlMeasureSlidingSpeedTimer = 0f;

			if (CurrentMap == null)
			{
				controlMeasureSlidingSpeedTargetMove = Vector2.zero;
				controlMeasureSlidingSpeedTimer = 0f;
				return;
			}
			if (CurrentMap.IsZSliding == false)
			{
				controlMeasureSlidingSpeedTargetMove = Vector2.zero;
				controlMeasureSlidingSpeedTimer = 0f;
				return;
			}

			Vector2 sliding = CurrentMap.Layers[0].Sliding;

			// When layer 0 has not moved, the accumulated interval was already cleared above and
			// is dropped. Still periods therefore add neither time nor distance.
			if (sliding == controlMeasureSlidingSpeedLastPoint)
				return;

			Vector2 slidingDelta = Vector2.zero;

			slidingDelta = sliding - controlMeasureSlidingSpeedLastPoint;

			controlMeasureSlidingSpeedLastPoint = sliding;

			// Takes the shortest distance on a wrapping unit axis, ignoring direction. For
			// example, a delta of -0.9 wraps to 0.1, and a delta of 0.7 folds to 1 - 0.7 = 0.3.
			float slidingDeltaX = Mathf.Repeat(slidingDelta.x, 1f);
			if (slidingDeltaX > 0.5f)
			{
				slidingDeltaX = 1f - slidingDeltaX;
			}
			float slidingDeltaY = Mathf.Repeat(slidingDelta.y, 1f);
			if (slidingDeltaY > 0.5f)
			{
				slidingDeltaY = 1f - slidingDeltaY;
			}

			// Collected move divided by collected time gives an average sliding speed over the
			// moving samples.
			controlMeasureSlidingSpeedCollectedTime += time;
			controlMeasureSlidingSpeedCollectedMove += new Vector2(slidingDeltaX, slidingDeltaY).magnitude;
		}

		#endregion

		#region Control - Rendering

		/// <summary>
		/// Pushes the computed transparencies, scales, colours and offsets onto sprites. Slider and
		/// selector visuals are handled only when the control type is not FreeSliding, and selector
		/// sprites only while the current-layer sprite is visible. The tutorial sprites are handled
		/// for every control type.
		/// </summary>
		void RefreshControl()
		{
			if (ControlType != ControlTypes.FreeSliding)
			{
				if (Game.ControlSlidingSprite != null)
				{
					if (controlSlidingTransparency <= 0f)
					{
						Game.ControlSlidingSprite.gameObject.SetActive(false);
					}
					else
					{
						Game.ControlSlidingSprite.gameObject.SetActive(true);

						Game.ControlSlidingSprite.LocalTransparency = controlSlidingTransparency;
					}
				}

				if (controlMLCurrentLayerSprite != null)
				{
					if (controlMLYTransparency <= 0f)
					{
						controlMLCurrentLayerSprite.gameObject.SetActive(false);
					}
					else
					{
						controlMLCurrentLayerSprite.gameObject.SetActive(true);
						controlMLCurrentLayerSprite.LocalTransparency = controlMLYTransparency;

						foreach (var layerSelector in controlMLLayerSelectors)
						{
							if (layerSelector.Transparency <= 0f)
							{
								layerSelector.Sprite.gameObject.SetActive(false);
							}
							else
							{
								layerSelector.Sprite.gameObject.SetActive(true);
								layerSelector.Sprite.LocalTransparency = layerSelector.Transparency;

								layerSelector.Sprite.transform.localScale = layerSelector.ScaleOriginal * layerSelector.ScaleRatio;

								if (layerSelector.LeftSprite != null)
								{
									if (layerSelector.LeftSprite.Color != layerSelector.Color)
									{
										SetColorOnSprites(layerSelector.LeftSprite, layerSelector.Color);
									}
									layerSelector.LeftSprite.LocalTransparency = layerSelector.SideTransparency;

									// Places each side sprite along its offset direction at half
									// the scaled side distance. For example, an original distance
									// of 2 and a ratio of 1.5 place it 1.5 units from the centre.
									layerSelector.LeftSprite.transform.localPosition = layerSelector.LeftOffset.normalized * (layerSelector.SideDistanceOriginal * layerSelector.SideDistanceRatio / 2f);
								}
								if (layerSelector.RightSprite != null)
								{
									if (layerSelector.RightSprite.Color != layerSelector.Color)
									{
										SetColorOnSprites(layerSelector.RightSprite, layerSelector.Color);
									}
									layerSelector.RightSprite.LocalTransparency = layerSelector.SideTransparency;

									layerSelector.RightSprite.transform.localPosition = layerSelector.RightOffset.normalized * (layerSelector.SideDistanceOriginal * layerSelector.SideDistanceRatio / 2f);
								}
								if (layerSelector.NumberSprite != null)
								{
									if (layerSelector.NumberSprite.Color != layerSelector.Color)
									{
										SetColorOnSprites(layerSelector.NumberSprite, layerSelector.Color);
									}
									layerSelector.NumberSprite.LocalTransparency = layerSelector.NumberTransparency;

									layerSelector.NumberSprite.transform.localScale = layerSelector.NumberScaleOriginal * layerSelector.NumberScaleRatio;
								}
							}

							// Pushes the flash onto the map layer, even for selectors that are
							// fully transparent. Closed and JustClosed use the closed flash
							// colour, and the layer index is converted to 0-based.
							if (CurrentMap != null)
							{
								Color color;
								if (layerSelector.Action == BsGameLayerSelector.Actions.Closed ||
									layerSelector.Action == BsGameLayerSelector.Actions.JustClosed)
								{
									color = GameInfo.ControlMLYButtonClosedFlashColor;
								}
								else
								{
									color = GameInfo.ControlMLYButtonSelectionFlashColor;
								}

								CurrentMap.FlashLayer(layerSelector.LayerIndex - 1, layerSelector.MapLayerFlashRatio, GameInfo.ControlMLYButtonSelectionFlashScale, GameInfo.ControlMLYButtonSelectionFlashColorScale, color);
							}
						}
					}
				}
			}

			if (Game.TutorialHandSprite != null)
			{
				if (controlTutorialHandTransparency <= 0f)
				{
					Game.TutorialHandSprite.gameObject.SetActive(false);
				}
				else
				{
					Game.TutorialHandSprite.gameObject.SetActive(true);

					Game.TutorialHandSprite.LocalTransparency = controlTutorialHandTransparency;
				}
			}
			if (Game.TutorialSideArrowsSprite != null)
			{
				// The side arrows show only when both the hand and arrow transparencies are
				// positive. Their alpha is the product of the two, for example 0.5 × 0.8 = 0.4.
				if (controlTutorialHandTransparency <= 0f || controlTutorialSideArrowsTransparency <= 0f)
				{
					Game.TutorialSideArrowsSprite.gameObject.SetActive(false);
				}
				else
				{
					Game.TutorialSideArrowsSprite.gameObject.SetActive(true);

					Game.TutorialSideArrowsSprite.LocalTransparency = controlTutorialHandTransparency * controlTutorialSideArrowsTransparency;
				}
			}
		}

		/// <summary>
		/// Sets the RGB of the container and every AnySprite beneath it, inactive ones included,
		/// while keeping each sprite's own alpha. It also assigns a material when one is given.
		/// </summary>
		void SetColorOnSprites(AnySprite containerSprite, Color color, Material material = null)
		{
			if (containerSprite == null)
				return;

			AnySprite[] children = containerSprite.GetComponentsInChildren<AnySprite>(true);

			foreach (var child in children)
			{
				if (material != null)
				{
					child.Material = material;
				}

				child.Color = new Color(color.r, color.g, color.b, child.Color.a);
			}
		}

		#endregion

		#region Map

		/// <summary>
		/// Current map behavior.
		/// </summary>
		public BsMap CurrentMap
		{
			get;
			private set;
		}

		/// <summary>
		/// Map play on zoomed.
		/// </summary>
		public bool IsMapPlayOnZoomed
		{
			// The global zoom flag takes precedence. Otherwise only MyPhotos packages can enable
			// zoomed play, through their own flag.
			get
			{
				if (GameInfo.MapPlayOnZoomed)
					return (true);

				if (CurrentPackage != null && CurrentPackage.Type == BsPackageInfo.Types.MyPhotos)
					return (GameInfo.MapPlayOnZoomedOnMyPhotos);

				return (false);
			}
		}

		#endregion

		#region Play

		/// <summary>
		/// Load map.
		/// </summary>
		private void LoadMap()
		{
			// Drops the map reference and zeroes the play timers without destroying any map
			// object.
			if (xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(xLogs.Map, "LoadMap").xPrintLn();
			}

			this.CurrentMap = null;

			this.mapTimerIsStarted = false;
			this.mapPlayTimer = 0f;
			this.mapPlayLastChunkTimer = 0f;

			this.shareLogosAreResized = false;
		}
		/// <summary>
		/// Load current map.
		/// </summary>
		private void LoadCurrentMap()
		{
			if (xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(xLogs.Map, "LoadCurrentMap").xPrintLn();
			}

			// The old map is deleted first, so every early return below leaves CurrentMap null: no
			// level, no prefab, or a MyPhotos image that fails to load.
			DeleteCurrentMap();

			if (this.CurrentLevel == null)
				return;

			BsMap mapPrefab = this.CurrentLevel.MapPrefab;
			if (mapPrefab == null)
				return;

			Texture2D mapSpriteOriginalTexture = null;
			if (this.CurrentLevel.Package.Type == BsPackageInfo.Types.MyPhotos)
			{
				// A MyPhotos image is found by the level's position within its package.
				mapSpriteOriginalTexture = LoadMapImageForMyPhotosMap(this.CurrentLevel.Package.GetLevelIndex(this.CurrentLevel.LevelID));
				if (mapSpriteOriginalTexture == null)
					return;
			}

			if (xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(xLogs.Map, "LoadCurrentMap").xPrintLog("new map:").xPrintLog(mapPrefab.name).xPrintLn();
			}

			this.CurrentMap = Toolkit.InstantiateAndLoad<BsMap>(mapPrefab, this.transform, false, false, null);
			this.CurrentMap.gameObject.SetActive(true);

			this.CurrentMap.Game = this;
			this.CurrentMap.Random = Random;

			this.CurrentMap.MeshSource = Game.DefaultMapMeshSource;

			if (this.CurrentMap.ClearLayer == null)
			{
				this.CurrentMap.ClearLayer = Game.DefaultMapClearLayer;
			}

			// Every null layer slot receives the same default layer object.
			for (int i = 0; i < this.CurrentMap.Layers.Length; i++)
			{
				var mapLayer = this.CurrentMap.Layers[i];
				if (mapLayer == null)
				{
					this.CurrentMap.Layers[i] = Game.DefaultMapLayer0;
				}
			}

			if (xIsGameTest)
			{
				if (xSlidingScreens > 0f)
				{
					this.CurrentMap.SlidingScreens = xSlidingScreens;
				}
				if (xShuffle > 0f)
				{
					// Turns a shuffle percentage into a ratio. For example, 30 becomes (100 - 30)
					// / 100 = 0.7.
					this.CurrentMap.ShuffleRatio = (100f - xShuffle) / 100f;
				}
			}

			if (mapSpriteOriginalTexture != null && CurrentMap.Colors != null)
			{
				CurrentMap.Colors.LoadComponent();
				// The sprite covers the whole loaded texture, with its pivot at the centre.
				CurrentMap.Colors.Sprite = Sprite.Create(mapSpriteOriginalTexture, new Rect(0, 0, mapSpriteOriginalTexture.width, mapSpriteOriginalTexture.height), Vector2.one / 2f);
			}

			// Runs after the layers and colours are filled in, so the control setup sees the final
			// map data.
			this.CurrentMap.LoadControl();

			if (CurrentMap.IsZSliding == false)
			{
				this.CurrentMap.SetClearLayerSides(Game.ClearLayerLeftSide, Game.ClearLayerRightSide);
			}
		}
		/// <summary>
		/// Delete map.
		/// </summary>
		private void DeleteCurrentMap()
		{
			if (CurrentMap == null)
				return;

			string xLogName = CurrentMap.name;

			// The map is detached from the game and cleared before it is destroyed. CurrentMap
			// then takes whatever Toolkit.Destroy returns, and the play timer is cleared
			// afterwards.
			CurrentMap.Game = null;
			CurrentMap.ClearMap();

			CurrentMap = Toolkit.Destroy<BsMap>(CurrentMap);

			ClearMapPlayTimer();

			if (xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(xLogs.Map, "DeleteCurrentMap").
					xPrintLog(" delete map:").xPrintLog(xLogName).xPrintLog(", managed report:").xPrintLog(AlphaJPGManager.Current.xGetManagedTexturePixelsReport()).xPrintLn();
			}
		}

		/// <summary>
		/// Dereferences CurrentMap when zoomed play is on, so a map must be loaded first. The
		/// finished zoom and border shader apply only to z-sliding maps.
		/// </summary>
		void PrepareMapBorder()
		{
			if (IsMapPlayOnZoomed)
			{
				if (CurrentMap.IsZSliding)
				{
					SetFinishedMapZoom();

					SetMapBorderShader();
				}
			}
		}

		/// <summary>
		/// Refresh current map, with user level prefs.
		/// </summary>
		/// <returns> Whether succeeded or not </returns>
		bool RefreshCurrentMapFromUserPrefs()
		{
			if (CurrentLevel == null || CurrentMap == null)
			{
				return (false);
			}

			BsPersistenceUserLevelPrefs currentUserLevelPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;

			// Restores only prefs saved for this same level with one sliding per layer. Otherwise
			// it returns false and leaves the map untouched.
			if (currentUserLevelPrefs.MapLevelID != CurrentLevel.LevelID)
			{
				return (false);
			}
			if (currentUserLevelPrefs.MapSlidings == null)
			{
				return (false);
			}

			if (currentUserLevelPrefs.MapSlidings.Length != CurrentMap.Layers.Length)
			{
				return (false);
			}

			if (this.xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(xLogs.Map, "RefreshCurrentMapFromUserPrefs").xPrintLog("loaded back:");
			}

			for (int i = 0; i < CurrentMap.Layers.Length; i++)
			{
				// Null layers are skipped, but the index still advances so saved slidings stay
				// aligned with their layers.
				var layer = CurrentMap.Layers[i];
				if (layer == null)
					continue;

				layer.Sliding = currentUserLevelPrefs.MapSlidings[i];
				// Fitting speed is zeroed so a restored layer starts at rest at its saved
				// position.
				layer.FittingSpeed = Vector2.zero;
			}

			if (this.xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(CurrentMap, true);
			}

			mapPlayTimer = currentUserLevelPrefs.MapPlayTime;

			if (this.xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLog(", play time:").xPrintLog(this.mapPlayTimer);
			}

			// The saved play time is restored, while the chunk timer starts again from zero.
			mapPlayLastChunkTimer = 0f;

			if (this.xIsLog && (this.xLog & xLogs.Map) != 0)
			{
				this.xPrintLn();
			}
			return (true);
		}

		#endregion
    }
}
