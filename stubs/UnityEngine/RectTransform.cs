// Engine stand-in: RectTransform. anchoredPosition is the local position relative to the anchor reference point
// in the parent rect; rect size = sizeDelta + parent size * (anchorMax - anchorMin).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f);

        RectTransform ParentRect { get { return parent as RectTransform; } }

        Vector2 ParentSize { get { var p = ParentRect; return p != null ? p.rect.size : new Vector2(0, 0); } }

        Vector2 AnchorRef
        {
            get
            {
                var p = ParentRect;
                if (p == null) return new Vector2(0, 0);
                Rect r = p.rect;
                return new Vector2(r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                                   r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        /// <summary>
        /// Here localPosition is the stored value and anchoredPosition is derived from it, so
        /// resizing the parent or changing its pivot keeps this transform's localPosition and
        /// shifts its anchoredPosition. In Unity the anchoredPosition is kept and the local
        /// position follows the parent's rect.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; Vector2 a = AnchorRef; return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { Vector3 lp = localPosition; Vector2 a = AnchorRef; localPosition = new Vector3(value.x + a.x, value.y + a.y, lp.z); }
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { var ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { var ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get { return m_Pivot; } set { var ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = m_SizeDelta.x + ps.x * (m_AnchorMax.x - m_AnchorMin.x), h = m_SizeDelta.y + ps.y * (m_AnchorMax.y - m_AnchorMin.y);
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { var ap = anchoredPosition; return new Vector2(ap.x - m_SizeDelta.x * m_Pivot.x, ap.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 cur = offsetMin, ap = anchoredPosition;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                anchoredPosition = new Vector2(ap.x + dx * (1 - m_Pivot.x), ap.y + dy * (1 - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { var ap = anchoredPosition; return new Vector2(ap.x + m_SizeDelta.x * (1 - m_Pivot.x), ap.y + m_SizeDelta.y * (1 - m_Pivot.y)); }
            set
            {
                Vector2 cur = offsetMax, ap = anchoredPosition;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                anchoredPosition = new Vector2(ap.x + dx * m_Pivot.x, ap.y + dy * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            if (axis == Axis.Horizontal) m_SizeDelta = new Vector2(size - ps.x * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
            else m_SizeDelta = new Vector2(m_SizeDelta.x, size - ps.y * (m_AnchorMax.y - m_AnchorMin.y));
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.x, r.y, 0); corners[1] = new Vector3(r.x, r.y + r.height, 0);
            corners[2] = new Vector3(r.x + r.width, r.y + r.height, 0); corners[3] = new Vector3(r.x + r.width, r.y, 0);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
