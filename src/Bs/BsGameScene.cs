using UnityEngine;

using Union.Session;
using Bs;

namespace Bs
{
	/// <summary>
	/// Main class that controls the game of boulders in ski tracks. 
	/// What ski-dodgem we are playing.
	/// </summary>
	public class BsGameScene : SessionScene 
	{		
		#region public members
		
		// The current score.
		public int Score = 0;
		
		#endregion
		
		#region map support

		/// <summary>
		/// Load the states and save rects of the tiles.
		/// </summary>
		private void LoadMap ()
		{
		}

		/// <summary>
		/// Starting the map.
		/// </summary>
		private void StartMap()
		{
		}

		/// <summary>
		/// Processing the map directions.
		/// </summary>
		private void UpdateMap ()
		{   

		}
		
		#endregion

		#region virtual interactor functions
		
		/// <summary>
		/// The last function of button clicked, used for not having to analyze the presses of hovered objects.
		/// </summary>
		private BsInteractor.Functions lastClickedButtonFunction = BsInteractor.Functions.None;
		
		/// <summary>
		/// The last function of button pressed, used for not having to analyze the presses of hovered objects.
		/// </summary>
		private BsInteractor.Functions lastPressedButtonFunction = BsInteractor.Functions.None;

		/// <summary>
		/// Stores the last position after button is pressed on. Used to calculate the drag on scrolling pane.
		/// </summary>
		private Vector3 lastPressedButtonPos = Vector3.zero;

		/// <summary>
		/// Member function that sets the clicked on or over a button. Used for buttons with children states.
		/// </summary>
		/// <param name="interactor">Interactor.</param>
		/// <param name="isOver">If set to <c>true</c> is over.</param>
		private void SetButtonIsOver(BsInteractor interactor, bool isOver)
		{
			// Only these four functions are distinguished, and every case is currently empty; any
			// other function passes through with no over state.
			switch (interactor.Function) {

			case BsInteractor.Functions.Home:
				break;
				
			case BsInteractor.Functions.Rules:
				break;

			case BsInteractor.Functions.Continue:
				break;

			case BsInteractor.Functions.TooltipReady:
				break;
			}
		}
		
		// KeyDown press detection
		public virtual bool OnButtonIsKeyDown(BsInteractor interactor, KeyCode keyCode)
		{
			return false;
		}

		// Press detection.
		public virtual bool OnButtonIsPressedOn(BsInteractor interactor, Vector3 pos)
		{
			// Last click-function control
			lastClickedButtonFunction = BsInteractor.Functions.None;
			// Both pending functions are cleared on every press, so a stale press from another
			// button can never pair with the coming release.
			lastPressedButtonFunction = BsInteractor.Functions.None;
			
			// Button array on-over state
			SetButtonIsOver(interactor, true);
			
			// Click functions
			switch(interactor.Function)
			{

			case BsInteractor.Functions.Background:
				lastPressedButtonFunction = interactor.Function;
				lastPressedButtonPos = pos;
				break;

			case BsInteractor.Functions.Box:
				lastPressedButtonFunction = interactor.Function;
				lastPressedButtonPos = pos;
				break;

			// TooltipReady records no pressed function, so its release can never set
			// lastClickedButtonFunction.
			case BsInteractor.Functions.TooltipReady:
				break;

			// Every other button is remembered so the release can check that it ends on the same
			// function.
			default:
				lastPressedButtonFunction = interactor.Function;
				lastPressedButtonPos = pos;
				break;
			}

			// Any actions captures the input
			return true;
		}

		// Drag detection.
		public virtual bool OnButtonIsDraggingOn(BsInteractor interactor, Vector3 pos, bool isInside)
		{
			switch(interactor.Function)
			{
			// Drag position is followed only when the drag belongs to a press of the same kind; a
			// drag that started on another button is ignored.
			case BsInteractor.Functions.Background:
				// Do the actual scroll to whichever direction it is being dragged.
				if(lastPressedButtonFunction != BsInteractor.Functions.Background)
				{
					break;
				}
				lastPressedButtonPos = pos;
				break;


			case BsInteractor.Functions.Box:
				
				// Do the actual drag
				if(lastPressedButtonFunction != BsInteractor.Functions.Box)
				{
					break;
				}
				// Do the actual drag
				lastPressedButtonPos = pos;
				break;
			}
			return true;
		}

