/*
 * Adds a timed rush to a boss AI. AttackInRush turns on the pawn's rush mode and registers a
 * per-frame callback. The callback pushes the pawn toward the player and, when in melee range and
 * off cooldown, damages the player with AttackInfos[1]. After RushDuration seconds a timeout
 * removes the callback, turns rush off and resolves the returned promise. PurgeTasks turns rush
 * off early and removes a live callback. The melee and range calls wrap the pawn's Attack promise,
 * using AttackInfos[1] and [0].
 */
#region Usings

using System;
using Task;
using UnityEngine;

#endregion

public class HeshmatGhazabAiController : RegularBossAiController
{
    public HeshmatGhazabAiController()
    {
    }

    /// <summary>
    /// Handle of the per-frame rush callback. It is null when no rush is running, and both the
    /// timeout and PurgeTasks clear it.
    /// </summary>
    private object _rushFrameToken;

    protected override Promise AttackInRush()
    {
        var result = new Deferred();

        // The pawn's IsInRush setter switches its speed limit and move animations.
        Pawn.Cast<HeshmatGhazabPawn>().IsInRush = true;

        // Captured by the closure, so it carries over between frames; starting at 0 lets the first
        // in-range frame hit at once.
        float attackTimer = 0;
        _rushFrameToken = EveryFrame(() =>
                                     {
                                         if (IsInMeleeAttackRange()
                                              && GameInfo.PlayerController.Pawn.Cast<BasePawn>().IsCallingUnderAttackApplicable() && attackTimer <= 0)
                                         {
                                             // Restarts the cooldown; with a cooldown of 1.5 the
                                             // next hit comes no sooner than 1.5 seconds later.
                                             attackTimer = Pawn.Cast<HeshmatGhazabPawn>().RushAttackAttackCoolDown;

                                             GameInfo.PlayerController.Pawn.ApplyDamage(new BaseDamageInfo
                                                                                        {
                                                                                            AttackInfo = Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[1],
                                                                                            CauseBy = this,
                                                                                            CauseWith = Pawn.InventoryManager.ActiveInventory
                                                                                        });
                                         }

                                         // Counts down on every frame, including out of range, so
                                         // it may go negative; the <= 0 test still allows the next
                                         // hit.
                                         attackTimer -= Time.deltaTime;

                                         // The Vector2 cast drops z, so the push stays in the x/y
                                         // plane.
                                         var toPlayerVector = (Vector2)(GameInfo.PlayerController.Pawn.transform.position - Pawn.transform.position);
                                         // A normalized direction times RushAcceleration gives a
                                         // push of the same size at any distance.
                                         Pawn.AddForce((Vector3)(toPlayerVector.normalized * Pawn.Cast<HeshmatGhazabPawn>().RushAcceleration));
                                     });

        // Ends the rush after RushDuration seconds, however many hits landed.
        ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(Pawn.Cast<HeshmatGhazabPawn>().RushDuration)).Capture(this).Then(() =>
                                                                                                                                     {
                                                                                                                                         RemoveTimer(_rushFrameToken);
                                                                                                                                         _rushFrameToken = null;

                                                                                                                                         Pawn.Cast<HeshmatGhazabPawn>().IsInRush = false;
                                                                                                                                         result.Resolve();
                                                                                                                                     });

        return result.Promise();
    }

    protected override void PurgeTasks()
    {
        // Rush mode is cleared even when no rush is running.
        Pawn.Cast<HeshmatGhazabPawn>().IsInRush = false;

        if (_rushFrameToken != null)
        {
            RemoveTimer(_rushFrameToken);
            _rushFrameToken = null;
        }
    }

    protected override Promise CallMelleAttack()
    {
        var result = new Deferred();
        // Copies the Attack promise's success or failure onto a new promise for the caller.
        Pawn.Cast<BasePawn>().Attack(Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[1], false).Then(() => { result.Resolve(); },
            () => { result.Reject(); });
        return result.Promise();
    }

    protected override Promise CallRangeAttack()
    {
        var result = new Deferred();
        Pawn.Cast<BasePawn>().Attack(Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[0], false).Then(() => { result.Resolve(); },
            () => { result.Reject(); });
        return result.Promise();
    }

    protected override float MeleeAttackDistance()
    {
        // Melee range uses the same attack info as the rush hit.
        return Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[1].Distance;
    }
}
