/*
 * Drives a companion object's visual and sound feedback with DOTween: a timed activation run,
 * warning flashes on two halo sprites, a looping light sweep while the gun is full, and a teleport
 * flash. StartEffects, optionally after a delay, builds the end sequence first, sizes the start
 * and halo loops to EffectDuration minus that end sequence's length, and plays them. When the
 * start sequence completes, or StopEffects is called, TerminateEffects hands over to the end
 * sequence, whose completion sets Completed back to true. Completed gates the warning sequences,
 * which animate the same halo sprites as the activation run. Separately, Update steps a state
 * machine that alternates inner and outer light sweeps while IsFull is set, and
 * PlayTeleportingEffect holds off the inner sweep until the teleport finishes.
 */
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

//Simple script created to manage the effects of the new Drive Gun companion when active in combat.
namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The referenced transforms, lights and sprites are used without null checks, so they must be
    /// assigned in the Inspector; Start has to run before Reset or an end sequence so the mid
    /// shells' rest positions are captured.
    /// </summary>
    public class DriveGunCompanionVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// Played when the effects start and stopped in TerminateEffects, just as the end sequence
        /// begins.
        /// </summary>
        [SerializeField]
        private ParticleSystem _particleSystem;

        /// <summary>
        /// Total seconds of one activation, end sequence included; StartEffectsWithDelay subtracts
        /// the end sequence length to size the start and halo loops, and a value not larger than
        /// that length gives loop counts of zero or less.
        /// </summary>
        public float EffectDuration = 3f;

        /// <summary>
        /// The pivot is rocked by the start shake and turned back to zero rotation by the end
        /// sequence.
        /// </summary>
        [Header("Trembling")]
        [SerializeField]
        private Transform _dcPivot;
        /// <summary>
        /// Z angle in degrees the pivot swings to on each outward shake loop.
        /// </summary>
        [SerializeField]
        private float _maxAngleShake = 20f;
        /// <summary>
        /// Seconds per shake loop; each yoyo loop is either the swing out or the swing back.
        /// </summary>
        [SerializeField]
        private float _shakeTime = 0.1f;
        [SerializeField]
        private AnimationCurve _shakeCurve = new AnimationCurve();

        /// <summary>
        /// The main light pulses between its min and max intensities during the start run, while
        /// lights 2 and 3 only ramp up once.
        /// </summary>
        [Header("Translation lights")]
        [SerializeField]
        private Light2D _translationLightMain;
        [SerializeField]
        private Light2D _translationLight2;
        [SerializeField]
        private Light2D _translationLight3;
        /// <summary>
        /// Ramp time of lights 2 and 3, and also the offset at which the shell movement and shell
        /// light loops begin in the start sequence.
        /// </summary>
        [SerializeField]
        private float _translationLightSwitchTime = 1f;
        [SerializeField]
        private float _translationLightsMainMinIntensity = 0.7f;
        [SerializeField]
        private float _translationLightsMainMaxIntensity = 1f;
        [SerializeField]
        private float _translationLightsMaxIntensity = 1f;
        /// <summary>
        /// Length of one main light yoyo loop.
        /// </summary>
        [SerializeField]
        private float _translationLightMainFlashTime = 0.2f;
        [SerializeField]
        private AnimationCurve _translationLightsCurve = new AnimationCurve();

        [Header("Mid shells")]
        [SerializeField]
        private Transform _outerShell;
        [SerializeField]
        private Transform _midShell1;
        [SerializeField]
        private Transform _midShell2;
        [SerializeField]
        private Transform _midShell3;
        /// <summary>
        /// Rest positions captured in Start and restored by Reset and the end sequence; the zero
        /// defaults only hold until Start runs.
        /// </summary>
        private Vector3 _midShell1InitialPosition = Vector3.zero;
        private Vector3 _midShell2InitialPosition = Vector3.zero;
        private Vector3 _midShell3InitialPosition = Vector3.zero;
        /// <summary>
        /// Local positions the mid shells move to during the start run.
        /// </summary>
        [SerializeField]
        private Vector3 _midShell1FinalPosition = Vector3.zero;
        [SerializeField]
        private Vector3 _midShell2FinalPosition = Vector3.zero;
        [SerializeField]
        private Vector3 _midShell3FinalPosition = Vector3.zero;
        /// <summary>
        /// X and Y scale the mid shells grow to; Z stays at 1.
        /// </summary>
        [SerializeField]
        private float _midShellsFinalScale = 1.2f;
        [SerializeField]
        private float _midShellsMovementTime = 0.5f;
        [SerializeField]
        private AnimationCurve _midShellMovementCurve = new AnimationCurve();
        [SerializeField]
        private SpriteRenderer _midShellLight1;
        [SerializeField]
        private SpriteRenderer _midShellLight2;
        [SerializeField]
        private SpriteRenderer _midShellLight3;
        /// <summary>
        /// Length of one mid shell light fade loop.
        /// </summary>
        [SerializeField]
        private float _midShellSingleSwitchTime = 0.3f;

        [Header("Donut")]
        [SerializeField]
        private SpriteRenderer _innerDonutHalo;
        [SerializeField]
        private SpriteRenderer _outerDonutHalo;
        /// <summary>
        /// Length of one halo fade loop in the start run, and the time both halos take to fade out
        /// in the end sequence.
        /// </summary>
        [SerializeField]
        private float _donutHaloFlashTime = 0.5f;
        [SerializeField]
        private AnimationCurve _donutHaloFlashCurve = new AnimationCurve();

        /// <summary>
        /// Length of one halo flash loop in the death and observed sequences.
        /// </summary>
        [Header("Danger effects")]
        [SerializeField]
        private float _dangerFlashTime = 0.1f;
        /// <summary>
        /// Total time those warning sequences aim for; divided by the flash time to get their loop
        /// count.
        /// </summary>
        [SerializeField]
        private float _dangerEffectsTime = 2f;

        /// <summary>
        /// Radius of the circle the full-feedback light follows during an outer sweep.
        /// </summary>
        [SerializeField]
        [Range(0f, 1.5f)]
        private float _driveGunFullOuterRadius = 1f;
        /// <summary>
        /// Seconds for one 360 degree sweep; also the light's whole fade, half rising and half
        /// falling.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _driveGunFullRotationTime = 5f;
        /// <summary>
        /// Pause in the StopInner state before an outer sweep starts.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _driveGunFullDelayInnerToOuterRotation = 0.3f;
        /// <summary>
        /// Pause in the StopOuter state before an inner sweep starts, which includes the wait right
        /// after IsFull becomes true.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _driveGunFullDelayOuterToInnerRotation = 5f;
        /// <summary>
        /// Each of these emits one particle at the start of every sweep.
        /// </summary>
        [SerializeField]
        private List<ParticleSystem> _pulseWaveParticles = new List<ParticleSystem>();
        /// <summary>
        /// Delay between a sweep's pulse and the light starting to turn and fade in.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _driveGunFullDelayLightOnPulseWave = 0.1f;
        [Header("Drive Gun full feedback")]
        [SerializeField]
        private Light2D _driveGunFullLight;

        /// <summary>
        /// Fade-in time and fade-out time of each teleport flash.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _teleportingFlashEaseTime = 0.3f;
        /// <summary>
        /// Time a flash holds at full alpha between its fade in and fade out.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _teleportingFlashDuration = 0.05f;
        /// <summary>
        /// Offset of the first flash from the start of the teleport sequence.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _teleportingFlashDelay = 0.1f;
        [SerializeField]
        private AnimationCurve _teleportingFlashCurve = new AnimationCurve();
        [Header("Teleporting")]
        [SerializeField]
        private SpriteRenderer _teleportingFlashSpriteWithBullets1;
        [SerializeField]
        private SpriteRenderer _teleportingFlashSpriteWithBullets2;
        [SerializeField]
        private SpriteRenderer _teleportingFlashSpriteWithoutBullets;
        /// <summary>
        /// Scale the whole object shrinks to while it is away.
        /// </summary>
        [SerializeField]
        private Vector3 _teleportingScalingValues = new Vector3(0.1f, 0.1f, 1f);
        [SerializeField]
        [Min(0f)]
        private float _teleportingScalingTime = 0.2f;
        [SerializeField]
        [Min(0f)]
        [Tooltip("Scaling delay on teleporting start.")]
        private float _teleportingDisappearanceScalingDelay;
        [SerializeField]
        [Min(0f)]
        [Tooltip("Scaling delay after flash sprites reappear at the teleport destination.")]
        private float _teleportingReappearanceScalingDelay;
        [SerializeField]
        private AnimationCurve _teleportingScalingCurve = new AnimationCurve();
        /// <summary>
        /// Gap between the end of the first flash's fade out and the start of the second flash.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _teleportingNoCompanionTime = 0.2f;

        [Header("Sounds")]
        [SerializeField]
        private DriveGunSoundEffects _sfx;

        /// <summary>
        /// True while idle: set by Start, Reset and the end sequence's completion, and false from
        /// StartEffectsWithDelay onward; the warning sequences only start while it is true.
        /// </summary>
        public bool Completed { get; private set; }
        /// <summary>
        /// Each sequence field is killed before it is rebuilt, so only one instance per field runs
        /// at a time.
        /// </summary>
        private Sequence _tweenSequenceStart;
        private Sequence _tweenSequenceEnd;
        private Sequence _tweenSequenceInnerDonut;
        private Sequence _tweenSequenceOuterDonut;
        private Sequence _tweenSequenceCharacterDeath;
        private Sequence _tweenSequenceCharacterObserved;
        private Sequence _tweenSequenceTeleporting;
        /// <summary>
        /// Pending delayed call to StartEffectsWithDelay, replaced by a new StartEffects call and
        /// killed by StopEffects.
        /// </summary>
        private Tween _tweenDelay;
        private Tween _tweenFullFeedback;
        /// <summary>
        /// Length of the end sequence without its halo fades, set by InitializeEndSequence and read
        /// by StartEffectsWithDelay.
        /// </summary>
        private float _endTimeAnimation;
        /// <summary>
        /// Stored by StartEffects so a delayed start still knows which halo loops to play.
        /// </summary>
        private bool _flashInnerDonut;
        private bool _flashOuterDonut;
        /// <summary>
        /// Set when a death sequence plays; it blocks the observed sequence until Start or Reset
        /// clears it.
        /// </summary>
        [HideInInspector]
        public bool CharacterDeathPlayed;
        /// <summary>
        /// Current sweep angle in degrees; the sweep ends when it passes the final angle, one full
        /// turn after its random start.
        /// </summary>
        private float _driveGunFullActualAngle;
        private float _driveGunFullFinalAngle;
        /// <summary>
        /// Backing field of IsFull; setting it starts the sweep cycle, and clearing it lets the
        /// cycle drop back to None after the current sweep.
        /// </summary>
        private bool _isFull;
        /// <summary>
        /// States of the sweep cycle: the Stop states are pauses and the Rotation states animate
        /// the light, in the order None, StopOuter, InnerRotation, StopInner, OuterRotation, then
        /// StopOuter again.
        /// </summary>
        public enum FullFeedbackState
        {
            None,
            StopInner,
            StopOuter,
            InnerRotation,
            OuterRotation
        }
        private FullFeedbackState _fullFeedbackState = FullFeedbackState.None;
        /// <summary>
        /// Shared timer: it counts the pause in a Stop state, then the light delay in a Rotation
        /// state, and is reset at each transition that needs a fresh count.
        /// </summary>
        private float _rotationTimerDelay = 0f;
        /// <summary>
        /// True from PlayTeleportingEffect until its sequence completes; while set, the cycle waits
        /// in StopOuter.
        /// </summary>
        private bool _isTeleporting = false;

        /// <summary>
        /// Captures the mid shell rest positions before any start run moves them, and marks the
        /// effects idle.
        /// </summary>
        private void Start()
        {
            _midShell1InitialPosition = _midShell1.localPosition;
            _midShell2InitialPosition = _midShell2.localPosition;
            _midShell3InitialPosition = _midShell3.localPosition;

            Completed = true;
            CharacterDeathPlayed = false;
        }

        /// <summary>
        /// Kills the tracked sequences and puts the lights, halos, shell lights, flash sprites,
        /// shells and object scale back to rest, then clears the sweep cycle, the teleport flag and
        /// the death flag.
        /// </summary>
        public void Reset()
        {
            // Kill(false) stops each tween where it is without completing it, so no OnComplete
            // callback runs; the assignments below then set the rest values directly.
            if (_tweenSequenceCharacterDeath != null)
                _tweenSequenceCharacterDeath.Kill(false);
            if (_tweenSequenceEnd != null)
                _tweenSequenceEnd.Kill(false);
            if (_tweenSequenceInnerDonut != null)
                _tweenSequenceInnerDonut.Kill(false);
            if (_tweenSequenceOuterDonut != null)
                _tweenSequenceOuterDonut.Kill(false);
            if (_tweenSequenceStart != null)
                _tweenSequenceStart.Kill(false);
            if (_tweenSequenceCharacterObserved != null)
                _tweenSequenceCharacterObserved.Kill(false);
            if (_tweenFullFeedback != null)
                _tweenFullFeedback.Kill(false);
            if (_tweenSequenceTeleporting != null)
                _tweenSequenceTeleporting.Kill(false);

            _dcPivot.localRotation = new Quaternion(0f, 0f, 0f, 0f);
            _translationLightMain.intensity = 0f;
            _translationLight2.intensity = 0f;
            _translationLight3.intensity = 0f;
            _midShellLight1.SetAlpha(0f);
            _midShellLight2.SetAlpha(0f);
            _midShellLight3.SetAlpha(0f);
            _innerDonutHalo.color = _innerDonutHalo.color.SetAlpha(0f);
            _outerDonutHalo.color = _outerDonutHalo.color.SetAlpha(0f);
            _outerShell.localScale = Vector3.one;
            _midShell1.localScale = Vector3.one;
            _midShell2.localScale = Vector3.one;
            _midShell3.localScale = Vector3.one;
            _midShell1.localPosition = _midShell1InitialPosition;
            _midShell2.localPosition = _midShell2InitialPosition;
            _midShell3.localPosition = _midShell3InitialPosition;
            _driveGunFullLight.intensity = 0f;
            _fullFeedbackState = FullFeedbackState.None;
            _rotationTimerDelay = 0f;
            // Idle again, so the warning sequences can play.
            Completed = true;
            CharacterDeathPlayed = false;
            _teleportingFlashSpriteWithBullets1.SetAlpha(0f);
            _teleportingFlashSpriteWithBullets2.SetAlpha(0f);
            _teleportingFlashSpriteWithoutBullets.SetAlpha(0f);
            _teleportingFlashSpriteWithBullets1.transform.localPosition = Vector3.zero;
            _teleportingFlashSpriteWithBullets2.transform.localPosition = Vector3.zero;
            _teleportingFlashSpriteWithoutBullets.transform.localPosition = Vector3.zero;
            // Undoes any teleport shrink.
            transform.localScale = Vector3.one;
            _isTeleporting = false;
        }

        private void Update()
        {
            // Outside the Play state the sweep cycle is frozen, because its timer and angle only
            // advance here.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play)
                return;
            FullFeedbackRotation();
        }

        /// <summary>
        /// Advances the sweep cycle by one frame. A sweep turns 360 / _driveGunFullRotationTime
        /// degrees per second: with a rotation time of 5 that is 72 degrees per second, so a lap
        /// from 100 to 460 degrees takes 5 seconds after the light delay. Inner sweeps spin the
        /// light in place and outer sweeps carry it around a circle. Clearing IsFull never cuts a
        /// sweep short; the cycle returns to None from the next Stop state.
        /// </summary>
        private void FullFeedbackRotation()
        {
            if (_fullFeedbackState == FullFeedbackState.None && _isFull)
            {
                // Entering StopOuter makes the first sweep an inner one, started after the
                // outer-to-inner pause.
                _fullFeedbackState = FullFeedbackState.StopOuter;
            }
            else
            {
                if (_fullFeedbackState == FullFeedbackState.InnerRotation)
                {
                    // The timer runs until it passes the light delay, matching the SetDelay on the
                    // intensity tween, and then stays put while the angle advances.
                    if (_rotationTimerDelay > _driveGunFullDelayLightOnPulseWave)
                    {
                        // Degrees per second times the frame time; the light turns about its own
                        // center.
                        _driveGunFullActualAngle += 360f / _driveGunFullRotationTime * Time.deltaTime;
                        _driveGunFullLight.transform.localRotation = Quaternion.Euler(0f, 0f, _driveGunFullActualAngle);
                    }
                    else
                    {
                        _rotationTimerDelay += Time.deltaTime;
                    }

                    // One full lap done: switch to the inner-to-outer pause, restart its timer,
                    // and set the light centered and dark for the pause.
                    if (_driveGunFullActualAngle > _driveGunFullFinalAngle)
                    {
                        _fullFeedbackState = FullFeedbackState.StopInner;
                        _rotationTimerDelay = 0f;
                        _driveGunFullLight.transform.localPosition = Vector3.zero;
                        //Reset
                        _driveGunFullLight.intensity = 0f;
                    }
                }
                else if (_fullFeedbackState == FullFeedbackState.OuterRotation)
                {
                    if (_rotationTimerDelay > _driveGunFullDelayLightOnPulseWave)
                    {
                        _driveGunFullActualAngle += 360f / _driveGunFullRotationTime * Time.deltaTime;
                        // Places the light on a circle of _driveGunFullOuterRadius around the
                        // parent's origin; at 90 degrees with radius 1 it sits at (0, 1).
                        _driveGunFullLight.transform.localPosition = new Vector3(Mathf.Cos(_driveGunFullActualAngle * Mathf.Deg2Rad) * _driveGunFullOuterRadius, Mathf.Sin(_driveGunFullActualAngle * Mathf.Deg2Rad) * _driveGunFullOuterRadius, 0f);
                        // Rotating by the angle minus 90 points the light's local up axis away
                        // from the center as it orbits.
                        _driveGunFullLight.transform.localRotation = Quaternion.Euler(0f, 0f, _driveGunFullActualAngle - 90f);
                    }
                    else
                    {
                        _rotationTimerDelay += Time.deltaTime;
                    }

                    if (_driveGunFullActualAngle > _driveGunFullFinalAngle)
                    {
                        // Lap done: back to the outer-to-inner pause, with the light centered and
                        // dark.
                        _fullFeedbackState = FullFeedbackState.StopOuter;
                        _rotationTimerDelay = 0f;
                        _driveGunFullLight.transform.localPosition = Vector3.zero;
                        _driveGunFullLight.intensity = 0f;
                    }
                }
                else
                {
                    if (_fullFeedbackState == FullFeedbackState.StopOuter)
                    {
                        // IsFull was cleared, so the cycle stops here instead of starting another
                        // sweep.
                        if (!_isFull)
                        {
                            _fullFeedbackState = FullFeedbackState.None;
                        }
                        else
                        {
                            // The inner sweep waits out both the pause and any teleport; the timer
                            // keeps counting during a teleport, and the teleport's completion also
                            // pushes it past the pause.
                            if (_rotationTimerDelay > _driveGunFullDelayOuterToInnerRotation && !_isTeleporting)
                            {
                                _fullFeedbackState = FullFeedbackState.InnerRotation;
                                // Integer overload of Random.Range, so the start angle is 0 to
                                // 359, and the sweep ends after exactly one turn.
                                _driveGunFullActualAngle = Random.Range(0, 360);
                                _driveGunFullFinalAngle = _driveGunFullActualAngle + 360f;

                                //Fade in fade out
                                if (_tweenFullFeedback != null)
                                    _tweenFullFeedback.Kill(false);
                                // Intensity rises to 1 over half the rotation time after the light
                                // delay, and the second yoyo loop brings it back to its value at
                                // tween start, which is 0 after a previous lap; with the defaults
                                // it runs 0.1 + 2.5 + 2.5 = 5.1 seconds, in step with the lap.
                                _tweenFullFeedback = DOTween.To(() => _driveGunFullLight.intensity, x => _driveGunFullLight.intensity = x, 1f, _driveGunFullRotationTime / 2f).SetDelay(_driveGunFullDelayLightOnPulseWave).SetLoops(2, LoopType.Yoyo);

                                //Pulse wave
                                foreach (ParticleSystem ps in _pulseWaveParticles)
                                    ps.Emit(1);
                                // The timer restarts so the Rotation state can measure the light
                                // delay.
                                _rotationTimerDelay = 0f;
                            }
                            else
                            {
                                _rotationTimerDelay += Time.deltaTime;
                            }
                        }
                    }
                    else if (_fullFeedbackState == FullFeedbackState.StopInner)
                    {
                        if (!_isFull)
                        {
                            _fullFeedbackState = FullFeedbackState.None;
                        }
                        else
                        {
                            // Outer sweeps only wait for the pause; a teleport does not hold them.
                            if (_rotationTimerDelay > _driveGunFullDelayInnerToOuterRotation)
                            {
                                _fullFeedbackState = FullFeedbackState.OuterRotation;
                                // Same random start and one-turn end as the inner sweep.
                                _driveGunFullActualAngle = Random.Range(0, 360);
                                _driveGunFullFinalAngle = _driveGunFullActualAngle + 360f;

                                //Fade in fade out
                                if (_tweenFullFeedback != null)
                                    _tweenFullFeedback.Kill(false);
                                _tweenFullFeedback = DOTween.To(() => _driveGunFullLight.intensity, x => _driveGunFullLight.intensity = x, 1f, _driveGunFullRotationTime / 2f).SetDelay(_driveGunFullDelayLightOnPulseWave).SetLoops(2, LoopType.Yoyo);

                                //Pulse wave
                                foreach (ParticleSystem ps in _pulseWaveParticles)
                                    ps.Emit(1);
                                _rotationTimerDelay = 0f;
                            }
                            else
                            {
                                _rotationTimerDelay += Time.deltaTime;
                            }
                        }
                    }
                }
            }
        }

        //Effects on start sequence.
        private void InitializeStartSequence(float _startDuration)
        {
            // Builds the paused activation sequence for _startDuration seconds, which is
            // EffectDuration minus the end sequence length. Each looped part rounds its loop count
            // up to an even number so its yoyo finishes back at the starting value.
            if (_tweenSequenceStart != null)
                _tweenSequenceStart.Kill(false);
            _tweenSequenceStart = DOTween.Sequence();
            // The switch-on sound sits at time 0, so it fires as soon as the sequence plays.
            _tweenSequenceStart.InsertCallback(0f, () =>
            {
                _sfx.PlayCompanionSwitchOn(this.transform);
            });

            //Shake
            int num = (int)((_startDuration - _midShellsMovementTime) / _shakeTime);
            // The shake fills the time left after the shell move: with a start duration of 2.25, a
            // move of 0.5 and a shake time of 0.25, 1.75 / 0.25 gives 7 loops, rounded up to 8, so
            // the pivot ends at its starting rotation.
            if (num % 2 != 0)
                num++;
            _dcPivot.localRotation = new Quaternion(0f, 0f, 0f, 0f);
            // Each loop alternates between swinging to _maxAngleShake and swinging back, shaped by
            // the shake curve.
            _tweenSequenceStart.Insert(0f, _dcPivot.DOLocalRotate(new Vector3(0f, 0f, _maxAngleShake), _shakeTime).SetLoops(num, LoopType.Yoyo).SetEase(_shakeCurve));

            //Main light
            num = (int)(_startDuration / _translationLightMainFlashTime);
            if (num % 2 != 0)
                num++;
            // The main light starts from its minimum, so the yoyo pulses between the minimum and
            // maximum intensities. Each loop lasts the flash time, matching the loop count.
            _translationLightMain.intensity = _translationLightsMainMinIntensity;
            _tweenSequenceStart.Insert(0f, DOTween.To(() => _translationLightMain.intensity, x => _translationLightMain.intensity = x, _translationLightsMainMaxIntensity, _translationLightMainFlashTime).SetEase(_translationLightsCurve).SetLoops(num, LoopType.Yoyo));


            //Translation lights
            _tweenSequenceStart.Insert(0f, DOTween.To(() => _translationLight2.intensity, x => _translationLight2.intensity = x, _translationLightsMaxIntensity, _translationLightSwitchTime).SetEase(_translationLightsCurve));
            // This and the previous tween ramp lights 2 and 3 once from their current intensity to
            // the max, where they stay until the end sequence fades them.
            _tweenSequenceStart.Insert(0f, DOTween.To(() => _translationLight3.intensity, x => _translationLight3.intensity = x, _translationLightsMaxIntensity, _translationLightSwitchTime).SetEase(_translationLightsCurve));

            //Mid shells
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _outerShell.DOScale(Vector3.zero, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            // Shell motion starts once the translation lights finish ramping: the outer shell
            // shrinks to nothing while the mid shells move out, all over the same movement time.
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell1.DOLocalMove(_midShell1FinalPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell2.DOLocalMove(_midShell2FinalPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell3.DOLocalMove(_midShell3FinalPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            // The scale tweens use the default ease, not the movement curve.
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell1.DOScale(new Vector3(_midShellsFinalScale, _midShellsFinalScale, 1), _midShellsMovementTime));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell2.DOScale(new Vector3(_midShellsFinalScale, _midShellsFinalScale, 1), _midShellsMovementTime));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShell3.DOScale(new Vector3(_midShellsFinalScale, _midShellsFinalScale, 1), _midShellsMovementTime));

            //Mid shells lights
            num = (int)(_startDuration / _midShellSingleSwitchTime);
            // The shell light loops start at the switch time but are counted over the whole start
            // duration; with a start duration of 2, a switch time of 1 and a loop time of 0.3, 6
            // loops run from 1 to 2.8, and the sequence lasts until its latest tween ends.
            if (num % 2 != 0)
                num++;
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShellLight1.DOFade(1f, _midShellSingleSwitchTime).SetLoops(num, LoopType.Yoyo));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShellLight2.DOFade(1f, _midShellSingleSwitchTime).SetLoops(num, LoopType.Yoyo));
            _tweenSequenceStart.Insert(_translationLightSwitchTime, _midShellLight3.DOFade(1f, _midShellSingleSwitchTime).SetLoops(num, LoopType.Yoyo));
            // Completion hands over to the end sequence through TerminateEffects.
            _tweenSequenceStart.OnComplete(TerminateEffects);
            // Built paused; StartEffectsWithDelay plays it.
            _tweenSequenceStart.Pause();
        }

        //Effects of the period that follows close, before the end of the effect.
        private void InitializeEndSequence()
        {
            // Builds the paused sequence that returns every change of the start run to rest in
            // parallel and fades both halos out.
            if (_tweenSequenceEnd != null)
                _tweenSequenceEnd.Kill(false);
            _tweenSequenceEnd = DOTween.Sequence();

            //Shell effects
            _tweenSequenceEnd.Insert(0f, _dcPivot.DOLocalRotate(new Vector3(0f, 0f, 0f), _shakeTime).SetEase(_shakeCurve));

            //Translation lights
            _tweenSequenceEnd.Insert(0f, DOTween.To(() => _translationLightMain.intensity, x => _translationLightMain.intensity = x, 0f, _translationLightSwitchTime).SetEase(_translationLightsCurve));
            _tweenSequenceEnd.Insert(0f, DOTween.To(() => _translationLight2.intensity, x => _translationLight2.intensity = x, 0f, _translationLightSwitchTime).SetEase(_translationLightsCurve));
            _tweenSequenceEnd.Insert(0f, DOTween.To(() => _translationLight3.intensity, x => _translationLight3.intensity = x, 0f, _translationLightSwitchTime).SetEase(_translationLightsCurve));

            //Mid shells
            _tweenSequenceEnd.Insert(0f, _outerShell.DOScale(Vector3.one, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceEnd.Insert(0f, _midShell1.DOLocalMove(_midShell1InitialPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceEnd.Insert(0f, _midShell2.DOLocalMove(_midShell2InitialPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceEnd.Insert(0f, _midShell3.DOLocalMove(_midShell3InitialPosition, _midShellsMovementTime).SetEase(_midShellMovementCurve));
            _tweenSequenceEnd.Insert(0f, _midShell1.DOScale(Vector3.one, _midShellsMovementTime));
            _tweenSequenceEnd.Insert(0f, _midShell2.DOScale(Vector3.one, _midShellsMovementTime));
            _tweenSequenceEnd.Insert(0f, _midShell3.DOScale(Vector3.one, _midShellsMovementTime));
            _tweenSequenceEnd.Insert(0f, _midShellLight1.DOFade(0f, _midShellSingleSwitchTime));
            _tweenSequenceEnd.Insert(0f, _midShellLight2.DOFade(0f, _midShellSingleSwitchTime));
            _tweenSequenceEnd.Insert(0f, _midShellLight3.DOFade(0f, _midShellSingleSwitchTime));

            //Donut fade in fade out
            _endTimeAnimation = _tweenSequenceEnd.Duration();
            // _endTimeAnimation, read just above, excludes these halo fades; with a shake time of
            // 0.1, a switch time of 1, a move of 0.5 and a shell light time of 0.3 it is 1, the
            // longest of those tweens.
            _tweenSequenceEnd.Insert(0f, _innerDonutHalo.DOFade(0f, _donutHaloFlashTime).SetEase(_donutHaloFlashCurve));
            _tweenSequenceEnd.Insert(0f, _outerDonutHalo.DOFade(0f, _donutHaloFlashTime).SetEase(_donutHaloFlashCurve));
            // Only this completion marks the effects idle again after a run.
            _tweenSequenceEnd.OnComplete(() => { Completed = true; });

            // Played by TerminateEffects.
            _tweenSequenceEnd.Pause();
        }

        //Loops for donut halo
        private void InitializeDonutHalo(float startDuration)
        {
            // Builds the two paused halo loops of the start run; StartEffectsWithDelay plays each
            // only if its flag is set. With a duration of 2 and a flash time of 0.5, each runs 4
            // yoyo loops and ends transparent.
            if (_tweenSequenceInnerDonut != null)
                _tweenSequenceInnerDonut.Kill(false);
            if (_tweenSequenceOuterDonut != null)
                _tweenSequenceOuterDonut.Kill(false);

            //Inner donut
            int loops = (int)(startDuration / _donutHaloFlashTime);
            if (loops % 2 != 0)
                loops++;
            _tweenSequenceInnerDonut = DOTween.Sequence();
            _tweenSequenceInnerDonut.Insert(0f, _innerDonutHalo.DOFade(1f, _donutHaloFlashTime).SetEase(_donutHaloFlashCurve).SetLoops(loops, LoopType.Yoyo));
            // Only the inner halo sequence is kept alive after completion; both are killed in
            // TerminateEffects and before being rebuilt.
            _tweenSequenceInnerDonut.SetAutoKill(false);
            // Forces the halo fully transparent when its loops end.
            _tweenSequenceInnerDonut.OnComplete(() => { _innerDonutHalo.SetAlpha(0f); });
            _tweenSequenceInnerDonut.Pause();

            //Outer donut
            loops = (int)(startDuration / _donutHaloFlashTime);
            if (loops % 2 != 0)
                loops++;
            _tweenSequenceOuterDonut = DOTween.Sequence();
            _tweenSequenceOuterDonut.Insert(0f, _outerDonutHalo.DOFade(1f, _donutHaloFlashTime).SetEase(_donutHaloFlashCurve).SetLoops(loops, LoopType.Yoyo));
            _tweenSequenceOuterDonut.OnComplete(() => { _outerDonutHalo.SetAlpha(0f); });
            _tweenSequenceOuterDonut.Pause();
        }

        //Sequence to signal that the character is about to die.
        private void InitializeCharacterDeath()
        {
            // Builds the paused warning flash on both halos, with the two sprites flashing in
            // opposite phase.
            if (_tweenSequenceCharacterDeath != null)
                _tweenSequenceCharacterDeath.Kill(false);
            // With a danger time of 2 and a flash time of 0.25 this gives 8 loops; an odd count
            // would be raised by one.
            int loops = (int)(_dangerEffectsTime / _dangerFlashTime);
            if (loops % 2 != 0)
                loops++;

            //Init halo state
            _innerDonutHalo.SetAlpha(0f);

            //Inner donut
            _tweenSequenceCharacterDeath = DOTween.Sequence();
            // The inner halo was just set to 0, so the target is 1, and the even loop count brings
            // it back to 0 at the end.
            _tweenSequenceCharacterDeath.Insert(0f, _innerDonutHalo.DOFade(_innerDonutHalo.color.a < 0.5f ? 1 : 0, _dangerFlashTime).SetLoops(loops, LoopType.Yoyo));

            //Outer donut
            _outerDonutHalo.SetAlpha(1f);
            // The outer halo starts at 1, so it fades to 0 first; one loop fewer makes the count
            // odd, so it ends at 0 one flash earlier than the inner halo, at 1.75 seconds in the
            // example above.
            _tweenSequenceCharacterDeath.Insert(0f, _outerDonutHalo.DOFade(_outerDonutHalo.color.a < 0.5f ? 1 : 0, _dangerFlashTime).SetLoops(loops - 1, LoopType.Yoyo));

            //Sequence callback
            _tweenSequenceCharacterDeath.OnComplete(() => 
            {
                // Both halos end transparent whatever value their last tween reached.
                _innerDonutHalo.SetAlpha(0f);
                _outerDonutHalo.SetAlpha(0f);
            });

            // Played by StartCharacterDeathEffects.
            _tweenSequenceCharacterDeath.Pause();
        }

        /// <summary>
        /// Returns the inner light for inverse fade effects
        /// </summary>
        /// <returns></returns>
        public SpriteRenderer GetInnerHaloLight()
        {
            return _innerDonutHalo;
        }

        /// <summary>
        /// Returns the outer light for inverse fade effects
        /// </summary>
        /// <returns></returns>
        public SpriteRenderer GetOuterHaloLight()
        {
            return _outerDonutHalo;
        }

        //Sequence to signal that the player has been observed by other characters.
        private void InitializeCharacterObserved()
        {
            // Same timing and phase rules as the death sequence, kept in its own field so the two
            // are started and killed independently.
            if (_tweenSequenceCharacterObserved != null)
                _tweenSequenceCharacterObserved.Kill(false);
            int loops = (int)(_dangerEffectsTime / _dangerFlashTime);
            if (loops % 2 != 0)
                loops++;

            //Init halo state
            _innerDonutHalo.SetAlpha(0f);

            //Inner donut
            _tweenSequenceCharacterObserved = DOTween.Sequence();
            _tweenSequenceCharacterObserved.Insert(0f, _innerDonutHalo.DOFade(_innerDonutHalo.color.a < 0.5f ? 1 : 0, _dangerFlashTime).SetLoops(loops, LoopType.Yoyo));

            //Outer donut
            _outerDonutHalo.SetAlpha(1f);
            _tweenSequenceCharacterObserved.Insert(0f, _outerDonutHalo.DOFade(_outerDonutHalo.color.a < 0.5f ? 1 : 0, _dangerFlashTime).SetLoops(loops - 1, LoopType.Yoyo));

            //Sequence callback
            _tweenSequenceCharacterObserved.OnComplete(() => 
            {
                _innerDonutHalo.SetAlpha(0f);
                _outerDonutHalo.SetAlpha(0f);
            });

            _tweenSequenceCharacterObserved.Pause();
        }


        //Starts all the effect sequences after the specific delay.
        public void StartEffects(bool flashInnerDonut, bool flashOuterDonut, float delay = 0f)
        {
            // Stored for StartEffectsWithDelay, which reads them when the start actually happens.
            _flashInnerDonut = flashInnerDonut;
            _flashOuterDonut = flashOuterDonut;
            // A new call replaces any pending delayed start.
            if (_tweenDelay != null)
                _tweenDelay.Kill(false);
            // A delay of zero or less starts at once, inside this call.
            if (delay > 0f)
            {
                _tweenDelay = DOVirtual.DelayedCall(delay, StartEffectsWithDelay);
            }
            else
            {
                StartEffectsWithDelay();
            }
        }

        //Stops the effects of the companion.
        public void StopEffects()
        {            
            // Cancels a pending delayed start, then rebuilds the end sequence before
            // TerminateEffects plays it.
            _tweenDelay.Kill(false);
            InitializeEndSequence();
            TerminateEffects();
        }

        //Starts the character death sequence.
        public void StartCharacterDeathEffects()
        {
            // Plays only while idle, so it cannot overlap a start or end sequence, which also
            // animate the halos.
            if (Completed)
            {
                InitializeCharacterDeath();
                _tweenSequenceCharacterDeath.Play();
                // From here the observed sequence is blocked until Start or Reset.
                CharacterDeathPlayed = true;
            }
        }

        //Starts the character observed sequence.
        public void StartCharacterObservedCharacters()
        {
            // Skipped during a run and after a death sequence has played.
            if (Completed && !CharacterDeathPlayed)
            {
                if (_tweenSequenceCharacterObserved != null)
                    _tweenSequenceCharacterObserved.Kill(false);
                InitializeCharacterObserved();
                _tweenSequenceCharacterObserved.Play();
            }
        }

        //Terminate the sequenct to play the end sequence.
        private void TerminateEffects()
        {
            // Kill(false) stops the start and halo loops where they are, and the end sequence then
            // tweens everything back to rest; called from the start sequence's completion or from
            // StopEffects.
            _tweenSequenceStart.Kill(false);
            _tweenSequenceInnerDonut.Kill(false);
            _tweenSequenceOuterDonut.Kill(false);
            _particleSystem.Stop();
            _tweenSequenceEnd.Play();
        }

        /// <summary>
        /// Written by other code to start or stop the sweep cycle in FullFeedbackRotation.
        /// </summary>
        public bool IsFull { get => _isFull; set => _isFull = value; }

        //Real start.
        private void StartEffectsWithDelay()
        {
            // Marked busy at the real start, not in StartEffects, so warning sequences can still
            // play during the delay.
            Completed = false;
            // Running warning sequences are killed so they do not fight the start run over halo
            // alpha.
            if (_tweenSequenceCharacterDeath != null)
                _tweenSequenceCharacterDeath.Kill(false);
            if (_tweenSequenceCharacterObserved != null)
                _tweenSequenceCharacterObserved.Kill(false);
            // The end sequence is built first because its length, stored in _endTimeAnimation, is
            // subtracted from EffectDuration: with EffectDuration 3 and an end length of 1, the
            // start and halo loops are sized for 2 seconds.
            InitializeEndSequence();
            InitializeStartSequence(EffectDuration - _endTimeAnimation);
            InitializeDonutHalo(EffectDuration - _endTimeAnimation);
            _particleSystem.Play();
            _tweenSequenceStart.Play();
            if (_flashInnerDonut)
                _tweenSequenceInnerDonut.Play();
            if (_flashOuterDonut)
                _tweenSequenceOuterDonut.Play();
        }

        /// <summary>
        /// Builds and plays the teleport sequence: a flash, a shrink of the whole object, a gap, a
        /// second flash and a regrow. It reports the key times in seconds from this call so the
        /// caller can move the object in step; withBullet picks the pair of bullet flash sprites
        /// instead of the single sprite.
        /// </summary>
        public void PlayTeleportingEffect(bool withBullet, out float disappersAt, out float reappearedCompanionAt, out float reappearedSpriteAt, out float totalTime)
        {
            if (_tweenSequenceTeleporting != null)
                _tweenSequenceTeleporting.Kill(false);
            _tweenSequenceTeleporting = DOTween.Sequence();
            // Holds the sweep cycle in StopOuter until the sequence completes.
            _isTeleporting = true;

            //Teleporting Flash
            if (withBullet)
            {
                // First flash: fade in after the flash delay, hold for the flash duration, then
                // fade out.
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay, _teleportingFlashSpriteWithBullets1.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay, _teleportingFlashSpriteWithBullets2.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithBullets1.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithBullets2.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
            }
            else
            {
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay, _teleportingFlashSpriteWithoutBullets.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(_teleportingFlashDelay + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithoutBullets.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
            }

            //Sprite Scaling
            _tweenSequenceTeleporting.Insert(_teleportingDisappearanceScalingDelay, transform.DOScale(_teleportingScalingValues, _teleportingScalingTime).SetEase(_teleportingScalingCurve));

            //Calculate timing for functionalities.
            disappersAt = _teleportingFlashDelay + _teleportingFlashDuration + _teleportingFlashEaseTime;
            // disappersAt is when the first flash starts to fade out: with a flash delay of 0.1, a
            // duration of 0.05, an ease time of 0.3 and a gap of 0.2 it is 0.45, the sprite
            // reappears at 0.45 + 0.3 + 0.2 = 0.95, and the companion regrows at 0.95 plus the
            // reappearance delay.
            reappearedSpriteAt = disappersAt + _teleportingFlashEaseTime + _teleportingNoCompanionTime;
            reappearedCompanionAt = reappearedSpriteAt + _teleportingReappearanceScalingDelay;

            //Teleporting flash
            if (withBullet)
            {
                // Second flash at the destination, shaped like the first.
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt, _teleportingFlashSpriteWithBullets1.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt, _teleportingFlashSpriteWithBullets2.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithBullets1.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithBullets2.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
            }
            else
            {
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt, _teleportingFlashSpriteWithoutBullets.DOFade(1f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
                _tweenSequenceTeleporting.Insert(reappearedSpriteAt + _teleportingFlashEaseTime + _teleportingFlashDuration, _teleportingFlashSpriteWithoutBullets.DOFade(0f, _teleportingFlashEaseTime).SetEase(_teleportingFlashCurve));
            }          

            //Sprite Scaling 
            _tweenSequenceTeleporting.Insert(reappearedCompanionAt, transform.DOScale(Vector3.one, _teleportingScalingTime).SetEase(_teleportingScalingCurve));

            //OnComplete
            _tweenSequenceTeleporting.OnComplete(() =>
            {
                // Clears the teleport hold; if the cycle waits in StopOuter, the timer is pushed
                // past the pause so the inner sweep starts on the next played frame, provided
                // IsFull is still set.
                _isTeleporting = false;
                if (_fullFeedbackState == FullFeedbackState.StopOuter)
                    _rotationTimerDelay = _driveGunFullDelayOuterToInnerRotation + 1f;
            });

            //Total time and play
            totalTime = _tweenSequenceTeleporting.Duration();
            // totalTime, read just above, is the full sequence length, the later of the regrow end
            // and the second flash end: 1.6 in the example above with no reappearance delay and a
            // scaling time of 0.2.
            _tweenSequenceTeleporting.Play();
        }
    }
}
