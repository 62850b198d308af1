/*
 * Shows one of two contact strings from the loaded notice, chosen by m_ContactType, and copies
 * that contact to the system clipboard when the child Button is clicked. UpdateContent fills the
 * child Text through a localized format. It hides the whole GameObject when there is no notice or
 * the chosen contact is empty. It runs whenever the object is enabled and whenever
 * LocalPlayerDatabase raises OnNoticeChanged. OnClicked reads the same NoticeInfo again rather
 * than the displayed text, so the copied value can differ from what is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContactText : MonoBehaviour
{
    public enum ContactType
    {
        Contact1,
        Contact2
    }

    public ContactType m_ContactType;
    public bool m_ExtractOnlyNumberWhenCopy;

    /// <summary>
    /// The notice subscription is tied to Awake and OnDestroy rather than OnEnable and OnDisable
    /// because UpdateContent can deactivate this object. A hidden instance must still hear a later
    /// notice change so it can show itself again.
    /// </summary>
    private void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(OnClicked);
        LocalPlayerDatabase.OnNoticeChanged += UpdateContent;
    }

    private void OnDestroy()
    {
        LocalPlayerDatabase.OnNoticeChanged -= UpdateContent;
    }

    /// <summary>
    /// With no NoticeInfo the object is hidden whatever the contact type. An empty or null contact
    /// also hides it. Otherwise the object is activated and the formatted, trimmed contact is
    /// written into the first Text found among its children.
    /// </summary>
    private void UpdateContent()
    {
        Text text = GetComponentInChildren<Text>();
        if (LocalPlayerDatabase.NoticeInfo != null)
        {
            switch (m_ContactType)
            {
                case ContactType.Contact1:
                    if (string.IsNullOrEmpty(LocalPlayerDatabase.NoticeInfo.contact1))
                    {
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        gameObject.SetActive(true);
                        // Only the displayed copy is trimmed. A contact of only spaces passes
                        // IsNullOrEmpty, so the object stays visible with an empty value in the
                        // format.
                        text.text = string.Format(Localization.Contact1Format, LocalPlayerDatabase.NoticeInfo.contact1.Trim());
                    }
                    break;
                case ContactType.Contact2:
                    if (string.IsNullOrEmpty(LocalPlayerDatabase.NoticeInfo.contact2))
                    {
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        gameObject.SetActive(true);
                        text.text = string.Format(Localization.Contact2Format, LocalPlayerDatabase.NoticeInfo.contact2.Trim());
                    }
                    break;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        UpdateContent();
    }

    /// <summary>
    /// The clipboard gets the raw, untrimmed contact, or just its digits when
    /// m_ExtractOnlyNumberWhenCopy is set. A success tip is shown after either copy. Nothing
    /// happens while NoticeInfo is null.
    /// </summary>
    private void OnClicked()
    {
        if (LocalPlayerDatabase.NoticeInfo != null)
        {
            switch (m_ContactType)
            {
                case ContactType.Contact1:
                    if (m_ExtractOnlyNumberWhenCopy)
                    {
                        ClipboardTool.CopyToSystemClipboard( MathUtility.ExtractNumbers(LocalPlayerDatabase.NoticeInfo.contact1));
                    }
                    else
                    {
                        ClipboardTool.CopyToSystemClipboard (LocalPlayerDatabase.NoticeInfo.contact1);
                    }
                    UILobby.Current.ShowTips(Localization.TipsContact1CopySuccess, 1);
                    break;
                case ContactType.Contact2:
                    if (m_ExtractOnlyNumberWhenCopy)
                    {
                        ClipboardTool.CopyToSystemClipboard(MathUtility.ExtractNumbers(LocalPlayerDatabase.NoticeInfo.contact2));
                    }
                    else
                    {
                        ClipboardTool.CopyToSystemClipboard(LocalPlayerDatabase.NoticeInfo.contact2);
                    }
                    UILobby.Current.ShowTips(Localization.TipsContact2CopySuccess, 1);
                    break;
            }
        }
    }
}
