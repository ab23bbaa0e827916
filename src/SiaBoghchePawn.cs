/*
 * Adds the call animation name and the spawn count used by SiaBoghcheAiController's range attack.
 * When damage leaves its health at zero or below, it clears the spawner's enemy cache and deals
 * every Enemy-type AI pawn damage equal to that pawn's current health.
 */
using System.Linq;
using Info;
using UnityEngine;

public class SiaBoghchePawn : RegularBossPawn
{
    public string CallEnemyAnimation;
    public int EnemySpawnInRangeAttack;

    void Start()
    {
        this.BeginPlay();
    }

    void Update()
    {
        this.InternalTick();
    }

    void OnDestroy()
    {
        this.EndPlay();
    }

    public override void ApplyDamage(DamageInfo damageInfo)
    {
        base.ApplyDamage(damageInfo);
        // This runs after every ApplyDamage call that leaves Health at zero or below, not only the
        // killing one.
        if (this.Health <= 0)
        {
            this.SceneCutSpawner.ClearEnemySpawnCache();
            var controllers = this.GameInfo.AiControllers.Where(controller => controller.Pawn != null && controller.Pawn.Cast<BasePawn>().CharacterInfo.Cast<Info.AiCharacterInfo>().CharacterType == AiCharacterType.Enemy);
            foreach (var controller in controllers)
            {
                controller.Pawn.ApplyDamage(new DamageInfo()
                {
                    Amount = controller.Pawn.Health, 
                    CauseBy = this.Controller, 
                    CauseWith = this, 
                });
            }
        }
    }
}
