/*
 * Sprite that gets its LODManager through LoadParent on first use and caches it, and that stores
 * its source sprite once OnSourceSpriteIsLoaded is called.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
	[AddComponentMenu("Union/Sprites/LOD Sprite")]
	public class LODSprite : AnySprite
	{
		private LODManager mManager;

		public LODManager Manager
		{
			get
			{
				if(mManager == null)	mManager = this.LoadParent<LODManager>();

				return mManager;
			}
		}
		private AnySprite mSourceSprite;
		public AnySprite SourceSprite
		{
			get
			{
				return mSourceSprite;
			}
		}

		public virtual void OnSourceSpriteIsLoaded(AnySprite sprite)
		{
			mSourceSprite = sprite;
		}
	}
}
