/*
 * Feeds a mask rectangle and a clip size to shared UI materials, and puts those materials on every
 * Graphic under this object. Start makes two materials from the "UI/Default-Optimized" shader: one
 * for Text, with FONT_ON also enabled, and one for all other graphics. Each LateUpdate then works
 * out this RectTransform's rectangle as fractions of the parent Canvas's world rectangle. It also
 * turns m_ClipSize into a screen-relative value, writes both into the two materials and reassigns
 * the materials to the children, inactive ones included. LateUpdate relies on Start having set the
 * materials and RectTransforms.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIMask : MonoBehaviour {

    /// <summary>
    /// Components below 1 are treated as 1 in GetClipSize.
    /// </summary>
    public Vector2 m_ClipSize;

    private Material m_UseMask;
    private Material m_UseTextMask;
    private RectTransform m_Panel;
    private RectTransform m_MaskingBox;
    private Vector3[] m_PanelCorners = new Vector3[4];
    private Vector3[] m_MaskingBoxCorners = new Vector3[4];
    private List<MaskableGraphic> m_Graphics = new List<MaskableGraphic>();

    private void Start () {
        // The mask coordinates are fractions of this Canvas rectangle. GetComponentInParent also
        // checks this object itself.
        m_Panel = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        m_MaskingBox = GetComponent<RectTransform>();

        var bundle = Shader.Find("UI/Default-Optimized");
        m_UseMask = new Material(bundle);
        m_UseMask.EnableKeyword("USEMASK_ON");

        m_UseTextMask = new Material(bundle);
        m_UseTextMask.EnableKeyword("USEMASK_ON");
        m_UseTextMask.EnableKeyword("FONT_ON");

        // Running LateUpdate here pushes the vectors and assigns the materials before the first
        // frame is drawn.
        LateUpdate();
    }
	
    private void OnDestroy() {
        // The materials made in Start go with the mask.
        Destroy(m_UseMask);
        Destroy(m_UseTextMask);
    }

	private void LateUpdate () {
        var maskRect = GetMaskRect();
        var clipSize = GetClipSize();

        m_UseMask.SetVector("_MaskRect", maskRect);
        m_UseMask.SetVector("_ClipSize", clipSize);

        m_UseTextMask.SetVector("_MaskRect", maskRect);
        m_UseTextMask.SetVector("_ClipSize", clipSize);

        // The list overload clears and refills m_Graphics, so no new list is made each frame. It
        // also picks up graphics on this object and on inactive children.
        GetComponentsInChildren(true, m_Graphics);
        for (int i = 0; i < m_Graphics.Count; ++i) {
            var graphic = m_Graphics[i];
            if (graphic is Text) {
                graphic.material = m_UseTextMask;
            }
            else {
                graphic.material = m_UseMask;
            }
        }
    }

    /// <summary>
    /// World corners come in the order bottom-left, top-left, top-right, bottom-right. x is
    /// measured from the panel's left edge, and y from the panel's top once flipped. Example: panel
    /// 0..1000 by 0..500 and box x 250..750, y 200..400 give x 0.25, y 0.2, w 0.5, h 0.4, so the
    /// result is (0.5, 0.4, 4, 5): the box centre followed by 2/w and 2/h.
    /// </summary>
    private Vector4 GetMaskRect() {
        m_Panel.GetWorldCorners(m_PanelCorners);
        m_MaskingBox.GetWorldCorners(m_MaskingBoxCorners);

        float x = (m_MaskingBoxCorners[1].x - m_PanelCorners[1].x) / (m_PanelCorners[2].x - m_PanelCorners[1].x);
        float y = (m_MaskingBoxCorners[1].y - m_PanelCorners[0].y) / (m_PanelCorners[1].y - m_PanelCorners[0].y);
        y = 1 - y;
        float w = (m_MaskingBoxCorners[2].x - m_MaskingBoxCorners[1].x) / (m_PanelCorners[2].x - m_PanelCorners[1].x);
        float h = (m_MaskingBoxCorners[1].y - m_MaskingBoxCorners[0].y) / (m_PanelCorners[1].y - m_PanelCorners[0].y);

        return new Vector4(x + w * 0.5f, y + h * 0.5f, 2 / w, 2 / h);
    }

    /// <summary>
    /// Returns screen size divided by clip size. For example, (100, 50) on a 1920x1080 screen gives
    /// (19.2, 21.6). Flooring at 1 keeps a zero clip size from dividing by zero.
    /// </summary>
    private Vector2 GetClipSize() {
        float w = Mathf.Max(m_ClipSize.x, 1f) / Screen.width;
        float h = Mathf.Max(m_ClipSize.y, 1f) / Screen.height;
        return new Vector2(1 / w, 1 / h);
    }
}
