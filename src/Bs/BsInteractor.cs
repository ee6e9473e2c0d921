using UnityEngine;
using Union.Visuals;

namespace Bs
{
	/// <summary>
	/// Interactive class with multiple functions that cover the entire scene with customizable functionality
	/// and attributes.
	/// </summary>
	public class BsInteractor : ColliderInteractor
	{
		#region enumerators
		
		/// <summary>
		/// The functions of the interactors.
		/// </summary>
		public enum Functions
		{
			None,
			
			// Aquarium and boxes (applicable to all scenes, even for custom ones)
			Background,
			
			// Any standard button. Those are set per scene.
			Box,
			Home,
			Rules,
			Facebook,
			Exit,
			Continue,

			// Tooltip ready
			TooltipReady
		}
		
		#endregion

		#region members
		
		// The function of the interactor.
		public Functions Function = Functions.None;
		
		#endregion
		
		#region seeking		

		
		/// <summary>
		/// The game scene.
		/// </summary>
		private BsGameScene tpGameScene;
		
		/// <summary>
		/// Gets the game scene.
		/// </summary>
		/// <value>The game scene.</value>
		public BsGameScene Scene
		{
			get
			{
				// Found once in this object or its parents and cached; a missing or destroyed
				// scene compares equal to null, so the lookup repeats on every access.
				if(tpGameScene == null)
				{	
					tpGameScene = GetComponentInParent<BsGameScene>();
				}
				return tpGameScene;
			}
		}

		#endregion

		#region virtual functions overridings
		
		// Virtual functions			
		public override bool OnColliderInteractorIsKeyDown(KeyCode keyCode)
		{
			// The scene gets the first chance; the base handler runs only without a scene or when
			// the scene returns false, and BsGameScene's press, drag and release handlers always
			// return true.
			if (Scene != null && Scene.OnButtonIsKeyDown(this, keyCode))
			{
				return true;
			}
			
			return base.OnColliderInteractorIsKeyDown(keyCode);
		}
		
		public override bool OnColliderInteractorIsPressedOn(Vector3 pos)
		{
			if (Scene != null && Scene.OnButtonIsPressedOn(this, pos))
			{
				return true;
			}

			return base.OnColliderInteractorIsPressedOn(pos);
		}
		
		public override bool OnColliderInteractorIsDraggingOn(Vector3 pos, bool isInside)
		{
			if (Scene != null && Scene.OnButtonIsDraggingOn(this, pos, isInside))
			{
				return true;
			}

			return base.OnColliderInteractorIsDraggingOn(pos, isInside);
		}
		
		public override bool OnColliderInteractorIsReleasedOn(Vector3 pos, bool isInside)
		{
			if (Scene != null && Scene.OnButtonIsReleasedOn(this, pos, isInside))
			{
				return true;
			}

			return base.OnColliderInteractorIsReleasedOn(pos, isInside);
		}
		
		public override void OnColliderInteractorIsBeforeOverChecking()
		{
			if (Scene != null)
			{
				// The scene resets over states before the base check, so OnButtonIsOverOn can set
				// them again during the check.
				Scene.OnButtonIsBeforeOverChecking(this);
			}
			base.OnColliderInteractorIsBeforeOverChecking();
		}
		
		public override void OnColliderInteractorIsAfterOverChecking()
		{
			if (Scene != null)
			{
				Scene.OnButtonIsAfterOverChecking(this);
			}

			base.OnColliderInteractorIsAfterOverChecking();
		}
		
		public override bool OnColliderInteractorIsOverOn(Vector3 pos, bool isOver, int level)
		{
			// The base always runs first; whenever a scene exists, the result is forced to true
			// whatever the base returned.
			var superBreaked = base.OnColliderInteractorIsOverOn(pos, isOver, level);
			if (Scene != null)
			{
				Scene.OnButtonIsOverOn(this, pos, isOver);
				superBreaked = true;
			}
			
			return superBreaked;
		}
		
		public override void OnColliderInteractorIsCancelledOn()
		{
			if (Scene != null)
			{
				// The scene's cancel result is ignored and the base handler always runs
				// afterwards.
				Scene.OnButtonIsCancelledOn(this);
			}

			base.OnColliderInteractorIsCancelledOn();
		}
		
		#endregion
	}
}
