using UnityEngine;

/// <summary>
/// Sits on each ragdoll part and hands its collisions to the Ragdoll above it.
/// </summary>
public class RagdollPart : MonoBehaviour
{
    private Ragdoll ragdoll;

    void Awake()
    {
        ragdoll = GetComponentInParent<Ragdoll>();
    }

    void OnCollisionEnter(Collision collision)
    {
        ragdoll.Collision(collision, transform);
    }

    void OnCollisionExit(Collision collision)
    {
        ragdoll.CollisionExit(collision, transform);
    }
}
