// Stand-in for the rest of the smooth-sync package whose controller stands in src/Smooth: the state
// message and its handler, which applies a message to the spawned object it names.
using Mirror;
using UnityEngine;

namespace Smooth
{
    public struct NetworkStateMirror : NetworkMessage
    {
        public uint netId;
        public Vector3 position;
        public Quaternion rotation;
    }

    public class SmoothSyncMirror : MonoBehaviour
    {
        public static void HandleSync(NetworkStateMirror msg)
        {
            if (!NetworkServer.spawned.TryGetValue(msg.netId, out var id) || !id) return;
            id.transform.position = msg.position;
            id.transform.rotation = msg.rotation;
        }
    }
}
