/*
 * Base for service menus that, while enabled, binds itself as listener of the shared advertiser,
 * FB manager and highscore manager, and offers quit, rewarded ad and FB login, logout and invite
 * actions. On enable it takes each service's listener slot only if the slot is empty. On disable
 * it clears the slot only if it still holds it, so one menu never clears another menu's binding.
 * Advertiser and FB results come back through OnAdvertisingEvent and OnFBEvent, which pass them to
 * empty protected virtual hooks for subclasses to override. The optional cooperative scene is
 * enabled and disabled together with the menu and can veto moves to another menu.
 */
using UnityEngine;

namespace Union.Menu.Proto
{
    /// <summary>
    /// Base of service menu control script, like Main Menu, Pause Menu, Settings and Shop menus.
    /// </summary>
    public class ServiceMenu : Menu, Union.Services.AdvertiserListener, Union.Services.FBListener, Union.Services.HighscoreListener
    {
        /* Public */

        /// <summary>
        /// Optional large scene panel in menu background. Also it implements "ServiceMenuCoopSceneListener"
        /// interface as an inverted dependency target of current menu.
        /// </summary>
        public Union.Common.Scene CoopScene;

        /// <summary>
        /// Optional message box to ask a player confirmation of the game quit. If not assigned, quit is immediate.
        /// Call "QuitWithAsk()" method to initiate quit by player.
        /// </summary>
        public MessageBox MBQuit;

        /* Protected */

        protected bool isLoginToFBInteracted = false; // De-facto flag for call backs.

        /* Constructors */

        public ServiceMenu() { }

        /* Public */

        public void QuitWithAsk()
        {
            // With a message box, Show returns at once and the real quit waits for
            // OnMessageBoxIsClosed with a Yes result; without one, the application quits at once.
            if (MBQuit != null)
            {
                MBQuit.Show(null, null);
            }
            else
            {
                Quit();
            }
        }
        public virtual void Quit()
        {
            Debug.Log("Quiting...");
            // Prefs are saved before Application.Quit so settings changed in this session are
            // written before the process ends.
            Union.Common.PersistenceGlobals.CurrentPrefs.Save();
            Application.Quit();
        }

        /// <summary>
        /// The ad result arrives later through OnAdvertisingEvent, and only while this menu holds
        /// the advertiser's listener slot.
        /// </summary>
        public void ShowAd()
        {
            var advertiser = Union.Common.Globals.Current.Advertiser;
            if (advertiser != null)
            {
                advertiser.ShowRewardedAd();
            }
        }

        public void LoginToFB()
        {
            var fbManager = Union.Common.Globals.Current.FBManager;
            // Both a manager instance and platform support are required; otherwise the request is
            // ignored and the interaction flag stays unchanged.
            if (fbManager != null && Union.Services.FBManager.IsFBSupported)
            {
                // The flag is set before InitAndLogin so any login callback that follows sees it;
                // the ready, failed and logout hooks clear it again.
                isLoginToFBInteracted = true;
                fbManager.InitAndLogin();
            }
        }
        public void LogoutFromFB()
        {
            var fbManager = Union.Common.Globals.Current.FBManager;
            if (fbManager != null && Union.Services.FBManager.IsFBSupported)
            {
                fbManager.LogoutFB();
            }
        }
        public void FBInviteDialog()
        {
            var fbManager = Union.Common.Globals.Current.FBManager;
            if (fbManager != null && Union.Services.FBManager.IsFBSupported)
            {
                fbManager.ShowInvite();
            }
        }

        /* Protected - Allowed for redeclaration */

        protected virtual void OnAdvertisingFinished()
        {
        }

        /// <summary>
        /// Each hook below is empty here, so reaching it does nothing until a subclass overrides
        /// it.
        /// </summary>
        protected virtual void OnFBLoginIsProcessing() { }
        /// <summary>
        /// The base versions of the ready, failed and logout hooks reset the interaction flag, so
        /// overrides should call base or clear the flag themselves.
        /// </summary>
        protected virtual void OnFBLoginIsReady()
        {
            isLoginToFBInteracted = false;
        }
        protected virtual void OnFBLoginIsFailed()
        {
            isLoginToFBInteracted = false;
        }
        protected virtual void OnFBLogoutIsDone()
        {
            isLoginToFBInteracted = false;
        }
        protected virtual void OnFBFriendsCleared()
        {
        }
        protected virtual void OnFBFriendsLoadingIsStarted()
        {
        }
        protected virtual void OnFBFriendsListIsReady()
        {
        }
        protected virtual void OnFBFriendsLeaderboardIsReady()
        {
        }
        /// <summary>
        /// friendId is the value OnFBEvent received; its default there is null.
        /// </summary>
        protected virtual void OnFBFriendPictureIsLoaded(string friendId)
        {
        }
        protected virtual void OnFBNewScoreIsProcessing()
        {
        }
        protected virtual void OnFBNewScoreIsNotToBePublished()
        {
        }
        protected virtual void OnFBNewScoreIsFailed()
        {
        }
        protected virtual void OnFBNewScoreIsPublished()
        {
        }
        protected virtual void OnFBGettingScoreIsProcessing()
        {
        }
        protected virtual void OnFBGettingScoreIsFailed()
        {
        }
        protected virtual void OnFBGettingScoreIsReady()
        {
        }

