using System;
using UnityEngine;

namespace Union.Visuals
{
  /// <summary>
  /// Editor tools component for AnySprite.
  /// </summary>
  [Serializable]
  public class AnySpriteTools
  {
    /// <summary>
    /// Whether step-fitting is on.
    /// </summary>
    public bool fitStepsIsOn;
    /// <summary>
    /// Number of all colors sprite culling steps.
    /// </summary>
    public int fitStepsOnAll;
    /// <summary>
    /// Number of the first color sprite culling steps.
    /// </summary>
    public int fitStepsOnColor1;
    /// <summary>
    /// Number of the second color sprite culling steps.
    /// </summary>
    public int fitStepsOnColor2;
    /// <summary>
    /// Number of the third color sprite culling steps.
    /// </summary>
    public int fitStepsOnColor3;
    /// <summary>
    /// Number of the forth color sprite culling steps.
    /// </summary>
    public int fitStepsOnColor4;
    /// <summary>
    /// The last step's sprite position on z axis.
    /// </summary>
    public float fitStepsOnZ = 0.05f;
    /// <summary>
    /// The offset for each step's sprites on z axis.
    /// </summary>
    public float fitStepsZOffsetByStep = 0.001f;
    /// <summary>
    /// The number of steps for the first float time
    /// for the second float time will be used, useful for cloud
    /// speed design. 
    /// </summary>
    public int fitStepsOnFloat1;
    /// <summary>
    /// The number of steps for the second float time,
    /// useful for cloud speed design.
    /// </summary>
    public int fitStepsOnFloat2;
    /// <summary>
    /// Whether to clear the shadow on the texture isOnFit.
    /// </summary>
    public bool fitStepsIsClearingShadow;

    /// <summary>
    /// Whether or not to associate the texture resizer.
    /// </summary>
    public bool textureResizer;
    /// <summary>
    /// The type of resize in texture resolutions.
    /// </summary>
    public AnySprite._TextureResizingType textureResizingType;
    /// <summary>
    /// The number of times to reduce the texture resolution.
    /// </summary>
    public int textureDivider = 2;
    /// <summary>
    /// Whether or not to skip textured drop shadows.
    /// </summary>
    public bool textureIsSkippingDropShadowSprites = true;
    /// <summary>
    /// Whether or not to associate texture recoloration.
    /// </summary>
    public bool textureToColor;
  }
}
