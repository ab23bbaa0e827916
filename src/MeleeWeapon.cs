using System;
using Audio;
using Info;

/// <summary>
/// A player weapon that hits like a melee attack: TriggerDelay seconds after the trigger it damages
/// the enemies in front of the pawn, shakes the camera when it hits and reports the hits.
/// </summary>
public abstract class MeleeWeapon<TPurchasableItem, TPurchasableLevelInfo> : BaseWeapon<TPurchasableItem, TPurchasableLevelInfo>
    where TPurchasableItem : WeaponPurchasableItem where TPurchasableLevelInfo : WeaponPurchasableLevelInfo
{
    public AudioData[] TriggerSound;
    private object _triggerTimer;

    public override WeaponPurchasableItem WeaponPurchasableItem
    {
        get { return Info; }
    }

    public override WeaponPurchasableLevelInfo WeaponPurchasableLevelInfo
    {
        get { return PurchasableLevelInfo; }
    }

    public override int LevelIndex
    {
        get { return GetInfoLevelIndex(); }
    }

    public override void Trigger(int index)
    {
        CountTrigger();
        _triggerTimer = SetTimer(TimeSpan.FromSeconds(Info.TriggerDelay), () =>
        {
            var enemies = Pawn.Cast<BasePawn>().ApplyMeleeDamage(ResolveAttackInfo(), this);
            if (enemies.Length > 0 && Info.CameraShakes != null && Info.CameraShakes.Length > 0)
            {
                GameInfo.PlayerController.GetComponent<CameraManager>().PlayCameraShake(Random(Info.CameraShakes));
            }
            EnemyCountAffectedByMelleAttack(enemies);
        }, true);
    }

    /// <summary>
    /// An attack cut short before its hit lands does no damage.
    /// </summary>
    public override void OnAttackCanceled()
    {
        RemoveTimer(_triggerTimer);
        base.OnAttackCanceled();
    }

    protected virtual void EnemyCountAffectedByMelleAttack(Controller[] enemies)
    {
        if (enemies.Length > 0)
        {
            PlayTriggerSound(enemies);
        }
    }

    protected void PlayTriggerSound(Controller[] enemies)
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
        {
            Actor = this,
            AudioData = Random(TriggerSound),
            GameCategory = AudioGameCategory.Attack
        });
    }
}
