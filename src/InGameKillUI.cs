/*
 * Polls the local snake's streak and total kill counts each frame and rewrites each label only
 * when its value changes. A new total also triggers a green pop animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameKillUI : MonoBehaviour
{
    public Text m_TotalKill;
    public Text m_ContinuousKill;
    private int m_TotalKillValue;
    private int m_ContinuousKillValue;
    /// <summary>
    /// The cached values start at 0, so each label keeps its initial text until its count becomes
    /// non-zero.
    /// </summary>
    void Update()
    {
        if (PlayerController.Inst != null)
        {
            int continuousKill = PlayerController.Inst.Snake.KillCount;
            if (continuousKill != m_ContinuousKillValue)
            {
                m_ContinuousKill.text = string.Format(Localization.ContinuousKill, continuousKill);
                m_ContinuousKillValue = continuousKill;
            }
            int totalKill = PlayerController.Inst.Snake.TotalKill;
            if (totalKill != m_TotalKillValue)
            {
                m_TotalKill.text = string.Format(Localization.TotalKill, totalKill);
                m_TotalKillValue = totalKill;
                TweenTotalKill();
            }
        }
    }

    void TweenTotalKill()
    {
        m_TotalKill.color = Color.green;
        // Grows to double size in 0.25 s, waits 0.12 s, shrinks back in 0.25 s, then restores
        // white.
        m_TotalKill.transform.DOScale(2f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
        {
            m_TotalKill.transform.DOScale(1f, 0.25f).SetDelay(0.12f).OnComplete((() =>
            {
                m_TotalKill.color = Color.white;
            }));
        });
    }

}
