using System;
using Union.Visuals;

namespace Bs
{
    /// <summary>
    /// Serializable so it can be stored as the PackageRate field of BsLobbyProperties.
    /// </summary>
    [Serializable]
    public class BsLobbyPackageRate
    {
        public AnySprite Sprite;
        public BsTextButton Title;
        public BsTextButton Desc;
        public BsTextButton Button;
        public AnySprite BGSprite;      // Converted to a sprite since depth operation is safer for drag-n-drop with other objects
    }
}
