/*
 * Level override modes: endless, level-based, or level-based on endless.
 */
namespace Info
{
    public enum LevelOverideType
    {
        Endless, LevelBase, LevelBaseOnEndless
    }
}
