/*
 * Attribute kinds: none, a duration, or a reversed duration.
 */
namespace Info
{
    public enum AttributeType
    {
        None, Duration, ReverseDuration
    }
}
