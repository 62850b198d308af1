using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime mesh builders.
/// </summary>
public static class MeshUtility
{
    /// <summary>
    /// Appends a flat strip of the given width along the sampler's points (in the xy plane of the
    /// sampler's local space): two vertices per point, u running 0 to 1 along the strip by
    /// distance and v 0 on one edge and 1 on the other, two triangles per segment.
    /// </summary>
    public static void SampleStripMesh(ShapeSampler sampler, float width, List<Vector3> verts, List<Vector2> uv0, List<int> indices)
    {
        List<Vector3> points = sampler.Sample();
        int count = points.Count;
        if (count < 2)
            return;

        float total = 0f;
        for (int i = 1; i < count; i++)
            total += Vector3.Distance(points[i - 1], points[i]);

        int baseIndex = verts.Count;
        float half = width * 0.5f;
        float dist = 0f;
        for (int i = 0; i < count; i++)
        {
            if (i > 0)
                dist += Vector3.Distance(points[i - 1], points[i]);
            // Direction from the neighbours, so corners bend evenly.
            Vector3 dir = points[Mathf.Min(i + 1, count - 1)] - points[Mathf.Max(i - 1, 0)];
            Vector3 normal = Vector3.Cross(Vector3.back, dir).normalized;
            float u = total > 0f ? dist / total : 0f;

            verts.Add(points[i] + normal * half);
            verts.Add(points[i] - normal * half);
            uv0.Add(new Vector2(u, 1f));
            uv0.Add(new Vector2(u, 0f));

            if (i > 0)
            {
                int v = baseIndex + (i - 1) * 2;
                // Clockwise as seen by a camera looking down +z.
                indices.Add(v);
                indices.Add(v + 1);
                indices.Add(v + 2);
                indices.Add(v + 1);
                indices.Add(v + 3);
                indices.Add(v + 2);
            }
        }
    }
}
