/*
 * A default interface method that scans a sphere around the given transform and pushes nearby
 * entity rigidbodies. It skips the exploding object itself, zero-scaled objects and anything
 * without an Entity in its children.
 */
using UnityEngine;

interface IExplodable {
  public void Explode(Transform transform, float hitRadius) {
    foreach(var hit in Physics.OverlapSphere(transform.position, hitRadius)) {
      if(!hit) {
        continue;
      }

      if(hit.transform == transform) {
        continue;
      }

      if(hit.transform.localScale == Vector3.zero) {
        continue;
      }

      var hitEntity   = hit.GetComponentInChildren<Entity>();
      if(!hitEntity) {
        continue;
      }

      var hitRigidbody    = hit.GetComponent<Rigidbody>();
      if(hitRigidbody && !hitRigidbody.isKinematic) {
        // Two pushes are applied: one outward from the explosion centre, and a weaker one from a
        // point one unit below the hit object.
        hitRigidbody.AddExplosionForce(700f, transform.position, hitRadius);
        hitRigidbody.AddExplosionForce(300f, hit.transform.position + new Vector3(0, -1, 0), hitRadius);
      }

      var distance    = Vector3.Distance(transform.position, hit.transform.position);
      var damage      = Mathf.Abs(-distance + hitRadius) * 30;

      if(damage <= 0) return;
    }
  }
}
