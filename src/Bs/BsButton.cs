/*
 * Holds a frame button's main sprite, hit rectangle, action and input state, and colors, and
 * forwards color, shadow color and transparency changes to virtual hooks. The base hooks tint
 * shadow child sprites and copy transparency to them. The loading hook runs LoadButton, which
 * finds Sprite and resets runtime state, and the loaded hook runs PrepareButton to apply default
 * colors. RefreshButton must run to collect shadow children, or the shadow hooks find nothing to
 * update.
 */
namespace Bs
{
	using System.Collections.Generic;

	using UnityEngine;
	
	using Union;
	using Union.Common;
	using Union.Visuals;

	public class BsButton : BsFrameItem
	{
		public enum Actions { NotUI, Off, Appearing, StandBy, Disappearing, Over, Pressed, Released, Pulse, PressedByKey, ReleasedByKey }
		public enum Types { UIButton, UIText, GameButton, GameText }
		public enum SoundSelections { Off, Pressed, Released, Both }

		public AnySprite Sprite;
		public Rect ContainerRect = new Rect();
		public Types Type = Types.UIButton;
		public int PulseCounter;
		public AnySprite EnlargeSprite = null;
		public Vector2 EnlargeMove = Vector2.zero;
		public KeyCode key = KeyCode.None;
		public KeyCode[] moreKeys = new KeyCode[0];

		public BsTextButton InfoText;

		public Color DefaultColor = new Color();
		public Color DefaultShadowColor = new Color();

		public Actions ActionFirst = Actions.Off;
		public bool IsInteractive = true;
		public SoundSelections SoundSelection = SoundSelections.Pressed;
		
		protected Color mColor = Color.white;
		protected Color mShadowColor = Color.black;
		
		protected Rect mOriginalRect = new Rect();
		protected Material mMaterial = null;
		protected AnySprite[] mShadowSprites = null;
		protected float mScale = 1f;

		public Color Color
		{
			get { return mColor; }
		}

		public Color ShadowColor
		{
			get { return mShadowColor; }
		}

		/// <summary>
		/// The getter reports 0 when there is no sprite or its object is inactive. In the setter,
		/// zero or a negative value hides the object, and the hook fires only on a real change:
		/// setting 0.5 twice fires once.
		/// </summary>
		public float Transparency
		{
			get
			{
				if (Sprite == null) { return 0f; }
				if (!Sprite.gameObject.activeSelf) { return 0f; }
				return Sprite.LocalTransparency;
			}
			set
			{
				if (Sprite == null) { return; }
				
				var originalValue = Sprite.LocalTransparency; 
				
				if (value <= 0f)
				{
					Sprite.LocalTransparency = 0f;
					Sprite.gameObject.SetActive(false);
				}
				else
				{
					Sprite.gameObject.SetActive(true);
					Sprite.LocalTransparency = value;
				}

				if (originalValue != Sprite.LocalTransparency)
				{
					OnTransparencyIsChanged(Sprite.LocalTransparency);
				}
			}
		}

		public Actions Action { get; set; }
		public float ActionTime { get; set; }
		public float ActionTimer { get; set; }
		public bool IsActionDone { get; set; }
		public float ActionValue { get; set; }

		/// <summary>
		/// Moves ContainerRect's corners from local to world space through EnlargeSprite's
		/// transform if one is set, otherwise through this button's own transform, then builds the
		/// world rect from min and size.
		/// </summary>
		public Rect InteractiveRect
		{
			get
			{
				Vector3 min = ContainerRect.min;
				Vector3 max = ContainerRect.max;
				
				if (EnlargeSprite != null)
				{
					min = EnlargeSprite.transform.TransformPoint(min);
					max = EnlargeSprite.transform.TransformPoint(max);
				}
				else
				{
					min = transform.TransformPoint(min);
					max = transform.TransformPoint(max);
				}
				
				return new Rect(min, max - min);
			}
		}

		public bool IsPressedOnce { get; set; }
		public bool IsReleasedOnce { get; set; }
		public bool IsEnlarged { get; set; }

		//============================================================================
		private void LoadButton()
		{
			if (Sprite == null)
			{
				Sprite = this.LoadComponent<AnySprite>();
			}
			if (Sprite != null)
			{
				Sprite.gameObject.SetActive(true);
			}

			// Keeps the rect as it was at load time in mOriginalRect.
			mOriginalRect = ContainerRect;
			mMaterial = null;
			// Resets to transparent black, so a first SetColor with any other color passes the
			// equality check and fires the hook.
			mColor = new Color();
			mShadowColor = new Color();
			mScale = 1f;
			IsPressedOnce = false;
			IsReleasedOnce = false;
			PulseCounter = 0;
			IsEnlarged = false;
		}

		public void RefreshButton()
		{
			// Any child whose name ends in "shadow" or "-s" counts as a shadow. The array stays
			// null when there are none, so the hooks skip the loop.
			var children = Sprite.LoadChildren<AnySprite>();
			var shadows = new List<AnySprite>();
			foreach (var child in children)
			{
				if (child.name.EndsWith("shadow") || child.name.EndsWith("-s"))
				{
					shadows.Add(child);
				}
			}
			mShadowSprites = shadows.Count > 0 ? shadows.ToArray() : null;
		}

		protected void PrepareButton()
		{
			// A DefaultColor with zero alpha means no default is set.
			if (DefaultColor.a > 0f)
			{
				SetColor(DefaultColor);
			}
			// Passes the current shadow color, so this returns early unless a DefaultShadowColor
			// with nonzero alpha replaces it.
			SetShadowColor(ShadowColor);
		}

		public void SetColor(Color color, Material material = null)
		{
			// A default with nonzero alpha overrides the argument: SetColor(red) with an opaque
			// blue default stores blue.
			if (DefaultColor.a > 0f) { color = DefaultColor; }
			// Both color and material must be unchanged to skip, so a material change alone still
			// fires OnColorIsChanged.
			if (color == mColor && material == mMaterial) { return; }
			//---
			mColor = color;
			mMaterial = material;
			OnColorIsChanged(mColor, mMaterial);
		}

		public void SetShadowColor(Color shadowColor)
		{
			if (DefaultShadowColor.a > 0f) { shadowColor = DefaultShadowColor; }
			if (shadowColor == mShadowColor) { return; }
			//---
			mShadowColor = shadowColor;
			OnShadowColorIsChanged(mShadowColor);
		}

		protected virtual void OnColorIsChanged(Color color, Material material)
		{
		}

		protected virtual void OnShadowColorIsChanged(Color shadowColor)
		{
			if (mShadowSprites != null)
			{
				foreach (var sprite in mShadowSprites)
				{
					sprite.Color = shadowColor;
				}
			}
		}

		protected virtual void OnTransparencyIsChanged(float transparency)
		{
			if (mShadowSprites != null)
			{
				foreach (var sprite in mShadowSprites)
				{
					sprite.LocalTransparency = transparency;
				}
			}
		}

		public void Refresh()
		{
			//---
			OnButtonIsRefreshing();
		}

		protected virtual void OnButtonIsRefreshing()
		{
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
			//---
			LoadButton();
		}

		protected override void OnComponentIsLoaded()
		{
			base.OnComponentIsLoaded();
			//---
			PrepareButton();
		}
	}
} //end of namespace Bs
