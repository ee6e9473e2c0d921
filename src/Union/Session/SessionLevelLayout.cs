/*
 * Holds level layout data only: an order lists chunks, and each chunk groups levels under an order
 * and range and may pull extra chunks from a holder component. A level source exposes the orders.
 */
using System;
using Union.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/LevelChunk")]
    public class SessionLevelChunkHolder : LoadableComponent
    {
        public SessionLevelChunk[] Chunks;
    }

    [AddComponentMenu("Union/Session/LevelOrder")]
    public class SessionLevelOrder : LoadableComponent
    {
        public string Name;

        public int OrderMax = 1000;

        public int LoopingOrder = -1;

        public SessionLevelChunk[] Chunks = new SessionLevelChunk[] { };
    }

    /// <summary>
    /// Serializable so chunks can be edited inline within the order and holder arrays.
    /// </summary>
    [Serializable]
    public class SessionLevelChunk
    {
        public string Name;

        public bool AreLevelsInOrder = false;

        public bool IsExclusiveInOrder = false;

        public SessionLevelChunkHolder MoreChunks;

        public int Order = 1;

        public int OrderRange = 100;

        public SessionLevel[] Levels = new SessionLevel[] { };
    }

    public class SessionLevelSource : LevelSource
    {
        public SessionLevelOrder[] LevelOrders = new SessionLevelOrder[] { };
    }
}
