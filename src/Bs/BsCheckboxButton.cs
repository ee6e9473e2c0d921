/*
 * Toggle button that shows OnSprite while on and OffSprite while off by switching their game
 * objects' active state. Loading prepares both sprites, collects the child text sprites and
 * applies DefaultIsOn. The IsOn setter and the button refresh both go through SetOn. Colour and
 * material changes from the base button are passed on to both state sprites and every collected
 * text sprite, so the hidden sprite already has the current look when it is shown.
 */
using UnityEngine;
using Union.Visuals;
using Union.Common;

namespace Bs
{
    //命名規則：{自己定義的標籤}{以英文寫出的類別名稱}
    public class BsCheckboxButton : BsButton
    {
        public AnySprite OnSprite;
        public AnySprite OffSprite;
        public bool DefaultIsOn = false;

        private bool mIsOn;
        private TextMeshProSprite[] mTextSprites;

        /* [src:Methods:Load] *********************************************************************************************/
        public bool IsOn
        {
            get => mIsOn;
            set => SetOn(value);
        }

        private void LoadButton()
        {
            if (OnSprite != null)
            {
                OnSprite.LoadAllComponents();
            }

            if (OffSprite != null)
            {
                OffSprite.LoadAllComponents();
            }

            mTextSprites = this.LoadChildren<TextMeshProSprite>();

            // Forced because mIsOn starts false: with DefaultIsOn false, an unforced call would
            // return early and leave both sprites in whatever active state the scene gave them.
            SetOn(DefaultIsOn, true);
        }

        public void SetOn(bool isOn, bool isForced = false)
        {
            // An unchanged state is skipped unless forced; the forced path re-syncs which sprite
            // is visible.
            if (mIsOn == isOn && !isForced)
            {
                return;
            }

            mIsOn = isOn;

            if (OnSprite != null)
            {
                OnSprite.gameObject.SetActive(mIsOn);
            }

            if (OffSprite != null)
            {
                OffSprite.gameObject.SetActive(!mIsOn);
            }
        }

        /* [src:Methods:Refresh] ******************************************************************************************/
        protected override void OnColorIsChanged(Color color, Material material)
        {
            base.OnColorIsChanged(color, material);

            if (OnSprite != null)
            {
                if (material != null)
                {
                    OnSprite.Material = material;

                }

                OnSprite.Color = color;
            }

            if (OffSprite != null)
            {
                if (material != null)
                {
                    OffSprite.Material = material;
                }

                OffSprite.Color = color;
            }

            foreach (var textSprite in mTextSprites)
            {
                textSprite.Color = color;
            }
        }

        protected override void OnButtonIsRefreshing()
        {
            base.OnButtonIsRefreshing();

            // Re-applies the current state with force so the sprites match it again after the base
            // refresh.
            SetOn(mIsOn, true);
        }

        /* [src:Interface:UnityEvent] *************************************************************************************/
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            LoadButton();
        }
    }
}
