/*
 * Lights a level meter: with four objects, a level of 0.3 gives index 1, so the first two are
 * active, and a level of 0 still lights the first.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameVolume : MonoBehaviour
{
    public List<GameObject> m_GoList = new List<GameObject>();//leve1->leve4

    public void SetVolume(float volumeNormalized)
    {
        int index = Mathf.FloorToInt(volumeNormalized * m_GoList.Count);
        for (int i = 0; i < m_GoList.Count; i++)
        {
            m_GoList[i].gameObject.SetActive(i <= index);
        }
    }
}
