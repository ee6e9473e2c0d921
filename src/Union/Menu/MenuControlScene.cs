using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Union.Common;

namespace Union.Menu {
	using static Union.Common.Globals;
	/// <summary>
	/// 	Scene which contains many menus, and supports the transitions between menu.
	/// </summary>
	public class MenuControlScene : Union.Common.Scene
	{
		/// <summary>
		/// 	The default transition.
		/// </summary>
		public MenuTransition DefaultTransition;

		/// <summary>
		/// 	The first menu to active when the scene just loaded.
		/// </summary>
		public Menu FirstMenu;

		/// <summary>
		/// 	The scene menu targets.
		/// </summary>
		public MenuTarget[] Targets;

		/// <summary>
		/// The target suffix.
		/// </summary>
		public string TargetSuffix;

		/// <summary>
		/// 	The array of menus of this scene.
		/// </summary>
		Menu[] tcMenus;

		/// <summary>
		/// The dictionary of scene menu targets by its name.
		/// </summary>
		Dictionary<string, MenuTarget> tcMenuTargetsByName = new Dictionary<string, MenuTarget>();

		/// <summary>
		/// The dictionary of scene menu targets by its menu name.
		/// </summary>
		Dictionary<string, MenuTarget> tcMenuTargetsByMenuName = new Dictionary<string, MenuTarget>();

		/// <summary>
		/// 	The dictionary of scene transitions.
		/// </summary>
		Dictionary<string, MenuTransition> menuTransitionsByType = new Dictionary<string, MenuTransition>();

		/// <summary>
		/// 	The current active menu.
		/// </summary>
		Menu mActiveMenu;

		/// <summary>
		/// 	The current transition.
		/// </summary>
		MenuTransition mActiveTransition;

		/// <summary>
		/// 	The next menu after transition.
		/// </summary>
		Menu mNextMenu;

		/// <summary>
		/// The next menu name.
		/// We could not always ensure the next menu is referred by name (ex.inside prefabs menu)
		/// so get one shoudl remember the name to get back in the run time time of switching scene.
		/// </summary>
		string mNextMenuName;

		/// <summary>
		/// 	The next scene name after transition, if the transition will be out of this scene.
		/// </summary>
		string mNextScene;

		/// <summary>
		/// The back transition target.
		/// </summary>
		string mBackTransitionTargetName;

		#region Suspended transition info

		/// <summary>
		/// The suspended next menu name.
		/// </summary>
		string					mSuspendedNextMenuName;

		/// <summary>
		/// The suspended next scene.
		/// </summary>
		string					mSuspendedNextScene;

		/// <summary>
		/// The suspended next transition type.
		/// </summary>
		string					mSuspendedNextTransitionType;

		#endregion

		/// <summary>
		/// 	Gets the current active menu.
		/// </summary>
		public Menu ActiveMenu {
			get {
				return this.mActiveMenu;
			}
		}

		/// <summary>
		/// 	Gets the next menu.
		/// </summary>
		public Menu NextMenu {
			get {
				return this.mNextMenu;
			}
		}

		/// <summary>
		/// Gets the next scene name.
		/// </summary>
		public string NextScene {
			get {
				return mNextScene;
			}
		}

		/// <summary>
		/// 	Gets the current active transition.
		/// </summary>
		public MenuTransition ActiveTransition {
			get {
				return this.mActiveTransition;
			}
		}

		/// <summary>
		/// 	The transition back target.
		/// </summary>
		public string BackTransitionTargetName {
			set {
				mBackTransitionTargetName = value;
			}

			get {
				return mBackTransitionTargetName;
			}
		}

