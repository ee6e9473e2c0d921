using UnityEngine;
using System;
using System.Collections.Generic;
using Union.Effects;

namespace Union.Common
{
	/// <summary>Default scene behavior, attached to the scene container, manage items and the scene cycle</summary>
	[UnityEngine.AddComponentMenu("Union/Scene (Default)")]
	public class Scene 
		: 
		MonoBehaviour
	{
		// Tag name at unity to classify scenes
		public static string DefaultTag = "Scene";
		/// <summary>
		/// LoadGlobalInstance looks up the object with this tag and throws if it is missing or has
		/// no Scene component.
		/// </summary>
		public static string GlobalSceneTag = "GlobalScene";

		#region EDITOR

		// tells it the scene follow item puases
		public bool xFollowPause = true;
		public bool xSetGizmo = true;		// Allow to render gizmos of this scene (Used only in editor)
		public bool xSetLabel = true;		// Allow to render labels of this scene (Used only in editor)
		public bool xSetDraft = false;		// Allow to render draft meshes (Used only in editor)
		public bool xSetTracingReferences = false;	// Activates traincg of references (this increases the memmory usage a lot)
		public bool xSetTracingReferencesByStackTrace  = false;	// Also tends to keep track of stack trace
		public int xGizmoNumberMaximumPerItem = 20;		// Maximum different gizmo icons drawn per item

		public bool xIsGizmo { get { return Globals.IsEditor && xSetGizmo; } set { xSetGizmo = value; }}
		/// <summary>
		/// Labels and drafts also require xSetGizmo. The setters write the raw flag while the
		/// getters apply the editor gate.
		/// </summary>
		public bool xIsLabel { get { return Globals.IsEditor && xSetGizmo && xSetLabel; } set { xSetLabel = value; }}
		public bool xIsDraft { get { return Globals.IsEditor && xSetGizmo && xSetDraft; } set { xSetDraft = value; }}
		public bool xIsTracingReferences { get { return !Globals.IsReleaseBuild && xSetTracingReferences; } set { xSetTracingReferences = value; }}
		/// <summary>
		/// Setting this true also switches on xSetTracingReferences, while setting it false leaves
		/// that flag as is. Both tracing getters return false in release builds.
		/// </summary>
		public bool xIsTracingReferencesByStackTrace { get { return !Globals.IsReleaseBuild && xSetTracingReferences && xSetTracingReferencesByStackTrace; } set { xSetTracingReferencesByStackTrace = value; if (xSetTracingReferencesByStackTrace) xSetTracingReferences = value; }}

		private void BuildEditor()
		{
		}

		#endregion

		#region GLOBAL

		// Global scene instance
		private static Scene mGlobalSceneInstance = null;
		// Tells if the scene has been destroyed, global scene sets a new scene if the instance has been destroyed
		private bool mIsDestroyed = false;

		/// <summary>Gets the global scene</summary>
		/// <value>Instance of the Global Scene from the current scene</value>
		public static Scene GlobalScene { get { if (mGlobalSceneInstance == null) LoadGlobalInstance(); return mGlobalSceneInstance; }} 

		#endregion
 
		#region PROPERTIES

		// Build flag, start and build event
		private bool isBuiltReady = false;
		// Used in the first update
		private bool mIsFirstUpdated = false;

		// Pauses handling
		private bool mIsPaused = false;					// if it is paused or not, this is the result from all pauses calculations
		/// <summary>
		/// Each PauseByItem must be matched by one UnpauseByItem; dropping below zero throws.
		/// </summary>
		private int pausesCounterByItems = 0;		// items that calls pause or unpause
		private bool isPausedByLostingFocus = false;	// if it is paused by lost focus
		private bool isPausedByUnity = false;			// if it is paused by Unity (call pause in Unity same as alt-tab)

		// Time scale
		private float mTimeScale;	// The default time scale, in  normal mode it is 1f
		/// <summary>
		/// Incremented on each change into paused; only BuildGlobals resets it.
		/// </summary>
		private int mPauseCounter = 0;		// Per frame counter of pauses, can be erased after each update
	
		// Items execution
		private bool isItemEnteringLocked = false;		// After new items are entered, operations like create and destroy are locked until items are processed
		/// <summary>
		/// Once set, nothing here clears it. DestroyItems, DestroyAllItems and OnApplicationQuit
		/// set it, and item operations then throw or return.
		/// </summary>
		private bool isItemOperatingLocked = false;		// The enter and exit is fully locked
		private ItemContainer itemContainer = null;		// Items containers, if available
		/// <summary>
		/// Kept dense: slots 0..mItemsNumber-1 hold the items, and each item's sceneID equals its
		/// slot.
		/// </summary>
		private Item[] itemsBySceneID = null;			// Items of this scene ordered for use in the scene update and inside the container
		private int mItemsNumber = 0;					// Amount of items and the last sceneID + 1

		// Audio
		private float mMusicVolume;		// Default music volume, most part of effects will adjust its own volume using this	
		private float mSoundVolume;		// Default sound volume, most part of effects will adjust its own volume using this	

		#region PROPERTIES

		/// <summary>The amount of items handled by this scene</summary>
		public int ItemsNumber { get { return mItemsNumber; }}

		/// <summary>Tells if the scene is started</summary>
		public bool IsStarted { get { return mIsFirstUpdated; }}

		/// <summary>Tells if the scene is paused (when there are any item in the scene and time scale is 0 by default)</summary>
		public bool IsPaused { get { return mIsPaused; } }

		/// <summary>Tells if the scene is destroyed (when there are new instance, old destroyed scene will give a warning in editor)</summary>
		public bool IsDestroyed { get { return mIsDestroyed; }}

		/// <summary>Counter of each pause</summary>
		public int PauseCounter { get { return mPauseCounter; }}

		/// <summary>The default time scale, this is normally set to TimeScaleAdjust.Normal(1f)</summary>
		public float TimeScale { get { return mTimeScale; } set { SetTimeScale(value); } } 

		/// <summary>The default music volume (all music effect will be adjusted to this value automatically when added)</summary>
		public float MusicVolume { get { return mMusicVolume; } set { SetMusicVolume(value); } } 

		/// <summary>The default sound volume (all sounds will be adjusted to this value automatically when added)</summary>
		public float SoundVolume { get { return mSoundVolume; } set { SetSoundVolume(value); } } 

		// Get all effect handled by this scene
		public EffectAssistant[] Effects { get { return GetComponentsInChildren<EffectAssistant>(); } } 

		#endregion

		#endregion

		#region ENGINE

		/// <summary>Build all</summary>
		private void BuildAll()
		{
			// build only once
			if (isBuiltReady)
				return;

			// build ready
			isBuiltReady = true;

			// global settings
			BuildGlobals();

			// editor settings
			BuildEditor();

			// audio
			BuildAudios();

			// items
			BuildItems();
		}

		/// <summary>Build global variables</summary>
		private void BuildGlobals()
		{
			// Runs once through BuildAll. Pause state starts clear and the time scale at 1.
			mIsPaused = false;
			pausesCounterByItems = 0;
			isPausedByUnity = false;
			isPausedByLostingFocus = false;
			mPauseCounter = 0;
			mTimeScale = 1; 
		}

		private void StartAll()
		{
			// sets the default at the first time
			RefreshTimeScale();
		}
	
		/// <summary>
		/// Public, but it runs only once. IsStarted is already true when OnSceneIsStarted runs,
		/// after the two loading hooks.
		/// </summary>
		public void FirstUpdateAll()
		{
			if (mIsFirstUpdated)
				return;

			OnSceneIsBeginingOnStart();
			OnSceneIsLoadingOnStart();

			// update
			mIsFirstUpdated = true;

			// loadings ended
			OnSceneIsStarted();
		}

		private void UpdateAll()
		{
			OnSceneIsUpdating();
		}

		/// <summary>From this scene <> From System</summary>
		protected virtual void OnSceneIsBeginingOnStart()
		{}

		/// <summary>From this scene <> From System</summary>
		protected virtual void OnSceneIsLoadingOnStart()
		{}

		/// <summary>Scene started related event</summary>
		protected virtual void OnSceneIsStarted()
		{
			// send event for effects to start
			EffectAssistant[] effects = Effects;
			// Effects without an Item are skipped.
			foreach(EffectAssistant effect in effects)
			{
				if (effect.Item != null)
				{
					effect.Item.OnEffectIsStartedInScene();
				}
			}
		}

		protected virtual void OnSceneIsUpdating() 
		{}

		#endregion

		#region PAUSE

		/// <summary>Run a pause by an individual item</summary>
		/// <param name="item">The item calling the pause</param>
		public void PauseByItem(Item item)
		{
			if (xFollowPause)
				Debug.Log("PauseByItem:"+item);

			pausesCounterByItems++;
			RefreshPause();
		}

		/// <summary>Run a unpause by an individual item</summary>
		/// <param name="item">The item calling the unpause</param>
		public void UnpauseByItem(Item item)
		{
			if (xFollowPause)
				Debug.Log ("UnpauseByItem:"+item);

			pausesCounterByItems--;
			if (pausesCounterByItems < 0)
				throw new UnityException("Too many pauses!");
	
				RefreshPause();
			}

		/// <summary>Refreshes the pause state of this scene</summary>
		private void RefreshPause()
		{
			// current new pause state
			bool isNowPaused = pausesCounterByItems > 0 || isPausedByUnity || isPausedByLostingFocus;

			// not changed
			if (isNowPaused == mIsPaused)
				return;

			// now changing
			mIsPaused = isNowPaused;
			if (xFollowPause)
				Debug.Log ("Refreshing pause:"+isNowPaused);

			// count the pauses in this frame
			if (mIsPaused)
				mPauseCounter++;

			// operate
			RefreshTimeScale();
			// Item pauses only set IsPaused and the counter. RefreshTimeScale stops time only for
			// a Unity pause or lost focus.
			RefreshAudios();
		}

		#region UNITY PAUSE

		/// <summary>Pause call from Unity, i.e. when the application is pulled to the background or some external event happens</summary>
		/// <param name="isPaused">If it is it is paused</param>
		private void OnApplicationPause(bool isPaused)
		{
			if (xFollowPause)
				Debug.Log("OnApplicationPause:"+isPaused);

			// not changed
			if (isPausedByUnity == isPaused)
				return;

			// set
			isPausedByUnity = isPaused;
			RefreshPause();
		}

		/// <summary>Pause when the application is lost focus, mesma effect of pause in unity</summary>
		/// <param name="isFocus">true when the game receive focus</param>
		private void OnApplicationFocus(bool isFocus)
		{
			if (xFollowPause)
				Debug.Log("OnApplicationFocus: focus:"+isFocus);

			// not changed
			if (isPausedByLostingFocus == !isFocus)
				return;

			// set
			isPausedByLostingFocus = !isFocus;
			// Losing focus counts as a pause; regaining focus clears only this cause.
			RefreshPause();
		}

		#endregion

		#region TIME SCALE

		/// <summary>Sets the time scale by the scene (this will be the default time scale)</summary>
		/// <param name="value">Applycate with TimeScale class</param>
		public void SetTimeScale(float value)
		{
			// An equal value returns early without reapplying Time.timeScale.
			if (mTimeScale == value)
				return;
			mTimeScale = value;
			RefreshTimeScale();
		}

		private void RefreshTimeScale()
		{
			// Only an application pause or focus loss forces 0. Otherwise the scene's own scale is
			// restored, even while items hold pauses.
			if (isPausedByUnity || isPausedByLostingFocus)
			{
				Time.timeScale = 0;
			}
			else
			{
				Time.timeScale = mTimeScale;
			}

			if (xFollowPause)
				Debug.Log("Refreshing time scale:"+Time.timeScale+ ", pause by Unity:"+isPausedByUnity + ", pause by Focus:"+isPausedByLostingFocus);
		}

		#endregion

		/// <summary>Turns on the scene game object, including all items inside it</summary>
		public void EnableScene()
		{
			if (gameObject.activeSelf)
				return;

			gameObject.SetActive(true);
			// Pause is re-evaluated after activation; the early return above skips this when
			// already active.
			RefreshPause();
		}
	
		/// <summary>Turns off the scene game object, including all items inside it</summary>
		public void DisableScene()
		{
			if (!gameObject.activeSelf)
				return;

			gameObject.SetActive(false);
			RefreshPause();
	   }

		#endregion

		#region ITEMS

		/// <summary>Initializes all items</summary>
		private void BuildItems()
		{
			// The container exists only in play mode. EnterItemAsChild relies on it, so items can
			// only be entered while playing.
			if (Application.isPlaying)
			{
				// creates a child specially for items
				GameObject itemObject = new GameObject();
				itemObject.name = gameObject.name + "-items";
				itemObject.transform.parent = transform;
				itemContainer = itemObject.AddComponent<ItemContainer>();
			}

			// space for items (blank) and the amount to know the last enetered
			itemsBySceneID = new Item[10];
			// Starts with 10 slots; OnItemIsEntered grows the array.
			mItemsNumber = 0;
		}

		/// <summary>Destroy all items and removes the items container</summary>
		private void DestroyItems()
		{
			// Returns when already locked, since ExitAllItems would throw. The lock set at the end
			// makes later calls no-ops.
			if (isItemOperatingLocked)
				return;

			ExitAllItems();

			if (itemContainer != null)
			{
				itemContainer.RemoveAllItems();
				itemContainer = Toolkit.Destroy(itemContainer);
			}
			isItemOperatingLocked = true;
		}

		/// <summary>Sets a specific item to exit (remove from this scene)</summary>
		/// <param name="item">The item to be exited</param>
		public void ExitItem(Item item)
		{
			if (isItemOperatingLocked)
				throw new UnityException("Can't operate Items into Scene:"+this+", Item:"+item);
			if (item == null)
				return;
			// An item owned by another scene throws instead of being removed.
			if (item.Scene != this)
				throw new UnityException("Item is not in this Scene, cant be removed here:"+this+", item:"+item);
			
			// exit the item
			item.ExitFromScene();

			// remove the item
			if (item.Container == itemContainer)
				item.RemoveFromContainer();
		}

		/// <summary>Removes all the items from the scene by calling exit method of each item</summary>
		public void ExitAllItems()
		{
			if (isItemOperatingLocked)
				throw new UnityException("Can't operate Items into Scene:"+this);
			
			// if first updated false then it can't accept new items right here
			bool lastIsItemEnteringOnLock = isItemEnteringLocked;
			// Entering is blocked while exiting so callbacks cannot add items mid-loop. The
			// previous lock is restored afterwards.
			isItemEnteringLocked = true;
			
			// Ends only when mItemsNumber reaches 0, so each ExitFromScene must lead to
			// OnItemIsExited lowering it. Taking the last slot each time means removal never moves
			// another item.
			while (true)
			{
				// todos os items sairam
				if (mItemsNumber <= 0)
					break;

				// each time exit it the counter will be decremented
				int id = mItemsNumber - 1;

				// get the item still in the table or not
				Item item = itemsBySceneID[id];
				if (item == null)
				{
					// A null slot is dropped and counted off with a warning instead of stopping
					// the loop.
					Debug.LogWarning("ExitAllItems(): Item is already destroyed without exit:"+item+", id:"+id);
					itemsBySceneID[id] = null;
					mItemsNumber--;
					continue;
				}
				
				// exit the item
				item.ExitFromScene();
			
				// remove the item
				if (item.Container == itemContainer)
					item.RemoveFromContainer();
			}

			isItemEnteringLocked = lastIsItemEnteringOnLock;
		}
	
		/// <summary>Enters an item into the scene and parent item to this GameObject</summary>
		/// <param name="item">An active or inactive item</param>
		public void EnterItemAsChild(Item item)
		{
			if (isItemOperatingLocked)
				throw new UnityException("Can't operate Items into Scene:"+this+", Item:"+item);
			// Lock checks come before the null check, so a locked scene throws even for null.
			if (isItemEnteringLocked)
				throw new UnityException("Can't enter new Items into Scene:"+this+", Item:"+item);
			if (item == null)
				return;
			
			// build pending
			if (!isBuiltReady)
				BuildAll();

			// add the object into the container, re-parent to the scene container
			itemContainer.AddItem(item);

			// avoid re-enter
			if (item.GetScene() == this && item.SceneTag == gameObject.tag)
				return;

			// adjust states for out and scene tag
			item.ExitsWithChildren ();
			// Exit under the old tag, retag, then enter, so children enter with the new scene tag.
			item.SetSceneTag(gameObject.tag);

			// refresh states for in and enable
			item.EnterWithChildren();
		}

		/// <summary>Searchs all itens which are at this scene and destroy
		/// In order to be propertly destroyed, the class of the item needs to implement 
		/// IDestroyableItem. Otherwise even if the item is destroyed by Unity, the message 
		/// will appear as an error in editor and some functions may become buggy. So, in
		/// order to destroy a scene, always destroy its items first.
		/// </summary>
		public void DestroyAllItems()
		{
			if (isItemOperatingLocked)
				throw new UnityException("Can't operate Items into Scene:"+this);

			// if first updated false then it can't accept new items right here
			bool lastIsItemEnteringOnLock = isItemEnteringLocked;
			isItemEnteringLocked = true;
			
			while (true)
			{
				// todos os items sairam
				if (mItemsNumber <= 0)
					break;
				
				// each time exit it the counter will be decremented
				int sceneID = mItemsNumber - 1;
				
				// get the item still in the table or not
				Item item = itemsBySceneID[sceneID];
				// Unlike ExitAllItems, a null slot here throws.
				if (item == null)
					throw new UnityException("Invalid state in Items handling in Scene:"+this);

				// Destroyable items is self handled when exiting
				if (item is IDestroyableItem)
				{
					// IDestroyableItem handles its own exit; other items are exited here and then
					// destroyed.
					item.DestroyIt();
				}
				else
				{
					// exit the item
					ExitItem(item);
					Toolkit.Destroy(item);
				}
			}

			isItemEnteringLocked = lastIsItemEnteringOnLock;
			// After this the scene accepts no further item operations.
			isItemOperatingLocked = true;

		}

		/// <summary>Seachs for specific items, uses the class of base type</summary>
		/// <typeparam name="T">The item base type</typeparam>
		/// <returns>An array of all items matching</returns>
		public T[] GetItemsOf<T>() where T : Item
		{
			// The result follows slot order, which changes as exits move the last item into freed
			// slots.
			List<T> items = new List<T>(); 

			// get current items at the level
			for(int i = 0; i < mItemsNumber; i++)
			{
				// get the item, it can be null is partially built
				Item item = itemsBySceneID[i];
				if (item == null)
					continue;
				
				// it is the same class
				if (typeof(T).IsAssignableFrom(item.GetType()))
				{
					items.Add((T)item);
				}
			}
			return items.ToArray();
		}

		/// <summary>Shuffle any array of items</summary>
		/// <param name="items">The array of Items</param>
		/// <param name="deep">The default deep for scrambling</param>
		/// <typeparam name="T">The array type (must be a base of Item class)</typeparam>
		public static void ShuffleItemsOf<T>(T[] items, int deep) where T : Item
		{
			Toolkit.ShuffleArray(items, deep);
		}

		#region CALLBACKS

		/// <summary>Called before any new item is enabled, it do nothing</summary>
		/// <param name="item">A new item with no sceneID yet</param>
		public virtual void OnItemIsEntered(Item item)
		{
			// Can't receive new items at this state
			if (isItemEnteringLocked)
				throw new UnityException("Can't enter new Items into Scene:"+this+", Item:"+item);

			// build pending
			if (!isBuiltReady)
				BuildAll();

			// at this point the item is already at array, may be refreshed
			int sceneID = mItemsNumber++;

			// resize for the new array
			if (mItemsNumber > itemsBySceneID.Length)
				Array.Resize<Item>(ref itemsBySceneID, (mItemsNumber + 10)*150/100);

			// registers the new item at this scene index, notify to the itemself
			itemsBySceneID[sceneID] = item;
			// Growth example: the 11th item raises mItemsNumber to 11, above the 10 slots, so the
			// array grows to (11+10)*150/100 = 31.
			item.OnSceneIDHasBeenChanged(sceneID);
		}

		/// <summary>Called before ant item is disabled, it do nothing</summary>
		/// <param name="item">An item with information of sceneID, position in the container..</param>
		public virtual void OnItemIsExited(Item item)
		{
			// sets the quick temp
			int sceneID = item.GetSceneID();

			// remove from the array
			itemsBySceneID[sceneID] = null;

			// updates the sceneID as out of scene
			item.OnSceneIDHasBeenChanged(Item._sceneID_OutOfScene);

			// removes from table
			mItemsNumber--;

			// fix the other items sceneID to let the array sorted
			for(int i = 0; i < mItemsNumber; i++)
			{
				// if another item removed, then the remove position is empty, sort stops here
				if (i != sceneID && itemsBySceneID[i] == null)
					break;
	
			}

			// if this is the last item then no index revision needed
			if (mItemsNumber > 0)
			{
				// takes the last one as the remove position
				int exchangePosition = mItemsNumber;

				// Swap removal: with items in slots 0..4, removing slot 1 moves the item in slot 4
				// into slot 1 and gives it sceneID 1. Other items keep their ids.
				if (exchangePosition != sceneID)
				{
					// otherwise it was not the last on, exchange last to the remove position and ajust sceneids
					Item toChange = itemsBySceneID[exchangePosition];
					itemsBySceneID[exchangePosition] = null;
					itemsBySceneID[sceneID] = toChange;
					toChange.OnSceneIDHasBeenChanged(sceneID);
				}
			} 

			// just have to confirm this is still sorted, if items are being exited using iteration it will be corrupted at this point
			for(int i = 0; i < mItemsNumber; i++)
			{
				if (itemsBySceneID[i] == null)
				{
					break;
				}
			}

			// removes the item from the scene container
			if (item.Container == itemContainer)
				itemContainer.RemoveItem(item);
		}

		#endregion

		#endregion

		#region AUDIO
	
		/// <summary>Initialize audio stuff</summary>
		private void BuildAudios()
		{
			mMusicVolume = 1f;
			mSoundVolume = 1f;
		}

		/// <summary>Sets the sound volume default</summary>
		/// <param name="volume">New volume, it can be changed by the effects</param>
		public void SetSoundVolume(float volume)
		{
			// An equal volume skips RefreshAudios.
			if (mSoundVolume == volume)
				return;
			mSoundVolume = volume;
			RefreshAudios();
		}

		/// <summary>Sets the music volume default</summary>
		/// <param name="volume">New volume, it can be changed by the effects</param>
		public void SetMusicVolume(float volume)
		{
			if (mMusicVolume == volume)
				return;
			mMusicVolume = volume;
			RefreshAudios();
		}

		/// <summary>Applies the settings to audio soruces</summary>
		private void RefreshAudios()
		{}

		#endregion

		#region GLOBAL HANDLING

		/// <summary>Only loads the global instance if it does not exists</summary>
		private static void LoadGlobalInstance()
		{
			// already exists
			if (mGlobalSceneInstance != null)
				return;

			// find
			GameObject globalSceneObject = GameObject.FindGameObjectWithTag(GlobalSceneTag);
			// Throws when no active object carries GlobalSceneTag.
			if (globalSceneObject == null)
				throw new UnityException("There is no instance of global scene, may be the tag is missing from scene:"+GlobalSceneTag);

			// takes the global game mananger instance from the global scene object
			mGlobalSceneInstance = globalSceneObject.GetComponent<Scene>();
			if (mGlobalSceneInstance == null)
				throw new UnityException("Wrong definition of the global scene, the GlobalScene component is missing:"+globalSceneObject);

			// it must never been destroyed
			DontDestroyOnLoad(globalSceneObject);
		}

		/// <summary>
		/// Only objects tagged DefaultTag are searched, so a scene tagged GlobalSceneTag is not
		/// returned. FindGameObjectsWithTag returns active objects only.
		/// </summary>
		public T[] GetAllScenes<T>() where T : Scene
		{
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(DefaultTag);
			List<T> scenes = new List<T>();

			foreach(GameObject go in gameObjects)
			{
				Scene scene = go.GetComponent<Scene>();
				if (scene == null)
					continue;
				// Subclasses of T pass this check as well.
				if (scene is T == false)
					continue;

				scenes.Add((T)scene);

			}

			return scenes.ToArray();
		}

		/// <summary>Load the instance of the game manager instance of this scene</summary>
		private void LoadGlobal()
		{
			// only the global scene instance can sets the game manager instance
			if (tag != GlobalSceneTag)
				return;
			
			// it is not that instance
			if (GlobalScene != this)
			{
				// has been destroyed
				mIsDestroyed = true;
				// Any other object tagged GlobalSceneTag destroys itself, so the first registered
				// global scene wins.
				Toolkit.Destroy(gameObject);
			}
			else
			{
				// is already destroyed, condition to start sequences
				mIsDestroyed = false;
			}
		}

		/// <summary>Destroy the instance of the game mananger instance of this scene</summary>
		private void DestroyGlobal()
		{
			// Only the registered instance clears the static, so a destroyed duplicate leaves the
			// original in place.
			if (mGlobalSceneInstance == this)
			{
				mIsDestroyed = true;
				mGlobalSceneInstance = null;
			}
		}

		#endregion

		#region MONOBEHAVIOUR

		protected virtual void Awake()
		{
			// awake loadable components
			if (Application.isPlaying)
			{
				// Includes inactive children, so components marked Awake are activated before
				// BuildAll even when their object starts inactive.
				LoadableComponent[] components = GetComponentsInChildren<LoadableComponent>(true);

				foreach(LoadableComponent c in components)
				{
					if (c.LoadingState == LoadableComponent.LoadingStates.Awake)
					{
						c.gameObject.SetActive(true);
					}
				}
			}

			BuildAll();
		}

		protected virtual void OnDestroy()
		{
			// sets the volume to zero, probally there are audios sources ticking in other components in the next update
			SetMusicVolume(0);
			// Order: volumes go to zero, then items are destroyed, then the global registration is
			// dropped.
			SetSoundVolume(0);

			// destroys items container and all items on it
			DestroyItems();

			// auto destroys the global instance again
			DestroyGlobal();
		}

		private void OnApplicationQuit()
		{
			// lock items operations
			if (isItemOperatingLocked)
				return;

			// Locking on quit makes DestroyItems in OnDestroy return without exiting items.
			isItemOperatingLocked = true;
		}

		protected virtual void Start()
		{
			// LoadGlobal runs before StartAll, so a duplicate global scene is already marked
			// destroyed when its time scale is applied.
			LoadGlobal();
			StartAll();
		}
	
		/// <summary>
		/// The first Update runs FirstUpdateAll before the per-frame hook, so the start hooks come
		/// before OnSceneIsUpdating.
		/// </summary>
		protected virtual void Update()
		{
			// first update
			if (!mIsFirstUpdated)
				FirstUpdateAll();

			// ongoing
			UpdateAll();
		}

		#endregion
	}
}
