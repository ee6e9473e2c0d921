using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;
using Application = UnityEngine.Application;

using Union.Common;

namespace Bs
{
	/// <summary>
	/// This is a core component of game system that provides game functions.
	/// <para>The game scene prefab has an instance of the component.</para>
	/// </summary>
	public partial class BsGame : LoadableComponent, BsPerformanceListener
	{
		////////////////
		/// // ============ Sound ============ /// //

		/// <summary>
		/// To play next game music if current has been finished
		/// </summary>
		public void PlayNextGameMusicIfCurrentIsFinished()
		{
			string gameMusic = GetCurrentGameMusic();

			if (string.IsNullOrEmpty(gameMusic))
			{
				return;
			}

			if (IsPaused)
			{
				return;
			}

			{ // control by persistence
				// When persistence reports no music, the index is not advanced and the current
				// entry is played.
				if (BsGlobals.PersistenceGlobals.IsMusicPlaying(false))
				{
					if (xIsLog && (xLog & xLogs.Sound) != 0 && BsGlobals.PersistenceGlobals.GetCurrentMusicAudio() != null && BsGlobals.PersistenceGlobals.IsMusicPlaying(true) && !BsGlobals.PersistenceGlobals.GetCurrentMusicAudio().isPlaying)
					{ // current audio is finished? but persistence still shows music is playing
						xPrintLog(xLogs.Sound, nameof(PlayNextGameMusicIfCurrentIsFinished)).xPrintLog("Still playing the music:").xPrintLog(BsGlobals.PersistenceGlobals.CurrentMusic).xPrintLog(", audio playing:").xPrintLog(BsGlobals.PersistenceGlobals.GetCurrentMusicAudio().isPlaying).xPrintLog(", clip length:").xPrintLog(BsGlobals.PersistenceGlobals.GetCurrentMusicAudio().clip.length).xPrintLog(", play time:").xPrintLog(BsGlobals.PersistenceGlobals.GetMusicPlayTime()).xPrintLog(", length:").xPrintLog(BsGlobals.PersistenceGlobals.GetMusicPlayLength()).xPrintLn();
					}

					// Returns only while the same track is still playing. A different track or a
					// finished one moves to the next entry.
					if (BsGlobals.PersistenceGlobals.IsMusicPlaying(true) && gameMusic == BsGlobals.PersistenceGlobals.CurrentMusic)
					{ // still playing
						return;
					}

					// Wraps to the first entry after the last.
					if (++musicIndex >= GameMusics.Length)
					{
						musicIndex = 0;
					}

					if (xIsLog && (xLog & xLogs.Sound) != 0)
					{
						xPrintLog(xLogs.Sound, nameof(PlayNextGameMusicIfCurrentIsFinished)).xPrintLog("Current game music is finished, so play next:").xPrintLog(GameMusics[musicIndex]).xPrintLog(", current game music index:").xPrintLog(musicIndex).xPrintLn();
					}
				}
			}

			PlayMusic(null);
		}

		/// <summary>
		/// To play sound by an array
		/// </summary>
		/// <param name="sounds">Sounds.</param>
		private void PlaySound(AudioSource[] sounds)
		{
			// Starts at a random slot and plays the first non-null sound from there, wrapping
			// round. An empty or all-null array plays nothing.
			int start = Random.Range(0, sounds.Length);
			for (int i = 0; i < sounds.Length; i++)
			{
				AudioSource sound = sounds[(i + start) % sounds.Length];
				if (sound != null)
				{
					PlaySound(sound);
					break;
				}
			}
		}

		/// <summary>
		/// To play sound
		/// </summary>
		/// <param name="sound">Sound.</param>
		private void PlaySound(AudioSource sound)
		{
			if (sound != null)
			{
				if (xIsLog && (xLog & xLogs.Sound) != 0)
				{
					xPrintLog(xLogs.Sound, nameof(PlaySound)).xPrintLog("Play sound:").xPrintLog(sound.name).xPrintLn();
				}

				sound.Play();
			}
		}

		/// <summary>
		/// To refresh audios
		/// </summary>
		private void RefreshAudios()
		{
		}

		/// <summary>
		/// To set  music is quiet
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="volume">Volume.</param>
		private void SetMusicQuiet(float time, float volume)
		{
			BsGlobals.PersistenceGlobals.SetMusicQuiet(time, volume);
		}

		/// <summary>
		/// Determines whether the autoplayer is on
		/// </summary>
		public bool autoplayerIsOn { get; set; } = false;

		/// <summary>
		/// To load the autoplayer
		/// </summary>
		private void LoadAutoplayer()
		{
			if (xIsLog && (xLog & xLogs.Autoplayer) != 0)
			{
				xPrintLog(xLogs.Autoplayer, nameof(LoadAutoplayer)).xPrintLn();
			}

			autoplayerIsOn = false;
		}

		/// <summary>
		/// To update game auto play if game is not currently selected
		/// </summary>
		private void UpdateAutoplayerIfNotSelected()
		{
		}

		/// <summary>
		/// Play tape play
		/// </summary>
		private void UpdateAutoplayer()
		{
		}

		/// <summary>
		/// To play the autoplayer
		/// </summary>
		/// <param name="timeScale">timeScale &lt; 0: not be changed, &gt;= 0: set as a new timeScale</param>
		public void PlayAutoplayer(float timeScale = -1f)
		{
		}

		/// <summary>
		/// Stops game auto play
		/// </summary>
		public void StopAutoplayer()
		{
		}

		////////////////
		/// // ============ Performance ============ /// //

		/// <summary>
		/// To get the performance time
		/// </summary>
		public float PerformanceTime => mPerformanceTime < 0f ? UpdateTime : mPerformanceTime;

