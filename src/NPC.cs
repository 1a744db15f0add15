/*
 * Drives a non-player Entity that wanders on the NavMesh until it is damaged, then chases and
 * attacks the damager with the weapon found under weaponHolder. Update runs a state machine over
 * currentAction. None picks a wander point, Walking waits for arrival, and Attacking calls Attack
 * every frame. Attack reverts to None and returns the weapon when the target dies or is gone. On
 * death the agent is disabled and the body is thrown by physics.
 */
using UnityEngine;
using UnityEngine.AI;

public class NPC : Entity {
    private NPCAction currentAction;
    /// <summary>
    /// Half the side of the wander square: each wander target lies within 5 units on x and on z.
    /// </summary>
    private float range = 5f;

    private Entity focusedEntity;
    private NavMeshAgent agent;
    private Rigidbody rb;
    [SerializeField] private Transform weaponHolder;
    private IWeapon weapon;
    private bool weaponLookedUp = false;

    public override void Awake() {
        base.Awake();
        agent = GetComponent<NavMeshAgent>();
        rb = GetComponent<Rigidbody>();
    }


    public override void Update() {
        base.Update();


        if (died) return;
        if (currentAction == NPCAction.None) Walk();
        else if (currentAction == NPCAction.Walking) {
            // Once the wander target is reached the NPC is idle again, so the next Update picks a
            // new one.
            if (!agent.pathPending && agent.remainingDistance <= 0.1f) {
                currentAction = NPCAction.None;
            }
        }
        else if (currentAction == NPCAction.Attacking) {
            Attack(focusedEntity);
        }
    }

    public override void Died() {
        base.Died();
        agent.enabled = false;
        rb.isKinematic = false;
        // The explosion centre is one unit below the NPC, so a force of 100 within radius 10
        // throws the body upward.
        rb.AddExplosionForce(100, transform.position + new Vector3(0, -1, 0), 10);
        Hand.Drop();
    }

    /// <summary>
    /// Any damage makes the damager the focus right away, overriding wandering or an earlier
    /// target.
    /// </summary>
    public override void Damaged(float damage, Entity entity) {
        base.Damaged(damage);

        Attack(entity);
    }

    private void Attack(Entity entity) {
        var item = weapon as Item;
        if (!entity || entity.died) {
            focusedEntity = null;
            currentAction = NPCAction.None;
            // When the target dies or is gone, the held weapon goes back to the weapon holder.
            if (item) {
                item.Drop(weaponHolder);
            }
            return;
        }

        // weaponLookedUp records that a weapon lookup was already tried, so an NPC without a weapon
        // stops attacking for good.
        if (weapon == null && weaponLookedUp) return;
        focusedEntity = entity;
        currentAction = NPCAction.Attacking;
        if (weapon == null) {
            weaponLookedUp = true;
            if (weaponHolder.childCount <= 0) return;
            // Only the first child of weaponHolder is checked; if it lacks an IWeapon, weapon
            // stays null for good.
            weapon = weaponHolder.GetChild(0)?.GetComponent<IWeapon>();
            item = weapon as Item;
        }

        // Default reach is 2 units, 15 for a Gun, and the stick's own HitRadius for a Stick.
        var attackRange = 2f;
        if (weapon is Gun) attackRange = 15f;
        else if (weapon is Stick stick) attackRange = stick.HitRadius;

        if (Vector3.Distance(transform.position, focusedEntity.transform.position) > attackRange) {
            agent.SetDestination(focusedEntity.transform.position);
        }
        else {
            agent.ResetPath();
            if (weapon is Gun) {
                // Aims ahead of the target: its position levelled to the NPC's height, plus its
                // horizontal velocity times the distance. A target 10 units away moving 2 units
                // per second along x is aimed 20 units ahead on x. This needs a Rigidbody on the
                // target.
                var pos = new Vector3(entity.transform.position.x, transform.position.y,entity.transform.position.z);
                var v = entity.GetComponent<Rigidbody>().velocity;
                var distance= Vector3.Distance(transform.position, entity.transform.position);
                transform.LookAt(pos + Vector3.Scale(v,new Vector3(1,0,1))*distance);
            }

            // Runs on every attack step, moving the weapon back into the NPC's hand before each
            // use.
            if (item != null) item.PickUp(this);
            weapon.Attack(entity);
        }
    }


    private void Walk() {
        if (!agent.isOnNavMesh) return;
        currentAction = NPCAction.Walking;
        // The target is random within plus or minus range on x and z, relative to the current
        // position.
        agent.SetDestination(transform.position + new Vector3(Random.Range(-range, range), 0,
            Random.Range(-range, range)));
    }
}
