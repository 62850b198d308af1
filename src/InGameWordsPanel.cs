/*
 * Builds a toggleable panel of preset chat phrases and sends the chosen one to the server. Start
 * creates buttons for table entries 1 to 6, each keeping its index in an InGameWordsItem. It also
 * wires the bullet-screen button to toggle the panel and the flower button to send index 0 on
 * success, then hides the panel. Choosing a phrase is throttled to one send per m_TimeInterval
 * seconds, and the panel is toggled afterwards, closing it.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameWordsPanel : MonoBehaviour
{
    public GameObject m_InGameWordItem;
    public GameObject m_BulletScreen;
    public GameObject m_SendFlowers;
    public GameObject m_ClickPanel;

    /// <summary>
    /// Minimum seconds between two phrase sends; a tap within this time only shows a too-fast tip.
    /// </summary>
    public float m_TimeInterval = 5;
    
    private bool m_PanelShow;
    /// <summary>
    /// Time of the last send; because it starts at 0, a tap within the first m_TimeInterval seconds
    /// of play is refused.
    /// </summary>
    private float m_TimeUpdate = 0;

    private FlowerButton m_FlowerButton;

    void Start()
    {
        m_InGameWordItem.SetActive(false);

        if (m_BulletScreen != null)
        {
            EventTriggerListener.Get(m_BulletScreen).onClick = OnSendBulletScreen;
        }

        if(m_SendFlowers != null )
        {
            m_FlowerButton = m_SendFlowers.GetComponent<FlowerButton>();
            uint self_id = GameRuntimeMP.SceneInitialize.playerNameInfo.id;
            string accountName = GameRuntimeMP.SceneInitialize.playerNameInfo.publicInfo.accountName;
            m_FlowerButton.SetFlowerInfo(self_id, accountName);
            m_FlowerButton.OnFlowerSent = OnSendFlowerSuccess;
        }

        InitWorsPanel();
    }

    private void InitWorsPanel()
    {
        // A row is created for every index from 1 to 6 even when the table has no entry, but only
        // rows with an entry get text, an index and a click handler.
        for (int i = 1; i < 7; i++)
        {            
            GameObject go = Instantiate(m_InGameWordItem);
            go.SetActive(true);
            go.transform.SetParent(transform, false);

            BulletScreenInfo info = LocalResources.BulletScreenTable.Get(i);
            if (info != null)
            {
                go.transform.GetComponentInChildren<Text>().text = info.Content;

                go.GetComponent<InGameWordsItem>().WordIndex = i;

                EventTriggerListener.Get(go).onClick =() => {
                    OnChoose(go);
                };
            }
        }

        HideSelf();
    }

    void OnChoose(GameObject item )
    {
        if( item != null )
        {
            if (GameSettings.Inst.BulletScreenStatus )
            {
                // For example, with the default 5 seconds, a tap 4.2 seconds after the last send
                // is refused, and the refused tap does not reset the timer.
                if (Time.time - m_TimeUpdate <= m_TimeInterval)
                {
                    UILobby.Current.ShowTips(Localization.BulletScreenTooFast, 1f);
                }
                else
                {
                    m_TimeUpdate = Time.time;
                    int index = item.GetComponent<InGameWordsItem>().WordIndex;
                    SendBulletScreenToServer(index);

                    string param = LocalResources.BulletScreenTable.Get(index).Content;
                    UILobby.Current.ShowTips(param, 1f);
                }
            } 
            else
            {
                UILobby.Current.ShowTips(Localization.BulletScreenOffTip, 1f);
                
            }

            OnSendBulletScreen();
        }
    }
    
    void OnSendFlowerSuccess()
    {
        SendBulletScreenToServer(0);
    }

    void SendBulletScreenToServer(int index)
    {
        GameMessages.CmdSendWords msg = new GameMessages.CmdSendWords();
        msg.wordID = index;

        GameNetManager.Inst.Send(msg);
    }

    public void OnSendBulletScreen()
    {
        TrriglePanel();
    }

    void TrriglePanel()
    {
        if (m_PanelShow == false)
        {
            ShowSelf();
        }
        else
        {
            HideSelf();
        }
    }

    void ShowSelf()
    {
        m_ClickPanel.SetActive(true);
        m_PanelShow = true;
        gameObject.SetActive(true);
    }
     
    public void HideSelf()
    {
        m_ClickPanel.SetActive(false);
        gameObject.SetActive(false);
        m_PanelShow = false;
    }    

}
