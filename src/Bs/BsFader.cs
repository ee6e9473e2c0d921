using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

using Bs;
using Union.Visuals;

namespace Bs
{
	/// <summary>
	/// The fade-in and fade-out effects shared through menus and scenes. Just some areas that are not running off
	/// using its extended scripts.
	/// </summary>
	public class BsFader : Union.Common.LoadableComponent 
	{
		#region members

		// The sprite of the image that does the fading. Optional but mostly expected.
		public AnySprite Sprite;

		// The default fading duration, when not applied to Fading().
		public float DefaultTime = 1f;

		// The default value of IsIn.
		public bool DefaultIsIn = false;

		// The color of the fade effect
		public Color DefaultColor = Color.white;

		// The amount of time to pass to increase fader action timer.
		public float TimeScale = 1f;

		// The distance from sprite to the scene camera
		public float DistanceToCamera = 1f;

		#endregion

		#region fader functions


		/// <summary>
		/// Checks if the fader is set to be in.
		/// </summary>
		public bool IsIn
		{
			get 
			{
				return targetIsIn;
			}
			set
			{
				// This will start the fading if the current action is in or out, but not faded.
				targetIsIn = value;
			}
		}

		/// <summary>
		/// Checks if the fader is set to be out.
		/// </summary>
		public bool IsOut
		{
			get 
			{
				return !IsIn;
			}
			set
			{
				IsIn = !value;
			}
		}

		/// <summary>
		/// Detect if the fade effect is in and it is fully faded in.
		/// </summary>
		/// <returns><c>true</c> if this instance is faded in; otherwise, <c>false</c>.</returns>
		public bool IsFadedIn
		{
			get
			{
				return action == Actions.In && IsIn;
			}
			set
			{
				if(!value)
				{
					IsFadedOut = true;
				}
				else if(!IsFadedIn)
				{
					IsIn = true;
					ProcessAction(Actions.In);
				}
			}
		}

		/// <summary>
		/// Detect if the fade effect is out and it is fully faded out.
		/// </summary>
		public bool IsFadedOut
		{
			get
			{
				return action == Actions.Out && IsOut;
			}
			set
			{
				if(!value)
				{
					IsFadedIn = true;
				}
				else if(!IsFadedOut)
				{
					IsOut = true;
					ProcessAction(Actions.Out);
				}
			}
		}

		/// <summary>
		/// Detect if it is fading.
		/// </summary>
		/// <returns><c>true</c> if this instance is fading; otherwise, <c>false</c>.</returns>
		public bool IsFading
		{
			get
			{
				return action != Actions.Loading && !IsFadedIn && !IsFadedOut;
			}
		}
		
		// The color of color during the transition. This is basically the Shader/Transparent/Diffuse
		// though can be changed for other shaders.
		public Color Color
		{
			get {
				return mFadingColor;
			}
			set {
				mFadingColor = value;
				if(action == Actions.Out && Sprite != null)
				{
					Sprite.Color = mFadingColor;
				}
			}
		}

		/// <summary>
		/// Member function, which will enable the fading functionality for the FadingComponent.
		/// </summary>
		private void AwakeFading()
		{
			action = Actions.Loading;
			actionTimer = 0f;
			fadeTime = DefaultTime;
			fadeValue = -1f;
			targetIsIn = DefaultIsIn;
		}
		
		/// <summary>
		/// Member function, which will enable the fading functionality for the FadingComponent.
		/// </summary>
		private void LoadFading()
		{
			if(DefaultColor.a <= 0f)
			{
				DefaultColor = BsPersistenceGlobals.FadeColor;
			}

			Color = DefaultColor;
			mFadingColor = DefaultColor;

			if(Sprite != null)
			{
				// Move the sprite right in front of the camera, slightly in front of it,
				// but also bring it the correct distance from camera.
				var position = Bs.BsGlobals.Current.MainCamera.transform.position;
				position.z += DistanceToCamera;
				Sprite.transform.position = position;
				Sprite.Color = mFadingColor;
			}

			ProcessAction(IsIn ? Actions.In : Actions.Out);
		}

