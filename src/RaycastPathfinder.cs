/*
 * Moves a rigidbody toward a target on the server, avoiding obstacles by following walls, jumping
 * up ledges, and applying its own gravity. Each FixedUpdate runs target following and then
 * gravity. On clients the body is kinematic and every server-only method returns at once.
 * Following works out the distance to stop near the target, then turns and pushes forward along
 * the flattened direction from RayPath, which keeps its blocked and escape state between calls.
 * Jumps are limited by flags that delayed Invoke calls reset, and every cast uses this object's
 * own scene physics.
 */
using System;
using UnityEngine;
using Mirror;

[RequireComponent(typeof(Rigidbody))]
public class RaycastPathFinder : NetworkBehaviour
{
    private Rigidbody _rb;

    [Header("Raycast Pathfinder")]
    public Transform _target;
    public bool _disablePathing = false;
    [Header("Pathfinding")]
    [SerializeField] private Transform _blockRayCaster = null;
    /// <summary>
    /// Length of the avoidance rays. A hit within this distance counts as being blocked.
    /// </summary>
    [SerializeField] private float marginCollision = 3f;
    private RaycastHit _hit;
    private LayerMask _layer;
    [SerializeField] private float _turnSpeed = 16.85f;
    /// <summary>
    /// Both directions persist while _blocked is true. blockDirection points into the wall that was
    /// hit, and escapeDirection runs along that wall.
    /// </summary>
    private Vector3 blockDirection;
    private Vector3 escapeDirection;


    [Header("Movement Params")]
    public float _baseMovSpeed;
    private float _currentMovSpeed;

    [Header("Gravity")]
    public float gravityScale = 0.8f;
    [SerializeField] private float _groundDetection = 1.5f;
    [HideInInspector] public float airTime = 0;
    private Vector3 gravity = Vector3.zero;
    public bool _disableGravity = false;

    [Header("Jumping")]
    [SerializeField] private float _jumpForce = 20f;
    private bool _isJumping = false;
    private bool _initJump = false;
    private bool _canJump = true;


    [Header("Target Stopping Distance")]
    public float _targetStoppingDistance = 6.5f;
    public bool _isStoppedAndNearTarget = false;
    private float _distanceToTarget = 0;


    [Header("Ledge Check")]
    [SerializeField] private Transform _ledgeJumpcaster = null;
    [SerializeField] private float _ledgeCheck_yPosition = 2f;
    public float _ledgeJumpForce = 32.5f;
    public float _ledgeJumpForwardForce = 12.5f;

