/*
 * Serves as a scene-wide lookup of inspector-assigned prefabs, particle systems and sounds,
 * reached through the static Instance from other classes such as Player, which takes hitText from
 * it. Instance is set in Awake, so lookups are valid only after this object has woken.
 */
using Unity.Netcode.Components;
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
    public static PrefabHolder Instance;
    
    [Header("Prefabs")]
    public Healthbar healthbarPrefab;
    public TextHologram textHologramPrefab;
    public HitText hitText;
    public HealthPoint healthPoint;
    public Bullet bullet;
    public Rigidbody cartridge;
    
    [Header("Particles")]
    public ParticleSystem muzzleFlashParticles;
    public ParticleSystem impactParticles;
    public ParticleSystem explosionParticles;
    public ParticleSystem damageParticles;
    public ParticleSystem bloodParticles;
    
    [Header("Random")]
    public Light muzzleFlashLight;
    public AudioSource explosionObject;
    
    [Header("Sounds")]
    public AudioClip throwSound;
    public AudioClip grabSound;
    public AudioClip[] eatSounds;

    [Header("Weapon Sounds")]
    public AudioClip fireSound;
    public AudioClip reloadSound;
    public AudioClip triggerSound;
    public AudioClip hitSound, criticalSound, killSound;
    
    private void Awake()
    {
        Instance = this;
    }
}
