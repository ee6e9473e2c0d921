using Bs;
using Union.Common;
using Union.Visuals;
using UnityEngine;
using Union.Menu.Proto;
using System;

namespace Bs
{
	/// <summary>
	/// The global definitions of the ski dodgem game. Will share information and properties with the entire
	/// assembly.
	/// </summary>
	public class BsGlobals : Globals
	{
		/// <summary>
		/// The performance settings type.
		/// </summary>
		public enum PerformanceSettings
		{
			/// <summary>
			/// NotSelected also marks "no queued performance" in NextPerformance.
			/// </summary>
			NotSelected,
			Loading,
			LobbyIdle,
			LobbyNormal,
			BuildingBlobs,
			GameIdle,
			GameNormal
		}
		
		// Any scene tags
		public static string GameSceneTag = "GameScene";
		public static string MenuSceneTag = "MenuScene";
		public static string AutoplayerTag = "Autoplayer";
		public static string UIDialogRectName = "UIDialog";

		// Name of package for download of free levels. Recommended only for one big package!
		public string PackageIDOfFreeLevelsForDownloading;

		// Prediction of next fre level to unlock, used for animations at the shop.
		public double TimeToNextFreeLevel = -1f;
		public double xTimeTonNextFreeLevelDivider = 1f;
		
		/// <summary>
		/// Current gets the current globals used.
		/// </summary>
		public static new BsGlobals Current
		{
			get {
				// These casts throw InvalidCastException if the base globals are not of the Bs
				// types.
				return (BsGlobals)Globals.Current;
			}
		}
		
		/// <summary>
		/// Gets the platform globals.
		/// </summary>
		/// <value>The platform globals.</value>
		public static BsPlatformGlobals PlatformGlobals
		{
			get
			{
				return (BsPlatformGlobals)Globals.PlatformGlobals;
			}
		}

		/// <summary>
		/// Gets the persistence globals.
		/// </summary>
		/// <value>The persistence globals.</value>
		public static new BsPersistenceGlobals PersistenceGlobals
		{
			get
			{
				return (BsPersistenceGlobals)Globals.PersistenceGlobals;
			}
		}

		/// <summary>
		/// Gets the prefs, shortcut to current persistence prefs.
		/// </summary>
		/// <value>The prefs.</value>
		public static BsPersistencePrefs Prefs {
			get
			{
				return PersistenceGlobals.BsPrefs;
			}
		}
		
		/// <summary>
		/// Gets the info of the entire game.
		/// </summary>
		/// <value>The info of game.</value>
		public static BsGameInfo GameInfo
		{
			get
			{
				return PersistenceGlobals.GameInfo;
			}
		}
		
		/// <summary>
		/// Gets the info of lobby.
		/// </summary>
		/// <value>The lobby info.</value>
		public static BsLobbyInfo LobbyInfo
		{
			get
			{
				return PersistenceGlobals.LobbyInfo;
			}
		}
		
		// Small shortcut to verify if game uses in-app purchases.
		public static bool IsInAppPurchase
		{
			get {
				// In-app purchase and full version follow the platform alone, not any purchase
				// state.
				return Globals.IsMobile;
			}
		}
		
		// Small shortcut to verify if game is bought.
		public static bool IsFullVersion
		{
			get {
				return Globals.IsDesktop;
			}
		}
		
		// Private functions - verification of debug methods set to true
		public override bool OnCheckingDebug ()
		{
			if(base.OnCheckingDebug ())
			{
				return true;
			}

			return false;
		}

		// Concrete processing input and returning resulting string; or same input if is valid.
		public string ProcessDebugInput(string input)
		{
			// A null result makes Update clear the debug field; any non-empty result is echoed
			// back with the OK prefix.
			if(string.IsNullOrEmpty(input))
			{
				return null;
			}
			input = input.ToLower();

			return null;
		}

		#region game performance prefs
		
		// Current performance settings (identification depends on whether it is for desktop or for mobile)
		public PerformanceSettings CurrentPerformance { get; private set; }

		// Current frame rate
		public int CurrentFramerate
		{
			// The vSync values are read as divisors of a 60 Hz display, e.g. vSyncCount 2 gives
			// 60/2 = 30.
			get {
				// 60 times the v-sync
				if (QualitySettings.vSyncCount == 1)
					return 60;
				// 30 times the v-sync
				if (QualitySettings.vSyncCount == 2)
					return 30;
				// 20 times the v-sync
				if (QualitySettings.vSyncCount == 3)
					return 20;
				// 15 times the v-sync
				if (QualitySettings.vSyncCount == 4)
					return 15;

				// With vSync off, the configured target is reported as is.
				return Application.targetFrameRate;
			}
		}

		// Current frame time based on rate
		public float CurrentFrameTime
		{
			get {
				// E.g. 30 fps gives about 0.0333 seconds per frame.
				return 1f/CurrentFramerate;
			}
		}
		
		// Next performance, if the current class can not change the target framerate.
		public PerformanceSettings NextPerformance { get; private set; }
		
		private void LoadPerformance()
		{
			CurrentPerformance = PerformanceSettings.Loading;
			NextPerformance = PerformanceSettings.NotSelected;
			// The starting rate is captured so SetDefaultFramerate can restore it later.
			defaultFrameRate = CurrentFramerate;
		}

