/*
 * A singleton that tweens Time.timeScale and keeps the physics step proportional to it.
 */
using DG.Tweening;
using UnityEngine;

public class TimeHandler : MonoBehaviour {
    public static TimeHandler Instance;

    private Tweener currentTween;

    private void Awake() => Instance = this;

    public Tweener TweenTimeScale(float newTimeScale = 1f, float duration = 1f, bool killTween = false) {
        // Without killTween, a running tween keeps writing the time scale alongside the new one.
        if (killTween) this.currentTween?.Kill();

        this.currentTween = DOTween.To(x => {
            Time.timeScale = x;
            // At timeScale 0.5 the physics step becomes 0.01 s.
            Time.fixedDeltaTime = Time.timeScale * 0.02f;
        }, Time.timeScale, newTimeScale, duration).SetUpdate(true);

        return this.currentTween;
    }
}
