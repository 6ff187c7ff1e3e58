/*
 * Drives the visuals of an enemy activator with DOTween sequences and one coroutine, reacting to
 * characters that enter its trigger and collision zones. Callers use Activate with a character
 * type. It sets the spear height, head offset and rotated head outline, rebuilds the angle
 * thresholds, then builds either the one-shot or the normal timeline. Each timeline starts the
 * Scanning coroutine once the scan pivot reaches its start angle, and Scanning places the scan
 * point on the head outline every frame. The shared fields _actualHeight, _active and the three
 * sequences are each killed before they are rebuilt.
 */
namespace SelveRa.EvbeLia {
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DG;
    using DG.Tweening;
    using DG.DeExtensions;
    using System.Linq;

    /// <summary>
    /// The sound component is required so that Awake can fetch it; Unity adds it automatically when
    /// this component is added.
    /// </summary>
    [RequireComponent(typeof(SevenActivatorSoundEffects))]
    public class EnemyActivatorVisualEffects : MonoBehaviour {

        //constants
        private const float HELMET_AURA_FADE = 0.25f;

        //Holo references
        [Space]
        [Header("Holo")]
        [SerializeField] private HoloActivators _holoActivator;

        //Scan Light references
        [Header("Scan lights")]
        [SerializeField] private UnityEngine.Experimental.Rendering.Universal.Light2D _scanLight;
        /// <summary>
        /// Rotated by the activation tweens and, during Scanning, every frame; its world position
        /// is the origin that the scan point offset is added to.
        /// </summary>
        [SerializeField] private Transform _scanLightPivot;

        //ScanPoint references
        [Header("Scan point light")]
        [SerializeField] private UnityEngine.Experimental.Rendering.Universal.Light2D _scanPointLight;
        /// <summary>
        /// Flickered on and off at random during Scanning, independently of _scanPointLight.
        /// </summary>
        [SerializeField] private UnityEngine.Experimental.Rendering.Universal.Light2D _scanPointFlare;
        /// <summary>
        /// Moved each scan frame to the pivot position plus the point computed on the head outline.
        /// </summary>
        [SerializeField] private Transform _scanPointPivot;

        //Scan back light references
        [Header("Scan light back")]
        [SerializeField] private SpriteRenderer _scanBackLight;

        //Spear references
        [Header("Spear")]
        [SerializeField] private Transform _spear;

        //Antenna 
        [Header("Antenna")]
        [SerializeField] private Transform _antenna;

        //Hat/Helmet Reference
        [Header("Halo")]
        [SerializeField] private SpriteRenderer _halo;

        //Back Light reference
        [Header("Back light")]
        [SerializeField] private SpriteRenderer _backLight;

        //Dot Light references
        [Header("Dot light")]
        [SerializeField] private SpriteRenderer _dotLight;
        /// <summary>
        /// Its starting alpha is cached in Start so Reset can restore it after one-shot fades.
        /// </summary>
        [SerializeField] private SpriteRenderer _dotLightHalo;

        //Particle Systems references
        [Header("Particles")]
        [SerializeField] private ParticleSystem _fireLight;
        /// <summary>
        /// Played at a random moment during a spear move, with chance _probabilitySparks.
        /// </summary>
        [SerializeField] private ParticleSystem _sparks;

        //Enemy head shapes base on the 4 characters
        [Header("Enemy head shape")]
        [SerializeField] private float _offsetSeven = 0f;
        [SerializeField] private float _offsetAngleSeven = 0f;
        [SerializeField] private float _offsetHunter = 0f;
        [SerializeField] private float _offsetAngleHunter = 0f;
        [SerializeField] private float _offsetSentinel = 0f;
        [SerializeField] private float _offsetAngleSentinel = 0f;
        [SerializeField] private float _offsetDrone = 0f;
        [SerializeField] private float _offsetAngleDrone = 0f;
        /// <summary>
        /// Working copy of _enemyHeadShape rotated by the current head angle; RotateHeadShapePoints
        /// indexes it with the source list's count, so both must hold the same number of points.
        /// </summary>
        private List<Vector2> _enemyHeadShapeRotated;

        //Helmets
        [SerializeField] private SpriteRenderer _helmet;
        [SerializeField] private SpriteRenderer _helmetAura;

        /// <summary>
        /// Rotation used for character types with no pair of their own and for the editor gizmo
        /// outline.
        /// </summary>
        [SerializeField] private float _offsetAngleDefault = 0.0f;
        /// <summary>
        /// Start and OnValidate force the sign of localScale.x to match this flag, and every
        /// mirrored geometry branch below reads it.
        /// </summary>
        [SerializeField] private bool _characterOnTheLeft = true;

        //Animations ---------------------------------------------------
        [SerializeField][Min(0)] private float _holoInDelay = 0.5f;
        /// <summary>
        /// Both cone angles work the same way: the sequence turns to minus half the cone, then
        /// Scanning adds the whole cone over the sweep, so a 30 degree cone sweeps from -15 to
        /// about +15.
        /// </summary>
        [SerializeField][Range(0, 90f)] private float _scanHoloConeAngle = 15f;
        /// <summary>
        /// Y-axis swing of the holo during the refusal shake.
        /// </summary>
        [SerializeField][Range(0, 90f)] private float _holoNOAngle = 15f;
        [SerializeField][Range(0, 90f)] private float _scanLightConeAngle = 30f;
        /// <summary>
        /// Restore tweens start at this time, and Scanning runs for this minus _firstRotation so
        /// the sweep ends as they begin; with 1 and 0.3 the sweep runs from 0.3 to 1.0. Keep it
        /// above _firstRotation, since Scanning divides the cone angles by the difference.
        /// </summary>
        [SerializeField][Min(0)] private float _timeScan = 1f;
        /// <summary>
        /// Duration of the opening rotations and light fades; the spear move inside Activate takes
        /// half of it.
        /// </summary>
        [SerializeField][Min(0)] private float _firstRotation = 0.3f;
        /// <summary>
        /// How long one flare flicker stays lit.
        /// </summary>
        [SerializeField][Min(0)] private float _timeFlare = 0.01f;
        /// <summary>
        /// Per-frame chance, while scanning and idle, that a flare flicker starts.
        /// </summary>
        [SerializeField][Range(0,1f)] private float _probabilityFlare = 0.1f;
        /// <summary>
        /// Radius of the scan point when the scan angle falls outside the head outline thresholds.
        /// </summary>
        [SerializeField][Min(0)] private float _scanDefaultLenght = 0.4f;
        /// <summary>
        /// Grow time for the back light's x scale; StopProximityEffects uses it for the y shrink
        /// instead, and the Y time for the x shrink.
        /// </summary>
        [SerializeField][Min(0)] private float _scanBackLightSwitchTimeX = 0.1f;
        [SerializeField][Min(0)] private float _scanBackLightSwitchTimeY = 0.5f;
        /// <summary>
        /// How long the back light stays hidden during one random glitch.
        /// </summary>
        [SerializeField][Min(0)] private float _scanBackLightGlitchTime = 0.1f;
        /// <summary>
        /// Per-frame chance of a glitch while the back light is at full scale; at 0.001 and 60
        /// frames per second that averages one about every 17 seconds.
        /// </summary>
        [SerializeField][Range(0,1f)] private float _scanBackLightProbabilityGlitch = 0.001f;
        [SerializeField][Min(0)] private float _spearMovementTime = 0.5f;
        [SerializeField] private AnimationCurve _spearMovementCurve = new AnimationCurve();
        /// <summary>
        /// Delay and duration used only when a one-shot activation completes and drops the spear to
        /// _heightActivatorOff.
        /// </summary>
        [SerializeField][Min(0)] private float _spearSwitchOffDelay = 1f;
        [SerializeField][Min(0)] private float _spearSwitchOffTime = 1f;
        /// <summary>
        /// All heights are local Y targets for the spear; _heightDefault is applied in Start and
        /// Reset and when the last nearby character leaves.
        /// </summary>
        [SerializeField][Range(-2.7f,-1.25f)] private float _heightDefault = -2.4f;
        [SerializeField][Range(-2.89f, -1.244f)] private float _heightWithSeven = -2f;
        [SerializeField][Range(-2.89f, -1.244f)] private float _heightWithSentinel = -2f;
        [SerializeField][Range(-2.89f, -1.244f)] private float _heightWithHunter = -2f;
        [SerializeField][Range(-2.89f, -1.244f)] private float _heightWithDrone = -2f;
        /// <summary>
        /// Spear height after a one-shot activation and after InstantActive in one-shot mode.
        /// </summary>
        [SerializeField][Range(-2.89f, -1.244f)] private float _heightActivatorOff = -2.89f;
        [SerializeField][Min(0)] private float _antennaMovementTime = 0.5f;
        /// <summary>
        /// Given on a 0 to 255 scale and divided by 255 before fading, so 50 becomes an alpha of
        /// about 0.196.
        /// </summary>
        [SerializeField][Range(0,255)] private int _haloMaxAlpha = 50;
        [SerializeField][Min(0)] private float _haloSwitchTime = 0.5f;
        [SerializeField][Min(0)] private float _backLightSwitchTime = 0.5f;
        /// <summary>
        /// Delay before the back light fade in the normal activation only.
        /// </summary>
        [SerializeField][Min(0)] private float _backLightSwitchDelay = 0.5f;
        [SerializeField] private AnimationCurve _backLightSwitchCurve = new AnimationCurve();
        [SerializeField][Min(0)] private float _dotLightSwitchTime = 0.5f;
        [SerializeField][Min(0)] private float _dotLightSwitchOffDelay = 1f;
        [SerializeField] private AnimationCurve _dotLightSwitchCurve = new AnimationCurve();
        /// <summary>
        /// Time within the activation sequences at which the fire light's Play callback fires.
        /// </summary>
        [SerializeField][Min(0)] private float _fireLightDelay = 0.75f;
        /// <summary>
        /// Chance per spear move that a sparks burst is scheduled.
        /// </summary>
        [SerializeField][Range(0, 1f)] private float _probabilitySparks = 0.5f;

