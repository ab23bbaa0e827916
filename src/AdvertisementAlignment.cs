/*
 * Converts the two wall-ad alignment enums into the lowercase strings the Java banner plugin
 * expects. It also defines the four-sided integer margin that is sent along with them.
 */
using System;
using UnityEngine;

public static class AdvertisementAlignmentExtenstions
{
    public static string ToJavaString(this WallAdvertisementVerticalAlignment alignment)
    {
        switch (alignment)
        {
            case WallAdvertisementVerticalAlignment.Top:
                return "top";
            case WallAdvertisementVerticalAlignment.Bottom:
                return "bottom";
        }
        // Reached only for a value outside the named members, such as an integer cast to the enum;
        // the horizontal overload below behaves the same way.
        throw new ArgumentOutOfRangeException("alignment", alignment, null);
    }

    public static string ToJavaString(this WallAdverisementHorizantalAlignment alignment)
    {
        switch (alignment)
        {
            case WallAdverisementHorizantalAlignment.Left:
                return "left";
            case WallAdverisementHorizantalAlignment.Center:
                return "center";
            case WallAdverisementHorizantalAlignment.Right:
                return "right";
        }
        throw new ArgumentOutOfRangeException("alignment", alignment, null);
    }
}

/// <summary>
/// Each field defaults to zero, and the plugin receives them in the order left, top, right, bottom.
/// </summary>
[Serializable]
public class Margin
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
