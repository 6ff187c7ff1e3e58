/*
 * Animates four stacked hologram sprites: three of them spin about their local Z axis every frame
 * at a chosen speed tier, and all four are moved along local Z, scaled and faded by DOTween
 * sequences. Callers pick the tier with SpeedUp and SlowDown and the layer depth with GoOut and
 * GoFlat. PlayPushEffects collapses and fades the stack, then either switches it off or rebuilds
 * it through PlayPushBackEffects. While a push runs, GoOut and GoFlat are held in _nextAction and
 * replayed when the push back completes. An AlternativeFireExplosion event received while this
 * object's position is inside the camera viewport starts a coroutine that flickers the layers' X
 * scale and then blinks them off and on, with a temporary tier overriding the requested one.
 */
using System;
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The four SpriteRenderer fields must be assigned in the inspector, since every animation
    /// method uses them directly; explosion events only arrive while the component is enabled.
    /// </summary>
    public class HoloActivators : MonoBehaviour, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        /// <summary>
        /// RotateHolos turns each speed value into speed × 10 degrees per second about local Z, so
        /// the default high speed of 2 gives 20 degrees per second; the sign sets the direction.
        /// </summary>
        [Header("External Holo")] //HOLOS
        [SerializeField] private SpriteRenderer _holoExternal;
        [Range(-100, 100)][SerializeField] private float _externalVeryLowSpeed = 1f;
        [Range(-100, 100)][SerializeField] private float _externalLowSpeed = 1f;
        [Range(-100, 100)][SerializeField] private float _externalHighSpeed = 2f;
        /// <summary>
        /// Local Z target used only by GoOut for this layer; GoFlat returns it to 0, and neither
        /// push method moves the external layer along Z.
        /// </summary>
        [Range(-2f, 2f)][SerializeField] private float _externalOutPosition = 0.2f;
        /// <summary>
        /// Start time of this layer's tween inside the GoOut and GoFlat sequences, so different
        /// delays stagger the layers; the push methods use their own timing instead.
        /// </summary>
        [SerializeField][Range(0f, 2f)] private float _externalDelayMovement = 0f;
        [Range(0f, 2f)][SerializeField] private float _externalTimeMovement = 0.3f;
        /// <summary>
        /// Ease applied to this layer's GoOut and GoFlat moves only.
        /// </summary>
        [SerializeField] private AnimationCurve _externalMovementCurve = new AnimationCurve();

        [Header("Mid 2 Holo")]
        [SerializeField] private SpriteRenderer _holoMid2;
        /// <summary>
        /// Negative defaults make this layer turn opposite to the external one at every tier.
        /// </summary>
        [Range(-100, 100)][SerializeField] private float _mid2VeryLowSpeed = -1f;
        [Range(-100, 100)][SerializeField] private float _mid2LowSpeed = -1f;
        [Range(-100, 100)][SerializeField] private float _mid2HighSpeed = -2f;
        /// <summary>
        /// Target of GoOut and also of the final move in PlayPushBackEffects, where mid2 travels
        /// out over four time fractions.
        /// </summary>
        [Range(-2f, 2f)][SerializeField] private float _mid2OutPosition = 0.2f;
        [SerializeField][Range(0f, 2f)] private float _mid2DelayMovement = 0f;
        [Range(0f, 2f)][SerializeField] private float _mid2TimeMovement = 0.3f;
        [SerializeField] private AnimationCurve _mid2MovementCurve = new AnimationCurve();

        [Header("Mid 1 Holo")]
        [SerializeField] private SpriteRenderer _holoMid1;
        [Range(-100, 100)][SerializeField] private float _mid1VeryLowSpeed = -1f;
        [Range(-100, 100)][SerializeField] private float _mid1LowSpeed = -1f;
        /// <summary>
        /// Positive while the two lower tiers are negative, so SpeedUp reverses this layer's
        /// turning direction.
        /// </summary>
        [Range(-100, 100)][SerializeField] private float _mid1HighSpeed = 2f;
        [Range(-2f, 2f)][SerializeField] private float _mid1OutPosition = 0.4f;
        [SerializeField][Range(0f, 2f)] private float _mid1DelayMovement = 0f;
        [Range(0f, 2f)][SerializeField] private float _mid1TimeMovement = 0.3f;
        [SerializeField] private AnimationCurve _mid1MovementCurve = new AnimationCurve();

        /// <summary>
        /// No speed fields: RotateHolos never turns this layer, it is only moved, scaled and faded.
        /// </summary>
        [Header("Central Holo")]
        [SerializeField] private SpriteRenderer _holoCentral;
        [Range(-2f, 2f)][SerializeField] private float _centralOutPosition = 0.6f;
        [SerializeField][Range(0f, 2f)] private float _centralDelayMovement = 0f;
        [Range(0f, 2f)][SerializeField] private float _centralTimeMovement = 0.3f;
        [SerializeField] private AnimationCurve _centralMovementCurve = new AnimationCurve();

        /// <summary>
        /// Set by PlayPushEffects and cleared only when PlayPushBackEffects completes or by Reset;
        /// while true, GoOut and GoFlat queue themselves instead of running.
        /// </summary>
        public bool PlayingPushEffects { get; private set; }

        //Local variables
        private enum Velocity { Low, High, VeryLow }
        /// <summary>
        /// _velocity is the tier callers request, _tempVelocity the tier used while _explosion is
        /// set, and _actualVelocity whichever of the two RotateHolos picked this frame.
        /// </summary>
        private Velocity _velocity;
        private Velocity _actualVelocity;
        private Velocity _tempVelocity;
        /// <summary>
        /// Gates the per-frame rotation; SwitchOffHolo clears it and Reset sets it again.
        /// </summary>
        private bool _active;
        //Movements
        private bool _explosion;
        /// <summary>
        /// Shared by GoOut, GoFlat and both push methods; each kills the previous sequence before
        /// building its own, so only one of these animations drives the layers at a time.
        /// </summary>
        private Sequence _movementSequence;
        private Coroutine _explosionCoroutine;
        private Sequence _resetExplosionSequence;
        private delegate void NextAction();
        /// <summary>
        /// Holds at most one deferred call; a later GoOut or GoFlat made during a push replaces an
        /// earlier one.
        /// </summary>
        private NextAction _nextAction;

        #region Unity API
        
        private void Start()
        {
            _active = true;
            PlayingPushEffects = false;
            _nextAction = null;
            _velocity = Velocity.Low;
            _explosion = false;
        }
       
        /// <summary>
        /// Rotation runs every frame while _active, independent of the DOTween sequences that move,
        /// scale and fade the layers.
        /// </summary>
        private void Update()
        {
            if (_active)
            {
                RotateHolos();
            }
        }

        protected void OnEnable()
        {
            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
        }

        protected void OnDisable()
        {
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();
        }
        #endregion

        #region Holograms API
        
        /// <summary>
        /// Only changes the requested tier; during an explosion rotation follows _tempVelocity, and
        /// the explosion reset later sets _velocity back to Low.
        /// </summary>
        public void SpeedUp()
        {
            _velocity = Velocity.High;
        }

        public void SlowDown()
        {
            _velocity = Velocity.Low;
        }

        public void GoOut()
        {
            // Deferred rather than run, so it does not kill the push sequence midway;
            // PlayPushBackEffects' completion calls it.
            if(PlayingPushEffects)
            {
                _nextAction = GoOut;
                return;   
            }

            //Secure properly working
            if(_movementSequence != null) _movementSequence.Kill();

            // Insert places each tween at an absolute start time, so the four moves overlap and
            // the sequence lasts until the latest delay plus duration.
            _movementSequence = DOTween.Sequence();
            _movementSequence.Insert(_centralDelayMovement, _holoCentral.transform.DOLocalMoveZ(_centralOutPosition, _centralTimeMovement).SetEase(_centralMovementCurve));
            _movementSequence.Insert(_mid1DelayMovement, _holoMid1.transform.DOLocalMoveZ(_mid1OutPosition, _mid1TimeMovement).SetEase(_mid1MovementCurve));
            _movementSequence.Insert(_mid2DelayMovement, _holoMid2.transform.DOLocalMoveZ(_mid2OutPosition, _mid2TimeMovement).SetEase(_mid2MovementCurve));
            _movementSequence.Insert(_externalDelayMovement, _holoExternal.transform.DOLocalMoveZ(_externalOutPosition, _externalTimeMovement).SetEase(_externalMovementCurve));
            _movementSequence.Play();
        }

        /// <summary>
        /// Shrinks the stack toward Z = 0 while scaling layers up to _pushMaxScale and fading them
        /// out, outermost first; oneshot decides whether the stack then stays off or is rebuilt.
        /// </summary>
        public void PlayPushEffects(bool oneshot)
        {
            // With the default _pushEffectsTime of 1.5, timeFraction is 0.375: external scales and
            // fades within 0.375 s, mid2 and mid1 scale over 0.75 s and fade between 0.375 and
            // 0.75 s, central scales over 1.125 s and fades between 0.75 and 1.125 s.
            var timeFraction = _pushEffectsTime / 4f;

            // Set before any tween is built so GoOut or GoFlat calls made from now on are queued.
            PlayingPushEffects = true;

            //Secure properly working
            if(_movementSequence != null) _movementSequence.Kill();

            _movementSequence = DOTween.Sequence();
            //Holograms move to initial position
            _movementSequence.Insert(0, _holoMid2.transform.DOLocalMoveZ(0f, timeFraction));
            _movementSequence.Insert(0, _holoMid1.transform.DOLocalMoveZ(0f, timeFraction * 2f));
            _movementSequence.Insert(0, _holoCentral.transform.DOLocalMoveZ(0f, timeFraction * 3f));
            //Holograms enlarger effect and fade-out

            _movementSequence.Insert(0, _holoExternal.transform.DOScale(new Vector3(_pushMaxScale, _pushMaxScale, 1f), timeFraction).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(0, _holoExternal.DOFade(0f, timeFraction));

            _movementSequence.Insert(0, _holoMid2.transform.DOScale(new Vector3(_pushMaxScale, _pushMaxScale, 1f), timeFraction * 2f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(timeFraction, _holoMid2.DOFade(0f, timeFraction));

            _movementSequence.Insert(0, _holoMid1.transform.DOScale(new Vector3(_pushMaxScale, _pushMaxScale, 1f), timeFraction * 2f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(timeFraction, _holoMid1.DOFade(0f, timeFraction));

            _movementSequence.Insert(0, _holoCentral.transform.DOScale(new Vector3(_pushMaxScale, _pushMaxScale, 1f), timeFraction * 3f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(timeFraction * 2f, _holoCentral.DOFade(0f, timeFraction));
            _movementSequence.OnComplete(SwitchOffHolo);

            // DOTween's OnComplete replaces the callback rather than adding one, so with oneshot
            // false the sequence ends in PlayPushBackEffects and SwitchOffHolo does not run; with
            // oneshot true the holos are disabled and PlayingPushEffects stays true until Reset.
            if(!oneshot) _movementSequence.OnComplete(PlayPushBackEffects);

            _movementSequence.Play();
        }

        /// <summary>
        /// Rebuilds the stack from the inside out; it neither enables renderers nor sets _active,
        /// so it only restores layers that SwitchOffHolo left on.
        /// </summary>
        public void PlayPushBackEffects()
        {
            // With defaults (delay 0.3, fraction 0.375) central scales back and fades in from 0.3
            // s, mid1 fades in from 0.675 s, mid2 from 1.05 s and external from 1.425 s; the
            // external scale, ending at 0.3 + 7 × 0.375 = 2.925 s, finishes last.
            var timeFraction = _pushEffectsTime / 4f;

            //Secure properly working
            if(_movementSequence != null) _movementSequence.Kill();
            _movementSequence = DOTween.Sequence();
            _movementSequence.Insert(_pushBackDelay + timeFraction * 3, _holoExternal.transform.DOScale(new Vector3(1f, 1f, 1f), timeFraction * 4f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(_pushBackDelay + timeFraction * 3, _holoExternal.DOFade(1f, timeFraction));
            _movementSequence.Insert(_pushBackDelay + timeFraction * 2, _holoMid2.transform.DOLocalMoveZ(_mid2OutPosition, timeFraction * 4f));
            _movementSequence.Insert(_pushBackDelay + timeFraction, _holoMid1.transform.DOLocalMoveZ(_mid1OutPosition, timeFraction * 3f));
            _movementSequence.Insert(_pushBackDelay, _holoCentral.transform.DOLocalMoveZ(_centralOutPosition, timeFraction * 2f));
            
            _movementSequence.Insert(_pushBackDelay, _holoMid2.transform.DOScale(new Vector3(1f, 1f, 1f), timeFraction * 3f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(_pushBackDelay + timeFraction * 2, _holoMid2.DOFade(1f, timeFraction));
            _movementSequence.Insert(_pushBackDelay, _holoMid1.transform.DOScale(new Vector3(1f, 1f, 1f), timeFraction * 2f).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(_pushBackDelay + timeFraction, _holoMid1.DOFade(1f, timeFraction));
            _movementSequence.Insert(_pushBackDelay, _holoCentral.transform.DOScale(new Vector3(1f, 1f, 1f), timeFraction).SetId(_SCALE_TWEEN));
            _movementSequence.Insert(_pushBackDelay, _holoCentral.DOFade(1f, timeFraction));
            // PlayingPushEffects is cleared before the queued action runs, so GoOut or GoFlat
            // executes instead of queueing itself again; the slot is emptied after the call.
            _movementSequence.OnComplete(() =>
            {
                PlayingPushEffects = false;
                if(_nextAction != null)
                {
                    _nextAction();
                    _nextAction = null;   
                }
            });
            _movementSequence.Play();
        }

        public void GoFlat()
        {
            // Same deferral rule as GoOut; a queued GoFlat replaces a queued GoOut and vice versa.
            if(PlayingPushEffects)
            {
                _nextAction = GoFlat;
                return;   
            }

            //Secure properly working
            if(_movementSequence != null) _movementSequence.Kill();
            _movementSequence = DOTween.Sequence();
            _movementSequence.Insert(_centralDelayMovement, _holoCentral.transform.DOLocalMoveZ(0f, _centralTimeMovement).SetEase(_centralMovementCurve));
            _movementSequence.Insert(_mid1DelayMovement, _holoMid1.transform.DOLocalMoveZ(0f, _mid1TimeMovement).SetEase(_mid1MovementCurve));
            _movementSequence.Insert(_mid2DelayMovement, _holoMid2.transform.DOLocalMoveZ(0f, _mid2TimeMovement).SetEase(_mid2MovementCurve));
            _movementSequence.Insert(_externalDelayMovement, _holoExternal.transform.DOLocalMoveZ(0f, _externalTimeMovement).SetEase(_externalMovementCurve));
            _movementSequence.Play();
        }

        /// <summary>
        /// Disables the four renderers and stops rotation; running tweens are not killed here, and
        /// Reset is what turns the layers back on.
        /// </summary>
        public void SwitchOffHolo()
        {
            _active = false;
            _holoCentral.enabled = false;
            _holoExternal.enabled = false;
            _holoMid1.enabled = false;
            _holoMid2.enabled = false;
        }
        
        private void RotateHolos()
        {
            // During an explosion the coroutine's tier wins over any SpeedUp or SlowDown call.
            if(_explosion)
            {
                _actualVelocity = _tempVelocity;
            }
            else
            {
                _actualVelocity = _velocity;
            }

            // Each branch turns by speed × deltaTime × 10 degrees; at 60 fps and speed 1 that is
            // about 0.167 degrees per frame, 10 per second.
            if(_actualVelocity == Velocity.Low)
            {
                _holoExternal.transform.Rotate(new Vector3(0f, 0f, _externalLowSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid2.transform.Rotate(new Vector3(0f, 0f, _mid2LowSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid1.transform.Rotate(new Vector3(0f, 0f, _mid1LowSpeed * Time.deltaTime * 10f), Space.Self);
            }
            else if(_actualVelocity == Velocity.High)
            {
                _holoExternal.transform.Rotate(new Vector3(0f, 0f, _externalHighSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid2.transform.Rotate(new Vector3(0f, 0f, _mid2HighSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid1.transform.Rotate(new Vector3(0f, 0f, _mid1HighSpeed * Time.deltaTime * 10f), Space.Self);
            }
            else if(_actualVelocity == Velocity.VeryLow)
            {
                _holoExternal.transform.Rotate(new Vector3(0f, 0f, _externalVeryLowSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid2.transform.Rotate(new Vector3(0f, 0f, _mid2VeryLowSpeed * Time.deltaTime * 10f), Space.Self);
                _holoMid1.transform.Rotate(new Vector3(0f, 0f, _mid1VeryLowSpeed * Time.deltaTime * 10f), Space.Self);
            }
        }

        /// <summary>
        /// Returns to the state Start sets up and also restores full scale, visibility and alpha;
        /// local Z positions and rotations are left as they are.
        /// </summary>
        public void Reset()
        {
            _active = true;

            //Stop explosion effect
            if(_explosionCoroutine != null)
            {
                StopCoroutine(_explosionCoroutine);    
            }
            // Kills the tweens tagged with _SCALE_TWEEN, which includes the flash tweens from
            // StartExplosionEffects.
            DOTween.Kill(_SCALE_TWEEN);
            if(_resetExplosionSequence != null) _resetExplosionSequence.Kill();
            _explosion = false;

            //Init variables
            _velocity = Velocity.Low;
            PlayingPushEffects = false;
            _nextAction = null;

            //Stop last tween
            if(_movementSequence != null) _movementSequence.Kill();

            //Reset holograms game
            _holoCentral.transform.localScale = Vector3.one;
            _holoMid1.transform.localScale = Vector3.one;
            _holoMid2.transform.localScale = Vector3.one;
            _holoExternal.transform.localScale = Vector3.one;

            _holoCentral.enabled = true;
            _holoMid1.enabled = true;
            _holoMid2.enabled = true;
            _holoExternal.enabled = true;

            // Only alpha is restored; the current RGB values are kept.
            _holoCentral.color = new Color(_holoCentral.color.r, _holoCentral.color.g, _holoCentral.color.b, 1f);
            _holoMid1.color = new Color(_holoMid1.color.r, _holoMid1.color.g, _holoMid1.color.b, 1f);
            _holoMid2.color = new Color(_holoMid2.color.r, _holoMid2.color.g, _holoMid2.color.b, 1f);
            _holoExternal.color = new Color(_holoExternal.color.r, _holoExternal.color.g, _holoExternal.color.b, 1f);
        }

        private bool IsOnCamera()
        {
            // Viewport space puts the visible area between 0 and 1 on each axis; the conversion to
            // Vector2 drops the depth component, so only x and y are tested.
            Vector2 viewportPoint = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return (viewportPoint.x >= 0 && viewportPoint.x <= 1) && 
                    (viewportPoint.y >= 0 && viewportPoint.y <= 1);
        }

        /// <summary>
        /// Runs once per accepted explosion: a timed flicker loop followed by a switch-off and
        /// switch-on sequence that outlives the coroutine.
        /// </summary>
        private IEnumerator StartExplosionEffects()
        {
            float timer = 0f;
            // Chance that an idle layer starts a flash on a given frame; it falls from 1 to 0 over
            // the effect.
            float probability = 1f;
            
            DOTween.Kill(_SCALE_TWEEN);

            _tempVelocity = Velocity.High;
            // Drives the local probability through the getter and setter lambdas, shaped by the
            // _explosionFlashProbability curve.
            DOTween.To(()=> probability, x => probability = x, 0f, _explosionEffectsTime).SetEase(_explosionFlashProbability);
            // Squashes every layer's X scale to 0 first; a layer can only flash after its current
            // tween is no longer active.
            Tween scaleTweenCentral = _holoCentral.transform.DOScaleX(0f, _explosionSwitchOffTime);
            Tween scaleTweenMid1 = _holoMid1.transform.DOScaleX(0f, _explosionSwitchOffTime);
            Tween scaleTweenMid2 = _holoMid2.transform.DOScaleX(0f, _explosionSwitchOffTime);
            Tween scaleTweenExternal = _holoExternal.transform.DOScaleX(0f, _explosionSwitchOffTime);

            while(timer < _explosionEffectsTime)
            {
                if(scaleTweenCentral == null || !scaleTweenCentral.active)
                {
                    // probability < 1 blocks flashes while it is still at its start value; a flash
                    // picks a width of 0.005 to 0.02 and a leg time of 0.025 to 0.15 s times (1 −
                    // probability), so legs last 0.00625 to 0.0375 s at probability 0.75 and 0.02
                    // to 0.12 s at 0.2, and the two-loop yoyo returns X to its start.
                    if(UnityEngine.Random.Range(0f, 1f) <= probability && probability < 1f)
                    {
                        scaleTweenCentral = _holoCentral.transform.DOScaleX(
                            UnityEngine.Random.Range(_explosionMinScale, _explosionMaxScale),
                            UnityEngine.Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1f - probability))
                            .SetLoops(2, LoopType.Yoyo).SetId(_SCALE_TWEEN);
                    }
                }
                if(scaleTweenMid1 == null || !scaleTweenMid1.active)
                {
                    if(UnityEngine.Random.Range(0f, 1f) <= probability && probability < 1f)
                    {
                        scaleTweenMid1 = _holoMid1.transform.DOScaleX(
                            UnityEngine.Random.Range(_explosionMinScale, _explosionMaxScale),
                            UnityEngine.Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1f - probability))
                            .SetLoops(2, LoopType.Yoyo).SetId(_SCALE_TWEEN);
                    }
                }
                if(scaleTweenMid2 == null || !scaleTweenMid2.active)
                {
                    if(UnityEngine.Random.Range(0f, 1f) <= probability && probability < 1f)
                    {
                        scaleTweenMid2 = _holoMid2.transform.DOScaleX(
                            UnityEngine.Random.Range(_explosionMinScale, _explosionMaxScale),
                            UnityEngine.Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1f - probability))
                            .SetLoops(2, LoopType.Yoyo).SetId(_SCALE_TWEEN);
                    }
                }
                if(scaleTweenExternal == null || !scaleTweenExternal.active)
                {
                    if(UnityEngine.Random.Range(0f, 1f) <= probability && probability < 1f)
                    {
                        scaleTweenExternal = _holoExternal.transform.DOScaleX(
                            UnityEngine.Random.Range(_explosionMinScale, _explosionMaxScale),
                            UnityEngine.Random.Range(_explosionMinSingleFlashTime, _explosionMaxSingleFlashTime) * (1f - probability))
                            .SetLoops(2, LoopType.Yoyo).SetId(_SCALE_TWEEN);
                    }
                }

                // Counts scaled frame time, so the loop runs for about _explosionEffectsTime
                // seconds, testing each layer once per frame.
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The slowest tier applies while the layers blink off and back on.
            _tempVelocity = Velocity.VeryLow;

            // With defaults the layers shrink and fade out from 0.15 to 0.35 s, grow and fade back
            // in from 0.35 to 0.85 s, the callback at 0.85 s sets _velocity to Low, and completion
            // clears _explosion.
            _resetExplosionSequence = DOTween.Sequence();

            //Holog switch off
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoCentral.transform.DOScale(Vector3.zero, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoMid1.transform.DOScale(Vector3.zero, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoMid2.transform.DOScale(Vector3.zero, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoExternal.transform.DOScale(Vector3.zero, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoCentral.DOFade(0f, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoMid1.DOFade(0f, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoMid2.DOFade(0f, _explosionSwitchOffTime));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime, _holoExternal.DOFade(0f, _explosionSwitchOffTime));

            //Holog switch on
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoCentral.transform.DOScale(Vector3.one, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoMid1.transform.DOScale(Vector3.one, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoMid2.transform.DOScale(Vector3.one, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoExternal.transform.DOScale(Vector3.one, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoCentral.DOFade(1f, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoMid1.DOFade(1f, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoMid2.DOFade(1f, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.Insert(_explosionMaxSingleFlashTime + _explosionSwitchOffTime, _holoExternal.DOFade(1f, _explosionSwitchOnTime).SetEase(_explosionSwitchOnCurve));
            _resetExplosionSequence.InsertCallback(_explosionMaxSingleFlashTime + _explosionSwitchOffTime + _explosionSwitchOnTime, () =>
            {
                // Overwrites any tier set by SpeedUp or SlowDown during the explosion.
                _velocity = Velocity.Low;
            });
            
            _resetExplosionSequence.OnComplete( () =>
            {
                // Once cleared, RotateHolos follows _velocity again.
                _explosion = false;
            });
            _resetExplosionSequence.Play();

            // The coroutine ends here while the sequence keeps running on its own, which is why
            // OnMMEvent and Reset kill _resetExplosionSequence separately.
            yield return null;
        }
        #endregion

        #region MMEvents API
        /// <summary>
        /// Events are ignored while this object's position falls outside the camera viewport.
        /// </summary>
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            if(IsOnCamera())
            {
                // Each in-camera event stops any running effect and starts a new coroutine, held
                // in _explosionCoroutine so Reset can stop it.
                if(_explosionCoroutine != null) StopCoroutine(_explosionCoroutine);
                if(_resetExplosionSequence != null) _resetExplosionSequence.Kill();
                _explosion = true;
                // StartCoroutine runs the coroutine up to its first yield at once, so
                // _tempVelocity is High before the next Update.
                _explosionCoroutine = StartCoroutine(StartExplosionEffects());
            }
        }
        #endregion

        #region Explosion inspector variables
        [Header("Push effects")]
        [SerializeField] private float _pushEffectsTime = 1.5f;
        /// <summary>
        /// Target X and Y scale of the push; Z scale stays 1.
        /// </summary>
        [SerializeField] private float _pushMaxScale = 1.5f;
        [SerializeField] private float _pushBackDelay = 0.3f;
        [Header("Explosion effects")]
        [SerializeField][Min(0)] private float _explosionEffectsTime = 5f;
        [SerializeField] private float _explosionSwitchOffTime = 0.2f;
        [SerializeField] private float _explosionSwitchOnTime = 0.5f;
        [SerializeField] private AnimationCurve _explosionSwitchOnCurve = new AnimationCurve();
        [SerializeField][Min(0)] private float _explosionMinScale = 0.005f;
        [SerializeField][Min(0)] private float _explosionMaxScale = 0.02f;
        [SerializeField][Min(0)] private float _explosionMinSingleFlashTime = 0.025f;
        /// <summary>
        /// Upper bound of a flash leg before the (1 − probability) factor, and also the start
        /// offset of the switch-off phase in the explosion reset sequence.
        /// </summary>
        [SerializeField][Min(0)] private float _explosionMaxSingleFlashTime = 0.15f;
        /// <summary>
        /// Ease of the probability tween from 1 to 0, so its shape controls how fast flashes become
        /// rare.
        /// </summary>
        [SerializeField] private AnimationCurve _explosionFlashProbability = new AnimationCurve();
        #endregion

        //Id of Holograms Scale tween
        //To kill in particular cases
        private int _SCALE_TWEEN = 132;
    }
}
