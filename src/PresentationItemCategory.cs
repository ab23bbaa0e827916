/// <summary>
/// Enumerates presentation item categories, ending with Other and then PurchasedItems.
/// </summary>
public enum PresentationItemCategory
{
    Hat,
    Mustach,
    Sute,
    Pants,
    Other,
    PurchasedItems
}
