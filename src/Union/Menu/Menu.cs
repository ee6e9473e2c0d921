/*
 * Drives one menu through a status state machine (awake, loading, starting, active or inactive,
 * waiting, transitioning) and keeps its child controls, message boxes and progress bar in step
 * with that status. ProcessOnControl advances the status until a pass leaves it unchanged,
 * consulting the owning MenuControlScene for ActiveMenu, IsStarted and transitions. Callers drive
 * it through LoadOnControl, StartOnControl, UpdateOnControl, SetActive/SetInactiveOnControl and
 * Begin/FinishTransitionOnControl. Enabling or disabling toggles the game object and notifies the
 * listed MenuItems. Interaction is tracked separately: child Selectables are interactable only
 * while the menu is active, allowed by SetInteraction, and no pause timer is running.
 */
using UnityEngine;

namespace Union.Menu
{
	public class Menu : Union.Common.Item
	{
		// Constants

		public enum ControlStatus
		{
			Awake,
			Loading,
			Loaded,
			Starting,
			Started,
			InactiveBegin,
			Inactive,
			ActiveBegin,
			Active,
			TransitionWaiting,
			TransitionBegin,
			Transition,
			Error,
			Destroying,
		}

		public static string StopMusicName = "Stop";

		// Configuration

		public string DefaultTransitionTargetName;
		/// <summary>
		/// Set by ShowMessageBox to the child box whose Name matched; cleared when boxes are hidden
		/// or when OnMessageBoxIsClosed reports this box.
		/// </summary>
		[HideInInspector] public MessageBox ActiveMessageBox;
		public ProgressBar ProgressBar;
		/// <summary>
		/// Last value applied by SetEnableOnControl, used there to skip repeated notifications; not
		/// serialized, so it starts false.
		/// </summary>
		[System.NonSerialized] [HideInInspector] public bool IsEnabled;
		public string MusicName;

		// Internal variables

		private ControlStatus controlStatus;

		/// <summary>
		/// Seconds since the last status change: reset to zero in ProcessOnControl on each change,
		/// increased in UpdateOnControl.
		/// </summary>
		protected float controlTimer;

		/// <summary>
		/// Target held while in TransitionWaiting; its timer counts down in UpdateOnControl and the
		/// transition fires when it reaches zero or below.
		/// </summary>
		private string waitingTransition;
		private float waitingTransitionTimer;

		/// <summary>
		/// Value last pushed to the child Selectables, so RefreshInteraction only touches them when
		/// the computed state changes.
		/// </summary>
		private bool wasInteractable;
		private bool isSetAsInteractable;
		/// <summary>
		/// Seconds left before interaction may resume; zero means no pause.
		/// </summary>
		private float pauseInteractionTimer;

		/// <summary>
		/// Lazily built cache of listed items; null means it must be rebuilt on next access.
		/// </summary>
		protected MenuItem[] tcMenuItems = null;

		// Properties

		public bool IsProgressBarActive
		{
			get
			{
				if (ProgressBar == null)
					return false;
				return ProgressBar.IsActive;
			}
		}

		public MenuControlScene Scene
		{
			get { return (MenuControlScene)base.Scene; }
		}

		public bool IsActive
		{
			get { return Scene.ActiveMenu == this; }
		}

		public bool IsNext
		{
			get { return Scene.NextMenu == this; }
		}

		public bool IsVisible
		{
			get { return gameObject.activeSelf; }
		}

		public ControlStatus CurrentControlStatus { get { return controlStatus; } }

		public MenuItem[] Items
		{
			get
			{
				if (tcMenuItems == null)
					ReloadMenuItems();
				return tcMenuItems;
			}
		}

		/// <summary>
		/// Defers to the overridable OnControlIsGettingUpdating, which by default is true in every
		/// status except Inactive.
		/// </summary>
		public bool IsUpdating { get { return OnControlIsGettingUpdating(); } }

		// Menu status control protocol

