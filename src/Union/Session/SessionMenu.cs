/*
 * A session game menu whose enable hook only defers to the base menu.
 */
using Union.Common;
using Union.Menu.Proto;
using UnityEngine;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Menu")]
    public class SessionMenu : GameMenu
    {
        protected override void OnControlIsEnabled()
        {
            base.OnControlIsEnabled();
        }
    }
}
