// Stand-in for Netcode for GameObjects (Unity.Netcode) with its UNet transport: the host listens over TCP,
// approves clients and spawns each side's own player; nothing else is replicated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Unity.Netcode.Transports.UNET;

namespace Unity.Netcode {
    public class NetworkBehaviour : MonoBehaviour {
        public bool IsLocalPlayer { get; internal set; }
        public bool IsServer { get; internal set; }
        public bool IsHost { get; internal set; }
    }

    public class NetworkManager : Behaviour {
        public struct ConnectionApprovalRequest { }

        public class ConnectionApprovalResponse {
            public bool Approved, CreatePlayerObject, Pending;
            public uint? PlayerPrefabHash;
            public Vector3? Position;
            public Quaternion? Rotation;
        }

        public static NetworkManager Singleton { get; private set; }
        public GameObject PlayerPrefab;
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action<ulong> OnClientConnectedCallback;
        public bool IsClient { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }

        TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpClient connection;
        string inbox = "";
        ulong nextClientId = 1;

        internal override void OnAwake() => Singleton = this;
        internal override void OnRemoved() => Shutdown();

        public bool StartHost() {
            var transport = GetComponent<UNetTransport>();
            try {
                listener = new TcpListener(IPAddress.Any, transport.ServerListenPort);
                listener.Start();
            }
            catch (SocketException e) {
                Debug.Log("Server failed to start: " + e.Message);
                listener = null;
                return false;
            }
            IsServer = IsHost = IsClient = true;
            var response = Approve();
            if (response.Approved) {
                if (response.CreatePlayerObject) SpawnPlayer(response);
                Connected(0);
            }
            return true;
        }

        public bool StartClient() {
            var transport = GetComponent<UNetTransport>();
            connection = new TcpClient();
            // Connects synchronously and fails at once, unlike Netcode, where StartClient returns
            // true and a failed connection shows up later as a disconnect.
            try { connection.Connect(transport.ConnectAddress, transport.ConnectPort); }
            catch (SocketException e) {
                Debug.Log("Client failed to connect: " + e.Message);
                connection = null;
                return false;
            }
            IsClient = true;
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false) {
            listener?.Stop();
            listener = null;
            foreach (var c in clients) c.Close();
            clients.Clear();
            connection?.Close();
            connection = null;
            IsClient = IsServer = IsHost = false;
        }

        ConnectionApprovalResponse Approve() {
            var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = true };
            // The callback runs whether or not connection approval is enabled, and Pending and
            // PlayerPrefabHash are ignored, unlike Netcode, which waits on a pending response and
            // spawns the chosen prefab.
            ConnectionApprovalCallback?.Invoke(new ConnectionApprovalRequest(), response);
            return response;
        }

        void SpawnPlayer(ConnectionApprovalResponse r) {
            var player = Instantiate(PlayerPrefab, r.Position ?? Vector3.zero, r.Rotation ?? Quaternion.identity);
            foreach (var b in player.transform.GetComponentsInChildren<NetworkBehaviour>()) {
                b.IsLocalPlayer = true;
                b.IsServer = IsServer;
                b.IsHost = IsHost;
            }
        }

        void Connected(ulong clientId) {
            Debug.Log($"Client {clientId} connected");
            OnClientConnectedCallback?.Invoke(clientId);
        }

        static string F(float f) => f.ToString(CultureInfo.InvariantCulture);

        // Both sides poll their sockets once a frame.
        internal override void Tick() {
            while (listener != null && listener.Pending()) {
                var client = listener.AcceptTcpClient();
                clients.Add(client);
                var id = nextClientId++;
                var r = Approve();
                Vector3 p = r.Position ?? Vector3.zero;
                Quaternion q = r.Rotation ?? Quaternion.identity;
                var line = string.Join(" ", r.Approved ? 1 : 0, r.CreatePlayerObject ? 1 : 0, id, F(p.x), F(p.y), F(p.z), F(q.x), F(q.y), F(q.z), F(q.w)) + "\n";
                client.GetStream().Write(Encoding.ASCII.GetBytes(line));
                if (r.Approved) Connected(id);
            }
            if (connection == null || connection.Available <= 0) return;
            var buffer = new byte[connection.Available];
            int n = connection.GetStream().Read(buffer, 0, buffer.Length);
            inbox += Encoding.ASCII.GetString(buffer, 0, n);
            for (int end; (end = inbox.IndexOf('\n')) >= 0; inbox = inbox.Substring(end + 1)) {
                var f = inbox.Substring(0, end).Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                // A refused client only logs and keeps its socket, unlike Netcode, where the
                // server disconnects it.
                if (f[0] == 0) { Debug.Log("Connection was not approved"); continue; }
                var response = new ConnectionApprovalResponse {
                    Approved = true, CreatePlayerObject = f[1] == 1,
                    Position = new Vector3(f[3], f[4], f[5]), Rotation = new Quaternion(f[6], f[7], f[8], f[9])
                };
                if (response.CreatePlayerObject) SpawnPlayer(response);
                Connected((ulong)f[2]);
            }
        }
    }
}

namespace Unity.Netcode.Transports.UNET {
    public class UNetTransport : Behaviour {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        public int ServerListenPort = 7777;
    }
}

namespace Unity.Netcode.Components {
    internal class ComponentsPlaceholder { }
}
