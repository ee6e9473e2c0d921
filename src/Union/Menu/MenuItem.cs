using UnityEngine;
using Union.Common;

namespace Union.Menu
{
	/// <summary>
	/// 	Component of gui component.
	/// 	The gui component is the core unit of a menu which will have some bhaviors and translatable groups.
	/// </summary>
	public class MenuItem : Item
	{
		/// <summary>
		/// 	The menu.
		/// </summary>
		protected Menu tpMenu;

		/// <summary>
		/// 	Gets the scene.
		/// </summary>
		public MenuControlScene Scene
		{
			get
			{
				// This throws when no menu can be found, because Menu can return null.
				return this.Menu.Scene;
			}
		}
		
		/// <summary>
		/// 	Gets the ui panel.
		/// </summary>
		/// <value>The ui panel.</value>
		public Menu Menu
		{
			get
			{
				// Try to collect menu if it can't be just null.
				if (this.tpMenu == null)
				{
					// This lazy lookup can still leave the menu null, when the item is destroying
					// or has no parent Menu.
					ReloadMenu();
				}
				
				return this.tpMenu;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Union.Menu.MenuItem"/> is updating.
		/// 	This means it need to be updated sometime.
		/// </summary>
		public bool IsUpdating
		{
			get
			{
				return this.OnMenuItemIsGettingUpdating();
			}
		}
		
		#region Menu operations.

		/// <summary>
		/// 	Reloads the ui panel of this element instance. 
		/// </summary>
		void ReloadMenu ()
		{			
			// Do nothing, if it is ready for destruction.
			if (IsItemDestroying()) {
				// This keeps an item being destroyed from attaching to a menu again, for example
				// when Menu is read after the flush in OnItemWillBeDestroyed.
				return;
			}

			// Do nothing if it was set in this element yet.
			if (this.tpMenu != null) {
				return;
			}

			// Gets the new widget panel.
			this.tpMenu = this.LoadAnyParent<Menu> ();
			
			// The menu is told of the item only when a parent Menu was found.
			if (this.tpMenu == null) {
				return;
			}
			
			// We get the new widget panel.
			this.tpMenu.OnMenuItemIsAdded (this);
		}

		/// <summary>
		/// Flushs the menu.
		/// This will make the item lost reference of its menu.
		/// </summary>
		public void FlushMenu ()
		{
			if (this.tpMenu == null) {
				return;
			}
			
			// Tells the original widget panel.
			var menu = this.tpMenu;
			// The field is cleared before the menu is told, so a FlushMenu call made again from
			// inside OnMenuItemIsRemoved returns early instead of notifying twice.
			this.tpMenu = null;
			menu.OnMenuItemIsRemoved (this);
		}

		/// <summary>
		/// Raises the view list items event.
		/// The panel has to determine to make this item refer and list this item or not.
		/// And the panel has to check the old panel to flush this item if it is needed.
		/// </summary>
		/// <param name="panel">Panel.</param>
		public virtual bool OnMenuIsListingThisItem (Menu menu)
		{	
			// Only a destroying item refuses to be listed; every other call returns true.
			if (this.IsItemDestroying ()) {
				return false;
			}

			// Nothing changed.
			if (this.tpMenu == menu) {
				return true;
			}
			
			// Clears the old panel.
			// Do nothing if it is not set in this element yet.
			if (this.tpMenu != null) {
				// Tells the original menu.
				this.FlushMenu ();
			}

			// Set the new menu.
			this.tpMenu = menu;
			
			return true;
		}

		/// <summary>
		/// Raises the widget panel is loading.
		/// </summary>
		public virtual void OnMenuIsLoading ()
		{
			ReloadMenu ();
		}
	
		/// <summary>
		/// Raises the widget panel is starting.
		/// </summary>
		public virtual void OnMenuIsStarting ()
		{
		}

		/// <summary>
		/// Raises the menu is updating event.
		/// </summary>
		public virtual void OnMenuIsUpdating ()
		{
		}

		/// <summary>
		/// Raises the widget panel is updating event of active panel.
		/// </summary>
		public virtual void OnMenuIsActiveUpdating ()
		{
		}
		
		/// <summary>
		/// Raises the widget panel is enabled.
		/// </summary>
		public virtual void OnMenuIsEnabled ()
		{	
		}

		/// <summary>
		/// Raises the widget panel is disabled.
		/// </summary>
		public virtual void OnMenuIsDisabled ()
		{	
		}

		/// <summary>
		/// 	Raises the widget panel is update event.
		/// </summary>
		protected virtual bool OnMenuItemIsGettingUpdating ()
		{
			// By default every item asks to be updated.
			return true;
		}
		#endregion
		
		#region Item Events

		/// <summary>
		/// Raises the component is loading event.
		/// It will be called only once ever.
		/// </summary>
		protected override void OnComponentIsLoading ()
		{
			base.OnComponentIsLoading ();
		}

		/// <summary>
		/// Raises the widget is destroyed event.
		/// </summary>
		public override bool OnItemWillBeDestroyed ()
		{
			// The menu is released before the base destroy handling runs.
			FlushMenu ();
			
			return base.OnItemWillBeDestroyed();
		}
		#endregion
	}
}