		/// <summary>
		/// Process any action that may happen in the entire timer.
		/// </summary>
		/// <param name="newAction">New action.</param>
		private void ProcessAction(Actions newAction, float time = 0f)
		{
			var lastFade = fadeValue;
			var lastAction = action;

			// Transitions from one state to other
			// FadingIn <-> FadingOut <-> In <-> Out
			//				 ^____________|
			action = newAction;
			while(true)
			{
				// If changes state, the actionalTimer is reset. Time passed may not have any
				// relevant value, but it is reset as well.
				var hasChanged = false;
				if(lastAction != action)
				{
					lastAction = action;
					actionTimer = 0f;
					time = 0f;
					hasChanged = true;
					lastFade = -1f;
				}
				actionTimer += time;
				
				switch(action)
				{
				case Actions.Loading:
					// FadingIn or FadingOut refresh
					break;
					
				case Actions.FadingIn:
					// FadeValue decreases 1 to 0
					if(fadeTime > 0f)
					{
						fadeValue -= time/fadeTime;
					}
					else
					{
						fadeValue = 0f;
					}
					
					if(fadeValue <= 0f)
					{
						// Color = defaultColor = white! Not visible!
						fadeValue = 0f;
						action = Actions.In;
					}
					else if(IsOut)
					{
						// Interrupt of fading in for fading out = progressive transition
						action = Actions.FadingOut;
					}
					else
					{
						// FadingIn refresh
						break;
					}
					break;
					
				case Actions.In:
					// The default fading color appears
					if(hasChanged)
					{
						fadeValue = 0f;
						mFadingColor = DefaultColor;
						if(Sprite != null)
						{
							Sprite.Color = mFadingColor;
						}
					}
					
					if(IsOut)
					{
						// Progressive transition to fade out
						action = Actions.FadingOut;
					}
					else
					{
						// In refresh
						break;
					}
					break;

				case Actions.FadingOut:
					if (hasChanged && Sprite != null)
					{
						Sprite.Color = mFadingColor;
					}
					//FadeValue increases 0 to 1
					if(fadeTime > 0f)
					{
							fadeValue += time/fadeTime;
					}
					else
					{
						fadeValue = 1f;
					}
					
					if(fadeValue >= 1f)
					{
						// Color = fadingColor is totally opaque
						fadeValue = 1f;
						action = Actions.Out;
					}
					else if(IsIn)
					{
						// Interrupt of fading out for fading in - Progressive transition
						action = Actions.FadingIn;
					}
					else
					{
						break;
					}
					break;
					
				case Actions.Out:
					if(hasChanged)
					{
						// The fader is completely opaque.
						if(Sprite != null)
						{
							Sprite.Color = mFadingColor;
						}
						fadeValue = 1f;
					}
					
					if(IsIn)
					{
						// Progressive transition to fade ini
						action = Actions.FadingIn;
					}
					else
					{
						break;
					}
					break;
				}

				time = 0f;
				if (lastAction == action)
				{
					break;
				}
			}

			// Change only if there's change but only when there's a main object - IE. not just controller.
			if (fadeValue >= 0f && lastFade != fadeValue && Sprite != null)
			{
				var realFade = fadeValue;
				if(Sprite.gameObject != gameObject)
				{
					if(fadeValue <= 0f)
					{
						// Deactivate sprite
						Sprite.gameObject.SetActive(false);
						realFade = 0f;
					}
					else
					{
						// Reactivate sprite
						Sprite.gameObject.SetActive(true);
					}
				}
				Sprite.LocalTransparency = fadeValue;
			}
		}

		#endregion

		#region overriding
		
		protected override void OnComponentIsAwaking ()
		{
			base.OnComponentIsAwaking ();
			
			AwakeFading();
		}
		
		protected override void OnComponentIsLoaded ()
		{
			base.OnComponentIsLoaded ();
			
			LoadFading();
		}
		
		public void Update()
		{
			ProcessAction(action, Time.deltaTime * TimeScale);
		}

		#endregion

		#region enumerators
		
		// All possible states of the controller - Loading, Fading In, In, Fading Out and Out.
		private enum Actions
		{
			Loading,
			FadingIn,
			In,
			FadingOut,
			Out
		}
		
		#endregion

		#region internal
		
		// The color of color during the transition. This is basically the Shader/Transparent/Diffuse
		// though can be changed for other shaders.
		private Color mFadingColor = Color.white;
		
		// The current action we are at
		private Actions action = Actions.Loading;
		private float actionTimer = 0f;

		// The duration of a fade.
		private float fadeTime;
		
		// The actional value of fading.
		private float fadeValue;

		// The target border
		private bool targetIsIn;
		
		#endregion
	}

}
