/*
 * Runs a lever that characters can pull. Activate(Character) starts a coroutine that puts the
 * character into script mode and walks it for half a second to a spot beside the lever. The
 * coroutine then plays a lever animation chosen by the lever's type. If the character's kind
 * matches the lever type, it flips Active and calls Switch on each attached element. _activator,
 * the coroutine handle and the one-time flag are shared between the coroutine and the instant,
 * reset and disable paths. While paused, each wait in the coroutine holds; if the game leaves both
 * Play and Pause, the coroutine ends.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Unity adds a Collider2D when this component is added and will not let that collider be
    /// removed while this component remains.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class Activator : InteractiveElement
    {
        /// <summary>
        /// Activate and the coroutine drive only one of the two effect objects, checking the Seven
        /// one first; ResetElement and OnDisable reset both.
        /// </summary>
        [SerializeField] private SevenActivatorVisualEffects _sevenVfx = default;
        [SerializeField] private EnemyActivatorVisualEffects _enemyVfx = default;
        /// <summary>
        /// Horizontal offset in world units from the lever's x, limited to -3..3 in the inspector;
        /// the coroutine subtracts it instead of adding it when the character stands on the right.
        /// </summary>
        [SerializeField] [Range(-3f, 3f)] private float _sevenActivationRelativePosition = default;
        [SerializeField] [Range(-3f, 3f)] private float _hunterActivationRelativePosition = default;
        [SerializeField] [Range(-3f, 3f)] private float _sentinelActivationRelativePosition = default;
        /// <summary>
        /// Only drones use the y part, because the coroutine moves a drone vertically and keeps
        /// every other character's y unchanged.
        /// </summary>
        [SerializeField] private Vector2 _droneActivationRelativePosition = new Vector2(0f, 0f);
        /// <summary>
        /// When set, Activate(Character) does nothing once _oneTimeActivatorUsed is true, until
        /// ResetElement clears the flag.
        /// </summary>
        [SerializeField] private bool _oneTimeActivator = default;
        /// <summary>
        /// Set by the coroutine after a matching toggle; Activate() instead sets it to the new
        /// Active value, so an instant toggle back to off clears it again.
        /// </summary>
        private bool _oneTimeActivatorUsed = false;
        [SerializeField] private ActivatorType _type = default;
        /// <summary>
        /// These requests differ only in their animation state; Initialization may replace the
        /// Seven lever request and the walk request with the limping ones.
        /// </summary>
        private AnimationStructs.AnimationRequest _interactSevenLeverAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithSevenLever, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _interactAILeverStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverStart, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _interactAILeverIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _interactAILeverEndAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _walkAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _limpingWalkAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.CurveBasedWalk, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _limpingActivation = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LimpingActivate, true, 0f, 1f, 0.2f, 1f, false, false);
        /// <summary>
        /// Seconds an enemy holds the lever idle pose before the lever toggles and the end
        /// animation is queued.
        /// </summary>
        [SerializeField] private float _enemyLeverAnimationIdleTime = 1f;
        /// <summary>
        /// Read once in Initialization to swap in the limping walk and activation requests.
        /// </summary>
        [SerializeField] private bool _isLimping = false;
        /// <summary>
        /// Kept so OnDisable can stop the coroutine; each call to Activate(Character) that passes
        /// the one-time check overwrites it.
        /// </summary>
        private Coroutine _currentActivatorCoroutine = null;
        /// <summary>
        /// Decides which side of the lever the character walks to and which way it faces; stays
        /// true if neither effect object is assigned.
        /// </summary>
        private bool _characterOnTheLeft = true;
        /// <summary>
        /// Seconds the character spends sliding to its activation spot.
        /// </summary>
        private const float _TIME_TO_POSITION = 0.5f;
        /// <summary>
        /// The character currently using the lever; null when idle, and cleared at the end of the
        /// coroutine, by ResetElement and by OnDisable.
        /// </summary>
        private Character _activator = null;
        
        /// <summary>
        /// Reads the side from whichever effect object is present, Seven first. The limping swap
        /// happens here, so it is in place before any coroutine copies the requests.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            
            if (_sevenVfx != null)
            {
                _characterOnTheLeft = _sevenVfx.IsCharacterOnTheLeft();
            }
            else if (_enemyVfx != null)
            {
                _characterOnTheLeft = _enemyVfx.IsCharacterOnTheLeft();
            }
            if(_isLimping)
            {
                _interactSevenLeverAnimationRequest = _limpingActivation;
                _walkAnimationRequest = _limpingWalkAnimationRequest;
            }
            _activator = null;
        }
        
        /// <summary>
        /// Toggles the lever with no character and no walk. For a one-time lever the used flag
        /// follows Active, so switching on marks it used and switching off frees it. Attached
        /// elements are not notified here; InstantActivate does that.
        /// </summary>
        protected override void Activate()
        {
            Active = !Active;
            
            if (_oneTimeActivator)
            {
                _oneTimeActivatorUsed = Active;
            }
            
            if(_sevenVfx != null)
            {
                if (Active)
                {
                    // The effect is told whether the lever is one-time.
                    _sevenVfx.InstantActive(_oneTimeActivator);
                }
                else
                {
                    _sevenVfx.Reset();
                }
            }
            
            else if(_enemyVfx != null)
            {
                if (Active)
                {
                    _enemyVfx.InstantActive(_oneTimeActivator);
                }
                else
                {
                    _enemyVfx.Reset();
                }
            }
        }
        
        /// <summary>
        /// Returns the lever to off and unused and forgets the character. Both effect objects are
        /// reset, since either may have been driven.
        /// </summary>
        protected override void ResetElement()
        {
            Active = false;
            _oneTimeActivatorUsed = false;
            _activator = null;
            
            if (_sevenVfx != null)
            {
                _sevenVfx.Reset();
            }
            if(_enemyVfx != null)
            {
                _enemyVfx.Reset();
            }
        }
        
        /// <summary>
        /// Entry point for a character pulling the lever; a null character throws before any state
        /// changes.
        /// </summary>
        public override void Activate(Character activator)
        {
            if (activator == null)
            {
                throw new NullReferenceException();
            }
            // The character is stored before the one-time check, so a rejected call still leaves
            // _activator set until ResetElement or OnDisable clears it.
            _activator = activator;
            
            if (_oneTimeActivator && _oneTimeActivatorUsed)
            {
                return;
            }
            
            _currentActivatorCoroutine = StartCoroutine(ScriptedActivation());
        }
        
        /// <summary>
        /// Toggles at once through Activate() and then switches every attached element. Unlike the
        /// coroutine, it does not check what kind of character triggered it.
        /// </summary>
        public void InstantActivate()
        {
            Activate();
            foreach (ActiveElement activeElement in AttachedElements)
            {
                activeElement.Switch(this);
            }
        }
        
        /// <summary>
        /// Moves the character in phases: walk to the spot, face the lever, play the type's lever
        /// animation, toggle if the kinds match, play the enemy end animation, then hand control
        /// back.
        /// </summary>
        private IEnumerator ScriptedActivation()
        {
            var waitForEndOfFrame = new WaitForEndOfFrame();
            
            float temporaryPositionX = 0f;
            float temporaryPositionY = 0f;
            float timer = 0f;

            float relativePositionY = 0f;
            float relativePositionX;

            // Sentinel, Hunter and Drone get their own offsets; Seven, I0b and any other type use
            // the Seven offset.
            if (_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Sentinel)
            {
                relativePositionX = _sentinelActivationRelativePosition;
            }
            else if (_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Hunter)
            {
                relativePositionX = _hunterActivationRelativePosition;
            }
            else if(_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
            {
                relativePositionX = _droneActivationRelativePosition.x;
                relativePositionY = _droneActivationRelativePosition.y;
            }
            else
            {
                relativePositionX = _sevenActivationRelativePosition;
            }
            
            // Start visual effect
            if (_sevenVfx != null)
            {
                _sevenVfx.IsInUse = true;
            }

            // Script mode and a zeroed aim are requested before the first yield, so the character
            // is already scripted when the running state is set on the next frame.
            _activator.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            _activator.SetAimPoint(0f, 0f, Vector2.zero);

            yield return waitForEndOfFrame;

            _activator.NextCharacterState = CharacterStatus.CharacterActionStates.Running;
            
            // Each frame lerps from the current position, not the start, with t = timer / 0.5. At
            // timer 0.25, t is 0.5, so the character covers half the remaining distance. The loop
            // stops once timer reaches 0.5, so the last t used is below 1.
            while (timer < _TIME_TO_POSITION && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                if (_characterOnTheLeft)
                {
                    // Example: a lever at x = 10 with offset 1.5 gives a target of 11.5 here and
                    // 8.5 in the branch below.
                    temporaryPositionX = Mathf.Lerp(_activator.transform.position.x, transform.position.x + relativePositionX, timer / _TIME_TO_POSITION);
                }
                else
                {
                    temporaryPositionX = Mathf.Lerp(_activator.transform.position.x, transform.position.x - relativePositionX, timer / _TIME_TO_POSITION);
                }
                
                if(_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                {
                    temporaryPositionY = Mathf.Lerp(_activator.transform.position.y, transform.position.y + relativePositionY, timer / _TIME_TO_POSITION);
                }

                if (_activator.GetCharacterType() != CharacterStatus.CharacterTypes.Drone)
                {
                    _activator.transform.position = new Vector3(temporaryPositionX, _activator.transform.position.y, _activator.transform.position.z);
                }
                else
                {
                    _activator.transform.position = new Vector3(temporaryPositionX, temporaryPositionY, _activator.transform.position.z);
                }
                
                // The walk request is cleared and re-added every frame, so the base track asks for
                // exactly one walk animation while moving.
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_walkAnimationRequest);
                
                timer += Time.deltaTime;
                yield return waitForEndOfFrame;
            }
            // Anything other than Play or Pause ends the coroutine. A pause holds it until play
            // resumes, because the loop above also stops when the game leaves Play.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
            {
                yield break;
            }
            while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
            {
                yield return waitForEndOfFrame;
            }
            
            if (_sevenVfx != null)
            {
                // The effect receives !Active, the state the lever will take if the toggle below
                // happens.
                _sevenVfx.Activate(!Active, _oneTimeActivator, _activator.GetCharacterType());
            }
            else if (_enemyVfx != null)
            {
                _enemyVfx.Activate(!Active, _oneTimeActivator, _activator.GetCharacterType());
            }
            
            if (_characterOnTheLeft)
            {
                // 1 faces the character right toward a lever on its right side, and -1 faces it
                // left.
                _activator.SetFlipScriptMode(1, false);
            }
            else
            {
                _activator.SetFlipScriptMode(-1, false);
            }

            // Timer restarts so it can measure how long the lever animation has played.
            timer = 0f;
            _activator.NextCharacterState = CharacterStatus.CharacterActionStates.Interacting;
            _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Clear();

            if (_type == ActivatorType.Seven)
            {
                // The first loop waits until the base track enters the lever state, normal or
                // limping to match the Initialization swap. The second loop holds while that state
                // lasts, up to the current animation's Duration.
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_interactSevenLeverAnimationRequest);
                while (_activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] != CharacterStatus.CharacterAnimationStates.InteractWithSevenLever 
                       && _activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] != CharacterStatus.CharacterAnimationStates.LimpingActivate 
                       && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    yield return waitForEndOfFrame;
                }
                
                if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
                {
                    yield break;
                }
                while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
                {
                    yield return waitForEndOfFrame;
                }
                
                while ((_activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] == CharacterStatus.CharacterAnimationStates.InteractWithSevenLever
                        || _activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] == CharacterStatus.CharacterAnimationStates.LimpingActivate)
                       && timer < _activator.CurrentAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Animation.Duration 
                       && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    timer += Time.deltaTime;
                    yield return waitForEndOfFrame;
                }
            }
            else if (_type == ActivatorType.Enemy)
            {
                // Start and idle are queued together; the wait ends once the idle state is
                // reached, so the start animation has finished by then.
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_interactAILeverStartAnimationRequest);
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_interactAILeverIdleAnimationRequest);
                while (_activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] != CharacterStatus.CharacterAnimationStates.InteractWithAILeverIdle 
                       && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    yield return waitForEndOfFrame;
                }
                
                if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
                {
                    yield break;
                }
                while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
                {
                    yield return waitForEndOfFrame;
                }
                
                // Only a character on the playable or controlled layer triggers a controller
                // vibration pulse.
                if (_activator.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || _activator.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.MidFineImpact, InputStatus.VibrationPriority.Mid, 1f);
                }
                // Continues counting on the same timer, so the idle hold lasts until timer reaches
                // _enemyLeverAnimationIdleTime.
                while (timer < _enemyLeverAnimationIdleTime && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    timer += Time.deltaTime;
                    yield return waitForEndOfFrame;
                }
            }
            
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
            {
                yield break;
            }
            while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
            {
                yield return waitForEndOfFrame;
            }
            
            // The lever toggles only for a matching pair: Seven or I0b on a Seven lever, or
            // Sentinel, Hunter or Drone on an Enemy lever. A Hunter pulling a Seven lever plays
            // the animation but switches nothing.
            if (((_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Seven ||
                 _activator.GetCharacterType() == CharacterStatus.CharacterTypes.I0b) && _type == ActivatorType.Seven) ||
                ((_activator.GetCharacterType() == CharacterStatus.CharacterTypes.Sentinel || _activator.GetCharacterType() == CharacterStatus.CharacterTypes.Hunter || _activator.GetCharacterType() == CharacterStatus.CharacterTypes.Drone)
                 && _type == ActivatorType.Enemy))
            {
                Active = !Active;
            
                if (_oneTimeActivator)
                {
                    _oneTimeActivatorUsed = true;
                }
            
                // Each attached element is told to switch, with this lever as the source.
                foreach (ActiveElement activeElement in AttachedElements)
                {
                    activeElement.Switch(this);
                }
            }
            
            // Only enemy levers have an end animation: the coroutine waits for it to start, then
            // holds while it lasts, compared against the same timer.
            if (_type == ActivatorType.Enemy)
            {
                _activator.NextAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Add(_interactAILeverEndAnimationRequest);
                while (_activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] != CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd 
                       && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    yield return waitForEndOfFrame;
                }
                
                if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
                {
                    yield break;
                }
                while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
                {
                    yield return waitForEndOfFrame;
                }
                
                while (_activator.CurrentAnimationStateDictionary[(int)AnimationConstants.Tracks.BASE] == CharacterStatus.CharacterAnimationStates.InteractWithAILeverEnd && timer < _activator.CurrentAnimationDictionary[(int)AnimationConstants.Tracks.BASE].Animation.Duration && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                {
                    timer += Time.deltaTime;
                    yield return waitForEndOfFrame;
                }
            }
            
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Pause)
            {
                yield break;
            }
            while (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
            {
                yield return waitForEndOfFrame;
            }
            
            // End visual effect
            if (_sevenVfx != null)
            {
                _sevenVfx.IsInUse = false;
            }
            _activator.SetAimPoint(0f, 0f, Vector2.zero);
            _activator.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            _activator.NextCharacterState = CharacterStatus.CharacterActionStates.None;
            // Clearing the reference marks the lever idle for OnDisable, which then has no
            // character to release.
            _activator = null;
        }

        /// <summary>
        /// Editor gizmo: a green sphere at the lever's y, offset to the right by the Seven offset
        /// for Seven levers and by the Sentinel offset otherwise. Each attached element gets a grey
        /// line; each null entry draws a red X four units wide centred on the lever.
        /// </summary>
        private void OnDrawGizmos()
        {
            Vector3 position = Vector3.zero;
            if(_type == ActivatorType.Seven)
            {
                position.x = transform.position.x + _sevenActivationRelativePosition;
            }
            else
            {
                position.x = transform.position.x + _sentinelActivationRelativePosition;
            }
            position.y = transform.position.y;
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(position, .1f);
            foreach (ActiveElement activeElement in AttachedElements)
            {
                if(activeElement != null)
                {
                    Gizmos.color = Color.gray;
                    Gizmos.DrawLine(transform.position, activeElement.transform.position);
                }
                else
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(transform.position + new Vector3(-2f, 2f, 0f), transform.position + new Vector3(2f, -2f, 0f));
                    Gizmos.DrawLine(transform.position + new Vector3(-2f, -2f, 0f), transform.position + new Vector3(2f, 2f, 0f));
                }
            }
        }

		/// <summary>
		/// Disabling resets both effects, stops the running coroutine and, if a character is still
		/// held, requests normal mode and no action state for it so it is not left scripted.
		/// </summary>
		protected override void OnDisable()
		{
            base.OnDisable();
            
            if (_sevenVfx != null)
            {
                _sevenVfx.Reset();
            }
            if(_enemyVfx != null)
            {
                _enemyVfx.Reset();
            }
            
            if(_currentActivatorCoroutine != null)
            {
                StopCoroutine(_currentActivatorCoroutine);
            }

            if(_activator != null && _currentActivatorCoroutine != null)
            {
                StopCoroutine(_currentActivatorCoroutine);
                _activator.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                _activator.NextCharacterState = CharacterStatus.CharacterActionStates.None;
                _activator = null;
            }
        }
    }
}
