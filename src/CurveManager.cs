/*
 * Evaluates a piecewise linear path through an ordered point array, spreading a 0 to 1 parameter
 * evenly over its segments.
 */
using System.Linq;
using UnityEngine;

public class CurveManager
{
    public CurveManager(Vector3[] curvePoints)
    {
        CurvePoints = curvePoints;
    }

    public Vector3[] CurvePoints { get; private set; }

    public Vector3 GetValue(float normalValue)
    {
        if (CurvePoints == null || CurvePoints.Length == 0)
            return new Vector3();
        if (CurvePoints.Length == 1)
            return CurvePoints[0];
        // With 3 points, 0.75 gives index 1 and subNormalValue 0.5, the midpoint of points 1 and
        // 2. A value of 1 or more returns the last point.
        var index = (int)(normalValue * (CurvePoints.Length - 1));
        if (index >= CurvePoints.Length - 1)
        {
            return CurvePoints.Last();
        }
        var segmentCount = CurvePoints.Length - 1;
        var scale = 1f / segmentCount;
        var subNormalValue = (normalValue - index * scale) / scale;
        return CurvePoints[index] + ((CurvePoints[index + 1] - CurvePoints[index]) * subNormalValue);
    }
}
