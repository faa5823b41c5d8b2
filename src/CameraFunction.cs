using UnityEngine;

/**
 * This class controls behavior of in-game camera.
 * **/

public class CameraFunction : MonoBehaviour
{
    //CAMERA SECTION:
    [Header("Cameras")]
    //This is the primary camera for this instance of game, this is always the first Camera Variable checked from any node in game.
    public Camera _mainCamera = null;
    //This camera renders the ui canvas that uses matching camera mode.
    public Camera _UICamera = null;
    //TRANSFORM KEY SECTION:
    [Header("Transform Key")]
    //Used to manually tell camera instance what object to follow. Typically is default instance of player/character in game.
    //Only one object is intended to be followed at any given time by only one instance of camera at any time.
    [SerializeField]
    private Transform _CameraFollowObj = null;
    //Used to change the applied position of CameraFollowObj. This is useful if you want to change the height of camera from outside code while in game.
    public Vector3 positionAdjust = Vector3.zero;

    //CONTROL VALUES
    [Header("Control Values")]
    //This controls the general speed of camera follow object, unless overriden by code.
    public float step = 0f;
    //This is the value that controls how high the camera can lock in ordr to view sky.
    public float _clampAngleUp = 80f;
    //This is the value that controls how low the camera can lock in order to view ground.
    public float _clampAngleDown = 50f;
    //This controls the speed at which the player can control the camera.
    public float inputSensitivity = 0f;
    //Used as keylock value for control system applied player control of camera.
    float finalInputX = 0f;
    //Used as keylock value for control system applied player control of camera.
    float finalInputZ = 0f;
    //Used as temporary value holder for camera rotation on x axis.
    public float _RotX = 0f;
    //Used as temporary value holder for camera rotation on y axis.
    public float _RotY = 0f;

    //Target rotation built from player camera input.
    Quaternion localRotation;
    //Used as a key to disable or enable player camera control, SHOULD ONLY BE SET FROM THIS SCRIPT.
    public bool unlockedCamera = false;

