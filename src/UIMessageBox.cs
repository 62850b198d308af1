/*
 * Shows a message box through the lobby's popup stack and routes its buttons to callbacks. Show
 * pushes this object's UIPopup onto UILobby.Current and then fills whatever popup the lobby
 * reports as current. The mode decides which buttons are visible. OnConfirm and OnCancel close the
 * popup first and then run the stored callback, if any.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageBox : MonoBehaviour {

    /// <summary>
    /// Either callback may be null; the handlers check before calling.
    /// </summary>
    public class MessageBoxInfo {
        public UIMessageBox.Mode ShowMode;
        public string Title;
        public string Message;
        public string OK;
        public string Yes;
        public string No;
        public Delegates.VoidCallback OnConfirm;
        public Delegates.VoidCallback OnCancel;
    }

    public enum Mode {
        ShowOK,
        ShowYesNo,
    };

    public Text m_Title;
    public Text m_Message;
    public Text m_OK;
    public Text m_Yes;
    public Text m_No;
    private MessageBoxInfo m_Info;

    /// <summary>
    /// All three labels are written whatever the mode. The mode only switches the parent objects of
    /// the labels: Yes and No together, or OK alone.
    /// </summary>
    private void SetInfo(MessageBoxInfo info) {
        m_Info = info;
        m_Title.text = info.Title;
        m_Message.text = info.Message;
        m_OK.text = info.OK;
        m_No.text = info.No;
        m_Yes.text = info.Yes;
        if (info.ShowMode == Mode.ShowYesNo) {
            m_Yes.transform.parent.gameObject.SetActive(true);
            m_No.transform.parent.gameObject.SetActive(true);
            m_OK.transform.parent.gameObject.SetActive(false);
        }
        else { 
            m_Yes.transform.parent.gameObject.SetActive(false);
            m_No.transform.parent.gameObject.SetActive(false);
            m_OK.transform.parent.gameObject.SetActive(true);
        }
    }

    public void Show(MessageBoxInfo info) {
        UILobby.Current.Popup(GetComponent<UIPopup>());
        // The info goes to the popup that is current after Popup, which need not be this instance.
        UILobby.Current.CurrentPopup().GetComponent<UIMessageBox>().SetInfo(info);
    }

    public void OnConfirm() {
        // GoBack runs before the callback, so a callback that opens another popup does so after
        // this one has been asked to close.
        GetComponent<UIPopup>().GoBack();
        if (m_Info != null && m_Info.OnConfirm != null) {
            m_Info.OnConfirm();
        }
    }

    public void OnCancel() {
        GetComponent<UIPopup>().GoBack();
        if (m_Info != null && m_Info.OnCancel != null) {
            m_Info.OnCancel();
        }
    }
}
