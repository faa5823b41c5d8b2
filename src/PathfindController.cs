/*
 * Moves a Rigidbody agent along NavMesh paths on the server only, with clients holding the body
 * kinematic. Update recomputes a corner path to the target, or to _setPos, once an accumulator
 * passes one second and the agent is grounded. FixedUpdate pushes the body toward the current
 * corner with force, advances corners, jumps at off-mesh links and ledges, and applies gravity
 * scaled by air time. Two timed flags gate jumping: _initJump hides the ground for 0.35 s and
 * _canJump blocks another jump for 0.65 s. Disable_Pathfinding suspends pathing for a timed span
 * and restarts the timer on each call.
 */
using UnityEngine;
using UnityEngine.AI;
using Mirror;

[RequireComponent(typeof(Rigidbody))]
public class PathfindController : NetworkBehaviour
{
    /// <summary>
    /// Made kinematic on every peer that is not the server, so only the server simulates the agent.
    /// </summary>
    public Rigidbody _rb;

    [Header("Movement Params")]
    public float _baseMovSpeed;
    /// <summary>
    /// Force magnitude applied toward the current corner. It eases from 0 toward _baseMovSpeed and
    /// drops to 0 once the path is used up.
    /// </summary>
    private float _currentMovSpeed;
    public bool _disablePathing = false;
    public bool _disableGravity = false;

    [Header("Gravity")]
    public float gravityScale = 0.8f;
    [SerializeField] private float _groundDetection = 1.5f;
    /// <summary>
    /// Rises by 3.25 per second while airborne and multiplies gravity. It is zeroed on the ground
    /// and at a jump.
    /// </summary>
    [HideInInspector] public float airTime = 0f;
    private Vector3 gravity = Vector3.zero;

    [Header("Jumping")]
    [SerializeField] private float _jumpForce = 20f;
    private bool _isJumping = false;
    /// <summary>
    /// True for 0.35 s after a jump, during which RayGroundCheck reports airborne.
    /// </summary>
    private bool _initJump = false;
    /// <summary>
    /// False for 0.65 s after a jump. While it is false, Init_Jump refuses new jumps and grounding
    /// does not clear _offMeshTransform.
    /// </summary>
    private bool _canJump = true;

    [Header("Pathfinding")]
    public Transform _target;
    [SerializeField] private Transform _rayCaster_jumpCheck = null;
    [SerializeField] private Transform _rayCaster_ledgeCheck = null;

    [Header("Target Stopping Distance")]
    public float _targetStoppingDistance = 6.5f;
    public bool _isStoppedAndNearTarget = false;
    private float _distanceToTarget = 0f;

    [Tooltip("Determines how close the pathfinder is to a corner to go to the next one.")]
    [SerializeField] private float _distanceToNextCorner = 3.5f;
    /// <summary>
    /// Destination used whenever there is no _target.
    /// </summary>
    [HideInInspector] public Vector3 _setPos = Vector3.zero;
    public Vector3[] _foundCorners;
    /// <summary>
    /// Index into _foundCorners of the corner being steered to. Each new path resets it to 1,
    /// skipping corner 0, which NavMesh.CalculatePath places at the start position.
    /// </summary>
    private int _setDestinationQuery = 0;
    private float _elapsedPathReset = 0f;
    /// <summary>
    /// Set when jumping at an off-mesh link. While it is set, rotation copies the link and no
    /// further link jump starts.
    /// </summary>
    private Transform _offMeshTransform = null;

    [Header("Ledge Check")]
    [SerializeField] private float _ledgeCheck_yPosition = 2f;
    public float _ledgeJumpForce = 32.5f;
    public float _ledgeJumpForwardForce = 12.5f;

    private NavMeshPath _navMeshPath;
    private NavMeshHit _meshHit;
    private Vector3 _dirDestination;
    private Vector3 _setDestination;
    private Vector3 _movDir;

    void Start()
    {
        _rb.isKinematic = !isServer;

        if (isServer)
        {
            _navMeshPath = new NavMeshPath();
            _elapsedPathReset = 0f;
            _currentMovSpeed = 0f;
        }
    }

    void Update() => Handle_CalculatePathing();

    void FixedUpdate()
    {
        Handle_FollowPathing();
        Handle_Gravity();
    }

