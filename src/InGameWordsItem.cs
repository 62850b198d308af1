/*
 * Holds the bullet-screen table index that a word button sends when chosen.
 */
using UnityEngine;

public class InGameWordsItem : MonoBehaviour
{
    private int m_WordIndex;

    public int WordIndex
    {
        get
        {
            return m_WordIndex;
        }
        set
        {
            m_WordIndex = value;
        }
    }

}
