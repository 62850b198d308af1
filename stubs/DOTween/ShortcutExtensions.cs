// Stand-in for DOTween's shortcut extensions (core and the UI, Sprite and Audio modules): DO* tweens
// on engine components, each recording its component as target for DOKill/DOComplete.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static TweenerCore<float, float, FloatOptions> F(object target, DOGetter<float> g, DOSetter<float> s, float end, float d)
            => DOTween.Add(new TweenerCore<float, float, FloatOptions>(target, g, s, end, d, (a, b, t) => a + (b - a) * t));

        private static TweenerCore<Vector2, Vector2, VectorOptions> V2(object target, DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float d)
            => DOTween.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(target, g, s, end, d, (a, b, t) => a + (b - a) * t));

        private static Color WithAlpha(Color c, float a) { c.a = a; return c; }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(target, () => target.localScale, x => target.localScale = x, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration)
            => F(target, () => target.orthographicSize, x => target.orthographicSize = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => F(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        // Image and Text (both Graphics): the alpha of the color.
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
            => F(target, () => target.color.a, x => target.color = WithAlpha(target.color, x), endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.Add(new TweenerCore<Color, Color, VectorOptions>(target, () => target.color, x => target.color = x, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));

        public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => F(target, () => target.color.a, x => target.color = WithAlpha(target.color, x), endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => F(target, () => target.volume, x => target.volume = x, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => V2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = snapping ? (float)System.Math.Round(x) : x;
                target.anchoredPosition = p;
            }, endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.ForTarget(target, t => t.Kill(complete));

        /// <summary>
        /// In this stub, DOComplete with the default withCallbacks false completes the tween
        /// without calling its OnComplete, unlike DOTween, where completing a tween still fires its
        /// OnComplete and withCallbacks only affects the internal callbacks of Sequences.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.ForTarget(target, t => t.Complete(withCallbacks));
    }
}
