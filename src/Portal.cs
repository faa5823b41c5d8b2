/*
 * Lets a player use a networked portal on the server, either to move to another scene through the
 * map-instancing manager or to teleport to a spawn point in the same scene. Clients play a
 * particle effect that follows the synced open state. Only the server changes that state, through
 * Enable_Portal. The SyncVar sends it to clients, and each client checks it every frame in Update.
 */
using UnityEngine;
using Mirror;

public class Portal : NetworkBehaviour, IInteractable
{
    [Header("Portal Entity")]
    [SerializeField] private ParticleSystem _portalEffect = null;
    /// <summary>
    /// The SyncVar copies this from the server to clients. OnInteract ignores interaction while it
    /// is false, and clients read it every frame to start or stop the effect.
    /// </summary>
    [SyncVar] public bool _isPortalOpen = true;

    [Header("Local Portal")]
    [SerializeField] private Transform _localSpawnLocation = null;

    [Header("SubScene Portal")]
    public ScenePortal _scenePortal;



    // Update
    private void Update() => Handle_PortalEffect();

    [ClientCallback] private void Handle_PortalEffect()
    {
        // This check sits beside ClientCallback so that an instance with no active client never
        // touches the particle system.
        if (!NetworkClient.active) { return; }

        // Emit Particles When Portal is Opened
        if (_isPortalOpen)
        {
            // Play is only called when the system is not emitting, so an open portal starts the
            // effect once instead of calling Play on every frame.
            if (!_portalEffect.isEmitting)
            {
                _portalEffect.Play();
            }
        }

        else
        {
            _portalEffect.Stop();
        }
    }


    // Direct Netcode from Interactor <> To Portal
    #region Interaction Methods

    [ServerCallback]
    public void OnInteract(NetworkIdentity _netID)
    {
        if (!NetworkServer.active) { return; }

        // Prevent Interacting When Locked / Disabled
        if (!_isPortalOpen) { return; }


        // Handle Map Instance Areas
        MapInstancingManager _manager = AtlyssNetworkManager._current._mapInstanceManager;
        Player _player = _netID.GetComponent<Player>();


        // If Theres a Subscene Linked to this Portal
        if (_scenePortal._subScene != string.Empty)
        {
            // Passes the player's connection and current scene path, so the manager can move that
            // peer from its current scene into the subscene at the chosen spawn index.
            _manager.Init_SendPeer_ToScene(_netID.connectionToClient,
                _player.gameObject.scene.path, _scenePortal._subScene, _scenePortal._spawnPointIndex);
        }

        // Handle Local Teleportation if Instanced within this scene
        else if (_localSpawnLocation)
        {
            NetworkTransform _nt = _player.GetComponent<NetworkTransform>();
            CharacterController _cc = _player.GetComponent<CharacterController>();

            // The CharacterController is switched off before the teleport and on again after it,
            // so it is not active while the new position is applied.
            _cc.enabled = false;
            _nt.RpcTeleport(_localSpawnLocation.position, _localSpawnLocation.rotation);
            _cc.enabled = true;
        }

        else
        {
            Debug.LogWarning("No subscene or local instance position applied to this portal.");
        }
    }

    #endregion

    #region Server Methods

    [ServerCallback]
    public void Enable_Portal(bool _isTrue)
    {
        if (!NetworkServer.active) { return; }

        // Only the server writes this value, and the SyncVar carries the change to every client.
        _isPortalOpen = _isTrue;
    }

    #endregion

    public void UnspawnObject() { }
}
