using Union.Common;

namespace Union.Visuals
{
    /// <summary>
    /// Links the sprite of its object to the frame that places it: the sprite's clip on view follows the new place.
    /// </summary>
    public class SpriteLink : LoadableComponent
    {
        /// <summary>
        /// Fetched once while loading; null when the object has no AnySprite, and RefreshLink then
        /// does nothing.
        /// </summary>
        AnySprite mSprite;

        /// <summary>
        /// To call after the frame that places the object moved it.
        /// </summary>
        public void RefreshLink()
        {
            if (mSprite != null)
            {
                mSprite.RefreshClipOnView();
            }
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            mSprite = GetComponent<AnySprite>();
        }
    }
}