    #region Pathing Systems
    [ServerCallback]
    void Handle_CalculatePathing()
    {
        PhysicsScene _physicsScene = gameObject.scene.GetPhysicsScene();

        // Only the server runs this method, so in practice the reset branch applies when pathing
        // is disabled.
        if (_disablePathing || _rb.isKinematic)
        {
            _setDestination = Vector3.zero;
            _movDir = Vector3.zero; ;
            _setDestinationQuery = 0;
            _distanceToTarget = 0;
            _isStoppedAndNearTarget = false;
        }
        else
        {
            _elapsedPathReset += Time.deltaTime;
            // After the first second the accumulator loses just one frame's delta per trigger
            // while gaining one each frame, so it stays above 1 and recalculates every frame.
            if (_elapsedPathReset > 1f)
            {
                _elapsedPathReset -= 1f * Time.deltaTime;
                // A target that has moved to another scene is dropped, and the agent falls back to
                // _setPos.
                if (_target && _target.gameObject.scene != gameObject.scene)
                {
                    _target = null;
                }

                if (_target)
                {
                    // Snaps the target to the NavMesh within 5 units. Otherwise it snaps the
                    // ground point under the target, and if both fail _setDestination keeps its
                    // previous value.
                    if (NavMesh.SamplePosition(_target.position, out _meshHit, 5f, NavMesh.AllAreas))
                    {
                        _setDestination = _meshHit.position;
                    }
                    else
                    {
                        if (_physicsScene.Raycast(_target.position, Vector3.down,
                                out RaycastHit _groundCheck, Mathf.Infinity, LayerMask.GetMask("Default", "Ground")))
                        {
                            if (NavMesh.SamplePosition(_groundCheck.point, out _meshHit, 5f, NavMesh.AllAreas))
                            {
                                _setDestination = _meshHit.position;
                            }
                        }
                    }
                }
                else
                {
                    _setDestination = _setPos;
                }

                // Paths are not recalculated while airborne, including the 0.35 s after a jump
                // when RayGroundCheck reports false.
                if (!RayGroundCheck())
                    return;

                if (NavMesh.SamplePosition(_setDestination, out _meshHit, 5, NavMesh.AllAreas))
                {
                    bool _calc = NavMesh.CalculatePath(transform.position, _meshHit.position, NavMesh.AllAreas, _navMeshPath);

                    if (_calc)
                    {
                        // A failed or empty path leaves the previous corners and corner index in
                        // place.
                        if (_navMeshPath.corners.Length != 0)
                        {
                            _setDestinationQuery = 1;
                            _foundCorners = _navMeshPath.corners;
                        }
                    }
                }
            }
        }
    }

    [ServerCallback]
    void Handle_FollowPathing()
    {
        // Every server FixedUpdate runs this early exit. Movement stops while kinematic, disabled
        // or jumping.
        if (_foundCorners.Length == 0)
            return;

        if (_rb.isKinematic)
            return;

        if (_disablePathing)
            return;

        if (_isJumping)
            return;

        // Caps the corner index at the corner count.
        if (!(_setDestinationQuery < _foundCorners.Length))
            _setDestinationQuery = _foundCorners.Length;

        float _distance;

        // A one-corner path holds only the start position, so there is nothing to follow.
        if (!(_foundCorners.Length > 1))
            return;

        _distance = Vector3.Distance(transform.position, _foundCorners[_setDestinationQuery]);

        // Distance to Target
        if (_target)
        {
            _distanceToTarget = Vector3.Distance(transform.position, _target.position);
        }
        else
        {
            _distanceToTarget = 0;
            _isStoppedAndNearTarget = false;
        }

        /*  Distance to destination is likely not needed,
         *  instead we want to find the distance of our target.
         *  
         *  Once our over distance condition is met, all our new paths will face near the target.
         *  while we are waiting for our next path so we dont move in a weird way upon averting our target.
         */

        // Pathing Direction
        if (_target && _distanceToTarget <= 25.5f)
        {
            _dirDestination = _target.position - transform.position;
        }
        else
        {
            _dirDestination = _foundCorners[_setDestinationQuery] - transform.position;
        }
        // Flattened so the LookRotation in Handle_TransformRotation stays upright.
        _dirDestination.y = 0;

        if (_distance >= _distanceToNextCorner)
        {
            // Accelerate during movement
            if (!(_setDestinationQuery > _foundCorners.Length - 1))
            {
                if (_currentMovSpeed < _baseMovSpeed)
                {
                    // Inside FixedUpdate, Time.deltaTime is the fixed step. With base 10, a 0.02 s
                    // step and speed 0, the first step gives 0.3.
                    _currentMovSpeed = Mathf.Lerp(_currentMovSpeed, _baseMovSpeed, 1.5f * Time.deltaTime);
                }
            }
        }
        else
        {
            // Pass to next destination.
            if (_setDestinationQuery < _foundCorners.Length - 1)
            {
                _setDestinationQuery++;
            }

            if (!(_setDestinationQuery < _foundCorners.Length))
            {
                _currentMovSpeed = 0;
            }
        }

        // The jump check runs before rotation and movement, so a jump started here affects this
        // step's rotation.
        Handle_DestinationJumpCheck(_distance);
        Handle_TransformRotation(_distance);
        Handle_DestinationMoveToward(_distance);
    }

