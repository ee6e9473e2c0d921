namespace Union.Common
{
    /// <summary>
    /// Source of a level (loaded from Resources by Globals.GetLevel): its index, and the scene and menu it is played in.
    /// </summary>
    public class LevelSource : LoadableComponent
    {
        public int Index;
        public string SceneName;
        public string MenuName;
    }
}
