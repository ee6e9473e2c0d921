/*
 * Builds and maintains a scrollable highscore list for the global or daily scope held by the
 * shared highscore manager, and runs the flow that submits the player's ranked score under a
 * chosen name. BuildItems clones a hidden prototype row for each valid user and scrolls so the
 * local user's row is in view. RefreshItems then fills in profile pictures, the title and the
 * scope toggle buttons. Manager callbacks drive this: a ready user list rebuilds the rows, a
 * loaded picture flags a refresh for the next update, and an estimated record either opens the
 * name box or submits directly. A name rejection sets a warning plus a flag, and the following
 * processing failure reopens the name box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Union.Common;
using Union.Visuals;
using Union.Services;

namespace Union.Menu.Proto
{
	using static Union.Common.Globals;
	public class HighscoreBoardMenu : ServiceMenu
	{
		#region Definitions

		/// <summary>
		/// Gates the whole resubmission path: SubmitScore, the estimated-record handler and the
		/// rank snapshot in OnControlIsEnabled all stop early while this is false.
		/// </summary>
		[Tooltip("NOT WORKING, KEEP FALSE!")]
		public bool IsResubmitRankedScore = false;
		/// <summary>
		/// Title shown for the matching scope; a null or empty value leaves TitleText unchanged
		/// when that scope is selected.
		/// </summary>
		public string GlobalScopeTitleText = null;
		public string DailyScopeTitleText = null;
		public TextMeshProSprite TitleText;
		public AnySprite HomeButtonSprite;
		public AnySprite ViewGlobalScopeButtonSprite;
		public AnySprite ViewDailyScopeButtonSprite;
		public HighscoreBoardItem ItemPrototype;
		public ScrollRect ScrollRect = null;
		/// <summary>
		/// Layout sizes used only to scroll to the local user's row; ScrollItemHeight and
		/// ScrollPanelHeight must both be positive or no scrolling is done.
		/// </summary>
		public float ScrollSpaceFirstHeight = 0;
		public float ScrollSpaceLastHeight = 0;
		public float ScrollItemHeight = 0;
		public float ScrollPanelHeight = 0;
		public LayoutGroupScaler ItemLayoutGroupScaler = null;
		public GameObject FirstPlacer = null;
		public Color TextColorForRegisteredUser = Color.white;
		public Color TextColorForOtherUser = Color.white;
		public HighscoreSubmitWithNameMessageBox MBHighscoreSubmitWithName = null;
		public MessageBox MBConnectionFailed = null;

		/// <summary>
		/// Rows currently cloned from ItemPrototype; ClearItems destroys them and BuildItems
		/// refills the list.
		/// </summary>
		private List<HighscoreBoardItem> items = new List<HighscoreBoardItem>();
		/// <summary>
		/// Set when a user picture arrives and consumed on the next update, so several pictures
		/// arriving in one frame cause a single RefreshItems.
		/// </summary>
		private bool isItemRefreshing = false;
		/// <summary>
		/// Snapshot of the local user's global and daily rank and score, taken in
		/// OnControlIsEnabled before the current ranked score is checked.
		/// </summary>
		private int lastRankAsGlobal = -1;
		private int lastRankedScoreAsGlobal = -1;
		private int lastRankAsDaily = -1;
		private int lastRankedScoreAsDaily = -1;
		/// <summary>
		/// True after the server rejected the submitted name; the next processing failure uses it
		/// to reopen the name box with its warning showing.
		/// </summary>
		private bool isSendingUserScoreFailedAndWaring = false;
		/// <summary>
		/// Name from the last submission or registration, used to prefill the name box when no
		/// registered name exists.
		/// </summary>
		private string lastNameSubmited = null;

		#endregion

		#region Implementations

		// ---------------------------------------------------------------------
		// Public

		public void ClearItems()
		{
			// Each row is detached and deactivated before destruction so it leaves the layout at
			// once, because Unity's destroy only takes effect later in the frame.
			foreach (var item in items)
			{
				item.transform.SetParent(null);
				item.gameObject.SetActive(false);
				GameObject.DestroyObject(item.gameObject);
			}
			items.Clear();
		}

		public void BuildItems()
		{
			var hm = PersistenceGlobals.HighscoreManager;
			// Returns without touching existing rows when highscores are unavailable; past this
			// check the list is always cleared first.
			if (hm == null ||
				HighscoreManager.IsHighscoreSupported == false) return;

			ClearItems();

			if (ItemPrototype == null) return;

			HighscoreManagerUser[] users = null;
			// A scope name other than these two leaves users null, and the method then ends with
			// an empty list.
			var isGlobal = hm.SelectedScope == HighscoreManager.ScopeNameForGlobal;
			var isDaily = hm.SelectedScope == HighscoreManager.ScopeNameForDaily;
			var usersMaxNumber = hm.UsersMaxNumber;

			if (isGlobal) users = hm.GlobalUsers;
			if (isDaily) users = hm.DailyUsers;

			if (usersMaxNumber <= 0) return;
			if (users == null) return;

			var userCount = users.Length;
			// Caps the rows at UsersMaxNumber and drops any entries past that index.
			if (userCount > usersMaxNumber) userCount = usersMaxNumber;

			HighscoreBoardItem userItem = null;
			int userRank = -1;
			int addedItemCount = 0;
			// Walks backwards and moves each new row to the front, so the final sibling order
			// matches the array order, with index 0 first. FirstPlacer is moved in front again
			// after every row so it stays above all of them.
			for (int i = userCount - 1; i >= 0; i--)
			{
				HighscoreManagerUser user = users[i];
				// Entries without a name, without score text or without a positive rank are
				// skipped, so addedItemCount can be lower than userCount.
				if (user == null) continue;
				if (string.IsNullOrEmpty(user.Name)) continue;
				if (string.IsNullOrEmpty(user.ScoreText)) continue;
				if (user.Rank <= 0) continue;

				var item = GameObject.Instantiate(ItemPrototype.gameObject).GetComponent<HighscoreBoardItem>();
				items.Add(item);
				addedItemCount++;

				item.gameObject.SetActive(true);
				item.transform.localPosition = ItemPrototype.transform.localPosition;
				item.transform.localRotation = ItemPrototype.transform.localRotation;
				// The clone takes the prototype's world scale as its local scale before it is
				// parented.
				item.transform.localScale = ItemPrototype.transform.lossyScale;
				item.transform.SetParent(ItemPrototype.transform.parent);

				item.transform.SetAsFirstSibling();
				if (FirstPlacer != null)
				{
					FirstPlacer.transform.SetAsFirstSibling();
				}

				// Matches the local user by exact name; userRank stores the array index, not the
				// server rank.
				item.IsLocalUser = (user.Name == hm.UserNameRegistered);
				if (item.IsLocalUser)
				{
					userItem = item;
					userRank = i;
				}
				var textColor = (item.IsLocalUser) ? TextColorForRegisteredUser : TextColorForOtherUser;

				item.ManagerName = user.Name;
				if (item.NameText != null)
				{
					item.NameText.Color = textColor;
                    item.NameText.Text = PersistenceGlobals.ConvertLanguageChars(user.Name, item.NameText);
				}
				if (item.ScoreText != null)
				{
					item.ScoreText.Color = textColor;
					item.ScoreText.Text = user.ScoreText;
				}
				if (item.RankText != null)
				{
					item.RankText.Color = textColor;
					item.RankText.Text = "" + user.Rank;
				}
				
				if (item.ProfileImage != null)
				{
					// Marks the picture as pending so that RefreshItems fetches it from the
					// manager.
					item.IsProfileImageLoaded = false;
				}
			}

			RefreshItems();

			if (addedItemCount > 0 &&
				userItem != null &&
				ScrollRect != null &&
				ScrollItemHeight > 0 &&
				ScrollPanelHeight > 0)
			{
				// Scrollable distance is the full content height minus the visible panel. Example:
				// 10 rows of 100, first and last spaces of 20 and 30, and a panel of 400 give
				// 1000+50-400 = 650.
				var listHeight = (addedItemCount * ScrollItemHeight) + ScrollSpaceFirstHeight + ScrollSpaceLastHeight - ScrollPanelHeight;
				if (listHeight <= 0)
				{
					// The content fits inside the panel, so position 0 is used.
					ScrollRect.verticalNormalizedPosition = 0;
				}
				else
				{
					// Distance of the user's row centre from the bottom, less half the panel, so
					// the row sits mid-panel. With the numbers above and index 2: (10-2-0.5)*100 -
					// 200 + 30 = 580, and 580/650 ≈ 0.89, which is near the top because 1 is the
					// top of a ScrollRect.
					var userPos = ((addedItemCount - userRank - 0.5f) * ScrollItemHeight) - (ScrollPanelHeight / 2) + ScrollSpaceLastHeight;
					ScrollRect.verticalNormalizedPosition = Mathf.Clamp(userPos / listHeight, 0f, 1f);
				}
			}
		}
		
		public void RefreshItems()
		{
			var hm = PersistenceGlobals.HighscoreManager;
			if (hm == null ||
				HighscoreManager.IsHighscoreSupported == false) return;

			// Clears the pending flag here because this pass already picks up every picture loaded
			// so far.
			isItemRefreshing = false;
			
			foreach (var item in items)
			{
				// A row is retried on each refresh until its user's PicTexture exists; once a
				// sprite has been made, the row is skipped.
				if (item.ProfileImage != null &&
					item.IsProfileImageLoaded == false)
				{
					HighscoreManagerUser user;
					user = hm.GetUser(hm.SelectedScope, item.ManagerName);
					if (user != null)
					{
						var picTexture = user.PicTexture;
						if (picTexture != null)
						{
							// The sprite covers the whole texture and has a centred pivot.
							item.ProfileImage.sprite = Sprite.Create(
								picTexture,
								new Rect(0, 0, picTexture.width, picTexture.height),
								new Vector2(0.5f, 0.5f));
							item.IsProfileImageLoaded = true;
						}
					}
				}

				item.OnHighscoreBoardItemIsRefreshed();
			}

			if (ItemLayoutGroupScaler != null)
			{
				ItemLayoutGroupScaler.RefreshScaling();
			}

			var isGlobal = hm.SelectedScope == HighscoreManager.ScopeNameForGlobal;
			var isDaily = hm.SelectedScope == HighscoreManager.ScopeNameForDaily;

			if (isGlobal &&
				!string.IsNullOrEmpty(GlobalScopeTitleText) &&
				TitleText != null)
			{
				TitleText.Text = GlobalScopeTitleText;
			}
			if (isDaily &&
				!string.IsNullOrEmpty(DailyScopeTitleText) &&
				TitleText != null)
			{
				TitleText.Text = DailyScopeTitleText;
			}

			// Each scope shows only the button that switches to the other scope; with an unknown
			// scope both buttons are hidden.
			if (ViewDailyScopeButtonSprite != null)
			{
				ViewDailyScopeButtonSprite.gameObject.SetActive(isGlobal);
			}
			if (ViewGlobalScopeButtonSprite != null)
			{
				ViewGlobalScopeButtonSprite.gameObject.SetActive(isDaily);
			}
		}

		public HighscoreBoardItem GetItemByProduct(string name)
		{
			// Compares against each row's displayed name text, which BuildItems sets from
			// ConvertLanguageChars rather than from the raw name; a null or empty name returns
			// null.
			if (string.IsNullOrEmpty(name)) return null;

			foreach (var item in items)
			{
				if (item.NameText.Text == name) return item;
			}
			return null;
		}

		public void ViewGlobalScope()
		{
			var hm = PersistenceGlobals.HighscoreManager;
			if (hm == null ||
				HighscoreManager.IsHighscoreSupported == false) return;

			// Selecting the scope already shown does nothing; otherwise the manager's selection
			// changes and the rows are rebuilt from its user list.
			if (hm.SelectedScope == HighscoreManager.ScopeNameForGlobal) return;
			hm.SelectedScope = HighscoreManager.ScopeNameForGlobal;

			BuildItems();
		}

		public void ViewDailyScope()
		{
			var hm = PersistenceGlobals.HighscoreManager;
			if (hm == null ||
				HighscoreManager.IsHighscoreSupported == false) return;

			if (hm.SelectedScope == HighscoreManager.ScopeNameForDaily) return;
			hm.SelectedScope = HighscoreManager.ScopeNameForDaily;

			BuildItems();
		}

		public void SubmitScore()
		{
			if (IsResubmitRankedScore == false) return;

			var hm = PersistenceGlobals.HighscoreManager;
			if (hm == null ||
				HighscoreManager.IsHighscoreSupported == false) return;

			// Connectivity is checked again before each send; when highscores are unavailable
			// nothing is sent and any open box stays open.
			hm.CheckInternetConnection();
			if (hm.IsHighscoreAvailable == false) return;

			// The typed name is taken only when the name box is open. An empty name shows the
			// wrong-name warning and keeps the box open; otherwise the user already set on the
			// manager is sent.
			if (ActiveMessageBox == MBHighscoreSubmitWithName)
			{
				var plname = MBHighscoreSubmitWithName.NameTextSprite.Text;
				if (string.IsNullOrEmpty(plname))
				{
					MBHighscoreSubmitWithName.SetWarning(HighscoreSubmitWithNameMessageBox.Warnings.WrongName);
					return;
				}
				hm.SetUser(plname, Union.Common.PersistenceGlobals.CurrentUserPrefs.RankedScore);
				lastNameSubmited = plname;
			}

			HideMessageBox();
			// Cleared before sending so that only a name rejection from this send can make a later
			// failure reopen the box.
			isSendingUserScoreFailedAndWaring = false;
			hm.SendUserScore();
		}

		public void SubmitScoreIsCancelled()
		{
			HideMessageBox();
		}

		// ---------------------------------------------------------------------
		// Overrides

		public override void OnMessageBoxIsClosed(MessageBox messageBox, MessageBox.Results result)
		{
			base.OnMessageBoxIsClosed(messageBox, result);

			// Closing the connection-failed box, whatever its result, leaves this menu.
			if (messageBox == MBConnectionFailed)
			{
				Scene.TransitionBack();
			}
		}

		protected override void OnFBLogoutIsDone()
		{
			base.OnFBLogoutIsDone();
			this.TransitionBack();
		}

		protected override void OnHighscoreProcessingIsStarted()
		{
			base.OnHighscoreProcessingIsStarted();
			ShowProgressBar();
		}

		protected override void OnHighscoreProcessingIsFinished()
		{
			base.OnHighscoreProcessingIsFinished();
			HideProgressBar();
		}

		protected override void OnHighscoreProcessingIsFailed()
		{
			base.OnHighscoreProcessingIsFailed();
			HideProgressBar();

			// Reopens the name box only after a name rejection; the flag is cleared first, so the
			// box reopens once per rejection.
			if (isSendingUserScoreFailedAndWaring &&
				MBHighscoreSubmitWithName != null)
			{
				isSendingUserScoreFailedAndWaring = false;
				MBHighscoreSubmitWithName.Show();
			}
		}

		protected override void OnHighscoreProcessingIsGotEstimatedRecord(int globalRank, int globalScore, int dailyRank, int dailyScore)
		{
			base.OnHighscoreProcessingIsGotEstimatedRecord(globalRank, globalScore, dailyRank, dailyScore);

			if (IsResubmitRankedScore == false) return;

			bool isChangedAsGlobal = false;
			bool isChangedAsDaily = false;

			var hm = PersistenceGlobals.HighscoreManager;

			// With valid stored ranks, a smaller positive estimated rank counts as an improvement
			// (3 beats 5); without valid ranks, any positive estimated rank counts.
			if (hm.AreUserScoresAndRanksValid())
			{
				if (globalRank > 0 &&
					hm.LocalUserAsGlobal.Rank > 0 &&
					globalRank < hm.LocalUserAsGlobal.Rank)
				{
					isChangedAsGlobal = true;
				}
				if (dailyRank > 0 &&
					hm.LocalUserAsDaily.Rank > 0 &&
					dailyRank < hm.LocalUserAsDaily.Rank)
				{
					isChangedAsDaily = true;
				}
			}
			else
			{
				isChangedAsGlobal = (globalRank > 0);
				isChangedAsDaily = (dailyRank > 0);
			}

			if (MBHighscoreSubmitWithName != null)
			{
				if (isChangedAsDaily ||
					isChangedAsGlobal)
				{
					// When the box is already open the estimate is ignored, so the name being
					// typed is kept.
					if (MBHighscoreSubmitWithName == ActiveMessageBox) return;

					HideProgressBar();
					
					var userName = hm.UserNameRegistered;

					// Prefers the registered name and remembers it; otherwise it falls back to the
					// last submitted name, which SetInfo ignores if it is null or empty.
					if (string.IsNullOrEmpty(userName))
					{
						userName = lastNameSubmited;
					}
					else
					{
						lastNameSubmited = userName;
					}
					
					MBHighscoreSubmitWithName.SetInfo(
						userName,
						globalRank, globalScore,
						dailyRank, dailyScore);
					isSendingUserScoreFailedAndWaring = false;
					MBHighscoreSubmitWithName.SetWarning(HighscoreSubmitWithNameMessageBox.Warnings.None);
					MBHighscoreSubmitWithName.Show();

					return;
				}
			}

			// Reached when no rank improved or no name box is assigned; SubmitScore then sends the
			// score already set on the manager.
			SubmitScore();
		}

		protected override void OnHighscoreTableServerIsClosed()
		{
			base.OnHighscoreTableServerIsClosed();
			HideProgressBar();
			if (MBConnectionFailed != null)
			{
				MBConnectionFailed.Show();
			}
		}
			
		protected override void OnHighscoreNewScoreIsFailed()
		{
			base.OnHighscoreNewScoreIsFailed();
		}

		/// <summary>
		/// Each of the three name rejections only sets a warning and the flag;
		/// OnHighscoreProcessingIsFailed is what reopens the box.
		/// </summary>
		protected override void OnHighscoreNewScoreIsFailedByNameIsOffensive()
		{
			base.OnHighscoreNewScoreIsFailedByNameIsOffensive();
			
			if (MBHighscoreSubmitWithName != null)
			{
				MBHighscoreSubmitWithName.SetWarning(HighscoreSubmitWithNameMessageBox.Warnings.OffensiveName);
				isSendingUserScoreFailedAndWaring = true;
			}
		}

		protected override void OnHighscoreNewScoreIsFailedByNameIsWrong()
		{
			base.OnHighscoreNewScoreIsFailedByNameIsWrong();

			if (MBHighscoreSubmitWithName != null)
			{
				MBHighscoreSubmitWithName.SetWarning(HighscoreSubmitWithNameMessageBox.Warnings.WrongName);
				isSendingUserScoreFailedAndWaring = true;
			}
		}

		protected override void OnHighscoreNewScoreIsFailedByNameIsReserved()
		{
			base.OnHighscoreNewScoreIsFailedByNameIsReserved();

			if (MBHighscoreSubmitWithName != null)
			{
				MBHighscoreSubmitWithName.SetWarning(HighscoreSubmitWithNameMessageBox.Warnings.ReservedName);
				isSendingUserScoreFailedAndWaring = true;
			}
		}

		protected override void OnHighscoreNewScoreIsNotAvailable()
		{
			base.OnHighscoreNewScoreIsNotAvailable();
		}

		protected override void OnHighscoreNewScoreIsPublished()
		{
			base.OnHighscoreNewScoreIsPublished();
			// Requests fresh tables and user data once the score has been published.
			PersistenceGlobals.HighscoreManager.RefreshTableAndUser();
		}

		protected override void OnHighscoreGettingScoreIsReady()
		{
			base.OnHighscoreGettingScoreIsReady();
			RefreshItems();
		}

		protected override void OnHighscoreUsersCleared()
		{
			base.OnHighscoreUsersCleared();
			ClearItems();
		}

		protected override void OnHighscoreUsersListIsReady()
		{
			base.OnHighscoreUsersListIsReady();
			BuildItems();
		}

		protected override void OnHighscoreUsersListCantBeReady()
		{
			base.OnHighscoreUsersListCantBeReady();
			ClearItems();
		}

		protected override void OnHighscoreUserPictureIsLoaded(string userName)
		{
			base.OnHighscoreUserPictureIsLoaded(userName);
			isItemRefreshing = true;
		}

		protected override void OnControlIsLoading()
		{
			base.OnControlIsLoading();

			if (ItemPrototype != null)
			{
				// Hides the prototype so that only its clones appear in the list; BuildItems
				// activates each clone.
				ItemPrototype.gameObject.SetActive(false);
			}
		}

		protected override void OnControlIsStarting()
		{
			base.OnControlIsStarting();
		}

		protected override void OnControlIsUpdating()
		{
			base.OnControlIsUpdating();

			if (isItemRefreshing)
			{
				isItemRefreshing = false;
				RefreshItems();
			}
		}

		protected override void OnControlIsEnabled()
		{
			base.OnControlIsEnabled();

			var pu = Union.Common.PersistenceGlobals.CurrentUserPrefs;
			bool isInternetAvailable = false;

			// Runs only once; each break is an early exit from the availability checks.
			while (true)
			{
				var hm = PersistenceGlobals.HighscoreManager;
				if (hm == null ||
					HighscoreManager.IsHighscoreSupported == false) break;

				hm.CheckInternetConnection();
				if (hm.IsHighscoreAvailable == false) break;
				isInternetAvailable = true;

				if (hm.AreTablesValid() == false)
				{
					hm.RefreshTableAndUser();
				}

				// From here on, with resubmission enabled, the local ranks are recorded and the
				// current ranked score is set and checked.
				if (IsResubmitRankedScore == false) break;

				lastRankAsGlobal = hm.LocalUserAsGlobal.Rank;
				lastRankedScoreAsGlobal = hm.LocalUserAsGlobal.Score;
				lastRankAsDaily = hm.LocalUserAsDaily.Rank;
				lastRankedScoreAsDaily = hm.LocalUserAsDaily.Score;

				hm.SetUser(null, pu.RankedScore);
				hm.CheckUserScore();

				break;
			}

			// The failure box is shown when the manager check did not pass or when the device
			// reports no network.
			if (isInternetAvailable == false ||
				Application.internetReachability == NetworkReachability.NotReachable)
			{
				HideProgressBar();
				if (MBConnectionFailed != null)
				{
					MBConnectionFailed.Show();
				}
			}

			// Rows are built even after a connection failure, from whatever data the manager
			// holds.
			BuildItems();
		}

		#endregion
	}
}
