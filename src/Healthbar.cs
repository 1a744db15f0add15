/*
 * A world-space health bar held facing the main camera. Its three images fade in and out together,
 * and the fill is scaled horizontally to the remaining health fraction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Animations;
using DG.Tweening;

public class Healthbar : MonoBehaviour {
  [SerializeField] private Image fill;
  [SerializeField] private Image bar;
  [SerializeField] private Image heart;

  private void Awake() {
    var camera                 = Camera.main;
    if(!camera) return;
    GetComponentInChildren<Canvas>().worldCamera = camera;

    var worldCameraSource    = new ConstraintSource();
    worldCameraSource.sourceTransform = camera.transform;
    worldCameraSource.weight = 1;
    GetComponentInChildren<LookAtConstraint>().SetSource(0, worldCameraSource);
    // Hides the bar instantly; callers fade it in later.
    Animate(0, 0);
  }
  public void Animate(float a = 1, float t = 0.25f, bool s = false) {
    fill.CrossFadeAlpha(a, t, s);
    bar.CrossFadeAlpha(a, t, s);
    heart.CrossFadeAlpha(a, t, s);
  }
  public void UpdateHealthbar(float v, float duration) {
    // v is a 0–1 fraction and is clamped. For example, 0.4 tweens the fill to 40% width over the
    // given duration.
    fill.rectTransform.DOScale(new Vector3(Mathf.Clamp01(v), 1, 1), duration);  
  }
}
