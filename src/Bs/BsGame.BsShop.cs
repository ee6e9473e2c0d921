/*
 * Runs the lobby's in-app shop panel as a per-frame state machine: ProcessShop moves shopAction
 * through store initialisation, showing the offer lines, waiting on a purchase and showing its
 * result, while SetupShopOnPackage picks which products to offer for a package and fills a
 * prebuilt layout with them. Both share fields such as shopSelected, shopPackage, shopAction,
 * shopOffsetRatio and shopLinesAppearance, and ClearShop resets them and drives the machine back
 * to NotSelected. Purchase results arrive through a persistence update counter that
 * ProcessPurchaseEventsAndErrors polls, and ClearShopEvents snapshots that counter before a
 * purchase starts. RefreshShop turns the shared fields into shown or hidden widgets and runs after
 * every state step and every setup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Union.Common;
using Union.Services;

namespace Bs
{
    public partial class BsGame
    {
        #region Shop

        /// <summary>
        /// Called with the requested action and the frame's elapsed seconds; passing the current
        /// action just ticks it. The request is written straight into shopAction. Each loop pass
        /// runs the case for the current action, and whenever a case switches to another action the
        /// loop runs again with time set to 0, so the new action's entry step (isNewAction) happens
        /// within the same call. The loop ends on the first pass that leaves the action unchanged,
        /// and RefreshShop then updates the widgets.
        /// </summary>
        private void ProcessShop(ShopActions newAction, float time = 0f)
        {
            // The purchase wait timer grows by the full frame time whenever a purchase is in
            // progress, whatever the state, and is reset only when StandBy starts a purchase;
            // WaitingForPurchaseEvent compares it with GameInfo.ShopPurchasingWaitingTime.
            float deltaTime = time;


            //---

            if (shopPurchasingIsInProgress) this.shopPurchasingWaitingTimer += deltaTime;

            //---

            this.ProcessPurchaseEventsAndErrors();

            //---

            ShopActions lastAction = this.shopAction;
            // lastAction keeps the action from before this call, so a caller passing a different
            // action gets that action's entry step on the first pass, while passing the same
            // action skips it.
            this.shopAction = newAction;

            while (true)
            {
                bool isNewAction = false;

                //---

                if (lastAction != this.shopAction)
                {
                    if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) xPrintLog(xLogs.Shop, "ProcessShop").xPrintLog("new action:").xPrintLog(this.shopAction).xPrintLog(", last:").xPrintLog(lastAction).xPrintLog(", time:").xPrintLog(this.shopActionTimer).xPrintLn();

                    lastAction = this.shopAction;
                    // The action timer restarts at 0 on each transition and time is zeroed, so an
                    // entry pass adds no elapsed time; timed exits such as Init's one-second wait
                    // count only from later calls.
                    this.shopActionTimer = 0f;
                    time = 0f;
                    isNewAction = true;
                }

                //---

                this.shopActionTimer += time;

                switch (this.shopAction)
                {



                    // Entering NotSelected tears the panel down; ClearShop then finds shopAction
                    // already NotSelected, so it does not call back into ProcessShop.
                    case ShopActions.NotSelected:

                        if (isNewAction)
                        {
                            this.ClearShop();
                        }

                        break;



                    // Selected is the state SetupShopOnPackage sets on a fresh shop; nothing in
                    // this case moves it on, only a different newAction from a caller.
                    case ShopActions.Selected:

                        break;



                    case ShopActions.Init:

                        // Falls back to NotSelected when no layout is chosen; IsShopSelected
                        // itself also clears the shop in that case.
                        if (!this.IsShopSelected())
                        {
                            this.shopAction = ShopActions.NotSelected;
                        }
                        else
                        {
                            if (isNewAction)
                            {
                                // The attempt counter grows on every Init entry; from the third
                                // entry on (counter at least 3) InitPurchasing is called with
                                // hasCachedData true, the first two entries pass false.
                                this.shopInitAttemptCounter++;

                                // When the store is already initialised on entry, go straight to
                                // Appearing; the break leaves the switch, the loop runs
                                // Appearing's entry in the same call, and this path skips
                                // RestorePurchasesManually and the shop rebuild.
                                if (BsGlobals.PersistenceGlobals.IsInitialized)
                                {
                                    this.shopAction = ShopActions.Appearing;
                                    break;
                                }
                                bool hasCachedData = this.shopInitAttemptCounter >= 3;
                                BsGlobals.PersistenceGlobals.InitPurchasing(hasCachedData);
                                // Starts the retry sequence InitWaiting uses: index 1 permits a
                                // second InitPurchasing call, index 2 a third.
                                this.shopInitAttemptIndexInALoop = 1;
                            }
                            // Checked on every pass, so initialisation that finishes right away
                            // inside InitPurchasing or on a later call both lead to restoring
                            // purchases and rebuilding the shop from live store data.
                            if (BsGlobals.PersistenceGlobals.IsInitialized)
                            {
                                BsGlobals.PersistenceGlobals.RestorePurchasesManually();

                                // The rebuild calls ClearShop, which drives a nested ProcessShop
                                // to NotSelected and then Selected; the assignment below
                                // overwrites that with Appearing. If the rebuild fails,
                                // shopSelected stays null and Appearing falls back to NotSelected
                                // through IsShopSelected.
                                this.SetupShopOnPackageInProcessing();

                                this.shopAction = ShopActions.Appearing;
                            }
                            else
                            {
                                if (this.shopOffsetRatio < 1f)
                                {
                                    // shopOffsetRatio slides toward 1 over
                                    // ShopScrollOffsetChangeTime seconds and is clamped there;
                                    // with a 0.5 s change time a 0.1 s frame adds 0.2.
                                    this.shopOffsetRatio += time / GameInfo.ShopScrollOffsetChangeTime;
                                    if (this.shopOffsetRatio > 1f) this.shopOffsetRatio = 1f;
                                }
                                // After one second in Init without a ready store, switch to
                                // InitWaiting, which shows the waiting message; before that the
                                // state stays silent.
                                if (this.shopActionTimer >= 1f)
                                {
                                    this.shopAction = ShopActions.InitWaiting;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        break;



                    case ShopActions.InitWaiting:

                        if (!this.IsShopSelected())
                        {
                            this.shopAction = ShopActions.NotSelected;
                        }
                        else
                        {
                            if (isNewAction)
                            {
                                // Only queues the waiting title; RefreshShop shows it once the
                                // previous message widgets have hidden.
                                this.NextShopMessage(GameInfo.TextShopWaitingTitle);
                            }
                            // The branches are exclusive, so while the offset is still sliding
                            // toward 1 no timeout, event or retry check runs on that call; all
                            // timeouts count from entry into InitWaiting.
                            if (BsGlobals.PersistenceGlobals.IsInitialized)
                            {
                                this.SetupShopOnPackageInProcessing();

                                this.shopAction = ShopActions.Appearing;
                            }
                            else if (this.shopOffsetRatio < 1f)
                            {
                                this.shopOffsetRatio += time / GameInfo.ShopScrollOffsetChangeTime;
                                if (this.shopOffsetRatio > 1f) this.shopOffsetRatio = 1f;
                            }
                            else if (this.shopActionTimer >= GameInfo.ShopPurchasingWaitingTimeForInit)
                            {
                                // Overall give-up: after ShopPurchasingWaitingTimeForInit seconds
                                // without an initialised store the shop reports purchases as not
                                // available.
                                this.shopAction = ShopActions.ErrorPurchaseNotAvailable;
                            }
                            else
                            {
                                // Forced past the guard that would skip events, and the switch
                                // reads the stored shopPurchasingLastEvent field, which still
                                // holds the latest event taken even when no new update arrived on
                                // this call.
                                this.ProcessPurchaseEventsAndErrors(true);
                                switch (this.shopPurchasingLastEvent)
                                {
                                    case Union.Services.Purchaser.PurchaseEvents.PurchaserIsNotInited:
                                        if (Application.internetReachability == NetworkReachability.NotReachable)
                                        {
                                            this.shopAction = ShopActions.ErrorNoInternet;
                                        }
                                        else
                                        {
                                            this.shopAction = ShopActions.ErrorPurchaseNotAvailable;
                                        }
                                        break;
                                }
                                if (this.shopAction == ShopActions.InitWaiting)
                                {
                                    // Being offline is only reported after
                                    // ShopPurchasingWaitingTimeForInternet seconds in this state;
                                    // before that, or when online, the retries below still run.
                                    if ((this.shopActionTimer >= GameInfo.ShopPurchasingWaitingTimeForInternet) && (Application.internetReachability == NetworkReachability.NotReachable))
                                    {
                                        this.shopAction = ShopActions.ErrorNoInternet;
                                    }
                                    else
                                    {
                                        // With index 1 a new InitPurchasing(false) fires once the
                                        // timer reaches the second-attempt time, then index 2
                                        // waits for the third-attempt time; at index 3 neither
                                        // test matches, so one Init entry leads to at most two
                                        // retries.
                                        if (((this.shopInitAttemptIndexInALoop == 1) && (this.shopActionTimer >= GameInfo.ShopPurchasingWaitingTimeForInit2ndAttempt))
                                            || ((this.shopInitAttemptIndexInALoop == 2) && (this.shopActionTimer >= GameInfo.ShopPurchasingWaitingTimeForInit3rdAttempt)))
                                        {
                                            BsGlobals.PersistenceGlobals.InitPurchasing(false);
                                            this.shopInitAttemptIndexInALoop++;
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                        break;



                    case ShopActions.Appearing:

                        if (!this.IsShopSelected())
                        {
                            this.shopAction = ShopActions.NotSelected;
                        }
                        else
                        {
                            // shopLinesAppearance rises toward 1 over LobbyUIZoomedAppearanceTime,
                            // and RefreshShop staggers the lines from it; StopIdle runs on every
                            // pass while it grows.
                            if (this.shopLinesAppearance < 1f)
                            {
                                this.StopIdle();
                                this.shopLinesAppearance += time / GameInfo.LobbyUIZoomedAppearanceTime;
                                if (this.shopLinesAppearance >= 1f)
                                {
                                    this.shopLinesAppearance = 1f;
                                }
                                this.RefreshShop();
                            }
                            if (this.shopOffsetRatio < 1f)
                            {
                                this.shopOffsetRatio += time / GameInfo.ShopScrollOffsetChangeTime;
                                if (this.shopOffsetRatio > 1f) this.shopOffsetRatio = 1f;
                            }
                            // StandBy is reached only once every line is fully shown; until then
                            // the loop ends here.
                            if (this.shopLinesAppearance >= 1f)
                            {
                                this.shopAction = ShopActions.StandBy;
                            }
                            else
                            {
                                break;
                            }
                        }

                        break;



                    case ShopActions.StandBy:

                        if (!this.IsShopSelected())
                        {
                            this.shopAction = ShopActions.NotSelected;
                        }
                        else if (this.shopPurchasingIsInProgress)
                        {
                            // While shopPurchasingIsInProgress is set, StandBy accepts no button
                            // presses and hands control back to WaitingForPurchaseEvent.
                            this.shopAction = ShopActions.WaitingForPurchaseEvent;
                        }
                        else
                        {
                            if (isNewAction)
                            {
                                // Clearing the message on entry lets lines show again, since
                                // RefreshShop hides them while any message is up or queued.
                                this.ClearShopMessage();
                            }

                            for (int i = 0; i < this.shopSelected.Lines.Length; i++)
                            {
                                BsLobbyPackageShopLine line = this.shopSelected.Lines[i];
                                // Only the first released button found is acted on per pass, and
                                // its release flag is cleared so one tap starts one purchase;
                                // lines with no product, such as unfilled layout lines, are
                                // ignored.
                                if (this.IsButtonReleasedOnce(line.Button))
                                {
                                    this.ClearButtonInteractedOnce(line.Button);
                                    if (line.PurchaserProduct == null)
                                    {
                                        continue;
                                    }

                                    this.shopPurchasingIsInProgress = true;
                                    this.shopPurchasingWaitingTimer = 0f;
                                    if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) xPrintLog(xLogs.Shop, "ProcessShop").xPrintLog("shopping started:").xPrintLog(line.PurchaserProduct.PurchaserName).xPrintLog(", line:").xPrintLog(i).xPrintLog(", time:").xPrintLog(this.shopActionTimer).xPrintLn();

                                    // Must precede PurchaseItem: it snapshots the update counter
                                    // and clears the last event and error, so a result left by an
                                    // earlier purchase or restore is not read as this purchase's
                                    // outcome.
                                    this.ClearShopEvents();
                                    BsGlobals.PersistenceGlobals.PurchaseItem(line.PurchaserProduct.PurchaserName);

                                    this.shopAction = ShopActions.WaitingForPurchaseEvent;

                                    break;
                                }
                            }
                        }

                        break;



                    // On entry shopLinesAppearance drops to 0 so RefreshShop hides header and
                    // lines, and the message is cleared; after UIButtonDisappearingTime seconds
                    // the state settles in Disappeared without checking IsShopSelected.
                    case ShopActions.Disappearing:

                        if (isNewAction)
                        {
                            this.shopLinesAppearance = 0f;
                            this.ClearShopMessage();
                        }
                        if (this.shopActionTimer >= GameInfo.UIButtonDisappearingTime)
                        {
                            this.shopAction = ShopActions.Disappeared;
                        }
                        else
                        {
                            break;
                        }

                        break;



                    case ShopActions.Disappeared:

                        // Disappeared holds until the layout is gone; IsShopDisappeared reports
                        // this state to callers.
                        if (!this.IsShopSelected())
                        {
                            this.shopAction = ShopActions.NotSelected;
                        }
                        else
                        {
                            break;
                        }

                        break;



                    case ShopActions.WaitingForPurchaseEvent:

                        // With no purchase in progress there is nothing to wait for, so control
                        // returns to StandBy.
                        if (!this.shopPurchasingIsInProgress)
                        {
                            this.shopAction = ShopActions.StandBy;
                        }
                        else
                        {
                            if (isNewAction)
                            {
                                this.NextShopMessage(GameInfo.TextShopWaitingTitle);
                            }

                            // Forced because the unforced call at the top of ProcessShop returns
                            // early while shopAction is WaitingForPurchaseEvent, leaving this
                            // state to consume purchase events itself.
                            this.ProcessPurchaseEventsAndErrors(true);
                            switch (this.shopPurchasingLastEvent)
                            {
                                case Union.Services.Purchaser.PurchaseEvents.PurchaserIsNotInited:
                                    if (Application.internetReachability == NetworkReachability.NotReachable)
                                    {
                                        this.shopAction = ShopActions.ErrorNoInternet;
                                    }
                                    else
                                    {
                                        this.shopAction = ShopActions.ErrorPurchaseNotAvailable;
                                    }
                                    break;

                                case Union.Services.Purchaser.PurchaseEvents.PurchaseIsFailed:
                                case Union.Services.Purchaser.PurchaseEvents.RestorationIsFailed:
                                    // Failures caused by unavailable purchasing or products, or by
                                    // no products, become ErrorNoInternet when offline and
                                    // ErrorPurchaseNotAvailable otherwise; any other purchase or
                                    // restore error is a plain ErrorPurchaseFailed.
                                    if ((this.shopPurchasingLastError == Union.Services.Purchaser.PurchaseErrors.PurchasingIsUnavailable)
                                        || (this.shopPurchasingLastError == Union.Services.Purchaser.PurchaseErrors.ProductIsUnavailable)
                                        || (this.shopPurchasingLastError == Union.Services.Purchaser.PurchaseErrors.NoProducts))
                                    {
                                        if (Application.internetReachability == NetworkReachability.NotReachable)
                                        {
                                            this.shopAction = ShopActions.ErrorNoInternet;
                                        }
                                        else
                                        {
                                            this.shopAction = ShopActions.ErrorPurchaseNotAvailable;
                                        }
                                    }
                                    else
                                    {
                                        this.shopAction = ShopActions.ErrorPurchaseFailed;
                                    }
                                    break;

                                case Union.Services.Purchaser.PurchaseEvents.RestorationIsNotSupported:
                                    this.shopAction = ShopActions.ErrorPurchaseFailed;
                                    break;

                                case Union.Services.Purchaser.PurchaseEvents.PurchaseIsSuccessed:
                                    this.shopAction = ShopActions.PurchaseSuccessed;
                                    break;
                            }
                            // Any mapped outcome ends the purchase. Otherwise, once
                            // shopPurchasingWaitingTimer, which counts from the purchase start
                            // rather than from entering this state, reaches
                            // ShopPurchasingWaitingTime, an offline device shows ErrorNoInternet
                            // and an online one ends the purchase and returns to StandBy without a
                            // message.
                            if (this.shopAction != ShopActions.WaitingForPurchaseEvent)
                            {
                                this.shopPurchasingIsInProgress = false;
                            }
                            else if (this.shopPurchasingWaitingTimer >= GameInfo.ShopPurchasingWaitingTime)
                            {
                                if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
                                {
                                    this.shopAction = ShopActions.ErrorNoInternet;
                                }
                                else
                                {
                                    this.shopPurchasingIsInProgress = false;
                                    this.shopAction = ShopActions.StandBy;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        break;



                    // Each error state only queues its message and plays the warning sound on
                    // entry; no case leaves these states, so only a different newAction from a
                    // caller moves on.
                    case ShopActions.ErrorNoInternet:

                        if (isNewAction)
                        {
                            this.NextShopMessage(GameInfo.TextShopNoInternetTitle, GameInfo.TextShopNoInternetDesc);
                            this.PlaySound(GameInfo.SoundMessageWarning);
                        }

                        break;



                    case ShopActions.ErrorPurchaseFailed:

                        if (isNewAction)
                        {
                            this.NextShopMessage(GameInfo.TextShopPurchaseFailedTitle, GameInfo.TextShopPurchaseFailedDesc);
                            this.PlaySound(GameInfo.SoundMessageWarning);
                        }

                        break;



                    case ShopActions.ErrorPurchaseNotAvailable:

                        if (isNewAction)
                        {
                            this.NextShopMessage(GameInfo.TextShopPurchaseNotAvailableTitle, GameInfo.TextShopPurchaseNotAvailableDesc);
                            this.PlaySound(GameInfo.SoundMessageWarning);
                        }

                        break;



                    case ShopActions.PurchaseSuccessed:

                        if (isNewAction)
                        {
                            this.NextShopMessage(GameInfo.TextShopThankYouTitle, GameInfo.TextShopThankYouDesc);
                            this.PlaySound(GameInfo.SoundMessageThankYou);
                        }
                        // The thank-you message stays for ShopPurchasingThankYouTime seconds
                        // before the shop starts refreshing.
                        if (this.shopActionTimer >= GameInfo.ShopPurchasingThankYouTime)
                        {
                            this.shopAction = ShopActions.PurchaseRefreshing;
                        }
                        else
                        {
                            break;
                        }

                        break;



                    case ShopActions.PurchaseRefreshing:

                        if (isNewAction)
                        {
                            // On entry lines and message are hidden so the panel empties before it
                            // scrolls away.
                            this.shopLinesAppearance = 0f;
                            this.ClearShopMessage();
                        }

                        // MyPhotos shops skip the scroll and go straight to Disappeared, keeping
                        // their offset; other shops recompute the offset each call as 1 minus the
                        // eased progress of timer over ShopScrollOffsetChangeTime, and settle in
                        // Disappeared at 0.
                        if ((this.shopPackage != null) && (this.shopPackage.Type == BsPackageInfo.Types.MyPhotos))
                        {
                            this.shopAction = ShopActions.Disappeared;
                        }
                        else
                        {
                            this.shopOffsetRatio = 1f - Toolkit.GetSmoothRatio(this.shopActionTimer / GameInfo.ShopScrollOffsetChangeTime);
                            if (this.shopOffsetRatio <= 0f)
                            {
                                this.shopAction = ShopActions.Disappeared;
                                this.shopOffsetRatio = 0f;
                            }
                            else
                            {
                                break;
                            }
                        }

                        break;



                }

                //---

                if (lastAction == this.shopAction)
                {
                    break;
                }

                // A transition happened on this pass, so the next pass adds no further time.
                time = 0f;
            }

            //---

            RefreshShop();
        }

        /// <summary>
        /// True only when a layout is chosen and the machine is past NotSelected. A missing layout
        /// with any other action is repaired through ClearShop, which drives ProcessShop to
        /// NotSelected, so this query can change state.
        /// </summary>
        public bool IsShopSelected()
        {
            if (this.shopSelected == null)
            {
                if (this.shopAction != ShopActions.NotSelected)
                {
                    this.ClearShop();
                }

                return false;
            }
            return (this.shopAction != ShopActions.NotSelected);
        }

        /// <summary>
        /// False whenever no layout is chosen, even if shopAction says Disappeared.
        /// </summary>
        public bool IsShopDisappeared()
        {
            if (this.shopSelected == null)
            {
                return false;
            }
            return (this.shopAction == ShopActions.Disappeared);
        }

        /// <summary>
        /// 0 with no layout; otherwise the 0..1 slide value the states above maintain.
        /// </summary>
        public float GetShopOffsetRatio()
        {
            if (this.shopSelected == null)
            {
                return 0f;
            }
            return this.shopOffsetRatio;
        }

        /// <summary>
        /// RefreshShop runs while shopSelected still points at the old layout, so with
        /// shopLinesAppearance at 0 its header and lines get hidden before the layout is dropped.
        /// Lines lose their products so no stale line can start a purchase. MyPhotos packages keep
        /// their offset, others reset it to 0. Last, the machine is driven to NotSelected; that
        /// nested entry calls ClearShop again, which finds nothing left and does not recurse
        /// further.
        /// </summary>
        private void ClearShop()
        {
            this.ClearShopMessage();
            this.shopLinesAppearance = 0f;
            this.RefreshShop();

            if (this.shopSelected != null)
            {
                if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "ClearShop").xPrintLn();

                foreach (BsLobbyPackageShopLine line in this.shopSelected.Lines)
                {
                    line.PurchaserProduct = null;
                }
                if (this.shopSelected.Sprite != null)
                {
                    this.shopSelected.Sprite.gameObject.SetActive(false);
                }
                this.shopSelected = null;
            }
            if (this.shopPackage != null)
            {
                if (this.shopPackage.Type != BsPackageInfo.Types.MyPhotos)
                {
                    this.shopOffsetRatio = 0f;
                }
                this.shopPackage = null;
            }
            if (this.shopAction != BsGame.ShopActions.NotSelected)
            {
                this.ProcessShop(BsGame.ShopActions.NotSelected);
            }
        }

        /// <summary>
        /// Afterwards ProcessPurchaseEventsAndErrors returns early until the persistence update
        /// counter moves past the snapshot.
        /// </summary>
        private void ClearShopEvents()
        {
            this.shopPersistenceDataUpdateCounter = Union.Common.Globals.PersistenceGlobals.PersistenceUpdateCounter;
            Union.Common.Globals.PersistenceGlobals.ClearLastEventAndError();
        }

        /// <summary>
        /// Decides whether a package has anything worth offering. The while(true) runs once as a
        /// breakable block and result stays false unless a rule sets it. Subscriptions never shop;
        /// with isOnlyIfCantPlay, packages that still have a playable uncompleted level, and all
        /// MyPhotos packages, are rejected before the other rules.
        /// </summary>
        private bool IsPackageShopping(BsPackageInfo packageInfo, bool isOnlyIfCantPlay = false)
        {
            if (packageInfo == null)
            {
                return false;
            }

            //---

            bool result = false;

            while (true)
            {
                if (packageInfo.Type == BsPackageInfo.Types.Subscription)
                {
                    break;
                }
                if (isOnlyIfCantPlay)
                {
                    if (packageInfo.IsAnyLevelPlayableAndUncompleted() || (packageInfo.Type == BsPackageInfo.Types.MyPhotos))
                    {
                        break;
                    }
                }

                // A non-MyPhotos package with a completed level outside replay mode counts as
                // shopping; this is the same condition under which SetupShopOnPackage adds a
                // replay line.
                if ((packageInfo.Type != BsPackageInfo.Types.MyPhotos) && packageInfo.IsAnyLevelCompleted() && !BsPersistenceGlobals.CurrentUserPrefs.IsReplay)
                {
                    result = true;
                    break;
                }
                // With no locked level left there is nothing to unlock, so nothing to shop.
                if (!packageInfo.IsAnyLevelLocked())
                {
                    break;
                }

                // not types

                if (   (packageInfo.Type == BsPackageInfo.Types.Trophy)
                    || (packageInfo.Type == BsPackageInfo.Types.Free)
                    || (packageInfo.Type == BsPackageInfo.Types.TutorialFree)
                    || (packageInfo.Type == BsPackageInfo.Types.NotLoaded))
                {
                    break;
                }

                // condition

                if ((packageInfo.Type == BsPackageInfo.Types.Category)
                    || (packageInfo.Type == BsPackageInfo.Types.MyPhotos))
                {
                    // Only Category and MyPhotos packages with a non-empty ShopID shop at this
                    // point; every other type falls through to false.
                    if (!string.IsNullOrEmpty(packageInfo.ShopID))
                    {
                        result = true;
                        break;
                    }
                }

                break;
            }

            return result;
        }

        /// <summary>
        /// Setup from outside the state machine: the store does not have to be initialised, and
        /// products are not checked against store entries.
        /// </summary>
        private bool SetupShopOnPackage(BsPackageInfo packageInfo, bool isForced = false, float shopOffsetRatioFirst = 1f)
        {
            return this.SetupShopOnPackage(false, packageInfo, isForced, shopOffsetRatioFirst);
        }

        /// <summary>
        /// Rebuilds the shop for the current package, forced and keeping the current offset;
        /// this.shopPackage is read as an argument before ClearShop inside nulls the field.
        /// </summary>
        private bool SetupShopOnPackageInProcessing()
        {
            return this.SetupShopOnPackage(true, this.shopPackage, true, this.shopOffsetRatio);
        }

        /// <summary>
        /// Returns true only when a layout was chosen and filled; because ClearShop runs first,
        /// every early exit leaves the shop cleared. Unless isForced, the package must pass
        /// IsPackageShopping with isOnlyIfCantPlay set.
        /// </summary>
        private bool SetupShopOnPackage(bool isProcessing, BsPackageInfo packageInfo, bool isForced = false, float shopOffsetRatioFirst = 1f)
        {
            this.ClearShop();
            if (isProcessing)
            {
                if (!BsGlobals.PersistenceGlobals.IsInitialized)
                {
                    return false;
                }
            }
            if (packageInfo == null)
            {
                return false;
            }

            if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("package:").xPrintLog(packageInfo, true).xPrintLn();

            //---

            bool isShopping = this.IsPackageShopping(packageInfo, !isForced);
            if (!isForced && !isShopping)
            {
                if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("nothing to shop").xPrintLn();
                return false;
            }

            //---

            if (!BsGlobals.PersistenceGlobals.IsInitialized)
            {
                // When the store is not ready its initialisation is started; when it is, purchases
                // are restored and lobby data refreshed so the lock states read below are current.
                BsGlobals.PersistenceGlobals.InitPurchasing(false);
            }
            else
            {
                BsGlobals.PersistenceGlobals.RestorePurchasesManually();
                LobbyInfo.RefreshByUserPrefs();
                LobbyInfo.RefreshCurrentLevelsInPackages(true, true);
            }

            List<BsPersistencePurchaserProduct> packageShop = BsGlobals.PersistenceGlobals.GetPurchaserProductForPackage(packageInfo);

            BsPersistencePurchaserProduct normalPack = null, savingPack = null;
            int normalPackSize = 0, normalPackLocked = 0;
            int savingPackSize = 0, savingPackLocked = 0;
            BsPersistencePurchaserProduct megaNormalPack = null, megaSavingPack = null;
            int megaNormalPackSize = 0, megaNormalPackLocked = 0;
            int megaSavingPackSize = 0, megaSavingPackLocked = 0;
            BsPersistencePurchaserProduct singlePack = null;
            BsPersistencePurchaserProduct replayPack = null;

            if (packageShop != null)
            {
                foreach (BsPersistencePurchaserProduct product in packageShop)
                {
                    // Disabled products are skipped; in processing mode so are products the
                    // purchaser does not know or that have no store product.
                    if (!product.IsEnabled) continue;
                    if (isProcessing)
                    {
                        Union.Services.PurchaserProduct stProduct = Union.Common.Globals.PersistenceGlobals.GetPurchaserProduct(product.PurchaserName);
                        if (stProduct == null) continue;
                        if (!stProduct.HasStoreProduct) continue;
                    }

                    // A MyPhotos package offers only a MyPhotos item as its single line; if
                    // several qualify, the last one wins.
                    if (packageInfo.Type == BsPackageInfo.Types.MyPhotos)
                    {
                        if (product.Type == BsPersistencePurchaserProduct.ItemTypes.MyPhotos)
                        {
                            singlePack = product;
                        }
                        continue;
                    }

                    // A one-collection product is offered only while this package itself is Locked
                    // or LockedNew; if several qualify, the last one wins.
                    if (product.Type == BsPersistencePurchaserProduct.ItemTypes.OneCollection)
                    {
                        if ((packageInfo.State == BsPackageInfo.States.Locked) || (packageInfo.State == BsPackageInfo.States.LockedNew))
                        {
                            singlePack = product;
                        }
                    }
                    else if ((product.Type == BsPersistencePurchaserProduct.ItemTypes.BigCollection) || (product.Type == BsPersistencePurchaserProduct.ItemTypes.BigCollectionSale) ||
                        (product.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollection) || (product.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollectionSale))
                    {
                        // allPackages counts listed IDs that resolve to a lobby package, ignoring
                        // unknown IDs; lockedPackages counts those still Locked or LockedNew.
                        int allPackages = 0, lockedPackages = 0;
                        foreach (string packageID in product.PackageIDs)
                        {
                            BsPackageInfo package = LobbyInfo.GetPackage(packageID);
                            if (package == null) continue;
                            allPackages++;
                            if ((package.State == BsPackageInfo.States.Locked) || (package.State == BsPackageInfo.States.LockedNew))
                            {
                                lockedPackages++;
                            }
                        }
                        if (product.Type == BsPersistencePurchaserProduct.ItemTypes.BigCollection)
                        {
                            // Per collection type the candidate with the most locked packages is
                            // kept; the comparison is strict, so on a tie the earlier product
                            // stays. E.g. big collections with 3 and 5 locked keep the one with 5.
                            if ((normalPack == null) || (lockedPackages > normalPackLocked))
                            {
                                normalPack = product;
                                normalPackSize = allPackages;
                                normalPackLocked = lockedPackages;
                            }
                        }
                        else if (product.Type == BsPersistencePurchaserProduct.ItemTypes.BigCollectionSale)
                        {
                            if ((savingPack == null) || (lockedPackages > savingPackLocked))
                            {
                                savingPack = product;
                                savingPackSize = allPackages;
                                savingPackLocked = lockedPackages;
                            }
                        }
                        else if (product.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollection)
                        {
                            if ((megaNormalPack == null) || (lockedPackages > megaNormalPackLocked))
                            {
                                megaNormalPack = product;
                                megaNormalPackSize = allPackages;
                                megaNormalPackLocked = lockedPackages;
                            }
                        }
                        else if (product.Type == BsPersistencePurchaserProduct.ItemTypes.MegaCollectionSale)
                        {
                            if ((megaSavingPack == null) || (lockedPackages > megaSavingPackLocked))
                            {
                                megaSavingPack = product;
                                megaSavingPackSize = allPackages;
                                megaSavingPackLocked = lockedPackages;
                            }
                        }
                    }
                }
            }

            //---

            if (packageInfo.Type == BsPackageInfo.Types.MyPhotos)
            {
                normalPack = null;
                savingPack = null;
                megaNormalPack = null;
                megaSavingPack = null;
                // no replay pack
            }
            else
            {
                // Collections are dropped when too little of them is still locked, in integer
                // percent: 3 locked of 8 gives 300 / 8 = 37, kept only if the GameInfo minimum is
                // at most 37. Normal and sale variants use separate minimums.
                if ((normalPack != null) && (normalPackLocked * 100 / normalPackSize < GameInfo.ShopNormalLockedPackagesMinimumRatio))
                {
                    normalPack = null;
                }
                if ((savingPack != null) && (savingPackLocked * 100 / savingPackSize < GameInfo.ShopSaleLockedPackagesMinimumRatio))
                {
                    savingPack = null;
                }
                if ((megaNormalPack != null) && (megaNormalPackLocked * 100 / megaNormalPackSize < GameInfo.ShopNormalLockedPackagesMinimumRatio))
                {
                    megaNormalPack = null;
                }
                if ((megaSavingPack != null) && (megaSavingPackLocked * 100 / megaSavingPackSize < GameInfo.ShopSaleLockedPackagesMinimumRatio))
                {
                    megaSavingPack = null;
                }
                // A replay line is possible only outside replay mode and when some level of the
                // package is completed.
                bool isPakcageWatchable = !BsPersistenceGlobals.CurrentUserPrefs.IsReplay && packageInfo.IsAnyLevelCompleted();
                if (isPakcageWatchable)
                {
                    replayPack = BsGlobals.PersistenceGlobals.GetPurchaserProductForReplay();
                }

                // Without a single line (package not locked, or no one-collection product) big
                // collections are never offered; mega collections survive only when a replay line
                // is possible.
                if (singlePack == null)
                {
                    savingPack = null;
                    normalPack = null;
                    if (!isPakcageWatchable)
                    {
                        megaSavingPack = null;
                        megaNormalPack = null;
                    }
                }
                // When the lobby zoomed in because a completed level was clicked, big collections
                // give way if both replay and single lines exist.
                if (this.lobbyZoomedForShoppingBecauseClickedOnCompletedLevel && (replayPack != null) && (singlePack != null))
                {
                    savingPack = null;
                    normalPack = null;
                }
            }

            //---

            int totalLines = 0;
            // One line each for single, the big pair (normal or sale, only one is filled), the
            // mega pair and replay, so at most 4; e.g. single, normal, saving and replay give 3.
            if (singlePack != null) totalLines++;
            if ((normalPack != null) || (savingPack != null)) totalLines++;
            if ((megaNormalPack != null) || (megaSavingPack != null)) totalLines++;
            if (replayPack != null) totalLines++;
            if (totalLines <= 0)
            {
                if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("no purchasable product found").xPrintLn();
                return false;
            }

            BsLobbyPackageShop shop = null;
            // Takes the first layout with exactly totalLines lines; failing that, the closest
            // count, with ties going to the earlier layout because the comparison is strict. E.g.
            // for 3 lines among layouts of 2, 4 and 5 the 2-line layout is kept.
            foreach (BsLobbyPackageShop item in this.Lobby.PackageShops)
            {
                if (shop == null)
                {
                    shop = item;
                }
                if (item.Lines.Length == totalLines)
                {
                    shop = item;
                    break;
                }
                if (Mathf.Abs(item.Lines.Length - totalLines) < Mathf.Abs(shop.Lines.Length - totalLines))
                {
                    shop = item;
                }
            }
            // shop is only null when the lobby defines no layouts at all.
            if (shop == null)
            {
                if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("no predefined shop layout found for lines:").xPrintLog(totalLines).xPrintLn();
                return false;
            }

            if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("shop found, lines:").xPrintLog(totalLines).xPrintLn();

            //---

            this.shopSelected = shop;
            // shopPackage is kept so the state machine can rebuild the shop and tell MyPhotos
            // shops apart; the offset then starts at shopOffsetRatioFirst, 1 by default.
            this.shopPackage = packageInfo;

            //---

            this.shopOffsetRatio = shopOffsetRatioFirst;

            //---

            if (shop.Sprite != null)
            {
                shop.Sprite.gameObject.SetActive(true);
            }

            //---

            int fillLine = 0;

            // Slots are tried in a fixed order: 0 single, 1 big normal, 2 big sale, 3 mega normal,
            // 4 mega sale, 5 replay; filling stops once the layout is full, so a shorter layout
            // drops later slots. lockedPackageCounter is 1 for the single line and 0 for replay.
            for (int i = 0; i < 6; i++)
            {
                if (fillLine >= shop.Lines.Length)
                {
                    break;
                }

                BsPersistencePurchaserProduct purchaserProduct = null;
                int lockedPackageCounter = 0;
                
                if (i == 0)
                {
                    lockedPackageCounter = 1;
                    purchaserProduct = singlePack;
                }
                else if (i == 1)
                {
                    purchaserProduct = normalPack;
                    lockedPackageCounter = normalPackLocked;
                }
                else if (i == 2)
                {
                    purchaserProduct = savingPack;
                    lockedPackageCounter = savingPackLocked;
                }
                else if (i == 3)
                {
                    purchaserProduct = megaNormalPack;
                    lockedPackageCounter = megaNormalPackLocked;
                }
                else if (i == 4)
                {
                    purchaserProduct = megaSavingPack;
                    lockedPackageCounter = megaSavingPackLocked;
                }
                else if (i == 5)
                {
                    purchaserProduct = replayPack;
                }
                if (purchaserProduct == null)
                {
                    continue;
                }

                if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "SetupShopOnPackage").xPrintLog("line ").xPrintLog(fillLine).xPrintLog(" purchaserProduct product:").xPrintLog(purchaserProduct).xPrintLn();

                // A product the purchaser does not know is skipped without using a line.
                Union.Services.PurchaserProduct product = Union.Common.Globals.Purchaser.GetProductByName(purchaserProduct.PurchaserName);
                if (product == null)
                {
                    continue;
                }
                int savePercentage = 0;
                if ((i > 0) && (i < 5))
                {
                    // Savings against buying the locked collections one by one, in integer
                    // percent: base price 500, one-collection base price 200 and 5 locked give 100
                    // - 50000 / 1000 = 50. Collections that save nothing (0 or less) are skipped
                    // and use no line.
                    savePercentage = 100 - product.BasePrice * 100 / (GameInfo.ShopOneCollectionBasePrice * lockedPackageCounter);
                    if (savePercentage <= 0)
                    {
                        continue;
                    }
                }

                BsLobbyPackageShopLine line = shop.Lines[fillLine++];
                if (line.Sprite != null)
                {
                    line.Sprite.gameObject.SetActive(true);
                }
                if (line.Title != null)
                {
                    string title = this.FormatUIText(product.OriginalTitle);
                    // The title's placeholders become the locked count and the savings percentage,
                    // both 0 where a slot does not use them.
                    title = title.Replace(GameInfo.ShopLineReplaceForLockedPackageCounter, "" + lockedPackageCounter);
                    title = title.Replace(GameInfo.ShopLineReplaceForSavePercentage, "" + savePercentage);
                    line.Title.Text = title;
                }
                if (line.Desc != null)
                {
                    string desc = this.FormatUIText(product.OriginalDescription);
                    // A null description becomes empty so the placeholder replacements below can
                    // run.
                    if (desc == null)
                    {
                        desc = string.Empty;
                    }
                    desc = desc.Replace(GameInfo.ShopLineReplaceForLockedPackageCounter, "" + lockedPackageCounter);
                    desc = desc.Replace(GameInfo.ShopLineReplaceForSavePercentage, "" + savePercentage);
                    line.Desc.Text = desc;
                }
                if (line.Button != null)
                {
                    line.Button.Text = product.StorePriceText;
                }
                // The line now carries the product StandBy buys when its button is released.
                line.PurchaserProduct = purchaserProduct;

                // Once a normal collection is placed its sale variant is cleared, so slot 2 (or 4
                // for mega) is skipped; a sale variant shows only when the normal one was absent
                // or skipped.
                if (purchaserProduct == normalPack)
                {
                    savingPack = null;
                }
                if (purchaserProduct == megaNormalPack)
                {
                    megaSavingPack = null;
                }
            }

            // Layout lines left without a product have their sprite hidden.
            for (; fillLine < shop.Lines.Length; fillLine++)
            {
                BsLobbyPackageShopLine line = shop.Lines[fillLine];
                if (line.Sprite != null)
                {
                    line.Sprite.gameObject.SetActive(false);
                }
            }

            //---

            if (this.shopAction == ShopActions.NotSelected)
            {
                // From a fresh state the machine moves to Selected; when setup runs from Init or
                // InitWaiting, ClearShop has already forced NotSelected, so this nested call runs
                // too and the caller then overwrites the action.
                this.ProcessShop(ShopActions.Selected);
            }
            this.RefreshShop();

            return true;
        }

        private void ClearShopMessage()
        {
            // Clears both the shown and the queued message, so RefreshShop hides the message
            // widgets and lets lines show again.
            this.shopPurchasingMessageTitle = this.shopPurchasingMessageDesc = null;
            this.shopPurchasingMessageNextTitle = this.shopPurchasingMessageNextDesc = null;
        }

        /// <summary>
        /// Only queues the message; RefreshShop swaps it in once the current message widgets report
        /// off. A null messageText shows the title alone.
        /// </summary>
        private void NextShopMessage(string titleText, string messageText = null)
        {
            if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "NextShopMessage").xPrintLog("title:").xPrintLog(titleText).xPrintLog(", text:").xPrintLog(messageText).xPrintLn();

            this.shopPurchasingMessageNextTitle = titleText;
            this.shopPurchasingMessageNextDesc = messageText;
        }

        /// <summary>
        /// Shows or hides the message widgets and the selected layout from the shared fields; it
        /// can be called at any time, including with no layout, where only the message part runs.
        /// </summary>
        private void RefreshShop()
        {
            float shopLinesAppearanceRemaining = this.shopLinesAppearance;

            //---

            if (!string.IsNullOrEmpty(this.shopPurchasingMessageNextTitle) && (this.shopPurchasingMessageTitle != this.shopPurchasingMessageNextTitle))
            {
                // While a new title is queued, the current title and description are hidden along
                // with the lines; the swap happens only once both widgets are fully off, so it may
                // take several refreshes.
                shopLinesAppearanceRemaining = 0f;
                this.HideButton(this.Lobby.ShopMessageTitle);
                this.HideButton(this.Lobby.ShopMessageDesc);

                if (this.IsButtonOff(this.Lobby.ShopMessageTitle) && this.IsButtonOff(this.Lobby.ShopMessageDesc))
                {
                    this.shopPurchasingMessageTitle = this.shopPurchasingMessageNextTitle;
                    this.shopPurchasingMessageDesc = this.shopPurchasingMessageNextDesc;
                    this.shopPurchasingMessageNextTitle = null;
                    this.shopPurchasingMessageNextDesc = null;
                }
            }
            else if (!string.IsNullOrEmpty(this.shopPurchasingMessageTitle))
            {
                // A shown message hides the header and all lines; a missing description hides its
                // widget.
                shopLinesAppearanceRemaining = 0f;
                this.ShowText(this.Lobby.ShopMessageTitle, this.shopPurchasingMessageTitle);
                if (!string.IsNullOrEmpty(this.shopPurchasingMessageDesc))
                {
                    this.ShowText(this.Lobby.ShopMessageDesc, this.shopPurchasingMessageDesc);
                }
                else
                {
                    this.HideButton(this.Lobby.ShopMessageDesc);
                }
            }
            else
            {
                this.HideButton(this.Lobby.ShopMessageTitle);
                this.HideButton(this.Lobby.ShopMessageDesc);
            }

            //---

            if (this.shopSelected == null)
                return;

            if (shopLinesAppearanceRemaining > 0f)
            {
                this.ShowButton(this.shopSelected.Header);
            }
            else
            {
                this.HideButton(this.shopSelected.Header);
            }
            for (int i = 0; i < this.shopSelected.Lines.Length; i++)
            {
                BsLobbyPackageShopLine line = this.shopSelected.Lines[i];
                float lineAppearance = shopLinesAppearanceRemaining - (float)i / this.shopSelected.Lines.Length;
                if (lineAppearance <= 0f)
                {
                    this.HideButton(line.Title);
                    this.HideButton(line.Button);
                    this.HideButton(line.Desc);
                }
                else
                {
                    this.ShowButton(line.Title);
                    this.ShowButton(line.Button);
                    this.ShowButton(line.Desc);
                }
            }
        }

        /// <summary>
        /// False for a null package, otherwise whether any level is playable.
        /// </summary>
        private bool IsPackagePlayableInstantly(BsPackageInfo packageInfo)
        {
            if (packageInfo == null)
                return false;

            return packageInfo.IsAnyLevelPlayable();
        }

        /// <summary>
        /// False for a null level, otherwise the level's own playable check.
        /// </summary>
        private bool IsLevelPlayableInstantly(BsLevelInfo levelInfo)
        {
            if (levelInfo == null)
                return false;

            return levelInfo.IsPlayable();
        }

        /// <summary>
        /// Unless forced, returns early while the shop waits for a purchase or settings waits for
        /// restored purchases, leaving those states to take the event themselves.
        /// </summary>
        private void ProcessPurchaseEventsAndErrors(bool isProcessingFromPurchasingAction = false)
        {
            if (!isProcessingFromPurchasingAction)
            {
                if (   (this.shopAction == ShopActions.WaitingForPurchaseEvent)
                    || (this.settingsAction == SettingsActions.WaitingForRestorePurchases))
                {
                    return;
                }
            }

            //---

            if (this.shopPersistenceDataUpdateCounter == Union.Common.Globals.PersistenceGlobals.PersistenceUpdateCounter)
            {
                return;
            }
            // The counter is stored before taking the event, so each persistence update is handled
            // at most once.
            this.shopPersistenceDataUpdateCounter = Union.Common.Globals.PersistenceGlobals.PersistenceUpdateCounter;

            //---

            if (!Union.Common.Globals.PersistenceGlobals.TakeLastEventAndError(out this.shopPurchasingLastEvent, out this.shopPurchasingLastError))
            {
                // The out arguments write straight into the shop fields, so they are overwritten
                // even when false is returned; ProcessShop's switches read these fields.
                return;
            }

            //---

            if (this.xIsLog && ((this.xLog & xLogs.Shop) != 0)) this.xPrintLog(xLogs.Shop, "ProcessPurchaseEventsAndErrors").xPrintLog("last purchase event:").xPrintLog(this.shopPurchasingLastEvent.ToString()).xPrintLog(", error:").xPrintLog(this.shopPurchasingLastError.ToString()).xPrintLog(", time:").xPrintLog(this.shopActionTimer).xPrintLn();

            //---

            switch (this.shopPurchasingLastEvent)
            {

                case Union.Services.Purchaser.PurchaseEvents.PurchaseIsSuccessed:
                    // After a successful purchase the lobby is refreshed from user prefs so
                    // unlocked packages and current levels reflect it.
                    LobbyInfo.RefreshByUserPrefs();
                    LobbyInfo.RefreshCurrentLevelsInPackages(true, true);
                break;

            }
        }

        #endregion
    }
}
