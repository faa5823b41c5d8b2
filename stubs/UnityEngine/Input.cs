// Stand-in for the engine's keyboard and mouse input: the host and the tests press and release keys
// and buttons and set the mouse position; with no device attached nothing is pressed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        /// <summary>Host side: a key or mouse button goes down (GetKeyDown is true until the frame ends).</summary>
        public static void Press(KeyCode k) { if (_held.Add(k)) _down.Add(k); }
        /// <summary>Host side: a key or mouse button comes up.</summary>
        public static void Release(KeyCode k) => _held.Remove(k);
        internal static void EndFrame() => _down.Clear();
        internal static void Reset() { _held.Clear(); EndFrame(); mousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode k) => _held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => _down.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
    }
}
