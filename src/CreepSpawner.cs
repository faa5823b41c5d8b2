/*
 * Fills and refills an area with creeps on the server while a player is near. Each physics step it
 * looks for a PlayerObject collider within the detection radius in its own scene. With one present
 * and the list under capacity, it schedules Init_SpawnCreep after a random delay; with none, it
 * cancels the pending spawn and destroys all its creeps. Dead creeps stay in _spawnedCreeps and,
 * once their respawn buffer clears, are moved back onto the ground and respawned.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class CreepSpawner : NetworkBehaviour {
    [Header("Creep Spawner Parameters")] [SerializeField] private ScriptableCreep[] _scriptCreepsToSpawn;
    [SerializeField] private int _maxCreepCapacity = 10;
    [SerializeField] private float _spawnRadius = 75.5f;
    [SerializeField] private bool _isTrigger = false;
    [SerializeField] private float _distanceDetectionRadius = 165.5f;
    [SerializeField] private int _timeBetweenSpawns_floor;
    [SerializeField] private int _timeBetweenSpawns_ceiling;

    /// <summary>
    /// Holds live and dead creeps alike, so dead ones count toward _maxCreepCapacity until
    /// despawned.
    /// </summary>
    public List<Creep> _spawnedCreeps = new List<Creep>();

    private int _currentCreepCapacity;

    public override void OnStopServer() {
        base.OnStopServer();
        // Cleanup Spawned Creeps
        _spawnedCreeps.Clear();
    }

    private void FixedUpdate() {
        Handle_CreepSpawnBehavior();
        Handle_SpawnedCreeps();
    }

    /// <summary>
    /// <para> Handles spawning behavior of attached spawner based on player proximity, scene location, and maximum capacity. </para>
    /// </summary>
    [ServerCallback]
    private void Handle_CreepSpawnBehavior() {
        if (!NetworkServer.active) return;
        
        if (_scriptCreepsToSpawn.Length == 0) {
            return;
        }
        // A one-slot buffer is enough because only the presence of a player matters.
        Collider[] _playerDetection = new Collider[1];
        PhysicsScene _currentPhysScene = gameObject.scene.GetPhysicsScene();
        _currentPhysScene.OverlapSphere(transform.position, _distanceDetectionRadius, _playerDetection,
            LayerMask.GetMask("PlayerObject"), QueryTriggerInteraction.Collide);
        if (_playerDetection[0] != null) {
            if (_spawnedCreeps.Count < _maxCreepCapacity) {
                // Random.Range with ints excludes the ceiling, so 5 and 10 give 5 to 9 seconds.
                // The IsInvoking check keeps one spawn pending at a time.
                int spawnDelay = Random.Range(_timeBetweenSpawns_floor, _timeBetweenSpawns_ceiling);
                if (!IsInvoking("Init_SpawnCreep")) {
                    Invoke("Init_SpawnCreep", spawnDelay);
                }
            }
        }
        else {
            if (IsInvoking("Init_SpawnCreep")) {
                CancelInvoke("Init_SpawnCreep");
            }
            // Iterates backward so RemoveAt does not skip entries. The model is destroyed
            // separately because Update detaches it from the creep while alive.
            for (int i = _spawnedCreeps.Count - 1; i >= 0; i--) {
                NetworkServer.UnSpawn(_spawnedCreeps[i].gameObject);
                Destroy(_spawnedCreeps[i]._creepModel);
                Destroy(_spawnedCreeps[i].gameObject);
                _spawnedCreeps.RemoveAt(i);
            }
        }
    }

    [ServerCallback]
    public void Init_SpawnCreep() {
        if (!NetworkServer.active) return;
        // Picks a random point within the spawn radius, raises it 12.5 units above the spawner,
        // then raycasts down onto Ground. On a miss nothing spawns, and a later step schedules
        // another attempt.
        Vector3 _spawnPosition = transform.position + Random.insideUnitSphere * _spawnRadius;
        _spawnPosition.y = transform.position.y + 12.5f;

        // for initial spawn
        if (gameObject.scene.GetPhysicsScene().Raycast(_spawnPosition, Vector3.down, out RaycastHit _surfaceHit, Mathf.Infinity,
                LayerMask.GetMask("Ground"), QueryTriggerInteraction.UseGlobal)) {
            ScriptableCreep _creepToSpawn = _scriptCreepsToSpawn[Random.Range(0, _scriptCreepsToSpawn.Length)];
            // The exact type check spawns only assets of type ScriptableBasicCreep, not
            // subclasses, always from the first creep prefab in the network object library.
            if (_creepToSpawn.GetType() == typeof(ScriptableBasicCreep)) {
                // Basic Creep Spawn
                GameObject _creepISpawn = Instantiate(AtlyssNetworkManager._current._networkObjectLibrary._creepObjects[0]);
                _creepISpawn.transform.position = _surfaceHit.point + (Vector3.up * 3.65f);
                BasicCreep _basicCreep = _creepISpawn.GetComponent<BasicCreep>();
                // Asset and name are set, and the object is moved into the spawner's scene, before
                // NetworkServer.Spawn. This gives OnStartServer its data and lets clients receive
                // the name.
                _basicCreep._scriptableCreep = _creepToSpawn;
                _basicCreep._creepName = _creepToSpawn._creepName;
                _spawnedCreeps.Add(_creepISpawn.GetComponent<Creep>());
                SceneManager.MoveGameObjectToScene(_creepISpawn.gameObject, this.gameObject.scene);
                NetworkServer.Spawn(_creepISpawn.gameObject);
            }
        }
    }

    /// <summary>
    /// <para> Handles checking on spawned creeps, and handles respawning of creeps if they meet proper conditions. </para>
    /// </summary>
    [ServerCallback]
    private void Handle_SpawnedCreeps() {
        if (!NetworkServer.active) return;
        
        if (_spawnedCreeps.Count <= 0) {
            return;
        }

        PhysicsScene _currentPhysScene = gameObject.scene.GetPhysicsScene();
        for (int i = 0; i < _spawnedCreeps.Count; i++) {
            if (_spawnedCreeps[i]._currentCreepCondition == CreepCondition.Dead) {
                // A respawn waits for the 3.5 s buffer. Clearing the pathfinding target first
                // drops any earlier chase.
                if (!_spawnedCreeps[i]._respawnBuffer) {
                    _spawnedCreeps[i].GetComponent<BasicCreep>()._pathFindCtrl._target = null;
                    Vector3 _spawnPosition = transform.position + Random.insideUnitSphere * _spawnRadius;
                    _spawnPosition.y = transform.position.y + 12.5f;

                    // for respawns
                    if (_currentPhysScene.Raycast(_spawnPosition, Vector3.down, out RaycastHit _surfaceHit2, Mathf.Infinity,
                            LayerMask.GetMask("Ground"), QueryTriggerInteraction.UseGlobal)) {
                        _spawnedCreeps[i]._currentCreepCondition = CreepCondition.Respawning;
                        _spawnedCreeps[i].transform.position = _surfaceHit2.point + (Vector3.up * 3.65f);
                        _spawnedCreeps[i].OnSpawn();
                    }
                }
            }
        }
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, _spawnRadius);
    }
}
