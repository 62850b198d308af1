/*
 * Keeps boxes in this transform's local space and tests or clamps world positions against their
 * union. Each box is converted to world space on every query, so moving or scaling the object
 * moves the boxes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoundingBoxGroup : MonoBehaviour
{
    public List<Bounds> m_BoundsGroup;

    public bool Contains(Vector3 pos)
    {
        for(int i=0;i<m_BoundsGroup.Count;i++)
        {
            Bounds bounds = GetWorldBounds(m_BoundsGroup[i]);
            if(bounds.Contains(pos))
            {
                return true;
            }
        }
        return false;
    }

    public Vector3 ClosestPoint(Vector3 pos)
    {
        if(Contains(pos))
        {
            // A point inside any box comes back unchanged; otherwise the nearest surface point
            // over all boxes is returned, and an empty list returns pos.
            return pos;
        }
        float dis = float.MaxValue;
        Vector3 retPoint = pos;
        for (int i = 0; i < m_BoundsGroup.Count; i++)
        {
            Bounds bounds = GetWorldBounds(m_BoundsGroup[i]);
            Vector3 point = bounds.ClosestPoint(pos);
            float tmpDis = Vector3.Distance(point, pos);
            if (tmpDis < dis)
            {
                dis = tmpDis;
                retPoint = point;
            }
        }
        return retPoint;
    }

    void OnDrawGizmosSelected()
    {
        if (m_BoundsGroup != null)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < m_BoundsGroup.Count; i++)
            {
                Bounds bounds = GetWorldBounds(m_BoundsGroup[i]);
                Gizmos.DrawWireCube(bounds.center, bounds.size);
            }
        }
    }

    Bounds GetWorldBounds(Bounds localBounds)
    {
        Vector3 center = transform.TransformPoint(localBounds.center);
        Vector3 size = transform.TransformVector(localBounds.size);
        // Negative scale flips size components, so absolute values keep the size positive: size
        // (1,1,1) under scale (-2,1,1) becomes (2,1,1).
        size.x = Mathf.Abs(size.x);
        size.y = Mathf.Abs(size.y);
        size.z = Mathf.Abs(size.z);
        return new Bounds(center, size);
    }
}
