// Stand-in for DOTween (DG.Tweening): tweens that move their values over scaled or unscaled time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T value);

    public class Tween {
        internal Object target;
        internal Func<Action<float>> begin;
        internal Action<float> apply;
        internal Func<float, float> ease = p => 1 - (1 - p) * (1 - p);
        internal float duration, delay, elapsed;
        internal bool unscaled, done;
        internal TweenCallback onComplete;

        internal void Advance(float dt) {
            elapsed += dt;
            if (elapsed < delay) return;
            var p = duration <= 0 ? 1 : Math.Min(1, (elapsed - delay) / duration);
            Apply(p);
        }

        void Apply(float p) {
            try {
                apply ??= begin();
                apply(ease(p));
                if (p < 1) return;
                done = true;
                onComplete?.Invoke();
            }
            catch (Exception e) {
                done = true;
                Debug.LogException(e);
            }
        }

        public void Complete() { if (!done) Apply(1); }
        /// <summary>
        /// Takes no complete argument here, so a kill never runs onComplete; DOTween's Kill(true)
        /// completes the tween before killing it.
        /// </summary>
        public void Kill() => done = true;
    }

    public class Tweener : Tween { }

    public static class DOTween {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Run(Object target, float duration, bool unscaled, Func<Action<float>> begin) {
            var t = new Tweener { target = target, duration = duration, unscaled = unscaled, begin = begin };
            tweens.Add(t);
            return t;
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Run(null, duration, false, () => p => setter(startValue + (endValue - startValue) * p));

        // A tween whose target is destroyed stops.
        internal static void UpdateAll() {
            foreach (var t in tweens.ToList()) {
                if (!t.done && ((object)t.target == null || t.target)) t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                else t.done = true;
                if (t.done) tweens.Remove(t);
            }
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions {
        public static void DOKill(this Component target) {
            // Returns nothing and has no complete argument in this stub, unlike DOTween, whose
            // DOKill returns how many tweens it killed and can complete them first.
            foreach (var t in DOTween.tweens) if (t.target == target) t.Kill();
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Run(target, duration, false, () => {
                var start = target.color.a;
                return p => { var c = target.color; c.a = start + (endValue - start) * p; target.color = c; };
            });

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.Run(target, duration, false, () => {
                var start = target.position.y;
                return p => { var v = target.position; v.y = start + (endValue - start) * p; target.position = v; };
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Run(target, duration, false, () => {
                var start = target.localScale;
                return p => target.localScale = start + (endValue - start) * p;
            });

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Run(target, duration, false, () => {
                var start = target.localRotation;
                var end = Quaternion.Euler(endValue);
                return p => target.localRotation = Quaternion.Slerp(start, end, p);
            });

        // Turns the camera by random angles up to strength, vibrato times a second, fading out; ends where it began.
        public static Tweener DOShakeRotation(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut = true) {
            var t = DOTween.Run(target.transform, duration, false, () => {
                var tr = target.transform;
                var start = tr.localRotation;
                var offset = Vector3.zero;
                int lastShake = -1;
                return p => {
                    int shake = (int)(p * duration * vibrato);
                    if (shake != lastShake) {
                        lastShake = shake;
                        var s = strength * (fadeOut ? 1 - p : 1);
                        offset = new Vector3(UnityEngine.Random.Range(-s, s), UnityEngine.Random.Range(-s, s), 0);
                    }
                    tr.localRotation = p >= 1 ? start : start * Quaternion.Euler(offset);
                };
            });
            t.ease = p => p;
            return t;
        }
    }
}
