using UnityEngine;
using UnityEngine.UI;

using Union.Visuals;

namespace Union.Menu.Proto
{
    /// <summary>
    /// Spacial service menu for top music and sound volume settings.
    /// Also may contain a language selector.
    /// In opposite case, "LanguageCodes," "LanguageButtons" and "LanguageSelectorSprite" are empty.
    /// </summary>
    public class SettingsMenu : ServiceMenu
    {
        /* Public */

        /// <summary>
        /// Optional home button.
        /// </summary>
        public AnySprite HomeButtonSprite;
        /// <summary>
        /// Screen option selection exclusive buttons (fullscreen or windowed mode).
        /// </summary>
        public AnySprite FullscreenButtonSprite;
        /// <summary>
        /// Screen option selection exclusive buttons (fullscreen or windowed mode).
        /// </summary>
        public AnySprite WindowButtonSprite;
        /// <summary>
        /// If not set, language selection will be absent.
        /// </summary>
        public bool IsLanguageSelection = true;
        /// <summary>
        /// Language selection inclusive buttons (many or one).
        /// </summary>
        public string[] LanguageCodes;
        /// <summary>
        /// Language selection inclusive buttons (many or one).
        /// </summary>
        public AnySprite[] LanguageButtons;
        /// <summary>
        /// Optional - items group may be attached to this sprite.
        /// </summary>
        public AnySprite LanguageSelectorSprite;
        /// <summary>
        /// Optional for scene view completeness.
        /// </summary>
        public Slider MusicSlider;
        /// <summary>
        /// Optional - turn music off/on.
        /// </summary>
        public CheckboxButton MusicToggle;
        /// <summary>
        /// Slider tick sound on parameter changes while value is not zero.
        /// Yes, it is possible to hear in background music on when maximum volume is on.
        /// </summary>
        public AudioSource SliderTickSound;
        /// <summary>
        /// Time between sounds.
        /// </summary>
        public float SliderTickTime = 1f;
        /// <summary>
        /// Optional for scene view completeness.
        /// </summary>
        public Slider SoundSlider;
        /// <summary>
        /// Optional - turn sound off/on.
        /// </summary>
        public CheckboxButton SoundToggle;

        /* Properties */

        /// <summary>
        /// "Is music on" logic.
        /// </summary>
        public bool IsMusicOn
        {
            get
            {
                // Any volume above zero counts as on, so a very quiet but non-zero volume still
                // reads as on.
                return (MusicVolume > 0f);
            }
            set
            {
                if (value == false)
                {
                    MusicVolume = 0f;
                }
                else
                {
                    // Turning music back on restores the last non-zero volume. If none has been
                    // seen since the menu was enabled (the stored volume was 0), it falls back to
                    // full volume.
                    if (validMusicVolume > 0f)
                    {
                        MusicVolume = validMusicVolume;
                    }
                    else
                    {
                        MusicVolume = 1f;
                    }
                }
            }
        }
        /// <summary>
        /// Allow to manipulate with volume on slider values, even for asymmetric ratio.
        /// </summary>
        public float MusicVolumeOnSlider
        {
            get
            {
                // Maps the logical 0..1 volume onto the slider range, e.g. slider 0..10 with
                // volume 0.25 gives 2.5. The getter reads MusicSlider, so callers check it for
                // null first.
                return (MusicVolume * (MusicSlider.maxValue - MusicSlider.minValue)) + MusicSlider.minValue;
            }
            set
            {
                // Inverse mapping, e.g. slider 0..10 at 7.5 gives 0.75. Results outside 0..1 are
                // clipped by the MusicVolume setter.
                MusicVolume = (value - MusicSlider.minValue) / (MusicSlider.maxValue - MusicSlider.minValue);
            }
        }
        /// <summary>
        /// User prefs volume is a logical "0% - 100%" value. Auto-clipping is implemented.
        /// </summary>
        public float MusicVolume
        {
            get
            {
                return Union.Common.PersistenceGlobals.CurrentUserPrefs.MusicVolume;
            }
            set
            {
                // Clipping comes first so the remembered volume and the stored pref never leave
                // 0..1.
                if (value < 0f)
                {
                    value = 0f;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }

                // Only non-zero values are remembered, so switching the toggle off and on returns
                // to the previous level instead of 0.
                if (value > 0f)
                {
                    validMusicVolume = value;
                }

                var curUserPrefs = Union.Common.PersistenceGlobals.CurrentUserPrefs;
                // Writing an unchanged value stops here. The refresh below writes the sliders
                // again, and a repeated value does not re-mark prefs, re-notify or play another
                // tick.
                if (curUserPrefs.MusicVolume == value)
                {
                    return;
                }
                curUserPrefs.MusicVolume = value;
                // Marks prefs for the save in OnControlIsDisabled; nothing is written to storage
                // here.
                Union.Common.PersistenceGlobals.CurrentPrefs.SetDirty();

                // Allow audio-sources on video scene to reconfigure music/sounds
                Union.Common.PersistenceGlobals.CurrentUserPrefs.OnRefreshingAsCurrentUser();

                RefreshSlidersAndButtons();
                // The tick is rate-limited by PlaySliderTick, so dragging a slider does not play a
                // tick every frame.
                PlaySliderTick();
            }
        }
        /// <summary>
        /// "Is sound on" logic.
        /// </summary>
        public bool IsSoundOn
        {
            // Mirrors IsMusicOn for sound, including the fall back to full volume when no non-zero
            // level is remembered.
            get
            {
                return (SoundVolume > 0f);
            }
            set
            {
                if (value == false)
                {
                    SoundVolume = 0f;
                }
                else
                {
                    if (validSoundVolume > 0f)
                    {
                        SoundVolume = validSoundVolume;
                    }
                    else
                    {
                        SoundVolume = 1f;
                    }
                }
            }
        }
        /// <summary>
        /// Allow to manipulate with volume on slider values, even for asymmetric ratio.
        /// </summary>
        public float SoundVolumeOnSlider
        {
            get
            {
                return (SoundVolume * (SoundSlider.maxValue - SoundSlider.minValue)) + SoundSlider.minValue;
            }
            set
            {
                SoundVolume = (value - SoundSlider.minValue) / (SoundSlider.maxValue - SoundSlider.minValue);
            }
        }
        /// <summary>
        /// User prefs volume is a logical "0% - 100%" value. Auto-clipping is implemented.
        /// </summary>
        public float SoundVolume
        {
            get
            {
                return Union.Common.PersistenceGlobals.CurrentUserPrefs.SoundVolume;
            }
            set
            {
                // Same clip, remember, early-return and refresh order as MusicVolume, applied to
                // the sound pref.
                if (value < 0)
                {
                    value = 0f;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }

                if (value > 0f)
                {
                    validSoundVolume = value;
                }

                var curUserPrefs = Union.Common.PersistenceGlobals.CurrentUserPrefs;
                if (curUserPrefs.SoundVolume == value)
                {
                    return;
                }
                curUserPrefs.SoundVolume = value;
                Union.Common.PersistenceGlobals.CurrentPrefs.SetDirty();

                // Allow audio-sources on video scene to reconfigure music/sounds
                Union.Common.PersistenceGlobals.CurrentUserPrefs.OnRefreshingAsCurrentUser();

                RefreshSlidersAndButtons();
                PlaySliderTick();
            }
        }

