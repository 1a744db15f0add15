/*
 * An item that, on each use, plays a random eating clip, heals its holder by health, and counts
 * the use toward maxUses.
 */
using UnityEngine;

public class Apple : Item
{
    [SerializeField]
    private float health = 20f;
    [SerializeField]
    private int maxUses = 2;
    public int uses = 0;

    protected override void Awake()
    {
        base.Awake();
        onUse += OnUse;
    }

    private void OnUse()
    {
        AudioSource.PlayOneShot(PrefabHolder.Instance.eatSounds[Random.Range(0, PrefabHolder.Instance.eatSounds.Length)]);
        holder.Heal(health);
        uses++;
        // With maxUses 2, the second use destroys the apple.
        if (uses >= maxUses) Destroy(gameObject);
    }
}
