/*
 * Stores per-level play statistics, lobby choices and map sliding offsets, writing each one under
 * prefix plus its field name. Saving and loading use the same keys, so renaming a key strands
 * previously saved values. Scalars load with their current value as the fallback, while
 * MapSlidings is replaced wholesale by whatever LoadArray returns.
 */
using System;
using Union.Common;
using UnityEngine;

namespace Bs
{
    [Serializable]
    public class BsPersistenceUserLevelPrefs : PersistenceUserLevelPrefs
    {
        public int NumberOfLevelPlay;
        public float PlayTime;
        public BsLobbyInfo.ContinueSelections ContinueSelection;
        public string LastPackageID;
        public string LastLevelID;
        public string MapLevelID;
        public Vector2[] MapSlidings = new Vector2[10];
        public float MapPlayTime;

        public BsPersistenceUserLevelPrefs()
        {
        }

        public override void OnPrefsIsSaving(string prefix)
        {
            base.OnPrefsIsSaving(prefix);
            SaveInt(prefix + "NumberOfLevelPlay", NumberOfLevelPlay);
            SaveFloat(prefix + "PlayTime", PlayTime);
            // The enum is stored as its int value, so reordering ContinueSelections members
            // changes what saved numbers mean.
            SaveInt(prefix + "ContinueSelection", (int)ContinueSelection);
            SaveString(prefix + "LastPackageID", LastPackageID);
            SaveString(prefix + "LastLevelID", LastLevelID);
            SaveString(prefix + "MapLevelID", MapLevelID);
            this.SaveArray(prefix + "MapSlidings", MapSlidings);
            SaveFloat(prefix + "MapPlayTime", MapPlayTime);
        }

        public override void OnPrefsIsLoading(string prefix)
        {
            base.OnPrefsIsLoading(prefix);
            NumberOfLevelPlay = LoadInt(prefix + "NumberOfLevelPlay", NumberOfLevelPlay);
            PlayTime = LoadFloat(prefix + "PlayTime", PlayTime);
            ContinueSelection = (BsLobbyInfo.ContinueSelections)LoadInt(prefix + "ContinueSelection", (int)ContinueSelection);
            LastPackageID = LoadString(prefix + "LastPackageID", LastPackageID);
            LastLevelID = LoadString(prefix + "LastLevelID", LastLevelID);
            MapLevelID = LoadString(prefix + "MapLevelID", MapLevelID);
            // No default is passed here, unlike the scalars, so the ten-slot initial array is not
            // kept as a fallback.
            MapSlidings = this.LoadArray<Vector2>(prefix + "MapSlidings");
            MapPlayTime = LoadFloat(prefix + "MapPlayTime", MapPlayTime);
        }

        /// <summary>
        /// Only defers to the base class; none of this class's fields are reset here.
        /// </summary>
        public override void OnLevelIsClearing()
        {
            base.OnLevelIsClearing();
        }
    }
}
