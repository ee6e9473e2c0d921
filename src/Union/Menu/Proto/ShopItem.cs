using System;
using Union.Visuals;

namespace Union.Menu.Proto
{
    /// <summary>
    /// Normally, the parent is a shop menu implementing "ShopOperator", or its modal dialog.
    /// </summary>
    public class ShopItem : MenuItem
    {
        /* Public */

        /// <summary>
        /// Name of the Product that will be used when purchasing. Only used for PurchaserProducts.
        /// </summary>
        public string PurchaserName;
        /// <summary>
        /// Product types.
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Type decides which of PurchaseIt, ShowAd and LoginToFB acts. The other two calls do
            /// nothing for this item.
            /// </summary>
            PurchaserProduct,
            Advertising,
            FacebookLogin,
        };
        /// <summary>
        /// Shows up in player interface. Also it will be obvious what to do here when touched.
        /// </summary>
        public TextMeshProSprite TitleText;
        /// <summary>
        /// Optional - shows up in player interface. Maybe a tip to pop up or just a decoration.
        /// </summary>
        public TextMeshProSprite DescriptionText;
        /// <summary>
        /// Shows cost in money to buy an item.
        /// </summary>
        public TextMeshProSprite PriceText;
        /// <summary>
        /// Optional - shows a number of items.
        /// </summary>
        public TextMeshProSprite NumberText;
        /// <summary>
        /// Item type to make method calls right.
        /// Easy to configure item flow with the settings.
        /// </summary>
        public Types Type;
        /// <summary>
        /// Enables/disables activation.
        /// </summary>
        public bool IsEnabled = true;

        /* Methods */

        public ShopOperator Shop
        {
            get
            {
                // The owning menu is used first. Otherwise its active message box is used, which
                // covers items placed inside a shop dialog. Null when neither implements
                // ShopOperator.
                Menu menu = Menu;
                if (menu is ShopOperator)
                {
                    return (ShopOperator)menu;
                }
                if (menu.ActiveMessageBox is ShopOperator)
                {
                    return (ShopOperator)menu.ActiveMessageBox;
                }

                return null;
            }
        }

        /// <summary>
        /// This does nothing unless Type is PurchaserProduct, so one button wiring can be shared
        /// across item types.
        /// </summary>
        public void PurchaseIt()
        {
            if (Types.PurchaserProduct == Type)
            {
                Shop.PurchaseItem(this);
            }
        }

        public void ShowAd()
        {
            if (Types.Advertising == Type)
            {
                Shop.ShowAdOnItem(this);
            }
        }

        public void LoginToFB()
        {
            if (Types.FacebookLogin == Type)
            {
                Shop.LoginToFBOnItem(this);
            }
        }

        /* Callbacks */

        public override void OnMenuIsLoading()
        {
            base.OnMenuIsLoading();
        }
    }
}
