/*
 * Drives the game's on-screen buttons and its background music. UpdateUI runs each frame while UI
 * interaction is on: it reads up to two touches from the main orthographic camera, tracks press
 * and release edges, and builds a smoothed drag velocity from a ring buffer of recent frame moves.
 * ProcessUI then steps every button in mButtons through the state machine in ProcessButton, which
 * animates color, scale, transparency and enlargement, plays button sounds, and latches
 * IsPressedOnce and IsReleasedOnce. Callers poll those flags through IsButtonPressedOnce and
 * IsButtonReleasedOnce and reset them with ClearButtonInteractedOnce. The music part keeps
 * musicIndex into GameMusics and hands play and stop to the persistent globals.
 */
using System;
using UnityEngine;
using Union.Common;
using Union.Menu;
using Union.Visuals;

namespace Bs
{
	public partial class BsGame : LoadableComponent, BsPerformanceListener
	{
		//----------------------------- temporary util -----------------------------

		private void PulseButton( BsButton button, int pulseLimit = -1 )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// A positive pulseLimit caps how many pulses the button may start; PulseCounter goes
			// up on each Pulse entry and is reset only when the button turns Off. The default -1,
			// or 0, means no cap.
			if ( pulseLimit > 0 && button.PulseCounter >= pulseLimit )
				return;

			// --------- process ---------
			if ( button.Action == BsButton.Actions.StandBy )
			{
				// Only a button resting in StandBy is pulsed, so a pulse never interrupts hover,
				// press, appear or disappear animations.
				if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
					xPrintLog( xLogs.Control, "PulseButton" ).xPrintLog( " button:" ).xPrintLog( button ).xPrintLn();

				// Forcing the Pulse action with zero time makes ProcessButton run its entry step
				// now; the scale animation then advances on later frames through ProcessUI.
				ProcessButton( button, BsButton.Actions.Pulse );
			}
		}

		/// <summary>
		/// A null button counts as being in stand-by, so a caller waiting for a button to settle
		/// does not wait on a missing one.
		/// </summary>
		private bool IsButtonStandBy( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return true;

			if ( button.Action == BsButton.Actions.StandBy )
				return true;

			return false;
		}

		/// <summary>
		/// Unlike the other helpers this has no null check of its own; ProcessButton returns early
		/// on null.
		/// </summary>
		private void SetButton( BsButton button, BsButton.Actions newAction )
		{
			ProcessButton( button, newAction );
		}

