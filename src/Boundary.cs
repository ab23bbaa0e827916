/*
 * Axis-aligned screen rectangle; containment includes the left and right edges but excludes bottom
 * and top.
 */
using UnityEngine;

public struct Boundary
{
    public float Bottom;

    public float Left;

    public float Right;

    public float Top;

    public bool IsInBoundary(Vector2 position)
    {
        return position.x >= Left && position.x <= Right && position.y > Bottom && position.y < Top;
    }
}
