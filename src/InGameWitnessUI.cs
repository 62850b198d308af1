/*
 * Shows the spectator controls and two spectator counts. The RPC overrides only store a changed
 * count and raise m_NeedRefresh, and Update then applies both counts to the UI once, hiding each
 * counter while its value is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameWitnessUI : GameNetBehaviour
{
    public GameObject m_CtrlUI;

    public GameObject m_TotalWitnessUI;
    public GameObject m_MyWitnessUI;

    public Text m_TotalWitnessText;
    public Text m_MyWitnessText;

    int m_CurTotalWitness = 0;
    int m_CurMyWitness = 0;
    bool m_NeedRefresh = false;

    void Start()
    {
        // The quit and join controls appear only in witness mode.
        m_CtrlUI.gameObject.SetActive(GameRuntimeMP.WitnessMode);
        m_TotalWitnessUI.gameObject.SetActive(false);
        m_MyWitnessUI.gameObject.SetActive(false);
    }

    void Update()
    {
        if( m_NeedRefresh )
        {
            m_NeedRefresh = false;
            m_TotalWitnessUI.gameObject.SetActive( m_CurTotalWitness != 0 );
            m_TotalWitnessText.text = m_CurTotalWitness.ToString();

            m_MyWitnessUI.gameObject.SetActive( m_CurMyWitness != 0 );
            m_MyWitnessText.text = m_CurMyWitness.ToString();
        }
    }

    public void OnClickQuitGame()
    {
        InGameSceneMP.Inst.BackToLobby();
    }

    public void OnClickJoinGame()
    {
        // Joining starts the game with the stored login name and follow ID, passing true as the
        // third argument.
        EnterMainGame.Inst.StartGame(GameRuntimeMP.GameLogin.name, GameRuntimeMP.GameLogin.followID, true); ;
    }

    //════════ Overriden methods ════════
    public override void OnWitnessTotal(GameMessages.RpcWitnessTotal msg)
    {
        if (msg.num != m_CurTotalWitness)
        {
            m_CurTotalWitness = msg.num;
            m_NeedRefresh = true;
        }
    }

    public override void OnWitnessMy(GameMessages.RpcWitnessMy msg)
    {
        if (msg.num != m_CurMyWitness)
        {
            m_CurMyWitness = msg.num;
            m_NeedRefresh = true;
        }
    }
}
