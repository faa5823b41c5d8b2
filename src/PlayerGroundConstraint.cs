/*
 * Keeps the local player carried by moving platforms through a ParentConstraint whose source is a
 * virtual positioner transform. Each frame, the positioner is parented to a "MovingPlatform" found
 * below the player and placed just above the hit point. The constraint is switched on only while
 * the player is grounded with no movement input. Init_ResetConstraint turns the constraint off and
 * blocks re-enabling it until a delayed Invoke clears the flag. While the game is loading, the
 * positioner is pulled back onto the player and the constraint stays off.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using Mirror;

public class PlayerGroundConstraint : NetworkBehaviour
{
    private Player _mainPlayer;
    private PlayerMove _pMov;

    [Header("Constraints")]
    [SerializeField] private ParentConstraint _parentConstraint = null;
    [SerializeField] Transform _constraintVirtualPosition;
    /// <summary>
    /// Height of the positioner above the hit point. For example, a hit at y 5.0 places it at y
    /// 5.45.
    /// </summary>
    [SerializeField] private float _constraintOffset = 0.45f;
    /// <summary>
    /// Length of the short ray in Handle_GroundConstraint. With no ground within 1.35 units, the
    /// constraint state is left as it is.
    /// </summary>
    [SerializeField] private float _constraintDetection = 1.35f;
    private bool _disableConstraint = false;

    private ConstraintSource _constraintSource;

    #region Cached Callbacks
    private void Awake()
    {
        _pMov = GetComponent<PlayerMove>();
    }

    /* Assign Constraint Position */
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        // The source is added only on the authority client. Handle_GroundConstraint later rebinds
        // it as source index 0.
        _constraintSource.sourceTransform = _constraintVirtualPosition;
        _constraintSource.weight = 1f;
        _parentConstraint.AddSource(_constraintSource);
    }
    #endregion

    #region Startup
    private void Start()
    {
        if (isLocalPlayer)
        {
            // _mainPlayer is set only for the local player. Handle_GroundConstraint returns for
            // every other player before reading it.
            _mainPlayer = GetComponent<Player>();
        }
    }
    #endregion

    // Reset constraint to avoid players being knocked off their feet from previous platform activation.
    public void Init_ResetConstraint(float _timer)
    {
        // A call made while a timer is running is ignored, so the timer is never extended.
        if (IsInvoking(nameof(Reenable_ConstraintFunction))) { return; }
        
        Invoke(nameof(Reenable_ConstraintFunction), _timer);
        _parentConstraint.constraintActive = false;
        _disableConstraint = true;
    }

    void Reenable_ConstraintFunction() => _disableConstraint = false;

    private void Update() => Handle_GroundConstraint();
    #region Ground Constraints
    // Client checks to see if ground constraint needs to be enabled or disabled based on relative positions.
    void Handle_GroundConstraint()
    {
        if (!isLocalPlayer) { return; }

        PhysicsScene _scene = gameObject.scene.GetPhysicsScene();
        // A missing or destroyed positioner is replaced by a new scene object and bound as source
        // 0, with the constraint off.
        if (_constraintVirtualPosition == null)
        {
            GameObject _newObj = new GameObject($"_newVirtualPositioner");
            _constraintVirtualPosition = _newObj.transform;
            _constraintSource.sourceTransform = _constraintVirtualPosition;
            _parentConstraint.SetSource(0, _constraintSource);
            _parentConstraint.constraintActive = false;
        }

        // Ignore Ground Constraint.
        if(_mainPlayer._currentGameCondition == GameCondition.Loading_Game)
        {
            _constraintVirtualPosition.SetParent(transform);
            _constraintVirtualPosition.localPosition = Vector3.zero;
            _parentConstraint.constraintActive = false;
            return;
        }

        // The positioner moves only while the player is airborne or moving, so standing still
        // keeps its last spot on the platform.
        if (!_pMov.RayGroundCheck() || _pMov._worldSpaceInput != Vector3.zero)
        {
            if (_scene.Raycast(transform.position, Vector3.down, out RaycastHit _hit, Mathf.Infinity, LayerMask.GetMask("Ground"), QueryTriggerInteraction.Ignore))
            {
                Transform _t = _hit.collider.transform;
                if (_t != null)
                {
                    // Ground that is not a moving platform ends the whole update here, before the
                    // short ray runs.
                    if (!_t.CompareTag("MovingPlatform")) { return; }

                    _constraintVirtualPosition.SetParent(_t);
                    _constraintVirtualPosition.position = _hit.point + Vector3.up * _constraintOffset;
                }
            }
        }

        if (_scene.Raycast(transform.position, Vector3.down, out RaycastHit _groundHit, _constraintDetection, LayerMask.GetMask("Ground"), QueryTriggerInteraction.Ignore))
        {

            if (!_groundHit.collider.gameObject.CompareTag("MovingPlatform"))
            {
                _parentConstraint.constraintActive = false;
            }
            else
            {
                // The rest values are refreshed on a platform every frame, even while re-enabling
                // is blocked.
                _parentConstraint.translationAtRest = _constraintVirtualPosition.position;
                _parentConstraint.rotationAtRest = transform.eulerAngles;
                if (_disableConstraint)
                {
                    return;
                }

                // Any movement input turns the constraint off, which lets the player walk freely
                // on the platform.
                _parentConstraint.constraintActive = _pMov.RayGroundCheck() && _pMov._worldSpaceInput == Vector3.zero;
            }
        }
    }
    #endregion
}
