/*
 * Keeps a player's settings, users, levels and per-level snapshots in Unity PlayerPrefs as a tree
 * of prefs objects. PersistencePrefs is the root: it owns a dirty flag, an update counter, a
 * current-user cache and, through virtual hooks that a subclass overrides, the default user, the
 * user array and the level array. Save runs only when dirty, writes a validity marker, calls
 * OnPrefsIsSaving down the tree with per-node key prefixes and then flushes. Load checks that
 * marker and walks the tree the same way with OnPrefsIsLoading. Changes made lower in the tree
 * mark the root dirty, either directly or through PersistenceGlobals.CurrentPrefs.
 */
namespace Union.Common
{
    using UnityEngine;

    using System.Collections.Generic;

    /// <summary>
    /// Serializable record naming a purchaser; IsEnabled starts true, so a new entry counts as
    /// enabled until it is cleared.
    /// </summary>
    [System.Serializable]
    public class PersistencePurchaserProduct
    {
        public string PurchaserName;
        public bool IsEnabled = true;
    }

    /// <summary>
    /// Base of every prefs node. The Save and Load helpers map values onto PlayerPrefs keys, and
    /// the two virtual hooks are where subclasses write and read their own fields under the key
    /// prefix they are handed.
    /// </summary>
    [System.Serializable]
    public class PersistencePrefsCore
    {
        public PersistencePrefsCore()
        {
            ;
        }

        public virtual void OnPrefsIsSaving(string prefix)
        {
        }

        public virtual void OnPrefsIsLoading(string prefix)
        {
        }

        /// <summary>
        /// Null or empty values delete the key instead of storing an empty string, so a later
        /// LoadString of that key returns the caller's default. Example: saving Name as "" and then
        /// loading with default "Level.3" yields "Level.3".
        /// </summary>
        public void SaveString( string name, string value )
        {
            if (string.IsNullOrEmpty(value))
            {
                PlayerPrefs.DeleteKey(name);
            }
            else
            {
                PlayerPrefs.SetString(name, value);
            }
        }

        public void SaveFloat(string name, float value)
        {
            PlayerPrefs.SetFloat(name, value);
        }

        public void SaveInt(string name, int value)
        {
            PlayerPrefs.SetInt(name, value);
        }

        /// <summary>
        /// Stored as the int 0 or 1; LoadBool treats any stored value above zero as true.
        /// </summary>
        public void SaveBool(string name, bool value)
        {
            PlayerPrefs.SetInt(name, (value == false) ? 0 : 1);
        }

        /// <summary>
        /// When Toolkit yields null or empty text, SaveString removes the key rather than writing
        /// it.
        /// </summary>
        public void SaveArray<T>(string name, T[] values)
        {
            string text = Toolkit.ToString<T>(values, true, false );

            SaveString(name, text);
        }

        public string LoadString( string name, string defaultValue )
        {
            return PlayerPrefs.GetString(name, defaultValue);
        }

        public float LoadFloat(string name, float defaultValue)
        {
            return PlayerPrefs.GetFloat(name, defaultValue);
        }

        public int LoadInt(string name, int defaultValue)
        {
            return PlayerPrefs.GetInt(name, defaultValue);
        }

        public bool LoadBool(string name, bool defaultValue)
        {
            // The default is encoded the same way, so a missing key returns it unchanged; a stored
            // 0 or a negative value reads as false.
            return (PlayerPrefs.GetInt(name, (defaultValue == false) ? 0 : 1) > 0) ? true : false;
        }

        /// <summary>
        /// A missing key gives null text, which is handed to Toolkit.ParseToArray as it is.
        /// </summary>
        public T[] LoadArray<T>(string name)
        {
            string text = LoadString(name, null);

            return Toolkit.ParseToArray<T>( text, true, false );
        }
    }

    /// <summary>
    /// Root node that owns the dirty flag, the update counter and the current-user cache. The base
    /// hooks for DefaultUser, Users and Levels return null, so a subclass has to override them
    /// before any of these members can be used.
    /// </summary>
    [System.Serializable]
    public class PersistencePrefs : PersistencePrefsCore
    {
        /// <summary>
        /// SeekUser(string) maps this name to DefaultUser instead of searching for or creating a
        /// user.
        /// </summary>
        public static string DefaultUserName = "%DefaultUser%";

        [ReadOnly]
        public int CurrentUserIndex = 0;

        public int FirstLevelIndex = 0;

        /// <summary>
        /// Prepended to the marker, CurrentUserIndex, FirstUserName and count keys; per-user and
        /// per-level keys are written without it.
        /// </summary>
        public string RootPrefix = string.Empty;

        public string FirstUserName = "Player";

        /// <summary>
        /// Starts at -1 and is raised by SetDirty, ChangeUpdateCounter, Save and Load, so a reader
        /// that keeps the last value it saw can notice any of those events.
        /// </summary>
        int mUpdateCounter = -1;

        /// <summary>
        /// Starts true, so the first Save writes even if nothing has changed; Save and Load clear
        /// it.
        /// </summary>
        bool mIsDirty = true;

        /// <summary>
        /// Cache for GetCurrentUser, valid only while its Index equals CurrentUserIndex; resizing,
        /// clearing and loading reset it to null.
        /// </summary>
        PersistenceUserPrefs mCurrentUser;

        public PersistencePrefs()
        {
            ;
        }

