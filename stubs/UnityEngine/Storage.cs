// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, Resources, TextAsset. PlayerPrefs live in
// "playerprefs.txt" under Application.persistentDataPath (read on first use, written on every change), so a later run
// finds them; Resources.Load returns what the host registered under that path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		private const string FileName = "playerprefs.txt";
		private static Dictionary<string, object> sValues;

		////-- a line per key: type letter (i, f, s), key, value; tab-separated, with \\ \t \n \r escaped
		private static Dictionary<string, object> Values
		{
			get
			{
				if (sValues != null) { return sValues; }
				sValues = new Dictionary<string, object>();
				string path = Path.Combine(Application.persistentDataPath, FileName);
				if (!File.Exists(path)) { return sValues; }
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) { continue; }
					string key = Unescape(parts[1]), value = Unescape(parts[2]);
					if (parts[0] == "i") { sValues[key] = int.Parse(value, CultureInfo.InvariantCulture); }
					else if (parts[0] == "f") { sValues[key] = float.Parse(value, CultureInfo.InvariantCulture); }
					else { sValues[key] = value; }
				}
				return sValues;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return (Values.TryGetValue(key, out value) && value is int) ? (int)value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return (Values.TryGetValue(key, out value) && value is float) ? (float)value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return (Values.TryGetValue(key, out value) && value is string) ? (string)value : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			// Each setter, DeleteKey and DeleteAll rewrite the whole file at once, whereas Unity
			// keeps changes in memory until Save is called or the application quits.
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = (pair.Value is int) ? "i" : (pair.Value is float) ? "f" : "s";
				string value = (pair.Value is float) ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), text.ToString(), Encoding.UTF8);
		}

		////-- the next use reads the file again (the host changed the folder or starts over)
		internal static void Reload()
		{
			sValues = null;
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder result = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\\' || i + 1 >= s.Length) { result.Append(c); continue; }
				char next = s[++i];
				result.Append((next == 't') ? '\t' : (next == 'n') ? '\n' : (next == 'r') ? '\r' : next);
			}
			return result.ToString();
		}
	}

	public class Resources
	{
		internal static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

		/// <summary>
		/// Only objects the host placed in Registered under exactly this path are found, and a
		/// missing path or another type gives null; Unity loads from the project's Resources
		/// folders.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			Object asset;
			return Registered.TryGetValue(path, out asset) ? asset as T : null;
		}

		////-- every object, active or not, in a scene or a prefab, plus the registered assets
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Player.GameObjects)
			{
				if (go.IsDestroyed) { continue; }
				if (go is T) { found.Add((T)(Object)go); }
				foreach (Component component in go.Components)
				{
					if (component is T) { found.Add((T)(Object)component); }
				}
			}
			foreach (Object asset in Registered.Values)
			{
				if (asset is T && !(asset is GameObject) && !found.Contains((T)asset)) { found.Add((T)asset); }
			}
			return found.ToArray();
		}

		/// <summary>
		/// Nothing is unloaded, and the returned operation is already done; Unity frees assets that
		/// nothing references, asynchronously.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true, progress = 1f };
		}
	}

	public class TextAsset : Object
	{
		private readonly byte[] mBytes;

		public TextAsset(ReadOnlySpan<byte> bytes)
		{
			mBytes = bytes.ToArray();
		}

		public byte[] bytes
		{
			get { return mBytes; }
		}
	}
}
