/*
 * Sprite component that exposes the name commands of its GameObject, loaded when the component
 * loads. SimpleName falls back to the full object name when the name holds no command marker.
 */
using UnityEngine;

namespace Union.Visuals
{
	[AddComponentMenu("Union/Sprites/Imported Sprite")]
	public class ImportedSprite : AnySprite
	{
		private ImportedCommands mCommands;

		public string SimpleName
		{
			get
			{
				if(mCommands == null)
				{
					return gameObject.name;
				}
				else
				{
					return mCommands.SimpleName;
				}
			}
		}
		public ImportedCommands Commands
		{
			get
			{
				return mCommands;
			}
		}

		private void LoadCommands()
		{
			// ImportedCommands.ProcessCommands also checks for an existing component, so this
			// lookup only spares the name test.
			mCommands = GetComponent<ImportedCommands>();

			if(mCommands == null)
			{
				mCommands = ImportedCommands.ProcessCommands(gameObject);
			}
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();

			this.LoadCommands();
		}
	}
}