        protected virtual void OnHighscoreTableServerIsClosed()
        {
        }
        protected virtual void OnHighscoreTableIsCreated()
        {
        }
        protected virtual void OnHighscoreTableIsDeleted()
        {
        }
        protected virtual void OnHighscoreUsersCleared()
        {
        }
        protected virtual void OnHighscoreUsersListIsReady()
        {
        }
        protected virtual void OnHighscoreUsersListCantBeReady()
        {
        }
        protected virtual void OnHighscoreUsersListIsNotAvailable()
        {
        }
        protected virtual void OnHighscoreUserPictureIsLoaded(string userName)
        {
        }

        protected virtual void OnHighscoreNewScoreIsNotToBePublished()
        {
        }
        protected virtual void OnHighscoreNewScoreIsFailed()
        {
        }
        protected virtual void OnHighscoreNewScoreIsFailedByNameIsOffensive()
        {
        }
        protected virtual void OnHighscoreNewScoreIsFailedByNameIsWrong()
        {
        }
        protected virtual void OnHighscoreNewScoreIsFailedByNameIsReserved()
        {
        }
        protected virtual void OnHighscoreNewScoreIsNotAvailable()
        {
        }
        protected virtual void OnHighscoreNewScoreIsPublished()
        {
        }
        protected virtual void OnHighscoreGettingScoreIsProcessing()
        {
        }
        protected virtual void OnHighscoreGettingScoreIsFailed()
        {
        }
        protected virtual void OnHighscoreGettingScoreIsReady()
        {
        }
        protected virtual void OnHighscoreGettingScoreIsNotAvailable()
        {
        }
        protected virtual void OnHighscoreProcessingIsStarted()
        {
        }
        protected virtual void OnHighscoreProcessingIsGotEstimatedRecord(int globalRank, int globalScore, int dailyRank, int dailyScore)
        {
        }
        protected virtual void OnHighscoreProcessingIsFinished()
        {
        }
        protected virtual void OnHighscoreProcessingIsFailed()
        {
        }

        /// <summary>
        /// In opposite case, transition is cancelled by setting target name property to null.
        /// </summary>
        public override string OnMenuWillBeTransitioningTo(string targetName)
        {
            // The is-check also fails for a null CoopScene or a scene without the listener
            // interface, so such scenes never block a move; a listener blocks it by returning
            // false.
            if ((CoopScene is ServiceMenuCoopSceneListener) &&
                !((ServiceMenuCoopSceneListener)CoopScene).OnServiceMenuWillBeTransitioningToOtherMenu())
            {
                // The base call still runs, but it receives null instead of the requested target
                // name.
                targetName = null; // Cancel a move to the next menu.
            }

            return base.OnMenuWillBeTransitioningTo(targetName);
        }

        /* Protected */

        protected override void OnControlIsEnabled()
        {
            // Base setup runs first; the flag is then reset so a login begun during an earlier
            // enable does not carry over.
            base.OnControlIsEnabled();
            isLoginToFBInteracted = false;
            var advertiser = Union.Common.Globals.Current.Advertiser;
            // The slot is claimed only when free. Example: if menu A is enabled and menu B is
            // enabled before A is disabled, A keeps receiving advertiser events and B gets none
            // until A releases the slot and B is enabled again.
            if (advertiser != null && advertiser.Listener == null)
            {
                advertiser.Listener = this;
            }
            var fbManager = Union.Common.Globals.Current.FBManager;
            if (fbManager != null && fbManager.Listener == null)
            {
                fbManager.Listener = this;
            }
            // Unlike the other two services, the highscore manager is read from PersistenceGlobals
            // rather than Current.
            var highscoreManager = Union.Common.Globals.PersistenceGlobals.HighscoreManager;
            if (highscoreManager != null && highscoreManager.Listener == null)
            {
                highscoreManager.Listener = this;
            }
            // The scene's listener hears about the enable before EnableScene runs.
            if (CoopScene is ServiceMenuCoopSceneListener)
            {
                ((ServiceMenuCoopSceneListener)CoopScene).OnServiceMenuIsEnabled();
            }
            
            // Here, and in the disable path, the scene is switched whether or not it implements
            // the listener interface.
            if (CoopScene != null)
            {
                CoopScene.EnableScene();
            }
        }
        protected override void OnControlIsDisabled()
        {
            // Base teardown runs before the service slots are released.
            base.OnControlIsDisabled();
            var advertiser = Union.Common.Globals.Current.Advertiser;
            // The slot is released only if this menu is still the holder, so disabling a menu that
            // never got the slot leaves the holder's binding intact.
            if (advertiser != null && advertiser.Listener == this)
            {
                advertiser.Listener = null;
            }
            var fbManager = Union.Common.Globals.Current.FBManager;
            if (fbManager != null && fbManager.Listener == this)
            {
                fbManager.Listener = null;
            }
            var highscoreManager = Union.Common.Globals.PersistenceGlobals.HighscoreManager;
            if (highscoreManager != null && highscoreManager.Listener == this)
            {
                highscoreManager.Listener = null;
            }

            // The order mirrors enable: the listener is notified first, then DisableScene runs.
            if (CoopScene is ServiceMenuCoopSceneListener)
            {
                ((ServiceMenuCoopSceneListener)CoopScene).OnServiceMenuIsDisabled();
            }
            
            if (CoopScene != null)
            {
                CoopScene.DisableScene();
            }
        }

