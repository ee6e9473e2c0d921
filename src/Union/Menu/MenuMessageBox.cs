/*
 * Runs a menu message box through a fade-in and fade-out state machine. On menu load it caches the
 * main sprite and the designed title and description texts. Each menu update moves a fade value
 * and then settles the state. The owning menu opens and closes the box through the two
 * OnMessageBoxIs…ByMenu callbacks, while Show and Close only forward to the menu's ShowMessageBox
 * and HideMessageBox. The result recorded by Close is reported back to the menu when the fade-out
 * ends, and a box that is Inactive reports itself as not needing updates.
 */
using Union.Visuals;
using Union.Common;
using UnityEngine;

namespace Union.Menu
{
public class MessageBox : MenuItem
{
	/// <summary>
	/// The Begin and End states do a single step and then move on within the same ProcessActions
	/// call. Activating and Inactivating wait for the fade value to reach its limit. Awake and
	/// Start are only passed through on the first processing. Active and Inactive are the states
	/// the box rests in.
	/// </summary>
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
		// Было запрошено, но показать не получилось
		CantBeActivated,
		// Просто закрытое окошко (в основном по таймауту)
		Inactivated,

		// Нажали на кнопку "Окей" или на активную область вокруг
		Ok,
		// Нажали на кнопку "Отменить" или на неактивную область вокруг
		Cancel,

		// Нажали на кнопку "ДА"
		Yes,
		// Нажали на кнопку "НЕТ"
		No,

		// Нажали на кнопку "ЗАКРЫТЬ" / "ВЕРНУТЬСЯ" / т.п. 
		// Имеет смысл только в спец. случаях при использовании доп. атрибута "Результат"
		Close,

		// Нажали на кнопку "ВПЕРЕД" / "ДАЛЕЕ"
		Next,
		// Нажали на кнопку "НАЗАД" / "ПРЕДЫДУЩАЯ"
		Prev,

		// Нажали на кнопку "ИГРАТЬ"
		Play,
		// Нажали на кнопку "СОХРАНИТЬ"
		Save,
		// Нажали на кнопку "ЗАГРУЗИТЬ"
		Load,
		// Нажали на кнопку "УДАЛИТЬ"
		Delete,
		// Нажали на кнопку "ВСТАВИТЬ"
		Insert,

		// Нажали на кнопку "ВЫХОД"
		Exit
	}

	public string Name;
	public AnySprite MainSprite;
	public AnySprite ShadowSprite;
	public TextMeshProSprite TitleText;
	public TextMeshProSprite DescriptionText;

	public float ActivatingTime = 0.5f;
	public float InactivatingTime = 0.5f;

	protected MessageBox.Actions action;
	protected float activatingValue;
	protected string originalTitleText;
	protected string originalDescriptionText;
	/// <summary>
	/// ActivatingEnd resets this to Close, so each showing reports Close unless Close(result) sets
	/// another value before the box hides.
	/// </summary>
	protected Results latestResult = Results.Close;

	public MessageBox.Actions CurrentAction
	{
		get {
			return action;
		}
	}

	/// <summary>
	/// When Name is empty it falls back to the object name, which Show then passes to the menu. The
	/// stored original texts are restored whenever activation is given empty text.
	/// </summary>
	private void LoadActions()
	{
		if (string.IsNullOrEmpty(Name)) {
			Name = gameObject.name;
		}

		if (MainSprite == null) {
			MainSprite = LoadComponent<AnySprite>();
		}

		if (TitleText != null) {
			TitleText.LoadComponent();
			originalTitleText = TitleText.Text;
		}

		if (DescriptionText != null) {
			DescriptionText.LoadComponent();
			originalDescriptionText = DescriptionText.Text;
		}

		action = Actions.Awake;
		activatingValue = 0f;
	}

	/// <summary>
	/// The fade advances by deltaTime divided by the fade time. For example, with a time of 0.5 and
	/// 0.02-second frames it gains 0.04 per frame and reaches 1 after about 25 frames. A time of
	/// zero or less jumps straight to the limit. ProcessActions then sees the new value on the same
	/// update.
	/// </summary>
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

