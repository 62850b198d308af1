/*
 * Owns the in-game black cover and the background music, reachable through the static Inst set in
 * Awake. The screen starts fully black, and FadeScreen fades it out, clears the death flag and
 * starts the music if enabled. A player death stops the music, and afterwards the music setting
 * can restart it only once FadeScreen has run again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour
{
    public CanvasGroup m_Black;

    public static InGameUI Inst;

    public float m_FadeDuration = 0.5f;
    public float m_BGMFadeVolume = .1f;
    public float m_BGMFadeDuration = .3f;
    private BGMCtrl m_BGM;
    private bool m_DidDead;

    void Awake()
    {
        Inst = this;
        
        m_BGM = GetComponent<BGMCtrl>();

        // These subscriptions are removed in OnDestroy so the static events stop calling this
        // object after it is destroyed.
        PlayerController.OnPlayerDead += OnPlayerDie;

        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnMusicChanged += UpdateSettings;
        }
    }

    void OnDestroy()
    {
        PlayerController.OnPlayerDead -= OnPlayerDie;

        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnMusicChanged -= UpdateSettings;
        }
    }

    void Start()
    {
        m_Black.gameObject.SetActive(true);
        m_Black.alpha = 1;

        if (StatisticsReport.Inst != null)
        {
            StatisticsReport.Inst.LossStat("InGameUI");
            StatisticsReport.Inst.ActiveStat("InGameUI");
        }
        
    }
    void OnPlayerDie()
    {
        m_DidDead = true;
        PlayBGM(false);
        if (InGameReport.Inst != null)
        {
            InGameReport.Inst.OnDead();
        }
    }

    void UpdateSettings()
    {
        PlayBGM(!m_DidDead && GameSettings.Inst.MusicEnable);
    }

    void PlayBGM(bool playBGM)
    {
        if (m_BGM != null)
        {
            if (playBGM)
            {
                m_BGM.Play();
            }
            else
            {
                m_BGM.Stop();
            }
        }
    }

    // Actions
    public void FadeBGM(bool fadeOut)
    {
        if (m_BGM != null
            && m_BGM.m_BGM != null)
        {
            // Killing running tweens first stops an earlier fade from overriding this one.
            m_BGM.m_BGM.DOKill(false);
            if (fadeOut)
            {
                // Fading out lowers the volume to m_BGMFadeVolume, 0.1 by default, instead of
                // silencing it; fading back in restores full volume.
                m_BGM.m_BGM.DOFade(m_BGMFadeVolume, m_BGMFadeDuration);
            }
            else
            {
                m_BGM.m_BGM.DOFade(1, m_BGMFadeDuration);
            }
        }
    }

    public void SetBlack()
    {
        m_Black.gameObject.SetActive(true);
        m_Black.alpha = 1;
    }

    public void FadeScreen()
    {
        m_Black.DOFade(0, m_FadeDuration).OnComplete(() => { m_Black.gameObject.SetActive(false); });
        m_DidDead = false;
        PlayBGM(GameSettings.Inst.MusicEnable);
    }

    public bool IsBlack()
    {
        // The cover counts as black only while it is almost fully opaque, so a fade-out that has
        // begun already returns false.
        return m_Black.gameObject.activeSelf && m_Black.alpha > 0.99f;
    }
}