		/// <summary>
		/// Loads the menu targets and the menus.
		/// </summary>
		void LoadTargets()
		{
			// Fill the target dictionaries.
			foreach (var menuTarget in Targets)
			{
				if(string.IsNullOrEmpty(menuTarget.Name))
				{
					throw new UnityException("Target has to be named!");
				}
				if(tcMenuTargetsByName.ContainsKey(menuTarget.Name))
				{
					throw new UnityException("Target is already defined:"+menuTarget.Name);
				}
				tcMenuTargetsByName.Add(menuTarget.Name, menuTarget);

				if(menuTarget.Menu != null)
				{
					// In case the menu name is not defined.
					if(string.IsNullOrEmpty(menuTarget.MenuName))
					{
						menuTarget.MenuName = menuTarget.Menu.name;
					}

					// Get it as a sub menu of this scene if it is not.
					if(menuTarget.Menu.GetAnyParent<MenuControlScene>() != this)
					{
						menuTarget.Menu.transform.SetParent(transform, true);
					}

					// Clear the target scene name.
					menuTarget.SceneName = null;
				}

				if(!string.IsNullOrEmpty(menuTarget.MenuName) && !tcMenuTargetsByMenuName.ContainsKey(menuTarget.MenuName))
				{
					tcMenuTargetsByMenuName.Add(menuTarget.MenuName, menuTarget);
				}

				// Recheck for the transition instance.
				// Get transition by name.
				if(menuTarget.Transition == null)
				{
					menuTarget.Transition = GetTransition(menuTarget.TransitionType);

					// If failed, give the default transition.
					if(menuTarget.Transition == null)
					{
						menuTarget.Transition = DefaultTransition;
						menuTarget.TransitionType = DefaultTransition.Type;
					}
				}

				// Back on this target menu side.
				// NOTE:
				// Make it be active in editor will detect the actived target menu.
				if(menuTarget.Menu != null)
				{
					menuTarget.Menu.SwitchScene();
				}
			}

			var menus = GetComponentsInChildren<Menu> (true);

			// Also fill the target dictionaries.
			foreach(var menu in menus)
			{
				if(tcMenuTargetsByMenuName.ContainsKey(menu.name))
				{
					continue;
				}

				var menuTarget = new MenuTarget();
				menuTarget.Name = menu.name+"-target";
				menuTarget.Menu = menu;
				menuTarget.MenuName = menu.name;
				menuTarget.Transition = DefaultTransition;
				menuTarget.TransitionType = DefaultTransition.Type;

				tcMenuTargetsByName.Add(menuTarget.Name, menuTarget);
				tcMenuTargetsByMenuName.Add(menuTarget.MenuName, menuTarget);
				
				// NOTE:
				// Make it be active in editor will detect the actived target menu.
				menu.SwitchScene();
			}
			
			// Fills the menu array.
			this.tcMenus = GetComponentsInChildren<Menu> (true);

			// Loads all the menus.
			foreach (Menu menu in this.tcMenus)
			{
				menu.LoadOnControl();
			}
		}

		/// <summary>
		/// Gets the menu target of a given name.
		/// </summary>
		/// <param name="name">Name.</param>
		public MenuTarget GetTarget(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return null;
			}

			MenuTarget target = null;

			// First, use global suffix to find target.
			var globalTargetSuffix = PlatformGlobals.MenuTargetSuffix;

			if(!string.IsNullOrEmpty(globalTargetSuffix) &&
			   tcMenuTargetsByName.TryGetValue(name+globalTargetSuffix, out target))
			{
				return target;
			}

			// Secondly, use this control's suffix.
			if(!string.IsNullOrEmpty(TargetSuffix) &&
			   tcMenuTargetsByName.TryGetValue(name+TargetSuffix, out target))
			{
				return target;
			}

			// Standard way to find target.
			if (tcMenuTargetsByName.TryGetValue (name, out target)) {
				return target;
			}

			return null;
		}

		/// <summary>
		/// Gets the menu of a given name.
		/// </summary>
		/// <param name="menuName">Name.</param>
		public Menu GetMenu(string menuName)
		{
			MenuTarget target = null;

			if(tcMenuTargetsByMenuName.TryGetValue(menuName, out target))
			{
				return target.Menu;
			}

			return null;
		}

