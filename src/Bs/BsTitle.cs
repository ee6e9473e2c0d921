/*
 * Runs a title screen as a state machine that Update advances every frame. It shows an optional
 * publisher logo, animates a blob mesh logo in through shader vectors, then waits while a
 * coroutine loads the next scene with activation held back. The state machine and the coroutine
 * share action and isInteracted. The coroutine reads action to learn when the loading phase
 * starts, and sets GameLoadingFinished at the end. Any touch or click seen by RefreshInteraction
 * shortens the waits and the fade. After each step, RefreshMap turns the m-prefixed fields into
 * shader properties and sprite transparencies.
 */
namespace Bs
{
	using System.Collections;

	using UnityEngine;
	using UnityEngine.SceneManagement;

	using Union;
	using Union.Common;
	using Union.Visuals;

	using I2.Loc;

	public class BsTitle : LoadableComponent
	{
		public enum Actions { Loading, WaitingForFadingIn, PublisherLogoAppearing, PublisherLogoWait, PublisherLogoDisappearing, AppearBegin, Appearing, AppearingImage, DisappearingMesh, AppearFinished, GameLoadingBegin, GameLoadingWaiting, GameLoadingFinished }

		public AnySprite PublisherLogoSprite;
		public float PublisherLogoTime = 3f;
		
		public MeshSprite LogoMesh;
		public float LoadingAnimationTime = 3f;
		public float LoadingSafeTime = 10f;
		public string LoadingSceneName = "main.v04.1";

		public AnySprite LogoSprite;
		public AnySprite BGSprite;
		public AnySprite FadingSprite;

		public RandomList Random;
		public ParticleSprite EffectPx;

		public string LoadingTextValue;
		public TextMeshProSprite LoadingText;
		/// <summary>
		/// This is the delay before the loading text fades in during GameLoadingWaiting. The
		/// coroutine sets it to 0 on interaction, which also chooses its shorter pause before
		/// fading.
		/// </summary>
		public volatile float LoadingTextTime = 5f;

		public float ScaleReferenceWidthMin = 20f;
		public float ScaleReferenceWidthMax = 24f;
		public float MapAppearingTime = 4f;
		public float MapAppearingTransparencyOffsetBase = 0.85f;
		public float MapAppearingRotationAngleMin = 127f;
		public float MapAppearingRotationAngleMax = 217f;
		public float MapAppearingRotationEffectMaxValue = 0.5f;
		public float MapClearTransparencyMin = 0.1f;
		public float MapClearTransparencyMax = 1f;
		public float MapClearTransparencyMaxTime = 0.5f;
		public float MapClearTransparencyByAppearing = 1.1f;

		/// <summary>
		/// Written by both ProcessTitle and the LoadSceneAsync coroutine.
		/// </summary>
		private volatile Actions action = Actions.Loading;
		private float actionTimer = 0f;
		/// <summary>
		/// Real-time stamp used by TimeDelta, so the coroutine's timing ignores Time.timeScale.
		/// </summary>
		private float lastRealTime = 0f;
		private float collectedDeltaTime = 0f;

		private volatile bool isInteracted = false;

		//----------BsMapState-------------------//
		private float mClearTransparency = 1f;
		private Quaternion mColorsRotation = Quaternion.identity;
		private float mColorsTransparency = 1f;
		private float mBlobsMoveEffectRatio = 0.5f;
		private Vector2 mBlobsMoveEffect = Vector2.zero;
		private float mBlobsTransparencyOffset = 0f;
		private float mColorEffectsLerpAlpha = 0f;
		private float mColorEffectsLerpColor = 0f;
		private float mColorEffectsAlphaOffset = 0f;
		private float mMoveEffectsScale = 0f;
		private float mMoveEffectsSlideXByAlpha = 0f;
		private float mMoveEffectsSlideYByAlpha = 0f;

		//-------BsMapState-----------------//
		public Color Color = Color.white;
		
		/// <summary>
		/// Last values sent to the mesh shader.
		/// </summary>
		private Vector4 layerProps = Vector4.zero;
		private Vector4 colorEffectsProps = new Vector4(0f, 0f, 1f, 0f);
		private Vector4 moveEffectsProps = new Vector4(1f, 0f, 0f, 0f);
		//----------------------------------------------------------------

