/*
 * Boots the game twice against one save folder to check that the general save file is written on
 * the first start, read back on the second, and ignored when its version does not match. A further
 * test drives the splash screen into the main menu scene. Each reboot calls EngineLoop.Reset
 * before Boot, and WaitForSaves comes before each reset so the file is on disk when the next boot
 * reads it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J1 boot and save files, J2 splash screen to main menu (the host's start).</summary>
    public class BootTests : GameTest
    {
        [Fact]
        public void FirstBootWritesDefaultsAndSecondBootReadsThemBack()
        {
            Boot();
            Assert.True(Logged("No general file found."));
            Assert.Equal(GameStatus.GameStates.MainMenu, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(SettingsStatus.Language.en, GameManager.Instance.CurrentLanguage);
            GameManager.Instance.ChangeLanguage(SettingsStatus.Language.it);
            WaitForSaves();
            // The file is checked only after WaitForSaves, so any pending write of the changed
            // language has finished.
            Assert.True(File.Exists(Path.Combine(SaveFolder, "GeneralSave.save")));

            EngineLoop.Reset();
            Boot();
            // On the second boot the general file is found, but no campaign file was ever written,
            // so that message still appears.
            Assert.False(Logged("No general file found."));
            Assert.True(Logged("No campaign file found."));
            Assert.Equal(SettingsStatus.Language.it, GameManager.Instance.CurrentLanguage);
        }

        [Fact]
        public void SplashHandsOverToTheMainMenuScenes()
        {
            Boot();
            GameManager firstManager = GameManager.Instance;
            new GameObject("Splash").AddComponent<SplashScreenScript>().LoadMainMenu();
            // Waits up to 120 frames for a GameManager instance other than the first one and for
            // the MainMenu scene to be loaded.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance != firstManager
                && SceneManager.GetSceneByName("MainMenu").isLoaded, 120);
            Assert.Equal(GameStatus.GameStates.MainMenu, GameManager.Instance.GameState.CurrentState);
            Assert.Contains("MainMenu", SceneLevelManager.Instance.GetActiveScenes());
        }

        [Fact]
        public void WrongVersionGeneralFileCountsAsMissing()
        {
            Boot();
            WaitForSaves();
            var files = Object.FindObjectOfType<FileManagement>();
            // The version is changed in memory before the next save, so the written file carries
            // it and the reboot falls back to the English default.
            files.GeneralSaveData.FileVersion = "0.0.0";
            GameManager.Instance.ChangeLanguage(SettingsStatus.Language.de);
            WaitForSaves();

            EngineLoop.Reset();
            Boot();
            Assert.Equal(SettingsStatus.Language.en, GameManager.Instance.CurrentLanguage);
        }
    }
}
