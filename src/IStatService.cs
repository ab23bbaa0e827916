/*
 * Gets, updates and saves stats keyed by their IStat type.
 */
using Stat;

public interface IStatService
{
    T GetStat<T>() where T : IStat;
    void UpdateStat<T>(T stat) where T : IStat;
    void SaveStats();
}