		private void SetButtonColor( BsButton button, Color color, Material material = null )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.SetColor( color, material );
		}

		/// <summary>
		/// The scale is always uniform, which is what lets GetButtonScale read back only the x
		/// component.
		/// </summary>
		private void SetButtonScale( BsButton button, float scale )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.transform.localScale = new Vector3( scale, scale, scale );
		}

		/// <summary>
		/// A missing button reports scale 1, the neutral value for the Lerp calls in ProcessButton.
		/// </summary>
		private float GetButtonScale( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return 1f;

			// --------- return ---------
			return button.transform.localScale.x;
		}

		/// <summary>
		/// Resets both the flag and the enlarge sprite at once, so a button coming back from Off
		/// does not grow back from an old enlarged size. The sprite's position is left where it
		/// was.
		/// </summary>
		private void ClearButtonEnlarged( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.IsEnlarged = false;
			if ( button.EnlargeSprite != null )
				button.EnlargeSprite.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Only sets the target. The enlarge sprite then moves toward it a little each frame in the
		/// enlarge step at the end of ProcessButton.
		/// </summary>
		private void SetButtonEnlarged( BsButton button, bool isEnlarged )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.IsEnlarged = isEnlarged;
		}

		private void SetButtonEnlarging( BsButton button, float enlargeScale )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// Negative scales are clamped to zero so the sprite cannot flip.
			if ( enlargeScale < 0f )
				enlargeScale = 0f;

			if ( button.EnlargeSprite != null )
			{
				// The sprite shifts along EnlargeMove in proportion to its growth. At scale 1 the
				// offset is zero, at 1.5 it is half of EnlargeMove, and at the clamped 0 it is
				// minus EnlargeMove.
				button.EnlargeSprite.transform.localPosition = button.EnlargeMove * ( enlargeScale - 1f );
				button.EnlargeSprite.transform.localScale = Vector3.one * enlargeScale;
			}
		}

		/// <summary>
		/// A button with no enlarge sprite reports 1, the not-enlarged size, so the enlarge step
		/// treats it as at rest.
		/// </summary>
		private float GetButtonEnlarging( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return 1f;

			// --------- return ---------
			if ( button.EnlargeSprite != null )
				return button.EnlargeSprite.transform.localScale.x;
			else
				return 1f;
		}

		private void SetButtonText( BsTextButton button, string text )
		{
			// --------- log ---------
			if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
				xPrintLog( xLogs.Control, "SetButtonText" ).xPrintLog( " button:" ).xPrintLog( button ).xPrintLog( " new text:" ).xPrintLog( text ).xPrintLn();

			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.Text = text;
		}

		/// <summary>
		/// XOR with true is a plain negation of IsOn; the log line computes the same value before
		/// it is applied.
		/// </summary>
		private void SwitchCheckbox( BsCheckboxButton button )
		{
			// --------- log ---------
			if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
				xPrintLog( xLogs.Control, "SwitchCheckbox" ).xPrintLog( " button:" ).xPrintLog( button ).xPrintLog( " switch to:" ).xPrintLog( button != null ? "" + ( button.IsOn ^ true ) : "nil" ).xPrintLn();

			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.IsOn = button.IsOn ^ true;
		}

		private void SetCheckbox( BsCheckboxButton button, bool isOn )
		{
			// --------- log ---------
			if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
				xPrintLog( xLogs.Control, "SetCheckbox" ).xPrintLog( " button:" ).xPrintLog( button ).xPrintLog( " on:" ).xPrintLog( isOn ).xPrintLn();

			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			button.IsOn = isOn;
		}

		/// <summary>
		/// A null checkbox reads as off.
		/// </summary>
		private bool GetCheckbox( BsCheckboxButton button )
		{
			// --------- check ---------
			if ( button == null )
				return false;

			// --------- return ---------
			return button.IsOn;
		}

		/// <summary>
		/// True when the touch is over any live button, or over the control arrows circle. The
		/// circle test uses controlTouch1Pos and the distance from the arrows centre compared to
		/// ArrowsRadius.
		/// </summary>
		public bool IsAnyButtonOver()
		{
			if ( IsUIInteractions )
			{
				foreach ( var button in mButtons )
				{
					if ( IsButtonOver( button ) )
						return true;
				}
			}

			// ---------

			if ( IsControlInteracting && Game.ArrowsCenterSprite != null )
			{
				// Inside the circle when the distance is at most the radius, so a touch exactly on
				// the rim counts as over.
				bool isOver = ( controlTouch1Pos - (Vector2) Game.ArrowsCenterSprite.transform.position ).magnitude <= Game.ArrowsRadius;
				if ( isOver )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the touch position stored by the last UpdateUI. Buttons that are Off or
		/// Disappearing never report a hover, even if the touch is within their rect.
		/// </summary>
		public bool IsButtonOver( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return false;

			if ( !IsUIInteractions )
				return false;

			if ( button.Action == BsButton.Actions.Off || button.Action == BsButton.Actions.Disappearing )
				return false;

			// --------- process ---------
			return button.InteractiveRect.Contains( uiTouch1Pos );
		}

		/// <summary>
		/// Reports the latched press flag, which stays true after the Pressed state is left until
		/// ClearButtonInteractedOnce or Off clears it. It reads false while interactions are off or
		/// the button is leaving.
		/// </summary>
		public bool IsButtonPressedOnce( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return false;

			if ( !IsUIInteractions )
				return false;

			if ( button.Action == BsButton.Actions.Off || button.Action == BsButton.Actions.Disappearing )
				return false;

			return button.IsPressedOnce;
		}

		/// <summary>
		/// Same gating as IsButtonPressedOnce. The flag is set on entry to Released only if the
		/// touch was still over the button, or on any ReleasedByKey.
		/// </summary>
		public bool IsButtonReleasedOnce( BsButton button )
		{
			// --------- check ---------
			if ( button == null )
				return false;

			if ( !IsUIInteractions )
				return false;

			if ( button.Action == BsButton.Actions.Off || button.Action == BsButton.Actions.Disappearing )
				return false;

			return button.IsReleasedOnce;
		}

		public void ClearButtonInteractedOnce( BsButton button )
		{
			if ( button == null )
				return;

			// Logs only when there is something to clear, so polling every frame does not flood
			// the log.
			if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
			{
				if ( button.IsPressedOnce || button.IsReleasedOnce )
					xPrintLog( xLogs.Control, "ClearButtonInteractedOnce" ).xPrintLog( " button:" ).xPrintLog( button ).xPrintLn();
			}
			button.IsPressedOnce = false;
			button.IsReleasedOnce = false;
		}

		// ------ update ------

		private void UpdateUI()
		{
			// Touch and drag state are refreshed only while UI interaction is on. With it off the
			// last values stay frozen, but ProcessUI below still animates the buttons.
			if ( uiIsInteracting )
			{
				OrthoCamera uiCamera = (OrthoCamera) Globals.Current.MainCamera;
				if ( uiCamera != null )
				{
					// -------------------- touches pos or 2 --------------------
					
					Vector2 touch1Pos = uiCamera.Touch1Pos;
					// The in-screen test uses raw touch coordinates, before they are converted to
					// world space for the hit tests against button rects.
					bool touch1IsInside = uiCamera.TouchScreenRect.Contains( touch1Pos );

					Vector2 uiNewTouch1Pos = (Vector2) uiCamera.TouchToWorldPoint( touch1Pos );

					bool uiNewTouch1IsDown = uiCamera.Touch1IsDown;

					uiTouch1WasDown = uiTouch1IsDown;
					uiTouch1LastPos = uiTouch1Pos;
					// A press must start inside the touch screen rect, but once down it stays down
					// when the finger drags outside. Touch 2 below has no such carry-over and
					// drops as soon as it leaves.
					uiTouch1IsDown = uiNewTouch1IsDown && ( touch1IsInside || uiTouch1WasDown );
					uiTouch1Pos = uiNewTouch1Pos;

					uiTouch1IsOnScreen = touch1IsInside;

					// On mobile there is no hover. While the finger is up the position is parked
					// at Mobile_TouchPosWhileUp, so no button shows as over. On the first frame of
					// a press the last position is set to the new one, so that frame's drag
					// movement is zero and does not jump from the parked spot.
					if ( Globals.IsMobile )
					{
						if ( !uiTouch1WasDown )
						{
							if ( !uiTouch1IsDown )
								uiTouch1Pos = GameInfo.Mobile_TouchPosWhileUp;
						
							uiTouch1LastPos = uiTouch1Pos;
						}
					}

					// In test builds, mouse capture fading smooths a held drag by moving only part
					// of the way toward the new position each frame. For example, a fade of 10 at
					// 60 fps moves about a sixth of the way.
					if ( xIsGameTest )
					{
						if ( xCaptureMouseFade > 0f )
						{
							if ( uiTouch1IsDown && uiTouch1WasDown )
								uiTouch1Pos = Vector2.Lerp( uiTouch1LastPos, uiTouch1Pos, xCaptureMouseFade * Time.deltaTime );
						}
					}

					if ( !uiTouch1IsDown )
					{
						// The drag-rect flag is decided only on the frame a press starts and lasts
						// until release. A drag that begins on a button, or outside uiDragRect,
						// never feeds the drag speed.
						uiTouch1WasPressedDownInDragRect = false;
					}
					else
					{
						if ( !uiTouch1WasDown )
						{
							if ( uiDragRect.Contains( uiTouch1Pos ) )
							{
								// IsAnyButtonOver here already sees the new uiTouch1Pos set above,
								// so the check is against where the press landed.
								if ( IsAnyButtonOver() )
									uiTouch1WasPressedDownInDragRect = false;
								else
									uiTouch1WasPressedDownInDragRect = true;
							}
						}
					}

					Vector2 uiNewTouch2Pos;
					bool uiNewTouch2IsDown;
					bool touch2IsInside;
					// While the autoplayer runs, the second touch is forced up and placed far off
					// at (-100, -100), so no button can register it.
					if ( autoplayerIsOn )
					{
						uiNewTouch2Pos = new Vector2( -100f, -100f );
						uiNewTouch2IsDown = false;
						touch2IsInside = false;
					}
					else
					{
						Vector2 touch2Pos = uiCamera.Touch2Pos;
						touch2IsInside = uiCamera.TouchScreenRect.Contains( touch2Pos );

						uiNewTouch2Pos = (Vector2) uiCamera.TouchToWorldPoint( touch2Pos );
						uiNewTouch2IsDown = uiCamera.Touch2IsDown;
					}

					uiTouch2WasDown = uiTouch2IsDown;
					uiTouch2LastPos = uiTouch2Pos;
					uiTouch2IsDown = uiNewTouch2IsDown && touch2IsInside;
					uiTouch2Pos = uiNewTouch2Pos;

					if ( Globals.IsMobile )
					{
						if ( !uiTouch2WasDown )
						{
							if ( !uiTouch2IsDown )
								uiTouch2Pos = GameInfo.Mobile_TouchPosWhileUp;
						
							uiTouch2LastPos = uiTouch2Pos;
						}
					}

					// Any finger down counts as activity and stops the idle state.
					if ( uiTouch1IsDown || uiTouch2IsDown )
						StopIdle();
				}

				// -------------------- drag speed ------------------

				if ( uiTouch1WasPressedDownInDragRect && uiTouch1WasDown && uiTouch1IsDown )
				{
					// The index moves forward before writing, so it always points at the newest
					// sample. The buffer's length sets how many frames are averaged.
					uiDragFrameIndex = ( uiDragFrameIndex + 1 ) % uiDragFrameMoves.Length;

					// Each frame's step is capped to ControlMLYDragMovementMax, keeping the
					// direction. Its time is floored at ControlDragMovementTimeMin, so a tiny
					// frame time cannot blow up the speed.
					Vector2 eachDragMovement = uiTouch1Pos - uiTouch1LastPos;
					float eachDragMovementMagnitude = eachDragMovement.magnitude;
					float eachDragTimeMeasured = PerformanceTime;

					float eachDragMovementMax = GameInfo.ControlMLYDragMovementMax;
					if ( eachDragMovementMagnitude > eachDragMovementMax )
						eachDragMovement *= eachDragMovementMax / eachDragMovementMagnitude;

					if ( eachDragTimeMeasured < GameInfo.ControlDragMovementTimeMin )
						eachDragTimeMeasured = GameInfo.ControlDragMovementTimeMin;

					uiDragFrameMoves[ uiDragFrameIndex ] = eachDragMovement;
					uiDragFrameTimes[ uiDragFrameIndex ] = eachDragTimeMeasured;
				}
				else
				{
					// Outside an active drag from the drag rect, the history is wiped so that the
					// next drag starts from zero.
					for ( int i = 0; i < uiDragFrameMoves.Length; i++ )
					{
						uiDragFrameMoves[ i ] = Vector2.zero;
						uiDragFrameTimes[ i ] = 0f;
					}

					uiDragFrameIndex = 0;
				}

				// Starts from last frame's speed, so the release branch below can decay it.
				Vector2 newUIDragSpeed = uiDragSpeed;

				if ( uiTouch1IsDown )
				{
					Vector2 totalMovement = Vector2.zero;
					float totalSpeedTime = 0f;
					float ratio = 1f;

					for ( int i = 0; i < uiDragFrameMoves.Length; i++ )
					{
						// Walks from newest to oldest, wrapping around. Each older sample is
						// weighted by a further factor of ControlDragFrameRatio. For example, with
						// a ratio of 0.5 and newest-first moves of 10, 6 and 4 over 0.02 s each,
						// the totals are 14 units over 0.035 s, about 400 units per second.
						int index = ( uiDragFrameIndex - i + uiDragFrameMoves.Length ) % uiDragFrameMoves.Length;
						totalMovement += uiDragFrameMoves[ index ] * ratio;
						totalSpeedTime += uiDragFrameTimes[ index ] * ratio;
						ratio *= GameInfo.ControlDragFrameRatio;
					}

					// With an empty history, such as on the first frame of a press, the total time
					// is zero and the speed is set to zero instead of being divided.
					if ( totalSpeedTime > 0f )
						newUIDragSpeed = totalMovement / totalSpeedTime;
					else
						newUIDragSpeed = Vector2.zero;

					float speedMagnitude = newUIDragSpeed.magnitude;
					float speedRatio = 1f;
				
					// Rescales the speed by a ratio that runs linearly between UIDragLowRatio and
					// UIDragHighRatio across the low and high speed band. For example, with a band
					// of 100 to 500 and ratios of 0.5 to 1, a speed of 300 is multiplied by 0.75.
					if ( speedMagnitude <= GameInfo.UIDragLowSpeed )
						speedRatio = GameInfo.UIDragLowRatio;
					else if ( speedMagnitude >= GameInfo.UIDragHighSpeed )
						speedRatio = GameInfo.UIDragHighRatio;
					else
						speedRatio = GameInfo.UIDragLowRatio + ( GameInfo.UIDragHighRatio - GameInfo.UIDragLowRatio ) * ( ( speedMagnitude - GameInfo.UIDragLowSpeed ) / ( GameInfo.UIDragHighSpeed - GameInfo.UIDragLowSpeed ) );

					newUIDragSpeed *= speedRatio;
				}
				else
				{
					// After release the speed decays by a factor of (1 - dt / UIDragCoolDownTime)
					// each frame, never below 0. For example, a 0.5 s cooldown at dt 0.05 keeps
					// 90% per frame, and the speed snaps to zero once it falls to
					// UIDragCoolDownLimit.
					newUIDragSpeed *= Mathf.Clamp01( 1f - PerformanceTime / GameInfo.UIDragCoolDownTime );

					if ( newUIDragSpeed.magnitude <= GameInfo.UIDragCoolDownLimit )
						newUIDragSpeed = Vector2.zero;
				}

				// The movement for this frame keeps idle mode off only while it exceeds
				// PerformanceIdleMovementMax, so a slow coast-down can let the game go idle.
				uiDragLastMovement = newUIDragSpeed * PerformanceTime;

				if ( uiDragLastMovement.magnitude > GameInfo.PerformanceIdleMovementMax )
					StopIdle();
				
				uiDragSpeed = newUIDragSpeed;
			}

			// -------------------- process ------------------

			ProcessUI( PerformanceTime );
		}

		private void ProcessUI( float time = 0f )
		{
			// Runs from the last button to the first, once each frame, passing the frame time on.
			for ( int i = mButtons.Count - 1; i >= 0; --i )
			{
				var button = mButtons[ i ];

				ProcessButton( button, time );
			}
		}

		private void ProcessButton( BsButton button, float time = 0f )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// --------- process ---------
			ProcessButton( button, button.Action, time );
		}

		/// <summary>
		/// Applies newAction, then loops. Each pass runs one state's step, and if that step changes
		/// the action, the next pass runs the new state's entry step with zero time. A press can
		/// therefore chain Over, Pressed and more within one call. The loop ends when a pass leaves
		/// the action unchanged.
		/// </summary>
		private void ProcessButton( BsButton button, BsButton.Actions newAction, float time = 0f )
		{
			// --------- check ---------
			if ( button == null )
				return;

			// ---------

			var lastAction = button.Action;
			button.Action = newAction;
			// The full frame time is saved before the loop zeroes it, because the enlarge step
			// after the loop still needs it.
			var lastTotalTime = time;

			while ( true )
			{
				bool isActionJustChanged = false;
				if ( lastAction != button.Action )
				{
					if ( xIsLog && ( xLog & xLogs.Control ) != 0 )
						xPrintLog( xLogs.Control, "ProcessButton" ).xPrintLog( "button:" ).xPrintLog( button ).xPrintLog( ", new action:" ).xPrintLog( button.Action ).xPrintLog( ", last:" ).xPrintLog( lastAction ).xPrintLog( ", time:" ).xPrintLog( button.ActionTimer ).xPrintLn();

					lastAction = button.Action;
					// On a change the timer restarts and time is dropped, so an entry step only
					// initializes and never advances its new animation.
					button.ActionTimer = 0f;
					isActionJustChanged = true;

					button.IsActionDone = false;

					time = 0f;
				}

				button.ActionTimer += time;

				// ------ check affected by touch ------
				if ( button.Transparency < 1f && button.Action != BsButton.Actions.NotUI && button.Action != BsButton.Actions.Off && button.Action != BsButton.Actions.Disappearing && button.Action != BsButton.Actions.StandBy && button.Action != BsButton.Actions.Appearing )
				{
					button.Transparency += time / GameInfo.UIButtonAppearingFastTime;
					if ( button.Transparency > 1f )
						button.Transparency = 1f;
				}

				// Hover, hold and key presses are computed only for interactive buttons that are
				// not NotUI, Off or Disappearing. For all others they stay false, so no transition
				// can start from touch or key.
				bool isInteractionStarted = IsUIInteractions && button.IsInteractive && !( button.Action == BsButton.Actions.NotUI || button.Action == BsButton.Actions.Off || button.Action == BsButton.Actions.Disappearing );
				bool isOver = false;
				bool isJustPressed = false;
				bool isHeldDown = false;
				bool isPressedByKey = false;
				if ( isInteractionStarted )
				{
					// The touch must also be on screen, which stops a drag that has left the
					// screen from hovering buttons.
					isOver = button.InteractiveRect.Contains( uiTouch1Pos ) && uiTouch1IsOnScreen;
					if ( isOver )
					{
						if ( uiTouch1IsDown )
						{
							if ( xIsLog && ( xLog & xLogs.Control ) != 0 && !uiTouch1WasDown )
								xPrintLog( xLogs.Control, "ProcessButton" ).xPrintLog( "just pressed in action:" ).xPrintLog( button ).xPrintLog( ", new action:" ).xPrintLog( button.Action ).xPrintLog( ", time:" ).xPrintLog( button.ActionTimer ).xPrintLn();

							isHeldDown = true;

							// A press counts as just made only on the frame the touch goes down
							// while already over the button. Sliding onto a button with the finger
							// down gives hover and hold, but no press.
							isJustPressed = !uiTouch1WasDown;
						}
					}

					// A matching key press counts as both hover and press for this pass, whatever
					// the touch is doing.
					if ( IsButtonKey( button ) )
					{
						isOver = true;
						isPressedByKey = true;
					}
				}

				switch ( button.Action )
				{
				case BsButton.Actions.NotUI:
					break;

				case BsButton.Actions.Off:
					// Off does its work once, on entry. It makes the button invisible at off
					// scale, clears the latched flags, the pulse count and the enlargement, and
					// hides the info text. Later passes do nothing.
					if ( isActionJustChanged )
					{
						button.Transparency = 0f;
						SetButtonScale( button, GameInfo.UIButtonOffScale );

						button.IsActionDone = true;

						button.IsPressedOnce = false;
						button.IsReleasedOnce = false;
						button.PulseCounter = 0;

						ClearButtonEnlarged( button );
					
						HideButton( button.InfoText );
					}

					break;

				case BsButton.Actions.Appearing:
					StopIdle();

					// The appear duration depends on the button type; any type not listed uses
					// UIButtonAppearingTime.
					if ( isActionJustChanged )
					{
						SetButtonColor( button, uiButtonNormalColor, uiButtonMaterial );

						switch ( button.Type )
						{
						case BsButton.Types.GameText:
							button.ActionTime = GameInfo.UIGameTextAppearingTime;
							break;
						case BsButton.Types.GameButton:
							button.ActionTime = GameInfo.UIGameButtonAppearingTime;
							break;
						case BsButton.Types.UIText:
							button.ActionTime = GameInfo.UITextAppearingTime;
							break;
						default:
							button.ActionTime = GameInfo.UIButtonAppearingTime;
							break;
						}

						HideButton( button.InfoText );
					}

					float appearingScale = button.IsInteractive ? GameInfo.UIButtonNormalScale : GameInfo.UIButtonNormalScaleIfNonInteractive;
					// Scale eases toward normal with a Lerp fraction of dt / UIButtonNormalTime
					// each frame, while transparency rises linearly over ActionTime.
					SetButtonScale( button, Mathf.Lerp( GetButtonScale( button ), appearingScale, time / GameInfo.UIButtonNormalTime ) );

					button.Transparency += time / button.ActionTime;

					// Hovering cuts the appear short and goes straight to Over. Otherwise the
					// button reaches StandBy once it is fully opaque.
					if ( isOver )
						button.Action = BsButton.Actions.Over;
					else if ( button.Transparency >= 1f )
						button.Action = BsButton.Actions.StandBy;
					else
						break;
					break;

				case BsButton.Actions.Disappearing:
					StopIdle();

					if ( isActionJustChanged )
					{
						switch ( button.Type )
						{
						case BsButton.Types.GameText:
							button.ActionTime = GameInfo.UIGameTextDisappearingTime;
							break;
						case BsButton.Types.GameButton:
							button.ActionTime = GameInfo.UIGameButtonDisappearingTime;
							break;
						case BsButton.Types.UIText:
							button.ActionTime = GameInfo.UITextDisappearingTime;
							break;
						default:
							button.ActionTime = GameInfo.UIButtonDisappearingTime;
							break;
						}

						HideButton( button.InfoText );
					}

					// Transparency falls linearly over ActionTime, and at zero the button goes
					// Off, which then runs its entry reset in the same call.
					button.Transparency -= time / button.ActionTime;
					if ( button.Transparency <= 0f )
						button.Action = BsButton.Actions.Off;
					else
						break;
					break;

				case BsButton.Actions.StandBy:
					if ( isActionJustChanged )
					{
						button.IsActionDone = true;

						button.ActionTime = GameInfo.UIButtonNormalTime;

						HideButton( button.InfoText );
					}

					// Color and scale ease back to normal. A Lerp fraction of dt / ActionTime
					// moves part of the remaining gap each frame, so the approach slows as it
					// nears the target.
					SetButtonColor( button, Color.Lerp( button.Color, uiButtonNormalColor, time / button.ActionTime ) );

					float standByScale = button.IsInteractive ? GameInfo.UIButtonNormalScale : GameInfo.UIButtonNormalScaleIfNonInteractive;
					SetButtonScale( button, Mathf.Lerp( GetButtonScale( button ), standByScale, time / button.ActionTime ) );

					if ( !IsUIInteractions )
						break;

					// A touch device enters Over from StandBy only by a fresh press, or by a key;
					// with no press, hover alone needs the touch up. Holding a finger down and
					// sliding onto the button does not select it.
					if ( isOver && !uiTouch1IsDown || isJustPressed || isPressedByKey )
						button.Action = BsButton.Actions.Over;
					else
						break;
					break;

				case BsButton.Actions.Pulse:
					StopIdle();

					// Pulse, Over, Pressed and Released all fall back to StandBy when interactions
					// are switched off.
					if ( !IsUIInteractions )
					{
						button.Action = BsButton.Actions.StandBy;
						break;
					}

					if ( isActionJustChanged )
					{
						button.IsActionDone = true;

						button.ActionTime = GameInfo.UIButtonPulseTime;
						// The starting scale is stored in ActionValue, so the first half of the
						// pulse grows from wherever the button was.
						button.ActionValue = GetButtonScale( button );
						button.PulseCounter++;
					}

					SetButtonColor( button, Color.Lerp( button.Color, uiButtonNormalColor, time / button.ActionTime ) );

					// The first half eases scale from ActionValue up to UIButtonPulseScale, and
					// the second half eases from there to the normal scale. For example, with a
					// 0.4 s pulse, timer 0.1 is halfway up and timer 0.3 is halfway back.
					if ( button.ActionTimer < button.ActionTime / 2f )
					{
						float ratio = Toolkit.GetSmoothRatio( button.ActionTimer / ( button.ActionTime / 2f ) );
						SetButtonScale( button, ratio * ( GameInfo.UIButtonPulseScale - button.ActionValue ) + button.ActionValue );
					}
					else
					{
						float ratio = Toolkit.GetSmoothRatio( button.ActionTimer / ( button.ActionTime / 2f ) - 1f );
						float scale = button.IsInteractive ? GameInfo.UIButtonNormalScale : GameInfo.UIButtonNormalScaleIfNonInteractive;
						SetButtonScale( button, ratio * ( scale - GameInfo.UIButtonPulseScale ) + GameInfo.UIButtonPulseScale );
					}

					if ( button.ActionTimer >= button.ActionTime )
						button.Action = BsButton.Actions.StandBy;
					else
						break;
					break;

				case BsButton.Actions.Over:
					StopIdle();

					if ( !IsUIInteractions )
					{
						button.Action = BsButton.Actions.StandBy;
						break;
					}

					if ( isActionJustChanged )
					{
						button.ActionTime = GameInfo.UIButtonOverTime;
					}
				
					// The info text appears after 0.4 s of continuous hover and is hidden again on
					// entry to StandBy, Appearing, Disappearing or Off.
					if ( button.ActionTimer >= 0.4f && !IsButtonVisible( button.InfoText ) )
						ShowButton( button.InfoText );

					SetButtonColor( button, Color.Lerp( button.Color, uiButtonSelectionColor, time / button.ActionTime ) );
					SetButtonScale( button, Mathf.Lerp( GetButtonScale( button ), GameInfo.UIButtonOverScale, time / button.ActionTime ) );

					if ( button.ActionTimer > button.ActionTime )
						button.IsActionDone = true;

					// A key press leads to PressedByKey and a touch press to Pressed, so the
					// release logic can tell them apart. Losing hover returns to StandBy.
					if ( isJustPressed || isPressedByKey )
						button.Action = isPressedByKey ? BsButton.Actions.PressedByKey : BsButton.Actions.Pressed;
					else if ( !isOver )
						button.Action = BsButton.Actions.StandBy;
					else
						break;
					break;

				case BsButton.Actions.Pressed:
				case BsButton.Actions.PressedByKey:
					StopIdle();

					if ( !IsUIInteractions )
					{
						button.Action = BsButton.Actions.StandBy;
						break;
					}

					if ( isActionJustChanged )
					{
						if ( button.SoundSelection == BsButton.SoundSelections.Pressed || button.SoundSelection == BsButton.SoundSelections.Both )
							PlaySound( GameInfo.SoundButtonPressed );
					
						button.ActionTime = GameInfo.UIButtonPressedUpTime;

						// The latched flag stays true after this state ends, until a caller clears
						// it or the button turns Off.
						button.IsPressedOnce = true;
					}

					SetButtonColor( button, Color.Lerp( button.Color, uiButtonSelectionColor, time / button.ActionTime ) );
					SetButtonScale( button, Mathf.Lerp( GetButtonScale( button ), GameInfo.UIButtonPressedScale, time / button.ActionTime ) );


					if ( button.ActionTimer > button.ActionTime )
						button.IsActionDone = true;

					// A touch press is cancelled without any release when the finger slides off. A
					// press is released when the finger lifts, or when the key form ends, or, if
					// UIButtonPressedKeepTime is not negative, once the hold has lasted ActionTime
					// plus that keep time.
					if ( button.Action == BsButton.Actions.Pressed && !isOver )
						button.Action = BsButton.Actions.StandBy;
					else if ( !isHeldDown && !isPressedByKey || GameInfo.UIButtonPressedKeepTime >= 0f && button.ActionTimer >= button.ActionTime + GameInfo.UIButtonPressedKeepTime )
						button.Action = button.Action == BsButton.Actions.Pressed ? BsButton.Actions.Released : BsButton.Actions.ReleasedByKey;
					else
						break;
					break;

				case BsButton.Actions.Released:
				case BsButton.Actions.ReleasedByKey:
					StopIdle();

					if ( !IsUIInteractions )
					{
						button.Action = BsButton.Actions.StandBy;
						break;
					}

					if ( isActionJustChanged )
					{
						if ( button.SoundSelection == BsButton.SoundSelections.Released || button.SoundSelection == BsButton.SoundSelections.Both )
							PlaySound( GameInfo.SoundButtonReleased );
					
						button.ActionTime = GameInfo.UIButtonPressedDownTime;

						// A touch release counts only if the finger was still over the button; a
						// key release always counts.
						if ( isOver || button.Action == BsButton.Actions.ReleasedByKey )
							button.IsReleasedOnce = true;
					}

					SetButtonColor( button, Color.Lerp( button.Color, uiButtonSelectionColor, time / button.ActionTime ) );
					SetButtonScale( button, Mathf.Lerp( GetButtonScale( button ), GameInfo.UIButtonOverScale, time / button.ActionTime ) );

					if ( button.ActionTimer > button.ActionTime )
						button.IsActionDone = true;

					// Released lasts one ActionTime and then returns to StandBy, or sooner when a
					// touch release loses hover. A new press in the meantime goes to Pressed, even
					// when it came from a key.
					if ( button.Action == BsButton.Actions.Released && !isOver || button.IsActionDone )
						button.Action = BsButton.Actions.StandBy;
					else if ( isJustPressed || isPressedByKey )
						button.Action = BsButton.Actions.Pressed;
					else
						break;
					break;
				}

				// Only the first pass of a call gets the frame time. Later passes for chained
				// states run with zero, so one frame's time is never spent twice.
				time = 0f;

				// -------------------- re-process new action by last action ------------------

				if ( lastAction == button.Action )
					break;
			}

			// -------------------- enlarge ------------------

			if ( button.EnlargeSprite != null )
			{
				// Off buttons skip this, because ClearButtonEnlarged already reset their sprite on
				// entry.
				if ( button.Action != BsButton.Actions.Off )
				{
					float lastScale = GetButtonEnlarging( button );
					float newScale = lastScale;

					if ( button.IsEnlarged )
					{
						// The sprite eases toward UIButtonEnlargedScale and snaps the last stretch
						// once within UIButtonEnlargedScaleNear. For example, with a target of 1.2
						// and a near value of 0.01, a scale of 1.195 jumps to 1.2, so the Lerp
						// does not creep forever.
						if ( newScale >= GameInfo.UIButtonEnlargedScale - GameInfo.UIButtonEnlargedScaleNear )
							newScale = GameInfo.UIButtonEnlargedScale;
						else
							newScale = Mathf.Lerp( newScale, GameInfo.UIButtonEnlargedScale, lastTotalTime / GameInfo.UIButtonAppearingFastTime );
					}
					else
					{
						// Shrinking back to 1 uses the slower UIGameButtonDisappearingTime as its
						// rate, with the same snap band.
						if ( newScale <= 1f + GameInfo.UIButtonEnlargedScaleNear )
							newScale = 1f;
						else
							newScale = Mathf.Lerp( newScale, 1f, lastTotalTime / GameInfo.UIGameButtonDisappearingTime );
					}

					// The sprite is written only when the scale actually changed, which leaves a
					// resting sprite's position alone.
					if ( newScale != lastScale )
						SetButtonEnlarging( button, newScale );
				}
			}

			// Runs once per call, after all state changes and the enlarge step, so the button
			// shows its final values for the frame.
			button.Refresh();
		}

		// ------ formating text ------

		private string FormatUIText( string text )
		{
			// Null and empty input both give an empty string without calling the formatter.
			if ( string.IsNullOrEmpty( text ) )
				return string.Empty;

			// Tag replacement uses the uiTextsByFormatingTags and uiNumbersByID tables, with
			// String.Empty passed as the last argument.
			return Toolkit.FormatWithTags( text, uiTextsByFormatingTags, uiNumbersByID, String.Empty );
		}

		//----------------------------- music -----------------------------

		private void LoadMusic()
        {
			// Resetting the index to -1 makes the next StopAndSetNextMusic or GetCurrentGameMusic
			// pick a random track instead of moving on from an old one.
			musicAction = MusicActions.Loading;

			musicIndex = -1;

			// --------- log ---------
			if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
				xPrintLog( xLogs.Sound, "LoadMusic" ).xPrintLog( "first index:" ).xPrintLog( musicIndex ).xPrintLn();
		}

		private void UpdateMusic()
		{
			// Runs every frame with the current action. Neither listed case does more work here,
			// so the call only stores the action again.
			ProcessMusic( musicAction, PerformanceTime );
		}

		private void ProcessMusic( MusicActions newMusicAction, float time = 0f )
		{
			musicAction = newMusicAction;
			switch ( musicAction )
			{
			case MusicActions.Loading:
				break;

			case MusicActions.Game:
				break;
			}
		}

		public void StopAndSetNextMusic()
		{
			// --------- check ---------
			if ( GameMusics == null )
				return;

			// With no tracks, nothing is stopped and nothing changes.
			if ( GameMusics.Length <= 0 )
				return;

			// -------- stop -------
			StopMusic();

			// -------- set next -------
			if ( musicIndex < 0 )
				musicIndex = Random.Range( 0, GameMusics.Length );
			else
			{
				musicIndex++;
				if ( musicIndex >= GameMusics.Length )
					musicIndex = 0;
			}

			// ---------
			mMusicName = GameMusics[ musicIndex ];

			if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
				xPrintLog( xLogs.Sound, "StopAndSetNextMusic" ).xPrintLog( "Stop and set next game music ready:" ).xPrintLog( GameMusics[ musicIndex ] ).xPrintLog( ", current game music index:" ).xPrintLog( musicIndex ).xPrintLn();
		}

		/// <summary>
		/// With no name, the current game track is played. If there are no tracks at all, it
		/// returns without touching the music or mMusicName.
		/// </summary>
		public void PlayMusic( string musicName = null )
		{
			//--------- check first input ---------
			if ( string.IsNullOrEmpty( musicName ) )
				musicName = GetCurrentGameMusic();

			if ( string.IsNullOrEmpty( musicName ) )
				return;

			// ---------
			if ( musicName == Menu.StopMusicName )
			{
				if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
					xPrintLog( xLogs.Sound, "PlayMusic" ).xPrintLog( "Stop music:" ).xPrintLog( BsGlobals.PersistenceGlobals.CurrentMusic ).xPrintLog( ", current game music index:" ).xPrintLog( musicIndex ).xPrintLn();

				BsGlobals.PersistenceGlobals.StopMusic();
			}
			else
			{
				if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
					xPrintLog( xLogs.Sound, "PlayMusic" ).xPrintLog( "Play music:" ).xPrintLog( musicName ).xPrintLog( ", current game music index:" ).xPrintLog( musicIndex ).xPrintLn();

				BsGlobals.PersistenceGlobals.PlayMusic( musicName );
			}

			// ---------
			mMusicName = musicName;
		}

		/// <summary>
		/// Stops by way of PlayMusic, so mMusicName becomes the stop sentinel. The immediate form
		/// also kills the music in the persistent globals after the stop.
		/// </summary>
		public void StopMusic( bool isImmediate = false )
		{
			PlayMusic( Menu.StopMusicName );

			if ( isImmediate )
				BsGlobals.PersistenceGlobals.KillMusic();
		}

		/// <summary>
		/// Sets musicIndex by priority: first the track already playing in the persistent globals,
		/// then the last track named here, and otherwise a default. The default is index 0 when
		/// IsTapFreeAtFirst is false and a random index when it is true. Names not found in
		/// GameMusics fall through to the next choice.
		/// </summary>
		private void DetectCurrentGameMusic()
		{
			// --------- check ---------
			if ( GameMusics == null )
				return;

			if ( GameMusics.Length <= 0 )
				return;

			// ---------
			var current = BsGlobals.PersistenceGlobals.CurrentMusic;
			if ( !string.IsNullOrEmpty( current ) )
			{
				for ( int i = 0; i < GameMusics.Length; i++ )
				{
					if ( current == GameMusics[ i ] )
					{
						if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
							xPrintLog( xLogs.Sound, "DetectCurrentGameMusic" ).xPrintLog( "Detected game music:" ).xPrintLog( current ).xPrintLog( ", i:" ).xPrintLog( i ).xPrintLn();

						musicIndex = i;
						return;
					}
				}
            }

			//----------

            if ( !string.IsNullOrEmpty( mMusicName ) )
            {
                for (int i = 0; i < GameMusics.Length; i++)
                {
                    if (mMusicName == GameMusics[i])
                    {
                        if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
                            xPrintLog( xLogs.Sound, "DetectCurrentGameMusic" ).xPrintLog( "Game music from menu:" ).xPrintLog( mMusicName ).xPrintLog(", i:" ).xPrintLog( i ).xPrintLn();

                        musicIndex = i;
                        return;
                    }
                }
            }

			//----------

			musicIndex = !IsTapFreeAtFirst ? 0 : Random.Range( 0, GameMusics.Length );

            if ( xIsLog && ( xLog & xLogs.Sound ) != 0 )
				xPrintLog( xLogs.Sound, "DetectCurrentGameMusic" ).xPrintLog( "random index:" ).xPrintLog( musicIndex ).xPrintLn();
		}

		public string GetCurrentGameMusic()
		{
			if ( GameMusics == null )
				return null;

			if ( GameMusics.Length <= 0 )
				return null;

			// An unset or out-of-range index is replaced with a random valid one, so this read may
			// change musicIndex as a side effect.
			if ( musicIndex < 0 || musicIndex >= GameMusics.Length )
				musicIndex = Random.Range( 0, GameMusics.Length );

			return GameMusics[ musicIndex ];
		}

		public bool IsMusicFadingOrLoading()
		{
			// Fading and loading are tracked in the persistent globals, not here.
			return BsGlobals.PersistenceGlobals.IsMusicFadingOrLoading();
		}
	}
}
