// Engine stand-in: UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text) hold their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = new Color(1, 1, 1, 1);
        [SerializeField] Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        public Type type;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// <summary>
        /// Uses the sprite rect in pixels as it is; Unity divides it by the sprite's pixels per
        /// unit relative to the canvas reference pixels per unit.
        /// </summary>
        public override void SetNativeSize()
        {
            var s = m_Sprite; var rt = rectTransform;
            if (s != null && rt != null) rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (texture != null && rt != null) rt.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

}
