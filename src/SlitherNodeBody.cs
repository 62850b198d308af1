/*
 * Builds the SlitherBody meshes as quads, one set per displayed point. First it fills per-point
 * skin and glow tile indices from the skin table. Then, for each point inside the padded viewport,
 * it adds a shadow quad and a skin quad to the body mesh, plus a glow quad to the glow mesh when
 * the pulse is positive. Vertex z carries opacity data, not depth: skin quads pack a light level
 * into the integer part. Quads go from tail to head, and a final pass reorders neighbouring body
 * quads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SlitherNodeBody : SlitherBody {
    /// <summary>
    /// Used only as the initial list capacity; the lists can grow past it.
    /// </summary>
    const int MAX_VERTEX_COUNT = 500;

    int m_EyelidSkin = 0;
    List<Vector3> m_BodyVertices = new List<Vector3>(MAX_VERTEX_COUNT);
    List<Vector3> m_GlowVertices = new List<Vector3>(MAX_VERTEX_COUNT);
    List<Vector2> m_BodyUVs = new List<Vector2>(MAX_VERTEX_COUNT);
    List<Vector2> m_GlowUVs = new List<Vector2>(MAX_VERTEX_COUNT);
    List<int> m_BodyIndices = new List<int>(MAX_VERTEX_COUNT);
    List<int> m_GlowIndices = new List<int>(MAX_VERTEX_COUNT);
    /// <summary>
    /// Static, so UV corners are shared by every instance. One dictionary per texture type.
    /// </summary>
    static Dictionary<int, Vector2[]>[] m_CacheUVs;
    List<int> m_Skins = new List<int>(MAX_VERTEX_COUNT);
    List<int> m_Glows = new List<int>(MAX_VERTEX_COUNT);
    bool m_Eyelid = false;

    /// <summary>
    /// Cycles through indices, repeating each index nodes[index] times. For example, {2,1} yields
    /// 0,0,1,0,0,1.
    /// </summary>
    struct CountArray {
        public void Begin(int[] nodes) {
            m_Nodes = nodes;
            m_Cur = 0;
            m_Count = 0;
        }

        public int Next() {
            if (m_Count >= m_Nodes[m_Cur]) {
                m_Cur = (m_Cur + 1) % m_Nodes.Length;
                m_Count = 0;
            }
            m_Count++;
            return m_Cur;
        }

        int m_Cur;
        int m_Count;
        int[] m_Nodes;
    }


    // Unity

    protected override void UpdateMeshes(Mesh bodyMesh, Mesh glowMesh) {
        // Skin arrays must be rebuilt first, because the geometry loop reads m_Skins[i] and
        // m_Glows[i] for each point.
        UpdateSkinArray();
        UpdateMeshes();
        SetMesh(bodyMesh, m_BodyVertices, m_BodyUVs, m_BodyIndices);
        SetMesh(glowMesh, m_GlowVertices, m_GlowUVs, m_GlowIndices);
    }

    void SetMesh(Mesh mesh, List<Vector3> vertices, List<Vector2> uvs, List<int> indices) {
        // Clearing first keeps old triangle indices from pointing past a shorter new vertex list.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(indices, 0);
    }

    // Main mesh updating
    void UpdateMeshes() {
        m_BodyVertices.Clear();
        m_BodyUVs.Clear();
        m_BodyIndices.Clear();

        m_GlowVertices.Clear();
        m_GlowUVs.Clear();
        m_GlowIndices.Clear();

        // Points become quad
        AABB aabb = PlayerCamera.Inst.m_ViewportBounds;
        float halfSize = 0.5f * MeshScale;
        List<Vector2> body = RenderPoints;
        // Kept below 1 so opacity stays the fractional part after PackLight adds an integer light
        // level.
        float initOpacity = Mathf.Clamp(m_Opacity, 0f, 0.999f);
        float shadowDist = (1f + m_ShadowWidth) * halfSize;
        float shadowOpacity = initOpacity * Mathf.Clamp01(m_ShadowOpacity);
        Vector2[] shadowUV = AcquireCacheUVs(GameSettings.TexType.Skin, m_EyelidSkin);
        float glowDist = (1f + m_GlowWidth) * halfSize;
        float glowOpacity = m_Opacity * m_GlowOpacity;
        // With an eyelid skin the head point is skipped, so only the sprite shows there.
        int start = m_Eyelid ? 1 : 0; // if has eyelid then don't display head img
        aabb.Enlarge(glowDist);
        for (int i = body.Count - 1; i >= start; i--) {
            Vector2 p = body[i];
            if (aabb.Contains(p) == false) {
                continue;
            }

            // Corners
            Vector2 dir;
            // The head has no predecessor, so it uses the head's down axis. This matches the
            // tail-pointing direction of the other points.
            if (i == 0) {
                dir = -m_Head.up;
            }
            else {
                dir = (body[i] - body[i - 1]).normalized;
            }

            // For dir (dx, dy) this is (dy, -dx), a perpendicular in the xy plane.
            Vector2 normal = Vector3.Cross(Vector3.back, dir).normalized;
            // c0 and c1 lie toward the tail and c2 and c3 toward the head, so the skin quad
            // follows the body. The shadow quad below stays axis-aligned.
            Vector2 c0 = body[i] + normal * halfSize + dir * halfSize;
            Vector2 c1 = body[i] - normal * halfSize + dir * halfSize;
            Vector2 c2 = body[i] + normal * halfSize - dir * halfSize;
            Vector2 c3 = body[i] - normal * halfSize - dir * halfSize;

            // Static light
            int index = m_BodyVertices.Count;
            // Distance along the body. For example, i=4, interval 0.25 and scale 2 give 2.
            float param = i * m_DensityInterval * MeshScale;

            // Vertices
            m_BodyVertices.Add(new Vector3(p.x + shadowDist, p.y + shadowDist, shadowOpacity));
            m_BodyVertices.Add(new Vector3(p.x - shadowDist, p.y + shadowDist, shadowOpacity));
            m_BodyVertices.Add(new Vector3(p.x + shadowDist, p.y - shadowDist, shadowOpacity));
            m_BodyVertices.Add(new Vector3(p.x - shadowDist, p.y - shadowDist, shadowOpacity));

            m_BodyUVs.AddRange(shadowUV);

            // Indices
            AddTriangle(m_BodyIndices, index);
            // Tail-side corners take the light one MeshScale further along than the head-side
            // corners.
            float overlayOpacity0 = PackLight(m_LightParams, param + MeshScale, initOpacity);
            float overlayOpacity1 = PackLight(m_LightParams, param, initOpacity);
            m_BodyVertices.Add(MathUtility.ExpandZ(c0, overlayOpacity0));
            m_BodyVertices.Add(MathUtility.ExpandZ(c1, overlayOpacity0));
            m_BodyVertices.Add(MathUtility.ExpandZ(c2, overlayOpacity1));
            m_BodyVertices.Add(MathUtility.ExpandZ(c3, overlayOpacity1));

            m_BodyUVs.AddRange(AcquireCacheUVs(GameSettings.TexType.Skin, m_Skins[i]));
            AddTriangle(m_BodyIndices, index + 4);

            if (glowOpacity <= 0f) {
                continue;
            }
            // pulse = glowOpacity * (sin(param * x - y * time) * z + w), a wave that travels along
            // the body. Points where it is ≤ 0 get no glow quad.
            float phase = -m_GlowParams.y * Time.time;
            float pulse = glowOpacity * (Mathf.Sin(param * m_GlowParams.x + phase) * m_GlowParams.z + m_GlowParams.w);
            if (pulse <= 0f) {
                continue;
            }
            int glowIndex = m_GlowVertices.Count;

            // Corners
            c0 = body[i] + normal * glowDist + dir * glowDist;
            c1 = body[i] - normal * glowDist + dir * glowDist;
            c2 = body[i] + normal * glowDist - dir * glowDist;
            c3 = body[i] - normal * glowDist - dir * glowDist;

            m_GlowVertices.Add(MathUtility.ExpandZ(c0, pulse));
            m_GlowVertices.Add(MathUtility.ExpandZ(c1, pulse));
            m_GlowVertices.Add(MathUtility.ExpandZ(c2, pulse));
            m_GlowVertices.Add(MathUtility.ExpandZ(c3, pulse));

            m_GlowUVs.AddRange(AcquireCacheUVs(GameSettings.TexType.Glow, m_Glows[i]));

            AddTriangle(m_GlowIndices, glowIndex);
        }

        // Each point adds exactly two body quads, so quad 2k is shadow and 2k+1 is skin for the
        // k-th drawn point.
        OrderShadowQuad(m_BodyIndices, 1);
    }

    void UpdateSkinArray() {
        m_Skins.Clear();
        m_Glows.Clear();
        List<Vector2> body = RenderPoints;
        SkinInfo skin = LocalResources.SkinTable.Find(m_SkinID);
        // Without a skin entry, every point uses tile 0. The eyelid fields keep their earlier
        // values.
        if (skin == null) {
            IEnumerable<int> zeroArray = Enumerable.Repeat(0, body.Count);
            m_Skins.AddRange(zeroArray);
            m_Glows.AddRange(zeroArray);
        }
        else {
            CountArray skinArray = new CountArray();
            CountArray glowArray = new CountArray();
            m_EyelidSkin = skin.ShadowIndex;
            m_Eyelid = !string.IsNullOrEmpty(skin.HeadSpritePath);
            skinArray.Begin(skin.SkinCountArray);
            glowArray.Begin(skin.GlowCountArray);
            // The glow pattern advances on every point, but the skin pattern only on points
            // without a head or tail override. For example, counts {2,1} with both overrides on
            // five points give head, tile[0], tile[0], tile[1], tail.
            for (int i = 0; i < body.Count; i++) {
                int glowIndex = skin.GlowIndexArray[glowArray.Next()];
                int skinID = 0;
                if (skin.HeadIndex >= 0 && i == 0) {
                    skinID = skin.HeadIndex;
                }
                else if (m_Eyelid && i == 0) {
                    skinID = 0;
                }
                else if (skin.TailIndex >= 0 && i == body.Count - 1) {
                    skinID = skin.TailIndex;
                }
                else {
                    skinID = skin.SkinIndexArray[skinArray.Next()];
                }
                m_Skins.Add(skinID);
                m_Glows.Add(glowIndex);
            }
        }
    }

    Vector2[] AcquireCacheUVs(GameSettings.TexType texType, int texIndex) {
        // Created on first use. Entries are computed once per index and never replaced.
        if (m_CacheUVs == null) {
            m_CacheUVs = new Dictionary<int, Vector2[]>[2];
            m_CacheUVs[(int)GameSettings.TexType.Skin] = new Dictionary<int, Vector2[]>();
            m_CacheUVs[(int)GameSettings.TexType.Glow] = new Dictionary<int, Vector2[]>();
        }

        Dictionary<int, Vector2[]> cache = m_CacheUVs[(int)texType];
        if (!cache.ContainsKey(texIndex)) {
            Vector2[] uvs = new Vector2[4];
            // The corner order (1,1), (0,1), (1,0), (0,0) matches the c0 to c3 vertex order of
            // every quad.
            uvs[0] = GameSettings.Inst.TransformUV(texType, texIndex, new Vector2(1f, 1f));
            uvs[1] = GameSettings.Inst.TransformUV(texType, texIndex, new Vector2(0f, 1f));
            uvs[2] = GameSettings.Inst.TransformUV(texType, texIndex, new Vector2(1f, 0f));
            uvs[3] = GameSettings.Inst.TransformUV(texType, texIndex, new Vector2(0f, 0f));
            cache.Add(texIndex, uvs);
        }
        return cache[texIndex];
    }

    float PackLight(Vector3 lightParams, float param, float initOpacity) {
        // r stays in [0, 2y]. For example, y = 0.2 with sin = 1 gives r = 0.4, and with opacity
        // 0.5 the result is 40.5.
        float r = Mathf.Clamp01(Mathf.Sin(param * lightParams.x + lightParams.z) * lightParams.y + lightParams.y);
        return Mathf.Floor(r * 100f) + initOpacity;
    }

    void AddTriangle(List<int> indices, int index) {
        // Two triangles, (0,2,1) and (1,2,3), over four vertices. SwapQuad relies on these six
        // indices per quad.
        indices.Add(0 + index);
        indices.Add(2 + index);
        indices.Add(1 + index);
        indices.Add(1 + index);
        indices.Add(2 + index);
        indices.Add(3 + index);
    }

    void OrderShadowQuad(List<int> indices, int validateDepth) {
        // With depth 1, swaps quads 1↔2, 3↔4 and so on. For example, S0,K0,S1,K1,S2,K2 becomes
        // S0,S1,K0,S2,K1,K2.
        int worstCaseResult = indices.Count / 6;
        for (int validate = 0; validate < validateDepth; validate++) {
            for (int i = validate + 1; i < worstCaseResult - 1 - validate; i += 2) {
                SwapQuad(indices, i, i + 1);
            }
        }
    }

    void SwapQuad(List<int> indices, int a, int b) {
        // Quad numbers become offsets into the index list, six entries each.
        a *= 6;
        b *= 6;
        MathUtility.ListSwap(indices, a, b);
        MathUtility.ListSwap(indices, a + 1, b + 1);
        MathUtility.ListSwap(indices, a + 2, b + 2);
        MathUtility.ListSwap(indices, a + 3, b + 3);
        MathUtility.ListSwap(indices, a + 4, b + 4);
        MathUtility.ListSwap(indices, a + 5, b + 5);
    }
}
