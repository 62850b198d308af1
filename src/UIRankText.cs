/*
 * Shows a rank either as a sprite or as text. The number taken from the text picks
 * m_RankSprites[rank - 1] when it is in range, and the text is hidden. Otherwise the text is shown
 * and the image hidden. The display refreshes on enable and when m_Rank is set to a different
 * string.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIRankText : MonoBehaviour {

    public Text m_Text;
    public Image m_Image;
    public List<Sprite> m_RankSprites;
    public bool m_UseNativeSize;

    void OnEnable() {
        UpdateContent();
    }

    /// <summary>
    /// Changes only the text colour and does not refresh the display.
    /// </summary>
    public Color m_Color {
        get { return m_Text.color; }
        set { m_Text.color = value; }
    }

    public string m_Rank {
        get { return m_Text.text; }
        set {
            if (!m_Text.text.Equals(value)) {
                m_Text.text = value;
                UpdateContent();
            }
        }
    }

    private void UpdateContent() {
        int rank = ParseRank(m_Text.text);
        // With three sprites, rank 2 uses index 1, while rank 0 or 4 falls back to text.
        if (0 < rank && rank <= m_RankSprites.Count) {
            m_Image.sprite = m_RankSprites[rank - 1];
            if (m_UseNativeSize) {
                m_Image.SetNativeSize();
            }
            m_Text.enabled = false;
            m_Image.enabled = true;
        }
        else { 
            m_Text.enabled = true;
            m_Image.enabled = false;
        }
    }

    private int ParseRank(string rankString) {
        string numString = MathUtility.ExtractNumbers(rankString);
        int ret = 0;
        // A failed parse leaves 0, so text without a usable number is shown as plain text.
        int.TryParse(numString, out ret);
        return ret;
    }
}
