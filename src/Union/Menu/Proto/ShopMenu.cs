/*
 * Drives a shop screen whose child ShopItem entries are shown or hidden by purchaser product
 * state, ad readiness and login state. Enabling the menu starts a connection timer at zero,
 * initialises purchasing and refreshes the items. Each update advances that timer, showing a
 * progress bar after a short delay and a connection-failed box if the network is still unreachable
 * at the longer timeout. Updates also poll a shared persistence counter, and only when it changes
 * do they take the last purchase event, pick a message box for it and refresh again. The first
 * visible store product stops the timer and clears the waiting UI.
 */
using System;
using UnityEngine;

using Union.Common;
using Union.Visuals;
using Union.Services;

namespace Union.Menu.Proto
{
    using static Union.Common.Globals;
    public class ShopMenu : ServiceMenu, ShopOperator
    {

        public AnySprite HomeButtonSprite;

        /// <summary>
        /// Caps how many Advertising and FacebookLogin items may be visible together in one
        /// refresh; zero or less removes the cap. With 1, the first eligible ad or login item in
        /// child order shows and every later one is hidden.
        /// </summary>
        public int FreeItemsNumber = 1;

        /// <summary>
        /// Transition name used by ShowAdOnItem; while it is empty, RefreshItems hides every
        /// Advertising item.
        /// </summary>
        public string AdvertisingTransition;

        /// <summary>
        /// When true, closing MBPurchaseFailed, or closing MBConnectionFailed once the timer has
        /// stopped, calls TransitionBack.
        /// </summary>
        public bool IsTransitionBackAfterMessageBoxes = true;

        public MessageBox MBPurchaseFailed;

        public MessageBox MBConnectionFailed;

        public MessageBox MBPurchaseSuccessed;

        public AnySprite RestorePurchasesButton;

        /// <summary>
        /// Seconds after enabling at which an unreachable network makes the connection-failed box
        /// appear.
        /// </summary>
        public float WaitingForConnectionTime = 15f;

        /// <summary>
        /// Seconds after enabling at which the progress bar appears if no store product is visible
        /// yet.
        /// </summary>
        public float WaitingForConnectionTillProgressBarTime = 2f;

        /// <summary>
        /// Seconds spent waiting for store products; -1 means not waiting. OnControlIsEnabled sets
        /// it to 0, and RefreshItems puts it back to -1 once any store product becomes visible.
        /// </summary>
        private float waitingForConnectionTimer = -1;

        /// <summary>
        /// Last seen value of PersistenceGlobals.PersistenceUpdateCounter. It starts at 0, so if
        /// the global counter is also 0, the first updates skip event handling and refresh.
        /// </summary>
        private int persistenceDataUpdateCounter;

        /// <summary>
        /// Child items collected at load; their order decides which free items count first toward
        /// FreeItemsNumber.
        /// </summary>
        private ShopItem[] tcItems;

        //
        // Loading
        //

        private void LoadItems()
        {
            tcItems = LoadChildren<ShopItem>();
            RefreshItems();
        }

        //
        // Updating
        //

