// Stand-in for the Unity engine (UnityEngine, UnityEngine.Profiling): Application, Screen, SystemInfo, QualitySettings,
// Time, Debug and Profiler. Values come from the host (EngineHost) or from this machine; the clock advances by the
// host's frames; realtimeSinceStartup is the wall clock, never behind the frames the host has run; Debug writes lines
// to the host's log (the console by default).
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		WebGLPlayer = 17,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		Landscape = 3,
	}

	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3,
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Application
	{
		public static bool isPlaying
		{
			// Fixed at true in this stub, whereas Unity reports false in the Editor outside Play
			// mode.
			get { return true; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static RuntimePlatform platform
		{
			get { return EngineHost.Platform; }
		}

		public static bool isMobilePlatform
		{
			get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
		}

		public static NetworkReachability internetReachability
		{
			// Any available network counts as a local area connection here; Unity can also report
			// ReachableViaCarrierDataNetwork for mobile data.
			get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.PersistentDataPath);
				return EngineHost.PersistentDataPath;
			}
		}

		/// <summary>
		/// Only records the address in the host and logs it, where Unity opens it in the system's
		/// browser or handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			EngineHost.OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Only raises the host's flag and logs; the process keeps running, whereas Unity closes
		/// the player.
		/// </summary>
		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			Debug.Log("Application.Quit");
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	////-- the host's window: its size is set by the host, the game's SetResolution only switches full screen
	public sealed class Screen
	{
		internal static int sWidth = 1280;
		internal static int sHeight = 720;

		public static int width
		{
			get { return sWidth; }
		}

		public static int height
		{
			get { return sHeight; }
		}

		public static float dpi
		{
			get { return 96f; }
		}

		public static Rect safeArea
		{
			// Always the whole screen here; on devices with notches or rounded corners Unity
			// reports a smaller area.
			get { return new Rect(0f, 0f, sWidth, sHeight); }
		}

		public static Resolution currentResolution
		{
			get { return new Resolution { width = sWidth, height = sHeight }; }
		}

		public static ScreenOrientation orientation
		{
			get { return (sWidth >= sHeight) ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
		}

		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			fullScreen = fullscreenMode != FullScreenMode.Windowed;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			fullScreen = fullscreen;
		}
	}

	public sealed class SystemInfo
	{
		////-- stable for this machine and user
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		////-- there is no graphics device: reported as 1 GB
		public static int graphicsMemorySize
		{
			get { return 1024; }
		}

		public static bool supportsAccelerometer
		{
			get { return Application.isMobilePlatform; }
		}
	}

	public sealed class QualitySettings : Object
	{
		private QualitySettings()
		{
		}

		public static string[] names
		{
			get { return new string[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
		}

		public static int vSyncCount { get; set; } = 1;

		/// <summary>
		/// Empty in this stub, so the level never changes, whereas Unity switches to the settings
		/// at that index.
		/// </summary>
		public static void SetQualityLevel(int index)
		{
		}
	}

	public class Time
	{
		private static readonly Stopwatch sClock = Stopwatch.StartNew();
		private static double sClockOffset;
		private static double sLastFrameRealtime;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		internal static float time { get; private set; }
		internal static float unscaledTime { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)(sClock.Elapsed.TotalSeconds + sClockOffset); }
		}

		////-- a frame of deltaTime seconds has passed: the real clock is moved on if the host ran faster than that
		internal static void Advance(float delta)
		{
			double now = sClock.Elapsed.TotalSeconds + sClockOffset;
			if (now < sLastFrameRealtime + delta) { sClockOffset += sLastFrameRealtime + delta - now; }
			sLastFrameRealtime = sClock.Elapsed.TotalSeconds + sClockOffset;
			unscaledDeltaTime = delta;
			deltaTime = delta * timeScale;
			unscaledTime += delta;
			time += deltaTime;
		}

		internal static void Reset()
		{
			sClock.Restart();
			sClockOffset = 0;
			sLastFrameRealtime = 0;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			timeScale = 1f;
			time = 0f;
			unscaledTime = 0f;
		}
	}

	public class Debug
	{
		public static void Log(object message)
		{
			Write((message != null) ? message.ToString() : "Null");
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Write("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: " + exception);
		}

		private static void Write(string line)
		{
			if (EngineHost.Log != null) { EngineHost.Log(line); }
			else { Console.Out.WriteLine(line); }
		}
	}
}

namespace UnityEngine.Profiling
{
	public sealed class Profiler
	{
		public static long GetTotalReservedMemoryLong()
		{
			return GC.GetGCMemoryInfo().TotalCommittedBytes;
		}

		public static long GetTotalAllocatedMemoryLong()
		{
			return GC.GetTotalMemory(false);
		}

		public static long GetMonoHeapSizeLong()
		{
			return GC.GetGCMemoryInfo().HeapSizeBytes;
		}

		public static long GetMonoUsedSizeLong()
		{
			return GC.GetTotalMemory(false);
		}
	}
}