        public bool IsAnySaved 
        {
            get { return CheckAnySaved(); }
        }

        public bool IsDirty
        {
            get { return mIsDirty; }
        }

        public int UpdateCounter
        {
            get { return mUpdateCounter; }
        }

        public PersistenceUserPrefs DefaultUser
        {
            get { return OnGettingDefaultUser(); }
        }

        public PersistenceUserPrefs CurrentUser
        {
            get { return GetCurrentUser(); }
            set { SetCurrentUser(value); }
        }

        public PersistenceUserPrefs[] Users
        {
            get { return OnGettingUsers(); }
        }

        public int UsersNumber
        {
            get { return Users.Length; }
        }

        public PersistenceLevelPrefs[] Levels
        {
            get { return OnGettingLevel(); }
        }

        public int LevelsNumber
        {
            get { return Levels.Length; }
        }

        /// <summary>
        /// Keeps the array length, names and indices but resets every other field to the default
        /// user's values. The old objects are replaced, so references held elsewhere no longer
        /// point into the array.
        /// </summary>
        public void ClearAllUsersPrefs()
        {
            PersistenceUserPrefs[] users = Users;

            for (int i = 0; i < users.Length; ++i)
            {
                string oldUserName = users[i].Name;

                // MemberwiseClone is shallow, so any reference-type fields a subclass adds are
                // shared with DefaultUser.
                PersistenceUserPrefs user = (PersistenceUserPrefs)DefaultUser.Clone();    // New clear Prefs
                user.Name = oldUserName;
                user.Index = i;

                users[i] = user;
            }

            mCurrentUser = null;

            SetDirty();
        }

        public void DeleteAllUsers()
        {
            // Wipes every PlayerPrefs key and the in-memory prefs, then shrinks the user array to
            // empty.
            DeleteStoredDatas();

            ResizeUsers(0);
        }

        public PersistenceUserPrefs SeekUser(int userIndex)
        {
            // A negative index means append: it becomes the current length, so the next branch
            // grows the array by one. Example: with 3 users, -1 becomes index 3, ResizeUsers(4)
            // runs, and the new Users[3] is returned.
            if (userIndex < 0 ) userIndex = Users.Length;

            if ( userIndex < Users.Length )
            {
                return Users[userIndex];
            }
            else
            {
                // Growing fills every gap, not just the requested slot: index 5 with 2 users
                // creates users 2 through 5.
                ResizeUsers(userIndex + 1);

                return Users[userIndex];
            }
        }

        public PersistenceUserPrefs SeekUser(string userName)
        {
            // Null or empty names return null without creating anything.
            if (string.IsNullOrEmpty(userName)) return null;

            if (userName == PersistencePrefs.DefaultUserName) return DefaultUser;

            PersistenceUserPrefs prefs = null;

            foreach (PersistenceUserPrefs user in Users)
            {
                // Null slots are skipped rather than matched.
                if (user == null) continue;

                if (user.Name == userName)
                {
                    prefs = user;

                    break;
                }
            }

            // No match was found, so a new user is appended and named, and the root is marked
            // dirty so the next Save stores it.
            if (prefs == null)
            {
                prefs = SeekUser(-1);

                prefs.Name = userName;

                SetDirty();
            }

            return prefs;
        }

        public void SetCurrentUser(PersistenceUserPrefs user)
        {
            if (user == null) return;

            // Selecting the index that is already current does nothing, so
            // OnRefreshingAsCurrentUser only runs on an actual change.
            if (CurrentUserIndex == user.Index) return;

            CurrentUserIndex = user.Index;

            SetDirty();

            // Dropping the cache makes the next GetCurrentUser look up the user at the new index.
            mCurrentUser = null;

            user.OnRefreshingAsCurrentUser();
        }

        public PersistenceUserPrefs GetCurrentUser()
        {
            // A negative index is repaired to 0 and marked dirty, so the repair is saved.
            if (CurrentUserIndex < 0)
            {
                CurrentUserIndex = 0;

                SetDirty();
            }

            if (mCurrentUser != null )
            {
                if (mCurrentUser.Index == CurrentUserIndex)
                {
                    return mCurrentUser;
                }
                else
                {
                    mCurrentUser = null;
                }
            }

            // SeekUser grows the array when the index is past its end, so a stale or loaded index
            // creates users instead of failing.
            mCurrentUser = SeekUser(CurrentUserIndex);

            return mCurrentUser;
        }

        protected virtual PersistenceUserPrefs OnGettingDefaultUser()
        {
            return null;
        }

        /// <summary>
        /// Relies on OnNewUserPrefs(newLength) replacing the array that Users returns. Old entries
        /// are copied up to the shorter length, extra old entries are dropped, and each new slot
        /// gets a DefaultUser clone carrying its index. Example: resizing 2 users to 4 keeps users
        /// 0 and 1 and adds clones with Index 2 and 3.
        /// </summary>
        public void ResizeUsers(int newLength)
        {
            // The cache is cleared even when the length does not change.
            mCurrentUser = null;

            // An unchanged length returns early, so null slots in an existing array stay null;
            // OnPrefsIsLoading fills those itself.
            if (Users.Length == newLength) return;

            PersistenceUserPrefs[] oldValues = Users;

            OnNewUserPrefs(newLength);

            PersistenceUserPrefs[] newValues = Users;

            for (int i = 0; i < newValues.Length && i < oldValues.Length; ++i)
            {
                newValues[i] = oldValues[i];
            }

            for (int i = oldValues.Length; i < newValues.Length; ++i)
            {
                PersistenceUserPrefs user = (PersistenceUserPrefs)DefaultUser.Clone();
                user.Index = i;

                Users[i] = user;
            }

            SetDirty();
        }

