/*
 * Provides the value types for drawing into pixel arrays and for keyframed transform animation of
 * sprites. Bitmap, blend and circle-arc types carry buffers, blend factors and ring radii with
 * their colors, while the draw-function classes report positions, thickness and color as functions
 * of a Step field set from outside. TextureXPOTPixels is one shared pool that lends pixel
 * containers of enlarged size, keyed by size, and takes them back through DeletePixels for reuse.
 * TransformMotion turns elapsed time into a fractional position over its phases, each naming
 * keyframes, and writes the blended transform and transparency to a target sprite.
 */
using System;
using System.Collections.Generic;
using Union.Common;
using UnityEngine;


namespace Union.Visuals
{
/// <summary>
/// Pixel buffer with its size; the constructors never make a zero-length array, since a width or
/// height below 1 leaves Pixels null and both sizes 0.
/// </summary>
public struct TextureXBitmap
{
public Color32[] Pixels;
public int Width;
public int Height;
public bool HasAlpha;


public TextureXBitmap( bool hasAlpha )
  {
  Pixels = null;
  Width = Height = 0;
  HasAlpha = hasAlpha;
  }

public TextureXBitmap( int width, int height, bool hasAlpha = false )
  {
  if ( width < 1 || height < 1 )
    {
    Pixels = null;
    Width = Height = 0;
    }
  else
    {
    Pixels = new Color32[width * height];
    Width = width;
    Height = height;
    }
  HasAlpha = hasAlpha;
  }

public TextureXBitmap( Color32[] pixels, int width, int height, bool hasAlpha = false )
  {
  if ( width < 1 || height < 1 )
    {
    Pixels = null;
    Width = Height = 0;
    }
  else
    {
    // A given array is stored by reference, not copied; with null a new width*height array is
    // allocated.
    if ( pixels == null ) Pixels = new Color32[width * height];
    else Pixels = pixels;
    Width = width;
    Height = height;
    }
  HasAlpha = hasAlpha;
  }
}

[Serializable]
public struct TextureXBlend
{
public enum Types
  {
  OneMinusAlpha, // traditionary alpha blend (SA)
  One, // full opaque (no blend)
  AlphaMax, // full opaque if alpha is semitransparent/opaque (alpha > 0)
  }


public Types Type;
public float SourceAlpha;
public float DestAlpha;


/// <summary>
/// Both alpha factors default to 1.
/// </summary>
public TextureXBlend( Types type )
  {
  Type = type;
  SourceAlpha = 1;
  DestAlpha = 1;
  }

public TextureXBlend( Types type, float sourceAlpha, float destAlpha = 1 )
  {
  Type = type;
  SourceAlpha = sourceAlpha;
  DestAlpha = destAlpha;
  }
}


[Serializable]
public class TextureXCircleArc
{
public float Angle = 0;
public float StepAngle = 0;
public float BorderExpRatio = 0;
public TextureXBlend Blend = new TextureXBlend( TextureXBlend.Types.OneMinusAlpha, 1, 1 );
/// <summary>
/// Radii paired with colors C0..C3; the radius constructor sets them in ascending order from the
/// thickness and border widths around the radius.
/// </summary>
public float R0, R1, R2 = 1, R3 = 1;
public Color32 C0 = new Color32( 255, 255, 255, 255 );
public Color32 C1 = new Color32( 255, 255, 255, 255 );
public Color32 C2 = new Color32( 255, 255, 255, 255 );
public Color32 C3 = new Color32( 255, 255, 255, 255 );


public TextureXCircleArc() {}

public TextureXCircleArc( float radius, Color32 color, float thickness = 1, float thicknessBorder = 0, float angle = 0, float stepAngle = 0, float borderExpRatio = 0 )
  {
  Blend = new TextureXBlend( TextureXBlend.Types.OneMinusAlpha );
  Angle = angle;
  if ( stepAngle < 0 ) stepAngle = 0;
  StepAngle = stepAngle;
  BorderExpRatio = borderExpRatio;
  if ( thickness < 0 ) thickness = 0;
  if ( thicknessBorder < 0 ) thicknessBorder = 0;
  if ( radius < 0 ) radius = 0;
  // Example: radius 10, thickness 4, border 2 gives R0 6, R1 8, R2 12, R3 14; radius 1 with the
  // same widths clamps R1 and R0 to 0 while R2 is 3 and R3 is 5.
  R1 = radius - thickness / 2;
  if ( R1 < 0 ) R1 = 0;
  R2 = radius + thickness / 2;
  R0 = R1 - thicknessBorder;
  if ( R0 < 0 ) R0 = 0;
  R3 = R2 + thicknessBorder;
  // C1 and C2 take the color and C0 and C3 the same color with alpha 0; Color32 is a struct, so
  // setting color.a does not change C1 or C2.
  C2 = C1 = color; color.a = 0; C3 = C0 = color;
  }
}

/// <summary>
/// Base for draw callbacks whose geometry depends on Step; the defaults describe a zero-length
/// segment at the origin with thickness 1, opaque black, alpha 1 and a step size of 0.1.
/// </summary>
public abstract class TextureXDrawFunction
{
[NonSerialized] [HideInInspector]
public float Step = 0;

[NonSerialized] [HideInInspector]
public float Modifier = 1;


protected TextureXDrawFunction() {}

public virtual void Begin() {}
public virtual void End() {}
public virtual float GetMaximumStep( float size )  { return 0.1f; }

public virtual Vector2 GetPos0()  { return Vector2.zero; }
public virtual Vector2 GetPos1()  { return Vector2.zero; }
public virtual float GetThickness()  { return 1; }
public virtual Color32 GetColor()  { return new Color32( 0, 0, 0, 255 ); }
public virtual float GetAlpha()  { return 1; }
}

public class TextureXLineDrawFunction : TextureXDrawFunction
{
public TextureXLineDrawFunction() {}

public virtual Vector2 GetCenter()  { return Vector2.zero; }
public virtual float GetLength() { return 1; } // thickness
public virtual float GetAngle()  { return 1; }

/// <summary>
/// Point at ratio times GetLength from GetCenter along GetAngle in radians; ratio -1 and 1 give the
/// two ends, so the segment is twice GetLength long. Example: center (1,0), length 2, angle 0,
/// ratio 1 gives (3,0).
/// </summary>
public Vector2 GetPosOnLine( float ratio )
  {
  Vector2 c = GetCenter();
  float l = GetLength();
  float a = GetAngle();
  return c + new Vector2( Mathf.Cos( a ) * l * ratio, Mathf.Sin( a ) * l * ratio );
  }

public override Vector2 GetPos0() { return GetPosOnLine(-1 ); }
public override Vector2 GetPos1() { return GetPosOnLine( 1 ); }
}

/// <summary>
/// Places a segment on an arc of a circle, stretched per axis by Scale, with radius, angle and
/// thickness read at the current Step.
/// </summary>
public class TextureXCircleDrawFunction : TextureXLineDrawFunction
{
public float Angle0 = 0;
public float Angle1 = 2 * Mathf.PI;
public float Radius0 = 1;
public float Radius1 = 1;
public float Thickness0 = 1;
public float Thickness1 = 1;
public Vector2 Scale = Vector2.one;
public Color32 Color = new Color32();


public TextureXCircleDrawFunction( Color32 color, float radius, float thickness = 1 )
  {
  Color = color;
  Radius0 = Radius1 = radius;
  Thickness0 = Thickness1 = thickness;
  }

/// <summary>
/// Linear in Step, so Step 0 gives the 0 value and Step 1 the 1 value; e.g. Radius0 2, Radius1 4,
/// Step 0.5 gives 3, and Step outside 0..1 extrapolates.
/// </summary>
private float GetCircleRadius()  { return ( Radius1 - Radius0 ) * Step + Radius0; }
private float GetCircleAngle()  { return ( Angle1 - Angle0 ) * Step + Angle0; }
private float GetCircleThickness()  { return ( Thickness1 - Thickness0 ) * Step + Thickness0; }

public override Vector2 GetCenter()
  {
  float a = GetCircleAngle();
  float r = GetCircleRadius();
  // Example: radius 2, angle 0, Scale (1, 0.5) gives (2, 0); angle π/2 gives (0, 1).
  return new Vector2( r * Mathf.Cos( a ) * Scale.x, r * Mathf.Sin( a ) * Scale.y );
  }

public override float GetLength() { return GetCircleThickness(); }
/// <summary>
/// A quarter turn from the radial angle, so the segment centered on GetCenter lies perpendicular to
/// the radial direction of the unscaled circle.
/// </summary>
public override float GetAngle()  { return GetCircleAngle() + Mathf.PI / 2; }

public override void Begin()
  {
  base.Begin();
  // Values at or below 1e-05, negatives included, are raised; this keeps the radius that
  // GetMaximumStep divides by above zero.
  if ( Radius0 <= 1e-05f ) Radius0 = 1e-05f;
  if ( Radius1 <= 1e-05f ) Radius1 = 1e-05f;
  if ( Thickness0 <= 1e-05f ) Thickness0 = 0.001f;
  if ( Thickness1 <= 1e-05f ) Thickness1 = 0.001f;
  }

/// <summary>
/// Step keeps the arc length per step near 0.1: 0.1 / (largest radius * swept angle), clamped to
/// 0.001..1, with size unused. Example: radius 10 over a full turn gives 0.1 / 62.83 ≈ 0.0016;
/// radius 0.05 over 1 radian gives 2, clamped to 1.
/// </summary>
public override float GetMaximumStep( float size )
  {
  float r = Radius0 > Radius1 ? Radius0 : Radius1;
  float a = Angle1 - Angle0;
  // A reversed or empty sweep is treated as 0.001 radians.
  if ( a <= 0.001f ) a = 0.001f;
  float r2 = 0.1f / ( r * a );
  if ( r2 < 0.001f ) return 0.001f;
  if ( r2 >= 1 ) return 1; 
  return r2;
  }

public override Color32 GetColor() { return Color; }
}

public class TextureXPOTPixels
{
private static TextureXPOTPixels mCurrent = null;
/// <summary>
/// Created on first access and shared by every caller of Current.
/// </summary>
public static TextureXPOTPixels Current  { get { if ( mCurrent == null ) mCurrent = new TextureXPOTPixels(); return mCurrent; } }


/// <summary>
/// Returned containers waiting for reuse, one list per size id.
/// </summary>
private Dictionary<int, List<TextureXPOTPixelsContainer>> mFreePixelsBySize = new Dictionary<int, List<TextureXPOTPixelsContainer>>();

/// <summary>
/// Containers lent out and not yet returned; DeletePixels accepts only members of these lists.
/// </summary>
private Dictionary<int, List<TextureXPOTPixelsContainer>> mUsedPixelsBySize = new Dictionary<int, List<TextureXPOTPixelsContainer>>();


public TextureXPOTPixels()
  {
  }

/// <summary>
/// Example: 256 wide and 128 high gives 128 * 10000 + 256 = 1280256.
/// </summary>
private int GetSizeID( int width, int height )  { return height * 10000 + width; }


/// <summary>
/// Copies a texture into a pooled container, resampling to width x height by nearest pixel when
/// sizes differ; a null texture or a failed pool request gives null, and a negative width or height
/// means the source size.
/// </summary>
public TextureXPOTPixelsContainer NewPixels( Texture2D texture, int width = -1, int height = -1 )
  {
  if ( texture == null ) return null;

  // copy pixels (optional with scale)
  int qr = 0;
  // Half and Quarter platform quality read mip level 1 or 2 instead of the full image.
  if ( Globals.PlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Half )
    qr = 1;
  else if ( Globals.PlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Quarter )
    qr = 2;
  Color32[] source = texture.GetPixels32( qr );
  // The mip size halves per level, floored, and stays at least 1: a 300x100 texture at Quarter
  // reads as 75x25.
  int sourceWidth = Math.Max( 1, texture.width >> qr );
  int sourceHeight = Math.Max( 1, texture.height >> qr );
  if ( width < 0 ) width = sourceWidth;
  if ( height < 0 ) height = sourceHeight;

  TextureXPOTPixelsContainer result = NewPixels( width, height );
  if ( result == null ) return null;

  // Rows run over the enlarged height; rows past height repeat the last source row, either by the
  // clamp below or by the fallback in ss0Ofs when heights match.
  for ( int y = 0; y < result.Height; ++y )
    {
    // source pixel
    int spOfs = y * result.Width;

    // source scan line
    int ssOfs;
    if ( sourceHeight == height )
      ssOfs = y;
    else
      {
      // Nearest row by integer scaling: source height 100 into 40 rows reads row 39 * 100 / 40 =
      // 97 for y 39.
      ssOfs = y * sourceHeight / height;
      if ( ssOfs >= sourceHeight ) ssOfs = sourceHeight - 1;
      }
    int ss0Ofs = ssOfs < sourceHeight ? ssOfs * sourceWidth : ( sourceHeight - 1 ) * sourceWidth;

    int x;
    if ( sourceWidth == width )
      {
      for ( x = 0; x < width; ++x ) result.Pixels[spOfs + x] = source[ss0Ofs + x];
      }
    else
      {
      for ( x = 0; x < width; ++x )
        {
        int ssxOfs = x * sourceWidth / width;
        if ( ssxOfs >= sourceWidth ) ssxOfs = sourceWidth - 1;
        result.Pixels[spOfs + x] = source[ss0Ofs + ssxOfs];
        }
      }

    // repeat right border to the end of area
    Color32 br;
    // The pixel at column width - 1 fills the padding columns from width up to the enlarged Width.
    if ( sourceWidth == width )
      br = source[ss0Ofs + width - 1];
    else
      {
      int ssxOfs = ( width - 1 ) * sourceWidth / width;
      if ( ssxOfs >= sourceWidth ) ssxOfs = sourceWidth - 1;
      br = source[ss0Ofs + ssxOfs];
      }
    for ( ; x < result.Width; ++x ) result.Pixels[spOfs + x] = br;
    }

  return result;
  }

/// <summary>
/// Same copy and padding as the texture overload, from a row-major array of sourceWidth x
/// sourceHeight, which default to width x height; with a null array the container comes back
/// unwritten.
/// </summary>
public TextureXPOTPixelsContainer NewPixels( Color32[] sourcePixels, int width, int height, int sourceWidth = -1, int sourceHeight = -1 )
  {
  TextureXPOTPixelsContainer result = NewPixels( width, height );
  if ( result == null ) return null;

  if ( sourcePixels != null )
    {
    if ( sourceWidth < 0 ) sourceWidth = width;
    if ( sourceHeight < 0 ) sourceHeight = height;

    for ( int y = 0; y < result.Height; ++y )
      {
      // source pixel
      int spOfs = y * result.Width;

      // source scan line
      int ssOfs;
      if ( sourceHeight == height )
        ssOfs = y;
      else
        {
        ssOfs = y * sourceHeight / height;
        if ( ssOfs >= sourceHeight ) ssOfs = sourceHeight - 1;
        }
      int ss0Ofs = ssOfs < sourceHeight ? ssOfs * sourceWidth : ( sourceHeight - 1 ) * sourceWidth;

      int x;
      if ( sourceWidth == width )
        {
        for ( x = 0; x < width; ++x ) result.Pixels[spOfs + x] = sourcePixels[ss0Ofs + x];
        }
      else
        {
        for ( x = 0; x < width; ++x )
          {
          int ssxOfs = x * sourceWidth / width;
          if ( ssxOfs >= sourceWidth ) ssxOfs = sourceWidth - 1;
          result.Pixels[spOfs + x] = sourcePixels[ss0Ofs + ssxOfs];
          }
        }

      // repeat right border to the end of area
      Color32 br;
      if ( sourceWidth == width )
        br = sourcePixels[ss0Ofs + width - 1];
      else
        {
        int ssxOfs = ( width - 1 ) * sourceWidth / width;
        if ( ssxOfs >= sourceWidth ) ssxOfs = sourceWidth - 1;
        br = sourcePixels[ss0Ofs + ssxOfs];
        }
      for ( ; x < result.Width; ++x ) result.Pixels[spOfs + x] = br;
      }
    }

  return result;
  }

/// <summary>
/// Lends a container sized by GetSizeOfEnlargedToPOT, or null if that fails; its Width and Height
/// are the enlarged size, so the requested size is not kept in it.
/// </summary>
public TextureXPOTPixelsContainer NewPixels( int width, int height )
  {
  int enlargedWidth, enlargedHeight;
  if ( !TextureX.GetSizeOfEnlargedToPOT( out enlargedWidth, out enlargedHeight, width, height ) )
    return null;

  int sizeID = GetSizeID( enlargedWidth, enlargedHeight );

  List<TextureXPOTPixelsContainer> pixels = null;
  if ( !mFreePixelsBySize.TryGetValue( sizeID, out pixels ) )
    {
    pixels = new List<TextureXPOTPixelsContainer>();
    mFreePixelsBySize[sizeID] = pixels;
    }

  TextureXPOTPixelsContainer result;
  // Reuses the most recently returned container of this size; its pixels still hold whatever its
  // last user wrote.
  if ( pixels.Count > 0 )
    {
    int lastIndex = pixels.Count - 1;
    result = pixels[lastIndex];
    pixels.RemoveAt( lastIndex );
    }
  else
    {
    result = new TextureXPOTPixelsContainer();
    result.SizeID = sizeID;
    result.Width = enlargedWidth;
    result.Height = enlargedHeight;
    result.Pixels = new Color32[enlargedWidth * enlargedHeight];
    }

  List<TextureXPOTPixelsContainer> usedPixels = null;
  if ( !mUsedPixelsBySize.TryGetValue( sizeID, out usedPixels ) )
    {
    usedPixels = new List<TextureXPOTPixelsContainer>();
    mUsedPixelsBySize[sizeID] = usedPixels;
    }
  // Both dictionaries now hold a list for this id, which DeletePixels relies on.
  usedPixels.Add( result );

  return result;
  }

/// <summary>
/// Moves a container from the used list back to the free list; null is ignored, and an unknown size
/// or a container not currently lent out, such as one deleted twice, throws UnityException.
/// </summary>
public void DeletePixels( TextureXPOTPixelsContainer pixels )
  {
  if ( pixels == null ) return;
  List<TextureXPOTPixelsContainer> free = null;
  List<TextureXPOTPixelsContainer> used = null;
  if ( !mUsedPixelsBySize.TryGetValue( pixels.SizeID, out used ) || !mFreePixelsBySize.TryGetValue( pixels.SizeID, out free ) )
    throw new UnityException( "No POT pixels is allocated here by this size! " + pixels );
  if ( !used.Remove( pixels ) )
    throw new UnityException( "POT pixels is already deleted or not created here! " + pixels );
  free.Add( pixels );
  }
}

public class TextureXPOTPixelsContainer
{
public int SizeID;
public int Width;
public int Height;
public Color32[] Pixels;


public TextureXPOTPixelsContainer()
  {
  }

public override string ToString()
  {
  return "ID:" + SizeID + "; size:" + Width + "x" + Height + ", array:" + Pixels.Length;
  }
}

/// <summary>
/// Animates a sprite by phases: Phases[0].Time is a lead-in delay, and each later phase's Time is
/// how long moving from the previous phase to it takes.
/// </summary>
[Serializable]
public class TransformMotion
{
public string Name;
public TransformMotionKeyframe[] Keyframes;
public TransformMotionPhase[] Phases;
public AnySprite TargetSprite;
public bool IsTargetModifier;
public bool IsLocal;
public float MotionSpeed = 1;
public Vector3 AdditionalOffset = Vector3.zero;
/// <summary>
/// Modifier.Offset multiplies keyframe offsets per axis, hence its default of one;
/// Modifier.Rotation is applied after the keyframe rotation, and Scale and Transparency multiply.
/// </summary>
public TransformMotionKeyframe Modifier = new TransformMotionKeyframe( Vector3.one, Vector3.zero, Vector3.one, 1 );
public bool IsLooping;
private bool mIsMotion = false;
/// <summary>
/// Negative values from -TimeOffset to 0 mean time inside the lead-in; from 0 up, the integer part
/// is the phase index and the fraction the progress toward the next phase.
/// </summary>
private float mMotionPos = 0;
private float mTimeOffset = 0;

/// <summary>
/// Scratch keyframes that ProcessMotion blends into, so no keyframe is allocated per frame.
/// </summary>
private TransformMotionKeyframe key0 = new TransformMotionKeyframe();
private TransformMotionKeyframe key1 = new TransformMotionKeyframe();
private TransformMotionKeyframe keyC = new TransformMotionKeyframe();


public TransformMotion() {}

/// <summary>
/// Shares the Keyframes and Phases arrays with other but gets its own Modifier and scratch
/// keyframes, then applies the copied position to the target at once.
/// </summary>
public TransformMotion( TransformMotion other )
  {
  if ( other == null ) return;
  Name = other.Name;
  Keyframes = other.Keyframes;
  Phases = other.Phases;
  TargetSprite = other.TargetSprite;
  IsTargetModifier = other.IsTargetModifier;
  IsLocal = other.IsLocal;
  MotionSpeed = other.MotionSpeed;
  AdditionalOffset = other.AdditionalOffset;
  Modifier = new TransformMotionKeyframe( other.Modifier.Offset, other.Modifier.Rotation, other.Modifier.Scale, other.Modifier.Transparency );
  IsLooping = other.IsLooping;
  mIsMotion = other.IsMotion;
  mMotionPos = other.mMotionPos;
  mTimeOffset = other.mTimeOffset;
  ProcessMotion();
  }

public float TimeOffset  
  { 
  get { return mTimeOffset; } 
  set { SetTimeOffset( value ); }
  }
public float MotionPos  { get { return mMotionPos < 0 ? 0 : mMotionPos; } set { SetMotionPos( value ); } }
public int MotionIndex  { get { return mMotionPos < 0 ? 0 : (int) mMotionPos; } set { SetMotionPos( value ); } }
public bool IsMotion  { get { return mIsMotion; } set { if ( value ) StartMotion(); else StopMotion(); } }
public bool IsBegin  { get { return MotionIndex <= 0; } set { if ( value ) SetMotionPos( 0 ); else SetMotionPos( Phases.Length - 1 ); } }
public bool IsEnd  { get { return MotionIndex >= Phases.Length - 1; } set { if ( value ) SetMotionPos( Phases.Length - 1 ); else SetMotionPos( 0 ); } }


/// <summary>
/// Resets to a stopped state at the start of the lead-in, drops phases whose Key0 is out of range,
/// points an out-of-range Key1 at Key0, and with IsTargetModifier folds the target's current
/// transform into AdditionalOffset and Modifier.
/// </summary>
public void Load( AnySprite sprite = null )
  {
  if ( sprite != null ) TargetSprite = sprite;
  if ( TargetSprite != null ) TargetSprite.LoadComponent();
  mIsMotion = false;
  mTimeOffset = 0;
  if ( Phases.Length > 0 )
    {
    TransformMotionPhase phase = Phases[0];
    // Only a positive first-phase time becomes the lead-in; it is read before negative times below
    // are set to 0.
    if ( phase.Time > 0 ) mTimeOffset = phase.Time;
    }
  mMotionPos = -mTimeOffset;

  // checkup phases and delete wrong ones
  List<TransformMotionPhase> lp = new List<TransformMotionPhase>();
  bool isPhasesChanged = false;
  foreach ( TransformMotionPhase phase in Phases )
    {
    if ( phase.Time < 0 ) phase.Time = 0;
    if ( phase.Key0 < 0 || phase.Key0 >= Keyframes.Length )
      {
      isPhasesChanged = true;
      continue;
      }
    if ( phase.Key1 < 0 || phase.Key1 >= Keyframes.Length )
      {
      phase.Key1 = phase.Key0;
      isPhasesChanged = true;
      };
    lp.Add( phase );
    }
  // A new array is built only when a phase was dropped or repaired.
  if ( isPhasesChanged ) Phases = lp.ToArray();

  if ( TargetSprite != null && IsTargetModifier )
    {
    if ( IsLocal )
      {
      // Keyframe offsets thus become relative to the target's starting position, and rotation and
      // scale compose with its starting ones.
      AdditionalOffset += TargetSprite.transform.localPosition;
      Modifier.Offset += Vector3.zero;
      Modifier.Rotation += TargetSprite.transform.localEulerAngles;
      Modifier.Scale = Vector3.Scale( Modifier.Scale, TargetSprite.transform.localScale );
      }
    else
      {
      AdditionalOffset += TargetSprite.transform.position;
      Modifier.Offset += Vector3.zero;
      Modifier.Rotation += TargetSprite.transform.eulerAngles;
      Modifier.Scale = Vector3.Scale( Modifier.Scale, TargetSprite.transform.lossyScale );
      }
    }

  ProcessMotion();
  }

public void SetMotionPos( float pos )
  {
  // 0 means the start of the lead-in, that is -TimeOffset; other negatives are kept, a position
  // past the last phase clamps to the last index, and with no phases it becomes 0.
  if ( pos == 0 )
    mMotionPos = -mTimeOffset;
  else
    {
    mMotionPos = pos;
    if ( MotionIndex >= Phases.Length )
      {
      if ( Phases.Length > 0 ) { SetMotionPos( Phases.Length - 1 ); return; }
      mMotionPos = 0;
      }
    }
  ProcessMotion();
  }

public void SetMotionPos( int index )
  {
  // Same rules as the float overload, for whole phase indices.
  if ( index == 0 )
    mMotionPos = -mTimeOffset;
  else
    {
    if ( index >= Phases.Length )
      {
      if ( Phases.Length > 0 ) { SetMotionPos( Phases.Length - 1 ); return; }
      index = 0;
      }
    mMotionPos = index;
    }
  ProcessMotion();
  }

public void SetTimeOffset( float offset )
  {
  // Changes are ignored while running past the lead-in; a position inside the lead-in restarts at
  // the start of the new one. Example: TimeOffset 1 at position -0.4, set to 2, gives position -2.
  if ( mIsMotion && mMotionPos > 0 ) return;
  if ( offset < 0 ) offset = 0;
  if ( mTimeOffset == offset ) return;
  if ( mMotionPos < 0 ) mMotionPos = 0;
  mTimeOffset = offset;
  if ( mMotionPos == 0 ) mMotionPos = -mTimeOffset;
  }

/// <summary>
/// Turns time since start into a position: time below TimeOffset lands in the lead-in, then each
/// phase's Time is passed whole until the remainder becomes a fraction of the next. Example: phase
/// times 0.5, 1, 2 and time 2 pass phase 1 at 1.5 and add (2 - 1.5) / 2, giving 1.25.
/// </summary>
public void SetMotionTime( float time )
  {
  if ( Phases.Length <= 0 )
    {
    mMotionPos = 0;
    ProcessMotion();
    return;
    }

  // loop
  if ( IsLooping )
    {
    // time = N * Full + Part
    float full = GetFullTime();
    // Looping wraps time into one cycle of GetFullTime, e.g. full 3.5 and time 5 gives 1.5;
    // negative time counts back from the end.
    if ( full > 0 && time >= full ) time = time % full;
    if ( time < 0 ) time = full + time;
    }

  // phases calculation
  if ( time < 0 ) time = 0;
  if ( time < mTimeOffset ) // in offset
    {
    mMotionPos = time - mTimeOffset;
    ProcessMotion();
    return;
    }

  mMotionPos = 0;
  float passed = mTimeOffset;
  while ( true )
    {
    float newMotionPos = mMotionPos + 1;
    int newIndex = Mathf.FloorToInt( newMotionPos );
    // Past the last phase the position stays at the last index, so a non-looping motion holds its
    // end.
    if ( newIndex >= Phases.Length ) break;
    float newFullTime = passed + Phases[newIndex].Time;
    // Zero-length phases are passed whole here, so the division below never meets a zero Time.
    if ( time >= newFullTime )
      {
      mMotionPos = newMotionPos;
      passed = newFullTime;
      }
    else
      {
      mMotionPos += ( time - passed ) / Phases[newIndex].Time;
      break;
      }
    }
  ProcessMotion();
  }

/// <summary>
/// Lead-in plus every later phase's Time; Phases[0].Time counts only through TimeOffset.
/// </summary>
public float GetFullTime()
  {
  float result = mTimeOffset;
  for ( int index = 1; index < Phases.Length; index++ ) result += Phases[index].Time;
  return result;
  }

/// <summary>
/// Inverse of SetMotionTime: position 1.25 with phase times 0.5, 1, 2 gives 0.5 + 1 + 0.25 * 2 = 2.
/// </summary>
public float GetMotionTime()
  {
  if ( mMotionPos <= 0 ) return mTimeOffset + mMotionPos; // in offset
  if ( Phases.Length <= 0 ) return 0;

  float result = mTimeOffset;
  float passed = 0;
  while ( true )
    {
    float newMotionPos = passed + 1;
    int newIndex = Mathf.FloorToInt( newMotionPos );
    if ( newIndex >= Phases.Length ) break;

    if ( mMotionPos >= newMotionPos )
      {
      result += Phases[newIndex].Time;
      passed = newMotionPos;
      }
    else
      {
      result += ( mMotionPos - passed ) * Phases[newIndex].Time;
      break;
      }
    }
  return result;
  }

private void StartMotion()
  {
  // Does not start without phases or keyframes, and does nothing if already running.
  if ( mIsMotion || Phases.Length <= 0 || Keyframes.Length <= 0 ) return;
  mIsMotion = true;
  ProcessMotion();
  }

private void StopMotion()
  {
  if ( !mIsMotion ) return;
  mIsMotion = false;
  ProcessMotion();
  }

/// <summary>
/// Blends into empty and returns it, unless a shortcut returns k0 or k1 itself, which may be a
/// Keyframes entry; rotation takes the shortest path per Euler axis in degrees, offset and scale
/// extrapolate for ratios outside 0..1, and transparency is clamped to 0..1.
/// </summary>
private TransformMotionKeyframe InterpolateKeyframes( TransformMotionKeyframe empty, TransformMotionKeyframe k0, TransformMotionKeyframe k1, float ratio )
  {
  // test for shortcuts
  if ( ratio == 0 || k1 == null ) return k0;
  if ( ratio == 1 || k0 == null ) return k1;
  if ( empty == null ) return k0;

  // do interpolation
  empty.Offset = Vector3.LerpUnclamped( k0.Offset, k1.Offset, ratio );
  empty.Rotation = new Vector3( Mathf.LerpAngle( k0.Rotation.x, k1.Rotation.x, ratio ), Mathf.LerpAngle( k0.Rotation.y, k1.Rotation.y, ratio ), Mathf.LerpAngle( k0.Rotation.z, k1.Rotation.z, ratio ) );
  empty.Scale = Vector3.LerpUnclamped( k0.Scale, k1.Scale, ratio );
  empty.Transparency = Mathf.LerpUnclamped( k0.Transparency, k1.Transparency, ratio );
  if ( empty.Transparency < 0 ) empty.Transparency = 0; else if ( empty.Transparency > 1 ) empty.Transparency = 1;
  return empty;
  }

/// <summary>
/// Keyframe for one phase: Key0 alone when both keys match, else Key0 blended toward Key1 by the
/// phase's Ratio.
/// </summary>
public TransformMotionKeyframe InterpolateKeyframeFromPhase( TransformMotionKeyframe empty, TransformMotionPhase phase )
  {
  if ( phase == null ) return null;
  TransformMotionKeyframe k0 = Keyframes[phase.Key0];
  if ( phase.Key0 == phase.Key1 ) return k0; // test for shortcut
  TransformMotionKeyframe k1 = Keyframes[phase.Key1];
  return InterpolateKeyframes( empty, k0, k1, phase.Ratio );
  }

public void Update()
  {
  // skip done motion
  if ( !mIsMotion || Time.deltaTime <= 0 ) return;
  // Advances by scaled frame time through a time round trip, so looping and phase lengths are
  // applied by SetMotionTime.
  SetMotionTime( GetMotionTime() + Time.deltaTime * MotionSpeed );
  }

public void ProcessMotion()
  {
  // skip incorrect motion
  if ( Keyframes.Length <= 0 || Phases.Length <= 0 ) return;

  // find keyframe from motion position
  int index;
  float pos;
  // In the lead-in the first phase is shown unblended.
  if ( mMotionPos <= 0 )
    {
    index = 0;
    pos = 0;
    }
  else
    {
    index = (int) mMotionPos;
    if ( index < 0 )
      index = 0;
    else if ( index >= Phases.Length )
      index = Phases.Length - 1;
    pos = mMotionPos - index;
    if ( pos < 0 )
      pos = 0;
    else if ( pos > 1 )
      pos = 1;
    }
  TransformMotionPhase phase = Phases[index];
  TransformMotionKeyframe keyframe0 = InterpolateKeyframeFromPhase( key0, phase );
  TransformMotionKeyframe keyframeI = keyframe0; // keyframe in animation

  // second phase (only for interpolation)
  TransformMotionPhase phase1 = null;
  TransformMotionKeyframe keyframe1 = null;
  // Blending toward the next phase needs a next phase, a non-Discrete current phase and progress
  // above 0; the last phase shows its own keyframe.
  if ( index + 1 < Phases.Length && phase.Interpolation != TransformMotionPhase.Interpolations.Discrete && pos > 0 )
    {
    phase1 = Phases[index + 1];
    keyframe1 = InterpolateKeyframeFromPhase( key1, phase1 );
    // Cosine easing: progress 0.25 becomes (1 - cos(π/4)) / 2 ≈ 0.15, while 0.5 stays 0.5.
    if ( phase.Interpolation == TransformMotionPhase.Interpolations.Smooth ) pos = ( 1 - Mathf.Cos( pos * Mathf.PI ) ) / 2; // make interpolation smooth
    keyframeI = InterpolateKeyframes( keyC, keyframe0, keyframe1, pos );
    }

  // finalize
  Vector3 offset = keyframeI.Offset;
  offset.Scale( Modifier.Offset );
  offset += AdditionalOffset;
  // Keyframe rotation first, then Modifier rotation, both as Euler degrees.
  Quaternion rotation = Quaternion.Euler( keyframeI.Rotation ) * Quaternion.Euler( Modifier.Rotation );
  Vector3 scale = keyframeI.Scale;
  scale.Scale( Modifier.Scale );
  float transparency = keyframeI.Transparency * Modifier.Transparency;

  // set to component
  if ( TargetSprite != null )
    {
    if ( IsLocal )
      {
      TargetSprite.transform.localPosition = offset;
      TargetSprite.transform.localRotation = rotation;
      }
    else
      {
      TargetSprite.transform.position = offset;
      TargetSprite.transform.rotation = rotation;
      }
    // Scale is always set locally, whichever space position and rotation use.
    TargetSprite.transform.localScale = scale;
    TargetSprite.LocalTransparency = transparency;
    }
  }
}

/// <summary>
/// The default key -1 is out of range, so Load drops a phase whose Key0 is left at its default.
/// </summary>
[Serializable]
public class TransformMotionPhase
{
public float Time;
public Interpolations Interpolation = Interpolations.Linear;
public float Ratio = 1;
public int Key0 = -1;
public int Key1 = -1;

public TransformMotionPhase() {}

public override string ToString()  { return "<phase:" + Time + ", r:" + Ratio + ", k0:" + Key0 + ", k1:" + Key1 + "> "; }

public enum Interpolations
  { 
  Discrete,  // just one used key (the Key0)
  Linear,    // linear interpolation
  Smooth,    // cosine interpolation
  }
}

[Serializable]
public class TransformMotionKeyframe
{
public Vector3 Offset = Vector3.zero;
public Vector3 Rotation = Vector3.zero;
public Vector3 Scale = Vector3.one;
public float Transparency = 1;


public TransformMotionKeyframe() 
  {
  Offset = Vector3.zero;
  Rotation = Vector3.zero;
  Scale = Vector3.one;
  Transparency = 1;
  }

public TransformMotionKeyframe( Vector3 newOffset, Vector3 newRotation, Vector3 newScale, float newTransparency )
  {
  Offset = newOffset;
  Rotation = newRotation;
  Scale = newScale;
  Transparency = newTransparency;
  }

public override string ToString()  { return "<key:" + Offset + ", scale:" + Scale + ", rot:" + Rotation + ", t:" + Transparency + "> "; }
}
}
