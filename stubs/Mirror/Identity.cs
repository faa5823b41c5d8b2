// Stand-in for the networking library's identity, behaviour, connections and transports, for host
// mode in one process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool isOwned { get; internal set; }
        public bool hasAuthority => isOwned;
        public bool isClientOnly => isClient && !isServer;
        public bool isServerOnly => isServer && !isClient;
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer => isLocalPlayer ? NetworkClient.connection : null;
        internal bool _spawnedFromScene;
        internal NetworkBehaviour[] Behaviours => GetComponentsInChildren<NetworkBehaviour>(true);
        void Awake() => NetworkSync.Born(this);
        /// <summary>
        /// Destroying a spawned object here only drops it from the spawned table, with no stop
        /// callbacks; in Mirror the identity's OnDestroy unspawns it through NetworkServer.Destroy
        /// on the server.
        /// </summary>
        void OnDestroy() => NetworkServer.Forget(this);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity _identity;
        public NetworkIdentity netIdentity => _identity ? _identity : _identity = GetComponentInParent<NetworkIdentity>(true);
        public uint netId => netIdentity ? netIdentity.netId : 0;
        public bool isServer => netIdentity && netIdentity.isServer;
        public bool isClient => netIdentity && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity && netIdentity.isLocalPlayer;
        public bool isClientOnly => netIdentity && netIdentity.isClientOnly;
        public bool isServerOnly => netIdentity && netIdentity.isServerOnly;
        public bool isOwned => netIdentity && netIdentity.isOwned;
        public bool hasAuthority => isOwned;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
        public NetworkConnection connectionToServer => netIdentity?.connectionToServer;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
    }

    public abstract class NetworkConnection
    {
        public int connectionId { get; internal set; }
        public bool isReady { get; internal set; }
        public NetworkIdentity identity { get; internal set; }
        /// <summary>
        /// Every connection reports localhost in this stub; Mirror's connection to a client reports
        /// the address its transport gives.
        /// </summary>
        public virtual string address => "localhost";
        public abstract void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage;
        public abstract void Disconnect();
    }

    /// <summary>The server's side of a client in this process.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        internal NetworkConnectionToClient(int id) { connectionId = id; }
        public override void Send<T>(T message, int channelId = 0) => NetworkClient.Deliver(message);
        /// <summary>As a transport does, the disconnect is seen on the next frame.</summary>
        public override void Disconnect() => NetworkServer.QueueDisconnect(this);
    }

    /// <summary>The client's side of its connection to the server in this process.</summary>
    public class LocalConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToClient _server;
        public override void Send<T>(T message, int channelId = 0) => NetworkServer.Deliver(_server, message);
        public override void Disconnect() => NetworkClient.Disconnect();
    }

    public class Transport : MonoBehaviour { }
    /// <summary>
    /// Holds only a port and opens no socket; Mirror's Telepathy transport sends over TCP.
    /// </summary>
    public class TelepathyTransport : Transport { public ushort port = 7777; }

    public class NetworkTransform : NetworkBehaviour
    {
        public bool syncPosition = true, syncRotation = true, syncScale;
        public void RpcTeleport(Vector3 position) => transform.position = position;
        public void RpcTeleport(Vector3 position, Quaternion rotation) { transform.position = position; transform.rotation = rotation; }
    }
}
