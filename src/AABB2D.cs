/*
 * Two-dimensional counterpart of AABB with Vector2 corners; its Intersect and its Bounds
 * conversion work in the XY plane only.
 */
using UnityEngine;

public struct AABB2D
{
    public Vector2 Min;
    public Vector2 Max;

    public void Clear()
    {
        Min = Vector2.one * float.MaxValue;
        Max = Vector2.one * float.MinValue;
    }

    public bool isValid
    {
        get { return MathUtility.All(Max - Min); }
    }

    public void Encapsulate(Vector2 point)
    {
        Min = Vector2.Min(point, Min);
        Max = Vector2.Max(point, Max);
    }

    public bool Contains(Vector2 point)
    {
        return Min.x <= point.x && Min.y <= point.y
            && point.x <= Max.x && point.y <= Max.y;
    }

    public bool Intersect(Bounds bounds)
    {
        // The Vector3 extents convert to Vector2, dropping z, and only the x and y of the center
        // are compared, so depth never affects the result.
        Vector2 ext = bounds.extents;
        Vector2 min = this.Min - ext;
        Vector2 max = this.Max + ext;
        Vector3 p = bounds.center;
        return min.x <= p.x && min.y <= p.y
            && p.x <= max.x && p.y <= max.y;
    }

    public void Enlarge(float value)
    {
        Enlarge(Vector2.one * value);
    }

    public void Enlarge(Vector2 value)
    {
        Min -= value;
        Max += value;
    }

    public static implicit operator Bounds(AABB2D aabb)
    {
        // The Vector2 center and size widen to Vector3 with z = 0, so the Bounds is flat: Min
        // (0,0) and Max (4,2) give center (2,1,0) and size (4,2,0).
        Vector2 c = (aabb.Min + aabb.Max) * 0.5f;
        Vector2 s = aabb.Max - aabb.Min;
        return new Bounds(c, s);
    }
}
