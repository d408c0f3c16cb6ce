// Stand-in for Mirror networking, which can't be had here: host mode in one process. There is no weaver
// and no transport: [Command], [ClientRpc], [TargetRpc] and [SyncVar] are markers and the methods run in
// place, as they do on a host. NetworkManager.ConnectRemote and DisconnectRemote play the transport's
// part for remote participants.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public interface NetworkMessage { }

    public enum SceneOperation { Normal, LoadAdditive, UnloadAdditive }

    /// <summary>
    /// This is a plain Dictionary here, so changes reach no clients and raise no callbacks, unlike
    /// Mirror's SyncDictionary, which syncs them from server to clients.
    /// </summary>
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    public class NetworkConnection
    {
        public readonly int connectionId;
        public NetworkIdentity identity;
        public bool isReady;

        public NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }
    }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// This is true on every object while the server runs, spawned or not; in Mirror, isServer
        /// holds only for objects spawned on an active server.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
        internal static readonly Dictionary<Type, Action<NetworkConnection, object>> handlers = new Dictionary<Type, Action<NetworkConnection, object>>();

        // In one process a spawned object is already on every client.
        public static void Spawn(GameObject obj) { }

        public static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            foreach (var behaviour in player.GetComponentsInChildren<NetworkBehaviour>())
            {
                behaviour.connectionToClient = conn;
                behaviour.isLocalPlayer = conn.connectionId == 0;
            }
        }

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);
        }
    }

    public static class NetworkClient
    {
        public static bool isConnected { get; internal set; }

        // Host mode: the local client connects at once, so it is never half-way.
        public static bool isConnecting => false;

        // Hands the message to the server's handler for T, from the local connection.
        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (NetworkServer.handlers.TryGetValue(typeof(T), out var handler))
            {
                handler(NetworkServer.connections[0], message);
            }
            else
            {
                Debug.LogError($"No handler registered for {typeof(T)}");
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        int nextConnectionId = 1;

        public virtual void OnValidate() { }
        /// <summary>
        /// Awake, Start, LateUpdate and OnDestroy are empty here; Mirror's NetworkManager does its
        /// setup and scene-loading work in them.
        /// </summary>
        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void LateUpdate() { }
        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }
        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        /// <summary>
        /// This only sets the flag; Mirror's default calls NetworkServer.SetClientReady, which also
        /// spawns the objects the connection observes.
        /// </summary>
        public virtual void OnServerReady(NetworkConnection conn) => conn.isReady = true;
        /// <summary>
        /// This is empty here, so a subclass must add the player itself; Mirror's default
        /// instantiates playerPrefab and calls AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn) { }
        public virtual void OnServerError(NetworkConnection conn, Exception exception) { }
        public virtual void OnClientNotReady() { }
        public virtual void OnClientError(Exception exception) { }
        public virtual void OnClientDisconnect() { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.identity != null)
            {
                Destroy(conn.identity.gameObject);
            }
        }

        // The local client readies itself and asks for its player.
        public virtual void OnClientConnect()
        {
            OnServerReady(NetworkServer.connections[0]);
            OnServerAddPlayer(NetworkServer.connections[0]);
        }

        /// <summary>
        /// This always returns null here; Mirror returns one of the registered start positions when
        /// any exist.
        /// </summary>
        public Transform GetStartPosition() => null;

        public void StartHost()
        {
            NetworkServer.connections.Clear();
            NetworkServer.handlers.Clear();
            NetworkServer.active = true;
            OnStartServer();
            OnStartHost();
            StartClient();
        }

        // In host mode the client connects to the local server as connection 0.
        public void StartClient()
        {
            var conn = NetworkServer.connections[0] = new NetworkConnection(0);
            NetworkClient.isConnected = true;
            OnStartClient();
            OnServerConnect(conn);
            OnClientConnect();
        }

        public void StopClient()
        {
            var conn = NetworkServer.connections[0];
            NetworkServer.connections.Remove(0);
            NetworkClient.isConnected = false;
            OnServerDisconnect(conn);
            OnClientDisconnect();
            OnStopClient();
        }

        public void StopHost()
        {
            if (NetworkClient.isConnected)
            {
                StopClient();
            }
            foreach (var conn in NetworkServer.connections.Values.ToList())
            {
                DisconnectRemote(conn);
            }
            OnStopHost();
            OnStopServer();
            NetworkServer.active = false;
        }

        /// <summary>
        /// The transport's part: a remote participant connects, readies and asks for its player.
        /// </summary>
        public NetworkConnection ConnectRemote()
        {
            var conn = NetworkServer.connections[nextConnectionId] = new NetworkConnection(nextConnectionId++);
            OnServerConnect(conn);
            OnServerReady(conn);
            OnServerAddPlayer(conn);
            return conn;
        }

        /// <summary>
        /// The transport's part: a remote participant's connection drops.
        /// </summary>
        public void DisconnectRemote(NetworkConnection conn)
        {
            NetworkServer.connections.Remove(conn.connectionId);
            OnServerDisconnect(conn);
        }
    }
}
