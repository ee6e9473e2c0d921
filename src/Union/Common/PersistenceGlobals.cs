/*
 * Central game-wide Unity component. On first use it loads the player preferences. Each frame it
 * sizes the game window, runs queued scene loads, advances a music crossfade state machine and
 * starts in-app purchasing after a delay. It also converts localized text characters, forwards
 * purchase and review requests to their managers, and queues their outcomes as events for the UI
 * to collect. The preferences object comes from the virtual OnGettingPrefs, which the static
 * helpers bypass by reading Globals.Prefs directly. Awake arms the first screen refresh, and
 * loading then builds languages, purchasing, music, review and tracking in that order.
 */
namespace Union.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using KetosGames.SceneTransition;
    using Union.Menu;
    using Union.Services;
    using Union.Visuals;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Implements both listener interfaces so it can register itself on the Purchaser and
    /// ReviewManager it is given. It only does so when no other listener is already set.
    /// </summary>
    public class PersistenceGlobals : LoadableComponent, PurchaserListener, ReviewListener
    {
        #region Common

        /// <summary>
        /// Turns on the debug logs for scene loading, language changes, music phases and tracking.
        /// Purchase logging is controlled by the Purchaser's own IsConsoleLog flag instead.
        /// </summary>
        public bool xIsConsole;
        /// <summary>
        /// When true, OnGlobalsIsUsingIt skips Prefs.Load, so the session starts from whatever
        /// unloaded object OnGettingPrefs returns.
        /// </summary>
        public bool xIsCleanPersistenceAtStart = false;
        /// <summary>
        /// When true, the current user's MusicVolume is forced to 0 the first time the component is
        /// used.
        /// </summary>
        public bool xIsMusicOff = false;

        [HideInInspector]
        public bool IsValid;
        public string LevelSourcePathAndPrefix;
        public string MusicSourcePathAndPrefix;
        public string DefaultMusicName;

        /// <summary>
        /// Routes scene loads through the SceneLoader coroutine. While the loader's own loading
        /// scene is active, it also blocks any new load request.
        /// </summary>
        public bool IsKetosSceneLoading;

        /// <summary>
        /// Scene requested by other code and polled every Update. It stays set until a later frame
        /// finds it equal to the active scene's name, and only then is it cleared.
        /// </summary>
        [HideInInspector]
        public string NextScene;

        /// <summary>
        /// Consumed once by RefreshSceneLoading after the scene has loaded, then reset to null.
        /// </summary>
        [HideInInspector]
        public string NextMenuName;

        /// <summary>
        /// Passed with NextMenuName to AccomplishTransitionTo after loading, then reset to null.
        /// </summary>
        [HideInInspector]
        public string ActiveTransitionType;

        /// <summary>
        /// Guards OnGlobalsIsUsingIt so its load and run counting happen once per component
        /// instance.
        /// </summary>
        protected bool isPerfsLoaded;

        public static bool IsFullscreen
        {
            get
            {
                return UnityEngine.Screen.fullScreen;
            }
        }

        public static PersistencePrefs CurrentPrefs
        {
            get
            {
                return Globals.Prefs;
            }
        }

        public static PersistenceUserPrefs CurrentUserPrefs
        {
            get
            {
                return Globals.Prefs.CurrentUser;
            }
        }

        /// <summary>
        /// Falls back from the last played level to the configured first level. For example, with
        /// LastPlayedLevelIndex -1 and FirstLevelIndex 3 the result is 3. If both are negative it
        /// throws.
        /// </summary>
        public static int CurrentLevelIndex
        {
            get
            {
                int levelIndex = CurrentUserPrefs.LastPlayedLevelIndex;

                if (levelIndex < 0)
                {
                    levelIndex = Globals.Prefs.FirstLevelIndex;
                }

                if (levelIndex < 0)
                {
                    throw new UnityException("There is no level selected (as last or as first)!");
                }

                return levelIndex;
            }
        }

        /// <summary>
        /// Inherits the throw from CurrentLevelIndex when no level can be chosen.
        /// </summary>
        public static LevelSource CurrentLevelSource
        {
            get
            {
                LevelSource level = Globals.Current.GetLevel(CurrentLevelIndex);

                return level;
            }
        }

        public static PersistenceUserLevelPrefs CurrentUserLevelPrefs
        {
            get
            {
                // SeekLevel receives the same fallback index, so the per-user level prefs match
                // CurrentLevelSource.
                PersistenceUserLevelPrefs level = CurrentUserPrefs.SeekLevel(CurrentLevelIndex);

                return level;
            }
        }

        /// <summary>
        /// Calls OnGettingPrefs on every access. The base returns null, so a derived class must
        /// supply the object before any member that touches Prefs runs.
        /// </summary>
        public PersistencePrefs Prefs
        {
            get
            {
                return this.OnGettingPrefs();
            }
        }

        public int PersistenceUpdateCounter
        {
            get
            {
                return this.Prefs.UpdateCounter;
            }
        }

        /// <summary>
        /// Runs only on its first call. Prefs are loaded before FirstRunYearsAndDays is read, so a
        /// stored first-run date is not overwritten by today's date. The date is stamped only while
        /// it is zero or negative. GameRunNumber is then incremented and marked dirty once per
        /// instance.
        /// </summary>
        public virtual void OnGlobalsIsUsingIt()
        {
            if (this.isPerfsLoaded)
            {
                return;
            }

            this.isPerfsLoaded = true;

            if (!this.xIsCleanPersistenceAtStart)
            {
                this.Prefs.Load();
            }

            if (this.xIsMusicOff)
            {
                this.Prefs.CurrentUser.MusicVolume = 0;
            }

            if (this.Prefs.CurrentUser.FirstRunYearsAndDays <= 0)
            {
                this.Prefs.CurrentUser.FirstRunYearsAndDays = Toolkit.CurrentDateYearsAndDays;
                this.Prefs.SetDirty();
            }

            this.Prefs.CurrentUser.GameRunNumber++;
            this.Prefs.SetDirty();
            this.Prefs.CurrentUser.OnRefreshingAsCurrentUser();
        }

        public virtual PersistencePrefs OnGettingPrefs()
        {
            return null;
        }

        /// <summary>
        /// Starts the countdown that later triggers the first RefreshScreen from UpdateScreen.
        /// </summary>
        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();
            this.AwakeScreen();
        }

        /// <summary>
        /// Languages are built first, so text refreshed during later steps uses the selected
        /// language. Music loading only queues DefaultMusicName; the track actually loads during
        /// the next Update.
        /// </summary>
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            this.BuildLanguages();
            this.LoadPurchasing();
            this.LoadMusicAndSounds();
            this.LoadReview();
            this.LoadTracking();
        }

        protected override void OnComponentIsDestroying()
        {
            base.OnComponentIsDestroying();
            this.DestroyLanguages();
            this.DestroyPurchasing();
            this.DestroyReview();
            this.DestroyTracking();
        }

        /// <summary>
        /// Subscribes only while enabled, so a disabled or destroyed component is no longer called
        /// back by sceneLoaded.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += this.OnLevelFinishedLoading;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= this.OnLevelFinishedLoading;
        }

        /// <summary>
        /// Gives a pending menu-controller transition the chance to finish once Unity reports the
        /// new scene.
        /// </summary>
        public virtual void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            this.RefreshSceneLoading();
        }

        /// <summary>
        /// Per-frame order: screen, then scene, then music, then the purchase init timer.
        /// </summary>
        protected virtual void Update()
        {
            this.UpdateScreen();
            this.UpdateScene();
            this.UpdateMusicAndSounds();
            this.UpdatePurchasing();
        }

        #endregion

        #region MultiMedia

        /// <summary>
        /// Seconds after Awake before the current fullscreen state is re-applied with a computed
        /// window size.
        /// </summary>
        public float ScreenFirstRefreshTime = 0.5f;
        /// <summary>
        /// Seconds after a resolution change before the preferences are force-saved by
        /// UpdateScreen.
        /// </summary>
        public float ScreenUpdateSafetyTime = 0.5f;

        /// <summary>
        /// The window border on each side is the larger of WindowBorderMin and the desktop size
        /// times WindowBorderRatioToDesktop.
        /// </summary>
        public float WindowBorderMin = 50;
        public float WindowBorderRatioToDesktop = 0.05f;

        /// <summary>
        /// Tri-state request read by RefreshScreen: -1 means nothing pending, 0 means switch to
        /// windowed and 1 means switch to fullscreen. RefreshScreen resets it to -1 after acting.
        /// </summary>
        public int IsFullscreenSet = -1;

        public SnapshotPoint.Types PreferredSnapshotPointType = SnapshotPoint.Types.ExitPoint;

        private float screenFirstRefreshTimer = 0;
        private float screenUpdateSafetyTimer = 0;

        public void AwakeScreen()

        {
            this.screenFirstRefreshTimer = this.ScreenFirstRefreshTime;
        }

        /// <summary>
        /// Acts only when a mode request is pending. Fullscreen uses the desktop resolution as a
        /// borderless FullScreenWindow. Windowed mode fits the saved size or aspect into the
        /// desktop minus borders. Example: 1920x1080 desktop, ratio 0.05, min 50 gives borders 96
        /// and 54 and a maximum of 1728x972. With aspect 4:3 the used size is 1440x1080, and the
        /// zooms are 1.2 and 0.9. The smaller zoom, 0.9, yields 1296x972.
        /// </summary>
        public void RefreshScreen()
        {
            PersistenceUserPrefs userPrefs = CurrentUserPrefs;

            if (this.IsFullscreenSet >= 0)
            {
                bool isFullscreen = this.IsFullscreenSet == 1;

                if (isFullscreen)
                {
                    UnityEngine.Debug.Log("Switching to fullscreen:" + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
                    UnityEngine.Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow);
                }
                else
                {
                    // Screen.currentResolution reports the desktop resolution, not the window, so
                    // the borders are measured against the monitor.
                    float desktopWidth = UnityEngine.Screen.currentResolution.width;
                    float desktopHeight = UnityEngine.Screen.currentResolution.height;

                    float borderWidth = desktopWidth * this.WindowBorderRatioToDesktop;
                    if (borderWidth < this.WindowBorderMin)
                    {
                        borderWidth = this.WindowBorderMin;
                    }

                    float borderHeight = desktopHeight * this.WindowBorderRatioToDesktop;
                    if (borderHeight < this.WindowBorderMin)
                    {
                        borderHeight = this.WindowBorderMin;
                    }

                    // Neither maximum drops below 100 pixels, even on very small desktops or with
                    // large borders.
                    float maxWidth = desktopWidth - borderWidth * 2;
                    if (maxWidth < 100)
                    {
                        maxWidth = 100;
                    }

                    float maxHeight = desktopHeight - borderHeight * 2;
                    if (maxHeight < 100)
                    {
                        maxHeight = 100;
                    }

                    float usedWidth = desktopWidth;
                    float usedHeight = desktopHeight;

                    // A saved explicit size takes priority over a saved aspect. With neither
                    // saved, the full desktop size is used.
                    if (userPrefs.ScreenWidth > 0 && userPrefs.ScreenHeight > 0)
                    {
                        usedWidth = userPrefs.ScreenWidth;
                        usedHeight = userPrefs.ScreenHeight;
                    }
                    else if (userPrefs.ScreenAspect > 0)
                    {
                        // Shrinks one dimension of the desktop size to match the aspect. A wider
                        // desktop loses width, and a taller one loses height.
                        if (usedWidth / usedHeight > userPrefs.ScreenAspect)
                        {
                            usedWidth = usedHeight * userPrefs.ScreenAspect;
                        }
                        else
                        {
                            usedHeight = usedWidth / userPrefs.ScreenAspect;
                        }
                    }

                    float widthZoom = maxWidth / usedWidth;
                    float heightZoom = maxHeight / usedHeight;

                    // The smaller zoom keeps both sides inside the maximum while preserving the
                    // ratio. Zoom can exceed 1: a saved 800x600 against 1728x972 gets zoom 1.62
                    // and grows to 1296x972.
                    float zoom = (widthZoom < heightZoom) ? widthZoom : heightZoom;

                    int targetWidth = (int)(usedWidth * zoom);
                    int targetHeight = (int)(usedHeight * zoom);

                    UnityEngine.Debug.Log("Switching to windowed:" + targetWidth + "x" + targetHeight + ", desktop:" + usedWidth + "x" + usedHeight + ", border zoomed:" + zoom);
                    UnityEngine.Screen.SetResolution(targetWidth, targetHeight, false);
                }

                // Clearing the request and arming the safety timer lets UpdateScreen save the new
                // window size once the resolution change has settled.
                this.IsFullscreenSet = -1;
                CurrentPrefs.SetDirty();
                this.screenUpdateSafetyTimer = this.ScreenUpdateSafetyTime;
            }
        }

        /// <summary>
        /// The first countdown fires once. It reads the current fullscreen state into
        /// IsFullscreenSet, so RefreshScreen re-applies that mode with the computed size. The
        /// safety countdown force-saves prefs when it expires. If a new mode request is pending at
        /// that moment, the save is skipped until a later RefreshScreen re-arms the timer.
        /// </summary>
        private void UpdateScreen()
        {
            if (this.screenFirstRefreshTimer > 0)
            {
                this.screenFirstRefreshTimer -= Time.deltaTime;

                if (this.screenFirstRefreshTimer <= 0)
                {
                    this.IsFullscreenSet = UnityEngine.Screen.fullScreen ? 1 : 0;
                    this.RefreshScreen();
                }
            }

            if (this.screenUpdateSafetyTimer <= 0)
            {
                return;
            }

            this.screenUpdateSafetyTimer -= Time.deltaTime;

            if (this.screenUpdateSafetyTimer > 0)
            {
                return;
            }

            if (this.IsFullscreenSet >= 0)
            {
                return;
            }

            this.Prefs.SaveForced();
        }

        /// <summary>
        /// Set when a load starts while Globals.Current.TransitionMenuControl exists. It keeps
        /// IsSceneLoading true until RefreshSceneLoading finishes the menu transition.
        /// </summary>
        private bool mIsSceneLoadingAccomplishedOnMenuController;

        private bool mIsSceneLoading;
        private string mSceneLoading;

        public bool IsSceneLoading
        {
            get
            {
                return this.mIsSceneLoading || this.mIsSceneLoadingAccomplishedOnMenuController;
            }
        }

        /// <summary>
        /// Polls NextScene each frame, always requesting the non-async path. The Ketos setting can
        /// still switch it to the coroutine.
        /// </summary>
        private void UpdateScene()
        {
            if (string.IsNullOrEmpty(this.NextScene))
            {
                return;
            }

            this.LoadNextScene(false);
        }

        /// <summary>
        /// Guards, in order: no request, a load already running, the requested scene already active
        /// (the request is simply cleared), or the Ketos loading scene showing. Only after these
        /// does it mark the load in progress. The synchronous branch clears the in-progress flags
        /// right after calling LoadScene, while the coroutine branches clear them when loading
        /// completes.
        /// </summary>
        private void LoadNextScene(bool isAsyncLoading)
        {
            if (string.IsNullOrEmpty(this.NextScene))
            {
                return;
            }

            if (this.mIsSceneLoading)
            {
                return;
            }

            UnityEngine.SceneManagement.Scene activeScene = SceneManager.GetActiveScene();

            if (this.NextScene == activeScene.name)
            {
                this.NextScene = null;
                return;
            }

            if (this.IsKetosSceneLoading)
            {
                SceneLoader loader = SceneLoader.Instance;

                if (loader != null)
                {
                    // While the loader's intermediate scene is active, the request waits rather
                    // than starting a second load.
                    if (activeScene.name == loader.LoadingSceneName)
                    {
                        return;
                    }
                }
            }

            // Records the menu controller before the scene changes, so RefreshSceneLoading knows a
            // transition must be accomplished afterwards.
            if (Globals.Current.TransitionMenuControl != null)
            {
                this.mIsSceneLoadingAccomplishedOnMenuController = true;
            }

            this.mIsSceneLoading = true;
            this.mSceneLoading = this.NextScene;
            UnityEngine.Debug.Log("Load scene:" + this.mSceneLoading);

            if (this.IsKetosSceneLoading)
            {
                this.StartCoroutine(this.LoadSceneAsync());
                return;
            }

            if (isAsyncLoading)
            {
                this.StartCoroutine(this.LoadSceneAsync());
                return;
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene(this.mSceneLoading);

            this.mIsSceneLoading = false;
            this.mSceneLoading = null;
        }

        /// <summary>
        /// Waits 0.1 s, then loads either through SceneLoader or with Unity's LoadSceneAsync,
        /// polling each frame until done. With Ketos, fade-in is held until RefreshSceneLoading
        /// releases it. After clearing the load flags it waits up to ten 0.1 s steps (1 s) for the
        /// menu flag to be cleared.
        /// </summary>
        private IEnumerator LoadSceneAsync()
        {
            if (this.mIsSceneLoading)
            {
                if (this.xIsConsole)
                {
                    UnityEngine.Debug.Log("LoadSceneAsync(): Loading scene asynchronized is started:" + this.mSceneLoading);
                }

                yield return new WaitForSeconds(0.1f);

                if (this.IsKetosSceneLoading)
                {
                    if (this.xIsConsole)
                    {
                        UnityEngine.Debug.Log("LoadSceneAsync(): Ketos loader");
                    }

                    SceneLoader.Instance.IsWaitingBeforeFadingIn = true;
                    SceneLoader.LoadScene(this.mSceneLoading);

                    while (true)
                    {
                        SceneLoader loader = SceneLoader.Instance;

                        if (!loader.IsLoading)
                        {
                            break;
                        }

                        yield return null;
                    }

                    if (this.xIsConsole)
                    {
                        UnityEngine.Debug.Log("LoadSceneAsync(): Ketos loaded the scene.");
                    }
                }
                else
                {
                    AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(this.mSceneLoading);

                    while (!async.isDone)
                    {
                        yield return null;
                    }
                }

                // These flags must be cleared before RefreshSceneLoading can act, since it returns
                // early while mIsSceneLoading is still set.
                this.mIsSceneLoading = false;
                this.mSceneLoading = null;

                for (int t = 0; t < 10; t++)
                {
                    if (!this.mIsSceneLoadingAccomplishedOnMenuController)
                    {
                        break;
                    }

                    yield return new WaitForSeconds(0.1f);
                }

                if (this.xIsConsole)
                {
                    UnityEngine.Debug.Log("LoadSceneAsync(): Accomplished and loaded.");
                }
            }
        }

        /// <summary>
        /// Runs from sceneLoaded and only acts when a menu transition is pending and no load is
        /// still flagged. The menu name and transition type are copied and cleared first, so each
        /// is consumed once. The menu is fully updated before the transition is accomplished, and
        /// the Ketos fade-in is then released.
        /// </summary>
        public void RefreshSceneLoading()
        {
            if (!this.mIsSceneLoadingAccomplishedOnMenuController)
            {
                return;
            }

            if (this.mIsSceneLoading)
            {
                return;
            }

            this.mIsSceneLoadingAccomplishedOnMenuController = false;

            string nextMenuName = this.NextMenuName;
            string activeTransitionType = this.ActiveTransitionType;

            this.NextMenuName = null;
            this.ActiveTransitionType = null;

            MenuControlScene menu = Globals.Current.TransitionMenuControl;

            if (menu != null)
            {
                menu.FirstUpdateAll();
                menu.AccomplishTransitionTo(nextMenuName, activeTransitionType);
            }

            if (this.IsKetosSceneLoading)
            {
                SceneLoader.Instance.IsWaitingBeforeFadingIn = false;
            }

            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("RefreshSceneLoading(): Menu control is accomplished!");
            }
        }

        #endregion

        #region Localization

        public static string GlobalLanguageCode = "Global.LanguageCode";

        /// <summary>
        /// Character substitution map built from the "Language.C2C" term. Consecutive characters
        /// form source/target pairs.
        /// </summary>
        private Dictionary<char, char> languageC2C = new Dictionary<char, char>();
        /// <summary>
        /// Replaces "." in numbers formatted by GetFloatText. It falls back to "." when the term is
        /// empty.
        /// </summary>
        private string languageDecimalPoint = ".";

        /// <summary>
        /// Reads the I2 localization code directly. Setting it goes through ChangeLanguage, so
        /// unmatched codes are ignored.
        /// </summary>
        public string LanguageCode
        {
            get
            {
                return I2.Loc.LocalizationManager.CurrentLanguageCode;
            }

            set
            {
                this.ChangeLanguage(value);
            }
        }

        private void BuildLanguages()
        {
            this.ReloadLanguageSettings();
        }

        private void DestroyLanguages()
        {
        }

        /// <summary>
        /// The code must not be null, since it is lowercased first. Nothing changes when the
        /// current code equals the request or contains it; for example, current "en-US" and request
        /// "en" keep "en-US". Otherwise the request is resolved against the available codes, and an
        /// unmatched request leaves the language as it was. A successful change reloads the
        /// substitution map and decimal point.
        /// </summary>
        private void ChangeLanguage(string languageCode)
        {
            languageCode = languageCode.ToLower();

            if (I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower() == languageCode)
            {
                return;
            }

            if (I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower().Contains(languageCode))
            {
                return;
            }

            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("PG: ChangeLanguage: It's a new language:" + languageCode + ", last:" + I2.Loc.LocalizationManager.CurrentLanguageCode);
            }

            string newLanguageCode = this.GetAvailableLanguageCode(languageCode);

            if (string.IsNullOrEmpty(newLanguageCode))
            {
                if (this.xIsConsole)
                {
                    UnityEngine.Debug.Log("PG: ChangeLanguage: This code could not be set:" + languageCode);
                }

                return;
            }

            languageCode = newLanguageCode;

            I2.Loc.LocalizationManager.CurrentLanguageCode = languageCode;

            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("PG: ChangeLanguage: New language code:" + I2.Loc.LocalizationManager.CurrentLanguageCode + ", language:" + I2.Loc.LocalizationManager.CurrentLanguage);
            }

            this.ReloadLanguageSettings();
        }

        /// <summary>
        /// Rebuilds the per-language state after any language change. The term is read in pairs, so
        /// "XYZW" maps X to Y and Z to W. An odd trailing character is ignored, and a repeated
        /// source character makes Dictionary.Add throw. Every loaded TextMeshProSprite, including
        /// inactive ones, is then asked to refresh its text.
        /// </summary>
        private void ReloadLanguageSettings()
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("PG: ReloadLanguageSettings: Current language code:" + I2.Loc.LocalizationManager.CurrentLanguageCode + ", language:" + I2.Loc.LocalizationManager.CurrentLanguage);
            }

            this.languageC2C.Clear();

            string tConditionC2CText = I2.Loc.LocalizationManager.GetTermTranslation("Language.C2C");

            if (!string.IsNullOrEmpty(tConditionC2CText))
            {
                for (int t = 0, tN = tConditionC2CText.Length; t < (tN - 1); t += 2)
                {
                    char c = tConditionC2CText[t];
                    char o = tConditionC2CText[t + 1];

                    this.languageC2C.Add(c, o);
                }
            }

            string dText = I2.Loc.LocalizationManager.GetTermTranslation("Language.DecimalPoint");

            if (!string.IsNullOrEmpty(dText))
            {
                this.languageDecimalPoint = dText;
            }
            else
            {
                this.languageDecimalPoint = ".";
            }

            TextMeshProSprite[] sprites = Resources.FindObjectsOfTypeAll<TextMeshProSprite>();

            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("PG: ReloadLanguageSettings: Change languages on texts:" + sprites);
            }

            foreach (TextMeshProSprite sprite in sprites)
            {
                sprite.RefreshText();
            }
        }

        public string[] GetAvailableLanguages()
        {
            List<string> languages = I2.Loc.LocalizationManager.GetAllLanguages();
            return languages.ToArray();
        }

        /// <summary>
        /// Matches case-insensitively but returns the code in its stored casing. An exact match
        /// wins immediately; otherwise the last code containing the request is used. For example, a
        /// request of "en" against ["en-US", "en-GB"] returns "en-GB". Returns null when nothing
        /// matches.
        /// </summary>
        public string GetAvailableLanguageCode(string languageCode)
        {
            languageCode = languageCode.ToLower();

            var languageCodes = Globals.PersistenceGlobals.GetAvailableLanguageCodes();
            string recommended = null;
            string lowerCase;
            
            foreach (string code in languageCodes)
            {
                lowerCase = code.ToLower();

                if (lowerCase == languageCode)
                {
                    recommended = code;
                    break;
                }

                if (lowerCase.Contains(languageCode))
                {
                    recommended = code;
                }
            }

            return recommended;
        }

        /// <summary>
        /// Languages without a code are skipped, so the result can be shorter than
        /// GetAvailableLanguages.
        /// </summary>
        public string[] GetAvailableLanguageCodes()
        {
            List<string> codes = new List<string>();

            foreach (string language in this.GetAvailableLanguages())
            {
                string code = I2.Loc.LocalizationManager.GetLanguageCode(language);
                if (string.IsNullOrEmpty(code))
                {
                    continue;
                }

                codes.Add(code);
            }

            return codes.ToArray();
        }

        /// <summary>
        /// Each character is kept when the given sprite can render it. With no sprite and an empty
        /// map it is also kept. Otherwise the map is tried, and any unmapped character falls back
        /// to Toolkit.GetLetterWithoutDiacritics. The builder is created only at the first changed
        /// character, copying the unchanged prefix. A text with no changes is returned as the same
        /// string.
        /// </summary>
        public string ConvertLanguageChars(string text, TextMeshProSprite textSprite = null)
        {
            System.Text.StringBuilder tConverted = null;

            for (int t = 0; t < text.Length; t++)
            {
                char oldChar = text[t];
                char newChar = oldChar;

                while (true)
                {
                    if (textSprite != null)
                    {
                        if (textSprite.IsValidChar(oldChar))
                        {
                            break;
                        }
                    }
                    else if (this.languageC2C.Count <= 0)
                    {
                        break;
                    }

                    if (this.languageC2C.Count > 0)
                    {
                        if (this.languageC2C.TryGetValue(oldChar, out newChar))
                        {
                            break;
                        }

                        // A failed TryGetValue overwrites newChar with the default char, so it is
                        // restored before the diacritics fallback.
                        newChar = oldChar;
                    }

                    newChar = Toolkit.GetLetterWithoutDiacritics(oldChar);
                    break;
                }

                if (oldChar != newChar)
                {
                    if (tConverted == null)
                    {
                        tConverted = new System.Text.StringBuilder();

                        if (t > 0)
                        {
                            tConverted.Append(text.Substring(0, t));
                        }
                    }

                    oldChar = newChar;
                }

                if (tConverted != null)
                {
                    tConverted.Append(oldChar);
                }
            }

            if (tConverted != null)
            {
                text = tConverted.ToString();
            }

            return text;
        }

        /// <summary>
        /// True when I2 returns any translation for the key, even an empty one.
        /// </summary>
        public bool HasLanguage(string key)
        {
            string s = I2.Loc.LocalizationManager.GetTermTranslation(key);
            return s != null;
        }

        /// <summary>
        /// Returns null for unknown keys, logging a warning unless isWarning is false. Known values
        /// pass through ConvertLanguageChars without a sprite, so only the map and diacritics
        /// stripping apply.
        /// </summary>
        public string GetLanguageValue(string key, bool isWarning = true)
        {
            string text = I2.Loc.LocalizationManager.GetTermTranslation(key);

            if (text == null)
            {
                if (isWarning)
                {
                    UnityEngine.Debug.LogWarning("Unknown language key requested:" + key);
                }

                return null;
            }

            text = this.ConvertLanguageChars(text);
            return text;
        }

        /// <summary>
        /// Fractions are clamped to 0..6. Example: 3.14159 with 2 fractions formats as "3.14", and
        /// with a decimal point of "," becomes "3,14". Only a "." present in the formatted text is
        /// replaced.
        /// </summary>
        public string GetFloatText(float value, int fractions = 0)
        {
            if (fractions < 0)
            {
                fractions = 0;
            }
            else if (fractions > 6)
            {
                fractions = 6;
            }

            string text = value.ToString("F" + fractions);

            text = text.Replace(".", this.languageDecimalPoint);

            return text;
        }

        #endregion

        #region Purchasing

        public Purchaser Purchaser;

        /// <summary>
        /// FIFO queue of purchase outcomes, drained one at a time by TakeLastEventAndError.
        /// </summary>
        private List<PurchaseEventHolder> purchaserLastEvents = new List<PurchaseEventHolder>();

        /// <summary>
        /// Number of outstanding purchaser requests, kept by OnPurchasingEvent. Callers may only
        /// reset it: any value other than 0 throws.
        /// </summary>
        public int PurchaserRequestCounter
        {
            get
            {
                return this.mPurchaserRequestCounter;
            }

            set
            {
                if (value != 0)
                {
                    throw new UnityException("It could be cleared only!");
                }

                this.mPurchaserRequestCounter = value;
            }
        }

        private int mPurchaserRequestCounter = 0;

        /// <summary>
        /// Counts down in unscaled time, so a paused time scale does not delay store
        /// initialization.
        /// </summary>
        private float purchaserInitTimer = 0;

        /// <summary>
        /// Registers this component as listener only if the Purchaser has none. Initialization
        /// itself is deferred two seconds via purchaserInitTimer.
        /// </summary>
        private void LoadPurchasing()
        {
            this.mPurchaserRequestCounter = 0;

            this.purchaserLastEvents.Clear();

            if (this.Purchaser != null)
            {
                if (this.Purchaser.Listener == null)
                {
                    this.Purchaser.Listener = this;
                }
            }

            this.purchaserInitTimer = 2.0f;
        }

        /// <summary>
        /// Unregisters only when this component is still the listener, leaving any other listener
        /// untouched.
        /// </summary>
        private void DestroyPurchasing()
        {
            if (this.Purchaser != null)
            {
                if (this.Purchaser.Listener == this)
                {
                    this.Purchaser.Listener = null;
                }
            }

            this.purchaserLastEvents.Clear();
        }

        /// <summary>
        /// Calls InitPurchasing once, on the frame the timer crosses zero.
        /// </summary>
        private void UpdatePurchasing()
        {
            if (this.purchaserInitTimer > 0.0f)
            {
                this.purchaserInitTimer -= Time.unscaledDeltaTime;
                if (this.purchaserInitTimer <= 0.0f)
                {
                    this.InitPurchasing();
                }
            }
        }

        /// <summary>
        /// Clears queued events first, so callers only see outcomes of this initialization.
        /// </summary>
        public void InitPurchasing(bool isForced = false)
        {
            this.ClearLastEventAndError();

            if (this.Purchaser != null)
            {
                this.Purchaser.InitializePurchasing(isForced);
            }
        }

        public bool IsInitialized
        {
            get
            {
                if (this.Purchaser == null)
                {
                    return false;
                }

                return this.Purchaser.IsInitialized;
            }
        }

        public void RestorePurchasesManually()
        {
            this.ClearLastEventAndError();

            if (this.Purchaser != null)
            {
                this.Purchaser.RestorePurchasesManually();
            }
        }

        /// <summary>
        /// Searches the derived class's product list for the first enabled entry whose
        /// PurchaserName equals the name. The base list is empty, so the result is null unless
        /// OnGettingPurchaserProducts is overridden.
        /// </summary>
        public PersistencePurchaserProduct GetPersistencePurchaserProduct(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            PersistencePurchaserProduct[] products = this.OnGettingPurchaserProducts();

            foreach (PersistencePurchaserProduct product in products)
            {
                if (!product.IsEnabled)
                {
                    continue;
                }

                if (product.PurchaserName == name)
                {
                    return product;
                }
            }

            return null;
        }

        public PurchaserProduct GetPurchaserProduct(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (this.Purchaser == null)
            {
                return null;
            }

            return this.Purchaser.GetProductByName(name);
        }

        public void ClearLastEventAndError()
        {
            this.purchaserLastEvents.Clear();
        }

        /// <summary>
        /// Appends to the queue and changes the prefs update counter, which
        /// PersistenceUpdateCounter exposes for change checks.
        /// </summary>
        public void AddEvent(Purchaser.PurchaseEvents lastEvent, Purchaser.PurchaseErrors lastError = Purchaser.PurchaseErrors.NoError)
        {
            PurchaseEventHolder eventHolder = new PurchaseEventHolder();
            eventHolder.Event = lastEvent;
            eventHolder.Error = lastError;

            this.purchaserLastEvents.Add(eventHolder);
            this.Prefs.ChangeUpdateCounter();
        }

        /// <summary>
        /// Dequeues the oldest event. If more events remain, the update counter is changed again so
        /// a poller comes back for the next one. Returns false for an empty queue or for a dequeued
        /// None event.
        /// </summary>
        public bool TakeLastEventAndError(out Purchaser.PurchaseEvents lastEvent, out Purchaser.PurchaseErrors lastError)
        {
            if (this.purchaserLastEvents.Count <= 0)
            {
                lastEvent = Purchaser.PurchaseEvents.None;
                lastError = Purchaser.PurchaseErrors.NoError;
                return false;
            }

            PurchaseEventHolder eventHolder = this.purchaserLastEvents[0];
            this.purchaserLastEvents.RemoveAt(0);

            lastEvent = eventHolder.Event;
            lastError = eventHolder.Error;

            if (this.purchaserLastEvents.Count > 0)
            {
                this.Prefs.ChangeUpdateCounter();
            }

            return lastEvent != Purchaser.PurchaseEvents.None;
        }

        /// <summary>
        /// The while loop acts as a chain of early exits. Missing purchaser, unknown or disabled
        /// product, empty store name, or a product without a store entry each end in a queued
        /// PurchaseIsFailed/PurchasingIsUnavailable event and false. True means only that the
        /// request was sent; the outcome arrives through OnPurchasingEvent.
        /// </summary>
        public bool PurchaseItem(string name)
        {
            this.ClearLastEventAndError();
            this.Prefs.ChangeUpdateCounter();

            while (true)
            {
                Purchaser purchaser = this.Purchaser;

                if (purchaser == null)
                {
                    break;
                }

                PersistencePurchaserProduct product = this.GetPersistencePurchaserProduct(name);

                if (product == null)
                {
                    break;
                }

                if (!product.IsEnabled)
                {
                    break;
                }

                if (string.IsNullOrEmpty(product.PurchaserName))
                {
                    break;
                }

                PurchaserProduct purchaserProject = purchaser.GetProductByName(product.PurchaserName);

                if (purchaserProject == null)
                {
                    break;
                }

                if (!purchaserProject.HasStoreProduct)
                {
                    break;
                }

                purchaser.Purchase(purchaserProject);
                return true;
            }

            this.AddEvent(Purchaser.PurchaseEvents.PurchaseIsFailed, Purchaser.PurchaseErrors.PurchasingIsUnavailable);

            return false;
        }

        /// <summary>
        /// Returns true once the restore request is sent. Without a Purchaser it queues
        /// RestorationIsFailed and returns false.
        /// </summary>
        public bool RestoreAll()
        {
            this.ClearLastEventAndError();
            this.Prefs.ChangeUpdateCounter();

            while (true)
            {
                Purchaser purchaser = this.Purchaser;

                if (purchaser == null)
                {
                    break;
                }

                purchaser.RestorePurchases();
                return true;
            }

            this.AddEvent(Purchaser.PurchaseEvents.RestorationIsFailed, Purchaser.PurchaseErrors.PurchasingIsUnavailable);

            return false;
        }

        /// <summary>
        /// Called for PurchaseIsSuccessed. The store product is mapped back to its persistence
        /// entry, and the derived class grants it via OnPurchaserProductIsPurchased. Either step
        /// failing re-enters OnPurchasingEvent with PurchaseIsFailed, which queues that event and
        /// lowers the request counter if it is above zero.
        /// </summary>
        public void ProcessPurchasing(PurchaserProduct product)
        {
            this.Prefs.ChangeUpdateCounter();

            PersistencePurchaserProduct persistenceProduct = this.GetPersistencePurchaserProduct(product.Name);

            if (persistenceProduct == null)
            {
                this.OnPurchasingEvent(product, Purchaser.PurchaseEvents.PurchaseIsFailed, Purchaser.PurchaseErrors.ProductIsUnavailable);
                return;
            }

            if (!this.OnPurchaserProductIsPurchased(persistenceProduct))
            {
                this.OnPurchasingEvent(product, Purchaser.PurchaseEvents.PurchaseIsFailed, Purchaser.PurchaseErrors.ProductIsUnavailable);
                return;
            }

            this.TrackInAppEvent(product);
        }
        
        /// <summary>
        /// Derived classes list the products they sell. The base list is empty, so every lookup
        /// fails.
        /// </summary>
        protected virtual PersistencePurchaserProduct[] OnGettingPurchaserProducts()
        {
            return new PersistencePurchaserProduct[0];
        }

        /// <summary>
        /// Derived classes grant the product and return true. The base returns false, so successful
        /// purchases are reported as failed.
        /// </summary>
        protected virtual bool OnPurchaserProductIsPurchased(PersistencePurchaserProduct product)
        {
            return false;
        }

        #endregion

        #region Review

        public ReviewManager ReviewManager;

        public HighscoreManager HighscoreManager;

        /// <summary>
        /// Runtime-only result of the last review dialog. It is reset on display and excluded from
        /// serialization.
        /// </summary>
        [System.NonSerialized]
        [HideInInspector]
        public ReviewManager.Results ReviewLastResult = ReviewManager.Results.Nothing;

        /// <summary>
        /// Incremented on both display and close, so one shown dialog raises it by 2. The public
        /// setter only accepts 0.
        /// </summary>
        private int mReviewRequestCounter = 0;

        public int ReviewRequestCounter
        {
            get
            {
                return this.mReviewRequestCounter;
            }

            set
            {
                if (value != 0)
                {
                    throw new UnityException("It could be cleared only!");
                }

                this.mReviewRequestCounter = value;
            }
        }

        /// <summary>
        /// Registers as listener only when none is set, then builds the manager.
        /// </summary>
        private void LoadReview()
        {
            this.mReviewRequestCounter = 0;
            this.ReviewLastResult = ReviewManager.Results.Nothing;

            if (this.ReviewManager != null)
            {
                if (this.ReviewManager.Listener == null)
                {
                    this.ReviewManager.Listener = this;
                }

                this.ReviewManager.Build();
            }
        }

        private void DestroyReview()
        {
            if (this.ReviewManager != null)
            {
                if (this.ReviewManager.Listener == this)
                {
                    this.ReviewManager.Listener = null;
                }
            }

            this.ReviewLastResult = ReviewManager.Results.Nothing;
        }

        /// <summary>
        /// Forwards only while the current user still has IsReviewing set.
        /// </summary>
        public void UserDidSignificantEventForRating(bool canPromptForRating = false)
        {
            PersistenceUserPrefs userPrefs = CurrentUserPrefs;

            if (userPrefs == null)
            {
                return;
            }

            if (!userPrefs.IsReviewing)
            {
                return;
            }

            if (this.ReviewManager != null)
            {
                this.ReviewManager.UserDidSignificantEvent(canPromptForRating);
            }
        }

        public void ShowRating(bool isForced = false)
        {
            if (this.ReviewManager != null)
            {
                this.ReviewManager.ShowRating(isForced);
            }
        }

        public void GoRating(bool isForced = false)
        {
            if (this.ReviewManager != null)
            {
                this.ReviewManager.GoRating(isForced);
            }
        }

        public virtual void OnReviewIsDisplaying()
        {
            this.mReviewRequestCounter++;
            this.ReviewLastResult = ReviewManager.Results.Nothing;
        }

        /// <summary>
        /// Rated or DeclineToRate turns IsReviewing off and saves immediately, which stops future
        /// prompts for this user. Other results leave reviewing on.
        /// </summary>
        public virtual void OnReviewIsClosed(ReviewManager.Results result)
        {
            this.mReviewRequestCounter++;
            this.ReviewLastResult = result;

            PersistenceUserPrefs userPrefs = CurrentUserPrefs;

            if (userPrefs == null)
            {
                return;
            }

            if (!userPrefs.IsReviewing)
            {
                return;
            }

            if (result == ReviewManager.Results.DeclineToRate || result == ReviewManager.Results.Rated)
            {
                userPrefs.IsReviewing = false;
                this.Prefs.SaveForced();
            }
        }

        #endregion
        
        #region Tracking

        private void LoadTracking()
        {
        }

        private void DestroyTracking()
        {
        }

        /// <summary>
        /// Logs the product only when console output is enabled; null products are ignored.
        /// </summary>
        private void TrackInAppEvent(PurchaserProduct product)
        {
            if (product == null)
            {
                return;
            }

            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackInAppEvent:" + product);
            }
        }

        /// <summary>
        /// Each tracking method here only writes a debug log, and only when xIsConsole is set.
        /// </summary>
        public void TrackTutorial(int index = -1)
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackTutorial:" + index);
            }
        }

        public void TrackStageReach(string name = "")
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackStageReach:" + name);
            }
        }

        public void TrackLevelEvent(int level, int score)
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackLevelEvent:" + level + ",score:" + score);
            }
        }

        public void TrackRateEventPreQuestion()
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackRateEventPreQuestion");
            }
        }

        public void TrackShareEvent(string info)
        {
            if (this.xIsConsole)
            {
                UnityEngine.Debug.Log("TrackShareEvent:" + info);
            }
        }

        #endregion

        #region Music and Sounds

        /// <summary>
        /// Multiplies the user's sound volume into AudioListener.volume. Music is unaffected,
        /// because loaded music sources ignore the listener volume.
        /// </summary>
        public float SoundGlobalVolume = 1.0f;

        /// <summary>
        /// Fade durations in seconds. A value of zero or less makes the volume jump instantly.
        /// </summary>
        public float MusicFadeInTime = 1.0f;
        public float MusicFadeOutTime = 3.0f;
        public float MusicFastFadeInTime = 0.5f;
        public float MusicFastFadeOutTime = 1.0f;
        /// <summary>
        /// Play time after which a stopped source counts as no longer playing in IsMusicPlaying.
        /// </summary>
        public float MusicStoppedLagTime = 5.0f;
        /// <summary>
        /// Quiet envelope: ramp down over MusicQuietBeginTime, hold, ramp up over
        /// MusicQuietEndTime. The low point defaults to MusicQuietDefaultVolume.
        /// </summary>
        public float MusicQuietBeginTime = 1.0f;
        public float MusicQuietEndTime = 1.0f;
        public float MusicQuietDefaultVolume = 0.5f;
        public float MusicGlobalVolume = 1.0f;

        protected MusicPhases musicPhase = MusicPhases.None;
        /// <summary>
        /// Fade envelope from 0 to 1. UpdateMusicAndSounds moves it, and ProcessMusicAndSounds
        /// waits on it.
        /// </summary>
        private float musicFadingVolume = 0.0f;
        /// <summary>
        /// A positive value is the hold time of an active quiet envelope; -1 means no envelope.
        /// </summary>
        private float musicQuietTime = -1.0f;
        private float musicQuietVolume = 1.0f;
        private float musicQuietTargetVolume = -1.0f;
        private float musicQuietTimer = 0.0f;

        /// <summary>
        /// Three slots: currentMusic is audible, loadedMusic is preloaded and silent, and
        /// nextMusicName is the requested track. The state machine moves a track from next to
        /// loaded to current.
        /// </summary>
        private AudioSource currentMusic = null;
        private string currentMusicName = null;
        private bool currentMusicIsFastFading = false;

        public string CurrentMusic
        {
            get
            {
                return this.currentMusicName;
            }
        }

        private float currentMusicPlayTime = 0;

        private string nextMusicName = null;
        private bool nextMusicIsFastFading = false;

        public string NextMusic
        {
            get
            {
                return this.nextMusicName;
            }
        }

        private string loadedMusicName = null;
        private AudioSource loadedMusic = null;

        /// <summary>
        /// None has no music. Loading preloads the next track, FadingOut lowers the current one,
        /// and FadingIn raises it. Playing holds until a different track is requested.
        /// </summary>
        public enum MusicPhases
        {
            None,
            Loading,
            FadingIn,
            Playing,
            FadingOut
        }

        /// <summary>
        /// Resets the phase and quiet envelope, then only requests DefaultMusicName. Loading
        /// happens in the next Update.
        /// </summary>
        private void LoadMusicAndSounds()
        {
            this.musicPhase = MusicPhases.None;
            this.musicQuietTime = -1.0f;

            if (!string.IsNullOrEmpty(this.DefaultMusicName))
            {
                this.PlayMusicInner(this.DefaultMusicName);
            }
        }

        /// <summary>
        /// First advances the quiet envelope, then moves the fade envelope for the current phase,
        /// and finally runs the state machine.
        /// </summary>
        private void UpdateMusicAndSounds()
        {
            if (this.musicQuietTime > 0)
            {
                this.musicQuietTimer += Time.deltaTime;

                if (this.musicQuietTimer < this.MusicQuietBeginTime)
                {
                    if (this.MusicQuietBeginTime > 0)
                    {
                        this.musicQuietVolume = 1.0f - (this.musicQuietTimer / this.MusicQuietBeginTime);
                    }
                    else
                    {
                        this.musicQuietVolume = 0;
                    }
                }
                else if (this.musicQuietTimer < (this.MusicQuietBeginTime + this.musicQuietTime))
                {
                    this.musicQuietVolume = 0;
                }
                else if (this.MusicQuietEndTime > 0)
                {
                    this.musicQuietVolume = (this.musicQuietTimer - (this.MusicQuietBeginTime + this.musicQuietTime)) / this.MusicQuietEndTime;
                }
                else
                {
                    this.musicQuietVolume = 1;
                }

                if (this.musicQuietVolume < 0)
                {
                    this.musicQuietVolume = 0;
                }
                else if (this.musicQuietVolume > 1)
                {
                    this.musicQuietVolume = 1;
                }

                // Maps the raw 0..1 envelope onto target..1. Example with begin 1, hold 2, end 1,
                // target 0.5: at 0.5 s raw 0.5 gives 0.75, from 1 to 3 s it is 0.5, at 3.5 s it is
                // 0.75, and at 4 s the envelope ends at 1.
                this.musicQuietVolume = ((1.0f - this.musicQuietTargetVolume) * this.musicQuietVolume) + this.musicQuietTargetVolume;

                if (this.musicQuietTimer >= (this.MusicQuietBeginTime + this.musicQuietTime + this.MusicQuietEndTime))
                {
                    this.musicQuietTime = -1.0f;
                    this.musicQuietVolume = 1.0f;
                }

                this.RefreshMusicVolume();
            }

            switch (this.musicPhase)
            {
                case MusicPhases.FadingIn:
                {
                    // The fade-in speed uses the current track's fast flag, while fade-out below
                    // uses the flag of the requested next track.
                    if (this.currentMusicIsFastFading)
                    {
                        if (this.MusicFastFadeInTime > 0)
                        {
                            this.musicFadingVolume += (Time.deltaTime / this.MusicFastFadeInTime);
                        }
                        else
                        {
                            this.musicFadingVolume = 1.0f;
                        }
                    }
                    else
                    {
                        if (this.MusicFadeInTime > 0)
                        {
                            this.musicFadingVolume += (Time.deltaTime / this.MusicFadeInTime);
                        }
                        else
                        {
                            this.musicFadingVolume = 1.0f;
                        }
                    }

                    if (this.musicFadingVolume > 1.0f)
                    {
                        this.musicFadingVolume = 1.0f;
                    }

                    break;
                }
                case MusicPhases.FadingOut:
                {
                    if (this.currentMusic == null)
                    {
                        this.musicFadingVolume = 0;
                    }
                    else
                    {
                        // A source that has stopped drops straight to silence, so a finished
                        // non-looping track does not wait out the fade.
                        if (!this.currentMusic.isPlaying)
                        {
                            this.musicFadingVolume = 0;
                        }

                        if (this.nextMusicIsFastFading)
                        {
                            if (this.MusicFastFadeOutTime > 0)
                            {
                                this.musicFadingVolume -= (Time.deltaTime / this.MusicFastFadeOutTime);
                            }
                            else
                            {
                                this.musicFadingVolume = 0;
                            }
                        }
                        else
                        {
                            if (this.MusicFadeOutTime > 0)
                            {
                                this.musicFadingVolume -= (Time.deltaTime / this.MusicFadeOutTime);
                            }
                            else
                            {
                                this.musicFadingVolume = 0;
                            }
                        }

                        if (this.musicFadingVolume < 0)
                        {
                            this.musicFadingVolume = 0;
                        }

                        break;
                    }

                    break;
                }
            }

            this.ProcessMusicAndSounds();
        }

        /// <summary>
        /// Repeats the switch while the phase keeps changing, so several transitions can happen in
        /// one frame. It stops on the first pass that leaves the phase unchanged. Each change
        /// refreshes the music volume.
        /// </summary>
        private void ProcessMusicAndSounds()
        {
            MusicPhases lastMusicPhase = this.musicPhase;

            while (true)
            {
                string t = this.xIsConsole ? ("ProcessMusicAndSounds(): PHASE:" + this.musicPhase + ", ") : string.Empty;

                if (lastMusicPhase != this.musicPhase)
                {
                    if (this.xIsConsole)
                    {
                        UnityEngine.Debug.Log(t + "New phase, last was:" + lastMusicPhase);
                    }

                    lastMusicPhase = this.musicPhase;
                    this.RefreshMusicVolume();
                }

                switch (this.musicPhase)
                {
                    case MusicPhases.None:
                    {
                        if (!string.IsNullOrEmpty(this.nextMusicName))
                        {
                            this.musicPhase = MusicPhases.Loading;
                            break;
                        }

                        break;
                    }
                    case MusicPhases.Loading:
                    {
                        // The inner loop acts as a block of early exits. An empty request fades
                        // out the current track. A request equal to the current track fades it
                        // back in. A track already preloaded is kept. Otherwise the prefix plus
                        // name is loaded as a prefab from Resources.
                        while (true)
                        {
                            if (string.IsNullOrEmpty(this.nextMusicName))
                            {
                                this.KillLoadedMusic();

                                this.musicPhase = MusicPhases.FadingOut;

                                if (this.xIsConsole)
                                {
                                    UnityEngine.Debug.Log(t + "Nothing to load because no next name!");
                                }

                                break;
                            }

                            if (this.nextMusicName == this.currentMusicName && this.currentMusic != null)
                            {
                                this.KillLoadedMusic();

                                if (this.xIsConsole)
                                {
                                    UnityEngine.Debug.Log(t + "Current and next are same and there is current so it will be faded back:" + this.currentMusic + ", name:" + this.nextMusicName);
                                }

                                this.musicPhase = MusicPhases.FadingIn;

                                break;
                            }

                            if (this.nextMusicName == this.loadedMusicName)
                            {
                                if (this.xIsConsole)
                                {
                                    UnityEngine.Debug.Log(t + "Next music is already loaded:" + this.loadedMusic + ", name:" + this.nextMusicName);
                                }

                                break;
                            }

                            string pathSource = this.MusicSourcePathAndPrefix;

                            if (string.IsNullOrEmpty(pathSource))
                            {
                                break;
                            }

                            pathSource += this.nextMusicName;

                            GameObject gameSource = Resources.Load<GameObject>(pathSource);

                            if (gameSource == null)
                            {
                                break;
                            }

                            // The instance is parented under this component. A prefab without an
                            // AudioSource throws.
                            GameObject gameObject = Object.Instantiate(gameSource);

                            if (gameObject == null)
                            {
                                break;
                            }

                            gameObject.SetActive(true);
                            gameObject.transform.SetParent(this.transform);

                            this.loadedMusic = gameObject.GetComponent<AudioSource>();

                            if (this.loadedMusic == null)
                            {
                                throw new UnityException("Wrong typed source of music:" + gameObject + ", loaded from:" + pathSource);
                            }

                            // Ignoring the listener volume keeps music independent of the sound
                            // volume. Starting at 0 keeps the preload silent until it becomes
                            // current.
                            this.loadedMusic.ignoreListenerVolume = true;
                            this.loadedMusic.volume = 0;

                            this.loadedMusicName = this.nextMusicName;

                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "New AudioSource is loaded:" + this.loadedMusic + " from + " + pathSource);
                            }

                            break;
                        }

                        if (this.musicPhase != MusicPhases.Loading)
                        {
                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Loading was skipped to phase:" + this.musicPhase);
                            }
                        }
                        else if (this.loadedMusic == null || string.IsNullOrEmpty(this.loadedMusicName))
                        {
                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "No next music was loaded, the current will be back:" + this.currentMusic + ", name:" + this.currentMusicName);
                            }

                            this.KillLoadedMusic();
                            this.nextMusicName = this.currentMusicName;

                            if (this.currentMusic != null)
                            {
                                this.musicPhase = MusicPhases.FadingIn;
                            }
                            else
                            {
                                this.musicPhase = MusicPhases.None;
                            }
                        }
                        else
                        {
                            this.musicPhase = MusicPhases.FadingOut;

                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Next music was loaded:" + this.loadedMusic + ", name:" + this.nextMusicName);
                            }

                            break;
                        }

                        break;
                    }
                    // Waits until the fade envelope reaches 0, then swaps the preloaded track in.
                    // When stopping, next and loaded are both null, so the swap leaves no current
                    // track and the phase becomes None. A mismatch between next and loaded, caused
                    // by a request made during the fade, goes back to Loading.
                    case MusicPhases.FadingOut:
                    {
                        this.RefreshMusicVolume();

                        if (!string.IsNullOrEmpty(this.nextMusicName) && this.nextMusicName == this.currentMusicName)
                        {
                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Change to fading in because the next and current is the same:" + this.loadedMusic + ", name:" + this.nextMusicName);
                            }

                            this.KillLoadedMusic();
                            this.musicPhase = MusicPhases.FadingIn;

                            break;
                        }

                        if (this.currentMusic == null)
                        {
                            this.musicFadingVolume = 0;
                        }

                        if (this.musicFadingVolume > 0)
                        {
                            break;
                        }

                        if (this.nextMusicName != this.loadedMusicName)
                        {
                            this.KillLoadedMusic();
                            this.musicPhase = MusicPhases.Loading;

                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Faded out but no next music loaded (but has name:" + this.nextMusicName + ")");
                            }
                        }
                        else
                        {
                            this.KillCurrentMusic();

                            this.currentMusic = this.loadedMusic;
                            this.currentMusicName = this.loadedMusicName;
                            this.currentMusicIsFastFading = this.nextMusicIsFastFading;
                            this.currentMusicPlayTime = 0;
                            this.nextMusicName = this.currentMusicName;

                            this.loadedMusic = null;
                            this.loadedMusicName = null;

                            if (this.currentMusic == null)
                            {
                                this.musicPhase = MusicPhases.None;
                            }
                            else
                            {
                                this.currentMusic.Play();

                                // Non-looping tracks start at full volume and go straight to
                                // Playing. Looping tracks fade in from the envelope's current 0.
                                if (!this.currentMusic.loop)
                                {
                                    if (this.xIsConsole)
                                    {
                                        UnityEngine.Debug.Log(t + "Non looped music will be played instantly:" + this.currentMusic + ", name:" + this.currentMusicName);
                                    }

                                    this.musicFadingVolume = 1;
                                    this.musicPhase = MusicPhases.Playing;
                                }
                                else
                                {
                                    this.musicPhase = MusicPhases.FadingIn;

                                    if (this.xIsConsole)
                                    {
                                        UnityEngine.Debug.Log(t + "Looped music will be faded in:" + this.currentMusic + ", name:" + this.currentMusicName);
                                    }

                                    break;
                                }
                            }
                        }

                        break;
                    }
                    // Any change of request sends it back to Loading. Otherwise it restarts a
                    // stopped source and becomes Playing once the envelope reaches 1.
                    case MusicPhases.FadingIn:
                    {
                        this.RefreshMusicVolume();

                        if (this.nextMusicName != this.currentMusicName || string.IsNullOrEmpty(this.nextMusicName))
                        {
                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Next is changed so it goes to loading. The current was " + this.currentMusic + ", name:" + this.currentMusicName + ", the next name:" + this.nextMusicName);
                            }

                            this.musicPhase = MusicPhases.Loading;
                        }
                        else
                        {
                            if (!this.currentMusic.isPlaying)
                            {
                                this.currentMusic.Play();
                            }

                            if (this.musicFadingVolume < 1.0f)
                            {
                                break;
                            }

                            this.musicPhase = MusicPhases.Playing;

                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Current music is faded in:" + this.currentMusic + ", name:" + this.currentMusicName);
                            }

                            break;
                        }

                        break;
                    }
                    case MusicPhases.Playing:
                    {
                        if (this.nextMusicName != this.currentMusicName || string.IsNullOrEmpty(this.nextMusicName))
                        {
                            if (this.xIsConsole)
                            {
                                UnityEngine.Debug.Log(t + "Next is changed so it goes to loading. The current was " + this.currentMusic + ", name:" + this.currentMusicName + ", the next name:" + this.nextMusicName);
                            }

                            this.musicPhase = MusicPhases.Loading;
                        }
                        else
                        {
                            break;
                        }

                        break;
                    }
                }

                if (lastMusicPhase == this.musicPhase)
                {
                    break;
                }
            }

            // Play time advances only while the source is actually playing.
            if (this.currentMusic != null)
            {
                if (this.currentMusic.isPlaying)
                {
                    this.currentMusicPlayTime += Time.deltaTime;
                }
            }
        }

        public void PlayMusic(string name)
        {
            this.PlayMusicInner(name, false);
        }

        public void PlayMusicFast(string name)
        {
            this.PlayMusicInner(name, true);
        }

        /// <summary>
        /// An empty name stops the music. Repeating the pending request only updates its fast flag.
        /// Otherwise any preload is discarded. Requesting the current track re-targets it so the
        /// state machine fades it back in; any other name becomes the new request.
        /// </summary>
        private void PlayMusicInner(string name, bool isFastFading = false)
        {
            if (string.IsNullOrEmpty(name))
            {
                this.StopMusic();
                return;
            }

            if (!string.IsNullOrEmpty(this.nextMusicName) && name == this.nextMusicName)
            {
                this.nextMusicIsFastFading = isFastFading;
                return;
            }

            this.KillLoadedMusic();

            if (!string.IsNullOrEmpty(this.currentMusicName) && name == this.currentMusicName)
            {
                this.currentMusicIsFastFading = isFastFading;
                this.nextMusicName = this.currentMusicName;
                this.nextMusicIsFastFading = isFastFading;

                this.RefreshMusicVolume();
                return;
            }

            this.nextMusicName = name;
            this.nextMusicIsFastFading = isFastFading;
        }

        /// <summary>
        /// The current track is not stopped here; the state machine fades it out and then clears
        /// it.
        /// </summary>
        public void StopMusic()
        {
            this.nextMusicName = null;
            this.KillLoadedMusic();
        }

        /// <summary>
        /// Stores whatever Toolkit.Destroy returns back into the field.
        /// </summary>
        private void KillCurrentMusic()
        {
            if (this.currentMusic != null)
            {
                this.currentMusic.Stop();
                this.currentMusic = Toolkit.Destroy(this.currentMusic);
            }

            this.currentMusicName = null;
        }

        private void KillLoadedMusic()
        {
            this.loadedMusicName = null;

            if (this.loadedMusic != null)
            {
                this.loadedMusic = Toolkit.Destroy(this.loadedMusic);
            }
        }

        /// <summary>
        /// Stops everything at once, without fading.
        /// </summary>
        public void KillMusic()
        {
            this.StopMusic();
            this.musicPhase = MusicPhases.None;
            this.KillCurrentMusic();
        }

        /// <summary>
        /// A time of zero or less cancels any envelope and restores full volume. While an envelope
        /// is running, new calls are ignored rather than extending it. A negative volume falls back
        /// to MusicQuietDefaultVolume.
        /// </summary>
        public void SetMusicQuiet(float time = -1, float volume = -1)
        {
            if (time <= 0)
            {
                this.musicQuietTime = -1;
                this.musicQuietVolume = 1;
                this.RefreshMusicVolume();
                return;
            }

            if (this.musicQuietTime > 0)
            {
                return;
            }

            this.musicQuietTime = time;
            this.musicQuietTimer = 0;

            if (volume < 0)
            {
                volume = this.MusicQuietDefaultVolume;
            }

            this.musicQuietTargetVolume = volume;
        }

        public bool IsMusicFadingOrLoading()
        {
            return this.musicPhase == MusicPhases.FadingIn || this.musicPhase == MusicPhases.FadingOut || this.musicPhase == MusicPhases.Loading;
        }

        /// <summary>
        /// With isStillPlaying, a stopped source reports false only after at least
        /// MusicStoppedLagTime of play. With a lag of 5, a track that stopped after 3 s still
        /// reports true.
        /// </summary>
        public bool IsMusicPlaying(bool isStillPlaying = false)
        {
            if (this.musicPhase != MusicPhases.Playing)
            {
                return false;
            }

            if (isStillPlaying && this.currentMusic != null && !this.currentMusic.isPlaying
                && this.currentMusicPlayTime >= this.MusicStoppedLagTime)
            {
                return false;
            }

            return true;
        }

        public float GetMusicPlayTime()
        {
            if (this.musicPhase != MusicPhases.Playing || this.currentMusic == null)
            {
                return 0;
            }

            return this.currentMusicPlayTime;
        }

        /// <summary>
        /// Returns the clip length in seconds, or 0 outside Playing.
        /// </summary>
        public float GetMusicPlayLength()
        {
            if (this.musicPhase != MusicPhases.Playing || this.currentMusic == null)
            {
                return 0;
            }

            return this.currentMusic.clip.length;
        }

        public AudioSource GetCurrentMusicAudio()
        {
            return this.currentMusic;
        }

        /// <summary>
        /// The music volume is the product of four factors. Example: user 0.8, fade 0.5, quiet 0.75
        /// and global 1 give 0.3.
        /// </summary>
        public void RefreshMusicVolume()
        {
            if (this.currentMusic != null)
            {
                this.currentMusic.volume = CurrentUserPrefs.MusicVolume * this.musicFadingVolume * this.musicQuietVolume * this.MusicGlobalVolume;
            }
        }

        public void RefreshSoundVolume()
        {
            AudioListener.volume = CurrentUserPrefs.SoundVolume * this.SoundGlobalVolume;
        }

        #endregion

        #region IAP

        /// <summary>
        /// Every event is queued. Start events raise the request counter, and completion, failure
        /// or not-supported events lower it without going below zero. RestorationIsContinuing and
        /// events not listed leave it unchanged. A successful purchase also runs ProcessPurchasing,
        /// which may re-enter this method with a failure.
        /// </summary>
        public virtual void OnPurchasingEvent(PurchaserProduct product, Purchaser.PurchaseEvents purchaseEvent, Purchaser.PurchaseErrors purchaseError)
        {
            this.AddEvent(purchaseEvent, purchaseError);
            this.Prefs.ChangeUpdateCounter();

            Purchaser purchaser = this.Purchaser;

            if (purchaser != null)
            {
                if (purchaser.IsConsoleLog)
                {
                    if (product != null)
                    {
                        UnityEngine.Debug.Log("PersistenceGlobals: OnPurchasingEvent(): Product:" + product);
                    }

                    UnityEngine.Debug.Log("PersistenceGlobals: OnPurchasingEvent():" + purchaseEvent + ", error:" + purchaseError);
                }
            }

            switch (purchaseEvent)
            {
                case Purchaser.PurchaseEvents.PurchaserInitIsStarted:
                {
                    this.mPurchaserRequestCounter++;
                    break;
                }

                case Purchaser.PurchaseEvents.PurchaserIsInited:
                case Purchaser.PurchaseEvents.PurchaserIsNotInited:
                {
                    if (this.mPurchaserRequestCounter > 0)
                    {
                        this.mPurchaserRequestCounter--;
                    }

                    break;
                }

                case Purchaser.PurchaseEvents.PurchaseIsStarted:
                {
                    this.mPurchaserRequestCounter++;
                    break;
                }

                case Purchaser.PurchaseEvents.PurchaseIsSuccessed:
                {
                    if (this.mPurchaserRequestCounter > 0)
                    {
                        this.mPurchaserRequestCounter--;
                    }

                    this.ProcessPurchasing(product);
                    break;
                }

                case Purchaser.PurchaseEvents.PurchaseIsFailed:
                {
                    if (this.mPurchaserRequestCounter > 0)
                    {
                        this.mPurchaserRequestCounter--;
                    }

                    break;
                }

                case Purchaser.PurchaseEvents.RestorationIsStarted:
                {
                    this.mPurchaserRequestCounter++;
                    break;
                }

                case Purchaser.PurchaseEvents.RestorationIsContinuing:
                {
                    break;
                }

                case Purchaser.PurchaseEvents.RestorationIsNotSupported:
                {
                    if (this.mPurchaserRequestCounter > 0)
                    {
                        this.mPurchaserRequestCounter--;
                    }

                    break;
                }

                case Purchaser.PurchaseEvents.RestorationIsFailed:
                {
                    if (this.mPurchaserRequestCounter > 0)
                    {
                        this.mPurchaserRequestCounter--;
                    }

                    break;
                }
            }

            if (purchaser != null)
            {
                if (purchaser.IsConsoleLog)
                {
                    UnityEngine.Debug.Log("PersistenceGlobals: OnPurchasingEvent(): END");
                }
            }
        }

        #endregion
    }
}
