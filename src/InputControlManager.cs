/*
 * Turns the bound keys and the arrow keys into movement axes of -1, 0 or 1, and the two mouse
 * buttons into trigger values of 0 or 1, all rewritten in Update each frame. Other code reads
 * these public fields through the static instance set in Awake, which is the last instance to have
 * woken.
 */
using UnityEngine;

/// <summary>
/// Key bindings and the input axes, read from the keyboard and mouse every frame; reached through
/// the static current instance.
/// </summary>
public class InputControlManager : MonoBehaviour
{
    public static InputControlManager current;

    [System.Serializable]
    public struct InputProfile
    {
        /// <summary>
        /// Overwritten each Update with the name of the interact key, for example "F" for the
        /// default KeyCode.F, so a value set elsewhere lasts only until the next frame.
        /// </summary>
        public string interactInput;
    }

    [Header("Key Bindings")]
    public KeyCode left = KeyCode.A;
    public KeyCode right = KeyCode.D;
    public KeyCode forward = KeyCode.W;
    public KeyCode backward = KeyCode.S;
    public KeyCode jump = KeyCode.Space;
    public KeyCode dash = KeyCode.LeftShift;
    public KeyCode lockDirection = KeyCode.LeftControl;
    public KeyCode attack = KeyCode.Mouse0;
    public KeyCode interact = KeyCode.F;
    public KeyCode statMenu = KeyCode.Tab;
    public KeyCode actionBar_0 = KeyCode.Alpha1;
    public KeyCode actionBar_1 = KeyCode.Alpha2;
    public KeyCode actionBar_2 = KeyCode.Alpha3;
    public KeyCode actionBar_3 = KeyCode.Alpha4;
    public KeyCode actionBar_4 = KeyCode.Alpha5;
    public KeyCode actionBar_5 = KeyCode.Alpha6;

    [Header("Input Settings")]
    public AnalogAxisType axisType = AnalogAxisType.Axis_Mouse;
    public bool isLockDirectionToggled = false;
    public bool isGamePad_Actionbar = false;
    public InputProfile inputProfile;

    [Header("Input Axes")]
    public float horiz_input;
    public float vert_input;
    public float altHoriz_input;
    public float altVert_input;
    public float analogTriggerL_input;
    public float analogTriggerR_input;

    void Awake() => current = this;

    void Update()
    {
        // Keys give whole steps: -1, 0 or 1, and 0 when both keys of a pair are held.
        horiz_input = Get_KeyAxis(left, right);
        // Backward is the negative key, so W alone gives 1 and S alone gives -1.
        vert_input = Get_KeyAxis(backward, forward);
        // The arrow keys are fixed here and do not follow the bindings above.
        altHoriz_input = Get_KeyAxis(KeyCode.LeftArrow, KeyCode.RightArrow);
        altVert_input = Get_KeyAxis(KeyCode.DownArrow, KeyCode.UpArrow);
        analogTriggerL_input = Input.GetKey(KeyCode.Mouse1) ? 1f : 0f;
        // The right trigger reads Mouse0 directly, so it stays on the left button even when attack
        // is rebound.
        analogTriggerR_input = Input.GetKey(KeyCode.Mouse0) ? 1f : 0f;
        inputProfile.interactInput = interact.ToString();
    }

    float Get_KeyAxis(KeyCode _negative, KeyCode _positive) => (Input.GetKey(_positive) ? 1f : 0f) - (Input.GetKey(_negative) ? 1f : 0f);
}
