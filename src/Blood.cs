/*
 * A particle component that drains its parent Entity's Health by damageFactor every damageRate
 * seconds. It removes itself after the particle duration, and Died stops emission and detaches it.
 */
using UnityEngine;

public class Blood : MonoBehaviour
{
    private ParticleSystem particles;
    
    private Entity entity;

    private float lastDamage;
    [SerializeField]
    private float damageRate, damageFactor;

    void Start()
    {
        entity = GetComponentInParent<Entity>();
        particles = GetComponent<ParticleSystem>();
        // Only this component is destroyed, not its game object.
        Destroy(this, particles.main.duration);
    }

    void Update()
    {
        if (Time.time < lastDamage + damageRate) return;
        lastDamage = Time.time;
        if (entity) entity.Health -= damageFactor;
    }

    public void Died()
    {
        particles?.Stop();
        transform.SetParent(null);
    }
}
