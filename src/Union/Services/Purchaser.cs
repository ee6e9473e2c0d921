#if STORE_AMAZON
using Amazon.Device.IAP;
#elif UNITY_WEBGL && !UNITY_EDITOR
#else
using UnityEngine.Purchasing;
#endif

using UnityEngine;
using Union.Common;

namespace Union.Services
{
    public class Purchaser : Common.LoadableComponent
    {
        //##################################################
        //      Variables
        //##################################################

        //-- Events
        public PurchaserListener Listener;

        //-- Saved
        public bool IsConsoleLog;

        public bool IsInitializingOnlyOnce = true;

        //##################################################
        //      Properties
        //##################################################

        public bool IsSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsInitialized
        {
            get
            {

                if (!IsSupported) {
                    return false;
                }

                if (!HasStoreProducts)
                    return false;

                return false;
            }
        }

        public bool IsRestoreSupported
        {
            get
            {
                if (Store != Stores.IOSAppStore && Store != Stores.MacAppStore)
                    return false;

                return false;
            }
        }

        //-- - Purchaser

        public enum Stores
        {
            NoStore,
            MacAppStore,
            IOSAppStore,
            GooglePlay,
            WindowsStore,
            FacebookStore,
        }

        public Stores Store
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android) {
                    return Stores.GooglePlay;
                }

                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    return Stores.IOSAppStore;
                }

                if (Application.platform == RuntimePlatform.WebGLPlayer) {
                    return Stores.FacebookStore;
                }

                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
                    return Stores.MacAppStore;
                }

                if (Application.platform == RuntimePlatform.WindowsPlayer
                    || Application.platform == RuntimePlatform.WindowsEditor) {
                    return Stores.WindowsStore;
                }
                        
                return Stores.NoStore;
            }
        }

        //-- - Product Catalog

        public PurchaserProduct[] Products
        {
            get
            {
                return new PurchaserProduct[0];
            }
        }

        public bool HasStoreProducts
        {
            get
            {
                return false;
            }
        }

        //##################################################
        //      Functions
        //##################################################
        //-- Public Functions


        // Call this when game is ready and this module as well
        public void InitializePurchasing(bool isForced = false)
        {

        }

        // Find the product by name in the catalog
        public PurchaserProduct GetProductByName(string name)
        {
            PurchaserProduct result = null;

            return result;
        }

        // Find the product by the store product id
        public PurchaserProduct GetProductById(string storeId)
        {
            PurchaserProduct result = null;

            return result;
        }

        public enum PurchaseErrors
        {
            NoError,

            NotInited,
            AppIsNotKnown,

            NoProducts, // no store products in Product Catalog
            PurchasingIsUnavailable,

            UnknownError,

            ProductIsUnknown,
            ProductIsUndefined,
            ProductIsUnavailable,
            OtherPurchaseIsPending, // if product was not fetched or arrived, stop restore processing
            PaymentIsDeclined,
            InvalidSignature,
            Cancel
        }

        public enum PurchaseEvents
        {
            None,

            PurchaserInitIsStarted,
            PurchaserIsInited,
            PurchaserIsNotInited,

            PurchaseIsStarted,
            PurchaseIsSuccessed,
            PurchaseIsFailed,

            RestorationIsStarted,
            RestorationIsContinuing,
            RestorationIsNotSupported,
            RestorationIsFailed
        }

        public void Purchase(PurchaserProduct product)
        {

        }

        //-- - Restoration

        public bool IsRestorationOnPurchases()
        {
            if (!IsInitialized)
                return false;

            // Restore them on iOS after necessary items is customized with ids
            if (Store == Stores.IOSAppStore || Store == Stores.MacAppStore)
                return true;

            return false;
        }

        public void RestorePurchases()
        {

        }

        public void RestorePurchasesManually()
        {

        }

        public bool RestorePurchaseManually(PurchaserProduct product)
        {
            // Check to be ready
            if (!IsInitialized)
                return false;

            return false;
        }

        //-- Built-in Functions

        public void Update()
        {

        }
    }
}
