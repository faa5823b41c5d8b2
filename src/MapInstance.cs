/*
 * Tracks one loaded map scene on a Mirror server. It registers itself with the network manager's
 * map-instance manager on server start, numbers itself among loaded copies of the same scene, and
 * asks the manager to unload its scene once its peer list empties after an initial delay. When a
 * host player is inside, it copies the map's solid colliders into the active scene on the Ground
 * layer, and moving copies follow their sources through ParentConstraints. Clients get
 * moving-object poses through a message handler registered on client start. Every frame LateUpdate
 * applies skybox colour and fog, and on a host it switches terrain, the skybox camera and lights
 * on or off depending on whether the local player is in this scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Animations;
using Mirror;

public class MapInstance : NetworkBehaviour
{
    /// <summary>
    /// Set to this object's scene on server start. Peers are checked against it when pruning, and
    /// it is the scene handed to the manager for unloading.
    /// </summary>
    [HideInInspector] public Scene _loadedScene;
    public Transform[] _instanceSpawnPoints;
    /// <summary>
    /// Stays false for 10.35 s after server start, so the empty-map check does nothing during that
    /// window. It is reset to false once unload is requested, so the request is made only once.
    /// </summary>
    [HideInInspector] public bool _availableToUnload = false;

    [Header("Abstract Instance / Instance ID")]
    public int _instanceID;

    [Header("Instance Quest")]
    [SerializeField] private ScriptableQuest _scriptableQuest = null;
    /// <summary>
    /// A change to a non-empty name renumbers the instance unless it is forced abstract.
    /// Set_InstanceID is server-only, so on a client that is not also the server the hook has no
    /// effect.
    /// </summary>
    [SyncVar(hook = nameof(OnQuestNameChange))] public string _questName;

    [Header("Scene Map Info")]
    public string _mapName = "New Map";
    public ZoneType _zoneType = ZoneType.Field;
    /// <summary>
    /// Entries that are null or whose object has left _loadedScene are pruned once unloading is
    /// allowed. An empty list then triggers the unload.
    /// </summary>
    public List<NetworkIdentity> _peersInInstance = new List<NetworkIdentity>();
    [Tooltip("Force an instance ID to this map regardless if it is tied to a quest or not. Ideally used for dungeons.")]
    public bool _forceAbstractInstance = false;
    public bool _unloadMapIfEmpty = true;

    [Header("Environmental Objects")]
    public GameObject _environmentGroup;
    public TerrainCollider _terrainCollider;
    /// <summary>
    /// Filled by Spawn_HostCameraColliders. While it is non-empty, Handle_InstanceRuntime does not
    /// spawn the copies again.
    /// </summary>
    List<GameObject> _environmentHostColliders = new List<GameObject>();
    /// <summary>
    /// Indices here must match the arrays in MoveObjectUpdateMessage on sender and receiver alike.
    /// An object with both RotateObject and LerpPosition, or with several colliders, appears more
    /// than once.
    /// </summary>
    List<Transform> _environmentMovingObjects = new List<Transform>();

    [Header("Map Visuals")]
    [SerializeField] private Camera _skyboxCamera = null;
    [SerializeField] private CameraFogDensity _skyboxCamFogParams = null;
    [SerializeField] private Color _environmentColor = Color.white;
    [SerializeField] private FogMode _fogMode = FogMode.ExponentialSquared;
    [SerializeField] private float _skybox_fogDensity = 0.03f;
    [SerializeField] private float _mainCam_fogDensity = 0.03f;
    [SerializeField] private bool _enableFog = true;

    void OnQuestNameChange(string _oldString, string _newString)
    {
        if (_newString != string.Empty)
        {
            if (!_forceAbstractInstance)
            {
                Set_InstanceID();
            }
        }
    }

    /// <summary>
    /// The moving-object list is built on every peer, server and client, because both sides index
    /// into it.
    /// </summary>
    void Start() => Allocate_MovingObjects();

    /// <summary>
    /// Walks colliders under _environmentGroup in GetComponentsInChildren order, so only moving
    /// objects that carry a collider are synced.
    /// </summary>
    void Allocate_MovingObjects()
    {
        Collider[] _environmentColliders = _environmentGroup.GetComponentsInChildren<Collider>();

        for (int cc = 0; cc < _environmentColliders.Length; cc++)
        {
            if (_environmentColliders[cc].gameObject.GetComponent<RotateObject>()) // Rotator
                _environmentMovingObjects.Add(_environmentColliders[cc].gameObject.transform);

            if (_environmentColliders[cc].gameObject.GetComponent<LerpPosition>()) // Lerper
                _environmentMovingObjects.Add(_environmentColliders[cc].gameObject.transform);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // ReplaceHandler keeps one handler per message type across the whole client. The
        // MapInstance that started most recently therefore receives every MoveObjectUpdateMessage.
        NetworkClient.ReplaceHandler<MoveObjectUpdateMessage>(OnObjectSyncUpdate);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Registration and numbering run only on the server, from Mirror's server start callback.
        Apply_InstanceData();
    }

    [ServerCallback]
    void Apply_InstanceData()
    {
        AtlyssNetworkManager _manager = AtlyssNetworkManager._current;
        // Set before this instance joins _loadedInstances, so later instances counting copies in
        // Set_InstanceID can compare against this scene's path.
        _loadedScene = gameObject.scene;
        _manager._mapInstanceManager._loadedInstances.Add(this);

        // Creates a host-console entry for this instance.
        HostConsole._current.Create_InstanceListEntry(netIdentity);

        if (_forceAbstractInstance)
        {
            Set_InstanceID();
        }

        if (_unloadMapIfEmpty)
        {
            // Invoked by method name as a string, so renaming Enable_UnloadAvailability stops the
            // unload from ever being enabled.
            Invoke("Enable_UnloadAvailability", 10.35f);
        }

        // For an instance that is not forced abstract, the ID logged here is still the inspector
        // value, because numbering waits for the quest-name hook.
        HostConsole._current.New_LogMessage($"Instance {_mapName} [ID: {_instanceID}] loaded.");
    }

    /// <summary>
    /// Reads moving object positions/rotations and performs a Connection -> Client -> Callback Handler.
    /// </summary>
    public void Send_ObjectSyncUpdateMessage(NetworkConnectionToClient _conn)
    {
        // Both arrays share the moving-object count. With no moving objects, the method returns
        // before anything is sent.
        Vector3[] _positions = new Vector3[_environmentMovingObjects.Count];
        Vector3[] _rotations = new Vector3[_environmentMovingObjects.Count];

        if (_positions.Length == 0)
            return;

        if (_rotations.Length == 0)
            return;

        for (int oo = 0; oo < _positions.Length; oo++)
        {
            // World-space positions are sent, and the client assigns them back as world positions.
            _positions[oo] = _environmentMovingObjects[oo].position;
        }

        for (int rr = 0; rr < _rotations.Length; rr++)
        {
            // Rotations travel as Euler angles and are rebuilt with Quaternion.Euler on receipt.
            _rotations[rr] = _environmentMovingObjects[rr].eulerAngles;
        }

        MoveObjectUpdateMessage _message = new MoveObjectUpdateMessage
        {
            _positions = _positions,
            _rotations = _rotations,
        };

        // The message goes only to the given connection, so the caller chooses which client gets
        // synced.
        _conn.Send(_message);
    }

    /// <summary>
    /// Applies pose i from the message to this map's moving object i. This depends on the sender
    /// and receiver building their lists in the same order and count. An empty message is ignored.
    /// </summary>
    void OnObjectSyncUpdate(MoveObjectUpdateMessage _message)
    {
        if (_message._positions.Length == 0)
            return;

        for (int rr = 0; rr < _environmentMovingObjects.Count; rr++)
        {
            _environmentMovingObjects[rr].position = _message._positions[rr];
            _environmentMovingObjects[rr].rotation = Quaternion.Euler(_message._rotations[rr]);
        }
    }

    /// <summary>
    /// Handle_InstanceRuntime is marked ServerCallback, so peer tracking and unloading run only on
    /// the server.
    /// </summary>
    void Update() => Handle_InstanceRuntime();

    /// <summary>
    /// Runs on every peer. The visual settings depend on the local player, not on server state.
    /// </summary>
    void LateUpdate() => Handle_VisualSettings();

    /// <summary>
    /// Target of the 10.35 s Invoke in Apply_InstanceData.
    /// </summary>
    void Enable_UnloadAvailability() => _availableToUnload = true;

    [ServerCallback]
    public void SendPeer_ToSpawnPoint(GameObject _peerObject, Transform[] _spawnPoints, int _index)
    {
        if (_spawnPoints.Length == 0)
            return;

        if (_index > _spawnPoints.Length - 1)
            return;

        NetworkTransform _setPos = _peerObject.GetComponent<NetworkTransform>();

        // RpcTeleport on the peer's NetworkTransform moves it on clients as well as the server.
        _setPos.RpcTeleport(_spawnPoints[_index].position, _spawnPoints[_index].rotation);
    }

    [ServerCallback]
    void Set_InstanceID()
    {
        AtlyssNetworkManager _manager = AtlyssNetworkManager._current;
        int _setID = 0;

        for (int i = 0; i < _manager._mapInstanceManager._loadedInstances.Count; i++)
        {
            if (_manager._mapInstanceManager._loadedInstances[i] != this)
            {
                if (_manager._mapInstanceManager._loadedInstances[i]._loadedScene.path == gameObject.scene.path)
                {
                    _setID++;
                }
            }
        }

        _instanceID = _setID;
    }

    [ServerCallback]
    void Handle_InstanceRuntime()
    {
        for (int i = 0; i < _peersInInstance.Count; i++)
        {
            if (_peersInInstance[i] != null)
            {
                if (_peersInInstance[i].gameObject.scene == _loadedScene)
                {
                    if (_peersInInstance[i].GetComponent<Player>()._isHostPlayer)
                    {
                        if (!(_environmentHostColliders.Count > 0))
                        {
                            Spawn_HostCameraColliders();
                        }
                    }
                }
            }
        }

        // Pruning and unloading run on the same server frame, after the host collider check.
        Handle_InstanceUnloadAbility();
    }

    /// <summary>
    /// Returns until the startup delay has set _availableToUnload.
    /// </summary>
    private void Handle_InstanceUnloadAbility()
    {
        if (!_availableToUnload)
            return;

        for (int i = 0; i < _peersInInstance.Count; i++)
        {
            if (_peersInInstance[i] == null)
            {
                _peersInInstance.RemoveAt(i);
            }
            else if (_peersInInstance[i].gameObject.scene != _loadedScene)
            {
                _peersInInstance.RemoveAt(i);
            }
        }

        // An empty list removes the host copies, logs the unload and asks the manager to unload
        // _loadedScene. The flag is cleared so the request is not repeated on the next frame.
        if (_peersInInstance.Count <= 0)
        {
            Destroy_HostCameraColliders();
            HostConsole._current.New_LogMessage($"{_mapName} [ID: {_instanceID}] is empty. Unloading instance.");
            AtlyssNetworkManager _manager = AtlyssNetworkManager._current;
            _manager._mapInstanceManager.Init_UnloadSubScene(_loadedScene);
            _availableToUnload = false;
        }
    }

    [ServerCallback]
    public void Spawn_HostCameraColliders()
    {
        Collider[] _environmentColliders = _environmentGroup.GetComponentsInChildren<Collider>();

        for (int cc = 0; cc < _environmentColliders.Length; cc++)
        {
            GameObject _newCollider = null;

            if (_environmentColliders[cc].gameObject.TryGetComponent(out BoxCollider _boxCollider))
            {
                if (!_boxCollider.isTrigger)
                {
                    // Empty objects are created here, so the box and sphere copies take the
                    // source's size or radius and centre along with the source transform below.
                    _newCollider = new GameObject($"_hostCameraCollider_{cc}");
                    BoxCollider _newBoxCollider = _newCollider.AddComponent<BoxCollider>();
                    _newBoxCollider.size = _boxCollider.size;
                    _newBoxCollider.center = _boxCollider.center;
                }
            }

            if (_environmentColliders[cc].gameObject.TryGetComponent(out MeshCollider _meshCollider))
            {
                if (!_meshCollider.isTrigger)
                {
                    // Mesh colliders are cloned whole, keeping the mesh, with the renderer (if
                    // any) hidden so only collision remains.
                    _newCollider = Instantiate(_environmentColliders[cc].gameObject);
                    if (_newCollider.TryGetComponent(out MeshRenderer _meshRenderer)) _meshRenderer.enabled = false;
                    MeshCollider _newMeshCollider = _newCollider.AddComponent<MeshCollider>();
                    _newMeshCollider = _meshCollider;
                }
            }

            if (_environmentColliders[cc].gameObject.TryGetComponent(out SphereCollider _sphereCollider))
            {
                if (!_sphereCollider.isTrigger)
                {
                    _newCollider = new GameObject($"_hostCameraCollider_{cc}");
                    SphereCollider _newSphereCollider = _newCollider.AddComponent<SphereCollider>();
                    _newSphereCollider.radius = _sphereCollider.radius;
                    _newSphereCollider.center = _sphereCollider.center;
                }
            }

            if (_newCollider != null)
            {
                // Copies world position and rotation, and copies localScale as the scale.
                _newCollider.transform.position = _environmentColliders[cc].gameObject.transform.position;
                _newCollider.transform.rotation = _environmentColliders[cc].gameObject.transform.rotation;
                _newCollider.transform.localScale = _environmentColliders[cc].gameObject.transform.localScale;

                // && check components for rotate/lerp
                if (_environmentColliders[cc].gameObject.GetComponent<RotateObject>() || _environmentColliders[cc].gameObject.GetComponent<LerpPosition>())
                {
                    // The copy is moved into this map's scene while the constraint is added, then
                    // returned to the active scene. With weight 1 and no offsets set, it takes its
                    // source's world position and rotation every frame.
                    SceneManager.MoveGameObjectToScene(_newCollider, gameObject.scene);
                    ParentConstraint _parentConstraint = _newCollider.AddComponent<ParentConstraint>();
                    ConstraintSource _sauce = new ConstraintSource
                    {
                        sourceTransform = _environmentColliders[cc].gameObject.transform,
                        weight = 1,
                    };

                    _parentConstraint.AddSource(_sauce);
                    _parentConstraint.constraintActive = true;
                    SceneManager.MoveGameObjectToScene(_newCollider, SceneManager.GetActiveScene());
                }

                // Uses the Ground layer, the same layer PathfindController's ground and ledge
                // casts test against.
                _newCollider.layer = LayerMask.NameToLayer("Ground");
                _environmentHostColliders.Add(_newCollider);
            }
        }

        // Only the terrain data and position are copied. The copy is created with default rotation
        // and scale.
        if (_terrainCollider != null)
        {
            GameObject _newTerrainCollider = new GameObject($"_hostCameraCollider_terrain");
            TerrainCollider _newTerrainCol = _newTerrainCollider.AddComponent<TerrainCollider>();
            _newTerrainCol.terrainData = _terrainCollider.terrainData;

            // Move to active scene
            SceneManager.MoveGameObjectToScene(_newTerrainCollider, SceneManager.GetActiveScene());
            _newTerrainCollider.layer = LayerMask.NameToLayer("Ground");
            _newTerrainCollider.transform.position = _terrainCollider.gameObject.transform.position;
            _environmentHostColliders.Add(_newTerrainCollider);
        }
    }

    [ServerCallback]
    public void Destroy_HostCameraColliders()
    {
        if (!(_environmentHostColliders.Count > 0))
            return;

        for (int i = 0; i < _environmentHostColliders.Count; i++)
        {
            // Unity's Destroy takes effect at the end of the frame.
            Destroy(_environmentHostColliders[i]);
        }
    }

    void Handle_VisualSettings()
    {
        // Returns early until a camera controller and a local player exist.
        if (!CameraFunction._current)
            return;

        if (!Player._mainPlayer)
            return;

        // On a host every loaded instance runs in one process. Instances the local player is not
        // in turn off their terrain, skybox camera and lights, and return before the fog code.
        // Only the player's own map then sets the global render settings.
        if (isServer && isClient)
        {
            if (Player._mainPlayer.gameObject.scene != gameObject.scene)
            {
                if (_terrainCollider)
                    _terrainCollider.gameObject.SetActive(false);

                _skyboxCamera.enabled = false;

                Light[] _lights = _environmentGroup.GetComponentsInChildren<Light>();

                for (int i = 0; i < _lights.Length; i++)
                {
                    _lights[i].enabled = false;
                }

                return;
            }
            
            if (_terrainCollider)
                _terrainCollider.gameObject.SetActive(true);

            _skyboxCamera.enabled = true;

            Light[] _lightss = _environmentGroup.GetComponentsInChildren<Light>();

            for (int i = 0; i < _lightss.Length; i++)
            {
                _lightss[i].enabled = true;
            }
        }

        // Written every frame, so inspector changes to _environmentColor show up at once.
        _skyboxCamera.backgroundColor = _environmentColor;

        // A host claims the UI slot only for the player's own map, while a pure client claims it
        // unconditionally.
        if (InGameUI._current._setInstance != this)
        {
            if (isServer && isClient)
            {
                if (Player._mainPlayer.gameObject.scene == gameObject.scene)
                {
                    InGameUI._current._setInstance = this;
                }
            }
            else
            {
                InGameUI._current._setInstance = this;
            }
        }

        Handle_FogSettings();
    }

    void Handle_FogSettings()
    {
        // RenderSettings is global, so the last instance to reach this line in a frame decides the
        // fog.
        RenderSettings.fog = _enableFog;

        if (!_enableFog)
            return;

        RenderSettings.fogMode = _fogMode;
        RenderSettings.fogColor = _environmentColor;
        // The main-camera density goes to the global fog and the skybox density to the skybox
        // camera's CameraFogDensity component.
        RenderSettings.fogDensity = _mainCam_fogDensity;

        if (_skyboxCamFogParams)
        {
            _skyboxCamFogParams.fogDensity = _skybox_fogDensity;
        }
    }
}
