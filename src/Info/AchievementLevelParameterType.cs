/*
 * Kinds of parameter for achievement levels: none, a duration or a distance.
 */
namespace Info
{
    public enum AchievementLevelParameterType
    {
        None, Duration, Distance
    }
}
