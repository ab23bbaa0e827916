/*
 * A weapon whose Trigger schedules a single check 500 ms later. If the player's pawn still exists
 * and is within AttackInfo.Distance of the owning pawn, the weapon damages it. Cancelling the
 * attack removes the pending timer. The attack animation is always replaced with
 * JarooPawnAnimation.
 */
using UnityEngine;

public class JarooWeapon : Weapon
{
    #region Public

    public Info.AttackInfo AttackInfo;
    public string JarooPawnAnimation;

    #endregion

    #region Private variables

    /// <summary>
    /// Each Trigger overwrites this, so a cancel removes only the most recent pending timer.
    /// </summary>
    private object _token;

    #endregion

    #region Members

    public JarooWeapon()
    {
    }

    public override void Trigger(int index)
    {
        _token = SetTimer(System.TimeSpan.FromMilliseconds(500), () =>
                                                                 {
                                                                     // Whether the player exists is checked when the
                                                                     // timer fires, not when Trigger is called.
                                                                     if (GameInfo.PlayerController.Pawn != null)
                                                                     {
                                                                         var disV = GameInfo.PlayerController.Pawn.transform.position - Pawn.transform.position;
                                                                         // Compares squared lengths to avoid a square root.
                                                                         // With Distance 3 the limit is 9, so a player offset
                                                                         // of (2,2,0), squared length 8, is hit. The z
                                                                         // component counts too.
                                                                         if (disV.sqrMagnitude < AttackInfo.Distance*AttackInfo.Distance)
                                                                         {
                                                                             GameInfo.PlayerController.Pawn.ApplyDamage(new BaseDamageInfo
                                                                                                                        {
                                                                                                                            AttackInfo = AttackInfo,
                                                                                                                            CauseBy = Pawn.Controller,
                                                                                                                            CauseWith = this
                                                                                                                        });
                                                                         }
                                                                     }
                                                                 }, true);
    }

    public override void OnAttackCanceled()
    {
        // Removes the pending damage check before the base cancel handling.
        RemoveTimer(_token);
        base.OnAttackCanceled();
    }

    #endregion

    #region UnityEvents

    void Start()
    {
        BeginPlay();
    }

    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }

    #endregion

    #region Overriden methods

    public override string OverrideAttackAnimation(BasePawn pawn, int triggerIndex)
    {
        // Pawn and trigger index are ignored.
        return JarooPawnAnimation;
    }

    #endregion
}
