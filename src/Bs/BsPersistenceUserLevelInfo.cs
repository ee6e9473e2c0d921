/*
 * Serializable record pairing a level ID with its lock state, Locked by default.
 */
using System;

namespace Bs
{
    [Serializable]
    public class BsPersistenceUserLevelInfo
    {
        public string LevelID;
        public BsLevelInfo.States State = BsLevelInfo.States.Locked;

        public BsPersistenceUserLevelInfo()
        {
        }
    }
}
