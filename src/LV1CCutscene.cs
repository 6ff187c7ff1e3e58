/*
 * Plays a one-time scripted cutscene for the player character. Once switched on, a coroutine takes
 * control of the character, runs a ripple and a white flash centred on a core point, and builds a
 * glitch effect. It then cuts to a cutscene camera showing a video, and finally returns to a
 * second gameplay camera and normal control. Switch starts the coroutine only while inactive and
 * sets Active first, so repeated switches are ignored. On a load event for this scene, Active is
 * put back to false, so the cutscene can run again.
 */
using System.Collections;
using static SelveRa.EvbeLia.CharacterStatus;
using SelveRa.EvbeLia;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;
using static SelveRa.EvbeLia.AnimationStructs;
using Cinemachine;
using static SelveRa.EvbeLia.InputStatus;
using UIEvents = SelveRa.EvbeLia.UIEvents;

namespace SelveRa.EvbeLia
{
    public class LV1CCutscene : ActiveElement
    {
        [Header("Cameras")]
        [SerializeField]
        private CinemachineVirtualCamera _gameCamera;

        /// <summary>
        /// Gameplay camera given active priority when the cutscene ends, in place of _gameCamera.
        /// </summary>
        [SerializeField]
        private CinemachineVirtualCamera _gameCamera2;

        [SerializeField]
        private CinemachineVirtualCamera _cutsceneCamera_1;

        [Header("Animations")]
        [SerializeField]
        private Animator _animator;

        [Header("Post Processing")]
        [SerializeField]
        private PostProcessVolume _ppVolumeGlitch;

        [SerializeField]
        private float _ppGlitchMaxWeight = 1;

        [Space]
        [SerializeField]
        private PostProcessVolume _ppVolumeRipple;

        [SerializeField]
        private float _ppRippleMaxAmount = 20;

        [Header("Video")]
        [SerializeField]
        private VideoPlayer _video;

        [Header("Relay & Core")]
        [SerializeField]
        private Transform _corePosition;

        [Header("Audio")]
        [EventRef]
        public string _sound;

        private Character _seven;

        private RippleEffect _ppRippleEffect;
        
        private EventInstance _soundInstance;
        private PARAMETER_ID _soundAttenuation;
        private PLAYBACK_STATE _barrierIdleState;

