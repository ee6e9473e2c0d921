/*
 * Splits a menu transition into a conjure-away phase, a switch phase and a conjure-up phase, all
 * driven from OnControlIsTransitioning. Each call adds frame time and increments a call counter.
 * It then loops through the statuses, resetting both values on each change, until a pass leaves
 * the status unchanged. Nothing in this class moves ConjuringAway or ConjuringUp onward except
 * OnControlIsAccomplishing, which sends a running transition straight to SwitchingToNext. If a
 * next scene exists, the switch finishes at once. Otherwise control moves between menus at a tenth
 * of normal time until the wait count is met.
 */
using Union.Visuals;
using UnityEngine;

namespace Union.Menu.Proto
{
public class ConjureTransition : MenuTransition
{
	public enum ConjuringStatus
	{
		Begining,
		ConjuringAwayBegin,
		ConjuringAway,
		ConjuringAwayEnd,

		SwitchingToNext,
		SwitchingToNextUpdating,

		ConjuringUpBegin,
		ConjuringUp,
		ConjuringUpEnd,

		Finished
	}

	protected ConjureTransition.ConjuringStatus conjuringStatus;
	protected float conjuringStatusTimer;
	protected int conjuringStatusUpdateCounter;

	protected virtual void OnConjureIsProcessing()
	{
	}

	/// <summary>
	/// The counter restarts at 0 on entering SwitchingToNextUpdating and is checked in the same
	/// pass, so 0 moves on within the same call. For example, a value of 2 waits for two more
	/// transitioning calls.
	/// </summary>
	protected virtual int OnConjureIsGettingWaitCounterBeforeUp()
	{
		return 0;
	}

	protected override void OnControlIsStarting()
	{
		base.OnControlIsStarting();
	}

	protected override void OnControlIsBeginingOfTransitioning()
	{
		base.OnControlIsBeginingOfTransitioning();

		conjuringStatus = ConjuringStatus.Begining;
	}

	protected override void OnControlIsTransitioning()
	{
		base.OnControlIsTransitioning();

		conjuringStatusTimer += Time.deltaTime;
		conjuringStatusUpdateCounter++;

		ConjuringStatus prevStatus = conjuringStatus;

		for(;;) {
			if (prevStatus != conjuringStatus) {
				prevStatus = conjuringStatus;
				conjuringStatusTimer = 0f;
				conjuringStatusUpdateCounter = 0;
			}

			OnConjureIsProcessing();
			
			switch (conjuringStatus) {
			case ConjuringStatus.Begining:
				conjuringStatus = ConjuringStatus.ConjuringAwayBegin;
				break;
			
			case ConjuringStatus.ConjuringAwayBegin:
				conjuringStatus = ConjuringStatus.ConjuringAway;
				break;
			
			case ConjuringStatus.ConjuringAway:
				break;
			
			case ConjuringStatus.ConjuringAwayEnd:
				conjuringStatus = ConjuringStatus.SwitchingToNext;
				break;
			
			case ConjuringStatus.SwitchingToNext:
				if (Scene.NextScene != null) {
					FinishIt();
					conjuringStatus = ConjuringStatus.Finished;
				}else {
					if (Scene.ActiveMenu != null) {
						Scene.ActiveMenu.SetEnableOnControl(false);
					}
					if (Scene.NextMenu != null) {
						Scene.NextMenu.SetEnableOnControl(true);
					}
					// Time runs at 0.1 speed while the next menu takes control. It goes back to 1
					// only if the time scale is still above 0 and at most 1, so a pause set to 0
					// in the meantime is kept.
					Time.timeScale = 0.1f;
					conjuringStatus = ConjuringStatus.SwitchingToNextUpdating;
				}
				break;
			
			case ConjuringStatus.SwitchingToNextUpdating:
				if (conjuringStatusUpdateCounter >= OnConjureIsGettingWaitCounterBeforeUp()) {
					if (Time.timeScale > 0 && Time.timeScale <= 1f) {
						Time.timeScale = 1f;
					}
					conjuringStatus = ConjuringStatus.ConjuringUpBegin;
				}else {
					break;
				}
				break;
			
			case ConjuringStatus.ConjuringUpBegin:
				conjuringStatus = ConjuringStatus.ConjuringUp;
				break;
			
			case ConjuringStatus.ConjuringUp:
				break;
			
			case ConjuringStatus.ConjuringUpEnd:
				FinishIt();
				conjuringStatus = ConjuringStatus.Finished;
				break;
			
			case ConjuringStatus.Finished:
				break;
			}
			
			if (prevStatus == conjuringStatus) {
				break;
			}
		}
	}

	protected override void OnControlIsAccomplishing()
	{
		base.OnControlIsAccomplishing();

		// This only applies while the base status is Transition; in any other status the conjuring
		// state is left alone.
		if (CurrentStatus != MenuTransition.ControlStatus.Transition) {
			return;
		}

		conjuringStatus = ConjuringStatus.SwitchingToNext;
	}
}
}