		// Release detection.
		public virtual bool OnButtonIsReleasedOn(BsInteractor interactor, Vector3 pos, bool isInside)
		{
			switch(interactor.Function)
			{
			// Unlike the default case, Background and Box accept a release after a press on any
			// function, as long as one was recorded.
			case BsInteractor.Functions.Background:
				// Do the actual scroll to whichever direction it is being dragged.
				if(lastPressedButtonFunction == BsInteractor.Functions.None)
				{
					break;
				}
				lastPressedButtonPos = pos;
				ClickJustHappened();
				break;


			case BsInteractor.Functions.Box:
				
				// Do the actual drag
				if(lastPressedButtonFunction == BsInteractor.Functions.None)
				{
					break;
				}
				// Do the actual drag
				lastPressedButtonPos = pos;
				ClickJustHappened();
				break;

			// A click counts only when press and release land on the same function; pressing Home
			// and releasing on Rules records nothing.
			default:
				// The release function must be from the same button as the press function.
				if(lastPressedButtonFunction != interactor.Function)
				{
					break;
				}
				// The last function set to the properly released function.
				lastClickedButtonFunction = interactor.Function;
				break;
			}
			// The pending press is always cleared, so a second release without a new press cannot
			// produce a click.
			lastPressedButtonFunction = BsInteractor.Functions.None;
			return true;
		}
		
		// Detection of when button starts to look for collisions (to detect button is over or not)
		public virtual void OnButtonIsBeforeOverChecking(BsInteractor interactor)
		{
			// Sets button as not being currently clicked on and processes button clicks
			SetButtonIsOver(interactor, false);
		}
		
		// Detection of when button finished its collision check to determine its state is over or not.
		public virtual void OnButtonIsAfterOverChecking(BsInteractor interactor)
		{

		}

		// Detection of button being over it.
		public virtual void OnButtonIsOverOn(BsInteractor interactor, Vector3 pos, bool isOver)
		{
			// In order to lessen the events visitor, this function will be used rare; it will not be called if not over		
			if(!isOver)
			{
				// A false isOver is ignored here; the over state is reset instead in
				// OnButtonIsBeforeOverChecking.
				return;
			}

			// Any button but the background gets its over state
			if(interactor.Function != BsInteractor.Functions.Background)
			{
				// The background never takes an over state, so hovering it cannot affect buttons
				// lying above it.
				SetButtonIsOver(interactor, true);
			}
		}

		// Detection of right-click.
		public virtual bool OnButtonIsCancelledOn(BsInteractor interactor)
		{
			// Cancel actions
			switch(interactor.Function)
			{
			case BsInteractor.Functions.Background:
				break;
			}
			return true;
		}
		

		#endregion

		#region overriding
		
		// When beginning, any color together with fader
		protected override void OnSceneIsBeginingOnStart ()
		{
			base.OnSceneIsBeginingOnStart ();
		}
		
		// After beginning, loading the map
		protected override void OnSceneIsLoadingOnStart ()
		{
			base.OnSceneIsLoadingOnStart ();
			
			// The map loads only after the base loading step has run.
			LoadMap();
		}
		
		// After loading, with scene menu enabled, the game will start
		protected override void OnSceneIsStarted ()
		{
			base.OnSceneIsStarted ();
			
			StartMap();
		}
		
		// Standard updating game.
		protected override void OnSceneIsUpdating()
		{
			base.OnSceneIsUpdating();
			
			// Only if has running control otherwise cannot make clicks or see updates.
			if(!Menu.IsEnabled)
			{
				return;
			}

			// Main updater
			UpdateMap();
		}
		
		#endregion
	}
}
