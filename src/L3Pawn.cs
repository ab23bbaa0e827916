/*
 * Regular AI pawn that passes Unity's start, update and destroy callbacks to its lifecycle.
 */
using UnityEngine;

public class L3Pawn : BaseRegularAiPawn {


    void Start()
    {
        BeginPlay();
    }
	
	void Update ()
    {
	    InternalTick();
	}
	
	void OnDestroy()
	{
        EndPlay();
	}
}