        //------------------------------------------------------------------------

        //cache vars for animation
        private Vector3 _initialScaleLightBack;

        //cache vars for colors
        private float _initialDotLightAlpha;
        /// <summary>
        /// Dot light alphas captured in Start so Reset and the normal activation can fade back to
        /// them.
        /// </summary>
        private float _initialDotLightHaloAlpha;

        //list of characters detected
        private List<GameObject> _distantCharacters;
        /// <summary>
        /// _distantCharacters is fed by trigger events and drives the holo speed, _nearbyCharacters
        /// by collision events and drives the proximity effects; Contains checks keep both free of
        /// duplicates.
        /// </summary>
        private List<GameObject> _nearbyCharacters;

        //shape of the enemy head
        [SerializeField] private List<Vector2> _enemyHeadShape = new List<Vector2>();

        //layer to detect the characters
        [Space]
        [SerializeField] private LayerMask _characterLayerMask;

        //actual activation status
        private bool _active;

        //actual activated spear height
        private float _actualHeight;

        //head offset
        private Vector2 _actualHeadOffset;
        /// <summary>
        /// Set by SetHeadOffset; the offset only ever has an x component, and both are read by
        /// SetupThresholds, RotateHeadShapePoints and CalculatePositionOnHeadShape.
        /// </summary>
        private float _actualHeadOffsetRotation;
        /// <summary>
        /// Head offset for character types without their own value and for the gizmo drawing.
        /// </summary>
        [Space]
        [SerializeField] private float _offsetDefault = -1f;

        //Glitch timer
        private float _timerScanBackLightGlitch;

        //Activator Sound Effects
        private SevenActivatorSoundEffects _sfx;

        //Tweens
        private Sequence _activationSequence;
        /// <summary>
        /// Each sequence is killed before a new one is assigned, so a new timeline stops the old
        /// tweens on the same properties.
        /// </summary>
        private Sequence _proximitySequence;
        /// <summary>
        /// Shared by MoveToHeight and StopProximityEffects, so whichever runs later cancels the
        /// other's spear move.
        /// </summary>
        private Sequence _spearSequence;

        //threshold values
        private List<float> _angleThresholds;

        //----------------------------------------------------------
        //Start script
        private void Awake() {
            // Cached once; every sound call in the activation sequences goes through this
            // reference.
            _sfx = GetComponent<SevenActivatorSoundEffects>();
        }

        /// <summary>
        /// Start puts the activator into its idle state: side-correct scale, cached alphas, empty
        /// lists, spear at default height, hidden back light and helmets.
        /// </summary>
        void Start()
        {
            //unity is dumb
            if (_characterOnTheLeft && transform.localScale.x < 0f) {
                // Forces the scale's x sign to match the side flag; a left-side activator with x
                // scale -1.5 becomes 1.5 and a right-side one with 1.5 becomes -1.5.
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            } else if (!_characterOnTheLeft && transform.localScale.x > 0f) {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }

            //cache setup
            _initialScaleLightBack = _scanBackLight.transform.localScale;
            // Read before any fade touches the dot lights, so these are the authored alphas.
            _initialDotLightAlpha = _dotLight.color.a;
            _initialDotLightHaloAlpha = _dotLightHalo.color.a;

            //setup base values
            _distantCharacters = new List<GameObject>();
            _nearbyCharacters = new List<GameObject>();
            // Starting active lets the trigger and collision handlers record characters.
            _active = true;
            _actualHeight = _heightDefault;
            // Snapped without a tween, matching _actualHeight so the first MoveToHeight compares
            // against the real position.
            _spear.localPosition = new Vector3(_spear.localPosition.x, _heightDefault, _spear.localPosition.z);
            _enemyHeadShapeRotated = new List<Vector2>();

            //ANIMATION SETUP
            _scanBackLight.transform.localScale = new Vector3(0f, 0f, 1f);
            _scanBackLight.color = new Color(_scanBackLight.color.r, _scanBackLight.color.g, _scanBackLight.color.b, 1f);

            //glitch setup
            _timerScanBackLightGlitch = -1f;

            //HELMET SETUP
            _helmet.SetAlpha(0f);
            // Helmets start invisible and only appear through the proximity or activation fades.
            _helmetAura.SetAlpha(0f);

            //copy head shape
            foreach (Vector2 point in _enemyHeadShape) {
                // Gives the rotated list the same point count as the source; Activate replaces it
                // with a fresh copy before each rotation.
                _enemyHeadShapeRotated.Add(point);
            }
        }

