/*
 * Runs the lobby screen as a state machine held in lobbyAction, advanced by one ProcessLobby call
 * per update with the elapsed time. A call may pass through several states, because any pass that
 * changes lobbyAction is followed at once by a pass for the new state with its entry work enabled.
 * The states cover rebuilding the lobby, browsing packages with paging buttons, taps, arrow keys
 * and drags, zooming into a package with its complete, shop or rate panel, zooming out, inserting
 * a photo into the MyPhotos package, and finishing. The states share the paging offsets, the
 * lobbyZoomed* fields, the pressed-on fields and lobbyActionTimer. After the states settle,
 * package and level interactions are updated and the lobby is redrawn.
 */
using Union;
using Union.Common;
using Union.Visuals;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Bs
{
    public partial class BsGame : LoadableComponent, BsPerformanceListener
	{
        /// <summary>
        /// Replaces the current state with newAction and advances the machine by time seconds.
        /// Passing the action that is already current just continues it: the timer grows by time
        /// and no entry work runs. Passing a different action counts as entering it, with zero
        /// elapsed time on that first pass. The Exit button returns from the middle of the method
        /// and skips the closing interaction update and RefreshLobby.
        /// </summary>
        private void ProcessLobby(LobbyActions newAction, float time = 0.0f)
        {
            // Keeps the caller's elapsed time, because time itself is zeroed after every state
            // change. For example, a call with 0.016 where Standby switches to Dragging gives
            // Dragging 0 on its pass, but ProcessInteractionsOnPackagesAndLevels still receives
            // 0.016.
            float delta = time;
            // Holds the state as it was before this call. Comparing it with lobbyAction detects
            // both a new action passed in and a change made inside the switch on a previous pass.
            LobbyActions last = lobbyAction;
            lobbyAction = newAction;
            // Each pass handles exactly one state. The loop only ends when a pass leaves
            // lobbyAction unchanged, so a chain such as MyPhotosEnd to Reloading to Standby
            // settles within a single call.
            do
            {
                bool transition = false;
                // Entering a state resets its timer and the pass time to zero, so the first pass
                // sees no elapsed time. Cases use the transition flag to run their one-time entry
                // setup.
                if (last != lobbyAction)
                {
                    if (xIsLog && (xLog & xLogs.Lobby) != 0)
                    {
                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("new action:").xPrintLog(lobbyAction).
                            xPrintLog(", last:").xPrintLog(last).
                            xPrintLog(", time:").xPrintLog(lobbyActionTimer).
                            xPrintLn();
                    }
                    last = lobbyAction;
                    lobbyActionTimer = 0.0f;
                    time = 0.0f;
                    transition = true;
                }

                // The timer only accumulates while the state stays the same; it is what the zoom
                // animations, the MyPhotos delays and the trophy pulse measure against.
                lobbyActionTimer += time;
                switch (lobbyAction)
                {
                    // Loading has no work of its own and forwards to Off, whose entry setup then
                    // runs in the same call.
                    case LobbyActions.Loading:
                        {
                            lobbyAction = LobbyActions.Off;
                        }
                        break;
                    case LobbyActions.Off:
                        {
                            // Entering Off hides every lobby control and clears all zoom state.
                            // Off never changes lobbyAction, so it stays in place until the caller
                            // passes another action.
                            if (transition)
                            {
                                lobbyFinishing = LobbyFinishings.NotSelected;
                                HideButton(Lobby.TopText);
                                HideButton(Lobby.BottomText);
                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.NextPage);
                                HideButton(Lobby.PrevPage);
                                HideButton(Lobby.BackButton);
                                HideButton(Lobby.SettingsButton);
                                HideButton(Lobby.TrophiesButton);
                                HideButton(Lobby.ShopButton);
                                HideButton(Lobby.ExitButton);
                                HideButton(Lobby.MyPhotosButton);
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                                lobbyZoomedPackage = null;
                                lobbyZoomedForShopping = false;
                                lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
                                lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
                                lobbyZoomedAppearance = 0.0f;
                                lobbyZoomedRatio = 0.0f;
                            }
                        }
                        break;
                    // Rebuilds the packages and levels, refreshes each package's current level and
                    // resets the zoom fields. Every path out of this case sets a new state, so
                    // Reloading never lasts longer than one pass.
                    case LobbyActions.Reloading:
                        {
                            ReloadPackagesAndLevelsIntoLobby();
                            if (xIsGameTest)
                            {
                                xSetupTest();
                            }
                            LobbyInfo.RefreshCurrentLevelsInPackages(true, false);
                            lobbyFinishing = LobbyFinishings.NotSelected;
                            lobbyZoomedPackage = null;
                            lobbyZoomedForShopping = false;
                            lobbyZoomedAppearance = 0.0f;
                            lobbyZoomedRatio = 0.0f;
                            // Records the fullscreen setting at the moment of reloading.
                            lobbyActionWasFullscreen = Union.Common.PersistenceGlobals.IsFullscreen;
                            HideButton(Lobby.TopText);
                            HideButton(Lobby.BottomText);
                            HideButton(Lobby.PlayButton);
                            HideButton(Lobby.NextPage);
                            HideButton(Lobby.PrevPage);
                            HideButton(Lobby.BackButton);
                            HideButton(Lobby.SettingsButton);
                            HideButton(Lobby.TrophiesButton);
                            HideButton(Lobby.ShopButton);
                            HideButton(Lobby.ExitButton);
                            HideButton(Lobby.MyPhotosInsertButton);
                            HideButton(Lobby.MyPhotosInsertText);
                            // Restores the zoomed view when the stored continue point was a zoomed
                            // package and zoom mode is on. On desktop, a current package that
                            // counts as complete forces the zoom regardless. If the package cannot
                            // be found in the lobby, the code falls through to Standby.
                            bool isZooming = LobbyInfo.ContinueSelection == BsLobbyInfo.ContinueSelections.LobbyZoomed && GameInfo.LobbyPackageSelectionIsZoomingIn;
                            if (Union.Common.Globals.IsDesktop && IsCompleteOnPackage(LobbyInfo.CurrentPackage)) isZooming = true;
                            if (isZooming)
                            {
                                lobbyZoomedPackage = GetPackageInLobby(LobbyInfo.CurrentPackage);
                                lobbyZoomedForShopping = false;
                                lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
                                if (lobbyZoomedPackage != null)
                                {
                                    if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming in fast to package:").
                                            xPrintLog(lobbyZoomedPackage.PackageInfo).
                                            xPrintLn();
                                    }
                                    // The break only leaves the switch and skips the Standby
                                    // assignment below. The loop then runs ZoomingInFast, which
                                    // jumps straight to full zoom without animating.
                                    lobbyAction = LobbyActions.ZoomingInFast;
                                    break;
                                }
                            }
                            lobbyAction = LobbyActions.Standby;
                        }
                        break;
                    // Standby is the main browsing state: paging, taps, keyboard selection, the
                    // start of a drag, and the lobby buttons.
                    case LobbyActions.Standby:
                        {
                            // Entry setup labels the Play button as zoom or play depending on the
                            // selection mode. It also saves the continue point as the unzoomed
                            // lobby, so a restart comes back here rather than to a zoomed package.
                            if (transition)
                            {
                                ClearPressedInteractionsOnLobby();
                                ClearUIInteractions();
                                ShowText(Lobby.TopText, GameInfo.TextMyCollections);
                                if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly)
                                {
                                    SetButtonText(Lobby.PlayButton, GameInfo.TextZoomButton);
                                }
                                else
                                {
                                    SetButtonText(Lobby.PlayButton, GameInfo.TextPlayButton);
                                }
                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.BottomText);
                                HideButton(Lobby.BackButton);
                                ShowButton(Lobby.SettingsButton);
                                ShowButton(Lobby.TrophiesButton);
                                if (Union.Common.Globals.IsDesktop) ShowButton(Lobby.ExitButton);
                                else HideButton(Lobby.ExitButton);
                                HideButton(Lobby.ShopButton);
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                                SetFaderColorByBG();
                                LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.Lobby);
                                LobbyInfo.Save();
                            }

                            // While UI interactions are off, any half-finished press is dropped
                            // and no input is read. The state stays Standby and waits.
                            if (IsUIInteractions == false)
                            {
                                if (lobbyUIPressedOn)
                                {
                                    ClearPressedInteractionsOnLobby();
                                }
                                ClearUIButtonInteractions();
                                break;
                            }

                            // A centered package only counts while no paging target is set (a
                            // negative lobbyPackagesOffsetToPage). This way the Play, hint and
                            // photo controls appear only once scrolling has stopped.
                            BsLobbyPackage packageCenter = GetPackageCentered(false);
                            bool packageValid = lobbyPackagesOffsetToPage < 0.0f && packageCenter != null;

                            BsLobbyLevel levelCenter = null;
                            bool levelCenterValid = false;
                            bool titleImageVisible = false;
                            bool isPackageMyPhotos = false;
                            if (packageValid)
                            {
                                // The centered package becomes the current package in LobbyInfo.
                                // The block that follows runs for every valid centered package.
                                if (LobbyInfo.CurrentPackage != packageCenter.PackageInfo) LobbyInfo.CurrentPackage = packageCenter.PackageInfo;
                                {
                                    // In zoomed-package-only mode, any existing current level
                                    // enables Play, which then zooms in. Otherwise the level must
                                    // also be selected. In the MyPhotos package a level without a
                                    // MapPrefab has no photo: it cannot be played, and the texts
                                    // offer to insert one. With a MapPrefab the texts offer to
                                    // change it.
                                    levelCenter = GetLevelInLobby(packageCenter.PackageInfo.CurrentLevel);
                                    if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly)
                                    {
                                        levelCenterValid = (levelCenter != null);
                                    }
                                    else
                                    {
                                        levelCenterValid = (levelCenter != null && IsSelectedInLobby(levelCenter));
                                        isPackageMyPhotos = (IsMyPhotos && packageCenter.PackageInfo.Type == BsPackageInfo.Types.MyPhotos && packageCenter.PackageInfo == myPhotosPackage);
                                        if (isPackageMyPhotos && levelCenter != null)
                                        {
                                            if (levelCenter.LevelInfo.MapPrefab == null)
                                            {
                                                levelCenterValid = false;
                                            }
                                            else
                                            {
                                                titleImageVisible = true;
                                            }
                                        }
                                    }
                                }
                            }
                            // Play and the bottom text are shown as alternatives.
                            if (levelCenterValid)
                            {
                                ShowButton(Lobby.PlayButton);
                                HideButton(Lobby.BottomText);
                            }
                            else
                            {
                                HideButton(Lobby.PlayButton);
                                // The bottom hint only appears when no level is playable: for a
                                // valid centered trophy package where no level is playable now and
                                // the package is not instantly playable.
                                if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly || !packageValid)
                                {
                                    HideButton(Lobby.BottomText);
                                }
                                else
                                {
                                    if (packageCenter.PackageInfo.Type == BsPackageInfo.Types.Trophy &&
                                            packageCenter.PackageInfo.IsAnyLevelPlayable() == false &&
                                            IsPackagePlayableInstantly(packageCenter.PackageInfo) == false)
                                    {
                                        ShowText(Lobby.BottomText, GameInfo.TextTrophyLevelCompletePackageToUnlock);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.BottomText);
                                    }
                                }
                            }
                            // The insert-or-change photo controls appear only for the MyPhotos
                            // package, with the change wording when its level already has an
                            // image.
                            if (isPackageMyPhotos)
                            {
                                if (titleImageVisible)
                                {
                                    ShowText(Lobby.MyPhotosInsertButton, GameInfo.TextMyPhotosChangeButton);
                                    ShowText(Lobby.MyPhotosInsertText, GameInfo.TextMyPhotosChangeText);
                                }
                                else
                                {
                                    ShowText(Lobby.MyPhotosInsertButton, GameInfo.TextMyPhotosInsertButton);
                                    ShowText(Lobby.MyPhotosInsertText, GameInfo.TextMyPhotosInsertText);
                                }
                            }
                            else
                            {
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                            }

                            // The MyPhotos shortcut is hidden when the feature is off or the
                            // centered package already is the MyPhotos package. It is shown for
                            // any other centered package. With no centered package its visibility
                            // is left as it was.
                            if (IsMyPhotos == false || isPackageMyPhotos == true)
                            {
                                HideButton(Lobby.MyPhotosButton);
                            }
                            else
                            {
                                if (packageCenter != null)
                                {
                                    if (packageCenter.PackageInfo != myPhotosPackage)
                                    {
                                        ShowButton(Lobby.MyPhotosButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.MyPhotosButton);
                                    }
                                }
                            }

                            // Each page button is shown only when there is room to scroll that way
                            // within the offset bounds, and only if the button exists.
                            float pagingOffset = GetLobbyPagingOffset();
                            if (Lobby.NextPage != null && lobbyPackagesOffset < lobbyPackagesOffsetMaxX)
                            {
                                ShowButton(Lobby.NextPage);
                            }
                            else
                            {
                                HideButton(Lobby.NextPage);
                            }
                            if (Lobby.PrevPage != null && lobbyPackagesOffset > lobbyPackagesOffsetMinX)
                            {
                                ShowButton(Lobby.PrevPage);
                            }
                            else
                            {
                                HideButton(Lobby.PrevPage);
                            }

                            {
                                float distanceAbs = 0.0f;
                                float distanceSigned = 0.0f;
                                // A non-negative lobbyPackagesOffsetToPage means a paging target
                                // is active. Paging then steps toward it. distanceSigned is
                                // positive when the target lies at a larger offset. Once within
                                // LobbyUIPagingStopDistance the paging is finished, and the zeroed
                                // distances let the next or previous press below pick a new
                                // target.
                                if (lobbyPackagesOffsetToPage >= 0.0f)
                                {
                                    StopIdle();
                                    ProcessLobbyPaging(time);

                                    distanceSigned = lobbyPackagesOffsetToPage - lobbyPackagesOffset;
                                    distanceAbs = Mathf.Abs(distanceSigned);
                                    if (distanceAbs <= GameInfo.LobbyUIPagingStopDistance)
                                    {
                                        if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                        {
                                            xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Stop paging because it's there:").
                                                xPrintLog(lobbyPackagesOffsetToPage).
                                                xPrintLn();
                                        }
                                        FinishLobbyPaging();
                                        distanceSigned = 0.0f;
                                        distanceAbs = 0.0f;
                                    }
                                }

                                // Read again because the paging step above may have moved the
                                // offset.
                                pagingOffset = GetLobbyPagingOffset();
                                if (IsButtonPressedOnce(Lobby.NextPage))
                                {
                                    ClearButtonInteractedOnce(Lobby.NextPage);
                                    StopIdle();
                                    PlaySound(GameInfo.SoundPageNext);
                                    // A Next press only picks a new target if the current paging
                                    // runs backwards or is within LobbyUIPagingNextStepDistance of
                                    // its target. While a forward page is still far off, the press
                                    // only plays the sound, so quick repeated presses chain once
                                    // the scroll gets close.
                                    if (distanceSigned < 0.0f || distanceAbs < GameInfo.LobbyUIPagingNextStepDistance)
                                    {
                                        BsLobbyPackage target = null;
                                        // The scan runs from the last package to the first, and
                                        // every package whose offset lies beyond pagingOffset
                                        // overwrites target, so the lowest-index such package
                                        // wins. For offsets 0, 10, 20, 30 and pagingOffset 12, the
                                        // scan sets 30 and then 20, so it pages to 20.
                                        // SetLobbyPaging is called on each match, and the last
                                        // call decides. If nothing lies beyond, no paging starts
                                        // and nothing is logged.
                                        for (int index = lobbyPackages.Length - 1; index >= 0; index--)
                                        {
                                            BsLobbyPackage package = lobbyPackages[index];
                                            if (package.ScrollOffsetInLobby > pagingOffset)
                                            {
                                                target = package;
                                                SetLobbyPaging(package.ScrollOffsetInLobby);
                                            }
                                        }
                                        if (xIsLog && (xLog & xLogs.Lobby) != 0 && target != null)
                                        {
                                            xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Next paging to package:").
                                                xPrintLog(target.PackageInfo).
                                                xPrintLog(", offset:").xPrintLog(lobbyPackagesOffsetToPage).
                                                xPrintLn();
                                        }
                                    }
                                }
                                else if (IsButtonReleasedOnce(Lobby.NextPage))
                                {
                                    ClearButtonInteractedOnce(Lobby.NextPage);
                                }
                                else if (IsButtonPressedOnce(Lobby.PrevPage))
                                {
                                    ClearButtonInteractedOnce(Lobby.PrevPage);
                                    StopIdle();
                                    PlaySound(GameInfo.SoundPagePrev);
                                    // Mirrors Next: a Prev press only picks a new target if the
                                    // current paging runs forward or is close to its target.
                                    if (distanceSigned > 0.0f || distanceAbs < GameInfo.LobbyUIPagingNextStepDistance)
                                    {
                                        BsLobbyPackage target = null;
                                        // The forward scan keeps the highest-index package with an
                                        // offset below pagingOffset. For offsets 0, 10, 20, 30 and
                                        // pagingOffset 12, it sets 0 and then 10, so it pages to
                                        // 10.
                                        for (int index = 0; index < lobbyPackages.Length; index++)
                                        {
                                            BsLobbyPackage package = lobbyPackages[index];
                                            if (package.ScrollOffsetInLobby < pagingOffset)
                                            {
                                                target = package;
                                                SetLobbyPaging(package.ScrollOffsetInLobby);
                                            }
                                        }
                                        if (xIsLog && (xLog & xLogs.Lobby) != 0 && target != null)
                                        {
                                            xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Prev paging to package:").
                                                xPrintLog(target.PackageInfo).
                                                xPrintLog(", offset:").xPrintLog(lobbyPackagesOffsetToPage).
                                                xPrintLn();
                                        }
                                    }
                                }
                                else if (IsButtonReleasedOnce(Lobby.NextPage))
                                {
                                    ClearButtonInteractedOnce(Lobby.NextPage);
                                }
                                else
                                {
                                    // Pointer and keyboard handling runs only on updates where no
                                    // page button was pressed or released.
                                    BsLobbyPackage overPackage;
                                    bool overInPackageTexts;
                                    BsLobbyLevel overLevel;
                                    bool over = GetOverInLobby(out overPackage, out overInPackageTexts, out overLevel);
                                    BsLobbyLevel overLevelNoFilter = GetLevelOverNoFilter();

                                    bool pressedCommit = false;
                                    BsLobbyPackage packageCommit = null;
                                    BsLobbyLevel levelCommitHit = null;
                                    BsLobbyLevel levelCommitHitNoFilter = null;

                                    // On the frame the touch goes down, the code records what was
                                    // under the pointer, so that the release can be compared with
                                    // it, and resets the drag totals.
                                    if (uiTouch1WasDown == false && uiTouch1IsDown == true)
                                    {
                                        StopIdle();
                                        lobbyUIPressedOn = over;
                                        lobbyUIPressedOnPackage = overPackage;
                                        lobbyUIPressedOnLevel = overLevel;
                                        lobbyUIPressedOnLevelNoFiltered = overLevelNoFilter;
                                        lobbyUIDragMovement = Vector2.zero;
                                        lobbyUIDragSpeed = Vector3.zero;
                                    }
                                    else if (uiTouch1IsDown == false)
                                    {
                                        if (lobbyUIPressedOn)
                                        {
                                            pressedCommit = true;
                                            if (over)
                                            {
                                                if (overPackage == lobbyUIPressedOnPackage)
                                                {
                                                    packageCommit = overPackage;
                                                }
                                                if (overLevel == lobbyUIPressedOnLevel)
                                                {
                                                    levelCommitHit = overLevel;
                                                }
                                                if (overLevelNoFilter == lobbyUIPressedOnLevelNoFiltered)
                                                {
                                                    levelCommitHitNoFilter = overLevelNoFilter;
                                                }
                                            }
                                        }
                                        // The pressed state is cleared on every frame with the
                                        // touch up, so a release commits at most once.
                                        ClearPressedInteractionsOnLobby();
                                    }

                                    bool keyPressedCommit = false;
                                    // Arrow-key navigation works only on desktop, while not
                                    // touching, and with a centered package.
                                    if (Union.Common.Globals.IsDesktop && uiTouch1IsDown == false && packageCenter != null)
                                    {
                                        Vector2 keyPressMovement = Vector2.zero;
                                        // Later checks override earlier ones on the same axis.
                                        // Left with Right gives +1, and Up with Down gives -1. One
                                        // key on each axis gives a diagonal, which is normalized
                                        // below.
                                        if (Input.GetKeyDown(KeyCode.LeftArrow))
                                        {
                                            keyPressMovement.x = -1.0f;
                                        }
                                        if (Input.GetKeyDown(KeyCode.RightArrow))
                                        {
                                            keyPressMovement.x = +1.0f;
                                        }
                                        if (Input.GetKeyDown(KeyCode.UpArrow))
                                        {
                                            keyPressMovement.y = +1.0f;
                                        }
                                        if (Input.GetKeyDown(KeyCode.DownArrow))
                                        {
                                            keyPressMovement.y = -1.0f;
                                        }
                                        if (keyPressMovement != Vector2.zero)
                                        {
                                            // The search starts from the selected level's sprite,
                                            // or from the centered package's sprite when the
                                            // package has no current level in the lobby.
                                            BsLobbyLevel levelSelected = GetLevelInLobby(packageCenter.PackageInfo.CurrentLevel);
                                            Vector2 levelSelectedPosition;
                                            if (levelSelected != null)
                                            {
                                                levelSelectedPosition = levelSelected.Sprite.transform.position;
                                            }
                                            else
                                            {
                                                levelSelectedPosition = packageCenter.Sprite.transform.position;
                                            }

                                            keyPressMovement.Normalize();

                                            BsLobbyLevel levelKeySelectionBestCandidate = null;
                                            float levelKeyBestCandidateDistance = -1.0f;
                                            // All selectable levels in every package except the
                                            // current one are candidates. With a unit direction,
                                            // similarity is the projection of the offset onto it.
                                            // similarity times 1.25 greater than distance means
                                            // the cosine of the angle exceeds 0.8, a cone of about
                                            // 36.9 degrees either side. For direction (1,0):
                                            // offset (3,1) has similarity 3 and distance 3.16, and
                                            // 3.75 > 3.16, so it is accepted. Offset (1,1) gives
                                            // 1.25 < 1.41, so it is rejected. Among accepted
                                            // candidates the nearest wins, and ties keep the first
                                            // one found.
                                            foreach (BsLobbyPackage package in lobbyPackages)
                                            {
                                                foreach (BsLobbyLevel level in package.Levels)
                                                {
                                                    if (!IsSelectableInLobby(level)) continue;
                                                    if (levelSelected == level) continue;

                                                    Vector2 candidateDelta = (Vector2)level.Sprite.transform.position - levelSelectedPosition;
                                                    float similarity = Vector2.Dot(keyPressMovement, candidateDelta);
                                                    float distance = candidateDelta.magnitude;

                                                    if (similarity >= 0 && (similarity * 1.25) > distance)
                                                    {
                                                        if (levelKeySelectionBestCandidate == null || distance < levelKeyBestCandidateDistance)
                                                        {
                                                            levelKeySelectionBestCandidate = level;
                                                            levelKeyBestCandidateDistance = distance;
                                                        }
                                                    }
                                                }
                                            }
                                            // The chosen level is selected directly. The level
                                            // commits are cleared so that the commit code below
                                            // does not also play it. A level in another package
                                            // becomes a package commit, so the view pages there or
                                            // zooms in. keyPressedCommit lets the commit code run
                                            // although no tap happened.
                                            if (levelKeySelectionBestCandidate != null)
                                            {
                                                SelectInLobby(levelKeySelectionBestCandidate);

                                                levelCommitHit = null;
                                                levelCommitHitNoFilter = null;
                                                if (levelKeySelectionBestCandidate.Package != packageCenter)
                                                {
                                                    packageCommit = levelKeySelectionBestCandidate.Package;
                                                }
                                                keyPressedCommit = true;
                                            }
                                        }
                                    }

                                    // While the touch is held over content, movement accumulates.
                                    // Past LobbyUIDragMin the state becomes Dragging, whose first
                                    // pass runs in this same call. A smaller movement still counts
                                    // as a tap on release.
                                    if (uiTouch1IsDown && over)
                                    {
                                        StopIdle();
                                        lobbyUIDragMovement += uiDragLastMovement;
                                        lobbyUIDragSpeed = uiDragSpeed;
                                        if (lobbyUIDragMovement.magnitude > GameInfo.LobbyUIDragMin)
                                        {
                                            lobbyAction = LobbyActions.Dragging;
                                            break;
                                        }
                                    }
                                    else if (uiTouch1IsDown == false || keyPressedCommit)
                                    {
                                        // && binds tighter than ||: the commit code runs for a
                                        // release whose press began over content, or for a
                                        // keyboard selection.
                                        if (over && pressedCommit || keyPressedCommit)
                                        {
                                            // Tapping the already selected level plays it if it
                                            // has a map. A selected level without a map falls
                                            // through to the selection code below.
                                            if (levelCommitHit != null)
                                            {
                                                if (IsSelectedInLobby(levelCommitHit))
                                                {
                                                    StopIdle();
                                                    PlaySound(GameInfo.SoundSelectLevel);
                                                    if (levelCommitHit.LevelInfo.MapPrefab != null)
                                                    {
                                                        SetLobbyFinishing(LobbyFinishings.LevelToPlay, levelCommitHit);
                                                        break;
                                                    }
                                                }

                                                // A selectable level that was tapped becomes
                                                // selected. If its package sits farther from the
                                                // current offset than lobbyPackageDistance times
                                                // LobbyLevelSelectionDistanceByPackageDistance, the
                                                // lobby pages to it. For example, with a distance of
                                                // 10 and a factor of 0.5 it pages when the package
                                                // is more than 5 away.
                                                if (IsSelectableInLobby(levelCommitHit))
                                                {
                                                    StopIdle();
                                                    PlaySound(GameInfo.SoundSelectLevel);
                                                    SelectInLobby(levelCommitHit);
                                                    float levelOffset = overPackage.ScrollOffsetInLobby - lobbyPackagesOffset;
                                                    if (Mathf.Abs(levelOffset) > lobbyPackageDistance * GameInfo.LobbyLevelSelectionDistanceByPackageDistance)
                                                    {
                                                        SetLobbyPaging(overPackage.ScrollOffsetInLobby);
                                                        if (xIsLog && (xLog & xLogs.Lobby) != 0 && overPackage != null)
                                                        {
                                                            xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Click paging to package:").
                                                                xPrintLog(overPackage.PackageInfo).
                                                                xPrintLog(", offset:").xPrintLog(lobbyPackagesOffsetToPage).
                                                                xPrintLn();
                                                        }
                                                    }
                                                    ClearPressedInteractionsOnLobby();
                                                    ClearUIButtonInteractions();
                                                    break;
                                                }
                                            }
                                            // A package commit pages to a distant package and, in
                                            // zoom mode, zooms in. The shop opens on arrival only
                                            // when the tap landed on the package texts of a locked
                                            // or locked-new Category package. For a nearby package
                                            // the same shop rule also accepts the MyPhotos type.
                                            // Without zoom mode, a distant package is only paged
                                            // to.
                                            if (packageCommit != null)
                                            {
                                                PlaySound(GameInfo.SoundSelectPackage);
                                                float packageOffset = packageCommit.ScrollOffsetInLobby - lobbyPackagesOffset;
                                                if (Mathf.Abs(packageOffset) > lobbyPackageDistance * GameInfo.LobbyLevelSelectionDistanceByPackageDistance)
                                                {
                                                    StopIdle();
                                                    SetLobbyPaging(packageCommit.ScrollOffsetInLobby);
                                                    if (GameInfo.LobbyPackageSelectionIsZoomingIn)
                                                    {
                                                        PlaySound(GameInfo.SoundZoomIn);
                                                        lobbyZoomedPackage = packageCommit;
                                                        lobbyZoomedForShopping = (overInPackageTexts && ((lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.Locked || lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.LockedNew) &&
                                                                                         lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.Category));
                                                        lobbyAction = LobbyActions.ZoomingIn;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        ClearPressedInteractionsOnLobby();
                                                        ClearUIButtonInteractions();
                                                        break;
                                                    }
                                                }
                                                else if (GameInfo.LobbyPackageSelectionIsZoomingIn)
                                                {
                                                    PlaySound(GameInfo.SoundZoomIn);
                                                    lobbyZoomedPackage = packageCommit;
                                                    lobbyZoomedForShopping = (overInPackageTexts && ((lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.Locked || lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.LockedNew) && 
                                                                                        (lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.Category || lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.MyPhotos)));
                                                    lobbyAction = LobbyActions.ZoomingIn;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Without zoom mode, tapping a nearby package plays
                                                    // its current level directly, unless the package is
                                                    // MyPhotos or the level has no map. In those cases
                                                    // nothing happens and the button checks below run.
                                                    BsLobbyLevel packageLevelCenter = GetLevelInLobby(packageCommit.PackageInfo.CurrentLevel);
                                                    if (IsSelectableInLobby(packageLevelCenter) && packageCommit.PackageInfo.Type != BsPackageInfo.Types.MyPhotos)
                                                    {
                                                        StopIdle();
                                                        PlaySound(GameInfo.SoundSelectLevel);
                                                        if (packageLevelCenter.LevelInfo.MapPrefab != null)
                                                        {
                                                            SetLobbyFinishing(LobbyFinishings.LevelToPlay, packageLevelCenter);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The Play button asks for the centered package with the
                                        // argument true. In zoomed-package-only mode it zooms into
                                        // that package without the shop. Otherwise it plays the
                                        // package's current level when that level is selectable
                                        // and has a map.
                                        if (IsButtonPressedOnce(Lobby.PlayButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.PlayButton);
                                            StopIdle();
                                            BsLobbyPackage packageCenterPlay = GetPackageCentered(true);
                                            if (packageCenterPlay != null)
                                            {
                                                if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly)
                                                {
                                                    PlaySound(GameInfo.SoundZoomIn);
                                                    lobbyZoomedPackage = packageCenterPlay;
                                                    lobbyZoomedForShopping = false;
                                                    lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
                                                    lobbyAction = LobbyActions.ZoomingIn;
                                                    break;
                                                }
                                                else
                                                {
                                                    BsLobbyLevel packageLevelCenter = GetLevelInLobby(packageCenterPlay.PackageInfo.CurrentLevel);
                                                    if (IsSelectableInLobby(packageLevelCenter) && packageLevelCenter.LevelInfo.MapPrefab != null)
                                                    {
                                                        SetLobbyFinishing(LobbyFinishings.LevelToPlay, packageLevelCenter);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Settings and Trophies end the lobby through
                                        // SetLobbyFinishing with the matching reason.
                                        if (IsButtonPressedOnce(Lobby.SettingsButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.SettingsButton);
                                            StopIdle();

                                            SetLobbyFinishing(LobbyFinishings.Settings);
                                            break;
                                        }
                                        if (IsButtonPressedOnce(Lobby.TrophiesButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.TrophiesButton);
                                            StopIdle();

                                            SetLobbyFinishing(LobbyFinishings.Trophies);
                                            break;
                                        }
                                        // Exit saves the lobby state before quitting. The return
                                        // skips the interaction update and the redraw.
                                        if (IsButtonPressedOnce(Lobby.ExitButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.ExitButton);
                                            StopIdle();

                                            LobbyInfo.Save();

                                            UnityEngine.Application.Quit();
                                            return;
                                        }
                                        // The MyPhotos shortcut sets the paging target directly,
                                        // without SetLobbyPaging. On the following updates the
                                        // paging branch above moves toward it because the target
                                        // is now non-negative.
                                        if (IsButtonPressedOnce(Lobby.MyPhotosButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.MyPhotosButton);
                                            StopIdle();
                                            if (myPhotosPackage != null)
                                            {
                                                lobbyPackagesOffsetToPage = GetPackageInLobby(myPhotosPackage).ScrollOffsetInLobby;
                                            }
                                            break;
                                        }
                                        // The insert button starts the photo flow from the
                                        // browsing view.
                                        if (IsButtonPressedOnce(Lobby.MyPhotosInsertButton))
                                        {
                                            ClearButtonInteractedOnce(Lobby.MyPhotosInsertButton);
                                            StopIdle();
                                            lobbyAction = LobbyActions.MyPhotosBegin;
                                            break;
                                        }

                                        // If a package is already stored in lobbyZoomedPackage
                                        // while zoom mode is on, the lobby zooms into it.
                                        if (GameInfo.LobbyPackageSelectionIsZoomingIn && lobbyZoomedPackage != null)
                                        {
                                            lobbyAction = LobbyActions.ZoomingIn;
                                            break;
                                        }

                                        // When nothing acted on the input, the pending presses are
                                        // cleared so they cannot carry into later updates.
                                        ClearPressedInteractionsOnLobby();
                                        ClearUIButtonInteractions();
                                    }

                                    // While a new trophy is pending, the Trophies button pulses
                                    // once every TrophiesButtonPulseTime. Resetting the state
                                    // timer restarts the count. This only runs on updates without
                                    // a page button press.
                                    if (IsNewTrophyAdded() && lobbyActionTimer >= GameInfo.TrophiesButtonPulseTime)
                                    {
                                        if (IsButtonStandBy(Lobby.TrophiesButton))
                                        {
                                            PulseButton(Lobby.TrophiesButton, GameInfo.UIButtonPulseLimit);
                                        }
                                        lobbyActionTimer = 0.0f;
                                    }
                                }
                            }
                        }
                        break;
                    // Dragging scrolls the packages with the finger and returns to Standby once
                    // the finger is up and the movement has slowed.
                    case LobbyActions.Dragging:
                        {
                            StopIdle();
                            // The paging target is cleared on entry so that automatic paging does
                            // not fight the drag.
                            if (transition)
                            {
                                ClearLobbyPaging();
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                            }

                            // If UI interactions are turned off mid-drag, the drag is dropped and
                            // the lobby returns to Standby.
                            if (IsUIInteractions == false)
                            {
                                ClearPressedInteractionsOnLobby();
                                lobbyUIDragMovement = Vector2.zero;
                                lobbyUIDragSpeed = Vector2.zero;
                                lobbyAction = LobbyActions.Standby;
                                break;
                            }

                            if (transition)
                            {
                                HideButton(Lobby.NextPage);
                                HideButton(Lobby.PrevPage);
                            }
                            // The centered package and level are worked out as in Standby, but
                            // only the Play button is updated here. The photo controls stay hidden
                            // during the drag.
                            BsLobbyPackage packageCenter = GetPackageCentered(false);
                            bool packageValid = lobbyPackagesOffsetToPage < 0.0f && packageCenter != null;

                            BsLobbyLevel levelCenter = null;
                            bool levelCenterValid = false;
                            bool titleImageVisible = false;
                            bool isPackageMyPhotos = false;
                            if (packageValid)
                            {
                                if (LobbyInfo.CurrentPackage != packageCenter.PackageInfo) LobbyInfo.CurrentPackage = packageCenter.PackageInfo;
                                {
                                    levelCenter = GetLevelInLobby(packageCenter.PackageInfo.CurrentLevel);
                                    if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly)
                                    {
                                        levelCenterValid = (levelCenter != null);
                                    }
                                    else
                                    {
                                        levelCenterValid = (levelCenter != null && IsSelectedInLobby(levelCenter));
                                        isPackageMyPhotos = (IsMyPhotos && packageCenter.PackageInfo.Type == BsPackageInfo.Types.MyPhotos && packageCenter.PackageInfo == myPhotosPackage);
                                        if (isPackageMyPhotos && levelCenter != null)
                                        {
                                            if (levelCenter.LevelInfo.MapPrefab == null)
                                            {
                                                levelCenterValid = false;
                                            }
                                            else
                                            {
                                                titleImageVisible = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (levelCenterValid)
                            {
                                ShowButton(Lobby.PlayButton);
                            }
                            else
                            {
                                HideButton(Lobby.PlayButton);
                            }
                            HideButton(Lobby.MyPhotosInsertButton);
                            HideButton(Lobby.MyPhotosInsertText);

                            // The MyPhotos shortcut still works mid-drag: it sets the paging
                            // target and ends the drag.
                            if (IsButtonPressedOnce(Lobby.MyPhotosButton))
                            {
                                StopIdle();
                                if (myPhotosPackage != null)
                                {
                                    lobbyPackagesOffsetToPage = GetPackageInLobby(myPhotosPackage).ScrollOffsetInLobby;
                                }
                                lobbyAction = LobbyActions.Standby;
                                break;
                            }

                            bool packageOver = IsPackageOverInLobby();

                            // Only the latest frame's movement is applied, not the total. The
                            // offset moves opposite to the horizontal movement and is clamped to
                            // the bounds. For example, offset 50 with x 8 and bounds 0 to 100
                            // gives 42, and x -60 would give 110, clamped to 100.
                            lobbyUIDragMovement = uiDragLastMovement;
                            lobbyUIDragSpeed = uiDragSpeed;
                            Vector2 movement = lobbyUIDragMovement;
                            if (movement != Vector2.zero)
                            {
                                lobbyPackagesOffset = Mathf.Clamp(lobbyPackagesOffset - movement.x, lobbyPackagesOffsetMinX, lobbyPackagesOffsetMaxX);
                            }

                            // The drag ends only after the touch is released and the drag speed
                            // has fallen below LobbyUIDragStopStep. A finger held still keeps the
                            // lobby in Dragging.
                            if (uiTouch1IsDown == false && uiDragSpeed.magnitude < GameInfo.LobbyUIDragStopStep)
                            {
                                lobbyAction = LobbyActions.Standby;
                                break;
                            }
                                
                        }
                        break;
                    // Both zoom entries do the same setup, pass directly to Zoomed within the same
                    // call, and never remain current after the call.
                    case LobbyActions.ZoomingIn:
                    case LobbyActions.ZoomingInFast:
                        {
                            StopIdle();

                            // Without a package to zoom into, the lobby zooms back out instead.
                            if (lobbyZoomedPackage == null)
                            {
                                lobbyAction = LobbyActions.ZoomingOut;
                                break;
                            }
                            if (transition == true)
                            {
                                if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                {
                                    xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming to package:").
                                        xPrintLog(lobbyZoomedPackage.PackageInfo).
                                        xPrintLog(", offset:").xPrintLog(lobbyZoomedPackage.ScrollOffsetInLobby).
                                        xPrintLn();
                                }
                                ClearPressedInteractionsOnLobby();

                                // The panels are set up in priority order. The complete panel
                                // comes first, the shop is skipped when complete is selected, and
                                // rating is skipped when either is selected.
                                SetupCompleteOnPackage(lobbyZoomedPackage.PackageInfo);
                                if (!IsCompleteSelected())
                                {
                                    SetupShopOnPackage(lobbyZoomedPackage.PackageInfo, lobbyZoomedForShopping, 1.0f);
                                }
                                if (!(IsCompleteSelected() || IsShopSelected()))
                                {
                                    SetupRateOnPackage(lobbyZoomedPackage.PackageInfo);
                                }

                                if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                {
                                    if (IsCompleteSelected())
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming to complete")
                                            .xPrintLn();
                                    }
                                    else if (IsShopSelected())
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming to shop")
                                            .xPrintLn();
                                    }
                                    else if (IsRateSelected())
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming to rating")
                                            .xPrintLn();
                                    }
                                }

                                // If the package is not already centered, the starting offset is
                                // remembered and paging aims at the package. Zoomed interpolates
                                // between the two.
                                if (lobbyPackagesOffset != lobbyZoomedPackage.ScrollOffsetInLobby)
                                {
                                    lobbyPackagesOffsetAtZoomingIn = lobbyPackagesOffset;
                                    SetLobbyPaging(lobbyZoomedPackage.ScrollOffsetInLobby);
                                }
                                else
                                {
                                    ClearLobbyPaging();
                                }

                                // The zoom interpolates from the current ratio rather than from
                                // zero, so a zoom started part way, such as after an interrupted
                                // zoom-out, continues smoothly.
                                lobbyZoomedRatio0 = lobbyZoomedRatio;

                                HideButton(Lobby.TopText);
                                HideButton(Lobby.BottomText);
                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.NextPage);
                                HideButton(Lobby.PrevPage);
                                HideButton(Lobby.SettingsButton);
                                HideButton(Lobby.TrophiesButton);
                                HideButton(Lobby.ExitButton);
                                HideButton(Lobby.MyPhotosButton);
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);

                                // Saving the continue point with this package lets Reloading
                                // restore the zoom later.
                                LobbyInfo.StoreContinue(BsLobbyInfo.ContinueSelections.LobbyZoomed, lobbyZoomedPackage.PackageInfo);
                                LobbyInfo.Save();

                                ClearPressedInteractionsOnLobby();
                                ClearUIInteractions();


                                // For the fast entry the ratio is set to 1. Zoomed then takes its
                                // finished branch on the first pass: visualRatio becomes 1, and
                                // the offset lands exactly on the target with no animation.
                                if (lobbyAction == LobbyActions.ZoomingInFast)
                                {
                                    lobbyZoomedRatio = 1.0f;
                                }
                            }
                            // Every path here, with or without entry setup, moves on to Zoomed in
                            // the same call.
                            lobbyAction = LobbyActions.Zoomed;
                        }
                        break;
                    // Zoomed animates the zoom to completion, then handles the panels, the photo
                    // controls, buttons and taps on levels.
                    case LobbyActions.Zoomed:
                        {
                            if(lobbyZoomedPackage == null)
                            {
                                lobbyAction = LobbyActions.ZoomingOut;
                                break;
                            }
                            // The animation runs while the starting ratio is below 1, or on the
                            // first pass. Completion sets both ratios to 1, so later updates skip
                            // this block.
                            if (lobbyZoomedRatio0 < 1.0f || transition == true)
                            {
                                StopIdle();

                                float timeRatio;
                                float visualRatio;
                                // timeRatio grows from 0 to 1 over LobbyUIZoomingTime and is eased
                                // by GetSmoothRatio. The ratio moves from lobbyZoomedRatio0 to 1.
                                // For example, a start of 0.4 and a visualRatio of 0.5 give 0.5 ×
                                // 0.6 + 0.4 = 0.7.
                                if (lobbyZoomedRatio < 1.0f)
                                {
                                    timeRatio = Mathf.Clamp01(lobbyActionTimer / GameInfo.LobbyUIZoomingTime);
                                    visualRatio = Toolkit.GetSmoothRatio(timeRatio);
                                    lobbyZoomedRatio = (visualRatio * (1.0f - lobbyZoomedRatio0)) + lobbyZoomedRatio0;
                                }
                                else
                                {
                                    timeRatio = visualRatio = 1.0f;
                                }

                                // The scroll uses the square root of the eased ratio, so it runs
                                // ahead of the zoom. At visualRatio 0.25 the offset is already
                                // halfway to the target. The scroll only runs while a paging
                                // target is set.
                                if (lobbyPackagesOffsetToPage >= 0.0f)
                                {
                                    lobbyPackagesOffset = Mathf.Lerp(lobbyPackagesOffsetAtZoomingIn, lobbyPackagesOffsetToPage, Mathf.Sqrt(visualRatio));
                                }
                                // Once the zoom is complete, paging is finished, both ratios are
                                // set to 1, and Back is shown. The selected panel starts
                                // appearing, and the navigation buttons are shown only when no
                                // panel is up.
                                if (timeRatio >= 1.0f || lobbyZoomedRatio >= 1.0f)
                                {
                                    if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming is ready:").
                                            xPrintLog(lobbyZoomedPackage.PackageInfo).
                                            xPrintLog(", offset:").xPrintLog(lobbyZoomedPackage.ScrollOffsetInLobby).
                                            xPrintLn();
                                    }

                                    FinishLobbyPaging();
                                    lobbyZoomedRatio = 1.0f;
                                    lobbyZoomedRatio0 = 1.0f;
                                    ShowButton(Lobby.BackButton);
                                    if (IsCompleteSelected())
                                    {
                                        ProcessComplete(CompleteActions.Appearing);
                                    }
                                    if (IsShopSelected())
                                    {
                                        ProcessShop(ShopActions.Init);
                                    }
                                    if (IsRateSelected())
                                    {
                                        ProcessRate(RateActions.Appearing);
                                    }

                                    if (!(IsCompleteSelected() || IsRateSelected() || IsShopSelected()))
                                    {
                                        ShowButton(Lobby.SettingsButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.SettingsButton);
                                    }
                                    if (!(IsCompleteSelected() || IsRateSelected() || IsShopSelected()))
                                    {
                                        ShowButton(Lobby.TrophiesButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.TrophiesButton);
                                    }
                                    // The Shop button is offered only when no panel is showing and
                                    // the package offers shopping.
                                    if (!(IsCompleteSelected() || IsRateSelected() || IsShopSelected()) && IsPackageShopping(lobbyZoomedPackage.PackageInfo))
                                    {
                                        ShowButton(Lobby.ShopButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.ShopButton);
                                    }
                                    if (Union.Common.Globals.IsDesktop && !(IsCompleteSelected() || IsRateSelected() || IsShopSelected()))
                                    {
                                        ShowButton(Lobby.ExitButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.ExitButton);
                                    }

                                    SetButtonText(Lobby.PlayButton, GameInfo.TextPlayButton);
                                    // Play appears when the package is instantly playable and the
                                    // complete panel is not up. Otherwise a trophy package with no
                                    // playable level shows the unlock hint.
                                    if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo) && !IsCompleteSelected())
                                    {
                                        ShowButton(Lobby.PlayButton);
                                    }
                                    else
                                    {
                                        HideButton(Lobby.PlayButton);
                                        if (lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.Trophy &&
                                            lobbyZoomedPackage.PackageInfo.IsAnyLevelPlayable() == false)
                                        {
                                            ShowText(Lobby.BottomText, GameInfo.TextTrophyLevelCompletePackageToUnlock);
                                        }
                                    }
                                }
                            }

                            // The per-update checks below decide the final Play visibility on
                            // every update, including the one where the zoom completes. A level
                            // only counts once fully zoomed, and the complete panel always hides
                            // Play.
                            bool levelCenterValid = false;
                            BsLobbyLevel levelCenter = null;
                            bool titleImageVisible = false;
                            bool isPackageMyPhotos = false;

                            levelCenter = GetLevelInLobby(lobbyZoomedPackage.PackageInfo.CurrentLevel);
                            if (lobbyZoomedRatio >= 1.0f)
                            {
                                levelCenterValid = (levelCenter != null && IsSelectedInLobby(levelCenter));
                                isPackageMyPhotos = (IsMyPhotos && lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.MyPhotos && lobbyZoomedPackage.PackageInfo == myPhotosPackage);
                                if (isPackageMyPhotos && levelCenter != null)
                                {
                                    if (levelCenter.LevelInfo.MapPrefab == null)
                                    {
                                        levelCenterValid = false;
                                    }
                                    else
                                    {
                                        titleImageVisible = true;
                                    }
                                }
                            }
                            if (IsCompleteSelected())
                            {
                                levelCenterValid = false;
                            }
                            if (levelCenterValid)
                            {
                                ShowButton(Lobby.PlayButton);
                            }
                            else
                            {
                                HideButton(Lobby.PlayButton);
                            }                           
                            // The insert-or-change photo controls appear only for the MyPhotos
                            // package and only while no panel is up.
                            if (isPackageMyPhotos && !IsCompleteSelected() && !IsRateSelected() && !IsShopSelected())
                            {
                                if (titleImageVisible)
                                {
                                    ShowText(Lobby.MyPhotosInsertButton, GameInfo.TextMyPhotosChangeButton);
                                    ShowText(Lobby.MyPhotosInsertText, GameInfo.TextMyPhotosChangeText);
                                }
                                else
                                {
                                    ShowText(Lobby.MyPhotosInsertButton, GameInfo.TextMyPhotosInsertButton);
                                    ShowText(Lobby.MyPhotosInsertText, GameInfo.TextMyPhotosInsertText);
                                }
                            }
                            else
                            {     
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                            }
                            // The MyPhotos shortcut is always hidden while zoomed, since the view
                            // is already on one package.
                            HideButton(Lobby.MyPhotosButton);

                            // After the zoom completes, the package contents fade in over
                            // LobbyUIZoomedAppearanceTime, clamped at 1. For example, with 0.5
                            // seconds and 1/60-second updates, each update adds about 0.033, so
                            // the fade takes about 30 updates.
                            if (lobbyZoomedRatio >= 1.0f && lobbyZoomedAppearance < 1.0f)
                            {
                                StopIdle();
                                lobbyZoomedAppearance += time / GameInfo.LobbyUIZoomedAppearanceTime;
                                if (lobbyZoomedAppearance >= 1.0f)
                                {
                                    lobbyZoomedAppearance = 1.0f;
                                }
                            }

                            // The insert button opens the shop when the MyPhotos package is locked
                            // or locked-new. There is one exception: if the current level exists,
                            // has no image yet and is not itself Locked, the user may insert into
                            // that empty slot, so the photo flow starts instead.
                            if (isPackageMyPhotos && IsButtonPressedOnce(Lobby.MyPhotosInsertButton))
                            {
                                ClearButtonInteractedOnce(Lobby.MyPhotosInsertButton);
                                StopIdle();

                                bool setupShop = (lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.Locked || lobbyZoomedPackage.PackageInfo.State == BsPackageInfo.States.LockedNew);
                                if (levelCenter != null  && titleImageVisible == false && levelCenter.LevelInfo.State != BsLevelInfo.States.Locked)
                                {
                                    setupShop = false;
                                }

                                if (setupShop)
                                {
                                    shopOffsetRatio = 1.0f;
                                    SetupShopOnPackage(lobbyZoomedPackage.PackageInfo, true, shopOffsetRatio);
                                    if (IsShopSelected())
                                    {
                                        ProcessShop(ShopActions.Init);

                                        HideButton(Lobby.ShopButton);
                                        HideButton(Lobby.MyPhotosButton);
                                        HideButton(Lobby.MyPhotosInsertButton);
                                        HideButton(Lobby.MyPhotosInsertText);
                                    }
                                }
                                else
                                {
                                    lobbyAction = LobbyActions.MyPhotosBegin;
                                }
                            }
                            else if (IsButtonPressedOnce(Lobby.SettingsButton))
                            {
                                ClearButtonInteractedOnce(Lobby.SettingsButton);
                                StopIdle();
                                if (IsCompleteSelected())
                                {
                                    ProcessComplete(CompleteActions.Disappearing);
                                }
                                if (IsShopSelected())
                                {
                                    ProcessShop(ShopActions.Disappearing);
                                }
                                if (IsRateSelected())
                                {
                                    ProcessRate(RateActions.Disappearing);
                                }

                                SetLobbyFinishing(LobbyFinishings.Settings);
                            }
                            else if (IsButtonPressedOnce(Lobby.TrophiesButton))
                            {
                                ClearButtonInteractedOnce(Lobby.TrophiesButton);
                                StopIdle();
                                if (IsCompleteSelected())
                                {
                                    ProcessComplete(CompleteActions.Disappearing);
                                }
                                if (IsShopSelected())
                                {
                                    ProcessShop(ShopActions.Disappearing);
                                }
                                if (IsRateSelected())
                                {
                                    ProcessRate(RateActions.Disappearing);
                                }
                                SetLobbyFinishing(LobbyFinishings.Trophies);
                            }
                            else
                            {
                                // Exit behaves as in Standby: it saves, quits, and skips the
                                // closing update.
                                if (IsButtonPressedOnce(Lobby.ExitButton))
                                {
                                    ClearButtonInteractedOnce(Lobby.ExitButton);
                                    StopIdle();

                                    LobbyInfo.Save();

                                    UnityEngine.Application.Quit();
                                    return;
                                }

                                // While the complete panel is up, Back zooms out. Once the panel
                                // has disappeared it is cleared and Play is restored. While it is
                                // still visible and the package is not instantly playable, the
                                // break ends the pass, so taps and drags behind the panel are
                                // ignored. Instantly playable packages let input through.
                                if (IsCompleteSelected())
                                {
                                    if (IsButtonPressedOnce(Lobby.BackButton))
                                    {
                                        ClearButtonInteractedOnce(Lobby.BackButton);
                                        StopIdle();

                                        lobbyAction = LobbyActions.ZoomingOut;
                                        break;
                                    }
                                    if (IsCompleteDisappeared())
                                    {
                                        ClearComplete();
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo))
                                        {
                                            ShowButton(Lobby.PlayButton);
                                        }
                                        else
                                        {
                                            HideButton(Lobby.PlayButton);
                                        }
                                    }
                                    else
                                    {
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo) == false)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (IsShopSelected())
                                {
                                    if (IsButtonPressedOnce(Lobby.BackButton))
                                    {
                                        ClearButtonInteractedOnce(Lobby.BackButton);
                                        StopIdle();

                                        lobbyAction = LobbyActions.ZoomingOut;
                                        break;
                                    }
                                    if (IsShopDisappeared())
                                    {
                                        ClearShop();
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo))
                                        {
                                            ShowButton(Lobby.PlayButton);
                                        }
                                        else
                                        {
                                            HideButton(Lobby.PlayButton);
                                        }

                                        HideButton(Lobby.BottomText);

                                    }
                                    else
                                    {
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo) == false)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (IsRateSelected())
                                {
                                    if (IsButtonPressedOnce(Lobby.BackButton))
                                    {
                                        ClearButtonInteractedOnce(Lobby.BackButton);
                                        StopIdle();

                                        lobbyAction = LobbyActions.ZoomingOut;
                                        break;
                                    }
                                    if (IsRateDisappeared())
                                    {
                                        ClearRate();
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo))
                                        {
                                            ShowButton(Lobby.PlayButton);
                                        }
                                        else
                                        {
                                            HideButton(Lobby.PlayButton);
                                        }
                                    }
                                    else
                                    {
                                        if (IsPackagePlayableInstantly(lobbyZoomedPackage.PackageInfo) == false)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (IsButtonPressedOnce(Lobby.BackButton))
                                {
                                    ClearButtonInteractedOnce(Lobby.BackButton);
                                    StopIdle();

                                    lobbyAction = LobbyActions.ZoomingOut;
                                    break;
                                }

                                BsLobbyPackage overPackage;
                                bool overInPackageTexts;
                                BsLobbyLevel overLevel;
                                bool over = GetOverInLobby(out overPackage, out overInPackageTexts, out overLevel);
                                BsLobbyLevel overLevelNoFilter = GetLevelOverNoFilter();

                                bool pressedCommit = false;
                                BsLobbyPackage packageCommit = null;
                                BsLobbyLevel levelCommitHit = null;
                                BsLobbyLevel levelCommitHitNoFilter = null;
                                // The press and release tracking works as in Standby.
                                if (uiTouch1WasDown == false && uiTouch1IsDown == true)
                                {
                                    StopIdle();
                                    lobbyUIPressedOn = over;
                                    lobbyUIPressedOnPackage = overPackage;
                                    lobbyUIPressedOnLevel = overLevel;
                                    lobbyUIPressedOnLevelNoFiltered = overLevelNoFilter;
                                    lobbyUIDragMovement = Vector2.zero;
                                    lobbyUIDragSpeed = Vector3.zero;
                                    GetOverInLobby(out overPackage, out overInPackageTexts, out overLevel);   // this is needed for the level status
                                }
                                else if (uiTouch1IsDown == false)
                                {
                                    if (lobbyUIPressedOn)
                                    {
                                        pressedCommit = true;
                                        if (over)
                                        {
                                            if (overPackage == lobbyUIPressedOnPackage)
                                            {
                                                packageCommit = overPackage;
                                            }
                                            if (overLevel == lobbyUIPressedOnLevel)
                                            {
                                                levelCommitHit = overLevel;
                                            }
                                            if (overLevelNoFilter == lobbyUIPressedOnLevelNoFiltered)
                                            {
                                                levelCommitHitNoFilter = overLevelNoFilter;
                                            }
                                        }
                                    }
                                    ClearPressedInteractionsOnLobby();
                                }

                                // A drag while zoomed does not scroll the packages. Past
                                // LobbyUIDragMinIfZoomedIn it zooms out instead.
                                if (uiTouch1IsDown && over)
                                {
                                    StopIdle();
                                    lobbyUIDragMovement += uiDragLastMovement;
                                    lobbyUIDragSpeed = uiDragSpeed;
                                    if (lobbyUIDragMovement.magnitude > GameInfo.LobbyUIDragMinIfZoomedIn)
                                    {
                                        lobbyAction = LobbyActions.ZoomingOut;
                                        break;
                                    }
                                }
                                else if (uiTouch1IsDown == false)
                                {
                                    // Level taps work as in Standby, but no paging is needed
                                    // because the zoomed package is already centered.
                                    if (over && pressedCommit)
                                    {
                                        if (levelCommitHit != null)
                                        {
                                            if (IsSelectedInLobby(levelCommitHit))
                                            {
                                                StopIdle();
                                                PlaySound(GameInfo.SoundSelectLevel);
                                                if (levelCommitHit.LevelInfo.MapPrefab != null)
                                                {
                                                    SetLobbyFinishing(LobbyFinishings.LevelToPlay, levelCommitHit);
                                                    break;
                                                }
                                            }

                                            if (IsSelectableInLobby(levelCommitHit))
                                            {
                                                StopIdle();
                                                PlaySound(GameInfo.SoundSelectLevel);
                                                SelectInLobby(levelCommitHit);
                                                ClearPressedInteractionsOnLobby();
                                                ClearUIButtonInteractions();
                                                break;
                                            }
                                        }
                                        // The unfiltered hit catches taps on levels that the
                                        // normal hit test filters out. With no panel up, the shop
                                        // opens for a Locked level in a Category or MyPhotos
                                        // package, or for a completed level that is no longer
                                        // playable. && binds before ||, so the completed case
                                        // applies to any package type. The flag records whether
                                        // completion was the cause. MyPhotos opens the shop with
                                        // offset ratio 1, and other packages with 0.
                                        if (levelCommitHitNoFilter != null && !IsShopSelected() && !IsCompleteSelected() && !IsRateSelected())
                                        {
                                            if ((levelCommitHitNoFilter.LevelInfo.Package.Type == BsPackageInfo.Types.Category || levelCommitHitNoFilter.LevelInfo.Package.Type == BsPackageInfo.Types.MyPhotos) && levelCommitHitNoFilter.LevelInfo.State == BsLevelInfo.States.Locked ||
                                                (levelCommitHitNoFilter.LevelInfo.IsCompleted() && !levelCommitHitNoFilter.LevelInfo.IsPlayable()))
                                            {
                                                lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = levelCommitHitNoFilter.LevelInfo.IsCompleted();

                                                if (levelCommitHitNoFilter.LevelInfo.Package.Type == BsPackageInfo.Types.MyPhotos)
                                                {
                                                    shopOffsetRatio = 1.0f;
                                                }
                                                else
                                                {
                                                    shopOffsetRatio = 0.0f;
                                                }
                                                SetupShopOnPackage(lobbyZoomedPackage.PackageInfo, true, shopOffsetRatio);
                                                if (IsShopSelected())
                                                {
                                                    ProcessShop(ShopActions.Init);
                                                    HideButton(Lobby.ShopButton);
                                                    HideButton(Lobby.MyPhotosButton);
                                                    HideButton(Lobby.MyPhotosInsertButton);
                                                    HideButton(Lobby.MyPhotosInsertText);
                                                }
                                            }
                                        }
                                    }
                                    // The Shop button only acts with no panel up and a package
                                    // that offers shopping. MyPhotos forces offset ratio 1, while
                                    // other packages reuse whatever shopOffsetRatio was last set.
                                    if (IsButtonPressedOnce(Lobby.ShopButton))
                                    {
                                        ClearButtonInteractedOnce(Lobby.ShopButton);
                                        StopIdle();
                                        if (!IsShopSelected() && !IsCompleteSelected() && !IsRateSelected() && IsPackageShopping(lobbyZoomedPackage.PackageInfo))
                                        {
                                            if (lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.MyPhotos)
                                            {
                                                shopOffsetRatio = 1.0f;
                                            }
                                            SetupShopOnPackage(lobbyZoomedPackage.PackageInfo, true, shopOffsetRatio);
                                            if (IsShopSelected())
                                            {
                                                ProcessShop(ShopActions.Init);
                                                HideButton(Lobby.ShopButton);
                                                HideButton(Lobby.MyPhotosButton);
                                                HideButton(Lobby.MyPhotosInsertButton);
                                                HideButton(Lobby.MyPhotosInsertText);
                                            }
                                        }
                                    }
                                    // Play starts the zoomed package's current level when it is
                                    // selectable and has a map.
                                    if (IsButtonPressedOnce(Lobby.PlayButton))
                                    {
                                        ClearButtonInteractedOnce(Lobby.PlayButton);
                                        StopIdle();

                                        BsLobbyLevel packageLevelCenter = GetLevelInLobby(lobbyZoomedPackage.PackageInfo.CurrentLevel);
                                        if (IsSelectableInLobby(packageLevelCenter) && packageLevelCenter.LevelInfo.MapPrefab != null)
                                        {
                                            SetLobbyFinishing(LobbyFinishings.LevelToPlay, packageLevelCenter);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // ZoomingOut shrinks the zoom, hides any panel and returns to Standby once
                    // everything has finished.
                    case LobbyActions.ZoomingOut:
                        {
                            StopIdle();
                            // On entry, any panel starts disappearing and the current ratio
                            // becomes the start point, so a partial zoom shrinks from where it is.
                            if (transition)
                            {
                                PlaySound(GameInfo.SoundZoomOut);

                                HideButton(Lobby.TopText);
                                HideButton(Lobby.BottomText);
                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.BackButton);
                                HideButton(Lobby.ShopButton);
                                HideButton(Lobby.MyPhotosButton);
                                HideButton(Lobby.MyPhotosInsertButton);
                                HideButton(Lobby.MyPhotosInsertText);
                                ClearPressedInteractionsOnLobby();
                                ClearUIInteractions();

                                if (IsCompleteSelected())
                                {
                                    ProcessComplete(CompleteActions.Disappearing);
                                }
                                if (IsShopSelected())
                                {
                                    ProcessShop(ShopActions.Disappearing);
                                }
                                if (IsRateSelected())
                                {
                                    ProcessRate(RateActions.Disappearing);
                                }

                                lobbyZoomedRatio0 = lobbyZoomedRatio;
                            }

                            // The ratio moves from lobbyZoomedRatio0 to 0 over
                            // LobbyUIZoomingOutTime. For example, a start of 1 and an eased value
                            // of 0.25 give 0.25 × -1 + 1 = 0.75.
                            float timeRatio = Mathf.Clamp01(lobbyActionTimer / GameInfo.LobbyUIZoomingOutTime);
                            lobbyZoomedRatio = (Toolkit.GetSmoothRatio(timeRatio) * (0.0f - lobbyZoomedRatio0)) + lobbyZoomedRatio0;
                            // Paging only resumes after the given share of the zoom-out time has
                            // passed.
                            if (timeRatio >= GameInfo.LobbyUIZoomingOutPagingRatio)
                            {
                                ProcessLobbyPaging(time);
                            }

                            // The package contents fade out over
                            // LobbyUIZoomedAppearanceHidingTime, clamped at 0.
                            lobbyZoomedAppearance -= time / GameInfo.LobbyUIZoomedAppearanceHidingTime;
                            if (lobbyZoomedAppearance < 0.0f)
                            {
                                lobbyZoomedAppearance = 0.0f;
                            }
                            // The zoom-out completes only when the time has run out, the fade is
                            // done, and any selected panel has finished disappearing. Then the
                            // zoom state is reset, the shop is cleared in every case, sprite
                            // textures are flushed, and the state returns to Standby.
                            if (timeRatio >= 1.0f && lobbyZoomedAppearance <= 0.0f &&
                                (IsCompleteSelected() == false || IsCompleteDisappeared() == true) &&
                                (IsShopSelected() == false || IsShopDisappeared() == true) &&
                                (IsRateSelected() == false || IsRateDisappeared() == true))
                            {
                                lobbyZoomedRatio = 0.0f;
                                lobbyZoomedPackage = null;
                                lobbyZoomedForShopping = false;
                                lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
                                ClearShop();
                                AlphaJPGManager.Current.FlushTexturesFromAllSprites();
                                lobbyAction = LobbyActions.Standby;
                                break;
                            }
                        }
                        break;
                    case LobbyActions.MyPhotosBegin:
                        {
                            // With MyPhotos turned off, the flow ends at once, which still leads
                            // through Reloading.
                            if(IsMyPhotos == false)
                            {
                                lobbyAction = LobbyActions.MyPhotosEnd;
                                break;
                            }

                            // On entry, the lobby controls are hidden and the select-image prompt
                            // is shown.
                            if (transition == true)
                            {
                                if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                {
                                    xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Zooming to package:").
                                        xPrintLog(lobbyZoomedPackage.PackageInfo).
                                        xPrintLog(", offset:").xPrintLog(lobbyZoomedPackage.ScrollOffsetInLobby).
                                        xPrintLn();
                                }
                                ClearPressedInteractionsOnLobby();

                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.BackButton);
                                HideButton(Lobby.ShopButton);
                                HideButton(Lobby.BottomText);
                                HideButton(Lobby.PlayButton);
                                HideButton(Lobby.NextPage);
                                HideButton(Lobby.PrevPage);
                                HideButton(Lobby.TrophiesButton);
                                HideButton(Lobby.SettingsButton);
                                HideButton(Lobby.MyPhotosButton);
                                HideButton(Lobby.MyPhotosInsertButton);
                                ShowText(Lobby.MyPhotosInsertText, GameInfo.TextMyPhotosSelectImage);

                                if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                {
                                    xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Selecting an image for MyPhotos").xPrintLn();
                                }                                
                                ClearPressedInteractionsOnLobby();
                                ClearUIInteractions();
                            }

                            // The flow waits until the insert button reports that it is no longer
                            // visible.
                            if (IsButtonVisible(Lobby.MyPhotosInsertButton) == false)
                            {
                                lobbyAction = LobbyActions.MyPhotosHidingButtons;
                            }
                        }
                        break;
                    case LobbyActions.MyPhotosHidingButtons:
                        {
                            // A fixed quarter-second pause is measured on the state timer before
                            // the selector opens.
                            const float timeToSelect = 0.25f;
                            if (lobbyActionTimer >= timeToSelect)
                            {
                                lobbyAction = LobbyActions.MyPhotosSelecting;
                            }
                        }
                        break;
                    case LobbyActions.MyPhotosSelecting:
                        {
                            // The selector opens once on entry. Each update then polls
                            // myPhotosIsSelecting until the selection ends, and then shows the
                            // waiting text.
                            if (transition == true)
                            {
                                OpenMyPhotosSelector();
                            }
                            if (myPhotosIsSelecting == false)
                            {
                                ShowText(Lobby.MyPhotosInsertText, GameInfo.TextShopWaitingTitle);
                                lobbyAction = LobbyActions.MyPhotosInserting;
                            }
                            break;
                        }
                    case LobbyActions.MyPhotosInserting:
                        {
                            // After another quarter second, any pending media is inserted. The
                            // prompt is hidden and the flow ends whether or not anything was
                            // inserted.
                            const float timeSelections = 0.25f;
                            if (lobbyActionTimer >= timeSelections)
                            {
                                if (IsInsertingMediaIntoMyPhotos())
                                {
                                    InsertMediaIntoMyPhotos();
                                }
                                HideButton(Lobby.MyPhotosInsertText);
                                lobbyAction = LobbyActions.MyPhotosEnd;
                            }
                        }
                        break;
                    case LobbyActions.MyPhotosEnd:
                        {
                            // Ending the photo flow rebuilds the lobby through Reloading, which
                            // can restore the zoomed package through the saved continue point.
                            lobbyAction = LobbyActions.Reloading;
                        }
                        break;
                    case LobbyActions.Finishing:
                        {
                            // On entry, UI interactions are disabled, so the lobby ignores input
                            // from then on. The state then moves straight to Finished.
                            StopIdle();
                            if (transition == true)
                            {
                                if (xIsLog && (xLog & xLogs.Lobby) != 0)
                                {
                                    if (lobbyFinishing == LobbyFinishings.LevelToPlay)
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Finishing because playing a level:").
                                            xPrintLog(lobbyFinishedLevel.LevelInfo, true).
                                            xPrintLn();
                                    }
                                    else
                                    {
                                        xPrintLog(xLogs.Lobby, "ProcessLobby").xPrintLog("Finishing because:").
                                            xPrintLog(lobbyFinishing.ToString()).
                                            xPrintLn();
                                    }
                                }
                                DisableUIInteractions();
                            }
                            lobbyAction = LobbyActions.Finished;
                        }
                        break;
                    // Finished does nothing, and the loop stops because the state no longer
                    // changes. It stays until the caller passes another action.
                    case LobbyActions.Finished:
                        {

                        }
                        break;
                }
                // A pass that left the state unchanged ends the loop. Any change runs another pass
                // for the new state.
                if (last == lobbyAction)
                {
                    break;
                }
                // Following passes get zero time so that the frame's elapsed time is counted only
                // once.
                time = 0.0f;
            } while (true);

            // After the state has settled, the interactions on packages and levels advance by the
            // full frame time and the lobby is redrawn. This runs on every path except Exit.
            ProcessInteractionsOnPackagesAndLevels(delta);
            RefreshLobby();
        }
	}
}
