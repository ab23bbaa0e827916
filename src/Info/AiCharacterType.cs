/*
 * Kinds of AI-driven character: enemy, Npc or boss.
 */
namespace Info
{
    public enum AiCharacterType
    {
        Enemy,
        Npc,
        Boss
    }
}