        protected virtual void OnNewUserPrefs(int newLength)
        {
        }

        protected virtual PersistenceUserPrefs[] OnGettingUsers()
        {
            return null;
        }

        /// <summary>
        /// Calls each level's clearing hook; the base hook only gives unnamed levels the name
        /// "Level.&lt;Index&gt;".
        /// </summary>
        public void ClearAllLevelsPrefs()
        {
            foreach (PersistenceLevelPrefs level in Levels)
            {
                level.OnLevelIsClearing();
            }

            SetDirty();
        }

        public void DeleteAllLevels()
        {
            DeleteStoredDatas();

            ResizeLevels(0);
        }

        public PersistenceLevelPrefs SeekLevel(int levelIndex)
        {
            // Negative indices return null, and larger ones grow the array, so SeekLevel(7) with 3
            // levels creates levels 3 through 7.
            if (levelIndex < 0) return null;

            if( levelIndex >= Levels.Length )
            {
                ResizeLevels(levelIndex + 1);
            }

            return Levels[levelIndex];
        }

        public PersistenceLevelPrefs SeekLevel(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            // Find a free space..
            PersistenceLevelPrefs freeLevel = null;

            // A slot is free when its Name is null or empty. An exact name match returns at once;
            // otherwise the last free slot found is used. Example: with names A, empty, B, empty,
            // a request for C takes slot 3.
            foreach (PersistenceLevelPrefs level in Levels)
            {
                if (string.IsNullOrEmpty(level.Name))
                {
                    freeLevel = level;
                }
                else if (name == level.Name)
                {
                    return level;
                }
            }

            if (freeLevel != null)
            {
                freeLevel.Name = name;

                // Name is set first, so the base clearing hook leaves it alone; overrides can
                // reset their own data here.
                freeLevel.OnLevelIsClearing();

                SetDirty();

                return freeLevel;
            }

            // Make new space..
            int index = Levels.Length;

            // New levels come out of ResizeLevels already named "Level.<index>" by
            // OnLevelIsClearing; the requested name then replaces that.
            ResizeLevels(index + 1);

            PersistenceLevelPrefs newLevel = Levels[index];

            newLevel.Name = name;

            SetDirty();

            return newLevel;
        }

        /// <summary>
        /// Uses the same copy-and-fill scheme as ResizeUsers, but new entries come from the
        /// OnNewLevelPrefs() factory and get their Index and a default name. Unlike ResizeUsers, it
        /// neither clears a cache nor calls SetDirty.
        /// </summary>
        public void ResizeLevels(int newLength)
        {
            if (Levels.Length == newLength) return;

            PersistenceLevelPrefs[] oldValues = Levels;

            OnNewLevelPrefs(newLength);

            PersistenceLevelPrefs[] newValues = Levels;

            for (int i = 0; i < newValues.Length && i < oldValues.Length; ++i)
            {
                newValues[i] = oldValues[i];
            }

            for (int i = oldValues.Length; i < newValues.Length; ++i)
            {
                // The result is dereferenced at once, so the factory has to return an object; the
                // base version returns null.
                PersistenceLevelPrefs level = OnNewLevelPrefs();

                newValues[i] = level;

                level.Index = i;

                level.OnLevelIsClearing();
            }
        }

        protected virtual void OnNewLevelPrefs(int newLength)
        {
        }

        protected virtual PersistenceLevelPrefs OnNewLevelPrefs()
        {
            return null;
        }

        protected virtual PersistenceLevelPrefs[] OnGettingLevel()
        {
            return null;
        }

        /// <summary>
        /// Unlike SetDirty, this leaves mIsDirty untouched, so Save still skips if nothing else has
        /// marked the prefs dirty.
        /// </summary>
        public void ChangeUpdateCounter()
        {
            ++mUpdateCounter;
        }

        public void SetDirty()
        {
            mIsDirty = true;

            ++mUpdateCounter;
        }

        /// <summary>
        /// PlayerPrefs.DeleteAll removes every key the app has stored, not only the keys under
        /// RootPrefix.
        /// </summary>
        public static void DeleteStoredDatasFromPlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Memory is reset after the wipe and marked dirty; nothing is written until Save runs.
        /// </summary>
        public void DeleteStoredDatas()
        {
            DeleteStoredDatasFromPlayerPrefs();

            ClearAllUsersPrefs();

            ClearAllLevelsPrefs();

            SetDirty();
        }

        /// <summary>
        /// Saved data is recognised only by a positive "&lt;RootPrefix&gt;Valid" int, which Save
        /// writes as 1.
        /// </summary>
        public bool CheckAnySaved()
        {
            int isValid = LoadInt(RootPrefix + "Valid", 0);

            if (isValid > 0) return true;

            return false;
        }

        public void SaveForced()
        {
            SetDirty();

            Save();
        }

        public void Save()
        {
            // The flag is cleared and the counter raised before any writes. The Valid marker is
            // written first, then the hook tree, and PlayerPrefs.Save then writes the pending
            // changes to disk.
            if (!mIsDirty) return;

            mIsDirty = false;

            ++mUpdateCounter;

            SaveInt(RootPrefix + "Valid", 1);

            OnPrefsIsSaving(RootPrefix);

            PlayerPrefs.Save();
        }