        /// <summary>
        /// Reset the activator to default
        /// </summary>
        public void Reset() {
            // Reset writes every value directly, without tweens, bringing holo, halo, spear,
            // antenna, scan light, back light, dot lights and helmets back to the idle state.
            _holoActivator.Reset();
            _holoActivator.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            _halo.color = new Color(_halo.color.r, _halo.color.g, _halo.color.b, 0f);

            _actualHeight = _heightDefault;
            _spear.localPosition = new Vector3(_spear.localPosition.x, _heightDefault, _spear.localPosition.z);

            _antenna.localRotation = Quaternion.Euler(0f, 0f, 90f);

            _scanLightPivot.localRotation = Quaternion.Euler(0f, 0f, 0f);
            // Activation tweens raise this back to 1 at the start of a scan.
            _scanLight.intensity = 0f;

            // Same hidden back light state as Start, so the glitch logic in Update stays idle
            // until proximity scales it up again.
            _timerScanBackLightGlitch = -1f;
            _scanBackLight.transform.localScale = new Vector3(0f, 0f, 1f);
            _scanBackLight.color = new Color(_scanBackLight.color.r, _scanBackLight.color.g, _scanBackLight.color.b, 1f);

            // Re-enables the trigger and collision tracking that a one-shot activation turns off.
            _active = true;

            _dotLightHalo.color = new Color(_dotLightHalo.color.r, _dotLightHalo.color.g, _dotLightHalo.color.b, _initialDotLightHaloAlpha);
            _dotLight.color = new Color(_dotLight.color.r, _dotLight.color.g, _dotLight.color.b, _initialDotLightAlpha);

            _helmet.SetAlpha(0f);
            _helmetAura.SetAlpha(0f);
        }

        /// <summary>
        /// Runs a small glitch state machine on the fully shown back light: a timer of -1 means
        /// idle, 0 or more means hidden. Each idle frame rolls a chance to hide it; once hidden,
        /// the timer grows by frame time until it passes _scanBackLightGlitchTime, then the light
        /// reappears and the timer goes back to -1.
        /// </summary>
        private void Update() {

            //ANIMATS
            if (_scanBackLight.transform.localScale == _initialScaleLightBack) {
                //random mini flickers
                if (_timerScanBackLightGlitch == -1f) {
                    // Starting a glitch hides the light by alpha, not by scale, so the equality
                    // check above keeps passing while it is hidden.
                    if (UnityEngine.Random.Range(0f, 1f) <= _scanBackLightProbabilityGlitch) {
                        _timerScanBackLightGlitch = 0f;
                        _scanBackLight.color = new Color(_scanBackLight.color.r, _scanBackLight.color.g, _scanBackLight.color.b, 0f);
                    }
                } else {
                    // With a glitch time of 0.1 the light stays hidden until the accumulated frame
                    // time first exceeds 0.1, so for about 0.1 seconds plus one frame.
                    if (_timerScanBackLightGlitch > _scanBackLightGlitchTime) {
                        _timerScanBackLightGlitch = -1f;
                        _scanBackLight.color = new Color(_scanBackLight.color.r, _scanBackLight.color.g, _scanBackLight.color.b, 1f);
                    } else {
                        _timerScanBackLightGlitch += Time.deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// Lets other code know which side the activator faces.
        /// </summary>
        public bool IsCharacterOnTheLeft() => _characterOnTheLeft;

        /// <summary>
        /// Activate directly the holo activator (without scan)
        /// </summary>
        /// <param name="oneshot"> if the object have to activate once</param>
        public void InstantActive(bool oneshot) {

            //SET UP HOLO COLOR
            _backLight.color = new Color(_backLight.color.r, _backLight.color.g, _backLight.color.b, 1f);
            // The back light and fire light switch on immediately in both modes, with no tweens.
            _fireLight.Play();

            // One-shot mode jumps straight to the used state: spear at the off height, dot lights
            // hidden, holo switched off, tracking disabled and both character lists emptied.
            if (oneshot) {
                //LOWER THE SPEAR
                _spear.localPosition = new Vector3(_spear.localPosition.x, _heightActivatorOff, _spear.localPosition.z);

                //REMOVE THE SCAN LIGHT
                _dotLight.color = new Color(_dotLight.color.r, _dotLight.color.g, _dotLight.color.b, 0f);
                _dotLightHalo.color = new Color(_dotLightHalo.color.r, _dotLightHalo.color.g, _dotLightHalo.color.b, 0f);

                _holoActivator.SwitchOffHolo();

                _active = false;

                _distantCharacters.Clear();
                _nearbyCharacters.Clear();

            } else {
                // Reusable mode only resets the holo and leaves tracking enabled.
                _holoActivator.Reset();
            }
        }

        /// <summary>
        /// Start the activating sequence
        /// </summary>
        /// <param name="active"> if the object is active</param>
        /// <param name="oneshot"> if the object have to activate once</param>
        /// <param name="characterType"> the current character</param>
        public void Activate(bool active, bool oneshot, CharacterStatus.CharacterTypes characterType) {

            //rotate the head shape collider to fit the character offset position
            _enemyHeadShapeRotated = new List<Vector2>(_enemyHeadShape);
            // The spear reaches the character's height in half the opening rotation time, and
            // MoveToHeight skips the move when it is already there.
            MoveToHeight(characterType, _firstRotation / 2f);
            SetHeadOffset(characterType);
            // Rotation uses the angle SetHeadOffset just chose, and SetupThresholds must follow
            // both because it reads the rotated points and the offset.
            RotateHeadShapePoints(_actualHeadOffsetRotation);
            SetupThresholds();

            //play the correct method
            if (oneshot) {
                // One-shot and normal share the opening scan timeline; they differ in push
                // effects, back light handling, whether tracking is disabled and the final spear
                // drop.
                ActivateOneShot(active, characterType);
            } else {
                ActivateNormal(active, characterType);
            }
        }

        /// <summary>
        /// Activate probe scan animation
        /// </summary>
        /// <param name="active"> if the object is active</param>
        /// <param name="characterType"> the current character</param>
        private void ActivateOneShot(bool active, CharacterStatus.CharacterTypes characterType) {

            //kill all tweens
            if (_activationSequence != null) {
                // Killing the previous timeline stops its tweens on the same lights and transforms
                // before new ones are inserted.
                _activationSequence.Kill();
            }
            _activationSequence = DOTween.Sequence();

            // The activator sound plays as soon as the sequence is built, not on the timeline.
            _sfx.PlayActivatorEnemyEvent();

            //LIGHT INTENSITY FADE
            _activationSequence.Insert(0f, DOTween.To(() => _scanLight.intensity, x => _scanLight.intensity = x, 1f, _firstRotation));
            // Timeline with _firstRotation 0.3 and _timeScan 1: the scan light fades up from 0 to
            // 0.3, the sweep runs from 0.3 to 1.0, and the light fades out from 1.0 to 1.3.
            _activationSequence.Insert(_timeScan, DOTween.To(() => _scanLight.intensity, x => _scanLight.intensity = x, 0f, _firstRotation));

            //DOT LIGHT VISIBLE
            _activationSequence.Insert(0f, _dotLight.DOFade(1f, _firstRotation));
            // Turns the holo to minus half of its cone so the Scanning sweep can carry it across
            // the whole cone.
            _activationSequence.Insert(0f, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoActivator.transform.localRotation.y, -_scanHoloConeAngle / 2f), _firstRotation, RotateMode.Fast));
            // The completion callback starts Scanning for the remaining scan time. If the sequence
            // is killed before this tween finishes, Scanning never starts; once started, it runs
            // independently of the sequence.
            _activationSequence.Insert(0f, _scanLightPivot.DOLocalRotate(new Vector3(_scanLightPivot.localRotation.x, _scanLightPivot.localRotation.y, -_scanLightConeAngle / 2f), _firstRotation, RotateMode.Fast).OnComplete(
                delegate () {
                    // With 1 and 0.3 the coroutine receives 0.7 seconds.
                    StartCoroutine(Scanning(_timeScan - _firstRotation));
                }
                ));
            //RESTORE
            _activationSequence.Insert(_timeScan, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoActivator.transform.localRotation.y, 0f), _firstRotation, RotateMode.Fast));


            //HELMETS DOWN
            _activationSequence.Insert(0f, _helmet.DOFade(0f, _antennaMovementTime));
            // Helmets fade out while the scan runs.
            _activationSequence.Insert(0f, _helmetAura.DOFade(0f, _antennaMovementTime));
            //HEMLETS RESTORE
            _activationSequence.Insert(_timeScan, _helmet.DOFade(1f, _antennaMovementTime));
            // At _timeScan the helmet returns to full alpha and the aura to the fixed aura alpha.
            _activationSequence.Insert(_timeScan, _helmetAura.DOFade(HELMET_AURA_FADE, _antennaMovementTime));

            //SPEAR RESTORE
            _activationSequence.Insert(_timeScan, _scanLightPivot.DOLocalRotate(new Vector3(_scanLightPivot.localRotation.x, _scanLightPivot.localRotation.y, 0f), _firstRotation, RotateMode.Fast));

            // Sentinel, Hunter and Drone take the accepted path, Seven and I0b the refusal shake;
            // any other type gets only the shared scan timeline and the final spear drop.
            if (characterType == CharacterStatus.CharacterTypes.Sentinel || characterType == CharacterStatus.CharacterTypes.Hunter || characterType == CharacterStatus.CharacterTypes.Drone) {
                //HOLO PUSH BUTTON
                _activationSequence.InsertCallback(_holoInDelay, delegate () {
                    // The argument is true here and false in the normal activation, telling the
                    // holo which push variant to play.
                    _holoActivator.PlayPushEffects(true);
                    if (active) {
                        _sfx.PlayActiveEvent();
                    } else {
                        _sfx.PlayInactiveEvent();
                    }
                    // Extra sound only in the one-shot accepted path.
                    _sfx.PlayOneTimeEvent();
                });

                //SWITCH OFF HALO AND BACK LIGHT
                _activationSequence.Insert(0f, _halo.DOFade(0f, _haloSwitchTime));
                // The back light fades to full alpha from the start of the timeline, shaped by its
                // curve.
                _activationSequence.Insert(0f, _backLight.DOFade(1f, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                // The fire light starts through a timeline callback, so killing the sequence
                // before this time prevents it.
                _activationSequence.InsertCallback(_fireLightDelay, _fireLight.Play);

                //SWITCH OFF DOT LIGHT
                _activationSequence.Insert(_dotLightSwitchOffDelay, _dotLight.DOFade(0f, _dotLightSwitchTime).SetEase(_dotLightSwitchCurve));
                // After the switch-off delay, both dot light renderers fade to zero with the same
                // curve.
                _activationSequence.Insert(_dotLightSwitchOffDelay, _dotLightHalo.DOFade(0f, _dotLightSwitchTime).SetEase(_dotLightSwitchCurve));

                // Tracking is turned off when the sequence is built, not when it finishes, so
                // trigger and collision enters are ignored from this point until Reset.
                _active = false;
            } else if (characterType == CharacterStatus.CharacterTypes.Seven || characterType == CharacterStatus.CharacterTypes.I0b) {
                //NO GOOD ANIM
                _activationSequence.Insert(_timeScan + _firstRotation, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, -_holoNOAngle, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast));
                // Refusal shake with 1 and 0.3: the holo turns on its Y axis to minus the swing
                // from 1.3 to 1.6, tweens toward plus the swing as a two-loop yoyo from 1.6 to
                // 2.2, then returns to zero from 2.2 to 2.5.
                _activationSequence.Insert(_timeScan + _firstRotation * 2, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoNOAngle, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast).SetLoops(2, LoopType.Yoyo));
                // The error sound fires as the shake begins.
                _activationSequence.InsertCallback(_timeScan + _firstRotation, delegate () {
                    _sfx.PlayErrorActivationEvent();
                });

                //RESTORE HOLO
                _activationSequence.Insert(_timeScan + _firstRotation * 4, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, 0f, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast));
                //RESTORE HOLO HALO
                _activationSequence.Insert(_timeScan, _dotLight.DOFade(_initialDotLightAlpha, _firstRotation));
            }

