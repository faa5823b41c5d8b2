/*
 * Moves the local player's CharacterController every frame. Update calls
 * Handle_LocalPlayerControl, which returns early unless this is the local player with no hard lock
 * and no buffering. It then runs movement, dash, jump, slope sliding, gravity and animation
 * handling in that order. Timed movement locks, speed changes and look locks are set by public
 * methods or their TargetRpc wrappers, and Invoke-scheduled resets undo them; a repeat call
 * cancels the pending reset and restarts it. Jump and dash run as coroutines that share flags such
 * as _isJumping, initJumpPress and _isDashing with the per-frame handlers.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PlayerMove : NetworkBehaviour
{
    /// <summary>
    /// Assigned only in OnStartLocalPlayer, so on every other instance it stays null and
    /// Handle_LocalPlayerControl returns at once.
    /// </summary>
    private Player _mainPlayer;
    private PlayerClimbing _pClimb;
    private PlayerVisual _pVisual;
    private PlayerCombat _pCombat;
    /// <summary>
    /// Holds this frame's displacement, already scaled by speed and Time.deltaTime, not a unit
    /// direction; jump, dash and rotation read it after Handle_MovementControl writes it.
    /// </summary>
    public Vector3 _worldSpaceInput;
    private bool _isMoving;

    [Header("General Movement")]
    [SerializeField]
    private CharacterController _playerController = null;
    /// <summary>
    /// Hard_lock stops all per-frame handling, Soft_lock zeroes movement input and blocks jumping,
    /// and any value other than None blocks dash input.
    /// </summary>
    public MovementLockType _movementLockType = MovementLockType.None;
    private bool _isLookDirection = true;
    public float baseNormalSpeed;
    [SerializeField]
    private float normalSpeed = 25.0f;
    [SerializeField]
    private float slopeForce = 4.0f;
    private bool lockDirectionToggle = false;

    /// <summary>
    /// Negative or zero values are stored as 0, e.g. setting -3 stores 0; the private field below
    /// is written directly nowhere else but is read directly by Handle_MovementControl.
    /// </summary>
    public float _MovSpeed
    {
        get => _movSpeed;
        set
        {
            if (value <= 0f)
                value = 0f;
            _movSpeed = value;
        }
    }
    private float _movSpeed;

    [Header("Gravity")]
    [SerializeField]
    private float gravityScale = 0.8f;
    [SerializeField]
    private float groundDetection = 0.02f;
    [SerializeField]
    private float defaultGravScale = 0.65f;
    [SerializeField]
    private float defaultStepOffset = 1.65f;
    [SerializeField]
    private float defaultSlopeOffset = 90f;
    private Vector3 _gravity;

    /// <summary>
    /// Grows by gravMultiply per second while airborne and scales the gravity displacement, so
    /// falling speed ramps up the longer the player is off the ground.
    /// </summary>
    public float _airTime { get; private set; } = 0f;

    [Header("Jumping")]
    [SerializeField]
    private float _jumpForce = 20f;
    [SerializeField]
    private float _baseGravityMultiplier;
    private float gravMultiply;
    [SerializeField]
    private AnimationCurve jumpFallOff;
    public bool _isJumping = false;
    /// <summary>
    /// Stays true for 0.65 seconds after a jump starts; during that window RayGroundCheck reports
    /// not grounded, so the jump is not ended on its first frames while the player still touches
    /// the ground.
    /// </summary>
    private bool initJumpPress = false;
    /// <summary>
    /// Kept so RayGroundCheck can stop this exact coroutine when the player lands early.
    /// </summary>
    private Coroutine _jumpEvent;

    [Header("Dash Dodge")]
    [SerializeField]
    private float dashSpeed = 105.5f;
    [SerializeField]
    private float dashTime = 0.45f;
    [SerializeField]
    private float dashCoolDown = 0.65f;
    [SerializeField]
    private bool _isDashing = false;
    private bool _dashCooldown = false;
    private Vector3 _dashDir;

    /// <summary>
    /// Last contact normal reported by OnControllerColliderHit; Handle_SlopeDrag uses it to decide
    /// whether the player slides.
    /// </summary>
    private Vector3 hitNormal;
    /// <summary>
    /// Accumulated slide displacement; only x and z are ever written.
    /// </summary>
    private Vector3 _velocity;
    [Header("Slope Sliding")]
    public float _slideSpeed = 8.4f;
    private bool _slideIsGrounded;

    [Header("Animation")]
    private bool _animIsIdle;
    private bool _animIsDashing;
    private bool _animIsJumping;

    #region Events
    private void Awake()
    {
        _pVisual = GetComponent<PlayerVisual>();
        _pClimb = GetComponent<PlayerClimbing>();
        _pCombat = GetComponent<PlayerCombat>();
    }

    /// <summary>
    /// Sets the controller and gravity values that Reset_PlayerControllerParams restores after
    /// every jump.
    /// </summary>
    private void Start()
    {
        _playerController.stepOffset = defaultStepOffset;
        _playerController.slopeLimit = defaultSlopeOffset;
        gravityScale = defaultGravScale;
        gravMultiply = _baseGravityMultiplier;
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        _mainPlayer = GetComponent<Player>();
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        _MovSpeed = normalSpeed;
    }
    
    private void Update()
    {
        Handle_LocalPlayerControl();
    }
    #endregion

    #region Movement Operations

    [ClientCallback]
    private void Refresh_MovementLockType()
    {
        if (!NetworkClient.active) return;
        _movementLockType = MovementLockType.None;
    }

    [ClientCallback]
    private void Reset_MoveSpeed()
    {
        if (!NetworkClient.active) return;
        _MovSpeed = normalSpeed;
    }

    [ClientCallback]
    private void Reset_LookRotationLock()
    {
        if (!NetworkClient.active) return;
        _isLookDirection = true;
    }

    [TargetRpc]
    public void Target_LockMovement(MovementLockType _lockType, float _timer)
    {
        Apply_MovementLockCondition(_lockType, _timer);
    }

    /// <summary>
    /// Each call replaces the lock and restarts its timer, e.g. a Hard_lock for 2 s followed by a
    /// Soft_lock for 0.5 s at t=1 leaves Soft_lock until t=1.5 and then None.
    /// </summary>
    [ClientCallback]
    public void Apply_MovementLockCondition(MovementLockType _lockType, float _timer)
    {
        if (!NetworkClient.active) return;
        _movementLockType = _lockType;
        if (IsInvoking("Refresh_MovementLockType"))
        {
            CancelInvoke("Refresh_MovementLockType");
        }
        Invoke("Refresh_MovementLockType"
                , _timer
            );
    }

    [TargetRpc]
    public void Target_AlterMoveSpeed(float _setSpeed, float _time)
    {
        AlterMoveSpeed(_setSpeed, _time);
    }

    /// <summary>
    /// Same cancel-and-reschedule pattern as the lock; the value passes through the _MovSpeed
    /// clamp, so a negative speed becomes 0 until Reset_MoveSpeed runs.
    /// </summary>
    [ClientCallback]
    public void AlterMoveSpeed(float _setSpeed, float _time)
    {
        if (!NetworkClient.active) return;
        _MovSpeed = _setSpeed;
        if (IsInvoking("Reset_MoveSpeed"))
        {
            CancelInvoke("Reset_MoveSpeed");
        }
        Invoke("Reset_MoveSpeed"
                , _time
            );
    }

    /// <summary>
    /// Disables turning toward movement in Handle_Rotation for _timer seconds, restarting the timer
    /// on a repeat call.
    /// </summary>
    [ClientCallback]
    public void Lock_LookRotation(float _timer)
    {
        if (!NetworkClient.active) return;
        _isLookDirection = false;
        if (IsInvoking("Reset_LookRotationLock"))
        {
            CancelInvoke("Reset_LookRotationLock");
        }
        Invoke("Reset_LookRotationLock"
                , _timer
            );
    }

    #endregion

    #region Player Movement Control

    [ClientCallback]
    private void Handle_LocalPlayerControl()
    {
        if (!NetworkClient.active) return;
        if (!_mainPlayer) return;
        if (!isLocalPlayer)
        {
            return;
        }

        if (_movementLockType == MovementLockType.Hard_lock)
        {
            return;
        }

        if (_mainPlayer._bufferingStatus)
        {
            return;
        }

        // Buffering has already returned above, so this line always leaves the controller enabled.
        _playerController.enabled = !_mainPlayer._bufferingStatus;

        // Order matters: movement computes _worldSpaceInput before dash and jump read it, and
        // slope drag runs before gravity.
        Handle_MovementControl();
        Handle_DashControl();
        Handle_JumpControl();
        Handle_SlopeDrag();
        Handle_Gravity();
        Handle_AnimationPrompts();

        // The controller is disabled around the teleport because an enabled CharacterController
        // can overwrite a direct position change.
        if (transform.position.y <= -250f)
        {
            _playerController.enabled = false;
            transform.position = new Vector3(0f, 150f, 0f);
            _playerController.enabled = true;
        }

    }

    [ClientCallback]
    private void Handle_AnimationPrompts()
    {
        if (!NetworkClient.active) return;
        // The flags stop the crossfade command being sent every frame; Reset_MovementAnimations
        // clears them.
        if (!_animIsDashing && _isDashing)
        {
            _pVisual.Cmd_CrossFadeAnim("Dash", 0.1f, 0);
            _animIsDashing = true;
        }
        if (!_animIsJumping && _isJumping)
        {
            _pVisual.Cmd_CrossFadeAnim("Jump", 0.1f, 0);
            _animIsJumping = true;
        }

        Control_MovementAnimation();
    }

    [ClientCallback]
    public void Reset_MovementAnimations()
    {
        if (!NetworkClient.active) return;
        _animIsDashing = false;
        _animIsJumping = false;
        StartCoroutine(Init_ResetMovementAnims());
    }

    /// <summary>
    /// Waits at least one frame and then until every lock clears, before choosing Move or Idle from
    /// _isMoving.
    /// </summary>
    [ClientCallback]
    IEnumerator Init_ResetMovementAnims() // for locking movement -> repair animations
    {
        do
        {
            yield return null;
        } while (_movementLockType != MovementLockType.None);
        if (_isMoving)
        {
            _pVisual.Cmd_CrossFadeAnim("Move", 0.1f, 0);
        }
        else
        {
            _pVisual.Cmd_CrossFadeAnim("Idle", 0.1f, 0);
        }
    }

    [ClientCallback]
    public void Handle_MovementControl()
    {
        if (!NetworkClient.active) return;
        if (_mainPlayer._inChat)
        {
            _isMoving = false;
            return;
        }

        var horizInput = InputControlManager.current.horiz_input;
        var vertInput = InputControlManager.current.vert_input;

        var _getMovementInputs = new Vector3(horizInput, 0f, vertInput);

        // Climbing returns here, so _worldSpaceInput keeps its previous value and the ground-stick
        // moves below are skipped.
        if (_pClimb._isClimbing)
        {
            return;
        }

        // Input is normalized so diagonals are not faster; after enough airtime speed drops to
        // 70%, e.g. _movSpeed 25 gives 17.5 units per second.
        if (_airTime > 1f)
        {
            _getMovementInputs = _getMovementInputs.normalized * _movSpeed * 0.7f * Time.deltaTime;
        }
        else
        {
            _getMovementInputs = _getMovementInputs.normalized * _movSpeed * Time.deltaTime;
        }

        // Rotates the input relative to the camera; zeroing y keeps camera pitch from pushing the
        // player up or down.
        _worldSpaceInput = TransformToLocalAxis(_getMovementInputs, Vector3.up);
        _worldSpaceInput.y = 0f;
        
        if (_movementLockType == MovementLockType.Soft_lock)
        {
            _worldSpaceInput = Vector3.zero;
        }

        _isMoving = _worldSpaceInput != Vector3.zero;

        Handle_Rotation();

        // While dashing, Handle_DashControl moves the player instead.
        if (!_isDashing)
        {
            _playerController.Move(_worldSpaceInput);
        }

        if (!_isJumping)
        {
            // A constant 12.75 units per second downward push keeps the controller in ground
            // contact on descents, with an extra push on slopes scaled by half the height and
            // slopeForce.
            _playerController.Move(Vector3.down * 12.75f * Time.deltaTime);

            if (OnSlope())
            {
                _playerController.Move(Vector3.down * _playerController.height / 2 * slopeForce * Time.deltaTime);
            }
        }

    }

    private void Control_MovementAnimation()
    {
        if (_isDashing || _isJumping || _pClimb._isClimbing)
        {
            return;
        }

        // True when no direction key is held, when chatting, or when buffering.
        bool _checkNoControl = !((Input.GetKey(InputControlManager.current.left) 
                                || Input.GetKey(InputControlManager.current.right) 
                                || Input.GetKey(InputControlManager.current.backward) 
                                || Input.GetKey(InputControlManager.current.forward))
                                && !_mainPlayer._inChat) || _mainPlayer._bufferingStatus;
        if (_checkNoControl)
        {
            if (!_isMoving && !_animIsIdle)
            {
                _pVisual.Cmd_CrossFadeAnim("Idle", 0.1f, 0);
                _animIsIdle = true;
            }
        }

        if (_mainPlayer._inChat)
        {
            return;
        }

        // GetKeyDown fires only on the frame a key is first pressed, so Move is sent once per
        // press.
        if (
            Input.GetKeyDown(InputControlManager.current.left) 
                || Input.GetKeyDown(InputControlManager.current.right) 
                || Input.GetKeyDown(InputControlManager.current.backward) 
                || Input.GetKeyDown(InputControlManager.current.forward))
        {
            _pVisual.Cmd_CrossFadeAnim("Move", 0.1f, 0);
            _animIsIdle = false;
        }
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!isLocalPlayer)
        {
            return;
        }
        hitNormal = hit.normal;
    }

    private bool OnSlope()
    {
        if (_isJumping)
        {
            return false;
        }

        RaycastHit _hitInSlopeCheck;
        // The ray reaches half the height times 12.5, e.g. 12.5 units for a height of 2; any hit
        // normal not exactly up counts as a slope.
        if (Physics.Raycast(transform.position, Vector3.down, out _hitInSlopeCheck, _playerController.height / 2 * 12.5f, LayerMask.GetMask("Default", "Ground")))
        {
            if (_hitInSlopeCheck.normal != Vector3.up)
            {
                return true;
            }
        }
        return false;
    }

    private void Handle_SlopeDrag()
    {
        if (_pClimb._isClimbing)
        {
            _slideIsGrounded = true;
            _velocity.x = 0f;
            _velocity.z = 0f;
            return;
        }

        // With the default limit of 90 degrees an upward normal never exceeds it, but a jump sets
        // slopeLimit to 0, so any non-flat contact then starts sliding.
        _slideIsGrounded = Vector3.Angle(Vector3.up, hitNormal) <= _playerController.slopeLimit;

        if (!_slideIsGrounded)
        {
            // Steeper contacts push harder, e.g. normal (0.5, 0.866, 0) adds about 0.134 × 0.5 ×
            // 8.4 ≈ 0.56 per second to x; the accumulated _velocity is passed to Move as it is.
            _velocity.x += (1f - hitNormal.y) * hitNormal.x * _slideSpeed * Time.deltaTime;
            _velocity.z += (1f - hitNormal.y) * hitNormal.z * _slideSpeed * Time.deltaTime;
            _playerController.Move(_velocity);
        }
        else
        {
            _velocity.x = 0f;
            _velocity.z = 0f;
        }

        if (!RayGroundCheck())
        {
            // While airborne, slide velocity decays fast; at 60 fps the lerp factor is about 0.76
            // per frame, and above about 0.022 s per frame it zeroes it at once.
            _velocity.x = Mathf.Lerp(_velocity.x, 0f, 45.65f * Time.deltaTime);
            _velocity.z = Mathf.Lerp(_velocity.z, 0f, 45.65f * Time.deltaTime);
        }
    }

    public bool RayGroundCheck()
    {
        if (initJumpPress)
        {
            return false;
        }
        LayerMask _rayMasks = LayerMask.GetMask("Default", "Ground");
        RaycastHit _hit;
        // Grounded means either a short ray of groundDetection length hits Default or Ground, or
        // the controller reports isGrounded.
        if (Physics.Raycast(transform.position, Vector3.down, out _hit, groundDetection, _rayMasks)
        || _playerController.isGrounded)
        {
            // Side effect: any grounded check during a jump ends the jump coroutine and restores
            // controller settings.
            if(_isJumping)
            {
                // in the event of landing on the ground early before the end of the jump -> reset gravity settings since they will be overriden again
                StopCoroutine(_jumpEvent); // started from an IEnumerator, so it is stopped by its handle, not its name
                Reset_PlayerControllerParams();
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    [ClientCallback]
    public void Handle_Gravity()
    {
        if (!NetworkClient.active) return;
        if (_pClimb._isClimbing)
        {
            _airTime = 0f;
            return;
        }


        // Displacement grows linearly with _airTime, so the fall speeds up over time.
        _gravity = GameManager._globalGravity * gravityScale * Vector3.up;
        if (!RayGroundCheck())
        {
            _playerController.Move(_gravity * _airTime * Time.deltaTime);
        }

        Handle_GravityTimer();
    }
    #endregion

    #region Jump Operations

    [ClientCallback]
    public void Handle_JumpControl()
    {
        if (!NetworkClient.active) return;
        // A jump needs ground contact, no jump in progress, no open press window and no climbing.
        if (!(RayGroundCheck()
            && !_isJumping
            && !initJumpPress) || _pClimb._isClimbing)
        {
            return;
        }

        if (_movementLockType == MovementLockType.Soft_lock)
        {
            return;
        }

        // Any remaining slide velocity blocks jumping.
        if (_velocity.x != 0f || _velocity.z != 0f)
        {
            return;
        }
        if (_mainPlayer._inChat)
        {
            return;
        }
        if (Input.GetKeyDown(InputControlManager.current.jump))
        {
            if (_worldSpaceInput == Vector3.zero)
            {
                // A standing jump has no forward push; a moving jump adds 1.65 units per second
                // along the facing.
                InitJump(_jumpForce, 0f, 0f);
            }
            else
            {
                InitJump(_jumpForce, 1.65f, 0f);
            }
        }
    }

    [ClientCallback]
    public void InitJump(float _force, float _forwardForce, float _gravityMultiply)
    {
        if (!NetworkClient.active) return;
        // Zero or negative keeps the current multiplier, so local jumps use the base value.
        if (_gravityMultiply > 0f)
        {
            gravMultiply = _gravityMultiply;
        }
        _airTime = 0f;
        initJumpPress = true;
        if (!IsInvoking("JumpPress"))
        {
            Invoke("JumpPress", 0.65f);
        }
        // The handle is stored so RayGroundCheck can stop this run when the player lands early.
        _jumpEvent = StartCoroutine(JumpEvent(_force, _forwardForce));
        _isJumping = true; // induces animation trigger with parameter

    }

    [TargetRpc]
    public void Target_InitJump(float _force, float _forwardForce, float _gravityMultiply)
    {
        InitJump(_force, _forwardForce, _gravityMultiply);
    }

    [ClientCallback]
    private void JumpPress()
    {
        if (!NetworkClient.active) return;
        initJumpPress = false;
    }

    [ClientCallback]
    IEnumerator JumpEvent(float _force, float _forwardForce) //jumping
    {
        if (!NetworkClient.active) yield break;
        // Zero step offset and slope limit during the jump; Reset_PlayerControllerParams restores
        // them.
        _playerController.stepOffset = 0f;
        _playerController.slopeLimit = 0f;
        float timer = 0f;
        while (true)
        {
            // The curve is sampled at elapsed seconds, e.g. a value of 0.5 with force 20 lifts 10
            // units per second.
            float jumpForceCurve = jumpFallOff.Evaluate(timer);
            Vector3 _newForward = this.transform.forward;
            _newForward.y = 0f;
            _playerController.Move(_newForward * _forwardForce * Time.deltaTime);
            _playerController.Move(Vector3.up * jumpForceCurve * _force * Time.deltaTime);
            timer += Time.deltaTime;

            if ((_playerController.collisionFlags & CollisionFlags.Above) != 0 || _movementLockType == MovementLockType.Hard_lock || RayGroundCheck()
            || _pClimb._isClimbing || _mainPlayer._bufferingStatus) // hit above head -> isGrounded fails and other effects
            {
                Reset_PlayerControllerParams();
                break;
            }
            yield return null;
        }
        // Waits for ground only while the controller is enabled.
        if (_playerController.enabled)
        {
            while (!RayGroundCheck()) // wait until isGrounded before breaking loop and consequently ending jump
            {
                yield return null;
            }
        }

        Reset_PlayerControllerParams();
    }

    [ClientCallback]
    private void Reset_PlayerControllerParams()
    {
        if (!NetworkClient.active) return;
        _playerController.slopeLimit = defaultSlopeOffset;
        _playerController.stepOffset = defaultStepOffset;
        gravityScale = defaultGravScale;
        gravMultiply = _baseGravityMultiplier;
        _isJumping = false;
        Reset_MovementAnimations();
    }

    #endregion

    #region Dash Dodge Operations

    [ClientCallback]
    public void Handle_DashControl()
    {
        if (!NetworkClient.active) return;
        // Dash input is ignored in chat, in UI, or under any movement lock.
        if (_mainPlayer._inChat || _mainPlayer._inUI)
        {
            return;
        }

        if (_movementLockType != MovementLockType.None)
        {
            return;
        }

        if (_mainPlayer._bufferingStatus)
        {
            _isDashing = false;
            return;
        }

        if (_isDashing)
        {
            // get dash direction and keep until dash timer is reached
            _playerController.Move(_dashDir * dashSpeed);
        }
            
        // dash input
        if (Input.GetKeyDown(InputControlManager.current.dash))
        {
            if (_worldSpaceInput == Vector3.zero)
            {
                return;
            }
            
            if (_dashCooldown)
            {
                return;
            }

            if (_isDashing)
            {
                return;
            }

            // The string form is needed because StopCoroutine by name only stops coroutines
            // started by name.
            StopCoroutine("DashEvent");
            StartCoroutine("DashEvent");
        }
    }

    [ClientCallback]
    IEnumerator DashEvent()
    {
        if (!NetworkClient.active) yield break;
        // Direction is captured once, so steering does not affect the dash.
        _dashDir = _worldSpaceInput;
        _pCombat.Reset_CombatConditions();
        if (IsInvoking("Reset_MoveSpeed"))
        {
            CancelInvoke("Reset_MoveSpeed");
        }
        // Cancels any pending slowdown reset and restores normalSpeed right away.
        Reset_MoveSpeed();
        _dashCooldown = true;
        _isDashing = true; // induces animation trigger while set
        // With defaults the dash lasts 0.45 s and the next is allowed 1.1 s after the start.
        yield return new WaitForSeconds(dashTime);
        if (_isDashing)
        {
            _isDashing = false;
        }
        if (!_isJumping)
        {
            Reset_MovementAnimations();
        }
        yield return new WaitForSeconds(dashCoolDown);
        _dashCooldown = false;
    }

    #endregion

    #region Miscellaneous

    /// <summary>
    /// With localUp = up, input z maps to the camera's horizontal forward and input x to the
    /// camera's right, since the -90 degree x rotation turns z into the look rotation's up.
    /// </summary>
    internal static Vector3 TransformToLocalAxis(Vector3 input, Vector3 localUp)
    {
        Transform camTransform = CameraFunction._current._mainCamera.transform;
        Quaternion localRot = Quaternion.LookRotation(-localUp, camTransform.forward.normalized)
            * Quaternion.Euler(Vector3.right * -90f);
        return localRot * (input);
    }

    private void Handle_GravityTimer()
    {
        // Clamps a negative airtime back to zero before accumulating.
        if (_airTime <= 0f)
        {
            _airTime = 0f;
        }

        if (!RayGroundCheck())
        {
            _airTime += gravMultiply * Time.deltaTime;
        }
        else
        {
            _airTime = 0f;
        }
    }

    #endregion

    /// <summary>
    /// Turns the player toward movement or camera yaw, skipped when idle, look-locked or targeting
    /// an entity.
    /// </summary>
    private void Handle_Rotation()
    {
        if (!_isMoving)
        {
            return;
        }
        if (!_isLookDirection)
        {
            return;
        }
        if (GetComponent<PlayerTargeting>()._targetedEntity)
        {
            return;
        }
        // In hold mode the key state is copied each frame; in toggle mode each press flips it.
        if (!InputControlManager.current.isLockDirectionToggled)
        {
            lockDirectionToggle = Input.GetKey(InputControlManager.current.lockDirection);
        }
        else
        {
            if(Input.GetKeyDown(InputControlManager.current.lockDirection))
            {
                if (!lockDirectionToggle)
                {
                    lockDirectionToggle = true;
                }
                else
                {
                    lockDirectionToggle = false;
                }
            }
        }
        
        if (lockDirectionToggle)
        {
            // The lerp factor 56.5 × deltaTime is about 0.94 at 60 fps and reaches 1 at about
            // 0.0177 s per frame, so turning is near-instant.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0f, CameraFunction._current._RotY, 0f), 56.5f * Time.deltaTime);
        }
        else
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(_worldSpaceInput), 56.5f * Time.deltaTime);
        }
        
    }
}
