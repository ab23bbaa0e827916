public class OochPowerAction : BasePowerAction<Info.OochPurchasableItem, Info.OochPurchasableItemLevelInfo>
{
    public OochPowerAction()
    {
        PowerActionType = PowerActionType.Custom;
        InActiveWeapons = true;
    }

    #region Unity Methods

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

    #endregion

    protected override void BeginPlay()
    {
        base.BeginPlay();

        KerimPawn playerPawn = ((KerimPawn)GameInfo.PlayerController.Pawn);

        // Only the finish callbacks are given, so the power ends only if both animations complete.
        playerPawn.PlayAnimation(Info.OochStartKerimAnimationName, false)
            .Then(finishState => playerPawn.PlayAnimation(Info.OochEndKerimAnimationName, false)
                .Then(state => FinalizePowerAction()));
    }
}
