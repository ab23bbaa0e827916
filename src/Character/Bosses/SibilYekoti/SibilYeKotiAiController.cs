/*
 * AI controller for the SibilYeKoti boss that fills the RegularBossAiController attack hooks.
 * Ranged and melee attacks both call TriggerWeapon on the pawn, with different second arguments,
 * and relay success or failure through a deferred. The melee distance comes from the CoatWeapon in
 * inventory slot 1. The ranged cooldown only counts down while the MustachWeapon in slot 0 is not
 * in flight. A rush pushes the pawn toward the player every frame until melee range or a timeout.
 * PurgeTasks cancels any rush that is still running.
 */
using System.Linq;
using UnityEngine;

namespace Character.Bosses.SibilYekoti
{
    public class SibilYeKotiAiController : RegularBossAiController
    {
        private object _rushFrameToken;
        private float _rangeCoolDown;
        protected override float MeleeAttackDistance()
        {
            // Slot 1 must hold a CoatWeapon, or the cast fails.
            return Pawn.InventoryManager.Inventories[1].Cast<CoatWeapon>().AttackInfo.Distance;
        }

        protected override Task.Promise CallRangeAttack()
        {
            var deferred = new Task.Deferred();
            // The cooldown starts when the attack starts. Tick pauses it while the mustache is
            // thrown.
            _rangeCoolDown = 2;
            Pawn.Cast<BasePawn>().TriggerWeapon(0, 0).Then(() =>
            {
                deferred.Resolve();
            }, () =>
            {
                deferred.Reject();
            });
            return deferred.Promise();
        }

        protected override Task.Promise CallMelleAttack()
        {
            var deferred = new Task.Deferred();
            Pawn.Cast<BasePawn>().TriggerWeapon(0, 1).Then(() =>
            {
                deferred.Resolve();
            }, () =>
            {
                deferred.Reject();
            });
            return deferred.Promise();
        }

        protected override Task.Promise AttackInRush()
        {
            var deferred = new Task.Deferred();
            _rushFrameToken = EveryFrame(() =>
            {
                if (IsInMeleeAttackRange())
                {
                    // The per-frame callback is removed before the state switch so it stops
                    // pushing once the pawn is in range.
                    RemoveTimer(_rushFrameToken);
                    _rushFrameToken = null;
                    AiPurgeTasks();
                    DirectSetState(StateMachine[AttackState]);
                    deferred.Resolve();
                }
                else
                {
                    // The Vector2 conversion drops z. After normalizing, the push is always 100
                    // whatever the distance.
                    Vector2 toPlayerVector = GameInfo.PlayerController.Pawn.transform.position - Pawn.transform.position;
                    Pawn.AddForce(toPlayerVector.normalized * 100);
                }
            });
            // The pawn's MoveDuration caps how long the rush lasts even if melee range is never
            // reached.
            ServiceLocator.Resolve<ITimeOutService>().TimeOut(System.TimeSpan.FromSeconds(Pawn.Cast<SibilYeKotiPawn>().MoveDuration)).Capture(this).Then(() =>
            {
                RemoveTimer(_rushFrameToken);
                _rushFrameToken = null;
                deferred.Resolve();
            });
            return deferred.Promise();
        }

        protected override void PurgeTasks()
        {
            // The null check keeps an already-finished rush from being removed twice.
            if (_rushFrameToken != null)
            {
                RemoveTimer(_rushFrameToken);
                _rushFrameToken = null;
            }
        }


        // Use this for initialization
        void Start () {
            BeginPlay();
        }
	
        // Update is called once per frame
        void Update () {
            InternalTick();
        }

        void OnDestroy()
        {
            EndPlay();
        }

        protected override bool IsRangeCapable()
        {
            // Ranged attacks are allowed once the cooldown has run down to zero or below.
            return _rangeCoolDown <= 0;
        }

        protected override void Tick()
        {
            // With a 2-second throw, the next ranged attack waits about 2 seconds after the
            // mustache returns, since the countdown pauses during flight.
            if (Pawn != null && !Pawn.InventoryManager.Inventories[0].Cast<MustachWeapon>().IsTriggered)
            {
                _rangeCoolDown -= Time.deltaTime;
            }
            base.Tick();
        }
    }
}
