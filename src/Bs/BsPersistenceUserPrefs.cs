/*
 * Per-user persistent state: a free-level cooldown, achievement bit masks, per-package and
 * per-level lock states, and photo file lists. Package and level states live in two dictionaries
 * at runtime but are stored as flat string arrays. When saving, SavePackageAndLevelInfos flattens
 * the dictionaries into PackageInfos and LevelInfos before those arrays are written. When loading,
 * the arrays are read first and LoadPackageAndLevelInfos then rebuilds the dictionaries through
 * SeekPackageInfo and SeekLevelInfo. Both of those create an entry on demand.
 */
using System;
using System.Collections.Generic;
using Union.Common;

namespace Bs
{
    [Serializable]
    public class BsPersistenceUserPrefs : PersistenceUserPrefs
    {
        public BsPersistenceUserLevelPrefs[] PeLevelsPrefs;
        public bool xCheatAllPackages;
        public bool IsEarnedLevelsForDownloading;
        public int AchivementsPlayedConsecutivelyDaysCounter;
        public int AchivementsPlayedLastYearsAndDays;
        public int AchivementsMaskThatAlreadyEarned;
        public bool IsReplay;
        /// <summary>
        /// Whole-unit timestamp of the last free level; -1 means none yet, which makes a free level
        /// available immediately.
        /// </summary>
        public int LastFreeLevelDateTime = -1;
        public int[] GeneralRandomState = new int[0];
        public float Benefit = -1;
        public float[] BenefitPlayTimeRatios = new float[0];
        public string[] PackageInfos = new string[0];
        public string[] LevelInfos = new string[0];
        public float[] MyPhotosThumbHues = new float[0];
        public string[] MyPhotosThumbFileNames = new string[0];
        public string[] MyPhotosFileNames = new string[0];
        /// <summary>
        /// Lookup caches filled lazily by the Seek methods. They are not cleared on load, so loaded
        /// entries merge with existing ones.
        /// </summary>
        private Dictionary<string, BsPersistenceUserPackageInfo> mPackageInfosByPackageID = new Dictionary<string, BsPersistenceUserPackageInfo>();
        private Dictionary<string, BsPersistenceUserLevelInfo> mLevelInfosByLevelID = new Dictionary<string, BsPersistenceUserLevelInfo>();

        /// <summary>
        /// Bit flags combined into achievement masks; AllAchivements is the OR of the four single
        /// bits.
        /// </summary>
        public enum Achivements
        {
            None = 0,
            CompletedLevelInTime_3 = 0x0001,
            CompletedLevelInTime_10 = 0x0002,
            PlayedConsecutivelyDays_3 = 0x0004,
            PlayedConsecutivelyDays_7 = 0x0008,
            AllAchivements = 0x000F
        }

        public BsPersistenceUserPrefs()
        {
        }

        /// <summary>
        /// True once the cooldown has run out. Assigning true restarts the cooldown from the
        /// current time, rounded up, and forces a save. Assigning false does nothing.
        /// </summary>
        public bool IsFreeLevel
        {
            get
            {
                if (TimeToNextFreeLevel > 0)
                    return false;
                return true;
            }
            set
            {
                if (value)
                {
                    var timeToNext = TimeToNextFreeLevel;
                    LastFreeLevelDateTime = (int)Math.Ceiling(Toolkit.CurrentDateTime);
                    if (BsGlobals.Current.xTimeTonNextFreeLevelDivider != 1)
                    {
                        UnityEngine.Debug.Log("TimeToNextFreeCoin: Free coin added, changed free coin index, timeToNext:" + timeToNext);
                    }
                    BsGlobals.Prefs.SaveForced();
                }
            }
        }

