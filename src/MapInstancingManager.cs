/*
 * Loads and unloads map scenes additively on the server and moves player connections between them.
 * SendPeer_ToScene marks the player as loading and parks it in the active scene. It then loads a
 * copy of the target map if needed, picks the matching MapInstance and places the player at a
 * spawn point. Last, it tells the client to load the new scene and unload the old one. Instances
 * are matched by comparing each one's scene path with the requested scene name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
using System.Collections;
using System.Collections.Generic;

public class MapInstancingManager : MonoBehaviour
{
    AtlyssNetworkManager _nM;

    [Header("Maps / Instancing"), Scene]
    public string _hubMap;

    public List<MapInstance> _loadedInstances = new List<MapInstance>();

    void Awake() => _nM = GetComponent<AtlyssNetworkManager>();

    void Update() => Iterate_LoadedInstances();

    void Iterate_LoadedInstances()
    {
        for (int i = 0; i < _loadedInstances.Count; i++)
            if (_loadedInstances[i] == null) _loadedInstances.RemoveAt(i); //Remove empty/invalid scenes.
    }

    public void Init_LoadSubScene(string _sceneName) => StartCoroutine(Server_LoadScene(_sceneName));

    IEnumerator Server_LoadScene(string _sceneName)
    {
        // Physics3D gives each loaded copy its own physics scene, so several copies of one map can
        // run side by side without their physics meeting.
        yield return SceneManager.LoadSceneAsync(_sceneName, new LoadSceneParameters { loadSceneMode = LoadSceneMode.Additive, localPhysicsMode = LocalPhysicsMode.Physics3D });   
    }

    public void Init_UnloadSubScene(Scene _scene) => StartCoroutine(Server_UnloadSubScene(_scene));
    public void Init_UnloadAllSubScenes() => StartCoroutine(Server_UnloadAllSubScenes());


    IEnumerator Server_UnloadSubScene(Scene _scene)
    {
        AsyncOperation _aSync = SceneManager.UnloadSceneAsync(_scene);
        while (!_aSync.isDone) yield return null;
    }

    IEnumerator Server_UnloadAllSubScenes()
    {
        // Host camera colliders are removed from each valid scene before it unloads; afterwards
        // the list is cleared and unused assets are released.
        for (int i = 0; i < _loadedInstances.Count; i++)
            if (_loadedInstances[i]._loadedScene.IsValid())
            {
                _loadedInstances[i].Destroy_HostCameraColliders();
                yield return SceneManager.UnloadSceneAsync(_loadedInstances[i]._loadedScene);
            }

        _loadedInstances.Clear();
        yield return Resources.UnloadUnusedAssets();
    }

    public void Init_SendPeer_ToScene(NetworkConnectionToClient _conn, string _oldScene, string _newScene, int _spawnIndex) => StartCoroutine(SendPeer_ToScene(_conn, _oldScene, _newScene, _spawnIndex));
    IEnumerator SendPeer_ToScene(NetworkConnectionToClient _conn, string _oldScene, string _newScene, int _spawnIndex)
    {
        Player _player = _conn.identity.GetComponent<Player>();
        _player._currentGameCondition = GameCondition.Loading_Game;

        yield return new WaitForSeconds(1.35f); //a Bit of buffer.

        if (_player._isHostPlayer)
            for (int i = 0; i < _loadedInstances.Count; i++)
                if (_loadedInstances[i]._loadedScene == _player.gameObject.scene) _loadedInstances[i].Destroy_HostCameraColliders();

        // Unloading a scene destroys the objects in it, so the player is first taken out of its
        // old instance.
        SceneManager.MoveGameObjectToScene(_player.gameObject, SceneManager.GetActiveScene()); //Put player in first scene, for safety.

        //Forcefully Create Instance IF Not Exist.------------------
        if (_loadedInstances.Count == 0)
            yield return Server_LoadScene(_newScene);

        for (int i = 0; i < _loadedInstances.Count; i++)
            if (_loadedInstances[i]._loadedScene.path == _newScene)
            {
                // An instance flagged _forceAbstractInstance gets a fresh copy of the map loaded
                // even though one already exists.
                if (_loadedInstances[i]._forceAbstractInstance)
                    yield return Server_LoadScene(_newScene);
                break;
            }
            else
                if (i >= _loadedInstances.Count - 1)
                {
                    // Reached only on the last entry with no match, so a map is loaded when none
                    // exists yet; an empty list is handled above.
                    yield return Server_LoadScene(_newScene);
                    break;
                }
        //---------------------------------------------------------

        MapInstance _newInstance = null;
        foreach (MapInstance _instance in _loadedInstances) 
            if(_instance != null)
                if (_instance._loadedScene.path == _newScene)
                {
                    _newInstance = _instance;
                    // With several copies of one map the last one, the newest, is kept; the player
                    // is moved into that one only.
                }   

        SceneManager.MoveGameObjectToScene(_player.gameObject, _newInstance._loadedScene);
        // The player is recorded in the instance it was moved into before the client is told to
        // load that scene.
        _newInstance._peersInInstance.Add(_player.netIdentity);
        _newInstance.SendPeer_ToSpawnPoint(_player.gameObject, _newInstance._instanceSpawnPoints, _spawnIndex);

        SceneMessage _sceneMessage = new SceneMessage()
        {
            sceneName = _newScene,
            sceneOperation = SceneOperation.LoadAdditive,
        };
        HostConsole._current.New_LogMessage("Sending " + _conn.identity.GetComponent<Player>()._nickname + " to scene " + _sceneMessage.sceneName + ".");
        // The client loads the map additively. The server then waits for the connection to report
        // ready, plus 1.25 s, before syncing the instance's objects to it.
        _conn.Send(_sceneMessage);

        while (!_conn.isReady)
            yield return null;

        yield return new WaitForSeconds(1.25f);
        _newInstance.Send_ObjectSyncUpdateMessage(_conn);

        // An empty _oldScene means the client has no previous map to unload.
        if (_oldScene != string.Empty)
        {
            SceneMessage _sceneMessage2 = new SceneMessage()
            {
                sceneName = _oldScene,
                sceneOperation = SceneOperation.UnloadAdditive,
            };
            _conn.Send(_sceneMessage2);
        }

        // The player is marked in game and active again only after this whole sequence.
        _player._currentGameCondition = GameCondition.In_Game;
        _player._currentPlayerCondition = PlayerCondition.Active;
    }
}
