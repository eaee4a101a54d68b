// Stand-in for DOTween (DG.Tweening): DOColor tweens a Graphic's colour over the duration in scaled time, then calls OnComplete.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        internal TweenCallback onComplete;

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            var tween = new Tweener();
            Engine.StartRoutine(null, Run(target, endValue, duration, tween), null);
            return tween;
        }

        static IEnumerator Run(Graphic target, Color endValue, float duration, Tweener tween)
        {
            Color start = target.color;
            for (float elapsed = 0; elapsed < duration; elapsed += Time.deltaTime)
            {
                yield return null;
                // Interpolates linearly, unlike DOTween's default OutQuad ease.
                target.color = Color.Lerp(start, endValue, Mathf.Clamp((elapsed + Time.deltaTime) / duration, 0, 1));
            }
            if (duration <= 0) yield return null;
            target.color = endValue;
            tween.onComplete?.Invoke();
        }
    }
}
