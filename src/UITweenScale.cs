/*
 * Scales the transform between m_From and m_To with DOTween when its UITweenElement activates or
 * deactivates, and can disable the object once the shrink finishes.
 */
using UnityEngine;
using DG.Tweening;

public class UITweenScale : UITweener
{
    public Vector3 m_From = Vector3.zero;
    public Vector3 m_To = Vector3.one;
    public float m_Duration = 0.2f;
    public bool m_ResetOnAwake = true;
    public bool m_DeActiveOnComplete = true;
    void Start()
    {
        if (m_ResetOnAwake)
        {
            transform.localScale = m_From;
        }
    }

    public override void OnActiveUI(UITweenElement te)
    {
        // Kills the running tween first, so a reversal starts from the current scale.
        transform.DOKill();
        transform.DOScale(m_To, m_Duration);

    }

    public override void OnDeActiveUI(UITweenElement te)
    {
        transform.DOKill();
        Tweener t = transform.DOScale(m_From, m_Duration);
        if (m_DeActiveOnComplete)
        {
            t.OnComplete(() =>
            {
                // Skips the disable if the element was activated again while shrinking.
                if (!te.IsActive)
                {
                    gameObject.SetActive(false);
                }
                
            });
        }
    }

    public override void CompleteUI(bool isActive)
    {
        transform.DOKill();
        transform.localScale = isActive ? m_To : m_From;
    }

    public override float Duration(bool isActive)
    {
        return m_Duration;
    }

    void OnDestroy()
    {
        transform.DOKill();
    }
}
