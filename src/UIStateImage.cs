/*
 * Shows one sprite from m_Sprites chosen by an integer state. Setting state clamps it to the
 * list's range, assigns that sprite and, if asked, resizes to native size. With no sprites the
 * state is forced to 0 and the image is left untouched. The serialized m_State is not applied to
 * the image until state is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
public class UIStateImage : MonoBehaviour {
    public List<Sprite> m_Sprites;
    public bool m_UseNativeSize;

    [SerializeField]
    private int m_State;

    private Image m_Image;

    private void Awake() {
        m_Image = GetComponent<Image>();
    }

    public int state {
        get { return m_State; }
        set {
            if (m_Sprites == null || m_Sprites.Count == 0) {
                m_State = 0;
                return;
            }
            // The setter can run before Awake, so the Image is fetched here if needed.
            if (m_Image == null) {
                m_Image = GetComponent<Image>();
            }
            m_State = Mathf.Clamp(value, 0, m_Sprites.Count - 1);
            m_Image.sprite = m_Sprites[m_State];
            if (m_UseNativeSize) {
                m_Image.SetNativeSize();
            }
        }
    }

    public void ToggleState() {
        // Cycles through the sprites: with 3 sprites it goes 0, 1, 2, 0.
        state = state + 1 < m_Sprites.Count ? state + 1 : 0;
    }
}
