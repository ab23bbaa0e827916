/*
 * Which characters a custom spawn covers: boss, enemy or both.
 */
namespace Info
{
    public enum CustomSpawnType
    {
        Boss,
        Enemy,
        Both
    }
}
