using System;
using UnityEngine;

/// <summary>
/// Base class for Power Modes (Like Rock Slide in Shootting Bonus)
/// </summary>
public abstract class BasePowerAction : Actor
{
    public bool IsInitialized { get; set; }

    /// <summary>
    /// Gets Purchasable information for this PowerAction
    /// </summary>
    public abstract Info.PowerModePurchasableItem PurchasableInfo { get; }

    /// <summary>
    /// Bring Information for the current Level Index for this PowerAction
    /// </summary>
    public abstract Info.PowerModePurchasableLevelInfo PowerModePurchasableLevelInfo { get; }

    /// <summary>
    /// Execute this power action
    /// </summary>
    /// <returns>Spawned PowerAction</returns>
    public static BasePowerAction ExecutePowerAction(Type powerActionType)
    {
        // A new GameObject named after the type hosts the power action component; the type must
        // derive from BasePowerAction.
        var powerActionGameObject = new GameObject(powerActionType.Name);

        var powerAction = (BasePowerAction) powerActionGameObject.AddComponent(powerActionType);

        ((BaseGameInfo) powerAction.GameInfo).PowerModeCoolDown = 0;

        ((BaseGameInfo) powerAction.GameInfo).GameAchievementManager.PowerModeTriggered(powerAction.PurchasableInfo.GetName());

        // Every controller that has a pawn runs the power mode; the cast assumes every possessed
        // pawn is a BasePawn.
        foreach (var controller in FindObjectsOfType<Controller>())
        {
            if (controller.Pawn != null)
            {
                var pawn = (BasePawn) controller.Pawn;
                pawn.RunPowerMode(powerAction);
            }
        }

        return powerAction;
    }

    /// <summary>
    /// Calculate Where the camera position should be regarding of this PowerAction
    /// </summary>
    public abstract Vector3 CalculateCameraPosition(Vector3 currentPosition);
}
