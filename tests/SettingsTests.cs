/*
 * Drives the settings, keyboard and gamepad rebinding, and save-deletion menus of a booted game,
 * building each menu with Make and wiring its private references with Set. Values are changed
 * through the menus' own methods. The tests then wait for saves, reset the engine loop and boot
 * again, so that the assertions read what was reloaded from disk rather than live state. Rebind
 * and KeyOf are shared by both rebinding tests: Rebind starts a binding and presses a control, and
 * KeyOf reads back what the InputDeviceManager holds for an action and device.
 */
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;
using static SelveRa.EvbeLia.Tests.MenuTests;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J9 settings menus, rebinding and save-data deletion (builders in MenuTests).</summary>
    public class SettingsTests : GameTest
    {
        [Fact]
        public void SettingsMenusApplyTheirValuesAndKeepThemInTheGeneralSave()
        {
            Boot();
            SettingsMenu settings = Make<SettingsMenu>("Settings");
            AudioMenu audio = Make<AudioMenu>("Audio", m => Set(m, "_optionsMenu", settings));
            VideoMenu video = Make<VideoMenu>("Video", m => Set(m, "_optionsMenu", settings));
            LanguageMenu language = Make<LanguageMenu>("Language", m => Set(m, "_optionsMenu", settings));
            Set(settings, "_audioMenu", audio);
            Set(settings, "_videoMenu", video);
            Set(settings, "_languageMenu", language);
            Slider master = Field<Slider>(audio, "_masterVolumeSlider");
            // Setting Slider.value raises onValueChanged, so these listeners let the test move a
            // slider and have the menu's handler run, as a drag would.
            master.onValueChanged.AddListener(_ => audio.ChangeMasterVolume(master));
            Slider gamma = Field<Slider>(video, "_gammaSlider");
            gamma.onValueChanged.AddListener(_ => video.ChangeBrightness(gamma));
            settings.ShowMenu();

            Open(settings, settings.GoToAudioMenu, audio);
            master.value = 0.3f;
            RunFrames(1);
            // The FMOD master bus is read back after a frame, so this checks that the volume
            // reached the audio system, not only the menu.
            FMODUnity.RuntimeManager.GetBus("bus:/Master").getVolume(out float live);
            Assert.Equal(0.3f, live);
            Open(audio, audio.BackToOptions, settings);

            Open(settings, settings.GoToVideoMenu, video);
            ResolutionMenu resolution = Make<ResolutionMenu>("Resolution");
            UIButtonMenuResolution hd = Make<UIButtonMenuResolution>("1600x900", b => b.Resolution = new Vector2(1600, 900));
            Set(resolution, "_resolutionButtons", new System.Collections.Generic.List<UIButtonMenuResolution> { hd });
            Set(video, "_resolutionMenu", resolution);
            video.GoToResolutionMenu();
            RunFrames(90);
            resolution.SetResolution(hd);
            Assert.Equal(1600, Screen.width);
            // Waits up to 300 frames for the resolution menu to close and the video menu to become
            // interactable before its toggles are used.
            RunUntil(() => !Shown(resolution) && Field<bool>(video, "_interactable"), 300);
            // The starting values are kept so the checks can expect their inverse. For example,
            // vsync false before the toggle means on after it, so vSyncCount 1 and save.VSync
            // true.
            bool grain = GameManager.Instance.GetGrainSettings(), vsync = GameManager.Instance.GetVSyncSettings();
            video.ChangeGrainSetting();
            video.ChangeVSyncSetting();
            // Speedrun is toggled once and later asserted true, so it is taken to start off on a
            // fresh boot.
            video.ChangeSpeedrunSetting();
            Assert.Equal(vsync ? 0 : 1, QualitySettings.vSyncCount);
            gamma.value = 0.8f;
            Open(video, video.BackToOptions, settings);

            Open(settings, settings.GoToLanguageMenu, language);
            language.ChangeLanguage((int)SettingsStatus.Language.de);
            WaitForSaves();

            // A second boot reloads everything from the saves written above; each assertion below
            // holds only if the value was persisted.
            EngineLoop.Reset();
            Boot();
            GeneralSave save = Object.FindObjectOfType<FileManagement>().GeneralSaveData;
            Assert.Equal(0.3f, save.MasterVolume);
            Assert.Equal(!grain, save.GrainEffect);
            Assert.Equal(!vsync, save.VSync);
            Assert.True(save.SpeedrunSetting);
            Assert.Equal(0.8f, save.GammaValue);
            Assert.Equal(SettingsStatus.Language.de, GameManager.Instance.CurrentLanguage);
            FMODUnity.RuntimeManager.GetBus("bus:/Master").getVolume(out live);
            Assert.Equal(0.3f, live);
        }

        [Fact]
        public void RebindingToATakenKeySwapsTheKeysAndTheSecretFreeKeyIsRefused()
        {
            Boot();
            ActionButtonImage jump = Make<ActionButtonImage>("Jump", b => b.Action = InputStatus.InputActions.JUMP);
            ActionButtonImage activate = Make<ActionButtonImage>("Activate", b => b.Action = InputStatus.InputActions.ACTIVATE);
            KeyboardMenu menu = Make<KeyboardMenu>("Keyboard", m => Set(m, "_actionButtonImages",
                new System.Collections.Generic.List<ActionButtonImage> { jump, activate }));
            menu.ShowMenu();
            RunFrames(2);
            Button jumpButton = jump.gameObject.AddComponent<Button>();

            // Jump starts on space and Activate on E. Binding Jump to the taken E swaps them, so
            // Activate ends on space.
            Rebind(() => menu.StartNewBinding(jump), jumpButton, "<Keyboard>/e");
            Assert.Equal("<Keyboard>/e", KeyOf(InputStatus.InputActions.JUMP));
            Assert.Equal("<Keyboard>/space", KeyOf(InputStatus.InputActions.ACTIVATE));
            WaitForSaves();
            // Both actions changed by the swap are recorded in the saved binding list.
            Assert.Equal(2, GameManager.Instance.GetInputBinding().Count);

            GameObject secret = Field<GameObject>(menu, "_secretScreen");
            // The screen is hidden first, so activeSelf afterwards proves that the refused key
            // turned it on.
            secret.SetActive(false);
            // X is refused while the free button is locked; Jump keeps E.
            Rebind(() => menu.StartNewBinding(jump), jumpButton, "<Keyboard>/x");
            Assert.True(secret.activeSelf);
            Assert.Equal("<Keyboard>/e", KeyOf(InputStatus.InputActions.JUMP));

            GameManager.Instance.UnlockFreeButton();
            // Once unlocked, X is accepted. The FREE action, which held X, takes Jump's old E by
            // the same swap rule.
            Rebind(() => menu.StartNewBinding(jump), jumpButton, "<Keyboard>/x");
            Assert.Equal("<Keyboard>/x", KeyOf(InputStatus.InputActions.JUMP));
            Assert.Equal("<Keyboard>/e", KeyOf(InputStatus.InputActions.FREE));
        }

        [Fact]
        public void GamepadRebindingSwapsButtonsAndRefusesTheSecretFreeButton()
        {
            Boot();
            // Adds a virtual pad with that layout; marking it as last used makes the current
            // device Xbox, so the gamepad menu rebinds pad paths.
            InputSystem.AddDevice<Gamepad>("XInputControllerWindows");
            RunFrames(2);
            InputDeviceManager.Instance.LastInputDeviceUsed(Gamepad.current);   // the pad was used last
            Assert.Equal(InputStatus.InputDevice.Xbox, InputDeviceManager.Instance.CurrentInputDevice);
            ActionButtonImage jump = Make<ActionButtonImage>("Jump", b => b.Action = InputStatus.InputActions.JUMP);
            ActionButtonImage activate = Make<ActionButtonImage>("Activate", b => b.Action = InputStatus.InputActions.ACTIVATE);
            GamepadMenu menu = Make<GamepadMenu>("Gamepad", m => Set(m, "_actionButtonImages",
                new System.Collections.Generic.List<ActionButtonImage> { jump, activate }));
            menu.ShowMenu();
            RunFrames(2);
            Button jumpButton = jump.gameObject.AddComponent<Button>();

            // Jump had buttonSouth and Activate buttonNorth; rebinding Jump to buttonNorth swaps
            // the two.
            Rebind(() => menu.StartNewBinding(jump), jumpButton, "<Gamepad>/buttonNorth");
            Assert.Equal("<Gamepad>/buttonNorth", KeyOf(InputStatus.InputActions.JUMP, InputStatus.InputDevice.Gamepad));
            Assert.Equal("<Gamepad>/buttonSouth", KeyOf(InputStatus.InputActions.ACTIVATE, InputStatus.InputDevice.Gamepad));

            GameObject secret = Field<GameObject>(menu, "_secretScreen");
            secret.SetActive(false);
            // Left shoulder is the secret free button here; with no unlock in this test, it must
            // be refused.
            Rebind(() => menu.StartNewBinding(jump), jumpButton, "<Gamepad>/leftShoulder");
            Assert.True(secret.activeSelf);
            Assert.Equal("<Gamepad>/buttonNorth", KeyOf(InputStatus.InputActions.JUMP, InputStatus.InputDevice.Gamepad));
        }

        [Fact]
        public void DeletingSaveDataClearsProgressAndBindingsButKeepsTheSettings()
        {
            Boot();
            GameManager game = GameManager.Instance;
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            // Progress, settings and a binding are all changed first, so the reboot can show which
            // of them the deletion clears and which it keeps.
            files.CreateCampaignFile(true);
            game.ChangeLanguage(SettingsStatus.Language.fr);
            game.ChangeAudioSettings(0.4f, 0.5f, 0.6f);
            game.UnlockLog(3);
            game.UnlockFreeButton();
            InputDeviceManager.Instance.BindNewKeyToAction(InputStatus.InputActions.JUMP, InputStatus.InputDevice.Keyboard, "<Keyboard>/k");
            game.SaveKeyBinding();

            SettingsMenu settings = Make<SettingsMenu>("Settings");
            ConfirmMenu confirm = Make<ConfirmMenu>("Confirm");
            Set(settings, "_confirmMenu", confirm);
            settings.ShowMenu();
            RunFrames(2);
            settings.DeleteSaveDataFileData();
            // The frames let the confirm menu appear before SetYes.
            RunFrames(120);
            confirm.SetYes();
            // After the first yes the campaign file still exists, so a second confirmation is
            // needed to delete it.
            Assert.True(game.HasCampaignFile());
            RunFrames(120);
            confirm.SetYes();
            RunUntil(() => !Shown(confirm), 300);
            WaitForSaves();

            EngineLoop.Reset();
            Boot();
            game = GameManager.Instance;
            // Progress goes: the campaign file, unlocked logs, the free button and custom
            // bindings. Language and audio survive, with 0.6 being the third ChangeAudioSettings
            // argument.
            Assert.False(game.HasCampaignFile());
            Assert.False(File.Exists(Path.Combine(SaveFolder, "CampaignSave.save")));
            Assert.Equal(0, game.GetUnlockedLogs());
            Assert.False(game.IsFreeButtonUnlocked());
            Assert.Empty(game.GetInputBinding());
            Assert.Equal(SettingsStatus.Language.fr, game.CurrentLanguage);
            Assert.Equal(0.6f, game.GetVFXVolume());
        }

        /// <summary>Clicks an action's button (its OnClick starts the rebinding) and presses `control`.</summary>
        static void Rebind(System.Action startNewBinding, Button button, string control)
        {
            // The button is selected first, as a click would leave it, and then the binding
            // starts.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
            startNewBinding();
            // Two frames after the press let the rebinding pick the control up; two after the
            // release end the press before the next step.
            InputSystem.Press(control);
            RunFrames(2);
            InputSystem.Release(control);
            RunFrames(2);
        }

        static string KeyOf(InputStatus.InputActions action, InputStatus.InputDevice device = InputStatus.InputDevice.Keyboard)
        {
            // effectivePath is the override path if one was set and otherwise the default, so it
            // shows the control actually in use after a rebind.
            InputDeviceManager.Instance.GetKeyBinding(action, device, out InputBinding binding, out _);
            return binding.effectivePath;
        }
    }
}
