/*
 * A projectile that records its spawn point and flies along its up axis at speed. On its first hit
 * on any body other than the gun's own, it passes origin and the collision to the gun and destroys
 * itself.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float speed = 20f;
    public Vector3 origin;

    public Gun gun;
    private Rigidbody rb;
    private bool impacted = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Start()
    {
        origin = transform.position;
        rb.velocity = transform.up * speed;
    }

    void OnCollisionEnter (Collision collision)
    {
        if (collision.rigidbody == gun.Rigidbody) return;
        if (impacted) return;
        impacted = true;
        gun.ApplyImpact(origin, collision);
        Destroy(gameObject);
    }
}
