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
    /// so a second pass produces no further changes. The caret is moved to the end because the text
    /// length may have changed.
    /// </summary>
    void FilterWord(string input)
    {
        m_Field.text = ReplaceSensitiveWords(input);
        m_Field.caretPosition = m_Field.text.Length;
    }

    string ReplaceSensitiveWords(string input)
    {
        // Trimming on every keystroke means a trailing space the user types is removed at once.
        input = input.Trim();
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
