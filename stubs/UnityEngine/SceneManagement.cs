// Stand-in for the Unity engine (UnityEngine.SceneManagement, UnityEngine.Events.UnityAction<T0,T1>): scenes are
// built in code by the host (EngineHost.RegisterScene). Loading one, at the end of the frame, destroys the active
// scene's roots (not those kept by DontDestroyOnLoad), builds the new scene, wakes its objects and raises sceneLoaded.
// An asynchronous load reaches progress 0.9 in two frames and completes once allowSceneActivation is true.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	internal sealed class SceneData
	{
		internal string Name;
		internal readonly List<GameObject> Roots = new List<GameObject>();
	}

	////-- a prefab's objects are in no scene: name null, no roots
	public struct Scene
	{
		private readonly SceneData mData;

		internal Scene(SceneData data)
		{
			mData = data;
		}

		public string name
		{
			get { return (mData != null) ? mData.Name : null; }
		}

		public int rootCount
		{
			get { return (mData != null) ? mData.Roots.Count : 0; }
		}

		public GameObject[] GetRootGameObjects()
		{
			return (mData != null) ? mData.Roots.ToArray() : new GameObject[0];
		}
	}

	public class SceneManager
	{
		internal static readonly Dictionary<string, Action> Builds = new Dictionary<string, Action>();
		internal static SceneData ActiveScene = new SceneData { Name = "" };
		internal static SceneData DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad" };
		private static readonly List<AsyncOperation> sLoadings = new List<AsyncOperation>();
		private static string sPendingLoad;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return new Scene(ActiveScene);
		}

		public static void LoadScene(string sceneName)
		{
			if (IsRegistered(sceneName)) { sPendingLoad = sceneName; }
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			if (!IsRegistered(sceneName)) { return null; }
			AsyncOperation operation = new AsyncOperation { SceneName = sceneName };
			sLoadings.Add(operation);
			return operation;
		}

		private static bool IsRegistered(string sceneName)
		{
			if (Builds.ContainsKey(sceneName)) { return true; }
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		internal static void EndOfFrame()
		{
			foreach (AsyncOperation operation in sLoadings.ToArray())
			{
				operation.Frames++;
				operation.progress = Math.Min(0.9f, 0.45f * operation.Frames);
				if (operation.progress < 0.9f || !operation.allowSceneActivation) { continue; }
				sLoadings.Remove(operation);
				Load(operation.SceneName);
				operation.progress = 1f;
				operation.isDone = true;
			}
			if (sPendingLoad != null)
			{
				string sceneName = sPendingLoad;
				sPendingLoad = null;
				Load(sceneName);
			}
		}

		internal static void Load(string sceneName)
		{
			foreach (GameObject root in ActiveScene.Roots.ToArray()) { Player.DestroyNow(root); }
			ActiveScene = new SceneData { Name = sceneName };
			Player.BeginDeferredActivation();
			try
			{
				Builds[sceneName]();
			}
			finally
			{
				Player.EndDeferredActivation();
			}
			if (sceneLoaded == null) { return; }
			foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
			{
				try
				{
					// Every load reports LoadSceneMode.Single, since this stub has no additive
					// loading, which Unity's SceneManager offers.
					handler(GetActiveScene(), LoadSceneMode.Single);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Clears every registered build, the scenes, any load in progress or pending, and all
		/// sceneLoaded subscribers; Unity's SceneManager has no such call.
		/// </summary>
		internal static void Reset()
		{
			Builds.Clear();
			ActiveScene = new SceneData { Name = "" };
			DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad" };
			sLoadings.Clear();
			sPendingLoad = null;
			sceneLoaded = null;
		}
	}
}
