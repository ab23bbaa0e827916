/*
 * Vertical place where an impact lands: up, middle or down.
 */
namespace Info
{
    public enum ImpactPosition
    {
        Up, Middle, Down
    }
}
