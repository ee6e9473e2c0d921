/*
 * Builds and queries the ordered list of levels of one package. LoadIntoLobby runs once: it
 * gathers the loaded child levels, shuffles them for Greetings packages, loads each level and
 * indexes it by ID, then picks a current level through RefreshCurrentLevel and GetNextLevelToPlay.
 * The shuffle draws from a static pool of seeded values shared by every package instance, and
 * LoadOrdering fills that pool when a component awakes. The level queries read Levels, so they
 * expect LoadIntoLobby to have run first.
 */
#region Usings

using System;
using UnityEngine;
using Union.Common;

#endregion

namespace Bs
{
	public class BsPackageInfo: LoadableComponent
	{
	#region Enums

		public enum States
		{
			NotLoaded,

			Locked,
			LockedNew,
			Completed,
			Playable
		}

		public enum Types
		{
			TutorialFree,
			Free,
			Category,
			Subscription,
			Trophy,
			NotLoaded,
			MyPhotos,
			Greetings
		}

	#endregion

	#region Static Points

		/// <summary>
		/// A negative seed means it is not yet loaded. LoadOrdering makes it non-negative, so the
		/// stored or derived seed is worked out only on the first awakening.
		/// </summary>
		private static int OrderingSeed = -1;
		private static int[] OrderingValues = new int[0];
		/// <summary>
		/// Read position in OrderingValues. NextOrdering advances it and wraps it to 0 at the end,
		/// and LoadOrdering and ClearOrdering rewind it.
		/// </summary>
		private static int OrderingValuesIndex = 0;

	#endregion

	#region Public Fields

		public string PackageID;
		public States State;
		
	#endregion

	#region Fields

		public Types Type = Types.Free;
		public float[] BenefitMinValues = new float[0];
		public float[] BenefitMaxValues = new float[0];

		public string Category;
		public string ShopID;
		public string Name;
		public BsPackageTrophyProperties Trophy;

		#region Runtime Fields

		private const string OrderingSeed_ID = "OrderingSeed";
		private const int OrderingValuesNumber = 173;
		private const int OrderingValueSize = 10000;

		/// <summary>
		/// Lookup used by GetLevel. Only LoadIntoLobby fills it, and it rejects duplicate IDs.
		/// </summary>
		private System.Collections.Generic.Dictionary<string,BsLevelInfo> mLevelsByID = new System.Collections.Generic.Dictionary<string,BsLevelInfo>();

		#endregion
		
	#endregion

	#region Properties

		public BsLobbyInfo Lobby { get; private set; }
		/// <summary>
		/// Null until LoadIntoLobby runs, so IsPlacedInLobby and the level queries need that call
		/// first.
		/// </summary>
		public BsLevelInfo[] Levels { get; private set; }

		public States DisplayedState { get; set; }
		public bool HasTrophyLevels { get; set; }
		public BsPackageInfo TrophyLevelsFirstPackage { get; set; }

		public string CurrentLevelID { get; set; }
		public BsLevelInfo CurrentLevel
		{
			get { return GetLevel(CurrentLevelID); }
		}
		public BsLevelInfo FirstLevel
		{
			get { return GetFirstLevel(); }
		}
		public BsLevelInfo NextLevel
		{
			get { return GetNextLevel(CurrentLevelID); }
		}
		public int StatsLevelStartedTime { get; set; }
		public int StatsLevelCompletedTime { get; set; }
		
		public bool IsPlacedInLobby
		{
			get { return (Levels.Length > 0 && Type != Types.NotLoaded); }
		}

		#endregion

	#region Methods
		
		public void LoadIntoLobby(BsLobbyInfo lobby)
		{
			// Lobby doubles as the loaded flag. It is set before the levels are processed, so if a
			// later step throws, any further call still returns here.
			if (Lobby != null) return; // only once!
			
			Lobby = lobby;
			DisplayedState = State;

			mLevelsByID.Clear();
			
			BsLevelInfo[] levels = Toolkit.GetDirectChildren<BsLevelInfo>(this, true, true);
			System.Collections.Generic.List<BsLevelInfo> filteredLevels = new System.Collections.Generic.List<BsLevelInfo>();
			foreach (BsLevelInfo level in levels)
			{
				if (level == null) continue;
				// NotLoaded levels never enter Levels, so they cannot be looked up or chosen as
				// current.
				if (level.State == BsLevelInfo.States.NotLoaded) continue;
				filteredLevels.Add(level);
			}
			Levels = filteredLevels.ToArray();

			if (Type == Types.Greetings && Levels.Length > 1)
			{
				for (int i = 0; i < Levels.Length; i++)
				{
					// NextOrdering(Length - 1) returns 0..Length-2, and bumping values at or past
					// i maps them onto every index except i, so each position swaps with a
					// different one. Example: Length 3 and i 1; a draw of 1 gives j 2, and a draw
					// of 0 keeps j 0.
					int j = NextOrdering(Levels.Length - 1);
					if (j >= i) j++;
					
					BsLevelInfo i_ = Levels[i];
					BsLevelInfo j_ = Levels[j];
					
					Levels[j] = i_;
					Levels[i] = j_;
				}
			}
			
			for (int i = 0; i < Levels.Length; i++)
			{
				BsLevelInfo level = Levels[i];
				level.LoadComponent();

				// A duplicate ID throws after the earlier levels are already loaded and
				// registered.
				if (mLevelsByID.ContainsKey(level.LevelID)) throw new UnityException("This level ID is already loaded:" + level.LevelID);
				mLevelsByID.Add(level.LevelID, level);
				
				level.LoadIntoLobby(lobby, this);
			}
			
			RefreshCurrentLevel(false);
		}

