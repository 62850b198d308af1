// Engine stand-in: Camera (nothing is drawn; orthographic/perspective point conversions are real math).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        public Camera() { s_All.Add(this); }

        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        float m_Aspect = -1f;

        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                foreach (var c in s_All)
                    if (c.enabled && Life.Alive(c) && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect
        {
            get { return m_Aspect > 0 ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
            set { m_Aspect = value; }
        }

        /// <summary>
        /// Nothing is rendered, and targetTexture is left untouched, where Unity draws the camera's
        /// view into it.
        /// </summary>
        public void Render() { }

        public void CopyFrom(Camera other)
        {
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth;
            clearFlags = other.clearFlags; cullingMask = other.cullingMask;
            targetTexture = other.targetTexture; m_Aspect = other.m_Aspect;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        // Half extents of the view at distance z along forward.
        void Half(float z, out float hw, out float hh)
        {
            hh = orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * System.Math.PI / 360);
            hw = hh * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var t = transform; Vector3 d = p - t.position;
            float z = Dot(d, t.forward), hw, hh; Half(z, out hw, out hh);
            if (hw == 0 || hh == 0) return new Vector3(0.5f, 0.5f, z);
            return new Vector3(Dot(d, t.right) / (2 * hw) + 0.5f, Dot(d, t.up) / (2 * hh) + 0.5f, z);
        }
    }
}
