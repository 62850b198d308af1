/*
 * Axis-aligned box kept as explicit Min and Max corners. It is grown point by point and converts
 * to Unity's center-and-size Bounds. Call Clear before the first Encapsulate so that the first
 * point sets both corners.
 */
using UnityEngine;

public struct AABB
{
    public Vector3 Min;
    public Vector3 Max;

    public void Clear()
    {
        // Min at +MaxValue and Max at -MaxValue leave the box inverted on every axis, so the first
        // point passed to Encapsulate becomes both corners.
        Min = Vector3.one * float.MaxValue;
        Max = Vector3.one * float.MinValue;
    }

    public bool isValid
    {
        get { return MathUtility.All(Max - Min); }
    }

    public void Encapsulate(Vector3 point)
    {
        Min = Vector3.Min(point, Min);
        Max = Vector3.Max(point, Max);
    }

    public bool Contains(Vector3 point)
    {
        return Min.x <= point.x && Min.y <= point.y && Min.z <= point.z
            && point.x <= Max.x && point.y <= Max.y && point.z <= Max.z;
    }

    public bool Intersect(Bounds bounds)
    {
        Vector3 ext = bounds.extents;
        // Grows this box by the other box's half-size and tests the other box's center against it,
        // which gives an overlap test; touching faces count as intersecting.
        Vector3 min = this.Min - ext;
        Vector3 max = this.Max + ext;
        Vector3 p = bounds.center;
        return min.x <= p.x && min.y <= p.y && min.z <= p.z
            && p.x <= max.x && p.y <= max.y && p.z <= max.z;
    }

    public void Enlarge(float value)
    {
        Enlarge(Vector3.one * value);
    }

    public void Enlarge(Vector3 value)
    {
        Min -= value;
        Max += value;
    }

    public static implicit operator Bounds(AABB aabb)
    {
        // Example: Min (0,0,0) and Max (2,4,6) give center (1,2,3) and size (2,4,6).
        Vector3 c = (aabb.Min + aabb.Max) * 0.5f;
        Vector3 s = aabb.Max - aabb.Min;
        return new Bounds(c, s);
    }
}
