/*
 * Name entry box shown before a highscore is submitted. It holds the player's name, the estimated
 * global and daily rank and score, and a single name warning. SetInfo and SetWarning store their
 * values and then call RefreshInfo, which pushes every value to whichever display elements are
 * assigned.
 */
using System;
using UnityEngine;
using TMPro;
using Union.Common;
using Union.Visuals;

namespace Union.Menu.Proto
{
	public class HighscoreSubmitWithNameMessageBox : MessageBox
	{
		#region Definitions

		/// <summary>
		/// At most one warning label is visible at a time; None hides all three.
		/// </summary>
		public enum Warnings
		{
			None,
			OffensiveName,
			WrongName,
			ReservedName,
		}

		public AnySprite ScoreTextSprite;
		public TextMeshProSprite ScoreValueTextSprite;
		public AnySprite GlobalRankTextSprite;
		public AnySprite DailyRankTextSprite;
		public TextMeshProSprite GlobalRankValueTextSprite;
		public TextMeshProSprite DailyRankValueTextSprite;
		public TMP_InputField NameInputField;
		public TextMeshProSprite NameTextSprite;
		public TextMeshProSprite WarningOffensiveNameTextSprite;
		public TextMeshProSprite WarningWrongNameTextSprite;
		public TextMeshProSprite WarningReservedNameTextSprite;
		public AnySprite YesButtonSprite;
		public AnySprite NoButtonSprite;

		/// <summary>
		/// Runtime state set through SetInfo and SetWarning; a rank of zero or less hides that
		/// rank's labels.
		/// </summary>
		[NonSerialized, HideInInspector]
		public string UserName;
		[NonSerialized, HideInInspector]
		public int GlobalRank = -1;
		[NonSerialized, HideInInspector]
		public int GlobalScore = -1;
		[NonSerialized, HideInInspector]
		public int DailyRank = -1;
		[NonSerialized, HideInInspector]
		public int DailyScore = -1;
		[NonSerialized, HideInInspector]
		public Warnings Warning = Warnings.None;

		#endregion

		#region Implementations

		// ---------------------------------------------------------------------
		// Public

		public void SetInfo(string name = null, int globalRank = -1, int globalScore = -1, int dailyRank = -1, int dailyScore = -1)
		{
			// An empty name keeps the previous UserName, while ranks and scores are always
			// replaced, with -1 for any value not passed.
			if (string.IsNullOrEmpty(name) == false)
			{
				UserName = name;
            }
			GlobalRank = globalRank;
			GlobalScore = globalScore;
			DailyRank = dailyRank;
			DailyScore = dailyScore;
			RefreshInfo();
		}

		public void SetWarning(Warnings warning)
		{
			Warning = warning;
			RefreshInfo();
		}

		public void RefreshInfo()
		{
			if (ScoreTextSprite != null)
			{
				ScoreTextSprite.gameObject.SetActive(true);
			}

			// Shows the higher of the two scores; for example, global 1200 and daily -1 give 1200.
			var score = Math.Max(GlobalScore, DailyScore);

			if (ScoreValueTextSprite != null)
			{
				ScoreValueTextSprite.Text = "" + score;
			}
			
			if (GlobalRankTextSprite != null)
			{
				GlobalRankTextSprite.gameObject.SetActive(GlobalRank > 0);
			}
			if (DailyRankTextSprite != null)
			{
				DailyRankTextSprite.gameObject.SetActive(DailyRank > 0);
			}

			if (GlobalRankValueTextSprite != null)
			{
				// A positive rank is shown with a trailing dot, such as "3."; any other rank shows
				// an empty text.
				GlobalRankValueTextSprite.Text = (GlobalRank > 0) ? ("" + GlobalRank + ".") : ("");
            }
			if (DailyRankValueTextSprite != null)
			{
				DailyRankValueTextSprite.Text = (DailyRank > 0) ? ("" + DailyRank + ".") : ("");
			}

			// The name input and the name text are updated together, and only when both are
			// assigned; SubmitScore reads the name back from NameTextSprite.
			if (NameTextSprite != null &&
				NameInputField != null)
			{
				if (string.IsNullOrEmpty(UserName))
				{
				    NameInputField.text = "";
				    NameTextSprite.Text = "";
				}
				else
				{
				    NameInputField.text = UserName;
				    NameTextSprite.Text = UserName;
                }
			}

			if (WarningOffensiveNameTextSprite != null)
			{
				WarningOffensiveNameTextSprite.gameObject.SetActive(
					Warning == Warnings.OffensiveName);
			}
			if (WarningWrongNameTextSprite != null)
			{
				WarningWrongNameTextSprite.gameObject.SetActive(
					Warning == Warnings.WrongName);
			}
			if (WarningReservedNameTextSprite != null)
			{
				WarningReservedNameTextSprite.gameObject.SetActive(
					Warning == Warnings.ReservedName);
			}
		}

		#endregion
	}
}
