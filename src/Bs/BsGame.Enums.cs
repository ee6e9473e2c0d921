/*
 * Declares the state enums nested in the partial BsGame class, for its settings, shop and trophies
 * screens and its autolevel sequence, plus a bit-flag set of log categories.
 */
using System;
using Union.Common;

namespace Bs
{
	public partial class BsGame :
		LoadableComponent,
		BsPerformanceListener
	{
		/// <summary>
		/// These members have no explicit values, so they number from 0 in declaration order, and
		/// inserting or reordering members changes their integers.
		/// </summary>
		public enum SettingsActions
		{
			Loading,
			Off,
			Reloading,
			Standby,
			WaitingForRestorePurchases,
			RestorePurchasesIsContinuing,
			Finishing,
			Finished,
			CheatBegin,
			Cheat,
			CheatDetect,
			CheatEnd
		}

		/// <summary>
		/// Being private, this enum and TrophiesFinishings can only be used inside BsGame.
		/// </summary>
		private enum SettingsFinishings
		{
			NotSelected,
			Lobby
		}

		public enum ShopActions
		{
			NotSelected,
			Selected,
			Init,
			InitWaiting,
			Appearing,
			StandBy,
			Disappearing,
			Disappeared,
			WaitingForPurchaseEvent,
			ErrorNoInternet,
			ErrorPurchaseFailed,
			ErrorPurchaseNotAvailable,
			PurchaseSuccessed,
			PurchaseRefreshing
		}

		public enum TrophiesActions
		{
			Loading,
			Off,
			Reloading,
			Standby,
			Finishing,
			Finished,
			ChilloutBegin,
			ChilloutFadeOut,
			ChilloutLoadNext,
			ChilloutFadeIn,
			ChilloutWait,
			ChilloutFinishing,
			ChilloutFinished
		}

		private enum TrophiesFinishings
		{
			NotSelected,
			Lobby
		}

		public enum xAutolevelsStates
		{
			Standby,
			Lobby,
			LobbyNextLevelSelected,
			GameBegin,
			GameMakingShot,
			GameShotReady,
			CompletedBegin,
			CompletedMakingShot,
			CompletedShotReady,
			NextLevelBegin,
			NextLevelMakingShot,
			NextLevelShotReady,
			NextLevelSelected
		}

		/// <summary>
		/// Each value is a distinct power of two, so categories combine with bitwise OR; Map |
		/// Control gives 12.
		/// </summary>
		[Flags]
		public enum xLogs
		{
			None = 0,
			Exception = 1,
			Action = 2,
			Map = 4,
			Control = 8,
			Hint = 0x10,
			Tutorial = 0x20,
			Lobby = 0x40,
			Shop = 0x80,
			Complete = 0x100,
			Benefit = 0x200,
			Perform = 0x400,
			Sound = 0x800,
			Autoplayer = 0x1000
		}
	}
}
