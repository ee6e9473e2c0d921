/*
 * Hosts the same shop item logic inside a message box, using the parent Menu for the progress bar
 * and login. Activation by the menu starts the connection timer, and deactivation clears the
 * menu's waiting indicator. Compared with the full shop menu, it can also cap the total number of
 * visible items. A purchase event with no box configured closes this box instead: Cancel on
 * failure, Close on success. Login items need the parent to be a ServiceMenu.
 */
using System;

using UnityEngine;

using Union.Common;
using Union.Visuals;
using Union.Services;

namespace Union.Menu.Proto
{
    using static Union.Common.Globals;
    public class ShopMessageBox : MessageBox, ShopOperator
    {

        /// <summary>
        /// Limits Advertising and FacebookLogin items together; zero or less means no limit.
        /// </summary>
        public int FreeItemsNumber = 1;

        /// <summary>
        /// Caps all visible items in child order; -1 or 0 means no cap.
        /// </summary>
        public int MaxItemsNumber = -1;

        /// <summary>
        /// Needed for Advertising items to appear and used by ShowAdOnItem.
        /// </summary>
        public string AdvertisingTransition;

        public MessageBox MBPurchaseFailed;

        public MessageBox MBConnectionFailed;

        public MessageBox MBPurchaseSuccessed;

        /// <summary>
        /// Seconds after activation at which an unreachable network shows the connection box.
        /// </summary>
        public float WaitingForConnectionTime = 15f;

        /// <summary>
        /// Seconds after activation before the menu's progress bar appears.
        /// </summary>
        public float WaitingForConnectionTillProgressBarTime = 2f;

        /// <summary>
        /// -1 when idle. Activation sets it to 0, and the first visible store product sets it back
        /// to -1.
        /// </summary>
        private float waitingForConnectionTimer = -1;

        /// <summary>
        /// Mirrors PersistenceGlobals.PersistenceUpdateCounter, so events and refreshes run only on
        /// change.
        /// </summary>
        private int persistenceDataUpdateCounter;

        /// <summary>
        /// Child items in the order that decides both caps.
        /// </summary>
        private ShopItem[] tcItems;

        //
        // MessageBox
        //

        public override void OnMessageBoxIsActivatingByMenu(string descriptionText = null, string titleText = null)
        {
            base.OnMessageBoxIsActivatingByMenu(descriptionText, titleText);

            // Here the wait starts on activation by the menu, not on enabling, so the delays count
            // from when the box is shown.
            waitingForConnectionTimer = 0;
        }

        public override void OnMessageBoxIsInactivatingByMenu()
        {
            base.OnMessageBoxIsInactivatingByMenu();

            // Without this, the menu's progress bar could keep its waiting state after the box
            // goes away.
            if (Menu.ProgressBar is WaitingProgressBar)
            {
                ((WaitingProgressBar)Menu.ProgressBar).IsWaiting = false;
            }
        }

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
            if (waitingForConnectionTimer >= 0)
            {
                float oldTimerValue = waitingForConnectionTimer;
                waitingForConnectionTimer += Time.deltaTime;

                // The previous and current timer values bracket each threshold, so the progress
                // bar is requested once rather than every frame.
                if (oldTimerValue < WaitingForConnectionTillProgressBarTime
                    && waitingForConnectionTimer >= WaitingForConnectionTillProgressBarTime)
                {
                    Menu.ShowProgressBar();
                }

                // The timer is not stopped here; it keeps running until a store product appears.
                if (oldTimerValue < WaitingForConnectionTime
                    && waitingForConnectionTimer >= WaitingForConnectionTime
                    && Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Menu.HideProgressBar();
                    if (MBConnectionFailed != null)
                    {
                        MBConnectionFailed.Show();
                    }
                }
            }

            // An unchanged counter skips event handling and the refresh for this frame.
            if (persistenceDataUpdateCounter == PersistenceGlobals.PersistenceUpdateCounter)
            {
                return;
            }
            persistenceDataUpdateCounter = PersistenceGlobals.PersistenceUpdateCounter;

            Purchaser.PurchaseEvents pEvent;
            Purchaser.PurchaseErrors pError;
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
                            else
                            {
                                // With no box to show, the shop box dismisses itself as cancelled.
                                Close(Results.Cancel);
                            }
                            break;
                        }

                    case Purchaser.PurchaseEvents.PurchaseIsFailed:
                    case Purchaser.PurchaseEvents.RestorationIsNotSupported:
                    case Purchaser.PurchaseEvents.RestorationIsFailed:
                        {
                            // Only these two errors count as a connection problem here; NoProducts
                            // and any other error take the purchase-failed path.
                            if (pError == Purchaser.PurchaseErrors.PurchasingIsUnavailable
                                || pError == Purchaser.PurchaseErrors.ProductIsUnavailable)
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
                            else
                            {
                                // A failure with no failure box configured closes this box as
                                // cancelled.
                                Close(Results.Cancel);
                            }
                            break;
                        }

