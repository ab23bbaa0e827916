using UnityEngine;

/// <summary>
/// Enemy pawn that only passes the Unity lifecycle on to the base pawn.
/// </summary>
public class L1Pawn : BaseRegularAiPawn
{
    // Use this for initialization
    void Start()
    {
        BeginPlay();
    }

    // Update is called once per frame
    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }
}