		public void ProcessOnControl()
		{
			ProcessOnControl(controlStatus);
		}

		public void UpdateOnControl()
		{
			// The per-update hook is skipped while Awake, Loading or Inactive, so the interaction
			// pause does not count down in those states.
			if (controlStatus != ControlStatus.Awake && controlStatus != ControlStatus.Loading &&
				controlStatus != ControlStatus.Inactive)
				OnControlIsUpdating();

			controlTimer += Time.deltaTime;

			switch (controlStatus)
			{
				case ControlStatus.TransitionWaiting:
					// Counted down before ProcessOnControl runs, so the expiry check there sees
					// this update's decrement.
					waitingTransitionTimer -= Time.deltaTime;
					break;
			}

			ProcessOnControl();
		}

		/// <summary>
		/// Sets the status, then loops, running each status's step, until a pass leaves it
		/// unchanged; each change resets controlTimer and fires OnControlHasNewStatus. From Loading
		/// with the scene started, one call runs Loading, Loaded, Starting, Started and then
		/// ActiveBegin to Active, or on to Inactive.
		/// </summary>
		protected void ProcessOnControl(ControlStatus newStatus)
		{
			// Destroying is terminal: once set, no status change is processed.
			if (controlStatus == ControlStatus.Destroying)
				return;

			ControlStatus lastStatus = controlStatus;
			controlStatus = newStatus;
			while (true)
			{
				if (lastStatus != controlStatus)
				{
					lastStatus = controlStatus;
					controlTimer = 0f;
					OnControlHasNewStatus(controlStatus);
				}

				// Error stops the loop without running any step.
				if (controlStatus == ControlStatus.Error)
					return;

				switch (controlStatus)
				{
					case ControlStatus.Awake:
						break;

					case ControlStatus.Loading:
						OnControlIsLoading();
						controlStatus = ControlStatus.Loaded;
						break;

					case ControlStatus.Loaded:
						// Loaded waits here, unchanged, until the scene reports it has started.
						if (Scene.IsStarted)
							controlStatus = ControlStatus.Starting;
						else
							break;
						break;

					case ControlStatus.Starting:
						OnControlIsStarting();
						controlStatus = ControlStatus.Started;
						break;

					case ControlStatus.Started:
						if (IsActive)
						{
							controlStatus = ControlStatus.ActiveBegin;
						}
						else
						{
							controlStatus = ControlStatus.Inactive;
							// Forced, so MenuItems receive OnMenuIsDisabled even though IsEnabled
							// already starts false.
							SetEnableOnControl(false, true);
							break;
						}
						break;

					case ControlStatus.InactiveBegin:
						SetEnableOnControl(false, false);
						controlStatus = ControlStatus.Inactive;
						break;

					case ControlStatus.Inactive:
						break;

					case ControlStatus.ActiveBegin:
						SetEnableOnControl(true, false);
						controlStatus = ControlStatus.Active;
						break;

					case ControlStatus.Active:
						OnControlIsActiveUpdating();
						break;

					case ControlStatus.TransitionWaiting:
						OnControlIsActiveUpdating();
						if (waitingTransitionTimer <= 0f)
						{
							// The target is cleared and the status restored to Active before
							// TransitionTo, because a delayed target re-enters through
							// TransitionWaitingTo, which requires Active or TransitionWaiting.
							string transitionTo = waitingTransition;
							waitingTransition = null;
							controlStatus = ControlStatus.Active;
							TransitionTo(transitionTo);
						}
						else
						{
							break;
						}
						break;

					case ControlStatus.TransitionBegin:
						// The status is not Active here, so this refresh turns child Selectables
						// off; Transition then idles until FinishTransitionOnControl.
						RefreshInteraction();
						controlStatus = ControlStatus.Transition;
						break;

					case ControlStatus.Transition:
						break;
				}

				// Ends the loop once a step leaves the status unchanged, so Active runs
				// OnControlIsActiveUpdating once per call.
				if (lastStatus == controlStatus)
					break;
			}
		}

