/*
 * Runs lock-on targeting for the local player and aims the ranged weapon's bullet origin at the
 * networked target. While unlocked, a horizontal sphere cast on the CreepObject layer picks a
 * living StatusEntity and marks it with an arrow; a right mouse click or a controller trigger then
 * locks it. While locked, the player yaws toward the target, the camera turns toward it with
 * clamped pitch, and a reticle slides onto its head, until death, input, distance or leaving the
 * game ends the lock. The locked NetworkIdentity goes to the server by command and out to clients
 * by RPC, and Handle_RangedAim reads that synced value on every instance. A 0.25 second flag stops
 * a lock or cancel from firing right after a change.
 */
using System.Collections;
using UnityEngine;
using Mirror;

public class PlayerTargeting : NetworkBehaviour
{
    #region assinging references
    Player _player = null;
    PlayerCombat _pCombat = null;
    StatusEntity _playerStatus = null;
    CameraFunction camFunc = null;
    private void Awake()
    {
        _player = GetComponent<Player>();
        _pCombat = GetComponent<PlayerCombat>();
        _playerStatus = GetComponent<StatusEntity>();

        // Starts the reticle in the same hidden, oversized state that EndTarget restores, so each
        // new lock shrinks it from 125.5 toward 4.5.
        _lockonReticleTransform.localScale = Vector3.one * 125.5f;
        _lockonReticleTransform.gameObject.SetActive(false);

        _lockonArrowTransform.gameObject.SetActive(false);
    }
    private void Start()
    {
        // EndTarget and the camera methods use camFunc without a null check, so
        // CameraFunction._current must be set before any targeting runs.
        camFunc = CameraFunction._current;
    }
    #endregion

    private void Update()
    {
        // Targeting returns early on non-local instances, but ranged aim runs on every copy of the
        // player.
        Handle_EntityTargeting();
        Handle_RangedAim();
    }
    
    #region ranged aim
    private void Handle_RangedAim()
    {
        # region projectile looks at target
        if (_syncSelectedEntity != null)
        {
            // Aims 3.5 units above the target's pivot, e.g. a target at y 2 gives an aim point at
            // y 5.5; with no target the bullet origin takes its parent's rotation.
            Vector3 direction = _syncSelectedEntity.transform.position;
            direction.y = _syncSelectedEntity.transform.position.y + 3.5f;
            _pCombat._rangeWeaponBulletPos.LookAt(direction);
        }
        else
            _pCombat._rangeWeaponBulletPos.localRotation = Quaternion.identity;
        # endregion
    }
    #endregion

    #region target follow code
    [Header("Entity Targeting")]
    [SerializeField] Transform _targeterCastPos = null;
    /// <summary>
    /// singleTargeterCastRadius is the sphere radius used by SpawnReticle, and targeterCastLength
    /// is both the cast distance and the range past which a mouse lock ends. _targetedEntityYPos is
    /// the camera aim offset and is changed at runtime by RotateCamera. The clamp values are pitch
    /// limits in degrees.
    /// </summary>
    [SerializeField]
    float
        targeterCastRadius = 12.5f,
        targeterCastLength = 25.5f,
        singleTargeterCastRadius = 25.5f,
        _targetedEntityYPos = 4.5f,
        _clampCameraTargeting_low = -35.5f,
        _clampCameraTargeting_high = 50.5f,
        _cameraTargetingSmooth = 6.85f;

    #region network syncdata
    [Header("Targeted Entity Params")]
    [SyncVar] public NetworkIdentity _syncSelectedEntity = null;
    #endregion
    #region common variables
    /// <summary>
    /// _foundEntity is the candidate under the cast; _targetedEntity is the one locked.
    /// </summary>
    public StatusEntity _foundEntity = null;
    public StatusEntity _targetedEntity = null;

    public bool _isTargetingEntity = false;
    #endregion
    #region targeting position reticle
    [Header("Lockon Reticle")]
    [SerializeField] Transform _lockonReticleTransform = null;
    [SerializeField] MeshRenderer _lockonReticleRender = null;
    [SerializeField] Transform _lockonArrowTransform = null;
    #endregion
    #region void update logic

