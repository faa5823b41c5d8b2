using Mirror;
using UnityEngine;

[RequireComponent(typeof(RaycastPathFinder))]
public class WanderBehavior : NetworkBehaviour
{
    [Header("Wandering Behavior")] [SerializeField] Transform _wanderPositionTarget;

    /// <summary>
    /// Starts at 0, so the first frame picks a wander target at once.
    /// </summary>
    float _wanderResetTimer;
    
    public float _wanderingRadius { get; set; }
    /// <summary>
    /// The ceiling must be greater than or equal to the floor; Random.Range with floats includes
    /// both ends.
    /// </summary>
    public float _wanderResetFloor {  get; set; }
    public float _wanderResetCeiling {  get; set; }
    
    RaycastPathFinder _pathFindCtrl = null;
    float _currentWanderResetTimer = 0;

    void Awake() => _pathFindCtrl = GetComponent<RaycastPathFinder>();
    void Update() => Handle_WanderingBehavior();
    
    // -- Handles when the mob is idle and not actively chasing its target
    [ServerCallback]
    void Handle_WanderingBehavior()
    {
        // -- Do nothing if pathfinding to a vulnerable target
        if (!NetworkServer.active) return;

        // Any target with a NetworkIdentity counts as a real chase target and stops wandering; the
        // plain wander marker has none.
        if (_pathFindCtrl._target)
        {
            if (_pathFindCtrl._target.GetComponent<NetworkIdentity>())
                return;
        }
        
        if (_wanderPositionTarget == null)
        {
            // The marker is created lazily and is parented to the creep until first use so it is
            // cleaned up with the creep.
            GameObject _newCastWanderer = new GameObject("_newCastWanderer");
            _newCastWanderer.transform.SetParent(transform);
            _newCastWanderer.transform.position = Vector3.zero;
            
            _wanderPositionTarget = _newCastWanderer.transform;
        }
        
        _currentWanderResetTimer += Time.deltaTime;
        
        if (_currentWanderResetTimer >= _wanderResetTimer)
        {
            New_WanderPosition();
            _wanderResetTimer = Random.Range(_wanderResetFloor, _wanderResetCeiling);
            
            _currentWanderResetTimer = 0.0f;
        }
    }
    
    // -- Sets a new wander position after
    [ServerCallback]
    void New_WanderPosition()
    {
        if (!NetworkServer.active) return;

        Vector3 _newPosition =
            RandomNavSphere(transform.position, _wanderingRadius, LayerMask.GetMask("Default", "Ground"));
        
        _pathFindCtrl._target = _wanderPositionTarget;
        // Unparented so the target does not move with the creep it guides; OnDestroy then removes
        // it explicitly.
        _wanderPositionTarget.transform.SetParent(null);
        _wanderPositionTarget.position = _newPosition;
    }

    [ServerCallback]
    Vector3 RandomNavSphere(Vector3 origin, float dist, int layermask)
    {
        // -- Do not perform this function if not host server
        if (!NetworkServer.active) return default;
        
        var g_physScene = gameObject.scene.GetPhysicsScene();

        var randDirection = Random.insideUnitSphere * dist;
        randDirection.y = 0;
        // Raised 12.85 units so the downward ray starts above slopes and steps near the creep.
        randDirection += origin + Vector3.up * 12.85f;

        // -- Perfoms a raycast downwards to detect floor surface, if doesn't exist stay in place (i.e; if behind a wall)
        if (g_physScene.Raycast(randDirection, Vector3.down, out var hit, Mathf.Infinity, layermask))
        {
            return hit.point;
        }

        // A miss sends the creep to its current spot, so it idles until the next reset.
        return transform.position; // -- Stays in position
    }

    // -- Handle OnDestroy function
    void OnDestroy()
    {
        if (_wanderPositionTarget != null)
        {
            // Needed because the marker is unparented after the first wander and would outlive the
            // creep.
            Destroy(_wanderPositionTarget.gameObject);   
        }
    }
}
