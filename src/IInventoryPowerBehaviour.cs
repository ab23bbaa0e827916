/// <summary>
/// Lets an enemy inventory choose how a power action switches it off and back on.
/// </summary>
public interface IInventoryPowerBehaviour
{
    bool DeActivateOnStartup();

    void PowerDeActivate();

    void PowerActivate();
}
