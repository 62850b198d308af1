/*
 * A click-through panel shown after a guide: completion, then reward, then grade-up, then end. The
 * reward screen is skipped when both amounts are zero. The grade-up screen is skipped unless this
 * guide is m_GradeGuideID and the player's grade equals m_GradeShown. Each screen hides the
 * continue button for m_MinShowDelay seconds, and the lobby dimmer's button is disabled while the
 * panel is enabled. OnEnd is invoked when the last screen is passed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class InGameOverGuideUI : MonoBehaviour
{
    public GameObject m_Complete;
    public GameObject m_Reward;
    public GameObject m_GradeUp;

    [Serializable]
    public class RewardParqams
    {
        public Text m_CoinNum;
        public Text m_DiamondNum;
        public GameObject m_Coin;
        public GameObject m_Diamond;
    }
    [Serializable]
    public class GradeUpParams
    {
        public GradeItem m_OldGrade;
        public GradeItem m_NewGrade;
    }

    public Text m_GuideName;
    public Text m_SelfRankText;

    /// <summary>
    /// Guide id whose completion may show the rank text and the grade-up screen.
    /// </summary>
    public int m_GradeGuideID;
    /// <summary>
    /// Grade that the grade-up screen announces; the old grade shown is one below it.
    /// </summary>
    public int m_GradeShown;

    public RewardParqams m_RewardParams;
    public GradeUpParams m_GradeUpParams;

    public Button m_ContinueButton;
    public UnityEvent OnEnd;

    enum State
    {
        ShowComplete,
        ShowReward,
        ShowGradeUp,
        End,
    }

    State m_State;

    public float m_MinShowDelay = 1f;

    void Start()
    {
        m_State = State.ShowComplete;
        ShowGuideComplete();
    }



    void OnEnable()
    {
        // Disabling the dimmer's button keeps a click outside the panel from acting on it until
        // the sequence ends.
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

    void ShowGuideComplete()
    {
        EnableButtonLater();

        m_Complete.SetActive(true);
        m_Reward.SetActive(false);
        m_GradeUp.SetActive(false);

        m_GuideName.text = LocalResources.GuideTable.Get(GameRuntimeMP.GuideID).Name;
        // The rank line is filled only for the grade guide and only while a local player exists;
        // otherwise the text is left as it was.
        if ((GameRuntimeMP.GuideID == m_GradeGuideID) && (PlayerController.Inst != null))
        {
            m_SelfRankText.text = string.Format(Localization.RankFormat, PlayerController.Inst.Snake.Rank);
        }
    }

    void ShowReward()
    {
        EnableButtonLater();

        m_Complete.SetActive(false);
        m_Reward.SetActive(true);
        m_GradeUp.SetActive(false);

        m_RewardParams.m_CoinNum.text = string.Format(Localization.CountFormat, GameRuntimeMP.GuideRewards.rewardCoin);
        m_RewardParams.m_DiamondNum.text = string.Format(Localization.CountFormat, GameRuntimeMP.GuideRewards.rewardDiamond);
        // A currency row is hidden when its amount is zero, e.g. 50 coins and 0 diamonds show only
        // the coin row.
        m_RewardParams.m_Coin.SetActive(GameRuntimeMP.GuideRewards.rewardCoin > 0);
        m_RewardParams.m_Diamond.SetActive(GameRuntimeMP.GuideRewards.rewardDiamond > 0);
    }

    void ShowGradeUp()
    {
        EnableButtonLater();

        m_Complete.SetActive(false);
        m_Reward.SetActive(false);
        m_GradeUp.SetActive(true);


        m_GradeUpParams.m_OldGrade.SetGrade(m_GradeShown - 1);
        m_GradeUpParams.m_NewGrade.SetGrade(m_GradeShown);
    }

    void ShowEnd()
    {
        m_State = State.End;
        OnEnd.Invoke();
    }

    bool TryShowReward()
    {
        if (GameRuntimeMP.GuideRewards != null)
        {
            // At least one reward must be positive; a null rewards object also skips this screen.
            if (GameRuntimeMP.GuideRewards.rewardCoin > 0 || GameRuntimeMP.GuideRewards.rewardDiamond > 0)
            {
                m_State = State.ShowReward;
                ShowReward();
                return true;
            }
        }
        return false;
    }

    bool TryShowGradeUp()
    {
        // Example: with m_GradeShown 3, the screen appears only if the stored grade is already 3
        // and shows grade 2 moving to 3.
        if (GameRuntimeMP.GuideID == m_GradeGuideID && LocalPlayerDatabase.PlayerInfo.publicInfo.grade == m_GradeShown)
        {
            m_State = State.ShowGradeUp;
            ShowGradeUp();
            return true;
        }

        return false;
    }

    public void OnContinueClicked()
    {
        // The End state has no case, so clicks after the sequence finishes do nothing.
        switch (m_State)
        {
            case State.ShowComplete:
                if (!TryShowReward())
                {
                    if (!TryShowGradeUp())
                        ShowEnd();
                }
                break;
            case State.ShowReward:
                if (!TryShowGradeUp())
                    ShowEnd();
                break;
            case State.ShowGradeUp:
                ShowEnd();
                break;
        }

    }
}
