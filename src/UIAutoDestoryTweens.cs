/*
 * Stops any DOTween tweens on this object's CanvasGroup, RectTransform and Transform when it is
 * destroyed, so none keep running on a destroyed target.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIAutoDestoryTweens : MonoBehaviour
{
    private RectTransform m_RectTransform;
    private CanvasGroup m_CanvasGroup;

    void Awake()
    {
        m_CanvasGroup = GetComponent<CanvasGroup>();
        m_RectTransform = GetComponent<RectTransform>();
    }

    void OnDestroy()
    {
        if (m_CanvasGroup != null)
        {
            // Passing false kills the tweens without jumping them to their end values. The null
            // checks cover objects that lack the component.
            m_CanvasGroup.DOKill(false);
        }

        if (m_RectTransform != null)
        {
            m_RectTransform.DOKill(false);
        }

        transform.DOKill(false);
    }
}
