/*
 * Serializable record of a package ID, its lock state (Locked by default) and the last level ID.
 */
using System;

namespace Bs
{
    [Serializable]
    public class BsPersistenceUserPackageInfo
    {
        public string PackageID;
        public BsPackageInfo.States State = BsPackageInfo.States.Locked;
        public string LastLevelID;

        public BsPersistenceUserPackageInfo()
        {
        }
    }
}