		/// <summary>
		/// Gets the name of the menu.
		/// <remarks>In case if the menu is no in a target at all, 
		/// result will be null.</remarks>
		/// </summary>
		/// <returns>The menu name.</returns>
		/// <param name="menu">Menu.</param>
		public string GetMenuName(Menu menu)
		{
			foreach (var item in tcMenuTargetsByMenuName) {
				if(item.Value.Menu == menu)
				{
					return item.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// 	Starts all the menu of this scene.
		/// </summary>
		void StartMenus()
		{
			// Starts all the menus.
			foreach (Menu menu in this.tcMenus)
			{
				menu.StartOnControl();
			}
		}

		/// <summary>
		/// 	Updates the menus of this scene.
		/// </summary>
		void UpdateMenus()
		{
			// Updates all the updatable menus of this control.
			foreach (Menu menu in this.tcMenus)
			{
				if(menu.IsUpdating)
				{
					menu.UpdateOnControl();
				}
			}
		}

		/// <summary>
		/// 	Activates the menu of given name immediately.
		/// This will disactive the current active menu.
		/// </summary>
		/// <param name="menu">Name.</param>
		public void ActivateMenuNow(Menu menu)
		{
			// Do cancel before active menu.
			this.CancelTransition();

			if(menu != this.ActiveMenu)
			{
				// Disactive it before.
				this.InactivateMenuNow();

				if (menu == null) {
					return;
				}

				// Activate these menus.
				this.mActiveMenu = menu;
				this.mActiveMenu.SetActiveOnControl();
			}

			// Play music of current menu.
			string musicName;

			if (ActiveMenu != null) {
				musicName = ActiveMenu.MusicName;
			} else {
				musicName = Menu.StopMusicName;
			}

			if (!string.IsNullOrEmpty(musicName)) {

				if (musicName == Menu.StopMusicName) {
					PersistenceGlobals.StopMusic();
				} else {

					// Play this music if it is different with current playing sound.
					if (musicName != PersistenceGlobals.CurrentMusic) {

						PersistenceGlobals.PlayMusic(musicName);
					}
				}
			}

			// Accomplish the suspended transition.
			this.TransitionToSuspended();
		}

		/// <summary>
		/// Inactivates the active menu immediately.
		/// </summary>
		public void InactivateMenuNow()
		{
			InactivateMenuNow (null);
		}

		/// <summary>
		/// Inactivates the menu immediately.
		/// </summary>
		/// <param name="menu">Menu.</param>
		public void InactivateMenuNow(Menu menu)
		{
			// Do cancel before inactive.
			this.CancelTransition();

			if (menu == null) {
				menu = this.ActiveMenu;
			}

			if (menu == null ||
			    menu != this.ActiveMenu) {
				return;
			}

			// Clears the active menu.
			this.mActiveMenu = null;

			// Tells menu control.
			menu.SetInactiveOnControl();
		}

		/// <summary>
		/// 	Loads the menu transitions of this scene.
		/// </summary>
		void LoadTransitions()
		{
			if (this.DefaultTransition == null) {
				throw new UnityException("Default transition must have been defined for this menu control:"+this);
			}

			// Fills the dictionary.
			var transitions = GetComponentsInChildren<MenuTransition> (true);
			
			// Fills the transition dictionary.
			foreach (MenuTransition transition in transitions)
			{
				this.menuTransitionsByType.Add(transition.Type, transition);

				transition.LoadOnControl();
			}

			// Add the default transition if it is not assigned.
			if (!this.menuTransitionsByType.ContainsKey (DefaultTransition.Type)) {
				this.menuTransitionsByType.Add(DefaultTransition.Type, DefaultTransition);

				DefaultTransition.LoadOnControl();
			}
		}

		/// <summary>
		/// Starts the scene transitions.
		/// </summary>
		void StartTransitions()
		{
			// Starts each transition.
			foreach(var item in this.menuTransitionsByType)
			{
				var transition = item.Value;
				
				// Starting on control.
				transition.StartOnControl();
			}
		}

		/// <summary>
		/// Gets transition by type.
		/// </summary>
		/// <returns>The transition.</returns>
		/// <param name="type">Type.</param>
		public MenuTransition GetTransition(string type)
		{
			// Get the transition by name.
			MenuTransition transition = null;
			
			if(!this.menuTransitionsByType.TryGetValue(type, out transition))
			{
				return null;
			}
			
			return transition;
		}

		/// <summary>
		/// Transitions to the back target.
		/// </summary>
		public bool TransitionBack()
		{
			if(string.IsNullOrEmpty(mBackTransitionTargetName))
			{
				return false;
			}
			return TransitionTo(mBackTransitionTargetName);
		}

		/// <summary>
		/// Transitions to the given target.
		/// </summary>
		/// <param name="targetName">Target name.</param>
		public bool TransitionTo(string targetName)
		{
			// Activities on the active menu.
			if (ActiveMenu != null) {
				if (PersistenceGlobals.xIsConsole) {
					Debug.Log ("MenuControlScene: TransitionTo(): Next target in active:" + targetName + ", active menu:"+ActiveMenu.name);
				}

				// Give a chance to invalidate the target name.
				targetName = ActiveMenu.OnMenuWillBeTransitioningTo (targetName);

				// This is empty sometimes for situations ex.
				// a player choos to play one of random multiple footsteps... 
				if (string.IsNullOrEmpty (targetName)) {
					return false;
				}
			}

			var target = GetTarget(targetName);

			if(target == null)
			{
				throw new UnityException("This is not a valid target for transitioning:"+targetName);
			}

			// OK: Do transition to target.
			return TransitionTo(target.SceneName, target.Menu, target.MenuName, target.Transition, false);
		}

		/// <summary>
		/// 	Transitions to.
		/// </summary>
		/// <param name="nextScene">Next scene.</param>
		/// <param name="nextMenu">Next menu.</param>
		/// <param name="transition">Transition.</param>
		public bool TransitionTo(string nextScene, Menu nextMenu, string nextMenuName, MenuTransition transition, bool isCancellingLast = true)
		{
			// Suspend transition if cancel transiting is not allowed.
			if (!isCancellingLast && mActiveTransition != null) {

				// Not allow to suspend transition to other scene.
				if (!string.IsNullOrEmpty (nextScene)) {
					if (PersistenceGlobals.xIsConsole) {
						Debug.Log("MenuControlScene: TransitionTo(): Can't be suspended, because it's a transition to other scene:"
						          +nextScene
						          +", menu:"+(nextMenu != null ? nextMenu.name: "-")
						          +", menu name:"+mSuspendedNextMenuName);
					}
					return false;
				}

				mSuspendedNextMenuName = nextMenuName;

				if (nextMenu != null) {
					mSuspendedNextMenuName = GetMenuName(nextMenu);
				}

				mSuspendedNextScene = nextScene;
				mSuspendedNextTransitionType = transition.Type;

				if (PersistenceGlobals.xIsConsole) {
					Debug.Log("MenuControlScene: TransitionTo(): Suspended:"
					          +nextScene
					          +", menu:"+(nextMenu != null ? nextMenu.name: "-")
					          +", menu name:"+mSuspendedNextMenuName);
				}
				return false;
			}

			// Clear suspended transition.
			mSuspendedNextMenuName = null;
			mSuspendedNextScene = null;
			mSuspendedNextTransitionType = null;

			if (transition == null) {
				transition = this.DefaultTransition;
			}

			// Ignore the empty string of scene name.
			if(string.IsNullOrEmpty(nextScene))
			{
				nextScene = null;
			}

			if(string.IsNullOrEmpty(nextMenuName))
			{
				nextMenuName = null;
			}

			// Clear the next scene if transitioning target is a menu object.
			// Related menu assets will be loaded by app.
			if (nextMenu != null) {
				nextScene = null;
			}

			// Still in this scene.
			else
			if(nextScene == Toolkit.GetActiveSceneName())
			{
				nextScene = null;
			}

			if (PersistenceGlobals.xIsConsole) {
				Debug.Log("MenuControlScene: TransitionTo(): Next scene:"+nextScene
				          +", menu:"+(nextMenu != null ? nextMenu.name: "-")
				          +", menu name:"+nextMenuName);
			}

			if(nextScene == null)
			{
				if(nextMenu != null)
				{
					nextMenuName = nextMenu.name;
				}

				if(!string.IsNullOrEmpty(nextMenuName))
				{
					nextMenu = GetMenu(nextMenuName);
				}
			}

			// Handle some special cases.
			else
			{
				LevelSource level = null;

				// <FirstLevel>
				if(nextScene == nextSceneSpecial_LevelFirst)
				{
					level = Union.Common.Globals.Current.GetLevel(Prefs.FirstLevelIndex);
				}

				// <LastPlayLevel>
				// ex. the last play level of the current user.
				else
				if(nextScene == nextSceneSpecial_LevelToContinueTheGamePlay ||
				   nextScene == nextSceneSpecial_LevelLastPlayed)
				{
					level = Union.Common.Globals.Current.GetLevel(Prefs.FirstLevelIndex);

					var user = Union.Common.Globals.Prefs.CurrentUser;

					level = Union.Common.Globals.Current.GetLevel(user.LastPlayedLevelIndex) ?? level;
				}

				// <Level.[index]> Suffix
				// ex:
				// <Level.1> 
				else
				if(nextScene.StartsWith(nextSceneSpecial_LevelSelectedByIndex_Prefix))
				{
					var index = -1;

					var levelIndexString = nextScene.Substring(nextSceneSpecial_LevelSelectedByIndex_Prefix.Length);

					if(levelIndexString.EndsWith(nextSceneSpecial_LevelSelectedByIndex_Suffix))
					{
						levelIndexString = levelIndexString.Substring(0, levelIndexString.Length - nextSceneSpecial_LevelSelectedByIndex_Suffix.Length);
					}

					if(!int.TryParse(levelIndexString, out index))
					{
						index = -1;
					}

					if(index >= 0)
					{
						level = Union.Common.Globals.Current.GetLevel(index);
					}
				}

				// OK:
				if(level != null)
				{
					nextScene = level.SceneName;

					// Set the menu name.
					if(!string.IsNullOrEmpty(level.MenuName))
					{
						nextMenuName = level.MenuName;
					}
				}
			}

			// Just nothing changed.
			// NOTE: Comparing with reference instance of menus is NECESSARY.
			// Because people may use prefab menus, we CAN'T compare the names.
			if(string.IsNullOrEmpty(nextScene) &&
			   this.mActiveMenu != null)
			{
				if(nextMenu != null &&
				   nextMenu == mActiveMenu)
				{
					return false;
				}

				// Safer comparison.
				if(!string.IsNullOrEmpty(nextMenuName) &&
				   nextMenuName == GetMenuName(mActiveMenu))
				{
					return false;
				}
			}

			// Skip, if these arguments are same with the actived transition.
			// In this case, we will give another chances to the control menus, 
			// example menu would transite to target but now decide to give the chances to other target.
			if(nextScene == this.mNextScene &&
			   nextMenu == this.mNextMenu &&
			   nextMenuName == mNextMenuName &&
			   transition == this.mActiveTransition)
			{
				return false;
			}
			
			// Cancels the current transition now.
			this.CancelTransition ();

			this.mNextScene = nextScene;
			this.mNextMenu = nextMenu;
			this.mNextMenuName = nextMenuName;
			this.mActiveTransition = transition;
			
			// Used it for transition-back transiting, commonly it's for kind of cancel animation.
			if (this.ActiveMenu != null) {
				BackTransitionTargetName = this.ActiveMenu.DefaultTransitionTargetName;
			}

			// Change the requested music at the start of transition.
			// NOTE: if it is still playing current music, we won't stop other.
			string musicName;

			if (NextMenu != null) {
				musicName = NextMenu.MusicName;
			}else{
				musicName = Menu.StopMusicName;
			}

			if (!string.IsNullOrEmpty(musicName))
			{
				if (musicName == Menu.StopMusicName)
				{
					PersistenceGlobals.StopMusic();
				}
				else
				{

					// Play this music if it is different with current playing sound.
					if (musicName != PersistenceGlobals.CurrentMusic)
					{

						PersistenceGlobals.PlayMusic(musicName);
					}
				}
			}

			// Transition is now need to working.
			this.mActiveTransition.BeginOnControl();

			return true;
		}

		public bool AccomplishTransitionTo(string nextMenuName, string transitionType)
		{
			Menu nextMenu = null;

			if(string.IsNullOrEmpty(nextMenuName))
			{
				nextMenu = FirstMenu;

				if(nextMenu == null)
				{
					return false;
				}
			}

			MenuTransition transition = DefaultTransition;

			if(!string.IsNullOrEmpty(transitionType))
			{
				transition = GetTransition(transitionType);

				if(transition == null)
				{
					transition = DefaultTransition;
				}
			}

			TransitionTo(null, nextMenu, nextMenuName, transition);

			if(mActiveTransition != null)
			{
				mActiveTransition.AccomplishOnControl();
			}

			UpdateTransition();
			return true;
		}

		public void FinishTransition()
		{
			if(mActiveTransition == null)
			{
				return;
			}

			mActiveTransition.FinishIt();
		}

		/// <summary>
		/// Transitions to suspended target.
		/// </summary>
		void TransitionToSuspended()
		{
			if(!string.IsNullOrEmpty(mSuspendedNextMenuName))
			{
				var nextMenuName = mSuspendedNextMenuName;
				var nextScene = mSuspendedNextScene;
				var transition = GetTransition(mSuspendedNextTransitionType);

				// Clear suspended transition.
				mSuspendedNextMenuName = null;
				mSuspendedNextScene = null;
				mSuspendedNextTransitionType = null;

				TransitionTo(nextScene, null, nextMenuName, transition);
			}
		}

		/// <summary>
		/// 	Cancels the transition now.
		/// </summary>
		public void CancelTransition ()
		{
			ClearsTransition();
		}

		/// <summary>
		/// Clearses the transition.
		/// </summary>
		public void ClearsTransition()
		{
			if (this.mActiveTransition == null) {
				return;
			}

			// Get the active menu before clearing.
			var menu = this.ActiveMenu;

			// Clears transition state now.
			var transition = this.mActiveTransition;
			this.mActiveTransition = null;

			// Tell the transition.
			transition.CancelOnControl();

			// Activate the menu now.
			ActivateMenuNow(menu);
		}

		/// <summary>
		/// 	Updates the transition
		/// </summary>
		void UpdateTransition ()
		{
			if (this.mActiveTransition == null) {
				return;
			}
            
			// Update the transition.
			this.mActiveTransition.UpdateOnControl();

			// Check for the end.
			if(this.mActiveTransition.IsTransitioningFinished() ||
			   !this.mActiveTransition.IsTransitioning())
			{
				// Get the next menu.
				var nextMenu = this.mNextMenu;
				var nextMenuName = mNextMenuName;
				// Clears transition state now.
				this.mNextMenu = null;
				this.mNextMenuName = null;
				var transition = this.mActiveTransition;
				this.mActiveTransition = null;

                // Inform as cancel the transition.
                transition.CancelOnControl();
				// Switch scene, if the next scene is determined.
				if(!string.IsNullOrEmpty(this.mNextScene))
				{
					if (PersistenceGlobals.xIsConsole) {
						Debug.Log("MenuControlScene: UpdateTransition(): Load next scene:"+mNextScene);
					}

					// Should not be persisted in this scene.
					PersistenceGlobals.NextScene = this.mNextScene;
					this.mNextScene = null;

					// Remember the next menu ONLY which in current scene.
					PersistenceGlobals.NextMenuName = nextMenuName;

					// Remember the active transition type to active same transition in next scene.
					PersistenceGlobals.ActiveTransitionType = transition.Type;
				}

				// Or just finish the current active menu.
				else
				{
					// Activate the next menu to switch by animation.
					// NOTE: this will do cancel on transition.
					this.ActivateMenuNow(nextMenu);
				}
			}
		}

		/// <summary>
		/// Raises the scene is begining on start event.
		/// </summary>
		protected override void OnSceneIsBeginingOnStart ()
		{
			base.OnSceneIsBeginingOnStart ();
		}
		
		/// <summary>
		/// Raises the scene is loading on start event.
		/// </summary>
		protected override void OnSceneIsLoadingOnStart ()
		{
			base.OnSceneIsLoadingOnStart ();

			// Fills the transition array.
			LoadTransitions();

			// Loads the targets.
			LoadTargets();
		}


		/// <summary>
		/// Raises the scene is started event.
		/// </summary>
		protected override void OnSceneIsStarted ()
		{
			// General cases.
			base.OnSceneIsStarted ();

			// Starts the menus.
			this.StartMenus ();

			// Starts the menu model.
			this.StartTransitions ();

			// Activate the menu immediately, instead we use the transition obviously.
			this.ActivateMenuNow (this.FirstMenu);
            
            PersistenceGlobals.RefreshSceneLoading();
            
		}

		/// <summary>
		/// Raises the scene is updating event.
		/// </summary>
		protected override void OnSceneIsUpdating ()
		{
			base.OnSceneIsUpdating ();
            // Updates all the menus.
            this.UpdateMenus ();
			// Updates the transition.
			this.UpdateTransition ();
		}

		/// <summary>
		/// The next scene from special cases.
		/// This is a special cases for level selcetion.
		/// </summary>
		readonly static string nextSceneSpecial_LevelFirst = "<FirstLevel>";
		readonly static string nextSceneSpecial_LevelToContinueTheGamePlay = "<ContinueLevel>";
		readonly static string nextSceneSpecial_LevelLastPlayed = "<LastPlayedLevel>";
		readonly static string nextSceneSpecial_LevelSelectedByIndex_Prefix = "<Level.";
		readonly static string nextSceneSpecial_LevelSelectedByIndex_Suffix = ">";
	}

	/// <summary>
	/// Menu target.
	/// </summary>
	[System.Serializable]
	public class MenuTarget
	{
		public string Name;
		public string SceneName;
		public Menu Menu;
		public string MenuName;
		public MenuTransition Transition;
		public string TransitionType;
	}
}
