/*
 * Profile categories: none, or one of four named categories.
 */
namespace Info
{
    public enum ProfileCategory
    {
        None, Hat, Mustach, Sute, Pants
    }
}
