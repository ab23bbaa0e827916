/// <summary>
/// Regular AI pawn that runs the lifecycle from Unity's callbacks and activates inventory slot 0
/// once its inventory is set up.
/// </summary>
public class GLR1Pawn : BaseRegularAiPawn
{
    public override void InventoryInitialized()
    {
        InventoryManager.Inventories[0].Activate(true);
        base.InventoryInitialized();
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
}