        public void Load()
        {
            // Without the marker nothing is read, and the in-memory values stay as they are.
            if (!CheckAnySaved())
            {
                if (Globals.PersistenceGlobals.xIsConsole)
                    Debug.Log("PG: Load(): There is not saved persistense data in PlayerPrefs!");

                return;
            }

            if (Globals.PersistenceGlobals.xIsConsole)
                Debug.Log("PG: Load(): Persistense data is loaded from PlayerPrefs.");

            ++mUpdateCounter;

            // Loaded state matches storage, so the flag is cleared before the hooks run. Hooks
            // that call SetDirty, such as ResizeUsers when the user count changes, set it again.
            mIsDirty = false;

            OnPrefsIsLoading(RootPrefix);
        }

        /// <summary>
        /// Key layout, using RootPrefix "R." as an example: R.CurrentUserIndex, R.FirstUserName,
        /// R.User.Number and R.Level.Number. User data goes under User.Default. and User.&lt;i&gt;.
        /// and level data under Level.&lt;i&gt;., all without the prefix.
        /// </summary>
        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);

            SaveInt(prefix + "CurrentUserIndex", CurrentUserIndex);
            SaveString(prefix + "FirstUserName", FirstUserName);

            DefaultUser.OnPrefsIsSaving("User.Default.");

            PersistenceUserPrefs[] users = Users;

            SaveInt(prefix + "User.Number", users.Length);

            for (int i = 0; i < users.Length; ++i)
            {
                users[i].OnPrefsIsSaving("User." + i + ".");
            }

            PersistenceLevelPrefs[] levels = Levels;

            SaveInt(prefix + "Level.Number", levels.Length);

