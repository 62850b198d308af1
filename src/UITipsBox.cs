/*
 * Shows stacked tip messages from a template. Each Show clones the template, sets its text, scales
 * its animation speed and lifetime by scale, and puts it at the front of a list capped at
 * m_MaxCount, dropping the oldest. Items are then placed at m_ItemOffset times their index, with
 * the newest at 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UITipsBox : MonoBehaviour {
    public GameObject m_TipsItemTemplate;
    public float m_ItemOffset;
    public int m_MaxCount = 5;

    private List<GameObject> m_Items = new List<GameObject>();
    private Queue<string> m_Messages = new Queue<string>();

	void Start () {
        m_TipsItemTemplate.SetActive(false);
	}

    /// <summary>
    /// Drops entries whose objects have already been destroyed, for example by their own timer, so
    /// they do not count toward the cap.
    /// </summary>
    private void ValidateItems() {
        int i = 0;
        while (i < m_Items.Count) {
            if (m_Items[i] == null) {
                m_Items.RemoveAt(i);
            }
            else {
                ++i;
            }
        }
    }

    public void Show(string message, float scale = 1f) {
        m_Messages.Enqueue(message);
        var item = GameObject.Instantiate(m_TipsItemTemplate);
        item.SetActive(true);
        item.transform.SetParent(transform, false);
        item.GetComponentInChildren<Text>().text = message;
        // Scale 2 halves the animation speed and doubles the lifetime.
        item.GetComponentInChildren<Animator>().speed = 1f / scale;
        item.GetComponent<DestroyOnTime>().m_Time *= scale;

        ValidateItems();

        // Uses >= because one more item is about to be inserted: with a maximum of 5 and 5 live
        // items, the oldest is removed before the new one goes in.
        while (m_Items.Count >= m_MaxCount) {
            Destroy(m_Items[m_Items.Count - 1]);
            m_Items.RemoveAt(m_Items.Count - 1);
        }

        m_Items.Insert(0, item);

        for (int i = 0; i < m_Items.Count; ++i) {
            var rect = m_Items[i].GetComponent<RectTransform>();
            var pos = rect.anchoredPosition;
            // Positions restack on every Show: the newest at y 0, the next at one offset, and so
            // on.
            pos.y = m_ItemOffset * i;
            rect.anchoredPosition = pos;
        }
    }
}
