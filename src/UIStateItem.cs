/*
 * Activates only the m_Items entry whose index equals State and deactivates the rest. An
 * out-of-range value such as -1 deactivates all of them and is still stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIStateItem : MonoBehaviour {
	public List<GameObject> m_Items;

    private int m_State;

    public int State {
        get { return m_State; }
        set {
            for (int i = 0; i < m_Items.Count; ++i) {
                m_Items[i].SetActive(i == value);
            }
            m_State = value;
        }
    }
}
