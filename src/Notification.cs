using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// On-screen notification with a title and a subtitle that fades in, stays, fades out and then
/// destroys itself.
/// </summary>
public class Notification : MonoBehaviour {
  public TextMeshProUGUI title;
  public TextMeshProUGUI subtitle;

  public void Appear() {
    title.alpha                               = 0f;
    subtitle.alpha                            = 0f;
    title.DOFade(1f, 0.5f);
    subtitle.DOFade(1f, 0.5f);
    title.DOFade(0f, 0.5f).SetDelay(3f);
    subtitle.DOFade(0f, 0.5f).SetDelay(3f);
    Invoke("Destroy", 3.5f);
  }
  private void Destroy() {
    Destroy(gameObject);
  }
}
