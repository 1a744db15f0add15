/*
 * Drives a held firearm. Each frame it reads player input to fire, reload and cycle fire modes.
 * Every shot spawns a bullet, a shell and a muzzle light, and ApplyImpact turns a bullet's
 * collision into damage, effects and a hitmarker. Update only acts while the player is alive,
 * unpaused and holding the gun. handleFire enforces the fireRate cooldown and the ammo count
 * itself, so bot calls through IWeapon.Attack obey the same limits. Reloading runs as a coroutine
 * identified by its start time, and stopReloading both cancels a reload and finishes one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class Gun : Item, IWeapon {
  [Header("Definitions")]
  private HitText hitText;
  public Transform cartridgePos;
  public Transform magazine;

  [Header("Text")]
  public TextMeshPro gunAmmoText;
  private TextMeshPro fireModeText;
  public FireMode fireMode         = FireMode.Semi;
  public int bursts                = 3;
  /// <summary>
  /// Shots fired in the current burst. handleFire adds one per shot and releasing the trigger
  /// resets it, so with bursts = 3 one hold fires at most three shots.
  /// </summary>
  private int burstCount           = 0;
  public float fireRate            = 0.1f;

  [Header("Settings")]
  public LayerMask layerMask;
  public int maxAmmo;
  public int ammo;
  public bool aimingEnabled        = true;
  public bool reloading            = false;

  /// <summary>
  /// Start time of the latest reload. A waking reload coroutine refills only if its own tag still
  /// matches, so a reload that was interrupted and then replaced by a newer one does nothing.
  /// </summary>
  private float reloadingTag = 0;
  /// <summary>
  /// Earliest Time.time at which another shot is allowed; each shot sets it to now plus fireRate.
  /// </summary>
  private float nextTimeToFire = 0;

  private Animator gunAnimator;
  private Transform gunTip;
  private Rigidbody rigidbody;
  public Rigidbody Rigidbody { get => rigidbody; }
  private UnityEngine.InputSystem.PlayerInput input;
  public float damage              = 10;

  protected override void Awake() {
    base.Awake();
    this.onDrop         += Drop;
    this.onPickUp       += PickUp;
    this.gunTip          = this.transform.Find("tip");
    this.gunAnimator     = GetComponent<Animator>();
    this.rigidbody       = GetComponent<Rigidbody>();
    
    // The mode label is the ammo text's child named "mode". Without an ammo text it stays unset,
    // and UpdateAmmoText returns before touching it.
    if(gunAmmoText) this.fireModeText     = gunAmmoText.transform.Find("mode").GetComponent<TextMeshPro>();
  
    this.UpdateAmmoText();
  }
  protected override void Start() {
    base.Start();
    this.hitText  = PrefabHolder.Instance.hitText;
    this.input    = Player.Instance?.Input;
  }
  protected override void Update() {
    base.Update();
    if(bot || !Player.Instance) return;
    if(PauseHandler.Paused) return;
    if(Player.Instance.Health <= 0) return;
    if(isDropped) return;
    if(!holder.Hand) return; 

    // Aiming shows only while the aim action is held, aiming is enabled and no reload is running.
    var aim = input.actions["aim"].IsPressed() && aimingEnabled && !reloading;
    holder.Hand.Animator.SetBool("isAiming", aim);

    // The branches form one chain, so at most one action is handled per frame. Reload and mode
    // change are checked only on frames where the trigger was not just pressed, not firing while
    // held, and not just released.
    if(input.actions["click"].WasPressedThisFrame()) {
        // An empty gun only plays a dry trigger click; it does not reload by itself.
        if(ammo <= 0) {
          if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.triggerSound);
        }
        else {
          if(Time.time < nextTimeToFire) return;
          handleFire();
        }
    }
    else if(input.actions["click"].IsPressed() && (fireMode == FireMode.Auto || (fireMode == FireMode.Burst && burstCount < bursts)) && ammo > 0) {
      // In Auto a held trigger keeps firing, and in Burst it fires until burstCount reaches
      // bursts. The first press already counted one shot, so with bursts = 3 the hold adds two
      // more.
      if(Time.time < nextTimeToFire) return;
      handleFire();
    }
    else if(input.actions["click"].WasReleasedThisFrame()) {
      if(fireMode == FireMode.Burst) burstCount = 0;
    }
    else if(input.actions["reload"].WasPressedThisFrame()) {
      if(ammo >= maxAmmo) return;
      if(reloading) return;
      Reload();
    } else if(input.actions["changemode"].WasPressedThisFrame()) {
      fireMode = GetNextFireMode();
      if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.triggerSound);
      UpdateAmmoText();
    }
  }
  void IWeapon.Attack(Entity entity) {
    // Bots reload when empty instead of firing.
    if(ammo <= 0) Reload();
    else handleFire();
  }
	/// <summary>
	/// Cycles Semi to Auto to Burst and back to Semi.
	/// </summary>
	private FireMode GetNextFireMode() {
        switch (fireMode) {
            case FireMode.Semi:
                return FireMode.Auto;
            case FireMode.Auto:
                return FireMode.Burst;
            case FireMode.Burst:
                return FireMode.Semi;
        }
        return FireMode.Semi;
  }
  private void UpdateAmmoText() {
    UpdateAmmoText(!bot && !isDropped);
  }
  private void UpdateAmmoText(bool active) {
    if(!gunAmmoText) return;

    gunAmmoText.enabled      =
    fireModeText.enabled     = active;
    fireModeText.text        = fireMode.ToString().ToLower();

    if(gunAmmoText) {
      gunAmmoText.text       = string.Format("{0}/{1}", ammo, maxAmmo);
      // Hue runs from 120 degrees (green) when full to 0 (red) when empty. For example, 15/30
      // gives 60/360, which is yellow.
      gunAmmoText.color      = Color.HSVToRGB(Mathf.Clamp((ammo * 120f / maxAmmo) / 360f, 0f, 1f), 1f, 1f);
    }
  }
  public void Reload() {
    if(reloading) return;
    // Passes the start time as the reload's tag, plus whether the magazine was empty, which
    // decides whether the shooting pose is cleared after the wait.
    StartCoroutine(reload(Time.time, ammo <= 0));
  }
  public IEnumerator reload(float tag, bool delayTime) {
    reloading                                             = true;
    reloadingTag                                          = tag;
    if(holder.Hand) holder.Hand.Animator.SetBool("isReloading", true);
    if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.reloadSound);

    /* Should wait until hand get into empty loading stage */
    yield return new WaitForSeconds(1f);

    if(delayTime) {
      if(gunAnimator) gunAnimator.SetBool("isShooting", false);
    }

    // Bails out if the reload was stopped during the wait, or if a newer reload has replaced this
    // one's tag.
    if(!reloading || tag != reloadingTag) yield break;
    ammo = maxAmmo;
    // With last = true the audio source is not stopped, so the reload sound finishes; an
    // interrupted reload cuts it off.
    stopReloading(true);
	}
  public override void HandAnimationEvent(string eventName) {
    base.HandAnimationEvent(eventName);
    if(!magazine) return;
    switch(eventName) {
      case "detach":
        // Spawns a free-falling physics copy of the magazine on layer 0 and removes it after five
        // seconds. The gun's own magazine stays hidden until the "attach" event shows it again.
        var detachedMagazine = Instantiate(magazine, magazine.position, magazine.rotation);
        detachedMagazine.GetComponent<Rigidbody>().isKinematic              = false;
        detachedMagazine.GetComponent<Collider>().isTrigger                 = false;
        detachedMagazine.gameObject.layer                                   = 0;
        Destroy(detachedMagazine.gameObject, 5f);
        magazine.gameObject.SetActive(false);
      break;
      case "attach":
        magazine.gameObject.SetActive(true);
      break;
    }
  }
  public void stopReloading(bool last = false) {
    if(!last && AudioSource) AudioSource.Stop();
    if(holder?.Hand) holder.Hand.Animator.SetBool("isReloading", false);
    if(gunAnimator) gunAnimator.SetBool("isShooting", false);
    this.reloading = false;
    UpdateAmmoText();
  }
  private void stopShooting() {
    // An empty gun keeps its shooting pose; a reload clears it later.
    if(ammo > 0 && gunAnimator) gunAnimator.SetBool("isShooting", false);
  }
  public void Drop() {
    // Dropping cancels a running reload without refilling, and always hides the labels.
    if(reloading) stopReloading();
    UpdateAmmoText(false);
  }
  public void PickUp() {
    // A gun that started before the player spawned has no input yet.
    this.input    = Player.Instance?.Input;
    UpdateAmmoText();
  }
  /* Game */
  public void handleFire() {
    if(Time.time < nextTimeToFire) return;
    if(ammo <= 0) return;
    
    // Firing cancels a running reload without refilling ammo.
    if(reloading) stopReloading();
    /* Burst Fire */
    if(fireMode == FireMode.Burst)
      burstCount += 1;

    /* Handle fire */
    nextTimeToFire = Time.time + fireRate;
    if(gunAnimator) gunAnimator.SetBool("isShooting", true);
    // Stop shooting after a short animation
    Invoke("stopShooting", 0.1f);
    ammo--;
    UpdateAmmoText();

    // Camera shakes
    if(!bot) Player.Instance.ShakeCamera(0.25f, 5f, 20, 10f);
  
    // Cartridge
    if(cartridgePos) {
      var cartridge = Instantiate(PrefabHolder.Instance.cartridge);
      cartridge.transform.position      = cartridgePos.position;
      cartridge.AddForce(cartridgePos.up * 2, ForceMode.Impulse);
      // Each shell gets a random orientation and spin.
      cartridge.transform.rotation      = Quaternion.Euler(Random.Range(-360, 360), Random.Range(-360, 360), Random.Range(-360, 360));
      var force                         = Random.Range(-1f, 1f);
      cartridge.AddTorque(new Vector3(force, force, force) * 10);
    }

    // Fire flame / light
    var muzzleFlashLight     = Instantiate(PrefabHolder.Instance.muzzleFlashLight);
    muzzleFlashLight.transform.position     = gunTip.position;
    muzzleFlashLight.transform.parent       = this.transform;
    Destroy(muzzleFlashLight.gameObject, 0.1f);

    // Play sounds
    if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.fireSound);

    // Bullet Spread
    var bulletSpread = !bot ? 0.02f : 0.05f;
    // The player fires along the camera's view, while bots aim at the player's current position
    // with the wider bot spread.
    var bulletDir = !bot ? Camera.main.transform.forward : (Player.Instance.transform.position - transform.position).normalized;
    
    bulletDir += new Vector3(Random.Range(-bulletSpread, bulletSpread), Random.Range(-bulletSpread, bulletSpread), Random.Range(-bulletSpread, bulletSpread));
    
    var bullet = Instantiate(PrefabHolder.Instance.bullet);
    bullet.transform.position   = gunTip.position;
    bullet.transform.SetParent(null);
    bullet.gun                  = this;
    
    // Calculate direction with spread
    var rayOrigin               = gunTip.position;
    // For the player the ray starts at the camera, following the crosshair, and the bullet spawned
    // at the tip is turned toward the ray's hit point. Bots cast from the tip. With no hit, the
    // bullet simply faces bulletDir.
    var ray                     = !Player.Instance ? 
    new Ray(rayOrigin, bulletDir) : new Ray(!bot ? Camera.main.transform.position : rayOrigin, bulletDir);
    
    Debug.DrawRay(rayOrigin, bulletDir, Color.blue, 1f);
    
    RaycastHit hitInfo;
    // Player shots ignore the "FirstPersonIgnore" layer; bot shots test against every layer.
    if(Physics.Raycast(ray, out hitInfo, Mathf.Infinity, !bot ? ~LayerMask.GetMask("FirstPersonIgnore") : -1)) {
      Debug.Log("Bullet looking at " + hitInfo.collider);
      bullet.transform.LookAt(hitInfo.point);
    }
    else {
      bullet.transform.rotation         = Quaternion.LookRotation(bulletDir);
      Debug.Log("Bullet looking at the direction: " + bulletDir);
    }
    bullet.transform.Rotate(90f, 0f, 0f);
    bullet.transform.Rotate(Random.Range(-bulletSpread, bulletSpread), Random.Range(-bulletSpread, bulletSpread), Random.Range(-bulletSpread, bulletSpread));
  }
  public void ApplyImpact(Vector3 origin, Collision collision) {
    var contact               = collision.GetContact(0);
    Debug.DrawLine(origin, contact.point, Color.red, 1);
    
    var hitObject               = collision.transform;
    Debug.Log("Hit " + collision.transform.name);

    var hitRigidbody             = collision.rigidbody;
    if(hitRigidbody) {
      hitRigidbody.useGravity   = true;
    }
    Instantiate(PrefabHolder.Instance.impactParticles, contact.point, Quaternion.LookRotation(contact.normal));

    if(hitObject.TryGetComponent(out Stick stick)) stick.BulletHit();
    var entity = hitObject.GetComponent<Entity>();
    if(entity) {
      Instantiate(PrefabHolder.Instance.damageParticles, contact.point, Quaternion.LookRotation(contact.normal)).transform.SetParent(hitObject);
      if(!entity.died && (entity is NPC || entity is Player)) Instantiate(PrefabHolder.Instance.bloodParticles, contact.point, Quaternion.LookRotation(contact.normal)).transform.SetParent(hitObject);
    }
    // Impact and damage particles appear before this check, so dead entities still show them, but
    // only living entities take damage.
    if(!entity || entity.died) return;

    // Damage is spread 50% either side of the base value: damage 10 gives 5 to 15, and a collider
    // named "Head" adds 10 more.
    var hitDamage               = Random.Range(damage - (damage / 2), damage + (damage / 2));
    if(hitObject.name == "Head") {
      hitDamage                += 10;
      if(!bot && AudioSource)
        AudioSource.PlayOneShot(PrefabHolder.Instance.criticalSound, 1);
    }
    entity.TakeDamage(hitDamage, holder);
    // Bots get no kill or hit sounds and no hitmarker.
    if(bot) return;

    if(entity.died) {
      Debug.Log("Entity killed!");
      if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.killSound, 1);
    }
    // Hit
    if(AudioSource) AudioSource.PlayOneShot(PrefabHolder.Instance.hitSound, 1);
    // Hitmarker
    if(hitText) {
      var limit                 = 0.5f;
      var dirOrigin             = new Vector3(contact.point.x - transform.position.x, 0, contact.point.z - transform.position.z);
      // Shifts the hitmarker toward the shooter by at most 0.5 on x and z, so it sits slightly in
      // front of the surface.
      var dir                   = new Vector3(Mathf.Clamp(transform.position.x - contact.point.x, -limit, limit), 0, Mathf.Clamp(transform.position.z - contact.point.z, -limit, limit));
    
    
      var text                  = Instantiate(hitText);
      text.Text(Mathf.Round(hitDamage), contact.point + dir);
      // The marker grows with distance but never drops below normal size: at 20 units the scale is
      // 4, and under 5 units it stays 1.
      var scale                 = Vector3.Distance(transform.position, contact.point) / 5;
      if(scale < 1f) scale      = 1f;
      text.transform.localScale = new Vector3(scale, scale, scale);
      text.transform.rotation   = Quaternion.LookRotation(dirOrigin);
    
      // Colors the marker by the target's remaining health, from green at full to red at zero.
      var hue                   = (entity.Health * 120 / entity.MaxHealth) / 360;
      text.text.color           = Color.HSVToRGB(Mathf.Clamp(hue, 0, 1), 1, 1);
    }
  }
}
