/*
 * A base for things with health. The Health setter flags death when health reaches zero, calls
 * Died once, and refreshes a healthbar spawned lazily from the PrefabHolder prefab. TakeDamage
 * ignores the dead, plays a hit sound through Damaged when an attacker is given, and records that
 * attacker; Heal clamps to MaxHealth. The subclasses here override the virtual Awake, Start,
 * Update, Damaged and Died and call the base versions, which supply the AudioSource and the
 * healthbar prefab.
 */
using System;
using UnityEngine;

public abstract class Entity : MonoBehaviour
{
    [SerializeField]
    private Hand hand;

    [SerializeField]
    private float health = 100;
    [SerializeField]
    private float maxHealth = 100;
    public bool gainHealthOverTime = false;
    public float gainHealOverTimeFactor = 5;
    private float lastHealthGainTime = 0;

    private Entity lastEntityThatHitThisEntity;

    public bool died = false;

    private Healthbar healthbar;
    private Healthbar healthbarPrefab;

    private AudioSource source;
    [SerializeField]
    private AudioClip[] hitSounds;
    [SerializeField]
    private Transform[] drops;
    public Hand Hand { get => hand; }

    public void HandAnimationEvent(string eventName)
    {
        // Forwards a hand animation event to every Item under the hand.
        foreach (Item item in hand.GetComponentsInChildren<Item>()) item.HandAnimationEvent(eventName);
    }

    public float Health
    {
        get
        {
            return health;
        }
        set
        {
            health = value;
            // died is checked first so Died runs once. By then Health already returns the new
            // value, and the bar still refreshes after death.
            if (!died)
            {
                died = Health <= 0;
                if (died) Died();
            }
            UpdateHealthbar();
        }
    }

    public float MaxHealth { get => maxHealth; }
    public AudioSource AudioSource { get => source; }
    public AudioClip[] HitSounds { get => hitSounds; }

    public AudioClip RandomHitSound()
    {
        if (hitSounds.Length == 0) return null;
        return hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)];
    }

    public virtual void Awake()
    {
        // Adds an AudioSource when none exists, so AudioSource and the hit sounds have a source.
        if (!TryGetComponent(out source)) source = gameObject.AddComponent<AudioSource>();
    }

    public virtual void Start()
    {
        healthbarPrefab = PrefabHolder.Instance.healthbarPrefab;
        UpdateHealthbar();
    }

    public virtual void Update()
    {
        if (died) return;
        if (!gainHealthOverTime) return;
        if (health >= maxHealth) return;
        // Regeneration ticks every 0.5 s by a random amount; with the default factor of 5 that is
        // 1 to 5 health per tick.
        if (Time.time > lastHealthGainTime + 0.5f)
        {
            lastHealthGainTime = Time.time;
            Health += UnityEngine.Random.Range(1f, gainHealOverTimeFactor);
        }
    }

    public static float GetY(Transform t)
    {
        // A child named "height" takes priority, and its offset above t is returned.
        Transform height = t.Find("height");
        if (height) return height.position.y - t.position.y;

        Collider col = t.GetComponent<Collider>();

        if (!col) col = t.GetComponentInParent<Collider>();
        if (!col) col = t.GetComponentInChildren<Collider>();
        // With no collider on t, its parents or its children, 1.75 is used.
        if (!col) return 1.75f;

        // For example, bounds from y 0 with size 2 and t at y 0 give 1.
        float min = col.bounds.min.y;
        float size = col.bounds.size.y;
        // The middle of the collider bounds, as a height above t.
        float y = (size / 2) + min - t.position.y;

        // Draws the measured height for one second in the scene view.
        Debug.DrawLine(t.position, t.position + new Vector3(0f, y, 0f), Color.red, 1);

        return y;
    }

    private void UpdateHealthbar()
    {
        // The bar is created at the first drop below max, faded out at full health, and faded back
        // in when health falls again.
        if (Health < maxHealth && healthbar == null)
        {
            // Before Start sets the prefab, no bar can be made.
            if (healthbarPrefab == null) return;
            // The bar sits one unit above the height from GetY.
            Vector3 position = transform.position + new Vector3(0f, GetY(transform) + 1f, 0f);
            healthbar = Instantiate(healthbarPrefab, position, healthbarPrefab.transform.rotation, transform);
            healthbar.Animate(1, 0.25f, false);
        }
        else if (Health >= maxHealth && healthbar != null)
        {
            healthbar.Animate(0, 0.25f, false);
        }
        // The kept bar is animated in again once health drops below max.
        else if (Health < maxHealth) healthbar.Animate(1, 0.25f, false);
        if (healthbar == null) return;
        // Fills to the health fraction, so 50 of 100 gives 0.5.
        healthbar.UpdateHealthbar(Health / maxHealth, 0.25f);
    }

    /// <summary>
    /// Heal
    /// </summary>
    /// <param name="health"></param>
    /// <returns>False if the healing was capped at maximum HP, True otherwise</returns>
    public bool Heal(float health) => Heal(health, null);

    /// <summary>
    /// Adds first, then clamps: healing 30 at 90/100 sets 120, then 100, and returns false, so the
    /// setter and bar run twice.
    /// </summary>
    public bool Heal(float health, Entity entity)
    {
        Health += health;
        if (Health > MaxHealth)
        {
            Health = MaxHealth;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Take Damage
    /// </summary>
    /// <param name="dm"></param>
    /// <returns>True if died, False otherwise</returns>
    public bool TakeDamage(float dm) => TakeDamage(dm, null);

    /// <summary>
    /// Returns false at once for the dead. Without an attacker, Damaged is skipped, so no hit sound
    /// plays here.
    /// </summary>
    public bool TakeDamage(float dm, Entity entity)
    {
        if (died) return false;

        if (entity != null)
        {
            Damaged(dm, entity);
            lastEntityThatHitThisEntity = entity;
        }

        // At 100 health, 30 damage leaves 70 and returns false; 100 damage reaches 0, triggers
        // Died, and returns true.
        Health -= dm;
        return died;
    }

    /// <summary>
    /// By default the attacker is ignored and only the hit sound plays.
    /// </summary>
    public virtual void Damaged(float dm, Entity entity)
    {
        Damaged(dm);
    }

    public virtual void Damaged(float dm)
    {
        if (!source) return;
        source.PlayOneShot(RandomHitSound());
    }
    public virtual void Died()
    {
        // A Blood child is stopped and detached so it outlives the body.
        Blood blood = GetComponentInChildren<Blood>();
        if (blood) blood.Died();
        foreach (Transform drop in drops)
        {
            // Each drop spawns one unit up and is pushed by a small explosion from one unit below.
            Transform spawned = Instantiate(drop, transform.position + new Vector3(0f, 1f, 0f), Quaternion.identity);
            if (spawned.TryGetComponent(out Rigidbody dropBody)) dropBody.AddExplosionForce(5, transform.position + new Vector3(0f, -1f, 0f), 5);
        }
    }
}
