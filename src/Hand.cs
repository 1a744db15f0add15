/*
 * Connects a hand's animator to the entity above it. Animation events are forwarded to the parent
 * Entity, and Drop releases the item held as the hand's first child and plays a throw sound.
 */
using UnityEngine;

public class Hand : MonoBehaviour {
  private Entity entity;
  private Animator animator;
  public Animator Animator { get => animator; }
  private void Awake() {
    entity = GetComponentInParent<Entity>();
    animator = GetComponent<Animator>();
  }

  public void OnAnimationEvent(string eventName) {
    entity.HandAnimationEvent(eventName);
  }

  public void Drop() {
    if(transform.childCount <= 0) return;

    if(!transform.GetChild(0).TryGetComponent(out Item item)) return;
    entity?.AudioSource?.PlayOneShot(PrefabHolder.Instance.throwSound);

    item.Drop();
  }
}
