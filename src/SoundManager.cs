/*
 * Serves as a singleton front for FMOD mixing. Awake looks up three buses and five global
 * parameter descriptions by name, then zeroes the parameters, and the public setters write those
 * parameters by ID. Two coroutines ramp values over time: one raises the VFX bus volume, and the
 * other moves the enemy-music parameter when the game is paused, resumed, sent to the main menu or
 * loaded. Each coroutine handle is stopped before a replacement starts, so only one ramp of each
 * kind runs at a time.
 */
using DG.Tweening;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelveRa.EvbeLia
{
    public class SoundManager : MonoBehaviour, MMEventListener<UIEvents.PauseGameEvent>, MMEventListener<UIEvents.ResumeGameEvent>,
        MMEventListener<GameEvents.LoadGame>, MMEventListener<UIEvents.MainMenu>
    {
        /// <summary>
        /// Set by the first instance to wake; any later instance destroys its own GameObject.
        /// </summary>
        public static SoundManager Instance;
        [HideInInspector]
        public AdaptiveAISoundManager AISoundManager;

        private Bus _masterBus;
        private Bus _musicBus;
        private Bus _vfxBus;

        private Coroutine _fadeInVFXCoroutine;
        private Coroutine _fadeVFXOnPause;

        private PARAMETER_DESCRIPTION _hideParameter;
        private PARAMETER_DESCRIPTION _enemyMusicMutableParameter;
        private PARAMETER_DESCRIPTION _zeroLightDistortionParameter;
        private PARAMETER_DESCRIPTION _muteOnPauseParameter;
        private PARAMETER_DESCRIPTION _ambientMusicMutableParameter;

        private const float _FADE_IN_VFX_TIMER = 3f;
        private const float _FADE_VFX_ON_PAUSE_TIMER = 0.5f;

        private void Awake()
        {
            if (Instance == null) { Instance = this; } else { Destroy(gameObject); }
            
            AISoundManager = GetComponent<AdaptiveAISoundManager>();

            _masterBus = RuntimeManager.GetBus("bus:/Master");
            _musicBus = RuntimeManager.GetBus("bus:/Master/Music");
            _vfxBus = RuntimeManager.GetBus("bus:/Master/VFX");

            // These descriptions must be fetched before ResetMixer runs, because ResetMixer writes
            // to the parameters by their IDs.
            RuntimeManager.StudioSystem.getParameterDescriptionByName(FMODEventsAndParameters.GP_IS_CHARACTER_HIDING, out _hideParameter);
            RuntimeManager.StudioSystem.getParameterDescriptionByName(FMODEventsAndParameters.GP_ENEMY_MUSIC_MUTABLE, out _enemyMusicMutableParameter);
            RuntimeManager.StudioSystem.getParameterDescriptionByName(FMODEventsAndParameters.GP_ZERO_LIGHT_DISTORTION, out _zeroLightDistortionParameter);
            RuntimeManager.StudioSystem.getParameterDescriptionByName(FMODEventsAndParameters.GP_MUTE_ON_PAUSE, out _muteOnPauseParameter);
            RuntimeManager.StudioSystem.getParameterDescriptionByName(FMODEventsAndParameters.GP_AMBIENT_MUSIC_MUTABLE, out _ambientMusicMutableParameter);
            ResetMixer();
        }

        /// <summary>
        /// Writes 0 to all five global parameters.
        /// </summary>
        public void ResetMixer()
        {
            RuntimeManager.StudioSystem.setParameterByID(_hideParameter.id, 0);
            RuntimeManager.StudioSystem.setParameterByID(_enemyMusicMutableParameter.id, 0);
            RuntimeManager.StudioSystem.setParameterByID(_zeroLightDistortionParameter.id, 0);
            RuntimeManager.StudioSystem.setParameterByID(_muteOnPauseParameter.id, 0);
            RuntimeManager.StudioSystem.setParameterByID(_ambientMusicMutableParameter.id, 0);
        }

        /// <summary>
        /// Silences the bus at once; FadeInVFX later ramps it back up.
        /// </summary>
        public void MuteVFX()
        {
            _vfxBus.setVolume(0);
        }

        public void FadeInVFX()
        {
            if (_fadeInVFXCoroutine != null)
            {
                StopCoroutine(_fadeInVFXCoroutine);
            }
            _fadeInVFXCoroutine = StartCoroutine(FadeInVFXCoroutine());
        }

        public void SetHideEffect(bool active)
        {
            if (active)
            {
                RuntimeManager.StudioSystem.setParameterByID(_hideParameter.id, 1f);
            }
            else
            {
                RuntimeManager.StudioSystem.setParameterByID(_hideParameter.id, 0f);
            }
        }

        /// <summary>
        /// The mapping is inverted: true writes 0 and false writes 1, the reverse of SetHideEffect.
        /// </summary>
        public void SetEnemyMusic(bool active)
        {
            if (active)
            {
                RuntimeManager.StudioSystem.setParameterByID(_enemyMusicMutableParameter.id, 0f);
            }
            else
            {
                RuntimeManager.StudioSystem.setParameterByID(_enemyMusicMutableParameter.id, 1f);
            }
        }

        /// <summary>
        /// Values outside 0..1 are clamped; for example, 1.4 becomes 1.
        /// </summary>
        public void SetDarkLightDistortion(float value)
        {
            RuntimeManager.StudioSystem.setParameterByID(_zeroLightDistortionParameter.id, Mathf.Clamp(value, 0f, 1f));
        }

        /// <summary>
        /// Uses the same inverted mapping as SetEnemyMusic: true writes 0.
        /// </summary>
        public void SetAmbientMusic(bool active)
        {
            if (active)
            {
                RuntimeManager.StudioSystem.setParameterByID(_ambientMusicMutableParameter.id, 0f);
            }
            else
            {
                RuntimeManager.StudioSystem.setParameterByID(_ambientMusicMutableParameter.id, 1f);
            }
        }

        /// <summary>
        /// Ramps the VFX bus linearly from 0 to the volume read once from GameManager when the ramp
        /// starts. With a target of 0.8, the volume is 0.4 at 1.5 s of the 3 s ramp. Time advances
        /// by the scaled Time.deltaTime, so the game's time scale changes how long the ramp takes.
        /// </summary>
        private IEnumerator FadeInVFXCoroutine()
        {
            var time = 0f;
            var targetVolume = GameManager.Instance.GetVFXVolume();
            while (time < _FADE_IN_VFX_TIMER)
            {
                _vfxBus.setVolume((time/_FADE_IN_VFX_TIMER) * targetVolume);
                time += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
            // The loop exits before the ratio reaches 1, so the exact target volume is set here.
            _vfxBus.setVolume(targetVolume);

            yield return null;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled manager receives none
        /// of these events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.PauseGameEvent>();
            this.MMEventStartListening<UIEvents.ResumeGameEvent>();
            this.MMEventStartListening<UIEvents.MainMenu>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.PauseGameEvent>();
            this.MMEventStopListening<UIEvents.ResumeGameEvent>();
            this.MMEventStopListening<UIEvents.MainMenu>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        public void OnMMEvent(UIEvents.PauseGameEvent eventType)
        {
            // Stops the earlier ramp so that two coroutines never write the same parameter at
            // once.
            if (_fadeVFXOnPause != null) { StopCoroutine(_fadeVFXOnPause); }
            _fadeVFXOnPause = StartCoroutine(MuteSoundsOnPause(1));
        }

        public void OnMMEvent(UIEvents.ResumeGameEvent eventType)
        {
            if (_fadeVFXOnPause != null) { StopCoroutine(_fadeVFXOnPause); }
            _fadeVFXOnPause = StartCoroutine(MuteSoundsOnPause(0));
        }

        public void OnMMEvent(UIEvents.MainMenu eventType)
        {
            if (_fadeVFXOnPause != null) { StopCoroutine(_fadeVFXOnPause); }
            _fadeVFXOnPause = StartCoroutine(MuteSoundsOnPause(1));
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Reacts only when the event's PathScene is empty; an event with any scene path
            // returns here.
            if (!eventType.PathScene.Equals("")) { return; }

            if (_fadeVFXOnPause != null) { StopCoroutine(_fadeVFXOnPause); }
            _fadeVFXOnPause = StartCoroutine(MuteSoundsOnPause(0));
        }

        /// <summary>
        /// Ramps the enemy-music parameter over 0.5 s, starting from 0 rather than from its current
        /// value. With targetMute 1, the parameter holds 0.5 at 0.25 s; with targetMute 0, every
        /// step writes 0.
        /// </summary>
        private IEnumerator MuteSoundsOnPause(int targetMute)
        {
            var time = 0f;
            while (time < _FADE_VFX_ON_PAUSE_TIMER)
            {
                RuntimeManager.StudioSystem.setParameterByID(_enemyMusicMutableParameter.id, (time / _FADE_VFX_ON_PAUSE_TIMER) * targetMute);

                time += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            RuntimeManager.StudioSystem.setParameterByID(_enemyMusicMutableParameter.id, targetMute);

            yield return null;
        }
    }
}
