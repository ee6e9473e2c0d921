using System;
using Union.Visuals;

namespace Bs
{
    /// <summary>
    /// Serializable so Unity can edit and store it as the PackageComplete field of
    /// BsLobbyProperties.
    /// </summary>
    [Serializable]
    public class BsLobbyPackageComplete
    {
        public AnySprite Sprite;
        public BsTextButton Title;
        public BsButton Trophy;
        public AnySprite TrophyContainer;
        public BsTextButton Desc;
        public BsTextButton PlayButton;
        public ParticleSprite EffectPx;
        public float EffectBorderToScreen;
        public AnySprite BGSprite;      // Converted to a sprite since depth operation is safer for drag-n-drop with other objects
    }
}