            //LAST OPERATION
            _activationSequence.OnComplete(delegate () {
                // Runs for every character type once the whole timeline ends. It drops the spear
                // to the off height after its delay and also retracts the antenna, helmets, halo
                // and back light.
                StopProximityEffects(_heightActivatorOff, _spearSwitchOffTime, _spearSwitchOffDelay);
            });

            // Starts the timeline now that all tweens and callbacks are in place.
            _activationSequence.Play();
        }

        /// <summary>
        /// Activate probe scan animation
        /// </summary>
        /// <param name="active"> if the object is active</param>
        /// <param name="characterType"> the current character</param>
        private void ActivateNormal(bool active, CharacterStatus.CharacterTypes characterType) {

            //kill all tweens
            if (_activationSequence != null) {
                // Same replacement rule as the one-shot path: the old timeline is killed before
                // the new one is built.
                _activationSequence.Kill();
            }
            _activationSequence = DOTween.Sequence();

            // Sound starts at build time, before any tween.
            _sfx.PlayActivatorEnemyEvent();

            //LIGHT INTENSITY FADE
            _activationSequence.Insert(0f, DOTween.To(() => _scanLight.intensity, x => _scanLight.intensity = x, 1f, _firstRotation));
            // Scan light fades out at _timeScan, matching the one-shot timeline.
            _activationSequence.Insert(_timeScan, DOTween.To(() => _scanLight.intensity, x => _scanLight.intensity = x, 0f, _firstRotation));

            //DOT LIGHT VISIBLE
            _activationSequence.Insert(0f, _dotLight.DOFade(1f, _firstRotation));
            //DOT LIGHT NOT VISIBLE
            _activationSequence.Insert(_timeScan, _dotLight.DOFade(_initialDotLightAlpha, _firstRotation));

            // Same opening rotation as the one-shot path, toward minus half the holo cone.
            _activationSequence.Insert(0f, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoActivator.transform.localRotation.y, -_scanHoloConeAngle / 2f), _firstRotation, RotateMode.Fast));
            // Starting Scanning on completion keeps the coroutine's sweep aligned with the end of
            // the opening rotation.
            _activationSequence.Insert(0f, _scanLightPivot.DOLocalRotate(new Vector3(_scanLightPivot.localRotation.x, _scanLightPivot.localRotation.y, -_scanLightConeAngle / 2f), _firstRotation, RotateMode.Fast).OnComplete(
                delegate () {
                    // Sweep time is again _timeScan minus _firstRotation.
                    StartCoroutine(Scanning(_timeScan - _firstRotation));
                }
                ));
            //RESTORE
            _activationSequence.Insert(_timeScan, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoActivator.transform.localRotation.y, 0f), _firstRotation, RotateMode.Fast));


            //HELMETS DOWN
            _activationSequence.Insert(0f, _helmet.DOFade(0f, _antennaMovementTime));
            // Helmets hidden for the scan and restored at _timeScan.
            _activationSequence.Insert(0f, _helmetAura.DOFade(0f, _antennaMovementTime));
            //HELMETS RESTORE
            _activationSequence.Insert(_timeScan, _helmet.DOFade(1f, _antennaMovementTime));
            // Aura returns to the shared aura alpha, not to full.
            _activationSequence.Insert(_timeScan, _helmetAura.DOFade(HELMET_AURA_FADE, _antennaMovementTime));

            //SPEAR RESTORE
            _activationSequence.Insert(_timeScan, _scanLightPivot.DOLocalRotate(new Vector3(_scanLightPivot.localRotation.x, _scanLightPivot.localRotation.y, 0f), _firstRotation, RotateMode.Fast));

            // Accepted types in the reusable mode; unlike the one-shot path, tracking stays
            // enabled and no completion callback moves the spear.
            if (characterType == CharacterStatus.CharacterTypes.Sentinel || characterType == CharacterStatus.CharacterTypes.Hunter || characterType == CharacterStatus.CharacterTypes.Drone) {
                //HOLO PUSH BUTTON
                _activationSequence.InsertCallback(_holoInDelay, delegate () {
                    // False selects the reusable push variant.
                    _holoActivator.PlayPushEffects(false);
                    if (active) {
                        // Active or inactive state only chooses which sound plays.
                        _sfx.PlayActiveEvent();
                    } else {
                        // Inactive sound for an activator switched to off.
                        _sfx.PlayInactiveEvent();
                    }
                });
                //SWITCH OFF HALO AND BACK LIGHT
                _activationSequence.Insert(0f, _halo.DOFade(0f, _haloSwitchTime));
                // Halo fades out at the start, and this back light fade waits for
                // _backLightSwitchDelay.
                _activationSequence.Insert(_backLightSwitchDelay, _backLight.DOFade(1f, _backLightSwitchTime).SetEase(_backLightSwitchCurve));

                // An active result keeps the back light lit and schedules the fire light. An
                // inactive result fades the back light out and stops the fire light immediately,
                // at build time rather than on the timeline.
                if (active) {
                    _activationSequence.Insert(_backLightSwitchDelay, _backLight.DOFade(1f, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                    // Scheduled as a timeline callback at _fireLightDelay.
                    _activationSequence.InsertCallback(_fireLightDelay, _fireLight.Play);
                } else {
                    // Fade to zero starts at the same delay as the fade above.
                    _activationSequence.Insert(_backLightSwitchDelay, _backLight.DOFade(0f, _backLightSwitchTime).SetEase(_backLightSwitchCurve));
                    // Stop runs immediately, not at a timeline position.
                    _fireLight.Stop();
                }
            } else if (characterType == CharacterStatus.CharacterTypes.Seven || characterType == CharacterStatus.CharacterTypes.I0b) {
                //NO GOOD ANIM
                _activationSequence.Insert(_timeScan + _firstRotation, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, -_holoNOAngle, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast));
                // Error sound at the start of the refusal shake, as in the one-shot path.
                _activationSequence.InsertCallback(_timeScan + _firstRotation, delegate () {
                    // Sound only; the shake motion is in the tweens around it.
                    _sfx.PlayErrorActivationEvent();
                });
                // Yoyo with two loops goes toward the positive swing and back within two rotation
                // spans, before the restore at four spans.
                _activationSequence.Insert(_timeScan + _firstRotation * 2, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, _holoNOAngle, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast).SetLoops(2, LoopType.Yoyo));
                //RESTORE HOLO
                _activationSequence.Insert(_timeScan + _firstRotation * 4, _holoActivator.transform.DOLocalRotate(new Vector3(_holoActivator.transform.localRotation.x, 0f, _holoActivator.transform.localRotation.z), _firstRotation, RotateMode.Fast));
            }

            // No completion callback here, so after a normal activation the spear stays at the
            // character's height.
            _activationSequence.Play();
        }

        /// <summary>
        /// Play the proximity effects, the sprites will move/appear
        /// </summary>
        private void PlayProximityEffects() {

            //kill all tweens
            if (_proximitySequence != null) {
                // Replaces any running proximity timeline, including a retract from
                // StopProximityEffects.
                _proximitySequence.Kill();
            }
            // Proximity effects use their own sequence, so they do not disturb an activation
            // timeline except where both tween the same helmets.
            _proximitySequence = DOTween.Sequence();

            //ANTENNA
            _proximitySequence.Insert(0f, _antenna.transform.DORotate(Vector3.zero, _antennaMovementTime));
            //HELMETS
            _proximitySequence.Insert(0f, _helmet.DOFade(1f, _antennaMovementTime));
            // Helmets appear together with the antenna turning upright in world space.
            _proximitySequence.Insert(0f, _helmetAura.DOFade(HELMET_AURA_FADE, _antennaMovementTime));

            //HALO AND BACK
            _proximitySequence.Insert(0f, _antenna.transform.DORotate(Vector3.zero, _antennaMovementTime));

            // Called only when the nearby list has just reached one entry, so a character is
            // always found here.
            GameObject bestCharacter = FindBestNearCharacterObject();
            // Halo lights only for characters on the AI or controlled layers, at _haloMaxAlpha
            // divided by 255.
            if (bestCharacter.layer == GameLayersAndTags.L_AI_CHARACTER || bestCharacter.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) {
                _proximitySequence.Insert(0f, _halo.DOFade(_haloMaxAlpha / 255f, _haloSwitchTime));
            }

            //LIGHT BACK 
            _proximitySequence.Insert(0f, _scanBackLight.transform.DOScaleX(_initialScaleLightBack.x, _scanBackLightSwitchTimeX));
            // Grows back to the cached full scale; once both axes finish, Update's exact scale
            // check starts the glitch logic.
            _proximitySequence.Insert(0f, _scanBackLight.transform.DOScaleY(_initialScaleLightBack.y, _scanBackLightSwitchTimeY));

            // Timeline starts before the spear and holo calls below, which run on their own.
            _proximitySequence.Play();

            //SPEAR
            _holoActivator.GoOut();
            //get the intereseted character type
            if (bestCharacter.TryGetComponent<Character>(out Character character)) {
                // The spear height follows the chosen character's type; objects without a
                // Character component leave the spear where it is.
                MoveToHeight(character.GetCharacterType(), _spearMovementTime);
            }

        }
        
        /// <summary>
        /// Stop the proximity effect, the sprites will disappear
        /// </summary>
        private void StopProximityEffects(float heightSpear, float movementSpearTime, float movementSpearDelay = 0f) {

            //kill all tweens
            if (_proximitySequence != null) {
                // Kills the appear timeline so a retract can start from whatever partial state it
                // reached.
                _proximitySequence.Kill();
            }
            // Retract timeline for antenna, helmets, halo and back light.
            _proximitySequence = DOTween.Sequence();

            //ANTENNA
            if (_characterOnTheLeft) {
                // Antenna lies flat at 90 degrees in world space for a left-side activator and -90
                // for a right-side one.
                _proximitySequence.Insert(0f, _antenna.transform.DORotate(new Vector3(0f, 0f, 90f), _antennaMovementTime));
            } else {
                _proximitySequence.Insert(0f, _antenna.transform.DORotate(new Vector3(0f, 0f, -90f), _antennaMovementTime));
            }
            //HELMETS
            _proximitySequence.Insert(0f, _helmet.DOFade(0f, _antennaMovementTime));
            // Both helmet renderers fade to zero over the antenna time.
            _proximitySequence.Insert(0f, _helmetAura.DOFade(0f, _antennaMovementTime));

            //HALO AND BACK
            _proximitySequence.Insert(0f, _halo.DOFade(0f, _haloSwitchTime));

            //LIGHT BACK 
            _proximitySequence.Insert(0f, _scanBackLight.transform.DOScaleX(0f, _scanBackLightSwitchTimeY));
            // Both axes shrink to zero, using the X and Y switch times swapped relative to the
            // grow.
            _proximitySequence.Insert(0f, _scanBackLight.transform.DOScaleY(0f, _scanBackLightSwitchTimeX));

            // Plays independently of the spear sequence below.
            _proximitySequence.Play();

            //SPEAR
            _holoActivator.GoFlat();
            // Skips the spear move when the recorded height already equals the target.
            if (_actualHeight != heightSpear) {
                //kill all tweens
                if (_spearSequence != null) {
                    // Cancels any spear move from MoveToHeight so the two cannot drive the spear
                    // at once.
                    _spearSequence.Kill();
                }
                _spearSequence = DOTween.Sequence();

                // The delay lets the one-shot completion wait _spearSwitchOffDelay before dropping
                // the spear; proximity exits pass zero.
                _spearSequence.Insert(movementSpearDelay, _spear.DOLocalMoveY(heightSpear, movementSpearTime).SetEase(_spearMovementCurve));
                if (UnityEngine.Random.Range(0f, 1f) <= _probabilitySparks) {
                    // Sparks fire at a random time within the first half of _spearMovementTime,
                    // whatever the move duration passed in.
                    _spearSequence.InsertCallback(UnityEngine.Random.Range(0f, _spearMovementTime / 2), _sparks.Play);
                }

                // Spear timeline starts on its own, parallel to the retract timeline.
                _spearSequence.Play();
                // _heightDefault is recorded whatever heightSpear was, so the next MoveToHeight
                // compares its target against the default height.
                _actualHeight = _heightDefault;
            }
        }

        /// <summary>
        /// Scanning loop
        /// </summary>
        /// <param name="timeScan"> the time of the scan</param>
        IEnumerator Scanning(float timeScan) {
            // Timer counts sweep time; a flare timer of -1 means no flicker is active.
            float timer = 0f;
            float timerFlare = -1f;
            // Degrees per second needed to cover each cone in timeScan; a 30 degree cone over 0.7
            // seconds gives about 42.9.
            float stepAngleLight = _scanLightConeAngle / timeScan;
            float stepAngleHolo = _scanHoloConeAngle / timeScan;

            // eulerAngles reports 0 to 360, so a pivot at -15 reads 345; the +180 is removed again
            // before each rotation is applied, leaving the same orientation.
            float actualAngleLight = _scanLightPivot.localRotation.eulerAngles.z + 180;
            // Same offset for the holo, whose cone and step are separate from the light's.
            float actualAngleHolo = _holoActivator.transform.localRotation.eulerAngles.z + 180f;

            // The scan point light stays on for the whole sweep and is switched off after the
            // loop.
            _scanPointLight.intensity = 1f;

            while (timer <= timeScan) {
                actualAngleLight += stepAngleLight * Time.deltaTime;
                actualAngleHolo += stepAngleHolo * Time.deltaTime;

                // The pivots are driven directly, outside any tween, for the length of the sweep.
                _scanLightPivot.localRotation = Quaternion.Euler(0f, 0f, actualAngleLight - 180f);
                _holoActivator.transform.localRotation = Quaternion.Euler(0f, 0f, actualAngleHolo - 180f);

                // The angle passed still carries the +180; with the pivot at -15 the head lookup
                // receives 525, which it normalizes to 165.
                Vector2 res = CalculatePositionOnHeadShape(actualAngleLight);
                // The head-outline offset is added in world units to the pivot's world position.
                _scanPointPivot.position = (Vector2)_scanLightPivot.position + res;

                //flare point light
                if (timerFlare == -1f) {
                    // Each idle frame rolls the flare chance, so longer sweeps see more flickers.
                    if (UnityEngine.Random.Range(0f, 1f) <= _probabilityFlare) {
                        timerFlare = 0f;
                        _scanPointFlare.intensity = 1f;
                    }
                } else {
                    // A flicker ends on the first frame its timer exceeds _timeFlare.
                    if (timerFlare > _timeFlare) {
                        timerFlare = -1f;
                        _scanPointFlare.intensity = 0f;
                    } else {
                        // Flare time grows only while a flicker is lit.
                        timerFlare += Time.deltaTime;
                    }
                }

                // The loop runs while the timer is at most timeScan, so the last frame can add up
                // to one frame's step beyond the cone.
                timer += Time.deltaTime;
                // Waits one frame per step; the angles grow by frame time, so the sweep speed does
                // not depend on frame rate.
                yield return new WaitForEndOfFrame();
            }

            // Both scan point lights are off once the sweep ends.
            _scanPointFlare.intensity = 0f;
            _scanPointLight.intensity = 0f;
        }

        /// <summary>
        /// Returns the first nearby object unless that one is on the playable layer, in which case
        /// the first later AI or controlled character replaces it. For [playable, AI, controlled]
        /// the AI entry wins. Returns null when the list is empty.
        /// </summary>
        private GameObject FindBestNearCharacterObject() {
            GameObject res = null;
            for (int i = 0; i < _nearbyCharacters.Count; i++) {
                //AI or controlled characters are preferred over the playable one
                if (res == null) {
                    // The first entry becomes the initial pick.
                    res = _nearbyCharacters[i];
                } else if (res.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER) {
                    // Once an AI or controlled character is picked, no later entry replaces it.
                    if (_nearbyCharacters[i].layer == GameLayersAndTags.L_AI_CHARACTER || _nearbyCharacters[i].layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) {
                        res = _nearbyCharacters[i];
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Chooses the spear height for the character type and tweens the spear there. Nothing
        /// moves when the type matches no branch or the recorded height already equals the target;
        /// Seven and I0b share one height.
        /// </summary>
        private void MoveToHeight(CharacterStatus.CharacterTypes characterType, float movementTime) {
            float height = 0f;
            bool canMove = false;

            //get best height from here
            if (characterType == CharacterStatus.CharacterTypes.Seven || characterType == CharacterStatus.CharacterTypes.I0b) {
                // Compares against the recorded target, not the live position, so a repeat call
                // during a running move does nothing.
                if (_actualHeight != _heightWithSeven) {
                    height = _heightWithSeven;
                    canMove = true;
                }
            } else if (characterType == CharacterStatus.CharacterTypes.Sentinel) {
                if (_actualHeight != _heightWithSentinel) {
                    height = _heightWithSentinel;
                    canMove = true;
                }
            } else if (characterType == CharacterStatus.CharacterTypes.Hunter) {
                if (_actualHeight != _heightWithHunter) {
                    height = _heightWithHunter;
                    canMove = true;
                }
            }  else if (characterType == CharacterStatus.CharacterTypes.Drone) {
                if (_actualHeight != _heightWithDrone) {
                    height = _heightWithDrone;
                    canMove = true;
                }
            }

            // canMove is set only when a height was chosen and differs from the recorded one.
            if (canMove) {
                //kill all tweens
                if (_spearSequence != null) {
                    // A new move cancels any running spear tween, so the spear starts from
                    // wherever it currently is.
                    _spearSequence.Kill();
                }
                _spearSequence = DOTween.Sequence();

                // Moves only the local Y, shaped by _spearMovementCurve.
                _spearSequence.Insert(0f, _spear.DOLocalMoveY(height, movementTime).SetEase(_spearMovementCurve));
                if (UnityEngine.Random.Range(0f, 1f) <= _probabilitySparks) {
                    // Sparks fire at a random time within the first half of this move.
                    _spearSequence.InsertCallback(UnityEngine.Random.Range(0f, movementTime / 2), _sparks.Play);
                }
                _spearSequence.Play();
                // Recorded at once, before the tween finishes, so later calls treat the spear as
                // already at this height.
                _actualHeight = height;
            }
        }

        /// <summary>
        /// Picks the head offset and rotation for the character type; the x distance is negated
        /// when the character is on the right, and the rotation is the same on both sides.
        /// </summary>
        private void SetHeadOffset(CharacterStatus.CharacterTypes characterType) {
            // Seven and I0b share one pair of values.
            if (characterType == CharacterStatus.CharacterTypes.Seven || characterType == CharacterStatus.CharacterTypes.I0b) {
                if (_characterOnTheLeft) {
                    _actualHeadOffset = new Vector2(_offsetSeven, 0f);
                } else {
                    _actualHeadOffset = new Vector2(-_offsetSeven, 0f);
                }
                _actualHeadOffsetRotation = _offsetAngleSeven;
            } else if (characterType == CharacterStatus.CharacterTypes.Hunter) {
                if (_characterOnTheLeft) {
                    _actualHeadOffset = new Vector2(_offsetHunter, 0f);
                } else {
                    _actualHeadOffset = new Vector2(-_offsetHunter, 0f);
                }
                _actualHeadOffsetRotation = _offsetAngleHunter;
            } else if (characterType == CharacterStatus.CharacterTypes.Sentinel) {
                if (_characterOnTheLeft) {
                    _actualHeadOffset = new Vector2(_offsetSentinel, 0f);
                } else {
                    _actualHeadOffset = new Vector2(-_offsetSentinel, 0f);
                }
                _actualHeadOffsetRotation = _offsetAngleSentinel;
            } else if (characterType == CharacterStatus.CharacterTypes.Drone) {
                if (_characterOnTheLeft) {
                    _actualHeadOffset = new Vector2(_offsetDrone, 0f);
                } else {
                    _actualHeadOffset = new Vector2(-_offsetDrone, 0f);
                }
                _actualHeadOffsetRotation = _offsetAngleDrone;
            } else {
                // Fallback for any other character type.
                if (_characterOnTheLeft) {
                    _actualHeadOffset = new Vector2(_offsetDefault, 0f);
                } else {
                    _actualHeadOffset = new Vector2(-_offsetDefault, 0f);
                }
                _actualHeadOffsetRotation = _offsetAngleDefault;
            }
        }

        /// <summary>
        /// Builds one angle per head point, in order, measuring offset plus point from the +x axis;
        /// for a right-side character the point is mirrored first. SignedAngle gives -180 to 180,
        /// and values below -90 are shifted up by 360, so the thresholds lie in [-90, 270); -120
        /// becomes 240.
        /// </summary>
        private void SetupThresholds() {
            _angleThresholds = new List<float>();

            // Thresholds keep the outline's point order, which the segment search later relies on.
            foreach (Vector2 vector in _enemyHeadShapeRotated) {
                float angle;
                if (_characterOnTheLeft) {
                    angle = Vector2.SignedAngle(new Vector2(1f,0f), _actualHeadOffset + vector);
                } else {
                    // Mirrored points match the mirrored scan angle used in
                    // CalculatePositionOnHeadShape.
                    angle = Vector2.SignedAngle(new Vector2(1f, 0f), _actualHeadOffset + FlipHorizontally(vector));
                }
                if (angle < -90f) {
                    angle = 360f + angle;
                }
                // Index i here matches index i of _enemyHeadShapeRotated.
                _angleThresholds.Add(angle);
            }
        }

        /// <summary>
        /// Returns the scan point as an offset from the pivot: on the outline segment the scan ray
        /// crosses, or on a circle of _scanDefaultLenght when the angle is outside the outline.
        /// </summary>
        private Vector2 CalculatePositionOnHeadShape(float scanAngle) {
            //MANAGE THE INVERTED HORIZON
            for (; scanAngle >= 360f;) {
                scanAngle -= 360f;
            }
            for (; scanAngle < 0f;) {
                scanAngle += 360f;
            }

            if (_characterOnTheLeft == false) {
                // A right-side activator mirrors the angle, so 165 becomes 15.
                scanAngle = 180f - scanAngle;
            }

            //LOOK FOR THE RIGHT SEGMENT OF THE HEAD SHAPE
            for (int i = 0; i < _angleThresholds.Count; i++) {
                //check if the angle is inside two segment, if its on the threshold edge, take the first one
                if ((_characterOnTheLeft == true && scanAngle < _angleThresholds[i] && i == 0) 
                    || (_characterOnTheLeft == true && scanAngle >= _angleThresholds[i] && i == _angleThresholds.Count - 1)
                    || (_characterOnTheLeft == false && scanAngle > _angleThresholds[i] && i == 0)
                    || (_characterOnTheLeft == false && scanAngle >= _angleThresholds[i] && i == _angleThresholds.Count - 1)) {

                    //OUTSIDE THE SHAPE CASE, default point
                    float xOut = Mathf.Cos(scanAngle * Mathf.Deg2Rad) * _scanDefaultLenght;
                    float yOut = Mathf.Sin(scanAngle * Mathf.Deg2Rad) * _scanDefaultLenght;
                    return new Vector2(xOut, yOut);
                }
                else if ((_characterOnTheLeft == true && scanAngle < _angleThresholds[i]) || (_characterOnTheLeft == false && scanAngle > _angleThresholds[i])) {
                    //COLLISION CASE

                    //avoid vertical calculations
                    if (Mathf.Abs(scanAngle) == 90f || Mathf.Abs(scanAngle) == 270f) {
                        // Tangent is undefined at 90 or 270 degrees, so the line intersection
                        // below cannot be computed there.
                        throw new UnityException("The scan angle cannot be vertical.");
                    }

                    //A and B points for coefficientes

                    //shifted points, can be inverted
                    float ax;
                    // A is the previous outline point and B the current one, both shifted by the
                    // head offset; on the right side their x values are mirrored.
                    float bx;
                    if (_characterOnTheLeft == true) {
                        ax = _actualHeadOffset.x + _enemyHeadShapeRotated[i - 1].x;
                        bx = _actualHeadOffset.x + _enemyHeadShapeRotated[i].x;
                    } else {
                        ax = _actualHeadOffset.x - _enemyHeadShapeRotated[i - 1].x;
                        bx = _actualHeadOffset.x - _enemyHeadShapeRotated[i].x;
                    }
                    // The offset has no y component, so these are the rotated points' y values.
                    float ay = _actualHeadOffset.y + _enemyHeadShapeRotated[i - 1].y;
                    float by = _actualHeadOffset.y + _enemyHeadShapeRotated[i].y;


                    float a;
                    float b;
                    float c;
                    float x;

                    //vertical case search
                    a = 0;
                    // A vertical segment is x = ax, so the ray meets it at y = ax times the
                    // tangent of the scan angle.
                    if (ax == bx) {
                        float xIn = ax;
                        float yIn = ax * Mathf.Tan(scanAngle * Mathf.Deg2Rad);
                        return new Vector2(xIn, yIn);
                    }

                    //line between A and B
                    b = (ay - by) / (ax - bx);
                    c = ay - (b * ax);

                    //scan line
                    x = Mathf.Tan(scanAngle * Mathf.Deg2Rad);

                    // Solves b X + c = t X, giving X = -c / (b - t) and Y = t X. With A (1,1) and
                    // B (2,0), b is -1 and c is 2; at 0 degrees the point is (2,0), and at 45
                    // degrees it is (1,1).
                    float cancelX = -x + b;
                    float cancelXIntersection = a - c;
                    float cancelY = x * -c - b * -a;

                    //point of intersection
                    return new Vector2(cancelXIntersection / cancelX, cancelY / cancelX);
                }
            }
            // Reached only when the threshold list is empty.
            return Vector2.zero;
        }

        /// <summary>
        /// Rotates each source point by the same angle into the same index of the working list;
        /// Activate has just sized that list to match.
        /// </summary>
        private void RotateHeadShapePoints(float angle) {
            for (int i = 0; i < _enemyHeadShape.Count; i++) {
                _enemyHeadShapeRotated[i] = RotateVector2(_enemyHeadShape[i], angle);
            }
        }

        //Light trigger
        void OnTriggerEnter2D(Collider2D other) {
            // The mask test passes only when the other object's layer bit is already in the mask;
            // layer 8 is bit 256. Objects tagged as character weapons are ignored.
            if ((_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer))) && !other.gameObject.tag.Equals(GameLayersAndTags.T_CHARACTER_WEAPON)) {
                if (_active) {
                    if (!_distantCharacters.Contains(other.gameObject)) {
                        _distantCharacters.Add(other.gameObject);
                    }
                    // The holo speeds up whenever an enter leaves exactly one distant character in
                    // the list.
                    if (_distantCharacters.Count == 1) {
                        //TURN ON ANIMATION
                        _holoActivator.SpeedUp();
                    }
                }
            }
        }
        void OnTriggerExit2D(Collider2D other) {
            // Same layer and weapon filter as the enter handler.
            if ((_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer))) && !other.gameObject.tag.Equals(GameLayersAndTags.T_CHARACTER_WEAPON)) {
                // While inactive, exits are ignored; the one-shot paths that disable tracking also
                // clear the lists.
                if (_active) {
                    // Remove does nothing for an object that was never added.
                    _distantCharacters.Remove(other.gameObject);
                    // The holo slows once no distant character remains.
                    if (_distantCharacters.Count == 0) {
                        //TURN OFF ANIMATION
                        _holoActivator.SlowDown();
                    }
                }
            }
        }

        //Collider trigger
        void OnCollisionEnter2D(Collision2D other) {
            // The tag check reads the collider's object, while the list stores the colliding
            // body's object.
            if ((_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer))) && !other.collider.gameObject.tag.Equals(GameLayersAndTags.T_CHARACTER_WEAPON)) {
                if (_active) {
                    if (!_nearbyCharacters.Contains(other.gameObject)) {
                        _nearbyCharacters.Add(other.gameObject);
                    }
                    // Proximity effects start only when the first nearby character arrives.
                    if (_nearbyCharacters.Count == 1) {
                        // Later arrivals do not re-run them or change the spear.
                        PlayProximityEffects();
                    }
                }
            }
        }

        void OnCollisionExit2D(Collision2D other) {
            // Exits are handled even while inactive, so the nearby list keeps shrinking after a
            // one-shot.
            if ((_characterLayerMask == (_characterLayerMask | (1 << other.gameObject.layer))) && !other.collider.gameObject.tag.Equals(GameLayersAndTags.T_CHARACTER_WEAPON)) {
                // Remove ignores objects that were never added.
                _nearbyCharacters.Remove(other.gameObject);
                if (_nearbyCharacters.Count == 0) {
                    // The last character leaving retracts everything and returns the spear to its
                    // default height with no delay.
                    StopProximityEffects(_heightDefault, _spearMovementTime, 0f);
                } else {
                    //find the best near character  
                    GameObject bestCharacter = FindBestNearCharacterObject();

                    //halo for the best character
                    if (bestCharacter.layer == GameLayersAndTags.L_AI_CHARACTER || bestCharacter.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER) {
                        // A standalone halo tween, not part of the proximity sequence, so killing
                        // that sequence does not stop it.
                        _halo.DOFade(_haloMaxAlpha / 255f, _haloSwitchTime);
                    }

                    //move the spear
                    if (bestCharacter.TryGetComponent<Character>(out Character character)) {
                        // The spear follows the new best character's type; MoveToHeight does
                        // nothing if the height already matches.
                        MoveToHeight(character.GetCharacterType(), _spearMovementTime);
                    }
                }
            }
        }

        /// <summary>
        /// Editor preview of the head outline using the default offset and default rotation only: a
        /// blue dot at the head centre, grey lines between points and to the centre, and red dots
        /// at the points, all mirrored for a right-side character.
        /// </summary>
        private void OnDrawGizmos() {
            Gizmos.color = Color.blue;

            //draw the shifted head
            if (_characterOnTheLeft) {
                // The centre is offset from the scan light's world position, mirroring the runtime
                // head offset.
                Gizmos.DrawSphere((Vector2)_scanLight.transform.position + new Vector2(_offsetDefault, 0f), 1/100f);
            } else {
                Gizmos.DrawSphere((Vector2)_scanLight.transform.position - new Vector2(_offsetDefault, 0f), 1/100f);
            }

            //draw the head points
            for (int i = 0; i < _enemyHeadShape.Count; i++) {

                // Each point is rotated first and then mirrored, the same order SetupThresholds
                // uses at runtime.
                Vector2 actualPoint;
                if (_characterOnTheLeft) {
                    actualPoint = (Vector2)_scanLight.transform.position + new Vector2(_offsetDefault, 0f) + RotateVector2(_enemyHeadShape[i],_offsetAngleDefault);
                } else {
                    actualPoint = (Vector2)_scanLight.transform.position - new Vector2(_offsetDefault, 0f) + FlipHorizontally(RotateVector2(_enemyHeadShape[i], _offsetAngleDefault));
                }

                //connection
                if (i < _enemyHeadShape.Count - 1) {

                    // The last point has no next point, so the outline is drawn open.
                    Vector2 nextPoint;
                    if (_characterOnTheLeft) {
                        nextPoint = (Vector2)_scanLight.transform.position + new Vector2(_offsetDefault, 0f) + RotateVector2(_enemyHeadShape[i + 1], _offsetAngleDefault);
                    } else {
                        nextPoint = (Vector2)_scanLight.transform.position - new Vector2(_offsetDefault, 0f) + FlipHorizontally(RotateVector2(_enemyHeadShape[i+1],_offsetAngleDefault));
                    }

                    // Grey lines connect consecutive points.
                    Gizmos.color = Color.grey;
                    Gizmos.DrawLine(actualPoint, nextPoint);
                }

                //connection to center
                Gizmos.color = Color.grey;
                if (_characterOnTheLeft) { 
                    Gizmos.DrawLine(actualPoint, (Vector2)_scanLight.transform.position + new Vector2(_offsetDefault, 0));
                } else {
                    Gizmos.DrawLine(actualPoint, (Vector2)_scanLight.transform.position - new Vector2(_offsetDefault, 0));
                }
                //point
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(actualPoint, 1 / 100f);
            }
        }

        /// <summary>
        /// Runs in the editor when values change, keeping the scale's x sign in line with the side
        /// flag, as Start does at runtime.
        /// </summary>
        private void OnValidate() {
            if (_characterOnTheLeft && transform.localScale.x < 0f) {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            } else if (!_characterOnTheLeft && transform.localScale.x > 0f) {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
        }

        /// <summary>
        /// Rotates by reading the vector's signed angle from +x and rebuilding it from its length
        /// at the new angle; (1,0) rotated by 90 gives about (0,1), and a zero vector stays zero.
        /// </summary>
        private Vector2 RotateVector2(Vector2 vector, float angleDegree) {
            float currentAngle = Vector2.SignedAngle(new Vector2(1f, 0f), vector);
            return new Vector2(vector.magnitude * Mathf.Cos(Mathf.Deg2Rad * (currentAngle + angleDegree)), vector.magnitude * Mathf.Sin(Mathf.Deg2Rad * (currentAngle + angleDegree)));
        }

        /// <summary>
        /// Mirrors across the vertical axis, used for right-side head outlines.
        /// </summary>
        private Vector2 FlipHorizontally(Vector2 vector) {
            return new Vector2(-vector.x, vector.y);
        }
    }
}
