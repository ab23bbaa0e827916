/*
 * Holds per-boss tuning that RegularBossAiController reads: the entry cell, the walk cells and the
 * grid size, delays in seconds, the break attack, and the hit count and window that trigger it. On
 * BeginPlay it switches the music to the Boss state after the base setup, and on EndPlay it
 * switches back to Game before the base teardown.
 */
using Info;
using UnityEngine;

public class RegularBossPawn : BaseBossPawn
{
    public Point EnterPoint;
    public Point GridSize;
    public float IdleTime;
    public Point[] MovementPoints;
    public AttackInfo BreakAttack;
    public float MeleeAttackDelay;
    public float RangeAttackDelay;
    public float UnderAttackDecisionDelay;
    public int BreakAnimationCount;
    public float BreakCounterLatancy;


    void Start()
    {
        this.BeginPlay ();
    }
    void Update()
    {
        this.InternalTick ();
    }
    void OnDestroy()
    {
        this.EndPlay ();
    }

    protected override void BeginPlay()
    {
        base.BeginPlay ();
        ServiceLocator.Resolve<Audio.IAudioService>().SetMusicState(Audio.MusicState.Boss, false);
    }

    protected override void EndPlay()
    {
        ServiceLocator.Resolve<Audio.IAudioService>().SetMusicState(Audio.MusicState.Game, false);
        base.EndPlay();
    }

}