		public void RefreshCurrentLevel(bool isPlayableOnly, bool isForced = false)
		{
			// With no levels, CurrentLevelID is left as it was.
			if (Levels.Length <= 0) return;

			BsLevelInfo currentLevel = GetLevel(CurrentLevelID);
			if (currentLevel != null)
			{
				// When the call is forced, or when only playable levels count and the stored level
				// is no longer playable, the stored level is dropped so the candidate takes over.
				if (isForced || (isPlayableOnly && !IsLevelPlayable(currentLevel))) currentLevel = null;
			}
			
			// Locked levels may be candidates only when isPlayableOnly is false, and
			// GetNextLevelToPlay never returns a NotLoaded level. The chain below replaces a kept
			// level only with one in a better state: NotLoaded gives way to any candidate, Locked
			// to any unlocked one, and Completed to Played or NotPlayed unless the user prefs mark
			// a replay. Any other state is kept.
			BsLevelInfo level = GetNextLevelToPlay(!isPlayableOnly);
			if (level != null)
			{
				if (currentLevel == null)
				{
					currentLevel = level;
				}
				else if (currentLevel.State == BsLevelInfo.States.NotLoaded)
				{
					if (level.State != BsLevelInfo.States.NotLoaded) currentLevel = level;
				}
				else if (currentLevel.State == BsLevelInfo.States.Locked)
				{
					if (level.State != BsLevelInfo.States.NotLoaded && level.State != BsLevelInfo.States.Locked) currentLevel = level;
				}
				else if (currentLevel.State == BsLevelInfo.States.Completed && !BsPersistenceGlobals.CurrentUserPrefs.IsReplay)
				{
					if (level.State == BsLevelInfo.States.Played || level.State == BsLevelInfo.States.NotPlayed) currentLevel = level;
				}
			}
			
			if (currentLevel != null) CurrentLevelID = currentLevel.LevelID;
			else                      CurrentLevelID = null;
		}
		
		public BsLevelInfo GetLevel(string levelID)
		{
			if (string.IsNullOrEmpty(levelID)) return null;
			
			BsLevelInfo level;
			if (mLevelsByID.TryGetValue(levelID, out level)) return level;

			return null;
		}
		
		public BsLevelInfo GetNextLevel(string levelID)
		{
			if (string.IsNullOrEmpty(levelID)) return null;
			
			// Linear search that returns null for the last level or an unknown ID.
			for (int i = 0; i < Levels.Length; i++)
			{
				if (Levels[i].LevelID == levelID)
				{
					int j = i + 1;
					if (j >= Levels.Length) return null;
					
					return Levels[j];
				}
			}
			
			return null;
		}

		public BsLevelInfo GetFirstLevel()
		{
			if (Levels.Length <= 0) return null;
			return Levels[0];
		}

		public int GetLevelIndex(string levelID)
		{
			if (string.IsNullOrEmpty(levelID)) return -1;
			
			for (int i = 0; i < Levels.Length; i++)
			{
				BsLevelInfo level = Levels[i];
				if (level.LevelID == levelID) return i;
			}
			
			return -1;
		}

		public bool AreAllLevelsCompleted()
		{
			// Reads State directly and, unlike the queries below, ignores the package type. An
			// empty Levels gives true.
			foreach (BsLevelInfo level in Levels) if (level.State != BsLevelInfo.States.Completed) return false;
			return true;
		}

		public bool IsAnyLevelPlayable()
		{
			// Subscription packages report no playable, locked or completed levels, and a
			// completed count of 0, in all of these queries.
			if (Type == BsPackageInfo.Types.Subscription) return false;
			foreach (BsLevelInfo level in Levels) if (IsLevelPlayable(level)) return true;
			return false;
		}

		public bool IsAnyLevelPlayableAndUncompleted()
		{
			if (Type == BsPackageInfo.Types.Subscription) return false;
			foreach (BsLevelInfo level in Levels) if (IsLevelPlayableAndUncompleted(level)) return true;
			return false;
		}

		public bool IsAnyLevelLocked()
		{
			if (Type == BsPackageInfo.Types.Subscription) return false;
			foreach (BsLevelInfo level in Levels) if (IsLevelLocked(level)) return true;
			return false;
		}

