/*
 * Boss pawn that runs the shared pawn lifecycle from Unity's Start, Update and OnDestroy, destroys
 * its controller on death and tells the player pawn about the death.
 */
using UnityEngine;

public class BaseBossPawn : BaseAiPawn
{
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

    protected override bool DestroyControllerOnDie()
    {
        return true;
    }

    protected override void StateChanged(State oldState, State newState, StateMachine stateMachine)
    {
        // The player pawn is notified only on entering "Dying", and only while a player pawn
        // exists.
        if (newState.Name == "Dying" && GameInfo.PlayerController.Pawn != null)
        {
            GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().BossDied(Controller.Cast<AiController>());
        }
        base.StateChanged(oldState, newState, stateMachine);
    }
}
