using UnityEngine;
using Union.Common;

namespace Union.Menu
{
	/// <summary>
	/// Menu transition.
	/// </summary>
	public class MenuTransition : Item
	{
		#region Transition internal helpers

		/// <summary>
		/// 	Gets the scene.
		/// </summary>
		/// <value>The scene.</value>
		new public MenuControlScene Scene {
			get {
				return (MenuControlScene)base.Scene;
			}
		}

		/// <summary>
		/// 	Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public string Type {
			get {
				return name;
			}
		}

		/// <summary>
		/// 	Gets a value indicating whether this instance is active.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		public bool IsActive {
			get {
				return (Scene.ActiveTransition == this);
			}
		}
		#endregion
		
		#region Transition Update
		
		/// <summary>
		/// 	The status of collection control.
		/// </summary>
		private ControlStatus controlStatus;

		/// <summary>
		/// Gets the type of the current transition status.
		/// </summary>
		/// <value>The type of the current transition status.</value>
		public ControlStatus CurrentStatus {
			get {
				return controlStatus;
			}
		}

		/// <summary>
		/// Processes the on control by its current status.
		/// </summary>
		public void ProcessOnControl ()
		{
			ProcessOnControl (this.controlStatus);
		}

		/// <summary>
		/// 	Processes the on control by the status.
		/// </summary>
		/// <param name="status">Status.</param>
		protected void ProcessOnControl (ControlStatus newStatus)
		{
			var originalStatus = this.controlStatus;
			this.controlStatus = newStatus;

			while (true) {

				if (originalStatus != this.controlStatus) {
					originalStatus = this.controlStatus;
					
					OnControlHasNewStatus (this.controlStatus);
				}
				
				if (controlStatus == ControlStatus.Error) {
					break;
				} else if (this.controlStatus == ControlStatus.Awake) {
					// Awake, means it is not ready.
				}
					// Loading has to wait the game is starting.
				else if (this.controlStatus == ControlStatus.Loading) {

					this.OnControlIsLoading ();
					
					this.controlStatus = ControlStatus.Loaded;
				} else if (controlStatus == ControlStatus.Loaded) {
					// Loaded waits here until the scene has started.
					if (Scene.IsStarted) {
						this.controlStatus = ControlStatus.Starting;
					} else {
						break;
					}
				}
					// The only way is to wait the game is starting.
				else if (this.controlStatus == ControlStatus.Starting) {					
					this.OnControlIsStarting ();
				
					controlStatus = ControlStatus.Started;
				} else if (controlStatus == ControlStatus.Started) {
					// Started passes through InactiveBegin to Inactive within the same call.
					controlStatus = ControlStatus.InactiveBegin;
				} else if (controlStatus == ControlStatus.InactiveBegin) {
					controlStatus = ControlStatus.Inactive;
				}
					// After load and start, accord to active flag to determine the control status.
				else if (this.controlStatus == ControlStatus.Inactive) {
				} else if (controlStatus == ControlStatus.TransitionBegin) {

					// Tell menus.
					if(Scene.ActiveMenu != null)
					{
						// The menus are told before the transition's own hook runs.
						Scene.ActiveMenu.BeginTransitionOnControl();
					}
					if(Scene.NextMenu != null)
					{
						Scene.NextMenu.BeginTransitionOnControl();
					}

					// Tell transition.
					this.OnControlIsBeginingOfTransitioning ();
				
					controlStatus = ControlStatus.Transition;

				} else if (controlStatus == ControlStatus.Transition) {

					// Tell transition.
					this.OnControlIsTransitioning ();

				} else if(controlStatus == ControlStatus.TransitionEnd) {

					// With NextScene set, neither menu is told unless NextMenu exists. Without it,
					// each menu present is told on its own.
					if(Scene.NextScene != null) {

						if(Scene.NextMenu != null)
						{
							if(Scene.ActiveMenu != null)
							{
								Scene.ActiveMenu.FinishTransitionOnControl(false);
							}
							Scene.NextMenu.FinishTransitionOnControl(true);
						}

					} else {

						// Tell menus.
						if(Scene.ActiveMenu != null)
						{
							Scene.ActiveMenu.FinishTransitionOnControl(false);
						}
						if(Scene.NextMenu != null)
						{
							Scene.NextMenu.FinishTransitionOnControl(true);
						}
					}
				
					controlStatus = ControlStatus.TransitionFinished;
				} else if (controlStatus == ControlStatus.TransitionFinished) {
				}

				// Here could be the next control status, but we break to avoid crash, should not affect the behaviors.
				if (originalStatus == controlStatus) {
					break;
				}
			}
		}

		/// <summary>
		/// Loads the on control.
		/// </summary>
		public void LoadOnControl()
		{
			// Acts only from Awake; repeated calls have no effect.
			if (this.controlStatus == ControlStatus.Awake) {
				ProcessOnControl(ControlStatus.Loading);
			}
		}

		/// <summary>
		/// Starts the on control.
		/// </summary>
		public void StartOnControl()
		{
			if (this.controlStatus == ControlStatus.Awake) {
				ProcessOnControl(ControlStatus.Loading);
			}

			// Forces Starting from Loaded even when the scene has not started, skipping the wait.
			if (controlStatus == ControlStatus.Loaded) {
				ProcessOnControl(ControlStatus.Starting);
			}
		}

		/// <summary>
		/// Updates the on control.
		/// </summary>
		public void UpdateOnControl()
		{
			ProcessOnControl();
		}

		/// <summary>
		/// Begins the on control.
		/// </summary>
		public void BeginOnControl ()
		{
			// A transition still busy after one settling pass is cancelled through the scene.
			// TransitionBegin is then entered regardless.
			if (controlStatus != ControlStatus.Inactive) {
				this.ProcessOnControl ();
			
				if (controlStatus != ControlStatus.Inactive) {
					this.Scene.CancelTransition ();
				}
			}

			ProcessOnControl (ControlStatus.TransitionBegin);
		}

		/// <summary>
		/// Finishs it.
		/// </summary>
		public void FinishIt ()
		{
			// Ends only a transition that is running. Any other status returns without change.
			if (controlStatus != ControlStatus.Transition &&
			    controlStatus != ControlStatus.TransitionEnd) {
				this.ProcessOnControl ();
			
				if (controlStatus != ControlStatus.TransitionBegin &&
				    controlStatus != ControlStatus.Transition &&
				    controlStatus != ControlStatus.TransitionEnd) {
					return;
				}
			}

			ProcessOnControl (ControlStatus.TransitionEnd);
		}

		/// <summary>
		/// Cancel on control.
		/// </summary>
		public void CancelOnControl ()
		{
			// Stops the transition if it is transiting.
			this.FinishIt ();

			// Checks the end of transition.
			if (!IsTransitioningFinished ()) {
				this.ProcessOnControl ();
			
				// Here is still update the transition control.
				// Perhaps the the transition yet to wait handling.
				if (!IsTransitioningFinished ()) {
					return;
				}
			}

			ProcessOnControl (ControlStatus.InactiveBegin);
		}

		/// <summary>
		/// Accomplishs on control.
		/// A accomplishment of the transition is that `it will not change the transitioning 
		/// state but accomplish the transition content and final styling was done in moment.
		/// </summary>
		public void AccomplishOnControl()
		{
			// Stops the transition if it is transiting.
			if (!IsTransitioning ()) {
				this.ProcessOnControl ();
			
				// Here is still update the transition control.
				// Perhaps the the transition yet to wait handling.
				if (!IsTransitioning ()) {
					return;
				}
			}

			// Tell transition.
			this.OnControlIsAccomplishing ();

			this.ProcessOnControl ();
		}

		/// <summary>
		/// 	Determines whether this instance is transitioning.
		/// </summary>
		/// <returns><c>true</c> if this instance is transitioning; otherwise, <c>false</c>.</returns>
		public bool IsTransitioning ()
		{
			if (controlStatus == ControlStatus.TransitionBegin ||
			    controlStatus == ControlStatus.Transition ||
			    controlStatus == ControlStatus.TransitionEnd) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Determines whether this instance is transition finished.
		/// </summary>
		/// <returns><c>true</c> if this instance is transition finished; otherwise, <c>false</c>.</returns>
		public bool IsTransitioningFinished ()
		{
			// Update at first.
			if (IsTransitioning ()) {
				this.ProcessOnControl ();
				if (IsTransitioning ())
					return false;
			}
			
			if (controlStatus == ControlStatus.TransitionFinished) {
				return true;
			}
			
			return false;
		}
		

		/// <summary>
		/// 	Raises the control has new status event.
		/// </summary>
		protected virtual void OnControlHasNewStatus (ControlStatus controlStatus)
		{
		}

		/// <summary>
		/// 	Raises the control is loading event.
		/// </summary>
		protected virtual void OnControlIsLoading ()
		{
		}

		/// <summary>
		/// 	Raises the control is starting event.
		/// </summary>
		protected virtual void OnControlIsStarting ()
		{
		}

		/// <summary>
		/// Raises the preparation is begining on control event.
		/// This is for begining the transition.
		/// </summary>
		protected virtual void OnControlIsBeginingOfTransitioning ()
		{
		}

		/// <summary>
		/// Raises the preparation is transitioning on control event.
		/// </summary>
		protected virtual void OnControlIsTransitioning ()
		{
		}
		
		/// <summary>
		/// Raises the control is accomplishing event.
		/// </summary>
		protected virtual void OnControlIsAccomplishing ()
		{
		}

		/// <summary>
		/// Raises the widget is loading event.
		/// </summary>
		protected override void OnComponentIsLoading ()
		{
			base.OnComponentIsLoading ();
		}
		#endregion


		#region Internal enum types.

		/// <summary>
		/// 	The control status for updating the game.
		/// </summary>
		public enum ControlStatus
		{
			/// <summary>
			/// 	No status be set.
			/// </summary>
			Awake,
			
			/// <summary>
			/// 	The loading.
			/// </summary>
			Loading,
			
			/// <summary>
			/// 	The loaded.
			/// </summary>
			Loaded,	
			
			/// <summary>
			/// 	The starting.
			/// </summary>
			Starting,
			
			/// <summary>
			/// 	The started.
			/// </summary>
			Started,
			
			/// <summary>
			/// The inactive begin.
			/// </summary>
			InactiveBegin,
			
			/// <summary>
			/// 	The inactive.
			/// </summary>
			Inactive,
			
			/// <summary>
			/// 	The transition begin.
			/// </summary>
			TransitionBegin,
			
			/// <summary>
			/// 	The transition.
			/// </summary>
			Transition,

			/// <summary>
			/// The transition end.
			/// </summary>
			TransitionEnd,
			
			/// <summary>
			/// 	The transition finished.
			/// </summary>
			TransitionFinished,
			
			/// <summary>
			/// 	Determines if use has error.
			/// </summary>
			Error,
		}
		#endregion
	}
}
