/*
 * Scripted sequence in which a hunter breaks a shielded platform and the platform falls away
 * carrying Seven. The trigger records the Seven and Hunter characters that enter it, and both must
 * be recorded before Switch runs, because Switch and the coroutine read them directly. Switch
 * starts CutsceneCoroutine only when the element is inactive and the hunter is grounded, not
 * attacking, and at or past _maxPositionHunter. The coroutine closes the platform, walks the
 * hunter into place and plays rounds of scratching and platform hits, each hit combining a
 * platform tween, camera impulse, vibration, particles and a post-process flash. It then sets
 * Seven into Script mode and plays its raise-after-fall animation. LoadGame resets the element and
 * then takes Active from the save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using Cinemachine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV2DCutscene1 : ActiveElement
    {
        #region Snippets dictionary: global parameters for all Scripted Characters!

        // Define the type of animation, the looping, the starting timestamp, the timescale, and the crossfade duration:

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Used once on key 7, right before the final drop.
        /// </summary>
        private AnimationStructs.AnimationRequest _meleeAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Melee, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Queued on key 0 for the hunter after the walk and for Seven after the fall.
        /// </summary>
        private AnimationStructs.AnimationRequest _idleAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Last request of the sequence, queued on Seven's key 7 and followed by empty.
        /// </summary>
        private AnimationStructs.AnimationRequest _raiseAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RaiseAfterFall, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Uninterruptible. It follows every one-shot request queued on key 7.
        /// </summary>
        private AnimationStructs.AnimationRequest _emptyAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f,
            1f, 0.2f,
            1f, true/*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// The start and looping-idle scratching requests are always queued as a pair, then
        /// replaced by scratching end plus empty.
        /// </summary>
        private AnimationStructs.AnimationRequest _scratchingStartAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ScratchingStart, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        private AnimationStructs.AnimationRequest _scratchingIdleAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ScratchingIdle, true, 0f,
            1f, 0.2f,
            1f, true /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        private AnimationStructs.AnimationRequest _scratchingEndAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.ScratchingEnd, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        /// <summary>
        /// Looping. It is used on key 0 during the hunter's scripted walk and on key 7 for the
        /// short step before the third scratching round.
        /// </summary>
        private AnimationStructs.AnimationRequest _walkForwardAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        private AnimationStructs.AnimationRequest _hissAnimationRequest =
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Hiss, false, 0f,
            1f, 0.2f,
            1f, false /*isUninterruptible*/, false /*allowDoubleInstantiation*/);

        #endregion

        [Header("Platform variables")]
        [SerializeField] private Collider2D _platformTopCollider;
        [SerializeField] private Collider2D _platformLeftCollider;
        [SerializeField] private Collider2D _platformRightCollider;
        [Space]
        [SerializeField] private Animator _movingPlatformAnimator;
        /// <summary>
        /// Moved and rotated by DOTween on every hit, ending with a 30-unit drop.
        /// </summary>
        [SerializeField] private Transform _platform;

        [Header("Character variables")]
        [SerializeField] private LayerMask _activationMask;
        [Space]
        [SerializeField] private Transform _maxPositionHunter;
        [Space]
        [SerializeField] private Transform _rightHunterPosition;
        /// <summary>
        /// The coroutine waits until the hunter's x is at or left of this point before taking
        /// scripted control.
        /// </summary>
        [SerializeField] private Transform _rightHunterPositionScript;
        [Space]
        [SerializeField] private List<ParticleSystem> _platformParticles = new List<ParticleSystem>();
        [Space]
        [SerializeField] private List<ParticleSystem> _shieldParticles = new List<ParticleSystem>();
        [SerializeField] private Vector2 _shieldParticlesOffsetWithHunter = Vector2.zero;
        /// <summary>
        /// Seconds between queuing scratching and playing the shield particles. Each round's second
        /// wait subtracts it, so with 0.3 the rounds last 0.3 + 1.7 = 2 s, then 0.3 + 2.7 = 3 s.
        /// </summary>
        [SerializeField] private float _shieldParticlesDelay = 0.3f;
        [Space]
        [SerializeField] private List<ParticleSystem> _shieldParticlesLastHit = new List<ParticleSystem>();
        [SerializeField] private Vector2 _shieldParticlesLastHitOffsetWithHunter = Vector2.zero;
        [Space]
        [SerializeField] private float _hunterWalkVelocity = 2f;

        [Header("Camera Variables")]
        [SerializeField] private CinemachineImpulseSource _impulseSource;
        /// <summary>
        /// Its weight jumps to 1 on each hit and tweens back to 0, producing a short flash.
        /// </summary>
        [SerializeField] private PostProcessVolume _volume;

        [Header("Sounds")]
        [FMODUnity.EventRef]
        public string _soundEvent;
        [FMODUnity.EventRef]
        public string _platformClosingEvent;

        private Character _seven;
        private Character _hunter;

        /// <summary>
        /// Read from the main camera in Initialization. Its active virtual camera is raised to
        /// scripted priority when the cutscene starts.
        /// </summary>
        private CinemachineBrain _brain;

        /// <summary>
        /// Created once at this object's position and started when the first scratching round
        /// begins.
        /// </summary>
        private FMOD.Studio.EventInstance _soundEventInstance;

        /// <summary>
        /// Kept so SwitchOff can stop a running cutscene.
        /// </summary>
        private Coroutine _coroutine;

        protected override void Initialization()
        {
            base.Initialization();

            _brain = Camera.main.GetComponent<CinemachineBrain>();

            _soundEventInstance = FMODUnity.RuntimeManager.CreateInstance(_soundEvent);
            _soundEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        }

        /// <summary>
        /// Only the first call after a reset forces Active to false. ResetElement clears
        /// _initialized so the next call applies this default again.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active = false;
                _initialized = true;
            }
        }

        /// <summary>
        /// Stops the cutscene and opens the platform only if it was active, and always re-arms
        /// LateInitialization.
        /// </summary>
        protected override void ResetElement()
        {
            if (Active)
            {
                SwitchOff();
            }

            _initialized = false;
        }

        /// <summary>
        /// Both activator overloads ignore the activator and share the same checks in Switch().
        /// </summary>
        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        /// <summary>
        /// Only starts from the inactive state, so switching while active does nothing. Example:
        /// with _maxPositionHunter at x 10 and the hunter at 9.5, the start is refused and Active
        /// stays false, so a later Switch can still succeed.
        /// </summary>
        protected override void Switch()
        {
            bool canCutsceneBeActivated = true;

            if (!Active)
            {
                if (_hunter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Falling ||
                    _hunter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Jumping ||
                    _hunter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Melee ||
                    _hunter.transform.position.x < _maxPositionHunter.position.x)
                {
                    canCutsceneBeActivated = false;
                }

                if (canCutsceneBeActivated)
                {
                    Active = true;
                    _coroutine = StartCoroutine(CutsceneCoroutine());
                }
            }
        }

        /// <summary>
        /// Stops the coroutine, disables all three platform colliders and sets the animator to show
        /// the shield open instantly.
        /// </summary>
        private void SwitchOff()
        {
            Active = false;

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            _platformTopCollider.enabled = false;
            _platformLeftCollider.enabled = false;
            _platformRightCollider.enabled = false;

            _movingPlatformAnimator.SetBool("ShieldInstantly", true);
            _movingPlatformAnimator.SetBool("ShieldClosed", false);
        }

        /// <summary>
        /// Each step waits on game time, so timing depends on frame rate only where loops step per
        /// frame.
        /// </summary>
        private IEnumerator CutsceneCoroutine()
        {

            FMODUnity.RuntimeManager.PlayOneShotAttached(_platformClosingEvent, _platform.gameObject);

            // Signals the UI that a cutscene has started and hides the cursor before any movement.
            UIEvents.CutsceneStart.Trigger();

            InputDeviceManager.Instance.HideCursorForCutscene();

            _movingPlatformAnimator.SetBool("IsMovingPlatformClosing", true);
            _movingPlatformAnimator.SetBool("ShieldInstantly", false);
            _movingPlatformAnimator.SetBool("ShieldClosed", true);

            _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.SCRIPTED;

            // The platform is enclosed on top and both sides for the rest of the sequence.
            _platformTopCollider.enabled = true;
            _platformLeftCollider.enabled = true;
            _platformRightCollider.enabled = true;

            // The hunter keeps its own control until it reaches the script point.
            while (_hunter.transform.position.x > _rightHunterPositionScript.position.x)
            {
                yield return null;
            }

            _hunter.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            // Animation requests are queued only after Script mode has actually taken effect.
            while (_hunter.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                yield return null;
            }

            _hunter.NextCharacterState = CharacterStatus.CharacterActionStates.Walking;
            _hunter.NextAnimationDictionary[0].Clear();
            _hunter.NextAnimationDictionary[0].Add(_walkForwardAnimationRequest);
            // Moves left by velocity × frame time. At 2 units/s and 60 fps this is about 0.033 per
            // frame, and the loop stops once x is below the target.
            while (_hunter.transform.position.x >= _rightHunterPosition.position.x)
            {
                _hunter.transform.position += Vector3.left * _hunterWalkVelocity * Time.deltaTime;
                yield return null;
            }

            // Idle is queued only if the hunter is not already idle, to avoid restarting it.
            if (_hunter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Idle)
            {
                _hunter.NextCharacterState = CharacterStatus.CharacterActionStates.Idle;
                _hunter.NextAnimationDictionary[0].Clear();
                _hunter.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            }

            yield return new WaitForSeconds(0.3f);

            _soundEventInstance.start();
            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingStartAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_scratchingIdleAnimationRequest);

            yield return new WaitForSeconds(_shieldParticlesDelay);

            // Particles take the hunter's position at this moment, not when scratching was queued.
            foreach(ParticleSystem particle in _shieldParticles)
            {
                particle.transform.position = _hunter.transform.position + (Vector3)_shieldParticlesOffsetWithHunter;
                particle.Play();
            }

            yield return new WaitForSeconds(2 - _shieldParticlesDelay);

            foreach (ParticleSystem particle in _shieldParticles)
            {
                particle.Stop();
            }

            // Ends scratching; the first hit lands 0.1 s later.
            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingEndAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return new WaitForSeconds(0.1f);

            // First hit: the platform drops 0.5 over 0.2 s, followed by a mid impulse, vibration,
            // particles and a flash fading over 0.1 s.
            _platform.DOLocalMoveY(_platform.position.y - 0.5f, 0.2f);

            _impulseSource.GenerateImpulse();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.Cutscene);

            foreach (ParticleSystem particle in _platformParticles)
            {
                particle.Play();
            }

            _volume.weight = 1;

            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.1f);

            yield return new WaitForSeconds(1);

            // Second round. These shield particles keep playing through the second hit and stop
            // only after the following 3-second wait.
            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingStartAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_scratchingIdleAnimationRequest);

            yield return new WaitForSeconds(_shieldParticlesDelay);

            foreach (ParticleSystem particle in _shieldParticles)
            {
                particle.transform.position = _hunter.transform.position + (Vector3)_shieldParticlesOffsetWithHunter;
                particle.Play();
            }

            yield return new WaitForSeconds(3 - _shieldParticlesDelay);

            // Second hit: down 1 over 0.5 s while tilting to -3 degrees around z.
            _platform.DOLocalMoveY(_platform.position.y - 1f, 0.5f);
            _platform.DORotate(new Vector3(0, 0, -3), 0.5f);

            _impulseSource.GenerateImpulse();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.Cutscene);

            _volume.weight = 1;

            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.1f);

            foreach (ParticleSystem particle in _platformParticles)
            {
                particle.Play();
            }

            yield return new WaitForSeconds(3);

            foreach (ParticleSystem particle in _shieldParticles)
            {
                particle.Stop();
            }

            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingEndAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return new WaitForSeconds(0.1f);

            // Third hit tilts the other way, to +3 degrees, and raises the impulse gain
            // afterwards.
            _platform.DOLocalMoveY(_platform.position.y - 1f, 0.5f);
            _platform.DORotate(new Vector3(0, 0, 3), 0.5f);

            _impulseSource.GenerateImpulse();
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain++;
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidImpact, InputStatus.VibrationPriority.Cutscene);

            _volume.weight = 1;

            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.1f);

            foreach (ParticleSystem particle in _platformParticles)
            {
                particle.Play();
            }

            yield return new WaitForSeconds(0.5f);

            // The hunter steps forward to 0.3 left of _rightHunterPosition over 0.5 s before the
            // third round.
            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_walkForwardAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);
            _hunter.transform.DOMoveX(_rightHunterPosition.position.x - 0.3f, 0.5f);

            yield return new WaitForSeconds(0.3f);

            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingStartAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_scratchingIdleAnimationRequest);

            yield return new WaitForSeconds(_shieldParticlesDelay);

            foreach (ParticleSystem particle in _shieldParticles)
            {
                particle.transform.position = _hunter.transform.position + (Vector3)_shieldParticlesOffsetWithHunter;
                particle.Play();
            }

            yield return new WaitForSeconds(3 - _shieldParticlesDelay);

            foreach (ParticleSystem particle in _shieldParticles)
            {
                particle.Stop();
            }

            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_scratchingEndAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return new WaitForSeconds(0.1f);

            // Fourth hit: down 1.4 over 0.3 s with high-impact vibration.
            _platform.DOLocalMoveY(_platform.position.y - 1.4f, 0.3f);
            _platform.DORotate(new Vector3(0, 0, 3), -0.5f);

            _impulseSource.GenerateImpulse();
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain++;
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighImpact, InputStatus.VibrationPriority.Cutscene);

            _volume.weight = 1;

            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.1f);

            foreach (ParticleSystem particle in _platformParticles)
            {
                particle.Play();
            }

            yield return new WaitForSeconds(0.5f);

            // A 1.2-second hiss, then melee queued 0.1 s before the final hit.
            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_hissAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return new WaitForSeconds(1.2f);

            _hunter.NextAnimationDictionary[7].Clear();
            _hunter.NextAnimationDictionary[7].Add(_meleeAnimationRequest);
            _hunter.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return new WaitForSeconds(0.1f);

            // Final hit: the platform drops 30 units over 2 s. The flash fades over 0.5 s here,
            // and the last-hit particles are placed at the hunter plus their own offset.
            _platform.DOLocalMoveY(_platform.position.y - 30f, 2f);

            _impulseSource.GenerateImpulse();
            _impulseSource.m_ImpulseDefinition.m_AmplitudeGain++;
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighImpact, InputStatus.VibrationPriority.Cutscene);

            _volume.weight = 1;

            DOTween.To(() => _volume.weight, x => _volume.weight = x, 0, 0.5f);

            foreach (ParticleSystem particle in _platformParticles)
            {
                particle.Play();
            }

            foreach (ParticleSystem particle in _shieldParticlesLastHit)
            {
                particle.transform.position = _hunter.transform.position + (Vector3)_shieldParticlesLastHitOffsetWithHunter;
                particle.Play();
            }

            // Each frame, if the top of Seven's collider is above the bottom of the platform's top
            // collider, Seven is pushed down by that overlap (0.2 above means moved down 0.2). The
            // loop ends after 6.5 s or once Seven's top is half a screen below the view.
            float timer = 0;
            do
            {
                timer += Time.deltaTime;
                if (_seven.GetCharacterCollider().bounds.max.y > _platformTopCollider.bounds.min.y)
                {
                    _seven.transform.position += Vector3.down * (_seven.GetCharacterCollider().bounds.max.y - _platformTopCollider.bounds.min.y);
                }
                yield return _waitForEndOfFrame;
            }
            while (timer < 6.5f && (CameraManager.Instance.CameraMain.WorldToViewportPoint(_seven.GetCharacterCollider().bounds.max).y > -0.5f));
            // After the loop the enemy music is turned off. If Seven left the view early, the wait
            // below pads the time since the final hit to 6.5 s, so leaving at 4.2 s adds 2.3 s.
            SoundManager.Instance.SetEnemyMusic(false);
            iCUEWrapper.CgSdkClearAllStates();

            // Wait for camera animation
            if (timer < 6.5f)
                yield return new WaitForSeconds(6.5f - timer);

            SoundManager.Instance.AISoundManager.ResetEnemiesOnScreen();

            // Seven is put into Script mode, and one frame passes before the flip and the idle
            // request on key 0.
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            
            yield return _waitForEndOfFrame;
            
            _seven.SetFlipScriptMode(-1, true);

            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);

            yield return _waitForEndOfFrame;

            // Seven stays idle for 2 s before raising.
            yield return new WaitForSeconds(2);

            _seven.NextAnimationDictionary[7].Clear();
            _seven.NextAnimationDictionary[7].Add(_raiseAnimationRequest);
            _seven.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            yield return null;
        }

        /// <summary>
        /// Every object on the activation layers must carry a Character. A later entry of the same
        /// type replaces the stored reference.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_activationMask == (_activationMask | (1 << other.gameObject.layer)))
            {
                // Only Seven and Hunter types are recorded; any other type is ignored.
                if (other.GetComponent<Character>().GetCharacterType() == CharacterStatus.CharacterTypes.Seven)
                {
                    _seven = other.GetComponent<Character>();
                }
                else if (other.GetComponent<Character>().GetCharacterType() == CharacterStatus.CharacterTypes.Hunter)
                {
                    _hunter = other.GetComponent<Character>();
                }
            }
        }

        /// <summary>
        /// An empty PathScene applies to every scene. ResetElement followed by LateInitialization
        /// leaves the element inactive, and a saved entry for ElementID then overrides that.
        /// Setting Active to true here does not start the coroutine.
        /// </summary>
        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            LateInitialization();

            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool value))
            {
                Active = value;
            }
        }

        /// <summary>
        /// True only when the viewport point lies within 0 to 1 on both axes. For example, (0.5,
        /// 1.2) is above the view and returns false.
        /// </summary>
        private bool IsOnCamera(Vector3 position)
        {
            Vector2 screenPos = CameraManager.Instance.CameraMain.WorldToViewportPoint(position);
            return screenPos.x >= 0 && screenPos.x <= 1 && screenPos.y >= 0 && screenPos.y <= 1;
        }
    }
}
