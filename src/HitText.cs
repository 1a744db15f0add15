/*
 * Floating text placed at a point that fades out and rises one unit over one second, then destroys
 * itself. Text accepts any value and shows its ToString.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class HitText : MonoBehaviour {
  public TextMeshPro text;
  private void Awake() {
    text = GetComponent<TextMeshPro>();
  }
  public void Text<T>(T t, Vector3 pos, bool special = false) {
    transform.position                        = pos;
    text.text                                 = t.ToString();
    if(special) text.color                    = Color.red;
    text.DOFade(0f, 1);
    transform.DOMoveY(transform.position.y + 1, 1);
    // Destruction is timed to match the one-second fade and rise.
    Invoke("Destroy", 1);
  }
  private void Destroy() {
    Destroy(gameObject);
  }
}
