/*
 * Holds the game's shared input lookup tables: device-name fragments for recognising controllers,
 * enums for actions, button phases, devices and rumble kinds, and preset tables for pulse rumble,
 * wave rumble and DualSense trigger feedback. The three preset arrays follow the order of
 * VibrationPulseType, VibrationWaveType and DualsenseTriggerState, with one entry per member, so
 * an enum value cast to int picks its preset. Two dictionaries map each InputDevice to
 * control-path fragments and to a D-pad control name. Every member is static and is set up once,
 * when the class is first used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniSense;

namespace SelveRa.EvbeLia
{
    public static class InputStatus
    {
        /// <summary>
        /// The keyboard list also holds "mouse", so a mouse name matches both this list and
        /// MouseDeviceNames.
        /// </summary>
        public static string[] KeyboardDeviceNames = new string[] { "keyboard", "mouse" };
        public static string[] MouseDeviceNames = new string[] { "mouse" };
        public static string[] XboxDeviceNames = new string[] { "xbox", "xinputcontrollerwindows" };
        public static string[] PlayStationDeviceNames = new string[] { "ps", "dualshock", "dualsense" };
        public static string[] SwitchProDeviceNames = new string[] { "switch pro" };
        /// <summary>
        /// Any name containing "switch pro" also contains "switch", so if names are matched by
        /// substring, SwitchProDeviceNames has to be tested before this list or Pro controllers
        /// land here.
        /// </summary>
        public static string[] SwitchDeviceNames = new string[] { "switch", "nintedo" };
        /// <summary>
        /// This entry has capitals, unlike the other lists, so a case-sensitive comparison against
        /// a lowercased device name would not match it.
        /// </summary>
        public static string[] StadiaNames = new string[] { "Stadia controller" };

        /// <summary>
        /// Being const, the value is compiled into every use site rather than read at run time.
        /// </summary>
        public const string KeyboardSchema = "Keyboard";

        /// <summary>
        /// Being a struct, an element read out of VibrationPulsePresets is a copy, while assigning
        /// VibrationPulsePresets[i].LeftMotorStrength edits the shared table itself.
        /// </summary>
        public struct VibrationPulsePreset
        {
            public float LeftMotorStrength;
            public float RightMotorStrength;
            public float PulseTime;
            /// <summary>
            /// Arguments go in order to LeftMotorStrength, RightMotorStrength and PulseTime, and
            /// the preset table below relies on that order.
            /// </summary>
            public VibrationPulsePreset(float l, float r, float t)
            {
                LeftMotorStrength = l;
                RightMotorStrength = r;
                PulseTime = t;
            }
        }
        /// <summary>
        /// Curve is an AnimationCurve, a reference type, so copies of this struct share one curve
        /// object, and editing that curve changes every copy.
        /// </summary>
        public struct VibrationWavePreset
        {
            public float MinleftStrength;
            public float MaxLeftStrength;
            public float MinRightStrength;
            public float MaxRightStrength;
            public AnimationCurve Curve;
            public float Speed;

            public VibrationWavePreset(float lmin, float lmax, float rmin, float rmax, AnimationCurve c, float speed)
            {
                this.MinleftStrength = lmin;
                this.MaxLeftStrength = lmax;
                this.MinRightStrength = rmin;
                this.MaxRightStrength = rmax;
                this.Curve = c;
                this.Speed = speed;
            }
        }

        /// <summary>
        /// Members index VibrationPulsePresets by position, with None at 0. Adding, removing or
        /// reordering a member shifts every later preset unless the array is changed to match.
        /// Example: HighImpact is 7, which selects (0.7, 0.7, 0.4).
        /// </summary>
        public enum VibrationPulseType
        {
            None,
            TinyImpact,
            TinyGrossImpact,
            TinyFineImpact,
            Low,
            MidImpact,
            MidFineImpact,
            HighImpact,
            HighFineImpact,
            HighGrossImpact,
            High,
            VeryHighFineImpact
        }

        /// <summary>
        /// Nine members, matched one-to-one by position with VibrationWavePresets; None is 0 and
        /// DroneFly is 8.
        /// </summary>
        public enum VibrationWaveType
        {
            None,
            ConstantLow,
            ConstantHigh,
            Drivegun,
            AlternativeFire,
            NormalIncrease,
            FineIncrease,
            NormalDecrease,
            DroneFly
        }

        /// <summary>
        /// Members are declared in ascending order, from None at 0 to Cutscene at 4, so comparing
        /// them as integers orders the priorities.
        /// </summary>
        public enum VibrationPriority
        {
            None,
            Low,
            Mid,
            High,
            Cutscene
        }

        public enum InputType
        {
            Keyboard,
            Gamepad,
            AI,
            Script,
        }

        public enum InputButtonStatus
        {
            Free,
            Down,
            Pressed,
            Up
        }

        /// <summary>
        /// Values are implicit, so EQUIPMENT_BUTTON_1 is 12 here but 4 in UIInputAction, and
        /// casting between the two enums does not keep the meaning. FREE, NONE and CANCEL_REBINDING
        /// follow the playable actions, so inserting a new action before them renumbers them.
        /// </summary>
        public enum InputActions
        {
            MOVE,
            MOVE_UP,
            MOVE_LEFT,
            MOVE_DOWN,
            MOVE_RIGHT,
            AIM,
            ACTIVATE,
            HIDE,
            JUMP,
            SUICIDE,
            MELEE,
            SLOW_DOWN,
            EQUIPMENT_BUTTON_1,
            EQUIPMENT_BUTTON_2,
            FREE,
            NONE,
            CANCEL_REBINDING,
        }
        /// <summary>
        /// CONFIRM, RETURN and PAUSE take 0 to 2. The explicit values leave 3, 6 and 7 without a
        /// member, and PREVIOUS_PAGE follows NEXT_PAGE as 9.
        /// </summary>
        public enum UIInputAction
        {
            CONFIRM,
            RETURN,
            PAUSE,

            EQUIPMENT_BUTTON_1 = 4,
            EQUIPMENT_BUTTON_2 = 5,

            NEXT_PAGE = 8,
            PREVIOUS_PAGE
        }

        /// <summary>
        /// Positions match DualsenseGamepadPresets entry by entry, from None at 0 through
        /// BothHardRumbling at 8.
        /// </summary>
        public enum DualsenseTriggerState
        {
            None,
            /// <summary>
            /// クリック永続
            /// クリック押し込み離し連打の抵抗力永続
            /// </summary>
            NoRumbling,
            /// <summary>
            /// 左トリガー押し込んだ時だけクリック
            /// </summary>
            LeftClicky,
            /// <summary>
            /// 右の押し込みだけクリック
            /// </summary>
            RightClicky,
            /// <summary>
            /// 両トリガークリック
            /// </summary>
            BothClicky,
            /// <summary>
            /// 両押し込みが重くなる
            /// </summary>
            BothHarder,
            /// <summary>
            /// 両方ソフトなブルブル
            /// </summary>
            BothSoftRumbling,
            /// <summary>
            /// 両方ミドルなブルブル
            /// </summary>
            BothMidRumbling,
            /// <summary>
            /// 両方ハードなブルブル
            /// </summary>
            BothHardRumbling,
        }


        /// <summary>
        /// Strengths stay between 0 and 1, and the third value runs from 0.1 to 2.0. One-sided
        /// entries such as TinyGrossImpact (0.5, 0, 0.2) give strength to one motor only, and the
        /// None entry is all zeros.
        /// </summary>
        public static VibrationPulsePreset[] VibrationPulsePresets = new VibrationPulsePreset[]
        {
            new VibrationPulsePreset(0,0,0),
            new VibrationPulsePreset(0.3f,0.3f,0.1f),
            new VibrationPulsePreset(0.5f,0,0.2f),
            new VibrationPulsePreset(0,0.5f,0.2f),
            new VibrationPulsePreset(0.2f,0.2f,0.2f),
            new VibrationPulsePreset(0.5f,0.5f,0.3f),
            new VibrationPulsePreset(0,0.2f,0.5f),
            new VibrationPulsePreset(0.7f,0.7f,0.4f),
            new VibrationPulsePreset(0,0.2f,1.0f),
            new VibrationPulsePreset(0.3f,0.1f,1.0f),
            new VibrationPulsePreset(1.0f,1.0f,1.0f),
            new VibrationPulsePreset(0f,0.2f,2.0f),
        };

        /// <summary>
        /// ConstantLow and ConstantHigh use AnimationCurve.Constant(0,1,1), a flat value of 1 over
        /// time 0 to 1, with equal min and max. None uses Constant(0,0,1), which spans zero time,
        /// with all bounds and speed at 0. The other entries use EaseInOut from (0,0) to (1,1).
        /// NormalDecrease stores min 1 and max 0, so the fall is held in the bounds while its curve
        /// still rises like the others.
        /// </summary>
        public static VibrationWavePreset[] VibrationWavePresets = new VibrationWavePreset[]
        {
            new VibrationWavePreset(0f,0f,0f,0f,AnimationCurve.Constant(0,0,1),0f),
            new VibrationWavePreset(0.2f,0.2f,0.2f,0.2f,AnimationCurve.Constant(0,1,1),1f),
            new VibrationWavePreset(1.0f,1.0f,1.0f,1.0f,AnimationCurve.Constant(0,1,1),1f),
            new VibrationWavePreset(0.2f,1f,0f,0.5f,AnimationCurve.EaseInOut(0,0,1,1),1f),
            new VibrationWavePreset(0f,1f,0f,1f,AnimationCurve.EaseInOut(0,0,1,1),0.2f),
            new VibrationWavePreset(0f,1f,0f,1f,AnimationCurve.EaseInOut(0,0,1,1),1.0f),
            new VibrationWavePreset(0f,0f,0f,1f,AnimationCurve.EaseInOut(0,0,1,1),1f),
            new VibrationWavePreset(1f,0f,1f,0f,AnimationCurve.EaseInOut(0,0,1,1),1f),
            new VibrationWavePreset(0f,0.5f,0f,0f,AnimationCurve.EaseInOut(0,0,1,1),0.2f),
        };

        /// <summary>
        /// Each entry sets both triggers. Clicky entries resist over section positions 0 to 80 at
        /// force 255. BothHarder applies continuous force 255 from position 112. The three rumbling
        /// entries start at 112 with equal begin, middle and end forces of 80, 127 and 255, while
        /// frequency goes 160, 112 and 32. In LeftClicky and RightClicky the trigger without clicks
        /// is NoResistance, with its Section filled in at Force 0.
        /// </summary>
        public static DualSenseGamepadState[] DualsenseGamepadPresets = new DualSenseGamepadState[]
        {
            //None
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.NoResistance
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.NoResistance
                },
            },
            //NoRumbling
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 0,
                        KeepEffect = true,
                        BeginForce = 0,
                        MiddleForce = 0,
                        EndForce = 0,
                        Frequency = 0
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 0,
                        KeepEffect = true,
                        BeginForce = 0,
                        MiddleForce = 0,
                        EndForce = 0,
                        Frequency = 0
                    }
                },
            },

            //LeftClicky
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Section,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 255,
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.NoResistance,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 0,
                    }
                },
            },

            //Rightクリッキー
            new DualSenseGamepadState()
            {
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Section,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 255,
                    }
                },
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.NoResistance,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 0,
                    }
                },
            },

            //BothClicky
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Section,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 255,
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Section,
                    Section = new SectionParamState()
                    {
                        StartPosition = 0,
                        EndPosition = 80,
                        Force = 255,
                    }
                },
            },


            //BothHarder
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Continuous,
                    Continuous = new ContinuousParamState()
                    {
                        StartPosition = 112,
                        Force = 255,
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Continuous,
                    Continuous = new ContinuousParamState()
                    {
                        StartPosition = 112,
                        Force = 255,
                    }
                },
            },

            //BothSoftRumbling
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 80,
                        MiddleForce = 80,
                        EndForce = 80,
                        Frequency = 160
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 80,
                        MiddleForce = 80,
                        EndForce = 80,
                        Frequency = 160
                    }
                },
            },

            //BothMidRumbling

            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 127,
                        MiddleForce = 127,
                        EndForce = 127,
                        Frequency = 112
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 127,
                        MiddleForce = 127,
                        EndForce = 127,
                        Frequency = 112
                    }
                },
            },

            //BothHardRumbling
            new DualSenseGamepadState()
            {
                LeftTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 255,
                        MiddleForce = 255,
                        EndForce = 255,
                        Frequency = 32
                    }
                },
                RightTrigger = new DualSenseTriggerState()
                {
                    EffectType = DualSenseTriggerEffectType.Effect,
                    EffectEx = new EffectExparamState()
                    {
                        StartPosition = 112,
                        KeepEffect = true,
                        BeginForce = 255,
                        MiddleForce = 255,
                        EndForce = 255,
                        Frequency = 32
                    }
                },
            },
        };

        //デバイスごとのボタンのパスを保持
        public static Dictionary<InputDevice, List<string>> InputDevicePath = new Dictionary<InputDevice, List<string>>
{
{InputDevice.Keyboard, new List<string> { "keyboard", "mouse" } },
{InputDevice.Xbox,  new List<string> { "gamepad" } },
{InputDevice.PS, new List<string> { "gamepad" } },
{InputDevice.Switch, new List<string> { "switch" } },
{InputDevice.SwitchPro, new List<string> { "switch" } },
{InputDevice.Stadia, new List<string>{"stadia" } },
{InputDevice.Gamepad, new List<string> { "gamepad" } },
};
        /// <summary>
        /// Each member has a list in InputDevicePath above. Xbox, PS and Gamepad share "gamepad",
        /// and Switch and SwitchPro share "switch", so the path lists alone cannot tell those
        /// devices apart.
        /// </summary>
        public enum InputDevice
        {
            Keyboard,
            Xbox,
            PS,
            Switch,
            SwitchPro,
            Stadia,
            Gamepad
        }

        /// <summary>
        /// Keyboard has no entry, so the indexer throws KeyNotFoundException for it, and
        /// TryGetValue or a prior device check is needed. Stadia's pad is named "hat" rather than
        /// "dpad".
        /// </summary>
        public static Dictionary<InputDevice, string> DeviceDPadName = new Dictionary<InputDevice, string> { { InputDevice.Xbox, "dpad" }, { InputDevice.PS, "dpad" }, { InputDevice.Switch, "dpad" }, { InputDevice.SwitchPro, "dpad" }, { InputDevice.Stadia, "hat" }, { InputDevice.Gamepad, "dpad" } };

    }



}
