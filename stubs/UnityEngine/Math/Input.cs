// Stand-in for UnityEngine (legacy input manager): Input, KeyCode. The host or a test presses keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Alpha2 = 50, Alpha4 = 52, Alpha5 = 53, Alpha9 = 57,
        T = 116, Y = 121,
        PageUp = 280, PageDown = 281,
        F6 = 287, F7 = 288, F8 = 289, F10 = 291, F11 = 292,
        F13 = 294, F15 = 296, F16 = 297, F18 = 299,
    }

    public static class Input
    {
        // Raw state set by the host/test; the per-frame edges are computed at the start of each frame.
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
        private static readonly HashSet<string> s_Buttons = new HashSet<string>();
        private static readonly HashSet<string> s_PrevButtons = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        /// <summary>Joystick names reported by GetJoystickNames (the host or a test may set them).</summary>
        public static string[] JoystickNames = new string[0];

        static Input()
        {
            EngineLoop.EarlyUpdate += Refresh;
            EngineLoop.OnReset += ResetInput;
        }

        // ------------------------------------------------------------ host / test API
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) s_Keys.Add(key); else s_Keys.Remove(key); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        public static void ResetInput()
        {
            s_Keys.Clear(); s_PrevKeys.Clear(); s_KeysDown.Clear(); s_KeysUp.Clear();
            s_Buttons.Clear(); s_PrevButtons.Clear(); s_ButtonsDown.Clear(); s_ButtonsUp.Clear();
            s_Axes.Clear();
            mousePosition = Vector3.zero;
        }

        private static void Refresh()
        {
            s_KeysDown.Clear(); s_KeysUp.Clear();
            foreach (KeyCode k in s_Keys) if (!s_PrevKeys.Contains(k)) s_KeysDown.Add(k);
            foreach (KeyCode k in s_PrevKeys) if (!s_Keys.Contains(k)) s_KeysUp.Add(k);
            s_PrevKeys.Clear(); s_PrevKeys.UnionWith(s_Keys);

            s_ButtonsDown.Clear(); s_ButtonsUp.Clear();
            foreach (string b in s_Buttons) if (!s_PrevButtons.Contains(b)) s_ButtonsDown.Add(b);
            foreach (string b in s_PrevButtons) if (!s_Buttons.Contains(b)) s_ButtonsUp.Add(b);
            s_PrevButtons.Clear(); s_PrevButtons.UnionWith(s_Buttons);
        }

        // ------------------------------------------------------------ engine API
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);

        public static bool GetButton(string buttonName) => s_PrevButtons.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => s_ButtonsDown.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => s_ButtonsUp.Contains(buttonName);

        /// <summary>
        /// An axis name with no entry gives 0 in this stub. Unity throws an ArgumentException for
        /// an axis that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            // This stub snaps the axis to its sign, so 0.3 gives 1. Unity's GetAxisRaw only skips
            // smoothing, so a joystick or mouse axis can still return values between -1 and 1, or
            // beyond.
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }

        public static bool anyKey => s_PrevKeys.Count > 0 || s_PrevButtons.Count > 0;

        public static string[] GetJoystickNames() => (string[])JoystickNames.Clone();
    }
}
