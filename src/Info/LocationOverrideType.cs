/*
 * How much of a location is overridden: nothing, assets only, or all.
 */
namespace Info
{
    public enum LocationOverrideType
    {
        None, Asset, All
    }
}