    //Simple singleton access to this script as no more than one of this script should exist at any time.
    public static CameraFunction _current { get; private set; }
    void Awake()
    {
        //ensures only one instance of this class can be active between scenes, since it can persist between scenes.
        if (_current == null)
        {
            // The first instance to wake claims the singleton; any later copy destroys its whole
            // GameObject and returns before it can overwrite the saved rotation.
            _current = this;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
        //Saves default camera rotation from initialized camera instance prefab or scene.
        Vector3 rot = transform.localRotation.eulerAngles;
        // Seeding the accumulators from the starting rotation stops the first frame of input from
        // snapping the view back to zero.
        _RotY = rot.y;
        _RotX = rot.x;
    }
    void Update()
    {
        if (!_CameraFollowObj)
        {
            // With nothing to follow, rotation is reset to identity every frame, so the view comes
            // back level once a follow target is assigned.
            this.gameObject.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        //disables any instance of camera from existing or controlling UI and rendering views if nothing to follow.
        if(!Player._mainPlayer)
        {
            // Both cameras are switched off together whenever there is no local player, so the UI
            // canvas never renders without the game view.
            _mainCamera.enabled = false;
            _UICamera.enabled = false;
        }
        else
        {
            //While in game, set C.FollowObj to the default player object for scene.
            _CameraFollowObj = Player._mainPlayer.transform;
            //While player not in game, disable lock, and unhide mouse.
            if (Player._mainPlayer._currentGameCondition == GameCondition.In_Game)
            {
                //enables camera rendering and ui if there is player and player is in game feel to control.
                _mainCamera.enabled = true;
                _UICamera.enabled = true;

                //Handles cameral user control if conditions meat
                Handle_CameraControl();
            }
            else
            {
                //While player is offline, resets mouse lock and visibility.
                Cursor.lockState = CursorLockMode.None;
                // Outside the In_Game condition the cursor is always freed, whatever
                // unlockedCamera holds, so menus and lobby screens stay clickable.
                Cursor.visible = true;
            }
        }
    }

    //Main control system for camera controlled by player when enabled.
    void Handle_CameraControl()
    {
        //Checks for key presses by player to stop mouselock/visibility and unlock ability to rotate camera
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(InputControlManager.current.statMenu))
        {
            //makes a toggle switch out of the input button.
            if (unlockedCamera == false)
            {
                //Disables camera rotation ability and unlocks mouse from view.
                Cursor.lockState = CursorLockMode.None;
                // The same keys toggle between freed cursor and locked look; pressing Escape,
                // BackQuote or the stat menu key twice returns to locked look.
                Cursor.visible = true;
                unlockedCamera = true;
            }
            else
            {
                //Enables camera rotation ability and locks mouse from view.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                unlockedCamera = false;
            }
        }

        //if player has a target execute formatting for visuals and lock/unlock behavior.
        if (Player._mainPlayer.GetComponent<PlayerTargeting>()._targetedEntity)
        {
            // A locked-on target always forces the camera unlocked and returns early, so input
            // never rotates the view while targeting; only the cursor follows the tab menu.
            unlockedCamera = true;

            if (TabMenu._current._isOpen)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            return;
        }
        else
        {
            //if camera has unlocked mouse locking and visibility
            if(TabMenu._current._isOpen == true)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                // An open tab menu overrides the toggle every frame, so closing the menu alone
                // does not relock the camera.
                unlockedCamera = true;
            }
            else if (Input.GetKey(InputControlManager.current.statMenu))
            {
                // Holding the stat menu key with the tab menu closed relocks the camera each frame
                // it is held.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                unlockedCamera = false;
            }
        }

        //Checks to see if camera is locked in by player control, if not just ends function service.
        if (unlockedCamera == true)
        {
            return;
        }
        else
        {
            // Reapplying the lock every unlocked-control frame undoes any cursor change made
            // elsewhere while the player is looking around.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        finalInputX = InputControlManager.current.altHoriz_input;
        finalInputZ = InputControlManager.current.altVert_input;

        // Vertical stick or mouse input drives pitch (_RotX) and horizontal input drives yaw
        // (_RotY); yaw is never clamped and can grow without bound.
        _RotX += finalInputZ * inputSensitivity;
        _RotY += finalInputX * inputSensitivity;

        //Clamps user look rotation up to set values.
        _RotX = Mathf.Clamp(_RotX, -_clampAngleDown, _clampAngleUp);

        // Pitch is clamped to the range -_clampAngleDown to _clampAngleUp, for example -50 to 80
        // with the defaults, before the rotation is built.
        Vector3 finalRotation = new Vector3(_RotX, _RotY, 0);
        //Smoothly lerps camera rotation based on values set above for sensitivity
        //and rotational increment.
        localRotation = Quaternion.Euler(finalRotation);
        // The lerp factor is 50.5 * deltaTime, about 0.84 at 60 fps; past roughly 50 fps it
        // reaches 1 or more, so the rotation snaps straight to the target.
        if (_CameraFollowObj)
        {
            //Translates rotation of camera control component based on OBJ going into local rotation, makes camera spin/rotate.
            transform.rotation = Quaternion.Lerp(transform.rotation, localRotation, 50.5f * Time.deltaTime);
        }

    }

    private void LateUpdate()
    {
        // Following in LateUpdate moves the camera after the player's own Update has run, which
        // keeps it from trailing one frame behind.
        FollowTargetObj();
    }

    //Controls camera follow behavior, using Vector3 lerp to smoothly move the camera to the designated object.
    void FollowTargetObj()
    {
        if (!_CameraFollowObj) { return; }
        // With step left at 0 the camera never moves; the lerp factor is step * deltaTime, so step
        // 10 at 60 fps closes about a sixth of the gap each frame.
        transform.position = Vector3.Lerp(transform.position, _CameraFollowObj.position + positionAdjust, (step) * Time.deltaTime);
    }
}
