using System;
using UnityEngine;
using Union.Visuals;

namespace Bs
{
    /// <summary>
    /// 'Package' is bad name, it should be 'Group' or 'PackageInfo',
    ///  to differentiate the logical side from the...VISUALS (?)        
    /// </summary>
    [Serializable]
    public class BsLobbyPackage
    {
        public BsPackageInfo PackageInfo;
        public AnySprite Sprite;
        public Vector3 PosInLobby = Vector3.zero;
        public float ScrollOffsetInLobby = 0f;    // For open scroll mode
        public bool IsOver;

        /// <summary>
        /// Starts as an empty array rather than null, so a package with no levels can be looped
        /// over without a null check.
        /// </summary>
        public BsLobbyLevel[] Levels = new BsLobbyLevel[0];

        // Details (which are shown at BOTH levels of zoom)
        public TextMeshProSprite NameSprite;
        public AnySprite IconSprite;
        public AnySprite ReadyIcon;
        public AnySprite LockedIcon;
        public AnySprite NewIcon;

        // Details (which appear only onto a side)
        public TextMeshProSprite ZoomedNameSprite;

    }
}