        private void UpdateItems()
        {
            // The old and new timer values are compared, so each threshold fires only on the frame
            // it is crossed. With a 2 s delay, old 1.8 and new 2.3 show the bar once, and the next
            // frame (old 2.3) does nothing.
            if (waitingForConnectionTimer >= 0)
            {
                float oldTimerValue = waitingForConnectionTimer;
                waitingForConnectionTimer += Time.deltaTime;

                if (oldTimerValue < WaitingForConnectionTillProgressBarTime
                    && waitingForConnectionTimer >= WaitingForConnectionTillProgressBarTime)
                {
                    ShowProgressBar(null);
                }

                // At the timeout the box appears only if reachability is NotReachable. If the
                // network is reachable then, nothing happens and the timer keeps running until a
                // store product shows.
                if (oldTimerValue < WaitingForConnectionTime
                    && waitingForConnectionTimer >= WaitingForConnectionTime
                    && Application.internetReachability == NetworkReachability.NotReachable)
                {
                    HideProgressBar();
                    if (MBConnectionFailed != null)
                    {
                        MBConnectionFailed.Show();
                    }
                }
            }

            // Returning here skips both the event switch and RefreshItems, so apart from enabling,
            // items are re-evaluated only when persistence reports a change.
            if (persistenceDataUpdateCounter == PersistenceGlobals.PersistenceUpdateCounter)
            {
                return;
            }
            persistenceDataUpdateCounter = PersistenceGlobals.PersistenceUpdateCounter;

            if (RestorePurchasesButton != null)
            {
                // The restore button follows the purchaser's restoration support, rechecked on
                // each persistence change.
                RestorePurchasesButton.gameObject.SetActive(PersistenceGlobals.Purchaser.IsRestorationOnPurchases());
            }

            Purchaser.PurchaseEvents pEvent;
            Purchaser.PurchaseErrors pError;
            // Only when this returns true is an event handled; otherwise the code falls straight
            // through to the refresh.
            if (PersistenceGlobals.TakeLastEventAndError(out pEvent, out pError))
            {
                switch (pEvent)
                {
                    case Purchaser.PurchaseEvents.PurchaserIsNotInited:
                        {
                            if (MBConnectionFailed != null)
                            {
                                MBConnectionFailed.Show();
                            }
                            break;
                        }

                    case Purchaser.PurchaseEvents.PurchaseIsFailed:
                    case Purchaser.PurchaseEvents.RestorationIsFailed:
                        {
                            // Unavailability errors prefer the connection box, and the inner break
                            // leaves the switch. If MBConnectionFailed is null, control drops
                            // through to the purchase-failed box instead.
                            if (pError == Purchaser.PurchaseErrors.PurchasingIsUnavailable
                                || pError == Purchaser.PurchaseErrors.ProductIsUnavailable
                                || pError == Purchaser.PurchaseErrors.NoProducts)
                            {
                                if (MBConnectionFailed != null)
                                {
                                    MBConnectionFailed.Show();
                                    break;
                                }
                            }
                            if (MBPurchaseFailed != null)
                            {
                                MBPurchaseFailed.Show();
                            }
                            break;
                        }

                    // Unsupported restoration ignores the error code and always maps to the
                    // purchase-failed box.
                    case Purchaser.PurchaseEvents.RestorationIsNotSupported:
                        {
                            if (MBPurchaseFailed != null)
                            {
                                MBPurchaseFailed.Show();
                            }
                            break;
                        }

                    case Purchaser.PurchaseEvents.PurchaseIsSuccessed:
                        {
                            if (MBPurchaseSuccessed != null)
                            {
                                MBPurchaseSuccessed.Show();
                            }
                            break;
                        }
                }
            }


            RefreshItems();
        }