    #region locks on entity
    [ClientCallback]
    void Handle_EntityTargeting()
    {
        if (!NetworkClient.active)
            // only for clients
            return;
        if (!isLocalPlayer)
            return;


        // leave the behavor is the player is not ingame
        if (_player._currentGameCondition != GameCondition.In_Game)
        {
            EndTarget();
            return;
        }

        switch (_isTargetingEntity)
        {
            case false:
                # region outer spherecast
                SpawnReticle();
                #endregion

                #region input on entity found | disable buffer
                Handle_InputOnEntityFound();
                #endregion
                break;
            case true:            
                #region cam tracking system
                LockOnEntityCamTracking();
                #endregion
                break;
        }

        // Repeats the missing-target check after either branch, so a destroyed target also ends
        // the lock here.
        if (!_targetedEntity && _isTargetingEntity)
        {
            EndTarget();
            return;
        }
    }
    #endregion

    #region end target | replace
    [ClientCallback]
    void EndTarget()
    {
        if (!NetworkClient.active)
            // only for clients
            return;
        if (!isLocalPlayer)
            return;

        // deactivate target
        if (_targetedEntity)
        {
            _targetedEntity._isTargeted = false;
        }

        // end targeting
        CmdTargetSyncCreep(null);
        _isTargetingEntity = false;
        _targetedEntity = null;
        _foundEntity = null;

        // blow up reticle
        _lockonReticleTransform.SetParent(transform);
        _lockonReticleTransform.localPosition = Vector3.zero;
        _lockonReticleTransform.localScale = Vector3.one * 125.5f;
        _lockonReticleTransform.gameObject.SetActive(false);

        // camera fix
        if (camFunc.transform.eulerAngles.x > 80)
            camFunc._RotX = transform.eulerAngles.x;
        else
            camFunc._RotX = camFunc.transform.eulerAngles.x;
        camFunc._RotY = camFunc.transform.eulerAngles.y;

        // Opens the 0.25 s window in which StartTargeting and the cancel checks return early.
        StartCoroutine(InputBuffer());

        // override cam for UI function
        if (_player._inUI || _player._inChat)
            return;
        
        // release camera
        camFunc.unlockedCamera = false;
    }
    #endregion

    #region mirror syncvar sandwich !!! horrific delegate function !!! police please !!!
    /// <summary>
    /// Runs on the server; the RPC then pushes the same value to all clients.
    /// </summary>
    [Command]
    void CmdTargetSyncCreep(NetworkIdentity nId)
    {
        // update serverside
        _syncSelectedEntity = nId;

        // send rpc server command outward externally to gigantic other clients
        RpcTargetSyncCreep(nId);
    }
    [ClientRpc]
    void RpcTargetSyncCreep(NetworkIdentity nId)
    {
        _syncSelectedEntity = nId;
    }
    #endregion
    #region entity locks on Secondary code
    #region coroutine input buffer
    bool tabTargetBuffer = false;
    /// <summary>
    /// Overlapping coroutines share one flag, so an earlier coroutine can clear it before a later
    /// one's 0.25 s has passed.
    /// </summary>
    IEnumerator InputBuffer()
    {
        tabTargetBuffer = true;
        yield return new WaitForSeconds(0.25f);
        tabTargetBuffer = false;
    }

