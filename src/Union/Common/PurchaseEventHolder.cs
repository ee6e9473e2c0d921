/*
 * Pairs a purchase event with an error, defaulting to purchasing being unavailable.
 */
using Union.Services;
using UnityEngine.UI;

namespace Union.Common
{
    public class PurchaseEventHolder
    {
        public Purchaser.PurchaseEvents Event;
        public Purchaser.PurchaseErrors Error = Purchaser.PurchaseErrors.PurchasingIsUnavailable;
    }
}
