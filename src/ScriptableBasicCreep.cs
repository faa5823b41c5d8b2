/*
 * Basic creep data asset created from the asset menu. It adds pathfinding stopping distance,
 * wandering and jump-attack tuning to the ScriptableCreep fields. CreepSpawner spawns only assets
 * of exactly this type, using the basic creep prefab.
 */
using UnityEngine;

#region Scriptable Objects Basic Creep

[CreateAssetMenu(fileName = "basicCreep_", menuName = "ScriptableObjects/Entities/Basic Creep", order = 0)]
public class ScriptableBasicCreep : ScriptableCreep {
    // Basic Creep Params
    [Header("Pathfinding Stopping Distance")]
    public float _stoppingDistance = 15.8f;
    
    [Header("Pathfinding Wander Function")]
    public bool _isWanderer = true;
    public float _wanderMovementSpeed = 5;
    public float _wanderingRadius = 10.5f;
    public float _wanderResetTimerFloor = 6.5f;
    public float _wanderResetTimerCeiling = 10.5f;

    // Creep Jump Move
    [Header("Jump Attack")] 
    [Range(0,100)]
    public int _chanceToJumpAtTarget = 0; 
    public float _jumpAtTargetForce = 15.5f;
    public float _jumpAtTargetForwardForce = 25.5f;
    public float _jumpAtTargetCooldown_floor = 1.0f;
    public float _jumpAtTargetCooldown_ceiling = 2.0f;
}
#endregion
