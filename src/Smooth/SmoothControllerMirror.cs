/*
 * Polls Mirror's server and client state every frame so the sync message handler is registered
 * once per network session and again after both sides shut down.
 */
using UnityEngine;
using Mirror;

namespace Smooth
{
    public class SmoothControllerMirror : MonoBehaviour
    {

        public static bool isHandlerRegistered = false;

        void Update()
        {
            // Same as (server or client active) and not yet registered. In host mode one call
            // covers both sides.
            if ((NetworkServer.active && !SmoothControllerMirror.isHandlerRegistered) || (NetworkClient.active && !SmoothControllerMirror.isHandlerRegistered))
            {
                RegisterHandlers();
            }
            if (!NetworkServer.active && !NetworkClient.active && SmoothControllerMirror.isHandlerRegistered)
            {
                SmoothControllerMirror.isHandlerRegistered = false;
            }
        }

        public static void RegisterHandlers()
        {
            NetworkServer.ReplaceHandler<NetworkStateMirror>(SmoothSyncMirror.HandleSync);
            NetworkClient.ReplaceHandler<NetworkStateMirror>(SmoothSyncMirror.HandleSync);
            SmoothControllerMirror.isHandlerRegistered = true;
        }
    }

}
