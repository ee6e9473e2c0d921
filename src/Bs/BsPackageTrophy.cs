/*
 * Holds the sprite references for a package trophy and for its completed look. On load, the
 * completed set replaces prefab references for its base and shadow sprites with instances parented
 * to this object. It then loads each sprite's texture through its AlphaJPGSprite component.
 */
#region Usings

using UnityEngine;
using Union.Common;
using Union.Visuals;

#endregion

namespace Bs
{
	public class BsPackageTrophyCompleteProperties: LoadableComponent
	{
	#region Public Fields

		public AnySprite ContainerSprite;
		public AnySprite BaseSprite;
		public AnySprite ShadowSprite;
		
	#endregion
	
	#region Engine Methods

		protected override void OnComponentIsLoaded()
		{
			base.OnComponentIsLoaded();		
			
			if (Toolkit.IsPrefab(BaseSprite)) BaseSprite = Toolkit.InstantiateAndLoad(BaseSprite, transform, false, false, null);
			if (BaseSprite != null)
			{
				// Expects an AlphaJPGSprite on the same object as the sprite.
				AlphaJPGSprite baseSprite = BaseSprite.GetComponent<AlphaJPGSprite>();
				baseSprite.LoadTexture(false,true);
			}

			if (Toolkit.IsPrefab(ShadowSprite)) ShadowSprite = Toolkit.InstantiateAndLoad(ShadowSprite, transform, false, false, null);
			if (ShadowSprite != null)
			{
				AlphaJPGSprite shadowSprite = ShadowSprite.GetComponent<AlphaJPGSprite>();
				shadowSprite.LoadTexture(false,true);
			}
		}
		
	#endregion	
	}
	
	public class BsPackageTrophyProperties: LoadableComponent
	{
	#region Public Fields

		public AnySprite IconSprite;
		public AnySprite ContainerSprite;
		public AnySprite BaseSprite;
		public AnySprite ShadowSprite;
		public AnySprite EmptySprite;
		
		public BsPackageTrophyCompleteProperties Complete;
		
	#endregion
	}
}
