/*
 * Plays the splash: after m_DelayTime the intro fades in, stays for m_ShowTime seconds, and then
 * the next scene in build order is loaded. Start copies the DPI targets into statics, so the
 * static AdjustResolutionToQuality uses the values set by the most recent Start.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class IntroUI : MonoBehaviour {

    public CanvasGroup m_Intro;
    public float m_DelayTime = 0.1f;
    public float m_FadeInTime = 0.3f;
    public float m_ShowTime = 1f;
    public float m_HighQualityDPI = 440f;
    public float m_LowQualityDPI = 320f;

    static float m_HighDPI;
    static float m_LowDPI;

    void Start () {
        OppoAdapter.Initialize();

        m_Intro.alpha = 0f;
        m_HighDPI = m_HighQualityDPI;
        m_LowDPI = m_LowQualityDPI;

        AdjustResolutionToQuality();

        Invoke("BeginFadeIn", m_DelayTime);
    }

    void BeginFadeIn()
    {
        m_Intro.DOFade(1f, m_FadeInTime).OnComplete(() => { Invoke("LoadScene", m_ShowTime); });
    }

    void LoadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    public static void AdjustResolutionToQuality()
    {
        bool isHighQuality = PlayerPrefs.GetInt("GraphicsQuality", 0) > 0;
        float dpi = isHighQuality ? m_HighDPI : m_LowDPI;

        // Scales the resolution toward the target DPI, never above native and never below 20%; for
        // example, a 480 DPI screen at low quality (320) renders at two thirds of its width and
        // height.
        float scaleRatio = Mathf.Clamp(dpi / ScreenResolution.dpi, 0.2f, 1f);
        int width = (int)(scaleRatio * ScreenResolution.width);
        int height = (int)(scaleRatio * ScreenResolution.height);

        ScreenResolution.SetResolution(width, height);

        Debug.Log(isHighQuality ? "High Quality" : "Low Quality");
    }
}