    #endregion
    #region raycast and reticling
    void SpawnReticle()
    {
        // While unlocked, the reticle is hidden on the player each frame.
        _lockonReticleTransform.position = transform.position;
        _lockonReticleTransform.gameObject.SetActive(false);

        PhysicsScene physicsScene = gameObject.scene.GetPhysicsScene();

        Vector3 fwd = camFunc._mainCamera.transform.forward;
        // Flattening the camera forward keeps the cast horizontal whatever the camera's pitch.
        fwd.y = 0;

        // The arrow follows the entity found on the previous frame, 8.5 units above its pivot,
        // because the cast below runs after it.
        if (_foundEntity)
        {
            _lockonArrowTransform.gameObject.SetActive(true);
            Vector3 pos = _foundEntity.transform.position;
            pos.y = _foundEntity.transform.position.y + 8.5f;
            _lockonArrowTransform.position = pos;
        }
        else
            _lockonArrowTransform.gameObject.SetActive(false);

        #region outer spherecast
        // Casts a sphere of radius 25.5 for 25.5 units from _targeterCastPos, hitting only the
        // CreepObject layer.
        if (physicsScene.SphereCast(
            _targeterCastPos.position, singleTargeterCastRadius,
            fwd, out RaycastHit hit, targeterCastLength,
            LayerMask.GetMask("CreepObject"),
            QueryTriggerInteraction.UseGlobal))
        {
            // A hit with no StatusEntity, or with health at or below zero, keeps the previous
            // _foundEntity; only a miss clears it.
            if (hit.collider.GetComponent<StatusEntity>())
            {
                var entity = hit.collider.GetComponent<StatusEntity>();
                if (entity._currentHealth > 0)
                    _foundEntity = entity;
            }
        }
        else _foundEntity = null;
        #endregion
    }
    #endregion
    #region handle inputs on found entity
    void Handle_InputOnEntityFound()
    {
        if (_playerStatus._currentHealth <= 0)
            return;

        if (!_foundEntity)
            return;

        // On a controller either analog trigger starts a lock; with the mouse only a right-button
        // press in this frame does.
        if (InputControlManager.current.axisType != AnalogAxisType.Axis_Mouse)
        {
            bool controllerInput =
                (InputControlManager.current.analogTriggerL_input != 0 ||
                InputControlManager.current.analogTriggerR_input != 0);

            if (controllerInput)
                StartTargeting();
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Mouse1))
                StartTargeting();
        }
    }
    void StartTargeting()
    {
        # region target asigned
        // Blocks relocking within 0.25 s of the last lock or release.
        if (tabTargetBuffer)
            return;

        _targetedEntity = _foundEntity;
        _targetedEntity._isTargeted = true;

        _isTargetingEntity = true;

        // _foundEntity is checked non-null by the caller, so _targetedEntity is set here.
        CmdTargetSyncCreep(_targetedEntity.GetComponent<NetworkIdentity>());

        StartCoroutine(InputBuffer());
        #endregion
    }
    #endregion
    #endregion

    #region main camera tracking system
    void LockOnEntityCamTracking()
    {
        // A dead player, a destroyed target or a dead target ends the lock before any rotation.
        if (_playerStatus._currentHealth <= 0)
        {
            EndTarget();
            return;
        }

        if (!_targetedEntity)
        {
            EndTarget();
            return;
        }

        if (_targetedEntity._currentHealth <= 0)
        {
            EndTarget();
            return;
        }

        #region raw values
        // _targetPos is the camera's aim point, shifted by _targetedEntityYPos; _targetLock sits
        // at the player's height so LookAt only turns the player around y.
        Vector3
            _targetPos = new Vector3(_targetedEntity.transform.position.x,
            _targetedEntity.transform.position.y + _targetedEntityYPos,
            _targetedEntity.transform.position.z),

            _targetLock = _targetedEntity.transform.position;

        // The distance is measured in 3D between pivots.
        float _targetDistance = Vector3.Distance(transform.position, _targetedEntity.transform.position);
        _targetLock.y = transform.position.y;

        #endregion

        #region calls
        # region player look
        RotatePlayer(_targetLock);
        #endregion

        # region camera look
        RotateCamera(_targetLock, _targetPos, _targetDistance);
        #endregion

        // show attack reticle
        reticle(_targetLock, _targetPos, _targetDistance);
        #endregion

        # region 2.0 reticle logical cancellation
        // reticle logical cancellation
        if (InputControlManager.current.axisType != AnalogAxisType.Axis_Mouse)
        {
            // trigger reticle buffer
            if (tabTargetBuffer)
                return;

            // Only the left trigger cancels, and only after the buffer, so the trigger press that
            // started the lock cannot end it at once; this path does not check distance.
            bool controllerInput = (InputControlManager.current.analogTriggerL_input != 0);

            if (controllerInput)
                EndTarget();

        }
        else if (Input.GetKeyDown(KeyCode.Mouse1) ||
            (_targetDistance > targeterCastLength))
        {
            // reticle buffer
            if (tabTargetBuffer)
                return;

            // A right-click or a distance above 25.5 ends the lock unless the buffer is open.
            EndTarget();
        }
        #endregion
    }
    #endregion

    #region rotate player using y axis
    /// <summary>
    /// RotatePlayer
    /// </summary>
    void RotatePlayer(Vector3 targetLock)
    {
        # region player status handle
        // The player is not turned while out of game, hurt, dead or with any movement lock.
        if (_player._currentGameCondition != GameCondition.In_Game)
            return;
        if (_player._isHurt)
            return;
        if (_playerStatus._currentHealth <= 0)
            return;
        # endregion

        // handle playermove
        if (GetComponent<PlayerMove>()._movementLockType != MovementLockType.None)
            return;

        transform.LookAt(targetLock);
    }
    #endregion

    #region rotate camera using x axis
    /// <summary>
    /// RotateCamera
    /// </summary>
    void RotateCamera(Vector3 targetLock, Vector3 targetPos, float targetDistance)
    {
        // Turns the camera to look from its own position to the raised aim point.
        Quaternion cameralookDir =
        Quaternion.LookRotation(targetPos - camFunc._mainCamera.transform.position);

        // The pitch is clamped in degrees (-180..180) between the low and high limits.
        Vector3 _lookAngles = cameralookDir.eulerAngles;
        // For example eulerAngles.x 300 becomes -60 and is clamped to -35.5, while 20 stays 20.
        _lookAngles.x = Mathf.Clamp(_lookAngles.x > 180f ? _lookAngles.x - 360f : _lookAngles.x,
        _clampCameraTargeting_low, _clampCameraTargeting_high);
        cameralookDir = Quaternion.Euler(_lookAngles);

        // The blend factor is 6.85 times deltaTime, about 0.11 per frame at 60 fps.
        camFunc.transform.rotation = Quaternion.Lerp(
            camFunc.transform.rotation, cameralookDir,
            _cameraTargetingSmooth * Time.deltaTime);

        // The aim offset drifts toward 0.5 within 12.5 units, -3.85 up to 30.5, and -12.85 beyond,
        // changing the next frame's _targetPos; it keeps its value between locks.
        if (targetDistance <= 12.5f)
            _targetedEntityYPos = Mathf.Lerp(_targetedEntityYPos, 0.5f, 0.65f * Time.deltaTime);

        if (targetDistance > 12.5f &&
            targetDistance < 30.5f)
            _targetedEntityYPos = Mathf.Lerp(_targetedEntityYPos, -3.85f, 0.65f * Time.deltaTime);

        if (targetDistance >= 30.5f)
            _targetedEntityYPos = Mathf.Lerp(_targetedEntityYPos, -12.85f, 0.65f * Time.deltaTime);
    }
    #endregion

    #region show targeting reticle
    void reticle(Vector3 targetLock, Vector3 targetPos, float targetDistance)
    {
        // Hides the found-entity arrow while locked.
        _lockonArrowTransform.gameObject.SetActive(false);

        // position above it's head
        _lockonReticleTransform.gameObject.SetActive(true);
        _lockonReticleTransform.localScale =
            Vector3.Lerp(_lockonReticleTransform.localScale, Vector3.one * 4.5f, 15.5f * Time.deltaTime);
        // Detaching the reticle makes it move in world space instead of with the player.
        _lockonReticleTransform.SetParent(null);

        Vector3 entityHead = _targetedEntity.transform.position;
        entityHead.y = _targetedEntity.transform.position.y + 2.5f;

        // Moves the reticle toward a point 2.5 units above the target's pivot at 14.5 times
        // deltaTime per frame.
        _lockonReticleTransform.position =
        Vector3.Lerp(_lockonReticleTransform.position, entityHead, 14.5f * Time.deltaTime);
    }
    #endregion
    #endregion
    #endregion
}
