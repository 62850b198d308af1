/*
 * Binds the settings panel toggles to GameSettings. OnEnable copies the stored values into the
 * toggles each time the panel opens. Each change handler reads its toggle's current state, writes
 * it to GameSettings, saves the settings and shows a matching tip. The quality and voice chat
 * handlers also apply the change right away.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SettingUI : MonoBehaviour
{
    //音效开关
    public UIToggleButton m_MusicToggle;
    //画质开关
    public UIToggleButton m_QualityToggle;
    //左右手开关
    public UIToggleButton m_HandleSwitch;
    //弹幕开关
    public UIToggleButton m_BulletScreenToggleButton;
    //语音开关
    public UIToggleButton m_VoiceChatToggleButton;
    //滑屏开关
    public UIToggleButton m_SwiperToggleButton;
    //版本号
    public Text m_Version;


    private void OnEnable()
    {
        // Values are read again on every enable, so changes made elsewhere show up the next time
        // the panel opens.
        m_MusicToggle.m_IsOn = GameSettings.Inst.MusicEnable;
        m_QualityToggle.m_IsOn = GameSettings.Inst.GraphicsQuality;
        m_HandleSwitch.m_IsOn = GameSettings.Inst.HandStatus;
        m_BulletScreenToggleButton.m_IsOn = GameSettings.Inst.BulletScreenStatus;
        m_VoiceChatToggleButton.m_IsOn = GameSettings.Inst.VoiceChatStatus;
        //滑动 = Swiper
        m_SwiperToggleButton.m_IsOn = GameSettings.Inst.SwiperType == SwiperInputType.Swiper;
        m_Version.text = Application.version;
    }


    public void OnMusicToggleChange()
    {
        // Each handler takes the toggle's current m_IsOn as the new setting and picks the tip from
        // that same value.
        string tips = m_MusicToggle.m_IsOn ? Localization.TipsMusicOn : Localization.TipsMusicOff;
        GameSettings.Inst.MusicEnable = m_MusicToggle.m_IsOn;
        GameSettings.Inst.SavePlayerSettings();

        UILobby.Current.ShowTips(tips);
    }

    public void OnQualityToggleChange()
    {
        string tips = m_QualityToggle.m_IsOn ? Localization.TipsQualityOn : Localization.TipsQualityOff;
        GameSettings.Inst.GraphicsQuality = m_QualityToggle.m_IsOn;

        GameSettings.Inst.SavePlayerSettings();

        // Runs after saving, so the resolution follows the quality value just stored.
        IntroUI.AdjustResolutionToQuality();

        UILobby.Current.ShowTips(tips);
    }

    public void OnHandSwitchChange()
    {
        // On means left hand and off means right hand, both for the tip and for the stored
        // HandStatus.
        string tips = m_HandleSwitch.m_IsOn ? Localization.HandSwitchLeft : Localization.HandSwitchRight;

        GameSettings.Inst.HandStatus = m_HandleSwitch.m_IsOn;

        GameSettings.Inst.SavePlayerSettings();

        UILobby.Current.ShowTips(tips);
    }

    public void OnBulletScreenSwitchChange()
    {
        string tips = m_BulletScreenToggleButton.m_IsOn ? Localization.BulletScreenOn : Localization.BulletScreenOff;

        GameSettings.Inst.BulletScreenStatus = m_BulletScreenToggleButton.m_IsOn;

        GameSettings.Inst.SavePlayerSettings();

        UILobby.Current.ShowTips(tips);
    }

    public void OnVoiceChatSwitchChange()
    {
        string tips = m_VoiceChatToggleButton.m_IsOn ? Localization.VoiceChatOn : Localization.VoiceChatOff;

        GameSettings.Inst.VoiceChatStatus = m_VoiceChatToggleButton.m_IsOn;

        GameSettings.Inst.SavePlayerSettings();

        UILobby.Current.ShowTips(tips);
        // The server is told only inside the multiplayer game scene, so the choice takes effect in
        // the current match; in the lobby it is only saved.
        if(InGameSceneMP.Inst != null)
        {
            GameMessages.CmdUseVoiceChat request = new GameMessages.CmdUseVoiceChat();
            request.use = m_VoiceChatToggleButton.m_IsOn;
            GameNetManager.Inst.Send(request);
        }
    }

    public void OnSwiperChange()
    {
        string tips = m_SwiperToggleButton.m_IsOn ? Localization.TipsSwiperOn : Localization.TipsSwiperOff;

        // On selects swipe input; off selects the joystick type.
        GameSettings.Inst.SwiperType = m_SwiperToggleButton.m_IsOn ? SwiperInputType.Swiper : SwiperInputType.Joysitk;

        GameSettings.Inst.SavePlayerSettings();

        UILobby.Current.ShowTips(tips);
    }
}
