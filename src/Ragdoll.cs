/*
 * Switches a character between animation and physics and plays impact sounds. In ragdoll mode the
 * Animator is off and every child Rigidbody is non-kinematic. Body-part scripts forward collisions
 * here, and repeated contacts with one transform sound once until that contact exits.
 */
using Unity.VisualScripting;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    private AudioSource source;
    private Animator animator;
    private Transform lastImpactTransform;
    private void Awake()
    {
        source = GetComponentInChildren<AudioSource>();
        animator = GetComponent<Animator>();

        // Starts animated, with every part Rigidbody kinematic.
        ToggleRagdoll(false);
    }
    
    bool ragdoll = false;
    
    public void ToggleRagdoll()
    {
        ToggleRagdoll(!ragdoll);
    }

    public void ToggleRagdoll(bool toggle)
    {
        animator.enabled = !toggle;
        ragdoll = toggle;

        foreach (var part in GetComponentsInChildren<Transform>())
        {
            if (part.TryGetComponent(out Rigidbody r)) r.isKinematic = !toggle;
        }
    }

    public void Collision(Collision collision, Transform part)
    {
        // A transform that is still in contact from the last sounded impact is ignored until
        // CollisionExit clears it.
        if (lastImpactTransform == collision.transform) return;
        
        Debug.Log("Impact: " + part.name + " - " + collision.transform.name);
        if (ragdoll && source)
        {
            lastImpactTransform = collision.transform;
            // Volume is impulse/5 clamped to 0.25–0.75. For example, an impulse of 2.5 gives 0.5,
            // and one of 10 caps at 0.75.
            source.volume = Mathf.Clamp(collision.impulse.magnitude / 5, .25F, .75F);
            source.Play();
        }
    }

    public void CollisionExit(Collision collision, Transform part)
    {
        if (lastImpactTransform == collision.transform)
            lastImpactTransform = null;
    }
}