    void Handle_DestinationJumpCheck(float _distance)
    {
        PhysicsScene _physScene = gameObject.scene.GetPhysicsScene();

        // Looks up to 12.65 units below the jump caster for an OffMeshLink-layer collider owned by
        // an OffMeshLink.
        if (_physScene.Raycast(_rayCaster_jumpCheck.position, Vector3.down,
            out RaycastHit _distanceCast2, 12.65f, LayerMask.GetMask("OffMeshLink")))
        {
            OffMeshLink _meshCast = _distanceCast2.collider.GetComponentInParent<OffMeshLink>();

            if (_meshCast != null)
            {
                // A single-slot buffer is enough, because only the hit count matters. A count
                // above zero means the current corner sits on a link collider.
                int _offMeshLink = _physScene.OverlapSphere(_foundCorners[_setDestinationQuery], 0.035f, new Collider[1], LayerMask.GetMask("OffMeshLink"), QueryTriggerInteraction.UseGlobal);

                if (_offMeshLink > 0)
                {
                    if (_canJump)
                    {
                        if (!_offMeshTransform)
                        {
                            // The fixed 15.5 up and 15.5 forward impulse is used for link jumps.
                            // Recording the link transform blocks repeats until grounding clears
                            // it.
                            Init_Jump(15.5f, 15.5f);
                            _offMeshTransform = _distanceCast2.collider.gameObject.transform;
                        }
                    }
                }
            }
        }
    }

    void Handle_TransformRotation(float _distance)
    {
        // Without a target, the agent keeps its heading once it is close to the corner.
        if (!_target && _distance < _distanceToNextCorner)
            return;

        if (_offMeshTransform != null)
        {
            transform.rotation = Quaternion.Euler(_offMeshTransform.eulerAngles);
        }
        else
        {
            // Lerp factor 25.5 per step turns the agent almost fully toward the direction within a
            // few steps.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(_dirDestination), 25.5f * Time.deltaTime);
        }
    }

    void Handle_DestinationMoveToward(float _distance)
    {
        PhysicsScene _physScene = gameObject.scene.GetPhysicsScene();

        if (!_target && _distance <= _distanceToNextCorner)
            return;

        // Only a target can stop the agent early. Heading for _setPos, it moves until the corner
        // is reached.
        if (_target && _distanceToTarget <= _targetStoppingDistance)
        {
            _isStoppedAndNearTarget = true;
        }
        else
        {
            _isStoppedAndNearTarget = false;
        }

        if (_isStoppedAndNearTarget)
            return;

        // Any PlayerObject collider hit by a 3.5-radius sphere cast upward from the jump caster
        // halts the push for this step.
        bool _spherecast = _physScene.SphereCast(_rayCaster_jumpCheck.position, 3.5f, Vector3.up, out RaycastHit _aheadCheck, Mathf.Infinity, LayerMask.GetMask("PlayerObject"));
        if (_spherecast)
        {
            return;
        }

        _movDir = _foundCorners[_setDestinationQuery] - transform.position;
        _movDir.y = 0;
        _movDir = _movDir.normalized * _currentMovSpeed;

        // ForceMode.Force depends on the Rigidbody's mass and accumulates over the physics step.
        _rb.AddForce(_movDir, ForceMode.Force);

        // Ledge Check
        if (_rayCaster_ledgeCheck != null)
        {
            // Re-pins the ledge caster's local height every step, so its height is always
            // _ledgeCheck_yPosition.
            _rayCaster_ledgeCheck.localPosition =
                new Vector3(_rayCaster_ledgeCheck.localPosition.x, _ledgeCheck_yPosition, _rayCaster_ledgeCheck.localPosition.z);

            // Ground within 1.25 units below the raised caster triggers a ledge jump. Init_Jump's
            // own flags stop it repeating every step.
            if (_physScene.SphereCast(_rayCaster_ledgeCheck.position, 0.45f, Vector3.down,
                    out RaycastHit _ledgeStepCheck, 1.25f, LayerMask.GetMask("Ground")))
            {
                Init_Jump(_ledgeJumpForce, _ledgeJumpForwardForce);
            }
        }
    }
    #endregion

