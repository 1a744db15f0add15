/*
 * Starts invisible at zero scale and grows to 0.01 scale whenever a network client connects. It
 * subscribes at Start and unsubscribes on disable.
 */
using Unity.Netcode;
using UnityEngine;

public class Hologram : MonoBehaviour
{
    void Awake()
    {
        transform.localScale = Vector3.zero;
    }

    void Start()
    {
        NetworkManager.Singleton.OnClientConnectedCallback += OnConnect;
    }

    void OnDisable()
    {
        NetworkManager.Singleton.OnClientConnectedCallback -= OnConnect;
    }

    void OnConnect(ulong clientId)
    {
        if (transform == null) return;
        transform.localScale = Vector3.one * 0.01f;
    }
}
