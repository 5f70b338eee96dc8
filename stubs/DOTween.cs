// Stand-in for DOTween (DG.Tweening): a tween advances each frame in game time with DOTween's
// default ease (out-quad), sets its end value when it completes, and is then killed.
using System;
using UnityEngine;

namespace DG.Tweening {
    public class Tween {
        public bool active { get; private set; } = true;
        private bool complete;

        internal Tween(float duration, Action<float> apply) {
            var elapsed = 0f;
            PlayerLoop.AddUpdater(() => {
                if (!active) return true;
                elapsed += Time.deltaTime;
                var t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
                apply(1f - (1f - t) * (1f - t));
                if (t < 1f) return false;
                complete = true;
                active = false;
                return true;
            });
        }

        public bool IsComplete() => complete;

        public void Kill(bool complete = false) {
            active = false;
        }
    }

    public static class DOTweenModuleUI {
        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) {
            var start = target.alpha;
            return new Tween(duration, p => target.alpha = Mathf.Lerp(start, endValue, p));
        }
    }
}
