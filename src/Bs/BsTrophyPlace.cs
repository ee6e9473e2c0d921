/*
 * Holds one trophy slot tied to a package ID. Its four sprite properties are set by code at run
 * time, since Unity does not serialize auto-properties.
 */
#region Usings

using Union.Common;
using Union.Visuals;

#endregion

namespace Bs
{
	public class BsTrophyPlace: LoadableComponent
	{
	#region Public Fields

		public string PackageID;
		public AnySprite Sprite;
		public BsTextButton Name;
		
	#endregion
	
	#region Properties

		public AnySprite ContainerSprite { get; set; }
		public AnySprite BaseSprite { get; set; }
		public AnySprite ShadowSprite { get; set; }
		public AnySprite EmptySprite { get; set; }
		
	#endregion
	}
}
