/*
 * Runs a progress bar through the same fade state machine as the message box, but its state
 * follows a private mIsActivated flag. The menu sets the flag through
 * OnProgressBarIsActivatingByMenu. Ready or Cancel clear it and report a result to the menu.
 * ProcessActions reacts to the flag from any state, including Inactive, and reverses a fade that
 * is halfway through. IsActive reads this state, and assigning it asks the menu to show or hide
 * the bar.
 */
using Union.Visuals;
using Union.Common;
using UnityEngine;

namespace Union.Menu
{
public class ProgressBar : MenuItem
{
	public enum Actions
	{
		Awake,
		Start,
		Inactive,

		ActivatingBegin,
		Activating,
		ActivatingEnd,
		Active,

		InactivatingBegin,
		Inactivating,
		InactivatingEnd
	}

	public enum Results
	{
		// Закрыли с указанием на то, что готово
		Ready,
		// Закрыли с указанием на то, что отменили 
		Cancel
	}

	public AnySprite MainSprite;
	public AnySprite ShadowSprite;
	public TextMeshProSprite TitleText;

	public float ActivatingTime = 0.5f;
	public float InactivatingTime = 0.5f;

	/// <summary>
	/// The getter is true at once while the flag is set. It is false in Awake, Start and Inactive
	/// without processing. Otherwise it settles the state first, so a bar that is still fading out
	/// reads true until it reaches Inactive. The setter asks the menu to hide only when the bar
	/// currently reads active.
	/// </summary>
	public bool IsActive {
		get {
			if (mIsActivated) {
				return true;
			}

			if (action == Actions.Awake || action == Actions.Start || action == Actions.Inactive) {
				return false;
			}

			ProcessActions();
			return (action != Actions.Inactive);
		}

		set {
			if (value) {
				Menu.ShowProgressBar();
			}else if (IsActive) {
				Menu.HideProgressBar();
			}
		}
	}

	private bool mIsActivated;
	protected ProgressBar.Actions action;
	protected float activatingValue;
	protected string originalTitleText;

	private void LoadActions()
	{
		if (MainSprite == null) {
			MainSprite = LoadComponent<AnySprite>();
		}

		if (TitleText != null) {
			TitleText.LoadComponent();
			originalTitleText = TitleText.Text;
		}

		action = Actions.Awake;
		activatingValue = 0f;
	}

	private void UpdateActions()
	{
		switch (action) {
		case Actions.Activating:
			if (ActivatingTime <= 0f) {
				activatingValue = 1f;
			}else {
				activatingValue += Time.deltaTime / ActivatingTime;
				if (activatingValue > 1f) {
					activatingValue = 1f;
				}
			}
			if (MainSprite != null) {
				MainSprite.LocalTransparency = activatingValue;
			}
			if (ShadowSprite != null) {
				ShadowSprite.LocalTransparency = activatingValue;
			}
			break;

		case Actions.Inactivating:
			if (InactivatingTime <= 0f) {
				activatingValue = 0f;
			}else {
				activatingValue -= Time.deltaTime / InactivatingTime;
				if (activatingValue < 0f) {
					activatingValue = 0f;
				}
			}
			if (MainSprite != null) {
				MainSprite.LocalTransparency = activatingValue;
			}
			if (ShadowSprite != null) {
				ShadowSprite.LocalTransparency = activatingValue;
			}
			break;
		}

		ProcessActions();
	}

	public void ProcessActions()
	{
		ProcessActions(action);
	}