		private BsPerformanceListener currentListener;
		private BsPerformanceListener nextListener;
		private int defaultFrameRate = -1;
		/// <summary>
		/// Sets the performance.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// <param name="performance">Performance.</param>
		public bool SetPerformance(BsPerformanceListener listener, PerformanceSettings performance)
		{

			// Checks if the current listener is the one that requested the set performance, then
			// if must update the current.
			if(listener == currentListener)
			{
				// The current listener may change its own performance freely; doing so drops any
				// queued listener.
				CurrentPerformance = performance;
				nextListener = null;
				NextPerformance = PerformanceSettings.NotSelected;
			
				if(currentListener != null)
				{
					currentListener.OnPerformanceIsChanged(CurrentPerformance);
				}
				return true;
			}
			
			// If the current is not cleared and it doesn't accept change, then it'll be registered
			// somewhere else.
			if(currentListener != null && 
			   !currentListener.OnPerformanceIsChanging(performance))
			{
				// The current and the future listener, then the listener is queued.
				nextListener = listener;
				// The current listener refused, so the requester is queued and replaces any
				// earlier queued one; false tells it that it is not active yet.
				NextPerformance = performance;
				return false;
			}
			
			// Other than that, since it has null currentListener or just cleared one, 
			// then performance is set on it.
			
			// The last listener and performance.
			var lastListener = currentListener;
			// The displaced listener becomes the queued one, so when the new listener finishes,
			// the old one and its performance come back.
			var lastPerformance = CurrentPerformance;
			
			// The new listener and any future-next or current idle/medium/high
			currentListener = listener;
			CurrentPerformance = performance;
			nextListener = lastListener;
			NextPerformance = lastPerformance;
			
			// Lets the last listener that it was terminated.
			if (lastListener != null)
			{
				// The old listener is terminated before the new one is notified, so both are never
				// active at once.
				lastListener.OnPerformanceIsTerminated();
			}
			
			// Changes to the new current listener.
			if (currentListener != null)
			{
				currentListener.OnPerformanceIsChanged(CurrentPerformance);
			}
			
			return true;
		}
		
		/// <summary>
		/// Finishs the prefs.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void FinishPerformance(BsPerformanceListener listener)
		{
			// A queued listener that finishes is simply dropped; a listener that is neither
			// current nor queued changes nothing.
			if(nextListener == listener)
			{
				nextListener = null;
				NextPerformance = PerformanceSettings.NotSelected;
			}
			else if(currentListener == listener)
			{
				// The last listener and performance.
				var lastListener = currentListener;
				var lastPerformance = CurrentPerformance;
				
				// The new current listener and new current performance.
				currentListener = nextListener;
				// With nothing queued, the current listener becomes null and the performance
				// NotSelected.
				CurrentPerformance = NextPerformance;
				nextListener = null;
				NextPerformance = PerformanceSettings.NotSelected;
				
				// Lets the last current listene r that it was terminated.
				if (lastListener != null)
				{
					lastListener.OnPerformanceIsTerminated();
				}
				
				// Changes to current listener.
				if (currentListener != null)
				{
					currentListener.OnPerformanceIsChanged(CurrentPerformance);
				}
			}
		}

		/// <summary>
		/// Sets the frame rate. This will only work if the given listener is the current. It will try to
		/// change the frame rate and return whether it overruled.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// <param name="frameRate">Frame rate.</param>
		public bool SetFrameRate(BsPerformanceListener listener, int frameRate)
		{
			// Only the current listener may change the rate; while none is set, a null listener
			// also passes.
			if(listener != currentListener)
			{
				return false;
			}

			return SetFrameRate(frameRate, false);
		}

		/// <summary>
		/// Sets the frame rate. This will work every time. Mainly to be used on debug and performance
		/// provider.
		/// </summary>
		/// <param name="frameRate">Frame rate.</param>
		public bool xSetFrameRate(int frameRate)
		{
			return SetFrameRate(frameRate, true);
		}

		/// <summary>
		/// Sets the current framerate to default, from where it started.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public bool SetDefaultFramerate(BsPerformanceListener listener)
		{
			if (listener != currentListener)
			{
				return false;
			}
			
			// defaultFrameRate stays -1 until LoadPerformance runs, which leads to the "no target"
			// branch below.
			return SetFrameRate(defaultFrameRate, false);
		}

		/// <summary>
		/// Sets the frame rate on whichever category this game is.
		/// </summary>
		/// <param name="frameRate">Frame rate.</param>
		private bool SetFrameRate(int frameRate, bool isForced = false)
		{
			// No frame rates, unless forced!
			if (Current.xNoFrameRates && !isForced)
			{
				return false;
			}
			
			// Already set anyways
			if(CurrentFramerate == frameRate)
			{
				// Returns success without touching the settings when the rate already matches.
				return true;
			}

			// Set by desktop or by mobile
			if(frameRate == 60) 
			{
				// vSync is switched off in every branch because Unity ignores targetFrameRate
				// while vSyncCount is nonzero.
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = 60;
			}
			else if(frameRate == 30)
			{
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = 30;
			}
			else if(frameRate <= 0)
			{
				QualitySettings.vSyncCount = 0;
				// Zero or negative rates fall back to the platform default target of -1.
				Application.targetFrameRate = -1;
			}
			else
			{
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = frameRate;
			}

			return true;
		}

		#endregion

  
		#region internal

		// Supported command input separators
		private static char[] xInputSplits = new char[] { ',',' '};
		
		// Secure code word suffix and prefix
		private static string xCommand_SecurePrefix = "mx";

		#endregion

		#region overrides

		/// <summary>
		/// The update.
		/// </summary>
		private void Update()
		{
			// The debug field is polled every frame; an empty field means nothing is waiting.
			var input = DebugInputField.LastText;
			if(string.IsNullOrEmpty(input))
			{
				return;
			}

			input = ProcessDebugInput(input);
			if(string.IsNullOrEmpty(input))
			{
				DebugInputField.LastText = null;
			}
			else
			{
				// Connects the result with the output and set nulls for update.
				DebugInputField.LastText = DebugInputField.LastText_PrintPrefix_OK + input;
			}
		}
		#endregion
	}
}