        /// <summary>
        /// Time left is the interval (the global TimeToNextFreeLevel divided by the debug divider)
        /// minus the whole units elapsed since LastFreeLevelDateTime. It never goes below 0.
        /// Example: stored time 1000, current time 1030.2 rounded up to 1031, interval 3600 gives
        /// 3600 - 31 = 3569. A stored value of -1 gives 0.
        /// </summary>
        public double TimeToNextFreeLevel
        {
            get
            {
                double lastDateTime = LastFreeLevelDateTime;
                if (lastDateTime < 0)
                    return 0;
                var elapsed = (int)Math.Ceiling(Toolkit.CurrentDateTime) - LastFreeLevelDateTime;
                var interval = BsGlobals.Current.TimeToNextFreeLevel / BsGlobals.Current.xTimeTonNextFreeLevelDivider;
                if (elapsed >= interval)
                    return 0;
                return interval - elapsed;
            }
        }

        /// <summary>
        /// Available only when a free-download package is configured and not yet claimed by this
        /// user.
        /// </summary>
        public bool IsFreeLevelsForDownloading
        {
            get
            {
                if (IsEarnedLevelsForDownloading || string.IsNullOrEmpty(BsGlobals.Current.PackageIDOfFreeLevelsForDownloading))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// True when the current AchivementsMask has a bit that is not yet earned. For example,
        /// mask 0x5 with 0x1 earned leaves 0x4, so the result is true.
        /// </summary>
        public bool IsNewAchivement
        {
            get
            {
                if ((AchivementsMask & ~AchivementsMaskThatAlreadyEarned) == 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Each line is the ID, then the state, then for packages an optional last level ID, split
        /// on Toolkit.CommaSplitChars. Lines with fewer than two parts are skipped. A package's
        /// last level ID is trimmed, but level IDs are used as split.
        /// </summary>
        private void LoadPackageAndLevelInfos()
        {
            var infos = PackageInfos;
            foreach (var info in infos)
            {
                var parts = info.Split(Toolkit.CommaSplitChars);
                if (parts.Length < 2)
                    continue;
                string packageID = parts[0];
                var packageInfo = SeekPackageInfo(packageID);
                if (packageInfo == null)
                    continue;
                packageInfo.State = Toolkit.ParseEnum(parts[1], packageInfo.State);
                if (parts.Length > 2)
                    packageInfo.LastLevelID = parts[2].Trim();
            }

            infos = LevelInfos;
            foreach (var info in infos)
            {
                var levelParts = info.Split(Toolkit.CommaSplitChars);
                if (levelParts.Length < 2)
                    continue;
                string levelID = levelParts[0];
                var levelInfo = SeekLevelInfo(levelID);
                if (levelInfo == null)
                    continue;
                levelInfo.State = Toolkit.ParseEnum(levelParts[1], levelInfo.State);
            }
        }

        public void SavePackageAndLevelInfos()
        {
            string[] packageInfos;
            string[] levelInfos;
            if (!SaveLobbyInfosTo(out packageInfos, out levelInfos))
                return;
            PackageInfos = packageInfos;
            LevelInfos = levelInfos;
        }

        /// <summary>
        /// Writes "PackageID,State,LastLevelID" and "LevelID,State", joined with the split
        /// character, and skips null entries and empty IDs. A null LastLevelID leaves a trailing
        /// separator, which reloads as an empty string rather than null. Both arrays are built in
        /// full, and the method returns true.
        /// </summary>
        private bool SaveLobbyInfosTo(out string[] packageInfos, out string[] levelInfos)
        {
            packageInfos = new string[0];
            levelInfos = new string[0];
            List<string> packageLines = new List<string>();
            foreach (var pair in mPackageInfosByPackageID)
            {
                var packageInfo = pair.Value;
                if (packageInfo == null)
                    continue;
                var line = packageInfo.PackageID;
                if (string.IsNullOrEmpty(line))
                    continue;
                line += Toolkit.CommaSplitChar + packageInfo.State.ToString();
                line += Toolkit.CommaSplitChar + packageInfo.LastLevelID;
                packageLines.Add(line);
            }
            packageInfos = packageLines.ToArray();
            List<string> levelLines = new List<string>();
            foreach (var pair in mLevelInfosByLevelID)
            {
                var levelInfo = pair.Value;
                if (levelInfo == null)
                    continue;
                var levelLine = levelInfo.LevelID;
                if (string.IsNullOrEmpty(levelLine))
                    continue;
                levelLine += Toolkit.CommaSplitChar + levelInfo.State.ToString();
                levelLines.Add(levelLine);
            }
            levelInfos = levelLines.ToArray();
            return true;
        }

        /// <summary>
        /// Returns null for a null or empty ID. Otherwise it returns the cached entry, or adds one
        /// whose state is NotLoaded, which overrides the record's default of Locked.
        /// </summary>
        public BsPersistenceUserPackageInfo SeekPackageInfo(string packageID)
        {
            if (string.IsNullOrEmpty(packageID))
                return null;
            BsPersistenceUserPackageInfo info;
            if (!mPackageInfosByPackageID.TryGetValue(packageID, out info))
            {
                info = new BsPersistenceUserPackageInfo();
                info.PackageID = packageID;
                mPackageInfosByPackageID.Add(packageID, info);
                info.State = BsPackageInfo.States.NotLoaded;
                info.LastLevelID = null;
            }
            return info;
        }

        /// <summary>
        /// Same lookup-or-create rule as SeekPackageInfo, for levels.
        /// </summary>
        public BsPersistenceUserLevelInfo SeekLevelInfo(string levelID)
        {
            if (string.IsNullOrEmpty(levelID))
                return null;
            BsPersistenceUserLevelInfo info;
            if (!mLevelInfosByLevelID.TryGetValue(levelID, out info))
            {
                info = new BsPersistenceUserLevelInfo();
                info.LevelID = levelID;
                mLevelInfosByLevelID.Add(levelID, info);
                info.State = BsLevelInfo.States.NotLoaded;
            }
            return info;
        }

        /// <summary>
        /// Claims the free-download reward once; later calls return early because
        /// IsFreeLevelsForDownloading turns false.
        /// </summary>
        public void EarnFreeCoinsForDownloading()
        {
            if (!IsFreeLevelsForDownloading)
                return;
            IsEarnedLevelsForDownloading = true;
            BsGlobals.Prefs.SaveForced();
        }

        /// <summary>
        /// Returns how many bits are newly earned and marks the whole current mask as earned.
        /// Example: mask 0x7 with 0x1 earned gives new 0x6, a count of 2, and earned becomes 0x7.
        /// Bits earned earlier but absent from the current mask are dropped from the earned value.
        /// </summary>
        public int EarnFreeCoinsForNewAchievements()
        {
            int newMask = AchivementsMask & ~AchivementsMaskThatAlreadyEarned;
            if (newMask == 0)
                return 0;
            int count = Toolkit.BitCount(newMask);
            AchivementsMaskThatAlreadyEarned = AchivementsMask;
            BsGlobals.Prefs.SaveForced();
            return count;
        }

        public override void OnRefreshingAsCurrentUser()
        {
            base.OnRefreshingAsCurrentUser();
            IsReplay = true;
        }

        /// <summary>
        /// Maps an enum member name to its bit, so "PlayedConsecutivelyDays_3" gives 4. Unknown
        /// names throw ArgumentException and give 0. A null name throws ArgumentNullException,
        /// which derives from ArgumentException, so it also gives 0.
        /// </summary>
        public override int OnGettingAchivementMask(string name)
        {
            try
            {
                return (int)(Achivements)Enum.Parse(typeof(Achivements), name);
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps a mask to a member name, so 4 gives "PlayedConsecutivelyDays_3". The enum has no
        /// Flags attribute, so a mask matching no single member, such as 5, comes back as the
        /// digits "5".
        /// </summary>
        public override string OnGettingAchivementName(int mask)
        {
            try
            {
                Achivements achivement = (Achivements)Enum.ToObject(typeof(Achivements), mask);
                return achivement.ToString();
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the level array with a new one of the requested length whose slots are all
        /// null.
        /// </summary>
        protected override void OnNewLevelPrefs(int newLength)
        {
            PeLevelsPrefs = new BsPersistenceUserLevelPrefs[newLength];
        }

        protected override PersistenceUserLevelPrefs OnNewLevelPrefs()
        {
            return new BsPersistenceUserLevelPrefs();
        }

        /// <summary>
        /// Never hands back null; a missing array becomes an empty one.
        /// </summary>
        protected override PersistenceUserLevelPrefs[] OnGettingLevelPrefs()
        {
            if (PeLevelsPrefs == null)
                PeLevelsPrefs = new BsPersistenceUserLevelPrefs[0];
            return PeLevelsPrefs;
        }

        /// <summary>
        /// The keys "LastFreeCoinDateTime" and "AchivementsMaskForEarnedCoins" differ from their
        /// field names, and loading reads the same keys. The dictionaries must be flattened into
        /// PackageInfos and LevelInfos before those two arrays are written.
        /// </summary>
        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);
            SaveInt(prefix + "LastFreeCoinDateTime", LastFreeLevelDateTime);
            SaveBool(prefix + "IsEarnedLevelsForDownloading", IsEarnedLevelsForDownloading);
            SaveInt(prefix + "AchivementsPlayedConsecutivelyDaysCounter", AchivementsPlayedConsecutivelyDaysCounter);
            SaveInt(prefix + "AchivementsPlayedLastYearsAndDays", AchivementsPlayedLastYearsAndDays);
            SaveInt(prefix + "AchivementsMaskForEarnedCoins", AchivementsMaskThatAlreadyEarned);
            SaveBool(prefix + "xCheatAllPackages", xCheatAllPackages);
            this.SaveArray(prefix + "GeneralRandomState", GeneralRandomState);
            this.SaveArray(prefix + "GeneralRandomState", GeneralRandomState);
            SaveFloat(prefix + "Benefit", Benefit);
            this.SaveArray(prefix + "BenefitPlayTimeRatios", BenefitPlayTimeRatios);
            SaveBool(prefix + "IsReplay", IsReplay);
            SavePackageAndLevelInfos();
            this.SaveArray(prefix + "PackageInfos", PackageInfos);
            this.SaveArray(prefix + "LevelInfos", LevelInfos);
            this.SaveArray(prefix + "MyPhotosThumbHues", MyPhotosThumbHues);
            this.SaveArray(prefix + "MyPhotosThumbFileNames", MyPhotosThumbFileNames);
            this.SaveArray(prefix + "MyPhotosFileNames", MyPhotosFileNames);
        }

        /// <summary>
        /// A missing timestamp loads as -1 and missing counters load as 0. The dictionaries are
        /// rebuilt only after PackageInfos and LevelInfos have been read.
        /// </summary>
        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);
            LastFreeLevelDateTime = LoadInt(prefix + "LastFreeCoinDateTime", -1);
            IsEarnedLevelsForDownloading = LoadBool(prefix + "IsEarnedLevelsForDownloading", false);
            AchivementsPlayedConsecutivelyDaysCounter = LoadInt(prefix + "AchivementsPlayedConsecutivelyDaysCounter", 0);
            AchivementsPlayedLastYearsAndDays = LoadInt(prefix + "AchivementsPlayedLastYearsAndDays", 0);
            AchivementsMaskThatAlreadyEarned = LoadInt(prefix + "AchivementsMaskForEarnedCoins", AchivementsMaskThatAlreadyEarned);
            xCheatAllPackages = LoadBool(prefix + "xCheatAllPackages", xCheatAllPackages);
            GeneralRandomState = this.LoadArray<int>(prefix + "GeneralRandomState");
            Benefit = LoadFloat(prefix + "Benefit", Benefit);
            BenefitPlayTimeRatios = this.LoadArray<float>(prefix + "BenefitPlayTimeRatios");
            IsReplay = LoadBool(prefix + "IsReplay", IsReplay);
            PackageInfos = this.LoadArray<string>(prefix + "PackageInfos");
            LevelInfos = this.LoadArray<string>(prefix + "LevelInfos");
            LoadPackageAndLevelInfos();
            MyPhotosThumbHues = this.LoadArray<float>(prefix + "MyPhotosThumbHues");
            MyPhotosThumbFileNames = this.LoadArray<string>(prefix + "MyPhotosThumbFileNames");
            MyPhotosFileNames = this.LoadArray<string>(prefix + "MyPhotosFileNames");
        }
    }
}
