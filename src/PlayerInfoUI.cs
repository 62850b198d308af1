using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a player's name, icon, grade, sex, age and region, from another player's info once given,
/// or else from the local player's.
/// </summary>
public class PlayerInfoUI : MonoBehaviour
{
    public Text m_AccountName;
    public RemoteTexture m_AccountIcon;
    public GradeItem m_Grade;
    public Text m_SexText;
    public UIStateImage m_SexImage;
    public Text m_AgeText;
    public Text m_RegionText;
    /// <summary>
    /// Like the other pages, it redraws at most once per frame after a local info change, and
    /// redraws at once when UseOtherPlayerInfo is called.
    /// </summary>
    private bool m_Dirty = false;
    private GameMessages.PlayerPublicInfo m_OtherPlayerInfo = null;

    void MarkDirty()
    {
        m_Dirty = true;
    }

    void Update()
    {
        if (m_Dirty)
        {
            UpdateContent();
            m_Dirty = false;
        }
    }

    void OnEnable()
    {
        MarkDirty();
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
    }

    void OnDisable()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    void UpdateContent()
    {
        var publicInfo = (m_OtherPlayerInfo != null ? m_OtherPlayerInfo : LocalPlayerDatabase.PlayerInfo.publicInfo);
        if (m_AccountName != null)
        {
            m_AccountName.text = publicInfo.accountName;
        }
        if (m_AccountIcon != null)
        {
            m_AccountIcon.SetTexture(publicInfo.iconURL);
        }
        if (m_Grade != null)
        {
            m_Grade.SetGrade(publicInfo.grade);
        }
        if (m_SexText != null)
        {
            // Sex 0 shows the male text and any other value shows the female text; the raw value
            // also drives the image state.
            m_SexText.text = (publicInfo.sex == 0 ? Localization.Male : Localization.Female);
        }
        if (m_SexImage != null)
        {
            m_SexImage.state = publicInfo.sex;
        }
        if (m_AgeText != null)
        {
            m_AgeText.text = string.Format(Localization.AgeFormat, publicInfo.age);
        }
        if((m_RegionText != null) && (publicInfo.ip != "0.0.0.0"))
        {
            var t = m_RegionText.GetComponent<RemoteIPRegion>();
            if(t == null)
            {
                // The lookup component is added on first use and reused on later redraws.
                t = m_RegionText.gameObject.AddComponent<RemoteIPRegion>();
            }
            t.SetRegion(publicInfo.ip);
        }
    }

    public void UseOtherPlayerInfo(GameMessages.PlayerPublicInfo playerInfo)
    {
        m_OtherPlayerInfo = playerInfo;
        // After this, local info change events still redraw, but with the stored other-player
        // info.
        UpdateContent();
    }
}
