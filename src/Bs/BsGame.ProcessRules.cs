/*
 * Drives the trophy screen and the idle "chillout" slideshow that follows once every trophy is
 * collected, and holds the shared UI helpers for touch state, colours, rich-text tags and button
 * show/hide. ProcessTrophies is a per-call state machine over trophiesAction that can pass through
 * several states in one call. It uses ReloadTrophies, ClearTrophies and RefreshTrophies to build,
 * tear down and show the trophy sprites. The UI helpers share the uiTouch*, uiDrag* and uiButton*
 * fields with the rest of the partial class. LoadUI must run before ClearUIInteractions or
 * DisableUIInteractions, because it allocates the drag-frame arrays those methods loop over.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;
using System;

using UnityEngine.UIElements;

namespace Bs
{
    public partial class BsGame
    {
        /// <summary>
        /// Advances the trophy state machine by one call: newAction becomes the current state and
        /// time is the elapsed seconds. Each time a state changes trophiesAction, the loop runs the
        /// new state at once with actionIsNew true. For example, passing Reloading runs Reloading
        /// and then Standby's entry code in the same call. After the loop it advances the chillout
        /// zoom, package and level interactions and the trophy refresh, all with the original time.
        /// </summary>
        private void ProcessTrophies(TrophiesActions newAction, float time = 0.0f)
        {
            // Kept aside because time is set to zero whenever the state changes, while zoom and
            // interactions below still need the real frame time.
            var deltaTime = time;

            // Counts up across every call whatever the state, and is reset only when the chillout
            // begins or by a swallowed touch in ChilloutWait.
            trophiesFinishScreenTimeoutTimer += time;

            // Holds the state from before this call, so a caller passing a different action makes
            // the first pass count as new.
            var lastAction = trophiesAction;
            trophiesAction = newAction;

            // Each pass runs one state; the loop ends only when a pass leaves trophiesAction
            // unchanged, so a state that always switches away never stays current across calls.
            while (true)
            {
                var actionIsNew = false;
                // On entering a state its timer restarts at zero and this frame's time is not
                // counted, so a state's timer only measures time spent after it was entered.
                if (lastAction != trophiesAction)
                {
                    lastAction = trophiesAction;

                    trophiesActionTimer = 0;

                    time = 0;
                    actionIsNew = true;
                }
                trophiesActionTimer += time;

                switch (trophiesAction)
                {
                    // Loading does no work here and falls straight through to Off in the same
                    // call.
                    case TrophiesActions.Loading:
                        {
                            trophiesAction = TrophiesActions.Off;

                            break;
                        }
                    // Entry work only: tears down the trophy sprites, starts hiding every trophy
                    // button and stops and deactivates the completion particles.
                    case TrophiesActions.Off:
                        {
                            if (actionIsNew)
                            {
                                ClearTrophies();

                                HideButton(Trophies.TopText);
                                HideButton(Trophies.BackButton);

                                HideButton(Trophies.FinishTopText);
                                HideButton(Trophies.FinishOKText);

                                if (Trophies.FinishCompletePx != null)
                                {
                                    Trophies.FinishCompletePx.Particle.Stop();
                                    Trophies.FinishCompletePx.gameObject.SetActive(false);
                                }
                            }

                            break;
                        }
                    // Rebuilds the trophies, which also sets trophiesAreAllCollected, and then
                    // moves to Standby so its entry code sees the fresh value in this same call.
                    case TrophiesActions.Reloading:
                        {
                            trophiesFinishing = TrophiesFinishings.NotSelected;

                            ReloadTrophies();

                            trophyIsAdded = false;

                            trophiesAction = TrophiesActions.Standby;

                            break;
                        }
                    // The trophy screen itself. Entry work seeds input, shows either the normal or
                    // the all-collected texts, colours and particles, and plays the finish sound.
                    // Every call after that it keeps music running and polls the Back and OK
                    // buttons.
                    case TrophiesActions.Standby:
                        {
                            // Runs every call, not only on entry, so the all-collected screen
                            // keeps calling StopIdle for as long as it is shown.
                            if (trophiesAreAllCollected) StopIdle();

                            if (actionIsNew)
                            {
                                // Seeds the touch state from the current touch so a finger already
                                // down when the screen appears is not read as a new press.
                                ClearUIInteractions();

                                if (trophiesAreAllCollected)
                                {
                                    ShowText(Trophies.FinishTopText, GameInfo.TextTrophiesFinishTop);
                                    ShowText(Trophies.FinishOKText, GameInfo.TextTrophiesFinishOK);

                                    HideButton(Trophies.TopText);
                                }
                                else
                                {
                                    ShowText(Trophies.TopText, GameInfo.TextTrophies);

                                    HideButton(Trophies.FinishTopText);
                                    HideButton(Trophies.FinishOKText);
                                }

                                // The all-collected background colour goes with the all-collected
                                // texts chosen just above.
                                if (Trophies.BGSprite)
                                {
                                    Trophies.BGSprite.Color = trophiesAreAllCollected ? GameInfo.UIBackgroundCompleteColor : GameInfo.UIBackgroundColor;
                                }

                                RefreshTrophies();

                                if (Trophies.FinishCompletePx)
                                {
                                    if (trophiesAreAllCollected)
                                    {
                                        Trophies.FinishCompletePx.gameObject.SetActive(true);
                                        Trophies.FinishCompletePx.Particle.Play();
                                    }
                                    else
                                    {
                                        Trophies.FinishCompletePx.Particle.Stop();
                                        Trophies.FinishCompletePx.gameObject.SetActive(false);
                                    }
                                }

                                // The game music is stopped before the finish sound plays, and the
                                // check below stops it from being restarted while this screen
                                // shows.
                                if (trophiesAreAllCollected && GameInfo.SoundTrophiesFinish)
                                {
                                    StopMusic(true);
                                    PlaySound(GameInfo.SoundTrophiesFinish);
                                }

                                ShowButton(Trophies.BackButton);
                            }

                            // The next game track is queued only when no finish sound took over
                            // the music on entry.
                            if (!trophiesAreAllCollected
                                || !GameInfo.SoundTrophiesFinish)
                            {
                                PlayNextGameMusicIfCurrentIsFinished();
                            }

                            // With interactions disabled, button presses are cleared each call so
                            // none are kept and acted on once interactions come back.
                            if (!IsUIInteractions)
                            {
                                ClearUIButtonInteractions();
                            }
                            else if (IsButtonPressedOnce(Trophies.BackButton))
                            {
                                ClearButtonInteractedOnce(Trophies.BackButton);

                                StopIdle();

                                // Prefs are saved before leaving by either button, so what changed
                                // on this screen is stored before the next state runs.
                                BsPersistenceGlobals.CurrentPrefs.Save();

                                trophiesFinishing = TrophiesFinishings.Lobby;
                                trophiesAction = TrophiesActions.Finishing;
                            }
                            else if (IsButtonPressedOnce(Trophies.FinishOKText))
                            {
                                ClearButtonInteractedOnce(Trophies.FinishOKText);

                                StopIdle();

                                BsPersistenceGlobals.CurrentPrefs.Save();

                                // OK is shown only when every trophy is collected, so this path
                                // into the chillout slideshow starts from the all-collected
                                // screen.
                                trophiesAction = TrophiesActions.ChilloutBegin;
                            }

                            break;
                        }
                    // Locks input on entry and goes straight to Finished with trophiesFinishing
                    // set to Lobby, which is where the caller learns the screen is done.
                    case TrophiesActions.Finishing:
                        {
                            StopIdle();

                            if (actionIsNew)
                            {
                                DisableUIInteractions();
                            }

                            trophiesAction = TrophiesActions.Finished;

                            break;
                        }
                    // Terminal state: it changes nothing, so the machine stays here until a caller
                    // passes another action.
                    case TrophiesActions.Finished:
                        {
                            if (actionIsNew)
                            {
                            }

                            break;
                        }
                    // Fades to black at half speed. The break inside the Fader block leaves the
                    // switch with the state unchanged, so the loop stops and the same state runs
                    // again next call until the fade completes. Without a Fader it goes on at
                    // once.
                    case TrophiesActions.ChilloutBegin:
                        {
                            if (Fader != null)
                            {
                                StopIdle();

                                if (actionIsNew)
                                {
                                    Fader.TimeScale = 0.5f;
                                    Fader.Color = Color.black;
                                    Fader.IsOut = true;
                                }
                                // This break exits the switch, not a loop, so the code below runs
                                // only once the screen is fully black.
                                if (!Fader.IsFadedOut) break;
                            }

                            ClearTrophies();

                            if (!String.IsNullOrEmpty(GameInfo.MusicTrophiesFinishWait))
                            {
                                PlayMusic(GameInfo.MusicTrophiesFinishWait);
                            }

                            // Restarts the idle timer that ChilloutWait compares with the screen
                            // sleep timeout.
                            trophiesFinishScreenTimeoutTimer = 0;

                            trophiesAction = TrophiesActions.ChilloutLoadNext;

                            break;
                        }
                    // Fades out the current chillout map before the next one is loaded. It uses
                    // the same wait-for-fade pattern as ChilloutBegin.
                    case TrophiesActions.ChilloutFadeOut:
                        {
                            if (Fader != null)
                            {
                                StopIdle();

                                if (actionIsNew)
                                {
                                    Fader.TimeScale = 0.5f;
                                    Fader.Color = Color.black;
                                    Fader.IsOut = true;
                                }
                                if (!Fader.IsFadedOut) break;
                            }

                            trophiesAction = TrophiesActions.ChilloutLoadNext;

                            break;
                        }
                    // Picks a random completed level and bakes its finished map for display. On
                    // entry, the previous finished-map sprite is deleted and memory is flushed
                    // first.
                    case TrophiesActions.ChilloutLoadNext:
                        {
                            if (actionIsNew)
                            {
                                DeleteFinishedMapColorsSprite();

                                FlushAllAndGC();
                            }

                            // Up to 20 random draws per call. If none succeeds, the state stays
                            // ChilloutLoadNext and the next call draws again, without repeating
                            // the entry cleanup.
                            var triesLeft = 20;
                            while (triesLeft > 0)
                            {
                                triesLeft--;

                                var package = Random.Range<BsPackageInfo>(LobbyInfo.Packages);
                                // Only completed packages of ordinary types qualify; MyPhotos and
                                // Subscription packages are always skipped.
                                if (package.Type == BsPackageInfo.Types.MyPhotos
                                    || package.Type == BsPackageInfo.Types.Subscription)
                                {
                                    continue;
                                }
                                if (package.State != BsPackageInfo.States.Completed)
                                {
                                    continue;
                                }

                                var level = Random.Range<BsLevelInfo>(package.Levels);
                                if (level.State != BsLevelInfo.States.Completed)
                                {
                                    continue;
                                }

                                if (!level.MapPrefab)
                                {
                                    continue;
                                }

                                CurrentLevel = level;
                                LoadCurrentMap();

                                // A failed map load stops the draws for this call, and the state
                                // stays the same so the next call tries again.
                                if (!CurrentMap)
                                {
                                    break;
                                }

                                // Maps with a non-zero ZoomFitting are passed over, so the
                                // slideshow only shows maps whose ZoomFitting is zero.
                                if (CurrentMap.ZoomFitting != Vector2.zero)
                                {
                                    continue;
                                }

                                CurrentMap.ResetOperating();
                                CurrentMap.BuildMap_Begin();

                                MakeFinishedLevelAndMap();

                                DeleteCurrentMap();

                                ResetCameraClearByColor(BGColor);

                                // Each new map zooms the opposite way from the last one. A
                                // negative direction starts the ratio at 1 and lowers it toward 0,
                                // a positive one starts at 0 and raises it toward 1.
                                trophiesFinishZoomDirection *= -1;
                                trophiesFinishZoomRatio = trophiesFinishZoomDirection < 0 ? 1 : 0;

                                trophiesAction = TrophiesActions.ChilloutFadeIn;
                                // The wait is randomised between 0.75 and 1.6 times the configured
                                // time; with FinishWaitTime 10 it falls between 7.5 and 16
                                // seconds.
                                trophiesActionTime = Random.Range(Trophies.FinishWaitTime * 0.75f, Trophies.FinishWaitTime * 1.6f);

                                break;
                            }

                            break;
                        }
                    // Fades in from black at 0.4 speed, a little slower than the fade-outs, and
                    // then waits on the shown map.
                    case TrophiesActions.ChilloutFadeIn:
                        {
                            if (Fader != null)
                            {
                                StopIdle();

                                if (actionIsNew)
                                {
                                    Fader.TimeScale = 0.4f;
                                    Fader.Color = Color.black;
                                    Fader.IsIn = true;
                                }
                                if (!Fader.IsFadedIn) break;
                            }

                            trophiesAction = TrophiesActions.ChilloutWait;

                            break;
                        }
                    // A new touch (up last frame, down now) or, on desktop, any key asks to leave;
                    // otherwise the map is shown until its random wait time runs out.
                    case TrophiesActions.ChilloutWait:
                        {
                            if ((!uiTouch1WasDown && uiTouch1IsDown)
                                || (Globals.IsDesktop && Input.anyKeyDown))
                            {
                                // On devices whose sleep timeout is positive, a tap after a long
                                // idle only resets the idle count. A sleep timeout of 0 or less,
                                // such as the never-sleep setting, skips this check.
                                if (!Globals.IsDesktop && Screen.sleepTimeout > 0)
                                {
                                    // The threshold is half the sleep timeout or 15 seconds,
                                    // whichever is reached first. With a 60-second timeout a tap
                                    // after 15 seconds is swallowed and the timer goes to -2. A
                                    // second tap before it climbs back to 15 seconds then exits.
                                    if (trophiesFinishScreenTimeoutTimer >= Screen.sleepTimeout * 0.5f
                                        || trophiesFinishScreenTimeoutTimer >= 15f)
                                    {
                                        trophiesFinishScreenTimeoutTimer = -2;
                                        break;
                                    }
                                }

                                trophiesAction = TrophiesActions.ChilloutFinishing;
                            }
                            else if (trophiesActionTimer >= trophiesActionTime)
                            {
                                // Timed out without input: fade this map out and load another, so
                                // the slideshow cycles through random maps.
                                trophiesAction = TrophiesActions.ChilloutFadeOut;
                            }

                            break;
                        }
                    // Fades out at full speed, then hands control back with trophiesFinishing set
                    // to Lobby and input disabled.
                    case TrophiesActions.ChilloutFinishing:
                        {
                            if (Fader != null)
                            {
                                StopIdle();

                                if (actionIsNew)
                                {
                                    Fader.TimeScale = 1.0f;
                                    Fader.Color = Color.black;
                                    Fader.IsOut = true;
                                }
                                if (!Fader.IsFadedOut) break;
                            }

                            trophiesFinishing = TrophiesFinishings.Lobby;

                            DisableUIInteractions();

                            trophiesAction = TrophiesActions.ChilloutFinished;

                            break;
                        }
                    // Terminal chillout state. It only restores the normal fader speed once, after
                    // the slower fades used above.
                    case TrophiesActions.ChilloutFinished:
                        {
                            if (actionIsNew && Fader != null)
                            {
                                Fader.TimeScale = 1.0f;
                            }

                            break;
                        }
                }

                // No state change in this pass means the machine has settled for this call.
                if (lastAction == trophiesAction) break;

                time = 0;
            }

            // The zoom runs across fade-in, wait and fade-out, so each map zooms continuously for
            // the whole time it is on screen.
            if (trophiesAction == TrophiesActions.ChilloutFadeIn
                || trophiesAction == TrophiesActions.ChilloutFadeOut
                || trophiesAction == TrophiesActions.ChilloutWait)
            {
                var zoomTime = trophiesActionTime;
                if (Fader != null)
                {
                    // Adds one fade-in and one fade-out to the wait, using whatever TimeScale the
                    // fader has now. With a 10-second wait, DefaultTime 1 and TimeScale 0.5,
                    // zoomTime is 14 and each second moves the ratio by about 0.071.
                    zoomTime += 2 * Fader.DefaultTime / Fader.TimeScale;
                }

                // The ratio moves toward the end matching the direction picked in ChilloutLoadNext
                // and is clamped to 0..1.
                if (trophiesFinishZoomDirection > 0)
                {
                    trophiesFinishZoomRatio += deltaTime / zoomTime;
                    if (trophiesFinishZoomRatio >= 1)
                    {
                        trophiesFinishZoomRatio = 1;
                    }
                }
                else
                {
                    trophiesFinishZoomRatio -= deltaTime / zoomTime;
                    if (trophiesFinishZoomRatio <= 0)
                    {
                        trophiesFinishZoomRatio = 0;
                    }
                }

                // Applied every call in these states, including calls where nothing else changed.
                ProcessFinishedMapZoom(trophiesFinishZoomRatio);
            }

            // Runs on every call whatever the state, with the real frame time.
            ProcessInteractionsOnPackagesAndLevels(deltaTime);

            RefreshTrophies();
        }
        /// <summary>
        /// Trophies are shown only in Standby, Finishing, Finished and ChilloutBegin; ChilloutBegin
        /// is not in this list, so the trophies stay up while its fade-out plays. Every other state
        /// hides them.
        /// </summary>
        private bool IsTrophiesVisible()
        {
            if (trophiesAction == TrophiesActions.Loading
                || trophiesAction == TrophiesActions.Off
                || trophiesAction == TrophiesActions.Reloading
                || trophiesAction == TrophiesActions.ChilloutFadeIn
                || trophiesAction == TrophiesActions.ChilloutLoadNext
                || trophiesAction == TrophiesActions.ChilloutFadeOut
                || trophiesAction == TrophiesActions.ChilloutWait
                || trophiesAction == TrophiesActions.ChilloutFinishing
                || trophiesAction == TrophiesActions.ChilloutFinished
                )
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Rebuilds one trophy sprite per configured place from its package's trophy prefab,
        /// showing the filled or empty look by completion. Sets trophiesAreAllCollected and sizes
        /// the completion particles to the screen.
        /// </summary>
        private void ReloadTrophies()
        {
            if (trophyPlaces == null) return;

            ClearTrophies();

            // Starts true and is cleared by the first incomplete package. Places skipped by the
            // checks below do not count, so a layout with no usable place reports all collected.
            trophiesAreAllCollected = true;

            foreach (var place in trophyPlaces)
            {
                if (String.IsNullOrEmpty(place.PackageID)) continue;
                if (!place.Sprite) continue;

                var package = LobbyInfo.GetPackage(place.PackageID);
                if (!package) continue;
                if (!package.Trophy) continue;

                if (!package.Trophy.ContainerSprite) continue;

                // A trophy counts as collected only when its package state is Completed.
                var isCollected = package.State == BsPackageInfo.States.Completed;
                if (!isCollected) trophiesAreAllCollected = false;

                // The prefab is created under the place's sprite. The base, shadow and empty parts
                // are then found by name inside that new copy and toggled: base and shadow show
                // when collected, empty shows when not.
                place.ContainerSprite = package.Trophy.ContainerSprite.InstantiateAndLoad<AnySprite>(place.Sprite.transform, false, false);
                if (package.Trophy.BaseSprite)
                {
                    place.BaseSprite = place.ContainerSprite.transform.FindChild<AnySprite>(package.Trophy.BaseSprite.name, true, false);
                    place.BaseSprite.gameObject.SetActive(isCollected);
                }
                if (package.Trophy.ShadowSprite)
                {
                    place.ShadowSprite = place.ContainerSprite.transform.FindChild<AnySprite>(package.Trophy.ShadowSprite.name, true, false);
                    place.ShadowSprite.gameObject.SetActive(isCollected);
                    place.ShadowSprite.Color = GameInfo.TrophiesShadowColor;
                }
                if (package.Trophy.EmptySprite)
                {
                    place.EmptySprite = place.ContainerSprite.transform.FindChild<AnySprite>(package.Trophy.EmptySprite.name, true, false);
                    place.EmptySprite.gameObject.SetActive(!isCollected);
                    place.EmptySprite.Color = GameInfo.TrophiesEmptyColor;
                }
            }

            // The particle object is activated only while its shapes are resized and deactivated
            // again afterwards; Standby's entry code turns it on when it is wanted.
            if (Trophies.FinishCompletePx)
            {
                Trophies.FinishCompletePx.gameObject.SetActive(true);

                var cam = BsGlobals.Current.MainCamera as OrthoCamera;
                if (cam)
                {
                    var viewRect = cam.GetViewRectOfFullScreen();

                    foreach (var px in trophiesFinishEffectPxs)
                    {
                        // Particle system modules are accessors onto the system, so setting scale
                        // on this local copy changes the particle system itself.
                        var shape = px.Particle.shape;

                        if (     shape.shapeType == ParticleSystemShapeType.Box
                                 || shape.shapeType == ParticleSystemShapeType.Rectangle
                                 || shape.shapeType == ParticleSystemShapeType.MeshRenderer
                                 || shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer
                            )
                        {
                            // Only area-style shapes are stretched. The border is subtracted once
                            // from each size, so a 10 by 18 view with border 1 gives a 9 by 17
                            // emitter, and the shape's depth is kept.
                            shape.scale = new Vector3(viewRect.width - Lobby.PackageComplete.EffectBorderToScreen,
                                viewRect.height - Lobby.PackageComplete.EffectBorderToScreen,
                                shape.scale.z);
                        }
                    }
                }

                Trophies.FinishCompletePx.gameObject.SetActive(false);
            }

        }
        /// <summary>
        /// Destroys every place's trophy copy and clears the references to its parts, which were
        /// found inside that copy. It also marks trophies as not all collected and stops the
        /// completion particles without deactivating them.
        /// </summary>
        private void ClearTrophies()
        {
            if (trophyPlaces == null) return;

            trophiesAreAllCollected = false;

            foreach (var place in trophyPlaces)
            {
                if (place.ContainerSprite)
                {
                    // Stores Toolkit.Destroy's return value back into ContainerSprite; the three
                    // part references are nulled by hand because they point into the same copy.
                    place.ContainerSprite = Toolkit.Destroy<AnySprite>(place.ContainerSprite);

                    place.BaseSprite = null;
                    place.ShadowSprite = null;
                    place.EmptySprite = null;
                }
            }

            // Stopped but left active; the Off state and Standby's entry code decide whether the
            // object stays on.
            if (Trophies.FinishCompletePx)
            {
                Trophies.FinishCompletePx.Particle.Stop();
            }
        }
        /// <summary>
        /// Syncs the trophy container's active state with IsTrophiesVisible, then, outside Off and
        /// Loading, resets the colour-by-speed gradient of each effect particle to plain white.
        /// </summary>
        private void RefreshTrophies()
        {
            if (!Trophies.ContainerSprite) return;

            Trophies.ContainerSprite.gameObject.SetActive(IsTrophiesVisible());

            // Off and Loading only need the container hidden, so the particle work is skipped.
            if (trophiesAction == TrophiesActions.Off
                || trophiesAction == TrophiesActions.Loading)
            {
                return;
            }

            if (Trophies.FinishCompletePx)
            {
                foreach (var px in trophiesFinishEffectPxs)
                {
                    // Only runs when FinishCompletePx is set, even though the loop goes over
                    // trophiesFinishEffectPxs.
                    var colorBySpeed = px.Particle.colorBySpeed;

                    colorBySpeed.color = new ParticleSystem.MinMaxGradient(Color.white);
                }
            }

        }
        /// <summary>
        /// Resets all touch and drag state to zero and empties the tag and number lookups. It
        /// allocates both drag-frame arrays with GameInfo.ControlDragFrameNumber entries, so they
        /// always have the same length, which the clearing loops elsewhere rely on.
        /// </summary>
        private void LoadUI()
        {
            uiIsInteracting = false;

            uiTouch1IsDown = uiTouch1WasDown = false;
            uiTouch1Pos = uiTouch1LastPos = Vector2.zero;
            uiTouch1WasPressedDownInDragRect = false;
            uiTouch1IsOnScreen = false;

            uiTouch2IsDown = uiTouch2WasDown = false;
            uiTouch2Pos = uiTouch2LastPos = Vector2.zero;

            uiDragRect = new Rect();
            uiDragFrameMoves = new Vector2[GameInfo.ControlDragFrameNumber];
            uiDragFrameTimes = new float[GameInfo.ControlDragFrameNumber];
            uiDragFrameIndex = 0;
            uiDragSpeed = Vector2.zero;
            uiDragLastMovement = Vector2.zero;

            uiTextsByFormatingTags.Clear();
            uiNumbersByID.Clear();
        }
        /// <summary>
        /// Seeds touch state from the main camera so a finger already down is treated as held
        /// rather than newly pressed. It recomputes the drag rectangle, empties drag history and
        /// clears every button's press. Without an OrthoCamera it returns before changing anything.
        /// </summary>
        private void ClearUIInteractions()
        {
            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "ClearUIInteractions").xPrintLn();
            }

            var cam = Globals.Current.MainCamera as OrthoCamera;
            if (!cam) return;

            // Setting the current and last values alike makes a new-press check (was up, now down)
            // false for a touch that is already down.
            uiTouch1IsDown = uiTouch1WasDown = cam.Touch1IsDown;
            uiTouch1Pos = uiTouch1LastPos = (Vector2) cam.TouchToWorldPoint(cam.Touch1Pos);
            // On mobile, a finger that is up gets the configured GameInfo.Mobile_TouchPosWhileUp
            // instead of the camera's stale position.
            if (Globals.IsMobile && !cam.Touch1IsDown)
            {
                uiTouch1Pos = uiTouch1LastPos = GameInfo.Mobile_TouchPosWhileUp;
            }
            uiTouch1WasPressedDownInDragRect = false;
            uiTouch1IsOnScreen = false;

            uiTouch2IsDown = uiTouch2WasDown = cam.Touch2IsDown;
            uiTouch2Pos = uiTouch2LastPos = (Vector2) cam.TouchToWorldPoint(cam.Touch2Pos);
            if (Globals.IsMobile && !cam.Touch2IsDown)
            {
                uiTouch2Pos = uiTouch2LastPos = GameInfo.Mobile_TouchPosWhileUp;
            }

            // The drag area is the safe area shrunk by the border on every side; a 10-unit-wide
            // area with border 0.5 becomes x + 0.5 and width 9.
            uiDragRect = cam.GetViewRectOfSafeArea();
            if (GameInfo.UIDragRectBorderToScreen > 0)
            {
                uiDragRect.x += GameInfo.UIDragRectBorderToScreen;
                uiDragRect.y += GameInfo.UIDragRectBorderToScreen;
                uiDragRect.width -= GameInfo.UIDragRectBorderToScreen * 2;
                uiDragRect.height -= GameInfo.UIDragRectBorderToScreen * 2;
            }

            for (var i = 0; i < uiDragFrameMoves.Length; i++)
            {
                uiDragFrameMoves[i] = Vector2.zero;
                uiDragFrameTimes[i] = 0;
            }
            uiDragFrameIndex = 0;
            uiDragSpeed = Vector2.zero;
            uiDragLastMovement = Vector2.zero;

            // Button press flags are cleared last, after touch state is seeded, so no press is
            // carried into the next check.
            ClearUIButtonInteractions();
        }
        /// <summary>
        /// Clears the press flag on every registered button in mButtons.
        /// </summary>
        private void ClearUIButtonInteractions()
        {
            foreach (var button in mButtons)
            {
                ClearButtonInteractedOnce(button);
            }
        }
        public bool IsUIInteractions
        {
            get { return uiIsInteracting; }
        }
        /// <summary>
        /// Does nothing if interactions are already on. Otherwise it seeds touch state before
        /// ProcessUI runs, so a touch held during the switch does not count as a press.
        /// </summary>
        private void EnableUIInteractions()
        {
            if (uiIsInteracting) return;
            uiIsInteracting = true;

            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "EnableUIInteractions").xPrintLn();
            }

            ClearUIInteractions();
            ProcessUI();
        }
        /// <summary>
        /// Does nothing if already off. Otherwise it zeroes touch and drag state without reading
        /// the camera, then lets ProcessUI see the new state.
        /// </summary>
        private void DisableUIInteractions()
        {
            if (!uiIsInteracting) return;
            uiIsInteracting = false;

            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "DisableUIInteractions").xPrintLn();
            }

            // uiTouch1IsOnScreen is not reset here, unlike in LoadUI and ClearUIInteractions.
            uiTouch1IsDown = uiTouch1WasDown = false;
            uiTouch1Pos = uiTouch1LastPos = Vector2.zero;
            uiTouch1WasPressedDownInDragRect = false;

            uiTouch2IsDown = uiTouch2WasDown = false;
            uiTouch2Pos = uiTouch2LastPos = Vector2.zero;

            for (var i = 0; i < uiDragFrameMoves.Length; i++)
            {
                uiDragFrameMoves[i] = Vector2.zero;
                uiDragFrameTimes[i] = 0;
            }
            uiDragFrameIndex = 0;
            uiDragSpeed = Vector2.zero;
            uiDragLastMovement = Vector2.zero;

            ProcessUI();
        }
        /// <summary>
        /// Takes button colours and material from the current map for the given completion state,
        /// or from GameInfo when no map is loaded. It then rebuilds the tag strings and recolours
        /// every button, in that order.
        /// </summary>
        private void SetUIColorsByControl(bool isCompleted)
        {
            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "SetUIColorsByControl").xPrintLn();
            }

            // The map supplies all seven values, including the shadow colour, and each call passes
            // isCompleted through.
            if (CurrentMap)
            {
                uiButtonMaterial = CurrentMap.GetCursorMaterial(isCompleted);
                uiButtonNormalColor = CurrentMap.GetCursorColor(isCompleted);
                uiButtonSelectionColor = CurrentMap.GetSelectionColor(isCompleted);
                uiButtonReadyColor = CurrentMap.GetReadyColor(isCompleted);
                uiButtonTextColor = CurrentMap.GetTextColor(isCompleted);
                uiButtonTextBGColor = CurrentMap.GetTextBGColor(isCompleted);
                uiButtonShadowColor = CurrentMap.GetShadowColor(isCompleted);
            }
            else
            {
                uiButtonMaterial = GameInfo.UIMaterial;
                uiButtonNormalColor = GameInfo.UINormalColor;
                uiButtonSelectionColor = GameInfo.UISelectionColor;
                uiButtonReadyColor = GameInfo.UIReadyColor;
                uiButtonTextColor = GameInfo.UITextColor;
                uiButtonTextBGColor = GameInfo.UITextBGColor;
                uiButtonShadowColor = GameInfo.UIShadowColor;
            }

            RefreshUITextFormating();
            RefreshUIColors();
        }
        /// <summary>
        /// Takes button colours and material from GameInfo whether or not a map is loaded, then
        /// rebuilds the tag strings and recolours all buttons.
        /// </summary>
        private void SetUIColors()
        {
            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "SetUIColors").xPrintLn();
            }

            uiButtonMaterial = GameInfo.UIMaterial;
            uiButtonNormalColor = GameInfo.UINormalColor;
            uiButtonSelectionColor = GameInfo.UISelectionColor;
            uiButtonReadyColor = GameInfo.UIReadyColor;
            uiButtonTextColor = GameInfo.UITextColor;
            uiButtonTextBGColor = GameInfo.UITextBGColor;

            RefreshUITextFormating();
            RefreshUIColors();
        }
        /// <summary>
        /// Maps each asterisk tag to the opening rich-text tag for its colour, so it must run after
        /// the uiButton colour fields are set. ToHtmlStringRGBA gives eight hex digits, so opaque
        /// white becomes "&lt;color=#FFFFFFFF&gt;".
        /// </summary>
        private void RefreshUITextFormating()
        {
            // Only opening tags are stored; these entries hold no closing tag.
            uiTextsByFormatingTags["*normal"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(uiButtonNormalColor) + ">";
            uiTextsByFormatingTags["*selection"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(uiButtonSelectionColor) + ">";
            uiTextsByFormatingTags["*ready"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(uiButtonReadyColor) + ">";
            uiTextsByFormatingTags["*text"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(uiButtonTextColor) + ">";
            uiTextsByFormatingTags["*shadow"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(uiButtonShadowColor) + ">";
            // Both *black and *strong map to bold rather than to a colour.
            uiTextsByFormatingTags["*black"] = "<b>";
            uiTextsByFormatingTags["*strong"] = "<b>";
            uiTextsByFormatingTags["*highlight"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(GameInfo.UIHighlightColor) + ">";
            uiTextsByFormatingTags["*green"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(GameInfo.UIGreenColor) + ">";
            uiTextsByFormatingTags["*red"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(GameInfo.UIRedColor) + ">";
            uiTextsByFormatingTags["*blue"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(GameInfo.UIBlueColor) + ">";
        }
        /// <summary>
        /// Applies the current button colours to one button; null buttons are skipped.
        /// </summary>
        private void RefreshUIColors(BsButton button)
        {
            if (!button) return;

            button.SetColor(uiButtonNormalColor, uiButtonMaterial);
            button.SetShadowColor(uiButtonShadowColor);

            // Text buttons also get the text and text-background colours, which plain buttons have
            // no use for.
            if (button is BsTextButton textButton)
            {
                textButton.SetTextColor(uiButtonTextColor, uiButtonTextBGColor);
            }
        }
        private void RefreshUIColors()
        {
            foreach (var button in mButtons)
            {
                RefreshUIColors(button);
            }
        }
        /// <summary>
        /// Registers a button, loads its component, refreshes it and colours it, then adds its info
        /// text the same way through this same method. It starts the button on its ActionFirst, or
        /// on Off when ActionFirst is NotUI.
        /// </summary>
        private void AddButtonToUI(BsButton button, bool isGameButton = false)
        {
            if (xIsLog && (xLog & xLogs.Control) != 0)
            {
                xPrintLog(xLogs.Control, "AddButtonToUI").xPrintLog(" button:").xPrintLog(button).xPrintLn();
            }

            // The log call above runs before this check, so a null button is still logged.
            if (!button) return;

            // The guard rejects any button whose Action is anything but NotUI.
            if (button.Action != BsButton.Actions.NotUI) return;

            button.LoadComponent();

            mButtons.Add(button);

            button.RefreshButton();

            RefreshUIColors(button);

            // The info text goes through the same checks, so it is only added if its own Action is
            // NotUI.
            if (button.InfoText)
            {
                AddButtonToUI(button.InfoText);
            }

            // Without a real first action the button starts Off, so a newly added button is hidden
            // until ShowButton is called.
            if (button.ActionFirst != BsButton.Actions.NotUI)
            {
                ProcessButton(button, button.ActionFirst);
            }
            else
            {
                ProcessButton(button, BsButton.Actions.Off);
            }
        }
        /// <summary>
        /// Anything but Off counts as visible, including Appearing, Disappearing and NotUI; a null
        /// button is not visible.
        /// </summary>
        private bool IsButtonVisible(BsButton button)
        {
            if (!button) return false;

            if (button.Action == BsButton.Actions.Off) return false;

            return true;
        }
        /// <summary>
        /// True only once a button has fully appeared: Off, Disappearing, NotUI and Appearing are
        /// all excluded.
        /// </summary>
        private bool IsButtonFullVisible(BsButton button)
        {
            if (!button) return false;

            if (button.Action == BsButton.Actions.Off
                || button.Action == BsButton.Actions.Disappearing
                || button.Action == BsButton.Actions.NotUI
                || button.Action == BsButton.Actions.Appearing
                ) return false;

            return true;
        }
        /// <summary>
        /// True when the button's key, or any of its extra keys, went down this frame. KeyCode.None
        /// entries are ignored.
        /// </summary>
        private bool IsButtonKey(BsButton button)
        {
            if (!button) return false;

            // Key shortcuts only apply on desktop; on other platforms this always returns false.
            if (!Globals.IsDesktop) return false;

            if (button.key != KeyCode.None && Input.GetKeyDown(button.key))
            {
                return true;
            }
            // Extra keys are checked in order and the first one found down wins.
            if (button.moreKeys.Length > 0)
            {
                for (int i = 0; i < button.moreKeys.Length; i++)
                {
                    if (button.moreKeys[i] == KeyCode.None) continue;
                    if (Input.GetKeyDown(button.moreKeys[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Starts the appear animation only from Off or Disappearing. A button that is already
        /// shown or appearing is left alone, so repeated calls do not restart it.
        /// </summary>
        private void ShowButton(BsButton button)
        {
            if (!button) return;

            // A button caught mid-disappear is turned around to Appearing straight away.
            if (button.Action == BsButton.Actions.Disappearing
                 || button.Action == BsButton.Actions.Off)
            {
                if (xIsLog && (xLog & xLogs.Control) != 0)
                {
                    xPrintLog(xLogs.Control, "ShowButton").xPrintLog(" button:").xPrintLog(button).xPrintLn();
                }

                ProcessButton(button, BsButton.Actions.Appearing);
            }
        }
        /// <summary>
        /// Starts the disappear animation from any state except Disappearing or Off, so repeated
        /// calls do nothing once hiding has begun.
        /// </summary>
        private void HideButton(BsButton button)
        {
            if (!button) return;

            if (button.Action != BsButton.Actions.Disappearing 
                 && button.Action != BsButton.Actions.Off)
            {
                if (xIsLog && (xLog & xLogs.Control) != 0)
                {
                    xPrintLog(xLogs.Control, "HideButton").xPrintLog(" button:").xPrintLog(button).xPrintLn();
                }

                ProcessButton(button, BsButton.Actions.Disappearing);
            }
        }
        /// <summary>
        /// Switches the button to Off straight away, without the disappear step that HideButton
        /// uses.
        /// </summary>
        private void OffButton(BsButton button)
        {
            if (!button) return;

            if (button.Action != BsButton.Actions.Off)
            {
                if (xIsLog && (xLog & xLogs.Control) != 0)
                {
                    xPrintLog(xLogs.Control, "OffButton").xPrintLog(" button:").xPrintLog(button).xPrintLn();
                }

                ProcessButton(button, BsButton.Actions.Off);
            }
        }
        /// <summary>
        /// Picks one text at random from the array and shows it. A null or empty array leaves the
        /// button as it is instead of hiding it.
        /// </summary>
        private void ShowText(BsTextButton button, string[] texts)
        {
            if (!button || texts == null) return;
            if (texts.Length <= 0) return;
            ShowText(button, FormatUIText(Random.Range<string>(texts)));
        }
        /// <summary>
        /// Shows the formatted text on the button, or hides the button when the text is null or
        /// empty before or after formatting.
        /// </summary>
        private void ShowText(BsTextButton button, string text)
        {
            if (!button) return;
            if (String.IsNullOrEmpty(text)) 
            { 
                HideButton(button); 

                return;
            }

            text = FormatUIText(text);

            // Logged only when the text actually changes, so repeated calls with the same text
            // stay quiet.
            if (xIsLog && (xLog & xLogs.Control) != 0
                && button.Text != text)
            {
                xPrintLog(xLogs.Control, "ShowText").xPrintLog(" button:").xPrintLog(button).xPrintLog(", text:").xPrintLog(text).xPrintLn();
            }

            // Formatting can reduce a non-empty text to nothing, and that case also hides the
            // button.
            if (String.IsNullOrEmpty(text))
            {
                HideButton(button);

                return;
            }

            button.Text = text;

            ShowButton(button);
        }
        /// <summary>
        /// Leaves the button's text to CleanText; a null button is skipped.
        /// </summary>
        private void RefreshText(BsTextButton button)
        {
            if (!button) return;
            button.CleanText();
        }
        /// <summary>
        /// A null button counts as off, and so does a button whose Action is Off.
        /// </summary>
        private bool IsButtonOff(BsButton button)
        {
            if (!button) return true;

            if (button.Action == BsButton.Actions.Off)
            {
                return true;
            }

            return false;
        }
    }
}
