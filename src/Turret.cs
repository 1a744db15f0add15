/*
 * A turret head that turns toward a flattened target and hitscans forward from its tip, with a
 * half-second cooldown.
 */
using DG.Tweening;
using UnityEngine;

public class Turret : MonoBehaviour {
	private Entity entity;

	[SerializeField] private Transform body;
	[SerializeField] private Transform tip;
	private float lastShot;
	private Vector3 target;

	private void Awake() {
		entity = GetComponentInParent<Entity>();
	}

	public void ResetAim() {
		transform.localEulerAngles = new Vector3(0f, 90f, 90f);
	}

	private void FixedUpdate() {
		if (PauseHandler.Paused) return;
		
		// Looking at a point partway toward the target smooths the turn.
		transform.LookAt(Vector3.Lerp(transform.position, target, 10f * Time.deltaTime));
		// This offset matches the orientation ResetAim sets.
		transform.Rotate(new Vector3(0, 90, 90));
	}

	public void Aim(Vector3 pos) {
		// Setting the target to the turret's own height limits turning to yaw.
		pos.y = this.transform.position.y;
		this.target = pos;
	}

	public void Shoot(Entity entity) {
		// Scaled time is used here, so slow motion lengthens the cooldown.
		if (Time.time < this.lastShot + 0.5f) return;
		this.lastShot = Time.time;

		// The ray has no range limit. Any entity it hits takes 10 damage, credited to the parent
		// entity.
		if (Physics.Raycast(this.tip.position, this.tip.forward, out var hit))
			if (hit.transform.TryGetComponent(out Entity e)) e.TakeDamage(10f, this.entity);
	}
}
