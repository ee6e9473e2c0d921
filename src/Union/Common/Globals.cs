/*
 * Holds the scene-wide settings component. It is found through the object tagged Globals, and
 * every static property reads the single Current instance. When the component loads during play,
 * BuildAll runs once: it chooses desktop, browser, tablet or phone from the runtime platform, the
 * xUsePlatform override and the diagonal display size, picks the matching PlatformGlobals child
 * and the best quality preset it offers, then finds or adopts the PersistenceGlobals object and
 * keeps it across scene loads. Camera and shadow-light getters prefer the platform child and fall
 * back to the global fields. Language lookups and level loading go through PersistenceGlobals, and
 * loaded levels are cached in an array by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Union.Menu;
using Union.Services;
using Union.Visuals;
using UnityEngine.EventSystems;

namespace Union.Common
{
    public class Globals : LoadableComponent
    {
        // static section

        public enum Platforms
        {
            Phone,
            Tablet,
            Desktop,
            Browser,
            NotSelected,
        }

        public static bool IsEditor
        { get { return Current.mIsEditor; } }
        public static bool IsBuild
        { get { return Current.mIsBuild; } }
        public static bool IsReleaseBuild
        { get { return Current.mIsReleaseBuild; } }
        public static Platforms Platform
        { get { return Current.mPlatform; } }
        public static PlatformGlobals PlatformGlobals
        { get { return Current.mPlatformGlobals; } }
        /// <summary>
        /// When BuildAll chose no preset, a Full-texture preset named Default with Order 0 is
        /// created on first read and stored, so later reads and PlatformQualityTextureDivider see
        /// that same object.
        /// </summary>
        public static PlatformGlobalsQuality PlatformQuality
        {
            get {
                PlatformGlobalsQuality pq = Current.mPlatformQuality;
                if (pq == null)
                {
                    pq = new PlatformGlobalsQuality();
                    pq.Order = 0;
                    pq.QualityName = "Default";
                    pq.QualityOnTexture = PlatformGlobalsQuality.QualityOnTextures.Full;
                    pq.IsLow = false;
                    Current.mPlatformQuality = pq;
                }
                return pq;
            }
        }
        /// <summary>
        /// Maps the chosen preset's QualityOnTexture to a divisor: Full gives 1, Half 2 and Quarter
        /// 4, while a missing preset or any other value gives 1; at Quarter a 1024 size divides to
        /// 256.
        /// </summary>
        public static int PlatformQualityTextureDivider
        {
            get
            {
                if (Current.mPlatformQuality == null)
                    return 1;
                else if (Current.mPlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Full)
                    return 1;
                else if (Current.mPlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Half)
                    return 2;
                else if (Current.mPlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Quarter)
                    return 4;
                else
                    return 1;
            }
        }
        public static bool IsDesktop
        {
            get
            {
                return Current.mIsDesktop;
            }
        }
        public static bool IsBrowser
        {
            get
            {
                return Current.mIsBrowser;
            }
        }
        /// <summary>
        /// True for anything not flagged desktop or browser, so phones and tablets both count as
        /// mobile.
        /// </summary>
        public static bool IsMobile
        {
            get
            {
                return !Current.mIsDesktop && !Current.mIsBrowser;
            }
        }
        /// <summary>
        /// A forced xUsePlatform decides outright; otherwise desktop and browser are never tablets
        /// and the diagonal decides, so with the 6 inch default a 7.9 inch screen is a tablet and a
        /// 5.5 inch one is not.
        /// </summary>
        public static bool IsTablet
        {
            get
            {
                if (Current.xUsePlatform == Platforms.Tablet) return true;
                if (Current.xUsePlatform != Platforms.NotSelected) return false;
                if (Current.mIsDesktop || Current.mIsBrowser) return false;
                return Current.mDisplaySizeInch >= Current.DisplaySizeLimitForTablet;
            }
        }
        /// <summary>
        /// Mirror of IsTablet using a strict less-than, so on a mobile device with NotSelected
        /// exactly one of the two is true, while a forced Desktop or Browser makes both false.
        /// </summary>
        public static bool IsPhone
        {
            get
            {
                if (Current.xUsePlatform == Platforms.Phone) return true;
                if (Current.xUsePlatform != Platforms.NotSelected) return false;
                if (Current.mIsDesktop || Current.mIsBrowser) return false;
                return Current.mDisplaySizeInch < Current.DisplaySizeLimitForTablet;
            }
        }

        public static float DisplaySizeInch
        {
            get
            {
                return Current.mDisplaySizeInch;
            }
        }
        /// <summary>
        /// Pure size tests that ignore the platform flags and the xUsePlatform override.
        /// </summary>
        public static bool IsDisplayTabletOrBigger { get { return Current.mDisplaySizeInch >= Current.DisplaySizeLimitForTablet; } }
        public static bool IsDisplayMiniOrSmaller { get { return Current.mDisplaySizeInch < Current.DisplaySizeLimitForMiniDesktop; } }


        /// <summary>
        /// Read by BuildAll, IsTablet and IsPhone; any value other than NotSelected overrides the
        /// runtime detection of browser, desktop and size class.
        /// </summary>
        public Platforms xUsePlatform = Platforms.NotSelected;
        public static int RandomSeedOffsetByDeviceID = 0;
        public float DisplaySizeLimitForTablet = 6f;
        public float DisplaySizeLimitForMiniDesktop = 13.5f;
        public string LanguageKeyPrefix = string.Empty;
        /// <summary>
        /// BuildAll uses this to set the EventSystem drag threshold as a share of screen height,
        /// never below EventDragTresholdMin pixels; a ratio of zero or less leaves the threshold
        /// untouched.
        /// </summary>
        public float EventDragTresholdRatioToScreenY = 0.05f;
        public float EventDragTresholdMin = 20;
        public bool IsBeta = false;

        public string xUseQualityInEditor = null;
        public bool xNoFrameRates = false;
        /// <summary>
        /// A value of -1 means not yet evaluated, 0 means off and 1 means on; IsDebug evaluates it
        /// lazily once, and CheckDebug can be called again to re-evaluate.
        /// </summary>
        private int mDebugMode = -1;
        public bool IsDebug
        {
            get
            {
                if (mDebugMode < 0)
                    CheckDebug();
                return mDebugMode > 0;
            }
        }
        public void CheckDebug() { mDebugMode = OnCheckingDebug() ? 1 : 0; }
        /// <summary>
        /// Turns debug on for non-release runs, beta builds and several test switches: console,
        /// clean-at-start or music-off persistence flags, advertiser test mode, FB logging, a
        /// positive iOS review day count, or an OrthoCamera with no control or no limits.
        /// Subclasses can override it to add rules.
        /// </summary>
        public virtual bool OnCheckingDebug()
        {
            // BuildAll fills these flags, so before the component has built they are all still
            // false and this returns true.
            if (!mIsEditor && (!mIsBuild || !mIsReleaseBuild)) return true;
            if (IsBeta) return true;
            if (MainCamera != null && MainCamera is OrthoCamera) { }

            // Reading PersistenceGlobals here can itself trigger LoadPersistenceGlobals.
            if (PersistenceGlobals != null)
            {
                if (PersistenceGlobals.xIsConsole) return true;
                if (PersistenceGlobals.xIsCleanPersistenceAtStart) return true;
                if (PersistenceGlobals.xIsMusicOff) return true;
                if (Advertiser != null && Advertiser.IsTestModeOnDevices) return true;
                if (FBManager != null && FBManager.xLogging) return true;
                if (PersistenceGlobals.ReviewManager != null && PersistenceGlobals.ReviewManager.xIOSNative_CurrentDays > 0) return true;
            }
            if (MainCamera != null && MainCamera is OrthoCamera)
            {
                if (((OrthoCamera)MainCamera).xNoControl || ((OrthoCamera)MainCamera).xNoLimits) return true;
            }
            return false;
        }
        public virtual bool OnCheckingAdvertisingIsEnabled()
        { return true; }

        /// <summary>
        /// Resolved lazily from the first object tagged Globals and cached; LoadComponent on it
        /// runs the loading path, which in play mode includes BuildAll. While no tagged object
        /// exists, the field stays null and the lookup repeats on each read.
        /// </summary>
        public static Globals Current
        {
            get
            {
                if (mCurrent == null)
                {
                    GameObject gsObject = GameObject.FindGameObjectWithTag("Globals");
					if (gsObject != null)
						mCurrent = gsObject.GetComponent<Globals>().LoadComponent<Globals>();
                }
                return mCurrent;
            }
        }
        private static Globals mCurrent = null;
        /// <summary>
        /// Set by LoadPersistenceGlobals to the GameObject of the kept PersistenceGlobals.
        /// </summary>
        public static GameObject PersistenceGlobalsObject = null;

        /// <summary>
        /// Outside play mode, returns the PureCamera on Camera.main without building. In play it
        /// builds first so mPlatformGlobals is chosen, then prefers the platform camera and falls
        /// back to GlobalCamera, loading whichever one it returns.
        /// </summary>
        public PureCamera MainCamera
        {
            get
            {
                if (!Application.isPlaying)
                {
                    PureCamera pc = Camera.main.GetComponent<PureCamera>();
                    return pc;
                }

                if (!isBuilt)
                    LoadComponent();
                if (mPlatformGlobals != null) // platform
                {
                    PureCamera pc = mPlatformGlobals.MainCamera;
                    if (pc != null)
                    {
                        pc.LoadComponent();
                        return pc;
                    }
                }
                if (GlobalCamera != null) // global fallback
                {
                    GlobalCamera.LoadComponent();
                    return GlobalCamera;
                }
                return null;
            }
        }
		public PureCamera GlobalCamera;

        /// <summary>
        /// Same lookup order as MainCamera: the platform light if set, otherwise
        /// GlobalShadowerLight, which may be null.
        /// </summary>
        public DropShadowLight ShadowerLight
        {
            get
            {
                if (!isBuilt)
                    LoadComponent();
                if (mPlatformGlobals != null) // platform
                {
                    DropShadowLight shadowerLight = mPlatformGlobals.ShadowerLight;
                    if (shadowerLight != null) return shadowerLight;
                }
                // global fallback
                return GlobalShadowerLight;
            }
        }
        public DropShadowLight GlobalShadowerLight;

        /// <summary>
        /// Loads on first access, so it can be reached before BuildAll runs; if no tagged object is
        /// found it stays null, and loading is tried again on every read.
        /// </summary>
        public static PersistenceGlobals PersistenceGlobals
        {
            get
            {
                if (Current.mPersistenceGlobals == null)
                    Current.LoadPersistenceGlobals();
                return Current.mPersistenceGlobals;
            }
        }
        public static Union.Common.PersistencePrefs Prefs
        {
            get { return PersistenceGlobals.Prefs; }
        }
        public static Union.Services.Purchaser Purchaser
        {
            get { return PersistenceGlobals.Purchaser; }
        }

		public MenuControlScene TransitionMenuControl;
		public GameObject LevelSources;
		public Advertiser Advertiser;
        public FBManager FBManager;
        public EventSystem EventSystem;

        /// <summary>
        /// Returns null when the main camera is not a T; MainCamera must be non-null here, because
        /// its GetType is called.
        /// </summary>
        public T LoadMainCamera<T>() where T : PureCamera
        {
            PureCamera pc = MainCamera;
            if (typeof(T).IsAssignableFrom(pc.GetType()))
                return pc.LoadIt<T>();
            return null;
        }
        /// <summary>
        /// Outside play mode only the base loading runs. In play the order is build, then load the
        /// advertiser, then notify PersistenceGlobals, which BuildAll has already loaded.
        /// </summary>
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            if (!Application.isPlaying) return;
            BuildAll();
            if (Advertiser != null)
                Advertiser.LoadComponent();
            if (PersistenceGlobals != null)
                PersistenceGlobals.OnGlobalsIsUsingIt();
        }

        /// <summary>
        /// Guards BuildAll so detection runs once; MainCamera and ShadowerLight trigger loading
        /// while it is still false.
        /// </summary>
        private bool isBuilt = false;
        /// <summary>
        /// Builds all by std platform settings, set flags and selects PlatformSettings.
        /// </summary>
        private void BuildAll()
        {
            if (isBuilt) return;
            isBuilt = true;
            // The editor flag is cleared here, which makes both build flags true on every run.
            mIsEditor = false;
            mIsBuild = !mIsEditor;
            mIsReleaseBuild = mIsBuild;

			// WEB
			mIsBrowser = Application.platform == RuntimePlatform.WebGLPlayer;
			// A forced platform overrides the WebGL check: Browser forces the flag on, and any
			// other choice forces it off.
			if (xUsePlatform == Platforms.Browser) mIsBrowser = true;
			else if (xUsePlatform != Platforms.NotSelected) mIsBrowser = false;
			// DESKTOP
			mIsDesktop = !Application.isMobilePlatform && !mIsBrowser;
			// Same override rule for desktop: forced Desktop sets it, and any other forced
			// platform clears it.
			if (xUsePlatform == Platforms.Desktop) mIsDesktop = true;
			else if (xUsePlatform != Platforms.NotSelected) mIsDesktop = false;

            // Diagonal in inches from pixels over dots per inch: 1080x1920 at 401 dpi gives about
            // 2.69 by 4.79, or 5.49 inches, which is below the 6 inch tablet limit.
            float x = (float)Screen.width / Screen.dpi;
            float y = (float)Screen.height / Screen.dpi;
            mDisplaySizeInch = Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));

			// Desktop and browser are tested before the size-based IsTablet, which reads the
			// mDisplaySizeInch computed just above.
			if (IsDesktop) mPlatform = Platforms.Desktop;
			else if (IsBrowser) mPlatform = Platforms.Browser;
			else if (IsTablet) mPlatform = Platforms.Tablet;
			else mPlatform = Platforms.Phone;
            Debug.Log("Globals: Detected platform:: sys:"+mPlatform + ", app:" + Application.platform + ", isWeb:" + mIsBrowser + ", isMobile:" + Application.isMobilePlatform);

            Debug.Log("Screen:" + Screen.width + "x" + Screen.height + ", inch:" + mDisplaySizeInch + ", safe:" + Screen.safeArea);

            mPlatformGlobals = null;
            // The first child PlatformGlobals whose Platform matches is used; without one the
            // build stops with an exception, and because isBuilt is already true it is not
            // attempted again.
            PlatformGlobals[] pgs = GetComponentsInChildren<PlatformGlobals>();
            foreach (PlatformGlobals pg in pgs)
            { if (pg.Platform != mPlatform) continue; mPlatformGlobals = pg; mPlatformGlobals.LoadComponent(); break; }
            if (mPlatformGlobals == null) throw new UnityException("There is no platform dependent globals for this platform:" + mPlatform);

            int qSys = SystemInfo.systemMemorySize, qVid = SystemInfo.graphicsMemorySize, qResX = Screen.width, qResY = Screen.height;
            String[] qSets = QualitySettings.names;

            Debug.Log("Globals: Quality infos: sys:" + qSys + ", vid:" + qVid + ", res:" + qResX + "x" + qResY + ", quality sets:" + qSets);
            // qOrder holds the Order of the last accepted preset, so later presets with a lower
            // Order are skipped while equal or higher ones replace it; with Orders 0, 2, 1 in
            // array order, the third is skipped once the second has matched.
            int qOrder = -1;
            int qLevel = -1;
            for (int i = 0; i < mPlatformGlobals.Qualities.Length; i++)
            {
                PlatformGlobalsQuality pq = mPlatformGlobals.Qualities[i];
                if (qOrder >= 0 && pq.Order < qOrder) continue;
                // Single-pass loop used as a block so each failed requirement can break out; a
                // negative limit, or a negative reported device value, disables that check.
                bool isThis=false; while (true)
                {
                    if (String.IsNullOrEmpty(pq.QualityName)) break;
                    if (pq.SystemMemoryMinimum >= 0 && qSys >= 0 && qSys < pq.SystemMemoryMinimum) break;
                    if (pq.VideoMemoryMinimum >= 0 && qVid >= 0 && qVid < pq.VideoMemoryMinimum) break;
                    if (pq.ScreenWidth >= 0 && qResX >= 0 && qResX < pq.ScreenWidth) break;
                    if (pq.ScreenHeight >= 0 && qResY >= 0 && qResY < pq.ScreenHeight) break;

                    isThis = true;
                    break;
                }

                if(!isThis) continue;
                // Matches the preset name to a Unity quality level, trying an exact match first
                // and then a case-insensitive one; presets with no matching level are skipped.
                int qSel = -1; for (int j = 0; j < qSets.Length; j++)
                {
                    if (qSets[j] == pq.QualityName)
                    { qSel = j; break; }
                    else if (qSets[j].ToLower() == pq.QualityName.ToLower())
                    { qSel = j; break; }
                }
                if (qSel < 0) continue;
                mPlatformQuality = pq;
                qOrder = pq.Order;
                qLevel = qSel;
            }
            // If no preset matched, the project's quality level is left unchanged and
            // PlatformQuality later supplies the Default preset.
            if (mPlatformQuality != null)
            {
                Debug.Log("Globals: SET new quality:" + mPlatformQuality.QualityName + ", limits sys:" + mPlatformQuality.SystemMemoryMinimum + ", vid:" + mPlatformQuality.VideoMemoryMinimum + ", res:" + mPlatformQuality.ScreenWidth + "x" + mPlatformQuality.ScreenHeight);
                QualitySettings.SetQualityLevel(qLevel);
            }

            // - after platform defined
            LoadPersistenceGlobals();


            if (EventSystem != null)
            {
                if (EventDragTresholdRatioToScreenY > 0)
                {
                    // A 1920 pixel tall screen at 0.05 gives 96 pixels; a 320 pixel screen would
                    // give 16, which is raised to the 20 minimum.
                    var t = Screen.height * EventDragTresholdRatioToScreenY;
                    if (t < EventDragTresholdMin) t = EventDragTresholdMin;
                    EventSystem.pixelDragThreshold = (int)t;
                }
            }

        }

        // Lets go platform way:
		private bool mIsEditor = false;
		private bool mIsBuild = false;
		private bool mIsReleaseBuild = false;
		private bool mIsDesktop = false;
        private bool mIsBrowser = false;
		private Platforms mPlatform = Platforms.Desktop;
		private float mDisplaySizeInch = 0;
		private PlatformGlobals mPlatformGlobals = null;
        private PlatformGlobalsQuality mPlatformQuality = null;

        [HideInInspector]
        protected PersistenceGlobals mPersistenceGlobals = null;

        /// <summary>
        /// Among objects tagged PersistenceGlobals, the first that is already valid is kept.
        /// Otherwise a candidate that passes the parent check, or else the first one loaded, is
        /// adopted and marked valid. The kept object is detached and survives scene loads, and
        /// every other tagged object is destroyed.
        /// </summary>
        private void LoadPersistenceGlobals()
        {
            if (mPersistenceGlobals != null)
                return;
            PersistenceGlobals newPG = null;
            GameObject[] pgs = GameObject.FindGameObjectsWithTag("PersistenceGlobals");
            foreach (GameObject pgo in pgs)
            {
                var pg = LoadComponent<PersistenceGlobals>(pgo);
                if (pg == null) continue;
                if (pg.IsValid)
                {
                    mPersistenceGlobals = pg;
                    break;
                }
                if (pg.transform.parent == gameObject) // support for editor, cause in editor this transform can go far away from hierarchy, we set it globals, so globals is not adding it
                {
                    newPG = pg; continue;
                }
                if (newPG == null)
                {
                    newPG = pg; continue;
                }
            }
            if (mPersistenceGlobals == null)
            {
                // With no usable tagged object nothing is kept, and the field stays null.
                if (newPG == null) return;
                newPG.IsValid = true;
                mPersistenceGlobals = newPG;
            }
            if (Application.isPlaying)
                mPersistenceGlobals.transform.SetParent(null); // break out independently from here

            PersistenceGlobalsObject = mPersistenceGlobals.gameObject;
            // A failure to mark the object persistent is only logged, and loading continues.
            try
            {
                if (Application.isPlaying)
                    DontDestroyOnLoad(PersistenceGlobalsObject);
            }
            catch
            {
                Debug.LogWarning("Can't set dont destroy on PersistenceGlobals!");
            }
            foreach (GameObject pgo in pgs)
            {
                if (PersistenceGlobalsObject == pgo) continue;
                Toolkit.Destroy(pgo);
            }
        }

        public void SetSystemSleepTimeout() { Screen.sleepTimeout = SleepTimeout.SystemSetting; }
        public void SetNoSleepTimeout() { Screen.sleepTimeout = SleepTimeout.NeverSleep; }

        /// <summary>
        /// Both language lookups prepend LanguageKeyPrefix when it is set, so prefix "ui." with key
        /// "start" queries "ui.start".
        /// </summary>
        public bool HasLanguage(String key)
        {
            if (!String.IsNullOrEmpty(LanguageKeyPrefix))
                key = LanguageKeyPrefix + key;
            return PersistenceGlobals.HasLanguage(key);
        }

        public String GetLanguageValue(string key, bool isWarning=true)
        {
            if (!String.IsNullOrEmpty(LanguageKeyPrefix))
                key = LanguageKeyPrefix + key;
            return PersistenceGlobals.GetLanguageValue(key, isWarning);
        }

        /// <summary>
        /// Cache indexed by level number; slots stay null until GetLevel loads them, and the array
        /// only grows.
        /// </summary>
        protected LevelSource[] levelSources = new LevelSource[0];
		/// <summary>
		/// Returns the cached level, or else instantiates the Resources prefab at
		/// LevelSourcePathAndPrefix plus the platform LevelSuffix plus the index, so prefix
		/// "Levels/L", suffix "_m" and index 3 load "Levels/L_m3". A negative index, an empty path
		/// or a missing resource gives null; a prefab without a LevelSource, or with a different
		/// Index, throws.
		/// </summary>
		public LevelSource GetLevel(int levelIndex)
        {
            if (levelIndex < 0) return null;
            LevelSource c = null;
            // Single-pass loop: break leaves with either the cached level or the newly stored one.
            while (true)
            {
                if (levelIndex < levelSources.Length)
                {
                    c = levelSources[levelIndex];
                    if (c != null) break;
                }
                String path = PersistenceGlobals.LevelSourcePathAndPrefix;
                if (String.IsNullOrEmpty(path))
                    return null;
                if (!String.IsNullOrEmpty(mPlatformGlobals.LevelSuffix))
                    path += mPlatformGlobals.LevelSuffix;
                path += levelIndex;
                GameObject go1 = Resources.Load<GameObject>(path);
                if (go1 == null)
                    return null;
                GameObject go2 = GameObject.Instantiate(go1);
                if (go2 == null)
                    return null;
                // The copy ends up inactive and, when LevelSources is set, is parented under it.
                go2.SetActive(true);
                go2.SetActive(false); // to touch it 
                if (LevelSources != null)
                    go2.transform.SetParent(LevelSources.transform);
                c = LoadComponent<LevelSource>(go2);
                if (c == null)
                    throw new UnityException("Wrong typed source of level:" + go2 + ", loaded from:" + path);
                if (c.Index != levelIndex)
                    throw new UnityException("Wrong indexed source of level:" + c + ", its index:" + c.Index + ", requested index:" + levelIndex + ", loaded from:" + path);
                // Grows the cache to Prefs.LevelsNumber, or to index plus one if that is larger,
                // and copies the old entries; with 10 levels and index 12 the new array has 13
                // slots.
                if (levelIndex >= levelSources.Length)
                {
                    int ln = Prefs.LevelsNumber;
                    if (levelIndex >= ln) ln = levelIndex + 1;
                    LevelSource[] ls = new LevelSource[ln];
                    levelSources.CopyTo(ls, 0);
                    levelSources = ls;
                }
                levelSources[levelIndex] = c;
                break;
            }
            return c;
        }
		public void FlushAllLevels()
        {
        }
		public LevelSource[] GetAllLevels()
        {
            return levelSources;
        }
        /// <summary>
        /// Reads the current user's prefs for this level through PersistenceGlobals.
        /// </summary>
        public PersistenceUserLevelPrefs GetLevelPrefs(int levelIndex)
        {
            PersistenceUserLevelPrefs lprefs = PersistenceGlobals.CurrentUserPrefs.SeekLevel(levelIndex);
            return lprefs;
        }

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();
        }
    }
}
