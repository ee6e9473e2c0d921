/*
 * Loads the lobby's packages and levels, indexes them by ID, and keeps their unlock states in step
 * with the stored user prefs. When the component loads, LoadLobby collects the packages and
 * registers them. Each package can register its levels through OnLevelIsLoadedThroughItsPackage.
 * Trophy links are then wired up. RefreshByUserPrefs merges the stored states with the scene
 * states, keeping the more advanced of each pair, and then runs ReconstructPackagesAndLevels,
 * which unlocks levels by package-type rules. StorePackage and StoreLevel write changes into prefs
 * and rerun that reconstruction, which guards against re-entry. The StoreContinue overloads record
 * where the player resumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Bs
{
    public class BsLobbyInfo : LoadableComponent
    {
        public string LobbyID;

        public string FirstPackageID;

        public BsPackageInfo[] Packages = new BsPackageInfo[0];
        /// <summary>
        /// Filled only in LoadLobby; a duplicate PackageID throws instead of overwriting the
        /// earlier package.
        /// </summary>
        private Dictionary<string, BsPackageInfo> mPackagesByID = new Dictionary<string, BsPackageInfo>();

        /// <summary>
        /// Filled only through OnLevelIsLoadedThroughItsPackage; a duplicate LevelID throws.
        /// </summary>
        private Dictionary<string, BsLevelInfo> mLevelsByID = new Dictionary<string, BsLevelInfo>();
        /// <summary>
        /// Snapshot of mLevelsByID taken in LoadLobby after the package loop, so a level registered
        /// later does not appear in Levels.
        /// </summary>
        private BsLevelInfo[] mLevels = new BsLevelInfo[0];
        /// <summary>
        /// StoreLevel appends a level here each time it leaves Locked for a loaded state; the list
        /// is cleared on load and at the end of RefreshByUserPrefs.
        /// </summary>
        private List<BsLevelInfo> mNewlyUnlockedLevels = new List<BsLevelInfo>();

        /// <summary>
        /// Reset to FirstStart by LoadLobby and overwritten from the user level prefs by
        /// RefreshByUserPrefs.
        /// </summary>
        public ContinueSelections ContinueSelection { get; set; }
        public enum ContinueSelections
        {
            // In the zero id don't put an encouraging name for a level, because it is used when a game is being played initially,
            //  when player clicked on the (Re)start button from a main menu
            FirstStart,

            // Levels are separated on several lines and scroll, to show several levels at the same time
            Level,
            // Just change the level with a single tap, the level occupies whole page
            Lobby,
            // Use when a single package is zoomed and tapping lets you play the chosen level exclusively
            LobbyZoomed,
        }

        public string CurrentPackageID { get; set; } // Displayed onto the top
        /// <summary>
        /// The getter resolves the ID on every call, so an unknown or empty ID reads as null; the
        /// setter ignores null, so the ID cannot be cleared through this property.
        /// </summary>
        public BsPackageInfo CurrentPackage { get { return GetPackage(CurrentPackageID); } set { if (value == null) return; CurrentPackageID = value.PackageID; } }
        /// <summary>
        /// This and the next two properties forward to the current package and return null when
        /// CurrentPackageID does not resolve.
        /// </summary>
        public BsLevelInfo CurrentLevel { get { var package = this.CurrentPackage; return (package == null) ? null : package.CurrentLevel; } }
        public BsLevelInfo FirstLevelInPackage { get { var package = this.CurrentPackage; return (package == null) ? null : package.FirstLevel; } }
        public BsLevelInfo NextLevelInPackage { get { var package = this.CurrentPackage; return (package == null) ? null : package.NextLevel; } }

        public bool IsLoaded { get; private set; }

		/// <summary>
		/// The order follows the dictionary's enumeration, not the order of packages or of levels
		/// inside them.
		/// </summary>
		public BsLevelInfo[] Levels
        {
			get { return mLevels; }
		}


		private void LoadLobby()
        {
			this.LoadComponent();

			// Packages assigned in the inspector take priority; child components are searched only
			// when the array is empty.
			if (Packages.Length <= 0)
				Packages = Toolkit.GetDirectChildren<BsPackageInfo>(this, true, true);

			var packagesList = new List<BsPackageInfo>();
			// Package order here defines the order used by GetPackageIndex, NextPackage,
			// RefreshCurrentPackage and the trophy wiring below.
			for (int packageIndex = 0; packageIndex < Packages.Length; packageIndex++)
            {
				var package = Packages[packageIndex];
				package.LoadComponent();

                // Can NOT assume IDs stay intact, because they can be empty and assigned every time game starts,
                //  UNLESS they are loaded from Player Prefs like user IDs, but not now
                if (mPackagesByID.ContainsKey(package.PackageID))
                    throw new UnityException("This package ID is already loaded:" + package.PackageID);

				// The package is indexed before LoadIntoLobby, so GetPackage can already find it
				// during that call; its trophy flags are cleared here and recomputed below.
				mPackagesByID.Add(package.PackageID, package);
                package.LoadIntoLobby(this);
                package.HasTrophyLevels = false;
                package.TrophyLevelsFirstPackage = null;
                packagesList.Add(package);
            }

			Packages = packagesList.ToArray();

			// To represent levels holder to an array
			var levelsCollection = mLevelsByID.Values;
			// Copied only after every package has loaded, so levels registered during
			// LoadIntoLobby are included.
			mLevels = new BsLevelInfo[levelsCollection.Count];
			levelsCollection.CopyTo(mLevels, 0);


            // Have to disaster-proof: trophy to bonus re-calc 
            foreach (var package in Packages)
            {
                // Only levels of Trophy-type packages count. A dangling TrophyPackageID is
                // cleared. Otherwise the referenced package is flagged and remembers the first
                // Trophy package, in Packages order, that points at it.
                foreach (var level in package.Levels)
                {
                    if ((package.Type == BsPackageInfo.Types.Trophy) && !String.IsNullOrEmpty(level.TrophyPackageID))
                    {
                        var trophyPackage = GetPackage(level.TrophyPackageID);
                        if (trophyPackage == null)
                        {
                            level.TrophyPackageID = null;
                        }
                        else
                        {
                            trophyPackage.HasTrophyLevels = true;
                            if (trophyPackage.TrophyLevelsFirstPackage == null)
                                trophyPackage.TrophyLevelsFirstPackage = package;
                        }
                    }
                }
            }

            // An empty or unknown FirstPackageID falls back to the first package; with no packages
            // it stays as it was.
            var firstPackage = GetPackage(this.FirstPackageID);
            if (firstPackage == null && Packages.Length > 0)
                this.FirstPackageID = Packages[0].PackageID;

            // These resets leave the lobby with no current package and no pending reconstruction
            // until prefs are applied.
            this.ContinueSelection = ContinueSelections.FirstStart;
            this.CurrentPackageID = null;
            this.mNewlyUnlockedLevels.Clear();
            this.isReconstructing = false;
            this.isReconstructingAgain = false;

            IsLoaded = true;
        }

        /// <summary>
        /// Works when manager is made with new user prefs, applying legacy and current states of packages
        /// </summary>
        public void RefreshCurrentPackage(bool isForcedToRefreshed = false)
        {
            //-------------------------- In case package might have been moved from scene
            var currentPackage = GetPackage(CurrentPackageID);
            // Runs only when the current ID does not resolve or when forced. Packages in NotLoaded
            // state and the MyPhotos package are skipped. The first package with a playable,
            // uncompleted level wins. Failing that, the last non-Locked package is used, then the
            // first Locked one, then FirstPackageID. Example: A Completed, B Completed, C Locked
            // with nothing left to play gives B. A LockedNew package counts as non-Locked here.
            if (currentPackage == null || isForcedToRefreshed)
            {
                BsPackageInfo packageInfoLast = null;
                BsPackageInfo packageInfoFirstLocked = null;
                for (int i = 0; i < Packages.Length; i++)
                {
                    BsPackageInfo package = Packages[i];
                    if (package.State == BsPackageInfo.States.NotLoaded)
                        continue;

                    // Since My Photos has index 0 (zero), have to exclude it from set and testing conditions
                    if (package.Type == BsPackageInfo.Types.MyPhotos)
                        continue;

                    // Has to pick only not completed levels
                    var isLevelPlayableAndUncompleted = package.IsAnyLevelPlayableAndUncompleted();
                    if (isLevelPlayableAndUncompleted)
                    {
                        CurrentPackageID = package.PackageID;
                        return;
                    }

                    if (package.State == BsPackageInfo.States.Locked)
                    {
                        if (packageInfoFirstLocked == null)
                            packageInfoFirstLocked = package;
                    }
                    else
                        packageInfoLast = package;
                }

                // Automatically picks the last ...
                if (packageInfoLast != null)
                    CurrentPackageID = packageInfoLast.PackageID;
                // ... but fallback to the first locked
                else if (packageInfoFirstLocked != null)
                    CurrentPackageID = packageInfoFirstLocked.PackageID;
                else
                    CurrentPackageID = FirstPackageID;
            }
        }

        /// <summary>
        /// isPlayableOnly and isForced are passed unchanged to each package's own
        /// RefreshCurrentLevel.
        /// </summary>
        public void RefreshCurrentLevelsInPackages(bool isPlayableOnly, bool isForced = false)
        {
            foreach (var package in Packages)
                package.RefreshCurrentLevel(isPlayableOnly, isForced);
        }

        /// <summary>
        /// Reads the prefs and user prefs once; the user level prefs hold the continue position.
        /// </summary>
        public void RefreshByUserPrefs()
        {
            var currentPrefs = BsPersistenceGlobals.CurrentPrefs;
            var currentUserPrefs = BsPersistenceGlobals.CurrentUserPrefs;
            var currentUserLevelPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;

            //----------------- Importing all package IDs, states and continuing package

            foreach (var packageInfo in this.Packages)
            {
                // Packages that have no stored record are left with their scene state.
                var userPackageInfo = currentUserPrefs.SeekPackageInfo(packageInfo.PackageID);
                if (userPackageInfo == null)
                    // Ignoring error situation when user prefs are undefined
                    continue;

                // A NotLoaded record means nothing has been stored yet, so the record is seeded
                // from the scene instead of being applied to it.
                if (userPackageInfo.State == BsPackageInfo.States.NotLoaded)
                {
                    userPackageInfo.State = packageInfo.State;
                    userPackageInfo.LastLevelID = packageInfo.CurrentLevelID;
                    currentPrefs.SetDirty();

                    continue;
                }

				//-------------------------- In case package might have been moved from scene
                if (packageInfo.GetLevel(userPackageInfo.LastLevelID) != null)
					packageInfo.CurrentLevelID = userPackageInfo.LastLevelID;

				// The stored state is applied to the scene unless the scene is further along.
				// Example: stored Locked with scene Playable writes Playable into prefs and keeps
				// the scene as is. Stored Completed with scene Playable makes the scene Completed.
				switch (userPackageInfo.State)
				{
					case BsPackageInfo.States.Locked:
					case BsPackageInfo.States.LockedNew:
						switch (packageInfo.State)
						{
							case BsPackageInfo.States.Playable:
							case BsPackageInfo.States.Completed:
								userPackageInfo.State = packageInfo.State;
                                currentPrefs.SetDirty();
                                // This continue moves to the next package, skipping the assignment
                                // from prefs below.
                                continue;
						}
						break;

					case BsPackageInfo.States.Playable:
						if (packageInfo.State == BsPackageInfo.States.Completed)
						{
							userPackageInfo.State = packageInfo.State;
                            currentPrefs.SetDirty();
                            continue;
						}
						break;
				}


				// Reached only when the scene state is not ahead of the stored one, so the stored
				// state wins.
				packageInfo.State = userPackageInfo.State;
			}

            //----------------- Importing all level IDs and states

            foreach (var levelInfo in this.Levels)
            {
                var userLevelInfo = currentUserPrefs.SeekLevelInfo(levelInfo.LevelID);
                if (userLevelInfo == null)
                    continue;

                // As with packages, a NotLoaded record is seeded from the scene rather than
                // applied.
                if (userLevelInfo.State == BsLevelInfo.States.NotLoaded)
                {
                    userLevelInfo.State = levelInfo.State;
                    currentPrefs.SetDirty();

                    continue;
                }

                // Progress order is Locked, then NotPlayed, then Played, then Completed. Whichever
                // of the two states is later wins, and the prefs are updated when the scene is
                // ahead.
                switch (userLevelInfo.State)
                {
                    case BsLevelInfo.States.Locked:
                        switch (levelInfo.State)
                        {
                            case BsLevelInfo.States.NotPlayed:
                            case BsLevelInfo.States.Played:
                            case BsLevelInfo.States.Completed:
                                userLevelInfo.State = levelInfo.State;
                                currentPrefs.SetDirty();
                                continue;
                        }
                        break;

                    case BsLevelInfo.States.NotPlayed:
                        if ((levelInfo.State == BsLevelInfo.States.Played) || (levelInfo.State == BsLevelInfo.States.Completed))
                        {
                            userLevelInfo.State = levelInfo.State;
                            currentPrefs.SetDirty();
                            continue;
                        }
                        break;

                    case BsLevelInfo.States.Played:
                        if (levelInfo.State == BsLevelInfo.States.Completed)
                        {
                            userLevelInfo.State = levelInfo.State;
                            currentPrefs.SetDirty();
                            continue;
                        }
                        break;
                }

                levelInfo.State = userLevelInfo.State;
            }

            //----------------- Importing continuing package and level

            var lastPackage = GetPackage(currentUserLevelPrefs.LastPackageID);
            // A known last package becomes current. Otherwise the stored ID is overwritten with
            // the current one, which can be null at this point.
            if (lastPackage != null)
                this.CurrentPackageID = currentUserLevelPrefs.LastPackageID;
            else if (currentUserLevelPrefs.LastPackageID != this.CurrentPackageID)
            {
                currentUserLevelPrefs.LastPackageID = this.CurrentPackageID;
                currentPrefs.SetDirty();
            }

            // A stored level is applied only when it belongs to the restored last package. An
            // unknown level ID is replaced by that package's current level. A known level from
            // another package changes nothing.
            var currentLevel = GetLevel(currentUserLevelPrefs.LastLevelID);
            if (currentLevel != null)
            {
                if ((lastPackage != null) && (lastPackage == currentLevel.Package))
                    lastPackage.CurrentLevelID = currentUserLevelPrefs.LastLevelID;
            }
            else if ((lastPackage != null) && (currentUserLevelPrefs.LastLevelID != lastPackage.CurrentLevelID))
            {
                currentUserLevelPrefs.LastLevelID = lastPackage.CurrentLevelID;
                currentPrefs.SetDirty();
            }

            // Setting a player to continue from last position
            this.ContinueSelection = currentUserLevelPrefs.ContinueSelection;

            // Saved before reconstruction. ReconstructPackagesAndLevels saves again after its own
            // changes.
            currentPrefs.Save();

            //------- Refresh the whole sub-processed packages, re-build the sub-processed levels

            this.mNewlyUnlockedLevels.Clear();
            // Unlocks are recomputed from the merged states and then the current package and
            // levels are picked again.
            ReconstructPackagesAndLevels();
        }

        /// <summary>
        /// To display some package and some level
        /// </summary>
        public void SetDisplayState()
        {
            // Copies the logical states into the displayed states for every package and every
            // lobby level.
            foreach (var package in this.Packages)
            {
                package.DisplayedState = package.State;
                foreach (var level in this.Levels)
                {
                    level.DisplayedState = level.State;
                }
            }
        }
        

        #region Decraped
        private void ClearNewlyUnlockedLevels()
        {
            mNewlyUnlockedLevels.Clear();
        }

        private List<BsLevelInfo> GetNewlyUnlockedLevels()
        {
            return mNewlyUnlockedLevels;
        }
        #endregion

        #region Legacy lis
        /// <summary>
        /// Set while a reconstruction pass runs; StorePackage and StoreLevel call back into
        /// ReconstructPackagesAndLevels, and those nested calls only set isReconstructingAgain.
        /// </summary>
        private bool isReconstructing;
        /// <summary>
        /// Set when a nested call was absorbed, so the outer loop runs another pass to see the
        /// newly stored states.
        /// </summary>
        private bool isReconstructingAgain;
        /// <summary>
        /// Applies unlock rules repeatedly, capped at 100 passes, until a pass stores nothing new.
        /// Locked Category packages become Playable. Every level of a Completed package becomes
        /// Completed. A Locked level stays locked in Subscription packages and in still-locked
        /// packages. It is unlocked in Category and MyPhotos packages, and in Greetings packages
        /// only below GreetingsUnlockedLevelNumber. Trophy-linked levels wait until their trophy
        /// package is Completed with all levels completed.
        /// </summary>
        public void ReconstructPackagesAndLevels()
        {
            if (isReconstructing)
            {
                // That will allow to avoid accidentally falling into the infinite loop case
                isReconstructingAgain = true;
                return;
            }
            isReconstructing = true;

            // To avoid very annoying accidental infinite loop
            for (int loopSafety = 100; loopSafety > 0; loopSafety--) { 

            // Have to clear a flag, which denotes the first attempt to start reconstruction
            isReconstructingAgain = false;
            foreach (var package in Packages) {

                // StorePackage here reenters this method, which only sets isReconstructingAgain,
                // so the loop makes one more pass.
                if (package.Type == BsPackageInfo.Types.Category)
                {
                    if ((package.State == BsPackageInfo.States.Locked) || (package.State == BsPackageInfo.States.LockedNew))
                    {
                        package.State = BsPackageInfo.States.Playable;
                        StorePackage(package);
                    }
                }

				for (int levelIndex = 0; levelIndex < package.Levels.Length; levelIndex++)
				{
                    var level = package.Levels[levelIndex];

					// Levels that never loaded are left out of every rule.
					if (level.State == BsLevelInfo.States.NotLoaded)
						continue;

                    // So that all levels would be completed for the completed packages
                    if ((package.State == BsPackageInfo.States.Completed) && (level.State != BsLevelInfo.States.Completed))
                        StoreLevel(level, BsLevelInfo.States.Completed);

                    else if (level.State == BsLevelInfo.States.Locked)
                    {
						// Subscription levels are never unlocked here.
						if (package.Type == BsPackageInfo.Types.Subscription)
							continue;

						if (package.Type == BsPackageInfo.Types.Category || package.Type == BsPackageInfo.Types.MyPhotos)
						{
							if (level.State == BsLevelInfo.States.Locked)
								StoreLevel(level, BsLevelInfo.States.NotPlayed);
						}

						if (package.Type == BsPackageInfo.Types.Greetings)
						{
							// Index-based unlock: if GreetingsUnlockedLevelNumber were 3, indices
							// 0 to 2 would be unlocked and the rest stay locked. The package state
							// plays no part.
							if (levelIndex < BsGameInfo.GreetingsUnlockedLevelNumber)
								StoreLevel(level, BsLevelInfo.States.NotPlayed);
							continue;
						}
						else if (package.Type == BsPackageInfo.Types.Trophy && (!String.IsNullOrEmpty(level.TrophyPackageID)))
                        {
                            var trophyPackage = GetPackage(level.TrophyPackageID);
                            // A dangling trophy reference is cleared and the level then falls
                            // through to the ordinary package-lock check.
                            if (trophyPackage == null)
                                level.TrophyPackageID = null;
                            else if (trophyPackage.State != BsPackageInfo.States.Completed || !trophyPackage.AreAllLevelsCompleted())
                                continue;    // Here we just continue running through all package levels, but don't save
                        }

                        // Levels of Locked or LockedNew packages stay locked.
                        if ((package.State == BsPackageInfo.States.Locked) || (package.State == BsPackageInfo.States.LockedNew))
                            continue;

                        StoreLevel(level, BsLevelInfo.States.NotPlayed);
                    }
                }
            }
            // Leaves the loop once a full pass triggered no nested store; after 100 passes it
            // stops anyway.
            if (isReconstructingAgain == false)
                break;    //  from the safety loop

        }

            // Cleared before the refresh calls, so any store they trigger runs a full
            // reconstruction rather than being absorbed.
            isReconstructing = false;

            // Current levels are chosen among playable ones only; RefreshCurrentPackage without
            // force changes nothing while the current ID still resolves.
            RefreshCurrentLevelsInPackages(true);
            RefreshCurrentPackage();

            BsPersistenceGlobals.CurrentPrefs.Save();
        }

        /// <summary>
        /// An unchanged state returns early, so no prefs are written and no reconstruction starts.
        /// </summary>
        public void StorePackage(BsPackageInfo packageInfo, BsPackageInfo.States newState)
        {
            if (packageInfo == null)
                return;

            // To avoid additional state change after the change of level states
            if (packageInfo.State == newState)
                return;
            packageInfo.State = newState;

            // To write a player prefs immediately after unlock
            this.StorePackage(packageInfo);
        }

        /// <summary>
        /// Copies the package state and current level into its prefs record and marks prefs dirty,
        /// then reconstructs. A missing record or an unchanged record stops early.
        /// </summary>
        public void StorePackage(BsPackageInfo packageInfo)
        {
            if (packageInfo == null)
                return;

            var currentUserPrefs = BsPersistenceGlobals.CurrentUserPrefs;
            var userPackageInfo = currentUserPrefs.SeekPackageInfo(packageInfo.PackageID);
            if (userPackageInfo == null)
                return;

            // To avoid any need on re-saving the game
            if ((userPackageInfo.State == packageInfo.State) && (userPackageInfo.LastLevelID == packageInfo.CurrentLevelID))
                return;

            userPackageInfo.State = packageInfo.State;
            userPackageInfo.LastLevelID = packageInfo.CurrentLevelID;
            BsPersistenceGlobals.CurrentPrefs.SetDirty();

            ReconstructPackagesAndLevels();
        }


        /// <summary>
        /// Only a change from Locked to a loaded, unlocked state is recorded in
        /// mNewlyUnlockedLevels.
        /// </summary>
        public void StoreLevel(BsLevelInfo levelInfo, BsLevelInfo.States newState)
        {
            if (levelInfo == null)
                return;

            // To avoid additional state change after the change of level states
            if (levelInfo.State == newState)
                return;

            var oldState = levelInfo.State;
            levelInfo.State = newState;

            // To indicate the levels state actual change
            if ((oldState == BsLevelInfo.States.Locked) && (levelInfo.State != BsLevelInfo.States.Locked) && (levelInfo.State != BsLevelInfo.States.NotLoaded))
                mNewlyUnlockedLevels.Add(levelInfo);

            // To write a player prefs immediately after unlock
            this.StoreLevel(levelInfo);
        }
        
        /// <summary>
        /// Writes only the level state into prefs. An unchanged state or a missing record returns
        /// before reconstruction.
        /// </summary>
        public void StoreLevel(BsLevelInfo levelInfo)
        {
            if (levelInfo == null)
                return;

            var currentUserPrefs = BsPersistenceGlobals.CurrentUserPrefs;
            var userLevelInfo = currentUserPrefs.SeekLevelInfo(levelInfo.LevelID);
            if (userLevelInfo == null)
                return;

            // To avoid any need on re-saving the game
            if (userLevelInfo.State == levelInfo.State)
                return;

            userLevelInfo.State = levelInfo.State;
            BsPersistenceGlobals.CurrentPrefs.SetDirty();

            ReconstructPackagesAndLevels();
        }

        /// <summary>
        /// Skips work only when the selection is unchanged and the given level is already current;
        /// with a null level it always writes. The package is persisted through StorePackage, which
        /// can reconstruct. The continue data is only marked dirty, not saved.
        /// </summary>
        public void StoreContinue(BsLobbyInfo.ContinueSelections newContinueSelection, BsLevelInfo levelInfo = null)
        {
            var currentUserPrefs = BsPersistenceGlobals.CurrentUserPrefs;
            var currentUserLevelPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;

            // To avoid any need on re-saving the game
            if ((newContinueSelection == this.ContinueSelection) && (levelInfo != null) && (this.CurrentLevel == levelInfo))
                return;

            this.ContinueSelection = newContinueSelection;

            if ((levelInfo != null) && (levelInfo.Package != null))
            {
                this.CurrentPackageID = levelInfo.Package.PackageID;
                levelInfo.Package.CurrentLevelID = levelInfo.LevelID;

                this.StorePackage(levelInfo.Package);
            }

            currentUserLevelPrefs.ContinueSelection = newContinueSelection;

            if ((levelInfo != null) && (levelInfo.Package != null))
            {
                currentUserLevelPrefs.LastLevelID = levelInfo.LevelID;
                currentUserLevelPrefs.LastPackageID = levelInfo.Package.PackageID;
            }

            BsPersistenceGlobals.CurrentPrefs.SetDirty();
        }

        /// <summary>
        /// Unlike the level overload, LastLevelID is taken from the package's own current level,
        /// and StorePackage is not called.
        /// </summary>
        public void StoreContinue(BsLobbyInfo.ContinueSelections newContinueSelection, BsPackageInfo packageInfo)
        {
            var currentUserPrefs = BsPersistenceGlobals.CurrentUserPrefs;
            var currentUserLevelPrefs = BsPersistenceGlobals.CurrentUserLevelPrefs;

            // To avoid any need on re-saving the game
            if ((newContinueSelection == this.ContinueSelection) && (packageInfo != null) && (this.CurrentPackage == packageInfo))
                return;

            this.ContinueSelection = newContinueSelection;

            if (packageInfo != null)
            {
                this.CurrentPackageID = packageInfo.PackageID;
            }

            currentUserLevelPrefs.ContinueSelection = newContinueSelection;

            if (packageInfo != null)
            {
                currentUserLevelPrefs.LastPackageID = packageInfo.PackageID;
                currentUserLevelPrefs.LastLevelID = packageInfo.CurrentLevelID;
            }

            BsPersistenceGlobals.CurrentPrefs.SetDirty();
        }

        /// <summary>
        /// forced selects SaveForced on the current prefs; otherwise their normal Save runs.
        /// </summary>
        public void Save(bool forced = false)
        {
			if (forced)
                BsPersistenceGlobals.CurrentPrefs.SaveForced();
            else
				BsPersistenceGlobals.CurrentPrefs.Save();
		}
        #endregion

        /// <summary>
        /// Null or empty IDs return null without a lookup.
        /// </summary>
        public BsPackageInfo GetPackage(string packageID)
        {
			if (String.IsNullOrEmpty(packageID))
				return null;

			BsPackageInfo package;
			if (mPackagesByID.TryGetValue(packageID, out package))
				return package;

			return null;
		}

		/// <summary>
		/// Linear search in Packages order; -1 for an empty or unknown ID.
		/// </summary>
		public int GetPackageIndex(string packageID)
		{
			if (String.IsNullOrEmpty(packageID))
				return -1;

			for (int i = 0; i < Packages.Length; i++)
			{
				BsPackageInfo package = Packages[i];
				if (package.PackageID == packageID)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns null for an empty ID, an unknown ID, or the last package; there is no
		/// wrap-around.
		/// </summary>
		public BsPackageInfo NextPackage(string packageID)
		{
			if (String.IsNullOrEmpty(packageID))
				return null;

			for (int i = 0; i < Packages.Length; i++)
			{
				BsPackageInfo package = Packages[i];

				if (package.PackageID == packageID)
				{
					int nextIndex = i + 1;

					if (nextIndex >= Packages.Length)
						return null;

					return Packages[nextIndex];
				}
			}

			return null;
		}

		/// <summary>
		/// A null level is ignored; a second level with the same ID throws.
		/// </summary>
		public void OnLevelIsLoadedThroughItsPackage(BsLevelInfo level)
        {
            if (level == null)
                return;

			if (mLevelsByID.ContainsKey(level.LevelID))
                throw new UnityException("This level ID is already loaded:" + level.LevelID);

			mLevelsByID.Add(level.LevelID, level);
        }

        public BsLevelInfo GetLevel(string levelID)
		{
			if (String.IsNullOrEmpty(levelID))
				return null;

            BsLevelInfo level;
            if (mLevelsByID.TryGetValue(levelID, out level))
				return level;

			return null;
		}

        /// <summary>
        /// The lobby is built only after the base load has finished.
        /// </summary>
        protected override void OnComponentIsLoaded()
        {
            base.OnComponentIsLoaded();
            this.LoadLobby();
        }
    }
}