		//============================================================================
		public bool IsValid
		{
			get
			{
				// RefreshMap needs both of these and does nothing without them.
				if (LogoMesh == null || LogoSprite == null) { return false; }
				return true;
			}
		}

		//============================================================================
		//---ProcessTitle
		private void LoadTitle()
		{
			action = Actions.Loading;
			actionTimer = 0f;
			lastRealTime = Time.realtimeSinceStartup;
			collectedDeltaTime = 0f;
			//---
			string languageCode = PlayerPrefs.GetString(PersistenceGlobals.GlobalLanguageCode);
			if (!string.IsNullOrEmpty(languageCode))
			{
				LocalizationManager.CurrentLanguageCode = languageCode;
			}
			//---
			if (LoadingText != null)
			{
				LoadingText.LoadComponent();
				LoadingText.gameObject.SetActive(false);
				if (!string.IsNullOrEmpty(LoadingTextValue))
				{
					string translation = LocalizationManager.GetTermTranslation(LoadingTextValue);
					if (!string.IsNullOrEmpty(translation))
					{
						LoadingText.Text = translation;
					}
				}
			}
			if (PublisherLogoSprite != null)
			{
				PublisherLogoSprite.LoadComponent();
				PublisherLogoSprite.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Passes the current action, so ProcessTitle sees no transition and only adds the frame
		/// delta to the timer.
		/// </summary>
		public void UpdateTitle()
		{
			ProcessTitle(action, Time.deltaTime);
		}

		//=====================================================================================
		private void ProcessTitle(Actions newAction = Actions.Loading, float time = 0f)
		{
			var oldAction = action;
			action = newAction;
			while (true)
			{
				var actionChanged = false;
				if (oldAction != action)
				{
					oldAction = action;
					//---
					Debug.Log("Title action:" + action);
					actionTimer = 0f;
					time = 0f;
					//---
					actionChanged = true;
				}
				//---
				actionTimer += time;
				switch (action)
				{
					// Only reached on the first frame, because nothing sets action back to
					// Loading.
					case Actions.Loading:                   if (true) { action = Actions.WaitingForFadingIn; } break;
					case Actions.WaitingForFadingIn:        if (actionTimer >= 0) { action = Actions.PublisherLogoAppearing; } break;
					case Actions.PublisherLogoAppearing:
						if (actionChanged) 
						{
							var camera = BsGlobals.Current.MainCamera as OrthoCamera;
							// Without an ortho camera or a publisher logo, the logo phase is
							// skipped. The break leaves the switch, and the loop then runs
							// AppearBegin at once.
							if (camera == null || PublisherLogoSprite == null) { action = Actions.AppearBegin; break; }
							PublisherLogoSprite.gameObject.SetActive(true);
							//---
							var cameraViewRect = camera.GetViewRectOfFullScreen();
							// Treats 100 texture pixels as one world unit. The larger ratio makes
							// the logo cover the whole view: a 20x10 view and a 1000x1000 texture
							// give 10x10 units and a scale of max(2, 1) = 2.
							var width = PublisherLogoSprite.SpriteTexture.width / 100f;
							var height = PublisherLogoSprite.SpriteTexture.height / 100f;
							var scale = Mathf.Max(cameraViewRect.width / width, cameraViewRect.height / height);
							PublisherLogoSprite.transform.localScale = Vector3.one * scale;
							PublisherLogoSprite.LocalTransparency = 0f;
						}
						// Fades in over 1 second. On the entry pass time is 0, so the fade starts
						// from 0.
						var newTransparency = PublisherLogoSprite.LocalTransparency + time / 1f;
						if (newTransparency >= 1f) { newTransparency = 1f; }
						PublisherLogoSprite.LocalTransparency = newTransparency;
						if (newTransparency < 1f) { break; }
						action = Actions.PublisherLogoWait;
						break;
					case Actions.PublisherLogoWait:
						if (actionTimer < PublisherLogoTime) { break; }
						action = Actions.PublisherLogoDisappearing;
						break;
					case Actions.PublisherLogoDisappearing:
						// Fades out over 0.7 seconds, then hides the logo.
						var disTransparency = PublisherLogoSprite.LocalTransparency - time / 0.7f;
						if (disTransparency <= 0f) { disTransparency = 0f; }
						PublisherLogoSprite.LocalTransparency = disTransparency;
						if (disTransparency > 0f) { break; }
						PublisherLogoSprite.gameObject.SetActive(false);
						action = Actions.AppearBegin; 
						break;
					case Actions.AppearBegin: 
						// Starts the blobs fully hidden at offset -2 with a random slide amount,
						// and starts the scene load only once.
						mBlobsTransparencyOffset = -2f;
						mBlobsMoveEffect = new Vector2(Random.Range(MapAppearingRotationAngleMin, MapAppearingRotationAngleMax), 0f);
						mBlobsMoveEffectRatio = 0f;
						isInteracted = false;
						//---
						StartCoroutine(LoadSceneAsync());
						//--
						action = Actions.Appearing;
						break;
					case Actions.Appearing:
						//---
						var appearRatio = Mathf.Clamp01(actionTimer / MapAppearingTime);
						//--MoveEffects
						var moveValue = Toolkit.ExpRatio(appearRatio, -1f, 0.75f);
						if (moveValue >= 1f) { moveValue = 1f; }
						//---ColorEffects
						var appearingTransforpm = Toolkit.ExpRatio(appearRatio, 0.75f);
						// Maps the curve piecewise to an offset: 0..base goes to -2..-1 and
						// base..1 goes to -1..0. With base 0.85, a value of 0.425 gives -1.5 and
						// 0.925 gives -0.5.
						if (appearingTransforpm >= MapAppearingTransparencyOffsetBase)
						{
							mBlobsTransparencyOffset = (appearingTransforpm - MapAppearingTransparencyOffsetBase) / (1f - MapAppearingTransparencyOffsetBase) - 1f;
						}
						else
						{
							mBlobsTransparencyOffset = appearingTransforpm / MapAppearingTransparencyOffsetBase - 2f;
						}
						//---
						mBlobsMoveEffectRatio = (1f - moveValue) * MapAppearingRotationEffectMaxValue;
						SetClearTransparencyByAppearingRatio(moveValue);
						// Fades the color sprite in while moveValue goes from 0.8 to 1: at 0.9 it
						// is 0.5.
						mColorsTransparency = Mathf.Clamp01((moveValue - 0.8f) / 0.2f);
						//---
						if (appearRatio >= 0.4f)
						{
							if (EffectPx != null && !EffectPx.Particle.isPlaying)
							{
								EffectPx.Particle.Play();
							}
							RefreshInteraction();
						}
						if (moveValue >= 1f) { action = Actions.AppearingImage; } else { break; }
						//---
						break;
					case Actions.AppearingImage:
						RefreshInteraction();
						// Fades the colors in over 0.5 s, then moves on to hide the mesh.
						mColorsTransparency += time / 0.5f;
						if (mColorsTransparency >= 1f) { mColorsTransparency = 1f; action = Actions.DisappearingMesh; }
						else
						{
							SetClearTransparencyByAppearingRatio(mColorsTransparency);
							break;
						}
						break;
					case Actions.DisappearingMesh:
						RefreshInteraction();
						// Lowers the offset by 2 per second until it reaches -2.
						mBlobsTransparencyOffset -= time / 0.5f;
						if (mBlobsTransparencyOffset <= -2f) { action = Actions.AppearFinished; } else { break; }
						break;
					case Actions.AppearFinished:
						RefreshInteraction();

						if (LogoMesh != null) { LogoMesh.gameObject.SetActive(false); }
						mBlobsTransparencyOffset = -2f;
						mBlobsMoveEffectRatio = 0f; ;
						SetClearTransparencyByAppearingRatio(1f);
						action = Actions.GameLoadingBegin;
						break;
					case Actions.GameLoadingBegin: action = Actions.GameLoadingWaiting; break;
					case Actions.GameLoadingWaiting:
						// On entry the text is shown fully transparent. Once actionTimer reaches
						// LoadingTextTime, it fades in over 0.4 s.
						if (actionChanged && LoadingText != null)
						{
							LoadingText.gameObject.SetActive(true);
							LoadingText.LocalTransparency = 0f;
						}
						RefreshInteraction();
						if (LoadingText != null && actionTimer >= LoadingTextTime)
						{
							LoadingText.LocalTransparency = Mathf.Clamp01(LoadingText.LocalTransparency + time / 0.4f);
						}
						break;
					case Actions.GameLoadingFinished: break;
				}
				// Zeroing time means the frame delta is counted only once, even when states chain.
				time = 0f;
				//---
				if (oldAction == action) { break; }
			}
		}

		/// <summary>
		/// Once set, the flag stays set. With an ortho camera only its two touch flags count.
		/// Otherwise mouse button 0 counts, then any touch not in the Canceled phase.
		/// </summary>
		private void RefreshInteraction()
		{
			if (isInteracted) { return; }

			var camera = BsGlobals.Current.MainCamera as OrthoCamera;
			if (camera != null)
			{
				isInteracted |= camera.Touch1IsDown || camera.Touch2IsDown;
				return;
			}
			else
			{
				isInteracted |= Input.GetMouseButton(0) || Input.GetMouseButtonDown(0);
			}

			if (isInteracted) { return; }

			if (Input.touchCount > 0)
			{
				foreach (var touch in Input.touches)
				{
					if (touch.phase != TouchPhase.Canceled)
					{
						isInteracted = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns real seconds since the last call and moves the stamp forward, so the first call
		/// in the coroutine only sets the stamp.
		/// </summary>
		private float TimeDelta()
		{
			var realTime = Time.realtimeSinceStartup;
			var time = realTime - lastRealTime;
			lastRealTime = realTime;
			return time;
		}

		/// <summary>
		/// Loads the scene in phases. First it waits until the state machine reaches
		/// GameLoadingWaiting and the load reaches 0.9, where Unity pauses while activation is off,
		/// or until the safe time runs out. Next it waits for the rest of the animation time or for
		/// input. Then it pauses briefly, fades the overlay in, waits for the load again, allows
		/// activation, and finally marks the title finished.
		/// </summary>
		private IEnumerator LoadSceneAsync()
		{
			var asyncLoad = SceneManager.LoadSceneAsync(LoadingSceneName);
			asyncLoad.allowSceneActivation = false;
			TimeDelta();

			var animationTime = LoadingAnimationTime;
			var waitCounter = 10;
			var waitTime = 0.25f;
			var safeTime = LoadingSafeTime;
			while (true)
			{
				if (isInteracted) { LoadingTextTime = 0f; }
				var time = TimeDelta();
				safeTime -= time;
				if (action == Actions.GameLoadingWaiting)
				{
					animationTime -= time;
				}
				// && binds tighter than ||, so an expired safeTime passes this check even before
				// GameLoadingWaiting. Each gate needs both 0.25 s and 10 frames, counted over the
				// frames where the condition holds.
				if (action == Actions.GameLoadingWaiting && (asyncLoad.progress >= 0.9f || asyncLoad.isDone) || safeTime <= 0f)
				{
					waitTime -= time;
					waitCounter--;
					if (waitTime <= 0 && waitCounter <= 0) { break; }
				}
				yield return null;
			}

			while (true)
			{
				if (isInteracted) { LoadingTextTime = 0f; }
				var time = TimeDelta();
				animationTime -= time;
				if (isInteracted || animationTime <= 0) { break; }
				yield return null;
			}

			waitCounter = 10;
			// Pauses 0.7 s if the loading text has not started yet, otherwise 0.25 s. Zeroing
			// LoadingTextTime then makes the text fade in at once.
			waitTime = LoadingTextTime > 0 ? 0.7f : 0.25f;
			LoadingTextTime = 0f;
			while (true)
			{
				var time = TimeDelta();
				waitTime -= time;
				waitCounter--;
				if (waitTime <= 0 && waitCounter <= 0) { break; }
				yield return null;
			}

			var fadingValue = 0f;
			while (true)
			{
				var time = TimeDelta();
				SetFading(fadingValue);
				if (fadingValue >= 1f)
				{
					break;
				}
				// Fades in over 0.65 s, or 0.35 s after any input. The loop exits only after
				// SetFading has applied exactly 1.
				fadingValue += time / (isInteracted ? 0.35f : 0.65f);
				if (fadingValue > 1f) { fadingValue = 1f; }
				yield return null;
			}

			waitCounter = 10;
			waitTime = 0.25f;
			while (true)
			{
				var time = TimeDelta();
				safeTime -= time;
				if (asyncLoad.progress >= 0.9f || asyncLoad.isDone || safeTime <= 0f)
				{
					waitTime -= time;
					waitCounter--;
					if (waitTime <= 0 && waitCounter <= 0) { break; }
				}
				yield return null;
			}

			// Lets the loaded scene replace the current one. This object is kept alive by
			// DontDestroyOnLoad.
			asyncLoad.allowSceneActivation = true;

			waitCounter = 10;
			waitTime = 0.25f;
			while (true)
			{
				var time = TimeDelta();
				safeTime -= time;
				if (asyncLoad.progress >= 0.9f || asyncLoad.isDone || safeTime <= 0f)
				{
					waitTime -= time;
					waitCounter--;
					if (waitTime <= 0 && waitCounter <= 0) { break; }
				}
				yield return null;
			}
			action = Actions.GameLoadingFinished;
		}

		//---ProcessOperating
		private void LoadOperating()
		{
			ResetOperating();
		}

		private void DestroyOperating()
		{
		}

		private void ResetOperating()
		{
			// Without an ortho camera, the reset, the scaling and RefreshMap are all skipped.
			var camera = BsGlobals.Current.MainCamera as OrthoCamera;
			if (camera == null) { return; }
			var cameraViewRect = camera.GetViewRectOfFullScreen();

			mClearTransparency = 1f;
			mColorsTransparency = 0f;
			mBlobsTransparencyOffset = -2f;
			mBlobsMoveEffectRatio = 0f;
			mBlobsMoveEffect = Vector2.zero;
			mColorEffectsLerpAlpha = 0f;
			mColorEffectsLerpColor = 0f;
			mColorEffectsAlphaOffset = 1f;
			mMoveEffectsScale = 1f;
			mMoveEffectsSlideXByAlpha = 0f;
			mMoveEffectsSlideYByAlpha = 0f;

			var scaleFactor = Vector3.one;
			// The scale changes only outside the reference range. A 16-unit view with min 20 gives
			// 0.8, a 30-unit view with max 24 gives 1.25, and widths in between keep 1.
			if (cameraViewRect.width < ScaleReferenceWidthMin)
			{
				scaleFactor.x = scaleFactor.y = cameraViewRect.width / ScaleReferenceWidthMin;
			}
			else if (cameraViewRect.width > ScaleReferenceWidthMax)
			{
				scaleFactor.x = scaleFactor.y = cameraViewRect.width / ScaleReferenceWidthMax;
			}

			if (LogoMesh != null)
			{
				LogoMesh.LoadComponent();
				LogoMesh.transform.localScale = Vector3.Scale(LogoMesh.transform.localScale, scaleFactor);
			}
			if (LogoSprite != null)
			{
				LogoSprite.LoadComponent();
				LogoSprite.gameObject.SetActive(false);
				LogoSprite.transform.localScale = Vector3.Scale(LogoSprite.transform.localScale, scaleFactor);
			}
			if (FadingSprite != null)
			{
				FadingSprite.LoadComponent();
				FadingSprite.gameObject.SetActive(false);
				FadingSprite.Color = BsPersistenceGlobals.FadeColor;
			}
			if (EffectPx != null)
			{
				var children = EffectPx.LoadChildren<ParticleSprite>();
				foreach (var child in children)
				{
					var shape = child.Particle.shape;
					// Only rectangle- and box-shaped emitters are resized, to the view less 0.5
					// units in each direction.
					if (shape.shapeType == ParticleSystemShapeType.Rectangle
						|| shape.shapeType == ParticleSystemShapeType.Box
						|| shape.shapeType == ParticleSystemShapeType.BoxEdge
						|| shape.shapeType == ParticleSystemShapeType.BoxShell)
					{
						shape.scale = new Vector3(cameraViewRect.width - 0.5f, cameraViewRect.height - 0.5f, shape.scale.z);
					}
				}
			}
			RefreshMap();
		}

		private void SetFading(float transparency)
		{
			if (FadingSprite != null)
			{
				if (transparency <= 0f)
				{
					FadingSprite.gameObject.SetActive(false);
				}
				else
				{
					FadingSprite.gameObject.SetActive(true);
					FadingSprite.LocalTransparency = transparency;
				}
			}
		}

		private void SetClearTransparencyByAppearingRatio(float ratio)
		{
			// Can only lower mClearTransparency. With ratio 0.5 and factor 1.1, it gives 1 - 0.55
			// = 0.45 within [0.1, 1]. RefreshMap then raises it back.
			var targetTransparency = Mathf.Clamp(1f - (1f - ratio) * MapClearTransparencyByAppearing, MapClearTransparencyMin, MapClearTransparencyMax);
			if (targetTransparency < mClearTransparency) { mClearTransparency = targetTransparency; }
		}

		public void UpdateOperating()
		{
			RefreshMap(Time.deltaTime);
		}

		private void RefreshMap(float time = 0f)
		{
			if (!IsValid) { return; }

			// Wraps the ratio into [0, 1) and scales mBlobsMoveEffect by the Toolkit curve of it.
			// The x and y results become the shader's slide values.
			var move = mBlobsMoveEffect * Toolkit.ExpRatio(Toolkit.GetLoopRatio(Mathf.Repeat(mBlobsMoveEffectRatio, 1f), 1f), 1f);
			LogoMesh.gameObject.SetActive(true);
			mMoveEffectsSlideXByAlpha = move.x;
			mMoveEffectsSlideYByAlpha = move.y;

			LogoMesh.SetColor(Color);
			// The z component adds the blob offset to the base alpha offset, so an offset of -2
			// with base 1 gives -1.
			var colorProps = new Vector4(mColorEffectsLerpAlpha, mColorEffectsLerpColor, mColorEffectsAlphaOffset + mBlobsTransparencyOffset, 0);
			var moveProps = new Vector4(mMoveEffectsSlideXByAlpha, mMoveEffectsSlideYByAlpha, mMoveEffectsScale, 0);
			SetEffectProps(colorProps, moveProps);

			//---
			if (mClearTransparency < MapClearTransparencyMax)
			{
				// Climbs back to max at (max - min) / MaxTime per second: 1.8 per second with the
				// defaults.
				mClearTransparency += (MapClearTransparencyMax - MapClearTransparencyMin) * time / MapClearTransparencyMaxTime;
				if (mClearTransparency > MapClearTransparencyMax) { mClearTransparency = MapClearTransparencyMax; }
			}

			if (BGSprite != null)
			{
				if (mClearTransparency <= 0f)
				{
					BGSprite.gameObject.SetActive(false);
				}
				else
				{
					BGSprite.gameObject.SetActive(true);
					BGSprite.LocalTransparency = mClearTransparency;
				}
			}
			if (LogoSprite != null)
			{
				if (mColorsTransparency <= 0f)
				{
					LogoSprite.gameObject.SetActive(false);
				}
				else
				{
					LogoSprite.gameObject.SetActive(true);
					LogoSprite.LocalTransparency = mColorsTransparency;
				}
			}
		}

		/// <summary>
		/// Stores the layer vector and sends it to the mesh shader.
		/// </summary>
		public void SetLayerProps(Vector4 layerProps)
		{
			this.layerProps = layerProps;
			//---
			if (LogoMesh != null)
			{
				LogoMesh.SetShaderVector4(AnySprite.ShaderProps.BlobLayer, layerProps);
			}
		}

		public void SetEffectProps(Vector4 colorEffects, Vector4 moveEffects)
		{
			colorEffectsProps = colorEffects;
			moveEffectsProps = moveEffects;
			//---
			if (LogoMesh != null)
			{
				LogoMesh.SetShaderVector4(AnySprite.ShaderProps.BlobColorEffects, colorEffects);
				LogoMesh.SetShaderVector4(AnySprite.ShaderProps.BlobMoveEffects, moveEffects);
			}
		}

		public void SetColor(Color color)
		{
			Color = color;
			//---
			if (LogoMesh != null)
			{
				// Color converts to a Vector4 of r, g, b, a.
				LogoMesh.SetShaderVector4(AnySprite.ShaderProps.BlobLerpColor, color);
			}
		}

		//============================================================================
		protected override void OnComponentIsAwaking()
		{
			base.OnComponentIsAwaking();
			//---
			DontDestroyOnLoad(gameObject);
			//--
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
			//---
			if (Random == null)
			{
				Random = this.LoadComponent<RandomList>();
			}

			// LoadTitle sets the language and state first. LoadOperating then scales the logos and
			// pushes the first map values.
			LoadTitle();
			LoadOperating();
			//--
		}

		protected override void OnComponentIsDestroying()
		{
			base.OnComponentIsDestroying();
			//---
			DestroyOperating();
			//--
		}

		public void Update()
		{
			// Advances the title state first, so RefreshMap draws this frame's values.
			UpdateTitle();
			UpdateOperating();
		}
	}
} //end of namespace Bs
