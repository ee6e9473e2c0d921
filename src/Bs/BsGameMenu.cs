using UnityEngine;
using Union.Session;
using Union.Visuals;

namespace Bs
{

	/// <summary>
	/// Script that controls the main menu of the ski-dodgem.
	/// </summary>
	public class BsGameMenu : SessionMenu 
	{
		// Restart text
		public TextMeshProSprite RestartText;

		// Moves text
		public TextMeshProSprite MovesText;

		// Score text
		public TextMeshProSprite ScoreText;

		// No more moves text.
		public AnySprite NoMoreMoves;

		// Level of current state
		public int LevelIndex;

		#region public functions

		/// <summary>
		/// Sets the next level to be played.
		/// </summary>
		public void IncreaseLevel()
		{
			++LevelIndex;
			
			// Status text
			if (RestartText != null) 
			{
				// No space after the colon, so LevelIndex 3 shows as "Level:3".
				RestartText.Text = "Level:" + LevelIndex;
			}
		}
		
		/// <summary>
		/// Sets the previous level to be played.
		/// </summary>
		public void DecreaseLevel()
		{
			// LevelIndex is never lowered below 1 here, and a value already at 1 or less stays as
			// it is; IncreaseLevel has no upper limit.
			if (LevelIndex > 1)
				--LevelIndex;
			
			// Status text
			if (RestartText != null)
			{
				RestartText.Text = "Level:" + LevelIndex;
			}
		}

		/// <summary>
		/// Function called from UI buttons 
		/// </summary>
		public void RestartLevel()
		{
			var gameScene = (BsGameScene)GameScene;
		}

		/// <summary>
		/// Refreshs the user interface and sprites.
		/// </summary>
		public void RefreshMenu()
		{
			var gameScene = (BsGameScene)GameScene;
		}

		/// <summary>
		/// Checks when control is enabled.
		/// </summary>
		protected override void OnControlIsEnabled ()
		{
			base.OnControlIsEnabled ();

		}

		#endregion
	}

}
