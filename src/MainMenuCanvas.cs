/*
 * Main-menu controller that mirrors the IP and port fields into strings, lowercasing the IP. It
 * starts a host or client through the NetworkManager's UNet transport with those values, quits on
 * request, and destroys its parent once a player spawns. Awake wires the listeners and reads the
 * initial field text, so a click before any edit still uses the defaults.
 */
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenuCanvas : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField IPfield, portField;
    [SerializeField]
    private Button connectButton, hostButton, quitButton;

    private string ip, port;

    private UNetTransport transport;

    void Awake()
    {
        IPfield.onValueChanged.AddListener(ChangeIP);
        portField.onValueChanged.AddListener(ChangePort);

        connectButton.onClick.AddListener(Connect);
        hostButton.onClick.AddListener(Host);
        quitButton.onClick.AddListener(Quit);

        ChangeIP(IPfield.text);
        ChangePort(portField.text);

        // Frees the cursor so the menu can be clicked.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        Player.PlayerSpawned += Spawned;
    }

    void OnDisable()
    {
        // The event is static and outlives this menu, which a respawn loads anew.
        Player.PlayerSpawned -= Spawned;
    }

    void Spawned(Player obj)
    {
        // Removing the parent takes the whole menu with it.
        Destroy(transform.parent.gameObject);
    }

    void Host()
    {
        NetworkManager manager = NetworkManager.Singleton;
        // The transport is looked up once and cached for later clicks.
        if (!transport) transport = manager.GetComponent<UNetTransport>();
        transport.ConnectAddress = ip;
        // int.Parse throws on an empty or non-numeric port, and then the host is not started.
        transport.ServerListenPort = int.Parse(port);
        if (manager.IsClient) manager.Shutdown(false);
        manager.StartHost();
    }

    void Connect()
    {
        NetworkManager manager = NetworkManager.Singleton;
        if (!transport) transport = manager.GetComponent<UNetTransport>();
        transport.ConnectAddress = ip;
        transport.ConnectPort = int.Parse(port);
        // Disabled so that further clicks cannot start another client.
        connectButton.interactable = false;
        manager.StartClient();
    }

    void ChangeIP(string ip)
    {
        this.ip = ip.ToLower();
    }

    void ChangePort(string port)
    {
        this.port = port;
    }

    void Quit()
    {
        Application.Quit();
    }
}
