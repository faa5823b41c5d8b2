/*
 * Lets the local player climb ladders. Touching a trigger on the Ladder layer attaches the player,
 * and each Update then moves the CharacterController by the vertical input and turns it to face
 * the ladder. Jumping or leaving the trigger detaches it. Animation changes go through
 * PlayerVisual commands, and a short buffer set on jumping keeps the player from reattaching
 * straight away.
 */
using Mirror;
using UnityEngine;

public class PlayerClimbing : NetworkBehaviour
{
    [Header("Climbing")]
    public bool _isClimbing = false;
    /// <summary>
    /// Downward movement uses 2.5 times this value, so at input -1 the player drops about 24.6
    /// units per second.
    /// </summary>
    [SerializeField] private float _climbSpeed = 9.85f;   // How fast we can climb

    private Player _player;
    private PlayerMove _pMov;
    private PlayerVisual _pVisual;

    private CharacterController _playerController;
    /// <summary>
    /// Transform of the ladder trigger being climbed; it is null whenever climbing stops.
    /// </summary>
    private Transform _ladderParent = null;
    /// <summary>
    /// True for 0.45 seconds after jumping off a ladder; while it is set, OnTriggerEnter will not
    /// attach and another jump does nothing.
    /// </summary>
    private bool _climbAttachBuffer = false;
    /// <summary>
    /// Tracks whether the climb animation is playing, so playback commands are sent only when that
    /// changes and not every frame.
    /// </summary>
    private bool _isMoving = false;

    private void Awake()
    {
        _player = GetComponent<Player>();
        _pMov = GetComponent<PlayerMove>();
        _pVisual = GetComponent<PlayerVisual>();

        _playerController = GetComponent<CharacterController>();
    }

    private void Update()
    {
        Handle_ClimbControl();
    }

    private void Refresh_ClimbAttachBuffer() => _climbAttachBuffer = false;

    [ClientCallback]
    private void Handle_ClimbControl()
    {
        if (!isLocalPlayer) // Only run for our local player, else this will affect other players on our client as well!
            return;

        if (_player._inChat)
            return;

        if (_isClimbing == true)
        {
            float _vertInput = InputControlManager.current.vert_input; // UP & DOWN Slopes

            // Input above zero climbs at _climbSpeed; zero or negative input takes the other
            // branch, where zero gives no movement and negative descends faster, e.g. input -1
            // with 9.85 gives -24.625 per second.
            if (_vertInput > 0)
            {
                _playerController.Move(new Vector3(0, _vertInput * _climbSpeed * Time.deltaTime, 0));
            }
            else
            {
                _playerController.Move(new Vector3(0, _vertInput * _climbSpeed * 2.5f * Time.deltaTime, 0));
            }

            if (_vertInput == 0f)
            {
                if (_isMoving == true)
                {
                    _pVisual.Cmd_SetPlaybackSpeed(0f);
                    _isMoving = false;
                }
            }
            else
            {
                if (_isMoving == false)
                {
                    // Only upward input resumes the climb animation; descending from rest leaves
                    // playback paused.
                    if(_vertInput > 0f)
                    {
                        _pVisual.Cmd_SetPlaybackSpeed(1f);
                        _pVisual.Cmd_CrossFadeAnim("Climb");
                        _isMoving = true;
                    }
                }
                
            }

            if (_ladderParent)
            {
                Vector3 _ladderDir = _ladderParent.position - this.transform.position;  // Get dir between ladder and us.
                // Flattening the direction limits the rotation to yaw, so the player does not tilt
                // toward the ladder's origin.
                _ladderDir.y = 0f;

                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(_ladderDir), 16.5f * Time.deltaTime);

                // The push toward the ladder happens only when the head alone is blocked; the
                // vector is not normalized, so the push grows with horizontal distance.
                if(_playerController.collisionFlags == CollisionFlags.Above)
                    _playerController.Move(_ladderDir * 20.5f * Time.deltaTime);
            }

            if (Input.GetKeyDown(InputControlManager.current.jump))
            {
                if (_climbAttachBuffer == false)
                {
                    _isClimbing = false;
                    _ladderParent = null;

                    _pMov.InitJump(15.5f, -3.5f, 45f);

                    _pVisual.Cmd_SetPlaybackSpeed(1f);
                    _pVisual.Cmd_CrossFadeAnim("Jump", 0f);

                    // Setting the buffer before its delayed reset keeps OnTriggerEnter from
                    // reattaching to the ladder the player just left.
                    _climbAttachBuffer = true;
                    Invoke(nameof(Refresh_ClimbAttachBuffer), 0.45f);
                }
            }
        }
    }

    [ClientCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!isLocalPlayer) // Only our local player attaches, as in Handle_ClimbControl.
            return;

        if (_isClimbing == true)
            return;

        if (other.gameObject.layer == LayerMask.NameToLayer("Ladder"))
        {
            if(_climbAttachBuffer == true)
                return;

            _isClimbing = true; // Start climbing movement
            _ladderParent = other.gameObject.transform;

            _pVisual.Cmd_CrossFadeAnim("Climb");
            _pVisual.Cmd_SetPlaybackSpeed(0);
            _isMoving = false;
        }
    }

    [ClientCallback]
    private void OnTriggerExit(Collider other)
    {
        if (!isLocalPlayer)
            return;

        // A jump has already cleared _isClimbing, so leaving the trigger afterwards plays no
        // second Jump animation.
        if (_isClimbing == false)
            return;

        if (other.gameObject.layer == LayerMask.NameToLayer("Ladder"))
        {
            _isClimbing = false;
            _ladderParent = null;

            _pVisual.Cmd_SetPlaybackSpeed(1);
            _pVisual.Cmd_CrossFadeAnim("Jump");
        }
    }
}
