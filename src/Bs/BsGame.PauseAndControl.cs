/*
 * Handles the pause, time scale and control setup side of the game: tearing down the finished-map
 * visuals, hiding or switching off in-game buttons, and resetting touch, drag, leaning, tutorial,
 * multi-layer and arrow control state. Pausing combines a nested manual counter with Unity's
 * application pause and focus loss, and only transitions reach time scale and audio. LoadControl
 * must run first, because it allocates the drag buffers and builds, once, the layer-selector
 * tables keyed by layer count. RefreshControlOnMap then picks a control type from the current map,
 * and SelectMultiLayerControl later takes the table that matches the map's layer count.
 * EnableInteractions and DisableInteractions are guarded toggles that reset input state before
 * RefreshControl runs.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;
using System;


namespace Bs {
public partial class BsGame : LoadableComponent, BsPerformanceListener {

	/// <summary>
	/// Clears the finished-level info and destroys both finished-map sprites, storing whatever
	/// Toolkit.Destroy returns back into the fields. The background sprite belongs to Game, so it
	/// is only deactivated, not destroyed.
	/// </summary>
	private void DeleteFinishedMapColorsSprite() {
		KillCompleteEffect();
		
		finishedLevelInfo = null;
		
		finishedMapColorsSprite = Toolkit.Destroy(finishedMapColorsSprite);
		finishedMapClearSprite = Toolkit.Destroy(finishedMapClearSprite);
		if (Game.FinishedMapBGSprite != null) {
			Game.FinishedMapBGSprite.gameObject.SetActive(false);

		}
		FlushMapImageForMyPhotosOnFinished();
	}



	/// <summary>
	/// Hides the text, navigation, share and hint buttons but leaves the tap-free and tutorial
	/// buttons alone. HideGameButtons combines this with the other two hide methods to hide every
	/// game button.
	/// </summary>
	private void HideGameButtonsButTutorialAndTapfree() {
			HideButton(Game.TopText);
			HideButton(Game.NextLevel);
			HideButton(Game.BackToLobby);
			HideButton(Game.ShareLobby);
			HideButton(Game.HintButton);
			HideButton(Game.HintHelpButton);
	}
	
	private void HideGameButtons() {
		HideGameButtonsButTutorialAndTapfree();
		HideTapFreeButtons();
		HideTutorialButtons();
	}
	
	private void HideTapFreeButtons() {
			HideButton(Game.TapFreeButton);
			HideButton(Game.StopButton);
	}

	/// <summary>
	/// When isHidingAllSprites is false, only the buttons are hidden and the phone container's
	/// transparency and the hider background keep their current state.
	/// </summary>
	private void HideTutorialButtons(bool isHidingAllSprites = true) {
			HideButton(Game.Sliding360Button);
			HideButton(Game.TutorialPlayButton);
			HideButton(Game.TapFreeSelectPhone);
			HideButton(Game.TapFreeSelectText);
			HideButton(Game.TapFreeSelectYesText);
			HideButton(Game.TapFreeSelectNoText);
			HideButton(Game.TapFreeBottomText);
			
			if (isHidingAllSprites) {
				if (Game.TapFreeSelectPhoneContainer != null) {
					Game.TapFreeSelectPhoneContainer.LocalTransparency = 0;
				}
				if (Game.HiderBG != null) {
					Game.HiderBG.gameObject.SetActive(false);
				}
			}
	}
	
	/// <summary>
	/// Uses OffButton on the same buttons that HideGameButtons passes to HideButton. Like
	/// HideTutorialButtons with its default argument, it also always clears the phone container and
	/// hides the hider background.
	/// </summary>
	private void SetOffGameButtons() {
		OffButton(Game.TopText);
		OffButton(Game.NextLevel);
		OffButton(Game.BackToLobby);
		OffButton(Game.ShareLobby);
		OffButton(Game.HintButton);
		OffButton(Game.HintHelpButton);

		OffButton(Game.TapFreeButton);
		OffButton(Game.StopButton);
		
		OffButton(Game.Sliding360Button);
		OffButton(Game.TutorialPlayButton);
		OffButton(Game.TapFreeSelectPhone);
		OffButton(Game.TapFreeSelectText);
		OffButton(Game.TapFreeSelectYesText);
		OffButton(Game.TapFreeSelectNoText);
		OffButton(Game.TapFreeBottomText);
		
		if (Game.TapFreeSelectPhoneContainer != null) {
			Game.TapFreeSelectPhoneContainer.LocalTransparency = 0;
		}
		if (Game.HiderBG != null) {
			Game.HiderBG.gameObject.SetActive(false);
		}
	}
	

	/// <summary>
	/// Reports false when the main camera is not an OrthoCamera, because the "as" cast then yields
	/// null.
	/// </summary>
	private bool IsTouchDown() {
		var cam = Globals.Current.MainCamera as OrthoCamera;
		if (cam == null) return false;
		return cam.Touch1IsDown || cam.Touch2IsDown;
	}


	/// <summary>
	/// Pauses nest, so each Pause needs a matching Unpause. For example, Pause, Pause, Unpause
	/// leaves the counter at 1 and the game still paused.
	/// </summary>
	public void Pause() {
		pausesCounter++;
		
		if (xIsLog && xLog.IsFlag(xLogs.Action)) {
			xPrintLog(xLogs.Action, "Pause").xPrintLog("Counter:").xPrintLog(pausesCounter).xPrintLn();
		}

		RefreshPause();
	}
	
	public void Unpause() {
		if (xIsLog && xLog.IsFlag(xLogs.Action)) {
			xPrintLog(xLogs.Action, "Unpause").xPrintLog("Counter:").xPrintLog(pausesCounter).xPrintLn();
		}
		
		pausesCounter--;
		
		// An Unpause without a matching Pause makes the counter negative and throws.
		if (pausesCounter < 0) {
			throw new UnityException("Too many pauses!");
		}

		RefreshPause();
	}
	
	
	/// <summary>
	/// The game counts as paused if any of the three sources holds. The early return means time
	/// scale and audio are refreshed only when the combined state actually flips.
	/// </summary>
	private void RefreshPause() {
		var isPaused = pausesCounter > 0 || isPausedByUnity || isPausedByLostingFocus;
		if (isPaused == mIsPaused) return;
		
		mIsPaused = isPaused;
		
		RefreshTimeScale();
		RefreshAudios();
	}
	
	/// <summary>
	/// Unity message. Repeated calls with the same value are ignored, so only real transitions are
	/// logged and refreshed.
	/// </summary>
	private void OnApplicationPause(bool isPaused) {
		if (isPausedByUnity == isPaused) return;
		
		if (xIsLog && xLog.IsFlag(xLogs.Action)) {
			xPrintLog(xLogs.Action, "OnApplicationPause").xPrintLog("isPaused:").xPrintLog(isPaused).xPrintLn();
		}

		isPausedByUnity = isPaused;

		RefreshPause();
	}
	
	private void OnApplicationFocus(bool isFocus) {
		// Focus loss is stored inverted: losing focus sets the flag, and regaining focus clears
		// it. A call that matches the stored state does nothing.
		if (isPausedByLostingFocus == (!isFocus)) return;
		
		if (xIsLog && xLog.IsFlag(xLogs.Action)) {
			xPrintLog(xLogs.Action, "OnApplicationFocus").xPrintLog("isFocus:").xPrintLog(isFocus).xPrintLn();
		}

		isPausedByLostingFocus = !isFocus;
		
		RefreshPause();
	}
	
	
	/// <summary>
	/// Stores the wanted scale. While the app is paused or unfocused, RefreshTimeScale keeps
	/// Time.timeScale at 0, and this stored value comes back once both flags clear.
	/// </summary>
	public void SetTimeScale(float value) {
		if (mTimeScale == value) return;
		
		mTimeScale = value;
		
		RefreshTimeScale();
	}

	/// <summary>
	/// Only the Unity pause and focus-loss flags force a zero scale here. A manual Pause changes
	/// mIsPaused and reaches RefreshAudios, but leaves Time.timeScale at mTimeScale.
	/// </summary>
	private void RefreshTimeScale() {
		if (isPausedByUnity || isPausedByLostingFocus) {
			Time.timeScale = 0;
		} else {
			Time.timeScale = mTimeScale;
		}
	}
	
	
	/// <summary>
	/// Texture flushes for sprites and maps run before Resources.UnloadUnusedAssets, and a forced
	/// managed collection runs last.
	/// </summary>
	private void FlushAllAndGC() {
		var alphaJPGManager = AlphaJPGManager.Current;
		if (alphaJPGManager != null) {
			alphaJPGManager.FlushTexturesFromAllSprites();
		}
		
		BsMap.FlushTexturesFromGC();
		
		Resources.UnloadUnusedAssets();
		
		System.GC.Collect();
	}
	
	
	/// <summary>
	/// Within this file, only LoadControl and RefreshControlOnMap assign the type.
	/// </summary>
	public ControlTypes ControlType { get; private set; }
	
	public bool IsControl {
		get {
			return ControlType != ControlTypes.NotSelected;
		}
	}
	
	/// <summary>
	/// Mirrors controlIsEnabled, which only EnableInteractions and DisableInteractions toggle after
	/// LoadControl.
	/// </summary>
	private bool IsControlInteracting {
		get {
			return controlIsEnabled;
		}
	}
	

	private bool controlLeaningIsSpeeding {
		get {
			return controlLeaningSpeedingMax > 0;
		}
	}
	
	private bool controlLeaningIsSpeedingMore {
		get {
			return controlLeaningSpeedingMax > 0.25f;
		}
	}
	
	/// <summary>
	/// The larger absolute axis of the leaning value. For example, (0.1, -0.3) gives 0.3, which
	/// counts as both speeding (above 0) and speeding more (above 0.25); (0.2, 0) gives 0.2, which
	/// counts as speeding only.
	/// </summary>
	private float controlLeaningSpeedingMax {
		get {
			return Mathf.Max(Mathf.Abs(controlLeaningSpeedingValue.x), Mathf.Abs(controlLeaningSpeedingValue.y));
		}
	}

	/// <summary>
	/// Resets every control field to its idle value and prepares the control sprites. It must run
	/// before ClearInteractions or DisableInteractions, because those clear the drag arrays
	/// allocated here.
	/// </summary>
	private void LoadControl() {
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "LoadControl").xPrintLn();
		}

		ControlType = ControlTypes.NotSelected;
		controlAction = ControlActions.StandBy;
		controlTimer = 0;
		controlTime = 0;
		controlHintWasUsed = false;

		controlIsEnabled = false;
		
		controlTouch1IsDown = controlTouch1WasDown = false;
		controlTouch1Pos = controlTouch1LastPos = Vector2.zero;
		controlTouch1WasPressedDownInDragRect = false;

		controlArrowKeysSpeed = Vector2.zero;
		controlArrowControlSpeed = Vector2.zero;

		controlTouch2IsDown = controlTouch2WasDown = false;
		controlTouch2Pos = controlTouch2LastPos = Vector2.zero;

		controlDragRect = new Rect();
		
		// A fixed window of GameInfo.ControlDragFrameNumber drag samples. It is later zeroed in
		// place, never reallocated, outside this method.
		controlDragFrameMoves = new Vector2[GameInfo.ControlDragFrameNumber];
		controlDragFrameTimes = new float[GameInfo.ControlDragFrameNumber];
		controlDragFrameIndex = 0;
		controlDragSpeed = Vector2.zero;
		controlDragLastMovement = Vector2.zero;

		controlLeaningIsControlling = false;
		controlLeaningSpeedingValue = Vector2.zero;
		controlLeaningTimer = 0;
		controlLeaningPauseRatio = 0;


		
		if (Game.Canvas != null) {
			Game.Canvas.LoadComponent();
			Game.Canvas.Transform.LoadHy();
			Game.Canvas.Transform.RefreshAllTransform();
		}
		
		if (Game.TutorialHandSprite != null) {
			Game.TutorialHandSprite.LoadAllComponents();
			Game.TutorialHandSprite.gameObject.SetActive(false);
		}

		if (Game.TutorialTouchSprite != null) {
			Game.TutorialTouchSprite.LoadAllComponents();
			Game.TutorialTouchSprite.gameObject.SetActive(false);
		}

		if (Game.TutorialSideArrowsSprite != null) {
			Game.TutorialSideArrowsSprite.LoadAllComponents();
			Game.TutorialSideArrowsSprite.gameObject.SetActive(false);
		}
		
		controlTutorialIsClosing = false;
		controlTutorialHandTransparency = 0;
		controlTutorialHandAnimationValue = 0;
		controlTutorialHandAnimationCounter = 100;
		controlTutorialHandOnLayerSelector = null;
		controlTutorialSideArrowsTransparency = 0;
		
		controlSlidingTransparency = 0;
		if (Game.ControlSlidingSprite != null) {
			Game.ControlSlidingSprite.LoadAllComponents();
			Game.ControlSlidingSprite.gameObject.SetActive(false);
		}

		if (Game.ControlMultiLayerYLockedSprite != null) {
			var ctrlMYSprite = Game.ControlMultiLayerYLockedSprite;
			ctrlMYSprite.LoadAllComponents();
			ctrlMYSprite.gameObject.SetActive(true);
			
			// Scans the children named "1" to "9". Child i is the layout for a map with i layers,
			// and its own children "1" to i are the individual layer buttons. Missing layouts are
			// skipped, and found ones are stored by layer count, overwriting entries from an
			// earlier load.
			for (int i = 1; i < 10; ++i) {
				controlMLCurrentLayerSprite = ctrlMYSprite.transform.FindChild<AnySprite>("" + i);
				if (controlMLCurrentLayerSprite == null) continue;
				
				// Reuses controlMLLayerSelectors as the array being filled. A slot stays null when
				// its layer child is missing.
				controlMLLayerSelectors = new BsGameLayerSelector[i];
				
				controlMLLayerSpritesByLayerNumber[i] = controlMLCurrentLayerSprite; 
				controlMLLayerSelectorsByLayerNumber[i] = controlMLLayerSelectors; 

				for (int j = 0; j < i; ++j) {
					var layerIndex = j + 1;
					
					var layerSprite = controlMLCurrentLayerSprite.transform.FindChild<AnySprite>("" + layerIndex);
					if (layerSprite == null) continue;
					
					layerSprite.LoadAllComponents();
					
					var container = layerSprite.transform.FindChild<AnySprite>("container");
					// Without a "container" child, the left, right and number sprites are searched
					// directly under the layer sprite.
					if (container == null) container = layerSprite;
					
					var layerSelector = new BsGameLayerSelector();
					controlMLLayerSelectors[j] = layerSelector;
					layerSelector.LayerIndex = layerIndex;
					
					layerSelector.Sprite = layerSprite;
					layerSelector.ScaleOriginal = layerSprite.transform.localScale;
					layerSelector.ScaleRatio = 1.0f;
					
					// Takes the colour and material currently held in the control button fields.
					// SelectMultiLayerControl reapplies the normal colour when a layout is chosen.
					layerSelector.Color = controlButtonNormalColor;
					layerSelector.Material = controlButtonMaterial;

					layerSelector.LeftSprite = container.transform.FindChild<AnySprite>("left");
					if (layerSelector.LeftSprite != null) {
						layerSelector.LeftOffset = layerSelector.LeftSprite.transform.localPosition;
					} else {
						layerSelector.LeftOffset = Vector3.zero;
					}
					SetColorOnSprites(layerSelector.LeftSprite, layerSelector.Color, layerSelector.Material);
					
					layerSelector.RightSprite = container.transform.FindChild<AnySprite>("right");
					if (layerSelector.RightSprite != null) {
						layerSelector.RightOffset = layerSelector.RightSprite.transform.localPosition;
					} else {
						layerSelector.RightOffset = Vector3.zero;
					}
					SetColorOnSprites(layerSelector.RightSprite, layerSelector.Color, layerSelector.Material);

					// Distance between the left and right local positions, with a missing side
					// counted as the origin. For example, left (-2,0,0) and right (2,0,0) give 4.
					layerSelector.SideDistanceOriginal = (layerSelector.RightOffset - layerSelector.LeftOffset).magnitude;
					layerSelector.SideDistanceRatio = 1.0f;
					layerSelector.SideTransparency = 1.0f;
					
					layerSelector.NumberSprite = container.LoadChild<TextMeshProSprite>();
					
					layerSelector.NumberScaleOriginal = layerSelector.NumberSprite != null ? layerSelector.NumberSprite.transform.localScale : Vector3.one;
					layerSelector.NumberScaleRatio = 1.0f;
					SetColorOnSprites(layerSelector.NumberSprite, layerSelector.Color, layerSelector.Material);
					layerSelector.NumberTransparency = 1.0f;
					
					layerSelector.MapLayerFlashRatio = 0;
				}
				
				// The root is turned on for the scan and turned off again after it, so every
				// layout starts hidden until SelectMultiLayerControl shows one.
				controlMLCurrentLayerSprite.gameObject.SetActive(false);
			}
			
			ctrlMYSprite.gameObject.SetActive(false);
		}
		
		// Resets the scratch fields used by the loop, so that no layout counts as current after
		// loading.
		controlMLLayerSelectors = new BsGameLayerSelector[0];
		controlMLCurrentLayerSprite = null;
		controlMLYTransparency = 0;



		
		controlTutorialAction = ControlTutorialActions.Off;
		controlTutorialTimer = 0;
		controlTutorialTimer2 = 0;
		controlTutorialRealTimer = 0;


		
		controlHintAction = ControlHintActions.Off;
		controlHintTimer = 0;
		controlHintTime = 0;
		controlHintCounter = 0;


		
		controlArrowsAction = ControlArrowsActions.Off;
		controlArrowsTimer = 0;
		if (Game.ArrowsSprite != null) {
			Game.ArrowsSprite.LoadComponent();
			if (Game.ArrowsCenterSprite != null) {
				Game.ArrowsCenterSprite.LoadComponent();
				Game.ArrowsCenterSprite.transform.localPosition = Vector3.zero;
				Game.ArrowsCenterSprite.transform.localScale = Vector3.one;
			}
			if (Game.ArrowsCenterSprite != null) {
				Game.ArrowsCenterSprite.LoadComponent();
				Game.ArrowsCenterSprite.LocalTransparency = 0;
			}
			if (Game.ArrowsRightSprite != null) {
				Game.ArrowsRightSprite.LoadComponent();
				Game.ArrowsRightSprite.LocalTransparency = 0;
			}
			if (Game.ArrowsLeftSprite != null) {
				Game.ArrowsLeftSprite.LoadComponent();
				Game.ArrowsLeftSprite.LocalTransparency = 0;
			}
			if (Game.ArrowsUpSprite != null) {
				Game.ArrowsUpSprite.LoadComponent();
				Game.ArrowsUpSprite.LocalTransparency = 0;
			}
			if (Game.ArrowsDownSprite != null) {
				Game.ArrowsDownSprite.LoadComponent();
				Game.ArrowsDownSprite.LocalTransparency = 0;
			}

			// The arrows root is left hidden, and SetArrowsControl decides its state later from
			// RefreshControlOnMap.
			Game.ArrowsSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Z-sliding takes precedence over Y-locking: a map with both flags gets Sliding. A null map or
	/// isCompleted forces NotSelected. When the type is unchanged, the method returns before
	/// colours are re-read or interactions reset.
	/// </summary>
	private void RefreshControlOnMap(bool isCompleted = false) {
		var prevControlType = ControlType;
		
		if (CurrentMap == null || isCompleted) {
			ControlType = ControlTypes.NotSelected;
		} else if (CurrentMap.IsZSliding) {
			ControlType = ControlTypes.Sliding;
		} else if (CurrentMap.IsYLocked) {
			ControlType = ControlTypes.MultiLayerYLocked;
		} else {
			ControlType = ControlTypes.NotSelected;
		}
		
		if (prevControlType == ControlType) return;

		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "RefreshControlOnMap").xPrintLog("CurrentMap:").xPrintLog(CurrentMap).xPrintLog(", ControlType:").xPrintLog(ControlType).xPrintLn();
		}

		if (CurrentMap != null) {
			// Every cursor, selection and text colour is read with the same isCompleted flag, then
			// pushed to the tutorial and sliding sprites and to the UI.
			controlButtonMaterial = CurrentMap.GetCursorMaterial(isCompleted);
			controlButtonNormalColor = CurrentMap.GetCursorColor(isCompleted);
			controlButtonSelectionColor = CurrentMap.GetSelectionColor(isCompleted);
			controlButtonReadyColor = CurrentMap.GetReadyColor(isCompleted);
			controlButtonTextColor = CurrentMap.GetTextColor(isCompleted);
			controlButtonTextBGColor = CurrentMap.GetTextBGColor(isCompleted);
			
			SetColorOnSprites(Game.TutorialHandSprite, controlButtonSelectionColor, null);
			SetColorOnSprites(Game.TutorialSideArrowsSprite, controlButtonSelectionColor, null);
			SetColorOnSprites(Game.ControlSlidingSprite, controlButtonSelectionColor, null);
			
			SetUIColorsByControl(isCompleted);
		}
		
		
		// Input is cleared and any multi-layer layout removed before the new type's begin action
		// runs, so the new control starts from a clean state.
		ClearInteractions();
		
		RemoveMultiLayerControl();
		
		if (ControlType == ControlTypes.NotSelected) {
			ProcessControl(ControlActions.StandBy);
		} else if (ControlType == ControlTypes.Sliding) {
			ProcessControl(ControlActions.SlidingBegin);
		} else if (ControlType == ControlTypes.MultiLayerYLocked) {
			ProcessControl(ControlActions.MLYBegin);
		} else {
			// Reached only by a ControlTypes value without a branch above.
			throw new UnityException("Not supported!");
		}
		
		SetArrowsControl();
	}

	/// <summary>
	/// Seeds both touches from the camera's current state with "was down" equal to "is down". A
	/// finger still held across a control change is therefore not seen as a fresh press by
	/// ApplyDraggingIsGoingOn.
	/// </summary>
	private void ClearInteractions() {
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "ClearInteractions").xPrintLn();
		}

		var cam = Globals.Current.MainCamera as OrthoCamera;
		if (cam == null) return;
		
		controlTouch1IsDown = controlTouch1WasDown = cam.Touch1IsDown;
		controlTouch1Pos = controlTouch1LastPos = cam.TouchToWorldPoint(cam.Touch1Pos);
		// On mobile, a released touch takes GameInfo.Mobile_TouchPosWhileUp as its position
		// instead of the camera's reported point.
		if (Globals.IsMobile && !cam.Touch1IsDown) { //due to unity bugs for mobile
			controlTouch1Pos = controlTouch1LastPos = GameInfo.Mobile_TouchPosWhileUp;
		}
		controlTouch1WasPressedDownInDragRect = false;

		controlArrowKeysSpeed = Vector2.zero;
		controlArrowControlSpeed = Vector2.zero;

		controlTouch2IsDown = controlTouch2WasDown = cam.Touch2IsDown;
		controlTouch2Pos = controlTouch2LastPos = cam.TouchToWorldPoint(cam.Touch2Pos);
		if (Globals.IsMobile && !cam.Touch2IsDown) { //due to unity bugs for mobile
			controlTouch2Pos = controlTouch2LastPos = GameInfo.Mobile_TouchPosWhileUp;
		}
		
		// The drag area is the safe-area view shrunk by the border on every side. For example, x
		// 0, y 0, width 10, height 20 with a border of 1 becomes x 1, y 1, width 8, height 18.
		controlDragRect = cam.GetViewRectOfSafeArea();
		if (GameInfo.ControlDragRectBorderToScreen > 0) {
			controlDragRect.x += GameInfo.ControlDragRectBorderToScreen;
			controlDragRect.y += GameInfo.ControlDragRectBorderToScreen;
			controlDragRect.width -= GameInfo.ControlDragRectBorderToScreen * 2;
			controlDragRect.height -= GameInfo.ControlDragRectBorderToScreen * 2;
		}

		for (int i = 0; i < controlDragFrameMoves.Length; ++i) {
			controlDragFrameMoves[i] = Vector2.zero;
			controlDragFrameTimes[i] = 0;
		}
		controlDragFrameIndex = 0;
		controlDragSpeed = Vector2.zero;
		controlDragLastMovement = Vector2.zero;
		
		controlLeaningIsControlling = false;
		controlLeaningSpeedingValue = Vector2.zero;
		controlLeaningTimer = 0;
		controlLeaningPauseRatio = 0;
	}


	/// <summary>
	/// Does nothing if interactions are already enabled. Input is re-seeded from the camera before
	/// RefreshControl, so the control sees the current touches.
	/// </summary>
	private void EnableInteractions() {
		if (controlIsEnabled) return;
		
		controlIsEnabled = true;
		
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "EnableInteractions").xPrintLn();
		}
		
		ClearInteractions();



		RefreshControl();



		EnableAccelerometer();
	}
	
	/// <summary>
	/// Does nothing if interactions are already disabled. Unlike enabling, it zeroes the touch
	/// state instead of reading the camera, and also resets the tutorial hand and side-arrow state,
	/// before switching the accelerometer off and refreshing.
	/// </summary>
	private void DisableInteractions() {
		if (!controlIsEnabled) return;
		
		controlIsEnabled = false;
		
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "DisableInteractions").xPrintLn();
		}
		
		controlTouch1IsDown = controlTouch1WasDown = false;
		controlTouch1Pos = controlTouch1LastPos = Vector2.zero;
		controlTouch1WasPressedDownInDragRect = false;

		controlArrowKeysSpeed = Vector2.zero;
		controlArrowControlSpeed = Vector2.zero;

		controlTouch2IsDown = controlTouch2WasDown = false;
		controlTouch2Pos = controlTouch2LastPos = Vector2.zero;
		
		for (int i = 0; i < controlDragFrameMoves.Length; ++i) {
			controlDragFrameMoves[i] = Vector2.zero;
			controlDragFrameTimes[i] = 0;
		}
		controlDragFrameIndex = 0;
		controlDragSpeed = Vector2.zero;
		controlDragLastMovement = Vector2.zero;
		
		controlLeaningIsControlling = false;
		controlLeaningSpeedingValue = Vector2.zero;
		controlLeaningTimer = 0;
		controlLeaningPauseRatio = 0;
		
		controlTutorialIsClosing = false;
		controlTutorialHandTransparency = 0;
		controlTutorialHandAnimationValue = 0;
		controlTutorialHandAnimationCounter = 100;
		controlTutorialHandOnLayerSelector = null;
		controlTutorialSideArrowsTransparency = 0;
		



		DisableAccelerometer();
		
		RefreshControl();
	}


	/// <summary>
	/// Always removes the current layout first. The map's layer count then picks the table built by
	/// LoadControl: a 3-layer map uses layout "3" and its selectors for layers 1 to 3, each reset
	/// to full scale, full opacity and the normal colour.
	/// </summary>
	private void SelectMultiLayerControl() {
		RemoveMultiLayerControl();
		
		if (CurrentMap == null) return;
		
		var ctrlMYSprite = CurrentMap.IsYLocked ? Game.ControlMultiLayerYLockedSprite : null;
		if (ctrlMYSprite == null) return;
		
		ctrlMYSprite.gameObject.SetActive(true);
		
		var layerCount = CurrentMap.Layers.Length;
		
		// Dictionary.TryGetValue writes the default (null) into the out field when the key is
		// missing.
		if (!controlMLLayerSpritesByLayerNumber.TryGetValue(layerCount, out controlMLCurrentLayerSprite)) return;
		if (!controlMLLayerSelectorsByLayerNumber.TryGetValue(layerCount, out controlMLLayerSelectors)) return;
		
		for (int i = 0; i < layerCount; ++i) {
			var layerSelector = controlMLLayerSelectors[i];
			
			layerSelector.ScaleRatio = 1.0f;

			layerSelector.Color = controlButtonNormalColor;
			SetColorOnSprites(layerSelector.LeftSprite, layerSelector.Color, layerSelector.Material);
			SetColorOnSprites(layerSelector.RightSprite, layerSelector.Color, layerSelector.Material);
			layerSelector.SideDistanceRatio = 1.0f;
			layerSelector.SideTransparency = 1.0f;
		
			layerSelector.NumberScaleRatio = 1.0f;
			SetColorOnSprites(layerSelector.NumberSprite, layerSelector.Color, layerSelector.Material);
			layerSelector.NumberTransparency = 1.0f;
			
			layerSelector.MapLayerFlashRatio = 0;
		}
		
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "SelectMultiLayerControl").xPrintLog("layerNumber:").xPrintLog(layerCount).xPrintLn();
		}

		RefreshControl();
	}
	
	/// <summary>
	/// Hides the current layout and the root sprite, and leaves an empty selector array rather than
	/// null.
	/// </summary>
	private void RemoveMultiLayerControl() {
		if (controlMLCurrentLayerSprite != null) {
			controlMLCurrentLayerSprite.gameObject.SetActive(false);
			controlMLCurrentLayerSprite = null;
		}
		controlMLLayerSelectors = new BsGameLayerSelector[0];
		
		Game.ControlMultiLayerYLockedSprite.gameObject.SetActive(false);
		
		if (xIsLog && xLog.IsFlag(xLogs.Control)) {
			xPrintLog(xLogs.Control, "RemoveMultiLayerControl").xPrintLn();
		}
	}
	
	
	/// <summary>
	/// The sliding or multi-layer control has ended only after it reaches its end action and its
	/// fade has brought transparency down to 0. NotSelected never reports an end.
	/// </summary>
	public bool IsControlEnd() {
		if (ControlType == ControlTypes.NotSelected) return false;
		
		if (ControlType == ControlTypes.Sliding) {
			if (controlAction == ControlActions.SlidingEnd
			&& controlSlidingTransparency <= 0.0f
			) return true;
			return false;
		}
		
		if (ControlType == ControlTypes.MultiLayerYLocked) {
			if (controlAction == ControlActions.MLYEnd
			&& controlMLYTransparency <= 0.0f
			) return true;
			return false;
		}
		
		return false;
	}
	
	/// <summary>
	/// Without isReadyAndHidden, reaching the ready action is enough. With it, the control's
	/// transparency must also have dropped to 0.
	/// </summary>
	public bool IsControlReady(bool isReadyAndHidden = false) {
		if (ControlType == ControlTypes.NotSelected) return false;
		
		if (ControlType == ControlTypes.Sliding) {
			if (controlAction == ControlActions.SlidingReady) {
				if (!isReadyAndHidden || controlSlidingTransparency <= 0.0f) {
					return true;
				}
			}
			return false;
		}
		
		if (ControlType == ControlTypes.MultiLayerYLocked) {
			if (controlAction == ControlActions.MLYReady) {
				if (!isReadyAndHidden || controlMLYTransparency <= 0.0f) {
					return true;
				}
			}
			return false;
		}
		
		return false;
	}


	/// <summary>
	/// Decides, on the frame a touch goes down (or whenever forced), whether it started inside the
	/// drag area and not over a button. Arrow control skips the button check. The flag then holds
	/// while the touch stays down, even outside the area, and clears on release.
	/// </summary>
	private void ApplyDraggingIsGoingOn(bool isForcedToContinue = false, bool isArrowControlled = false) {
		if (controlTouch1IsDown) {
			if (!controlTouch1WasDown || isForcedToContinue) {
				if (controlDragRect.Contains(controlTouch1Pos)) {
					if (!isArrowControlled && IsAnyButtonOver()) {
						controlTouch1WasPressedDownInDragRect = false;
					} else {
						controlTouch1WasPressedDownInDragRect = true;
					}
				}
			}
		} else {
			controlTouch1WasPressedDownInDragRect = false;
		}
	}
	
	/// <summary>
	/// The three selection states always count as the tap-free tutorial. The show-button on and off
	/// states count only until controlTutorialTimer reaches
	/// GameInfo.ControlTapFreeTutorialOnOffWaitMin.
	/// </summary>
	private bool IsTapFreeTutorial() {
		if (controlTutorialAction == ControlTutorialActions.TapFreeBegin
		|| controlTutorialAction == ControlTutorialActions.TapFree
		|| controlTutorialAction == ControlTutorialActions.TapFreeSelectionEnd
		) return true;
		
		if (controlTutorialAction == ControlTutorialActions.TapFreeShowButtonOn
		|| controlTutorialAction == ControlTutorialActions.TapFreeShowButtonOff
		) {
			if (controlTutorialTimer < GameInfo.ControlTapFreeTutorialOnOffWaitMin) return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Both the first sliding tutorial and its closing phase count, so a check keeps treating the
	/// tutorial as active while it fades out.
	/// </summary>
	private bool IsSlidingFirstTutorial() {
		if (controlTutorialAction == ControlTutorialActions.SlidingFirst
		|| controlTutorialAction == ControlTutorialActions.SlidingFirstClosing
		) return true;
		
		return false;
	}
	
}

}
