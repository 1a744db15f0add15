/*
 * A melee weapon item that swings on player input or through IWeapon.Attack, and applies damage
 * later when the hand animation reports its hit frame. SwingSword enforces the cooldown and shakes
 * the camera for the player. It then sets the hand animator's "Hit" trigger. The animation's
 * "SwordHit" event starts HitTheThings, which sweeps a sphere around the tip. For each valid
 * entity collider it pushes the rigidbody, computes distance-based damage, spawns hit text and
 * blood, and damages the entity, pausing between targets. A swing sound plays only when nothing
 * was damaged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

public class Stick : Item, IWeapon {
    /// <summary>
    /// Unscaled time of the last accepted swing. It starts at 0, so swings during the first
    /// cooldown seconds after startup are ignored.
    /// </summary>
    private float lastUse;
    /// <summary>
    /// One instance is reused for every pause in HitTheThings. WaitForSeconds runs on scaled time,
    /// so slow motion stretches the gap between targets.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(multiHitDelay);

    /* ------------------------------------------------------------------------------------ Private Variables */

    [Header("Camera Shake")]
    [SerializeField] private float shakeDuration = 0.25f;
    [SerializeField] private float shakeStrength = 50f;
    [SerializeField] private int shakeVibrato = 10;
    [SerializeField] private float shakeRandomness = 90f;

    [Header("Sword")]
    [SerializeField] private float hitRadius = 2f;
    /// <summary>
    /// Seconds between swings, checked against unscaled time so time-scale tweens do not change it.
    /// </summary>
    [SerializeField] private float cooldown = 0.25f;

    /* ------------------------------------------------------------------------------------ Accesors & Mutators */

    public float HitRadius { get { return hitRadius; } }

    /* ------------------------------------------------------------------------------------ Protected Functions */

    protected override void Awake() {
        base.Awake();
        // Kept so the hit sweep can skip the sword's own collider.
        this.localCol = this.transform.GetComponent<Collider>();
    }

    protected override void Update() {
        base.Update();

        // Bots never read input here; they swing through IWeapon.Attack.
        if (bot) return;
        if (!Player.Instance) return;
        
        if (Player.Instance.died) return;
        if (PauseHandler.Paused) return;
        if (isDropped) return;
        
        // The covering pose follows the aim button every frame, whether or not a swing happens.
        holder.Hand?.Animator?.SetBool("isCovering", Player.Instance.Input.actions["aim"].IsPressed());

        // Only the press edge swings, so holding click does not repeat attacks.
        if (!Player.Instance.Input.actions["click"].WasPressedThisFrame()) return;

        SwingSword();
    }

    /* ------------------------------------------------------------------------------------ Public Functions */

    void IWeapon.Attack(Entity entity) {
        this.SwingSword();
    }

    public void SwingSword() {
        // With cooldown 0.25 and lastUse 10.0, a call at 10.2 is ignored and a call at 10.25 is
        // accepted.
        if (Time.unscaledTime < lastUse + cooldown) return;

        lastUse = Time.unscaledTime;

        if (!bot) Player.Instance.ShakeCamera(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness,
            true);

        // No damage is dealt here; it waits for the animation to raise "SwordHit".
        holder.Hand?.Animator?.SetTrigger("Hit");
    }

    public override void HandAnimationEvent(string eventName) {
        base.HandAnimationEvent(eventName);
        // Other event names are handled only by the base class.
        if (eventName != "SwordHit") return;
        // Each event starts its own coroutine, so two events close together run two sweeps side by
        // side.
        StartCoroutine(HitTheThings());
    }

    public void BulletHit() {
        AudioSource.PlayOneShot(clashSound);
    }

    /* ------------------------------------------------------------------------------------ Private Functions */

    private IEnumerator HitTheThings() {
        var hit = false;
        
        // Every collider overlapping a hitRadius sphere around the tip is checked once per sweep.
        foreach (var col in Physics.OverlapSphere(tip.position, hitRadius)) {
            // ReSharper disable once Unity.NoNullPropagation
            if (!col) {
                continue;
            }

            if (col == localCol) {
                continue;
            }

            if (col.transform.localScale == Vector3.zero) {
                continue;
            }

            // The entity may sit on the collider's own object or any of its children.
            var entity = col.GetComponentInChildren<Entity>();
            // ReSharper disable once Unity.NoNullPropagation
            if (!entity) {
                continue;
            }

            // ReSharper disable once Unity.NoNullPropagation
            if (holder && entity == this.holder) {
                continue;
            }

            var body = col.GetComponent<Rigidbody>();
            // Kinematic bodies ignore forces. The second push comes from one unit below the
            // collider's position, which adds lift on top of the push away from the tip.
            if (body && !body.isKinematic) {
                body.AddExplosionForce(700f, tip.position, hitRadius);
                body.AddExplosionForce(300f, col.transform.position + new Vector3(0, -1, 0), hitRadius);
            }

            var distance = Vector3.Distance(tip.position, col.transform.position);
            // Damage is 30 per unit of distance inside the radius plus 1 to 5. With radius 2, a
            // target 0.5 away takes 45 plus 1 to 5; past the radius it falls below zero.
            var damage = (-distance + hitRadius) * 30f + UnityEngine.Random.Range(1f, 5f);

            var critDmg = false;
            // When the player is off the grass, the hit is marked critical and gains another 1 to
            // 5. At radius 2 and distance 0.5, damage then ranges from 47 to 55.
            if (!Player.Instance.touchingGrass) {
                critDmg = true;
                damage += UnityEngine.Random.Range(1f, 5f);
            }

            // False for a centre far enough past the radius.
            if (damage > 0) {
                // Unity's ClosestPoint only works on box, sphere, capsule and convex mesh
                // colliders, so other shapes use the transform position.
                var p = col is BoxCollider or SphereCollider or CapsuleCollider
                        || col is MeshCollider { convex: true }
                    ? col.ClosestPoint(this.tip.position)
                    : col.transform.position;
                Debug.DrawLine(transform.position, p, Color.red, 1f);

                // The hit text shows the damage rounded to a whole number.
                if (!bot) Instantiate(PrefabHolder.Instance.hitText).Text(Mathf.RoundToInt(damage), p, critDmg);

                // The player's mask leaves out FirstPersonIgnore, while bots use all layers. Only
                // the fallback linecast uses this mask.
                var layer = !bot ? ~LayerMask.GetMask("FirstPersonIgnore") : ~0;
                // The surface point and normal come from a linecast from the tip to the target's
                // bounds centre, or, if that hits nothing, from the sword's own position. Without
                // either, the closest point p is used.
                var didHit = Physics.Linecast(tip.position,
                    col.bounds.center,
                    out var raycastHit);
                if (!didHit) didHit = Physics.Linecast(transform.position,
                    col.bounds.center,
                    out raycastHit, layer);
                var point = didHit ? raycastHit.point : p;
                var look = didHit ? raycastHit.normal : transform.position;

                var particle = Instantiate(PrefabHolder.Instance.bloodParticles, point,
                    Quaternion.LookRotation(look));
                // Parenting makes the blood follow the target as it moves.
                particle.transform.SetParent(col.transform);
                
                Debug.DrawLine(tip.position, col.bounds.center, Color.magenta, 3f);
                Debug.Log(raycastHit);

                // Damage is credited to the holder, not to the sword.
                entity.TakeDamage(damage, holder);
                this.AudioSource.PlayOneShot(hitSound);
                hit = true;
            }

            // A continue skips this pause, so only colliders that passed every filter cost a
            // delay, even when their damage was not positive. With three such targets, the last is
            // damaged 0.2 s after the first.
            yield return this.wait;
        }

        // A hit sound was already played for each target damaged, so the swing sound is only for a
        // miss.
        if (!hit) AudioSource.PlayOneShot(swingSound);
        yield return null;
    }

    /* ------------------------------------------------------------------------------------ Messages */

    private void OnDrawGizmos() {
        // Draws the same sphere the sweep uses; tip must be assigned.
        Gizmos.DrawWireSphere(tip.position, hitRadius);
    }

    /* ------------------------------------------------------------------------------------ Serialized Variables */

    [Header("Sounds")]
    [SerializeField] private AudioClip swingSound;
    [SerializeField] private AudioClip hitSound;
    [SerializeField] private AudioClip crashSound;
    [SerializeField] private AudioClip clashSound;
    
    /// <summary>
    /// Origin of the hit sphere, the push force and the first linecast.
    /// </summary>
    [SerializeField] private Transform tip;
    
    private Collider localCol;

    /// <summary>
    /// Seconds between targets within one sweep.
    /// </summary>
    [SerializeField] private const float multiHitDelay = 0.1f;
}
