/*
 * Callback contracts for the game menu and service menu, each told when it is enabled, disabled or
 * about to move to another menu, plus an operator that acts on a shop item by ad, login or
 * purchase, or restores all.
 */
namespace Union.Menu.Proto
{
    public interface GameMenuListener
    {
        void OnGameMenuIsEnabled();
        void OnGameMenuIsDisabled();
        /// <summary>
        /// Unlike the void enable and disable callbacks, the transition callback returns a bool.
        /// </summary>
        bool OnGameMenuWillBeTransitioningToOtherMenu();
    }

    public interface ServiceMenuCoopSceneListener
    {
        void OnServiceMenuIsEnabled();
        void OnServiceMenuIsDisabled();
        bool OnServiceMenuWillBeTransitioningToOtherMenu();
    }

    public interface ShopOperator
    {
        void ShowAdOnItem(ShopItem item);
        void LoginToFBOnItem(ShopItem item);
        void PurchaseItem(ShopItem item);
        void RestoreAll();
    }
}
