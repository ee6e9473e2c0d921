/*
 * Text button that resizes a sliced or tiled background around its text and keeps side sprites
 * attached to the background's edges. Loading loads the sprites, records where the left, right and
 * shadow sprites sit relative to the background, reads the starting text and lays it out. Each
 * text change measures the text, clamps the width and calls SetWidth. SetWidth resizes the
 * background and shadow, moves the side sprites, widens ContainerRect and can shift the button
 * back inside the screen. SetTextColor sets the text colour and the background colour together.
 */
using System.Linq;
using UnityEngine;
using Union.Visuals;

namespace Bs
{
    //命名規則：{自己定義的標籤}{以英文寫出的類別名稱}
    public class BsTextButton : BsButton
    {
        public AnySprite LeftSprite;
        public AnySprite RightSprite;
        public AnySprite BGSprite;
        /// <summary>
        /// SetWidth sizes the background to the laid-out width plus this amount.
        /// </summary>
        public float BGSideSize = 1;

        public AnySprite ShadowSprite;
        public TextMeshProSprite TextSprite;
        public float TextBorder;

        /// <summary>
        /// DefaultWidth is a minimum and MaxWidth a maximum for the laid-out width, each used only
        /// when above 0; FitBorderInScreen above 0 is the margin kept from the screen's left and
        /// right edges.
        /// </summary>
        public float DefaultWidth = -1;
        public float MaxWidth = -1;
        public float FitBorderInScreen = -1;

        public Color DefaultTextColor = new Color(0, 0, 0, 0);
        public Color DefaultTextBGColor = new Color(0, 0, 0, 0);

        string mText;
        /// <summary>
        /// Starts at -1 so the first SetWidth with a real width is not skipped as unchanged.
        /// </summary>
        float mWidth= -1;
        Color mTextColor = new Color(0, 0, 0, 0);
        Color mTextBGColor = new Color(0, 0, 0, 0);
        bool mTextIsRefreshed;

        /// <summary>
        /// Where the side sprites sit relative to the background edges and how much wider the
        /// shadow is, all measured at load and reapplied on every width change.
        /// </summary>
        float leftOffsetX0;
        float rightOffsetX0;
        float shadowSizeOffset;

        /* [src:Methods:Load] *********************************************************************************************/
        public float Width => mWidth;

        public string Text
        {
            get => mText;
            set => SetText(value);
        }

        public Color TextColor => mTextColor;

        public Color TextBGColor => mTextBGColor;

        private void LoadButton()
        {
            if (BGSprite != null)
            {
                // A background without a renderer, or one in Simple draw mode, ends loading here,
                // before any sprite, colour or text setup.
                if (BGSprite.SpriteRenderer == null)
                {
                    return;
                }

                if (BGSprite.SpriteRenderer.drawMode == SpriteDrawMode.Simple)
                {
                    return;
                }
            }

            if (BGSprite != null)
            {
                BGSprite.LoadComponent();
            }

            if (LeftSprite != null)
            {
                LeftSprite.LoadComponent();
            }

            if (RightSprite != null)
            {
                RightSprite.LoadComponent();
            }

            if (TextSprite != null)
            {
                TextSprite.LoadComponent();
            }
            
            if (ShadowSprite != null)
            {
                ShadowSprite.LoadComponent();
            }

            this.SetTextColor(DefaultTextColor, DefaultTextBGColor);

            if (BGSprite != null)
            {
                // Width the text area had as authored. Example: background size 5 and BGSideSize 1
                // give 4; a left sprite at -2.5 with the background at 0 gets offset -0.5, and
                // SetWidth(4) later puts it back at 0 - 2 - 0.5 = -2.5.
                float toSideX = BGSprite.SpriteRenderer.size.x - BGSideSize;

                if (LeftSprite != null)
                {
                    leftOffsetX0 = LeftSprite.transform.localPosition.x - BGSprite.transform.localPosition.x + toSideX / 2f;
                }
                else
                {
                    leftOffsetX0 = 0;
                }

                if (RightSprite != null)
                {
                    rightOffsetX0 = RightSprite.transform.localPosition.x - BGSprite.transform.localPosition.x - toSideX / 2f;
                }
                else
                {
                    rightOffsetX0 = 0;
                }
            }

            mTextIsRefreshed = false;

            if (TextSprite != null)
            {
                mText = TextSprite.UnformatedText;
            }

            if (BGSprite != null && ShadowSprite != null && ShadowSprite.SpriteRenderer != null
                && ShadowSprite.SpriteRenderer.drawMode != SpriteDrawMode.Simple)
            {
                shadowSizeOffset = ShadowSprite.SpriteRenderer.size.x - BGSprite.SpriteRenderer.size.x;
            }

            // The width reset here and the refresh flag cleared above together force a full layout
            // of the loaded text.
            this.mWidth = -1;
            RefreshText();
        }

        public void SetText(string text)
        {
            // Setting the same text again does nothing; CleanText forces a new layout of the
            // current text.
            if (mText == text)
            {
                return;
            }

            mText = text;
            mTextIsRefreshed = false;
            RefreshText();
        }

        public void CleanText()
        {
            mTextIsRefreshed = false;

            RefreshText();
        }