		/// <summary>
		/// Caches items, hides message boxes and progress bar, and resets interaction so the first
		/// refresh that finds the menu interactive enables its Selectables; loading begins only
		/// from Awake.
		/// </summary>
		public void LoadOnControl()
		{
			ReloadMenuItems();
			LoadMessageBoxes();
			LoadProgressBar();

			wasInteractable = false;
			isSetAsInteractable = true;
			pauseInteractionTimer = 0f;

			if (controlStatus == ControlStatus.Awake)
				ProcessOnControl(ControlStatus.Loading);
		}

		/// <summary>
		/// Forcing Starting here skips the Scene.IsStarted check that the Loaded step applies.
		/// </summary>
		public void StartOnControl()
		{
			if (controlStatus == ControlStatus.Awake)
				ProcessOnControl(ControlStatus.Loading);
			if (controlStatus == ControlStatus.Loaded)
				ProcessOnControl(ControlStatus.Starting);
		}

		/// <summary>
		/// From an intermediate status, one processing pass is tried first; ActiveBegin is forced
		/// only from Inactive, so a menu still Loaded, transitioning or in Error is left as is.
		/// </summary>
		public void SetActiveOnControl()
		{
			if (controlStatus == ControlStatus.Active)
				return;
			if (controlStatus != ControlStatus.Inactive)
			{
				ProcessOnControl();
				if (controlStatus != ControlStatus.Inactive)
					return;
			}
			ProcessOnControl(ControlStatus.ActiveBegin);
		}

		public void SetInactiveOnControl()
		{
			if (controlStatus == ControlStatus.Inactive)
				return;
			if (controlStatus != ControlStatus.Active)
			{
				ProcessOnControl();
				if (controlStatus != ControlStatus.Active)
					return;
			}
			ProcessOnControl(ControlStatus.InactiveBegin);
		}

		/// <summary>
		/// The game object is toggled on every call; notifications run only on a real change unless
		/// isForcedOnControl repeats them.
		/// </summary>
		public void SetEnableOnControl(bool isNewEnabled, bool isForcedOnControl = false)
		{
			gameObject.SetActive(isNewEnabled);

			if (isNewEnabled == IsEnabled && !isForcedOnControl)
				return;

			IsEnabled = isNewEnabled;
			HideMessageBox();
			HideProgressBar();

			if (isNewEnabled)
			{
				foreach (MenuItem menuItem in Items)
					menuItem.OnMenuIsEnabled();
			}
			else
			{
				foreach (MenuItem menuItem in Items)
					menuItem.OnMenuIsDisabled();
			}

			if (isNewEnabled)
				OnControlIsEnabled();
			else
				OnControlIsDisabled();
		}

		public void BeginTransitionOnControl()
		{
			// A pending TransitionWaiting is not interrupted by this call.
			if (controlStatus != ControlStatus.Active && controlStatus != ControlStatus.Inactive)
				return;

			ProcessOnControl(ControlStatus.TransitionBegin);
		}

		public void FinishTransitionOnControl(bool isActivating)
		{
			if (!IsTransitioning())
				return;

			if (isActivating)
				ProcessOnControl(ControlStatus.ActiveBegin);
			else
				ProcessOnControl(ControlStatus.InactiveBegin);
		}

		// Interaction

		public void SetInteraction(bool isInteractable)
		{
			// Turning interaction back on also clears any running pause.
			if (isSetAsInteractable == isInteractable)
				return;

			isSetAsInteractable = isInteractable;
			if (isSetAsInteractable)
				pauseInteractionTimer = 0f;

			RefreshInteraction();
		}

		public void PauseInteraction(float time = 1f)
		{
			// Extends the pause to the longer of the remaining time and time, never shortening it:
			// 0.3 remaining with time 1 gives 1, 2 remaining stays 2. Nothing happens when the
			// menu is not interactive and no pause runs.
			if (!IsInteractive() && pauseInteractionTimer <= 0f)
				return;
			if (time > pauseInteractionTimer)
				pauseInteractionTimer = time;

			RefreshInteraction();
		}

