/*
 * Whether a definition is made automatically or by hand.
 */
namespace Info
{
    public enum DefinitionType
    {
        Automatic,
        Manual
    }
}
