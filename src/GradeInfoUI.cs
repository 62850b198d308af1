/*
 * Rank rules panel for a grade set through SetGrade. It shows either the current rank or the next
 * one, switched by the next and back buttons. Each view fills stars, name, rule title and text
 * from the grade table entry it resolves. The optional fields are null-checked so that a prefab
 * may leave them unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradeInfoUI : MonoBehaviour
{
    public UIProgressImage m_GradeStars;
    public Text m_GradeTitle;    
    public Text m_GradeName;
    public Text m_RuleTitle;
    public Text m_RuleText;
    public GameObject m_PreButton;
    public GameObject m_NextButton;
    public Text m_NoteContent;
    private int currentGrade;

    public void ChangeToNextRank()
    {
        UpdateInfo(true);
    }

    public void BackToCurrentRank()
    {
        UpdateInfo(false);
    }
    //显示下一段位信息
    private void UpdateInfo(bool showNext)
    {
        GradeInfo grade = LocalResources.GradeTable.Get(currentGrade);
        string ruleTitleFormat = string.Empty;
        if(showNext)
        {
            // The offset is taken from the current entry, and the second lookup subtracts the star
            // count of the entry found first. For example, if grade 10 has stars {1,3}, the first
            // lookup is 14; if entry 14 has 2 stars, the shown grade is 12.
            var starCount = grade.Star[1] + 1;
            grade = LocalResources.GradeTable.Get(currentGrade + starCount);
            grade = LocalResources.GradeTable.Get(currentGrade +starCount - grade.Star[0]);
            ruleTitleFormat = Localization.RuleTitleNextFormat;
            if (m_GradeTitle != null && m_NextButton != null&& m_PreButton != null)
            {
                m_GradeTitle.text = string.Format(Localization.NextRankFormat);
                m_NextButton.SetActive(false);
                m_PreButton.SetActive(true);

            }
             
        }
        else
        {
            ruleTitleFormat = Localization.RuleTitleFormat;

            if (m_GradeTitle != null && m_NextButton != null && m_PreButton != null)
            {
                m_GradeTitle.text = string.Format(Localization.CurrentRankFormat);
                // The highest rank has no next rank to show.
                m_NextButton.SetActive(LocalResources.GradeTable.Find(currentGrade + grade.Star[1] + 1) != null);
                m_PreButton.SetActive(false);

            }
        }

        if (m_GradeStars != null)
        {
            // Star[0] is the filled count and Star[1] the maximum, for whichever entry was
            // resolved above.
            m_GradeStars.m_Progress = grade.Star[0];
            m_GradeStars.m_MaxProgress = grade.Star[1];
            m_GradeStars.UpdateProgress();
        }

        if (m_GradeName != null)
        {
            m_GradeName.text = grade.Name;
        }

        if (m_RuleTitle != null)
        {
            m_RuleTitle.text = string.Format(ruleTitleFormat, grade.Name);
        }

        if (m_RuleText != null)
        {
            m_RuleText.text = grade.LevelUpRule;
        }

        if (m_NoteContent != null)
        {
            m_NoteContent.text = Localization.NoteContent;
        }
    }

    public void SetGrade(int grade)
    {
        currentGrade = grade;
        UpdateInfo(false);
    }
}
