/// <summary>
/// Ooch power mode: Kerim plays the Ooch start and end animations, then the base finalize hits every enemy and the
/// boss. The Unity messages come from the generic base.
/// </summary>
public class OochPowerAction : BasePowerAction<Info.OochPurchasableItem, Info.OochPurchasableItemLevelInfo>
{
    public OochPowerAction()
    {
        PowerActionType = PowerActionType.Custom;
        InActiveWeapons = true;
    }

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
