/*
 * Checks the local player's walking, jumping, dashing, movement locks, speed changes, camera,
 * ladder, lift and moving platform in the hub. Each test holds keys for set times and reads
 * positions and component fields back. The constructor makes the player for each test and keeps it
 * in a static field that the helper properties read. Expected positions assume a start at (0, 1,
 * 0) walking toward +z, as the lock and dash tests confirm.
 */
using UnityEngine;
using UnityEngine.Animations;
using Xunit;

public class MovementTests : GameTest
{
    /// <summary>
    /// Static so the static helpers can reach it; each test's constructor assigns it again.
    /// </summary>
    static Player P;
    static PlayerMove Move => P.GetComponent<PlayerMove>();
    static PlayerClimbing Climb => P.GetComponent<PlayerClimbing>();
    static CameraFunction Cam => CameraFunction._current;
    static ParentConstraint Constraint => P.GetComponent<ParentConstraint>();

    public MovementTests()
    {
        Create("Ada", 0.6f);
        P = Enter();
    }

    /// <summary>
    /// Unlike Press, this keeps the key down across many frames. The distances below come from it:
    /// W held 0.4 s moves from z 0 to 10.
    /// </summary>
    static void Hold(KeyCode key, float seconds)
    {
        Input.Press(key);
        Step(seconds);
        Input.Release(key);
    }

