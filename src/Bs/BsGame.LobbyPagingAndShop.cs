/*
 * Drives the lobby's scrolling package strip, its per-frame visuals and the setup of the in-lobby
 * shops, as part of BsGame. Paging works on a target offset: SetLobbyPaging stores a target,
 * ProcessLobbyPaging eases lobbyPackagesOffset toward it each frame, FinishLobbyPaging snaps to
 * it, and ClearLobbyPaging sets the target back to -1, meaning no paging. RefreshLobby turns the
 * offset and zoom state into the strip's transform, culls off-screen packages and picks which
 * icons each package and level shows. ProcessInteractionsOnPackagesAndLevels then eases hover,
 * selection and unlock effects on the sprites left active. LoadShops registers shop text and
 * buttons with the UI and resets shop state; UpdateShop drives ProcessShop with PerformanceTime.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Union.Common;
using Union.Visuals;

namespace Bs
{
	public partial class BsGame : LoadableComponent, BsPerformanceListener
	{
		#region Lobby

		/// <summary>
		/// Finds the lobby entry for a level by first finding its package with GetPackageInLobby,
		/// then scanning that package's levels. Returns null when levelInfo is null, when its
		/// package is not in the lobby, or when no level matches.
		/// </summary>
		public BsLobbyLevel GetLevelInLobby(BsLevelInfo levelInfo)
		{
			if (levelInfo == null)
				return null;

			BsLobbyPackage lobbyPackage = GetPackageInLobby(levelInfo.Package);
			if (lobbyPackage == null)
				return null;

			foreach (BsLobbyLevel lobbyLevel in lobbyPackage.Levels)
			{
				// Returns the first match, so any duplicate entries after it are never reached.
				if (lobbyLevel.LevelInfo == levelInfo)
					return lobbyLevel;
			}

			return null;
		}

		// Paging of Package (Category) level list
		private void ClearLobbyPaging()
		{
			// -1 is the "no paging target" marker that every reader tests with < 0, so real
			// targets must be zero or more.
			lobbyPackagesOffsetToPage = -1;
			lobbyPackagesOffsetToPageSpeed = 0;
		}
		private void FinishLobbyPaging()
		{
			// With no target pending, the current offset is kept as it is.
			if (lobbyPackagesOffsetToPage < 0)
				return;

			// Jumps straight to the target and skips the rest of the eased movement, then clears
			// the target and speed.
			lobbyPackagesOffset = lobbyPackagesOffsetToPage;
			ClearLobbyPaging();
		}
		private void SetLobbyPaging(float offsetToPage)
		{
			// Neither the value nor the current speed is checked or reset, so a move already under
			// way keeps its speed toward the new target, and a negative value turns paging off.
			lobbyPackagesOffsetToPage = offsetToPage;
		}
		private void ProcessLobbyPaging(float time)
		{
			// No new paging
			if (time <= 0 || lobbyPackagesOffsetToPage < 0)
				return;

			// Target to move
			if (lobbyPackagesOffsetToPage == lobbyPackagesOffset)
			{
				// The target is left set at this point, so GetLobbyPagingOffset still reports it
				// until paging is cleared or finished.
				lobbyPackagesOffsetToPageSpeed = 0f;
				return;
			}

			float fromOffset = lobbyPackagesOffset;
			float toOffset = lobbyPackagesOffsetToPage;
			// Unity's Mathf.Sign returns 1 for zero, but the equal case has already returned
			// above, so here it is +1 or -1.
			float moveSign = Mathf.Sign(toOffset - fromOffset);

			// Processing
			toOffset = Mathf.Lerp(fromOffset, toOffset + (moveSign * 0.01f), time / GameInfo.LobbyUIPagingTime);
			// The lerp aims 0.01 past the target so the eased step can reach and cross it instead
			// of only nearing it. With offsets 0 to 2 and time/LobbyUIPagingTime = 0.1, toOffset =
			// 0.201, so the step is at most 0.201; Lerp clamps t at 1 on long frames.
			float toOffsetToMove = toOffset - fromOffset;
			float toSpeed = toOffsetToMove / time;
			// Speed grows from last frame's speed by acceleration × time² in the direction of
			// travel.
			float speed = lobbyPackagesOffsetToPageSpeed + (moveSign * GameInfo.LobbyUIPagingAcceleration * time * time);
			// First cap: the speed may not exceed LobbyUIPagingSpeedLimit in either direction.
			if (speed * moveSign > GameInfo.LobbyUIPagingSpeedLimit)
			{
				speed = GameInfo.LobbyUIPagingSpeedLimit * moveSign;
			}
			// Second cap: the speed may not exceed the eased step's speed, so the strip
			// accelerates from rest but slows by the lerp as it nears the target.
			if (speed * moveSign > toSpeed * moveSign)
			{
				speed = toSpeed;
			}
			lobbyPackagesOffset += (speed * time);
			lobbyPackagesOffsetToPageSpeed = speed;

			// Process at end
			if (lobbyPackagesOffset == lobbyPackagesOffsetToPage ||
				Mathf.Sign(lobbyPackagesOffsetToPage - lobbyPackagesOffset) * moveSign < 0)
			{
				// On reaching or crossing the target, the target is moved to the current offset
				// rather than the offset to the target, so up to the 0.01 overshoot stays. The
				// target stays non-negative, so paging still counts as pending.
				lobbyPackagesOffsetToPage = lobbyPackagesOffset;
				lobbyPackagesOffsetToPageSpeed = 0f;
			}
		}
		private float GetLobbyPagingOffset()
		{
			// While paging is pending this reports where the strip will end up, not where it is
			// now.
			return (lobbyPackagesOffsetToPage >= 0) ? (lobbyPackagesOffsetToPage) : (lobbyPackagesOffset);
		}

		private void RefreshLobby()
		{
			// Without the container sprite the lobby is not set up, so nothing is refreshed.
			if (Lobby.ContainerSprite == null)
				return;

			// Container
			Lobby.ContainerSprite.gameObject.SetActive(IsLobbyVisible());
			// Container visibility is updated even when the lobby is off or loading; only the
			// layout below is skipped.
			if (lobbyAction == LobbyActions.Off ||
				lobbyAction == LobbyActions.Loading)
				return;

			// Calculate
			Vector3 lobbyPackagesScale = Vector3.one;
			// The strip moves left as the offset grows; without zoom this is the whole transform.
			Vector3 lobbyPackagesOffsetVector = (new Vector3(-lobbyPackagesOffset, 0));
			if (lobbyZoomedRatio > 0)
			{
				// Getting totalPackageOffsetRatio
				float totalPackageOffsetRatio = 0f;
				// Picks the side-offset ratio in priority order: complete, shop and rate panels
				// first, then a MyPhotos zoomed package with ratio 1. In every other case it stays
				// 0, giving no side shift.
				if (IsCompleteSelected())
				{
					totalPackageOffsetRatio = GetCompleteOffsetRatio();
				}
				else if (IsShopSelected())
				{
					totalPackageOffsetRatio = GetShopOffsetRatio();
				}
				else if (IsRateSelected())
				{
					totalPackageOffsetRatio = GetRateOffsetRatio();
				}
				// Extra for new package types without PackageSideZoomTransform
				else if (lobbyZoomedPackage.PackageInfo.Type == BsPackageInfo.Types.MyPhotos)
				{
					totalPackageOffsetRatio = 1f;
                }

                // Offset and Scale
                Vector3 offsetByPackageZoom = Lobby.PackageZoomOffset;
				float scaleByPackageZoom = Lobby.PackageZoomScale;
				// When a side-zoom transform exists, its x scale multiplies the zoom scale and its
				// position is the side offset blended in by the ratio.
				if (Lobby.PackageSideZoomTransform != null)
                {
					scaleByPackageZoom *= Lobby.PackageSideZoomTransform.localScale.x;
				}
				if (Lobby.PackageSideZoomTransform != null)
				{
					offsetByPackageZoom += Vector3.Lerp(
						Vector3.zero,
						Lobby.PackageSideZoomTransform.localPosition,
						totalPackageOffsetRatio);
				}
				// Both zoom terms grow with lobbyZoomedRatio: with PackageZoomScale 2 and ratio
				// 0.5 the strip is scaled by 1.5 and half the zoom offset is applied.
				offsetByPackageZoom *= lobbyZoomedRatio;
				lobbyPackagesScale *= Mathf.Lerp(1, scaleByPackageZoom, lobbyZoomedRatio);
				// The paging offset is scaled along with the strip so the zoomed package stays in
				// line, and then the zoom offset is added.
				lobbyPackagesOffsetVector = Vector3.Scale(lobbyPackagesOffsetVector, lobbyPackagesScale) + (offsetByPackageZoom);
			}

			// Package Sprite
			lobbyPackagesSprite.transform.localPosition = lobbyPackagesOffsetVector;
			lobbyPackagesSprite.transform.localScale = lobbyPackagesScale;

			float noneZoomedSpritesTransparency = 1;
			if (lobbyZoomedRatio > 0)
			{
				// Packages other than the zoomed one fade out as zoom rises: ratio 0.25 gives
				// 0.75.
				noneZoomedSpritesTransparency = 1 - lobbyZoomedRatio;
			}
			float zoomedSpritesTransparency = Mathf.Clamp01(lobbyZoomedAppearance);

			// Theoretically OrthoCamera
			Rect mainCameraViewRectAtScreen;
			// The cast needs MainCamera to be an OrthoCamera or null; any other camera type makes
			// it throw.
			OrthoCamera mainOrthoCamera = (OrthoCamera)BsGlobals.Current.MainCamera;
			if (mainOrthoCamera != null)
			{
				mainCameraViewRectAtScreen = mainOrthoCamera.GetViewRectOfFullScreen();
			}
			else
			{
				// Falls back to a zero-size rect at the origin when there is no camera.
				mainCameraViewRectAtScreen = new Rect();
			}

			// Packages
			for (int i = 0; i < lobbyPackages.Length; ++i)
			{
				// Init
				BsLobbyPackage package = lobbyPackages[i];
				if (package.Sprite == null)
					continue;

				// Tip: You should use transform.lossyScale for Child Class of BsLobbyPackage
				float packageScale = package.PackageInfo.transform.lossyScale.x;

				// WorldRect of interactive zone
				Vector2 packagePosition = package.Sprite.transform.position;
				// The hit zone in world space is the package's position plus
				// Lobby.PackageInteractiveRect scaled by the package's lossy x scale.
				Rect packageInteractiveScreenRect = new Rect(
					position: packagePosition + (Lobby.PackageInteractiveRect.min * packageScale),
					size: (Lobby.PackageInteractiveRect.size * packageScale));

				// Don't active if a package is out of camera
				if (Toolkit.RectOverlapping(mainCameraViewRectAtScreen, packageInteractiveScreenRect) <= 0)
				{
					package.Sprite.gameObject.SetActive(false);
					// Packages that are off camera are deactivated and skip every update below,
					// including level icon states, until they are seen again. The interaction pass
					// also skips them.
					continue;
				}

				// Packages
				package.Sprite.gameObject.SetActive(true);
				// The zoomed package stays opaque while the others fade.
				if (package == lobbyZoomedPackage)
				{
					package.Sprite.LocalTransparency = 1;
				}
				// Caregory
				else
				{
					package.Sprite.LocalTransparency = noneZoomedSpritesTransparency;
				}

				// Name. Not in all package level design
				if (package.NameSprite != null)
				{
					package.NameSprite.LocalTransparency = noneZoomedSpritesTransparency;
				}

				// Icon. Not in all package level design
				if (package.IconSprite != null)
					package.IconSprite.LocalTransparency = noneZoomedSpritesTransparency;

				// Zoomed Titles
				if (package.ZoomedNameSprite != null)
				{
					// Zoomed titles are shown only on the zoomed package, faded in by
					// lobbyZoomedAppearance.
					if (package == lobbyZoomedPackage)
					{
						package.ZoomedNameSprite.gameObject.SetActive(true);
						package.ZoomedNameSprite.LocalTransparency = zoomedSpritesTransparency;
					}
					else
					{
						package.ZoomedNameSprite.gameObject.SetActive(false);
					}
				}

				// Package status: Ready
				bool isAnyStateActive = false;
				// The status icons are exclusive in the order Ready, Locked, New. After one is
				// shown, the later checks are skipped, so those icons are left in the state they
				// already had.
				if (package.ReadyIcon != null && isAnyStateActive == false)
				{
					// MyPhotos packages never show Ready, even when every level is completed.
					isAnyStateActive = (package.PackageInfo.AreAllLevelsCompleted()) && package.PackageInfo.Type != BsPackageInfo.Types.MyPhotos;
					package.ReadyIcon.gameObject.SetActive(isAnyStateActive);
				}

				// Package status: Locked
				if (package.LockedIcon != null && isAnyStateActive == false)
				{
					// Locked and New icons apply only to Category and MyPhotos packages.
					isAnyStateActive = (package.PackageInfo.State == BsPackageInfo.States.Locked &&
						(package.PackageInfo.Type == BsPackageInfo.Types.Category || package.PackageInfo.Type == BsPackageInfo.Types.MyPhotos));
					package.LockedIcon.gameObject.SetActive(isAnyStateActive);
				}

				// Package status: LINew
				if (package.NewIcon != null && isAnyStateActive == false)
				{
					isAnyStateActive = (package.PackageInfo.State == BsPackageInfo.States.LockedNew &&
						(package.PackageInfo.Type == BsPackageInfo.Types.Category || package.PackageInfo.Type == BsPackageInfo.Types.MyPhotos));
					package.NewIcon.gameObject.SetActive(isAnyStateActive);
				}

				foreach (BsLobbyLevel level in package.Levels)
				{
					// MyPhotos levels always count as completed here, so they use thumbnails
					// whenever a thumbnail sprite exists.
					bool isCompletedState = (
						level.LevelInfo.State == BsLevelInfo.States.Completed ||
						level.Package.PackageInfo.Type == BsPackageInfo.Types.MyPhotos);

					// Use thumb with base icon
					if (isCompletedState == true && level.ThumbSprite != null)
					{
						// Thumbnail mode hides the base icon, index, lock and ready marks and
						// shows only the thumbnail container.
						if (level.BaseIcon != null)
							level.BaseIcon.gameObject.SetActive(false);

						if (level.IndexSprite != null)
							level.IndexSprite.gameObject.SetActive(false);

						if (level.LockedIcon != null)
							level.LockedIcon.gameObject.SetActive(false);

						if (level.ReadySprite != null)
							level.ReadySprite.gameObject.SetActive(false);

						if (level.ThumbContainer != null)
							level.ThumbContainer.gameObject.SetActive(true);
					}
					// Use base icon with index & locked
					else
					{
						if (level.ThumbContainer != null)
							level.ThumbContainer.gameObject.SetActive(false);

						if (level.BaseIcon != null)
							level.BaseIcon.gameObject.SetActive(true);

						if (level.IndexSprite != null)
							level.IndexSprite.gameObject.SetActive(true);

						// The ready mark shows for completed levels that lack a thumbnail, except
						// in MyPhotos packages.
						if (level.ReadySprite != null)
							level.ReadySprite.gameObject.SetActive(level.LevelInfo.State == BsLevelInfo.States.Completed &&
								!(package.PackageInfo.Type == BsPackageInfo.Types.MyPhotos));

						bool isLevelLocked = (level.LevelInfo.State == BsLevelInfo.States.Locked);

						// Update: Locked means normal pattern and unlocking 'setting version 1' is started
						if (isLevelLocked == true)
						{
							// A locked level shows its lock icon and dims its index, but the index
							// is dimmed only when the lock icon exists.
							if (level.LockedIcon != null)
							{
								level.LockedIcon.gameObject.SetActive(true);
								if (level.IndexSprite != null)
									level.IndexSprite.LocalTransparency = Lobby.LevelIndexLockedTransparency;
							}
						}
						// Update: Show every level by some transparency
						else
						{
							// LockedTransparency is the unlock fade that the interaction pass
							// counts down. Levels without a lock icon use 0.
							float lockedIconTransparency = (level.LockedIcon != null) ? (Mathf.Clamp01(level.LockedTransparency)) : (0);

							// Icon
							if (level.LockedIcon != null)
							{
								if (lockedIconTransparency <= 0)
								{
									level.LockedIcon.gameObject.SetActive(false);
								}
								else
								{
									level.LockedIcon.LocalTransparency = lockedIconTransparency;
									// The lock icon shrinks as it fades: with
									// LobbyUIUnlockingScale 1.5 and transparency 0.5 its scale is
									// 1.25, and it reaches 1 at full opacity.
									level.LockedIcon.transform.localScale = Vector3.one * Mathf.Lerp(
										GameInfo.LobbyUIUnlockingScale, 1f, lockedIconTransparency);
									level.LockedIcon.gameObject.SetActive(true);
								}
							}
							// Index
							if (level.IndexSprite != null)
							{
								if (lockedIconTransparency > 0)
								{
									// While the lock is fading, the index blends from the normal
									// toward the locked transparency by the same amount.
									level.IndexSprite.LocalTransparency = Mathf.Lerp(
										Lobby.LevelIndexNormalTransparency,
										Lobby.LevelIndexLockedTransparency,
										lockedIconTransparency);
								}
								else if (isCompletedState == true && level.ThumbSprite != null)
								{
									level.IndexSprite.LocalTransparency = Lobby.LevelIndexCompletedTransparency;
								}
								else
								{
									level.IndexSprite.LocalTransparency = Lobby.LevelIndexNormalTransparency;
								}
							}
						}
					} // end if ~ else ~
				} // end foreach
			} // end for
		}

		private void ProcessInteractionsOnPackagesAndLevels(float time)
		{
			// Hover is tested only in Standby and Zoomed. In every other state nothing counts as
			// hovered, so all effects ease back to normal.
			bool isLobbyInteractive = (lobbyAction == LobbyActions.Standby || lobbyAction == LobbyActions.Zoomed);

			bool isOver = false;
			bool isCenter = false;
			BsLobbyPackage over_package = null;
			bool over_isIcon = false;
			BsLobbyLevel over_level = null;
			if (isLobbyInteractive == true)
			{
				isOver = GetOverInLobby(out over_package, out over_isIcon, out over_level);
				if (isOver == true)
				{
					// A level counts as hovered only if it is also selectable.
					isCenter = IsSelectableInLobby(over_level);
				}
			}

			for (int pi = 0; pi < lobbyPackages.Length; ++pi)
			{
				BsLobbyPackage package = lobbyPackages[pi];

				// Uses the active state set by RefreshLobby, so packages culled there get no
				// easing.
				if (package.Sprite == null || package.Sprite.gameObject.activeSelf == false)
					continue;

				bool isPackageOver = (isOver == true && package == over_package);

				if (package.NameSprite != null)
				{
					// The name grows when the pointer is over the package but not its icon, and
					// the icon grows in the opposite case.
					float toPackageNameScale = (isPackageOver == true && over_isIcon == false) ? 
                        (GameInfo.LobbyPackageNameOverScale) : (GameInfo.LobbyPackageNameNormalScale);
					float packageNameScaleTime = (isPackageOver == true && over_isIcon == false) ? 
                        (GameInfo.UIButtonOverTime) : (GameInfo.UIButtonNormalTime);
					// Eases from the current scale with t = time / duration, which closes that
					// share of the gap each frame and jumps to the target when a frame lasts the
					// full duration.
					float packageNameScale = Mathf.Lerp(
						package.NameSprite.transform.localScale.x,
						toPackageNameScale,
						time / packageNameScaleTime);
					package.NameSprite.transform.localScale = Vector3.one * packageNameScale;

					// Idle motion
					if (Mathf.Abs(packageNameScale - toPackageNameScale) > GameInfo.PerformanceIdleMovementMax)
					{
						// StopIdle is called every frame while any eased value is still more than
						// PerformanceIdleMovementMax from its target.
						StopIdle();
					}
				}

				if (package.IconSprite != null)
				{
					float toPackageIconScale = (isPackageOver == true && over_isIcon == true) ?
						(GameInfo.LobbyPackageIconOverScale) : (GameInfo.LobbyPackageIconNormalScale);
					float packageIconScaleTime = (isPackageOver == true && over_isIcon == true) ? 
                        (GameInfo.UIButtonOverTime) : (GameInfo.UIButtonNormalTime);
					float packageIconScale = Mathf.Lerp(
						package.IconSprite.transform.localScale.x,
						toPackageIconScale,
						time / packageIconScaleTime);
					package.IconSprite.transform.localScale = Vector3.one * packageIconScale;

					// Idle motion
					if (Mathf.Abs(packageIconScale - toPackageIconScale) > GameInfo.PerformanceIdleMovementMax)
					{
						StopIdle();
					}
				}

				// Whether all package, lines, buttons is left or right half about Screen Center
				bool isPackageCentered = IsPackageCentered(package, false);

				foreach (BsLobbyLevel level in package.Levels)
				{
					bool isLevelOver = (isOver == true && level == over_level && isCenter == true);
					bool isLevelSelected = IsSelectedInLobby(level);

					if (level.Sprite != null)
					{
						float toLevelScale = (isLevelOver == true) ?
							(GameInfo.LobbyLevelIconOverScale) : (GameInfo.LobbyLevelIconNormalScale);
						float levelScaleTime = (isLevelOver == true) ? 
                            (GameInfo.UIButtonOverTime) : (GameInfo.UIButtonNormalTime);
						level.Scale = Mathf.Lerp(
							level.Scale,
							toLevelScale,
							time / levelScaleTime);
						// level.Scale is kept apart from the transform and multiplies the level's
						// base scale, Scale0.
						level.Sprite.transform.localScale = level.Scale0 * level.Scale;

						// Idle motion
						if (Mathf.Abs(level.Scale - toLevelScale) > GameInfo.PerformanceIdleMovementMax)
						{
							StopIdle();
						}
					}

					if (level.OverSprite != null)
					{
						float toLevelOverTransparency;
						// Completed levels with a thumbnail use their own hover transparencies;
						// MyPhotos levels are not included here unless completed.
						if (level.LevelInfo.State == BsLevelInfo.States.Completed && level.ThumbSprite != null)
						{
							toLevelOverTransparency = (isLevelOver == true) ?
								(GameInfo.LobbyLevelCompletedIconOverTransparency) : (GameInfo.LobbyLevelCompletedIconNormalTransparency);
						}
						else
						{
							toLevelOverTransparency = (isLevelOver == true) ?
								(GameInfo.LobbyLevelIconOverTransparency) : (GameInfo.LobbyLevelIconNormalTransparency);
						}
						float levelOverTransparencyTime = (isLevelOver == true) ? 
                            (GameInfo.UIButtonOverTime) : (GameInfo.UIButtonNormalTime);
						float levelOverTransparency = Mathf.Lerp(
							level.OverSprite.LocalTransparency,
							toLevelOverTransparency,
							time / levelOverTransparencyTime);
						// At zero or below the sprite is hidden and its stored transparency is not
						// written.
						if (levelOverTransparency <= 0)
						{
							level.OverSprite.gameObject.SetActive(false);
						}
						else
						{
							level.OverSprite.gameObject.SetActive(true);
							level.OverSprite.LocalTransparency = levelOverTransparency;
						}

						// Idle motion
						if (Mathf.Abs(toLevelOverTransparency - level.OverSprite.LocalTransparency) > GameInfo.PerformanceIdleMovementMax)
						{
							StopIdle();
						}
					}

					if (level.SelectedSprite != null)
					{
						// The selection highlight fades toward 1 using the pressed-up time when
						// selected, and toward 0 using the pressed-down time otherwise.
						float toLevelSelectedTransparency = (isLevelSelected == true) ? 1 : 0;
						float levelSelectedTransparencyTime = (isLevelSelected == true) ? 
                            (GameInfo.UIButtonPressedUpTime) : (GameInfo.UIButtonPressedDownTime);

						// In test mode the selected level's name is shown in the debug text.
						if (xIsGameTest == true && isLevelSelected == true && xNameText != null)
							xNameText.text = level.LevelInfo.name;

						float levelSelectedTransparency = Mathf.Lerp(
							level.SelectedSprite.LocalTransparency,
							toLevelSelectedTransparency,
							time / levelSelectedTransparencyTime);
						if (levelSelectedTransparency <= 0)
						{
							level.SelectedSprite.gameObject.SetActive(false);
						}
						else
						{
							level.SelectedSprite.gameObject.SetActive(true);
							level.SelectedSprite.LocalTransparency = levelSelectedTransparency;
						}

						// Idle motion
						if (Mathf.Abs(toLevelSelectedTransparency - level.SelectedSprite.LocalTransparency) > GameInfo.PerformanceIdleMovementMax)
						{
							StopIdle();
						}
					}

					//
					// Clear Fixed mode
					//
					if (level.LockedIsFixed == true && isPackageCentered == true &&
						level.LevelInfo.State != BsLevelInfo.States.Locked && lobbyPackagesOffsetToPage < 0)
					{
						// A fixed lock icon stays at full opacity until its package is centered,
						// the level is no longer locked and no paging target is pending. Then it
						// is released to fade.
						level.LockedIsFixed = false;
					}

					// Locked icon fade out
					if (level.LockedTransparency > 0 && level.LockedIsFixed == false)
					{
						// Fades at 1/LobbyUIUnlockingTime per second: with 0.5 s and a 0.1 s frame
						// it drops by 0.2, and it is clamped at 0.
						level.LockedTransparency -= time / GameInfo.LobbyUIUnlockingTime;
						if (level.LockedTransparency <= 0)
						{
							level.LockedTransparency = 0;
						}
					}
				}
			}
		}
		#endregion

		#region Shop

		private void LoadShops()
		{
			// It should be unloaded every change of scene
			if (xIsLog == true && (xLog & xLogs.Shop) != 0)
			{
				// Logs only when logging is on and the Shop log flag is set.
				xPrintLog(xLogs.Shop, "LoadShops").xPrintLn();
			}

			foreach (BsLobbyPackageShop shop in Lobby.PackageShops)
			{
				if (shop.Sprite != null)
				{
					// Each shop sprite is switched on so its components can load, and switched off
					// again after its header and lines are registered.
					shop.Sprite.gameObject.SetActive(true);
					shop.Sprite.LoadAllComponents();
				}

				if (shop.Header != null)
				{
					// Every header, title, description and button is registered with
					// AddButtonToUI, passing false.
					AddButtonToUI(shop.Header, false);
				}

				foreach (BsLobbyPackageShopLine shopLine in shop.Lines)
				{
					if (shopLine.Sprite != null)
					{
						shopLine.Sprite.LoadAllComponents();
					}

					if (shopLine.Title != null)
					{
						AddButtonToUI(shopLine.Title, false);
					}

					if (shopLine.Desc != null)
					{
						AddButtonToUI(shopLine.Desc, false);
					}

					if (shopLine.Button != null)
					{
						AddButtonToUI(shopLine.Button, false);
					}
				}

				if (shop.Sprite != null)
				{
					shop.Sprite.gameObject.SetActive(false);
				}
			}

			if (Lobby.ShopMessageTitle != null)
			{
				AddButtonToUI(Lobby.ShopMessageTitle, false);
			}

			if (Lobby.ShopMessageDesc != null)
			{
				AddButtonToUI(Lobby.ShopMessageDesc, false);
			}

			// Resets all shop state to "nothing selected". The update counter starts at -1, unlike
			// the other fields, which start at zero.
			shopSelected = null;
			shopPackage = null;
			shopAction = ShopActions.NotSelected;
			shopActionTimer = 0;
			shopLinesAppearance = 0f;
			shopPersistenceDataUpdateCounter = -1;
			shopOffsetRatio = 0f;
			shopPurchasingIsInProgress = false;
			shopPurchasingWaitingTimer = 0f;
			shopInitAttemptIndexInALoop = 0;
			shopInitAttemptCounter = 0;
		}

		private void UpdateShop()
		{
			// Runs the shop logic each frame on the shared PerformanceTime step.
			ProcessShop(PerformanceTime);
		}

		private void ProcessShop(float time)
		{
			// Passes on the current shopAction, so the overload acts on whichever shop state is
			// active.
			ProcessShop(shopAction, time);
		}
		#endregion
	}
}
