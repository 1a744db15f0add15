/*
 * A world object that an Entity can pick up and drop, with its Rigidbody kinematic while held and
 * physical while dropped. Whether it is held comes only from holder being null, so PickUp and Drop
 * set or clear holder before they recompute the kinematic flag and layer. While it is dropped,
 * FixedUpdate shows a pickup hologram when the main camera is in range. While a player holds it,
 * Update raises onUse on a click press. Items with shouldGrab off are never held: PickUp moves
 * them under the inventory storage and shows a gain text.
 */
using System;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

public class Item : MonoBehaviour {
    [SerializeField] public ItemObject item;

    public Entity holder;
    private TextHologram textHologram;
    private Rigidbody rb;
    private Collider coll;
    public event Action onUse;
    public event Action onDrop;
    public event Action onPickUp;
    private AudioSource source;

    public AudioSource AudioSource => source;
    [SerializeField] private Vector3 defaultRotation;
    /// <summary>
    /// PickUp sets this to true when the holder is not a Player, so a bot-held item ignores the
    /// local player's clicks in Update.
    /// </summary>
    public bool bot = false;
    [SerializeField] private bool keepStill = false;
    /// <summary>
    /// Holds the visibility last sent to the hologram, so FixedUpdate calls UpdateVisibility only
    /// when closeness changes.
    /// </summary>
    [SerializeField] private bool isCloseStatus = false;
    [SerializeField] private bool shouldGrab = false;

    public bool ShouldGrab => shouldGrab;

    /// <summary>
    /// Falls back to the GameObject's name when no ItemObject is assigned.
    /// </summary>
    public string Name => item?.Name ?? transform.name;

    protected virtual void Awake() {
        if (!TryGetComponent(out rb)) rb = gameObject.AddComponent<Rigidbody>();
        // The body is kinematic if keepStill is set or a holder is already assigned.
        rb.isKinematic = keepStill || !isDropped;
        coll = GetComponentInChildren<Collider>();
        source = GetComponent<AudioSource>();
    }

    public bool isDropped => holder == null;


    protected virtual void Start() {
        // The hologram is a child, so it moves with the item.
        textHologram = Instantiate(PrefabHolder.Instance.textHologramPrefab, transform);
        textHologram.subtitle.text = "Press F to pick up";
        textHologram.description.text = item?.Description;
    }

    protected virtual void Update() {
        if (bot || isDropped) return;
        if (!Player.Instance) return;
        if (Player.Instance.Input.actions["click"].WasPressedThisFrame()) onUse?.Invoke();
    }

    protected virtual void FixedUpdate() {
        if (!Player.Instance) return;
        // Because of operator precedence this reads (held and shown) or player died: it hides a
        // shown hologram once on pickup, and hides it on every step after the player has died.
        if (!isDropped  && isCloseStatus || Player.Instance.died) {
            textHologram.UpdateVisibility(false);
            isCloseStatus = false;
        }

        if (!isDropped || Player.Instance.died) return;

        // Distance is measured from the main camera, not the player body: 15 units in third-person
        // test mode, otherwise the player's PICKUP_RADIUS.
        var isClose = Vector3.Distance(transform.position, Camera.main.transform.position) <
                      (Player.Instance.thirdPersonTest ? 15f : Player.Instance.PICKUP_RADIUS);
        if (isCloseStatus != isClose) {
            isCloseStatus = isClose;
            textHologram.UpdateVisibility(isClose);
        }


        textHologram.UpdatePosition(isClose);
    }

    public virtual void HandAnimationEvent(string eventName) {
    }

    public void Drop() => Drop(null);

    public void Drop(Transform newParent) {
        if (isDropped) return;
        onDrop?.Invoke();
        // The throw uses the holder's hand orientation, or the item's own if the hand is missing;
        // a hand facing (0,0,1) with up (0,1,0) gives an impulse of (0,5,5).
        var hand = holder.Hand == null ? transform : holder.Hand.transform;
        var force = (hand.forward + hand.transform.up) * 5;
        holder = null;
        transform.SetParent(newParent);
        // holder is already null here, so this turns physics on, unless keepStill, and enables
        // the collider.
        rb.isKinematic = keepStill || !isDropped;
        coll.enabled = isDropped;
        SetLayer(transform, LayerMask.NameToLayer("Default"));

        // Only a drop with no new parent throws and spins the item; a drop into a parent such as a
        // weapon holder leaves it in place.
        if (!newParent) {
            rb.AddForce(force, ForceMode.Impulse);
            rb.AddTorque(transform.right, ForceMode.Impulse);
        }
    }

    public bool PickUp(Entity newHolder, Transform hand = null) {
        // Non-grab items return true even for a null newHolder, and holder stays null, so they
        // count as dropped.
        if (!shouldGrab) {
            var hit = Instantiate(PrefabHolder.Instance.hitText);

            hit.Text($"+1 {Name}", transform.position, false);
            transform.SetParent(InventoryStorage.Instance.transform);
            return true;
        }

        if (newHolder == null) return false;
        holder = newHolder;
        bot = !(holder is Player);
        // An explicit hand wins, then the holder's Hand; if both are missing the item ends up
        // unparented and its local pose is not reset.
        transform.SetParent(hand ?? holder.Hand?.transform);
        if (transform.parent) {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.Euler(defaultRotation);
        }

        // holder was just set, so this always makes the body kinematic.
        rb.isKinematic = !isDropped;
        SetLayer(transform, LayerMask.NameToLayer("FirstPersonIgnore"));
        onPickUp?.Invoke();

        return true;
    }

    /// <summary>
    /// Sets the layer on t and then recurses into every child, so the whole hierarchy ends up on
    /// one layer.
    /// </summary>
    private void SetLayer(Transform t, LayerMask layer) {
        t.gameObject.layer = (int)layer;
        if (t.childCount <= 0) return;
        for (var i = 0; i < t.childCount; i++) {
            var child = t.GetChild(i);
            child.gameObject.layer = (int)layer;
            SetLayer(child, layer);
        }
    }
}
