/*
 * An end-of-match panel that steps from the player's rank to broken records to grade-up and then
 * ends, skipping any screen that has nothing to show. Witness mode skips both optional screens.
 * Every record and grade comparison reads LocalPlayerDatabase.PlayerInfo, which is refreshed only
 * in ShowEnd, so it still holds the values from before the match. The lobby dimmer button is
 * disabled while the panel is enabled, and each screen delays the continue button by
 * m_MinShowDelay seconds. GetPlayerSummaryInfo is also used by InGameRankUI.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class InGameOverUI : MonoBehaviour
{
    public GameObject m_SelfRank;
    public GameObject m_BreakRecord;
    public GameObject m_GradeUp;

    [Serializable]
    public class BreakRecordParams
    {
        public Text m_OldScore;
        public Text m_NewScore;
        public Text m_OldContinueKill;
        public Text m_NewContinueKill;
        public GameObject m_Score;
        public GameObject m_Kill;
    }
    [Serializable]
    public class GradeUpParams
    {
        public GradeItem m_OldGrade;
        public GradeItem m_NewGrade;
    }

    public Text m_SelfRankText;

    public BreakRecordParams m_BreakRecordParams;
    public GradeUpParams m_GradeUpParams;

    public Button m_ContinueButton;    
    public UnityEvent OnEnd;

    enum State
    {
        ShowSelfRank,
        ShowBreakRecord,
        ShowGradeUp,
        End,
    }

    State m_State;

    public float m_MinShowDelay = 1f;

    void Start()
    {
        m_State = State.ShowSelfRank;
        ShowSelfRank();
    }  


    void OnEnable()
    {
        UILobby.Current.m_Dimmer.GetComponent<Button>().enabled = false;
    }

    void OnDisable()
    {
        UILobby.Current.m_Dimmer.GetComponent<Button>().enabled = true;
    }

    void EnableButton()
    {
        m_ContinueButton.gameObject.SetActive(true);
    }

    void EnableButtonLater()
    {
        m_ContinueButton.gameObject.SetActive(false);
        // Invoke calls by method name, so renaming EnableButton breaks this without a compile
        // error.
        Invoke("EnableButton", m_MinShowDelay);
    }

    void ShowSelfRank()
    {
        EnableButtonLater();

        m_SelfRank.SetActive(true);
        m_BreakRecord.SetActive(false);
        m_GradeUp.SetActive(false);

        int selfRank = 0;
        // selfRank stays 0 when no game-over rank has arrived, so the text then shows rank 0.
        GetPlayerSummaryInfo(ref selfRank);
        m_SelfRankText.text = string.Format(Localization.RankFormat, selfRank);
    }

    void ShowBreakRecord()
    {
        EnableButtonLater();
        m_SelfRank.SetActive(false);
        m_BreakRecord.SetActive(true);
        m_GradeUp.SetActive(false);

        m_BreakRecordParams.m_OldScore.text = LocalPlayerDatabase.PlayerInfo.historyScore.ToString();
        m_BreakRecordParams.m_NewScore.text = GameRuntimeMP.GameOver.maxScore.ToString();
        m_BreakRecordParams.m_OldContinueKill.text = LocalPlayerDatabase.PlayerInfo.maxContinueKill.ToString();
        m_BreakRecordParams.m_NewContinueKill.text = GameRuntimeMP.GameOver.maxContinueKill.ToString();
        // Each marker shows only for a record that was beaten. Example: history score 500 and
        // match max 620 show the score marker, while equal kill counts hide the kill marker.
        m_BreakRecordParams.m_Score.SetActive(LocalPlayerDatabase.PlayerInfo.historyScore < GameRuntimeMP.GameOver.maxScore);
        m_BreakRecordParams.m_Kill.SetActive(LocalPlayerDatabase.PlayerInfo.maxContinueKill < GameRuntimeMP.GameOver.maxContinueKill);
    }

    void ShowGradeUp()
    {
        EnableButtonLater();

        m_SelfRank.SetActive(false);
        m_BreakRecord.SetActive(false);
        m_GradeUp.SetActive(true);
    

        m_GradeUpParams.m_OldGrade.SetGrade(LocalPlayerDatabase.PlayerInfo.publicInfo.grade);
        // The old grade comes from the stored player info and the new grade from this match's
        // rewards.
        m_GradeUpParams.m_NewGrade.SetGrade(GameRuntimeMP.GameRewards.newGrade);
    }

    void ShowEnd()
    {
        m_State = State.End;
        // OnEnd runs from both the success and the failure callback, so the panel finishes even if
        // the refresh fails.
        LocalPlayerDatabase.RefreshPlayerInfo(() => OnEnd.Invoke(), () => OnEnd.Invoke());                                               
    }
 
    bool TryShowBreakRecord()
    {
        if (GameRuntimeMP.WitnessMode)
            return false;
        // Either record being beaten is enough to show the screen.
        if (LocalPlayerDatabase.PlayerInfo.historyScore < GameRuntimeMP.GameOver.maxScore || LocalPlayerDatabase.PlayerInfo.maxContinueKill < GameRuntimeMP.GameOver.maxContinueKill)
        {
            m_State = State.ShowBreakRecord;
            ShowBreakRecord();
            return true;
        }
        return false;
    }


    bool TryShowGradeUp()
    {
        if (GameRuntimeMP.WitnessMode)
            return false;
        // Only a strictly higher new grade counts; an equal grade skips the screen.
        if (LocalPlayerDatabase.PlayerInfo.publicInfo.grade < GameRuntimeMP.GameRewards.newGrade)
        {
            m_State = State.ShowGradeUp;
            ShowGradeUp();
            return true;
        }

        return false;
    }

    public void OnContinueClicked()
    {
        // The End state has no case, so further clicks are ignored while the refresh is pending.
        switch (m_State)
        {
            case State.ShowSelfRank:
                if (!TryShowBreakRecord())
                {
                    if (!TryShowGradeUp())
                        ShowEnd();
                }
                break;
            case State.ShowBreakRecord:
                if (!TryShowGradeUp())
                    ShowEnd();
                break;
            case State.ShowGradeUp:
                ShowEnd();
                break;
        }

    }

    /// <summary>
    /// Returns the game-over rank summary and copies its rank into selfRank. When none has arrived,
    /// it returns null and leaves selfRank unchanged, and InGameRankUI relies on that to keep the
    /// live rank.
    /// </summary>
    public static GameMessages.PlayerSummaryInfo GetPlayerSummaryInfo(ref int selfRank)
    {
        if (GameRuntimeMP.GameOverSelfRank != null)
        {
            selfRank = GameRuntimeMP.GameOverSelfRank.rank.rank;
            return GameRuntimeMP.GameOverSelfRank.rank;
        }
        return null;
    }
}
