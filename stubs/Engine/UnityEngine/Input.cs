// Engine stand-in: the keyboard and mouse as the host sets them for each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's key codes is defined here, with no digits, function keys or keypad;
    /// the values that are defined match Unity's.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        CapsLock = 301,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> pending = new List<KeyValuePair<KeyCode, bool>>();
        static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
        static Vector3 pendingMouse, lastMouse;
        static float pendingScroll;
        static Vector2 mouseDelta;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool anyKeyDown => down.Count > 0;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => held.Contains(KeyFromName(name));
        public static bool GetKeyDown(string name) => down.Contains(KeyFromName(name));
        public static bool GetKeyUp(string name) => up.Contains(KeyFromName(name));
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            // Only the three mouse axes are known in this stub, so names that Unity's default
            // input settings define, such as "Horizontal", "Vertical" or "Jump", throw here.
            switch (axisName)
            {
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        // Unity's names for keys: letters in lower case, "return", "caps lock", "left alt" and so on.
        public static KeyCode KeyFromName(string name)
        {
            if (name.Length == 1 && name[0] >= 'a' && name[0] <= 'z')
                return KeyCode.A + (name[0] - 'a');
            // Digits, function keys, keypad keys and other names that Unity accepts fall through
            // to the exception in this stub.
            switch (name)
            {
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
                case "return": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "`": return KeyCode.BackQuote;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "right": return KeyCode.RightArrow;
                case "left": return KeyCode.LeftArrow;
                case "caps lock": return KeyCode.CapsLock;
                case "right shift": return KeyCode.RightShift;
                case "left shift": return KeyCode.LeftShift;
                case "right ctrl": return KeyCode.RightControl;
                case "left ctrl": return KeyCode.LeftControl;
                case "right alt": return KeyCode.RightAlt;
                case "left alt": return KeyCode.LeftAlt;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
                default: throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
        }

        // Host side: a pressed key is down in the next frame and up in the one after.
        public static void Press(KeyCode key)
        {
            pending.Add(new KeyValuePair<KeyCode, bool>(key, true));
            releaseNext.Add(key);
        }

        public static void Hold(KeyCode key)
        {
            pending.Add(new KeyValuePair<KeyCode, bool>(key, true));
        }

        public static void Release(KeyCode key)
        {
            pending.Add(new KeyValuePair<KeyCode, bool>(key, false));
        }

        public static void MoveMouse(Vector3 position)
        {
            pendingMouse = position;
        }

        public static void Scroll(float notches)
        {
            pendingScroll += notches;
        }

        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, bool> change in pending)
            {
                if (change.Value && held.Add(change.Key))
                    down.Add(change.Key);
                else if (!change.Value && held.Remove(change.Key))
                    up.Add(change.Key);
            }
            pending.Clear();
            mousePosition = pendingMouse;
            mouseDelta = mousePosition - lastMouse;
            lastMouse = mousePosition;
            mouseScrollDelta = new Vector2(0, pendingScroll);
            pendingScroll = 0;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode key in releaseNext)
                pending.Add(new KeyValuePair<KeyCode, bool>(key, false));
            releaseNext.Clear();
            mouseScrollDelta = Vector2.zero;
            mouseDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pending.Clear();
            releaseNext.Clear();
            pendingMouse = lastMouse = mousePosition = Vector3.zero;
            pendingScroll = 0;
            mouseScrollDelta = mouseDelta = Vector2.zero;
        }
    }
}
