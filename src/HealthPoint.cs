/*
 * A spinning, bobbing pickup that heals a living Player by a random 25 to 50 points on contact. It
 * shows the amount as floating text and removes itself once its sound has played. The trigger box
 * is centred on the same offset the cube hovers around.
 */
using UnityEngine;

public class HealthPoint : MonoBehaviour {
  [SerializeField] private Vector3 offset                                     = new Vector3(0, 1, 0);
  private AudioSource source;
  private BoxCollider collider;
  [SerializeField] private Transform cube;
  private void Awake() {
    this.collider       = GetComponent<BoxCollider>();
    this.source         = GetComponent<AudioSource>();

    collider.center     = offset;
  }
  private void Update() {
    if(cube == null) return;
    // Turns 1 degree per frame, so spin speed follows frame rate, and bobs 0.5 above and below the
    // offset.
    cube.rotation                   = cube.rotation * Quaternion.Euler(0, 1, 0);
    cube.localPosition              = offset + new Vector3(0, Mathf.Sin(Time.time) * .5f, 0);
  }
  private void OnTriggerEnter(Collider coll) {
    if(!coll.transform.TryGetComponent(out Entity entity)) return;
    if(entity.died) return;
    if(!coll.transform.GetComponent<Player>()) return;
    // Disabling the trigger blocks a second pickup while the object waits to be destroyed.
    collider.enabled                = false;
    source.Play();
    var heal                        = Random.Range(25f, 50f);
    entity.Heal(heal);
    var text                        = Instantiate(PrefabHolder.Instance.hitText);
    text.Text("+" + Mathf.Round(heal).ToString() + " health", transform.position);
    Destroy(cube.gameObject);
    // Destruction waits for the clip's length so the pickup sound is not cut off.
    Destroy(gameObject, source.clip.length);
  }
  void OnDrawGizmos() {
    Gizmos.DrawWireCube(transform.position + offset, new Vector3(0.25f, 1, 0.25f));
  }
}