            for (int i = 0; i < levels.Length; ++i)
            {
                levels[i].OnPrefsIsSaving("Level." + i + ".");
            }
        }

        /// <summary>
        /// Order matters: DefaultUser is loaded before ResizeUsers, so new slots are cloned from
        /// the loaded defaults and then overwritten by their own User.&lt;i&gt;. keys. A missing
        /// count key gives 0, which empties the array.
        /// </summary>
        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);

            mCurrentUser = null;

            CurrentUserIndex = LoadInt(prefix + "CurrentUserIndex", CurrentUserIndex);
            FirstUserName = LoadString(prefix + "FirstUserName", FirstUserName );

            DefaultUser.OnPrefsIsLoading("User.Default.");

            int usersNumber = LoadInt(prefix + "User.Number", 0);

            ResizeUsers(usersNumber);

            PersistenceUserPrefs[] users = Users;

            for (int i = 0; i < users.Length; ++i)
            {
                PersistenceUserPrefs user = users[i];

                // Covers null slots left behind when ResizeUsers returned early because the length
                // already matched.
                if (user == null )
                {
                    user = (PersistenceUserPrefs)DefaultUser.Clone();

                    user.Index = i;

                    Users[i] = user;
                }

                user.OnPrefsIsLoading("User." + i + ".");
            }

            int levelsNumber = LoadInt(prefix + "Level.Number", 0);

            ResizeLevels(levelsNumber);

            PersistenceLevelPrefs[] levels = Levels;

            for (int i = 0; i < levels.Length; ++i)
            {
                levels[i].OnPrefsIsLoading("Level." + i + ".");
            }
        }
    }

    /// <summary>
    /// A named level slot shared by all users; OnLevelIsClearing gives an unnamed level the name
    /// "Level.&lt;Index&gt;".
    /// </summary>
    [System.Serializable]
    public class PersistenceLevelPrefs: PersistencePrefsCore
    {
        public string Name;

        [ReadOnly]
        public int Index = -1;

        public PersistenceLevelPrefs()
        {
            ;
        }

        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);

            // An empty Name deletes the key, so on loading the in-memory Name is kept.
            SaveString(prefix + "Name", Name);
            SaveInt(prefix + "Index", Index);
        }

        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);

            Name = LoadString(prefix + "Name", Name);
            Index = LoadInt(prefix + "Index", Index);
        }

        public virtual void OnLevelIsClearing()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Level." + Index;
            }
        }
    }

    /// <summary>
    /// Per-user settings. New users are shallow clones of the default user, and the user's level
    /// array comes from overridable hooks, as the root's arrays do.
    /// </summary>
    [System.Serializable]
    public class PersistenceUserPrefs : PersistencePrefsCore, System.ICloneable
    {
        public enum ContinuePlaces
        {
            Default = 0,
            Home,
            Map,
            LastLevel,
        }

        public string Name;

        [ReadOnly]
        public int Index = -1;

        public int GameRunNumber;
        public int FirstRunYearsAndDays = -1;

        public float SoundVolume = 1.0f;
        public float MusicVolume = 1.0f;

        public string LanguageCode;

        public int TooltipsMask;
        public int TooltipsMask2;

        public int ScreenWidth;
        public int ScreenHeight;
        public float ScreenAspect;

        public bool IsReviewing = true;
        public int LastReviewingYearsAndDays = -1;

        public bool EcoMode = false;

        public bool TapFreeMode = false;
        public bool TapFreeModeAtFirst = false;

        public int AchivementsMask = 0;
        public int AchivementsShownMask = 0;

        public bool IsLoggedInFB = false;
        public int RankedScore = 0;

        public ContinuePlaces ContinuePlace = ContinuePlaces.Default;
        public int LastPlayedLevelIndex = -1;

        public PersistenceUserPrefs()
        {
            ;
        }

        /// <summary>
        /// The base hook returns null, so LevelsNumber and both SeekLevel overloads need a subclass
        /// that supplies the array.
        /// </summary>
        public PersistenceUserLevelPrefs[] LevelsPrefs
        {
            get
            {
                return OnGettingLevelPrefs();
            }
        }

        public int LevelsNumber
        {
            get { return LevelsPrefs.Length; }
        }

        /// <summary>
        /// Goes through SeekLevel, so -1 gives null and an index past the end grows the array.
        /// </summary>
        public PersistenceUserLevelPrefs LastPlayedLevel
        {
            get { return SeekLevel(LastPlayedLevelIndex); }
        }

        /// <summary>
        /// Runs when this user becomes current. A non-empty LanguageCode is pushed to the globals
        /// and read back, so the field ends up with whatever the global property holds after the
        /// assignment; volumes are refreshed either way.
        /// </summary>
        public virtual void OnRefreshingAsCurrentUser()
        {
            if (Globals.PersistenceGlobals.xIsConsole)
                Debug.Log("PG: OnRefreshingAsCurrentUser: Current language:" + LanguageCode);

            if (!string.IsNullOrEmpty(LanguageCode))
            {
                Globals.PersistenceGlobals.LanguageCode = LanguageCode;

                LanguageCode = Globals.PersistenceGlobals.LanguageCode;
            }
            
            Globals.PersistenceGlobals.RefreshSoundVolume();
            Globals.PersistenceGlobals.RefreshMusicVolume();
        }

        public int  GetAchivementMask( string name )
        {
            return OnGettingAchivementMask( name );
        }

        public string GetAchivementName(int mask)
        {
            return OnGettingAchivementName(mask);
        }

        public virtual int OnGettingAchivementMask( string name )
        {
            return 0;
        }

        public virtual string OnGettingAchivementName( int mask )
        {
            return null;
        }

        /// <summary>
        /// Keeps the best score: a lower score is ignored unless forced, and an equal one is stored
        /// again. Example: with 500 stored, 400 is ignored, but 400 with forcing replaces it. Any
        /// accepted score saves the whole root prefs at once.
        /// </summary>
        public void NewRankedScoreFromGame(int score, bool isForcedOverwriting = false)
        {
            if (score < RankedScore && !isForcedOverwriting)
                return;

            RankedScore = score;

            PersistenceGlobals.CurrentPrefs.SaveForced();

            RefreshRankedScore();
        }

        /// <summary>
        /// Same rule without forcing. The score is not pushed back to the FB manager; only
        /// RefreshRankedScoreOnGameCenter is called.
        /// </summary>
        public void NewRankedScoreFromFB(int score)
        {
            if (score < RankedScore)
                return;

            RankedScore = score;

            PersistenceGlobals.CurrentPrefs.SaveForced();

            RefreshRankedScoreOnGameCenter();
        }

        public void RefreshRankedScore()
        {
            RefreshRankedScoreOnFB();
            RefreshRankedScoreOnGameCenter();
        }

        void RefreshRankedScoreOnFB()
        {
            // Touches the manager only when one exists and FB is supported.
            if (Globals.Current.FBManager != null && Union.Services.FBManager.IsFBSupported)
            {
                Globals.Current.FBManager.Score = RankedScore;
            }
        }

        void RefreshRankedScoreOnGameCenter()
        {
        }

        /// <summary>
        /// Mirrors the root's SeekLevel(int) over this user's level array.
        /// </summary>
        public PersistenceUserLevelPrefs SeekLevel(int levelIndex)
        {
            if (levelIndex < 0)
                return null;

            if (levelIndex >= LevelsPrefs.Length)
            {
                ResizeLevels(levelIndex + 1);
            }

            return LevelsPrefs[levelIndex];
        }

        /// <summary>
        /// Same free-slot search as the root's SeekLevel(string). The user has no dirty flag of its
        /// own, so the root in PersistenceGlobals.CurrentPrefs is marked instead.
        /// </summary>
        public PersistenceUserLevelPrefs SeekLevel(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            // Find a free space..
            PersistenceUserLevelPrefs freeLevel = null;

            foreach (PersistenceUserLevelPrefs level in LevelsPrefs)
            {
                if (string.IsNullOrEmpty(level.Name))
                {
                    freeLevel = level;
                }
                else if (name == level.Name)
                {
                    return level;
                }
            }

            if (freeLevel != null)
            {
                freeLevel.Name = name;

                freeLevel.OnLevelIsClearing();

                PersistenceGlobals.CurrentPrefs.SetDirty();

                return freeLevel;
            }

            // Make new space..
            int index = LevelsPrefs.Length;

            ResizeLevels(index + 1);

            PersistenceUserLevelPrefs newLevel = LevelsPrefs[index];

            newLevel.Name = name;

            PersistenceGlobals.CurrentPrefs.SetDirty();

            return newLevel;
        }

        /// <summary>
        /// Same copy-and-fill scheme as the root's ResizeLevels; the factory result is dereferenced
        /// at once, so it must not be null.
        /// </summary>
        public void ResizeLevels(int newLength)
        {
            if (LevelsPrefs.Length == newLength) return;

            PersistenceUserLevelPrefs[] oldValues = LevelsPrefs;

            OnNewLevelPrefs(newLength);

            PersistenceUserLevelPrefs[] newValues = LevelsPrefs;

            for (int i = 0; i < newValues.Length && i < oldValues.Length; ++i)
            {
                newValues[i] = oldValues[i];
            }

            for (int i = oldValues.Length; i < newValues.Length; ++i)
            {
                PersistenceUserLevelPrefs level = OnNewLevelPrefs();

                newValues[i] = level;

                level.Index = i;

                level.OnLevelIsClearing();
            }
        }

        protected virtual void OnNewLevelPrefs(int newLength)
        {
        }

        protected virtual PersistenceUserLevelPrefs OnNewLevelPrefs()
        {
            return null;
        }

        protected virtual PersistenceUserLevelPrefs[] OnGettingLevelPrefs()
        {
            return null;
        }

        /// <summary>
        /// Per-user keys follow the prefix given by the root, for example "User.0.Name". Level data
        /// nests under it, for example "User.0.Level.2.Name".
        /// </summary>
        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);

            SaveString(prefix + "Name", Name);
            SaveInt(prefix + "FirstRunYearsAndDays", FirstRunYearsAndDays);
            SaveInt(prefix + "GameRunNumber", GameRunNumber);
            SaveString(prefix + "LanguageCode", LanguageCode);

            // The language is also written to one shared key outside the prefix. This goes
            // directly through PlayerPrefs, so an empty code leaves that key as it is rather than
            // deleting it.
            if (!string.IsNullOrEmpty(LanguageCode))
            {
                PlayerPrefs.SetString(PersistenceGlobals.GlobalLanguageCode, LanguageCode);
            }

            SaveInt(prefix + "TooltipsMask", TooltipsMask);
            SaveInt(prefix + "TooltipsMask2", TooltipsMask2);

            SaveBool(prefix + "EcoMode", EcoMode);

            SaveBool(prefix + "TapFreeMode", TapFreeMode);
            SaveBool(prefix + "TapFreeModeAtFirst", TapFreeModeAtFirst);

            SaveFloat(prefix + "SoundVolume", SoundVolume);
            SaveFloat(prefix + "MusicVolume", MusicVolume);

            SaveInt(prefix + "AchivementsMask", AchivementsMask);
            SaveInt(prefix + "AchivementsShownMask", AchivementsShownMask);

            SaveInt(prefix + "ScreenWidth", ScreenWidth);
            SaveInt(prefix + "ScreenHeight", ScreenHeight);
            SaveFloat(prefix + "ScreenAspect", ScreenAspect);

            SaveBool(prefix + "IsLoggedInFB", IsLoggedInFB);
            SaveInt(prefix + "RankedScore", RankedScore);

            SaveBool(prefix + "IsReviewing", IsReviewing);
            SaveInt(prefix + "LastReviewingYearsAndDays", LastReviewingYearsAndDays);

            SaveInt(prefix + "ContinuePlace", (int) ContinuePlace);

            PersistenceUserLevelPrefs[] levels = LevelsPrefs;

            SaveInt(prefix + "Level.Last", LastPlayedLevelIndex);

            SaveInt(prefix + "Level.Number", levels.Length);

            for (int i = 0; i < levels.Length; ++i)
            {
                levels[i].OnPrefsIsSaving(prefix + "Level." + i + ".");
            }
        }

        /// <summary>
        /// Each field uses its current value as the default, so missing keys leave it unchanged;
        /// the level count and Level.Last default to 0 and -1 instead.
        /// </summary>
        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);

            Name = LoadString(prefix + "Name", Name);
            FirstRunYearsAndDays = LoadInt(prefix + "FirstRunYearsAndDays", FirstRunYearsAndDays);
            GameRunNumber = LoadInt(prefix + "GameRunNumber", GameRunNumber);
            LanguageCode = LoadString(prefix + "LanguageCode", LanguageCode);

            TooltipsMask = LoadInt(prefix + "TooltipsMask", TooltipsMask);
            TooltipsMask2 = LoadInt(prefix + "TooltipsMask2", TooltipsMask2);

            EcoMode = LoadBool(prefix + "EcoMode", EcoMode);

            TapFreeMode = LoadBool(prefix + "TapFreeMode", TapFreeMode);
            TapFreeModeAtFirst = LoadBool(prefix + "TapFreeModeAtFirst", TapFreeModeAtFirst);

            SoundVolume = LoadFloat(prefix + "SoundVolume", SoundVolume);
            MusicVolume = LoadFloat(prefix + "MusicVolume", MusicVolume);

            AchivementsMask = LoadInt(prefix + "AchivementsMask", AchivementsMask);
            AchivementsShownMask = LoadInt(prefix + "AchivementsShownMask", AchivementsShownMask);

            ScreenWidth = LoadInt(prefix + "ScreenWidth", ScreenWidth);
            ScreenHeight = LoadInt(prefix + "ScreenHeight", ScreenHeight);
            ScreenAspect = LoadFloat(prefix + "ScreenAspect", ScreenAspect);

            IsLoggedInFB = LoadBool(prefix + "IsLoggedInFB", IsLoggedInFB);
            RankedScore = LoadInt(prefix + "RankedScore", RankedScore);

            IsReviewing = LoadBool(prefix + "IsReviewing", IsReviewing);
            LastReviewingYearsAndDays = LoadInt(prefix + "LastReviewingYearsAndDays", LastReviewingYearsAndDays);

            // Any stored int is cast, including values that match no named member.
            ContinuePlace = (ContinuePlaces) LoadInt(prefix + "ContinuePlace", (int) ContinuePlace);

            int levelsNumber = LoadInt(prefix + "Level.Number", 0);

            ResizeLevels(levelsNumber);

            PersistenceUserLevelPrefs[] levels = LevelsPrefs;

            for (int i = 0; i < levels.Length; ++i)
            {
                levels[i].OnPrefsIsLoading(prefix + "Level." + i + ".");
            }

            // Read after the levels are resized, and not checked against the level count.
            LastPlayedLevelIndex = LoadInt(prefix + "Level.Last", -1);
        }

        /// <summary>
        /// Shallow copy: value fields are copied, and reference fields are shared with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Per-user level record with three lazily created snapshot points, saved as encoded strings.
    /// </summary>
    [System.Serializable]
    public class PersistenceUserLevelPrefs: PersistencePrefsCore
    {
        public string Name;

        [ReadOnly]
        public int Index = -1;

        /// <summary>
        /// Null until Point creates them; HasPoint tests them without creating anything.
        /// </summary>
        public SnapshotPoint mCheckPoint;
        public SnapshotPoint mExitPoint;
        public SnapshotPoint mCustomPoint;

        public PersistenceUserLevelPrefs()
        {
            ;
        }

        public SnapshotPoint CheckPoint
        {
            get { return Point(SnapshotPoint.Types.CheckPoint); }
        }

        public bool HasCheckPoint
        {
            get { return HasPoint(SnapshotPoint.Types.CheckPoint); }
        }

        public SnapshotPoint ExitPoint
        {
            get { return Point(SnapshotPoint.Types.ExitPoint); }
        }

        public bool HasExitPoint
        {
            get { return HasPoint(SnapshotPoint.Types.ExitPoint); }
        }

        public SnapshotPoint CustomPoint
        {
            get { return Point(SnapshotPoint.Types.CustomPoint); }
        }

        public bool HasCustomPoint
        {
            get { return HasPoint(SnapshotPoint.Types.CustomPoint); }
        }

        /// <summary>
        /// Any type other than CheckPoint and ExitPoint maps to the custom point.
        /// </summary>
        public bool HasPoint( SnapshotPoint.Types type )
        {
            switch( type )
            {
                case SnapshotPoint.Types.CheckPoint: if (mCheckPoint == null) return false; return true;
                case SnapshotPoint.Types.ExitPoint: if (mExitPoint == null) return false; return true;
                default: if (mCustomPoint == null) return false; return true;
            }
        }

        /// <summary>
        /// Creates the point on first request, passing this record and the type. Calling it only to
        /// read therefore leaves a new point behind; use HasPoint to test without creating one.
        /// </summary>
        public SnapshotPoint Point( SnapshotPoint.Types type )
        {
            switch( type )
            {
                case SnapshotPoint.Types.CheckPoint:
                    if (mCheckPoint == null)
                    {
                        mCheckPoint = new SnapshotPoint(this, type);
                    }

                    return mCheckPoint; 

                case SnapshotPoint.Types.ExitPoint:
                    if (mExitPoint == null)
                    {
                        mExitPoint = new SnapshotPoint(this, type);
                    }

                    return mExitPoint;

                default:
                    if (mCustomPoint == null)
                    {
                        mCustomPoint = new SnapshotPoint(this, SnapshotPoint.Types.CustomPoint);
                    }

                    return mCustomPoint;
            }
        }

        public void ClearChangedOnPoint( SnapshotPoint.Types type )
        {
            // Checked first, so clearing a missing point does not create one.
            if (!HasPoint(type)) return;

            Point(type).IsChangedSinceSnapshot = false;
        }

        public string GetEncodedPoint( SnapshotPoint.Types type )
        {
            // Returns null for a missing point, which SaveString turns into a deleted key.
            if (!HasPoint(type)) return null;

            string encodedText = Point(type).GetEncoded();

            if (Globals.PersistenceGlobals.xIsConsole)
                Debug.Log("Encoded snapshot on point (" + type + "):" + encodedText);

            return encodedText;
        }

        public void SetEncodedPoint( SnapshotPoint.Types type, string encodedText )
        {
            // Skips only when there is no text and no point. Empty text still reaches an existing
            // point, and any non-empty text creates one.
            if (string.IsNullOrEmpty(encodedText) && !HasPoint(type)) return;

            if (Globals.PersistenceGlobals.xIsConsole)
                Debug.Log("Decode into snapshot on point (" + type + "):" + encodedText);

            Point(type).SetEncoded(encodedText);
        }

        public SnapshotSession GetGlobalSessionOfSnapshot( SnapshotPoint.Types type, bool isForcedToMake = false )
        {
            // Without isForcedToMake, a missing point or a missing global session gives null and
            // nothing is created. With it, both checks are skipped and the point is created if
            // needed.
            if (!isForcedToMake && !HasPoint(type)) return null;

            SnapshotPoint point = Point(type);

            if (!isForcedToMake && !point.HasSession(SnapshotPoint.GlobalSessionName)) return null;

            return point.Session(SnapshotPoint.GlobalSessionName);
        }

        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);

            SaveString(prefix + "Name", Name);
            SaveInt(prefix + "Index", Index);

            // Keys are the enum member names, for example "User.0.Level.2.CheckPoint"; after each
            // write the point's changed flag is cleared.
            SaveString(prefix + SnapshotPoint.Types.CheckPoint.ToString(), GetEncodedPoint(SnapshotPoint.Types.CheckPoint));
            ClearChangedOnPoint(SnapshotPoint.Types.CheckPoint);

            SaveString(prefix + SnapshotPoint.Types.ExitPoint.ToString(), GetEncodedPoint(SnapshotPoint.Types.ExitPoint));
            ClearChangedOnPoint(SnapshotPoint.Types.ExitPoint);

            SaveString(prefix + SnapshotPoint.Types.CustomPoint.ToString(), GetEncodedPoint(SnapshotPoint.Types.CustomPoint));
            ClearChangedOnPoint(SnapshotPoint.Types.CustomPoint);
        }

        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);

            Name = LoadString(prefix + "Name", Name);
            Index = LoadInt(prefix + "Index", Index);

            // The current encoding is the default, so a missing key re-applies the in-memory
            // point; if both are absent, SetEncodedPoint does nothing.
            SetEncodedPoint(
                SnapshotPoint.Types.CheckPoint,
                LoadString(prefix + "CheckPoint", GetEncodedPoint(SnapshotPoint.Types.CheckPoint)));

            SetEncodedPoint(
                SnapshotPoint.Types.ExitPoint,
                LoadString(prefix + "ExitPoint", GetEncodedPoint(SnapshotPoint.Types.ExitPoint)));

            SetEncodedPoint(
                SnapshotPoint.Types.CustomPoint,
                LoadString(prefix + "CustomPoint", GetEncodedPoint(SnapshotPoint.Types.CustomPoint)));
        }

        public virtual void OnLevelIsClearing()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Level." + Index;
            }
        }
    }

    /// <summary>
    /// Holds name-keyed ints and floats in two separate dictionaries, so the same name can hold one
    /// of each; Delete removes both.
    /// </summary>
    [System.Serializable]
    public class PersistenceUserGameStatePrefs : PersistencePrefsCore
    {
        protected Dictionary<string, int> valuesIntByName = new Dictionary<string, int>();
        protected Dictionary<string, float> valuesFloatByName = new Dictionary<string, float>();

        public PersistenceUserGameStatePrefs()
        {
            ;
        }

        public void Clear()
        {
            valuesIntByName.Clear();
            valuesFloatByName.Clear();
        }

        public void CopyTo(PersistenceUserGameStatePrefs other)
        {
        }

        public void DeleteByPrefix( string prefix )
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws; an empty prefix matches every key.
            List<string> keys = new List<string>();

            foreach (KeyValuePair<string, int> valueIntByName in valuesIntByName)
            {
                if (valueIntByName.Key.StartsWith(prefix))
                {
                    keys.Add(valueIntByName.Key);
                }
            }

            foreach (string key in keys)
            {
                valuesIntByName.Remove(key);
            }

            keys.Clear();

            foreach (KeyValuePair<string, float> valueFloatByName in valuesFloatByName)
            {
                if (valueFloatByName.Key.StartsWith(prefix))
                {
                    keys.Add(valueFloatByName.Key);
                }
            }

            foreach (string key in keys)
            {
                valuesFloatByName.Remove(key);
            }

            keys.Clear();
        }

        public void Delete(string name)
        {
            valuesIntByName.Remove(name);
            valuesFloatByName.Remove(name);
        }

        public void Set(string name, int value)
        {
            valuesIntByName[name] = value;    
        }

        public int Get(string name, int defaultValue )
        {
            int value;

            if (valuesIntByName.TryGetValue(name, out value)) return value;

            return defaultValue;
        }

        /// <summary>
        /// Enumerates the live dictionary. Changing it during enumeration makes MoveNext throw, and
        /// a later Load replaces the dictionary altogether.
        /// </summary>
        public Dictionary<string, int>.Enumerator GetEnumeratorForIntValues()
        {
            return valuesIntByName.GetEnumerator();
        }

        public void Set(string name, float value)
        {
            valuesFloatByName[name] = value;
        }

        public float Get(string name, float defaultValue)
        {
            float value;

            if (valuesFloatByName.TryGetValue(name, out value)) return value;

            return defaultValue;
        }

        public Dictionary<string, float>.Enumerator GetEnumeratorForFloatValues()
        {
            return valuesFloatByName.GetEnumerator();
        }

        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);

            // Written under the fixed keys "ValuesInt" and "ValuesFloat"; prefix is passed only to
            // the base hook.
            string valuesText = Toolkit.ToString(valuesIntByName);
            SaveString("ValuesInt", valuesText);

            valuesText = Toolkit.ToString(valuesFloatByName);
            SaveString("ValuesFloat", valuesText);
        }

        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);

            // The dictionaries are replaced rather than filled, so references taken earlier keep
            // the old contents; a missing key passes null to the parser.
            string valuesText = LoadString("ValuesInt", null);
            valuesIntByName = Toolkit.ParseToDictionary<string,int>(valuesText);

            valuesText = LoadString("ValuesFloat", null);
            valuesFloatByName = Toolkit.ParseToDictionary<string, float>(valuesText);
        }
    }
}
