/*
 * Plays a scripted vision once the playable character walks right, past two x markers. The vision
 * is made of post-processing volume pulses, controller vibration, FMOD one-shots, the character's
 * headache animations, and a flicker that swaps an "old" and a "new" set of scene objects.
 * LateInitialization caches each set's renderers, lights, particle systems and animators.
 * PlayCutscene then drives the sequence frame by frame and starts three coroutines that walk and
 * animate Spine actors. Those coroutines end through the shared _stopAnimationsCoroutines flag,
 * which PlayCutscene and ResetElement set; ResetElement also kills the stored tweens and restores
 * the colliders.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMODUnity;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class LV3GCutscene1 : InteractiveElement
    {
        /// <summary>
        /// The three colliders are switched in phases. _triggerCollider is re-enabled on reset and
        /// disabled when the sequence finishes. _walkZoneCollider is enabled only between the
        /// headache end and the closing glitch. _saveCollider is enabled for one second after the
        /// sequence finishes.
        /// </summary>
        [Header("General")]
        [SerializeField] private Collider2D _triggerCollider;
        [SerializeField] private Collider2D _walkZoneCollider;
        [SerializeField] private Collider2D _saveCollider;
        /// <summary>
        /// Seconds the old set stays fully shown after the opening flicker, before the headache end
        /// animation is requested.
        /// </summary>
        [SerializeField] [Range(0f, 10f)] private float _delayHeadacheEndAniamation = 2f;
        /// <summary>
        /// Seconds the character spends back in Normal mode, with the walk zone enabled, before the
        /// closing glitch begins.
        /// </summary>
        [SerializeField] [Range(0f, 30f)] private float _walkTime = 10f;
        [Space]
        [SerializeField] private Transform _preGlitchPosition;
        [SerializeField] private Transform _playCutscenePosition;
        [Header("Post Processing")]
        [SerializeField] private PostProcessVolume _ppVolume;
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppPreGlitchDuration = 1f;
        [SerializeField] [Range(0f, 1f)] private float _ppPreGlitchMaxvalue = 0.5f;
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppStartDelay = 0.5f;
        [SerializeField] [Range(0f, 10f)] private float _ppStartDuration = 1f;
        [SerializeField] [Range(0f, 1f)] private float _ppStartMaxValue = 1f;
        [SerializeField] AnimationCurve _ppStartCurve = new AnimationCurve();
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _ppEndDuration = 2f;
        [SerializeField] [Range(0f, 1f)] private float _ppEndMaxValue = 1f;
        [SerializeField] AnimationCurve _ppEndCurve = new AnimationCurve();
        /// <summary>
        /// Holds whichever of the three volume tweens was started most recently, and that is the
        /// only one ResetElement kills.
        /// </summary>
        private Tween _ppTween;
        [Header("Flicker old stuff")]
        [SerializeField] private List<GameObject> _flickerOldStuffContainers = new List<GameObject>();
        [SerializeField] private List<GameObject> _flickerNewStuffContainers = new List<GameObject>();
        /// <summary>
        /// How long each flash of the old set lasts, in both the opening and the closing flicker.
        /// </summary>
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffFlashDuration = .3f;
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffDelay;
        /// <summary>
        /// Gap between flashes at the start of the opening flicker. A tween shaped by
        /// _flickerOldStuffCurveStart lowers it to 0 over _flickerOldStuffStartDuration, so the
        /// flashes come closer and closer together.
        /// </summary>
        [SerializeField] [Range(0f, 2f)] private float _flickerOldStuffStartTimeBetweenFlashes = .3f;
        [SerializeField] [Range(0f, 10f)] private float _flickerOldStuffStartDuration = 5;
        [SerializeField] AnimationCurve _flickerOldStuffCurveStart = new AnimationCurve();
        [Space]
        [SerializeField] [Range(0f, 5f)] private float _flickerOldStuffEndDuration = 1f;
        [SerializeField] [Range(0f, 2f)] private float _flickerOldStuffTimeBetweenFlashesEndCutscene = .2f;
        /// <summary>
        /// Component caches filled by LateInitialization; the Activate and Deactivate methods
        /// toggle each one as a group.
        /// </summary>
        private List<SpriteRenderer> _flickerOldStuffSprites = new List<SpriteRenderer>();
        private List<MeshRenderer> _flickerOldStuffMeshes = new List<MeshRenderer>();
        private List<Light2D> _flickerOldStuffLights = new List<Light2D>();
        private List<ParticleSystem> _flickerOldStuffParticles = new List<ParticleSystem>();
        private List<Animator> _flickerOldStuffAnimators = new List<Animator>();
        private List<SpriteRenderer> _flickerNewStuffSprites = new List<SpriteRenderer>();
        private List<MeshRenderer> _flickerNewStuffMeshes = new List<MeshRenderer>();
        private List<Light2D> _flickerNewStuffLights = new List<Light2D>();
        private List<ParticleSystem> _flickerNewStuffParticles = new List<ParticleSystem>();
        private List<Animator> _flickerNewStuffAnimators = new List<Animator>();
        /// <summary>
        /// True while the old set is the one shown inside a flicker loop; each loop alternates on
        /// this flag.
        /// </summary>
        private bool _flickerOldStuffActive = false;
        /// <summary>
        /// Current gap between opening flashes, written every frame by _flickerOldStuffTween and
        /// read by the opening flicker loop.
        /// </summary>
        private float _flickerOldStuffTimeBetweenFlashes;
        private Tween _flickerOldStuffTween;
        [Space]
        [SerializeField] private float _civilian1WalkVelocity = 10f;
        [SerializeField] private float _warrior1WalkVelocity = 10f;
        [SerializeField] private float _civilian2WalkVelocity = 10f;
        [SerializeField] private float _warrior2WalkVelocity = 10f;
        [SerializeField] private float _civilian3WalkVelocity = 15f;
        [SerializeField] private float _warrior3WalkVelocity = 15f;
        /// <summary>
        /// Reference speeds for actor pair 2's walk cycle. Its Spine timeScale is the walk velocity
        /// divided by these, so 15 / 10 plays the cycle at 1.5x.
        /// </summary>
        [SerializeField] private float _civilianNormalVelocity = 10f;
        [SerializeField] private float _warriorNormalVelocity = 10f;
        /// <summary>
        /// Walking time before each warrior's first and second push; how the second one is counted
        /// is traced inside the coroutines.
        /// </summary>
        [SerializeField] private float _warrior1Push1Delay = 5f;
        [SerializeField] private float _warrior1Push2Delay = 5f;
        [SerializeField] private float _warrior3Push1Delay = 7f;
        [SerializeField] private float _warrior3Push2Delay = 7f;
        /// <summary>
        /// Seconds from the start of a warrior's push to the start of the civilian's being-pushed
        /// animation.
        /// </summary>
        [SerializeField] private float _civiliansPushedReactionDelay = 1f;
        /// <summary>
        /// Seconds that warrior 2 keeps walking after civilian 2 starts the scared animation,
        /// before it starts pointing.
        /// </summary>
        [SerializeField] private float _warPointingDelayAfterScared = 2f;
        [Header("Warrior & Civilian")]
        [SerializeField] [Tooltip("Civilian being pushed near spaceship.")] private SkeletonAnimation _civilian1;
        [SerializeField] [Tooltip("Warrior pushes civilian near spaceship.")] private SkeletonAnimation _warrior1;
        [SerializeField] [Tooltip("Civilian raises its hands scared.")] private SkeletonAnimation _civilian2;
        [SerializeField] [Tooltip("Warrior points the gun at the civilian.")] private SkeletonAnimation _warrior2;
        [SerializeField] [Tooltip("Civilian being pushed far from spaceship.")] private SkeletonAnimation _civilian3;
        [SerializeField] [Tooltip("Warrior pushes civilian far from spaceship.")] private SkeletonAnimation _warrior3;
        /// <summary>
        /// Indices into each actor's own SkeletonData animation list, kept out of the inspector
        /// view. The same civilian index is used for all three civilians, and the same warrior
        /// index for all three warriors. Their skeleton assets must therefore list these animations
        /// at matching positions.
        /// </summary>
        [SerializeField, HideInInspector] private int _civBeingPushedAnimationIndex;
        [SerializeField, HideInInspector] private int _civBeingScaredAnimationIndex;
        [SerializeField, HideInInspector] private int _civBeingScaredLoopAnimationIndex;
        [SerializeField, HideInInspector] private int _civWalkCycleAnimationIndex;
        [SerializeField, HideInInspector] private int _warIdleAnimationIndex;
        [SerializeField, HideInInspector] private int _warPointingAnimationIndex;
        [SerializeField, HideInInspector] private int _warPointingIdleAnimationIndex;
        [SerializeField, HideInInspector] private int _warPushingAnimationIndex;
        [SerializeField, HideInInspector] private int _warWalkingAnimationIndex;
        /// <summary>
        /// The Character that entered the trigger. PlayCutscene reads its position, physics, mode
        /// and animation queues, and ResetElement clears it.
        /// </summary>
        private Character _seven;
        /// <summary>
        /// FMOD event paths played as one-shots at the pre-glitch and at the closing glitch.
        /// </summary>
        [FMODUnity.EventRef] public string _visionPreStartAudio = "";
        [FMODUnity.EventRef] public string _visionEndAudio = "";
        private string _visionAudioAndroids = "event:/Levels/Level III/CUTSCENES/androids-ship-vision";
        /// <summary>
        /// Handle of the running PlayCutscene, kept so that a new trigger entry or a reset can stop
        /// it. The three actor coroutines are not stored anywhere.
        /// </summary>
        private Coroutine _cutsceneCoroutine;
        /// <summary>
        /// Set false when PlayCutscene starts and true when it finishes or on reset. Only the final
        /// loop of each actor coroutine reads it, so earlier phases of those coroutines play out
        /// regardless.
        /// </summary>
        private bool _stopAnimationsCoroutines;
        /// <summary>
        /// Headache start and idle are queued together on track 0 when the vision begins; headache
        /// end is requested later through SetAndWaitAnimationEnd. That method leaves
        /// _emptyAnimationRequest on any non-base track it used.
        /// </summary>
        private AnimationStructs.AnimationRequest _headacheStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheStart, false, 0, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _headacheIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheIdle, true, 0, 1f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _headacheEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HeadacheEnd, false, 0, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0, 1f, 0.2f, 1f, true, false);
        /// <summary>
        /// Read-only access to the actors and to the hidden animation indices.
        /// </summary>
        public SkeletonAnimation Civilian1 => _civilian1;
        public SkeletonAnimation Civilian2 => _civilian2;
        public SkeletonAnimation Civilian3 => _civilian3;
        public SkeletonAnimation Warrior1 => _warrior1;
        public SkeletonAnimation Warrior2 => _warrior2;
        public SkeletonAnimation Warrior3 => _warrior3;
        public int CivBeingPushedAnimationIndex => _civBeingPushedAnimationIndex;
        public int CivBeingScaredLoopAnimationIndex => _civBeingScaredLoopAnimationIndex;
        public int CivWalkCycleAnimationIndex => _civWalkCycleAnimationIndex;
        public int CivBeingScaredAnimationIndex => _civBeingScaredAnimationIndex;
        public int WarIdleAnimationIndex => _warIdleAnimationIndex;
        public int WarPointingAnimationIndex => _warPointingAnimationIndex;
        public int WarPointingIdleAnimationIndex => _warPointingIdleAnimationIndex;
        public int WarPushingAnimationIndex => _warPushingAnimationIndex;
        public int WarWalkingAnimationIndex => _warWalkingAnimationIndex;

        /// <summary>
        /// Rebuilds the component caches from the containers. Every list is cleared first, so a
        /// repeated call does not duplicate entries. GetComponentsInChildren is called without
        /// includeInactive, so only components on objects active at this moment are collected.
        /// </summary>
        protected override void LateInitialization()
        {
            base.LateInitialization();

            _flickerOldStuffSprites.Clear();
            _flickerOldStuffLights.Clear();
            _flickerOldStuffParticles.Clear();
            _flickerOldStuffMeshes.Clear();
            _flickerOldStuffAnimators.Clear();
            _flickerNewStuffSprites.Clear();
            _flickerNewStuffLights.Clear();
            _flickerNewStuffParticles.Clear();
            _flickerNewStuffMeshes.Clear();
            _flickerNewStuffAnimators.Clear();
            foreach (GameObject container in _flickerOldStuffContainers)
            {
                _flickerOldStuffSprites.AddRange(container.GetComponentsInChildren<SpriteRenderer>());
                _flickerOldStuffLights.AddRange(container.GetComponentsInChildren<Light2D>());
                _flickerOldStuffParticles.AddRange(container.GetComponentsInChildren<ParticleSystem>());
                _flickerOldStuffMeshes.AddRange(container.GetComponentsInChildren<MeshRenderer>());
                _flickerOldStuffAnimators.AddRange(container.GetComponentsInChildren<Animator>());
            }
            // A Spine SkeletonAnimation draws through its MeshRenderer. Adding the actors'
            // renderers to the old set means the actors are visible only when the old set is
            // shown.
            _flickerOldStuffMeshes.Add(_warrior1.GetComponent<MeshRenderer>());
            _flickerOldStuffMeshes.Add(_warrior2.GetComponent<MeshRenderer>());
            _flickerOldStuffMeshes.Add(_warrior3.GetComponent<MeshRenderer>());
            _flickerOldStuffMeshes.Add(_civilian1.GetComponent<MeshRenderer>());
            _flickerOldStuffMeshes.Add(_civilian2.GetComponent<MeshRenderer>());
            _flickerOldStuffMeshes.Add(_civilian3.GetComponent<MeshRenderer>());
            foreach (GameObject container in _flickerNewStuffContainers)
            {
                _flickerNewStuffSprites.AddRange(container.GetComponentsInChildren<SpriteRenderer>());
                _flickerNewStuffLights.AddRange(container.GetComponentsInChildren<Light2D>());
                _flickerNewStuffParticles.AddRange(container.GetComponentsInChildren<ParticleSystem>());
                _flickerNewStuffMeshes.AddRange(container.GetComponentsInChildren<MeshRenderer>());
                _flickerNewStuffAnimators.AddRange(container.GetComponentsInChildren<Animator>());
            }
            // Only the old set is hidden here; the new set keeps whatever state its components
            // were authored with.
            DeactivateOldStuff();
        }

        /// <summary>
        /// Returns the element to its pre-trigger state. It stops the cutscene, restores the
        /// colliders, kills the stored tweens, zeroes the volume and forgets the character. It also
        /// raises the stop flag so the actors' final loops exit. Ending with old hidden and new
        /// shown matches the view PlayCutscene leaves when it finishes.
        /// </summary>
        protected override void ResetElement()
        {
            base.ResetElement();

            // Stopping PlayCutscene does not stop the actor coroutines it started; they end only
            // through _stopAnimationsCoroutines below.
            if (_cutsceneCoroutine != null)
            {
                StopCoroutine(_cutsceneCoroutine);
            }
            _cutsceneCoroutine = null;
            _triggerCollider.enabled = true;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = false;

            // Killing the flicker tween stops its writes to _flickerOldStuffTimeBetweenFlashes.
            _flickerOldStuffTween.Kill();
            _ppTween.Kill();
            _ppVolume.weight = 0f;

            _seven = null;

            _stopAnimationsCoroutines = true;

            DeactivateOldStuff();
            ActivateNewStuff();
        }

        /// <summary>
        /// Only forwards the save event to the base handler.
        /// </summary>
        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            base.OnMMEvent(eventType);
        }

        /// <summary>
        /// Starts the cutscene when something on the playable-character layer enters while the
        /// element is not Active. Any PlayCutscene already running is stopped first, so a repeat
        /// entry restarts the sequence rather than running two copies.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !Active)
            {
                if (_cutsceneCoroutine != null)
                {
                    StopCoroutine(_cutsceneCoroutine);
                }
                _seven = collision.gameObject.GetComponent<Character>();
                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
            }
        }

        /// <summary>
        /// Steps in order: wait for the pre-glitch x and pulse. Wait for the start x on ground,
        /// then Activate and announce the cutscene. Start the actors, the start pulse, the headache
        /// and the accelerating flicker, then hold the old set. Play the headache end and return to
        /// Normal, then allow free walking for _walkTime. Play the closing pulse and flicker. Swap
        /// colliders, stop actors and vibration, announce the end, and keep the save collider on
        /// for one second.
        /// </summary>
        private IEnumerator PlayCutscene()
        {
            _stopAnimationsCoroutines = false;

            // Polled once per frame; nothing else happens until the character's x reaches the
            // marker.
            while (_seven.transform.position.x < _preGlitchPosition.position.x)
            {
                yield return new WaitForEndOfFrame();
            }

            RuntimeManager.PlayOneShot(_visionPreStartAudio);

            // Each volume tween's getter always returns 0, so it starts from weight 0 whatever the
            // current weight is. SetLoops(2, Yoyo) brings the weight back to 0 at the end.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact, InputStatus.VibrationPriority.Cutscene, 1f);
            /// Control of post processing glitches pre cutscene
            _ppTween = DOTween.To(() => 0f, x => _ppVolume.weight = x, _ppPreGlitchMaxvalue, _ppPreGlitchDuration / 2).SetLoops(2, LoopType.Yoyo);

            // Its CollisionInformation.Below requires the character to be grounded before the
            // cutscene starts. A character that passes the x in mid-air waits until it lands.
            CharacterPhysicsController characterPhysics = _seven.GetComponent<CharacterPhysicsController>();

            /// Seven trigger the cutscene
            while (_seven.transform.position.x < _playCutscenePosition.position.x || !characterPhysics.CollisionInformation.Below)
            {
                yield return new WaitForEndOfFrame();
            }
            Activate();
            yield return new WaitForEndOfFrame();
            // CutsceneStart is raised one frame after Activate.
            UIEvents.CutsceneStart.Trigger();

            // The three actor coroutines start together and run alongside the rest of this method.
            // Their handles are discarded, so only _stopAnimationsCoroutines ends them.
            RuntimeManager.PlayOneShot(_visionAudioAndroids);
            /// start civilians and warriors cutscene
            StartCoroutine(CivilianWarrior1());
            StartCoroutine(CivilianWarrior2());
            StartCoroutine(CivilianWarrior3());

            /// Control of post processing
            _ppTween = DOTween.To(() => 0f, x => _ppVolume.weight = x, _ppStartMaxValue, _ppStartDuration)
                        .SetEase(_ppStartCurve)
                        .SetDelay(_ppStartDelay)
                        .OnComplete(() =>
                        {
                            _ppVolume.weight = 0f;
                        });

            // This vibration wave lasts exactly as long as the opening flicker.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _flickerOldStuffStartDuration, 1f);
            // Yielding a nested iterator runs it to completion first, so the headache requests are
            // queued only once the character is in Script mode.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Script);
            // Clearing track 0 first discards any pending request, so headache start plays next,
            // followed by the idle loop.
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_headacheStartAnimationRequest);
            _seven.NextAnimationDictionary[0].Add(_headacheIdleAnimationRequest);

            /// Control of flickering old stuff
            yield return new WaitForSeconds(_flickerOldStuffDelay);
            /// Control of flickering old stuff start duration
            float flickerTimer = 0f;
            // Both timers accumulate Time.deltaTime. Because _flickerOldStuffActive starts false,
            // the first change is a flash, made once flashTimer exceeds the current gap.
            float flashTimer = 0f;
            _flickerOldStuffActive = false;
            // Tweens the gap from its starting value down to 0 over the same length as the loop
            // below, so the gap reaches about 0 as the loop ends.
            _flickerOldStuffTween = DOTween.To(() => _flickerOldStuffStartTimeBetweenFlashes, x => _flickerOldStuffTimeBetweenFlashes = x, 0f, _flickerOldStuffStartDuration)
                                                .SetEase(_flickerOldStuffCurveStart);
            while (flickerTimer < _flickerOldStuffStartDuration)
            {
                // Each frame either starts a flash, when the gap has elapsed while the new set is
                // shown, or ends one, when the flash duration has elapsed while the old set is
                // shown. With a 0.3 gap and 0.3 flash at 60 fps, new shows for about 0.3 s, then
                // old for 0.3 s, then new for a shorter gap as the tween lowers it. Near the end
                // the gap is about 0, and new appears for roughly one frame between flashes.
                if (!_flickerOldStuffActive && flashTimer > _flickerOldStuffTimeBetweenFlashes)
                {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldStuff();
                    DeactivateNewStuff();
                }
                else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration)
                {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldStuff();
                    ActivateNewStuff();
                }
                // Time is added after the checks, so the first frame always sees flashTimer 0 and
                // changes nothing, and the strict > keeps every phase at least one frame long.
                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Whichever phase the loop ended in, the old set is left fully shown for the headache
            // hold.
            ActivateOldStuff();
            DeactivateNewStuff();

            yield return new WaitForSeconds(_delayHeadacheEndAniamation);

            /// Seven play the headache end animation
            yield return SetAndWaitAnimationEnd(_seven, _headacheEndAnimationRequest, AnimationConstants.Tracks.BASE, CharacterStatus.CharacterAnimationStates.HeadacheEnd);
            // The walk zone collider is enabled only for the stretch in Normal mode, up to the
            // closing flicker.
            yield return ChangeSevenMode(CharacterStatus.CharacterModes.Normal);
            _walkZoneCollider.enabled = true;

            yield return new WaitForSeconds(_walkTime);

            // The closing glitch's audio starts here, and its vibration wave and volume pulse both
            // last _ppEndDuration.
            RuntimeManager.PlayOneShot(_visionEndAudio);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.NormalIncrease, InputStatus.VibrationPriority.Cutscene, _ppEndDuration, 1f);

            /// Control of post processing
            _ppTween = DOTween.To(() => 0f, x => _ppVolume.weight = x, _ppEndMaxValue, _ppEndDuration / 2).SetEase(_ppEndCurve).SetLoops(2, LoopType.Yoyo);

            /// Control of flickering old stuff end cutscene
            flickerTimer = 0f;
            // _flickerOldStuffActive starts true because the old set is already shown, so the
            // first change hides it after one flash duration. With a 1 s duration, a 0.3 flash and
            // a 0.2 gap, the pattern is roughly: old 0–0.3 s, new 0.3–0.5, old 0.5–0.8, new
            // 0.8–1.0.
            flashTimer = 0f;
            _flickerOldStuffActive = true;
            while (flickerTimer < _flickerOldStuffEndDuration)
            {
                if (!_flickerOldStuffActive && flashTimer > _flickerOldStuffTimeBetweenFlashesEndCutscene)
                {
                    _flickerOldStuffActive = true;
                    flashTimer = 0f;
                    ActivateOldStuff();
                    DeactivateNewStuff();
                }
                else if (_flickerOldStuffActive && flashTimer > _flickerOldStuffFlashDuration)
                {
                    _flickerOldStuffActive = false;
                    flashTimer = 0f;
                    DeactivateOldStuff();
                    ActivateNewStuff();
                }
                flashTimer += Time.deltaTime;
                flickerTimer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // The sequence always finishes on the new set, the same view that ResetElement
            // restores.
            DeactivateOldStuff();
            ActivateNewStuff();

            // The trigger collider stays disabled until ResetElement re-enables it, and the save
            // collider is on only for the one-second wait below.
            _triggerCollider.enabled = false;
            _walkZoneCollider.enabled = false;
            _saveCollider.enabled = true;
            _cutsceneCoroutine = null;
            // Lets the actor coroutines leave their final loops on their next frame.
            _stopAnimationsCoroutines = true;
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            /// Seven can carry out again
            UIEvents.CutsceneEnd.Trigger();
            /// Delay to activate the save
            yield return new WaitForSeconds(1f);
            _saveCollider.enabled = false;
            yield return null;
        }

        /// <summary>
        /// Writes the requested mode every frame until CurrentState matches, then yields once more.
        /// If the character is already in that mode, this costs just that one frame; if it never
        /// switches, the caller waits indefinitely.
        /// </summary>
        private IEnumerator ChangeSevenMode(CharacterStatus.CharacterModes mode)
        {
            while (_seven.CharacterMode.CurrentState != mode)
            {
                _seven.NextCharacterMode = mode;
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        /// <summary>
        /// Replaces the pending requests on one track with a single request, then waits until that
        /// track's current state equals animationState. A missing track entry counts as not yet
        /// started.
        /// </summary>
        private IEnumerator SetAndWaitAnimationStart(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        /// <summary>
        /// Uses the same start wait as SetAndWaitAnimationStart, then waits for the clip to play
        /// out. The second loop stops at the first of three events: the track's entries disappear,
        /// its state changes, or timer reaches the current animation's Duration. timer counts only
        /// frames of the second loop, so a 1.2 s clip at 60 fps ends after about 72 frames.
        /// </summary>
        private IEnumerator SetAndWaitAnimationEnd(Character character, AnimationStructs.AnimationRequest animationRequest, AnimationConstants.Tracks track, CharacterStatus.CharacterAnimationStates animationState)
        {
            float timer = 0f;
            /// Change animation and wait that animation has started
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(animationRequest);
            while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || character.CurrentAnimationStateDictionary[(int)track] != animationState)
            {
                yield return new WaitForEndOfFrame();
            }
            /// Wait animation end
            while (character.CurrentAnimationDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary.ContainsKey((int)track) && character.CurrentAnimationStateDictionary[(int)track] == animationState && timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            /// At the end, if is track BASE stay in Animation. If are other tracks, clear the track and add "empty" animation
            if (track != AnimationConstants.Tracks.BASE)
            {
                character.NextAnimationDictionary[(int)track].Clear();
                character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
            }
            yield return null;
        }

        /// <summary>
        /// Shows the old set by enabling its renderers, lights and animators and playing each of
        /// its particle systems.
        /// </summary>
        private void ActivateOldStuff()
        {
            foreach (SpriteRenderer sr in _flickerOldStuffSprites)
            {
                sr.enabled = true;
            }
            foreach (MeshRenderer mr in _flickerOldStuffMeshes)
            {
                mr.enabled = true;
            }
            foreach (Light2D l in _flickerOldStuffLights)
            {
                l.enabled = true;
            }
            foreach (ParticleSystem p in _flickerOldStuffParticles)
            {
                p.Play();
            }
            foreach (Animator a in _flickerOldStuffAnimators)
            {
                a.enabled = true;
            }
        }

        /// <summary>
        /// Shows the new set in the same way ActivateOldStuff shows the old one.
        /// </summary>
        private void ActivateNewStuff()
        {
            foreach (SpriteRenderer sr in _flickerNewStuffSprites)
            {
                sr.enabled = true;
            }
            foreach (MeshRenderer mr in _flickerNewStuffMeshes)
            {
                mr.enabled = true;
            }
            foreach (Light2D l in _flickerNewStuffLights)
            {
                l.enabled = true;
            }
            foreach (ParticleSystem p in _flickerNewStuffParticles)
            {
                p.Play();
            }
            foreach (Animator a in _flickerNewStuffAnimators)
            {
                a.enabled = true;
            }
        }

        /// <summary>
        /// Hides the old set. Animators are disabled first, then renderers and lights. Particle
        /// systems are stopped with StopEmittingAndClear on themselves and their children, so
        /// existing particles vanish at once instead of fading out.
        /// </summary>
        private void DeactivateOldStuff()
        {
            foreach (Animator a in _flickerOldStuffAnimators)
            {
                a.enabled = false;
            }
            foreach (SpriteRenderer sr in _flickerOldStuffSprites)
            {
                sr.enabled = false;
            }
            foreach (MeshRenderer mr in _flickerOldStuffMeshes)
            {
                mr.enabled = false;
            }
            foreach (Light2D l in _flickerOldStuffLights)
            {
                l.enabled = false;
            }
            foreach (ParticleSystem p in _flickerOldStuffParticles)
            {
                p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Hides the new set in the same order DeactivateOldStuff uses for the old one.
        /// </summary>
        private void DeactivateNewStuff()
        {
            foreach (Animator a in _flickerNewStuffAnimators)
            {
                a.enabled = false;
            }
            foreach (SpriteRenderer sr in _flickerNewStuffSprites)
            {
                sr.enabled = false;
            }
            foreach (MeshRenderer mr in _flickerNewStuffMeshes)
            {
                mr.enabled = false;
            }
            foreach (Light2D l in _flickerNewStuffLights)
            {
                l.enabled = false;
            }
            foreach (ParticleSystem p in _flickerNewStuffParticles)
            {
                p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }


        /// <summary>
        /// Walks civilian 1 and warrior 1 left and plays two pushes. The actors walk for
        /// _warrior1Push1Delay, then the warrior pushes while both keep moving. After
        /// _civiliansPushedReactionDelay the civilian plays being-pushed, and each returns to
        /// walking when its clip ends. A second push follows, then the final loop until the stop
        /// flag. Each clip end is detected by comparing the Time.time elapsed since the clip was
        /// set against the clip's Duration.
        /// </summary>
        private IEnumerator CivilianWarrior1()
        {
            float timer = 0f;

            // Only the animation names are set here; looping stays as the components already have
            // it.
            _civilian1.AnimationName = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
            _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;

            while (timer < _warrior1Push1Delay)
            {
                // Per-frame movement: at 10 units/s and 60 fps each step is about 0.17 units, so a
                // 5 s delay covers about 50 units.
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            /// Changing to warrior pushing animation
            bool warWalking = false;
            _warrior1.loop = false;
            _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Name;
            float pushAnimationTime = Time.time;
            float pushAnimationDuration = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Duration;
            timer = 0f;
            while (timer < _civiliansPushedReactionDelay)
            {
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                // If the push clip is longer than the reaction delay, this check never fires in
                // this loop and the next loop completes the switch.
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior1.loop = true;
                    _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            /// Changing to civilian pushed animation
            bool civWalking = false;
            _civilian1.loop = false;
            _civilian1.AnimationName = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Name;
            float pushedAnimationTime = Time.time;
            float pushedAnimationDuration = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Duration;
            // Runs until both actors are back in their walk cycles; timer is not advanced here.
            while (!civWalking || !warWalking)
            {
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                if (!civWalking && (Time.time - pushedAnimationTime) > pushedAnimationDuration)
                {
                    _civilian1.loop = true;
                    _civilian1.AnimationName = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
                    civWalking = true;
                }
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior1.loop = true;
                    _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            /// Warrior pushes the civilian again
            while (timer < _warrior1Push2Delay)
            {
                // timer still holds the count from the reaction-delay loop, so this loop waits
                // only for the remainder. With a Push2Delay of 5 and a reaction delay of 1, it
                // adds about 4 s after both actors are walking again.
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The second push repeats the first, except that the civilian's reaction leads into
            // the final loop instead of another wait.
            warWalking = false;
            _warrior1.loop = false;
            _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Name;
            pushAnimationTime = Time.time;
            pushAnimationDuration = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Duration;
            timer = 0f;
            while (timer < _civiliansPushedReactionDelay)
            {
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior1.loop = true;
                    _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            civWalking = false;
            _civilian1.loop = false;
            _civilian1.AnimationName = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Name;
            pushedAnimationTime = Time.time;
            pushedAnimationDuration = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Duration;
            // The final loop keeps both actors walking and completes the pending clip switches; it
            // exits only once the stop flag is set.
            while (!_stopAnimationsCoroutines)
            {
                _civilian1.transform.position += Vector3.left * _civilian1WalkVelocity * Time.deltaTime;
                _warrior1.transform.position += Vector3.left * _warrior1WalkVelocity * Time.deltaTime;
                if (!civWalking && (Time.time - pushedAnimationTime) > pushedAnimationDuration)
                {
                    _civilian1.loop = true;
                    _civilian1.AnimationName = _civilian1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
                    civWalking = true;
                }
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior1.loop = true;
                    _warrior1.AnimationName = _warrior1.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Civilian 2 walks right and warrior 2 walks left until civilian 2 reaches civilian 1's x.
        /// Civilian 2 then stops and plays scared, while warrior 2 walks for
        /// _warPointingDelayAfterScared longer and starts pointing. Both then switch to their idle
        /// loops and hold them until the stop flag is set.
        /// </summary>
        private IEnumerator CivilianWarrior2()
        {
            bool scaredLoop = false;
            bool aimingLoop = false;

            // Scaling the walk cycle by the actor's speed relative to the normal speed keeps the
            // steps matched to the movement; for example, 10 / 10 plays the cycle at 1x.
            _civilian2.timeScale = _civilian2WalkVelocity / _civilianNormalVelocity;
            _civilian2.loop = true;
            _civilian2.AnimationName = _civilian2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
            _warrior2.timeScale = _warrior2WalkVelocity / _warriorNormalVelocity;
            _warrior2.loop = true;
            _warrior2.AnimationName = _warrior2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
            /// Wait unitl civilian 2 is next to civilian 1 (who is the one walking to the escape pod)
            while (_civilian2.transform.position.x < _civilian1.transform.position.x)
            {
                // Civilian 1 moves left in its own coroutine while civilian 2 moves right, so the
                // gap closes from both sides. If civilian 2 starts at or right of civilian 1, this
                // loop body never runs.
                _civilian2.transform.position += Vector3.right * _civilian2WalkVelocity * Time.deltaTime;
                _warrior2.transform.position += Vector3.left * _warrior2WalkVelocity * Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            /// Change velocities
            _civilian2.timeScale = 1f;
            // The scared clip plays at normal speed, and civilian 2 no longer moves after this
            // point.
            _civilian2.loop = false;
            _civilian2.AnimationName = _civilian2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingScaredAnimationIndex].Name;
            // The scared clock starts here, before the pointing delay, but it is checked only in
            // the final loop. With a 1.5 s clip and a 2 s delay, the switch to the loop happens on
            // that loop's first frame.
            float beingScaredTime = Time.time;
            float beingScaredDuration = _civilian2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingScaredAnimationIndex].Duration;
            float timer = 0f;
            while (timer < _warPointingDelayAfterScared)
            {
                _warrior2.transform.position += Vector3.left * _warrior2WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            /// Warrior aims civilian
            _warrior2.timeScale = 1f;
            _warrior2.loop = false;
            _warrior2.AnimationName = _warrior2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPointingAnimationIndex].Name;
            float aimTime = Time.time;
            float aimDuration = _warrior2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPointingAnimationIndex].Duration;

            /// Loop scared
            while (!_stopAnimationsCoroutines)
            {
                if (!scaredLoop && (Time.time - beingScaredTime) > beingScaredDuration)
                {
                    _civilian2.loop = true;
                    _civilian2.AnimationName = _civilian2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingScaredLoopAnimationIndex].Name;
                    scaredLoop = true;
                }
                // Once aimDuration has passed since pointing began, warrior 2 is set to the
                // pointing-idle loop.
                if (!aimingLoop && (Time.time - aimTime) > aimDuration)
                {
                    _warrior2.loop = true;
                    _warrior2.AnimationName = _warrior2.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPointingIdleAnimationIndex].Name;
                }
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        /// <summary>
        /// Runs the same phases as CivilianWarrior1 for civilian 3 and warrior 3, using their own
        /// velocities and push delays; only the reaction delay is shared.
        /// </summary>
        private IEnumerator CivilianWarrior3()
        {
            float timer = 0f;

            _civilian3.AnimationName = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
            _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;

            while (timer < _warrior3Push1Delay)
            {
                // At 15 units/s and 60 fps each step is 0.25 units, so the 7 s first delay covers
                // about 105 units.
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            /// Changing to warrior pushing animation
            bool warWalking = false;
            _warrior3.loop = false;
            _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Name;
            float pushAnimationTime = Time.time;
            float pushAnimationDuration = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Duration;
            timer = 0f;
            while (timer < _civiliansPushedReactionDelay)
            {
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior3.loop = true;
                    _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            /// Changing to civilian pushed animation
            bool civWalking = false;
            _civilian3.loop = false;
            _civilian3.AnimationName = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Name;
            float pushedAnimationTime = Time.time;
            float pushedAnimationDuration = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Duration;
            // Waits for both clips to end. If the push clip was shorter than the reaction delay,
            // warWalking is already true and only the civilian's clip is awaited.
            while (!civWalking || !warWalking)
            {
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                if (!civWalking && (Time.time - pushedAnimationTime) > pushedAnimationDuration)
                {
                    _civilian3.loop = true;
                    _civilian3.AnimationName = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
                    civWalking = true;
                }
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior3.loop = true;
                    _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            /// Warrior pushes the civilian again
            while (timer < _warrior3Push2Delay)
            {
                // As with pair 1, timer carries over from the reaction-delay loop, so delays of 7
                // and 1 leave about 6 s of walking before the second push.
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            warWalking = false;
            _warrior3.loop = false;
            _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Name;
            pushAnimationTime = Time.time;
            pushAnimationDuration = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warPushingAnimationIndex].Duration;
            timer = 0f;
            while (timer < _civiliansPushedReactionDelay)
            {
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                timer += Time.deltaTime;
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior3.loop = true;
                    _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            // Second push: the civilian's reaction leads straight into the final loop.
            civWalking = false;
            _civilian3.loop = false;
            _civilian3.AnimationName = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Name;
            pushedAnimationTime = Time.time;
            pushedAnimationDuration = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civBeingPushedAnimationIndex].Duration;
            // Keeps both actors walking and completes any pending clip switches until PlayCutscene
            // or ResetElement sets the stop flag.
            while (!_stopAnimationsCoroutines)
            {
                _civilian3.transform.position += Vector3.left * _civilian3WalkVelocity * Time.deltaTime;
                _warrior3.transform.position += Vector3.left * _warrior3WalkVelocity * Time.deltaTime;
                if (!civWalking && (Time.time - pushedAnimationTime) > pushedAnimationDuration)
                {
                    _civilian3.loop = true;
                    _civilian3.AnimationName = _civilian3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_civWalkCycleAnimationIndex].Name;
                    civWalking = true;
                }
                if (!warWalking && (Time.time - pushAnimationTime) > pushAnimationDuration)
                {
                    _warrior3.loop = true;
                    _warrior3.AnimationName = _warrior3.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[_warWalkingAnimationIndex].Name;
                    warWalking = true;
                }
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }
    }
}
