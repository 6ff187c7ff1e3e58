/*
 * Checks the game's sound behaviour end to end: each test calls Boot, sets up or triggers what it
 * needs, advances frames with RunFrames or RunUntil, then reads FMOD state back through
 * RuntimeManager. Bus, Global, Latest, Track and Playing are the read side: they query bus
 * volumes, studio-wide parameters and the event instances RuntimeManager has recorded, so a test
 * can find an instance a manager started without holding a reference to it. StartLevelWithSeven is
 * the shared setup for tests that need a played level, rewriting the player prefab's sound paths
 * and animations before Play.
 */
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Host.MasterScene;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J31: FMOD buses and global parameters, adaptive enemy music, UI and element sounds.</summary>
    public class AudioTests : GameTest
    {
        /// <summary>
        /// Reads a bus's current volume by path; the result code of getVolume is discarded, so only
        /// the out value reaches the test.
        /// </summary>
        static float Bus(string path)
        {
            RuntimeManager.GetBus(path).getVolume(out float volume);
            return volume;
        }

        static float Global(string name)
        {
            RuntimeManager.StudioSystem.getParameterByName(name, out float value);
            return value;
        }

        /// <summary>
        /// Takes the most recently created instance whose event path equals path, so a restarted
        /// track is checked through its newest instance; LINQ's Last throws
        /// InvalidOperationException when nothing matches, failing the test at once.
        /// </summary>
        static EventInstance Latest(string path) => RuntimeManager.CreatedInstances.Last(i =>
        {
            i.getDescription(out EventDescription d);
            d.getPath(out string p);
            return p == path;
        });

        /// <summary>
        /// Packs an enemy track's playback state, enemy-presence parameter and to-outro parameter
        /// into one tuple so tests compare them together: Item1 is the state, Item2 the presence,
        /// Item3 the outro.
        /// </summary>
        static (PLAYBACK_STATE, float, float) Track(EventInstance track)
        {
            track.getPlaybackState(out PLAYBACK_STATE state);
            track.getParameterByName(FMODEventsAndParameters.P_ENEMY_PRESENCE, out float presence);
            track.getParameterByName(FMODEventsAndParameters.P_TO_OUTRO, out float outro);
            return (state, presence, outro);
        }

        [Fact]
        public void BusVolumesFollowTheSavedAudioSettingsAndVfxFadesInAtLevelStart()
        {
            // The first boot saves the settings; Reset and a second Boot mean the three volumes
            // below are read after a fresh boot, not from the one that set them.
            Boot();
            GameManager.Instance.ChangeAudioSettings(0.5f, 0.3f, 0.8f);
            WaitForSaves();
            EngineLoop.Reset();
            Boot();
            Assert.Equal((0.5f, 0.3f, 0.8f), (Bus("bus:/Master"), Bus("bus:/Master/Music"), Bus("bus:/Master/VFX")));

            // MuteVFX drops the VFX bus to 0 at once, and the fade back must end at the saved 0.8,
            // not at 1.
            SoundManager.Instance.MuteVFX();
            Assert.Equal(0f, Bus("bus:/Master/VFX"));
            SoundManager.Instance.FadeInVFX();
            // After 90 frames the volume must lie in 0.35 to 0.45, about half of 0.8, so the fade
            // is roughly halfway; 95 more frames, 185 in all, must land exactly on 0.8.
            RunFrames(90);
            Assert.InRange(Bus("bus:/Master/VFX"), 0.35f, 0.45f);
            RunFrames(95);
            Assert.Equal(0.8f, Bus("bus:/Master/VFX"));
        }

        [Fact]
        public void PauseFadesTheEnemyMusicOutAndResumeOrAFullLoadBringsItBack()
        {
            Boot();
            string mutable = FMODEventsAndParameters.GP_ENEMY_MUSIC_MUTABLE;
            // Pausing moves the enemy-music mutable global toward 1 over several frames: after 15
            // frames it is between 0.4 and 0.6, after 35 it is exactly 1.
            UIEvents.PauseGameEvent.Trigger();
            RunFrames(15);
            Assert.InRange(Global(mutable), 0.4f, 0.6f);
            RunFrames(20);
            Assert.Equal(1f, Global(mutable));

            // A level load with a level name keeps the mutable at 1, while a load with an empty
            // name brings it to 0 within 2 frames.
            GameEvents.LoadGame.Trigger(new LevelSave(), "LV1A");
            RunFrames(35);
            Assert.Equal(1f, Global(mutable));
            GameEvents.LoadGame.Trigger(new LevelSave(), "");
            RunFrames(2);
            Assert.Equal(0f, Global(mutable));

            // These setters act without running frames: SetEnemyMusic(false) sets the mutable to
            // 1, and a distortion of 3 reads back as 1, not 3; ResetMixer then clears the hiding
            // global to 0.
            SoundManager.Instance.SetEnemyMusic(false);
            SoundManager.Instance.SetHideEffect(true);
            SoundManager.Instance.SetDarkLightDistortion(3f);
            Assert.Equal((1f, 1f, 1f), (Global(mutable), Global(FMODEventsAndParameters.GP_IS_CHARACTER_HIDING), Global(FMODEventsAndParameters.GP_ZERO_LIGHT_DISTORTION)));
            SoundManager.Instance.ResetMixer();
            Assert.Equal(0f, Global(FMODEventsAndParameters.GP_IS_CHARACTER_HIDING));
        }

        [Fact]
        public void EnemiesOnScreenStartTheEnemyTrackAndTheirLeavingSwapsInTheMoodTrack()
        {
            Boot();
            AdaptiveAISoundManager ai = SoundManager.Instance.AISoundManager;
            // The same id added twice counts once, so AIOnScreen stays 1.
            ai.AddToEnemiesOnScreen("hunter-1");
            ai.AddToEnemiesOnScreen("hunter-1");
            Assert.Equal(1, ai.AIOnScreen);
            RunFrames(2);
            // After 2 frames the first recorded instance that is valid and playing is taken as the
            // enemy track; its presence must equal the OnScreen value cast to float, its outro 0,
            // and the ambient-music mutable rises to 1.
            EventInstance dreadful = RuntimeManager.CreatedInstances.First(i => i.isValid() && Track(i).Item1 == PLAYBACK_STATE.PLAYING);
            Assert.Equal((PLAYBACK_STATE.PLAYING, (float)FMODEnemyTrackChangeTrigger.TrackStatus.OnScreen, 0f), Track(dreadful));
            Assert.Equal(1f, Global(FMODEventsAndParameters.GP_AMBIENT_MUSIC_MUTABLE));

            // A mood change sets the current track's outro to 1 before any frame runs; the Epic
            // track is checked only after 2 frames.
            GameEvents.ChangeEnemyTrackMood.Trigger(FMODEnemyTrackChangeTrigger.TrackMood.Epic,
                FMODEnemyTrackChangeTrigger.SoundMode.NormalMode, FMODEnemyTrackChangeTrigger.TrackStatus.OnScreen);
            Assert.Equal(1f, Track(dreadful).Item3);
            RunFrames(2);
            EventInstance epic = Latest("event:/Music/Enemies/Epic");
            Assert.Equal(PLAYBACK_STATE.PLAYING, Track(epic).Item1);

            // With the last enemy gone, the Epic track's presence turns to OffScreen and its outro
            // to 1, the ambient mutable returns to 0, and the newest Epic instance is stopped.
            ai.RemoveFromEnemiesOnScreen("hunter-1");
            RunFrames(2);
            Assert.Equal(((float)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen, 1f), (Track(epic).Item2, Track(epic).Item3));
            Assert.Equal(0f, Global(FMODEventsAndParameters.GP_AMBIENT_MUSIC_MUTABLE));
            Assert.Equal(PLAYBACK_STATE.STOPPED, Track(Latest("event:/Music/Enemies/Epic")).Item1);
        }

        [Fact]
        public void TheCameraReachingAMoodZoneSwapsInThatMoodsEnemyTrack()
        {
            Boot();
            SoundManager.Instance.AISoundManager.AddToEnemiesOnScreen("hunter-1");
            RunFrames(2);
            EventInstance dreadful = RuntimeManager.CreatedInstances.First(i => i.isValid() && Track(i).Item1 == PLAYBACK_STATE.PLAYING);
            // The zone is a 10 by 10 box centred on x = 50, covering x 45 to 55, far from where
            // the camera starts.
            GameObject zone = new GameObject("TribalZone");
            zone.transform.position = new Vector3(50f, 0f, 0f);
            zone.AddComponent<BoxCollider2D>().size = new Vector2(10f, 10f);
            zone.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            FMODEnemyTrackChangeTrigger trigger = zone.AddComponent<FMODEnemyTrackChangeTrigger>();
            // Set writes the trigger's private fields; the mask ~0 has every bit set, so any layer
            // matches.
            Set(trigger, "_newMood", FMODEnemyTrackChangeTrigger.TrackMood.Tribal);
            Set(trigger, "_collisionMask", (LayerMask)~0);
            // Two frames with the camera outside the zone leave the outro at 0, so the zone on its
            // own does not switch the mood.
            RunFrames(2);
            Assert.Equal(0f, Track(dreadful).Item3);

            // Moving the camera to x = 50 puts it inside the zone; 3 frames later the current
            // track's outro is 1 and the Tribal track plays.
            Camera.main.transform.position = new Vector3(50f, 0f, -10f);
            RunFrames(3);
            Assert.Equal(1f, Track(dreadful).Item3);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Track(Latest("event:/Music/Enemies/Tribal")).Item1);
        }

        [Fact]
        public void AnEnemyHuntingInAPlayedLevelSetsTheEnemyTrackToSearching()
        {
            Boot();
            StartLevelWithSeven();
            // Some valid instance must be playing with presence Searching and outro 0; the tuple
            // equality checks all three at once.
            SoundManager.Instance.AISoundManager.AddHuntingAI("hunter-1");
            RunFrames(2);
            Assert.Contains(RuntimeManager.CreatedInstances, i => i.isValid()
                && Track(i) == (PLAYBACK_STATE.PLAYING, (float)FMODEnemyTrackChangeTrigger.TrackStatus.Searching, 0f));
        }

        /// <summary>
        /// Makes Prefabs.Player() (Seven, with her sound events and the given animations of
        /// her skeleton asset) the player prefab, lays a floor plus the given zone and starts level 1.
        /// </summary>
        static Character StartLevelWithSeven(GameObject zone = null, params (string field, string name, float[] steps)[] animations)
        {
            // The sound fields are set on the prefab before Play, so the character made from it
            // uses these paths.
            GameObject prefab = Prefabs.UsePlayerPrefabOnGround();
            MainCharacterSFXController sfx = prefab.GetComponent<MainCharacterSFXController>();
            (sfx._footstepNormal, sfx._footstepMud, sfx._jump, sfx._landGround, sfx._landMud) =
                ("event:/Seven/Step", "event:/Seven/StepMud", "event:/Seven/Jump", "event:/Seven/Land", "event:/Seven/LandMud");
            (sfx._deathDarkLight, sfx._darkLightDeathSound) = ("event:/Seven/DeathDarkLight", "event:/Seven/DarkLightDeath");
            // Each tuple names an AnimationReferenceAsset field of the animation controller; its
            // animation is replaced by a new one of length 0.6 called name, with one footstep
            // event at each time in steps, so an empty array gives an animation without events.
            foreach (var (field, name, steps) in animations)
            {
                var asset = Field<AnimationReferenceAsset>(prefab.GetComponent<MainCharacterAnimationControllerV2>(), field);
                asset.Animation = new Spine.Animation(name, 0.6f);
                foreach (float t in steps) asset.Animation.Events.Add(new Spine.Event(t, new Spine.EventData(FMODEventsAndParameters.SE_M_FOOTSTEP)));
            }
            // A null zone is skipped; a zone built inactive is switched on only here, after the
            // prefab is set up.
            zone?.SetActive(true);
            return Play();
        }

        /// <summary>
        /// True when any recorded instance of path is playing; unlike Latest it gives false rather
        /// than throwing when there is none.
        /// </summary>
        static bool Playing(string path) => RuntimeManager.CreatedInstances.Any(i =>
        {
            i.getDescription(out EventDescription d);
            d.getPath(out string p);
            return p == path && Track(i).Item1 == PLAYBACK_STATE.PLAYING;
        });

        [Fact]
        public void SevenStepsJumpsAndLandsWithTheSoundsOfTheGroundUnderHer()
        {
            Boot();
            // The mud stays inactive until StartLevelWithSeven; as an 8 by 2 trigger centred on
            // (6, 1) it covers x 2 to 10 and y 0 to 2.
            var mud = new GameObject("Mud");
            mud.SetActive(false);
            mud.transform.position = new Vector3(6f, 1f, 0f);
            BoxCollider2D area = mud.AddComponent<BoxCollider2D>();
            (area.size, area.isTrigger) = (new Vector2(8f, 2f), true);
            GroundChangeTrigger ground = mud.AddComponent<GroundChangeTrigger>();
            Set(ground, "_newTipe", GroundChangeTrigger.GroundType.Mud);
            Set(ground, "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            // The run animation fires footsteps at 0.1 and 0.4 of its 0.6 length; the jump and
            // land animations fire none and are told apart by their names.
            StartLevelWithSeven(mud, ("_runForwardNoGun", "nogun_run", new[] { 0.1f, 0.4f }),
                ("_jumpRunStartNoGun", FMODEventsAndParameters.SE_M_NOGUN_JUMP_2, new float[0]),
                ("_landNoGun", FMODEventsAndParameters.SE_M_NOGUN_LANDING, new float[0]));

            // Holding d walks right: a normal step must play within 30 frames while no mud step
            // has, then a mud step within 240 frames once Seven is in the mud.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => Playing("event:/Seven/Step"), 30);
            Assert.False(Playing("event:/Seven/StepMud"));
            RunUntil(() => Playing("event:/Seven/StepMud"), 240);

            // The jump sound must play within 10 frames of space; the landing must use the mud
            // sound, and as Playing compares whole paths, LandMud is not counted as Land.
            InputSystem.Press("<Keyboard>/space");
            RunUntil(() => Playing("event:/Seven/Jump"), 10);
            InputSystem.Release("<Keyboard>/space");
            RunUntil(() => Playing("event:/Seven/LandMud"), 120);
            Assert.False(Playing("event:/Seven/Land"));
        }

        [Fact]
        public void ADroneShotWithTheDriveGunPlaysItsShotSound()
        {
            Boot();
            StartLevelWithSeven();
            GameObject prefab = EnemyPrefabs.Drone();
            // The path is set on the prefab before Instantiate, so the clone carries it.
            prefab.GetComponent<DroneCharacterSFXController>()._droneShotWithDrivegun = "event:/Drone/ShotWithDrivegun";
            GameObject drone = Object.Instantiate(prefab, new Vector3(3f, 2f, 0f), Quaternion.identity);
            drone.SetActive(true);
            RunFrames(5);
            // After 5 frames of start-up, track 0 is set, not looping, to the animation named
            // after the being-shot event; 2 frames later the shot sound must play.
            drone.GetComponentInChildren<SkeletonAnimation>().AnimationState.SetAnimation(0, FMODEventsAndParameters.SE_D_BEING_SHOOT, false);
            RunFrames(2);
            Assert.True(Playing("event:/Drone/ShotWithDrivegun"));
        }

        [Fact]
        public void TouchingADarkLightBlobPlaysSevensDarkLightDeathSound()
        {
            Boot();
            Character seven = StartLevelWithSeven();
            // The blob sits one unit above Seven on the dark-light layer with the blob tag, and
            // must start the dark-light death sound set in StartLevelWithSeven within 10 frames.
            var blob = new GameObject("Blob") { layer = GameLayersAndTags.L_DARK_LIGHT, tag = GameLayersAndTags.T_DARK_LIGHT_BLOB };
            blob.transform.position = seven.transform.position + Vector3.up;
            blob.AddComponent<BoxCollider2D>();
            RunUntil(() => Playing("event:/Seven/DarkLightDeath"), 10);
        }

        [Fact]
        public void UiSoundEventsPlayTheirOneShots()
        {
            Boot();
            var go = new GameObject("UISoundManager");
            UISoundManager sounds = go.AddComponent<UISoundManager>();
            // Only Confirm and ClosePopupMenu get paths; None between them must play nothing, so
            // the one-shots list holds exactly those two paths in trigger order.
            sounds._confirm = "event:/UI/Confirm";
            sounds._closePopupMenu = "event:/UI/ClosePopup";
            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Confirm);
            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.None);
            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.ClosePopupMenu);
            Assert.Equal(new[] { "event:/UI/Confirm", "event:/UI/ClosePopup" }, RuntimeManager.PlayedOneShots);
        }

        [Fact]
        public void ElementLoopPlaysWhileEnabledAndIsAttenuatedOffScreen()
        {
            Boot();
            Camera.main.transform.position = new Vector3(0, 0, -10);
            var go = new GameObject("Machine");
            // The object stays inactive while its components are added, so the sound path is set
            // before it is switched on; the camera at the origin keeps it on screen.
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<VisualElementSFX>()._sfx = "event:/Elements/Machine";
            go.SetActive(true);
            RunFrames(2);
            // On screen the loop plays with distance attenuation off (0).
            EventInstance loop = Latest("event:/Elements/Machine");
            loop.getParameterByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out float attenuation);
            Assert.Equal((PLAYBACK_STATE.PLAYING, 0f), (Track(loop).Item1, attenuation));

            // At x = 100 the machine is off screen and attenuation turns on (1) within 2 frames;
            // deactivating stops the loop with no frame run.
            go.transform.position = new Vector3(100, 0, 0);
            RunFrames(2);
            loop.getParameterByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out attenuation);
            Assert.Equal(1f, attenuation);
            go.SetActive(false);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Track(loop).Item1);
        }
    }
}
