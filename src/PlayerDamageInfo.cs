using System;

/// <summary>
/// Player damage info is a different type of damageinfo that pass to player
/// </summary>
public class PlayerDamageInfo : BaseDamageInfo
{
    /// <summary>
    /// Indicate damage is double or not
    /// </summary>
    public bool DoubleDamage { get; set; }


    /// <summary>
    /// Indicate damage is Instakill or not
    /// </summary>
    public bool InstaKill { get; set; }

    /// <summary>
    /// Health of the target being damage
    /// </summary>
    public float TargetHealth { get; set; }

    /// <summary>
    /// Amount is computed from insta kill, double damage and the damage multiplier and cannot be set
    /// </summary>
    public override float Amount { get { return ((InstaKill ? TargetHealth : (DoubleDamage ? AttackInfo.DamgeAmount * 2 : AttackInfo.DamgeAmount)) * DamageMultiplier); } set { throw new Exception("Amount of Base DamageInfo Cannot be set"); } }
}
