/*
 * Keeps this object facing the main camera through a LookAtConstraint whose single source is
 * Camera.main, turned 180 degrees around Y. It subscribes to the static Player.PlayerSpawned
 * event. Once a player spawns, it refreshes the source every time that player's camera mode
 * changes.
 */
using UnityEngine;
using UnityEngine.Animations;

public class LookAtCamera : MonoBehaviour {
    private LookAtConstraint lookAtConstraint;

    private Player player;

    private void Awake() {
        Player.PlayerSpawned += Spawn;
        Check();

        lookAtConstraint = GetComponent<LookAtConstraint>() ?? gameObject.AddComponent<LookAtConstraint>();
        lookAtConstraint.constraintActive = true;
        lookAtConstraint.rotationOffset = new Vector3(0, 180, 0);
        lookAtConstraint.roll = 0;
        UpdateFromCameraMode();
    }

    private void OnDestroy() {
        // The event is static and outlives this object, which a scene change destroys.
        Player.PlayerSpawned -= Spawn;
    }

    private void Spawn(Player player) {
        this.player = player;
        player.CameraModeChanged += UpdateFromCameraMode;
    }

    public void UpdateFromCameraMode() {
        if (!Check()) return;
        if (!player) return;
        // Adds an empty source only when there is none, so repeated calls reuse slot 0 instead of
        // stacking sources.
        if (lookAtConstraint.sourceCount <= 0) lookAtConstraint.AddSource(default);
        var source = lookAtConstraint.GetSource(0);
        source.weight = 1;
        source.sourceTransform = Camera.main.transform;
        lookAtConstraint.SetSource(0, source);
    }

    /// <summary>
    /// Spawn never unsubscribes from the player's CameraModeChanged, so this can run after the
    /// object is destroyed. Unity's destroyed-object checks make it return false then; otherwise it
    /// makes sure a constraint exists.
    /// </summary>
    private bool Check() {
        if (!this || !transform || !gameObject) return false;
        if (!TryGetComponent(out lookAtConstraint))
            lookAtConstraint = gameObject.AddComponent<LookAtConstraint>();

        return true;
    }
}
