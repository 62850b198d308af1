/*
 * Shows progress as a row of images cloned from m_ProgressPrefab. There is one copy per filled
 * step, plus copies using m_FillSprite for the remaining steps when that sprite is set. Update
 * rebuilds the row whenever m_Progress or m_MaxProgress differ from the values last drawn, so
 * callers can simply assign the fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIProgressImage : MonoBehaviour {

    public Image m_ProgressPrefab;
    public Transform m_Containter;
    public Sprite m_FillSprite;
    public int m_Progress;
    public int m_MaxProgress;

    private int m_LastProgress;
    private int m_LastMaxProgress;

    void Start() {
        UpdateProgress();
    }

    void Update() {
        if (m_LastProgress != m_Progress || m_LastMaxProgress != m_MaxProgress) {
            UpdateProgress();
        }
    }

    public void UpdateProgress() {
        // While either reference is null nothing is drawn and the last-drawn values stay
        // unchanged, so Update tries again every frame.
        if (m_ProgressPrefab != null && m_Containter != null) {
            ClearItems();
            // The clamped value is written back. For example, progress 7 with a maximum of 5
            // becomes 5.
            m_Progress = Mathf.Clamp(m_Progress, 0, m_MaxProgress);
            for (int i = 0; i < m_Progress; ++i) {
                var item = GameObject.Instantiate(m_ProgressPrefab);
                // Clones are activated, so the prefab reference may be an inactive template.
                item.gameObject.SetActive(true);
                // DontSave keeps the generated images out of saved scenes.
                item.gameObject.hideFlags = HideFlags.DontSave;
                item.transform.SetParent(m_Containter, false);
                item.sprite = m_ProgressPrefab.sprite;
            }
            // Without a fill sprite only filled steps appear: 3 of 5 gives three images, but with
            // a fill sprite it gives five.
            if (m_FillSprite != null) {
                for (int i = m_Progress; i < m_MaxProgress; ++i) {
                    var item = GameObject.Instantiate(m_ProgressPrefab);
                    item.gameObject.SetActive(true);
                    item.gameObject.hideFlags = HideFlags.DontSave;
                    item.transform.SetParent(m_Containter, false);
                    item.sprite = m_FillSprite;
                }
            }
            m_LastProgress = m_Progress;
            m_LastMaxProgress = m_MaxProgress;
        }
    }

    private void ClearItems() {
        // Removes every child of the container, not only generated ones. DestroyImmediate is
        // needed here because childCount must drop at once for the loop to end.
        while (m_Containter.childCount > 0) {
            DestroyImmediate(m_Containter.GetChild(0).gameObject);
        }
    }
}