		public bool IsAnyLevelLockedByTrophy()
		{
			if (Type == BsPackageInfo.Types.Subscription) return false;
			foreach (BsLevelInfo level in Levels) if (IsLevelLockedByTrophy(level)) return true;
			return false;
		}

		public bool IsAnyLevelCompleted()
		{
			if (Type == BsPackageInfo.Types.Subscription) return false;
			foreach (BsLevelInfo level in Levels) if (IsLevelCompleted(level)) return true;
			return false;
		}

		public int GetNumberOfLevelsCompleted()
		{
			if (Type == BsPackageInfo.Types.Subscription) return 0;
			int n = 0;
			foreach (BsLevelInfo level in Levels) if (IsLevelCompleted(level)) n++;
			return n;
		}

		public bool IsLevelPlayable(BsLevelInfo level)
		{
			if (level == null) return false;
			
			return level.IsPlayable();
		}

		public bool IsLevelPlayableAndUncompleted(BsLevelInfo level)
		{
			if (level == null) return false;
			
			return level.IsPlayableAndUncompleted();
		}
		
		public bool IsLevelLocked(BsLevelInfo level)
		{
			if (level == null) return false;
			
			return level.IsLocked();
		}
		
		public bool IsLevelCompleted(BsLevelInfo level)
		{
			if (level == null) return false;

			return level.IsCompleted();
		}

		public bool IsLevelLockedByTrophy(BsLevelInfo level)
		{
			if (level == null) return false;

			return level.IsLockedByTrophy();
		}
		
		/// <summary>
		/// Order of preference: the first level that is not NotLoaded, Locked or Completed; else
		/// the first Locked one if canLocked is true; else the last Completed one; else null.
		/// Example: the states [Completed, Locked, Completed] with canLocked false return the third
		/// level.
		/// </summary>
		public BsLevelInfo GetNextLevelToPlay(bool canLocked = false)
		{
			BsLevelInfo first1_notPlayable = null;
			// Overwritten on every Completed level, so it ends up holding the last one.
			BsLevelInfo first2_completed = null;
			for (int i = 0; i < Levels.Length; i++)
			{
				BsLevelInfo level = Levels[i];
				if (level.State == BsLevelInfo.States.NotLoaded) continue;
				
				if (level.State == BsLevelInfo.States.Locked)
				{
					if (first1_notPlayable == null && canLocked) first1_notPlayable = level;
					continue;
				}
				else if (level.State != BsLevelInfo.States.Completed)
				{
					return level;
				}
				
				first2_completed = level;
			}
			if (first1_notPlayable != null) return first1_notPlayable;
			if (first2_completed != null) return first2_completed;

			return null;
		}
		
		private void LoadOrdering()
		{
			// Runs only while the seed is unset. The fold over the device identifier is masked
			// with 0x7fffffff, so the result is non-negative and this branch is not entered again.
			if (OrderingSeed < 0)
			{
				OrderingSeed = PlayerPrefs.GetInt(OrderingSeed_ID, -1);
				if (OrderingSeed < 0)
				{
					string IDs = SystemInfo.deviceUniqueIdentifier;
					OrderingSeed = 0;
					foreach (char c in IDs) OrderingSeed = (OrderingSeed + (int)c + ((OrderingSeed * 13) % 9999)) & 0x7fffffff;
				}
				
				// Emptying the array forces the pool below to be regenerated from the new seed.
				OrderingValues = new int[0];
			}

			if (OrderingValues.Length < OrderingValuesNumber)
			{
				OrderingValues = new int[OrderingValuesNumber];
				// InitState reseeds the global UnityEngine.Random, so the same seed always yields
				// the same 173 values in 0..9999.
				UnityEngine.Random.InitState(OrderingSeed);
				for (int i = 0; i < OrderingValues.Length; i++) OrderingValues[i] = UnityEngine.Random.Range(0,OrderingValueSize);
			}
			
			// Every awakening package rewinds the shared index, so draws restart at the first
			// value.
			OrderingValuesIndex = 0;
		}
		
		protected void ClearOrdering()
		{
			OrderingValuesIndex = 0;
		}
		
		protected int NextOrdering(int range)
		{
			// A range of 0 or less returns 0 without advancing. Any other range needs the pool
			// already filled by LoadOrdering. Example: a pool value of 4521 with range 2 gives 1.
			if (range <= 0) return 0;
			
			int n = OrderingValues[OrderingValuesIndex] % range;
			if (++OrderingValuesIndex >= OrderingValues.Length) OrderingValuesIndex = 0;

			return n;
		}

		#region Engine Methods

		protected override void OnComponentIsAwaking()
		{
			base.OnComponentIsAwaking();

			LoadOrdering();
			
			// PackageID falls back to the GameObject name when it is left empty.
			if (string.IsNullOrEmpty(PackageID)) PackageID = gameObject.name;
		}
		
		#endregion

		#endregion

	}
}
