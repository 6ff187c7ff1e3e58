// Stand-in for UniSense (DualSense support for the Input System): DualSenseGamepadHID and its gamepad/trigger state types.
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UniSense
{
    public enum DualSenseTriggerEffectType : byte
    {
        NoResistance,
        Continuous,
        Section,
        Effect,
    }

    /// <summary>Resistance from StartPosition to the end of the trigger's travel.</summary>
    public struct ContinuousParamState
    {
        public byte StartPosition;
        public byte Force;
    }

    /// <summary>Resistance between StartPosition and EndPosition.</summary>
    public struct SectionParamState
    {
        public byte StartPosition;
        public byte EndPosition;
        public byte Force;
    }

    /// <summary>A vibrating resistance from StartPosition, with forces at the start, middle and end and a frequency.</summary>
    public struct EffectExparamState
    {
        public byte StartPosition;
        public bool KeepEffect;
        public byte BeginForce;
        public byte MiddleForce;
        public byte EndForce;
        public byte Frequency;
    }

    /// <summary>What one adaptive trigger does: the effect type and the parameters of that effect.</summary>
    public struct DualSenseTriggerState
    {
        public DualSenseTriggerEffectType EffectType;
        public ContinuousParamState Continuous;
        public SectionParamState Section;
        public EffectExparamState EffectEx;
    }

    /// <summary>The state sent to the pad: both adaptive triggers.</summary>
    public struct DualSenseGamepadState
    {
        public DualSenseTriggerState LeftTrigger;
        public DualSenseTriggerState RightTrigger;
    }

    /// <summary>
    /// A DualSense pad: a Gamepad that also keeps the trigger state last set (SetGamepadState).
    /// Pausing keeps it; resetting clears it and the motors.
    /// </summary>
    public class DualSenseGamepadHID : Gamepad
    {

        public DualSenseGamepadHID() : this("DualSenseGamepadHID") { }

        public DualSenseGamepadHID(string name) : base(name, "DualSenseGamepadHID")
        {
            displayName = "DualSense Wireless Controller";
            description = new InputDeviceDescription { interfaceName = "HID", manufacturer = "Sony Interactive Entertainment", product = "DualSense Wireless Controller" };
            touchpadButton = AddControl(new ButtonControl(), "touchpadButton", "Touchpad Press");
            systemButton = AddControl(new ButtonControl(), "systemButton", "System");
            micButton = AddControl(new ButtonControl(), "micButton", "Mic Mute");
        }

        public ButtonControl touchpadButton { get; }
        public ButtonControl systemButton { get; }
        public ButtonControl micButton { get; }

        /// <summary>The state last given to SetGamepadState (default after ResetHaptics).</summary>
        public DualSenseGamepadState gamepadState { get; private set; }

        public void SetGamepadState(DualSenseGamepadState state) => gamepadState = state;

        public override void ResetHaptics()
        {
            base.ResetHaptics();
            gamepadState = default;
        }
    }
}