		private void RefreshInteraction()
		{
			bool isNewInteractable = IsInteractive();
			if (wasInteractable == isNewInteractable)
				return;

			wasInteractable = isNewInteractable;
			// Passing true also reaches Selectables on inactive child objects.
			var selectables = GetComponentsInChildren<UnityEngine.UI.Selectable>(true);
			foreach (var selectable in selectables)
			{
				selectable.interactable = isNewInteractable;
			}

			OnInteractionIsRefreshed();
		}

		protected virtual void OnInteractionIsRefreshed() { }

		public bool IsInteractive()
		{
			return IsActive && controlStatus == ControlStatus.Active &&
				isSetAsInteractable && pauseInteractionTimer <= 0f;
		}

		public bool IsTransitioning()
		{
			switch (controlStatus)
			{
				case ControlStatus.TransitionWaiting:
				case ControlStatus.TransitionBegin:
				case ControlStatus.Transition:
					return true;
				default:
					return false;
			}
		}

		// Transition

		public void TransitionBack()
		{
			Scene.TransitionBack();
		}

		/// <summary>
		/// A non-positive time transitions at once; otherwise it works only from Active or
		/// TransitionWaiting, and a repeat call replaces both target and timer.
		/// </summary>
		public void TransitionWaitingTo(string targetName, float time)
		{
			if (time <= 0f)
			{
				TransitionTo(targetName);
				return;
			}

			if (controlStatus != ControlStatus.Active && controlStatus != ControlStatus.TransitionWaiting)
				return;

			PauseInteraction();

			waitingTransition = targetName;
			waitingTransitionTimer = time;
			ProcessOnControl(ControlStatus.TransitionWaiting);
			// Run after the status leaves Active, so this refresh disables the child Selectables.
			RefreshInteraction();
		}

		public void TransitionTo(string targetName)
		{
			string nextMenuName;
			float nextTransitionTime;

			if (string.IsNullOrEmpty(targetName))
				return;

			// When the split yields a non-empty name and a positive time (default -1 when none is
			// found), the transition is delayed via TransitionWaitingTo; otherwise the full target
			// goes to the scene and interaction pauses for one second if the scene accepts it.
			if (Union.Common.Toolkit.SplitTextAndTildedNumber(targetName, out nextMenuName, out nextTransitionTime, -1f) &&
				nextTransitionTime > 0f && !string.IsNullOrEmpty(nextMenuName))
				TransitionWaitingTo(nextMenuName, nextTransitionTime);
			else if (Scene.TransitionTo(targetName))
				PauseInteraction();
		}

		/// <summary>
		/// Default returns the target unchanged.
		/// </summary>
		public virtual string OnMenuWillBeTransitioningTo(string targetName)
		{
			return targetName;
		}

		// Event handler

		protected virtual void OnControlHasNewStatus(ControlStatus controlStatus) { }

		protected virtual void OnControlIsLoading()
		{
			foreach (MenuItem menuItem in Items)
				menuItem.OnMenuIsLoading();
		}

		protected virtual void OnControlIsStarting()
		{
			foreach (MenuItem menuItem in Items)
				menuItem.OnMenuIsStarting();
		}

		protected virtual void OnControlIsUpdating()
		{
			if (pauseInteractionTimer > 0f)
			{
				pauseInteractionTimer -= Time.deltaTime;
				// Clamped so the pause never goes negative.
				if (pauseInteractionTimer <= 0f)
					pauseInteractionTimer = 0f;
			}

			// Called every update, so the end of a pause is applied as soon as the timer runs out.
			RefreshInteraction();
			foreach (MenuItem menuItem in Items)
			{
				if (menuItem.IsUpdating)
					menuItem.OnMenuIsUpdating();
			}
		}

