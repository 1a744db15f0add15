/*
 * An Entity that explodes when it dies or when Explode is called. It has TimeHandler tween time
 * scale to 0.1, then back to 1 after a one-second delay, and pushes and damages each other Entity
 * found by collider within hitRadius. It then spawns an explosion effect and destroys itself.
 * Collisions with rigidbodies hurt it by the hitter's speed times mass.
 */
using DG.Tweening;
using UnityEngine;

public class ExplosiveEntity : Entity
{
    private Collider localCol;
    [SerializeField]
    private float hitRadius = 5;

    public override void Awake()
    {
        base.Awake();
        localCol = GetComponent<Collider>();
    }

    public override void Died()
    {
        base.Died();
        Explode();
    }

    public void Explode()
    {
        TimeHandler.Instance.TweenTimeScale(0.1f, 0.1f, false);
        TimeHandler.Instance.TweenTimeScale(1f, 1f, false).SetDelay(1);

        foreach (Collider col in Physics.OverlapSphere(transform.position, hitRadius))
        {
            if (!col)
            {
                continue;
            }
            if (col == localCol)
            {
                continue;
            }
            if (col.transform.localScale == Vector3.zero)
            {
                continue;
            }
            // The Entity is searched on the collider's object and its children.
            Entity entity = col.GetComponentInChildren<Entity>();
            if(!entity)
            {
                continue;
            }
            Rigidbody rb = col.GetComponent<Rigidbody>();
            if (rb && !rb.isKinematic)
            {
                rb.AddExplosionForce(10, transform.position, hitRadius, 10, ForceMode.Impulse);
            }
            float distance = Vector3.Distance(transform.position, col.transform.position);
            // With radius 5, a centre 2 units away takes (5 - 2) * 30 = 90 damage, and a centre at
            // distance 0 takes 150.
            float factor = (-distance + hitRadius) * 30;
            // A centre at or beyond the radius takes no damage; the rest are still hit.
            if (factor <= 0) continue;
            // Passing this records the explosive as attacker and plays the victim's hit sound.
            // Another ExplosiveEntity brought to zero here explodes in turn from inside this loop.
            entity.TakeDamage(factor, this);
        }
        Instantiate(PrefabHolder.Instance.explosionObject, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!AudioSource) return;
        Rigidbody rb = collision.rigidbody;
        if (!rb) return;
        float force = rb.velocity.magnitude;
        if (force <= 0) return;
        // A body moving at 10 m/s with mass 2 deals 20 damage, which can make this entity die and
        // explode.
        TakeDamage(force * rb.mass);
        AudioSource.PlayOneShot(RandomHitSound());
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, hitRadius);
    }
}
