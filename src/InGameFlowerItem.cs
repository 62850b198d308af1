/*
 * One sender's flower counter in the panel. It starts hidden, and the panel shows it once the
 * count reaches its threshold. After that, each extra gift is queued and played as a scale-up,
 * increment and scale-down animation, one at a time. Every gift pushes back the timed
 * self-removal, which also unregisters the item from the panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InGameFlowerItem : MonoBehaviour
{
    public uint m_ID;
    public string m_SenderName = string.Empty;
    public int m_Num;
    public float m_RemoveTime = 5.0f;
    public Text m_NameText;
    public Text m_NumText;
    private Tweener m_Tween;
    private int m_TweenNum = 0;
    private bool m_IsTweening;

    public void Show()
    {
        gameObject.SetActive(true);
        m_NameText.text = m_SenderName;
        // Above 5 the text is left to the animation chain.
        if (m_Num <= 5)
        {
            m_NumText.text = m_Num.ToString();
        }
        Invoke("RemoveSelf", m_RemoveTime);
    }

    /// <summary>
    /// Each new gift restarts the auto-remove timer. From 5 on, gifts queue as pending animated
    /// increments instead of adding straight away.
    /// </summary>
    public void AddNum()
    {
        CancelInvoke("RemoveSelf");
        Invoke("RemoveSelf", m_RemoveTime);
        if (m_Num >= 5)
        {
            m_TweenNum++;
        }
        else
        {
            m_Num++;
        }
    }

    void DoTween()
    {
        // The chain ends when no increments are pending; clearing m_IsTweening lets Update start a
        // new chain later.
        if (m_TweenNum <= 0)
        {
            m_IsTweening = false;
            return;
        }
        if (m_Tween != null && m_Tween.IsPlaying())
            return;
        // Scales the count up threefold in 0.25 s, bumps the number at the peak, scales back, then
        // recurses for the next pending gift.
        m_Tween = m_NumText.transform.DOScale(3f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
        {
            m_NumText.text = (++m_Num).ToString();
            m_NumText.transform.DOScale(1f, 0.25f).OnComplete((() =>
            {
                m_TweenNum--;
                DoTween();
            }));
        });
    }

    void Update()
    {
        // m_IsTweening keeps Update from starting a second chain while one is running.
        if (m_TweenNum > 0 && !m_IsTweening)
        {
            m_IsTweening = true;
            DoTween();
        }
    }

    void OnDisable()
    {
        m_Tween.Kill();
    }

    public void InitData(uint playerID, string senderName, int num)
    {
        m_ID = playerID;
        m_SenderName = senderName;
        m_Num = num;
    }

    public void RemoveSelf()
    {
        InGameFlowerPanel.Inst.ClearFlowerItem(m_ID);
        CancelInvoke("RemoveSelf");
        Destroy(gameObject);
    }
}
