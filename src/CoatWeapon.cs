/*
 * Melee boss weapon. Trigger plays the attack animation, returns to the stand loop when it
 * finishes, and checks for a hit after TriggerDelay. The player is hit only if they are on the
 * side the controller faces, closer than AttackInfo.Distance on x and within the shared y band. It
 * starts deactivated under the power behaviour, and its power hooks do nothing.
 */
using System;
using Info;
using UnityEngine;

public class CoatWeapon : RegularBossWeapon, IInventoryPowerBehaviour
{
    public string StandAnimation;
    public string AttackAnimation;
    public string PlayerAttackAnimation;
    private AnimationHelper _animationHelper;
    public float TriggerDelay;

    public AttackInfo AttackInfo;

    public override void DeActivate()
    {
        _animationHelper.PlayAnimation(StandAnimation, true);
        base.DeActivate();
    }

    public override void Trigger(int index)
    {
        _animationHelper.PlayAnimation(AttackAnimation, false).Then(state =>
        {
            // The stand loop resumes only when the attack animation ends normally, not on any
            // other finish state.
            if (state == AnimationFinishState.Finished)
            {
                _animationHelper.PlayAnimation(StandAnimation, true);
            }
        });
        SetTimer(TimeSpan.FromSeconds(TriggerDelay), () =>
        {
            if (GameInfo.PlayerController.Pawn == null)
            {
                return;
            }
            // The sign of the controller's rotation.x picks the facing side; && binds tighter than
            // ||. A player at exactly the same x passes either test.
            if (
                Pawn.Controller.transform.rotation.x > 0 && 
                GameInfo.PlayerController.Pawn.transform.position.x >= Pawn.transform.position.x ||
                Pawn.Controller.transform.rotation.x < 0 && 
                GameInfo.PlayerController.Pawn.transform.position.x <= Pawn.transform.position.x
            )
            {
                // For example, with Distance 2, a pawn at x 5 and the player at x 6.5, the gap of
                // 1.5 counts as a hit if the y check also passes.
                if (Math.Abs(Pawn.transform.position.x - GameInfo.PlayerController.Pawn.transform.position.x) < AttackInfo.Distance && BasePawn.IsInYDistance(Pawn.transform.position.y, GameInfo.PlayerController.Pawn.transform.position.y))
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

    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }
    
    void OnDestroy()
    {
        EndPlay();
    }

    public override string OverrideAttackAnimation(BasePawn pawn, int triggerIndex)
    {
        return PlayerAttackAnimation;
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();
        _animationHelper = gameObject.AddComponent<AnimationHelper>();
        // The stand animation loops from startup.
        _animationHelper.PlayAnimation(StandAnimation, true);
    }

    public bool DeActivateOnStartup()
    {
        // Returning true marks this weapon to be deactivated at startup, unlike MustachWeapon.
        return true;
    }

    public void PowerDeActivate()
    {
    }

    public void PowerActivate()
    {
    }
}
