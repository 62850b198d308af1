/*
 * A pager shows "current/total" text with previous and next buttons. Awake wires the buttons to
 * PrevPage and NextPage, which keep the current page between 1 and the page count. Every change,
 * whether from a button or SetPageNum, rewrites the label and raises OnPageChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIPageSelector : MonoBehaviour {

    public Button m_PreButton;
    public Button m_NextButton;
    public Text m_CurPageText;
    public UnityEvent OnPageChanged;

    /// <summary>
    /// {0} receives the current page and {1} the page count.
    /// </summary>
    public string m_PageFormat = "{0}/{1}";

    private int m_CurPage = 1;
    private int m_PageNum = 1;

    void Awake() {
        m_PreButton.onClick.AddListener(PrevPage);
        m_NextButton.onClick.AddListener(NextPage);
    }

    /// <summary>
    /// The values are stored without clamping. If neither value differs, nothing happens, so the
    /// label keeps its old text: for example, SetPageNum(1, 1) right after start.
    /// </summary>
    public void SetPageNum(int curPage, int pageNum) {
        if (m_CurPage != curPage || m_PageNum != pageNum) {
            m_CurPage = curPage;
            m_PageNum = pageNum;
            InvokePageChanged();
        }
    }

    public int CurrentPage {
        get { return m_CurPage; }
    }

    public int PageCount {
        get { return m_PageNum; }
    }

    private void NextPage() {
        if (m_CurPage < m_PageNum) {
            ++m_CurPage;
            InvokePageChanged();
        }
    }

    private void PrevPage() {
        if (m_CurPage > 1) {
            --m_CurPage;
            InvokePageChanged();
        }
    }

    private void InvokePageChanged() {
        m_CurPageText.text = string.Format(m_PageFormat, m_CurPage, m_PageNum);
        OnPageChanged.Invoke();
    }
}
