/*
 * Holds a level's ID, progress state, map and thumbnail prefabs and optional trophy package ID,
 * and answers play-availability questions from State. LoadIntoLobby attaches the level to a lobby
 * and package, copies State into DisplayedState, then notifies the lobby. IsPlayable reads Package
 * for a Completed level when replay is off, so LoadIntoLobby must have run first.
 */
using Union.Common;
using Union.Visuals;

namespace Bs
{
	public class BsLevelInfo : LoadableComponent
	{
		// -- Enums

		public enum States
		{
			/// <summary>
			/// NotLoaded is 0, so a State that was never set counts as not loaded and is never
			/// playable.
			/// </summary>
			NotLoaded = 0,
			Locked,
			NotPlayed,
			Played,
			Completed,
		}

		// -- Variables (Inspector)

		public string LevelID;
		public States State;

		public AnySprite MapThumbPrefab;
		public BsMap MapPrefab;
		public string TrophyPackageID;

		// -- Accessors

		public BsLobbyInfo Lobby { get; private set; }

		public States DisplayedState { get; set; }

		public BsPackageInfo Package { get; private set; }

		public void LoadIntoLobby(BsLobbyInfo lobby, BsPackageInfo package)
		{
			// Only the first call takes effect; later calls keep the first lobby and package and
			// skip the notification.
			if (Lobby != null)
			{
				return;
			}
			Lobby = lobby;
			Package = package;
			DisplayedState = State;

			lobby.OnLevelIsLoadedThroughItsPackage(this);
		}

		public bool IsPlayable()
		{
			if (State == States.Locked || State == States.NotLoaded)
			{
				return false;
			}
			else if (State == States.Completed && !BsPersistenceGlobals.CurrentUserPrefs.IsReplay && Package.Type != BsPackageInfo.Types.MyPhotos)
			{
				return false;
			}
			return true;
		}

		public bool IsPlayableAndUncompleted()
		{
			if (State == States.Locked || State == States.NotLoaded)
			{
				return false;
			}
			if (State == States.Completed)
			{
				// Has the player already validated the path
				return false;
			}
			return true;
		}

		public bool IsCompleted()
		{
			return State == States.Completed;
		}

		public bool IsLocked()
		{
			return State == States.Locked;
		}

		public bool IsLockedByTrophy()
		{
			if (State != States.Locked)
			{
				return false;
			}
			// Trophy-locked means Locked plus a non-empty TrophyPackageID.
			if (string.IsNullOrEmpty(TrophyPackageID))
			{
				return false;
			}
			return true;
		}

		protected override void OnComponentIsAwaking()
		{
			base.OnComponentIsAwaking();

			// An empty LevelID falls back to the GameObject name.
			if (string.IsNullOrEmpty(LevelID))
			{
				LevelID = gameObject.name;
			}
		}
	}
}
