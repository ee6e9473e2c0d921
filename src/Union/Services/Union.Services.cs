/*
 * Declares the listener contracts through which the ad, FB, highscore, purchase and review
 * managers report outcomes, each carrying its own result type, and the product types a purchase
 * can have.
 */
namespace Union.Services
{
    public interface AdvertiserListener
    {
        void OnAdvertisingEvent(Advertiser.ShowResults showResult);
    }

    public interface FBListener
    {
        /// <summary>
        /// friendId defaults to null, so an implementer must handle events that carry no friend.
        /// </summary>
        void OnFBEvent(FBManager.Results result, string friendId = null);
    }

    public interface HighscoreListener
    {
        void OnHighscoreEvent(HighscoreManager.Results result, HighScores_cs_Result resultAPI);
    }

    public interface PurchaserListener
    {
        /// <summary>
        /// Each purchase event arrives with the product and an error value together.
        /// </summary>
        void OnPurchasingEvent(PurchaserProduct product, Purchaser.PurchaseEvents purchaseEvent, Purchaser.PurchaseErrors purchaseError);
    }

    public interface ReviewListener
    {
        void OnReviewIsDisplaying();
        void OnReviewIsClosed(ReviewManager.Results result);
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
