/*
 * AI pawn that turns on its first inventory before the base inventory setup, and passes Unity's
 * start, frame and destroy callbacks to the pawn lifecycle.
 */
using UnityEngine;

public class GLR2Pawn : BaseRegularAiPawn
{
	public override void InventoryInitialized()
    {
        InventoryManager.Inventories[0].Activate(true);
        base.InventoryInitialized();
    }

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
