/// <summary>
/// A hit passed to Actor.ApplyDamage: how much, which controller caused it and with what.
/// </summary>
public class DamageInfo
{
    public virtual float Amount { get; set; }

    public Controller CauseBy { get; set; }

    public Actor CauseWith { get; set; }
}