		/// <summary>
		/// To determine whether the calculate is timing for idling
		/// </summary>
		bool IsPerformanceTiming => mPerformanceTime >= 0f;

		/// <summary>
		/// To load performance
		/// </summary>
		private void LoadPerformance()
		{
			if (xIsLog && (xLog & xLogs.Perform) != 0)
			{
				xPrintLog(xLogs.Perform, nameof(LoadPerformance)).xPrintLn();
			}

			performanceMode = PerformanceModes.Loading;
			performanceIdleTimer = 0f;
			performanceIdleIndex = -1;

			mPerformanceFrameTime = -1f;
			mPerformanceTime = -1f;
		}

		/// <summary>
		/// To setup performance
		/// </summary>
		private void SetupPerformance()
		{
			ProcessPerformance(PerformanceModes.Loading);
		}

		/// <summary>
		/// To stop idle
		/// </summary>
		private void StopIdle()
		{
			// Reset even when not idling, so activity restarts the countdown.
			performanceIdleTimer = 0f;

			if (performanceIdleIndex < 0)
			{ // already not idling
				return;
			}

			performanceIdleIndex = -1;

			// Reapplies the current mode with no added time, so settings leave idle.
			ProcessPerformance(performanceMode);
		}

		/// <summary>
		/// To update performance
		/// </summary>
		private void UpdatePerformance()
		{
			float currentFrameTime = UpdateTime;
			// Each call closes 25% of the gap to the frame time. For example, 0.1 toward 0.033
			// gives 0.08325.
			if (mPerformanceTime > 0f && currentFrameTime != mPerformanceTime)
			{ // smoothly change performance time frame time by frame time
				float diff1;

				mPerformanceTime = Mathf.Lerp(mPerformanceTime, currentFrameTime, 0.25f);
				diff1 = Mathf.Abs(mPerformanceTime - currentFrameTime);

				if (diff1 <= 0.0001f)
				{ // now same as frame time
					// Negative means not timing, so PerformanceTime falls back to UpdateTime.
					mPerformanceTime = -1f;
				}
			}

			ProcessPerformance(performanceMode, PerformanceTime);
		}

		/// <summary>
		/// To process performace
		/// </summary>
		/// <param name="newPerformanceMode">New performance mode.</param>
		/// <param name="time">Time.</param>
		private void ProcessPerformance(PerformanceModes newPerformanceMode, float time = 0f)
		{
			int newIdleIndex;

			/*
			 * decide performance idle index
			 */
			{
				newIdleIndex = -1;

				float[] idleTimes = GameInfo.PerformanceIdleTimes;

				if (IsECO)
				{ // eco mode
					if (GameInfo.PerformanceECOIdleTimes.Length > 0)
					{ // there is idle time for the eco
						idleTimes = GameInfo.PerformanceECOIdleTimes;
					}
				}

				// The idle timer accumulates time across calls. StopIdle resets it, and setup
				// calls add 0.
				performanceIdleTimer += time;

				// Picks the last threshold already exceeded, which assumes ascending times. For
				// example, thresholds [5, 30] with 12 s elapsed give index 0, and anything up to 5
				// s gives −1.
				for (int i = 0; i < idleTimes.Length; i++)
				{
					if (idleTimes[i] >= performanceIdleTimer)
					{ // is less than idle for current time
						break;
					}

					// update it by max idle time that is less than elapsed
					newIdleIndex = i;
				}

				performanceIdleIndex = newIdleIndex;
			}

			// restore a flag so that we can understand whether the performance mode was changed later
			bool wasPerformanceChanged = performanceMode != newPerformanceMode;

			if (wasPerformanceChanged)
			{ // though performance mode is changed, there should be some detail, e.g. idle, under the mode
				if (xIsLog && (xLog & xLogs.Perform) != 0)
				{
					xPrintLog(xLogs.Perform, nameof(ProcessPerformance)).xPrintLog("new mode:").xPrintLog(newPerformanceMode).xPrintLog(", last:").xPrintLog(performanceMode).xPrintLn();
				}

				performanceMode = newPerformanceMode;
			}

			/*
			 * decide actual performance settings
			 */
			{
				// Settings are reapplied on every call, whether or not the mode changed.
				switch (performanceMode)
				{
					case PerformanceModes.Loading:
						BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.Loading);

						break;

					case PerformanceModes.Building:
						BsGlobals.Current.FinishPerformance(this);

						break;

					case PerformanceModes.Game:
						if (0 <= performanceIdleIndex)
						{ // is idling
							BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.GameIdle);
						}
						else
						{ // is not idling
							BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.GameNormal);
						}

						break;

					case PerformanceModes.Lobby:
						if (0 <= performanceIdleIndex)
						{ // is idling
							BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.LobbyIdle);
						}
						else
						{ // is not idling
							BsGlobals.Current.SetPerformance(this, BsGlobals.PerformanceSettings.LobbyNormal);
						}

