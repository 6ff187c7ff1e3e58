using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// J3 main menu, J4 level setup and scene streaming, J5 checkpoints, J6 death and restart,
    /// J7 spawn points, J14 level end (the player prefab, the game's own level flow).
    /// </summary>
    public class CampaignTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public CampaignTests(ITestOutputHelper o) { _out = o; }
        void DumpLogs() { lock (Debug.Logs) foreach (var l in Debug.Logs) _out.WriteLine(l); }

        [Fact]
        public void NewGameFromTheMainMenuStartsTheCampaignAtLevelOne()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
            MainMenu menu = BuildMainMenu(out Button continueButton);
            RunUntil(() => MenuOpen(menu), 400);
            Assert.False(continueButton.interactable);

            menu.NewAventure();
            try { RunUntil(PlayerInControl, 600); } finally { DumpLogs(); }
            WaitForSaves();
            FileManagement files = Object.FindObjectOfType<FileManagement>();
            files.LoadCampaignFile();
            Assert.Equal(1, files.CampaignSaveData.ActualLevel);
            Assert.True(files.CampaignSaveData.Valid);
            Assert.Equal(0, files.CampaignSaveData.Statistics.Deaths);
            Assert.False(File.Exists(Path.Combine(SaveFolder, "LevelSave.save")));
            Assert.True(GameManager.Instance.IsLevelUnlocked(1));
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(1, LevelManager.Instance.ActualLevel);
            Assert.Contains("LV0A", SceneLevelManager.Instance.GetActiveScenes());
        }

        // ------------------------------------------------------------------ builders

        static readonly MethodInfo FinishPrefab = typeof(Prefabs).GetMethod("Finish", BindingFlags.Static | BindingFlags.NonPublic);

        static void Set(object target, string field, object value) => Host.MasterScene.Set(target, field, value);

        static bool PlayerInControl()
        {
            GameObject player = LevelManager.Instance.PlayerInstance;
            return player.activeSelf && player.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal
                && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play;
        }

        static bool MenuOpen(Menu menu) => ((GameObject)typeof(Menu).GetField("_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).activeSelf
            && !(bool)typeof(Menu).GetField("_justOpened", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);

        /// <summary>The main menu scene's menu, with its buttons, confirm popup and levels menu.</summary>
        static MainMenu BuildMainMenu(out Button continueButton)
        {
            GameObject root = new GameObject("MainMenu");
            root.SetActive(false);
            MainMenu menu = root.AddComponent<MainMenu>();
            continueButton = new GameObject("Continue").AddComponent<Button>();
            continueButton.transform.SetParent(root.transform, false);
            Button newGame = new GameObject("NewGame").AddComponent<Button>();
            newGame.transform.SetParent(root.transform, false);
            Set(menu, "_firstSelection", continueButton);
            Set(menu, "_continueButton", continueButton);
            Set(menu, "_secondSelection", newGame);
            Set(menu, "_newCampaignButton", newGame);
            FinishPrefab.Invoke(null, new object[] { root });
            ((GameObject)typeof(Menu).GetField("_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).SetActive(false);
            root.SetActive(true);
            return menu;
        }
    }
}
