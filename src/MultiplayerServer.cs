/*
 * On Start, installs a connection approval callback that accepts every client immediately. Each
 * client gets a player object from the default prefab (the hash is null) at a fixed spawn point
 * with no rotation.
 */
using Unity.Netcode;
using UnityEngine;

public class MultiplayerServer : MonoBehaviour
{
    void Start()
    {
		NetworkManager.Singleton.ConnectionApprovalCallback = ApprovalCheck;
	}
    
    void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
	{
        response.Approved = true;
        response.CreatePlayerObject = true;
        response.PlayerPrefabHash = null;
        response.Position = new Vector3(200f, 1f, 330f);
        response.Rotation = Quaternion.identity;
        response.Pending = false;
    }
}
