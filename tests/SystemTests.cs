/*
 * Drives one game system per test through the booted master scene: the test places objects,
 * advances frames, fires game or UI events, then checks log lines, UI text, component state or
 * written files. The helpers build a trigger zone and a gravity-free body so physics overlaps can
 * be switched on and off by moving the body's position. Timing checks count frames and assume
 * about 60 frames a second, which the FPS readout test itself asserts. Tests that start saving
 * call WaitForSaves before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;
using Xunit;
using static Host.MasterScene;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J29 achievements, J32 speedrun timer, FPS readout and profiler, frame limiter, screen FX, iCUE, video.</summary>
    public class SystemTests : GameTest
    {
        /// <summary>
        /// Counts the log lines that contain the text while holding a lock on Debug.Logs, so a test
        /// can tell one message from a repeated one.
        /// </summary>
        static int LogCount(string text)
        {
            lock (Debug.Logs) return Debug.Logs.Count(l => l.Contains(text));
        }

        /// <summary>A trigger zone of the given component, and a moving body that enters it on the next physics step.</summary>
        static T Zone<T>() where T : Component
        {
            var zone = new GameObject("Zone");
            // A trigger collider lets the body pass through and raise enter and exit events
            // instead of being pushed out.
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            return zone.AddComponent<T>();
        }

        static GameObject Body(string tag = "Untagged")
        {
            var body = new GameObject("Body") { tag = tag };
            // Zero gravity keeps the body exactly where a test puts it, so only position changes
            // move it in or out of a zone.
            body.AddComponent<Rigidbody2D>().gravityScale = 0;
            body.AddComponent<BoxCollider2D>();
            return body;
        }

        // ---- J29 ----

        [Fact]
        public void AchievementTriggerUnlocksOnceAfterItsDelay()
        {
            Boot();
            Prefabs.UseLevelPools();
            var trigger = Zone<AchievementTrigger>();
            Set(trigger, "_achievement", AchievementEvent.AchievementTypes.CompleteLevel3);
            Set(trigger, "_delay", 0.5f);
            GameObject body = Body();
            // The zone's default 1 by 1 box sits at the origin, so x = 10 starts the body outside
            // it.
            body.transform.position = new Vector3(10, 0, 0);
            Camera.main.transform.position = new Vector3(0, 0, -10);
            RunFrames(40);
            Assert.False(Logged("You just unlocked"));
            body.transform.position = Vector3.zero;
            // Ten frames is about 0.17 s at 60 fps, short of the 0.5 s delay, so nothing may
            // unlock yet.
            RunFrames(10);
            Assert.False(Logged("You just unlocked"));
            // Thirty more frames make about 0.67 s inside, past the delay.
            RunFrames(30);
            // Leaving and re-entering after the unlock must not unlock again; the final count of
            // exactly one proves it.
            body.transform.position = new Vector3(10, 0, 0);
            RunFrames(5);
            body.transform.position = Vector3.zero;
            RunFrames(40);
            Assert.Equal(1, LogCount("You just unlocked: COMPLETE_LEVEL_3"));
        }

        [Fact]
        public void BirdCountIsRebuiltOnLoadAndLogAndDeathTotalsComeFromTheSave()
        {
            Boot();
            GameManager.Instance.CreateDynamicLevelSave("", "");
            LevelSave save = GameManager.Instance.DynamicLevelSave;
            // One of the three birds is marked active in the save.
            save.BirdsActivatedDictionary["a"] = true;
            save.BirdsActivatedDictionary["b"] = false;
            save.BirdsActivatedDictionary["c"] = false;
            // This check comes before the load. The test expects the load to rebuild the count
            // from the save, so neither this check nor the first one after the load unlocks; only
            // the second check after the load does.
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            GameEvents.LoadGame.Trigger(save, "");
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            Assert.False(Logged("SCARE_BIRD"));
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ScareBird);
            Assert.Equal(1, LogCount("You just unlocked: SCARE_BIRD"));

            GameManager.Instance.UnlockLog(3);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReadLog);
            GameManager.Instance.UnlockDeath(DieAbility.DeathType.Fall);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.PlayerDeath);
            // UnlockLog(3) still reports one unlocked log, so the total is the number of entries
            // in the save, not the log's number.
            Assert.True(Logged("You currently have 1 unlocked Logs."));
            Assert.True(Logged("You currently have 1 unlocked ways of death."));
            WaitForSaves();
        }
            // ---- J32 ----

        [Fact]
        public void SpeedrunTimerShowsTheTimeOnlyWhenTheSettingIsOnAndStopsOutsidePlay()
        {
            Boot();
            UIManager.Instance.EnableSpeedrunTimer();
            var text = Object.FindObjectOfType<SpeedrunTimer>().GetComponent<TextMeshProUGUI>();
            RunFrames(2);
            // The speedrun setting is still off, so the text stays hidden even though the timer UI
            // was enabled.
            Assert.False(text.enabled);

            GameManager.Instance.ChangeSpeedrunSettings(true);
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            UIEvents.StartSpeedrunTimer.Trigger();
            // The timer counts real time: after a 30 ms sleep the regex accepts 0.03 to 0.99 s in
            // hh:mm:ss.hundredths form.
            System.Threading.Thread.Sleep(30);
            RunFrames(2);
            Assert.True(text.enabled);
            Assert.Matches(@"^00:00:00\.(0[3-9]|[1-9]\d)$", text.text);

            // Leaving Play must freeze the shown value; the text read after the next frame is
            // compared with the text after another 30 ms.
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Pause);
            RunFrames(1);
            string paused = text.text;
            System.Threading.Thread.Sleep(30);
            RunFrames(2);
            Assert.Equal(paused, text.text);
            // Reset brings the text back to all zeros while still paused.
            UIEvents.ResetSpeedrunTimer.Trigger();
            RunFrames(1);
            Assert.Equal("00:00:00.00", text.text);
            WaitForSaves();
        }

        [Fact]
        public void F11TogglesTheFpsReadout()
        {
            Boot();
            var fps = Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.name == "FPS");
            // Holding F11 for exactly one frame gives a single toggle.
            Input.SetKey(KeyCode.F11, true);
            RunFrames(1);
            Input.SetKey(KeyCode.F11, false);
            RunFrames(40);
            Assert.True(fps.enabled);
            // The readout is frame time in ms with one decimal, then fps, which must be 59 or 60.
            Assert.Matches(@"^\d+\.\d ms \((59|60) fps\)$", fps.text);

            GameManager.Instance.ChangeVSyncSettings(true);
            RunFrames(40);
            // With V-Sync on, a "V-Sync (n) | " prefix with one digit is added before the same
            // readout.
            Assert.Matches(@"^V-Sync \(\d\) \| \d+\.\d ms \((59|60) fps\)$", fps.text);

            Input.SetKey(KeyCode.F11, true);
            RunFrames(1);
            Input.SetKey(KeyCode.F11, false);
            Assert.False(fps.enabled);
            WaitForSaves();
        }

        [Fact]
        public void FpsProfilerWritesItsCsvWhenTheGameLeavesPlay()
        {
            string cwd = Directory.GetCurrentDirectory();
            try
            {
                // The CSV is looked for under SaveFolder, so the working directory is moved there;
                // the finally block restores it so later tests are not affected.
                Directory.SetCurrentDirectory(SaveFolder);
                Boot();
                // One player spawner with ID "sp" at position 0, active in scene LV1A, supplies
                // the scene and check point values expected in the data row.
                Set(Object.FindObjectOfType<SpawnPointManager>(), "_playerSpawners", new List<SpawnPointManager.PlayerSpawnerReference>
                {
                    new SpawnPointManager.PlayerSpawnerReference { ID = "sp", Name = "Start", Position = 0, ActiveScenes = new List<string> { "LV1A" } },
                });
                new GameObject("Profiler").AddComponent<FPSProfiler>();
                LevelManager.Instance.ActualLevel = 2;
                LevelManager.Instance.SetupLevelObjectPoolers(Object.FindObjectOfType<ScenesList>().GetLevelPoolers(2));
                GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
                LevelManager.Instance.StartGame();
                // 780 frames are about 13 s at 60 fps; two or three data rows are accepted for
                // that span.
                RunFrames(60 * 13);
                GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.MainMenu);
                // Leaving Play starts the write; the test waits up to 60 frames for the finish
                // message.
                RunUntil(() => Logged("FPS Profiler: finish saving on file"), 60);

                string[] files = Directory.GetFiles(Path.Combine(SaveFolder, "ProfilingData"), "FPSdata_LV1_*.csv");
                string[] lines = File.ReadAllLines(Assert.Single(files));
                int header = Array.IndexOf(lines, "Time, Scene, Check point, V-Sync, FPS, Min FPS, Max FPS, RAM (MB), Load event");
                // The header must not be the first line, so at least one line comes before it.
                Assert.True(header > 0);
                Assert.InRange(lines.Length - header - 1, 2, 3);
                Assert.Matches(@"^\d+,LV1A,0,NO,(59|60),(59|60),(59|60),\d+,NO$", lines[header + 1]);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void FrameRateLimiterStepsTheSkeletonAtTenFpsAndFifteenNearTheCamera()
        {
            Boot();
            var go = new GameObject("Hunter");
            // The object stays inactive while its fields are set, so the limiter has its skeleton
            // reference before it is enabled.
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.loop = true;
            skeleton.AnimationName = "idle";
            Set(go.AddComponent<FrameRateLimiter>(), "_skeletonAnimation", skeleton);
            go.transform.position = new Vector3(50, 0, 0);
            go.SetActive(true);

            var steps = new HashSet<int>();
            float last = skeleton.state.GetCurrent(0).TrackTime;
            void Record(int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    RunFrames(1);
                    float now = skeleton.state.GetCurrent(0).TrackTime;
                    // Each change in track time is turned into 60 fps frames: a 0.1 s step gives 6
                    // (10 fps), a 1/15 s step gives 4 (15 fps).
                    if (now != last) steps.Add(Mathf.RoundToInt((now - last) * 60));
                    last = now;
                }
            }
            Record(30);
            Assert.Equal(new[] { 6 }, steps);

            GameObject threat = Body();
            // A body on the camera threat layer, placed over the hunter's trigger collider, is
            // what switches the limiter to the faster rate.
            threat.layer = GameLayersAndTags.L_CAMERA_THREAT_OBJECT;
            threat.transform.position = go.transform.position;
            // Two frames let the overlap register; last is then reset so the rate change itself is
            // not recorded as a step.
            RunFrames(2);
            last = skeleton.state.GetCurrent(0).TrackTime;
            steps.Clear();
            Record(30);
            Assert.Equal(new[] { 4 }, steps);
        }

        [Fact]
        public void HidingFadesInTheVignetteAndNearDarkLightScalesItsOverlay()
        {
            Boot();
            RunUntil(() => Object.FindObjectOfType<PostProcessingController>() != null, 10);
            float global = Object.FindObjectOfType<PostProcessingController>().GetComponent<PostProcessVolume>().priority;
            PostProcessVolume[] volumes = Object.FindObjectsOfType<PostProcessVolume>();
            // The volumes are told apart only by priority: hiding is one above the controller's
            // volume, dark light five above.
            PostProcessVolume hiding = volumes.Single(v => v.priority == global + 1);
            PostProcessVolume darkLight = volumes.Single(v => v.priority == global + 5);
            Assert.Equal(0f, hiding.weight);

            GameEvents.CharacterHideStatusChange.Trigger(true);
            RunFrames(30);
            Assert.Equal(1f, hiding.weight);
            // With (10, 4) the weight is 4 / 10 = 0.4, and with (10, 12), where the second value
            // passes the first, it is 0; both are set at once, with no frames run.
            GameEvents.NearDarkLightEvent.Trigger(10f, 4f);
            Assert.Equal(0.4f, darkLight.weight, 3);
            GameEvents.NearDarkLightEvent.Trigger(10f, 12f);
            Assert.Equal(0f, darkLight.weight);

            // Reset drops the hiding weight to 0 at once, without waiting for a fade.
            GameEvents.ResetElements.Trigger();
            Assert.Equal(0f, hiding.weight);
        }

        [Fact]
        public void ICueManagerShakesHandsWithTheLibraryAndDropsAnUnknownGame()
        {
            Boot();
            iCUEManager first = iCUEManager.Instance;
            Assert.True(first.Initialized);
            // a duplicate leaves the library to the first manager
            Assert.False(new GameObject("iCUE 2").AddComponent<iCUEManager>().Initialized);

            Object.Destroy(first.gameObject);
            // Unity destroys objects at the end of the frame, so one frame must run before a new
            // manager can take over.
            RunFrames(1);
            var other = new GameObject("iCUE 3");
            // Inactive until _gameName is cleared, so the manager sees the null name when it
            // starts.
            other.SetActive(false);
            iCUEManager second = other.AddComponent<iCUEManager>();
            Set(second, "_gameName", null);
            other.SetActive(true);
            Assert.False(second.Initialized);
            // The null name prints as empty, which leaves two spaces in the message.
            Assert.True(Logged("No game with name  found"));
        }

        [Fact]
        public void VideoPlaysFromItsStartOnEnableAndFollowsPause()
        {
            Boot();
            var go = new GameObject("Video");
            go.SetActive(false);
            var player = go.AddComponent<VideoPlayer>();
            player.clip = new VideoClip { length = 20 };
            var extension = go.AddComponent<VideoPlayerExtension>();
            Set(extension, "_startAt", 2f);
            Set(extension, "_actionOnDisable", VideoPlayerAction.Pause);
            go.AddComponent<VideoPlayerEventController>();
            go.SetActive(true);
            // About one second of frames after starting at 2 s puts playback near 3 s.
            RunFrames(60);
            Assert.True(player.isPlaying);
            Assert.InRange(player.time, 2.9, 3.1);

            UIEvents.PauseGameEvent.Trigger();
            RunFrames(30);
            Assert.True(player.isPaused);
            UIEvents.ResumeGameEvent.Trigger();
            // Resume takes effect at once, without a frame.
            Assert.True(player.isPlaying);

            go.SetActive(false);
            // With the Pause action, disabling pauses the player instead of stopping it.
            Assert.True(player.isPaused);
            go.SetActive(true);
            // Re-enabling seeks back to the 2 s start instead of resuming near 3 s.
            Assert.InRange(player.time, 2.0, 2.05);
        }
    }
}