        void RefreshText()
        {
            if (mTextIsRefreshed)
            {
                return;
            }

            // An inactive button is not laid out now; the flag stays false, so the next
            // RefreshText, for example from a button refresh, tries again.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            bool activeSelf = gameObject.activeSelf;
            gameObject.SetActive(true);

            TextSprite.Text = mText;
            TextSprite.RefreshText();

            // Example: text width 3 and TextBorder 0.5 give 4; DefaultWidth 6 raises it to 6, then
            // MaxWidth 5 lowers it to 5, since the cap is applied last.
            float width = TextSprite.TextSize.x + TextBorder * 2f;
            if (DefaultWidth > 0)
            {
                width = Mathf.Max(DefaultWidth, width);
            }

            if (MaxWidth > 0)
            {
                width = Mathf.Min(MaxWidth, width);
            }

            SetWidth(width);

            gameObject.SetActive(activeSelf);

            mTextIsRefreshed = true;
        }

        void SetWidth(float width)
        {
            // An unchanged width, or a background without a sliced or tiled renderer, skips all
            // updates and leaves mWidth as it was.
            if (width == mWidth)
            {
                return;
            }

            if (BGSprite == null)
            {
                return;
            }

            if (BGSprite.SpriteRenderer == null)
            {
                return;
            }

            if (BGSprite.SpriteRenderer.drawMode == SpriteDrawMode.Simple)
            {
                return;
            }

            mWidth = width;
            // The background's x size is the width plus BGSideSize; the side sprites sit half the
            // width from the background's centre, plus their load-time offsets.
            BGSprite.SpriteRenderer.size = new Vector2(mWidth + BGSideSize, BGSprite.SpriteRenderer.size.y);

            if (LeftSprite != null)
            {
                LeftSprite.transform.localPosition = new Vector3(
                    BGSprite.transform.localPosition.x - mWidth / 2f + leftOffsetX0,
                    LeftSprite.transform.localPosition.y,
                    LeftSprite.transform.localPosition.z);
            }

            if (RightSprite != null)
            {
                RightSprite.transform.localPosition = new Vector3(
                    BGSprite.transform.localPosition.x + mWidth / 2f + rightOffsetX0,
                    RightSprite.transform.localPosition.y,
                    RightSprite.transform.localPosition.z);
            }

            if (ShadowSprite != null && ShadowSprite.SpriteRenderer != null
                && ShadowSprite.SpriteRenderer.drawMode != SpriteDrawMode.Simple)
            {
                ShadowSprite.SpriteRenderer.size = new Vector2(
                    BGSprite.SpriteRenderer.size.x + shadowSizeOffset,
                    ShadowSprite.SpriteRenderer.size.y);
            }

            // ContainerRect starts from mOriginalRect and grows by the background's world x scale
            // times the width, half on each side.
            ContainerRect = mOriginalRect;
            ContainerRect.x -= BGSprite.transform.lossyScale.x * mWidth / 2f;
            ContainerRect.width += BGSprite.transform.lossyScale.x * mWidth;

            if (FitBorderInScreen > 0)
            {
                // Scale is set to one while measuring and restored afterwards; the x and y of the
                // local position are reset to 0 before the correction.
                var myOldScale = Sprite.transform.localScale;
                Sprite.transform.localScale = Vector3.one;

                var orthoCamera = (OrthoCamera)BsGlobals.Current.GlobalCamera;
                var viewRect = orthoCamera.GetViewRectOfFullScreen();

                Vector3 newLocalPosition = new Vector3(0, 0, Sprite.transform.localPosition.z);

                Vector3 containerMinX = BGSprite.transform.TransformPoint(ContainerRect.min);
                Vector3 containerMaxX = BGSprite.transform.TransformPoint(ContainerRect.max);
                // Overflow past the left margin is corrected first, and the right margin is
                // checked only when the left one holds. The world shift is converted into the
                // Sprite's local space before it is added.
                if (containerMinX.x < viewRect.xMin + FitBorderInScreen)
                {
                    newLocalPosition += Sprite.transform.InverseTransformVector(new Vector3(viewRect.xMin + FitBorderInScreen - containerMinX.x, 0, 0));
                }
                else if (containerMaxX.x > viewRect.xMax - FitBorderInScreen)
                {
                    newLocalPosition += Sprite.transform.InverseTransformVector(new Vector3(viewRect.xMax - FitBorderInScreen - containerMaxX.x, 0, 0));

                }

                Sprite.transform.localPosition = newLocalPosition;

                Sprite.transform.localScale = myOldScale;
            }
        }

        /* [src:Methods:Refresh] ******************************************************************************************/
        protected override void OnColorIsChanged(Color color, Material material)
        {
            base.OnColorIsChanged(color, material);

            if (LeftSprite != null)
            {
                LeftSprite.Color = mColor;
            }

            if (RightSprite != null)
            {
                RightSprite.Color = mColor;
            }
        }

        public void SetTextColor(Color color, Color bgColor)
        {
            // Both default colours need alpha above 0 to override; with the zero defaults, the
            // given colours pass through.
            if (this.DefaultTextColor.a > 0 && DefaultTextBGColor.a > 0)
            {
                color = DefaultTextColor;
                bgColor = DefaultTextBGColor;
            }

            // Unchanged colours are skipped; otherwise the text sprite gets the text colour and
            // the background gets the background colour.
            if (color == mTextColor && bgColor == mTextBGColor)
            {
                return;
            }


            mTextColor = color;
            mTextBGColor = bgColor;

            if (TextSprite != null)
            {
                TextSprite.Color = mTextColor;
            }

            if (BGSprite != null)
            {
                BGSprite.Color = mTextBGColor;
            }
        }

        protected override void OnButtonIsRefreshing()
        {
            base.OnButtonIsRefreshing();

            RefreshText();
        }

        /* [src:Interface:UnityEvent] *************************************************************************************/
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            LoadButton();
        }
    }
}
