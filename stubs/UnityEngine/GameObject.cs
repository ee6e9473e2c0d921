// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour, MonoBehaviour. A GameObject holds its
// components (the Transform first), its active state, tag, layer and scene; activation runs Awake/OnEnable/OnDisable
// through the Player; lookups match by base type or interface and skip inactive objects unless asked not to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		/// <summary>
		/// Only these two tags count as defined, so setting or searching for any other tag throws
		/// in this stub, while Unity also defines Respawn, Finish, EditorOnly, Player and
		/// GameController, as well as the project's own tags.
		/// </summary>
		internal static readonly HashSet<string> DefinedTags = new HashSet<string> { "Untagged", "MainCamera" };

		internal readonly List<Component> Components = new List<Component>();
		internal bool IsPrefabRoot;
		internal SceneData SceneOfRoot;
		private Transform mTransform;
		private bool mActiveSelf = true;
		private string mTag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			mTransform = (Transform)Activator.CreateInstance(typeof(Transform), true);
			mTransform.mGameObject = this;
			Components.Add(mTransform);
			Player.GameObjects.Add(this);
			MoveToScene(SceneManager.ActiveScene);
		}

		public Transform transform
		{
			get { return mTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool isStatic { get; set; }
		public int layer { get; set; }

		public string tag
		{
			get { return mTag; }
			set
			{
				CheckTag(value);
				mTag = value;
			}
		}

		public Scene scene
		{
			get { return new Scene(mTransform.Root.gameObject.SceneOfRoot); }
		}

		#region Active state
		public bool activeSelf
		{
			get { return mActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) { return; }
			mActiveSelf = value;
			Player.RequestActivation(this);
		}

		internal bool IsPrefab
		{
			get { return mTransform.Root.gameObject.IsPrefabRoot; }
		}

		////-- messages run on it: in a scene, active, not being destroyed
		internal bool IsLive
		{
			get { return !IsDying && !IsDestroyed && activeInHierarchy && !IsPrefab; }
		}

		internal void CopySettingsFrom(GameObject source)
		{
			mActiveSelf = source.mActiveSelf;
			mTag = source.mTag;
			layer = source.layer;
			isStatic = source.isStatic;
		}

		////-- for a root: leave its scene's root list and join the given one (null: none, as a prefab or a child)
		internal void MoveToScene(SceneData scene)
		{
			if (SceneOfRoot != null) { SceneOfRoot.Roots.Remove(this); }
			SceneOfRoot = scene;
			if (scene != null) { scene.Roots.Add(this); }
		}
		#endregion

		#region Tags
		private static void CheckTag(string tag)
		{
			if (!DefinedTags.Contains(tag)) { throw new UnityException("Tag: " + tag + " is not defined."); }
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return (found.Length > 0) ? found[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			CheckTag(tag);
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Player.GameObjects)
			{
				if (go.mTag == tag && !go.IsDestroyed && !go.IsPrefab && go.activeInHierarchy) { found.Add(go); }
			}
			return found.ToArray();
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null) { AddComponent(require.m_Type0); }
			}
			if (componentType == typeof(RectTransform))
			{
				RectTransform rectTransform = (RectTransform)Activator.CreateInstance(componentType, true);
				rectTransform.mGameObject = this;
				mTransform.ReplaceBy(rectTransform);
				Components[0] = rectTransform;
				mTransform = rectTransform;
				return rectTransform;
			}
			return AddComponentInstance(componentType);
		}

		////-- no [RequireComponent]: Instantiate copies what the original has
		internal Component AddComponentInstance(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.mGameObject = this;
			Components.Add(component);
			Player.RequestActivation(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in Components)
			{
				if (component is T) { return (T)(object)component; }
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in Components)
			{
				if (type.IsInstanceOfType(component)) { return component; }
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component component in Components)
			{
				if (component is T) { found.Add((T)(object)component); }
			}
			return found.ToArray();
		}

		////-- depth first, this object first; an inactive object (and so its children) only with includeInactive
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			CollectInChildren(mTransform, includeInactive, found);
			return found.ToArray();
		}

		private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) { return; }
			found.AddRange(t.gameObject.GetComponents<T>());
			for (int i = 0; i < t.childCount; i++) { CollectInChildren(t.GetChild(i), includeInactive, found); }
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return (found.Length > 0) ? found[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform t = mTransform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy) { found.AddRange(t.gameObject.GetComponents<T>()); }
			}
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			T[] found = GetComponentsInParent<T>();
			return (found.Length > 0) ? found[0] : default(T);
		}
		#endregion

		////-- calls the parameterless method of that name on every component; inactive objects get no messages
		public void SendMessage(string methodName, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component component in Components.ToArray())
				{
					MethodInfo method = Player.FindMethod(component.GetType(), methodName, Type.EmptyTypes);
					if (method == null) { continue; }
					received = true;
					Player.Send(component, method, null);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		internal bool mAwoken;
		internal bool mEnabledCalled;
		internal bool mStarted;
		internal bool mInUpdateList;

		public Transform transform
		{
			get { return mGameObject.transform; }
		}

		public GameObject gameObject
		{
			get { return mGameObject; }
		}

		/// <summary>
		/// This is read-only in this stub, while Unity's Component.tag can also be set, which sets
		/// the tag of its GameObject.
		/// </summary>
		public string tag
		{
			get { return mGameObject.tag; }
		}

		////-- a Behaviour's own switch; other components are on whenever their object is
		internal virtual bool IsEnabledSelf
		{
			get { return true; }
		}

		public T GetComponent<T>()
		{
			return mGameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return mGameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return mGameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return mGameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return mGameObject.GetComponentsInParent<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return mGameObject.GetComponentInParent<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) { return; }
				mEnabled = value;
				if (mGameObject != null) { Player.RequestActivation(this); }
			}
		}

		internal override bool IsEnabledSelf
		{
			get { return mEnabled; }
		}
	}

	////-- declares no message methods: the Player finds the project's own by reflection, whatever their access
	public class MonoBehaviour : Behaviour
	{
		internal int mActivationSerial;

		/// <summary>
		/// Only the IEnumerator form exists in this stub, while Unity can also start a coroutine by
		/// method name and has StopCoroutine.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Player.StartCoroutine(this, routine);
		}
	}
}
