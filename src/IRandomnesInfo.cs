/// <summary>
/// Weight of an entry in PseudoRandom.Random: ChancePick is its pick weight, ChanceOfRemove the
/// chance it leaves the pool once picked.
/// </summary>
public interface IRandomnesInfo
{
    float ChancePick { get; }

    float ChanceOfRemove { get; }
}
