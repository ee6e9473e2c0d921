/*
 * Builds, lays out, tears down and hit-tests the lobby: a horizontal strip of package sprites,
 * each holding a grid of level icons. ReloadPackagesAndLevelsIntoLobby first deletes the old
 * objects. It then creates one sprite per package placed in the lobby and one icon per level, lays
 * them out, scrolls to the current package and calls RefreshLobby.
 * RefreshPackagesAndLevelsIntoLobby recomputes the same spacing and grid positions on the existing
 * objects and rescales the scroll offset to the new range. The touch queries measure uiTouch1Pos
 * against those sprites, and the centering checks compare each package's ScrollOffsetInLobby with
 * the live or paging offset, all through the shared lobbyPackages array and offset fields.
 */
using System;
using Union.Visuals;
using Union.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Bs {

public partial class BsGame {
    /// <summary>
    /// The lobby counts as visible in every action except the default value, Off and Reloading.
    /// </summary>
    bool IsLobbyVisible() {
        if (lobbyAction == default(LobbyActions) || lobbyAction == LobbyActions.Off || lobbyAction == LobbyActions.Reloading)
            return false;

        return true;
    }

    /// <summary>
    /// Re-lays out packages and levels that already exist, without creating or destroying anything;
    /// it returns early when there is no container sprite or the main camera is not an OrthoCamera.
    /// </summary>
    void RefreshPackagesAndLevelsIntoLobby() {
        if (Lobby.ContainerSprite == null)
            return;

        OrthoCamera camera = Globals.Current.MainCamera as OrthoCamera;
        if (camera == null)
            return;

        Rect viewRect = camera.GetViewRectOfFullScreen();
        float aspectRatio = viewRect.width / viewRect.height;

        // The view width is split into one centre slot plus PackagesOnSide slots on each side,
        // then scaled; for example a width of 20 with PackagesOnSide 2 gives 20 / 5 = 4, and a
        // ratio of 1 keeps 4 units between packages.
        lobbyPackageDistance = viewRect.width / (1 + 2 * Lobby.PackagesOnSide) * Lobby.PackageDistanceRatio;

        // The old scroll range is captured before min and max are overwritten, so the current
        // offset can be rescaled to the new range below.
        float lobbyPackagesOffsetDistance = lobbyPackagesOffsetMaxX - lobbyPackagesOffsetMinX;
        lobbyPackagesOffsetMinX = 0.0f;
        // The maximum offset is the scroll position of the last package; with zero or one package
        // it comes out at or below zero and is clamped to the minimum.
        lobbyPackagesOffsetMaxX = (lobbyPackages.Length - 1) * lobbyPackageDistance;
        if (lobbyPackagesOffsetMaxX < lobbyPackagesOffsetMinX)
            lobbyPackagesOffsetMaxX = lobbyPackagesOffsetMinX;

        // With no previous range the offset resets to the minimum; otherwise it keeps its relative
        // place, which works because the minimum is 0: an old range of 8, a new range of 12 and an
        // offset of 4 give 4 * 12 / 8 = 6.
        if (lobbyPackagesOffsetDistance <= 0.0f)
            lobbyPackagesOffset = lobbyPackagesOffsetMinX;
        else
            lobbyPackagesOffset *= (lobbyPackagesOffsetMaxX - lobbyPackagesOffsetMinX) / (lobbyPackagesOffsetDistance);

        // The paging target and speed are reset together with the new spacing, so no paging motion
        // carries over values computed with the old distance.
        lobbyPackagesOffsetToPage = -1f;
        lobbyPackagesOffsetToPageSpeed = 0f;

        int n = 0;
        Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);

        // Packages are placed left to right, one lobbyPackageDistance apart, starting at
        // PackagesOffsetInLobby, and each package's scroll offset is its own x step clamped into
        // the valid range.
        foreach (BsLobbyPackage package in lobbyPackages) {
            package.PosInLobby = Lobby.PackagesOffsetInLobby + position;
            package.Sprite.transform.localPosition = package.PosInLobby;

            package.ScrollOffsetInLobby = Mathf.Clamp(n * lobbyPackageDistance, lobbyPackagesOffsetMinX, lobbyPackagesOffsetMaxX);

            position.x += lobbyPackageDistance;
            n++;
        }

        // Each package's levels are laid out as rows of icons, using the same grid rules as the
        // reload.
        foreach (BsLobbyPackage package in lobbyPackages) {
            int n2 = package.PackageInfo.Levels.Length;
            int packageLines = 0;
            int packageLineMax = 0;
            bool packageLinesUseT = false;
            // A table entry for a level count is read as icons-per-row * 100 + row count; for
            // example 304 means 3 icons per row in 4 rows. A negative entry also marks the top and
            // bottom rows as sized separately.
            if (n2 < lobbyPackageDimensionsByLevelNumber.Length) {
                int packageDim = lobbyPackageDimensionsByLevelNumber[n2];
                if (packageDim < 0) {
                    packageDim = -packageDim;
                    packageLinesUseT = true;
                }
                packageLines = packageDim / 100;
                packageLineMax = packageDim % 100;
            }
            // When there is no table entry or its grid holds fewer than n2 levels, LevelLinesMax
            // rows are used with enough icons per row to fit everything; for example 10 levels
            // with 4 rows gives (10 + 3) / 4 = 3 per row.
            if (packageLines * packageLineMax < n2) {
                packageLines = (n2 + Lobby.LevelLinesMax - 1) / Lobby.LevelLinesMax;
                packageLineMax = Lobby.LevelLinesMax;
            }

            int packageLinesT = packageLines;
            int packageLinesB = packageLines;
            if (packageLinesUseT) {
                // With split rows, the middle rows hold packageLines each, and the top row gets
                // half of what remains; for example 10 levels with 3 per row in 3 rows leaves 10 -
                // 3 = 7, so the top row gets 3.
                packageLinesT = (n2 - packageLines * (packageLineMax - 2)) / 2;
                if (packageLinesT <= 0)
                    packageLinesT = packageLines;
            }
            // The bottom row takes whatever the other rows leave: 10 - 3 - 3 = 4 in the split
            // example, or 10 - 3 * 3 = 1 for 3 per row in 4 rows. When that comes out zero or
            // less, it falls back to a full row.
            packageLinesB = n2 - packageLinesT - packageLines * (packageLineMax - 2);
            if (packageLinesB <= 0)
                packageLinesB = packageLines;

            Vector2 distance = Lobby.LevelDistance;
            Vector2 iconSize = Lobby.LevelIconSize;
            // On screens narrower than LevelScreenAspect, both spacing and icon size shrink by the
            // aspect ratio; an aspect of 1.5 against 2.0 scales them by 0.75.
            if (aspectRatio < Lobby.LevelScreenAspect) {
                float ratio = aspectRatio / Lobby.LevelScreenAspect;

                distance *= ratio;
                iconSize *= ratio;
            }

            // Levels are consumed in order, row by row from the top and left to right within a
            // row, and both loops stop once every level has a place.
            int ilevel = 0;
            for (int iline = 0; iline < packageLineMax; iline++) {
                if (ilevel >= package.Levels.Length)
                    break;

                int pl;
                if (iline == 0)
                    pl = packageLinesT;
                else if (iline == packageLineMax - 1)
                    pl = packageLinesB;
                else
                    pl = packageLines;

                Vector2 posBase;
                // Each row is centred horizontally, so 3 icons 2 units apart sit at -2, 0 and 2;
                // rows are centred vertically with row 0 at the top.
                posBase.x = -((pl - 1) / 2.0f) * distance.x;
                posBase.y = ((packageLineMax - 1) / 2.0f) * distance.y - iline * distance.y;
                for (int ipos = 0; ipos < pl; ipos++) {
                    if (ilevel >= package.Levels.Length)
                        break;

                    BsLobbyLevel level = package.Levels[ilevel];
                    if (level.Sprite != null) {
                        level.Sprite.transform.localPosition = new Vector3(posBase.x + ipos * distance.x, posBase.y, 0.0f);

                        // Scale0 fits the base sprite's texture to iconSize in world units, and
                        // Scale is the normal icon scale; the sprite's final local scale is their
                        // product, set below.
                        level.Scale0 = Vector3.one;
                        level.Scale = GameInfo.LobbyLevelIconNormalScale;

                        if (level.BaseIcon != null) {
                            Rect baseRect = level.BaseIcon.Sprite.textureRect;
                            level.Scale0 = new Vector3(iconSize.x / (baseRect.width * GameInfo.PixelUnit), iconSize.y / (baseRect.height * GameInfo.PixelUnit), 1.0f);
                        }
                        // Only thumbnails of Played or Completed levels are refitted here.
                        if (level.ThumbContainer != null && level.ThumbSprite != null) {
                            if (level.LevelInfo.State == BsLevelInfo.States.Played || level.LevelInfo.State == BsLevelInfo.States.Completed) {
                                Rect thumbRect = level.ThumbSprite.Sprite.textureRect;
                                thumbRect.width -= Lobby.LevelThumbBorder * 2.0f;
                                thumbRect.height -= Lobby.LevelThumbBorder * 2.0f;

                                // The thumbnail container sits inside the icon, which is already
                                // scaled by Scale0, so dividing by Scale0 makes the bordered-off
                                // thumbnail come out at iconSize.
                                level.ThumbContainer.transform.localScale = new Vector3(iconSize.x / (thumbRect.width * GameInfo.PixelUnit) / level.Scale0.x, iconSize.y / (thumbRect.height * GameInfo.PixelUnit) / level.Scale0.y, 1.0f);
                            }
                        }

                        level.Sprite.transform.localScale = level.Scale0 * level.Scale;
                    }

                    ilevel++;
                }
            }
        }
    }

    /// <summary>
    /// The old lobby objects are deleted before the early returns, so a failed rebuild still leaves
    /// the lobby empty rather than holding stale sprites.
    /// </summary>
    void ReloadPackagesAndLevelsIntoLobby() {
        DeletePackagesAndLevelsFromLobby();

        if (Lobby.ContainerSprite == null)
            return;

        OrthoCamera camera = Globals.Current.MainCamera as OrthoCamera;
        if (camera == null)
            return;

        if (xIsLog && (xLog & xLogs.Lobby) != 0) {
            this.xPrintLog(xLogs.Lobby, "ReloadPackagesAndLevelsIntoLobby")
                .xPrintLn();
        }


        Rect viewRect = camera.GetViewRectOfFullScreen();

        // This uses the same package spacing formula as the refresh.
        lobbyPackageDistance = viewRect.width / (1 + 2 * Lobby.PackagesOnSide) * Lobby.PackageDistanceRatio;

        // Packages are counted first so the array can be sized to exactly the placed packages.
        int packageCount = 0;
        foreach (BsPackageInfo packageInfo in LobbyInfo.Packages) {
            if (packageInfo.IsPlacedInLobby)
                packageCount++;
        }

        // The Sources object is switched on only while the lobby is built, and switched off again
        // before RefreshLobby runs.
        if (Lobby.Sources != null)
            Lobby.Sources.gameObject.SetActive(true);

        Lobby.ContainerSprite.gameObject.SetActive(true);
        // All package sprites are parented under this "Packages" object, which is destroyed as a
        // whole when the lobby is deleted.
        lobbyPackagesSprite = Toolkit.CreateObject<AnySprite>("Packages", Lobby.ContainerSprite.transform);
        lobbyPackagesSprite.transform.localPosition = Vector3.zero;

        this.lobbyPackagesOffsetMinX = 0.0f;
        this.lobbyPackagesOffsetMaxX = (packageCount - 1) * lobbyPackageDistance;
        if (lobbyPackagesOffsetMaxX < lobbyPackagesOffsetMinX)
            lobbyPackagesOffsetMaxX = lobbyPackagesOffsetMinX;
        // The offset starts at the minimum and is replaced near the end by the current package's
        // scroll offset.
        lobbyPackagesOffset = lobbyPackagesOffsetMinX;

        lobbyPackagesOffsetToPage = -1f;
        lobbyPackagesOffsetToPageSpeed = 0f;

        // The zoom, shopping and finishing state is reset because it can refer to packages and
        // levels of the previous build.
        lobbyZoomedPackage = null;
        lobbyZoomedForShopping = false;
        lobbyZoomedForShoppingBecauseClickedOnCompletedLevel = false;
        lobbyZoomedRatio = 0.0f;
        lobbyZoomedRatio0 = 0f;
        lobbyZoomedAppearance = 0f;

        lobbyFinishing = LobbyFinishings.NotSelected;
        lobbyFinishedLevel = null;

        int packageNumber = 0;
        Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);
        // The current-package check runs before unplaced packages are skipped, while packageNumber
        // counts only placed ones. If the current package is not placed, the index therefore
        // points at the next placed package; it is clamped further down.
        int currentPackageNumber = 0;
        lobbyPackages = new BsLobbyPackage[packageCount];
        foreach (BsPackageInfo packageInfo in LobbyInfo.Packages) {
            if (packageInfo == LobbyInfo.CurrentPackage)
                currentPackageNumber = packageNumber;
            if (!packageInfo.IsPlacedInLobby)
                continue;

            BsLobbyPackage package = new BsLobbyPackage();
            lobbyPackages[packageNumber] = package;
            // Every package is registered by PackageID during this first pass, so the level pass
            // can resolve trophy links to any package, even a later one; a repeated ID replaces
            // the earlier entry.
            lobbyPackagesByPackageID[packageInfo.PackageID] = package;

            if (xIsLog && (xLog & xLogs.Lobby) != 0) {
                this.xPrintLog(xLogs.Lobby, "ReloadPackagesAndLevelsIntoLobby")
                    .xPrintLog(packageNumber).xPrintLog(". package:").xPrintLog(packageInfo, true)
                    .xPrintLn();
            }

            package.PackageInfo = packageInfo;
            BsPackageInfo.States packageDisplayedState = package.PackageInfo.DisplayedState;
            package.PackageInfo.DisplayedState = package.PackageInfo.State;
            package.Sprite = Toolkit.CreateObject<AnySprite>(packageInfo.PackageID, lobbyPackagesSprite.transform);
            package.Sprite.gameObject.SetActive(true);
            package.PosInLobby = Lobby.PackagesOffsetInLobby + position;
            package.Sprite.transform.localPosition = package.PosInLobby;

            package.ScrollOffsetInLobby = Mathf.Clamp(packageNumber * lobbyPackageDistance, lobbyPackagesOffsetMinX, lobbyPackagesOffsetMaxX);
            package.IsOver = false;

            // The name label, the status icons and the zoomed name are each optional and are only
            // created when their prefab is set.
            if (Lobby.PackageNameSprite != null) {
                package.NameSprite = Toolkit.InstantiateAndLoad<TextMeshProSprite>(Lobby.PackageNameSprite, package.Sprite.transform);
                package.NameSprite.gameObject.SetActive(true);
                package.NameSprite.name = "Name";
                package.NameSprite.Text = packageInfo.Name;
                package.NameSprite.transform.localPosition = Lobby.PackageNameOffset;
                package.NameSprite.transform.localScale = Vector3.one * GameInfo.LobbyPackageNameNormalScale;
            }

            
            package.IconSprite = Toolkit.CreateObject<AnySprite>("Icons", package.Sprite.transform);
            package.IconSprite.transform.localPosition = Lobby.PackageIconOffset;
            package.IconSprite.transform.localScale = Vector3.one * GameInfo.LobbyPackageIconNormalScale;
            package.IconSprite.gameObject.SetActive(true);

            // The locked, ready and new icons are created inactive under the shared "Icons" child.
            if (Lobby.PackageLockedIcon != null) {
                package.LockedIcon =
                    Toolkit.InstantiateAndLoad<AnySprite>(Lobby.PackageLockedIcon,
                        package.IconSprite.transform, false, false);
                package.LockedIcon.transform.localPosition = Vector3.zero;
                package.LockedIcon.gameObject.SetActive(false);
            }
            if (Lobby.PackageReadyIcon != null) {
                package.ReadyIcon =
                    Toolkit.InstantiateAndLoad<AnySprite>(Lobby.PackageReadyIcon,
                        package.IconSprite.transform, false, false);
                package.ReadyIcon.transform.localPosition = Vector3.zero;
                package.ReadyIcon.gameObject.SetActive(false);
            }
            if (Lobby.PackageNewIcon != null) {
                package.NewIcon =
                    Toolkit.InstantiateAndLoad<AnySprite>(Lobby.PackageNewIcon,
                        package.IconSprite.transform, false, false);
                package.NewIcon.transform.localPosition = Vector3.zero;
                package.NewIcon.gameObject.SetActive(false);
            }
            
            if (Lobby.PackageZoomedNameSprite != null) {
                package.ZoomedNameSprite = Toolkit.InstantiateAndLoad<TextMeshProSprite>(Lobby.PackageZoomedNameSprite, package.Sprite.transform);
                package.ZoomedNameSprite.gameObject.SetActive(true);
                package.ZoomedNameSprite.name = "ZoomedName";
                package.ZoomedNameSprite.Text = packageInfo.Name;
                package.ZoomedNameSprite.transform.localPosition = Lobby.PackageZoomedNameOffset;
                package.ZoomedNameSprite.transform.localScale = Vector3.one * GameInfo.LobbyPackageZoomedNameNormalScale;
            }

            // The next package goes one spacing step further to the right.
            position.x += lobbyPackageDistance;
            packageNumber++;
        }

        // Levels are built in a second pass, once every package exists and is registered by ID.
        foreach (BsLobbyPackage package in lobbyPackages) {
            BsPackageInfo packageInfo = package.PackageInfo;
            int n = packageInfo.Levels.Length;
            int packageLines = 0;
            int packageLineMax = 0;
            bool packageLinesUseT = false;
            if (n < lobbyPackageDimensionsByLevelNumber.Length) {
                int packageDim = lobbyPackageDimensionsByLevelNumber[n];
                if (packageDim < 0) {
                    packageDim = -packageDim;
                    packageLinesUseT = true;
                }
                packageLines = packageDim / 100;
                packageLineMax = packageDim % 100;
            }
            if (packageLines * packageLineMax < n) {
                packageLines = (n + Lobby.LevelLinesMax - 1) / Lobby.LevelLinesMax;
                packageLineMax = Lobby.LevelLinesMax;
            }

            int packageLinesT = packageLines;
            int packageLinesB = packageLines;
            if (packageLinesUseT) {
                packageLinesT = (n - packageLines * (packageLineMax - 2)) / 2;
                if (packageLinesT <= 0)
                    packageLinesT = packageLines;
            }
            packageLinesB = n - packageLinesT - packageLines * (packageLineMax - 2);
            if (packageLinesB <= 0)
                packageLinesB = packageLines;

            Vector2 distance = Lobby.LevelDistance;
            Vector2 iconSize = Lobby.LevelIconSize;
            // Here the shrink factor comes from camera.AspectRatio, whereas the refresh computes
            // it from the full-screen view rectangle.
            if (camera.AspectRatio < Lobby.LevelScreenAspect) {
                float ratio = camera.AspectRatio / Lobby.LevelScreenAspect;

                distance *= ratio;
                iconSize *= ratio;
            }

            int ilevel = 0;
            package.Levels = new BsLobbyLevel[n];
            for (int iline = 0; iline < packageLineMax; iline++) {
                if (ilevel >= package.Levels.Length)
                    break;
                
                int pl;
                if (iline == 0)
                    pl = packageLinesT;
                else if (iline == packageLineMax - 1)
                    pl = packageLinesB;
                else
                    pl = packageLines; 

                Vector2 posBase;
                posBase.x = -((pl - 1) / 2.0f) * distance.x;
                posBase.y = ((packageLineMax - 1) / 2.0f) * distance.y - iline * distance.y; 
                for (int ipos = 0; ipos < pl; ipos++) {
                    if (ilevel >= package.Levels.Length)
                        break;

                    BsLobbyLevel level = new BsLobbyLevel();
                    package.Levels[ilevel] = level;
                    level.LevelInfo = packageInfo.Levels[ilevel];
                    level.Package = package;
                    // The previously displayed state is kept before being synced to State. It
                    // decides below whether the lock starts out shown, so levels that changed
                    // state can be presented from their old look.
                    BsLevelInfo.States levelDisplayedState = level.LevelInfo.DisplayedState;
                    level.LevelInfo.DisplayedState = level.LevelInfo.State;

                    // In trophy packages, a level is linked to another package through
                    // TrophyPackageID, but only when that package is in the lobby and has a
                    // Trophy.
                    if (package.PackageInfo.Type == BsPackageInfo.Types.Trophy) {
                        if (!string.IsNullOrEmpty(level.LevelInfo.TrophyPackageID)) {
                            BsLobbyPackage trophyPackage = null;
                            if (lobbyPackagesByPackageID.TryGetValue(level.LevelInfo.TrophyPackageID, out trophyPackage))
                                if (trophyPackage.PackageInfo.Trophy != null)
                                    level.TrophyPackage = trophyPackage;
                        }
                    }

                    // Without a LevelIcon prefab, levels get no sprite, so layout, refresh and hit
                    // tests all skip them.
                    if (Lobby.LevelIcon != null) {
                        level.Sprite = Toolkit.InstantiateAndLoad<AnySprite>(Lobby.LevelIcon, package.Sprite.transform);
                        level.Sprite.name = level.LevelInfo.name;
                        level.Sprite.transform.localPosition = new Vector3(posBase.x + ipos * distance.x, posBase.y, 0.0f);

                        level.Scale0 = Vector3.one;
                        level.Scale = GameInfo.LobbyLevelIconNormalScale;

                        // The base, index, lock, thumbnail, ready, over and selected parts are all
                        // found as named children of the icon prefab, each only when its name is
                        // configured.
                        if (!string.IsNullOrEmpty(Lobby.LevelBase)) {
                            level.BaseIcon = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelBase);
                            if (level.BaseIcon != null) {
                                Rect baseRect = level.BaseIcon.Sprite.textureRect;
                                level.Scale0 = new Vector3(iconSize.x / (baseRect.width * GameInfo.PixelUnit), iconSize.y / (baseRect.height * GameInfo.PixelUnit), 1.0f);
                            }
                        }

                        if (!string.IsNullOrEmpty(Lobby.LevelIndex)) {
                            level.IndexSprite = Toolkit.FindChild<TextMeshProSprite>(level.Sprite.transform, Lobby.LevelIndex);
                            level.IndexSprite.LoadComponent();
                            // The index label is one-based: the first level shows "1".
                            level.IndexSprite.Text = "" + (ilevel + 1);
                        }

                        if (!string.IsNullOrEmpty(Lobby.LevelLocked)) {
                            level.LockedIcon = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelLocked);
                            level.LockedIcon.LoadComponent();
                            if (levelDisplayedState == BsLevelInfo.States.Locked) {
                                // Locked levels get a transparency above 1 that grows with their
                                // position; with a step of 0.5 and 10 levels, level index 4 gets 1
                                // + 0.5 * 4 / 10 = 1.2.
                                level.LockedTransparency = 1f + GameInfo.LobbyLevelLockedTransparencyStep * ilevel / packageInfo.Levels.Length;
                                level.LockedIsFixed = true;
                            } else {
                                level.LockedTransparency = 0f;
                                level.LockedIsFixed = false;
                            }

                            // A linked trophy with an icon replaces the standard lock: the found
                            // child is hidden, and LockedIcon now refers to a new trophy icon
                            // instance.
                            if (level.TrophyPackage != null && level.TrophyPackage.PackageInfo.Trophy.IconSprite != null) {
                                level.LockedIcon.gameObject.SetActive(false);
                                level.LockedIcon = Toolkit.InstantiateAndLoad<AnySprite>(level.TrophyPackage.PackageInfo.Trophy.IconSprite, level.Sprite.transform, false, false);
                                level.LockedIcon.name = "lock-trophy";
                            }
                        }
                        // A thumbnail is added only when the level has a map thumbnail prefab. It
                        // is fitted to the icon for Played or Completed levels and for all levels
                        // of MyPhotos packages.
                        if (!string.IsNullOrEmpty(Lobby.LevelThumb) && level.LevelInfo.MapThumbPrefab != null) {
                            level.ThumbContainer = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelThumb);
                            level.ThumbContainer.LoadComponent();
                            level.ThumbSprite = Toolkit.InstantiateAndLoad<AnySprite>(level.LevelInfo.MapThumbPrefab, level.ThumbContainer.transform, false, false);
                            level.ThumbSprite.gameObject.SetActive(true);
                            Toolkit.ResetTransform(level.ThumbSprite);
                            if (level.ThumbContainer != null && level.ThumbSprite != null) {
                                if (level.LevelInfo.State == BsLevelInfo.States.Played || level.LevelInfo.State == BsLevelInfo.States.Completed || level.Package.PackageInfo.Type == BsPackageInfo.Types.MyPhotos) {
                                    Rect thumbRect = level.ThumbSprite.Sprite.textureRect;
                                    thumbRect.width -= Lobby.LevelThumbBorder * 2.0f;
                                    thumbRect.height -= Lobby.LevelThumbBorder * 2.0f;

                                    level.ThumbContainer.transform.localScale = new Vector3(iconSize.x / (thumbRect.width * GameInfo.PixelUnit) / level.Scale0.x, iconSize.y / (thumbRect.height * GameInfo.PixelUnit) / level.Scale0.y, 1.0f);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(Lobby.LevelReady)) {
                            level.ReadySprite = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelReady);
                            level.ReadySprite.LoadComponent();
                        }
                        if (!string.IsNullOrEmpty(Lobby.LevelOver)) {
                            level.OverSprite = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelOver);
                            level.OverSprite.LoadComponent();
                            // The over and selected overlays start hidden, and their transparency
                            // depends on whether the level is completed.
                            level.OverSprite.LocalTransparency = (level.LevelInfo.State == BsLevelInfo.States.Completed ? GameInfo.LobbyLevelCompletedIconNormalTransparency : GameInfo.LobbyLevelIconNormalTransparency);
                            level.OverSprite.gameObject.SetActive(false);
                        }
                        if (!string.IsNullOrEmpty(Lobby.LevelSelected)) {
                            level.SelectedSprite = Toolkit.FindChild<AnySprite>(level.Sprite.transform, Lobby.LevelSelected);
                            level.SelectedSprite.LoadComponent();
                            level.SelectedSprite.LocalTransparency = (level.LevelInfo.State == BsLevelInfo.States.Completed ? GameInfo.LobbyLevelCompletedIconNormalTransparency : GameInfo.LobbyLevelIconNormalTransparency);
                            level.SelectedSprite.gameObject.SetActive(false);
                        }
                        level.Sprite.transform.localScale = level.Scale0 * level.Scale;
                    }

                    ilevel++;
                }
            }
        }

        // The lobby scrolls to the current package's offset, clamped to a valid index, or to 0
        // when no package is placed.
        if (lobbyPackages.Length <= 0) {
            lobbyPackagesOffset = 0.0f;
        }
        else {
            if (currentPackageNumber >= lobbyPackages.Length)
                currentPackageNumber = lobbyPackages.Length - 1;
            if (currentPackageNumber < 0)
                currentPackageNumber = 0;
            BsLobbyPackage package = lobbyPackages[currentPackageNumber];
            lobbyPackagesOffset = package.ScrollOffsetInLobby;
        }

        if (Lobby.Sources != null)
            Lobby.Sources.gameObject.SetActive(false);

        // RefreshLobby runs only after the whole structure is built and Sources is switched off
        // again.
        RefreshLobby();
    }

    /// <summary>
    /// Destroys each package sprite and then the container, and empties both the array and the ID
    /// lookup. It also clears press and UI button state, so nothing keeps pointing at the destroyed
    /// objects.
    /// </summary>
    void DeletePackagesAndLevelsFromLobby() {
        if (xIsLog && (xLog & xLogs.Lobby) != 0)
            this.xPrintLog(xLogs.Lobby, "DeletePackagesAndLevelsFromLobby").xPrintLn();

        lobbyPackagesByPackageID.Clear();

        foreach (BsLobbyPackage package in lobbyPackages) {
            Toolkit.Destroy(package.Sprite);
        }
        lobbyPackages = new BsLobbyPackage[0];
        lobbyPackagesSprite = Toolkit.Destroy(lobbyPackagesSprite);

        ClearPressedInteractionsOnLobby();
        ClearUIButtonInteractions();
    }

    /// <summary>
    /// The press tracking fields are reset unconditionally; only the log line depends on whether a
    /// press was active.
    /// </summary>
    void ClearPressedInteractionsOnLobby() {
        if (xIsLog && (xLog & xLogs.Lobby) != 0 && lobbyUIPressedOn)
            this.xPrintLog(xLogs.Lobby, "ClearPressedInteractionsOnLobby").xPrintLn();
        
        lobbyUIPressedOn = false;
        lobbyUIPressedOnPackage = null;
        lobbyUIPressedOnLevel = null;
        lobbyUIPressedOnLevelNoFiltered = null;
    }

    /// <summary>
    /// Reports whether the touch is inside the package drag area, and only while UI interactions
    /// are enabled and the container exists.
    /// </summary>
    bool IsPackageOverInLobby() {
        if (!IsUIInteractions)
            return false;

        if (Lobby.ContainerSprite == null)
            return false;

        if (!Lobby.PackagesDragRect.Contains(uiTouch1Pos))
            return false;
        
        return true;
    }

    /// <summary>
    /// Returns false only when interaction is impossible or the touch lies outside the drag area.
    /// Otherwise it returns true, even when nothing is under the touch, with the findings in the
    /// out parameters.
    /// </summary>
    bool GetOverInLobby(out BsLobbyPackage packageOver, out bool packageIconIsOver, out BsLobbyLevel levelOver) {
        packageOver = null;
        packageIconIsOver = false;
        levelOver = null;
        if (!IsUIInteractions)
            return false;

        if (Lobby.ContainerSprite == null)
            return false;

        if (!Lobby.PackagesDragRect.Contains(uiTouch1Pos))
            return false;

        float distanceLevelMin = Lobby.LevelInteractiveRadius;
        foreach (BsLobbyPackage package in lobbyPackages) {
            // Touch offsets are divided by the x scale of the package info's transform, so the
            // interactive rectangles and radius are measured in unscaled package units.
            float packageScale = package.PackageInfo.transform.lossyScale.x;
            // When a package is zoomed, only that package is tested, and only for its levels; the
            // package rectangles are skipped.
            if (lobbyZoomedPackage != null) {
                if (lobbyZoomedPackage != package)
                    continue;
            }
            else {
                // The first package whose rectangle contains the touch wins; a hit in the icon
                // rectangle also sets packageIconIsOver.
                if (packageOver == null)
                if (package.Sprite != null) {
                    if (Lobby.PackageInteractiveRect.Contains((uiTouch1Pos - (Vector2)package.Sprite.transform.position) / packageScale))
                        packageOver = package;
                    if (Lobby.PackageIconInteractiveRect.Contains((uiTouch1Pos - (Vector2)package.Sprite.transform.position) / packageScale)) {
                        packageOver = package;
                        packageIconIsOver = true;
                    }
                }
            }

            foreach (BsLobbyLevel level in package.Levels) {
                if (level.Sprite != null) {
                    float levelDistance = ((uiTouch1Pos - (Vector2)level.Sprite.transform.position).magnitude / packageScale);
                    // The nearest level within LevelInteractiveRadius wins. A non-selectable level
                    // still marks its package as over, but it neither becomes levelOver nor
                    // tightens the search radius.
                    if (levelDistance < distanceLevelMin) {
                        packageOver = package;
                        if (!IsSelectableInLobby(level))
                            continue;

                        levelOver = level;
                        distanceLevelMin = levelDistance;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Finds the nearest level under the touch the same way, but it ignores selectability and does
    /// not check the drag rectangle; it returns null when no level is within the radius.
    /// </summary>
    BsLobbyLevel GetLevelOverNoFilter() {
        if (!IsUIInteractions)
            return null;
        
        if (Lobby.ContainerSprite == null)
            return null;
        
        BsLobbyLevel levelOver = null;
        float distanceLevelMin = Lobby.LevelInteractiveRadius;
        foreach (BsLobbyPackage package in lobbyPackages) {
            float packageScale = package.PackageInfo.transform.lossyScale.x;
            if (lobbyZoomedPackage != null) {
                if (lobbyZoomedPackage != package)
                    continue;
            }
            
            foreach (BsLobbyLevel level in package.Levels) {
                if (level.Sprite != null) {
                    float levelDistance = ((uiTouch1Pos - (Vector2)level.Sprite.transform.position).magnitude / packageScale);
                    if (levelDistance < distanceLevelMin) {
                        levelOver = level;
                        distanceLevelMin = levelDistance;
                    }
                }
            }
        }
        
        return levelOver;
    }

    /// <summary>
    /// A package counts as centred when its scroll offset is within a fraction of the package
    /// spacing from the live or paging offset; a spacing of 4 and a fraction of 0.25 allow up to 1
    /// unit.
    /// </summary>
    public bool IsPackageCentered(BsLobbyPackage package, bool isPagingOffset = false) {
        if (package == null)
            return false;

        float offset = isPagingOffset ? GetLobbyPagingOffset() : lobbyPackagesOffset;
        if (Mathf.Abs(package.ScrollOffsetInLobby - offset) > lobbyPackageDistance * GameInfo.LobbyLevelSelectionDistanceByPackageDistance)
            return false;
        
        return true;
    }

    /// <summary>
    /// Returns the first centred package in lobby order, or null when none is centred.
    /// </summary>
    public BsLobbyPackage GetPackageCentered(bool isPagingOffset = false) {
        foreach (BsLobbyPackage package in lobbyPackages) {
            if (IsPackageCentered(package, isPagingOffset))
                return package;
        }
        
        return null;
    }

    /// <summary>
    /// A level must be instantly playable. With zoomed-only selection it must also belong to the
    /// zoomed package while zoomed, be unlocked, not follow a successful purchase, and have no
    /// completion selected.
    /// </summary>
    public bool IsSelectableInLobby(BsLobbyLevel level) {
        if (level == null)
            return false;
        
        if (!IsLevelPlayableInstantly(level.LevelInfo))
            return false;

        if (GameInfo.LobbyLevelSelectionIsZoomedPackageOnly) {
            if (lobbyAction !=  LobbyActions.Zoomed)
                return false;
            if (level.Package != lobbyZoomedPackage)
                return false;
            if (level.LockedTransparency > 0 || shopAction == ShopActions.PurchaseSuccessed)
                return false;

            if (IsCompleteSelected())
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Stores the level as the continue point, recorded as LobbyZoomed when it belongs to the
    /// zoomed package and as Level otherwise, then saves the lobby info; a null level does nothing.
    /// </summary>
    public void SelectInLobby(BsLobbyLevel level) {
        if (level != null) {
            if (xIsLog && (xLog & xLogs.Lobby) != 0) {
                this.xPrintLog(xLogs.Lobby, "SelectInLobby")
                    .xPrintLog("level:").xPrintLog(level.LevelInfo, true)
                    .xPrintLn();
            }

            SetFaderColorByBG();
            LobbyInfo.StoreContinue(level.Package == lobbyZoomedPackage ? BsLobbyInfo.ContinueSelections.LobbyZoomed : BsLobbyInfo.ContinueSelections.Level, level.LevelInfo);
            LobbyInfo.Save();
        }
    }

    /// <summary>
    /// A level is selected only when its package is centred at the paging offset, the level is
    /// selectable, and it is the package's current level.
    /// </summary>
    public bool IsSelectedInLobby(BsLobbyLevel level) {
        if (level == null)
            return false;

        if (!IsPackageCentered(level.Package, true))
            return false;

        if (!IsSelectableInLobby(level))
            return false;

        return level.Package.PackageInfo.CurrentLevelID == level.LevelInfo.LevelID;
    }

    /// <summary>
    /// Looks the package up by reference in placement order, returning null when the info is null
    /// or not placed in the lobby.
    /// </summary>
    public BsLobbyPackage GetPackageInLobby(BsPackageInfo packageInfo) {
        if (packageInfo == null)
            return null;

        foreach (BsLobbyPackage package in lobbyPackages) {
            if (package.PackageInfo == packageInfo)
                return package;
        }

        return null;
    }
}

}
