// Stand-in for the Input System (com.unity.inputsystem): InputControl, InputControl<T> and the control types (UnityEngine.InputSystem.Controls).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A control on a device (a key, a button, a stick...). Controls form a tree under their device;
    /// the path of a control is "/deviceName/child/grandchild".
    /// </summary>
    public abstract class InputControl
    {
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        internal readonly List<string> m_Aliases = new List<string>();
        // The layout that declares this control (used to generalize a rebinding path, e.g. "<Gamepad>/buttonSouth").
        internal string m_DefiningLayout;

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string shortDisplayName { get; internal set; }
        public string layout { get; internal set; }
        public InputDevice device { get; internal set; }
        public InputControl parent { get; internal set; }
        public bool noisy { get; internal set; }
        public bool synthetic { get; internal set; }

        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public abstract object ReadValueAsObject();

        /// <summary>How far the control is actuated, 0 when at rest.</summary>
        public virtual float EvaluateMagnitude() => 0f;

        internal TControl AddChild<TControl>(TControl control, string controlName, string controlDisplayName, params string[] aliases)
            where TControl : InputControl
        {
            control.name = controlName;
            control.displayName = controlDisplayName ?? controlName;
            control.shortDisplayName = control.displayName;
            control.parent = this;
            control.device = this as InputDevice ?? device;
            control.m_DefiningLayout = control.device?.m_BuildingLayout ?? m_DefiningLayout;
            control.m_Aliases.AddRange(aliases);
            m_Children.Add(control);
            control.device?.m_AllControls.Add(control);
            control.FinishSetup();
            return control;
        }

        // Called once the control is attached: composite controls add their own children here.
        internal virtual void FinishSetup() { }

        public override string ToString() => $"{layout}:{path}";
    }

    /// <summary>A control that gives values of type TValue.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control. A leaf axis keeps the value the host/test set; a derived one computes it.</summary>
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        internal Func<float> m_Source;
        internal bool m_ResetEachUpdate;

        public AxisControl() { layout = "Axis"; }

        public override float ReadValue() => m_Source != null ? m_Source() : m_Value;
        public override float EvaluateMagnitude() => Math.Abs(ReadValue());
    }

    /// <summary>A button: pressed when its value reaches the press point (0.5 by default).</summary>
    public class ButtonControl : AxisControl
    {
        public const float DefaultPressPoint = 0.5f;

        public float pressPoint = -1f;
        internal int m_PressedInUpdate = -1;
        internal int m_ReleasedInUpdate = -1;
        internal bool m_LastPressed;

        public ButtonControl() { layout = "Button"; }

        public float pressPointOrDefault => pressPoint > 0f ? pressPoint : DefaultPressPoint;

        public bool IsValueConsideredPressed(float value) => value >= pressPointOrDefault;

        public bool isPressed => IsValueConsideredPressed(ReadValue());

        public bool wasPressedThisFrame => m_PressedInUpdate == InputSystem.s_UpdateCount && isPressed;

        public bool wasReleasedThisFrame => m_ReleasedInUpdate == InputSystem.s_UpdateCount && !isPressed;
    }

    /// <summary>A key on the keyboard.</summary>
    public class KeyControl : ButtonControl
    {
        public KeyControl() { layout = "Key"; }
    }

    /// <summary>A two-axis control (x, y).</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; internal set; }
        public AxisControl y { get; internal set; }

        public Vector2Control() { layout = "Vector2"; }

        internal override void FinishSetup()
        {
            x = AddChild(new AxisControl(), "x", displayName + " X");
            y = AddChild(new AxisControl(), "y", displayName + " Y");
        }

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());

        public override float EvaluateMagnitude()
        {
            var vx = x.ReadValue();
            var vy = y.ReadValue();
            return (float)Math.Sqrt(vx * vx + vy * vy);
        }
    }

    /// <summary>A thumbstick: x/y axes plus up/down/left/right buttons derived from them.</summary>
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; internal set; }
        public ButtonControl down { get; internal set; }
        public ButtonControl left { get; internal set; }
        public ButtonControl right { get; internal set; }

        public StickControl() { layout = "Stick"; }

        internal override void FinishSetup()
        {
            base.FinishSetup();
            up = AddChild(new ButtonControl { m_Source = () => Math.Max(0f, y.ReadValue()), synthetic = true }, "up", displayName + " Up");
            down = AddChild(new ButtonControl { m_Source = () => Math.Max(0f, -y.ReadValue()), synthetic = true }, "down", displayName + " Down");
            left = AddChild(new ButtonControl { m_Source = () => Math.Max(0f, -x.ReadValue()), synthetic = true }, "left", displayName + " Left");
            right = AddChild(new ButtonControl { m_Source = () => Math.Max(0f, x.ReadValue()), synthetic = true }, "right", displayName + " Right");
        }
    }

    /// <summary>A d-pad: four buttons, with x/y derived from them.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; internal set; }
        public ButtonControl down { get; internal set; }
        public ButtonControl left { get; internal set; }
        public ButtonControl right { get; internal set; }

        public DpadControl() { layout = "Dpad"; }

        internal override void FinishSetup()
        {
            up = AddChild(new ButtonControl(), "up", displayName + " Up");
            down = AddChild(new ButtonControl(), "down", displayName + " Down");
            left = AddChild(new ButtonControl(), "left", displayName + " Left");
            right = AddChild(new ButtonControl(), "right", displayName + " Right");
            x = AddChild(new AxisControl { m_Source = () => right.ReadValue() - left.ReadValue(), synthetic = true }, "x", displayName + " X");
            y = AddChild(new AxisControl { m_Source = () => up.ReadValue() - down.ReadValue(), synthetic = true }, "y", displayName + " Y");
        }
    }

    /// <summary>The keyboard's "any key": pressed while any other key is.</summary>
    public class AnyKeyControl : ButtonControl
    {
        public AnyKeyControl() { layout = "AnyKey"; synthetic = true; }
    }
}
