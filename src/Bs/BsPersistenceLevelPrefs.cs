using UnityEngine;
using System;
using Bs;
using Union.Common;

namespace Bs
{
	/// <summary>
	/// Class BsPersistenceLevelPrefs that represents the game's level preferences.
	/// </summary>
	[Serializable]
	public class BsPersistenceLevelPrefs : PersistenceLevelPrefs
	{
		#region methods

		// Saving with playerprefs pattern
		public override void OnPrefsIsSaving(string prefix)
		{
			// Only the base values are saved, under the same prefix the caller passed in.
			base.OnPrefsIsSaving(prefix);
		}
		
		// Loading with playerprefs pattern
		public override void OnPrefsIsLoading(string prefix)
		{
			base.OnPrefsIsLoading(prefix);
		}
		
		// To be overrided for clearing own values of user prefs
		public override void OnLevelIsClearing ()
		{
			// Only the base clearing runs; this class adds no values of its own.
			base.OnLevelIsClearing ();

		}
		
		#endregion
	}
}
