/*
 * Switches between source sprites and their LOD versions below this object. LODOnly activates
 * every LODSprite and deactivates each one's source, SourceOnly does the reverse, and
 * SourceAndLODMixed leaves active states as they are.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
	public class LODManager : PureCameraComponent
	{
		public enum LODSelections
		{
			SourceOnly = 0,
			SourceAndLODMixed = 1,
			LODOnly = 2
		}
		public LODSelections Selection = LODSelections.SourceAndLODMixed;

		public LODManager() {}

		private void LoadLOD()
		{
		}

		public void RefreshLOD()
		{
			// Inactive children are included so sprites hidden by an earlier switch can be turned
			// back on.
			LODSprite[] sprites = GetComponentsInChildren<LODSprite>(true);

			if(this.Selection == LODSelections.LODOnly)
			{
				foreach(LODSprite sprite in sprites)
				{
					sprite.gameObject.SetActive(true);

					if(sprite.SourceSprite)
					{
						sprite.SourceSprite.gameObject.SetActive(false);
					}
				}
			}
			else if(this.Selection == LODSelections.SourceOnly)
			{
				foreach(LODSprite sprite in sprites)
				{
					if(sprite.SourceSprite)
					{
						sprite.SourceSprite.gameObject.SetActive(true);
					}
					
					sprite.gameObject.SetActive(false);
				}
			}
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();

			this.LoadLOD();
		}

		protected virtual void Update()
		{
		}
	}
}
