using System.Linq;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;
using static Host.MasterScene;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J31: FMOD buses and global parameters, adaptive enemy music, UI and element sounds.</summary>
    public class AudioTests : GameTest
    {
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

        static EventInstance Latest(string path) => RuntimeManager.CreatedInstances.Last(i =>
        {
            i.getDescription(out EventDescription d);
            d.getPath(out string p);
            return p == path;
        });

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
            Boot();
            GameManager.Instance.ChangeAudioSettings(0.5f, 0.3f, 0.8f);
            WaitForSaves();
            EngineLoop.Reset();
            Boot();
            Assert.Equal((0.5f, 0.3f, 0.8f), (Bus("bus:/Master"), Bus("bus:/Master/Music"), Bus("bus:/Master/VFX")));

            SoundManager.Instance.MuteVFX();
            Assert.Equal(0f, Bus("bus:/Master/VFX"));
            SoundManager.Instance.FadeInVFX();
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
            UIEvents.PauseGameEvent.Trigger();
            RunFrames(15);
            Assert.InRange(Global(mutable), 0.4f, 0.6f);
            RunFrames(20);
            Assert.Equal(1f, Global(mutable));

            GameEvents.LoadGame.Trigger(new LevelSave(), "LV1A");
            RunFrames(35);
            Assert.Equal(1f, Global(mutable));
            GameEvents.LoadGame.Trigger(new LevelSave(), "");
            RunFrames(2);
            Assert.Equal(0f, Global(mutable));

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
            ai.AddToEnemiesOnScreen("hunter-1");
            ai.AddToEnemiesOnScreen("hunter-1");
            Assert.Equal(1, ai.AIOnScreen);
            RunFrames(2);
            EventInstance dreadful = RuntimeManager.CreatedInstances.First(i => i.isValid() && Track(i).Item1 == PLAYBACK_STATE.PLAYING);
            Assert.Equal((PLAYBACK_STATE.PLAYING, (float)FMODEnemyTrackChangeTrigger.TrackStatus.OnScreen, 0f), Track(dreadful));
            Assert.Equal(1f, Global(FMODEventsAndParameters.GP_AMBIENT_MUSIC_MUTABLE));

            GameEvents.ChangeEnemyTrackMood.Trigger(FMODEnemyTrackChangeTrigger.TrackMood.Epic,
                FMODEnemyTrackChangeTrigger.SoundMode.NormalMode, FMODEnemyTrackChangeTrigger.TrackStatus.OnScreen);
            Assert.Equal(1f, Track(dreadful).Item3);
            RunFrames(2);
            EventInstance epic = Latest("event:/Music/Enemies/Epic");
            Assert.Equal(PLAYBACK_STATE.PLAYING, Track(epic).Item1);

            ai.RemoveFromEnemiesOnScreen("hunter-1");
            RunFrames(2);
            Assert.Equal(((float)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen, 1f), (Track(epic).Item2, Track(epic).Item3));
            Assert.Equal(0f, Global(FMODEventsAndParameters.GP_AMBIENT_MUSIC_MUTABLE));
            Assert.Equal(PLAYBACK_STATE.STOPPED, Track(Latest("event:/Music/Enemies/Epic")).Item1);
        }

        [Fact]
        public void UiSoundEventsPlayTheirOneShots()
        {
            Boot();
            var go = new GameObject("UISoundManager");
            UISoundManager sounds = go.AddComponent<UISoundManager>();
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
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<VisualElementSFX>()._sfx = "event:/Elements/Machine";
            go.SetActive(true);
            RunFrames(2);
            EventInstance loop = Latest("event:/Elements/Machine");
            loop.getParameterByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out float attenuation);
            Assert.Equal((PLAYBACK_STATE.PLAYING, 0f), (Track(loop).Item1, attenuation));

            go.transform.position = new Vector3(100, 0, 0);
            RunFrames(2);
            loop.getParameterByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out attenuation);
            Assert.Equal(1f, attenuation);
            go.SetActive(false);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Track(loop).Item1);
        }
    }
}
