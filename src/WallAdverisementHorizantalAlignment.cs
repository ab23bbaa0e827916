/// <summary>
/// Horizontal alignment of a wall advertisement: left, center or right.
/// </summary>
public enum WallAdverisementHorizantalAlignment
{
    Left, Center, Right
}
