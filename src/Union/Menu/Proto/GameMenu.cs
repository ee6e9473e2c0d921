namespace Union.Menu.Proto
{
    /// <summary>
    /// Base of game menu control script, the menu in front of a game scene.
    /// </summary>
    public class GameMenu : Menu
    {
        /* Public */

        /// <summary>
        /// The game scene of this menu. If it implements "GameMenuListener" interface, it is told when the menu
        /// is enabled, disabled or about to move to another menu.
        /// </summary>
        public Union.Common.Scene GameScene;

        /// <summary>
        /// In opposite case, transition is cancelled by setting target name property to null.
        /// </summary>
        public override string OnMenuWillBeTransitioningTo(string targetName)
        {
            // Only a listener scene can block. On a false answer the target becomes null before
            // the base call sees it.
            if ((GameScene is GameMenuListener) &&
                !((GameMenuListener)GameScene).OnGameMenuWillBeTransitioningToOtherMenu())
            {
                targetName = null; // Cancel a move to the next menu.
            }

            return base.OnMenuWillBeTransitioningTo(targetName);
        }

        /* Protected */

        protected override void OnControlIsEnabled()
        {
            // The base is called first; the listener is told after.
            base.OnControlIsEnabled();
            if (GameScene is GameMenuListener)
            {
                ((GameMenuListener)GameScene).OnGameMenuIsEnabled();
            }
        }

        protected override void OnControlIsDisabled()
        {
            base.OnControlIsDisabled();
            if (GameScene is GameMenuListener)
            {
                ((GameMenuListener)GameScene).OnGameMenuIsDisabled();
            }
        }
    }
}