    [Fact]
    public void Walk_Jump_AndDash_OnTheHubGround()
    {
        Hold(KeyCode.W, 0.4f);
        Assert.Equal(new Vector3(0, 1, 10), P.transform.position);
        Press(KeyCode.Space);
        Assert.True(Move._isJumping);
        Assert.True(P.transform.position.y > 1.5f);
        Step(1.5f);
        Assert.False(Move._isJumping);
        Assert.Equal(1f, P.transform.position.y);
        Input.Press(KeyCode.D);
        Step(0.1f);
        float x = P.transform.position.x;
        Press(KeyCode.LeftShift);
        Step(0.45f);
        Input.Release(KeyCode.D);
        // The dash covers 13 to 15 units along x in 0.45 s, far more than walking.
        Assert.InRange(P.transform.position.x - x, 13f, 15f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Walk_TurnsThePlayer_UnlessLockDirectionKeepsTheCameraYaw()
    {
        Hold(KeyCode.D, 0.2f);
        Assert.Equal(90f, P.transform.eulerAngles.y, 1);
        // Control is pressed and never released, so it stays held while walking left. The facing
        // stays at the camera yaw of 0 instead of turning.
        Input.Press(KeyCode.LeftControl);
        Hold(KeyCode.A, 0.2f);
        Assert.Equal(0f, P.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void FallingOutOfTheMap_PutsThePlayerBackHigh()
    {
        // Placed below the map; within a second the player is put back at x 0, high above the
        // ground.
        P.transform.position = new Vector3(5, -249, 5);
        Step(1f);
        Assert.Equal(0f, P.transform.position.x);
        Assert.True(P.transform.position.y > 100f);
    }

    [Fact]
    public void MovementLocks_StopWalkJumpAndDash_UntilTheirTimerEnds()
    {
        // A soft lock blocks W, jump and dash. Once its 0.5 s runs out, the still-held W walks the
        // player more than 5 units. A hard lock also holds the player in the air at y 5 until its
        // time ends, and then the fall resumes.
        Move.Apply_MovementLockCondition(MovementLockType.Soft_lock, 0.5f);
        Input.Press(KeyCode.W);
        Press(KeyCode.Space);
        Press(KeyCode.LeftShift);
        Assert.Equal(new Vector3(0, 1, 0), P.transform.position);
        Step(0.8f);
        Input.Release(KeyCode.W);
        Assert.True(P.transform.position.z > 5f);
        P.transform.position = new Vector3(0, 5, 0);
        Move.Apply_MovementLockCondition(MovementLockType.Hard_lock, 0.5f);
        Step(0.4f);
        Assert.Equal(5f, P.transform.position.y);
        Step(0.5f);
        Assert.True(P.transform.position.y < 5f);
    }

    [Fact]
    public void SpeedChange_ClampsAtZero_AndResetsAfterItsTime()
    {
        // A change of -5 must clamp speed at 0, not go negative. After 0.5 s normal speed returns,
        // giving the full 10 units over 0.4 s.
        Move.AlterMoveSpeed(-5f, 0.5f);
        Assert.Equal(0f, Move._MovSpeed);
        Hold(KeyCode.W, 0.4f);
        Assert.Equal(0f, P.transform.position.z);
        Step(0.2f);
        Hold(KeyCode.W, 0.4f);
        Assert.Equal(10f, P.transform.position.z, 3);
    }

    [Fact]
    public void Dash_NeedsADirection_KeepsIt_AndWaitsForItsCooldown()
    {
        // Dashing with no direction key does nothing. With D held for the press, the dash carries
        // on after D is let go. The second dash, tried at once, is held back by the cooldown, so x
        // grows by under 5.
        Press(KeyCode.LeftShift);
        Assert.Equal(new Vector3(0, 1, 0), P.transform.position);
        Input.Press(KeyCode.D);
        Press(KeyCode.LeftShift);
        Input.Release(KeyCode.D);
        Step(0.5f);
        float afterDash = P.transform.position.x;
        Assert.InRange(afterDash, 13f, 15f); // the dash keeps its direction once the key is let go
        Input.Press(KeyCode.D);
        Press(KeyCode.LeftShift);
        Step(0.1f);
        Assert.True(P.transform.position.x - afterDash < 5f);
        Input.Release(KeyCode.D);
    }

    [Fact]
    public void Camera_FollowsThePlayer_AndItsYawTurnsTheWalk()
    {
        // Right arrow turns the yaw by 90 in 0.75 s, after which walking forward moves along +x
        // instead of +z.
        Hold(KeyCode.RightArrow, 0.75f);
        Assert.Equal(90f, Cam._RotY);
        Hold(KeyCode.W, 0.4f);
        Step(1f);
        Assert.Equal(10f, P.transform.position.x, 2);
        Assert.Equal(0f, P.transform.position.z, 2);
        Assert.True(Vector3.Distance(Cam.transform.position, P.transform.position) < 0.1f);
        Assert.True(Cam._mainCamera.enabled);
        // F2 disconnects, and the main camera is switched off with it.
        Press(KeyCode.F2);
        Assert.False(Cam._mainCamera.enabled);
    }

    [Fact]
    public void Camera_ClampsPitch_AndStopsTurningWhileUnlocked()
    {
        // Pitch stops at 80 however long up is held. While Escape has the camera unlocked, right
        // arrow does not turn it. Once it is locked again, 0.5 s turns 60, and an open tab menu
        // also blocks turning.
        Hold(KeyCode.UpArrow, 1f);
        Assert.Equal(80f, Cam._RotX);
        Press(KeyCode.Escape);
        Assert.True(Cam.unlockedCamera);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.Equal(0f, Cam._RotY);
        Press(KeyCode.Escape);
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.Equal(60f, Cam._RotY);
        Press(KeyCode.Tab);
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.True(TabMenu._current._isOpen);
        Assert.Equal(60f, Cam._RotY);
    }

    [Fact]
    public void Ladder_IsClimbed_JumpedOff_AndClimbedAgain()
    {
        Hold(KeyCode.A, 0.5f);
        Assert.True(Climb._isClimbing);
        // Walking left for 0.5 s reaches the ladder at x -9 and starts a climb.
        Assert.Equal(-9f, P.transform.position.x, 0);
        Input.Press(KeyCode.W);
        Step(0.5f);
        Assert.True(P.transform.position.y > 5f);
        // Space is pressed mid-climb with W still held; one frame later the player has left the
        // ladder and is jumping.
        Input.Press(KeyCode.Space); // jumps off while still climbing up
        Engine.Step(Frame);
        Input.Release(KeyCode.W);
        Input.Release(KeyCode.Space);
        Assert.False(Climb._isClimbing);
        Assert.True(Move._isJumping);
        Step(2f);
        // After landing, turning the camera and walking onto the ladder again must start a new
        // climb with the animator at normal speed.
        Hold(KeyCode.LeftArrow, 0.75f);
        Hold(KeyCode.W, 0.5f);
        Assert.True(Climb._isClimbing);
        Assert.Equal(1f, P.GetComponent<PlayerVisual>()._visualAnimator.speed);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Ladder_DownIsFasterThanUp_AndTheTopLeadsOntoTheLedge()
    {
        Hold(KeyCode.A, 0.5f);
        Hold(KeyCode.W, 0.5f);
        // Up for 0.5 s reaches y 5.9 and down for 0.2 s returns to 1, so down is faster. Climbing
        // 1.2 s from the bottom leaves the ladder onto the ledge at y 11.
        Assert.Equal(5.9f, P.transform.position.y, 1);
        Hold(KeyCode.S, 0.2f);
        Assert.Equal(1f, P.transform.position.y, 1);
        Hold(KeyCode.W, 1.2f);
        Step(1f);
        Assert.False(Climb._isClimbing);
        Assert.Equal(11f, P.transform.position.y, 1);
    }

    [Fact]
    public void Lift_RisesByTheKeyTrigger_WithThePlayerOnIt_AndLowersOnTheNextPress()
    {
        Transform lift = GameObject.Find("_lift").transform;
        // Standing on the lift at x 12.5, F raises it to 6 with the player above 7, and the next F
        // lowers both.
        P.transform.position = new Vector3(12.5f, 1.5f, 0);
        Step(0.5f);
        Press(KeyCode.F);
        Step(1f);
        Assert.Equal(6f, lift.position.y, 1);
        Assert.True(P.transform.position.y > 7f);
        Press(KeyCode.F);
        Step(1f);
        Assert.Equal(0f, lift.position.y, 1);
        Assert.True(P.transform.position.y < 1.5f);
    }

    [Fact]
    public void Platform_CarriesThePlayerStandingOnIt()
    {
        Hold(KeyCode.S, 0.55f);
        // 0.55 s backward puts the player on the disc at z -13.75, which is 1.25 from its centre
        // (0, 1.5, -15). That distance is kept while the disc carries the player round to x above
        // 0.5.
        Assert.True(Vector3.Distance(new Vector3(0, 1.5f, -13.75f), P.transform.position) < 0.01f);
        Step(2f);
        Assert.True(Constraint.constraintActive);
        Assert.True(P.transform.position.x > 0.5f);
        Assert.Equal(1.25f, Vector3.Distance(P.transform.position, new Vector3(0, 1.5f, -15)), 2);
    }

    [Fact]
    public void Platform_LetsGoWhileWalking_OrForAResetTime()
    {
        Hold(KeyCode.S, 0.55f);
        Step(0.1f);
        // Walking releases the ground constraint within 0.05 s and standing still restores it.
        // Init_ResetConstraint(0.5) holds it off for a set time: still off at 0.3 s, back on by
        // 0.6 s.
        Input.Press(KeyCode.S);
        Step(0.05f);
        Assert.False(Constraint.constraintActive);
        Input.Release(KeyCode.S);
        Step(0.1f);
        Assert.True(Constraint.constraintActive);
        P.GetComponent<PlayerGroundConstraint>().Init_ResetConstraint(0.5f);
        Step(0.3f);
        Assert.False(Constraint.constraintActive);
        Step(0.3f);
        Assert.True(Constraint.constraintActive);
    }
}
