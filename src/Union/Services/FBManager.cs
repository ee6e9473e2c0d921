/*
 * Keeps the state for a social login, a friend list, a friend leaderboard and score publishing.
 * The support and login checks return false as written, so every property that depends on login
 * reports not loaded, and setting Score never reaches NewScore. Friends are held in a list, a
 * dictionary keyed by id and an array ordered by rank. The score fields use -1 to mean none.
 */
using UnityEngine;
using System.Collections.Generic;
using Union.Common;

namespace Union.Services
{
    public class FBManagerFriend
    {
        public string                   id;
        public string                   name;
        public string                   picUrl;
        public Texture2D                    picTexture;

        public bool                     isFriend;
        public string                   scoreText;
        /// <summary>
        /// Starts at -1 until a leaderboard position is assigned.
        /// </summary>
        public int                      rank = -1;
    }

    public class FBManager : MonoBehaviour
    {
        public static string            Tag = "FBManager";

        /// <summary>
        /// Request path for invitable friends, capped at 150 per request by the limit parameter.
        /// </summary>
        public static string            loadInvitableFriendsString = "me/invitable_friends?limit=150";
        public static string            getScoreAPIString = "app/scores?fields=score";

        public FBListener               Listener;

        public string                   InviteDialogTitle = "Invite and get reward";
        public string                   InviteDialogMsg = "Join me and we could share the rewards.";
        public string                   InviteAppLinkURL = "http://u3d.it/522f298200000000000000005";
        public string                   InvitePicURL = "assets.example/upload/FB_invitation.jpg";

        /// <summary>
        /// IsLoggedIn reads this before any other login check.
        /// </summary>
        public static bool              IsFBSupported
        {
            get
            {
                return false;
            }
        }

        public enum Results
        {
            LoginIsProcessing,
            LoginReady,
            LoginFailed,

            LogoutIsDone,

            FriendsCleared,
            FriendsLoadingIsStarted,
            FriendsListIsReady,
            FriendsLeaderboardIsReady,
            FriendPictureIsLoaded,

            NewScoreIsProcessing,
            NewScoreIsNotToBePublished,
            NewScoreIsFailed,
            NewScoreIsPublished,
            GettingScoreIsProcessing,
            GettingScoreIsFailed,
            GettingScoreIsReady,

            FBIsRefreshed,
        };

        public bool xLogging = true;
        public float xTimeLag = 0.0f;

        private bool IsLoginProcessing = false;
        /// <summary>
        /// Permissions for reading the profile and friends, kept apart from the publish permission
        /// list below.
        /// </summary>
        private List<string> readPermission  = new List<string>() { "public_profile", "user_friends" };
        private List<string> publishPermission  = new List<string>() { "publish_actions" };
        private bool mIsFriendsListLoaded;
        private bool mIsFriendsLeaderboardLoaded;

        /// <summary>
        /// mFriends, friendsById and friendsByRank hold the friend records in list order, by id and
        /// by rank.
        /// </summary>
        private List<FBManagerFriend> mFriends = new List<FBManagerFriend>();
        private Dictionary<string, FBManagerFriend>
            friendsById = new Dictionary<string, FBManagerFriend>();
        private FBManagerFriend[] friendsByRank = new FBManagerFriend[] { };

        private bool mIsLoggedInWithPublishPermissions;
        /// <summary>
        /// -1 means no score is pending or published; xClearPublishedScore returns the published
        /// value to this state.
        /// </summary>
        private int scoreToPublish = -1;
        private int scoreAlreadyPublished = -1;

        // Begin events

        private delegate void LoadPictureCallback(Texture2D texture, string id);

        // End events

        public bool IsFriendsListLoaded
        {
            // Needs both the login check and the loaded flag; because IsLoggedIn returns false,
            // this is false.
            get
            {
                return IsLoggedIn && mIsFriendsListLoaded;
            }
        }

        public bool IsFriendsLeaderboardLoaded
        {
            get
            {
                return IsLoggedIn && mIsFriendsLeaderboardLoaded;
            }
        }

        public FBManagerFriend[] Friends
        {
            get
            {
                // ToArray builds a new array, so adding or removing through it leaves mFriends
                // unchanged, unlike FriendsRanked, which hands out the stored array itself; the
                // friend objects are shared either way.
                return mFriends.ToArray();
            }
        }

        public FBManagerFriend[] FriendsRanked
        {
            get
            {
                return friendsByRank;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                // Both branches return false, so login reads false whether or not support is
                // reported.
                if (!IsFBSupported) {
                    return false;
                }
                return false;
            }
        }

        public bool IsLoggedInToPublishNewScore
        {
            get
            {
                return IsLoggedInWithPublishPermissions;
            }
        }

        public bool IsLoggedInWithPublishPermissions
        {
            get
            {

                return false;
            }
        }

        public int Score
        {
            get {
                // Reads 0 whatever value was assigned.
                return 0;
            }

            set {
                // IsLoggedInToPublishNewScore forwards IsLoggedInWithPublishPermissions, which
                // returns false, so assigned scores are dropped without being published.
                if (IsLoggedInToPublishNewScore)
                    NewScore(value);
            }
        }

        //##################################################
        //      Functions
        //##################################################

        //-- Public Functions

        public void InitAndLogin()
        {
        }

        public void LogoutFB()
        {
        }

        //-- - Friends

        private void ClearFriends()
        {
        }

        public void LoadFriends()
        {
        }

        /// <summary>
        /// Returns null for every id; friendsById is not consulted.
        /// </summary>
        public FBManagerFriend GetFriend(string id)
        {
            return null;
        }

        public void SendInviteRequestTo(FBManagerFriend[] friends)
        {
        }

        public void ShowInvite()
        {
        }

        //-- - Scores

        private void ClearScores()
        {
        }

        public void NewScore(int score)
        {
        }

        // Cheat: to reset the last published score
        public void xClearPublishedScore()
        {
            // Puts the published score back to the -1 no-score state.
            scoreAlreadyPublished = -1;
        }

        public void RetrieveScore()
        {
        }

        //-- Engine Functions

        void Awake()
        {
        }

        void Start()
        {
        }
    }
}