        /// <summary>
        /// Each item runs through a do/while(false) block where any break means "hidden"; only
        /// reaching the end marks it visible. Every item's active state is set on every pass, so a
        /// previously shown item is hidden again if a check now fails.
        /// </summary>
        protected void RefreshItems()
        {
            int freeViewableItemsCounter = 0;
            bool isAnyStoreItemVisible = false;

            foreach (ShopItem item in tcItems)
            {
                bool isItemVisible = false;

                do //once
                {
                    if (!item.IsEnabled)
                    {
                        break;
                    }

                    // A store product needs a name, a persistence entry, a loaded purchaser
                    // product, both enabled with a store product, and subclass approval. Store
                    // title, description and price replace the item texts only when non-empty, so
                    // the authored text remains as fallback.
                    if (item.Type == ShopItem.Types.PurchaserProduct)
                    {
                        if (string.IsNullOrEmpty(item.PurchaserName))
                        {
                            break;
                        }

                        PersistencePurchaserProduct pprod = PersistenceGlobals.GetPersistencePurchaserProduct(item.PurchaserName);
                        if (pprod == null)
                        {
                            if (PersistenceGlobals.Purchaser.IsConsoleLog)
                            {
                                Debug.Log("ShopMenu.RefreshItems: No product defined on persistence:" + item.PurchaserName);
                            }
                            break;
                        }

                        PurchaserProduct prod = PersistenceGlobals.GetPurchaserProduct(item.PurchaserName);
                        if (prod == null)
                        {
                            if (PersistenceGlobals.Purchaser.IsConsoleLog)
                            {
                                Debug.Log("ShopMenu.RefreshItems: No purchaser product loaded:" + item.PurchaserName);
                            }
                            break;
                        }

                        if (PersistenceGlobals.Purchaser.IsConsoleLog)
                        {
                            Debug.Log("ShopMenu.RefreshItems: Product found:" + prod.Name + ", id:" + prod.StoreId);
                        }

                        if (!pprod.IsEnabled || !prod.HasStoreProduct)
                        {
                            break;
                        }

                        if (!OnShopItemIsRefreshing(item, pprod))
                        {
                            break;
                        }

                        if (item.TitleText != null)
                        {
                            item.TitleText.LoadComponent();
                            string txt = prod.StoreTitle;
                            if (!string.IsNullOrEmpty(txt))
                            {
                                item.TitleText.Text = txt;
                            }
                        }
                        if (item.DescriptionText != null)
                        {
                            item.DescriptionText.LoadComponent();
                            string txt = prod.StoreDescription;
                            if (!string.IsNullOrEmpty(txt))
                            {
                                item.DescriptionText.Text = txt;
                            }
                        }

                        if (item.PriceText != null)
                        {
                            item.PriceText.LoadComponent();
                            string txt = prod.StorePriceText;
                            if (!string.IsNullOrEmpty(txt))
                            {
                                item.PriceText.Text = txt;
                            }
                        }

                        // Only store products set this flag, and the flag is what ends the
                        // connection wait below.
                        isAnyStoreItemVisible = true;
                    }
                    else if (item.Type == ShopItem.Types.Advertising)
                    {
                        // The counter is shared with login items, so with FreeItemsNumber 1 an ad
                        // item shown first hides a later login item too.
                        if (FreeItemsNumber > 0 && freeViewableItemsCounter >= FreeItemsNumber)
                        {
                            break;
                        }

                        if (Globals.Current.Advertiser == null)
                        {
                            break;
                        }
                        // EnableAd is called before the readiness check for every ad item that
                        // gets this far, even if the item ends up hidden.
                        Globals.Current.Advertiser.EnableAd();
                        if (!Globals.Current.Advertiser.IsReadyToAdvert
                            || !Globals.Current.Advertiser.IsEnabled)
                        {
                            break;
                        }

                        if (string.IsNullOrEmpty(AdvertisingTransition))
                        {
                            break;
                        }

                        if (!OnShopItemIsRefreshing(item, null))
                        {
                            break;
                        }

                        if (item.TitleText != null)
                        {
                            item.TitleText.LoadComponent();
                        }
                        if (item.DescriptionText != null)
                        {
                            item.DescriptionText.LoadComponent();
                        }

                        ++freeViewableItemsCounter;
                    }
                    else if (item.Type == ShopItem.Types.FacebookLogin)
                    {
                        if (FreeItemsNumber > 0 && freeViewableItemsCounter >= FreeItemsNumber)
                        {
                            break;
                        }

                        // IsFBSupported is read statically on the FBManager type, while login
                        // state comes from the current instance.
                        if (Globals.Current.FBManager == null
                            || !FBManager.IsFBSupported)
                        {
                            break;
                        }

                        if (Globals.Current.FBManager.IsLoggedIn)
                        {
                            break;
                        }

                        if (!OnShopItemIsRefreshing(item, null))
                        {
                            break;
                        }

                        if (item.TitleText != null)
                        {
                            item.TitleText.LoadComponent();
                        }
                        if (item.DescriptionText != null)
                        {
                            item.DescriptionText.LoadComponent();
                        }

                        ++freeViewableItemsCounter;
                    }
                    else
                    {
                        // Items of any other type need only the subclass's approval.
                        if (!OnShopItemIsRefreshing(item, null))
                        {
                            break;
                        }
                    }

                    isItemVisible = true;
                    break;
                }
                while (false);

                item.gameObject.SetActive(isItemVisible);
            }

            // Only a visible store product ends the wait. A shop with only ad items keeps the
            // timer running, so the timeout check can still fire later.
            if (waitingForConnectionTimer >= 0
                && isAnyStoreItemVisible)
            {
                HideProgressBar();
                HideMessageBox();
                waitingForConnectionTimer = -1;
            }

        } //refresh

