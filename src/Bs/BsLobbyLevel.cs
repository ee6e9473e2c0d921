using System;
using UnityEngine;
using Union.Visuals;

namespace Bs
{
    /// <summary>
    /// Serializable so Unity can store it as a field of another serialized object.
    /// </summary>
    [Serializable]
    public class BsLobbyLevel
    {
        public BsLevelInfo LevelInfo;

        public BsLobbyPackage Package;
        public AnySprite Sprite;

        public AnySprite BaseIcon;
        public AnySprite LockedIcon;

        // Have to do this because sometimes the lock must be unfixed and blink with locked, to show update...
        public float LockedTransparency;
        public bool LockedIsFixed;

        public TextMeshProSprite IndexSprite;

        public AnySprite ThumbContainer;
        public AnySprite ThumbSprite;
        public AnySprite ReadySprite;
        public AnySprite OverSprite;
        public AnySprite SelectedSprite;

        //------------------- Trophy mode

        public BsLobbyPackage TrophyPackage;

        //--------------- Local vars

        public Vector3 OffsetInPackage = Vector3.zero;
        /// <summary>
        /// Despite the header above, these are public and so serialized as well; the defaults leave
        /// offset and size unchanged.
        /// </summary>
        public Vector3 Scale0 = Vector3.one;
        public float Scale = 1;
    }
}
