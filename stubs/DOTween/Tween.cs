// Stand-in for DOTween's core (DG.Tweening): tweens that really run on the engine's frames, with
// delay, ease, loops, OnComplete, auto-kill and kill/complete by target.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> m_Getter;
        private readonly DOSetter<T1> m_Setter;
        private readonly Func<T1, T2, float, T1> m_Lerp;
        private readonly T2 m_End;
        private T1 m_Start;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> lerp)
        {
            this.target = target;
            this.duration = duration;
            m_Getter = getter;
            m_Setter = setter;
            m_End = endValue;
            m_Lerp = lerp;
        }

        // The start value is read when the tween starts playing, i.e. after its delay.
        internal override void Startup() { m_Start = m_Getter(); }
        internal override void Apply(float t) { m_Setter(m_Lerp(m_Start, m_End, t)); }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub defines only three eases, while DOTween's Ease offers many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, InBack }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal bool active = true, started;
        internal bool independent = DOTween.defaultTimeScaleIndependent;
        private float m_Elapsed;
        private int m_Done;

        internal abstract void Startup();
        internal abstract void Apply(float t);

        private int TotalLoops => loops < 0 ? int.MaxValue : Math.Max(1, loops);

        internal void Step(float dt)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return;
                dt = -delay;
                delay = 0f;
            }
            if (!started) { started = true; Startup(); }
            m_Elapsed += dt;
            if (duration > 0f)
            {
                while (m_Elapsed >= duration && m_Done < TotalLoops - 1) { m_Elapsed -= duration; m_Done++; }
                if (m_Elapsed < duration) { Set(m_Done, m_Elapsed / duration); return; }
            }
            Finish(true);
        }

        private void Set(int loop, float frac)
        {
            float x = loopType == LoopType.Yoyo && (loop & 1) == 1 ? 1f - frac : frac;
            switch (ease)
            {
                case Ease.Linear: break;
                case Ease.InBack: x = x * x * (2.70158f * x - 1.70158f); break;
                default: x = -x * (x - 2f); break;
            }
            Apply(x);
        }

        private void Finish(bool callbacks)
        {
            Set(loops < 0 ? m_Done : TotalLoops - 1, 1f);
            active = false;
            // Only a true flag calls OnComplete in this stub, so Complete(false) ends the tween
            // silently, unlike DOTween, where Complete still fires the tween's OnComplete.
            if (callbacks) onComplete?.Invoke();
        }

        // Jumps to the end (infinite loops have no end and are left running).
        internal void Complete(bool callbacks)
        {
            if (!active || loops < 0) return;
            if (!started) { started = true; Startup(); }
            delay = 0f;
            Finish(callbacks);
        }
    }

    public abstract class Tweener : Tween { }

    public static class DOTween
    {
        public static bool defaultTimeScaleIndependent;

        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static bool s_Hooked;
        private static float s_LastUnscaled;

        public static TweenerCore<Vector2, Vector2, Plugins.Options.VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new TweenerCore<Vector2, Vector2, Plugins.Options.VectorOptions>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                s_LastUnscaled = Time.unscaledTime;
                EngineHost.FrameTick += Tick;
                EngineHost.OnReset += Clear;
            }
            s_Tweens.Add(t);
            return t;
        }

        internal static int ForTarget(object target, Action<Tween> act)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.active && ReferenceEquals(t.target, target)) { act(t); n++; }
            }
            return n;
        }

        private static void Tick()
        {
            float u = Time.unscaledTime, ud = u - s_LastUnscaled;
            s_LastUnscaled = u;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active) continue;
                // A tween whose target was destroyed is killed.
                if (t.target is UnityEngine.Object o && o == null) { t.active = false; continue; }
                try { t.Step(t.independent ? ud : Time.deltaTime); }
                catch (Exception e) { t.active = false; Debug.LogWarning("DOTween: tween killed after an error: " + e); }
            }
            s_Tweens.RemoveAll(t => !t.active);
        }

        private static void Clear()
        {
            s_Tweens.Clear();
            defaultTimeScaleIndependent = false;
            s_Hooked = false;
            EngineHost.FrameTick -= Tick;
            EngineHost.OnReset -= Clear;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete(true);
            t.active = false;
        }

        public static bool IsPlaying(this Tween t) => t != null && t.active;
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
    }
}
