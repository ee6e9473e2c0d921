using UnityEngine;
using System;
using Bs;
using Union.Common;

namespace Bs
{
	/// <summary>
	/// Class BsPersistencePrefs that represents the game's user and level preferences.
	/// </summary>
	[Serializable]
	public class BsPersistencePrefs : PersistencePrefs
	{
		/// <summary>
		/// The users profiles.
		/// </summary>
		public BsPersistenceUserPrefs BsDefaultUserPrefs;
		public BsPersistenceUserPrefs[] BsUsersPrefs;
		
		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <value>The user.</value>
		public new BsPersistenceUserPrefs DefaultUser
		{
			get {
				// The cast throws if the base user is not a BsPersistenceUserPrefs.
				return ((BsPersistenceUserPrefs)base.DefaultUser);
			}
		}
		
		/// <summary>
		/// Gets the current user.
		/// </summary>
		/// <value>The current user.</value>
		public new BsPersistenceUserPrefs CurrentUser
		{
			get {
				return ((BsPersistenceUserPrefs)base.CurrentUser);
			}
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <value>The users.</value>
		public new BsPersistenceUserPrefs[] Users
		{
			get {
				// This array cast succeeds only if the array was created as
				// BsPersistenceUserPrefs[]; the overrides below create only that array type.
				return ((BsPersistenceUserPrefs[])base.Users);
			}
		}

		/// <summary>
		/// The levels of the game specific levels.
		/// </summary>
		public BsPersistenceLevelPrefs[] BsLevelsPrefs;
		
		/// <summary>
		/// Gets the level of the game with the pre-recorded statistic data.
		/// </summary>
		/// <value>The level.</value>
		public new BsPersistenceLevelPrefs[] Levels
		{
			get {
				return ((BsPersistenceLevelPrefs[])base.Levels);
			}
		}



		// Get the specific (singleton) default user (in case not chosen any).
		protected override PersistenceUserPrefs OnGettingDefaultUser()
		{
			// Created on first request, so the default user is never null and the same instance is
			// returned on every later call.
			if (BsDefaultUserPrefs == null)
			{
				BsDefaultUserPrefs = new BsPersistenceUserPrefs();
			}
			return BsDefaultUserPrefs;
		}

		// Get the users array
		protected override void OnNewUserPrefs(int newLength)
		{
			// The old array is replaced, so existing entries are dropped and every new slot starts
			// as null.
			BsUsersPrefs = new BsPersistenceUserPrefs[newLength];
		}

		protected override PersistenceUserPrefs[] OnGettingUsers()
		{
			if(BsUsersPrefs == null)
			{
				// An empty array instead of null lets callers loop over users without a null
				// check.
				BsUsersPrefs = new BsPersistenceUserPrefs[0];
			}
			return BsUsersPrefs;
		}

		// New level size array
		protected override void OnNewLevelPrefs(int newLength)
		{
			// The old array is replaced; all new slots start as null.
			BsLevelsPrefs = new BsPersistenceLevelPrefs[newLength];
		}
		
		// Get the specific level
		protected override PersistenceLevelPrefs OnNewLevelPrefs()
		{
			return new BsPersistenceLevelPrefs();
		}
		
		protected override PersistenceLevelPrefs[] OnGettingLevel()
		{
			if(BsLevelsPrefs == null)
			{
				// An empty array instead of null keeps the Levels cast and loops working before
				// any level exists.
				BsLevelsPrefs = new BsPersistenceLevelPrefs[0];
			}
			return BsLevelsPrefs;
		}

		// Saving with playerprefs pattern
		public override void OnPrefsIsSaving(string prefix)
		{
			base.OnPrefsIsSaving(prefix);
		}
		
		// Loading with playerprefs pattern
		public override void OnPrefsIsLoading(string prefix)
		{
			base.OnPrefsIsLoading(prefix);
		}
		
	}
}
