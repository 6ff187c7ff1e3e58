// Stand-in for the Input System (com.unity.inputsystem): the InputSystem class (devices, onDeviceChange, the update, and the host/test API to press controls).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The system. It holds the devices (a Keyboard and a Mouse from the start), queues the control
    /// changes the host or a test makes (Press, Release, SetValue) and applies them in Update, which
    /// runs at the start of every frame (EngineLoop.EarlyUpdate): controls take their new values,
    /// running rebinding operations see the pressed buttons, and enabled actions read their bound
    /// controls and raise started/performed/canceled.
    /// </summary>
    public static class InputSystem
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> s_Rebindings =
            new List<InputActionRebindingExtensions.RebindingOperation>();
        static readonly List<KeyValuePair<AxisControl, float>> s_Queue = new List<KeyValuePair<AxisControl, float>>();
        static readonly Dictionary<string, InputDevice> s_Templates = new Dictionary<string, InputDevice>(StringComparer.OrdinalIgnoreCase);

        internal static int s_UpdateCount;
        internal static int s_DevicesVersion;
        static int s_NextDeviceId;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        static InputSystem()
        {
            EngineLoop.EarlyUpdate += Update;
            EngineLoop.OnReset += Reset;
            AddDefaultDevices();
        }

        /// <summary>Touches the class so its static setup (default devices, the EarlyUpdate hook) has run.</summary>
        internal static void EnsureInitialized() { }

        static void AddDefaultDevices()
        {
            AddDevice(new Keyboard());
            AddDevice(new Mouse());
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        // ---- devices ----

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            if (name != null)
            {
                device.name = name;
                device.displayName = name;
            }
            AddDevice(device);
            return device;
        }

        public static void AddDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (device.m_Added) return;

            // Two devices never share a name: a second "Gamepad" becomes "Gamepad1".
            var baseName = device.name;
            var suffix = 0;
            while (s_Devices.Exists(d => string.Equals(d.name, device.name, StringComparison.OrdinalIgnoreCase)))
                device.name = baseName + (++suffix);

            device.deviceId = ++s_NextDeviceId;
            device.m_Added = true;
            s_Devices.Add(device);
            if (device is Gamepad gamepad) Gamepad.s_Gamepads.Add(gamepad);
            device.MakeCurrent();
            s_DevicesVersion++;
            RaiseDeviceChange(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !device.m_Added) return;
            s_Devices.Remove(device);
            device.m_Added = false;
            s_Queue.RemoveAll(e => e.Key.device == device);
            device.OnRemoved();
            s_DevicesVersion++;
            RaiseDeviceChange(device, InputDeviceChange.Removed);
        }

        static void RaiseDeviceChange(InputDevice device, InputDeviceChange change)
        {
            var handler = onDeviceChange;
            if (handler == null) return;
            foreach (Action<InputDevice, InputDeviceChange> listener in handler.GetInvocationList())
            {
                try { listener(device, change); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
            }
        }

        internal static TDevice FindDevice<TDevice>() where TDevice : InputDevice
        {
            for (var i = s_Devices.Count - 1; i >= 0; i--)
                if (s_Devices[i] is TDevice device) return device;
            return null;
        }

        // A device of the layout that is not added, to look up display names of paths.
        internal static InputDevice GetTemplateDevice(string layout)
        {
            if (string.IsNullOrEmpty(layout)) return null;
            foreach (var device in s_Devices)
                if (device.HasLayout(layout)) return device;
            if (!s_Templates.TryGetValue(layout, out var template))
            {
                if (string.Equals(layout, "Keyboard", StringComparison.OrdinalIgnoreCase)) template = new Keyboard();
                else if (string.Equals(layout, "Mouse", StringComparison.OrdinalIgnoreCase)) template = new Mouse();
                else if (string.Equals(layout, "Gamepad", StringComparison.OrdinalIgnoreCase)) template = new Gamepad();
                s_Templates[layout] = template;
            }
            return template;
        }

        // ---- host / test API ----

        static InputControl Resolve(string path)
        {
            var found = new List<InputControl>();
            InputControlPath.FindControls(s_Devices, path, found);
            if (found.Count == 0)
                throw new ArgumentException($"No control matches '{path}' on the added devices", nameof(path));
            // "<Gamepad>/buttonSouth" with several pads: the current one.
            foreach (var control in found)
                if (control.device == Gamepad.current || control.device == Keyboard.current || control.device == Mouse.current)
                    return control;
            return found[0];
        }

        /// <summary>Presses a button (value 1) given by path, e.g. "&lt;Keyboard&gt;/space". It takes effect in the next update.</summary>
        public static void Press(string path) => SetValue(Resolve(path), 1f);

        /// <summary>Releases a button (value 0). It takes effect in the next update.</summary>
        public static void Release(string path) => SetValue(Resolve(path), 0f);

        public static void SetValue(string path, Vector2 value) => SetValue(Resolve(path), value);

        public static void SetValue(InputControl control, float value)
        {
            if (control is AxisControl axis && axis.m_Source == null)
            {
                s_Queue.Add(new KeyValuePair<AxisControl, float>(axis, value));
                return;
            }
            if (control is Vector2Control)
            {
                SetValue(control, new Vector2(value, 0f));
                return;
            }
            throw new InvalidOperationException($"Control '{control?.path}' cannot be set: it is derived from other controls");
        }

        public static void SetValue(InputControl control, Vector2 value)
        {
            switch (control)
            {
                case DpadControl dpad:
                    SetValue(dpad.right, Math.Max(0f, value.x));
                    SetValue(dpad.left, Math.Max(0f, -value.x));
                    SetValue(dpad.up, Math.Max(0f, value.y));
                    SetValue(dpad.down, Math.Max(0f, -value.y));
                    break;
                case Vector2Control vector:
                    SetValue(vector.x, value.x);
                    SetValue(vector.y, value.y);
                    break;
                default:
                    throw new InvalidOperationException($"Control '{control?.path}' does not take a Vector2");
            }
        }

        /// <summary>
        /// Runs one input update: applies the queued control changes, then lets running rebinding
        /// operations and enabled actions react. EngineLoop.EarlyUpdate calls it each frame.
        /// </summary>
        public static void Update()
        {
            s_UpdateCount++;

            // Deltas and scroll fall back to zero unless moved in this update.
            foreach (var device in s_Devices)
                foreach (var control in device.m_AllControls)
                    if (control is AxisControl axis && axis.m_ResetEachUpdate) axis.m_Value = 0f;

            var queued = s_Queue.ToArray();
            s_Queue.Clear();
            var now = Time.unscaledTime;
            foreach (var change in queued)
            {
                var device = change.Key.device;
                if (device == null || !device.m_Added) continue;
                change.Key.m_Value = change.Value;
                device.lastUpdateTime = now;
                device.MakeCurrent();
            }

            var pressed = new List<ButtonControl>();
            foreach (var device in s_Devices)
            {
                foreach (var control in device.m_AllControls)
                {
                    if (!(control is ButtonControl button)) continue;
                    var isPressed = button.isPressed;
                    if (isPressed == button.m_LastPressed) continue;
                    button.m_LastPressed = isPressed;
                    if (isPressed)
                    {
                        button.m_PressedInUpdate = s_UpdateCount;
                        pressed.Add(button);
                    }
                    else button.m_ReleasedInUpdate = s_UpdateCount;
                }
            }

            foreach (var operation in s_Rebindings.ToArray())
                operation.OnInputUpdate(pressed);

            foreach (var action in s_EnabledActions.ToArray())
            {
                // An asset destroyed (e.g. by the actions class's Dispose) stops its actions.
                var asset = action.actionMap?.asset;
                if (!ReferenceEquals(asset, null) && asset == null)
                {
                    action.Disable();
                    continue;
                }
                if (action.enabled) action.Process();
            }
        }

        /// <summary>
        /// Back to the start state for a new run or test: only a Keyboard and a Mouse, nothing
        /// queued, no action enabled, no rebinding running.
        /// </summary>
        public static void Reset()
        {
            foreach (var action in s_EnabledActions.ToArray()) action.ResetState(disable: true);
            s_EnabledActions.Clear();
            s_Rebindings.Clear();
            s_Queue.Clear();
            var removed = s_Devices.ToArray();
            s_Devices.Clear();
            foreach (var device in removed)
            {
                device.m_Added = false;
                device.OnRemoved();
            }
            Gamepad.s_Gamepads.Clear();
            s_DevicesVersion++;
            AddDefaultDevices();
        }
    }
}
