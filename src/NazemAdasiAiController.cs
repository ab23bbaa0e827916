/*
 * Boss AI whose rush ends early on reaching melee range. During a rush a per-frame callback pushes
 * the pawn toward the player. Once in range, the callback removes itself, purges AI tasks,
 * switches straight to the attack state and resolves. A timeout after RushDuration seconds also
 * removes the callback, turns rush off and resolves. PurgeTasks turns rush off and removes a live
 * callback. Melee uses AttackInfos[0] through Attack, while the range attack fires weapon slot 0
 * through TriggerWeapon.
 */
#region Usings

using System;
using Task;
using UnityEngine;

#endregion

public class NazemAdasiAiController : RegularBossAiController
{
    #region Ctor

    /// <summary>
    /// Handle of the per-frame rush callback, null when none is live; shared by the callback
    /// itself, the timeout and PurgeTasks.
    /// </summary>
    private object _rushFrameToken;

    public NazemAdasiAiController()
    {
    }

    #endregion

    #region Overriden methods

    protected override float MeleeAttackDistance()
    {
        return Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[0].Distance;
    }

    protected override Promise CallRangeAttack()
    {
        var result = new Deferred();
        // Fires the weapon directly rather than going through an attack info, and passes the
        // result on to the caller's promise.
        Pawn.Cast<BasePawn>().TriggerWeapon(0, 0, false).Then(() => { result.Resolve(); },
            () => { result.Reject(); });
        return result.Promise();
    }

    protected override Promise CallMelleAttack()
    {
        var result = new Deferred();
        // Melee uses the same attack info whose Distance sets the melee range.
        Pawn.Cast<BasePawn>().Attack(Pawn.Cast<BasePawn>().CharacterInfo.AttackInfos[0], false).Then(() => { result.Resolve(); },
            () => { result.Reject(); });
        return result.Promise();
    }

    protected override Promise AttackInRush()
    {
        var result = new Deferred();

        // Rush mode raises the pawn's speed limit and changes its animations.
        Pawn.Cast<NazemAdasiPawn>().IsInRush = true;

        _rushFrameToken = EveryFrame(() =>
                                     {
                                         if (IsInMeleeAttackRange())
                                         {
                                             // The callback removes its own handle first, so it
                                             // does not run again after the attack starts.
                                             RemoveTimer(_rushFrameToken);
                                             _rushFrameToken = null;

                                             AiPurgeTasks();
                                             // Jumps directly to the attack state rather than
                                             // waiting for the state machine's usual change.
                                             DirectSetState(StateMachine[AttackState]);
                                             result.Resolve();
                                         }
                                         else
                                         {
                                             // The Vector2 cast keeps the push in the x/y plane;
                                             // normalizing makes its size equal RushAcceleration.
                                             var toPlayerVector = (Vector2)(GameInfo.PlayerController.Pawn.transform.position - Pawn.transform.position);
                                             Pawn.AddForce((Vector3)(toPlayerVector.normalized * Pawn.Cast<NazemAdasiPawn>().RushAcceleration));
                                         }
                                     });

        // Stops the rush after RushDuration seconds even if melee range was never reached.
        ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(Pawn.Cast<NazemAdasiPawn>().RushDuration)).Capture(this).Then(() =>
                                                                                                                                              {
                                                                                                                                                  RemoveTimer(_rushFrameToken);
                                                                                                                                                  _rushFrameToken = null;

                                                                                                                                                  Pawn.Cast<NazemAdasiPawn>().IsInRush = false;
                                                                                                                                                  result.Resolve();
                                                                                                                                              });

        return result.Promise();
    }

    protected override void PurgeTasks()
    {
        // Rush is cleared even when no rush is running.
        Pawn.Cast<NazemAdasiPawn>().IsInRush = false;

        if (_rushFrameToken != null)
        {
            RemoveTimer(_rushFrameToken);
            _rushFrameToken = null;
        }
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
}
