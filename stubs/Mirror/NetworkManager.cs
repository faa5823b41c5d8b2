// Stand-in for the networking library's NetworkManager: starts and stops the server and the client
// in this process with the callbacks in the library's order. It does not create players itself.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public Transport transport;
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        public virtual void Awake() { singleton = this; }

        public void StartServer()
        {
            if (NetworkServer.active) return;
            NetworkServer.maxConnections = maxConnections;
            NetworkServer.Listen();
            OnStartServer();
            NetworkServer.SpawnObjects();
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) return;
            StartServer();
            OnStartHost();
            OnStartClient();
            NetworkClient.Connect("localhost", true);
        }

        public void StartClient()
        {
            if (NetworkClient.active) return;
            OnStartClient();
            // This stub connects at once when a server runs in this process, and a failed attempt
            // is reported by NetworkClient on the next frame; Mirror's client connects through its
            // transport.
            NetworkClient.Connect(networkAddress, false);
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            var local = (NetworkClient.connection as LocalConnectionToServer)?._server;
            NetworkServer.Shutdown();
            if (local != null) NetworkClient.Disconnect();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkClient.Stop();
            OnStopClient();
        }

        internal void ClientSceneMessage(SceneMessage msg)
        {
            Scene held = SceneManager.GetSceneByPath(msg.sceneName);
            if (!held.IsValid()) held = SceneManager.GetSceneByName(msg.sceneName);
            if (held.IsValid() && NetworkServer.active) return;
            if (msg.sceneOperation == SceneOperation.LoadAdditive) SceneManager.LoadSceneAsync(msg.sceneName, LoadSceneMode.Additive);
            else if (msg.sceneOperation == SceneOperation.UnloadAdditive && held.IsValid()) SceneManager.UnloadSceneAsync(held);
            else if (msg.sceneOperation == SceneOperation.Normal) SceneManager.LoadScene(msg.sceneName);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnClientConnect() { if (!NetworkClient.ready) NetworkClient.Ready(); }
        public virtual void OnClientDisconnect() => StopClient();
    }

    /// <summary>Fires SyncVar hooks: each frame, every spawned behaviour's [SyncVar] fields are compared
    /// with their last values, and the hook named in the attribute is called with (old, new). Values
    /// set between Awake and Spawn count as changes too, as the library's host mode hooks them.</summary>
    internal static class NetworkSync
    {
        static readonly System.Collections.Generic.Dictionary<(NetworkBehaviour, System.Reflection.FieldInfo), object> _last =
            new System.Collections.Generic.Dictionary<(NetworkBehaviour, System.Reflection.FieldInfo), object>();

        static readonly System.Collections.Generic.Dictionary<(NetworkBehaviour, System.Reflection.FieldInfo), object> _born =
            new System.Collections.Generic.Dictionary<(NetworkBehaviour, System.Reflection.FieldInfo), object>();

        static NetworkSync()
        {
            Engine.AfterUpdate += Check;
            Engine.Resetting += _last.Clear;
            Engine.Resetting += _born.Clear;
        }

        static System.Collections.Generic.IEnumerable<(System.Reflection.FieldInfo f, SyncVarAttribute a)> Fields(System.Type t)
        {
            for (; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttributes(typeof(SyncVarAttribute), false).FirstOrDefault() is SyncVarAttribute a) yield return (f, a);
        }

        internal static void Born(NetworkIdentity id)
        {
            foreach (var b in id.Behaviours)
                foreach (var (f, _) in Fields(b.GetType())) _born[(b, f)] = f.GetValue(b);
        }

        internal static void Watch(NetworkIdentity id)
        {
            foreach (var b in id.Behaviours)
                foreach (var (f, _) in Fields(b.GetType())) _last[(b, f)] = _born.Remove((b, f), out var v) ? v : f.GetValue(b);
        }

        static void Check()
        {
            foreach (var key in _last.Keys.ToList())
            {
                var (b, f) = key;
                if (!b) { _last.Remove(key); continue; }
                object now = f.GetValue(b), old = _last[key];
                if (Equals(now, old)) continue;
                _last[key] = now;
                var a = (SyncVarAttribute)f.GetCustomAttributes(typeof(SyncVarAttribute), false)[0];
                // Hooks run here after the frame's updates with only the value found at that
                // moment, so two changes in one frame give one call; in Mirror's host mode the
                // setter calls the hook at each change.
                if (!string.IsNullOrEmpty(a.hook)) Engine.Call(b, a.hook, old, now);
            }
        }
    }
}
