using UnityEngine;

namespace Union.Common
{
	/// <summary>Member of a scene: it enters the scene found in its parents when loaded (the scene gives it a scene ID) and exits it when destroyed</summary>
	public class Item : LoadableComponent
	{
		/// <summary>Scene ID of an item which is not in a scene</summary>
		public const int _sceneID_OutOfScene = -1;

		#region PROPERTIES

		/// <summary>
		/// Cleared by ExitFromScene, so after a move to another parent the next use of Scene finds
		/// the new one.
		/// </summary>
		protected Scene mScene = null;					// The scene of this item, found in its parents
		private Scene mEnteredScene = null;				// The scene this item is entered into
		private string mSceneTag = null;				// Tag of the scene this item is entered into
		private int mSceneID = _sceneID_OutOfScene;		// Index of this item in its scene
		private ItemContainer mContainer = null;		// Container holding this item, if any
		private bool mIsDestroying = false;				// Set when the item is being destroyed
		private int mGUITabLevel = 0;					// Indentation of the in game inspector

		/// <summary>The scene of this item, the nearest one in its parents</summary>
		public Scene Scene { get { if (mScene == null) mScene = Toolkit.GetAnyParent<Scene>(this); return mScene; }}

		/// <summary>Tag of the scene this item is entered into</summary>
		public string SceneTag { get { return mSceneTag; }}

		/// <summary>The items container holding this item</summary>
		public ItemContainer Container { get { return mContainer; }}

		#endregion

		#region SCENE

		/// <summary>Gets the scene this item is entered into, null when it is out of scene</summary>
		public Scene GetScene()
		{
			return mEnteredScene;
		}

		public void SetSceneTag(string sceneTag)
		{
			mSceneTag = sceneTag;
		}

		public int GetSceneID()
		{
			return mSceneID;
		}

		/// <summary>Called by the scene when this item gets a new index in it</summary>
		public void OnSceneIDHasBeenChanged(int sceneID)
		{
			mSceneID = sceneID;
		}

		/// <summary>Enters the scene of this item, if it is not in it yet</summary>
		private void EnterScene()
		{
			Scene scene = Scene;
			if (scene == null || scene == mEnteredScene)
				return;

			// An item is entered into at most one scene at a time.
			ExitFromScene();
			mScene = scene;
			mSceneTag = scene.tag;
			// While the scene handles the entry GetScene still returns null; OnActionEnter runs
			// only once both sides are set.
			scene.OnItemIsEntered(this);
			mEnteredScene = scene;

			OnActionEnter();
		}

		/// <summary>Exits the scene this item is entered into, its scene is found again on the next use</summary>
		public void ExitFromScene()
		{
			Scene scene = mEnteredScene;
			// Cleared even when not entered, so the scene is looked up again on next use.
			mScene = null;
			if (scene == null)
				return;

			mEnteredScene = null;
			scene.OnItemIsExited(this);
		}

		/// <summary>Enters this item and the items in its children into their scene</summary>
		public void EnterWithChildren()
		{
			// Includes this item's own object and inactive children.
			foreach (Item item in GetComponentsInChildren<Item>(true))
				item.EnterScene();
		}

		/// <summary>Exits this item and the items in its children from their scene</summary>
		public void ExitsWithChildren()
		{
			foreach (Item item in GetComponentsInChildren<Item>(true))
				item.ExitFromScene();
		}

		/// <summary>Moves this item and its children into the scene now found in their parents</summary>
		public void SwitchScene()
		{
			// All leave before any enters, each finding its scene again from its parents.
			ExitsWithChildren();
			EnterWithChildren();
		}

		/// <summary>Called when this item has entered its scene</summary>
		public virtual void OnActionEnter()
		{}

		#endregion

		#region CONTAINER

		/// <summary>Called by the items container when this item is added to it or removed from it</summary>
		public void OnContainerHasBeenChanged(ItemContainer container)
		{
			mContainer = container;
		}

		public void RemoveFromContainer()
		{
			if (mContainer != null)
				mContainer.RemoveItem(this);
		}

		#endregion

		#region DESTROY

		public bool IsItemDestroying()
		{
			return mIsDestroying;
		}

		/// <summary>Called once when this item is being destroyed, true to agree</summary>
		public virtual bool OnItemWillBeDestroyed()
		{
			return true;
		}

		/// <summary>Exits the scene and the container, and destroys this item</summary>
		public void DestroyIt()
		{
			ExitFromScene();
			RemoveFromContainer();
			Toolkit.Destroy(this);
		}

		#endregion

		#region IN GAME INSPECTOR

		/// <summary>Draws this item in the in game inspector</summary>
		public virtual void OnGUIByInGameInspector(bool isEditor)
		{}

		/// <summary>Draws this item as a line in the inspector of another item, indented by its tabs</summary>
		public void OnGUIOnItemByGameInspector(bool isEditor, Item inspectingItem)
		{
			// Indented four spaces per tab level of the inspecting item, not of this one.
			GUILayout.Label(new string(' ', inspectingItem.mGUITabLevel * 4) + name + " (" + mSceneTag + ":" + mSceneID + ")");
		}

		/// <summary>
		/// Each OpenGUITab needs a matching CloseGUITab, or later lines stay indented.
		/// </summary>
		protected void OpenGUITab()
		{
			mGUITabLevel++;
		}

		protected void CloseGUITab()
		{
			mGUITabLevel--;
		}

		#endregion

		#region LOADABLE COMPONENT

		protected override void OnComponentIsLoaded()
		{
			base.OnComponentIsLoaded();
			EnterScene();
		}

		protected override void OnComponentIsDestroying()
		{
			base.OnComponentIsDestroying();
			// Set before the hook runs, so overrides already see IsItemDestroying as true.
			mIsDestroying = true;
			OnItemWillBeDestroyed();
			ExitFromScene();
			RemoveFromContainer();
		}

		#endregion
	}
}
