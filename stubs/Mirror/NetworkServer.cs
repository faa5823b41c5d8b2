// Stand-in for the networking library's server and client: both live in this process (host mode);
// messages are delivered at once, and spawning runs the start callbacks in the library's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static bool dontListen;
        public static int maxConnections = 100;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> _handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        static uint _nextNetId;
        internal static int _nextConnectionId;

        static NetworkServer()
        {
            SceneManager.sceneLoaded += (scene, mode) => { if (active && mode == LoadSceneMode.Additive) SpawnObjects(scene); };
            Engine.BeforeUpdate += ProcessDisconnects;
            Engine.Resetting += () => { Shutdown(); NetworkClient.Shutdown(); };
        }

        /// <summary>
        /// Listen only marks the server active here; Mirror's also starts the transport listening
        /// unless dontListen is set, while this stub uses dontListen only to turn away non-host
        /// clients in NetworkClient.Connect.
        /// </summary>
        internal static void Listen()
        {
            active = true;
            _nextConnectionId = 0;
        }

        internal static void SpawnObjects()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++) SpawnObjects(SceneManager.GetSceneAt(i));
        }

        internal static void Shutdown()
        {
            foreach (var id in spawned.Values.ToList())
            {
                if (id) foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStopServer));
                if (id && !id._spawnedFromScene) UnityEngine.Object.Destroy(id.gameObject);
                if (id) id.isServer = false;
            }
            spawned.Clear();
            connections.Clear();
            _disconnecting.Clear();
            _handlers.Clear();
            active = false;
            dontListen = false;
        }

        static void SpawnObjects(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects())
                foreach (var id in root.GetComponentsInChildren<NetworkIdentity>(true))
                    if (id.netId == 0) { id._spawnedFromScene = true; id.gameObject.SetActive(true); Spawn(id.gameObject); }
        }

        internal static NetworkConnectionToClient Connect(bool host)
        {
            var conn = new NetworkConnectionToClient(host ? 0 : ++_nextConnectionId);
            connections[conn.connectionId] = conn;
            return conn;
        }

        /// <summary>
        /// requireAuthentication is ignored in this stub; Mirror disconnects a connection that
        /// sends such a message before it is authenticated.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            if (_handlers.ContainsKey(typeof(T))) Debug.LogWarning($"NetworkServer.RegisterHandler replacing handler for {typeof(T).FullName}.");
            _handlers[typeof(T)] = (c, m) => handler(c, (T)m);
        }
        public static void ReplaceHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            _handlers[typeof(T)] = (c, m) => handler(c, (T)m);
        public static void ReplaceHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            _handlers[typeof(T)] = (c, m) => handler((T)m);
        public static void ClearHandlers() => _handlers.Clear();

        internal static void Deliver<T>(NetworkConnectionToClient conn, T message)
        {
            if (active && _handlers.TryGetValue(typeof(T), out var h)) h(conn, message);
        }

        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active) return;
            foreach (var c in connections.Values.ToList())
                if (!sendToReadyOnly || c.isReady) c.Send(message);
        }

        /// <summary>
        /// Only sets the flag here; Mirror's SetClientReady also spawns the server's objects for
        /// that connection, which this stub does instead when the client connects.
        /// </summary>
        public static void SetClientReady(NetworkConnectionToClient conn) => conn.isReady = true;

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active) { Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var id = obj.GetComponent<NetworkIdentity>();
            if (id == null || id.netId != 0 && spawned.ContainsKey(id.netId)) return;
            id.netId = ++_nextNetId;
            id.isServer = true;
            id.connectionToClient = ownerConnection as NetworkConnectionToClient;
            spawned[id.netId] = id;
            NetworkSync.Watch(id);
            foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStartServer));
            if (NetworkClient.active) NetworkClient.OnSpawned(id);
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var id = player.GetComponent<NetworkIdentity>();
            if (id == null || conn.identity != null) return false;
            conn.identity = id;
            Spawn(player, conn);
            return true;
        }

        public static void UnSpawn(GameObject obj)
        {
            var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (id == null || !spawned.Remove(id.netId)) return;
            if (id.isClient) foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStopClient));
            foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStopServer));
            id.isServer = id.isClient = false;
            id.netId = 0;
            if (id._spawnedFromScene) obj.SetActive(false); else UnityEngine.Object.Destroy(obj);
        }
        /// <summary>
        /// Destroy is the same call as UnSpawn here, so a scene object is only deactivated and
        /// others are destroyed; in Mirror, UnSpawn resets and keeps the object and Destroy
        /// destroys it.
        /// </summary>
        public static void Destroy(GameObject obj) => UnSpawn(obj);

        internal static void Forget(NetworkIdentity id) { if (id.netId != 0 && spawned.TryGetValue(id.netId, out var s) && s == id) spawned.Remove(id.netId); }

        static readonly List<NetworkConnectionToClient> _disconnecting = new List<NetworkConnectionToClient>();
        internal static void QueueDisconnect(NetworkConnectionToClient conn) => _disconnecting.Add(conn);
        internal static void ProcessDisconnects()
        {
            var list = _disconnecting.ToList();
            _disconnecting.Clear();
            foreach (var c in list) Disconnect(c);
        }

        internal static void Disconnect(NetworkConnectionToClient conn)
        {
            if (!connections.Remove(conn.connectionId)) return;
            conn.isReady = false;
            NetworkManager.singleton?.OnServerDisconnect(conn);
            if (NetworkClient.connection is LocalConnectionToServer l && l._server == conn) NetworkClient.Disconnect();
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            if (conn.identity) UnSpawn(conn.identity.gameObject);
            conn.identity = null;
        }
    }

    public static class NetworkClient
    {
        public static bool active => isConnecting || isConnected;
        public static bool isConnecting { get; private set; }
        public static bool isConnected { get; private set; }
        public static bool ready { get; private set; }
        public static NetworkConnection connection { get; private set; }
        public static NetworkIdentity localPlayer { get; private set; }
        public static readonly Dictionary<Guid, GameObject> prefabs = new Dictionary<Guid, GameObject>();
        static readonly Dictionary<Type, Action<object>> _handlers = new Dictionary<Type, Action<object>>();
        static int _failFrame = -1;

        static NetworkClient() { Engine.BeforeUpdate += Poll; }

        /// <summary>Connects to the server in this process, if one is there to reach.</summary>
        internal static void Connect(string address, bool host)
        {
            isConnecting = true;
            if (NetworkServer.active && (host || !NetworkServer.dontListen))
            {
                var server = NetworkServer.Connect(host);
                connection = new LocalConnectionToServer { _server = server, connectionId = server.connectionId };
                isConnecting = false;
                isConnected = true;
                foreach (var id in NetworkServer.spawned.Values.ToList()) OnSpawned(id);
                NetworkManager.singleton?.OnServerConnect(server);
                if (isConnected) NetworkManager.singleton?.OnClientConnect();
            }
            else _failFrame = Time.frameCount;
        }

        static void Poll()
        {
            if (!isConnecting || _failFrame < 0 || Time.frameCount <= _failFrame) return;
            _failFrame = -1;
            NetworkManager.singleton?.OnClientDisconnect();
            isConnecting = false;
        }

        internal static void Shutdown()
        {
            isConnecting = isConnected = ready = false;
            connection = null;
            localPlayer = null;
            _handlers.Clear();
            _failFrame = -1;
        }

        internal static void OnSpawned(NetworkIdentity id)
        {
            id.isClient = true;
            var server = (connection as LocalConnectionToServer)?._server;
            bool local = server != null && id.connectionToClient == server;
            foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStartClient));
            if (!local) return;
            id.isOwned = true;
            foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStartAuthority));
            if (server.identity == id)
            {
                id.isLocalPlayer = true;
                localPlayer = id;
                foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStartLocalPlayer));
            }
        }

        /// <summary>Stops the client: the local player and every spawned object see it stop.</summary>
        internal static void Stop()
        {
            if (localPlayer) foreach (var b in localPlayer.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStopLocalPlayer));
            foreach (var id in NetworkServer.spawned.Values.ToList())
                if (id && id.isClient)
                {
                    foreach (var b in id.Behaviours) Engine.Call(b, nameof(NetworkBehaviour.OnStopClient));
                    id.isClient = id.isLocalPlayer = id.isOwned = false;
                }
            var server = (connection as LocalConnectionToServer)?._server;
            Shutdown();
            if (server != null) NetworkServer.Disconnect(server);
        }

        public static bool Ready()
        {
            if (connection == null || ready) return false;
            ready = true;
            connection.isReady = true;
            NetworkServer.SetClientReady(((LocalConnectionToServer)connection)._server);
            return true;
        }

        public static void Disconnect()
        {
            if (!active) return;
            NetworkManager.singleton?.OnClientDisconnect();
        }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            if (_handlers.ContainsKey(typeof(T))) Debug.LogWarning($"NetworkClient.RegisterHandler replacing handler for {typeof(T).FullName}.");
            _handlers[typeof(T)] = m => handler((T)m);
        }
        public static void ReplaceHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage => _handlers[typeof(T)] = m => handler((T)m);
        public static void ReplaceHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage => _handlers[typeof(T)] = m => handler(connection, (T)m);

        internal static void Deliver<T>(T message)
        {
            if (!isConnected) return;
            // Scene messages bypass the handler table and go straight to NetworkManager, so a
            // SceneMessage handler registered here is never called; in Mirror the manager's scene
            // handling is itself a registered handler that ReplaceHandler can swap.
            if (message is SceneMessage s) { NetworkManager.singleton?.ClientSceneMessage(s); return; }
            if (_handlers.TryGetValue(typeof(T), out var h)) h(message);
        }

        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab == null) { Debug.LogError("Could not register prefab because it was null"); return; }
            // Each call keys the prefab by a new random Guid, not by its asset id as Mirror does,
            // so the same prefab registered twice is held twice.
            prefabs[Guid.NewGuid()] = prefab;
        }
        public static void ClearSpawners() => prefabs.Clear();
    }
}
