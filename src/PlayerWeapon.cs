using Info;
using UnityEngine;

/// <summary>
/// A bought player weapon. It can be triggered UseCount times; then it recharges for CoolDown
/// seconds and is ready again with all its uses.
/// </summary>
public abstract class PlayerWeapon : Weapon
{
    public abstract WeaponPurchasableItem WeaponPurchasableItem { get; }

    public abstract WeaponPurchasableLevelInfo WeaponPurchasableLevelInfo { get; }

    public abstract int LevelIndex { get; }

    public int TriggerUseCount { get; private set; }

    /// <summary>
    /// Recharge time left, counting down from CoolDown to 0.
    /// </summary>
    public float TriggerCoolDown { get; private set; }

    public bool IsReady
    {
        get { return TriggerUseCount < WeaponPurchasableLevelInfo.UseCount; }
    }

    protected float GetDamageAmount(float baseAmount)
    {
        return baseAmount;
    }

    protected void CountTrigger()
    {
        TriggerUseCount++;
        if (!IsReady)
        {
            TriggerCoolDown = WeaponPurchasableLevelInfo.CoolDown;
        }
    }

    protected override void Tick()
    {
        base.Tick();
        if (IsReady)
        {
            return;
        }
        TriggerCoolDown -= Time.deltaTime;
        if (TriggerCoolDown <= 0)
        {
            TriggerCoolDown = 0;
            TriggerUseCount = 0;
        }
    }
}