        /// <summary>
        /// Returns the first item whose PurchaserName matches, or null. A null or empty name
        /// returns null, so unnamed items are never matched. It relies on tcItems having been
        /// filled by loading.
        /// </summary>
        public ShopItem GetItemByProduct(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (ShopItem item in tcItems)
            {
                if (item.PurchaserName == name)
                {
                    return item;
                }
            }

            return null;
        }

        //
        // Methods
        //

        protected virtual bool OnShopItemIsRefreshing(ShopItem item, PersistencePurchaserProduct persProduct)
        {
            // The base returns false, and every visible path goes through this call, so without an
            // override every item stays hidden. persProduct is non-null only for PurchaserProduct
            // items.
            return false;
        }

        public virtual void ShowAdOnItem(ShopItem item)
        {
            // Items of another type, or an empty transition, are silently ignored.
            if (item.Type == ShopItem.Types.Advertising
                && !string.IsNullOrEmpty(AdvertisingTransition))
            {
                Scene.TransitionTo(AdvertisingTransition);
            }
        }

        public virtual void LoginToFBOnItem(ShopItem item)
        {
            if (item.Type == ShopItem.Types.FacebookLogin)
            {
                LoginToFB();
            }
        }

        public virtual void PurchaseItem(ShopItem item)
        {
            if (item.Type == ShopItem.Types.PurchaserProduct)
            {
                // The outcome is not returned here; it arrives later as a persistence event that
                // UpdateItems turns into a message box.
                PersistenceGlobals.PurchaseItem(item.PurchaserName);
            }
        }

        public virtual void RestoreAll()
        {
            // Restoration results come back through the same event path as purchases.
            PersistenceGlobals.RestoreAll();
        }

        //
        // Events
        //

        public override void OnProgressBarIsClosed(ProgressBar progressBar, ProgressBar.Results result)
        {
            base.OnProgressBarIsClosed(progressBar, result);
        }

        //
        // Loading
        //

        protected override void OnControlIsLoading()
        {
            base.OnControlIsLoading();

            // Items are collected only after the base has loaded, and a first refresh runs right
            // away.
            LoadItems();
        }

        //
        // Updating
        //

        protected override void OnControlIsUpdating()
        {
            base.OnControlIsUpdating();

            UpdateItems();
        }

        protected override void OnControlIsActiveUpdating()
        {
            base.OnControlIsActiveUpdating();

            // Each active frame, the waiting indicator mirrors whether any purchaser request is
            // still outstanding.
            if (ProgressBar is WaitingProgressBar)
            {
                ((WaitingProgressBar)ProgressBar).IsWaiting = (PersistenceGlobals.PurchaserRequestCounter > 0);
            }
        }

        //
        // States
        //

        protected override void OnControlIsEnabled()
        {
            base.OnControlIsEnabled();

            // The timer is reset before the refresh, so if a store product is already available
            // the refresh stops the timer at once and no progress bar ever shows.
            waitingForConnectionTimer = 0;
            PersistenceGlobals.InitPurchasing(false);
            RefreshItems();
        }

        //
        // MessageBoxes
        //

        public override void OnMessageBoxIsClosed(MessageBox messageBox, MessageBox.Results result)
        {
            base.OnMessageBoxIsClosed(messageBox, result);

            // && binds tighter than ||, so this reads as (connection box and timer stopped) or
            // purchase-failed box. A connection box closed while the timer still runs does not go
            // back.
            if (messageBox == MBConnectionFailed && waitingForConnectionTimer < 0
                || messageBox == MBPurchaseFailed)
            {
                if (IsTransitionBackAfterMessageBoxes)
                {
                    TransitionBack();
                }
            }
        }
    }

}
