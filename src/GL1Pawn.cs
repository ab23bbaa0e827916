/*
 * Regular AI pawn that only runs the lifecycle from Unity's callbacks.
 */
using UnityEngine;

public class GL1Pawn : BaseRegularAiPawn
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
}
