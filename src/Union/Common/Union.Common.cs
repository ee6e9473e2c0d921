/*
 * Contracts for items that report a grid ID and rectangle, and for items that are asked before
 * they are destroyed.
 */
using UnityEngine;

namespace Union.Common
{
    public interface GridItem
    {
        int GetGridID();
        Rect GetGridRect();
    }

    public interface IDestroyableItem
    {
        bool IsItemReadyToBeDestroyed();
        bool OnItemWillBeDestroyed();
    }
}