		protected virtual void OnControlIsActiveUpdating()
		{
			foreach (MenuItem menuItem in Items)
			{
				if (menuItem.IsUpdating)
					menuItem.OnMenuIsActiveUpdating();
			}
		}

		protected virtual void OnControlIsEnabled() { RefreshInteraction(); }
		protected virtual void OnControlIsDisabled() { RefreshInteraction(); }

		protected virtual bool OnControlIsGettingUpdating()
		{
			return CurrentControlStatus != ControlStatus.Inactive;
		}

		private void ReloadMenuItems()
		{
			// Rebuilds only when the cache was cleared; keeps children whose
			// OnMenuIsListingThisItem accepts this menu.
			if (tcMenuItems != null)
				return;
			var children = LoadChildren<MenuItem>();
			var listedItems = new System.Collections.Generic.List<MenuItem>();
			foreach (MenuItem menuItem in children)
			{
				if (!menuItem.OnMenuIsListingThisItem(this))
					continue;
				listedItems.Add(menuItem);
			}

			tcMenuItems = listedItems.ToArray();
		}

		public virtual void OnMenuItemIsAdded(MenuItem menuItem)
		{
			tcMenuItems = null;
		}

		public virtual void OnMenuItemIsRemoved(MenuItem menuItem)
		{
			tcMenuItems = null;
		}

		// Messagebox protocol

		void LoadMessageBoxes()
		{
			HideMessageBox();
		}

		public void HideMessageBox()
		{
			ShowMessageBox(null);
		}

		public void ShowMessageBox(string name, string descriptionText = null, string titleText = null)
		{
			// The progress bar is hidden even when the early return below leaves the same box
			// showing.
			HideProgressBar();

			if (string.IsNullOrEmpty(name))
				name = null;
			else if (ActiveMessageBox != null && name == ActiveMessageBox.Name)
				return;

			ActiveMessageBox = null;

			// Each child box is told to activate or deactivate; if several share the name, all are
			// activated and the last becomes ActiveMessageBox.
			MessageBox[] messageBoxes = LoadChildren<MessageBox>();
			foreach (MessageBox messageBox in messageBoxes)
			{
				if (messageBox.Name == name)
				{
					ActiveMessageBox = messageBox;
					messageBox.OnMessageBoxIsActivatingByMenu(descriptionText, titleText);
				}
				else
				{
					messageBox.OnMessageBoxIsInactivatingByMenu();
				}
			}
		}

		public virtual void OnMessageBoxIsClosed(MessageBox messageBox, MessageBox.Results result)
		{
			if (ActiveMessageBox == messageBox)
				ActiveMessageBox = null;
		}

		// ProgressBar

		void LoadProgressBar()
		{
			HideProgressBar();
		}

		/// <summary>
		/// Like HideProgressBar, but passes true to the inactivation call.
		/// </summary>
		public void ReadyProgressBar()
		{
			if (ProgressBar == null)
				return;

			if (ProgressBar.IsActive)
				ProgressBar.OnProgressBarIsInactivatingByMenu(true);
		}

		public void HideProgressBar()
		{
			if (ProgressBar == null)
				return;

			if (ProgressBar.IsActive)
				ProgressBar.OnProgressBarIsInactivatingByMenu(false);
		}

		public void ShowProgressBar(string titleText = null)
		{
			if (ProgressBar == null)
				return;

			// An already active bar is left as is, so a new title is not applied.
			if (!ProgressBar.IsActive)
				ProgressBar.OnProgressBarIsActivatingByMenu(titleText);
		}

		public virtual void OnProgressBarIsClosed(ProgressBar progressBar, ProgressBar.Results result)
		{
		}

		// Component event handlers

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
		}

		protected override void OnComponentIsDestroying()
		{
			base.OnComponentIsDestroying();
			// Set after the base handler, making every later ProcessOnControl call a no-op.
			controlStatus = ControlStatus.Destroying;
		}
	}
}
