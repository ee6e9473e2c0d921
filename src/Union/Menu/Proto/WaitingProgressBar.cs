/*
 * While waiting, shows the menu's progress bar and counts a timeout down on each menu update. When
 * the timeout runs out, the bar is hidden and the purchaser request counter in PersistenceGlobals
 * is reset to 0. Setting IsWaiting starts or stops the wait, and enabling the menu clears the
 * waiting state without hiding the bar.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Union.Menu.Proto
{
    public class WaitingProgressBar : ProgressBar
    {
        private bool mIsWaiting = false;
        private float waitingTimer = 0f;

        public float WaitingTimeout = 30f;//secs

        public bool IsWaiting
        {
            get
            {
                return mIsWaiting;
            }
            set
            {
                // Assigning the current value does nothing, so a wait that is already running is
                // not restarted with a fresh timeout.
                if (mIsWaiting == value)
                {
                    return;
                }
                if (value)
                {
                    StartWaiting();
                }
                else
                {
                    StopWaiting();
                }
            }
        }

        public WaitingProgressBar()
        {
        }

        private void StartWaiting()
        {
            Menu.ShowProgressBar(null);
            mIsWaiting = true;
            waitingTimer = WaitingTimeout;
        }

        private void StopWaiting()
        {
            if (!mIsWaiting)
            {
                return;
            }
            waitingTimer = 0f;
            mIsWaiting = false;
            Menu.HideProgressBar();
        }

        private void RefreshWaiting()
        {
            mIsWaiting = false;
            waitingTimer = 0f;
        }

        private void UpdateWaiting()
        {
            if (!mIsWaiting)
            {
                return;
            }
            // The timeout is handled on the update after the timer reaches zero, which the clamp
            // below guarantees.
            if (waitingTimer <= 0f)
            {
                StopWaiting();
                Union.Common.Globals.PersistenceGlobals.PurchaserRequestCounter = 0;
                return;
            }
            waitingTimer -= Time.deltaTime;
            if (waitingTimer <= 0f)
            {
                waitingTimer = 0f;
            }
        }

        public override void OnMenuIsUpdating()
        {
            base.OnMenuIsUpdating();
            UpdateWaiting();
        }

        public override void OnMenuIsEnabled()
        {
            base.OnMenuIsEnabled();
            RefreshWaiting();
        }
    }
}
