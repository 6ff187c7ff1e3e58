using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J30: input device detection and announcement, saved bindings, rumble.</summary>
    public class InputDeviceTests : GameTest
    {
        private class Announcements : MMEventListener<GameEvents.InputDeviceChange>
        {
            public readonly List<InputDevice> Devices = new List<InputDevice>();
            public Announcements() { this.MMEventStartListening<GameEvents.InputDeviceChange>(); }
            public void OnMMEvent(GameEvents.InputDeviceChange e) => Devices.Add(e.NewInputDevice);
        }

        static Gamepad PlugPad(string name)
        {
            var pad = new Gamepad(name);
            InputSystem.AddDevice(pad);
            InputDeviceManager.Instance.LastInputDeviceUsed(pad);
            return pad;
        }

        [Fact]
        public void APluggedPadIsAnnouncedAndItsRemovalFallsBackToTheKeyboard()
        {
            var heard = new Announcements();
            Boot();
            RunFrames(1);
            Assert.Equal(new InputDevice[] { null }, heard.Devices);
            Assert.Equal(InputStatus.InputType.Keyboard, InputDeviceManager.Instance.CurrentInputType);

            var pad = new Gamepad("DualSenseGamepadHID");
            InputSystem.AddDevice(pad);
            Assert.Same(pad, heard.Devices.Last());
            Assert.Equal(InputStatus.InputType.Gamepad, InputDeviceManager.Instance.CurrentInputType);
            InputDeviceManager.Instance.LastInputDeviceUsed(pad);
            Assert.Equal(InputStatus.InputDevice.PS, InputDeviceManager.Instance.CurrentInputDevice);

            InputSystem.RemoveDevice(pad);
            Assert.Null(heard.Devices.Last());
            Assert.Equal(InputStatus.InputType.Keyboard, InputDeviceManager.Instance.CurrentInputType);
            heard.MMEventStopListening<GameEvents.InputDeviceChange>();
        }

        [Fact]
        public void DeviceFamiliesComeFromTheNameInListOrder()
        {
            Boot();
            var expected = new Dictionary<string, InputStatus.InputDevice>
            {
                ["Mouse"] = InputStatus.InputDevice.Keyboard,
                ["XInputControllerWindows"] = InputStatus.InputDevice.Xbox,
                ["DualShock4GamepadHID"] = InputStatus.InputDevice.PS,
                ["Switch Pro Controller"] = InputStatus.InputDevice.SwitchPro,
                ["NintendoSwitchJoyCon"] = InputStatus.InputDevice.Switch,
                ["Stadia Controller rev. A"] = InputStatus.InputDevice.Stadia,
                ["GenericHIDPad"] = InputStatus.InputDevice.Gamepad,
            };
            foreach (var pair in expected)
                Assert.Equal(pair.Value, InputDeviceManager.Instance.GetInputDeviceFromHWDevice(new InputDevice(pair.Key, "HID")));

            // A Stadia pad is no Gamepad to the Input System, yet it is announced as one.
            var heard = new Announcements();
            var stadia = new InputDevice("Stadia Controller rev. A", "HID");
            InputSystem.AddDevice(stadia);
            Assert.Same(stadia, heard.Devices.Last());
            Assert.Equal(InputStatus.InputType.Gamepad, InputDeviceManager.Instance.CurrentInputType);
            heard.MMEventStopListening<GameEvents.InputDeviceChange>();
        }

        [Fact]
        public void SwitchProAndStadiaPadsShowTheirJumpButtonAndJumpWithIt()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            Character player = Play();
            var prompt = new GameObject("JumpPrompt").AddComponent<ActionButtonImage>();
            prompt.Action = InputStatus.InputActions.JUMP;
            MenuTests.FillScene(prompt);
            Field<UnityEngine.UI.Image>(prompt, "_buttonImage").sprite = Sprite.CreatePlaceholder("blank");
            var pads = new (InputDevice pad, string jump, InputStatus.InputDevice family)[]
            {
                (new Gamepad("Switch Pro Controller", "SwitchProControllerHID"), "buttonSouth", InputStatus.InputDevice.SwitchPro),
                (new Joystick("Stadia Controller rev. A", "HID::Google LLC Stadia Controller rev. A", 20, "z", "rz"), "trigger", InputStatus.InputDevice.Stadia),
            };
            foreach (var (pad, jump, family) in pads)
            {
                InputSystem.AddDevice(pad);
                RunFrames(30);   // the time between jumps
                InputSystem.Press(pad.path + "/" + jump);
                RunUntil(() => player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping, 10);
                Assert.Equal(family, InputDeviceManager.Instance.CurrentInputDevice);
                prompt.SetImage();
                Assert.Equal(jump, Field<string>(prompt, "_buttonName"));
                Assert.Equal("", Field<TMPro.TextMeshProUGUI>(prompt, "_buttonUIText").text);
                InputSystem.Release(pad.path + "/" + jump);
                RunUntil(() => player.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle, 120);
                InputSystem.RemoveDevice(pad);
            }
            Assert.Equal("_xboxA", Field<UnityEngine.UI.Image>(prompt, "_buttonImage").sprite.name);   // Stadia draws with the Xbox art
        }

        [Fact]
        public void ASavedBindingOverrideIsAppliedOnTheNextBoot()
        {
            Boot();
            RunFrames(2);
            InputActionMap map = InputDeviceManager.Instance.CharacterInputAction.asset.FindActionMap("Player");
            int jump = map.bindings.ToList().FindIndex(b => b.path == "<Keyboard>/space");
            System.Guid id = map.bindings[jump].id;
            map.ApplyBindingOverride(jump, new InputBinding { overridePath = "<Keyboard>/w" });
            GameManager.Instance.SaveKeyBinding();
            Assert.Equal("<Keyboard>/w", Assert.Single(GameManager.Instance.GetInputBinding())
                .Value);
            WaitForSaves();

            EngineLoop.Reset();
            Boot();
            RunFrames(2);
            map = InputDeviceManager.Instance.CharacterInputAction.asset.FindActionMap("Player");
            InputBinding applied = map.bindings.Single(b => b.id == id);
            Assert.Equal("<Keyboard>/w", applied.overridePath);
            Assert.Equal(1, map.bindings.Count(b => !string.IsNullOrEmpty(b.overridePath)));
        }

        [Fact]
        public void TheCameraReachingADeviceFxZoneStartsItsEffectUntilItLeaves()
        {
            Boot();
            GameObject zone = new GameObject("DeviceFXZone");
            zone.transform.position = new Vector3(50f, 0f, 0f);
            zone.AddComponent<BoxCollider2D>().size = new Vector2(10f, 10f);
            zone.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            DeviceFXTrigger trigger = zone.AddComponent<DeviceFXTrigger>();
            RunFrames(2);
            Assert.False(Field<bool>(trigger, "_effectEnabled"));

            Camera.main.transform.position = new Vector3(50f, 0f, -10f);
            RunFrames(2);
            Assert.True(Field<bool>(trigger, "_effectEnabled"));
            Camera.main.transform.position = new Vector3(0f, 0f, -10f);
            RunFrames(2);
            Assert.False(Field<bool>(trigger, "_effectEnabled"));
        }

        [Fact]
        public void RumblePresetsFollowPriorityAndTheVibrationSetting()
        {
            Boot();
            Gamepad pad = PlugPad("XInputControllerWindows");
            DeviceFXManager fx = InputDeviceManager.Instance.DeviceFXManager;

            fx.StartVibrationPulse(InputStatus.VibrationPulseType.HighImpact, InputStatus.VibrationPriority.Mid);
            Assert.Equal((0.7f, 0.7f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
            fx.StartVibrationPulse(InputStatus.VibrationPulseType.TinyImpact, InputStatus.VibrationPriority.Low);
            Assert.Equal(0.7f, pad.lowFrequencyMotorSpeed);
            RunFrames(30);
            Assert.Equal(0f, pad.lowFrequencyMotorSpeed);
            fx.StartVibrationPulse(InputStatus.VibrationPulseType.TinyGrossImpact, InputStatus.VibrationPriority.Low, 0.5f);
            Assert.Equal((0.25f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
            fx.ResetVibration();

            fx.StartVibrationWave(InputStatus.VibrationWaveType.ConstantHigh, InputStatus.VibrationPriority.High);
            RunFrames(3);
            Assert.Equal(1f, pad.lowFrequencyMotorSpeed);
            InputDeviceManager.Instance.LastInputDeviceUsed(Keyboard.current);
            Assert.Equal(0f, pad.lowFrequencyMotorSpeed);

            InputDeviceManager.Instance.LastInputDeviceUsed(pad);
            GameManager.Instance.ChangeVibrationSettings(false);
            fx.SetSimpleVibration(0.3f, 0.3f);
            Assert.Equal(0f, pad.lowFrequencyMotorSpeed);
            WaitForSaves();
        }

        [Fact]
        public void PausingTheGameStopsTheRumbleAndResumingRestoresIt()
        {
            Boot();
            Gamepad pad = PlugPad("XInputControllerWindows");
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(0.4f, 0.6f);

            TogglePause(GameStatus.GameStates.Pause);
            Assert.Equal((0f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));

            RunFrames(60);
            TogglePause(GameStatus.GameStates.Play);
            Assert.Equal((0.4f, 0.6f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
        }

        [Fact]
        public void APausedWaveLeavesTheMotorsOffAndAFinishedWaveIsNotResumed()
        {
            Boot();
            Gamepad pad = PlugPad("XInputControllerWindows");
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantHigh, InputStatus.VibrationPriority.High, 2f);
            RunFrames(3);
            Assert.Equal(1f, pad.lowFrequencyMotorSpeed);

            TogglePause(GameStatus.GameStates.Pause);
            RunFrames(60);
            Assert.Equal((0f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
            TogglePause(GameStatus.GameStates.Play);
            RunFrames(3);
            Assert.Equal(1f, pad.lowFrequencyMotorSpeed);

            RunFrames(150);
            Assert.Equal(0f, pad.lowFrequencyMotorSpeed);
            TogglePause(GameStatus.GameStates.Pause);
            RunFrames(60);
            TogglePause(GameStatus.GameStates.Play);
            Assert.Equal((0f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
        }

        /// <summary>Presses the pad's start button until the game reaches the state, as pausing or resuming does.</summary>
        static void TogglePause(GameStatus.GameStates state)
        {
            InputSystem.Press("<Gamepad>/start");
            RunUntil(() => GameManager.Instance.GameState.CurrentState == state, 5);
            InputSystem.Release("<Gamepad>/start");
        }
    }
}
