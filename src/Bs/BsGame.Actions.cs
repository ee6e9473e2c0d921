/*
 * Drives the game's top-level flow as one state machine held in Action. It covers startup and a
 * one-time warning, the lobby with its settings and trophies screens, loading and building a
 * level's map, play, and a completion sequence that prebuilds the next level and chains into it.
 * ProcessAction is called with an elapsed time and runs the current state. It keeps running
 * further states within the same call while a state changes Action, so instant transitions chain
 * without waiting a frame. Waits are breaks that leave Action unchanged until a timer, the Fader,
 * the map's Control value or an input check lets the state advance. Handoffs between lobby and
 * level go through LobbyInfo.StoreContinue followed by the Continue state, which reads the stored
 * selection back, so the same persisted value routes the current session and any later pass
 * through Continue.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        /// <summary>
        /// Advances the flow by time seconds, starting from newAction. Each pass of the loop
        /// processes one state. When a pass changes Action, the next pass handles the new state
        /// with actionTimer and actionUpdateCounter reset and actionIsNew set. The loop ends on the
        /// first pass that leaves Action as it found it, so every call returns parked in a state
        /// that is waiting. A cycle of states that each change Action unconditionally would keep
        /// the loop running inside a single call.
        /// </summary>
        private void ProcessAction(Actions newAction, float time = 0.0f)
        {
            // lastAction starts as the state before newAction was applied. Passing a different
            // action makes the first pass treat it as newly entered, while passing the current
            // action only advances its timer.
            Actions lastAction = Action;
            Action = newAction;
            while (true)
            {
                // True only on the first pass after a state is entered. States use it to run
                // one-time entry work such as starting a fade or requesting a rebuild.
                bool actionIsNew = false;
                if (lastAction != Action)
                {
                    // Transitions are logged only when logging is on and the Action flag is set in
                    // xLog.
                    if (xIsLog && (xLog & xLogs.Action) != 0)
                    {
                        xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("New action:").xPrintLog(Action).xPrintLog(", last:").xPrintLog(lastAction).xPrintLog(", time:").xPrintLog(actionTimer).xPrintLn();
                    }
                    // The entry reset also zeroes time, so the elapsed time of this call is not
                    // credited to the state just entered. A state entered now starts at
                    // actionTimer 0 and first sees time pass on a later call.
                    lastAction = Action;
                    actionTimer = 0.0f;
                    actionUpdateCounter = 0;
                    time = 0.0f;
                    actionIsNew = true;
                }
                // actionTimer accumulates elapsed time across calls while the state stays the
                // same. Chained passes within one call add 0, so the time is never counted twice.
                actionTimer += time;
                switch (Action)
                {
                    case Actions.Awaking:
                        break;
                    // Loading moves straight on, so Setup is entered in the same call.
                    case Actions.Loading:
                        Action = Actions.Setup;
                        break;
                    case Actions.Setup:
                        // Setup's work runs neither on the pass that enters it nor while no time
                        // has been credited. It therefore happens on a later call with a positive
                        // time.
                        if (actionIsNew || actionTimer <= 0.0f)
                        {
                            break;
                        }
                        // When an object tagged with GameInfo.SceneLoaderTag exists, the Fader is
                        // forced to fully covered so the screen stays hidden while setup runs. The
                        // loader object itself is destroyed later in WarningFadingOut, LobbyReload
                        // or BeginLoadMap.
                        if (!string.IsNullOrEmpty(GameInfo.SceneLoaderTag))
                        {
                            GameObject sceneLoader = GameObject.FindGameObjectWithTag(GameInfo.SceneLoaderTag);
                            if (sceneLoader != null)
                            {
                                Fader.IsFadedOut = true;
                            }
                        }
                        xSetupTest();
                        SetupPerformance();
                        SetupBenefit();
                        DetectCurrentGameMusic();
                        LobbyInfo.RefreshByUserPrefs();
                        // Test-only setup. It turns replay on in user prefs when xIsReplayOn asks
                        // for it and can mark levels and packages completed before the lobby data
                        // is refreshed below. In test mode LobbyInfo.Save runs once at the end of
                        // this block.
                        if (xIsGameTest)
                        {
                            if (!BsPersistenceGlobals.CurrentUserPrefs.IsReplay && xIsReplayOn)
                            {
                                BsPersistenceGlobals.CurrentUserPrefs.IsReplay = true;
                                BsPersistenceGlobals.CurrentPrefs.SetDirty();
                            }
                            if (xAllLevelsCompleted || xAllFreeLevelsCompleted)
                            {
                                // For each package, completeCounter counts levels that end up
                                // completed, whether they already were or are stored here; skipped
                                // levels are not counted. Locked levels are skipped unless
                                // xAllLevelsCompleted is set. Levels with a TrophyPackageID are
                                // skipped when only non-trophy levels are requested. The last
                                // level of the package named by xAllLevelsCompletedExceptPackageID
                                // is also skipped. Example: a 5-level package with one level left
                                // locked counts 4, so it is not marked completed even with
                                // xAllPackagesCompletedIfLevels on.
                                foreach (BsPackageInfo package in LobbyInfo.Packages)
                                {
                                    int completeCounter = 0;
                                    foreach (BsLevelInfo packageLevel in package.Levels)
                                    {
                                        if (packageLevel.State != BsLevelInfo.States.Completed)
                                        {
                                            if (!xAllLevelsCompleted && packageLevel.State == BsLevelInfo.States.Locked)
                                            {
                                                continue;
                                            }
                                            if (xAllLevelsNonTrophyLevelsCompleted && !string.IsNullOrEmpty(packageLevel.TrophyPackageID))
                                            {
                                                continue;
                                            }
                                            if (!string.IsNullOrEmpty(xAllLevelsCompletedExceptPackageID) && package.PackageID == xAllLevelsCompletedExceptPackageID && package.GetLevelIndex(packageLevel.LevelID) == (package.Levels.Length - 1))
                                            {
                                                continue;
                                            }
                                            LobbyInfo.StoreLevel(packageLevel, BsLevelInfo.States.Completed);
                                        }
                                        completeCounter++;
                                    }
                                    if (xAllPackagesCompletedIfLevels && package.State != BsPackageInfo.States.Completed && completeCounter == package.Levels.Length)
                                    {
                                        LobbyInfo.StorePackage(package, BsPackageInfo.States.Completed);
                                    }
                                }
                            }
                            LobbyInfo.Save();
                        }
                        // After the test adjustments, the lobby's current levels, current package
                        // and display state are recomputed, then the background and fader colors
                        // are set. SetupFinished follows in the same call.
                        SetupMyPhotos();
                        LobbyInfo.RefreshCurrentLevelsInPackages(true);
                        LobbyInfo.RefreshCurrentPackage();
                        LobbyInfo.SetDisplayState();
                        RefreshBGColor();
                        SetFaderColor(BsPersistenceGlobals.FadeColor);
                        Action = Actions.SetupFinished;
                        break;
                    case Actions.SetupFinished:
                        // Waits more than 0.25 seconds and more than five counted updates after
                        // setup before choosing what to show. actionUpdateCounter is reset on
                        // entry but not advanced in this method.
                        if (actionIsNew || actionTimer <= 0.25f || actionUpdateCounter <= 5)
                        {
                            break;
                        }
                        // Beta builds stop once the current local date is on or after the
                        // configured year, month and day. An external page is opened, Action is
                        // set to Exited so no other state runs, and the application is asked to
                        // quit. In the comparison, a later year qualifies; within the same year a
                        // later month qualifies; within the same month it qualifies from the
                        // configured day on.
                        if (BsGlobals.Current.IsBeta)
                        {
                            DateTime now = DateTime.Now;
                            if (now.Year > xDateYearBetaTest || (now.Year == xDateYearBetaTest && (now.Month > xDateMonthBetaTest || (now.Month >= xDateMonthBetaTest && now.Day >= xDateDayBetaTest))))
                            {
                                Application.OpenURL("https://studio.example");
                                Action = Actions.Exited;
                                Application.Quit();
                                break;
                            }
                        }
                        // The PlayerPrefs flag is written before the warning sequence starts, so
                        // later runs that read it back skip the warning even if this run is
                        // interrupted. Without a WarningContainer no warning is shown and the flag
                        // is left untouched.
                        if (WarningContainer != null && PlayerPrefs.GetInt(WarningPrefs, 0) == 0)
                        {
                            PlayerPrefs.SetInt(WarningPrefs, 1);
                            Action = Actions.WarningBegin;
                        }
                        else
                        {
                            // When the warning is skipped, its container, if present, is
                            // deactivated so it does not stay visible under the lobby or a level.
                            if (WarningContainer != null)
                            {
                                WarningContainer.gameObject.SetActive(false);
                            }
                            Action = Actions.Continue;
                            break;
                        }
                        break;
                    case Actions.WarningBegin:
                        // With no container the warning jumps to WarningEnd. Otherwise the
                        // container is loaded but kept inactive and the screen is held covered.
                        // Fading in begins after 0.1 seconds have accumulated in this state.
                        if (actionIsNew)
                        {
                            if (WarningContainer == null)
                            {
                                Action = Actions.WarningEnd;
                                break;
                            }
                            WarningContainer.LoadComponent();
                            WarningContainer.gameObject.SetActive(false);
                            if (Fader != null)
                            {
                                Fader.IsFadedOut = true;
                            }
                        }
                        if (actionTimer <= 0.1f)
                        {
                            break;
                        }
                        Action = Actions.WarningFadingOut;
                        break;
                    case Actions.WarningFadingOut:
                        // The scene loader object is destroyed here. The fade-in starts from a
                        // fully covered screen, setting IsFadedOut first and then IsIn.
                        if (actionIsNew)
                        {
                            if (!string.IsNullOrEmpty(GameInfo.SceneLoaderTag))
                            {
                                GameObject sceneLoader = GameObject.FindGameObjectWithTag(GameInfo.SceneLoaderTag);
                                Toolkit.Destroy(sceneLoader);
                            }
                            if (Fader != null)
                            {
                                Fader.IsFadedOut = true;
                                Fader.IsIn = true;
                            }
                        }
                        // The warning container is activated only after 0.1 seconds, and the state
                        // then waits until the Fader reports fully faded in. WarningContainer is
                        // not null here, because WarningBegin only moves to this state after its
                        // null check.
                        if (actionTimer <= 0.1f)
                        {
                            break;
                        }
                        WarningContainer.gameObject.SetActive(true);
                        if (Fader != null)
                        {
                            StopIdle();
                            if (!Fader.IsFadedIn)
                            {
                                break;
                            }
                        }
                        Action = Actions.Warning;
                        break;
                    case Actions.Warning:
                        // The warning stays at least 1 second and at most WarningTime. In between,
                        // a touch on the orthographic camera or any held key ends it. Example with
                        // WarningTime 5: a touch at 0.5 s is ignored, a touch at 2 s ends it, and
                        // without input it ends at 5 s. If WarningTime is 1 or less, it ends as
                        // soon as actionTimer reaches WarningTime.
                        if (WarningContainer == null)
                        {
                            Action = Actions.WarningEnd;
                        }
                        else
                        {
                            if (actionTimer < WarningTime)
                            {
                                if (actionTimer < 1.0f)
                                {
                                    break;
                                }
                                // The explicit cast gives null when GlobalCamera is null, and the
                                // warning then ends only by timeout. A camera of another type
                                // would throw InvalidCastException.
                                OrthoCamera orthoCamera = (OrthoCamera)BsGlobals.Current.GlobalCamera;
                                if (orthoCamera == null)
                                {
                                    break;
                                }
                                if (!orthoCamera.Touch1IsDown && !orthoCamera.Touch2IsDown && !Input.anyKey)
                                {
                                    break;
                                }
                            }
                            Action = Actions.WarningEnd;
                            break;
                        }
                        break;
                    case Actions.WarningEnd:
                        // Starts a fade-out on entry and waits until the screen is covered before
                        // hiding the warning container, so it disappears under the fader. Continue
                        // then picks the destination.
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        WarningContainer.gameObject.SetActive(false);
                        Action = Actions.Continue;
                        break;
                    case Actions.Continue:
                        if (xIsLog && (xLog & xLogs.Action) != 0)
                        {
                            xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("Continue on").xPrintLog(LobbyInfo.ContinueSelection).xPrintLn();
                        }
                        // Routes on the persisted continue selection: FirstStart and Level open
                        // the selected level, while Lobby and LobbyZoomed open the lobby. Any
                        // other value leaves Action unchanged, so the loop stops and Continue is
                        // evaluated again on the next call.
                        if (LobbyInfo.ContinueSelection == BsLobbyInfo.ContinueSelections.FirstStart || LobbyInfo.ContinueSelection == BsLobbyInfo.ContinueSelections.Level)
                        {
                            Action = Actions.BeginOnSelectedLevel;
                        }
                        else if (LobbyInfo.ContinueSelection == BsLobbyInfo.ContinueSelections.Lobby || LobbyInfo.ContinueSelection == BsLobbyInfo.ContinueSelections.LobbyZoomed)
                        {
                            Action = Actions.LobbyFromContinue;
                        }
                        break;
                    // The four lobby entry states share this code and differ only in where the
                    // flow came from. Only LobbyFromGame stores a continue selection on leaving,
                    // choosing LobbyZoomed or Lobby from
                    // GameInfo.LobbyPackageSelectionIsZoomingIn.
                    case Actions.LobbyFromContinue:
                    case Actions.LobbyFromSettings:
                    case Actions.LobbyFromTrophies:
                    case Actions.LobbyFromGame:
                        if (actionIsNew)
                        {
                            // In test mode the current xSlidingScreens and xShuffle values are
                            // written into their input fields. BeginOnSelectedLevel parses them
                            // back before a level starts.
                            if (xIsGameTest)
                            {
                                if (xSlidingScreensInput != null)
                                {
                                    xSlidingScreensInput.text = string.Empty + xSlidingScreens;
                                }
                                if (xShuffleInput != null)
                                {
                                    xShuffleInput.text = string.Empty + xShuffle;
                                }
                            }
                            // Entry work runs before the fade-out begins: lobby performance mode,
                            // game and UI input off, and UI colors applied.
                            ProcessPerformance(PerformanceModes.Lobby);
                            DisableInteractions();
                            DisableUIInteractions();
                            SetUIColors();
                        }
                        // The fade-out is started once on entry and the state waits for it.
                        // Without a Fader this step is skipped and only IsLobbyReadyToReload gates
                        // the next state.
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        if (!IsLobbyReadyToReload())
                        {
                            break;
                        }
                        if (Action == Actions.LobbyFromGame)
                        {
                            SetFaderColorByBG();
                            LobbyInfo.StoreContinue(GameInfo.LobbyPackageSelectionIsZoomingIn ? BsLobbyInfo.ContinueSelections.LobbyZoomed : BsLobbyInfo.ContinueSelections.Lobby);
                            LobbyInfo.Save();
                        }
                        Action = Actions.LobbyReload;
                        break;
                    case Actions.LobbyReload:
                        // On entry the camera is cleared to the background color, any scene loader
                        // object is removed, memory and the photo map images are flushed, and the
                        // lobby is told to rebuild. The state then waits for IsLobbyReadyToFadeIn.
                        if (actionIsNew)
                        {
                            ResetCameraClearByColor(BGColor);
                            if (!string.IsNullOrEmpty(GameInfo.SceneLoaderTag))
                            {
                                GameObject sceneLoader = GameObject.FindGameObjectWithTag(GameInfo.SceneLoaderTag);
                                Toolkit.Destroy(sceneLoader);
                            }
                            FlushAllAndGC();
                            FlushMapImageForMyPhotos();
                            FlushMapImageForMyPhotosOnFinished();
                            SetLobby(LobbyActions.Reloading);
                        }
                        if (IsLobbyReadyToFadeIn())
                        {
                            Action = Actions.LobbyFadingIn;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.LobbyFadingIn:
                        // Fades in once on entry and waits for it to finish. With no Fader it
                        // moves to LobbyPlay at once.
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsIn = true;
                            }
                            if (!Fader.IsFadedIn)
                            {
                                break;
                            }
                        }
                        Action = Actions.LobbyPlay;
                        break;
                    case Actions.LobbyPlay:
                        // UI input is enabled only after the lobby is fully visible. The exit
                        // checks are ordered: if several are true in the same call, starting a
                        // level wins over settings, and settings wins over trophies.
                        if (actionIsNew)
                        {
                            EnableUIInteractions();
                        }
                        PlayNextGameMusicIfCurrentIsFinished();
                        if (IsLobbyFinishedByLevelToPlay())
                        {
                            Action = Actions.LobbyLevelToPlayBegin;
                        }
                        else if (IsLobbyFinishedBySettings())
                        {
                            Action = Actions.LobbyToSettingsBegin;
                        }
                        else if (IsLobbyFinishedByTrophies())
                        {
                            Action = Actions.LobbyToTrophiesBegin;
                        }
                        break;
                    case Actions.LobbyLevelToPlayBegin:
                        // Each lobby exit has four steps: disable UI input, fade out, store the
                        // continue selection and tear down, then a Finished state that moves on in
                        // the same call.
                        DisableUIInteractions();
                        Action = Actions.LobbyLevelToPlayFadingOut;
                        break;
                    case Actions.LobbyLevelToPlayFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.LobbyLevelToPlaySetsContinue;
                        break;
                    case Actions.LobbyLevelToPlaySetsContinue:
                        LobbyInfo.SetDisplayState();
                        // The chosen lobby level is read before the shop, trophies and completion
                        // views are cleared and the lobby is switched off. Without a level, the
                        // lobby is rebuilt through LobbyReload. With one, the level becomes the
                        // continue target and the route runs LobbyLevelToPlayFinished, Continue,
                        // BeginOnSelectedLevel, because Continue now reads the Level selection.
                        BsLobbyLevel lobbyLevel = GetLevelOfLobbyFinished();
                        ClearShop();
                        ClearTrophies();
                        ClearComplete();
                        SetLobby(LobbyActions.Off);
                        if (lobbyLevel == null)
                        {
                            Action = Actions.LobbyReload;
                        }
                        else
                        {
                            SetFaderColorByBG();
                            LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Level, lobbyLevel.LevelInfo);
                            LobbyInfo.Save();
                            Action = Actions.LobbyLevelToPlayFinished;
                        }
                        break;
                    case Actions.LobbyLevelToPlayFinished:
                        Action = Actions.Continue;
                        break;
                    case Actions.LobbyToSettingsBegin:
                        DisableUIInteractions();
                        Action = Actions.LobbyToSettingsFadingOut;
                        break;
                    case Actions.LobbyToSettingsFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.LobbyToSettingsSetsContinue;
                        break;
                    case Actions.LobbyToSettingsSetsContinue:
                        // Before settings opens, the continue selection is set to Lobby and saved,
                        // so any later pass through Continue leads to the lobby rather than a
                        // level.
                        LobbyInfo.SetDisplayState();
                        SetLobby(LobbyActions.Off);
                        SetFaderColorByBG();
                        LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Lobby);
                        LobbyInfo.Save();
                        Action = Actions.LobbyToSettingsFinished;
                        break;
                    case Actions.LobbyToSettingsFinished:
                        Action = Actions.SettingsFromLobby;
                        break;
                    case Actions.LobbyToTrophiesBegin:
                        DisableUIInteractions();
                        Action = Actions.LobbyToTrophiesFadingOut;
                        break;
                    case Actions.LobbyToTrophiesFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.LobbyToTrophiesSetsContinue;
                        break;
                    case Actions.LobbyToTrophiesSetsContinue:
                        // Same as for settings: the lobby is switched off and the continue
                        // selection is stored as Lobby before the trophies screen is built.
                        LobbyInfo.SetDisplayState();
                        SetLobby(LobbyActions.Off);
                        SetFaderColorByBG();
                        LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Lobby);
                        LobbyInfo.Save();
                        Action = Actions.LobbyToTrophiesFinished;
                        break;
                    case Actions.LobbyToTrophiesFinished:
                        Action = Actions.TrophiesFromLobby;
                        break;
                    case Actions.SettingsFromLobby:
                        // Settings entry mirrors lobby entry: lobby performance mode, input off,
                        // UI colors, fade-out, then a wait for IsSettingsReadyToReload.
                        if (actionIsNew)
                        {
                            ProcessPerformance(PerformanceModes.Lobby);
                            DisableInteractions();
                            DisableUIInteractions();
                            SetUIColors();
                        }
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        if (!IsSettingsReadyToReload())
                        {
                            break;
                        }
                        Action = Actions.SettingsReload;
                        break;
                    case Actions.SettingsReload:
                        // The settings rebuild is requested once on entry, and the state waits
                        // until IsSettingsReadyToFadeIn.
                        if (actionIsNew)
                        {
                            SetSettings(SettingsActions.Reloading);
                        }
                        if (IsSettingsReadyToFadeIn())
                        {
                            Action = Actions.SettingsFadingIn;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.SettingsFadingIn:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsIn = true;
                            }
                            if (!Fader.IsFadedIn)
                            {
                                break;
                            }
                        }
                        Action = Actions.Settings;
                        break;
                    case Actions.Settings:
                        // Settings stays open until IsSettingsFinishedByLobby, and the music keeps
                        // advancing meanwhile.
                        if (actionIsNew)
                        {
                            EnableUIInteractions();
                        }
                        PlayNextGameMusicIfCurrentIsFinished();
                        if (IsSettingsFinishedByLobby())
                        {
                            Action = Actions.SettingsToBackToLobby;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.SettingsToBackToLobby:
                        // Leaving settings disables UI input, fades out and switches settings off.
                        // It then enters LobbyFromSettings, which rebuilds the lobby without
                        // storing a continue selection.
                        DisableUIInteractions();
                        Action = Actions.SettingsToBackToLobbyFadingOut;
                        break;
                    case Actions.SettingsToBackToLobbyFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.SettingsToBackToLobbyFinished;
                        break;
                    case Actions.SettingsToBackToLobbyFinished:
                        SetSettings(SettingsActions.Off);
                        Action = Actions.LobbyFromSettings;
                        break;
                    case Actions.TrophiesFromLobby:
                        // Trophies entry mirrors settings entry, then waits for
                        // IsTrophiesReadyToReload before requesting the rebuild and fading in.
                        if (actionIsNew)
                        {
                            ProcessPerformance(PerformanceModes.Lobby);
                            DisableInteractions();
                            DisableUIInteractions();
                            SetUIColors();
                        }
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        if (!IsTrophiesReadyToReload())
                        {
                            break;
                        }
                        Action = Actions.TrophiesReload;
                        break;
                    case Actions.TrophiesReload:
                        if (actionIsNew)
                        {
                            SetTrophies(TrophiesActions.Reloading);
                        }
                        if (IsTrophiesReadyToFadeIn())
                        {
                            Action = Actions.TrophiesFadingIn;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.TrophiesFadingIn:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsIn = true;
                            }
                            if (!Fader.IsFadedIn)
                            {
                                break;
                            }
                        }
                        Action = Actions.Trophies;
                        break;
                    case Actions.Trophies:
                        // Trophies stays open until IsTrophiesFinishedByLobby. Unlike the lobby
                        // and settings states, this one does not advance the music.
                        if (actionIsNew)
                        {
                            EnableUIInteractions();
                        }
                        if (IsTrophiesFinishedByLobby())
                        {
                            Action = Actions.TrophiesToBackToLobby;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.TrophiesToBackToLobby:
                        // Leaving trophies follows the same fade-out path, switches trophies off
                        // and returns through LobbyFromTrophies.
                        DisableUIInteractions();
                        Action = Actions.TrophiesToBackToLobbyFadingOut;
                        break;
                    case Actions.TrophiesToBackToLobbyFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.TrophiesToBackToLobbyFinished;
                        break;
                    case Actions.TrophiesToBackToLobbyFinished:
                        SetTrophies(TrophiesActions.Off);
                        Action = Actions.LobbyFromTrophies;
                        break;
                    case Actions.BeginOnSelectedLevel:
                        // In test mode the input fields filled on lobby entry are parsed back into
                        // xSlidingScreens and xShuffle, which Toolkit.TryParseString receives by
                        // ref.
                        if (xIsGameTest)
                        {
                            if (xSlidingScreensInput != null)
                            {
                                Toolkit.TryParseString(xSlidingScreensInput.text, ref xSlidingScreens);
                            }
                            if (xShuffleInput != null)
                            {
                                Toolkit.TryParseString(xShuffleInput.text, ref xShuffle);
                            }
                        }
                        // The continue target must exist, be playable and have a map prefab.
                        // Otherwise the flow falls back to the lobby through LobbyFromGame, which
                        // stores a lobby continue selection.
                        BsLevelInfo level = LobbyInfo.CurrentLevel;
                        if (level == null)
                        {
                            Action = Actions.LobbyFromGame;
                            break;
                        }
                        if (!level.IsPlayable())
                        {
                            Action = Actions.LobbyFromGame;
                            break;
                        }
                        if (level.MapPrefab == null)
                        {
                            Action = Actions.LobbyFromGame;
                            break;
                        }
                        if (xIsLog && (xLog & xLogs.Action) != 0)
                        {
                            xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("Next level:").xPrintLog(level.MapPrefab.name).xPrintLn();
                        }
                        ProcessPerformance(PerformanceModes.Game);
                        DisableInteractions();
                        DisableUIInteractions();
                        // The level becomes current, and a first play moves it from NotPlayed to
                        // Played and saves. Benefit limits are then taken from it before the
                        // screen fades out.
                        CurrentLevel = level;
                        if (CurrentLevel.State == BsLevelInfo.States.NotPlayed)
                        {
                            LobbyInfo.StoreLevel(CurrentLevel, BsLevelInfo.States.Played);
                            LobbyInfo.Save();
                        }
                        SetBenefitLimitsByLevel(CurrentLevel);
                        Action = Actions.BeginFadingOut;
                        break;
                    case Actions.BeginFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.BeginLoadMap;
                        break;
                    case Actions.BeginLoadMap:
                        // On entry the game buttons are turned off, any scene loader object is
                        // removed, building performance mode is set and the map is loaded. A null
                        // map returns to the lobby. Later calls use CurrentMap without a null
                        // check, because the state only stays in place after a successful load.
                        if (actionIsNew)
                        {
                            SetOffGameButtons();
                            if (!string.IsNullOrEmpty(GameInfo.SceneLoaderTag))
                            {
                                GameObject sceneLoader = GameObject.FindGameObjectWithTag(GameInfo.SceneLoaderTag);
                                Toolkit.Destroy(sceneLoader);
                            }
                            ProcessPerformance(PerformanceModes.Building);
                            LoadCurrentMap();
                            if (CurrentMap == null)
                            {
                                // something wrong happened
                                Action = Actions.LobbyFromGame;
                                break;
                            }
                        }
                        // Building is requested only after the loaded map reports StandBy.
                        if (CurrentMap.Control == BsMap.Controls.StandBy)
                        {
                            Action = Actions.BeginBuildMap;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.BeginBuildMap:
                        // Building is requested once. Whenever the map reports BuildHardTillSoft
                        // it is set back to BuildSoft. The fade-in starts as soon as the map is in
                        // BuildSoft or BuildFinished, so building can continue while the fade
                        // runs.
                        if (actionIsNew)
                        {
                            CurrentMap.SetControl(BsMap.Controls.BuildBegin);
                        }
                        if (CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                        {
                            CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                        }
                        else if (CurrentMap.Control == BsMap.Controls.BuildSoft || CurrentMap.Control == BsMap.Controls.BuildFinished)
                        {
                            Action = Actions.BeginFadingIn;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.BeginFadingIn:
                        // BeginFadingIn is also entered from CompleteWaitAfterFadedOut with the
                        // next map already built, so its entry repeats the per-level setup. That
                        // setup is building performance mode, BuildSoft in place of
                        // BuildHardTillSoft, removal of the previous finished-map sprite and
                        // border shader, and a map border when playing zoomed. It also applies UI
                        // colors, disables input, hides the game buttons and calibrates leaning.
                        if (actionIsNew)
                        {
                            if (CurrentMap == null)
                            {
                                // something wrong happened
                                Action = Actions.LobbyFromGame;
                                break;
                            }
                            ProcessPerformance(PerformanceModes.Building);
                            if (CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                            }
                            DeleteFinishedMapColorsSprite();
                            ClearMapBorderShader();
                            if (IsMapPlayOnZoomed)
                            {
                                PrepareMapBorder();
                            }
                            SetUIColorsByControl(false);
                            DisableInteractions();
                            DisableUIInteractions();
                            SetOffGameButtons();
                            CallibrateLeaning();
                            // Tap-free control is switched on automatically when all of these
                            // hold: it is supported and not already chosen at first; the package
                            // has at least ControlTapFreeFirstAfterCompletedLevels completed
                            // levels; CurrentMap.IsZSliding is true; and GameInfo.IsHelp is false
                            // for ControlSlidingTutorial. The checkbox is then updated to match.
                            if (IsTapFreeSupported && !IsTapFreeAtFirst && CurrentPackage.GetNumberOfLevelsCompleted() >= GameInfo.ControlTapFreeFirstAfterCompletedLevels && CurrentMap.IsZSliding && !GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial))
                            {
                                IsTapFree = true;
                                SetCheckbox(Game.TapFreeButton, IsTapFree);
                            }
                        }
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                // The single-pass while loop only allows early exit with break.
                                // The fade-in is skipped and marked complete at once when three
                                // things hold: the map has a clear color with alpha above 0, no
                                // ClearLayer is parented directly to the map, and the Fader's red,
                                // green and blue exactly equal that clear color. In every other
                                // case a normal fade-in starts. Alpha is not compared.
                                bool fadedIn = false;
                                while (true)
                                {
                                    if (CurrentMap == null)
                                    {
                                        break;
                                    }
                                    if (CurrentMap.ClearColor.a <= 0.0f)
                                    {
                                        break;
                                    }
                                    if (CurrentMap.ClearLayer != null && CurrentMap.ClearLayer.transform.parent == CurrentMap.transform)
                                    {
                                        break;
                                    }
                                    fadedIn = Fader.Color.r == CurrentMap.ClearColor.r && Fader.Color.g == CurrentMap.ClearColor.g && Fader.Color.b == CurrentMap.ClearColor.b;
                                    break;
                                }
                                if (fadedIn)
                                {
                                    Fader.IsFadedIn = true;
                                }
                                else
                                {
                                    Fader.IsIn = true;
                                }
                            }
                            if (!Fader.IsFadedIn)
                            {
                                break;
                            }
                        }
                        Action = Actions.BeginLoadingWait;
                        break;
                    case Actions.BeginLoadingWait:
                        // On entry, a map still in BuildSoft is moved to BuildHardTillSoft.
                        // Because the branches form an if/else chain, the entry pass never leaves
                        // this state. Afterwards it goes to BeginLoadingReady when building has
                        // finished, or shows the loading text once BeginLoadingWaitTime has
                        // passed.
                        if (actionIsNew)
                        {
                            if (CurrentMap.Control == BsMap.Controls.BuildSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildHardTillSoft);
                            }
                        }
                        else if (CurrentMap.Control == BsMap.Controls.BuildFinished)
                        {
                            Action = Actions.BeginLoadingReady;
                        }
                        else if (actionTimer >= GameInfo.BeginLoadingWaitTime)
                        {
                            Action = Actions.BeginLoadingShowText;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.BeginLoadingShowText:
                        // While the loading text animates, the map is held in BuildSoft. Once
                        // Game.TopText reports its action done, the map is moved back to
                        // BuildHardTillSoft. The state ends only when the map reports
                        // BuildFinished.
                        if (actionIsNew)
                        {
                            ShowText(Game.TopText, GameInfo.TextLoading);
                            if (CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                            }
                        }
                        if (Game.TopText.IsActionDone && CurrentMap.Control == BsMap.Controls.BuildSoft)
                        {
                            CurrentMap.SetControl(BsMap.Controls.BuildHardTillSoft);
                        }
                        if (CurrentMap.Control == BsMap.Controls.BuildFinished)
                        {
                            Action = Actions.BeginLoadingReady;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.BeginLoadingReady:
                        // Entry sets game performance mode, hides the loading text, returns the
                        // map to StandBy and flushes memory, then mixes the map and applies stored
                        // user prefs to it. With IsPerformanceTiming on, the state waits 0.5
                        // seconds before the map appears.
                        StopIdle();
                        if (actionIsNew)
                        {
                            ProcessPerformance(PerformanceModes.Game);
                            HideButton(Game.TopText);
                            CurrentMap.SetControl(BsMap.Controls.StandBy);
                            FlushAllAndGC();
                            MixCurrentMap();
                            RefreshCurrentMapFromUserPrefs();
                        }
                        if (IsPerformanceTiming && (actionTimer <= 0.5f))
                        {
                            break;
                        }
                        Action = Actions.BeginAppearing;
                        break;
                    case Actions.BeginAppearing:
                        StopIdle();
                        // Appearing starts on entry along with the accelerometer. A touch, a key
                        // press, or in tap-free mode a lean whose vector length exceeds
                        // Accelerometer.LeaningDragSpeedScaleByLeaningOffset switches an Appearing
                        // map to AppearingFast and ends this pass.
                        if (actionIsNew)
                        {
                            CurrentMap.SetControl(BsMap.Controls.AppearBegin);
                            EnableAccelerometer();
                        }
                        PlayNextGameMusicIfCurrentIsFinished();
                        if (IsTouchDown() || (IsTapFree && ((Vector2)LeaningCurrent).magnitude > Accelerometer.LeaningDragSpeedScaleByLeaningOffset) || Input.anyKeyDown)
                        {
                            if (CurrentMap.Control == BsMap.Controls.Appearing)
                            {
                                CurrentMap.SetControl(BsMap.Controls.AppearingFast);
                                break;
                            }
                        }
                        // Any Control value other than Appearing, including AppearingFast, ends
                        // this state, so after a speed-up the next call moves on.
                        if (CurrentMap.Control != BsMap.Controls.Appearing)
                        {
                            Action = Actions.BeginFinished;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.BeginFinished:
                        Action = Actions.GameStart;
                        break;
                    case Actions.GameStart:
                        // Runs once, then hands off to GamePlay. It sets the fader color to the
                        // map's clear color, or the background color without a map. It stores the
                        // level as the continue target and saves, then starts the play timer and
                        // sliding-speed measurement. The back, tap-free and stop buttons are shown
                        // with their interaction flags cleared before UI input is enabled.
                        if (xIsLog && (xLog & xLogs.Action) != 0)
                        {
                            xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("Game start on level:").xPrintLog(CurrentLevel.MapPrefab.name).xPrintLn();
                        }
                        ProcessPerformance(PerformanceModes.Game);
                        StopIdle();
                        SetFaderColor(CurrentMap != null ? CurrentMap.ClearColor : BGColor);
                        LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Level, CurrentLevel);
                        LobbyInfo.Save();
                        StartMapPlayTimer();
                        StartMeasuringSlidingSpeed();
                        RefreshControlOnMap(false);
                        ShowButton(Game.BackToLobby);
                        ClearButtonInteractedOnce(Game.BackToLobby);
                        // The tap-free button is shown only when tap-free is supported and was
                        // either chosen at first or is currently on; otherwise it is hidden.
                        if (IsTapFreeSupported && (IsTapFreeAtFirst || IsTapFree))
                        {
                            SetCheckbox(Game.TapFreeButton, IsTapFree);
                            ShowButton(Game.TapFreeButton);
                            ClearButtonInteractedOnce(Game.TapFreeButton);
                        }
                        else
                        {
                            HideButton(Game.TapFreeButton);
                        }
                        ShowButton(Game.StopButton);
                        ClearButtonInteractedOnce(Game.StopButton);
                        EnableUIInteractions();
                        ApplyDraggingIsGoingOn(true);
                        if (xIsLog && (xLog & xLogs.Action) != 0)
                        {
                            FPSDisplay.ResetMinMax();
                        }
                        if (CurrentMap != null)
                        {
                            Debug.Log("[Start] map:" + CurrentMap.name + ", b:" + Benefit + ", t:" + mapPlayTimer);
                        }
                        Action = Actions.GamePlay;
                        break;
                    case Actions.GamePlay:
                        // Completion takes priority over ending: IsControlReady leads to
                        // CompleteBegin. Otherwise, IsControlEnd or an unselected control type
                        // stores a lobby continue selection and goes to FinishBegin. The play
                        // timer is stopped on both exits.
                        if (IsControlReady())
                        {
                            if (CurrentMap != null)
                            {
                                Debug.Log("[Ready] map:" + CurrentMap.name + ", t:" + mapPlayTimer);
                            }
                            StopMapPlayTimer();
                            Action = Actions.CompleteBegin;
                        }
                        else
                        {
                            PlayNextGameMusicIfCurrentIsFinished();
                            if (IsControlEnd() || (ControlType == ControlTypes.NotSelected))
                            {
                                if (CurrentMap != null)
                                {
                                    Debug.Log("[End] map:" + CurrentMap.name + ", t:" + mapPlayTimer);
                                }
                                StopMapPlayTimer();
                                SetFaderColorByBG();
                                LobbyInfo.StoreContinue(GameInfo.LobbyPackageSelectionIsZoomingIn ? BsLobbyInfo.ContinueSelections.LobbyZoomed : BsLobbyInfo.ContinueSelections.Lobby);
                                LobbyInfo.Save();
                                Action = Actions.FinishBegin;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;
                    case Actions.FinishBegin:
                        // Finish hides the buttons and turns off input and the accelerometer,
                        // fades out, then deletes the map and resets the camera clear color.
                        // FinishEnd hands off to Continue, which reads the lobby selection stored
                        // by each state that leads here and opens LobbyFromContinue.
                        if (xIsLog && (xLog & xLogs.Action) != 0)
                        {
                            xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("Finish game:").xPrintLog(CurrentLevel != null ? CurrentLevel.MapPrefab.name :  "no level").xPrintLn();
                        }
                        HideGameButtons();
                        DisableInteractions();
                        DisableUIInteractions();
                        DisableAccelerometer();
                        Action = Actions.FinishFadingOut;
                        break;
                    case Actions.FinishFadingOut:
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.FinishEnd;
                        break;
                    case Actions.FinishEnd:
                        KillCompleteEffect();
                        DeleteCurrentMap();
                        RefreshControlOnMap(false);
                        ResetCameraClearByColor(BGColor);
                        Action = Actions.Continue;
                        break;
                    case Actions.CompleteBegin:
                        // Entry runs once per completion. Later calls only wait until the map is
                        // back in StandBy and IsControlReady(true) holds.
                        StopIdle();
                        if (actionIsNew)
                        {
                            if (xIsLog && (xLog & xLogs.Action) != 0)
                            {
                                xPrintLog(xLogs.Action, "ProcessAction").xPrintLog("Complete level:").xPrintLog(CurrentLevel != null ? CurrentLevel.MapPrefab.name : "no level").xPrintLn();
                            }
                            if (xIsLog && (xLog & xLogs.Action) != 0)
                            {
                                // Memory figures are divided by 1048576 with integer division, so
                                // 157,286,400 bytes prints as 150mb and fractions are dropped.
                                long totalReserved = Profiler.GetTotalReservedMemoryLong();
                                long totalAllocated = Profiler.GetTotalAllocatedMemoryLong();
                                long monoHeap = Profiler.GetMonoHeapSizeLong();
                                long monoUsed = Profiler.GetMonoUsedSizeLong();
                                long gc = System.GC.GetTotalMemory(false);
                                xPrintLog(xLogs.Action, "ProcessAction");
                                xPrintLog("Profiling:").xPrintLog(CurrentLevel != null ? CurrentLevel.MapPrefab.name :  "no level");
                                xPrintLog(" reserved:").xPrintLog((totalReserved / 1048576L) + "mb");
                                xPrintLog(" allocated:").xPrintLog((totalAllocated / 1048576L) + "mb");
                                xPrintLog(" monoReserved:").xPrintLog((monoHeap / 1048576L) + "mb");
                                xPrintLog(" monoAllocated:").xPrintLog((monoUsed / 1048576L) + "mb");
                                xPrintLog(" gc:").xPrintLog((gc / 1048576L) + "mb");
                                xPrintLog(" " + FPSDisplay.Report());
                                xPrintLn();
                            }
                            // The control type used decides which tutorial help flag is set. The
                            // multi-layer Y-locked control sets a separate flag when the map has
                            // one layer or fewer.
                            if (ControlType == ControlTypes.Sliding)
                            {
                                GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial);
                            }
                            else if (ControlType == ControlTypes.MultiLayerYLocked)
                            {
                                if (CurrentMap.Layers.Length <= 1)
                                {
                                    GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlOneLayerYLockedTutorial);
                                }
                                else
                                {
                                    GameInfo.SetHelp(BsGameInfo.HelpMasks.ControlMultiLayerYLockedTutorial);
                                }
                            }
                            DisableInteractions();
                            DisableUIInteractions();
                            // mapPlayTimer is copied before ProcessBenefitAtComplete and the
                            // disappear and prefs calls, and the tracking value below uses the
                            // copy.
                            float currentMapPlayTimer = mapPlayTimer;
                            ProcessBenefitAtComplete();
                            CurrentMap.SetControl(BsMap.Controls.DisappearBegin);
                            ClearCurrentMapToUserPrefs();
                            // Whether the level was already completed is read before it is stored
                            // as completed, so the tracking below runs only on a level's first
                            // completion.
                            bool levelWasCompleted = CurrentLevel.IsCompleted();
                            LobbyInfo.StoreLevel(CurrentLevel, BsLevelInfo.States.Completed);
                            LobbyInfo.Save();
                            if (!levelWasCompleted)
                            {
                                bool isPackageTracking = false;
                                int levelIndexInPackage = CurrentPackage.GetLevelIndex(CurrentLevel.LevelID);
                                // Tracking depends on the package type. TutorialFree tracks only
                                // the listed level indices and reports a tutorial step for each of
                                // them. MyPhotos tracks every level and reports a tutorial step on
                                // its first level. Other packages report reaching the stage on
                                // their first level and track the fourth level, plus any level
                                // after which AreAllLevelsCompleted is true.
                                if (CurrentPackage.Type == BsPackageInfo.Types.TutorialFree)
                                {
                                    if (levelIndexInPackage == 0 || levelIndexInPackage == 2 || levelIndexInPackage == 5 || levelIndexInPackage == 15)
                                    {
                                        isPackageTracking = true;
                                    }
                                    if (levelIndexInPackage == 15)
                                    {
                                        BsGlobals.PersistenceGlobals.TrackTutorial(-1);
                                    }
                                    else if (levelIndexInPackage == 0 || levelIndexInPackage == 2 || levelIndexInPackage == 5)
                                    {
                                        BsGlobals.PersistenceGlobals.TrackTutorial(levelIndexInPackage);
                                    }
                                }
                                else if (CurrentPackage.Type == BsPackageInfo.Types.MyPhotos)
                                {
                                    if (levelIndexInPackage == 0)
                                    {
                                        BsGlobals.PersistenceGlobals.TrackTutorial(99);
                                    }
                                    isPackageTracking = true;
                                }
                                else
                                {
                                    if (levelIndexInPackage == 0)
                                    {
                                        BsGlobals.PersistenceGlobals.TrackStageReach(CurrentPackage.PackageID);
                                    }
                                    if (levelIndexInPackage == 3 || CurrentPackage.AreAllLevelsCompleted())
                                    {
                                        isPackageTracking = true;
                                    }
                                }
                                if (isPackageTracking)
                                {
                                    // The tracked value packs several readings into decimal
                                    // digits: the tap-free flag (1 or 2), benefit clamped to 0–99,
                                    // control hints clamped to 0–9, and play time in 5-second
                                    // steps clamped to 0–99. Example with tap-free on, Benefit
                                    // 0.5, 3 hints and 62.7 seconds: 2, 200, 249, 2490, 2493,
                                    // 249300, then 62/5 = 12 gives 249312. The event id is package
                                    // index times 100 plus level index, so level 3 of package 2
                                    // gives 203.
                                    int value = 1;
                                    if (IsTapFree)
                                    {
                                        value++;
                                    }
                                    value *= 100;
                                    value += Math.Max(0, Math.Min(99, (int)(Benefit * 99.0f)));
                                    value *= 10;
                                    value += (controlHintCounter >= 9) ? 9 : controlHintCounter;
                                    value *= 100;
                                    int levelTimer = (int)currentMapPlayTimer / 5;
                                    value += (levelTimer < 99) ? levelTimer : 99;
                                    BsGlobals.PersistenceGlobals.TrackLevelEvent(LobbyInfo.GetPackageIndex(CurrentPackage.PackageID) * 100 + levelIndexInPackage, value);
                                }
                            }
                            // The hint counter restarts for the next level. In fast-complete test
                            // mode, time then runs at three times speed until CompleteWaitButtons
                            // resets it.
                            controlHintCounter = 0;
                            HideGameButtons();
                            if (xIsGameTest && xIsFastComplete)
                            {
                                Time.timeScale = 3.0f;
                            }
                        }
                        if (CurrentMap.Control == BsMap.Controls.StandBy && IsControlReady(true))
                        {
                            Action = Actions.CompleteFinishCurrentMap;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteFinishCurrentMap:
                        // The completed level is turned into its finished form and the playing map
                        // is deleted before the next map loads, with the camera cleared to the
                        // background color.
                        ProcessPerformance(PerformanceModes.Building);
                        MakeFinishedLevelAndMap();
                        RefreshControlOnMap(true);
                        DeleteCurrentMap();
                        ResetCameraClearByColor(BGColor);
                        Action = Actions.CompleteLoadNextMap;
                        break;
                    case Actions.CompleteLoadNextMap:
                        if (actionIsNew)
                        {
                            // Action is preset to CompleteEffect, so every guard that breaks out
                            // skips loading and plays the effect with no next map. The next level
                            // comes from the current level's package, or from LobbyInfo when there
                            // is no current level. The continue target is stored for any playable
                            // next level before the locked and missing-prefab checks, so even a
                            // locked next level becomes the continue target.
                            Action = Actions.CompleteEffect;
                            BsLevelInfo nextLevel;
                            if (CurrentLevel == null)
                            {
                                nextLevel = LobbyInfo.NextLevelInPackage;
                            }
                            else
                            {
                                nextLevel = CurrentLevel.Package.GetNextLevel(CurrentLevel.LevelID);
                            }
                            if (nextLevel == null)
                            {
                                break;
                            }
                            if (!nextLevel.IsPlayable())
                            {
                                break;
                            }
                            SetFaderColorByBG();
                            LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Level, nextLevel);
                            LobbyInfo.Save();
                            if (nextLevel.State == BsLevelInfo.States.Locked)
                            {
                                break;
                            }
                            if (nextLevel.MapPrefab == null)
                            {
                                break;
                            }

                            CurrentLevel = nextLevel;
                            SetBenefitLimitsByLevel(CurrentLevel);
                            LoadCurrentMap();
                            if (CurrentMap == null)
                            {
                                // something wrong happened
                                break;
                            }
                            // After a successful load, Action is set back to this state so the
                            // StandBy check below runs in the same pass. On later calls CurrentMap
                            // is not null, because the state only remains after a load.
                            Action = Actions.CompleteLoadNextMap;
                        }
                        if (CurrentMap.Control == BsMap.Controls.StandBy)
                        {
                            Action = Actions.CompleteBuildNextMap;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteBuildNextMap:
                        if (actionIsNew)
                        {
                            CurrentMap.SetControl(BsMap.Controls.BuildBegin);
                        }
                        if (CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                        {
                            CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                        }
                        else if (CurrentMap.Control == BsMap.Controls.BuildSoft || CurrentMap.Control == BsMap.Controls.BuildFinished)
                        {
                            Action = Actions.CompleteEffect;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteEffect:
                        StopIdle();
                        // On entry with no next map, game performance mode replaces the building
                        // mode set earlier. The zoom receives the fraction of MapCompleteTime
                        // elapsed, for example 0.75 s of 1.5 s gives 0.5. On the call that ends
                        // the state, the fraction can exceed 1.
                        if (actionIsNew)
                        {
                            if (CurrentMap == null)
                            {
                                ProcessPerformance(PerformanceModes.Game);
                            }
                            ApplyCompleteEffectToFinishedMap(true);
                            PlaySound(GameInfo.SoundGameComplete);
                        }
                        ProcessFinishedMapZoom(actionTimer / GameInfo.MapCompleteTime);
                        if (actionTimer >= GameInfo.MapCompleteTime)
                        {
                            if (GameInfo.TextLevelCompletedIsEnabled)
                            {
                                Action = Actions.CompleteText;
                            }
                            else
                            {
                                Action = Actions.CompleteWaitBeforeNextButton;
                            }
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteText:
                        StopIdle();
                        // The text is shown only when enabled. The state then waits for
                        // Game.TopText to finish, or moves on at once when the text is disabled.
                        if (actionIsNew && GameInfo.TextLevelCompletedIsEnabled)
                        {
                            ShowText(Game.TopText, GameInfo.TextLevelCompleted);
                        }
                        if (!GameInfo.TextLevelCompletedIsEnabled || Game.TopText.IsActionDone)
                        {
                            Action = Actions.CompleteWaitBeforeNextButton;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteWaitBeforeNextButton:
                        // Waits CompleteWaitBeforeNextButton seconds. With a next map, the wait
                        // can end once CompleteWaitMinimumBeforeNextButton has passed and the map
                        // is fully built, or at once in fast-complete test mode. Without a next
                        // map the full wait applies.
                        if (actionTimer >= GameInfo.CompleteWaitBeforeNextButton)
                        {
                            Action = Actions.CompleteWaitButtons;
                        }
                        else
                        {
                            if (CurrentMap != null)
                            {
                                if (actionTimer >= GameInfo.CompleteWaitMinimumBeforeNextButton && CurrentMap.Control == BsMap.Controls.BuildFinished)
                                {
                                    Action = Actions.CompleteWaitButtons;
                                }
                                else if (xIsGameTest && xIsFastComplete)
                                {
                                    Action = Actions.CompleteWaitButtons;
                                }
                            }
                            break;
                        }
                        break;
                    case Actions.CompleteFullscreen:
                        // Fullscreen hides the buttons and text to show the finished map. A new
                        // touch in the drag rectangle after 0.5 seconds, or reaching
                        // CompleteFullscreenTime, returns to CompleteWaitButtons, whose entry work
                        // shows the buttons again. The touch flag is cleared when used so the same
                        // touch is not acted on twice.
                        if (actionIsNew)
                        {
                            HideButton(Game.NextLevel);
                            HideButton(Game.BackToLobby);
                            HideButton(Game.ShareLobby);
                            HideButton(Game.TopText);
                        }
                        if (actionTimer >= 0.5f && uiTouch1WasPressedDownInDragRect)
                        {
                            uiTouch1WasPressedDownInDragRect = false;
                            Action = Actions.CompleteWaitButtons;
                        }
                        else if (actionTimer >= GameInfo.CompleteFullscreenTime)
                        {
                            Action = Actions.CompleteWaitButtons;
                        }
                        else
                        {
                            break;
                        }
                        break;
                    case Actions.CompleteWaitButtons:
                        bool idle;
                        // Entry restores normal time scale after fast-complete testing and enables
                        // input and the accelerometer. Next and Back are shown with cleared
                        // interaction flags, and Share only when the finished map is shareable.
                        // The share tutorial text appears once enough package levels are completed
                        // and GameInfo.IsHelp is true for ControlShareTutorial.
                        if (actionIsNew)
                        {
                            if (xIsGameTest && xIsFastComplete)
                            {
                                Time.timeScale = 1.0f;
                            }
                            EnableUIInteractions();
                            EnableAccelerometer();
                            ShowButton(Game.NextLevel);
                            ClearButtonInteractedOnce(Game.NextLevel);
                            ShowButton(Game.BackToLobby);
                            ClearButtonInteractedOnce(Game.BackToLobby);
                            helpOnTopText = BsGameInfo.HelpMasks.NotDefined;
                            if (finishedMapColorsIsShareable)
                            {
                                ShowButton(Game.ShareLobby);
                                ClearButtonInteractedOnce(Game.ShareLobby);
                                if (CurrentPackage.GetNumberOfLevelsCompleted() >= GameInfo.ShareTutorialAfterCompletedLevels && GameInfo.IsHelp(BsGameInfo.HelpMasks.ControlShareTutorial))
                                {
                                    helpOnTopText = BsGameInfo.HelpMasks.ControlShareTutorial;
                                    ShowText(Game.TopText, GameInfo.TextShareTutorial);
                                }
                            }
                            else
                            {
                                HideButton(Game.ShareLobby);
                            }
                        }
                        // The screen counts as busy while the complete effect plays, during the
                        // first UIButtonAppearingTime seconds, or while the Next button is not
                        // standing by. The next map's building is paced against this:
                        // BuildHardTillSoft when not busy, BuildSoft while busy, and game
                        // performance mode once building has finished.
                        idle = IsCompleteEffectPlaying() || actionTimer < GameInfo.UIButtonAppearingTime || !IsButtonStandBy(Game.NextLevel);
                        if (idle)
                        {
                            StopIdle();
                        }
                        if (CurrentMap != null)
                        {
                            if (CurrentMap.Control == BsMap.Controls.BuildFinished)
                            {
                                ProcessPerformance(PerformanceModes.Game);
                            }
                            else if (!idle)
                            {
                                if (CurrentMap.Control == BsMap.Controls.BuildSoft)
                                {
                                    CurrentMap.SetControl(BsMap.Controls.BuildHardTillSoft);
                                }
                            }
                            else if (CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                            }
                        }
                        // The help flag is stored only once the tutorial text is fully visible,
                        // and helpOnTopText is then cleared so the flag is set just once.
                        if (helpOnTopText != BsGameInfo.HelpMasks.NotDefined && IsButtonFullVisible(Game.TopText))
                        {
                            GameInfo.SetHelp(helpOnTopText);
                            helpOnTopText = BsGameInfo.HelpMasks.NotDefined;
                        }
                        // Input is checked in priority order. First comes Next, either a button
                        // press or, in tap-free mode, a lean with x above
                        // Accelerometer.LeaningSideSwitch. Then Back, then Share, then a
                        // drag-rectangle touch after 1 second, which opens fullscreen. Next
                        // without a current map or level behaves like Back and returns to the
                        // lobby.
                        if (IsButtonPressedOnce(Game.NextLevel) || (IsTapFree && LeaningCurrent.x > Accelerometer.LeaningSideSwitch))
                        {
                            ClearButtonInteractedOnce(Game.NextLevel);
                            if (CurrentMap == null || CurrentLevel == null)
                            {
                                SetFaderColorByBG();
                                LobbyInfo.StoreContinue(GameInfo.LobbyPackageSelectionIsZoomingIn ? BsLobbyInfo.ContinueSelections.LobbyZoomed : BsLobbyInfo.ContinueSelections.Lobby);
                                LobbyInfo.Save();
                                StopCompleteEffect();
                                Action = Actions.FinishBegin;
                            }
                            else
                            {
                                Action = Actions.CompleteFadingOut;
                            }
                        }
                        else if (IsButtonReleasedOnce(Game.BackToLobby))
                        {
                            ClearButtonInteractedOnce(Game.BackToLobby);
                            SetFaderColorByBG();
                            LobbyInfo.StoreContinue(GameInfo.LobbyPackageSelectionIsZoomingIn ? BsLobbyInfo.ContinueSelections.LobbyZoomed : BsLobbyInfo.ContinueSelections.Lobby);
                            LobbyInfo.Save();
                            StopCompleteEffect();
                            Action = Actions.FinishBegin;
                        }
                        else if (IsButtonReleasedOnce(Game.ShareLobby) && finishedMapColorsIsShareable)
                        {
                            ClearButtonInteractedOnce(Game.ShareLobby);
                            StopCompleteEffect();
                            // Sharing keeps this state; only the complete effect is stopped first.
                            ShareFinishedMapColors();
                        }
                        else if (actionTimer >= 1.0f && uiTouch1WasPressedDownInDragRect)
                        {
                            uiTouch1WasPressedDownInDragRect = false;
                            Action = Actions.CompleteFullscreen;
                        }
                        else
                        {
                            // Pulses fall in a 0.3-second window in the middle of each period,
                            // because the half-period offset makes the first window start at half
                            // the period. Example with CompleteNextLevelPulseTime 4: windows at
                            // 2.0–2.3 s, 6.0–6.3 s and so on, each used only while the button
                            // stands by.
                            float nextPulseTimer = (actionTimer + (GameInfo.CompleteNextLevelPulseTime * 0.5f)) % GameInfo.CompleteNextLevelPulseTime;
                            if (nextPulseTimer <= 0.3f && IsButtonStandBy(Game.NextLevel))
                            {
                                PulseButton(Game.NextLevel, GameInfo.UIButtonPulseLimit);
                            }
                            float sharePulseTimer = (actionTimer + (GameInfo.CompleteSharePulseTime * 0.5f)) % GameInfo.CompleteSharePulseTime;
                            if (sharePulseTimer <= 0.3f && IsButtonStandBy(Game.ShareLobby))
                            {
                                PulseButton(Game.ShareLobby, GameInfo.UIButtonPulseLimit);
                            }
                            break;
                        }
                        break;
                    case Actions.CompleteFadingOut:
                        if (actionIsNew)
                        {
                            StopCompleteEffect();
                            DisableAccelerometer();
                            DisableUIInteractions();
                            HideGameButtons();
                            if (CurrentMap != null && CurrentMap.Control == BsMap.Controls.BuildHardTillSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildSoft);
                            }
                        }
                        if (Fader != null)
                        {
                            StopIdle();
                            if (actionIsNew)
                            {
                                if (CurrentMap != null && CurrentMap.ClearColor.a > 0.0f)
                                {
                                    Fader.Color = new Color(CurrentMap.ClearColor.r, CurrentMap.ClearColor.g, CurrentMap.ClearColor.b, 1.0f);
                                }
                                Fader.IsOut = true;
                            }
                            if (!Fader.IsFadedOut)
                            {
                                break;
                            }
                        }
                        Action = Actions.CompleteWaitAfterFadedOut;
                        break;
                    case Actions.CompleteWaitAfterFadedOut:
                        // With the screen covered, the effect is destroyed and building is moved
                        // to BuildHardTillSoft. The state goes to BeginFadingIn after
                        // CompleteWaitAfterFadedOut seconds, or as soon as the map finishes
                        // building, and the usual Begin sequence then continues for the next
                        // level.
                        if (actionIsNew)
                        {
                            KillCompleteEffect();
                            if (CurrentMap != null && CurrentMap.Control == BsMap.Controls.BuildSoft)
                            {
                                CurrentMap.SetControl(BsMap.Controls.BuildHardTillSoft);
                            }
                        }
                        if (actionTimer >= GameInfo.CompleteWaitAfterFadedOut)
                        {
                            Action = Actions.BeginFadingIn;
                        }
                        else if (CurrentMap != null && CurrentMap.Control == BsMap.Controls.BuildFinished)
                        {
                            Action = Actions.BeginFadingIn;
                        }
                        else
                        {
                            break;
                        }
                        break;
                }
                // Chained passes get no elapsed time, so one call advances the timer of any state
                // by at most the time passed in.
                time = 0;
                // Stops once a pass leaves Action unchanged; otherwise the new state is processed
                // in this same call.
                if (lastAction == Action)
                {
                    break;
                }
            }
        }
    }
}
