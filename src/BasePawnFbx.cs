/*
 * Pawn that adds an animation helper looping the walk animation when play begins, and each tick
 * mirrors itself horizontally to face the direction of its horizontal velocity. Unity's Start,
 * Update and OnDestroy hooks drive BeginPlay, InternalTick and EndPlay.
 */
using UnityEngine;

/// <summary>
/// This Class Represents a BasePawn with FBX sqeletal animations
/// </summary>
public class BasePawnFbx : Pawn
{
    private bool _walking;

    protected override void BeginPlay()
    {
        base.BeginPlay();

        var animHelper = gameObject.AddComponent<AnimationHelper>();
        animHelper.PlayAnimation("walk", true);
    }

    protected override void Tick()
    {
        base.Tick();

        // At zero x velocity neither branch runs, so the last facing is kept.
        if (Velocity.x > 0)
        {
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        }
        else if (Velocity.x < 0)
        {
            transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        }
    }

    protected override bool DestroyControllerOnDie()
    {
        return false;
    }

    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
        EndPlay();
    }
}