        /// <summary>
        /// Fullscreen/windowed mode. Real changes will be done on menu hide.
        /// </summary>
        public bool IsFullscreen
        {
            get
            {
                return isFullscreenInMenu;
            }
            set
            {
                // The menu value changes at once, but the real screen mode only changes when
                // RefreshScreen runs on menu hide.
                isFullscreenInMenu = value;

                // Changes will be applied on menu hide.
                if (isFullscreenInMenu == Union.Common.PersistenceGlobals.IsFullscreen)
                {
                    return;
                }
                // The persisted flag is stored as 1 or 0 and is only written when it differs from
                // the current persisted state.
                Union.Common.Globals.PersistenceGlobals.IsFullscreenSet = (isFullscreenInMenu ? 1 : 0);

                Union.Common.PersistenceGlobals.CurrentPrefs.SetDirty();

                // Allow screen mode buttons to refresh.
                Union.Common.PersistenceGlobals.CurrentUserPrefs.OnRefreshingAsCurrentUser();

                RefreshSlidersAndButtons();
            }
        }

        /// <summary>
        /// Null when language selection is off - default language with no choice to select is used.
        /// </summary>
        public AnySprite LanguageButton
        {
            get
            {
                // No button is returned when selection is off or fewer than two languages are
                // available, so nothing is highlighted.
                if ((IsLanguageSelection == false) || (Union.Common.Globals.PersistenceGlobals.GetAvailableLanguages().Length <= 1))
                {
                    return null;
                }
                string curLC = Union.Common.Globals.PersistenceGlobals.LanguageCode;
                // Codes are compared in lower case on both sides, so matching ignores case.
                if (!string.IsNullOrEmpty(curLC))
                {
                    curLC = curLC.ToLower();
                }
                // Codes and buttons are paired by index; entries past the end of the shorter array
                // are ignored.
                for (int index = 0; index < LanguageCodes.Length; index++)
                {
                    if (index >= LanguageButtons.Length)
                    {
                        break;
                    }

                    var langB = LanguageButtons[index];
                    if (langB == null)
                    {
                        continue;
                    }

                    string langC = LanguageCodes[index];
                    bool isSelected = false;
                    if (!string.IsNullOrEmpty(langC))
                    {
                        langC = langC.ToLower();
                        if (curLC == langC)
                        {
                            isSelected = true;
                        }
                        else if ((curLC != null) && curLC.StartsWith(langC))
                        {
                            isSelected = true;
                        }
                    }
                    if (isSelected)
                    {
                        return langB;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// For visual refresh of sliders. Also they do it when changing values.
        /// </summary>
        public void RefreshSlidersAndButtons()
        {
            var userPrefs = Union.Common.PersistenceGlobals.CurrentUserPrefs;

            // With both buttons present, only one is shown: the one for the mode the player can
            // switch to, e.g. the window button while fullscreen.
            if ((FullscreenButtonSprite != null) && (WindowButtonSprite != null))
            {
                // Select one.
                if (isFullscreenInMenu)
                {
                    if (FullscreenButtonSprite != null)
                    {
                        FullscreenButtonSprite.gameObject.SetActive(false);
                    }
                    if (WindowButtonSprite != null)
                    {
                        WindowButtonSprite.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (WindowButtonSprite != null)
                    {
                        WindowButtonSprite.gameObject.SetActive(false);
                    }
                    if (FullscreenButtonSprite != null)
                    {
                        FullscreenButtonSprite.gameObject.SetActive(true);
                    }
                }
            }
            else if (FullscreenButtonSprite != null)
            {
                // Fullscreen toggle.
                FullscreenButtonSprite.gameObject.SetActive(true);
                // With a single button it stays visible and works as a checkbox. Inactive children
                // are searched too.
                var fullscreenChecker = FullscreenButtonSprite.GetComponentInChildren<CheckboxButton>(true);
                if (fullscreenChecker != null)
                {
                    fullscreenChecker.IsOn = IsFullscreen;
                }
            }

            if (SoundSlider != null)
            {
                // The slider-mapped getters read the slider itself, which is why each assignment
                // sits behind a null check.
                SoundSlider.value = SoundVolumeOnSlider;
            }
            if (SoundToggle != null)
            {
                SoundToggle.IsOn = IsSoundOn;
            }

            if (MusicSlider != null)
            {
                MusicSlider.value = MusicVolumeOnSlider;
            }
            if (MusicToggle != null)
            {
                MusicToggle.IsOn = IsMusicOn;
            }

            // Make sure that current prefs button is selected.
            if (LanguageSelectorSprite != null)
            {
                LanguageSelectorSprite.gameObject.SetActive(IsLanguageSelection);
            }
            // Computed once before the loop; only this button stays active and all other language
            // buttons are hidden.
            AnySprite curLangButton = LanguageButton; // Will be null if disabled.
            for (int index = 0; index < LanguageButtons.Length; index++)
            {
                if (index >= LanguageButtons.Length)
                {
                    break;
                }

                var langB = LanguageButtons[index];
                if (langB == null)
                {
                    continue;
                }

                langB.gameObject.SetActive((IsLanguageSelection == true) && (curLangButton == langB));
            }
        }

        /* Private */

        private float validMusicVolume;
        private float validSoundVolume;

        /// <summary>
        /// A positive value means a tick played recently. It counts down in OnControlIsUpdating.
        /// </summary>
        private float sliderTickTimer;

        private bool isFullscreenInMenu;

        /// <summary>
        /// At most one tick plays per SliderTickTime seconds. Calls during the cooldown are
        /// dropped, not queued.
        /// </summary>
        private void PlaySliderTick()
        {
            if (SliderTickSound == null)
            {
                return;
            }
            if (sliderTickTimer > 0f)
            {
                return;
            }
            sliderTickTimer = SliderTickTime;
            SliderTickSound.Play();
        }

        /* Constructors */

        public SettingsMenu() : base()
        {
        }

        /* Callbacks */

        public override string OnMenuWillBeTransitioningTo(string targetName)
        {
            // No special logic for this class - just redeclared for prospective use.
            return base.OnMenuWillBeTransitioningTo(targetName);
        }

        protected override void OnControlIsEnabled()
        {
            base.OnControlIsEnabled();
            // Seeds the restore-on-toggle values from stored prefs. A stored 0 makes a later "on"
            // jump to full volume.
            validMusicVolume = MusicVolume;
            validSoundVolume = SoundVolume;
            // Menu state starts from the actual screen mode, not from the persisted flag.
            isFullscreenInMenu = Screen.fullScreen;
            // Clearing the cooldown lets the first change after opening play its tick at once.
            sliderTickTimer = 0f;

            RefreshSlidersAndButtons();
        }

        protected override void OnControlIsDisabled()
        {
            base.OnControlIsDisabled();
            // All SetDirty calls made while the menu was open are persisted here in one save.
            Union.Common.PersistenceGlobals.CurrentPrefs.Save();

            // Allow audio-sources to reconfigure music/sounds
            Union.Common.PersistenceGlobals.CurrentUserPrefs.OnRefreshingAsCurrentUser();

            // Finally "fullscreen" option may be applied.
            Union.Common.Globals.PersistenceGlobals.RefreshScreen();
        }

        protected override void OnControlIsUpdating()
        {
            base.OnControlIsUpdating();

            if (sliderTickTimer > 0f)
            {
                // Time.deltaTime is scaled, so while the time scale is 0 the cooldown does not run
                // down and no further ticks play.
                sliderTickTimer -= Time.deltaTime;
                if (sliderTickTimer <= 0f)
                {
                    sliderTickTimer = 0f;
                }
            }
        }
    }
}
