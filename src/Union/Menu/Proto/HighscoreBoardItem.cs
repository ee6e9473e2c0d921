using System;
using UnityEngine;
using UnityEngine.UI;
using Union.Visuals;

namespace Union.Menu.Proto
{
	/// <summary>
	/// A line of the highscore board, cloned from the board's item prototype for each user.
	/// </summary>
	public class HighscoreBoardItem : MenuItem
	{
		#region Definitions

		public TextMeshProSprite NameText;
		public TextMeshProSprite ScoreText;
		public TextMeshProSprite RankText;
		public Image ProfileImage;

		/// <summary>
		/// Runtime state set by the board on each build. It is not serialized with the prototype
		/// and not shown in the inspector.
		/// </summary>
		[NonSerialized, HideInInspector]
		public bool IsLocalUser;
		[NonSerialized, HideInInspector]
		public string ManagerName;			// name of the user in the highscore manager
		[NonSerialized, HideInInspector]
		public bool IsProfileImageLoaded;

		#endregion

		#region Events

		/// <summary>
		/// Called by the board when its items are refreshed: the profile image shows once it is loaded.
		/// </summary>
		public virtual void OnHighscoreBoardItemIsRefreshed()
		{
			if (ProfileImage != null)
			{
				// The image stays hidden until a picture has been assigned.
				ProfileImage.gameObject.SetActive(IsProfileImageLoaded);
			}
		}

		#endregion
	}
}
