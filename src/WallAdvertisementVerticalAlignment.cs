/// <summary>
/// Vertical alignment of a wall advertisement: top or bottom.
/// </summary>
public enum WallAdvertisementVerticalAlignment
{
    Top, Bottom
}
