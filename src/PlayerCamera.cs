/*
 * Recomputes the camera's 2D world bounding box each Update and exposes the cached box, so readers
 * see the value from the latest Update.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera Inst;

    Camera cameraCache;
    AABB cameraWorldAABBCache;

    void Awake()
    {
        Inst = this;
        cameraCache = GetComponent<Camera>();
    }

    void Update()
    {
        cameraWorldAABBCache = MathUtility.Camra2DWorldAABB(cameraCache);
    }

    public AABB m_ViewportBounds { get { return cameraWorldAABBCache; } }
}
