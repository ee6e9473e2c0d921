/*
 * Lets a UI Image act as an AnySprite: the Image on the same GameObject is found when the
 * component awakes, its color is kept in mColor, and each transparency change writes that color
 * back with alpha multiplied by mTransparency.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Union.Visuals
{
[AddComponentMenu( "Union/Sprites/UI Image Sprite" )]
public class UImageSprite : AnySprite
{
protected Image mImage;


public UImageSprite() {}

public Image Image
  {
  get
    {
    if ( mImage == null ) mImage = GetComponent<Image>();
    return mImage;
    }
  }

public RectTransform RectTransform  { get { return Image.rectTransform; } }

private void AwakeImage()
  {
  if ( mImage == null )
    {
    mImage = GetComponent<Image>();
    if ( mImage == null ) throw new UnityException( "There is no UI image attached!" );
    }
  mColor = mImage.color;
  }

public override void OnAnySpriteIsChangedTransparency()
  {
  base.OnAnySpriteIsChangedTransparency();
  Color color = mColor;
  color.a *= mTransparency;
  Image.color = color;
  }

protected override void OnComponentIsAwaking()
  {
  base.OnComponentIsAwaking();
  AwakeImage();
  }
}
}
