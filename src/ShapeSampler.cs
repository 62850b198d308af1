using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path drawn in the object's local space: the polyline through m_Points, resampled every
/// m_Interval units (0 or less gives the control points themselves). Sample returns local
/// points, first and last control points included; bean spawning reads them as offsets or as
/// world positions, and LoadingSlither as mesh vertices.
/// </summary>
public class ShapeSampler : MonoBehaviour
{
    public List<Vector3> m_Points = new List<Vector3>();
    public float m_Interval = 0.5f;

    public List<Vector3> Sample()
    {
        List<Vector3> result = new List<Vector3>();
        if (m_Points.Count == 0)
            return result;

        result.Add(m_Points[0]);
        if (m_Interval <= 0f)
        {
            for (int i = 1; i < m_Points.Count; i++)
                result.Add(m_Points[i]);
            return result;
        }

        // Distance still to walk before the next sample, carried across segments.
        float toNext = m_Interval;
        for (int i = 1; i < m_Points.Count; i++)
        {
            Vector3 a = m_Points[i - 1];
            Vector3 b = m_Points[i];
            float len = Vector3.Distance(a, b);
            float pos = toNext;
            while (pos < len)
            {
                result.Add(a + (b - a) * (pos / len));
                pos += m_Interval;
            }
            toNext = pos - len;
        }

        // The end point closes the path unless a sample already sits on it.
        Vector3 last = m_Points[m_Points.Count - 1];
        if (Vector3.Distance(result[result.Count - 1], last) > m_Interval * 0.01f)
            result.Add(last);
        return result;
    }
}
