/*
 * Records from the default microphone for at most m_RecordTimeSec seconds at m_SamplingRate, with
 * a coroutine that raises a countdown event each second and stops the recording when time runs
 * out. Recorded samples convert to 16-bit PCM bytes and back into a mono AudioClip for playback on
 * the attached AudioSource, which raises onPlayStop after the clip's length. inputLevel reports
 * the peak of the most recent 1024 samples while recording.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class SoundRecoder : MonoBehaviour
{
    //録音最大時間
    public int m_RecordTimeSec = 5;
    //録音サンプリング周波数
    public int m_SamplingRate = 22050;

    public UnityEvent onRecordStop;
    public UnityEvent onPlayStop;

    public UnityEvent onRecordCountDown;

    private AudioClip m_AudioClip = null;
    /// <summary>
    /// Whole seconds elapsed since recording started; GetRemainTime subtracts it from the limit.
    /// </summary>
    private int countDwon = 0;

    void Start()
    {
        
    }

    void Update ()
    {
        
    }

    public int samplingRate
    {
        get
        {
            return m_SamplingRate;
        }
    }

    public  int GetRecordTimeSec()
    {
        return m_RecordTimeSec;
    }
    //録音開始
    public void StartRecord()
    {
        Debug.Log("StartRecord " + m_RecordTimeSec);
        countDwon = 0;
        // A null device means the default microphone; loop false makes the clip stop filling once
        // m_RecordTimeSec seconds are captured.
        m_AudioClip = Microphone.Start(null, false, m_RecordTimeSec, m_SamplingRate);

        StartCoroutine(TimeDown());
    }

    //録音停止
    public void StopRecord()
    {
        Debug.Log("StopRecord");

        Microphone.End(null);

        onRecordStop.Invoke();
    }

    //byte配列の取得
    public byte[] GetClipData()
    {
        return AudioClip2Byte(ref m_AudioClip);
    }

    //AudioClip→byte配列
    public static byte[] AudioClip2Byte(ref AudioClip m_AudioClip)
    {
        if (m_AudioClip == null)
        {
            Debug.Log("m_AudioClip is null");
            return null;
        }

        //録音データ取得
        float[] data = new float[m_AudioClip.samples];
        // Reads from the start of the clip, including any part the recording never reached.
        m_AudioClip.GetData(data, 0);

        byte[] intData = new byte[data.Length * 2];

        //float型の録音データをshort型に変換
        int rescaleFactor = 32767;

        // Each float is scaled by 32767 and truncated: 1.0 becomes 32767, -1.0 becomes -32767, and
        // 0.5 becomes 16383.
        for (int i = 0; i < data.Length; i++)
        {
            short temshort = (short)(data[i] * rescaleFactor);
            Byte[] temdata = System.BitConverter.GetBytes(temshort);
            // Two bytes per sample in BitConverter's platform byte order; 5 s at 22050 Hz gives
            // 110250 samples and 220500 bytes.
            intData[i * 2] = temdata[0];
            intData[i * 2 + 1] = temdata[1];
        }

        // Only a clip with zero samples reaches this branch, producing an empty array.
        if (intData == null || intData.Length <= 0)
        {
            Debug.Log("GetClipData intData is null");
            return null;
        }
        return intData;
    }

    //byte配列→AudioClip
    public static AudioClip Byte2AudioClip(byte[] byteData, int fs)
    {
        // An odd trailing byte is dropped by the integer division.
        short[] intData = new short[byteData.Length / 2];
        //byte配列をshort配列に変換
        for (int i = 0; i < intData.Length; i++)
        {
            intData[i] = BitConverter.ToInt16(byteData, i * 2);
        }

        float[] data = new float[intData.Length];
        //short配列をfloat配列に変換
        int rescaleFactor = 32767; //to convert float to Int16

        for (int i = 0; i < intData.Length; i++)
        {
            // Inverse of the encoding scale; -32768 maps slightly below -1.
            data[i] = (float)intData[i] / (float)rescaleFactor;
        }

        // fs must equal the recording rate, otherwise playback runs at the wrong speed and pitch.
        AudioClip audioClip = AudioClip.Create("playRecordClip", intData.Length, 1, fs, false);
        audioClip.SetData(data, 0);

        return audioClip;
    }

    IEnumerator TimeDown()
    {
        countDwon = 0;
        // Waits a frame at a time, while recording, until the device has delivered its first
        // sample.
        while (Microphone.IsRecording(null) && !(Microphone.GetPosition(null) > 0))
        {
            yield return null;
        }
        // Raises the countdown event once per second; leaves without further events if recording
        // stops early, for example through StopRecord.
        while (countDwon < m_RecordTimeSec)
        {
            if(Microphone.IsRecording(null) == false)
            {
                Debug.Log("IsRecording false");
                yield break;
            }

            onRecordCountDown.Invoke();

            yield return new WaitForSeconds(1);

            countDwon++;

            
        }
        // After the full count, one last countdown event (remaining time 0), then StopRecord,
        // which raises onRecordStop.
        if (countDwon >= m_RecordTimeSec)
        {
            onRecordCountDown.Invoke();
            StopRecord();
        }
        yield return 0;
    }

    public int GetRemainTime()
    {
        // Counts from m_RecordTimeSec down to 0 as TimeDown progresses.
        return m_RecordTimeSec - countDwon;
    }

    //録音データの再生
    public void PlayRecord(byte[] data)
    {
        StartCoroutine(CoroutinePlayRecord(data));
    }

    IEnumerator CoroutinePlayRecord(byte[] data)
    {
        var audioSource = GetComponent<AudioSource>();
        audioSource.clip = Byte2AudioClip(data, m_SamplingRate);
        audioSource.mute = false;
        audioSource.Play();

        // Clip length is sample count divided by m_SamplingRate, so onPlayStop fires when playback
        // ends.
        yield return new WaitForSeconds(audioSource.clip.length);

        onPlayStop.Invoke();
    }

    public void SetMute(bool mute)
    {
        var audioSource = GetComponent<AudioSource>();
        audioSource.mute = mute;
    }

    /// <summary>
    /// Reused between inputLevel reads to avoid allocating each frame.
    /// </summary>
    private float[] samples;

    public float inputLevel
    {
        get
        {
            if (Microphone.IsRecording(null))
            {
                int test_sample = 1024;
                if (samples == null)
                {
                    samples = new float[test_sample];
                }
                for (int i = 0; i < test_sample; i++)
                {
                    samples[i] = 0.0f;
                }
                // Reads the 1024 samples ending just before the write position: at position 3000
                // the offset is 1975, covering samples 1975 to 2998. Early in a recording the
                // offset is negative and the level is 0.
                int offset = Microphone.GetPosition(null) - (test_sample + 1);

                if (offset < 0)
                {
                    return 0.0f;
                }

                //一定時間分のマイク音声を取得
                m_AudioClip.GetData(samples, offset);

                //取得した音声の音圧を調べる
                float max = 0f;

                // Takes the largest positive sample, so negative peaks are not counted and the
                // level starts from 0.
                for (int i = 0; i < test_sample; ++i)
                {
                    float value = samples[i];
                    if (max < value)
                    {
                        max = value;
                    }
                }

                return max;
            }

            return 0.0f;
        }
    }
}
