#if STORE_AMAZON
using Amazon.Device.IAP;
#elif STORE_SAMSUNG
using SA_Billing;
#elif STORE_SPRING
using com.payssion.billing;
#elif STORE_ORYX
using io.oryx.billing;
#elif UNITY_WEBGL && !UNITY_EDITOR
using FBGames.IAP;
#else
using UnityEngine.Purchasing;
#endif

using System;

using UnityEngine;
using Union.Common;

namespace Union.Services
{
    public class PurchaserProduct : Common.LoadableComponent
    {
        public string Name;

        public string Info;

        public string MacAppStoreId;

        public string IOSAppStoreId;

        public string GooglePlayId;

        public string WindowsStoreId;

        public string FacebookStoreId;

        public ProductType Type;

        [HideInInspector] public bool HasStoreProduct;

        //-- - Store Product
        public string StoreTitle;
        public string StorePriceText;
        public decimal StorePrice;
        public string StoreDescription;
        public string StoreCurrency;

        public int BasePrice;

        private Purchaser tpPurchaser;
        private string mStoreId;

        //-- - Store Product

        public string StoreId
        {
            get
            {
                return mStoreId;
            }
        }

        //##################################################

        //-- - Purchaser
        public Purchaser Purchaser
        {
            get
            {
                if (tpPurchaser == null)
                    tpPurchaser = this.LoadAnyParent<Purchaser>(tpPurchaser);

                return tpPurchaser;
            }
        }

        //##################################################
        //      Implementation
        //##################################################

        //-- Static

        public PurchaserProduct()
        {

        }

        //-- Builders

        //-- - Localization

        public string OriginalTitle { get; private set; }

        public string OriginalDescription { get; private set; }

        public void Init()
        {
            OriginalTitle = StoreTitle;
            OriginalDescription = StoreDescription;
        }

        //-- Functions

        //-- - Store Product

        public string SelectStoreId()
        {
            mStoreId = null;

            switch (Purchaser.Store) {
                case Purchaser.Stores.GooglePlay:
                    mStoreId = GooglePlayId;
                    break;
                case Purchaser.Stores.IOSAppStore:
                    mStoreId = IOSAppStoreId;
                    break;
                case Purchaser.Stores.MacAppStore:
                    mStoreId = MacAppStoreId;
                    break;
                case Purchaser.Stores.WindowsStore:
                    mStoreId = WindowsStoreId;
                    break;
                case Purchaser.Stores.FacebookStore:
                    mStoreId = FacebookStoreId;
                    break;
            }

            return mStoreId;
        }

        //-- Built-in Functions

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();

            // Default values
            if (string.IsNullOrEmpty(Name)) {
                Name = gameObject.name;
            }
        }

        //-- - Loading

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
        }

        public override string ToString()
        {
            return "name:"+ Name
                + ", store id:" + StoreId
                + ", more:" + base.ToString();
        }
    }
}