	protected void ProcessActions(ProgressBar.Actions newAction)
	{
		ProgressBar.Actions prevAction = action;
		action = newAction;

		for(;;) {
			if (prevAction != action) {
				prevAction = action;
			}

			switch (action) {
			case Actions.Awake:
				action = Actions.Start;
				break;

			case Actions.Start:
				if (mIsActivated) {
					action = Actions.ActivatingEnd;
				}else {
					action = Actions.InactivatingEnd;
					break;
				}
				break;

			// Unlike the message box, Inactive is not a final rest: once the flag is set, the
			// fade-in starts on the next processing.
			case Actions.Inactive:
				if (mIsActivated) {
					action = Actions.ActivatingBegin;
				}else {
					break;
				}
				break;

			case Actions.ActivatingBegin:
				if (MainSprite != null) {
					MainSprite.LocalTransparency = 0f;
				}
				if (ShadowSprite != null) {
					ShadowSprite.LocalTransparency = 0f;
				}
				gameObject.SetActive(true);
				action = Actions.Activating;
				break;

			// When the flag is cleared in the middle of a fade-in, the bar reverses from its
			// current value. For example, at 0.6 the fade-out continues down from 0.6 instead of
			// from 1.
			case Actions.Activating:
				if (!mIsActivated) {
					action = Actions.Inactivating;
				}else if (activatingValue >= 1f) {
					action = Actions.ActivatingEnd;
				}else {
					break;
				}
				break;

			case Actions.ActivatingEnd:
				if (MainSprite != null) {
					MainSprite.LocalTransparency = 1f;
				}
				if (ShadowSprite != null) {
					ShadowSprite.LocalTransparency = 1f;
				}
				gameObject.SetActive(true);
				action = Actions.Active;
				break;

			case Actions.Active:
				if (!mIsActivated) {
					action = Actions.InactivatingBegin;
				}else {
					break;
				}
				break;

			case Actions.InactivatingBegin:
				action = Actions.Inactivating;
				break;

			case Actions.Inactivating:
				if (mIsActivated) {
					action = Actions.Activating;
				}else if (activatingValue <= 0f) {
					action = Actions.InactivatingEnd;
				}else {
					break;
				}
				break;

			case Actions.InactivatingEnd:
				if (MainSprite != null) {
					MainSprite.LocalTransparency = 0f;
				}
				if (ShadowSprite != null) {
					ShadowSprite.LocalTransparency = 0f;
				}
				gameObject.SetActive(false);
				action = Actions.Inactive;
				break;
			}

			if (prevAction == action) {
				break;
			}
		}
	}

	/// <summary>
	/// Returns silently when the flag is already clear, so repeated Ready or Cancel calls report
	/// only once. The menu is notified right after the state is processed, which can be before the
	/// fade-out finishes.
	/// </summary>
	public void Ready()
	{
		ProcessActions();
		if ( ! mIsActivated) {
			return;
		}
		mIsActivated = false;
		ProcessActions();
		Menu.OnProgressBarIsClosed(this, Results.Ready);
	}

	public void Cancel()
	{
		ProcessActions();
		if ( ! mIsActivated) {
			return;
		}
		mIsActivated = false;
		ProcessActions();
		Menu.OnProgressBarIsClosed(this, Results.Cancel);
	}

	/// <summary>
	/// The flag is set before the second ProcessActions, which uses it to start or reverse into a
	/// fade-in from whatever state the bar is in.
	/// </summary>
	public virtual void OnProgressBarIsActivatingByMenu(string titleText = null)
	{
		ProcessActions();

		mIsActivated = true;

		if (string.IsNullOrEmpty(titleText)) {
			titleText = originalTitleText;
		}
		if (TitleText != null) {
			TitleText.Text = titleText;
		}

		ProcessActions();
	}

	/// <summary>
	/// isReady selects whether Ready or Cancel reports the result.
	/// </summary>
	public virtual void OnProgressBarIsInactivatingByMenu(bool isReady = true)
	{
		if (isReady) {
			Ready();
		}else {
			Cancel();
		}
	}

	public override void OnMenuIsLoading()
	{
		base.OnMenuIsLoading();

		LoadActions();
	}

	public override void OnMenuIsUpdating()
	{
		base.OnMenuIsUpdating();

		UpdateActions();
	}

	protected override bool OnMenuItemIsGettingUpdating()
	{
		if (action == Actions.Inactive) {
			return false;
		}

		return base.OnMenuItemIsGettingUpdating();
	}
}
}
