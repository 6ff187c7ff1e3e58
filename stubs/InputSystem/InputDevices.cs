// Stand-in for the Input System (com.unity.inputsystem): InputDevice, InputDeviceChange, Keyboard, Mouse, Gamepad, Joystick.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
    }

    /// <summary>What a device reports about itself.</summary>
    public struct InputDeviceDescription
    {
        public string interfaceName { get; set; }
        public string manufacturer { get; set; }
        public string product { get; set; }
    }

    /// <summary>
    /// A device: the root of a control tree. Devices are added to the system with
    /// InputSystem.AddDevice; the host or a test then presses their controls.
    /// </summary>
    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> m_AllControls = new List<InputControl>();
        // The layout names this device answers to in a path: its own, then its base layouts ("Gamepad").
        internal readonly List<string> m_Layouts = new List<string>();
        internal string m_BuildingLayout;
        internal bool m_Added;

        public InputDevice(string name, string layout, params string[] baseLayouts)
        {
            this.name = name ?? layout;
            this.layout = layout;
            displayName = this.name;
            shortDisplayName = displayName;
            device = this;
            m_Layouts.Add(layout);
            m_Layouts.AddRange(baseLayouts);
            m_BuildingLayout = layout;
            m_DefiningLayout = layout;
        }

        public InputDeviceDescription description { get; set; }
        public int deviceId { get; internal set; }
        public bool added => m_Added;
        public double lastUpdateTime { get; internal set; }

        public override object ReadValueAsObject() => null;

        /// <summary>Makes this device the current one of its kind (Gamepad.current, Keyboard.current...).</summary>
        public virtual void MakeCurrent() { }

        // Called when the device is removed, so a "current" pointing at it moves on.
        internal virtual void OnRemoved() { }

        internal bool HasLayout(string layoutName)
        {
            foreach (var l in m_Layouts)
                if (string.Equals(l, layoutName, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Sets the layout that declares the controls added next (a subclass adds its own controls under its own layout).
        protected void BeginControls(string layoutName) => m_BuildingLayout = layoutName;

        protected TControl AddControl<TControl>(TControl control, string controlName, string controlDisplayName, params string[] aliases)
            where TControl : InputControl
            => AddChild(control, controlName, controlDisplayName, aliases);
    }

    /// <summary>The keyboard: one KeyControl per key, found by name (Keyboard.current["space"]) or path.</summary>
    public class Keyboard : InputDevice
    {
        static readonly string[,] s_Keys =
        {
            { "space", "Space" }, { "enter", "Enter" }, { "tab", "Tab" }, { "backquote", "`" }, { "quote", "'" },
            { "semicolon", ";" }, { "comma", "," }, { "period", "." }, { "slash", "/" }, { "backslash", "\\" },
            { "leftBracket", "[" }, { "rightBracket", "]" }, { "minus", "-" }, { "equals", "=" },
            { "a", "A" }, { "b", "B" }, { "c", "C" }, { "d", "D" }, { "e", "E" }, { "f", "F" }, { "g", "G" },
            { "h", "H" }, { "i", "I" }, { "j", "J" }, { "k", "K" }, { "l", "L" }, { "m", "M" }, { "n", "N" },
            { "o", "O" }, { "p", "P" }, { "q", "Q" }, { "r", "R" }, { "s", "S" }, { "t", "T" }, { "u", "U" },
            { "v", "V" }, { "w", "W" }, { "x", "X" }, { "y", "Y" }, { "z", "Z" },
            { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" },
            { "6", "6" }, { "7", "7" }, { "8", "8" }, { "9", "9" }, { "0", "0" },
            { "leftShift", "Left Shift" }, { "rightShift", "Right Shift" }, { "leftAlt", "Left Alt" }, { "rightAlt", "Right Alt" },
            { "leftCtrl", "Left Ctrl" }, { "rightCtrl", "Right Ctrl" }, { "leftMeta", "Left System" }, { "rightMeta", "Right System" },
            { "contextMenu", "Context Menu" }, { "escape", "Esc" }, { "leftArrow", "Left Arrow" }, { "rightArrow", "Right Arrow" },
            { "upArrow", "Up Arrow" }, { "downArrow", "Down Arrow" }, { "backspace", "Backspace" }, { "pageDown", "Page Down" },
            { "pageUp", "Page Up" }, { "home", "Home" }, { "end", "End" }, { "insert", "Insert" }, { "delete", "Delete" },
            { "capsLock", "Caps Lock" }, { "numLock", "Num Lock" }, { "printScreen", "Print Screen" }, { "scrollLock", "Scroll Lock" },
            { "pause", "Pause" }, { "numpadEnter", "Numpad Enter" }, { "numpadDivide", "Numpad /" }, { "numpadMultiply", "Numpad *" },
            { "numpadPlus", "Numpad +" }, { "numpadMinus", "Numpad -" }, { "numpadPeriod", "Numpad ." }, { "numpadEquals", "Numpad =" },
            { "numpad0", "Numpad 0" }, { "numpad1", "Numpad 1" }, { "numpad2", "Numpad 2" }, { "numpad3", "Numpad 3" }, { "numpad4", "Numpad 4" },
            { "numpad5", "Numpad 5" }, { "numpad6", "Numpad 6" }, { "numpad7", "Numpad 7" }, { "numpad8", "Numpad 8" }, { "numpad9", "Numpad 9" },
            { "f1", "F1" }, { "f2", "F2" }, { "f3", "F3" }, { "f4", "F4" }, { "f5", "F5" }, { "f6", "F6" },
            { "f7", "F7" }, { "f8", "F8" }, { "f9", "F9" }, { "f10", "F10" }, { "f11", "F11" }, { "f12", "F12" },
        };

        static Keyboard s_Current;

        readonly List<KeyControl> m_Keys = new List<KeyControl>();

        public Keyboard() : this("Keyboard") { }

        public Keyboard(string name) : base(name, "Keyboard")
        {
            anyKey = AddControl(new AnyKeyControl(), "anyKey", "Any Key");
            for (var i = 0; i < s_Keys.GetLength(0); i++)
            {
                var keyName = s_Keys[i, 0];
                // Digits are named "digit1" in paths as well as "1".
                var aliases = keyName.Length == 1 && char.IsDigit(keyName[0]) ? new[] { "digit" + keyName } : Array.Empty<string>();
                m_Keys.Add(AddControl(new KeyControl(), keyName, s_Keys[i, 1], aliases));
            }
            anyKey.m_Source = () =>
            {
                foreach (var key in m_Keys)
                    if (key.isPressed) return 1f;
                return 0f;
            };
        }

        public static Keyboard current
        {
            get { InputSystem.EnsureInitialized(); return s_Current; }
        }

        public AnyKeyControl anyKey { get; }

        public override void MakeCurrent() => s_Current = this;

        internal override void OnRemoved()
        {
            if (s_Current == this) s_Current = InputSystem.FindDevice<Keyboard>();
        }
    }

    /// <summary>The mouse: position, delta and scroll (reset each update), and its buttons.</summary>
    public class Mouse : InputDevice
    {
        static Mouse s_Current;

        public Mouse() : this("Mouse") { }

        public Mouse(string name) : base(name, "Mouse")
        {
            position = AddControl(new Vector2Control { noisy = true }, "position", "Position");
            delta = AddControl(new Vector2Control { noisy = true }, "delta", "Delta");
            delta.x.m_ResetEachUpdate = delta.y.m_ResetEachUpdate = true;
            scroll = AddControl(new Vector2Control(), "scroll", "Scroll");
            scroll.x.m_ResetEachUpdate = scroll.y.m_ResetEachUpdate = true;
            leftButton = AddControl(new ButtonControl(), "leftButton", "Left Button");
            rightButton = AddControl(new ButtonControl(), "rightButton", "Right Button");
            middleButton = AddControl(new ButtonControl(), "middleButton", "Middle Button");
        }

        public static Mouse current
        {
            get { InputSystem.EnsureInitialized(); return s_Current; }
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public override void MakeCurrent() => s_Current = this;

        internal override void OnRemoved()
        {
            if (s_Current == this) s_Current = InputSystem.FindDevice<Mouse>();
        }
    }

    /// <summary>
    /// A gamepad. Its rumble keeps the motor speeds set (SetMotorSpeeds) and the paused state, so
    /// the host or a test can read them back.
    /// </summary>
    public class Gamepad : InputDevice
    {
        static Gamepad s_Current;
        internal static readonly List<Gamepad> s_Gamepads = new List<Gamepad>();

        float m_LowSpeed, m_HighSpeed;

        public Gamepad() : this(null) { }

        /// <param name="name">The device name and layout, e.g. "XInputControllerWindows"; "Gamepad" if null.</param>
        public Gamepad(string name) : this(name ?? "Gamepad", name ?? "Gamepad") { }

        /// <param name="layout">The pad's own layout, e.g. "SwitchProControllerHID"; it answers to "Gamepad" too.</param>
        public Gamepad(string name, string layout) : base(name, layout, layout == "Gamepad" ? Array.Empty<string>() : new[] { "Gamepad" })
        {
            BeginControls("Gamepad");
            buttonSouth = AddControl(new ButtonControl(), "buttonSouth", "Button South", "a", "cross");
            buttonEast = AddControl(new ButtonControl(), "buttonEast", "Button East", "b", "circle");
            buttonWest = AddControl(new ButtonControl(), "buttonWest", "Button West", "x", "square");
            buttonNorth = AddControl(new ButtonControl(), "buttonNorth", "Button North", "y", "triangle");
            leftShoulder = AddControl(new ButtonControl(), "leftShoulder", "Left Shoulder");
            rightShoulder = AddControl(new ButtonControl(), "rightShoulder", "Right Shoulder");
            leftTrigger = AddControl(new ButtonControl(), "leftTrigger", "Left Trigger");
            rightTrigger = AddControl(new ButtonControl(), "rightTrigger", "Right Trigger");
            startButton = AddControl(new ButtonControl(), "start", "Start");
            selectButton = AddControl(new ButtonControl(), "select", "Select");
            leftStickButton = AddControl(new ButtonControl(), "leftStickPress", "Left Stick Press");
            rightStickButton = AddControl(new ButtonControl(), "rightStickPress", "Right Stick Press");
            dpad = AddControl(new DpadControl(), "dpad", "D-Pad");
            leftStick = AddControl(new StickControl(), "leftStick", "Left Stick");
            rightStick = AddControl(new StickControl(), "rightStick", "Right Stick");
            BeginControls(layout);
        }

        public static Gamepad current
        {
            get { InputSystem.EnsureInitialized(); return s_Current; }
        }

        public static ReadOnlyArray<Gamepad> all
        {
            get { InputSystem.EnsureInitialized(); return new ReadOnlyArray<Gamepad>(s_Gamepads.ToArray()); }
        }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        /// <summary>Speed of the low-frequency (left) motor last set, 0 to 1.</summary>
        public float lowFrequencyMotorSpeed => m_LowSpeed;
        /// <summary>Speed of the high-frequency (right) motor last set, 0 to 1.</summary>
        public float highFrequencyMotorSpeed => m_HighSpeed;

        /// <summary>
        /// In this stub the speeds are only clamped and stored, so no pad rumbles. The Input System
        /// sends them to the device as a rumble command.
        /// </summary>
        public virtual void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            m_LowSpeed = Math.Clamp(lowFrequency, 0f, 1f);
            m_HighSpeed = Math.Clamp(highFrequency, 0f, 1f);
        }

        /// <summary>
        /// This does nothing in this stub, so the stored speeds stay as they are. In the Input
        /// System it stops the motors while keeping their speeds for ResumeHaptics.
        /// </summary>
        public virtual void PauseHaptics() { }

        /// <summary>
        /// This does nothing in this stub. In the Input System it restarts the motors at the speeds
        /// that PauseHaptics stopped.
        /// </summary>
        public virtual void ResumeHaptics() { }

        public virtual void ResetHaptics()
        {
            m_LowSpeed = 0f;
            m_HighSpeed = 0f;
        }

        public override void MakeCurrent() => s_Current = this;

        internal override void OnRemoved()
        {
            s_Gamepads.Remove(this);
            if (s_Current == this) s_Current = s_Gamepads.Count > 0 ? s_Gamepads[s_Gamepads.Count - 1] : null;
        }
    }

    /// <summary>
    /// A joystick, as the Input System makes one of a HID device it has no layout for (a Stadia pad):
    /// "trigger" and "button2".."buttonN", "stick", "hat", and its other axes by name ("z", "rz").
    /// It is no Gamepad.
    /// </summary>
    public class Joystick : InputDevice
    {
        public Joystick(string name, string layout, int buttons, params string[] axes) : base(name, layout, "Joystick")
        {
            AddControl(new ButtonControl(), "trigger", "Trigger");
            for (var i = 2; i <= buttons; i++) AddControl(new ButtonControl(), "button" + i, "Button " + i);
            AddControl(new StickControl(), "stick", "Stick");
            AddControl(new DpadControl(), "hat", "Hat");
            foreach (var axis in axes) AddControl(new AxisControl(), axis, axis.ToUpperInvariant());
        }
    }
}
