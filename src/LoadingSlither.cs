/*
 * Builds a strip mesh along the shape given by the ShapeSampler and fills it through the
 * material's _Fill property as progress rises. Once progress reaches 1, it fades in a light
 * sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(ShapeSampler))]
public class LoadingSlither : MonoBehaviour {

    public float m_Width = 0.5f;
    public float m_LightFade = 0.3f;

    public SpriteRenderer m_Light;

    Material m_Material;
    float m_Progress;

    void Awake()
    {
        Mesh mesh = new Mesh();
        ShapeSampler sampler = GetComponent<ShapeSampler>();
        MeshFilter filter = GetComponent<MeshFilter>();

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uv0 = new List<Vector2>();
        List<int> indices = new List<int>();

        MeshUtility.SampleStripMesh(sampler, m_Width, verts, uv0, indices);

        mesh.SetVertices(verts);
        mesh.SetUVs(0, uv0);
        mesh.SetTriangles(indices, 0);

        mesh.name = name;
        filter.mesh = mesh;

        // Reading .material gives this renderer its own material instance, so changes to _Fill
        // affect only this object.
        m_Material = GetComponent<MeshRenderer>().material;

        m_Light.gameObject.SetActive(false);
        // The light starts hidden and fully transparent, so the later fade runs from alpha 0 to 1.
        m_Light.color = new Color(1, 1, 1, 0);
    }

    public void SetProgress(float progress)
    {
        m_Progress = progress;
        // _Fill runs opposite to progress: 0.25 sets 0.75, and any result outside 0 to 1 is
        // clamped.
        m_Material.SetFloat("_Fill", Mathf.Clamp01(1-progress));

        if (progress >= 1)
        {
            // Every call with progress at or above 1 starts another fade of m_LightFade seconds.
            m_Light.gameObject.SetActive(true);
            m_Light.DOFade(1, m_LightFade);
        }
    }

    public float GetProgress()
    {
        // Returns the stored value unclamped; LoadingUI polls it.
        return m_Progress;
    }
}