        public override void OnMessageBoxIsClosed(MessageBox messageBox, MessageBox.Results result)
        {
            // Base handling runs first; any other box, or any result other than Yes, leaves the
            // application running.
            base.OnMessageBoxIsClosed(messageBox, result);
            if ((MBQuit == messageBox) && (result == MessageBox.Results.Yes))
            {
                Quit();
            }
        }

        /// <summary>
        /// Any result other than Finished produces no hook call.
        /// </summary>
        public virtual void OnAdvertisingEvent(Union.Services.Advertiser.ShowResults showResult)
        {
            //
            // It is necessary to call OnAdvertisingFinished() only,
            // because appropriate Game and MainMenu methods override
            // their own logic - player may be rewarded with gold or energy.
            //
            if (showResult == Union.Services.Advertiser.ShowResults.Finished)
            {
                OnAdvertisingFinished();
            }
        }

        /// <summary>
        /// friendId matters only for FriendPictureIsLoaded. A result that matches no branch below
        /// is ignored.
        /// </summary>
        public virtual void OnFBEvent(Union.Services.FBManager.Results result, string friendId = null)
        {
            if (result == Union.Services.FBManager.Results.LoginIsProcessing)
            {
                OnFBLoginIsProcessing();
            }
            else if (result == Union.Services.FBManager.Results.LoginReady)
            {
                OnFBLoginIsReady();
            }
            else if (result == Union.Services.FBManager.Results.LoginFailed)
            {
                OnFBLoginIsFailed();
            }
            else if (result == Union.Services.FBManager.Results.LogoutIsDone)
            {
                OnFBLogoutIsDone();
            }
            else if (result == Union.Services.FBManager.Results.FriendsCleared)
            {
                OnFBFriendsCleared();
            }
            else if (result == Union.Services.FBManager.Results.FriendsLoadingIsStarted)
            {
                OnFBFriendsLoadingIsStarted();
            }
            else if (result == Union.Services.FBManager.Results.FriendsListIsReady)
            {
                OnFBFriendsListIsReady();
            }
            else if (result == Union.Services.FBManager.Results.FriendsLeaderboardIsReady)
            {
                OnFBFriendsLeaderboardIsReady();
            }
            else if (result == Union.Services.FBManager.Results.FriendPictureIsLoaded)
            {
                OnFBFriendPictureIsLoaded(friendId);
            }
            else if (result == Union.Services.FBManager.Results.NewScoreIsProcessing)
            {
                OnFBNewScoreIsProcessing();
            }
            else if (result == Union.Services.FBManager.Results.NewScoreIsNotToBePublished)
            {
                OnFBNewScoreIsNotToBePublished();
            }
            else if (result == Union.Services.FBManager.Results.NewScoreIsFailed)
            {
                OnFBNewScoreIsFailed();
            }
            else if (result == Union.Services.FBManager.Results.NewScoreIsPublished)
            {
                OnFBNewScoreIsPublished();
            }
            else if (result == Union.Services.FBManager.Results.GettingScoreIsProcessing)
            {
                OnFBGettingScoreIsProcessing();
            }
            else if (result == Union.Services.FBManager.Results.GettingScoreIsFailed)
            {
                OnFBGettingScoreIsFailed();
            }
            else if (result == Union.Services.FBManager.Results.GettingScoreIsReady)
            {
                OnFBGettingScoreIsReady();
            }
        }

        public virtual void OnHighscoreEvent(Union.Services.HighscoreManager.Results result, Union.Services.HighScores_cs_Result resultAPI)
        {
        }
    }
}
