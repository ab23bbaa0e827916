/*
 * Boss AI whose melee uses the pawn's first AttackInfo. It never rushes, and its range attack
 * plays a call animation while spawning free enemies. Because IsRushEnable is false, the base
 * Attack state picks melee when in range, otherwise a range attack when no free enemy is alive,
 * otherwise Stand.
 */
using System;
using System.Linq;
using Info;
using Task;

public class SiaBoghcheAiController : RegularBossAiController {

    protected override float MeleeAttackDistance ()
	{
		return Pawn.Cast<BasePawn> ().CharacterInfo.AttackInfos [0].Distance;
	}

	protected override Promise CallRangeAttack ()
	{
        var deferred = new Task.Deferred();
		var basePawn = Pawn.Cast<BasePawn> ();
        basePawn.Attack(new AttackInfo() { AnimationName = Pawn.Cast<SiaBoghchePawn>().CallEnemyAnimation, DamgeAmount = 0}, false).Then(() => deferred.Resolve(), () => deferred.Resolve());
		// Facing comes from the sign of rotation.x, which the base Tick sets, and is passed to
		// each spawned enemy.
		var face = transform.rotation.x > 0;
		var random = new System.Random ();
        var aiCharacterInfos = this.SceneCutSpawner.CurrentScenePossibleAiCharacterInfos;
        // Falls back to ThugInfo's first Enemy entry, so random.Next never indexes an empty array.
        if (aiCharacterInfos.Length == 0)
        {
            aiCharacterInfos = new[]
            {
                InfoResolver.ThugInfo.AiCharacterInfo.First(info => info.CharacterType == AiCharacterType.Enemy), 
            };
        }
        // Enemies spawn immediately. The returned promise settles when the call animation ends,
        // resolving on either outcome.
        for (int i = 0; i < Pawn.Cast<SiaBoghchePawn>().EnemySpawnInRangeAttack; i++)
		{
            this.SceneCutSpawner.SpawnFreeEnemy(aiCharacterInfos[random.Next(aiCharacterInfos.Length)], face);
		}
        return deferred.Promise();
	}

	protected override Promise CallMelleAttack ()
	{
		var deferred = new Deferred ();
		// Unlike the range attack, a failed melee rejects here; ApplyMeleeAttack still resolves.
		Pawn.Cast<BasePawn> ().Attack (Pawn.Cast<BasePawn> ().CharacterInfo.AttackInfos [0], false).Then (() => deferred.Resolve (), () => deferred.Reject ());
		return deferred.Promise ();
	}

	protected override bool IsRangeCapable ()
	{
		return this.SceneCutSpawner.FreeEnemyCount == 0;
	}

	protected override bool IsRushEnable ()
	{
		return false;
	}

	protected override Promise AttackInRush ()
	{
		throw new NotSupportedException ();
	}

	void Start()
	{
		BeginPlay ();
	}
	void Update()
	{
		InternalTick ();
	}
	void OnDestroy()
	{
		EndPlay ();
	}
}