						break;
				}
			}
		}

		/// <summary>
		/// To determine whether a new performance is to be changed
		/// </summary>
		/// <returns>true, if the new performance suits the current performance mode, false to not allow.</returns>
		/// <param name="newPerformance">New performance.</param>
		public bool OnPerformanceIsChanging(BsGlobals.PerformanceSettings newPerformance)
		{
			// Before any mode is set, every performance change is refused.
			if (performanceMode == default(PerformanceModes))
			{
				return false;
			}

			if (performanceMode == PerformanceModes.Building)
			{
				return newPerformance == BsGlobals.PerformanceSettings.BuildingBlobs;
			}

			if (performanceMode == PerformanceModes.Game)
			{
				return newPerformance == BsGlobals.PerformanceSettings.GameIdle || newPerformance == BsGlobals.PerformanceSettings.GameNormal;
			}

			if (performanceMode == PerformanceModes.Lobby)
			{
				return newPerformance == BsGlobals.PerformanceSettings.LobbyIdle || newPerformance == BsGlobals.PerformanceSettings.LobbyNormal;
			}

			return false;
		}

		/// <summary>
		/// Callback when the performance was terminated
		/// </summary>
		public void OnPerformanceIsTerminated()
		{
			// nothing.
		}

		/// <summary>
		/// To do things when performance was changed
		/// </summary>
		/// <param name="newPerformance">New performance.</param>
		public void OnPerformanceIsChanged(BsGlobals.PerformanceSettings newPerformance)
		{ // only setting setFrameRate
			// Eco idle lists fall back to the normal ones when empty. The eco normal framerate has
			// no such fallback.
			int[] idleFramerates = GameInfo.PerformanceIdleFramerates;
			if (IsECO)
			{ // eco mode
				if (GameInfo.PerformanceECOIdleFramerates.Length > 0)
				{ // there is idle time for the eco
					idleFramerates = GameInfo.PerformanceECOIdleFramerates;
				}
			}

			int normalFramerate = IsECO ? GameInfo.PerformanceECONormalFramerate : GameInfo.PerformanceNormalFramerate;

			// setting performance framerate
			{
				switch (newPerformance)
				{
					case BsGlobals.PerformanceSettings.Loading:
						// Loading uses the last idle framerate, or the normal one when there is
						// none.
						BsGlobals.Current.SetFrameRate(this, 0 < idleFramerates.Length ? idleFramerates[idleFramerates.Length - 1] : normalFramerate);

						break;
					case BsGlobals.PerformanceSettings.GameIdle:
						// Expects an idle framerate entry for every idle-time index.
						BsGlobals.Current.SetFrameRate(this, 0 <= performanceIdleIndex ? idleFramerates[performanceIdleIndex] : normalFramerate);

						break;
					case BsGlobals.PerformanceSettings.GameNormal:
						BsGlobals.Current.SetFrameRate(this, normalFramerate);

						break;
					case BsGlobals.PerformanceSettings.LobbyIdle:
						BsGlobals.Current.SetFrameRate(this, 0 <= performanceIdleIndex ? idleFramerates[performanceIdleIndex] : normalFramerate);

						break;
					case BsGlobals.PerformanceSettings.LobbyNormal:
						BsGlobals.Current.SetFrameRate(this, normalFramerate);

						break;
				}
			}

			// When the global frame time changes, performance time restarts from it, and
			// UpdatePerformance then eases it toward UpdateTime.
			if (mPerformanceFrameTime != BsGlobals.Current.CurrentFrameTime)
			{ // keep current frame time with the global settings
				mPerformanceFrameTime = BsGlobals.Current.CurrentFrameTime;
				mPerformanceTime = mPerformanceFrameTime; // applied now

				if (xIsLog && (xLog & xLogs.Perform) != 0)
				{
					xPrintLog(xLogs.Perform, nameof(OnPerformanceIsChanged)).xPrintLog("frame time:").xPrintLog(mPerformanceFrameTime).xPrintLn();
				}
			}
		}

		////////////////
		/// // ============ Benefit ============ /// //
		private float BenefitMinimumValue { get; set; } = -1f;

		private float BenefitMaximumValue { get; set; } = -1f;

		/// <summary>
		/// The 'benefit' about a player confidence that predicts his future actions
		/// </summary>
		public float Benefit
		{
			get
			{
				// In game tests, a non-negative start value overrides the stored benefit.
				if (xIsGameTest && 0 <= xBenefitStart)
				{
					return xBenefitStart;
				}

				// A negative stored value means unset. Reading the property initialises and marks
				// it dirty, so this getter writes persistence.
				if (BsPersistenceGlobals.CurrentUserPrefs.Benefit < 0f)
				{
					BsPersistenceGlobals.CurrentUserPrefs.Benefit = GameInfo.BenefitStart;
					BsPersistenceGlobals.CurrentPrefs.SetDirty();
				}

				var current = BsPersistenceGlobals.CurrentUserPrefs.Benefit;
				// Level limits are applied first and the global range last, so the global range
				// always wins. Only the returned value is limited; the stored one is not.
				if (BenefitMinimumValue >= 0f && current < BenefitMinimumValue)
				{ // down limits by level
					current = BenefitMinimumValue;
				}
				if (BenefitMaximumValue >= 0f && BenefitMaximumValue < current)
				{ // up limits by level
					current = BenefitMaximumValue;
				}

				if (current < GameInfo.BenefitMin)
				{
					return GameInfo.BenefitMin;
				}

				if (GameInfo.BenefitMax < current)
				{
					return GameInfo.BenefitMax;
				}

				return current;
			}
		}

		/// <summary>
		/// To load benefit
		/// </summary>
		private void LoadBenefit()
		{
			if (xIsLog && (xLog & xLogs.Benefit) != 0)
			{
				xPrintLog(xLogs.Benefit, nameof(LoadBenefit)).xPrintLn();
			}

			benefitPlayTimeRatios = new float[GameInfo.BenefitPlayTimeRatios.Length];

			benefitPlayTimesNumber = 0;

			BenefitMaximumValue = -1f;
			BenefitMinimumValue = -1f;
		}

		/// <summary>
		/// To setup benefit
		/// </summary>
		private void SetupBenefit()
		{
			// stored play time ratios from persistence
			var persPrefs = BsPersistenceGlobals.CurrentUserPrefs;
			var playTimeRatios = persPrefs.BenefitPlayTimeRatios;

			// count current play times
			if (playTimeRatios == null)
			{
				benefitPlayTimesNumber = 0;
			}
			else
			{
				// When more ratios are stored than fit, only the newest are kept. For example, 7
				// stored with capacity 5 copies indices 2 to 6.
				int sourceIndex = 0;
				int count = playTimeRatios.Length;
				if (count > benefitPlayTimeRatios.Length)
				{ // limit on this time
					count = benefitPlayTimeRatios.Length;
					sourceIndex = playTimeRatios.Length - count;
				}

				benefitPlayTimesNumber = 0;
				for (int i = sourceIndex; i < sourceIndex + count; i++)
				{
					// A non-positive entry ends the list, and later entries are ignored.
					if (playTimeRatios[i] <= 0f)
					{ // end of times
						break;
					}

					benefitPlayTimeRatios[benefitPlayTimesNumber++] = playTimeRatios[i];
				}
			}

			if (xIsLog && (xLog & xLogs.Benefit) != 0)
			{
				xPrintLog(xLogs.Benefit, nameof(SetupBenefit)).xPrintLog("benefit:").xPrintLog(Benefit).xPrintLn();
			}
		}

		/// <summary>
		/// To set user benefit limits of minimum and maximum by level
		/// </summary>
		/// <param name="level">Level.</param>
		private void SetBenefitLimitsByLevel(BsLevelInfo level)
		{
			// Reset first, so a null level, missing package or unknown index leaves no level
			// limits.
			BenefitMinimumValue = -1f;
			BenefitMaximumValue = -1f;

			if (level == null)
			{
				return;
			}

			var package = level.Package;
			if (package == null)
			{
				return;
			}

			// find index of this current level on the package
			var index = package.GetLevelIndex(level.LevelID);
			if (index < 0)
			{
				return;
			}

			// set limits on this tinme
			if (package.BenefitMinValues.Length > 0)
			{ // there are limits on tutorial
				for ( ; ; )
				{
					// A negative last entry makes every level from the second last onwards use the
					// second-last value. For example, [0.2, 0.3, −1] gives 0.3 for index 1 or 5.
					// Without a negative last entry, indices past the end get no limit.
					if (index >= package.BenefitMinValues.Length - 1
						&& package.BenefitMinValues[package.BenefitMinValues.Length - 1] < 0f
						&& package.BenefitMinValues.Length >= 2)
					{ // `this` level is the last level or the next, limit by second last level
						BenefitMinimumValue = package.BenefitMinValues[package.BenefitMinValues.Length - 2];
						if (xIsLog && (xLog & xLogs.Benefit) != 0)
						{
							xPrintLog(xLogs.Benefit, nameof(SetupBenefit)).xPrintLog("SetBenefitLimitsByLevel: looped minimum:").xPrintLog(BenefitMinimumValue).xPrintLog(", level:").xPrintLog(level, false).xPrintLog(", benefit:").xPrintLog(Benefit).xPrintLn();
						}

						break;
					}

					if (index >= package.BenefitMinValues.Length)
					{ // out of inddex, no limit
						break;
					}

					BenefitMinimumValue = package.BenefitMinValues[index];
					if (xIsLog && (xLog & xLogs.Benefit) != 0)
					{
						xPrintLog(xLogs.Benefit, nameof(SetupBenefit)).xPrintLog("SetBenefitLimitsByLevel: minimum:").xPrintLog(BenefitMinimumValue).xPrintLog(", level:").xPrintLog(level, false).xPrintLog(", benefit:").xPrintLog(Benefit).xPrintLn();
					}

					break;
				}
			}

			if (package.BenefitMaxValues.Length > 0)
			{ // there are limits on tutorial
				for ( ; ; )
				{
					if (index >= package.BenefitMaxValues.Length - 1
						&& package.BenefitMaxValues[package.BenefitMaxValues.Length - 1] < 0f
						&& package.BenefitMaxValues.Length >= 2)
					{ // `this` level is the last level or the next, limit by second last level
						BenefitMaximumValue = package.BenefitMaxValues[package.BenefitMaxValues.Length - 2];
						if (xIsLog && (xLog & xLogs.Benefit) != 0)
						{
							xPrintLog(xLogs.Benefit, nameof(SetupBenefit)).xPrintLog("SetBenefitLimitsByLevel: looped maximum:").xPrintLog(BenefitMaximumValue).xPrintLog(", level:").xPrintLog(level, false).xPrintLog(", benefit:").xPrintLog(Benefit).xPrintLn();
						}

						break;
					}

					if (index >= package.BenefitMaxValues.Length)
					{
						break;
					}

					BenefitMaximumValue = package.BenefitMaxValues[index];
					if (xIsLog && (xLog & xLogs.Benefit) != 0)
					{
						xPrintLog(xLogs.Benefit, nameof(SetupBenefit)).xPrintLog("SetBenefitLimitsByLevel: maximum:").xPrintLog(BenefitMaximumValue).xPrintLog(", level:").xPrintLog(level, false).xPrintLog(", benefit:").xPrintLog(Benefit).xPrintLn();
					}

					break;
				}
			}
		}

		/// <summary>
		/// To change benefit
		/// </summary>
		/// <param name="move">Move.</param>
		private void ChangeBenefit(float move)
		{
			if (BsPersistenceGlobals.CurrentUserPrefs.Benefit < 0f)
			{ // none value, initiate it
				BsPersistenceGlobals.CurrentUserPrefs.Benefit = GameInfo.BenefitStart;
			}

			// The step is applied to the stored value, which is limited only by the global range,
			// not by level limits.
			var newValue = BsPersistenceGlobals.CurrentUserPrefs.Benefit + move;
			if (newValue < GameInfo.BenefitMin)
			{
				newValue = GameInfo.BenefitMin;
			}
			if (GameInfo.BenefitMax < newValue)
			{
				newValue = GameInfo.BenefitMax;
			}
			BsPersistenceGlobals.CurrentUserPrefs.Benefit = newValue;

			BsPersistenceGlobals.CurrentPrefs.SetDirty();
		}

		/// <summary>
		/// To change benefit by using a hint
		/// </summary>
		private void ApplyUsingAHintOnBenefit()
		{
			// play time adding
			if (CurrentMap.IsZSliding)
			{ // sliding
				// A hint adds a fixed share of the reference time. The map therefore counts as
				// slower, which pulls the benefit down.
				mapPlayTimer += GameInfo.BenefitSlidingReferencePlayTime * GameInfo.BenefitHintUsingPlayTimeAdditionRatio;
			}
			else
			{ // maze
				mapPlayTimer += GameInfo.BenefitMLYReferencePlayTime * GameInfo.BenefitHintUsingPlayTimeAdditionRatio;
			}
		}

		/// <summary>
		/// To process benefit when the map was completed
		/// </summary>
		private void ProcessBenefitAtComplete()
		{
			// Captured first because the timer is cleared just below.
			var playTime = mapPlayTimer;
			if (xIsGameTest)
			{
				xLastMapPlayTime = mapPlayTimer;
			}

			// Cleared before any early return, so every map starts its own timer from zero.
			ClearMapPlayTimer();

			if (CurrentLevel == null
				|| CurrentMap == null
			)
			{
				return;
			}

			if (CurrentLevel.Package.Type == BsPackageInfo.Types.NotLoaded)
			{ // any stage package was not loaded
				return;
			}

			if (!CurrentMap.IsZSliding)
			{ // maze and labyrinth
				// Only layered mazes on non-desktop platforms feed the benefit. Other maps end
				// with the timer already cleared.
				if (CurrentMap.Layers.Length <= 1 || Globals.IsDesktop)
				{ // only maze with layer can measure play speed
				  // desktop don't use accelerometer, so don't need to measure
					return;
				}
			}

			if (playTime <= 0)
			{ // no play time
				return;
			}

			// sliding speed
			float collectedSlidingSpeed = 0f;
			if (CurrentMap.IsZSliding)
			{ // measure speed
				var collectedMove = controlMeasureSlidingSpeedCollectedMove;
				var collectedTime = controlMeasureSlidingSpeedCollectedTime;
				// Speed is used only after more than 3 s of collected sliding time. Otherwise it
				// stays 0 and the reference is not stretched.
				if (collectedTime > 3f)
				{
					collectedSlidingSpeed = CurrentMap.SlidingScreens * (collectedMove / collectedTime);
				}
			}

			// Capacity is full, so the oldest ratio is dropped. This keeps benefitPlayTimesNumber
			// below the length before the increment that follows.
			if (benefitPlayTimesNumber >= benefitPlayTimeRatios.Length)
			{ // shift list
				for (int i = 0; i < (benefitPlayTimeRatios.Length - 1); i++)
				{
					benefitPlayTimeRatios[i] = benefitPlayTimeRatios[i + 1];
				}
				benefitPlayTimesNumber--;
			}

			// ratio ++
			float referencePlayTimeMin;
			float referencePlayTimeMax;
			if (CurrentMap.IsZSliding)
			{ // sliding
				// The reference grows with screen count. A measured speed can stretch only the
				// maximum, so the minimum is used for logging alone.
				referencePlayTimeMin = GameInfo.BenefitSlidingReferencePlayTime + GameInfo.BenefitSlidingReferencePlayTimeByScreens * CurrentMap.SlidingScreens;
				referencePlayTimeMax = referencePlayTimeMin;

				if (0f < collectedSlidingSpeed && GameInfo.BenefitSlidingMeasuringSpeedMax > GameInfo.BenefitSlidingMeasuringSpeedMin)
				{
					// 1 at or below the minimum measuring speed, 0 at or above the maximum. For
					// example, min 1, max 3 and speed 2 give 0.5 before ExpRatio.
					var speedRatio = 1f - Mathf.Clamp01((collectedSlidingSpeed - GameInfo.BenefitSlidingMeasuringSpeedMin) / (GameInfo.BenefitSlidingMeasuringSpeedMax - GameInfo.BenefitSlidingMeasuringSpeedMin));
					speedRatio = Toolkit.ExpRatio(speedRatio, 1f); // 緩急を逼迫に変換
					// Scales the reference by a factor between the configured min and max
					// reference-time ratios, chosen by the converted speed ratio.
					referencePlayTimeMax = referencePlayTimeMin * (speedRatio * (GameInfo.BenefitSlidingMeasuringSpeedReferenceTimeMax - GameInfo.BenefitSlidingMeasuringSpeedReferenceTimeMin) + GameInfo.BenefitSlidingMeasuringSpeedReferenceTimeMin);
				}
			}
			else
			{ // maze
				referencePlayTimeMin = referencePlayTimeMax = (GameInfo.BenefitMLYReferencePlayTime + GameInfo.BenefitMLYReferencePlayTimeByLayers * CurrentMap.Layers.Length);
			}

			// Play time over the reference time: below 1 means faster than the reference and above
			// 1 slower. For example, 45 s against a 60 s reference gives 0.75.
			float benefitPlayTimeRatio = playTime / referencePlayTimeMax;

			benefitPlayTimeRatios[benefitPlayTimesNumber++] = benefitPlayTimeRatio;

			// Limited to the capacity so the threshold can always be reached.
			int minimumPlayNumber = Math.Min(GameInfo.BenefitPlayNumberMin, benefitPlayTimeRatios.Length);
			if (benefitPlayTimesNumber < minimumPlayNumber)
			{ // log only
				if (xIsLog && (xLog & xLogs.Benefit) != 0)
				{
					// The count was just incremented, so the index here is at least 0.
					xPrintLog(xLogs.Benefit, nameof(ProcessBenefitAtComplete)).xPrintLog("not enough plays to calculate benefit:").xPrintLog(benefitPlayTimesNumber).xPrintLog(", min:").xPrintLog(minimumPlayNumber).xPrintLog(", play time:").xPrintLog(playTime).xPrintLog(", ratio:").xPrintLog(benefitPlayTimeRatios[benefitPlayTimesNumber - 1]).xPrintLn();
				}
			}
			else
			{ // calculate new going benefit
				if (xIsLog && (xLog & xLogs.Benefit) != 0)
				{
					xPrintLog(xLogs.Benefit, nameof(ProcessBenefitAtComplete)).xPrintLog("last benefit:").xPrintLog(Benefit).xPrintLog(", play time:").xPrintLog(playTime).xPrintLog(", speed:").xPrintLog(collectedSlidingSpeed).xPrintLog(", ref0:").xPrintLog(referencePlayTimeMin).xPrintLog(", refT:").xPrintLog(referencePlayTimeMax).xPrintLog(", ratios:");
					for (int i = 0, ii = benefitPlayTimesNumber - 1; i < benefitPlayTimesNumber; i++, ii--)
					{
						xPrintLog(", ").xPrintLog(i + 1).xPrintLog(". ").xPrintLog(benefitPlayTimeRatios[ii]);
					}
					xPrintLn();
				}

				var weightedRatio = 0f;

				var weightedValue = 0f;
				var totalWeight = 0f;
				int iGameInfoBenefitPlayTimeRatios = 0; // for loop
				// Walks from the newest ratio to the oldest, so the first configured weight goes
				// to the latest play. For example, with ratios [0.8, 1.2] (1.2 newest) and weights
				// [2, 1], the average is (1.2·2 + 0.8·1)/3 ≈ 1.067.
				for (int i = benefitPlayTimesNumber - 1; 0 <= i; i--)
				{
					if (GameInfo.BenefitPlayTimeRatios.Length <= iGameInfoBenefitPlayTimeRatios)
					{ // out of index
					  // latest play times only
						break;
					}

					var weight = GameInfo.BenefitPlayTimeRatios[iGameInfoBenefitPlayTimeRatios++];
					weightedValue += benefitPlayTimeRatios[i] * weight;
					totalWeight += weight;
				}

				// Returning here skips the save block, so the ratio just added is kept only in
				// memory.
				if (totalWeight <= 0)
				{ // unexpected
					return;
				}

				weightedRatio = weightedValue / totalWeight; // weighted average
				// Flips the average so faster-than-reference play gives a positive value and
				// raises the benefit. For example, an average of 1.067 gives −0.067, which lowers
				// it.
				weightedRatio = 1f - weightedRatio; // 1 - 逼迫 = 無理



				var step = 0f;
				if (weightedRatio > 0)
				{ // up the benefit
					step = weightedRatio * GameInfo.BenefitStepUpMax * GameInfo.BenefitStepUpReferenceRatio;
				}
				else
				{ // down the benefit
					step = weightedRatio * GameInfo.BenefitStepDownMax * GameInfo.BenefitStepDownReferenceRatio;
				}
				// Up and down steps have separate scales. Both are finally limited to the
				// configured maximum step in each direction.
				step = Mathf.Clamp(step, -GameInfo.BenefitStepDownMax, GameInfo.BenefitStepUpMax);

				ChangeBenefit(step);

				if (xIsLog && (xLog & xLogs.Benefit) != 0)
				{
					xPrintLog(xLogs.Benefit, nameof(ProcessBenefitAtComplete)).xPrintLog("benefit:").xPrintLog(Benefit).xPrintLog(", step:").xPrintLog(step).xPrintLog(", average ratio:").xPrintLog((1f - weightedRatio)).xPrintLn();
				}

				Debug.Log("[Complete] map:" + CurrentMap.name + ", b:" + Benefit + ", bs:" + step + ", ar:" + (1 - weightedRatio) + ", t:" + playTime + ", s:" + collectedSlidingSpeed);
			}

			// save logs
			{
				// The persisted array is resized to exactly the used count and then force-saved.
				// SetupBenefit reads it back on the next load.
				var persPrefs = BsPersistenceGlobals.CurrentUserPrefs;
				if (persPrefs.BenefitPlayTimeRatios == null)
				{ // start to create
					persPrefs.BenefitPlayTimeRatios = new float[benefitPlayTimesNumber];
				}
				else if (persPrefs.BenefitPlayTimeRatios.Length != benefitPlayTimesNumber)
				{ // re-create because length was changed
					persPrefs.BenefitPlayTimeRatios = new float[benefitPlayTimesNumber];
				}

				// update play time ratios
				for (int i = 0; i < benefitPlayTimesNumber; i++)
				{
					persPrefs.BenefitPlayTimeRatios[i] = benefitPlayTimeRatios[i];
				}

				BsPersistenceGlobals.CurrentPrefs.SaveForced();
			}
		}

		/// <summary>
		/// To get a value that is benefit colorful inside in a range
		/// </summary>
		/// <returns>The benefit value.</returns>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public float GetBenefitValue(float min, float max)
		{
			return GetBenefitValue(min, (min + max) / 2f, max);
		}

		/// <summary>
		/// To get a value that is benefit colorful inside in a range
		/// </summary>
		/// <returns>The benefit value.</returns>
		/// <param name="min">Minimum.</param>
		/// <param name="center">Center.</param>
		/// <param name="max">Max.</param>
		public float GetBenefitValue(float min, float center, float max)
		{
			var benefit = Benefit;
			// With a center of 0.5 and benefit from 0 to 1, the lower half maps min to center. For
			// example, min 10, center 20 and benefit 0.25 give 15.
			if (benefit < BsGameInfo.BenefitCenter)
			{
				return (center - min) * (benefit * 2f) + min;
			}

			return (max - center) * ((benefit - BsGameInfo.BenefitCenter) * 2f) + center;
		}

		/// <summary>
		/// To get a benefit random value in a range with sliding window and center
		/// </summary>
		/// <returns>The benefit random value.</returns>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		/// <param name="range">Range.</param>
		/// <param name="random">Random.</param>
		public float GetBenefitRandomValue(float min, float max, float range, RandomList random)
		{
			return GetBenefitRandomValue(min, (min + max) / 2f, max, range, random);
		}

		/// <summary>
		/// To get a benefit random value in a range with sliding window and center
		/// </summary>
		/// <returns>The benefit random value.</returns>
		/// <param name="min">Minimum.</param>
		/// <param name="center">Center.</param>
		/// <param name="max">Max.</param>
		/// <param name="range">Range.</param>
		/// <param name="random">Random.</param>
		public float GetBenefitRandomValue(float min, float center, float max, float range, RandomList random)
		{
			// Without a random source the plain midpoint is returned and the benefit is ignored.
			if (random == null)
			{
				return (min + max) / 2f;
			}

			// Computed with the caller's order, before min and max are swapped.
			var result = GetBenefitValue(min, center, max);

			//ensure
			if (min > max)
			{
				var mm = min;
				min = max;
				max = mm;
			}
			// The window is no wider than the span, and is then shifted to lie inside it. For
			// example, min 0, max 10, range 4 and result 9 give the window 6 to 10.
			if (range > max - min)
			{ // range < (max - min)
				range = max - min;
			}

			// base range
			var randMin = result - range / 2f;
			if (randMin < min)
			{
				randMin = min;
			}
			var randMax = randMin + range;
			if (randMax > max)
			{ // move range
				randMax = max;
				randMin = randMax - range;
			}

			return random.Range(randMin, randMax);
		}

		////////////////
		/// // ============ Accelerometer ============ /// //

		/// <summary>
		/// To get the current leaning for update timely
		/// </summary>
		public Vector3 LeaningCurrent
		{
			get
			{
				if (!isAccelerometerEnabled)
				{ //「idle」
					return Vector3.back;
				}

				if (leaningUnitCurrent == Vector3.zero)
				{
					return Vector3.back;
				}

				return leaningUnitCurrent;
			}
		}

		/// <summary>
		/// To get last leaning for update timely
		/// </summary>
		public Vector3 LeaningLast
		{
			get
			{
				if (!isAccelerometerEnabled)
				{ //「idle」
					return Vector3.back;
				}

				if (leaningUnitLast == Vector3.zero)
				{ // initial (not 0,0,0)
					return LeaningCurrent;
				}

				return leaningUnitLast;
			}
		}

		/// <summary>
		/// To load leaning
		/// </summary>
		private void LoadAccelerometer()
		{
			isAccelerometerEnabled = false;
			leaningLimit = Accelerometer.LeaningLimitDefault;

			leaningUnitLast = Vector3.zero;
			leaningUnitCurrent = Vector3.zero;
			leaningUnitTarget = Vector3.zero;

			CallibrateLeaning();
		}

		/// <summary>
		/// To update leaning per frame
		/// </summary>
		public void UpdateAccelerometer()
		{
			if (!isAccelerometerEnabled)
			{ // not required
				return;
			}

			// A zero reading means no calibration yet, so calibration is retried each frame until
			// a reading arrives.
			if (wantedDeadZone == Vector3.zero)
			{ // no calibration
				CallibrateLeaning();
			}

			if (wantedDeadZone != Vector3.zero)
			{
				Vector3 leaningVector = calibrationMatrix.MultiplyVector(Input.acceleration);
				leaningVector = Vector3.Scale(leaningVector, Accelerometer.LeaningSideRatioForAccelerometer);
				ApplyLeaningTarget(leaningVector);
			}

			// Saved before current moves, so last is the previous frame's value.
			leaningUnitLast = leaningUnitCurrent;
			if (leaningUnitTarget != Vector3.zero)
			{
				if (leaningUnitCurrent == Vector3.zero)
				{ // first follow
					leaningUnitCurrent = leaningUnitTarget;
				}
				else
				{ // sliding window
					// Differences within the minimum move leave current unchanged. Larger ones
					// follow faster with distance, up to the ratio max, with the per-frame factor
					// limited to the follow range.
					var distance = (leaningUnitCurrent - leaningUnitTarget).magnitude - Accelerometer.LeaningFollowMoveMinimum;
					if (distance > 0f)
					{ // current is very farther than target, follow now
						var ratio = distance * Accelerometer.LeaningFollowRatioByMove;
						if (ratio > Accelerometer.LeaningFollowRatioMax)
						{
							ratio = Accelerometer.LeaningFollowRatioMax;
						}
						leaningUnitCurrent = Vector3.Lerp(leaningUnitCurrent, leaningUnitTarget, Mathf.Clamp(Time.deltaTime * ratio, Accelerometer.LeaningFollowRange.Min, Accelerometer.LeaningFollowRange.Max));

						//keep on the plane
						if (leaningUnitCurrent.z >= Accelerometer.LeaningZLimit)
						{
							leaningUnitCurrent.z = Accelerometer.LeaningZLimit;
						}

						leaningUnitCurrent = leaningUnitCurrent.normalized;
					}
				}
			}

			// Covers the first follow from zero, so last is never zero once current is set.
			if (leaningUnitLast == Vector3.zero)
			{
				leaningUnitLast = leaningUnitCurrent;
			}
		}

		/// <summary>
		/// Enables the accelerometer
		/// </summary>
		public void EnableAccelerometer()
		{
			// Stays disabled where tap-free play is unsupported.
			isAccelerometerEnabled = IsTapFreeSupported;
			leaningUnitLast = leaningUnitCurrent;
		}

		/// <summary>
		/// Disables the accelerometer
		/// </summary>
		public void DisableAccelerometer()
		{
			isAccelerometerEnabled = false;
			leaningUnitLast = leaningUnitCurrent;
		}

		/// <summary>
		/// Reset leaning angle
		/// </summary>
		public void CallibrateLeaning()
		{
			if (!isAccelerometerEnabled)
			{ // not required
				return;
			}

			wantedDeadZone = Input.acceleration;
			if (wantedDeadZone != Vector3.zero)
			{
				// The rotation takes (0, 0, −1) to the resting reading. Its inverse maps that rest
				// pose back to (0, 0, −1), the same as the Vector3.back default.
				Quaternion rotQuat = Quaternion.FromToRotation(new Vector3(0, 0, -1), wantedDeadZone);
				Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, rotQuat, new Vector3(1, 1, 1));

				calibrationMatrix = matrix.inverse;
			}

			// Zeroing current makes the next update snap straight to the target.
			leaningUnitCurrent = Vector3.zero;
			leaningUnitLast = Vector3.zero;
		}

		/// <summary>
		/// To apply leaning angle to target named current
		/// </summary>
		public void ApplyLeaningTarget(Vector3 leaningVector)
		{
			if (!isAccelerometerEnabled)
			{ // not required
				return;
			}

			//keep on the plane
			if (leaningVector.z >= Accelerometer.LeaningZLimit)
			{
				leaningVector.z = Accelerometer.LeaningZLimit;
			}

			leaningUnitTarget = leaningVector.normalized;

			Vector3 unit3 = leaningUnitTarget;
			Vector2 unit2 = unit3;

			// apply angle limit
			Vector2 limited2 = unit2;
			limited2.x = Mathf.Clamp(limited2.x, -leaningLimit.x, leaningLimit.x);
			limited2.y = Mathf.Clamp(limited2.y, -leaningLimit.y, leaningLimit.y);
			if (limited2 != unit2)
			{
				leaningUnitTarget.x = limited2.x;
				leaningUnitTarget.y = limited2.y;
				// z is scaled by how much the x/y clamp shrank the planar length. unit2 is never
				// zero here, since clamping changes only non-zero components.
				leaningUnitTarget.z *= limited2.magnitude / unit2.magnitude;

				//keep on the plane
				if (leaningUnitTarget.z >= Accelerometer.LeaningZLimit)
				{
					leaningUnitTarget.z = Accelerometer.LeaningZLimit;
				}

				leaningUnitTarget = leaningUnitTarget.normalized;
			}
		}

		////////////////
		/// // ============ MyPhotos ============ /// //

		/// <summary>
		/// To determine whether current file browser is the package for the my photos
		/// </summary>
		private bool IsMyPhotos => myPhotosPackage != null;

		/// <summary>
		/// To load my photos
		/// </summary>
		private void LoadMyPhotos()
		{
			myPhotosPackage = null;
			myPhotosIsSelecting = false;
			myPhotosCurrentMapImageOnLevelIndex = -1;
			myPhotosInsertingMediaPath = null;
		}

		/// <summary>
		/// To setup my photos
		/// </summary>
		private void SetupMyPhotos()
		{
			// Without both prefabs the package stays null and IsMyPhotos is false.
			if ((Lobby.MyPhotosMapPrefab == null) || (Lobby.MyPhotosThumbPrefab == null))
			{ // there is no any feature about the my photos
				return;
			}

			foreach (var package in LobbyInfo.Packages)
			{ // find the package for this
				if (package.Type == BsPackageInfo.Types.MyPhotos)
				{
					myPhotosPackage = package;

					break;
				}
			}

			if (myPhotosPackage == null)
			{ // package was not valid
				return;
			}

			ReloadMyPhotos();
		}

		/// <summary>
		/// To select an image
		/// </summary>
		/// <returns></returns>
		private bool OpenMyPhotosSelector()
		{
			if (!IsMyPhotos)
			{
				return false;
			}

			var currentLevel = myPhotosPackage.CurrentLevel;
			if (currentLevel == null)
			{
				return false;
			}

			var index = myPhotosPackage.GetLevelIndex(myPhotosPackage.CurrentLevelID);
			if (index < 0)
			{
				return false;
			}

			myPhotosIsSelecting = true;
			myPhotosLevelIndex = index;
			myPhotosInsertingMediaPath = null;

			var extensions = new[] {
				new SFB.ExtensionFilter("pic", "jpg", "png", "jpeg"),
			};

			// Single selection only. A cancelled panel leaves photo null, which clears the
			// selecting flag, yet the method still returns true.
			var path = SFB.StandaloneFileBrowser.OpenFilePanel("Open an image", string.Empty, extensions, false);
			string photo = null;
			if ((path != null) && (path.Length > 0))
			{
				photo = path[0]; // path
			}

			MediaPickCallback(photo);

			return true;
		}

		/// <summary>
		/// The call back to receive a path for a stuff that was picked by media picker
		/// </summary>
		/// <param name="path">Path.</param>
		public void MediaPickCallback(string path)
		{
			myPhotosIsSelecting = false;
			myPhotosInsertingMediaPath = path;
		}
	}
}
