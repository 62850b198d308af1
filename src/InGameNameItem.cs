/*
 * Thin wrapper that sets and reads the text of one name label.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameNameItem : MonoBehaviour
{
    public Text m_NameText;
    public void SetName(string content)
    {
        m_NameText.text = content;
    }
    public string GetName()
    {
        return m_NameText.text;
    }
}
