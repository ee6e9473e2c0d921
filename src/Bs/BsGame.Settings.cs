/*
 * Runs BsGame's settings screen as a state machine, and holds the loading and transition checks
 * for the trophy screen. ProcessSettings takes a target state and the elapsed time. It loops
 * through any states that change at once, running each state's entry work a single time, then
 * passes the original time on to package and level interactions and updates the panel's
 * visibility. In Standby it reads one-shot button presses, writes user preferences and re-syncs
 * the widgets through RetreiveSettings. Each press also feeds CheatCounting, and a completed
 * sequence opens a text field whose entry is checked in CheatDetect. Trophy code builds its UI in
 * LoadTrophies and filters requested state changes in SetTrophies.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

using System;

using Union.Services;
using Union.Visuals;
using Union.Common;

namespace Bs
{
    //--------------------------------------//
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        //--- Member stuff: Settings ---------
        private void ProcessSettings(SettingsActions newAction, float time = 0f)
        {
            // Keep the caller's time so the package and level pass after the loop still gets the
            // full frame time, because time is zeroed whenever the state changes inside the loop.
            float inputTime = time;
            // Remember the state held before the request so the first pass can tell whether
            // newAction counts as an entry.
            SettingsActions oldAction = settingsAction;
            settingsAction = newAction;
            // Each pass handles one state; the loop repeats while a case changes settingsAction,
            // so chains such as Reloading to Standby or Finishing to Finished finish within one
            // call.
            while (true)
            {
                bool isEntering = false;
                // On a state change the per-state timer restarts and this pass's time is dropped,
                // so the entry pass never advances timers; isEntering lets each case run its setup
                // once.
                if (oldAction != settingsAction)
                {
                    oldAction = settingsAction;
                    settingsActionTimer = 0f;
                    time = 0f;
                    isEntering = true;
                }
                // settingsActionTimer counts time spent in the current state; the purchase states
                // compare it with their timeouts, and Standby sets it negative to block repeated
                // presses.
                settingsActionTimer += time;
                switch (settingsAction)
                {
                    // Loading has no setup of its own and goes straight on to Off in the same
                    // call.
                    case SettingsActions.Loading:
                        settingsAction = SettingsActions.Off;
                        break;
                    case SettingsActions.Off:
                        // Off hides every settings widget once on entry; later calls in Off do
                        // nothing.
                        if (isEntering)
                        {
                            HideButton(Settings.TopText);
                            HideButton(Settings.BackButton);
                            HideButton(Settings.MessageTitle);
                            HideButton(Settings.MessageDesc);
                            HideButton(Settings.SoundButton);
                            HideButton(Settings.MusicButton);
                            HideButton(Settings.FullscreenButton);
                            HideButton(Settings.EcoButton);
                            HideButton(Settings.TapFreeButton);
                            HideButton(Settings.PrivacyButton);
                            HideButton(Settings.RestorePurchasesButton);
                            HideButton(Settings.RateUsButton);
                            HideButton(Settings.LanguageButton);
                        }
                        break;
                    // Reloading clears the selected finishing and falls through to Standby in the
                    // same call, so the caller sees Standby at once.
                    case SettingsActions.Reloading:
                        settingsFinishing = SettingsFinishings.NotSelected;
                        settingsAction = SettingsActions.Standby;
                        break;
                    case SettingsActions.Standby:
                        // Standby setup: reset interactions, show the title and controls, hide the
                        // message texts, read the current fullscreen state, fill the widgets and
                        // reset cheat tracking.
                        if (isEntering)
                        {
                            ClearUIInteractions();
                            ShowText(Settings.TopText, GameInfo.TextSettings);
                            ShowButton(Settings.BackButton);
                            ShowButton(Settings.SoundButton);
                            ShowButton(Settings.MusicButton);
                            ShowButton(Settings.FullscreenButton);
                            ShowButton(Settings.EcoButton);
                            ShowButton(Settings.TapFreeButton);
                            ShowButton(Settings.PrivacyButton);
                            ShowButton(Settings.RestorePurchasesButton);

                            bool isVerified = false;
                            if (isVerified)
                            { ShowButton(Settings.RateUsButton); }
                            else
                            { HideButton(Settings.RateUsButton); }

                            ShowButton(Settings.LanguageButton);
                            HideButton(Settings.MessageTitle);
                            HideButton(Settings.MessageDesc);

                            // Hold the fullscreen state as seen on entry; the polling below
                            // compares it with the live value to spot changes made outside this
                            // screen.
                            settingsIsFullscreen = Union.Common.PersistenceGlobals.IsFullscreen;
                            settingsFullscreenTimer = 0f;
                            RetreiveSettings();
                            // Cheat progress starts over on every entry to Standby, so a sequence
                            // cannot span two visits.
                            settingsCheatOnOffCounter = 0;
                            settingsCheatInput = null;
                        }
                        // While UI interactions are disabled, pending button presses are cleared
                        // so they are not acted on later.
                        if (!IsUIInteractions)
                        {
                            ClearUIButtonInteractions();
                        }
                        else
                        {
                            // The cheat check runs before any button so a sequence completed by
                            // the last tick's press opens the cheat field before other input is
                            // read.
                            if (GetCheated())
                            {
                                settingsAction = SettingsActions.CheatBegin;
                                break;
                            }

                            // Back saves prefs and asks the caller to return to the lobby through
                            // Finishing; the break skips the other buttons for this tick.
                            if (IsButtonPressedOnce(Settings.BackButton))
                            {
                                ClearButtonInteractedOnce(Settings.BackButton);
                                StopIdle();
                                // Back presses also count toward the cheat sequence, just like the
                                // toggles below.
                                CheatCounting('r');
                                BsPersistenceGlobals.CurrentPrefs.Save();
                                settingsFinishing = SettingsFinishings.Lobby;
                                settingsAction = SettingsActions.Finishing;
                                break;
                            }

                            // Every toggle below writes these objects, marks prefs dirty and
                            // refreshes the current user, so changes take effect at once but are
                            // only written to storage by Save, for example when leaving by Back.
                            BsPersistenceUserPrefs userPrefs = BsPersistenceGlobals.CurrentUserPrefs;
                            BsPersistencePrefs prefs = BsPersistenceGlobals.CurrentPrefs;
                            if (IsButtonPressedOnce(Settings.LanguageButton))
                            {
                                ClearButtonInteractedOnce(Settings.LanguageButton);
                                StopIdle();
                                // A single-pass loop used so break can end the language change
                                // early.
                                while (true)
                                {
                                    string oldLang = BsGlobals.PersistenceGlobals.LanguageCode;
                                    string[] abbrs = BsGlobals.PersistenceGlobals.GetAvailableLanguageCodes();
                                    // With one language or none there is nothing to switch to.
                                    if (abbrs.Length <= 1)
                                    { break; }

                                    string newLang = null;
                                    // Move to the next code after the current one, wrapping
                                    // around; for example with codes en, fr, de and current de,
                                    // index 2 gives (2+1)%3 = 0, which is en.
                                    for (int iIdx = 0; iIdx < abbrs.Length; ++iIdx)
                                    {
                                        if (oldLang == abbrs[iIdx])
                                        {
                                            newLang = abbrs[(iIdx + 1) % abbrs.Length];
                                            break;
                                        }
                                    }
                                    // If the current code is not in the list, newLang stays null
                                    // and the language is left as it is.
                                    if (string.IsNullOrEmpty(newLang))
                                    { break; }

                                    userPrefs.LanguageCode = newLang;
                                    prefs.SetDirty();
                                    userPrefs.OnRefreshingAsCurrentUser();
                                    RetreiveSettings();
                                    break;
                                }
                            }

                            if (IsButtonPressedOnce(Settings.SoundButton))
                            {
                                ClearButtonInteractedOnce(Settings.SoundButton);
                                StopIdle();
                                // The checkbox shows on when volume is above 0, so a press while
                                // on sets volume to 0 and a press while off sets it to 1.
                                userPrefs.SoundVolume = (Settings.SoundButton.IsOn) ? 0f : 1f;
                                prefs.SetDirty();
                                userPrefs.OnRefreshingAsCurrentUser();
                                RetreiveSettings();
                                CheatCounting('s');
                            }

                            if (IsButtonPressedOnce(Settings.MusicButton))
                            {
                                ClearButtonInteractedOnce(Settings.MusicButton);
                                StopIdle();
                                // Music toggles the same way as sound, between volume 0 and 1.
                                userPrefs.MusicVolume = (Settings.MusicButton.IsOn) ? 0f : 1f;
                                prefs.SetDirty();
                                userPrefs.OnRefreshingAsCurrentUser();
                                RetreiveSettings();
                                CheatCounting('m');
                            }

                            if (IsButtonPressedOnce(Settings.EcoButton))
                            {
                                ClearButtonInteractedOnce(Settings.EcoButton);
                                StopIdle();
                                // Eco mode changes the background, so the background color and
                                // fader color are updated before the widgets refresh.
                                userPrefs.EcoMode = !userPrefs.EcoMode;
                                prefs.SetDirty();
                                userPrefs.OnRefreshingAsCurrentUser();
                                RefreshBGColor();
                                SetFaderColorByBG();
                                RetreiveSettings();
                                CheatCounting('e');
                            }

                            if (IsButtonPressedOnce(Settings.TapFreeButton))
                            {
                                ClearButtonInteractedOnce(Settings.TapFreeButton);
                                StopIdle();
                                // Tap-free mode is changed through IsTapFree, not by writing
                                // userPrefs here or marking prefs dirty; RetreiveSettings reads
                                // the checkbox back from prefs.TapFreeMode.
                                IsTapFree = !IsTapFree;
                                RetreiveSettings();
                                CheatCounting('t');
                            }

                            if (IsButtonPressedOnce(Settings.FullscreenButton))
                            {
                                ClearButtonInteractedOnce(Settings.FullscreenButton);
                                StopIdle();
                                // The requested fullscreen value is the inverse of the checkbox
                                // state.
                                settingsIsFullscreen = !Settings.FullscreenButton.IsOn;
                                if (Union.Common.PersistenceGlobals.IsFullscreen == settingsIsFullscreen)
                                { return; }
                                // The request is stored as 1 or 0 and applied by RefreshScreen;
                                // the timer then waits one second before the poll below compares
                                // the live value.
                                BsGlobals.PersistenceGlobals.IsFullscreenSet = (settingsIsFullscreen) ? (1) : (0);
                                BsGlobals.PersistenceGlobals.RefreshScreen();
                                RetreiveSettings();
                                settingsFullscreenTimer = 1f;
                                CheatCounting('f');
                            }

                            // Polling of the real fullscreen state: the timer counts down by frame
                            // time, and once it reaches 0 it resets to 1 s and refreshes the
                            // widgets if the live state differs from settingsIsFullscreen. On the
                            // entry pass the timer is 0 with time 0, so the first check happens at
                            // once.
                            if (settingsFullscreenTimer > 0f)
                            { settingsFullscreenTimer -= time; }

                            if (settingsFullscreenTimer <= 0f)
                            {
                                settingsFullscreenTimer = 1f;
                                if (settingsIsFullscreen != Union.Common.PersistenceGlobals.IsFullscreen)
                                {
                                    settingsIsFullscreen = Union.Common.PersistenceGlobals.IsFullscreen;
                                    RetreiveSettings();
                                }
                            }

                            if (IsButtonPressedOnce(Settings.PrivacyButton))
                            {
                                ClearButtonInteractedOnce(Settings.PrivacyButton);
                                StopIdle();
                                // Press debounce: the timer was 0 on entry and grows by frame
                                // time. Setting it to -0.5 blocks Privacy, RateUs and
                                // RestorePurchases until 0.5 s has built up. For example, after
                                // presses 0.2 s apart the timer reads -0.3 and then -0.1, still
                                // blocked, and 0.1 after a third, which is allowed. A blocked
                                // press is still used up, and break skips the checks after it.
                                if (settingsActionTimer < 0f)
                                { break; }
                                settingsActionTimer = -0.5f;
                                Application.OpenURL(GameInfo.URLPrivacyPolicy);
                                CheatCounting('p');
                            }

                            if (IsButtonPressedOnce(Settings.RateUsButton))
                            {
                                ClearButtonInteractedOnce(Settings.RateUsButton);
                                StopIdle();
                                if (settingsActionTimer < 0f)
                                { break; }
                                settingsActionTimer = -0.5f;
                                CheatCounting('e');
                            }

                            if (IsButtonPressedOnce(Settings.RestorePurchasesButton))
                            {
                                ClearButtonInteractedOnce(Settings.RestorePurchasesButton);
                                StopIdle();
                                if (settingsActionTimer < 0f)
                                { break; }
                                settingsActionTimer = -0.5f;

                                CheatCounting('r');
                                // Moving to WaitingForRestorePurchases makes the loop run that
                                // state's entry at once in this same call.
                                settingsAction = SettingsActions.WaitingForRestorePurchases;
                            }
                        }
                        break;
                    case SettingsActions.WaitingForRestorePurchases:
                        if (isEntering)
                        {
                            // Entry starts the restore, hides every control except Back and the
                            // top text, and shows the waiting title.
                            Union.Common.Globals.Purchaser.RestorePurchases();

                            HideButton(Settings.SoundButton);
                            HideButton(Settings.MusicButton);
                            HideButton(Settings.FullscreenButton);
                            HideButton(Settings.EcoButton);
                            HideButton(Settings.TapFreeButton);
                            HideButton(Settings.PrivacyButton);
                            HideButton(Settings.RestorePurchasesButton);
                            HideButton(Settings.RateUsButton);
                            HideButton(Settings.LanguageButton);

                            ShowText(Settings.MessageTitle, GameInfo.TextShopWaitingTitle);
                        }
                        // Update shopPurchasingLastEvent and shopPurchasingLastError from the
                        // purchaser before they are checked; events not listed below keep the wait
                        // going.
                        ProcessPurchaseEventsAndErrors(true);
                        switch (shopPurchasingLastEvent)
                        {
                            // Any failure or unsupported result logs itself when shop logging is
                            // on and goes back to Standby, whose entry shows the controls again.
                            case Union.Services.Purchaser.PurchaseEvents.PurchaserIsNotInited:
                            case Union.Services.Purchaser.PurchaseEvents.PurchaseIsFailed:
                            case Union.Services.Purchaser.PurchaseEvents.RestorationIsNotSupported:
                            case Union.Services.Purchaser.PurchaseEvents.RestorationIsFailed:
                                if (xIsLog && ((xLog & xLogs.Shop) != 0))
                                {
                                    xPrintLog(xLogs.Shop, nameof(ProcessSettings))
                                    .xPrintLog("failed to restore purchase:")
                                    .xPrintLog(shopPurchasingLastEvent.ToString())
                                    .xPrintLog(", error:")
                                    .xPrintLog(shopPurchasingLastError.ToString())
                                    .xPrintLog(", time:")
                                    .xPrintLog(settingsActionTimer)
                                    .xPrintLn()
                                    ;
                                }
                                settingsAction = SettingsActions.Standby;
                                break;
                            // A continuing restore moves to the second waiting state, which allows
                            // extra time before the lobby data is refreshed.
                            case Union.Services.Purchaser.PurchaseEvents.RestorationIsContinuing:
                                if (xIsLog && ((xLog & xLogs.Shop) != 0))
                                {
                                    xPrintLog(xLogs.Shop, nameof(ProcessSettings))
                                    .xPrintLog("restore is going on:")
                                    .xPrintLog(shopPurchasingLastEvent.ToString())
                                    .xPrintLog(", error:")
                                    .xPrintLog(shopPurchasingLastError.ToString())
                                    .xPrintLog(", time:")
                                    .xPrintLog(settingsActionTimer)
                                    .xPrintLn()
                                    ;
                                }
                                settingsAction = SettingsActions.RestorePurchasesIsContinuing;
                                break;
                        }
                        // If an event above already changed state, leave the switch so the loop
                        // can enter the new state.
                        if (settingsAction != SettingsActions.WaitingForRestorePurchases)
                        {
                            break;
                        }
                        // With no decisive event within ShopPurchasingWaitingTime seconds, the
                        // screen gives up and returns to Standby; until then Back still leaves for
                        // the lobby.
                        if (settingsActionTimer >= GameInfo.ShopPurchasingWaitingTime)
                        {
                            settingsAction = SettingsActions.Standby;
                        }
                        else
                        {
                            if (IsButtonPressedOnce(Settings.BackButton))
                            {
                                ClearButtonInteractedOnce(Settings.BackButton);
                                StopIdle();
                                BsPersistenceGlobals.CurrentPrefs.Save();
                                settingsFinishing = SettingsFinishings.Lobby;
                                settingsAction = SettingsActions.Finishing;
                            }
                        }
                        break;

                    case SettingsActions.RestorePurchasesIsContinuing:
                        // After ShopRestorePurchasesAdditionalWaitingTime in this state, lobby
                        // data is rebuilt from user prefs, current levels in packages are
                        // refreshed and prefs are saved before finishing toward the lobby.
                        if (settingsActionTimer >= GameInfo.ShopRestorePurchasesAdditionalWaitingTime)
                        {
                            LobbyInfo.RefreshByUserPrefs();
                            LobbyInfo.RefreshCurrentLevelsInPackages(true, true);
                            BsPersistenceGlobals.CurrentPrefs.Save();
                            settingsFinishing = SettingsFinishings.Lobby;
                            settingsAction = SettingsActions.Finishing;
                        }
                        break;
                    case SettingsActions.Finishing:
                        // Finishing turns off UI input on entry and moves straight on to Finished
                        // in the same call; Finished does nothing, and the caller reads the result
                        // from settingsFinishing.
                        StopIdle();
                        if (isEntering)
                        { DisableUIInteractions(); }
                        settingsAction = SettingsActions.Finished;
                        break;
                    case SettingsActions.Finished:
                        break;
                    // Show the cheat canvas and input field if they are present, then wait in
                    // Cheat.
                    case SettingsActions.CheatBegin:
                        if (Settings.CheatCanvas != null)
                        { Settings.CheatCanvas.gameObject.SetActive(true); }
                        if (Settings.CheatInputField != null)
                        { Settings.CheatInputField.gameObject.SetActive(true); }
                        settingsAction = SettingsActions.Cheat;
                        break;
                    case SettingsActions.Cheat:
                        // Back from the cheat field hides it, saves prefs and leaves for the
                        // lobby.
                        if (IsButtonPressedOnce(Settings.BackButton))
                        {
                            ClearButtonInteractedOnce(Settings.BackButton);
                            StopIdle();
                            if (Settings.CheatCanvas != null)
                            { Settings.CheatCanvas.gameObject.SetActive(false); }
                            if (Settings.CheatInputField != null)
                            { Settings.CheatInputField.gameObject.SetActive(false); }
                            BsPersistenceGlobals.CurrentPrefs.Save();
                            settingsFinishing = SettingsFinishings.Lobby;
                            settingsAction = SettingsActions.Finishing;
                        }
                        break;
                    // Entered only through OnCheatIsEntered; the text is compared with each
                    // command in turn, and CheatEnd then hides the field and returns to Standby in
                    // the same call.
                    case SettingsActions.CheatDetect:
                        if (Settings.CheatInputField != null)
                        {
                            string text = Settings.CheatInputField.text;
                            // The entered text is logged only while a map is loaded.
                            if (CurrentMap != null)
                            { Debug.Log("[C] text:" + text); }
                            // The reset command plays a sound, deletes all PlayerPrefs and the
                            // photo data, then quits; the return skips the refresh after the loop.
                            if (text.Equals("23xreset"))
                            {
                                PlaySound(GameInfo.SoundGameComplete);
                                PlayerPrefs.DeleteAll();
                                DeleteMyPhotosPersistence();
                                Application.Quit();
                                return;
                            }
                            if (text.Equals("23xreplay"))
                            {
                                PlaySound(GameInfo.SoundGameComplete);
                                // The replay flag is set and saved only if it is not set already.
                                if (!BsPersistenceGlobals.CurrentUserPrefs.IsReplay)
                                {
                                    BsPersistenceGlobals.CurrentUserPrefs.IsReplay = true;
                                    BsPersistenceGlobals.CurrentPrefs.Save();
                                }
                            }
                            if (text.Equals("23xfull"))
                            {
                                PlaySound(GameInfo.SoundGameComplete);
                                // Every category package that is Locked or LockedNew becomes
                                // Playable, and each of its levels whose state is not Locked is
                                // stored as NotPlayed; one save follows the loop.
                                foreach (BsPackageInfo package in LobbyInfo.Packages)
                                {
                                    if (package.Type == BsPackageInfo.Types.Category)
                                    {
                                        if (package.State == BsPackageInfo.States.Locked || package.State == BsPackageInfo.States.LockedNew)
                                        {
                                            LobbyInfo.StorePackage(package, BsPackageInfo.States.Playable);
                                            foreach (BsLevelInfo level in package.Levels)
                                            {
                                                if (level.State != BsLevelInfo.States.Locked)
                                                {
                                                    LobbyInfo.StoreLevel(level, BsLevelInfo.States.NotPlayed);
                                                }
                                            }
                                        }
                                    }
                                }
                                LobbyInfo.Save(forced: false);
                            }
                            // Same unlock as above, limited to the current package, with a save
                            // only when a package was changed.
                            if (text.Equals("23xone"))
                            {
                                PlaySound(GameInfo.SoundGameComplete);
                                if (LobbyInfo.CurrentPackage != null)
                                {
                                    BsPackageInfo package = LobbyInfo.CurrentPackage;
                                    if (package.Type == BsPackageInfo.Types.Category)
                                    {
                                        if (package.State == BsPackageInfo.States.Locked || package.State == BsPackageInfo.States.LockedNew)
                                        {
                                            LobbyInfo.StorePackage(package, BsPackageInfo.States.Playable);
                                            foreach (BsLevelInfo level in package.Levels)
                                            {
                                                if (level.State != BsLevelInfo.States.Locked)
                                                {
                                                    LobbyInfo.StoreLevel(level, BsLevelInfo.States.NotPlayed);
                                                }
                                            }
                                            LobbyInfo.Save(forced: false);
                                        }
                                    }
                                }
                            }
                            // Every package and every level not yet Completed is stored as
                            // Completed, then saved once.
                            if (text.Equals("23xend"))
                            {
                                PlaySound(GameInfo.SoundGameComplete);
                                foreach (BsPackageInfo package in LobbyInfo.Packages)
                                {
                                    if (package.State != BsPackageInfo.States.Completed)
                                    {
                                        LobbyInfo.StorePackage(package, BsPackageInfo.States.Completed);
                                    }
                                    foreach (BsLevelInfo level in package.Levels)
                                    {
                                        if (level.State != BsLevelInfo.States.Completed)
                                        {
                                            LobbyInfo.StoreLevel(level, BsLevelInfo.States.Completed);
                                        }
                                    }
                                }
                                LobbyInfo.Save(forced: false);
                            }
                        }
                        settingsAction = SettingsActions.CheatEnd;
                        break;
                    case SettingsActions.CheatEnd:
                        if (Settings.CheatCanvas != null)
                        { Settings.CheatCanvas.gameObject.SetActive(false); }
                        if (Settings.CheatInputField != null)
                        { Settings.CheatInputField.gameObject.SetActive(false); }
                        settingsAction = SettingsActions.Standby;
                        break;
                }
                // Stop once a pass leaves the state unchanged; otherwise the next pass enters the
                // new state with zero time.
                if (oldAction == settingsAction)
                { break; }
                time = 0f;
            }

            // Package and level interactions are updated on every call except the two early
            // returns, using the full original time.
            ProcessInteractionsOnPackagesAndLevels(inputTime);
            RefreshSettings();
        }



        /// <summary>
        /// Settings counts as visible in every state except Loading, Off and Reloading, which
        /// covers the purchase, finishing and cheat states too.
        /// </summary>
        private bool IsSettingsVisible()
        {
            if (settingsAction == SettingsActions.Loading || settingsAction == SettingsActions.Off || settingsAction == SettingsActions.Reloading)
            { return false; }
            return true;
        }
        /// <summary>
        /// Copies the current user prefs and the locally held fullscreen flag into the settings
        /// widgets; called after each change so the widgets never lag behind the stored values.
        /// </summary>
        private void RetreiveSettings()
        {
            BsPersistenceUserPrefs prefs = BsPersistenceGlobals.CurrentUserPrefs;

            // The language label is built from LanguageSelectorText with its tags filled in, and
            // falls back to LanguageDefaultText when the result is empty.
            string langAbbr = Union.Common.Toolkit.FormatWithTags(Settings.LanguageSelectorText, null, null, string.Empty);
            if (string.IsNullOrEmpty(langAbbr))
            { langAbbr = Settings.LanguageDefaultText; }
            SetButtonText(Settings.LanguageButton, langAbbr);

            SetCheckbox(Settings.SoundButton, (prefs.SoundVolume > 0f));
            SetCheckbox(Settings.MusicButton, (prefs.MusicVolume > 0f));
            SetCheckbox(Settings.EcoButton, prefs.EcoMode);
            SetCheckbox(Settings.TapFreeButton, prefs.TapFreeMode);
            SetCheckbox(Settings.FullscreenButton, settingsIsFullscreen);

            // The title and the three text buttons are set again, so their labels follow a
            // language change.
            ShowText(Settings.TopText, GameInfo.TextSettings);
            RefreshText(Settings.PrivacyButton);
            RefreshText(Settings.RestorePurchasesButton);
            RefreshText(Settings.RateUsButton);

            // The settings debug line is written only while a map is loaded.
            if (CurrentMap != null)
            {
                Debug.Log(""
                    + "[Settings] "
                    + "fs:" + Screen.fullScreen
                    + ", s:" + prefs.SoundVolume
                    + ", m:" + prefs.MusicVolume
                    + ", e:" + prefs.EcoMode
                    + ", l:" + langAbbr
                    );
            }
        }
        /// <summary>
        /// Without a container sprite there is nothing to show or hide.
        /// </summary>
        private void RefreshSettings()
        {
            if (Settings.ContainerSprite == null)
            { return; }

            // The whole settings container follows IsSettingsVisible, so it is hidden while
            // Loading, Off or Reloading.
            bool isVisible = IsSettingsVisible();
            Settings.ContainerSprite.gameObject.SetActive(isVisible);

            if (settingsAction == SettingsActions.Off || settingsAction == SettingsActions.Loading)
            { return; }
        }



        /// <summary>
        /// Moves cheat progress forward when c matches the next char of CheatOnOffLine and resets
        /// it to 0 on a mismatch. A wrong char is not tried again as a first char, so a full
        /// sequence must be entered again from its start.
        /// </summary>
        private void CheatCounting(char c)
        {
            if (string.IsNullOrEmpty(GameInfo.CheatOnOffLine))
            { return; }

            // Past the end, counting restarts at 0, so after a full sequence GetCheated has not
            // used, the next press starts over.
            if (settingsCheatOnOffCounter >= GameInfo.CheatOnOffLine.Length)
            { settingsCheatOnOffCounter = 0; }

            if (c != GameInfo.CheatOnOffLine[settingsCheatOnOffCounter])
            {
                settingsCheatOnOffCounter = 0;
                return;
            }

            ++settingsCheatOnOffCounter;
        }
        /// <summary>
        /// Reports a full sequence once: when the counter has reached the line's length it resets
        /// to 0 and returns true, so the next Standby tick enters CheatBegin.
        /// </summary>
        private bool GetCheated()
        {
            if (string.IsNullOrEmpty(GameInfo.CheatOnOffLine))
            { return false; }

            if (settingsCheatOnOffCounter < GameInfo.CheatOnOffLine.Length)
            { return false; }

            settingsCheatOnOffCounter = 0;
            return true;
        }


        /// <summary>
        /// Called when cheat text is submitted; it acts only while the field is waiting in Cheat
        /// and runs CheatDetect with zero time.
        /// </summary>
        public void OnCheatIsEntered()
        {
            if (settingsAction == SettingsActions.Cheat)
            { ProcessSettings(SettingsActions.CheatDetect); }
        }


        //--- Member stuff: Trophies ---------
        private TrophiesActions trophiesAction
        { get; set; }


        /// <summary>
        /// Prepares the trophy screen: loads the canvas and its transforms, the background, the
        /// trophy places and the finish particles, and registers the texts and Back as UI buttons.
        /// It then resets the state to Loading with cleared timers, finishing choice and trophy
        /// flags.
        /// </summary>
        private void LoadTrophies()
        {
            if (xIsLog && ((xLog & xLogs.Lobby) != 0))
            { xPrintLog(xLogs.Lobby, nameof(LoadTrophies)).xPrintLn(); }

            if (Trophies.Canvas != null)
            {
                Trophies.Canvas.LoadComponent();
                Trophies.Canvas.Transform.LoadHy();
                Trophies.Canvas.Transform.RefreshAllTransform();
            }
            if (Trophies.BGSprite != null)
            {
                Trophies.BGSprite.LoadComponent();
            }
            if (Trophies.ContainerSprite != null)
            {
                Trophies.ContainerSprite.LoadAllComponents();
                // Places without an assigned sprite fall back to the AnySprite on their own
                // object.
                trophyPlaces = Trophies.ContainerSprite.LoadChildren<BsTrophyPlace>();
                foreach (BsTrophyPlace place in trophyPlaces)
                {
                    if (place.Sprite == null)
                    { place.Sprite = place.GetComponent<Union.Visuals.AnySprite>(); }
                }
            }
            AddButtonToUI(Trophies.TopText);
            AddButtonToUI(Trophies.BackButton);
            AddButtonToUI(Trophies.FinishTopText);
            AddButtonToUI(Trophies.FinishOKText);

            // The finish particle root is loaded and its children kept, then deactivated until the
            // finish effect is played.
            if (Trophies.FinishCompletePx != null)
            {
                Trophies.FinishCompletePx.LoadAllComponents();
                trophiesFinishEffectPxs = Trophies.FinishCompletePx.LoadChildren<Union.Visuals.ParticleSprite>();
                Trophies.FinishCompletePx.gameObject.SetActive(false);
            }

            ClearUIButtonInteractions();
            trophiesAction = TrophiesActions.Loading;
            trophiesActionTimer = 0f;
            trophiesActionTime = 0f;
            trophiesFinishing = TrophiesFinishings.NotSelected;

            trophyIsAdded = false;
            trophiesAreAllCollected = false;
        }
        /// <summary>
        /// Accepts a requested trophy state only from a settled state: Standby, Finished and
        /// ChilloutFinished may go to Reloading or Off, and Off may go to Reloading or Standby.
        /// From any other current state it returns false and changes nothing; otherwise it runs
        /// ProcessTrophies with the new state and returns true.
        /// </summary>
        private bool SetTrophies(TrophiesActions newAction)
        {
            switch (trophiesAction)
            {
                case TrophiesActions.Standby:
                    if (newAction != TrophiesActions.Reloading && newAction != TrophiesActions.Off)
                    { return false; }
                    break;
                case TrophiesActions.Off:
                    if (newAction != TrophiesActions.Reloading && newAction != TrophiesActions.Standby)
                    { return false; }
                    break;
                case TrophiesActions.Finished:
                    if (newAction != TrophiesActions.Reloading && newAction != TrophiesActions.Off)
                    { return false; }
                    break;
                case TrophiesActions.ChilloutFinished:
                    if (newAction != TrophiesActions.Reloading && newAction != TrophiesActions.Off)
                    { return false; }
                    break;
                default:
                    return false;
            }

            ProcessTrophies(newAction);
            return true;
        }
        /// <summary>
        /// Reload is allowed only from Off or Standby.
        /// </summary>
        private bool IsTrophiesReadyToReload()
        {
            if (trophiesAction == TrophiesActions.Off || trophiesAction == TrophiesActions.Standby)
            { return true; }
            return false;
        }
        private bool IsTrophiesReadyToFadeIn()
        {
            return (trophiesAction == TrophiesActions.Standby);
        }
        /// <summary>
        /// True only when the trophy screen has finished, normally or through chillout, with the
        /// lobby chosen as the next screen.
        /// </summary>
        private bool IsTrophiesFinishedByLobby()
        {
            if (trophiesAction != TrophiesActions.Finished && trophiesAction != TrophiesActions.ChilloutFinished)
            { return false; }
            return (trophiesFinishing == TrophiesFinishings.Lobby);
        }

        /// <summary>
        /// trophyIsAdded is cleared in LoadTrophies and set by SetNewTrophyAdded; nothing shown
        /// here clears it otherwise.
        /// </summary>
        private bool IsNewTrophyAdded()
        { return trophyIsAdded; }
        private void SetNewTrophyAdded()
        { trophyIsAdded = true; }

        /// <summary>
        /// Per-frame update: advances the current trophy state by the frame's PerformanceTime.
        /// </summary>
        private void UpdateTrophies()
        {
            ProcessTrophies(trophiesAction, PerformanceTime);
        }
        /// <summary>
        /// Runs the current trophy state again without passing a time.
        /// </summary>
        private void ProcessTrophies()
        {
            ProcessTrophies(trophiesAction);
        }
        //--------------------------------------//
    }
}
