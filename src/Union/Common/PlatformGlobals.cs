using System;
using UnityEngine;
using Union.Visuals;

namespace Union.Common
{
    /// <summary>
    /// This class represents a container of global data for a given platform for this project
    /// </summary>
    public class PlatformGlobals : LoadableComponent
    {
        public Globals.Platforms Platform = Globals.Platforms.Desktop;
        public Union.Visuals.PureCamera MainCamera;
        public Union.Visuals.DropShadowLight ShadowerLight;
        public string LevelSuffix;
        public string MenuTargetSuffix;
        public float TouchBorder = 0;
        /// <summary>
        /// Starts as an empty array rather than null, so loops over Qualities need no null check.
        /// </summary>
        public PlatformGlobalsQuality[] Qualities = new PlatformGlobalsQuality[0];

        /// <summary>
        /// Is this set of globals the currently active global
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                // Reference comparison: only the instance stored in Globals.PlatformGlobals counts
                // as current.
                return Globals.PlatformGlobals == this;
            }
        }
    }

    [Serializable]
    public class PlatformGlobalsQuality
    {
        public enum QualityOnTextures
        {
            Full = 0,
            Half = 1,
            Quarter = 2,
        }

        public string QualityName;
        public QualityOnTextures QualityOnTexture = QualityOnTextures.Full;
        public bool IsLow;
        public int Order = 1;
        public int SystemMemoryMinimum = -1;
        public int VideoMemoryMinimum = -1;
        public int ScreenWidth = -1;
        public int ScreenHeight = -1;
    }
}
