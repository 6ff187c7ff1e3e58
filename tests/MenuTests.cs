/*
 * These tests check the pause, statistics, credits, localisation and log menus. Each boots the
 * game, drives it with simulated keyboard and mouse input, runs frames, then checks the game
 * state, the time scale and which menu panels are active. A menu the test needs but the scene
 * lacks is built with Make, which gives it a "Panel" child as its _menu, fills unset serialized
 * fields through FillScene, and wires it with Set before waking it. Shown reads that panel's
 * activeSelf. Open and OpenPause wait for a menu to leave its just-opened phase before acting on
 * it. StartPlaying and StartLevelWithSeven are the two ways into play: level 2 switched to Play
 * with no player, or level 1 started through Play with the player prefab.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J8 pause, J10 localisation, J11 logs, J12 statistics, J13 credits (J9 in SettingsTests); the menu builders.</summary>
    public class MenuTests : GameTest
    {
        // ------------------------------------------------------------------ J8 pause

        [Fact]
        public void EscapeOnTheKeyboardPausesTheGameAndContinueResumesIt()
        {
            // After two frames of a held Escape the state is Pause, time is frozen at scale 0 and
            // the pause panel is active.
            Boot();
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            StartPlaying();

            InputSystem.Press("<Keyboard>/escape");
            RunFrames(2);
            Assert.Equal(GameStatus.GameStates.Pause, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown(pause));

            InputSystem.Release("<Keyboard>/escape");
            RunFrames(2);
            // Escape is released and frames run before Continue, so only the call resumes the
            // game. Continue restores Play and a time scale of 1 at once, but the panel needs up
            // to 120 more frames to hide.
            pause.Continue();
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(1f, Time.timeScale);
            RunUntil(() => !Shown(pause), 120);
        }

        [Fact]
        public void PauseMenuMainMenuSavesTheRunAndLeavesThePause()
        {
            // The two kills exist only in the run until the menu exit saves them. Reading them
            // back after a reset and a fresh Boot shows they reached the general save.
            Boot();
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            StartPlaying();
            LevelManager.Instance.AddKillsStats(2);
            InputSystem.Press("<Keyboard>/escape");
            // GoToMainMenu is called only after IsJustOpened clears, the same wait that Open and
            // OpenPause use.
            RunUntil(() => Shown(pause) && !pause.IsJustOpened(), 60);

            pause.GoToMainMenu();
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.MainMenu, 300);
            Assert.Equal(1f, Time.timeScale);
            RunUntil(() => !Shown(pause), 120);
            // The pending saves must finish before EngineLoop.Reset, or the fresh Boot would read
            // a save without the kills.
            WaitForSaves();

            EngineLoop.Reset();
            Boot();
            var stats = new GeneralSave.GameStatistics();
            GameManager.Instance.GetGeneralStats(ref stats);
            Assert.Equal(2, stats.Kills);
        }

        [Fact]
        public void PauseSubmenusKeepTheGamePausedAndComeBackToThePauseMenu()
        {
            // Settings, logs and confirm are built here and set into the pause menu's private
            // fields. The settings menu's _mainMenu points back at the pause menu, so its Return
            // comes back there.
            Boot();
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            SettingsMenu settings = Make<SettingsMenu>("Settings", m => Set(m, "_mainMenu", pause));
            Menu logs = Make<Menu>("Logs");
            ConfirmMenu confirm = Make<ConfirmMenu>("Confirm");
            Set(pause, "_settingsMenu", settings);
            Set(pause, "_logsMenu", logs);
            Set(pause, "_confirmMenu", confirm);
            StartPlaying();
            InputSystem.Press("<Keyboard>/escape");
            RunUntil(() => Shown(pause) && !pause.IsJustOpened(), 60);
            InputSystem.Release("<Keyboard>/escape");

            Open(pause, pause.GoToSettings, settings);
            InputSystem.Press("<Keyboard>/backspace");          // Return in the settings goes back
            RunUntil(() => Shown(pause) && !Shown(settings), 120);
            InputSystem.Release("<Keyboard>/backspace");
            // Leaving a submenu returns to the pause menu without resuming the game.
            Assert.Equal(GameStatus.GameStates.Pause, GameManager.Instance.GameState.CurrentState);

            Open(pause, pause.GoToLogs, logs);
            Assert.Equal(0f, Time.timeScale);

            // The logs menu goes back by hiding itself with the pause menu as its target. The test
            // then waits until pause is shown and logs is hidden.
            Open(logs, () => logs.HideMenuWithDelay(pause), pause);
            // RestartLevel asks first, so the confirm menu opens and the state stays Pause.
            pause.RestartLevel();
            RunUntil(() => Shown(confirm), 60);
            // The 120 frames give the confirm menu time past its opening before it is answered.
            RunFrames(120);
            confirm.SetNo();
            RunUntil(() => !Shown(confirm), 300);
            // Answering No closes only the confirm menu: the game stays paused with the pause menu
            // shown.
            Assert.Equal(GameStatus.GameStates.Pause, GameManager.Instance.GameState.CurrentState);
            Assert.True(Shown(pause));
        }

        [Fact]
        public void PauseMenuRestartsFromTheCheckpointAndAConfirmedRestartStartsTheLevelAgain()
        {
            Boot();
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            ConfirmMenu confirm = Make<ConfirmMenu>("Confirm");
            Set(pause, "_confirmMenu", confirm);
            Character seven = StartLevelWithSeven();
            Walk(20);
            Vector3 checkpoint = seven.transform.position;
            // Walking must have moved Seven clear of the level start at x 0, or a checkpoint
            // restart and a full restart would end at the same place.
            Assert.True(checkpoint.x > 0.3f);
            GameManager.Instance.SaveGame("checkpoint", "");       // as a SaveGameTrigger does
            Walk(20);
            // This kill comes after the checkpoint save, so a restart from the checkpoint must
            // drop it.
            LevelManager.Instance.AddKillsStats(1);

            OpenPause(pause);
            pause.RestartCheckpoint();
            // RestartCheckpoint sets Play at once, and the load follows within 300 frames.
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading, 300);
            seven = Restarted();
            // Positions are compared to 2 decimal places, since the respawn need not match the
            // saved float exactly.
            Assert.Equal(checkpoint.x, seven.transform.position.x, 2);
            Assert.Equal(0, LevelManager.Instance.TempStats.Kills);   // the run as saved
            Assert.False(Shown(pause));

            OpenPause(pause);
            pause.RestartLevel();
            // A full restart runs only after the confirm menu is past its opening and Yes is
            // chosen.
            RunUntil(() => Shown(confirm) && !confirm.IsJustOpened(), 120);
            confirm.SetYes();
            RunUntil(() => Object.FindObjectOfType<LoadingScreen>().IsShowingScreen, 120);
            seven = Restarted();
            Assert.Equal(0f, seven.transform.position.x, 2);           // back at the level's start
            // After the full restart Seven is back at x 0, and no level file is left for a later
            // checkpoint restart to use.
            Assert.False(GameManager.Instance.HasLevelFile());
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown(pause) || Shown(confirm));
        }

        static void Walk(int frames)
        {
            // Holds D for the given frames, then lets 10 more frames pass so Seven comes to rest
            // before its position is read.
            InputSystem.Press("<Keyboard>/d");
            RunFrames(frames);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(10);
        }

        static void OpenPause(PauseMenu pause)
        {
            // Opens the pause menu and waits until it takes input, with a 60-frame limit.
            InputSystem.Press("<Keyboard>/escape");
            RunUntil(() => Shown(pause) && !pause.IsJustOpened(), 60);
            InputSystem.Release("<Keyboard>/escape");
        }

        /// <summary>Runs until the restarted level is in Play with Seven in control again.</summary>
        static Character Restarted()
        {
            // The loading screen and the handover of control can take up to 900 frames.
            RunUntil(() => PlayerInControl() && !Object.FindObjectOfType<LoadingScreen>().IsShowingScreen, 900);
            return Player;
        }

        // ------------------------------------------------------------------ J12 statistics

        [Fact]
        public void PlayStatisticsGoToTheRunAndTheGeneralSaveAndTheMenuShowsThem()
        {
            Boot();
            StartPlaying();
            // The 60 frames give the run about one second of play time, which the 0.9 to 1.1 range
            // on TotalTime expects.
            RunFrames(60);
            LevelManager level = LevelManager.Instance;
            level.AddKillsStats(2);
            level.AddToreroJumpsStats(3);
            level.AddTotalDistanceStats(42.5f);
            Assert.Equal(2, level.TempStats.Kills);
            Assert.Equal(3, level.TempStats.ToreroJumps);
            Assert.InRange(level.TempStats.TotalTime, 0.9f, 1.1f);
            var stats = new GeneralSave.GameStatistics();
            // GetGeneralStats returns true and the same values as the run, so each Add call writes
            // to the run and to the general save.
            Assert.True(GameManager.Instance.GetGeneralStats(ref stats));
            Assert.Equal(2, stats.Kills);
            Assert.Equal(42.5f, stats.TotalDistance);
            Assert.Equal(level.TempStats.TotalTime, stats.TotalTime);

            StatisticsMenu menu = Make<StatisticsMenu>("Statistics", m =>
            {
                // With _buildOnStart off, the two progressive texts start building only when
                // ShowMenu runs, not when Make wakes the menu.
                Set(Field<TextUIElementV2Progressive>(m, "_generalText"), "_buildOnStart", false);
                Set(Field<TextUIElementV2Progressive>(m, "_campaignText"), "_buildOnStart", false);
            });
            menu.ShowMenu();
            TextUIElementV2Progressive general = Field<TextUIElementV2Progressive>(menu, "_generalText");
            RunFrames(2);
            Assert.Equal(TextUIElementV2Progressive.Status.Building, general.State);
            // While the state is Building, _originalText holds the whole text that is being
            // written out, so it can be checked before it appears.
            string shown = Field<string>(general, "_originalText");   // the text being written out
            Assert.Contains(UITextsManager.Instance.GetTextMenu("KILLS") + ": 2", shown);
            Assert.Contains(UITextsManager.Instance.GetTextMenu("TORERO_JUMPS") + ": 3", shown);
            // A distance of 42.5 is shown as "42m", with no decimals.
            Assert.Contains(UITextsManager.Instance.GetTextMenu("TOTAL_DISTANCE") + ": 42m", shown);
            // The time is formatted as hours:minutes:seconds, and about one second of play begins
            // with "00:00:0".
            Assert.Contains(UITextsManager.Instance.GetTextMenu("TOTAL_TIME") + ": 00:00:0", shown);
        }

        // ------------------------------------------------------------------ J13 credits

        [Fact]
        public void CreditsScrollThroughTheZonesAndFlickerAwayAndBackOnHeldButtons()
        {
            Boot();
            // The setup callback runs before the menu wakes, so the labels are created there and
            // passed out through these variables.
            TextMeshProUGUI name = null, role = null;
            CreditsMenu credits = Make<CreditsMenu>("Credits", m =>
            {
                RectTransform container = Field<RectTransform>(m, "_container");
                role = Make<TextMeshProUGUI>("Role");
                name = Make<TextMeshProUGUI>("Name");
                role.transform.SetParent(container, false);
                name.transform.SetParent(container, false);
                Set(m, "_roles", new System.Collections.Generic.List<TextMeshProUGUI> { role });
                Set(m, "_names", new System.Collections.Generic.List<TextMeshProUGUI> { name });
                // Both zones are 100 by 200 with a bottom pivot. The fade-in zone spans y 0 to 200
                // and the fade-out zone spans y 600 to 800.
                foreach (string zone in new[] { "_fadeInZone", "_fadeOutZone" })
                {
                    RectTransform z = Field<RectTransform>(m, zone);
                    z.sizeDelta = new Vector2(100f, 200f);
                    z.pivot = new Vector2(0.5f, 0f);
                    z.position = new Vector3(0f, zone == "_fadeInZone" ? 0f : 600f, 0f);
                }
                // At 100 units per second, the 60 frames below move the container about 100 units
                // up, into the fade-in zone.
                Set(m, "_velocity", 100f);
                Set(m, "_flickerDelay", 0.25f);
                Set(m, "_flickerTime", 0.25f);
            });
            credits.ShowMenu();
            RunFrames(60);                                   // the container rises 100 into the fade-in zone
            Assert.True(role.alpha > 0.9f && name.alpha > 0.9f);

            InputSystem.Press("<Mouse>/leftButton");         // EquipmentButton1 held: the names flicker out
            RunFrames(60);
            InputSystem.Release("<Mouse>/leftButton");
            RunFrames(5);
            // Holding the first button fades the names out while the roles stay visible.
            Assert.Equal(0f, name.alpha);
            Assert.True(role.alpha > 0.9f);

            InputSystem.Press("<Mouse>/rightButton");        // EquipmentButton2 held: they come back
            RunFrames(60);
            InputSystem.Release("<Mouse>/rightButton");
            RunFrames(5);
            Assert.True(name.alpha > 0.9f);

            // Scrolling stops once the container is past the fade-out zone. A role above y 800 is
            // past the zone's top edge (600 plus 200), where both texts have faded to almost
            // nothing.
            RunUntil(() => !Field<bool>(credits, "_activeScrolling"), 900);   // past the fade-out zone
            Assert.True(role.rectTransform.position.y > 800f);
            Assert.True(role.alpha < 0.1f && name.alpha < 0.1f);
        }

        [Fact]
        public void ClickingACreditsLinkOpensItsId()
        {
            Boot();
            TextMeshProUGUI text = null;
            HyperlinkText link = Make<HyperlinkText>("Link", h =>
            {
                text = h.GetComponent<TextMeshProUGUI>();
                text.rectTransform.sizeDelta = new Vector2(200f, 40f);
                text.text = "Music <link=\"https://example.org/music\">here</link>";
                Set(h, "pTextMeshPro", text);
            });
            // Application.OpenedURLs keeps every opened link id, so it is cleared first to make
            // the checks below exact.
            Application.OpenedURLs.Clear();
            Input.SetMousePosition(new Vector3(-90f, 0f, 0f));     // over "Music"
            link.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            // A click outside the link text opens nothing, and a click on it opens exactly its id.
            Assert.Empty(Application.OpenedURLs);
            Input.SetMousePosition(new Vector3(90f, 0f, 0f));      // over "here"
            link.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Assert.Equal(new[] { "https://example.org/music" }, Application.OpenedURLs);
        }

        // ------------------------------------------------------------------ J10 localisation

        [Fact]
        public void MenuTextFollowsTheLanguageWithItsFont()
        {
            Boot();
            // A blank font asset registered for Korean is enough to check that the label's font is
            // switched for that language.
            var korean = ScriptableObject.CreateInstance<TMP_FontAsset>();
            Set(UITextsManager.Instance, "_fontForLanguages", new System.Collections.Generic.List<UITextsManager.FontForLanguage>
                { new UITextsManager.FontForLanguage { Language = SettingsStatus.Language.kr, Font = korean } });
            TextMeshProUGUI label = Make<TextUIElementV2>("Settings label", t => t.SetKeyText(UIIdMenuTexts.Keys.SETTINGS)).GetComponent<TextMeshProUGUI>();
            Assert.Equal("Settings", label.text);

            // Changing the language rewrites a label that is already on screen with that
            // language's text for its key.
            GameManager.Instance.ChangeLanguage(SettingsStatus.Language.it);
            Assert.Equal(UITextsManager.Instance.GetTextMenu("SETTINGS", SettingsStatus.Language.it), label.text);
            Assert.NotEqual("Settings", label.text);
            GameManager.Instance.ChangeLanguage(SettingsStatus.Language.kr);
            // The label uses the very font instance registered for Korean.
            Assert.Same(korean, label.font);
        }

        [Fact]
        public void AProgressiveLabelEnabledBeforeTheTextsLoadIsTranslatedOnceTheyDo()
        {
            TextUIElementV2Progressive label = null;
            // A scene builder registered after MasterScene.Boot wraps the master scene's Build, so
            // the label is created and enabled while the scene is built, before the texts are
            // loaded.
            Host.MasterScene.Boot(Application.persistentDataPath);
            UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(Host.MasterScene.Name, scene =>
            {
                Host.MasterScene.Build(scene);   // a label of the master scene, enabled before the texts manager starts
                label = Make<TextUIElementV2Progressive>("Settings label", t => t.SetKeyText(UIIdMenuTexts.Keys.SETTINGS));
            });
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.FilesLoaded, 300);
            // No NullReferenceException is logged while the label is enabled before the texts
            // exist, and once the files load it still translates.
            Assert.False(Logged("NullReferenceException"));
            GameManager.Instance.ChangeLanguage(SettingsStatus.Language.en);
            Assert.Equal("Settings", Field<string>(label, "_originalText"));
        }

        // ------------------------------------------------------------------ J11 logs

        [Fact]
        public void SevenPicksUpALogWhichIsUnlockedShownOverThePausedGameAndReturnResumes()
        {
            Boot();
            // The log menu comes from the booted scene, so FillScene only fills the fields it
            // leaves unset. The page button is built inactive so it can serve as a prefab.
            LogMenu log = Object.FindObjectOfType<LogMenu>();
            FillScene(log);
            Set(log, "_pageButtonPrefab", Make<UIPageLogButton>("PageButton", null, false).gameObject);
            Menu logs = Make<Menu>("Logs");
            Set(log, "_logsMenu", logs);
            Character seven = StartLevelWithSeven();
            // The container stands at x 0.5 and holds log 2 of list 1.
            LoreContainer container = LoreContainerAt(new Vector2(0.5f, 1f), list: 1, index: 2);
            RunFrames(2);

            InputSystem.Press("<Keyboard>/e");                       // Activate, standing at the container
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            // Activating the container puts Seven in Script mode. The log then opens over a paused
            // game, titled with a two-digit number.
            Assert.Equal(CharacterStatus.CharacterModes.Script, seven.CharacterMode.CurrentState);
            RunUntil(() => Shown(log), 300);
            Assert.Equal(GameStatus.GameStates.Pause, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("LOG 02", Field<TextMeshProUGUI>(log, "_logNumber").text);
            Assert.True(GameManager.Instance.IsLogUnlocked(2));
            Assert.True(Logged("You currently have 1 unlocked Logs."));
            // A position left of x 0 shows Seven moved back from the container at x 0.5 before the
            // pickup.
            Assert.True(seven.transform.position.x < 0f);             // it stepped back to face the container
            // The page text is checked only after _changingText clears, when the first page has
            // been written out.
            RunUntil(() => !Field<bool>(log, "_changingText"), 120);   // its first page written out
            Assert.Contains("page 1", Field<TextMeshProUGUI>(log, "_logText").text);

            RunUntil(() => !log.IsJustOpened(), 60);
            InputSystem.Press("<Keyboard>/backspace");
            RunUntil(() => !Shown(log), 120);
            InputSystem.Release("<Keyboard>/backspace");
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(1f, Time.timeScale);
            RunUntil(() => seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 120);
            // Pressing Activate again at the same container opens nothing, so a read container is
            // used only once.
            InputSystem.Press("<Keyboard>/e");                       // a read container is not picked up again
            RunFrames(2);
            InputSystem.Release("<Keyboard>/e");
            RunFrames(30);
            Assert.False(Shown(log));

            // Its own back control closes a picked-up log without opening the logs list; Return then
            // leaves the game running.
            UIEvents.DisplayLogEvent.Trigger(LoadLog(1, 2));
            // The log is opened straight from its event, with a node from LoadLog, so it has no
            // logs list to return to.
            RunUntil(() => !log.IsJustOpened(), 60);
            log.BackToLogsMenu();
            RunUntil(() => !Shown(log), 120);
            Assert.False(Shown(logs));
            InputSystem.Press("<Keyboard>/backspace");
            RunFrames(2);
            Assert.Equal(GameStatus.GameStates.Play, GameManager.Instance.GameState.CurrentState);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheLogsMenuOpensOnlyUnlockedLogsAndTheirPagesTurn()
        {
            Boot();
            // Level 2 is unlocked in the general save and only log 2 is unlocked. Log 1 therefore
            // exists as a button but must not open.
            Object.FindObjectOfType<FileManagement>().GeneralSaveData.UnlockedLevels.Add(2);
            GameManager.Instance.UnlockLog(2);
            LogMenu log = Make<LogMenu>("Log", m => Set(m, "_pageButtonPrefab", Make<UIPageLogButton>("PageButton", null, false).gameObject));
            LogsMenu logs = null;
            // At this point logs is still null, so the first button gets a null _logsMenu. Both
            // buttons are given the real menu once it exists.
            UILogButton first = Make<UILogButton>("Log 1", b => { Set(b, "_index", 1); Set(b, "_logsMenu", logs); }, false);
            UILogButton second = Make<UILogButton>("Log 2", b => Set(b, "_index", 2), false);
            // The map button named LV1 stands for level index 2, matching the hotspot at list
            // position 1.
            UIMapButton level2 = Make<UIMapButton>("LV1", b => Set(b, "_levelIndex", 2));
            UIMap map = Make<UIMap>("Map", m => Set(m, "_mapHotspots", new System.Collections.Generic.List<Image>
                { Make<Image>("LV0"), Make<Image>("LV1") }));
            logs = Make<LogsMenu>("Logs", m =>
            {
                Set(m, "_logMenu", log);
                Set(m, "_selectorButtons", new System.Collections.Generic.List<UIButtonMenu> { level2 });
                Set(m, "_logButtons", new System.Collections.Generic.List<UILogButton> { first, second });
                Set(m, "_selectionImages", new System.Collections.Generic.List<Image>());
            });
            Set(first, "_logsMenu", logs);
            Set(second, "_logsMenu", logs);
            Set(log, "_logsMenu", logs);

            logs.ShowMenu();
            RunFrames(30);
            // The hotspot at position 1 is fully opaque, to 1 decimal place, once level 2 is
            // unlocked.
            Assert.Equal(1f, Field<System.Collections.Generic.List<Image>>(map, "_mapHotspots")[1].color.a, 1);
            first.ReadLog();
            RunFrames(60);
            // Reading the locked log 1 leaves the log menu hidden.
            Assert.False(Shown(log));
            second.ReadLog();
            RunUntil(() => Shown(log) && !Shown(logs), 120);
            TextMeshProUGUI text = Field<TextMeshProUGUI>(log, "_logText");
            Assert.Equal("LOG 02", Field<TextMeshProUGUI>(log, "_logNumber").text);

            RunUntil(() => !Field<bool>(log, "_changingText"), 300);
            Assert.Contains("page 1", text.text);
            // Activate turns the page, and the new page is checked after its write-out ends.
            InputSystem.Press("<Keyboard>/e");
            RunFrames(2);
            RunUntil(() => !Field<bool>(log, "_changingText"), 300);
            Assert.Contains("page 2", text.text);
        }

        /// <summary>A log node as LoreContainer and UILogButton load it.</summary>
        static XmlNode LoadLog(int list, int index)
        {
            // The resource name joins the list number and the current language. For list 1 it
            // begins with "Logs/liv-1-". The node is picked by its index attribute, and
            // SelectSingleNode returns null when no log has that index.
            var xml = new XmlDocument();
            xml.LoadXml(Resources.Load<TextAsset>("Logs/liv-" + list + "-" + GameManager.Instance.CurrentLanguage).text);
            return xml.SelectSingleNode("/log-list/log[@index='" + index + "']");
        }

        // ------------------------------------------------------------------ builders

        /// <summary>
        /// What SetupGameCoroutine does for level 2 short of the player and its scenes (the player
        /// prefab is not built yet): the level, its pools, state Play.
        /// </summary>
        internal static void StartPlaying()
        {
            // The level number is set before the poolers for level 2 are taken from ScenesList,
            // and the state change to Play comes last.
            LevelManager.Instance.ActualLevel = 2;
            LevelManager.Instance.SetupLevelObjectPoolers(Object.FindObjectOfType<ScenesList>().GetLevelPoolers(2));
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
        }

        /// <summary>
        /// Level 1 started by the game with the player prefab (its skeleton with Seven's finger
        /// bone, which the log pickup holds the flare on), on a floor, until Seven has control and the
        /// intro screen is gone.
        /// </summary>
        internal static Character StartLevelWithSeven()
        {
            // The bone object and its SkeletonUtilityBone both carry the left-hand finger name.
            // They are placed under the "Skeleton" child of the ground-placed player prefab before
            // Play builds the level.
            var finger = new GameObject(OverridableBones.LEFT_HAND_FINGER);
            finger.transform.SetParent(Prefabs.UsePlayerPrefabOnGround().transform.Find("Skeleton"), false);
            finger.AddComponent<Spine.Unity.SkeletonUtilityBone>().boneName = OverridableBones.LEFT_HAND_FINGER;
            Play();
            RunUntil(() => !Object.FindObjectOfType<LoadingScreen>().IsShowingScreen, 900);
            return Player;
        }

        /// <summary>A lore container of the level (layer Interactive) holding log `index` of list `list`.</summary>
        static LoreContainer LoreContainerAt(Vector2 position, int list, int index)
        {
            // The object stays inactive while its components and fields are set, so LoreContainer
            // wakes with the list, index, distance and animation in place. The UUID id joins list
            // and index, for example "lore-1-2". The collider is 0.6 by 1, and the animation is a
            // blank asset.
            var go = new GameObject("LoreContainer");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_INTERACTIVE;
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1f);
            Set(go.AddComponent<UUID>(), "_id", "lore-" + list + "-" + index);
            LoreContainer container = go.AddComponent<LoreContainer>();
            FillScene(container);
            Set(container, "_loglist", list);
            Set(container, "_logIndex", index);
            Set(container, "_horizontalDistance", 1f);
            Set(container, "_logRetrivalAnimation", ScriptableObject.CreateInstance<Spine.Unity.AnimationReferenceAsset>());
            go.SetActive(true);
            return container;
        }

        /// <summary>Clicks `go` on `from` and runs until `to` is open and takes input.</summary>
        internal static void Open(Menu from, Action go, Menu to)
        {
            // Waits for the source menu to leave its opening phase, runs the action, then waits
            // for the target to be shown and take input while the source is hidden, for up to 300
            // frames.
            RunUntil(() => !from.IsJustOpened(), 60);
            go();
            RunUntil(() => Shown(to) && !to.IsJustOpened() && !Shown(from), 300);
        }

        /// <summary>
        /// Visibility is the _menu panel's own activeSelf, not the menu component's object, which
        /// stays active while the panel is hidden.
        /// </summary>
        internal static bool Shown(Menu menu) => Field<GameObject>(menu, "_menu").activeSelf;

        /// <summary>
        /// Builds a UI object with T as a scene would hold it: inactive until its fields are set,
        /// missing art and parts as blank placeholders, then `setup`, then woken.
        /// </summary>
        internal static T Make<T>(string name, Action<T> setup = null, bool active = true) where T : Component
        {
            // The object stays inactive until the end, so T's component code runs only after the
            // fields and setup are in place.
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            // Text elements get their TextMeshProUGUI before T is added, so the text component is
            // already there when T is added.
            if (typeof(TextUIElementV2).IsAssignableFrom(typeof(T))) go.AddComponent<TextMeshProUGUI>();
            T c = go.AddComponent<T>();
            // A menu's panel starts inactive, and it is set before FillScene runs, so FillScene
            // sees _menu as set and skips it.
            if (c is Menu)
            {
                GameObject panel = Child(c, "Panel");
                panel.SetActive(false);
                Set(c, "_menu", panel);
            }
            FillScene(c);
            // The setup callback runs after FillScene, so it can overwrite placeholders or change
            // the parts FillScene made.
            setup?.Invoke(c);
            // Passing false leaves the object inactive, which lets it serve as a prefab.
            go.SetActive(active);
            return c;
        }

        /// <summary>Gives every unset serialized field of a game component a blank placeholder (menus excepted).</summary>
        internal static void FillScene(Component c, int depth = 0)
        {
            // Walks the component's own type and its base types while they belong to the game
            // assembly. Fields are read as declared-only, so the private fields of each base type
            // are visited once.
            for (Type t = c.GetType(); t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public fields and fields marked SerializeField are filled, matching
                    // what a scene would set.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // A field that holds a value is left alone. A Unity object that compares equal
                    // to null counts as unset.
                    if (f.GetValue(c) is object v && !(v is Object o && o == null)) continue;
                    Type ft = f.FieldType;
                    // Strings become empty, sprites become placeholders named after the field, and
                    // GameObject fields get a new child named after the field. Other field types,
                    // such as lists and numbers, are left as they are.
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft == typeof(Sprite)) f.SetValue(c, Sprite.CreatePlaceholder(f.Name));
                    else if (ft == typeof(GameObject)) f.SetValue(c, Child(c, f.Name));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !typeof(Menu).IsAssignableFrom(ft)
                             && (ft.Assembly != typeof(GameManager).Assembly || depth < 2))
                    {
                        GameObject child = Child(c, f.Name);
                        if (typeof(TextUIElementV2).IsAssignableFrom(ft)) child.AddComponent<TextMeshProUGUI>();
                        // GetComponent is tried first so a component the child already has, such
                        // as its RectTransform, is used instead of a second one.
                        Component part = child.GetComponent(ft) ?? child.AddComponent(ft);
                        if (ft.Assembly == typeof(GameManager).Assembly) FillScene(part, depth + 1);
                        f.SetValue(c, part);
                    }
                }
        }

        /// <summary>
        /// The RectTransform is added before parenting, and the child is attached with its local
        /// layout kept, so it sits at the parent's origin.
        /// </summary>
        internal static GameObject Child(Component parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
