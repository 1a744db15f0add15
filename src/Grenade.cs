/*
 * A throwable item for a non-bot holder: pressing click arms it and sets the hand's throw
 * animation, and releasing drops it. Arming frees the secure rigidbody as a physics body removed
 * after five seconds, and schedules the ExplosiveEntity's explosion after explodeTime seconds.
 */
using UnityEngine;

public class Grenade : Item
{
    [SerializeField]
    private Rigidbody secure;
    private ExplosiveEntity explosive;

    [SerializeField]
    private float explodeTime = 3f;

    public bool dropped = false;

    protected override void Awake()
    {
        base.Awake();
        explosive = GetComponent<ExplosiveEntity>();
        onDrop += OnDrop;
    }

    protected override void Update()
    {
        base.Update();
        if (bot) return;
        // Once dropped, click input no longer affects this grenade.
        if (isDropped) return;
        if (Player.Instance.Input.actions["click"].WasPressedThisFrame())
        {
            holder.Hand?.Animator?.SetBool("isHoldingThrowable", true);
            Activate();
        }
        if (Player.Instance.Input.actions["click"].WasReleasedThisFrame()) Drop();
    }

    private void Activate()
    {
        secure.transform.parent = null;
        secure.isKinematic = false;
        Destroy(secure.gameObject, 5);
        // The explosion is timed from arming, not release, so holding the grenade eats into the
        // fuse.
        Invoke(nameof(Explode), explodeTime);
    }

    private void OnDrop()
    {
        // Clears the throw pose when the grenade leaves the hand.
        holder.Hand.Animator.SetBool("isHoldingThrowable", false);
    }

    public void Explode()
    {
        explosive.Explode(); 
    }
}
