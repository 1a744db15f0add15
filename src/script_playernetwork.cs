using Unity.Netcode;
using UnityEngine;

public class script_playernetwork : NetworkBehaviour {
    public Vector3 spawnPos;
    public bool iLP, iS, iH;

    // Start is called before the first frame update
    private void Start() {
        // Copies network role flags into serialized fields, so they show in the inspector.
        iLP = IsLocalPlayer;
        iS = IsServer;
        iH = IsHost;
        transform.position = spawnPos;
    }

    // Update is called once per frame
    private void Update() { }
}
