/*
 * Describes one level for the session: a name, its play state, the scene to load and a hardness
 * range limited to 1 through 10.
 */
using Union.Common;
using UnityEngine;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Level")]
    public class SessionLevel : LoadableComponent
    {
        //Type info
        public string Name;

        public States State;

        //Loading
        public string SceneName;

        [MinMaxRange(1, 10)]
        public MinMaxRange HardnessRange = new MinMaxRange(1f, 10f);

        public enum States
        {
            NotPlayed,

            Played,

            PartiallyCompleted,

            Completed
        }
    }
}