    private bool _blocked = false;


    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        // Only the server simulates physics. Clients keep the body kinematic so their local
        // physics does not move it.
        _rb.isKinematic = !NetworkServer.active;
    }

    private void FixedUpdate()
    {
        Handle_FollowTarget();
        Handle_Gravity();
    }

    #region Pathfinding

    [ServerCallback] private void Handle_FollowTarget()
    {
        if (!NetworkServer.active) { return; }


        // Handle Target Checking
        if (!_target)
        {
            _distanceToTarget = 0;
            _isStoppedAndNearTarget = false;
        }

        else if (_target.gameObject.scene != this.gameObject.scene) { _target = null; }
        else
        {
            // Handle _targetStoppingDistance When Near Target
            handleTargetStoppingDistance();

            // Handle Looking at Target if Unreachable
            handleLookTargetWhenUnreachable();

            // Handle Pathfinding if Target is Valid
            handlePathFindingSystem();
        }
    }

    void handleTargetStoppingDistance()
    {
        _distanceToTarget = Vector3.Distance(this.transform.position, _target.position);
        // With the default 6.5, a target 6 units away stops pathing and a target 7 units away does
        // not.
        _isStoppedAndNearTarget = (_target && _distanceToTarget <= _targetStoppingDistance) ? true : false;
    }

    void handleLookTargetWhenUnreachable()
    {
        // Only when Target is at a Zero position and Stopped near it
        if (_target.position != Vector3.zero || !_isStoppedAndNearTarget) { return; }


        // Look Rotation Params
        Vector3 _lookPosition = _target.position - this.transform.position;
        // Setting the height difference to zero keeps the turn to yaw only.
        _lookPosition.y = 0f;


        // Dynamic Rotation
        transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(_lookPosition),
                _turnSpeed * Time.deltaTime);
    }

    void handlePathFindingSystem()
    {
        if (_disablePathing || _isStoppedAndNearTarget) { return; }

        // Movement / Raycasting
        {
            // Scaling by XZ removes the vertical part of the path, so the body's forward direction
            // stays level.
            var _path = Vector3.Scale(RayPath(_target), XZ);

            // With the default 16.85 and a 0.02 s fixed step, forward moves about 0.34 of the way
            // toward the path each step.
            transform.forward = Vector3.Lerp(this.transform.forward, _path, _turnSpeed * Time.deltaTime);
            // Adds a fixed velocity change of 0.76 along local forward on every physics step that
            // pathing runs.
            _rb.AddRelativeForce(Vector3.forward * 0.76f, ForceMode.VelocityChange);
        }
    }


    [ServerCallback]
    Vector3 RayPath(Transform target)
    {
        if (!NetworkServer.active) { return Vector3.zero; }

        // Setup Physics Scene
        PhysicsScene _physicsScene = this.gameObject.scene.GetPhysicsScene();

        _layer = LayerMask.GetMask("Default", "Ground", "PlayerObject");
        Vector3 _rayCaster = _blockRayCaster.position;

        // The direction is measured from the block caster, not from the body's centre.
        Vector3 _stepDirection = (target.position - _rayCaster).normalized;



        // Not Blocked By Object
        if (!_blocked)
        {
            // Check if Ray Reached Target
            if (_physicsScene.Raycast(_rayCaster, _stepDirection, out _hit, marginCollision, _layer))
            {
                // Reached endpoint
                if (_hit.transform == target) { return _stepDirection; }


                // Face oppposite direction due to collision
                if (_hit.distance < marginCollision)
                {
                    _blocked = true;

                    blockDirection = -_hit.normal;

                    // Crossing the wall normal with up gives a horizontal direction along the
                    // wall. The side within 90° of the desired step is chosen. For example, a
                    // normal of (0,0,-1) gives (1,0,0), and a step of (0.6,0,0.8) is about 53°
                    // from it, so escape becomes (1,0,0).
                    Vector3 _crossProduct = Vector3.Cross(_hit.normal, Vector3.up);
                    {
                        if (Vector3.Angle(_crossProduct, _stepDirection) < 90)
                            escapeDirection = _crossProduct;
                        else
                            escapeDirection = -_crossProduct;
                    }

                    return escapeDirection;
                }
            }


            Handle_CheckLedge();
            return _stepDirection;
        }


        // Blocked by Object
        else
        {
            // Reached End
            if (_physicsScene.Raycast(_rayCaster, _stepDirection, out _hit, Mathf.Infinity, _layer))
            {
                if (_hit.transform == target)
                {
                    _blocked = false;
                    return _stepDirection;
                }
            }

            // // Still Blocked
            if (_physicsScene.Raycast(_rayCaster, blockDirection, marginCollision, _layer))
            {
                // If the chosen escape side is also walled in within the margin, the escape
                // direction flips to the opposite side.
                if (_physicsScene.Raycast(_rayCaster, escapeDirection, marginCollision, _layer))
                {
                    // Cornered
                    escapeDirection = -escapeDirection;
                }

                Handle_CheckLedge();
                return escapeDirection;
            }


            // No Collision
            else if (_physicsScene.Raycast(_rayCaster, _stepDirection, marginCollision, _layer))
            {
                return escapeDirection;
            }

            else
            {
                // Both the stored wall direction and the direct step are clear, so normal stepping
                // resumes.
                _blocked = false;
                return _stepDirection;
            }
        }
    }

    #endregion

    #region Pathfinding Methods

    [ServerCallback]
    private void ReEnable_Pathfinding()
    {
        if (!NetworkServer.active) { return; }
        _disablePathing = false;
    }

    [ServerCallback]
    public void Disable_Pathfinding(float _timer)
    {
        if (!NetworkServer.active) { return; }
        _disablePathing = true;

        // Any pending re-enable is cancelled so the timer starts again. Calling with 2 s while 1 s
        // remains re-enables pathing 2 s from this call.
        if (IsInvoking("ReEnable_Pathfinding"))
        {
            CancelInvoke("ReEnable_Pathfinding");
        }

        Invoke("ReEnable_Pathfinding", _timer);
    }

    #endregion

    #region Gravity

    private static Vector3 XZ = new Vector3(1, 0, 1);



    // Disable Suspension in Air
    [ServerCallback]
    private void Refresh_InitJump()
    {
        if (!NetworkServer.active) { return; }
        _initJump = false;
    }
    [ServerCallback]
    private void Refresh_JumpAction()
    {
        if (!NetworkServer.active) { return; }
        _canJump = true;
    }


    // Jump Raycasting
    [ServerCallback]
    public bool RayGroundCheck()
    {
        if (!NetworkServer.active) { return default; }
        // For 0.35 s after a jump starts, this reports not grounded, so gravity uses the airborne
        // branch instead of the grounded downward push.
        if (_initJump) { return false; }



        // Setup Stage Physics Scene
        LayerMask _groundLayer = LayerMask.GetMask("Default", "Ground");
        PhysicsScene _physicsScene = this.gameObject.scene.GetPhysicsScene();


        // Receive True / False if Raycast Contacted Ground
        if (_physicsScene.Raycast(this.transform.position, Vector3.down, _groundDetection, _groundLayer))
        {
            return true;
        }

        return false;
    }



    [ServerCallback]
    private void Handle_Gravity()
    {

        if (!NetworkServer.active) { return; }
        // Turning gravity off also resets airTime, so gravity builds up from zero once it is
        // turned back on.
        if (_disableGravity) { airTime = 0; return; }


        gravity = GameManager._globalGravity * gravityScale * Vector3.up;

        // Apply Gravity Unsynced When Not Grounded
        if (!RayGroundCheck())
        {
            // The force grows with airTime. After 1 s in the air airTime is about 3.25, so the
            // force is 3.25 times the gravity vector. On the first step after leaving the ground
            // airTime is 0.
            _rb.AddForce(gravity * airTime, ForceMode.Acceleration);
        }

        // Apply Gravity For Ground Contact
        else
        {
            // While grounded, a constant 25.5 downward acceleration is applied in place of the
            // scaled gravity.
            _rb.AddForce(Vector3.down * 25.5f, ForceMode.Acceleration);
        }


        // Update Air Time
        Handle_AirTime();
    }

    #endregion

    #region Ledge Jumping

    [ServerCallback] private void Handle_CheckLedge()
    {
        if (!NetworkServer.active) { return; }
        if (_ledgeJumpcaster == null) { return; }


        // Setup Ledge Caster / Set Height Offset
        PhysicsScene _physicsScene = this.gameObject.scene.GetPhysicsScene();
        // The caster's local height is reset to _ledgeCheck_yPosition on every call, and its local
        // x and z are kept.
        _ledgeJumpcaster.localPosition = new Vector3(_ledgeJumpcaster.localPosition.x, _ledgeCheck_yPosition, _ledgeJumpcaster.localPosition.z);



        // If SpherecCast Contact
        if (_physicsScene.SphereCast(_ledgeJumpcaster.position,
            0.45f, Vector3.down, out RaycastHit _ledgeStepCheck, 1.75f, LayerMask.GetMask("Ground")))
        {
            Init_Jump(_ledgeJumpForce, _ledgeJumpForwardForce);
        }
    }

    [ServerCallback]
    public void Init_Jump(float _force, float _forwardForce)
    {
        if (!NetworkServer.active) { return; }

        // _canJump reopens 0.65 s after a jump and _initJump clears after 0.35 s, so jumps are at
        // least 0.65 s apart.
        if (!_canJump) { return; }
        if (_isJumping) { return; }
        if (_initJump) { return; }

        _initJump = true;
        _canJump = false;
        airTime = 0;
        // The impulse is in local space. A ledge jump pushes 32.5 up and 12.5 forward.
        _rb.AddRelativeForce(0, _force, _forwardForce, ForceMode.Impulse);


        Invoke("Refresh_JumpAction", 0.65f);
        Invoke("Refresh_InitJump", 0.35f);
    }

    #endregion

    #region Handle Air Time

    private void Handle_AirTime()
    {
        // Just in Case
        if (airTime <= 0) { airTime = 0; }



        // Airtime Updating
        if (!RayGroundCheck())
        {
            // With a 0.02 s step, air time rises by 0.065 per airborne step and returns to 0 on
            // ground contact.
            airTime += 3.25f * Time.deltaTime;
        }

        else
        {
            airTime = 0;
        }
    }

    #endregion
}
