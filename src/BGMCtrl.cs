/*
 * Plays a background clip through DOTween fades on an AudioSource that lives on its own object,
 * which survives scene loads. Volume fades in on Play and fades out on Stop or when this component
 * is destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class BGMCtrl : MonoBehaviour
{
    public string m_Path;
    public float m_Volume = 1.0f;
    public float m_FadeIn = 0.2f;
    public float m_FadeOut = 1.0f;
    public bool m_Loop = true;
    public bool m_PlayOnStart = true;
    AudioSource _audio;

    private void OnDestroy()
    {
        if(_audio != null)
        {
            // The local copy lets the completion callback reach this source after the component
            // itself is gone.
            AudioSource temp = _audio;
            _audio.DOKill();
            _audio.DOFade(0, m_FadeOut).OnComplete(() =>
            {
                Destroy(temp.gameObject);
            });
        }
    }

    void Start()
    {
        if(m_PlayOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        if(_audio != null)
        {
            // A replaced source is destroyed at once, without fading.
            Destroy(_audio.gameObject);
        }
        GameObject audioObj = new GameObject("BGM");
        GameObject.DontDestroyOnLoad(audioObj);
        _audio = audioObj.AddComponent<AudioSource>();
        _audio.loop = m_Loop;
        _audio.playOnAwake = false;
        _audio.volume = 0;
        _audio.clip = DynamicResources.Load<AudioClip>(m_Path);
        _audio.Play();
        // Kills any tween still on the source so that only this fade drives volume, from 0 up to
        // m_Volume over m_FadeIn seconds.
        _audio.DOKill();
        _audio.DOFade(m_Volume, m_FadeIn);
        Debug.Log("BGM Play");
    }

    public void Stop()
    {
        if (_audio != null)
        {
            _audio.DOKill();

            _audio.DOFade(0, m_FadeOut).OnComplete(()=>
            {
                // The object is destroyed only when the fade-out finishes; until then _audio still
                // refers to it and Pause still acts on it.
                Destroy(_audio.gameObject);
                _audio = null;
            });
        }
        Debug.Log("BGM Stop");
    }

    public void SetPlay(bool play)
    {
        if (play)
            Play();
        else
            Stop();
    }

    public void Pause(bool pause)
    {
        if (_audio != null)
        {
            if (pause)
                _audio.Pause();
            else
                _audio.UnPause();
        }
    }

    public AudioSource m_BGM
    {
        get { return _audio; }
    }
}
