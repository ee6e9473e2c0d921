// Stand-in for the Unity engine (UnityEngine): the host's side of the engine. What Unity gets from the editor's scene
// files, the player settings and the device comes through here: tags, scenes built in code, resources, prefabs, the
// frame loop, input, screen, platform, the data folder and the log.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		private static string sPersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bs");

		////-- Application.persistentDataPath; PlayerPrefs are read again from the new folder
		public static string PersistentDataPath
		{
			get { return sPersistentDataPath; }
			set
			{
				sPersistentDataPath = value;
				PlayerPrefs.Reload();
			}
		}

		////-- Debug output goes here (the console if null)
		public static Action<string> Log { get; set; }

		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static List<string> OpenedUrls { get; } = new List<string>();
		public static bool QuitRequested { get; set; }

		#region Scene content
		////-- "Untagged" and "MainCamera" always exist
		public static void DefineTags(params string[] tags)
		{
			GameObject.DefinedTags.UnionWith(tags);
		}

		////-- build creates the scene's objects; their Awake/OnEnable run when it returns, then sceneLoaded
		public static void RegisterScene(string name, Action build)
		{
			SceneManager.Builds[name] = build;
		}

		public static void LoadFirstScene(string name)
		{
			SceneManager.Load(name);
		}

		public static void RegisterResource(string path, Object asset)
		{
			Resources.Registered[path] = asset;
		}

		////-- the hierarchy becomes an asset: no messages, in no scene. Mark it before adding components, or build it
		////-- inside a scene's build (components added to a live object are woken at once)
		public static void MarkAsPrefab(GameObject root)
		{
			root.transform.Detach();
			root.IsPrefabRoot = true;
			Player.RequestActivation(root);
		}
		#endregion

		#region Frames
		public static void Step(float deltaTime)
		{
			Player.Step(deltaTime);
		}

		public static void SendApplicationPause(bool isPaused)
		{
			Player.SendApplicationPause(isPaused);
		}

		public static void SendApplicationFocus(bool isFocused)
		{
			Player.SendApplicationFocus(isFocused);
		}

		public static void SendApplicationQuit()
		{
			Player.SendApplicationQuit();
		}
		#endregion

		#region Input, screen
		public static void SetMouse(Vector2 screenPosition, bool leftButtonDown)
		{
			Input.SetMouse(screenPosition, leftButtonDown);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			Input.SetKey(key, down);
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input.SetTouches(touches);
		}

		public static void SetAcceleration(Vector3 acceleration)
		{
			Input.SetAcceleration(acceleration);
		}

		public static void SetScreen(int width, int height)
		{
			Screen.sWidth = width;
			Screen.sHeight = height;
		}
		#endregion

		////-- a clean engine: every object destroyed, registries, scenes, resources, input, time and screen back to
		////-- their start; PlayerPrefs read again from PersistentDataPath
		public static void Reset()
		{
			Player.Reset();
			SceneManager.Reset();
			GameObject.DefinedTags.Clear();
			GameObject.DefinedTags.UnionWith(new string[] { "Untagged", "MainCamera" });
			Resources.Registered.Clear();
			Input.Reset();
			Time.Reset();
			SetScreen(1280, 720);
			Screen.fullScreen = false;
			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = -1;
			Platform = RuntimePlatform.WindowsPlayer;
			OpenedUrls.Clear();
			QuitRequested = false;
			PlayerPrefs.Reload();
		}
	}
}