    [ServerCallback]
    void Handle_Gravity()
    {
        if (_disableGravity)
        {
            airTime = 0;
            return;
        }

        // Direction and strength come from GameManager._globalGravity.
        gravity = GameManager._globalGravity * gravityScale * Vector3.up;

        if (!RayGroundCheck())
        {
            // Airborne gravity is scaled by airTime, so it starts near 0 on leaving the ground and
            // grows each step.
            _rb.AddForce(gravity * airTime, ForceMode.Acceleration);
        }
        else
        {
            // A constant 25.5 downward acceleration is applied while grounded.
            _rb.AddForce(Vector3.down * 25.5f, ForceMode.Acceleration);
        }

        Handle_AirtimeFactor();
    }

    void Handle_AirtimeFactor()
    {
        if (airTime <= 0)
        {
            airTime = 0;
        }

        if (!RayGroundCheck())
        {
            // With a fixed step of 0.02 s, airTime grows by 0.065 per step.
            airTime += 3.25f * Time.deltaTime;
        }
        else
        {
            airTime = 0;
        }
    }

    public bool RayGroundCheck()
    {
        // Reports airborne during the post-jump window and on every non-server peer.
        if (_initJump || !isServer)
            return false;

        LayerMask _lMask = LayerMask.GetMask("Default", "Ground");
        PhysicsScene _physScene = gameObject.scene.GetPhysicsScene();

        // A single ray of length _groundDetection from the agent's pivot decides grounding. Ground
        // is any Default or Ground collider.
        if (_physScene.Raycast(transform.position, Vector3.down, _groundDetection, _lMask))
        {
            if (_canJump)
            {
                _offMeshTransform = null;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    [ServerCallback]
    void Refresh_InitJump()
    {
        _initJump = false;
    }

    [ServerCallback]
    void Refresh_JumpAction()
    {
        _canJump = true;
    }

    [ServerCallback]
    public void Init_Jump(float _force, float _forwardForce)
    {
        if (!_canJump)
            return;

        if (!_isJumping && !_initJump)
        {
            _initJump = true;
            _canJump = false;
            airTime = 0;

            // The impulse is relative to the body's own axes: _force along local up and
            // _forwardForce along local forward.
            _rb.AddRelativeForce(0, _force, _forwardForce, ForceMode.Impulse);
            // Both resets are invoked by method name as strings, so renaming those methods breaks
            // jumping.
            Invoke("Refresh_JumpAction", 0.65f);
            Invoke("Refresh_InitJump", 0.35f);
        }
    }

    [ServerCallback]
    public void Disable_Pathfinding(float _timer)
    {
        // The reset branch in Handle_CalculatePathing clears the path state while this is set.
        _disablePathing = true;

        // A repeated call cancels the pending re-enable, so the latest timer decides when pathing
        // resumes.
        if (IsInvoking("ReEnable_Pathfinding"))
        {
            CancelInvoke("ReEnable_Pathfinding");
        }

        Invoke("ReEnable_Pathfinding", _timer);
    }

    [ServerCallback]
    void ReEnable_Pathfinding()
    {
        _disablePathing = false;
    }
}
