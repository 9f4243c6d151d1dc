using UnityEngine;

/// <summary>
/// Geometry of the handwriting strokes: the points along a stroke's Bezier path, the direction from one
/// path point to the next, and whether a touch lies ahead of the current point along the path.
/// </summary>
public static class LineMoveTool
{
    /// <summary>
    /// The points of curveCount cubic Bezier curves joined end to end (control points 3c..3c+3 of posArray
    /// for curve c, so 3 * curveCount + 1 of them): the start point, then pointNum points per curve evenly
    /// in t, each moved by offset.
    /// </summary>
    public static Vector3[] GetPathList(Vector3[] posArray, Vector3 offset, int curveCount, int pointNum)
    {
        Vector3[] path = new Vector3[curveCount * pointNum + 1];
        path[0] = posArray[0] + offset;
        for (int c = 0; c < curveCount; c++)
        {
            for (int i = 1; i <= pointNum; i++)
            {
                float t = i / (float)pointNum;
                float u = 1 - t;
                path[c * pointNum + i] = u * u * u * posArray[3 * c] + 3 * u * u * t * posArray[3 * c + 1]
                    + 3 * u * t * t * posArray[3 * c + 2] + t * t * t * posArray[3 * c + 3] + offset;
            }
        }
        return path;
    }

    /// <summary>The angle in degrees (counter-clockwise from the x axis) of the direction from "from" to "to".</summary>
    public static float GetVector(Vector3 to, Vector3 from)
    {
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Whether the touch lies ahead of the path point: the angle between back (the point minus the next
    /// point) and the way from the touch to the point is at most maxAngle, in the x-y plane. A touch on the
    /// point, or a point with no next one, counts as ahead.
    /// </summary>
    public static bool VectorAngle(Vector3 back, Vector2 point, Vector3 touch, float maxAngle)
    {
        Vector3 touchToPoint = new Vector3(point.x - touch.x, point.y - touch.y, 0);
        return Vector3.Angle(new Vector3(back.x, back.y, 0), touchToPoint) <= maxAngle;
    }
}