	/// <summary>
	/// The switch runs repeatedly until one pass leaves action unchanged. This lets a chain such as
	/// Awake, Start, InactivatingEnd, Inactive complete within a single call, while the waiting and
	/// resting states stop the loop.
	/// </summary>
	protected void ProcessActions(Actions newAction)
	{
		Actions prevAction = action;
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
				// On the first processing, the box the menu already holds as active shows fully at
				// once without fading. Every other box hides and notifies the menu.
				if (Menu.ActiveMessageBox == this) {
					action = Actions.ActivatingEnd;
				}else {
					action = Actions.InactivatingEnd;
					break;
				}
				break;

			case Actions.Inactive:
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

			case Actions.Activating:
				if (activatingValue >= 1f) {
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
				latestResult = Results.Close;
				action = Actions.Active;
				break;

			case Actions.Active:
				break;

			case Actions.InactivatingBegin:
				action = Actions.Inactivating;
				break;

			case Actions.Inactivating:
				if (activatingValue <= 0f) {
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
				// This also runs from Start for a box that is not active, so the menu gets a Close
				// result even though the box was never shown.
				Menu.OnMessageBoxIsClosed(this, latestResult);
				action = Actions.Inactive;
				break;
			}

			if (prevAction == action) {
				break;
			}
		}
	}

	public void Show(string descriptionText = null, string titleText = null)
	{
		Menu.ShowMessageBox(Name, descriptionText, titleText);
	}

	/// <summary>
	/// The text is parsed as a Results name, with Close passed as the fallback value.
	/// </summary>
	public void Close(string resultText)
	{
		Close(Toolkit.ParseEnum<Results>(resultText, Results.Close));
	}

	public void Close(Results result = Results.Close)
	{
		// A box that is not the menu's active box ignores the call, including its result.
		if (Menu.ActiveMessageBox == this) {
			latestResult = result;
			Menu.HideMessageBox();
		}
	}

	/// <summary>
	/// The first call settles any pending state. A resting or Begin/End state then restarts the
	/// fade from transparency 0, while a box that is fading out reverses to Activating from its
	/// current value. Null or empty texts fall back to the cached originals. The last call starts
	/// the new state.
	/// </summary>
	public virtual void OnMessageBoxIsActivatingByMenu(string descriptionText = null, string titleText = null)
	{
		ProcessActions();

		if (action == Actions.Inactive || action == Actions.InactivatingBegin || action == Actions.InactivatingEnd) {
			action = Actions.ActivatingBegin;
		}else if (action == Actions.Inactivating) {
			action = Actions.Activating;
		}

		if (string.IsNullOrEmpty(titleText)) {
			titleText = originalTitleText;
		}
		if (TitleText != null) {
			TitleText.Text = titleText;
		}

		if (string.IsNullOrEmpty(descriptionText)) {
			descriptionText = originalDescriptionText;
		}
		if (DescriptionText != null) {
			DescriptionText.Text = descriptionText;
		}

		ProcessActions();
	}

	/// <summary>
	/// This mirrors activation. A shown or Begin/End state starts a full fade-out, while a box
	/// still fading in reverses to Inactivating from its current value.
	/// </summary>
	public virtual void OnMessageBoxIsInactivatingByMenu()
	{
		ProcessActions();

		if (action == Actions.Active || action == Actions.ActivatingBegin || action == Actions.ActivatingEnd) {
			action = Actions.InactivatingBegin;
		}else if (action == Actions.Activating) {
			action = Actions.Inactivating;
		}

		ProcessActions();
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

	/// <summary>
	/// Returns false while Inactive and otherwise defers to the base class.
	/// </summary>
	protected override bool OnMenuItemIsGettingUpdating()
	{
		if (action == Actions.Inactive) {
			return false;
		}

		return base.OnMenuItemIsGettingUpdating();
	}
}
}
