namespace Stat
{
    /// <summary>
    /// Marks a persisted statistic; StatService finds every implementation by reflection.
    /// </summary>
    public interface IStat
    {
    }
}
