/*
 * Pairs one camera movement record with the enemy character infos it names. Those infos are
 * resolved once at construction, and the boss list starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using Info;

public class CameraMovement
{
    #region Constructors

    public CameraMovement(CameraMovementInfo info, ThugInfo thugInfo)
    {
        Info = info;
        // Ids are split on ';' and blank entries are dropped, so "a;;b;" gives two lookups. An id
        // that is missing from the map throws.
        AiCharacterInfos = info.EnemySpawnInfos
            .Split(';')
            .Where(s => !string.IsNullOrEmpty(s))
            .Select(s => thugInfo.AiCharacterInfoMap[s])
            .ToList();

        BossCharacterInfos =new AiCharacterInfo[0];
    }

    #endregion Constructors

    #region Properties
    public CameraMovementInfo Info { get; private set; }

    public List<AiCharacterInfo> AiCharacterInfos { get; set; }

    public AiCharacterInfo[] BossCharacterInfos { get; set; }

    #endregion Properties
}
