/*
 * Fills one grade display from the grade table entry for the given ID: name and its colour, an
 * icon sprite loaded by path through DynamicResources, and the star progress as Star[0] out of
 * Star[1]. Each optional field is skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradeItem : MonoBehaviour
{
    public Text m_GradeName;
    public Image m_GradeIcon;
    public UIProgressImage m_GradeStars;

    public void SetGrade(int grade)
    {
        GradeInfo gradeInfo = LocalResources.GradeTable.Get(grade);
        if (m_GradeName != null)
        {
            m_GradeName.text = gradeInfo.Name;
            m_GradeName.color = gradeInfo.Color;
        }

        if (m_GradeIcon != null)
        {
            m_GradeIcon.sprite = DynamicResources.Load<Sprite>(gradeInfo.Icon);
        }

        if (m_GradeStars != null)
        {
            m_GradeStars.m_Progress = gradeInfo.Star[0];
            m_GradeStars.m_MaxProgress = gradeInfo.Star[1];
            m_GradeStars.UpdateProgress();
        }
    }
}
