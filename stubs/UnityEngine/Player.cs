// Stand-in for the Unity engine (UnityEngine): the player loop. Message methods (Awake, OnEnable, Start, Update...)
// are found by reflection on each component type whatever their access, the most derived declaration first; an
// exception in one is logged and the loop goes on. Coroutines wait for the next frame, scaled seconds, the end of the
// frame, another coroutine or an AsyncOperation. Destroy takes effect at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour Owner;
		internal readonly int OwnerSerial;
		internal readonly Stack<IEnumerator> Routines = new Stack<IEnumerator>();
		internal object Waiting;
		internal int WaitFrame;
		internal float WaitUntil;
		internal bool IsDone;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			OwnerSerial = owner.mActivationSerial;
			Routines.Push(routine);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal string SceneName;
		internal int Frames;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	internal static class Player
	{
		/// <summary>
		/// Fixed at 0.02 s here; Unity's Time.fixedDeltaTime defaults to the same value but the
		/// game can change it.
		/// </summary>
		private const float FixedDeltaTime = 0.02f;

		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		internal static readonly List<Object> PendingDestroys = new List<Object>();
		private static readonly List<Component> sUpdateList = new List<Component>();
		private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		private static readonly List<GameObject> sDeferred = new List<GameObject>();
		private static readonly Dictionary<Type, Messages> sMessages = new Dictionary<Type, Messages>();
		private static int sDeferDepth;
		private static float sFixedTime;
		internal static int FrameCount;

		#region Messages
		private sealed class Messages
		{
			internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy;
			internal MethodInfo OnApplicationPause, OnApplicationFocus, OnApplicationQuit;
			internal bool NeedsFrames;
		}

		private static Messages MessagesOf(Component component)
		{
			Type type = component.GetType();
			Messages m;
			if (sMessages.TryGetValue(type, out m)) { return m; }
			Type[] none = Type.EmptyTypes, flag = new Type[] { typeof(bool) };
			m = new Messages
			{
				Awake = FindMethod(type, "Awake", none),
				OnEnable = FindMethod(type, "OnEnable", none),
				Start = FindMethod(type, "Start", none),
				Update = FindMethod(type, "Update", none),
				LateUpdate = FindMethod(type, "LateUpdate", none),
				FixedUpdate = FindMethod(type, "FixedUpdate", none),
				OnGUI = FindMethod(type, "OnGUI", none),
				OnDisable = FindMethod(type, "OnDisable", none),
				OnDestroy = FindMethod(type, "OnDestroy", none),
				OnApplicationPause = FindMethod(type, "OnApplicationPause", flag),
				OnApplicationFocus = FindMethod(type, "OnApplicationFocus", flag),
				OnApplicationQuit = FindMethod(type, "OnApplicationQuit", none),
			};
			m.NeedsFrames = m.Start != null || m.Update != null || m.LateUpdate != null || m.FixedUpdate != null || m.OnGUI != null
				|| m.OnApplicationPause != null || m.OnApplicationFocus != null || m.OnApplicationQuit != null;
			sMessages[type] = m;
			return m;
		}

		////-- the most derived declaration wins, whatever its access
		internal static MethodInfo FindMethod(Type type, string name, Type[] parameters)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if (method != null) { return method; }
			}
			return null;
		}

		internal static void Send(Component component, MethodInfo method, object[] args)
		{
			if (method == null) { return; }
			try
			{
				method.Invoke(component, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		private static void Broadcast(Func<Messages, MethodInfo> select, params object[] args)
		{
			foreach (Component component in sUpdateList.ToArray())
			{
				if (component.mEnabledCalled) { Send(component, select(MessagesOf(component)), args); }
			}
		}
		#endregion

		#region Activation
		////-- while a scene is built or a copy made, Awake/OnEnable wait until every object and field is in place
		internal static void BeginDeferredActivation()
		{
			sDeferDepth++;
		}

		internal static void EndDeferredActivation()
		{
			if (--sDeferDepth > 0) { return; }
			GameObject[] deferred = sDeferred.ToArray();
			sDeferred.Clear();
			foreach (GameObject go in deferred) { Refresh(go); }
		}

		internal static void RequestActivation(GameObject go)
		{
			if (sDeferDepth > 0) { sDeferred.Add(go); }
			else { Refresh(go); }
		}

		internal static void RequestActivation(Component component)
		{
			if (sDeferDepth > 0) { sDeferred.Add(component.mGameObject); }
			else { RefreshComponent(component); }
		}

		private static void Refresh(GameObject go)
		{
			foreach (Component component in go.Components.ToArray()) { RefreshComponent(component); }
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++) { Refresh(t.GetChild(i).gameObject); }
		}

		////-- Awake once when its object is first live, then OnEnable/OnDisable as it turns on and off
		private static void RefreshComponent(Component component)
		{
			if (component.IsDestroyed) { return; }
			Messages m = MessagesOf(component);
			if (!component.mAwoken && !component.IsDying && component.mGameObject.IsLive)
			{
				component.mAwoken = true;
				Send(component, m.Awake, null);
			}
			bool live = !component.IsDying && component.mGameObject.IsLive;
			bool on = component.mAwoken && live && component.IsEnabledSelf;
			if (on && !component.mEnabledCalled)
			{
				component.mEnabledCalled = true;
				if (m.NeedsFrames && !component.mInUpdateList)
				{
					component.mInUpdateList = true;
					sUpdateList.Add(component);
				}
				Send(component, m.OnEnable, null);
			}
			else if (!on && component.mEnabledCalled)
			{
				component.mEnabledCalled = false;
				if (!live && component is MonoBehaviour) { ((MonoBehaviour)component).mActivationSerial++; }
				Send(component, m.OnDisable, null);
			}
		}
		#endregion

		#region Destroy
		internal static void ApplyDestroys()
		{
			while (PendingDestroys.Count > 0)
			{
				Object[] batch = PendingDestroys.ToArray();
				PendingDestroys.Clear();
				foreach (Object obj in batch) { DestroyNow(obj); }
			}
			GameObjects.RemoveAll(go => go.IsDestroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.IsDestroyed) { return; }
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				List<GameObject> all = new List<GameObject>();
				CollectTree(go, all);
				foreach (GameObject g in all) { g.IsDying = true; }
				foreach (GameObject g in all)
				{
					foreach (Component c in g.Components.ToArray()) { RefreshComponent(c); }
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.Components.ToArray()) { Kill(c); }
				}
				go.transform.Detach();
				foreach (GameObject g in all) { g.IsDestroyed = true; }
			}
			else if (component is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (component != null)
			{
				component.IsDying = true;
				RefreshComponent(component);
				Kill(component);
				component.mGameObject.Components.Remove(component);
			}
			else
			{
				obj.IsDestroyed = true;
			}
		}

		private static void Kill(Component component)
		{
			if (component.mAwoken) { Send(component, MessagesOf(component).OnDestroy, null); }
			component.IsDestroyed = true;
		}

		private static void CollectTree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++) { CollectTree(t.GetChild(i).gameObject, all); }
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine);
			sCoroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		////-- runs to the next yield; a yielded IEnumerator runs nested, in place
		private static void Advance(Coroutine coroutine)
		{
			while (true)
			{
				IEnumerator routine = coroutine.Routines.Peek();
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					coroutine.IsDone = true;
					return;
				}
				if (!moved)
				{
					coroutine.Routines.Pop();
					if (coroutine.Routines.Count > 0) { continue; }
					coroutine.IsDone = true;
					return;
				}
				object current = routine.Current;
				if (current is IEnumerator)
				{
					coroutine.Routines.Push((IEnumerator)current);
					continue;
				}
				coroutine.Waiting = current;
				coroutine.WaitFrame = FrameCount;
				if (current is WaitForSeconds) { coroutine.WaitUntil = Time.time + ((WaitForSeconds)current).Seconds; }
				return;
			}
		}

		private static void RunCoroutines(bool isEndOfFrame)
		{
			foreach (Coroutine coroutine in sCoroutines.ToArray())
			{
				if (coroutine.IsDone) { continue; }
				if (coroutine.Owner.IsDestroyed || coroutine.Owner.mActivationSerial != coroutine.OwnerSerial)
				{
					coroutine.IsDone = true;
					continue;
				}
				object waiting = coroutine.Waiting;
				bool ready;
				if (waiting is WaitForEndOfFrame) { ready = isEndOfFrame; }
				else if (isEndOfFrame) { ready = false; }
				else if (waiting is WaitForSeconds) { ready = coroutine.WaitFrame < FrameCount && Time.time >= coroutine.WaitUntil; }
				else if (waiting is Coroutine) { ready = ((Coroutine)waiting).IsDone; }
				else if (waiting is AsyncOperation) { ready = ((AsyncOperation)waiting).isDone; }
				else { ready = coroutine.WaitFrame < FrameCount; }
				if (ready) { Advance(coroutine); }
			}
			sCoroutines.RemoveAll(c => c.IsDone);
		}
		#endregion

		#region Frame
		////-- Start before a component's first Update, fixed steps, Update, coroutines, LateUpdate, OnGUI,
		////-- end-of-frame coroutines, destroys, scene loads, input edges
		internal static void Step(float deltaTime)
		{
			FrameCount++;
			Time.Advance(deltaTime);
			RunStarts();
			// Catches up every whole fixed step due by Time.time with no cap, whereas Unity limits
			// the catch-up through Time.maximumDeltaTime.
			while (sFixedTime + FixedDeltaTime <= Time.time)
			{
				sFixedTime += FixedDeltaTime;
				Call(m => m.FixedUpdate);
			}
			Call(m => m.Update);
			RunCoroutines(false);
			Call(m => m.LateUpdate);
			// Called once per frame here, whereas Unity can call OnGUI several times in a frame,
			// once for each GUI event such as layout, repaint and input.
			Call(m => m.OnGUI);
			RunCoroutines(true);
			ApplyDestroys();
			SceneManager.EndOfFrame();
			Input.EndOfFrame();
			foreach (Component component in sUpdateList) { component.mInUpdateList = component.mEnabledCalled; }
			sUpdateList.RemoveAll(c => !c.mInUpdateList);
		}

		private static void RunStarts()
		{
			bool started = true;
			while (started)
			{
				started = false;
				foreach (Component component in sUpdateList.ToArray())
				{
					if (!component.mEnabledCalled || component.mStarted) { continue; }
					component.mStarted = true;
					started = true;
					Send(component, MessagesOf(component).Start, null);
				}
			}
		}

		private static void Call(Func<Messages, MethodInfo> select)
		{
			foreach (Component component in sUpdateList.ToArray())
			{
				if (component.mEnabledCalled && component.mStarted) { Send(component, select(MessagesOf(component)), null); }
			}
		}

		internal static void SendApplicationPause(bool isPaused)
		{
			Broadcast(m => m.OnApplicationPause, isPaused);
		}

		internal static void SendApplicationFocus(bool isFocused)
		{
			Broadcast(m => m.OnApplicationFocus, isFocused);
		}

		internal static void SendApplicationQuit()
		{
			Broadcast(m => m.OnApplicationQuit);
		}

		internal static void Reset()
		{
			foreach (GameObject go in GameObjects.ToArray())
			{
				if (!go.IsDestroyed && go.transform.parent == null) { DestroyNow(go); }
			}
			GameObjects.Clear();
			PendingDestroys.Clear();
			sUpdateList.Clear();
			sCoroutines.Clear();
			sDeferred.Clear();
			sDeferDepth = 0;
			sFixedTime = 0f;
			FrameCount = 0;
		}
		#endregion
	}
}
