/*
 * Marks the notice as shown when it starts and copies the stored notice text into the content
 * Text; with no notice, empty text or no content object, the existing text stays.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeUI : MonoBehaviour
{
    public GameObject m_Content;
    void Start()
    {
        GameRuntimeMP.IsNoticeShowed = true;
        var notice = LocalPlayerDatabase.NoticeInfo;
        if (notice != null && !string.IsNullOrEmpty(notice.notice) && (m_Content != null))
        {
            m_Content.GetComponent<Text>().text = notice.notice;
        }
    }
}
