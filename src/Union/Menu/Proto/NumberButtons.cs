/*
 * Shows a number that moves toward a target over successive menu updates. Value sets only the
 * target, while DisplayedValue sets both the target and the shown number, for an instant jump.
 * Each update moves the shown number by a percentage of the remaining gap, waits IncreasingTime or
 * DecreasingTime between steps and plays the matching particle system. Both particle systems stop
 * once the two values match.
 */
using Union.Common;
using Union.Visuals;
using UnityEngine;

namespace Union.Menu.Proto
{
public class BasicNumberButton : MenuItem
{
	public int IncreasingStepPercent = 100;
	public int DecreasingStepPercent = 100;
	public TextMeshProSprite TextSprite;

	public ParticleSystem IncreasingPx;
	public float IncreasingTime;

	public ParticleSystem DecreasingPx;
	public float DecreasingTime;

	protected int mValue;
	protected int mDisplayedValue;

	private float changeTimer;

	public int Value {
		get {
			return mValue;
		}
		set {
			mValue = value;
		}
	}
	
	public int DisplayedValue {
		get {
			return mDisplayedValue;
		}
		set {
			mValue = value;

			int prevDisplayedValue = mDisplayedValue;
			mDisplayedValue = value;

			if (prevDisplayedValue != mDisplayedValue) {
				OnDisplayedValueIsChanged();
			}
		}
	}

	private void LoadValue()
	{
		if (TextSprite != null) {
			TextSprite.LoadComponent();
			TextSprite.Text = mDisplayedValue.ToString();
		}
	}
	
	private void UpdateValue()
	{
		if (mValue == mDisplayedValue) {
			changeTimer = 0;

			if (IncreasingPx != null) {
				IncreasingPx.Stop();
			}
			if (DecreasingPx != null) {
				DecreasingPx.Stop();
			}
			return;
		}

		// The timer counts down, and the next step happens on the frame it reaches zero.
		if (changeTimer > 0) {
			changeTimer -= Time.deltaTime;
			if (changeTimer > 0f) {
				return;
			}
			changeTimer = 0;
		}

		// The step is integer division with a minimum of one unit. A gap of 10 at 30 percent steps
		// by 3. A gap of 5 gives 1, since 150/100 truncates. A gap of -3 at 20 percent gives -1. A
		// percentage of 100 closes the gap in one step, and larger values are clamped back to the
		// target below.
		int delta = mValue - mDisplayedValue;
		int step;

		if (delta > 0) {
			step = delta * IncreasingStepPercent / 100;
			if (step == 0) {
				step = 1;
			}
			changeTimer = IncreasingTime;

			if (IncreasingPx != null) {
				IncreasingPx.Play();
			}
		}else {
			step = delta * DecreasingStepPercent / 100;
			if (step == 0) {
				step = -1;
			}
			changeTimer = DecreasingTime;

			if (DecreasingPx != null) {
				DecreasingPx.Play();
			}
		}

		int prevDisplayedValue = mDisplayedValue;
		mDisplayedValue += step;
		
		if (delta > 0) {
			if (mDisplayedValue > mValue) {
				mDisplayedValue = mValue;
			}
		}else {
			if (mDisplayedValue < mValue) {
				mDisplayedValue = mValue;
			}
		}

		if (prevDisplayedValue != mDisplayedValue) {
			OnDisplayedValueIsChanged();
		}
	}
	
	/// <summary>
	/// An override that does not call base leaves the text unchanged.
	/// </summary>
	public virtual void OnDisplayedValueIsChanged()
	{
		if (TextSprite != null) {
			TextSprite.Text = mDisplayedValue.ToString();
		}
	}

	public override void OnMenuIsLoading()
	{
		base.OnMenuIsLoading();
		LoadValue();
	}
	
	public override void OnMenuIsUpdating()
	{
		base.OnMenuIsUpdating();
		UpdateValue();
	}
}
}
