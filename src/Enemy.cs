/*
 * An enemy that, each frame while alive and on the NavMesh, chases the player until within three
 * units, then stops and has its turret aim and shoot. On death it disables its turret and agent,
 * plays a sound, grants 100 XP with a notification, becomes a physics body knocked by an explosion
 * force, may drop a health pickup, and is removed five seconds later.
 */
using UnityEngine;
using UnityEngine.AI;

public class Enemy : Entity
{
    private Player player;
    private NavMeshAgent agent;
    private Animator animator;
    private Rigidbody rb;

    [SerializeField]
    private Turret turret;
    [SerializeField]
    private AudioClip deathSound;

    public override void Awake()
    {
        base.Awake();
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
    }

    public override void Start()
    {
        base.Start();
        
        player = Player.Instance;
    }

    public override void Update()
    {
        base.Update();
        // Dead or off-mesh enemies skip the agent calls, since pathing needs a placed agent.
        if (died) return;
        if (!agent.isOnNavMesh) return;
        animator.SetBool("Moving", agent.remainingDistance > 0.1f);

        if (Vector3.Distance(transform.position, player.transform.position) > 3)
        {
            agent.SetDestination(player.transform.position);
            turret.ResetAim();
        }
        else
        {
            agent.ResetPath();
            turret.Aim(player.transform.position);
            turret.Shoot(player);
        }
    }

    public override void Died()
    {
        base.Died();
        turret.ResetAim();
        turret.enabled = false;
        animator.SetBool("Moving", false);
        animator.StopPlayback();
        AudioSource.PlayOneShot(deathSound);
        Player.Instance.AddXP(100);
        PlayerUI.Instance.SpawnNotification("+100 XP", "mataste un bichito");
        agent.enabled = false;
        // Turning kinematic off lets the explosion force below move the body now that the agent no
        // longer drives it.
        rb.isKinematic = false;
        rb.AddExplosionForce(1000, transform.position + new Vector3(0f, -1f, 0f), 10);

        // Random.value above 0.5 gives roughly even odds of a pickup.
        if (Random.value > 0.5f) Instantiate(PrefabHolder.Instance.healthPoint, transform.position, Quaternion.identity);

        // Invoke by name calls the private parameterless Destroy below, which removes the whole
        // game object.
        Invoke("Destroy", 5);
    }

    public override void Damaged(float dm)
    {
        base.Damaged(dm);
    }

    private void Destroy()
    {
        Destroy(gameObject);
    }
}
