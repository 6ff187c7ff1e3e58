/*
 * Runs the level's final interactive ending once the player activates it with the capsule open.
 * Activate starts PlayCutscene, which puts the character into script mode and lets the two part
 * objects play the opening sequences. It then runs PlayFreeDestroyChoice until SetFree, SetDestroy
 * or SetNoInput raises a flag. The raised flag picks one of three endings. Each ending fades the
 * screen, plays a timed cutscene, checks achievements and runs PlayCredits. Most public methods
 * only set flags or toggle objects, and the coroutines poll those flags each frame to move
 * forward.
 */
using System.Collections;
using System.Collections.Generic;
using SelveRa.EvbeLia;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class LV5EFinalCutscene : InteractiveElement
    {
        /// <summary>
        /// Tutorial prompts for the two choices. They fade in when the choice starts and fade out
        /// once a choice flag is raised.
        /// </summary>
        [SerializeField] private List<SpriteRenderer> _freeTutorialSprites = new List<SpriteRenderer>();
        [SerializeField] private List<TextMeshPro> _freeTutorialTexts = new List<TextMeshPro>();
        [SerializeField] private List<SpriteRenderer> _destroyTutorialSprites = new List<SpriteRenderer>();
        [SerializeField] private List<TextMeshPro> _destroyTutorialTexts = new List<TextMeshPro>();

        [Space]
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Part 1 must report an open capsule before Activate does anything. Part 2 plays the
        /// sequences before the choice and also receives the forwarded wake-up and animator calls.
        /// </summary>
        [SerializeField] private LV5EFinalCutscenePart1 _cutscenePart1;
        [SerializeField] private LV5EFinalCutscenePart2 _cutscenePart2;
        [Header("Control")]
        [SerializeField] private float _conCreditsDelay = 5;
        [SerializeField] private float _conFadeToBlackTime = 2;
        [SerializeField] private SkeletonAnimation _i0b;
        /// <summary>
        /// Total length of the control cutscene. One fade time is subtracted from it, so with
        /// defaults the cutscene activator stays on for 60 - 2 = 58 seconds.
        /// </summary>
        [SerializeField] private float _conCutsceneDuration = 60;
        [SerializeField] private FinalCredits _finalCredits;
        [SerializeField] private GameObject _lightBulletAnimatorPivot;
        /// <summary>
        /// Button image for the free prompt. ChangeFreeButton later switches its action to the
        /// suicide button.
        /// </summary>
        [SerializeField] private ActionButtonImage _freeActionButtonImage;
        [SerializeField] private ActionButtonImage _destroyActionButtonImage;
        [SerializeField] private GameObject _conCutsceneActivator;

        [Header("Destruction")]
        [SerializeField] private List<ParticleSystem> _desParticleSystems = new List<ParticleSystem>();
        /// <summary>
        /// Seconds after the white flash before the I0b object is hidden in the destroy ending.
        /// </summary>
        [SerializeField] private float _desI0bDeactivationDelay = 0.2f;
        [Space]
        [SerializeField] private float _desFadeToWhiteTime = 0.1f;
        [SerializeField] private float _desWhiteScreenTime = 0.2f;
        [SerializeField] private float _desFadeToCutsceneTime = 2;
        [SerializeField] private float _desFadeTimeToCredits = 0.2f;
        [SerializeField] private PlayableDirector _desDarklightClouds;
        /// <summary>
        /// Indexed directly by StartDarkLightExplosion, so an index outside the list throws.
        /// </summary>
        [SerializeField] private List<DarkLightExplosionTriggerActiveElement> _desDarkLightExplosions = new List<DarkLightExplosionTriggerActiveElement>();
        /// <summary>
        /// Colliders switched off as soon as the destroy ending starts.
        /// </summary>
        [SerializeField] private List<Collider2D> _desGroundsToDisable = new List<Collider2D>();
        [SerializeField] private GameObject _desCutsceneTrigger;
        [Space]
        [SerializeField] private float _desCutsceneDuration = 60;

        [Header("Free")]
        [SerializeField] private GameObject _freeLightBulletPivot;
        [SerializeField] private LightBulletPhysics _freeLightBulletPhysics;
        [SerializeField] private Transform _freeBulletFinalDestination;
        /// <summary>
        /// World-space distance from the destination within which the carried bullet can be
        /// delivered with Activate.
        /// </summary>
        [SerializeField] private float _freeBulletInteractRadius = 3;
        [SerializeField] private float _freeBulletMovementTime = 3;
        /// <summary>
        /// Ease used by the final tween that moves the delivered bullet onto its destination.
        /// </summary>
        [SerializeField] private AnimationCurve _freeBulletMovementCurve = new AnimationCurve();
        [Space]
        [SerializeField] private List<ParticleSystem> _freeInternalExplosionParticles = new List<ParticleSystem>();
        /// <summary>
        /// Seconds the internal explosion particles and vibration run before the fade to white.
        /// </summary>
        [SerializeField] private float _freeInternalExplosionTime = 15;
        [SerializeField] private float _freeFadeToWhiteTime = 0.5f;
        [SerializeField] private float _freeCutsceneDuration = 60;
        [SerializeField] private float _freePostCutsceneDuration = 25;
        [SerializeField] private GameObject _i0bLightBulletPivot;
        [SerializeField] private Transform _i0bEye;
        [SerializeField] private Light2D _i0bLightBulletLight2D;
        [SerializeField] private List<SpriteRenderer> _i0bLightBulletFlashSprites = new List<SpriteRenderer>();
        [SerializeField] private float _i0bLightBulletFlashTime = 0.75f;
        [SerializeField] private PostProcessVolume _ppRipple;
        [SerializeField] private float _ppRippleMaxAmount = 10;
        [SerializeField] private float _ppRippleDuration = 1;
        [SerializeField] private float _fadeToCreditsTime = 1.5f;
        [Space]
        [SerializeField] private TextUIElementV2 _freeTextUIElement;
        /// <summary>
        /// Languages in this list keep the font from UITextsManager for the free sentence. Every
        /// other language uses _freeSentenceCustomFont.
        /// </summary>
        [SerializeField] private List<SettingsStatus.Language> _languagesWithDefaultFont = new List<SettingsStatus.Language>();
        [SerializeField] private SpriteRenderer _freeInteractInjectorTutorialSprite;
        [SerializeField] private TextMeshPro _freeInteractInjectorTutorialtext;
        [SerializeField] private TextMeshPro _freeSentenceText;
        [SerializeField] private TMP_FontAsset _freeSentenceCustomFont;
        [SerializeField] private GameObject _freeCutsceneTrigger;
        [SerializeField] private GameObject _freePostCutsceneTrigger;

        [Header("Log post credits cutscene")]
        [SerializeField] private GameObject _logPostCutsceneTrigger;
        [SerializeField] private float _logPostCutsceneDuration = 25;
        [SerializeField] private float _logFadeToBlackTime = 2;
        [SerializeField] private float _logPostCutsceneDelay = 2;

        [Header("Animations")]
        [SerializeField] private AnimationReferenceAsset _i0bFallDeadAnimation;
        [SerializeField] private AnimationReferenceAsset _i0bDestroyAnimation;
        [SerializeField] private AnimationReferenceAsset _i0bFreeingAnimation;
        [SerializeField] private AnimationReferenceAsset _i0bFloatingAnimation;
        [SerializeField] private AnimationReferenceAsset _i0bFallCrashAnimation;

        [Header("Sounds")]
        [EventRef] public string _i0bControlSound;
        [EventRef] public string _i0bControlEndingSound;
        [EventRef] public string _i0bFreeingSound;
        [EventRef] public string _i0bFreePreEndingSound;
        [EventRef] public string _i0bFreeEndingSound;
        [EventRef] public string _i0bDestroyingSound;
        [EventRef] public string _i0bDestroyEndingSound;
        [EventRef] public string _finalCreditsSound;
        [EventRef] public string _freePreventStart;
        [EventRef] public string _freePreventEnd;
        /// <summary>
        /// The freeing and destroying instances are replaced with fresh ones during the choice loop
        /// whenever the previous one is no longer playing or starting.
        /// </summary>
        private FMOD.Studio.EventInstance _i0bControlSoundInstance;
        private FMOD.Studio.EventInstance _i0bFreeingSoundInstance;
        private FMOD.Studio.EventInstance _i0bFreePreEndingSoundInstance;
        private FMOD.Studio.EventInstance _i0bDestroyingSoundInstance;
        private FMOD.Studio.EventInstance _i0bDestroyEndingSoundInstance;
        private FMOD.Studio.EventInstance _finalCreditsInstance;

        [Space]
        [SerializeField] private List<EasterEgg> _easterEggs = new List<EasterEgg>();

        /// <summary>
        /// These values are serialized inside EasterEgg.ButtonsSequence, so changing a member's
        /// number changes the meaning of every stored sequence.
        /// </summary>
        public enum InputAction
        {
            None = 0x00,
            Jump = 0x01,
            Activate = 0x02,
            Hide = 0x03,
            Melee = 0x04,
            Free = 0x05,
            Destroy = 0x06,
            EquipmentButton1 = 0x07,
            EquipmentButton2 = 0x08,
            Up = 0x09,
            Down = 0x0A,
            Right = 0x0B,
            Left = 0x0C
        }

        /// <summary>
        /// One hidden sequence and the sentences it reveals, one per completion, in turn.
        /// </summary>
        [System.Serializable]
        public struct EasterEgg
        {
            public List<InputAction> ButtonsSequence;
            public List<string> Sentence;
            /// <summary>
            /// Number of buttons of ButtonsSequence matched in a row. It resets to zero on a wrong
            /// input, and for every egg when any egg completes.
            /// </summary>
            [HideInInspector]
            public int IndexButton;
            /// <summary>
            /// Which sentence the next completion shows. It wraps back to zero after the last
            /// sentence.
            /// </summary>
            [HideInInspector]
            public int IndexSentence;
        }


        private Character _seven;
        /// <summary>
        /// Ending flags raised by SetDestroy, SetFree and SetNoInput. PlayFreeDestroyChoice clears
        /// them before waiting, and PlayCutscene reads them to pick the ending.
        /// </summary>
        private bool _destroy;
        private bool _freeing;
        private bool _noInput;
        /// <summary>
        /// True while a free sentence is on screen, and cleared only by FreeSentenceNotVisible.
        /// While it is true, the choice loop ignores both choice buttons and the easter eggs, and
        /// the no-input timer pauses.
        /// </summary>
        private bool _freeSenteceVisible;
        /// <summary>
        /// Raised by I0bCanFall, FreeExplosion and DestroyStartFadeToBlack respectively. The free
        /// and destroy endings wait on them.
        /// </summary>
        private bool _i0bCanFall;
        private bool _freeExplosion;
        private bool _destroyFadeToBlack;
        /// <summary>
        /// Last input seen by CheckEasterEgg. A held stick direction counts only once, until the
        /// stick returns near the centre.
        /// </summary>
        private InputAction _lastInput;

        /// <summary>
        /// Besides timing the flash, this is subtracted from the free ending's two cutscene waits.
        /// </summary>
        private const float _BULLET_FROM_SEVEN_FLASH_DURATION = 0.2f;
        private const float _BULLET_FROM_SEVEN_FLASH_MAX_INTENSITY = 6;
        /// <summary>
        /// Seconds waited after showing the animator bullet pivot before the light bullet appears
        /// in I0b's eye.
        /// </summary>
        private const float _I0B_REMOVES_ITS_BULLET_ANIMATION_DURATION = 12.85f;
        private const float _SECOND_BULLET_FROM_I0B_SHIFT_TIME = 0.5f;
        private const float _I0B_DIES_FINAL_TIME = 2.2f;
        /// <summary>
        /// Seconds after the last free sentence before the free prompt is switched to the destroy
        /// button.
        /// </summary>
        private const float _DELAY_CHANGE_FREE_BUTTON = 2;
        
        private readonly Vector3 _FIRST_BULLET_FROM_I0B_POSITION = new Vector3(0, -6.5f, 0);
        private readonly Vector3 _SECOND_BULLET_FROM_I0B_START_ANIMATION_POSITION = new Vector3(1.5f, -0.1f, 0);
        
        /// <summary>
        /// These animator floats receive, each frame, the seconds Free has been held, the seconds
        /// Destroy has been held, and the seconds without input.
        /// </summary>
        private const string _ANIMATOR_PARAMETER_TIMER_FREE = "TimerFree";
        private const string _ANIMATOR_PARAMETER_TIMER_DESTROY = "TimerDestroy";
        private const string _ANIMATOR_PARAMETER_TIMER_NO_INPUT = "TimerNoInput";
        private const string _ANIMATOR_TRIGGER_I0B_FALL = "I0bFall";
        private const string _ANIMATOR_TRIGGER_BULLET_FROM_I0B = "BulletFromI0b";
        private const string _ANIMATOR_TRIGGER_ACTIVATE_INJECTOR_DOWN = "ActivateInjectorDown";
        private const string _ANIMATOR_TRIGGER_FREE_BUTTON_ANIMATION = "FreeButtonAnimation";
        private const string _ANIMATOR_TRIGGER_FREE_SENTENCE = "ShowFreeSentence";
        
        public SkeletonAnimation I0b => _i0b;

        /// <summary>
        /// Creates the sound instances up front, so the choice loop and the endings can query,
        /// start and stop them. The animator bullet pivot stays hidden until the free ending.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _lightBulletAnimatorPivot.SetActive(false);
            _i0bControlSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bControlSound);
            _i0bFreeingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bFreeingSound);
            _i0bFreePreEndingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bFreePreEndingSound);
            _i0bDestroyingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bDestroyingSound);
            _i0bDestroyEndingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bDestroyEndingSound);
        }

        /// <summary>
        /// The public methods from here down to FreeSentenceNotVisible take no arguments. Each one
        /// forwards to part 2, sets a flag, or changes I0b directly. A flag takes effect when the
        /// coroutine waiting on it next resumes.
        /// </summary>
        public void WakeUpI0bPart2()
        {
            _cutscenePart2.WakeUpI0b();
        }

        public void DisableLightBulletAnimatorPart2()
        {
            _cutscenePart2.DisableLightBulletAnimator();
        }

        public void SetFree()
        {
            _freeing = true;
        }

        public void SetDestroy()
        {
            _destroy = true;
        }

        public void SetNoInput()
        {
            _noInput = true;
        }

        public void I0bCanFall()
        {
            _i0bCanFall = true;
        }

        public void I0bDisappear()
        {
            _i0b.gameObject.SetActive(false);
        }

        /// <summary>
        /// Plays the crash animation once instead of looping it.
        /// </summary>
        public void I0bCrash()
        {
            _i0b.loop = false;
            _i0b.AnimationName = _i0bFallCrashAnimation.name;
        }

        public void FreeExplosion()
        {
            _freeExplosion = true;
        }

        /// <summary>
        /// A Spine timeScale of zero pauses I0b's animation in place. UnfreezeI0bAnimation restores
        /// normal speed.
        /// </summary>
        public void FreezeI0bAnimation()
        {
            _i0b.timeScale = 0;
        }

        public void UnfreezeI0bAnimation()
        {
            _i0b.timeScale = 1;
        }

        public void StartDarkLightExplosion(int index)
        {
            _desDarkLightExplosions[index].Switch(this);
        }

        public void StartDarkLightClouds()
        {
            _desDarklightClouds.Play();
        }

        public void DestroyStartFadeToBlack()
        {
            _destroyFadeToBlack = true;
        }

        /// <summary>
        /// This does not hide anything. It only lets the choice loop read the choice buttons,
        /// easter eggs and no-input timer again.
        /// </summary>
        public void FreeSentenceNotVisible()
        {
            _freeSenteceVisible = false;
        }

        /// <summary>
        /// Plays one vibration pulse and the matching one-shot sound at the world origin. The End
        /// variant below uses the end sound.
        /// </summary>
        public void StartVibrationFreeSentece()
        {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidFineImpact, InputStatus.VibrationPriority.Cutscene, 1);
            FMODUnity.RuntimeManager.PlayOneShot(_freePreventStart, Vector3.zero);
        }

        public void StartVibrationFreeSenteceEnd()
        {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidFineImpact, InputStatus.VibrationPriority.Cutscene, 1);
            FMODUnity.RuntimeManager.PlayOneShot(_freePreventEnd, Vector3.zero);
        }

        /// <summary>
        /// Centres the ripple post effect on I0b's screen position and pulses its amount up and
        /// back down. The viewport point is clamped, so an off-screen I0b at x = 1.3 puts the
        /// centre on the edge at x = 1. With defaults the Yoyo tween rises from 0 to 10 over 0.5 s,
        /// falls back over 0.5 s, then sets the volume weight to 0.
        /// </summary>
        public void PlayRippleI0b()
        {
            _ppRipple.weight = 1;
            if (_ppRipple.profile.TryGetSettings(out RippleEffect ppRippleEffect))
            {
                Vector2 positionInViewportSpace = CameraManager.Instance.CameraMain.WorldToViewportPoint(_i0b.transform.position);
                positionInViewportSpace.x = Mathf.Clamp(positionInViewportSpace.x, 0, 1);
                positionInViewportSpace.y = Mathf.Clamp(positionInViewportSpace.y, 0, 1);
                ppRippleEffect.CenterX.value = positionInViewportSpace.x;
                ppRippleEffect.CenterY.value = positionInViewportSpace.y;
                ppRippleEffect.Amount.value = 0;
            }
            DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, _ppRippleMaxAmount, _ppRippleDuration / 2).SetLoops(2, LoopType.Yoyo).OnComplete(() => _ppRipple.weight = 0);
        }

        /// <summary>
        /// Starts the cutscene at most once, because Active stays true afterwards, and only after
        /// part 1 reports the capsule open. Part 1 then stops its update and its collider.
        /// </summary>
        public override void Activate(Character activator)
        {
            if (!Active && _cutscenePart1.IsCapsuleOpen()) {
                _seven = activator;
                Active = true;
                _cutscenePart1.StopUpdate();
                _cutscenePart1.DisableCollier();
                StartCoroutine(PlayCutscene());
            }
        }

        /// <summary>
        /// The steps must run in this order. The character is in script mode before part 2 moves
        /// it, and the choice starts only after the bullet from the character reaches the injector.
        /// </summary>
        private IEnumerator PlayCutscene()
        {
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();
            GameEvents.StopFollowingTargetOnCamera.Trigger();
            CharacterInputController input = _seven.gameObject.GetComponent<CharacterInputController>();
            // Waits until the character actually reports script mode, not just until it is
            // requested.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);
            yield return _cutscenePart2.PlaySevenInCapsule(_seven, input);
            yield return null;
            yield return _cutscenePart2.PlayBulletFromSevenToInjector(_seven);
            yield return PlayFreeDestroyChoice(input);
            yield return null;
            // Exactly one ending runs. If several flags were raised before this check, destroy
            // wins over freeing, and freeing wins over no input.
            if (_destroy) {
                yield return PlayDestroyCutscene();
            } else if (_freeing) {
                yield return PlayFreeingCutscene(input);
            } else if (_noInput) {
                yield return PlayControlCutscene();
            }
            UIEvents.StopSpeedrunTimer.Trigger();
            // The extra log cutscene plays only when exactly 25 logs are unlocked. With defaults
            // the first wait is 2 - 2 = 0 seconds. The log cutscene then stays on for 25 - 2 = 23
            // seconds between its fade in and fade out.
            if (GameManager.Instance.GetUnlockedLogs() == 25) {
                yield return new WaitForSeconds(_logPostCutsceneDelay - _logFadeToBlackTime);
                _finalCredits.gameObject.SetActive(false);
                _logPostCutsceneTrigger.SetActive(true);
                yield return new WaitForSeconds(_logFadeToBlackTime);
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _logFadeToBlackTime);
                yield return new WaitForSeconds(_logPostCutsceneDuration - _logFadeToBlackTime);
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _logFadeToBlackTime);
                yield return new WaitForSeconds(_logFadeToBlackTime);
            }
            yield return new WaitForSeconds(1);
            // Only the no-input and destroy endings show the final sentence, passing false and
            // true respectively. The freeing ending shows nothing here before the wait below.
            if (_noInput) {
                InputDeviceManager.Instance.ShowCursorAfterCutscene();
                UIManager.Instance.ShowFinalSentence(false);
            } else if (_destroy) {
                InputDeviceManager.Instance.ShowCursorAfterCutscene();
                UIManager.Instance.ShowFinalSentence(true);
            }
            // Blocks until the UI reports the final sentence gone, then fades from black and ends
            // the game.
            while (UIManager.Instance.LastSentenceVisible) {
                yield return null;
            }
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _logFadeToBlackTime);
            EndGame();
            yield return null;
        }

        /// <summary>
        /// Requests the mode every frame until the character's state reports it, then waits one
        /// more frame. There is no timeout, so a mode that is never reached keeps the cutscene
        /// waiting.
        /// </summary>
        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            while (_seven.CharacterMode.CurrentState != mode) {
                _seven.NextCharacterMode = mode;
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Runs the interactive choice. Each frame it adds up how long Free or Destroy is held and
        /// how long no input arrives, and passes these times to the animator. The loop ends only
        /// when SetFree, SetDestroy or SetNoInput raises a flag; it never raises one itself.
        /// </summary>
        private IEnumerator PlayFreeDestroyChoice(CharacterInputController input)
        {
            // When true, holding Free frees directly. When false, Free presses show the
            // FreeSentence texts instead.
            bool easterEggNotVisibleComplete = true;
            int freeTextIndex = 0;
            bool freeTextCompleted = false;
            bool sentenceFreeInEasterEggVisible = false;
            string sentenceFreeInEasterEgg = "";

            // Jump is not a direction, so a stick already held in a direction counts on the first
            // easter egg check.
            _lastInput = InputAction.Jump;
            _i0bFreeingSoundInstance.getDescription(out FMOD.Studio.EventDescription descriptionFree);
            _i0bDestroyingSoundInstance.getDescription(out FMOD.Studio.EventDescription descriptionDestroy);

            if (_languagesWithDefaultFont.Contains(GameManager.Instance.CurrentLanguage)) {
                _freeSentenceText.font = UITextsManager.Instance.GetFontForCurrentLanguage();
            } else {
                _freeSentenceText.font = _freeSentenceCustomFont;
            }
            GeneralSave.GameStatistics gameStatistics = default;
            // Direct freeing needs campaign stats that can be read, a valid campaign, and zero
            // kills. In every other case Free presses go to the sentences.
            if (GameManager.Instance.GetCampaignStats(ref gameStatistics)) {
                easterEggNotVisibleComplete = GameManager.Instance.IsCampaignValid() && gameStatistics.Kills == 0;
            } else {
                easterEggNotVisibleComplete = false;
            }
            float freeButtonPressedTime = 0;
            float destroyButtonPressedTime = 0;
            float noInputTimer = 0;
            float noInputCooldown = 0;
            // Clearing the flags here means only flags raised after the choice starts can end it.
            _destroy = false;
            _freeing = false;
            _noInput = false;
            _i0bControlSoundInstance.start();
            _freeActionButtonImage.SetImage();
            foreach (SpriteRenderer sprite in _freeTutorialSprites) {
                sprite.DOFade(1, 0.5f);
            }
            foreach (TextMeshPro text in _freeTutorialTexts) {
                text.DOFade(1, 0.5f);
            }
            _destroyActionButtonImage.SetImage();
            foreach (SpriteRenderer sprite in _destroyTutorialSprites) {
                sprite.DOFade(1, 0.5f);
            }
            foreach (TextMeshPro text in _destroyTutorialTexts) {
                text.DOFade(1, 0.5f);
            }
            yield return null;
            while (!_freeing && !_destroy && !_noInput) {
                // In development builds, F10 flips whether direct freeing is allowed and logs the
                // new state.
                if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F10)) {
                    easterEggNotVisibleComplete = !easterEggNotVisibleComplete;
                    if (easterEggNotVisibleComplete) {
                        Debug.Log("You can free");
                    } else {
                        Debug.Log("You cannot free");
                    }
                }
                // The timer and easter eggs advance only while no sentence is shown. A match found
                // here is consumed further down in the same frame.
                if (!_freeSenteceVisible) {
                    noInputTimer += Time.deltaTime;
                    sentenceFreeInEasterEggVisible = CheckEasterEgg(input, out sentenceFreeInEasterEgg);
                }
                _i0bFreeingSoundInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE freePlayback);
                _i0bDestroyingSoundInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE destroyPlayback);
                // A completed easter egg shows its sentence the same way a free sentence is shown,
                // and resets the no-input timer. If every free sentence was already shown, it also
                // schedules the button swap.
                if (sentenceFreeInEasterEggVisible) {
                    _freeSenteceVisible = true;
                    _freeSentenceText.text = sentenceFreeInEasterEgg;
                    noInputTimer = 0;
                    _animator.SetTrigger(_ANIMATOR_TRIGGER_FREE_SENTENCE);
                    if (freeTextIndex == UIIdMenuTexts.FreeSentence.Length) {
                        freeTextCompleted = true;
                        StartCoroutine(ChangeFreeButton(_DELAY_CHANGE_FREE_BUTTON));
                    }
                    sentenceFreeInEasterEggVisible = false;
                }
                // Free counts only when no sentence is shown, the sentences are not used up,
                // Destroy is not held, and the 0.5 s cooldown since the last release has run out.
                if (!_freeSenteceVisible && !freeTextCompleted && input.Free == InputStatus.InputButtonStatus.Pressed && input.Suicide != InputStatus.InputButtonStatus.Pressed && noInputCooldown <= 0) {
                    if (easterEggNotVisibleComplete) {
                        // The first frame of a hold starts the freeing animation and the vibration
                        // wave. Later frames only add time.
                        if (freeButtonPressedTime == 0) {
                            _i0b.loop = false;
                            _i0b.AnimationName = _i0bFreeingAnimation.name;
                            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.FineIncrease, InputStatus.VibrationPriority.Cutscene, 16, 1);
                        }
                        freeButtonPressedTime += Time.deltaTime;
                        noInputTimer = 0;                        
                        // If the previous freeing sound has stopped, a fresh instance is created
                        // and started, so a long hold keeps the sound going.
                        switch (freePlayback) {
                            case FMOD.Studio.PLAYBACK_STATE.PLAYING:
                                break;
                            case FMOD.Studio.PLAYBACK_STATE.STARTING:
                                break;
                            default:
                                _i0bFreeingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bFreeingSound);
                                _i0bFreeingSoundInstance.start();
                                break;
                        }
                    } else {
                        // Each time Free is held while no sentence is visible, the next
                        // FreeSentence text appears. With three texts, the third one marks the
                        // sentences complete, and Free no longer enters this branch.
                        if (freeTextIndex < UIIdMenuTexts.FreeSentence.Length) {
                            _freeSenteceVisible = true;
                            _freeSentenceText.text = UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.FreeSentence[freeTextIndex++]);
                            noInputTimer = 0;
                            _animator.SetTrigger(_ANIMATOR_TRIGGER_FREE_SENTENCE);
                            if (freeTextIndex == UIIdMenuTexts.FreeSentence.Length) {
                                freeTextCompleted = true;
                                StartCoroutine(ChangeFreeButton(_DELAY_CHANGE_FREE_BUTTON));
                            }
                        }
                    }
                } else {
                    // Releasing after a hold resets the held time and starts a 0.5 s cooldown
                    // before either choice can start again. It also stops the vibration and fades
                    // out the freeing sound.
                    if (freeButtonPressedTime != 0) {
                        freeButtonPressedTime = 0;
                        noInputCooldown = 0.5f;
                        InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                        if (freePlayback == FMOD.Studio.PLAYBACK_STATE.PLAYING || freePlayback == FMOD.Studio.PLAYBACK_STATE.STARTING) {
                            _i0bFreeingSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        }
                    }
                }
                // Destroy works like Free but has no sentence gate. It counts whenever no sentence
                // is shown, Free is not held, and the cooldown is over.
                if (!_freeSenteceVisible && input.Suicide == InputStatus.InputButtonStatus.Pressed && input.Free != InputStatus.InputButtonStatus.Pressed && noInputCooldown <= 0) {
                    if (destroyButtonPressedTime == 0) {
                        _i0b.loop = false;
                        _i0b.AnimationName = _i0bDestroyAnimation.name;
                        InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, 15, 1);
                    }
                    destroyButtonPressedTime += Time.deltaTime;
                    noInputTimer = 0;                    
                    switch (destroyPlayback) {
                        case FMOD.Studio.PLAYBACK_STATE.PLAYING:
                            break;
                        case FMOD.Studio.PLAYBACK_STATE.STARTING:
                            break;
                        default:
                            _i0bDestroyingSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_i0bDestroyingSound);
                            _i0bDestroyingSoundInstance.start();
                            break;
                    }
                } else {
                    if (destroyButtonPressedTime != 0) {
                        destroyButtonPressedTime = 0;
                        noInputCooldown = 0.5f;
                        InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                        if (destroyPlayback == FMOD.Studio.PLAYBACK_STATE.PLAYING || destroyPlayback == FMOD.Studio.PLAYBACK_STATE.STARTING) {
                            _i0bDestroyingSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        }
                    }
                } 
                // I0b goes back to the looping floating animation while a sentence is shown or
                // neither button is held. If both buttons are held, the current animation is left
                // as it is.
                if (_freeSenteceVisible) {
                    if (_i0b.AnimationName != _i0bFloatingAnimation.name) {
                        _i0b.loop = true;
                        _i0b.AnimationName = _i0bFloatingAnimation.name;
                    }
                } else if (input.Suicide != InputStatus.InputButtonStatus.Pressed && input.Free != InputStatus.InputButtonStatus.Pressed) {
                    if (_i0b.AnimationName != _i0bFloatingAnimation.name) {
                        _i0b.loop = true;
                        _i0b.AnimationName = _i0bFloatingAnimation.name;
                    }
                }
                _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_FREE, freeButtonPressedTime);
                _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_DESTROY, destroyButtonPressedTime);
                _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_NO_INPUT, noInputTimer);
                // The cooldown may end slightly below zero. The checks above test for <= 0, so
                // that is harmless.
                if (noInputCooldown > 0) {
                    noInputCooldown -= Time.deltaTime;
                }
                yield return null;
            }
            // Once a flag is raised, the animator timers and vibration are zeroed. The prompts
            // then fade out and the control sound is allowed to fade.
            _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_FREE, 0);
            _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_DESTROY, 0);
            _animator.SetFloat(_ANIMATOR_PARAMETER_TIMER_NO_INPUT, 0);
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            yield return null;
            foreach (SpriteRenderer sprite in _freeTutorialSprites) {
                sprite.DOFade(0, 0.5f);
            }
            foreach (TextMeshPro text in _freeTutorialTexts) {
                text.DOFade(0, 0.5f);
            }
            foreach (SpriteRenderer sprite in _destroyTutorialSprites) {
                sprite.DOFade(0, 0.5f);
            }
            foreach (TextMeshPro text in _destroyTutorialTexts) {
                text.DOFade(0, 0.5f);
            }
            _i0bControlSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            yield return null;
        }
        
        /// <summary>
        /// After the delay, the free prompt is relabelled with the destroy text and its button
        /// image is switched to the suicide action.
        /// </summary>
        private IEnumerator ChangeFreeButton(float delay)
        {
            yield return new WaitForSeconds(delay);
            _freeTextUIElement.SetKeyText(UIIdMenuTexts.Keys.DESTROY);
            _freeTextUIElement.TranslateAndSetText();
            _freeActionButtonImage.Action = InputStatus.InputActions.SUICIDE;
            _freeActionButtonImage.SetImage();
        }

        /// <summary>
        /// Advances every easter egg by this frame's new inputs. It returns true with a sentence
        /// when one egg completes. Buttons count on their Down frame. A stick direction counts when
        /// the other axis is within 0.1 and it differs from _lastInput. For each egg, any counted
        /// input that is not the expected one resets its progress, and a frame where every counted
        /// input matches advances it by one.
        /// </summary>
        private bool CheckEasterEgg(CharacterInputController input, out string sentence)
        {
            sentence = "";
            for (int i = 0; i < _easterEggs.Count; ++i) {
                int numberInputs = 0;
                bool finalCheck = true;
                // EasterEgg is a struct, so this is a copy. Changes persist only through the
                // writes back into _easterEggs below.
                EasterEgg easterEgg = _easterEggs[i];
                if (input.Suicide == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    _lastInput = InputAction.Destroy;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Destroy) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Destroy;
                    }
                }
                if (input.EquipmentButton1 == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.EquipmentButton1) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.EquipmentButton1;
                    }
                }
                if (input.EquipmentButton2 == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.EquipmentButton2) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.EquipmentButton2;
                    }
                }
                if (input.Free == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Free) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Free;
                    }
                }
                if (input.Hide == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Hide) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Hide;
                    }
                }
                if (input.Activate == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Activate) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Activate;
                    }
                }
                if (input.Jump == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Jump) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Jump;
                    }
                }
                if (input.Melee == InputStatus.InputButtonStatus.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Melee) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Melee;
                    }
                }
                // Directions are only stored in _lastInput on the last egg's pass, so every egg
                // compares this frame's stick against the same previous direction. Holding up
                // counts once: later frames skip it until the stick is centred.
                if (Mathf.Abs(input.MovementInput.x) < 0.1f && input.MovementInput.y > 0.1f && _lastInput != InputAction.Up) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Up) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Up;
                    }
                }
                if (Mathf.Abs(input.MovementInput.x) < 0.1f && input.MovementInput.y < -0.1 && _lastInput != InputAction.Down) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Down) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Down;
                    }
                }
                if (input.MovementInput.x > 0.1f && Mathf.Abs(input.MovementInput.y) < 0.1f && _lastInput != InputAction.Right) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Right) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Right;
                    }
                }
                if (input.MovementInput.x < -0.1f && Mathf.Abs(input.MovementInput.y) < 0.1f && _lastInput != InputAction.Left) {
                    ++numberInputs;
                    if (easterEgg.ButtonsSequence[easterEgg.IndexButton] != InputAction.Left) {
                        finalCheck = false;
                    }
                    if (i == _easterEggs.Count - 1) {
                        _lastInput = InputAction.Left;
                    }
                }
                // A centred stick clears _lastInput, so the same direction can count again.
                if (Mathf.Abs(input.MovementInput.x) < 0.1f && Mathf.Abs(input.MovementInput.y) < 0.1f) {
                    _lastInput = InputAction.None;
                }
                // Frames with no counted input leave progress untouched. For the sequence Up, Up,
                // Down, with the stick centred between the two Ups, IndexButton goes 1 then 2. A
                // Jump at that point resets it to 0, while Down takes it to 3 and completes the
                // egg.
                if (numberInputs > 0) {
                    if (finalCheck) {
                        ++easterEgg.IndexButton;
                    } else {
                        easterEgg.IndexButton = 0;
                    }
                    _easterEggs[i] = easterEgg;
                }
                // On completion the next sentence is returned, cycling through the list. Every
                // egg's progress is reset before returning, so later eggs are not checked this
                // frame.
                if (easterEgg.IndexButton == easterEgg.ButtonsSequence.Count) {
                    sentence = easterEgg.Sentence[easterEgg.IndexSentence];
                    ++easterEgg.IndexSentence;
                    if (easterEgg.IndexSentence == easterEgg.Sentence.Count) {
                        easterEgg.IndexSentence = 0;
                    }
                    _easterEggs[i] = easterEgg;
                    for (int j = 0; j < _easterEggs.Count; ++j) {
                        easterEgg = _easterEggs[j];
                        easterEgg.IndexButton = 0;
                        _easterEggs[j] = easterEgg;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flashes white, hides I0b, then waits for DestroyStartFadeToBlack before fading into the
        /// destroy cutscene. With defaults the cutscene trigger stays on for 60 - 0.2 = 59.8
        /// seconds before the fade to credits.
        /// </summary>
        private IEnumerator PlayDestroyCutscene()
        {
            _i0bDestroyEndingSoundInstance.start();
            foreach (ParticleSystem particleSystem in _desParticleSystems) {
                particleSystem.Play();
            }
            foreach (Collider2D ground in _desGroundsToDisable) {
                ground.enabled = false;
            }
            // Both the fade to white and the fade back use _desFadeToWhiteTime.
            // _desWhiteScreenTime only sets the gap between them.
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _desFadeToWhiteTime);
            yield return new WaitForSeconds(_desWhiteScreenTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _desFadeToWhiteTime);
            yield return new WaitForSeconds(_desI0bDeactivationDelay);
            _i0b.gameObject.SetActive(false);
            while (!_destroyFadeToBlack) {
                yield return null;
            }
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _desFadeToCutsceneTime);
            yield return new WaitForSeconds(_desFadeToCutsceneTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _desFadeToCutsceneTime);
            _desCutsceneTrigger.SetActive(true);
            yield return new WaitForSeconds(_desCutsceneDuration - _desFadeTimeToCredits);
            _desCutsceneTrigger.SetActive(false);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _desFadeTimeToCredits);
            yield return new WaitForSeconds(_desFadeTimeToCredits);
            // Achievements are checked half a second apart, ending with the one for this ending.
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteLevel5);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteGame);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReachEndingB);
            // The negative fade time makes PlayCredits skip its fade from color once the credits
            // start.
            yield return PlayCredits(true, Color.white, -1);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conFadeToBlackTime);
            _finalCredits.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Plays the free ending. I0b removes its light bullet, a second bullet is placed and
        /// handed the player's input, and the player must carry it to the injector and press
        /// Activate. Later steps wait for I0bCanFall and FreeExplosion.
        /// </summary>
        private IEnumerator PlayFreeingCutscene(CharacterInputController input)
        {
            _i0bFreePreEndingSoundInstance.start();
            ICinemachineCamera cinemachineVirtualCameraBase = CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera;
            bool bulletInPosition = false;
            // Cleared here so only calls made during this ending can advance it.
            _i0bCanFall = false;
            _freeExplosion = false;
            _lightBulletAnimatorPivot.SetActive(true);
            yield return new WaitForSeconds(_I0B_REMOVES_ITS_BULLET_ANIMATION_DURATION);
            _i0bLightBulletPivot.SetActive(true);
            // Parenting to the eye at zero local position puts the bullet exactly on the eye for
            // the flash.
            _i0bLightBulletPivot.transform.SetParent(_i0bEye.transform);
            _i0bLightBulletPivot.transform.localPosition = Vector3.zero;
            DOTween.To(() => _i0bLightBulletLight2D.intensity, x => _i0bLightBulletLight2D.intensity = x, _BULLET_FROM_SEVEN_FLASH_MAX_INTENSITY, _BULLET_FROM_SEVEN_FLASH_DURATION);
            StartCoroutine(PlayLigthBulletFlash(_i0bLightBulletFlashTime));
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidFineImpact, InputStatus.VibrationPriority.Cutscene, 1);
            yield return new WaitForSeconds(_BULLET_FROM_SEVEN_FLASH_DURATION);
            DOTween.To(() => _i0bLightBulletLight2D.intensity, x => _i0bLightBulletLight2D.intensity = x, 1.0f, _BULLET_FROM_SEVEN_FLASH_DURATION);
            // The true argument keeps the world position, so the tween below starts at the eye and
            // moves in this object's local space.
            _i0bLightBulletPivot.transform.SetParent(transform, true);
            _i0bLightBulletPivot.transform.DOLocalMove(_SECOND_BULLET_FROM_I0B_START_ANIMATION_POSITION, 0.5f);
            yield return new WaitForSeconds(_SECOND_BULLET_FROM_I0B_SHIFT_TIME);
            _animator.SetTrigger(_ANIMATOR_TRIGGER_BULLET_FROM_I0B);
            _freeLightBulletPivot.SetActive(true);
            // The position is relative to the parent, while the rotation is reset in world space.
            _freeLightBulletPivot.transform.localPosition = _FIRST_BULLET_FROM_I0B_POSITION;
            _freeLightBulletPivot.transform.rotation = Quaternion.identity;
            yield return null;
            // The input controller is set before Active, so both are in place when the bullet
            // physics is switched on.
            _freeLightBulletPhysics.SetInputController(input);
            _freeLightBulletPhysics.Active = true;
            _i0bLightBulletPivot.SetActive(false);
            _lightBulletAnimatorPivot.SetActive(false);
            yield return new WaitForSeconds(_I0B_DIES_FINAL_TIME);
            _i0b.loop = true;
            _i0b.AnimationName = _i0bFallDeadAnimation.name;
            while (!_i0bCanFall) {
                yield return null;
            }
            _animator.SetTrigger(_ANIMATOR_TRIGGER_I0B_FALL);
            _freeInteractInjectorTutorialSprite.DOFade(1, 0.5f);
            _freeInteractInjectorTutorialtext.DOFade(1, 0.5f);
            // Delivery needs both conditions on the same frame. With radius 3, a bullet 2.5 units
            // from the destination accepts Activate, and one at 3.5 ignores it.
            while (!bulletInPosition) {
                if (Vector2.Distance(_freeLightBulletPivot.transform.position, _freeBulletFinalDestination.position) <= _freeBulletInteractRadius) {
                    if (input.Activate == InputStatus.InputButtonStatus.Down || input.Activate == InputStatus.InputButtonStatus.Pressed) {
                        bulletInPosition = true;
                    }
                }
                yield return null;
            }
            _i0bFreePreEndingSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FMODUnity.RuntimeManager.PlayOneShot(_i0bFreeEndingSound, Vector3.zero);
            // Physics is disabled before the move tween. The tween must finish before the injector
            // animation is triggered.
            _freeLightBulletPhysics.enabled = false;
            _freeInteractInjectorTutorialSprite.DOFade(0, 0.5f);
            _freeInteractInjectorTutorialtext.DOFade(0, 0.5f);
            Tween tween = _freeLightBulletPivot.transform.DOMove(_freeBulletFinalDestination.position, _freeBulletMovementTime).SetEase(_freeBulletMovementCurve);
            yield return tween.WaitForCompletion();
            _animator.SetTrigger(_ANIMATOR_TRIGGER_ACTIVATE_INJECTOR_DOWN);
            yield return null;
            _freeLightBulletPivot.SetActive(false);
            while (!_freeExplosion) {
                yield return null;
            }
            foreach (ParticleSystem particleSystem in _freeInternalExplosionParticles) {
                particleSystem.Play();
            }
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.FineIncrease, InputStatus.VibrationPriority.Cutscene, _freeInternalExplosionTime, 1);
            yield return new WaitForSeconds(_freeInternalExplosionTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _freeFadeToWhiteTime);
            yield return new WaitForSeconds(_freeFadeToWhiteTime);
            _freeCutsceneTrigger.SetActive(true);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _freeFadeToWhiteTime);
            // With defaults this waits 60 - 1.5 - 0.2 = 58.3 seconds.
            yield return new WaitForSeconds(_freeCutsceneDuration - _fadeToCreditsTime - _BULLET_FROM_SEVEN_FLASH_DURATION);
            _freeCutsceneTrigger.SetActive(false);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _fadeToCreditsTime);
            yield return new WaitForSeconds(_fadeToCreditsTime);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteLevel5);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteGame);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReachEndingC);
            // The credits fade in from white over _freeFadeToWhiteTime.
            yield return PlayCredits(false, Color.white, _freeFadeToWhiteTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _freeFadeToWhiteTime);
            yield return new WaitForSeconds(_freeFadeToWhiteTime);
            _finalCredits.gameObject.SetActive(false);
            _freePostCutsceneTrigger.SetActive(true);
            yield return new WaitForSeconds(_freeFadeToWhiteTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _freeFadeToWhiteTime);
            // With defaults the post-credits cutscene holds for 25 - 0.5 - 1.5 - 0.2 = 22.8
            // seconds before fading to black.
            yield return new WaitForSeconds(_freePostCutsceneDuration - _freeFadeToWhiteTime - _fadeToCreditsTime - _BULLET_FROM_SEVEN_FLASH_DURATION);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conFadeToBlackTime);
            _freePostCutsceneTrigger.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Fades each flash sprite up over half the time and back over the other half, which is
        /// 0.375 s each way with 0.75. Their world rotation is reset every frame of that period, so
        /// they stay unrotated while their parent moves.
        /// </summary>
        private IEnumerator PlayLigthBulletFlash(float time)
        {
            float timer = 0;
            foreach (SpriteRenderer sprite in _i0bLightBulletFlashSprites) {
                sprite.DOFade(1, time / 2).SetLoops(2, LoopType.Yoyo);
            }
            while (timer < time) {
                foreach (SpriteRenderer sprite in _i0bLightBulletFlashSprites) {
                    sprite.transform.rotation = Quaternion.identity;
                }
                timer += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Plays the no-input ending. After the ending sound and _conCreditsDelay, it fades into
        /// the control cutscene, then plays the credits on a black theme that fades in from black.
        /// </summary>
        private IEnumerator PlayControlCutscene()
        {
            FMODUnity.RuntimeManager.PlayOneShot(_i0bControlEndingSound, Vector3.zero);
            yield return new WaitForSeconds(_conCreditsDelay);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conFadeToBlackTime);
            _conCutsceneActivator.SetActive(true);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conCutsceneDuration - _conFadeToBlackTime);
            _conCutsceneActivator.SetActive(false);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conFadeToBlackTime);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteLevel5);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompleteGame);
            yield return new WaitForSeconds(0.5f);
            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReachEndingA);
            yield return PlayCredits(true, Color.black, _conFadeToBlackTime);
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.black, _conFadeToBlackTime);
            yield return new WaitForSeconds(_conFadeToBlackTime);
            _finalCredits.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Activates the credits, mutes effect sounds, starts the credits music, then waits each
        /// frame until the credits report finished. StartCredits runs one frame after activation,
        /// and a fade time below zero skips the fade. The credits object stays active; each caller
        /// deactivates it after its own fade.
        /// </summary>
        private IEnumerator PlayCredits(bool blackTheme, Color fadeColor, float fadeTime)
        {
            _finalCredits.gameObject.SetActive(true);
            _finalCreditsInstance = FMODUnity.RuntimeManager.CreateInstance(_finalCreditsSound);
            SoundManager.Instance.MuteVFX();
            _finalCreditsInstance.start();
            yield return null;
            _finalCredits.StartCredits(blackTheme);
            yield return null;
            if (fadeTime >= 0) {
                UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, fadeColor, fadeTime);
            }
            while (!_finalCredits.CreditsFinished) {
                yield return null;
            }
            _finalCreditsInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            yield return null;
        }

        /// <summary>
        /// Signals the end of the cutscene before finishing the level with 0.
        /// </summary>
        private void EndGame()
        {
            UIEvents.CutsceneEnd.Trigger();
            GameManager.Instance.FinishLevel(0);
        }
    }

}
