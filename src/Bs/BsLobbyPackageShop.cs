/*
 * Serializable view data for the lobby shop panel: a header plus lines, each holding title, button
 * and description, and the purchaser product attached at runtime.
 */
using System;
using Union.Visuals;


namespace Bs
{
    [Serializable]
    public class BsLobbyPackageShop
    {
        public AnySprite Sprite;
        public BsTextButton Header;
        public BsLobbyPackageShopLine[] Lines = new BsLobbyPackageShopLine[0];
    }

    [Serializable]
    public class BsLobbyPackageShopLine
    {
        public AnySprite Sprite;
        public BsTextButton Title;
        public BsTextButton Button;
        public BsTextButton Desc;

        // This is a link to RUNTIME instance of purchaser product
        public BsPersistencePurchaserProduct PurchaserProduct { get;  set; }
    }
}
