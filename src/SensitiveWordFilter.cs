using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InputField))]
public class SensitiveWordFilter : MonoBehaviour
{
    private InputField m_Field;

    private void Awake()
    {
        m_Field = GetComponent<InputField>();
        m_Field.onValueChanged.AddListener(FilterWord);
    }

    /// <summary>
    /// Assigning text inside onValueChanged sets the field again. The result is already filtered,
    /// so a second pass produces no further changes. The caret keeps its place, moved by as much as
    /// the text length changed.
    /// </summary>
    void FilterWord(string input)
    {
        int caret = m_Field.caretPosition;
        m_Field.text = ReplaceSensitiveWords(input);
        m_Field.caretPosition = Mathf.Clamp(caret + m_Field.text.Length - input.Length, 0, m_Field.text.Length);
    }

    string ReplaceSensitiveWords(string input)
    {
        // Only leading spaces are trimmed, so a space typed after a word stays.
        input = input.TrimStart();
        for (int i = 0; i < LocalResources.SensitiveWordTable.Count; i++)
        {
            string sensitiveWord = LocalResources.SensitiveWordTable[i].Name.Trim();
            if (!string.IsNullOrEmpty(sensitiveWord))
            {
                // Words are replaced in table order, so an earlier replacement can change whether
                // a later word still matches.
                input = input.Replace(sensitiveWord, Localization.SensitiveReplacement);
            }
        }

        return input;
    }
}