                    case Purchaser.PurchaseEvents.PurchaseIsSuccessed:
                        {
                            if (MBPurchaseSuccessed != null)
                            {
                                MBPurchaseSuccessed.Show();
                            }
                            else
                            {
                                // A success with no success box configured closes with
                                // Results.Close, telling callers apart from the cancel cases.
                                Close(Results.Close);
                            }
                            break;
                        }
                }
            }


            RefreshItems();
        }

        /// <summary>
        /// Item visibility follows the same break-means-hidden pattern, plus a running count of all
        /// visible items for MaxItemsNumber.
        /// </summary>
        protected void RefreshItems()
        {
            int freeViewableItemsCounter = 0;
            int viewableItemsCounter = 0;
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

                    // The cap check comes before the type checks. With MaxItemsNumber 3 and five
                    // eligible items, the first three in child order show and the rest are hidden.
                    if (MaxItemsNumber > 0
                        && viewableItemsCounter >= MaxItemsNumber)
                    {
                        break;
                    }

                    if (item.Type == ShopItem.Types.PurchaserProduct)
                    {
                        if (string.IsNullOrEmpty(item.PurchaserName))
                        {
                            break;
                        }

                        // Missing products are skipped here without any log output.
                        PersistencePurchaserProduct pprod = PersistenceGlobals.GetPersistencePurchaserProduct(item.PurchaserName);
                        if (pprod == null)
                        {
                            break;
                        }

                        PurchaserProduct prod = PersistenceGlobals.GetPurchaserProduct(item.PurchaserName);
                        if (prod == null)
                        {
                            break;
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

                        isAnyStoreItemVisible = true;
                    }
                    else if (item.Type == ShopItem.Types.Advertising)
                    {
                        if (FreeItemsNumber > 0 && freeViewableItemsCounter >= FreeItemsNumber)
                        {
                            break;
                        }

                        if (Globals.Current.Advertiser == null)
                        {
                            break;
                        }
                        // EnableAd runs for each ad item reaching this point, whether or not it
                        // ends up visible.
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

                        if (Globals.Current.FBManager == null
                            || !FBManager.IsFBSupported)
                        {
                            break;
                        }

                        if (Globals.Current.FBManager.IsLoggedIn)
                        {
                            break;
                        }

                        // Login goes through the parent's LoginToFB, so a parent of any other type
                        // hides the item.
                        if (!(Menu is ServiceMenu))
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
                        if (!OnShopItemIsRefreshing(item, null))
                        {
                            break;
                        }
                    }

                    isItemVisible = true;
                    // Only visible items advance this counter, so hidden items do not use up
                    // MaxItemsNumber.
                    viewableItemsCounter++;
                    break;
                }
                while (false);

                item.gameObject.SetActive(isItemVisible);
            }

            // Only the progress bar is hidden here; any message box already shown is left open.
            if (waitingForConnectionTimer >= 0
                && isAnyStoreItemVisible)
            {
                Menu.HideProgressBar();
                waitingForConnectionTimer = -1;
            }

        } //refresh

        /// <summary>
        /// Linear search over the loaded items. A null or empty name gives null, and the first
        /// match wins on duplicates.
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
            // The base approves nothing, so subclasses must override it for any item to show.
            return false;
        }

        public virtual void ShowAdOnItem(ShopItem item)
        {
            if (item.Type == ShopItem.Types.Advertising
                && !string.IsNullOrEmpty(AdvertisingTransition))
            {
                Scene.TransitionTo(AdvertisingTransition);
            }
        }

        public virtual void LoginToFBOnItem(ShopItem item)
        {
            // This does nothing unless the parent menu can perform the login.
            if (item.Type == ShopItem.Types.FacebookLogin
                && Menu is ServiceMenu)
            {
                ((ServiceMenu)Menu).LoginToFB();
            }
        }

        public virtual void PurchaseItem(ShopItem item)
        {
            if (item.Type == ShopItem.Types.PurchaserProduct)
            {
                // The result comes back later as a persistence event handled in UpdateItems.
                PersistenceGlobals.PurchaseItem(item.PurchaserName);
            }
        }

        public virtual void RestoreAll()
        {
            PersistenceGlobals.RestoreAll();
        }

        //
        // Events
        //

        //
        // Loading
        //

        public override void OnMenuIsLoading()
        {
            base.OnMenuIsLoading();

            // Items are gathered after base loading and refreshed once at once.
            LoadItems();
        }

        //
        // Updating
        //

        public override void OnMenuIsUpdating()
        {
            base.OnMenuIsUpdating();

            UpdateItems();
        }

        public override void OnMenuIsActiveUpdating()
        {
            base.OnMenuIsActiveUpdating();

            // Waiting is shown only while requests are pending and the box's action is
            // Actions.Active.
            if (Menu.ProgressBar is WaitingProgressBar)
            {
                ((WaitingProgressBar)Menu.ProgressBar).IsWaiting = (PersistenceGlobals.PurchaserRequestCounter > 0 && action == Actions.Active);
            }
        }

        //
        // States
        //

        public override void OnMenuIsEnabled()
        {
            base.OnMenuIsEnabled();

            // Unlike the full shop menu, enabling does not restart the timer; activation does
            // that.
            PersistenceGlobals.InitPurchasing(false);
            RefreshItems();
        }
    }

}
