/*
 * Sends the trimmed text of a feedback field. Once it is sent, the field is cleared, a
 * confirmation tip is shown and the page is left; blank or whitespace-only text only shows an
 * empty-advice tip.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdviceUI : MonoBehaviour {

    public InputField m_Advice;
    public Button m_AdviceButton;

    public void SubmitAdvice()
    {
        string advice = m_Advice.text.Trim();
        if (!string.IsNullOrEmpty(advice))
        {
            LocalPlayerDatabase.SubmitAdvice(advice, () =>
            {
                m_Advice.text = string.Empty;
                UILobby.Current.ShowTips(Localization.TipsAdviceSent);
                UILobby.Current.GoBack();
            });
        }
        else
        {
            UILobby.Current.ShowTips(Localization.TipsAdviceEmpty);
        }
        
    }
}
