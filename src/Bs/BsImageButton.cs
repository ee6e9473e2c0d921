/*
 * Button whose single image sprite follows the button's colour. Loading also loads ImageSprite.
 * Each colour change from the base copies the colour onto it, and the material too when one is
 * given.
 */
using UnityEngine;
using Union.Visuals;

namespace Bs
{
    //命名規則：{自己定義的標籤}{以英文寫出的類別名稱}
    public class BsImageButton : BsButton
    {
        public AnySprite ImageSprite;

        /* [src:Methods:Load] *********************************************************************************************/
        void LoadButton()
        {
            if (ImageSprite != null)
            {
                ImageSprite.LoadComponent();
            }
        }

        /* [src:Methods:Refresh] ******************************************************************************************/
        protected override void OnColorIsChanged(Color color, Material material)
        {
            base.OnColorIsChanged(color, material);

            if (ImageSprite != null)
            {
                // A null material leaves the sprite's current material in place, while the colour
                // is still applied.
                if (material != null)
                {
                    ImageSprite.Material = material;
                    
                }
                ImageSprite.Color = color;
            }
        }

        /// <summary>
        /// Adds nothing to the base handling of transparency.
        /// </summary>
        protected override void OnTransparencyIsChanged(float transparency)
        {
            base.OnTransparencyIsChanged(transparency);
        }

        /* [src:Interface:UnityEvent] *************************************************************************************/
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            LoadButton();
        }
    }
}
