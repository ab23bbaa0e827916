/*
 * Damage record whose amount is read as the attack's damage times a multiplier; setting the amount
 * throws.
 */
using System;
using UnityEngine;

public class BaseDamageInfo : DamageInfo
{
    public float DamageMultiplier { get; set; }

    public Info.AttackInfo AttackInfo { get; set; }

    public BaseDamageInfo()
    {
        // A multiplier of one leaves the attack damage unscaled.
        DamageMultiplier = 1;
    }

    public override float Amount
    {
        get { return AttackInfo.DamgeAmount * DamageMultiplier; }
        set { throw new Exception("Amount of Base DamageInfo Cannot be set"); }
    }
}