        AnimationRequest _idleAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.Idle, true, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _walkBackwardAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.WalkBackward, true, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _headacheStartAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.HeadacheStart, false, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _headacheIdleAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.HeadacheIdle, true, 0, 1, .2f, 1, true,
                false);
        AnimationRequest _headacheEndAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.HeadacheEnd, false, 0, 1, .2f, 1, false,
                false);
        AnimationRequest _emptyAnimationRequest =
            new AnimationRequest(CharacterAnimationStates.Empty, false, 0, 1, 0, 1, true,
                false);

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        
        protected override void Initialization()
        {
            base.Initialization();
            
            // One FMOD instance is created here for the life of the element, and each cutscene run
            // starts it.
            _soundInstance = RuntimeManager.CreateInstance(_sound);
        }

        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                // Runs on first start or after ResetElement has cleared _initialized. It does not
                // call the base LateInitialization.
                Active = false;

                _initialized = true;
            }
        }

        protected override void ResetElement()
        {
            // The animator stays off until the cutscene enables it, and is turned off again as the
            // cutscene ends.
            _animator.enabled = false;

            _initialized = false;
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;

                // The player Character is read at switch time, before the coroutine uses it.
                _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
                
                StartCoroutine(CutsceneCoroutine());
            }

        }

        private IEnumerator CutsceneCoroutine()
        {
            UIEvents.CutsceneStart.Trigger();
            
            InputDeviceManager.Instance.HideCursorForCutscene();
            
            // Waits frame by frame for Normal mode before requesting Script mode. It then waits
            // again until Script mode has taken effect before queuing any animation.
            while (_seven.CharacterMode.CurrentState != CharacterModes.Normal)
            {
                yield return _waitForEndOfFrame;
            }
            
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            
            while (_seven.CharacterMode.CurrentState != CharacterModes.Script)
            {
                yield return _waitForEndOfFrame;
            }
            
            // Key 0 is cleared first, so only the idle request stays queued under it.
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            
            yield return new WaitForSeconds(3);

            _soundInstance.start();
            
            // The ripple, the flash and their waits run only if the ripple profile holds a
            // RippleEffect. Without one, the coroutine goes straight on to enabling the animator.
            if(_ppVolumeRipple.profile.TryGetSettings(out _ppRippleEffect))
            {
                // WorldToViewportPoint gives 0 to 1 across the view, so a core at the screen
                // centre puts the ripple centre near (0.5, 0.5).
                _ppRippleEffect.CenterX.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_corePosition.position).x;
                _ppRippleEffect.CenterY.value = CameraManager.Instance.CameraMain.WorldToViewportPoint(_corePosition.position).y;
                
                yield return _waitForEndOfFrame;
                
                _ppRippleEffect.WaveSpeed.value = 20;
                
                // Not awaited. Amount rises from 0 to _ppRippleMaxAmount in 1 s and the yoyo loop
                // brings it back in the next second. With the default 20, it peaks at 20 after 1 s
                // and ends at 0 after 2 s.
                DOTween.To(() => 0, x => _ppRippleEffect.Amount.value = x, _ppRippleMaxAmount, 1).SetLoops(2, LoopType.Yoyo);
                
                // A 0.1 s fade to white, a 0.1 s wait and a 0.1 s fade back make a short white
                // flash.
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, .1f);
                
                yield return new WaitForSeconds(.1f);
                
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, .1f);
            }

            _animator.enabled = true;

            yield return new WaitForSeconds(2);
            
            _seven.NextAnimationDictionary[4].Clear();
            _seven.NextAnimationDictionary[4].Add(_headacheStartAnimationRequest);
            _seven.NextAnimationDictionary[4].Add(_headacheIdleAnimationRequest);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(VibrationWaveType.NormalIncrease,
                VibrationPriority.Cutscene, 6, 1);

            // The coroutine waits the full 6 s while the glitch weight rises to
            // _ppGlitchMaxWeight, alongside the vibration wave started just before.
            yield return DOTween.To(() => _ppVolumeGlitch.weight, x => _ppVolumeGlitch.weight = x, _ppGlitchMaxWeight, 6)
                .WaitForCompletion();
            
            // Cinemachine shows the virtual camera with the highest priority, so lowering the game
            // camera and raising the cutscene camera cuts to the video view.
            _gameCamera.Priority = CameraPriorityConstants.DISABLED;

            _cutsceneCamera_1.Priority = CameraPriorityConstants.SCRIPTED;

            _video.Play();

            InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(leftMotor: 1, rightMotor: 1, priority: VibrationPriority.Cutscene);

            yield return DOTween.To(() => _ppVolumeGlitch.weight, x => _ppVolumeGlitch.weight = x, 0, .2f);

            // Waits until one second before the clip ends, for example 11 s for a 12 s clip. The
            // glitch can then rise over the final second before the camera switch.
            yield return new WaitForSeconds((float)_video.clip.length - 1);

            DOTween.To(() => _ppVolumeGlitch.weight, x => _ppVolumeGlitch.weight = x, _ppGlitchMaxWeight, .2f);

            yield return new WaitForSeconds(1);

            _animator.enabled = false;

            _cutsceneCamera_1.Priority = CameraPriorityConstants.DISABLED;

            _gameCamera2.Priority = CameraPriorityConstants.ACTIVE;

            // Runs after _gameCamera2 takes priority, so play resumes framed on the player's
            // current position.
            _gameCamera2.GetComponent<CameraBaseController>().FollowTargetOnPosition(_seven.transform.position, false);

            DOTween.To(() => _ppVolumeGlitch.weight, x => _ppVolumeGlitch.weight = x, 0, .2f).WaitForCompletion();

            // Headache end followed by the empty request replaces the looping headache idle queued
            // earlier under key 4.
            _seven.NextAnimationDictionary[4].Clear();
            _seven.NextAnimationDictionary[4].Add(_headacheEndAnimationRequest);
            _seven.NextAnimationDictionary[4].Add(_emptyAnimationRequest);
            
            _video.Stop();

            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            yield return new WaitForSeconds(2);
            
            // The return to Normal mode, the cutscene end and the cursor show mirror the start
            // calls at the top of the coroutine.
            _seven.NextCharacterMode = CharacterModes.Normal;
            
            UIEvents.CutsceneEnd.Trigger();
            
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
            
            yield return null;
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty scene path applies the load to every scene. Any other path must match this
            // object's scene, or the event is ignored.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            
            LateInitialization();
            
            // Active is forced false after the reset, so a loaded game never keeps this cutscene
            // as played.
            Active = false;
        }
    }
}
