// Engine stand-in: audio (clips keep real samples; sources play nothing; the microphone is a device stand-in that records a quiet sine).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] m_Data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Microphone.Fill(this);
            if (m_Data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        internal void Write(int sample, float v) { if (sample * channels < m_Data.Length) for (int c = 0; c < channels; c++) m_Data[sample * channels + c] = v; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }
        bool m_Paused;

        /// <summary>
        /// Nothing plays, so isPlaying stays true until Stop or Pause, even after a non-looping
        /// clip would have ended; in Unity it turns false when playback finishes.
        /// </summary>
        public void Play() { isPlaying = true; m_Paused = false; }
        public void Stop() { isPlaying = false; m_Paused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; m_Paused = true; } }
        public void UnPause() { if (m_Paused) { isPlaying = true; m_Paused = false; } }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public static class AudioListener
    {
        public static bool pause;
        public static float volume = 1f;
    }

    // One default device; the recording position follows wall-clock or game time, whichever is further.
    public static class Microphone
    {
        class Rec { public AudioClip clip; public bool loop; public Stopwatch watch; public float startTime; public int filled; public bool stopped; }
        static Rec s_Rec;
        public static string[] devices = { "Microphone" };

        static Microphone() { EngineHost.OnReset += () => s_Rec = null; }

        /// <summary>
        /// deviceName is ignored by every member here, so any name reaches the single recording,
        /// while Unity picks the device by name, with null meaning the default one.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_Rec = new Rec { clip = clip, loop = loop, watch = Stopwatch.StartNew(), startTime = Time.unscaledTime };
            return clip;
        }

        public static void End(string deviceName) { if (s_Rec != null) { Fill(s_Rec.clip); s_Rec.stopped = true; } }
        public static bool IsRecording(string deviceName) { Update(); return s_Rec != null && !s_Rec.stopped; }
        public static int GetPosition(string deviceName) { Update(); return s_Rec != null && !s_Rec.stopped ? s_Rec.filled % Math.Max(1, s_Rec.clip.samples) : 0; }

        static void Update() { if (s_Rec != null) Fill(s_Rec.clip); }

        internal static void Fill(AudioClip clip)
        {
            var r = s_Rec;
            if (r == null || r.stopped || r.clip != clip || clip.samples == 0) return;
            double secs = Math.Max(r.watch.Elapsed.TotalSeconds, Time.unscaledTime - r.startTime);
            int target = (int)(secs * clip.frequency);
            if (!r.loop && target >= clip.samples) target = clip.samples;
            if (target - r.filled > clip.samples) r.filled = target - clip.samples;
            for (int i = r.filled; i < target; i++)
                clip.Write(i % clip.samples, 0.05f * (float)Math.Sin(2 * Math.PI * 440 * i / clip.frequency));
            r.filled = Math.Max(r.filled, target);
            if (!r.loop && r.filled >= clip.samples) r.stopped = true;
        }
    }
}
