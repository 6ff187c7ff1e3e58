/*
 * Moves a physical barrier between two anchor transforms with a state machine that runs in Update,
 * and arms a lethal collider while it travels. The public Switch calls only flip the inherited
 * Active flag when the cooldown check passes, and they record the switch time. Update notices that
 * Active disagrees with the resting state, plays unlock effects and waits, then takes a short
 * click step. After a pause it slides the rest of the way along an animation curve. On arrival it
 * snaps to the anchor and plays lock effects; after _delayAfterSwitch it finalizes visuals,
 * refreshes the pathfinding graph over both anchor areas and rests again. Each Enter helper resets
 * the shared _timer, so every phase measures time from its own start.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
  [RequireComponent(typeof(BarrierVisualEffects))]
  public class Barrier : ActiveElement
  {
    [Space]
    [SerializeField]
    private bool _debugging;
    
    [Space]
    [Header("Main elements")]
    [Tooltip("The transform object with the SpriteRederer, RigidBody2D, and Collider2D component (The physical object).")]
    public Transform _barrier;

    [SerializeField] [Tooltip("The position when the barrier is active.")]
    private Transform _activePosition;

    [SerializeField] [Tooltip("The position when the barrier is not active.")]
    private Transform _notActivePosition;
    [SerializeField] [Tooltip("The collider of the barrier.")]
    private Collider2D _barrierCollider;
    [SerializeField] [Tooltip("The collider used for the proximity effects.")]
    private BoxCollider2D _barrierProximityCollider;
    [SerializeField] [Tooltip("Death Collider")]
    private Collider2D _deathCollider;

    [Header("Main movement")]
    [SerializeField] [Tooltip("The curve speed of the barrier movement.")]
    private AnimationCurve _speedCompleteMovementCurve = new AnimationCurve();
    [SerializeField]
    [Tooltip("The camera shake on close")]
    private float _closeCameraShakeForce = 2f;

    [Header("Initial Click")]
    [SerializeField][Tooltip("The distance after the first click.")]
    private float _initialStepDistance = 0.6f;

    [Header("Others")]
    [SerializeField] [Tooltip("Delay in switching off.")]
    private float _delayAfterSwitch = 0.5f;

    [Header("Movement times")]
    [SerializeField] [Tooltip("Delay in switching on.")]
    private float _delayBeforeSwitch = 1f;

    [SerializeField] [Min(0f)]
    private float _clickTime = 0.2f;

    [SerializeField] [Tooltip("The time from the click and the complete movement.")]
    private float _delayAfterClick = 1f;

    [SerializeField] [HideInInspector]
    private float _movementTime = 3f;
    
    

    private BarrierVisualEffects _visualEffects;
    [SerializeField]
    private BarrierSoundEffects _soundEffects;
    
    

    /// <summary>
    /// Areas handed to the pathfinding graph update, centered on each anchor and sized like the
    /// proximity collider, so both the vacated region and the newly occupied one are refreshed.
    /// </summary>
    private Bounds _activePositionBounds;
    private Bounds _notActivePositionBounds;

    /// <summary>
    /// Open and Close are resting states at the active and not-active anchors; each move passes
    /// through a FirstClick state and then a sliding state.
    /// </summary>
    public enum State { Open, FirstClickOpening, Opening, Close, FirstClickClosing, Closing }
    
    private State _state;
    private float _timer;
    /// <summary>
    /// Where the click step stops; the sliding phase lerps from here.
    /// </summary>
    private Vector3 _endPosition;
    /// <summary>
    /// Guards one-shot effects: in resting states it marks the unlock effects as played, and in
    /// sliding states it marks the arrival moment.
    /// </summary>
    private bool _effectsPlayed = false;
    


    protected override void Initialization()
    {
      base.Initialization();

      _visualEffects = GetComponent<BarrierVisualEffects>();

      if (_deathCollider != null)
        _deathCollider.enabled = false;

      _activePositionBounds = new Bounds(_activePosition.position, _barrierProximityCollider.size);
      _notActivePositionBounds = new Bounds(_notActivePosition.position, _barrierProximityCollider.size);

      if (ActiveOnStart)
        _barrier.position = _activePosition.position;
      else
        _barrier.position = _notActivePosition.position;

      // Always enters Close with a zero timer and effects unplayed, whichever anchor was chosen
      // above; Update then reacts to Active from there.
      EnterCloseState(0,false);
    }


    protected override void LateInitialization()
    {
      base.LateInitialization();
    }


    /// <summary>
    /// Restores the start state instantly: Active returns to ActiveOnStart and the barrier snaps to
    /// the matching anchor with final visuals. The graph is refreshed and the matching resting
    /// state entered, skipping every animated phase.
    /// </summary>
    protected override void ResetElement()
    {
      Active = ActiveOnStart;
      _lastSwitchTime = 0f;

      if (_deathCollider != null)
        _deathCollider.enabled = false;

      if (Active)
      {
        _barrier.position = _activePosition.position;
        _visualEffects.SwitchOn();
        GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
        GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
        _visualEffects.SwitchOffContainerLights();
        EnterOpenState(0f, false);
      }
      else
      {
        _barrier.position = _notActivePosition.position;
        _visualEffects.SwitchOff();
        GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
        GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
        _visualEffects.SwitchOffContainerLights();
        EnterCloseState(0f, false);
      }
    }

    
    
    

    protected override void SetCooldown()
    {
      // With the defaults this is 3 + 0.5 = 3.5 s, which matches one whole move: 1 s wait, 0.2 s
      // click, 1 s pause, 0.8 s slide and 0.5 s settle.
      _cooldown = _movementTime + _delayAfterSwitch;
    }


    /// <summary>
    /// Only toggles Active and stamps the time; the visible move starts later, when Update sees the
    /// change.
    /// </summary>
    override public void Switch(InteractiveElement activator)
    {
      if (CheckCooldown())
      {
        Active = !Active;
        _lastSwitchTime = Time.time;
      }
    }

    /// <summary>
    /// Same toggle for activation by another active element.
    /// </summary>
    override public void Switch(ActiveElement activator)
    {
      if (CheckCooldown())
      {
        Active = !Active;
        _lastSwitchTime = Time.time;
      }
    }


    /// <summary>
    /// Flips Active without checking or stamping the cooldown, so Update starts a move on its next
    /// frame even inside a cooldown window.
    /// </summary>
    public void ForceBarrierSwitch()
    {
      Active = !Active;
    }


    /// <summary>
    /// Instant variant: it toggles Active and jumps straight to the final pose of the new side with
    /// no animation, and it sets _lastSwitchTime to 0 rather than to the current time.
    /// </summary>
    protected override void Switch()
    {
      if (CheckCooldown())
      {
        Active = !Active;
        _lastSwitchTime = 0;

        if (_deathCollider != null)
          _deathCollider.enabled = false;

        if (Active)
        {
          _barrier.position = _activePosition.position;
          _visualEffects.SwitchOn();
          GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
          GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
          _visualEffects.SwitchOffContainerLights();
          EnterOpenState(0f, false);
        }
        else
        {
          _barrier.position = _notActivePosition.position;
          _visualEffects.SwitchOff();
          GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
          GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
          _visualEffects.SwitchOffContainerLights();
          EnterCloseState(0f, false);
        }
      }
    }

    /// <summary>
    /// Runs one branch per frame according to _state; the timer advances by Time.deltaTime only
    /// inside the branch that is current.
    /// </summary>
    void Update()
    {
      if (_debugging)
        Debug.Log($"Barrier: {gameObject.name} - State: {_state.ToString()}");
      
      if (_state == State.Close)
      {
        if (Active)
        {
          _timer += Time.deltaTime;

          // On the first frame after a switch it plays unlock effects once and returns early, so
          // no transition can happen on that same frame.
          if (!_effectsPlayed)
          {
            _effectsPlayed = true;
            _visualEffects.SwitchOnContainerLights();
            _visualEffects.DoGlow(_movementTime);
            _visualEffects.RotateRoller(_notActivePosition, _activePosition, _barrier, 1f);
            _soundEffects.PlayUnlockEvent();
            return;
          }

          if (_timer > _delayBeforeSwitch)
          {
            // Click target is _initialStepDistance units from the not-active anchor toward the
            // active one.
            EnterFirstClickOpeningState(0f, _notActivePosition.position + (_activePosition.position - _notActivePosition.position).normalized * _initialStepDistance);
          }
        }
      }

      else if (_state == State.FirstClickOpening)
      {
        _timer += Time.deltaTime;

        // For the first _clickTime seconds the barrier lerps to the click point; until _clickTime
        // + _delayAfterClick nothing moves. With the defaults it moves from 0 to 0.2 s and holds
        // from 0.2 to 1.2 s.
        if (_timer < _clickTime)
        {
          _barrier.position = Vector3.Lerp(_notActivePosition.position, _endPosition, _timer / _clickTime);
        }
        else if (_timer > _clickTime + _delayAfterClick)
        {
          _barrier.position = _endPosition;
          // Particles run for the slide's duration, the same remainder that the Opening lerp
          // divides by.
          _visualEffects.SwitchOnParticleSystems(_movementTime - _delayBeforeSwitch - _clickTime - _delayAfterClick);
          _soundEffects.PlayMovingEvent();
          // Passing false lets the Opening branch fire its arrival effects exactly once.
          EnterOpeningState(0f, false);
        }
      }

      else if (_state == State.Opening)
      {
        _timer += Time.deltaTime;

        // Lerps from the click point to the active anchor by the curve value at elapsed / slide
        // time; with the 0.8 s default slide, at 0.4 s the curve is sampled at 0.5.
        _barrier.position = Vector3.Lerp(_endPosition,
                                          _activePosition.position,
                                          _speedCompleteMovementCurve.Evaluate(_timer / (_movementTime -
                                          _delayBeforeSwitch -
                                          _delayAfterClick -
                                          _clickTime)));

        // The lethal zone is armed on every frame of the move. It is disarmed once the barrier
        // comes to rest.
        if (_deathCollider != null)
          _deathCollider.enabled = true;

        // After the slide time the barrier snaps exactly onto the anchor and the lock effects play
        // once. The camera impulse fires only when the barrier collider's bounds intersect the
        // stored camera frustum planes.
        if (_timer > _movementTime - _delayBeforeSwitch - _delayAfterClick - _clickTime && _effectsPlayed == false)
        {
          _effectsPlayed = true;
          _barrier.position = _activePosition.position;
          _soundEffects.StopMovingEvent();
          _soundEffects.PlayLockEvent();
          _visualEffects.Flash();
          if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _barrierCollider.bounds))
          {
            CameraManager.Instance.PlayImpulse(_closeCameraShakeForce, 1f, transform.position, 0.2f, 0.7f);
          }
        }
        else if (_timer > _movementTime - _delayBeforeSwitch - _delayAfterClick - _clickTime + _delayAfterSwitch)
        {
          // Reached only on a frame after arrival, once the timer passes slide time plus
          // _delayAfterSwitch (0.8 + 0.5 = 1.3 s by default). It applies final visuals, refreshes
          // pathfinding, disarms the lethal collider and rests in Open.
          _visualEffects.SwitchOn();
          GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
          GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
          _visualEffects.SwitchOffContainerLights();
          if (_deathCollider != null)
            _deathCollider.enabled = false;
          EnterOpenState(0f, false);
        }
      }

      else if (_state == State.Open)
      {
        // Mirror of the Close branch, heading toward the not-active anchor; without an early
        // return, the transition can follow on the same frame the effects start.
        if (!Active)
        {
          _timer += Time.deltaTime;

          if (_effectsPlayed == false)
          {
            _effectsPlayed = true;
            _visualEffects.SwitchOnContainerLights();
            _visualEffects.DoGlow(_movementTime);
            // The roller direction is -1 here and 1 when heading to the active anchor.
            _visualEffects.RotateRoller(_activePosition, _notActivePosition, _barrier, -1f);
            _soundEffects.PlayUnlockEvent();
          }

          if (_timer > _delayBeforeSwitch)
          {
            // Click target is _initialStepDistance units from the active anchor toward the
            // not-active one.
            EnterFirstClickClosingState(0f, _activePosition.position + (_notActivePosition.position - _activePosition.position).normalized * _initialStepDistance);
          }
        }
      }

      else if (_state == State.FirstClickClosing)
      {
        // Same click-and-pause timing as FirstClickOpening, starting from the active anchor.
        _timer += Time.deltaTime;

        if (_timer < _clickTime)
        {
          _barrier.position = Vector3.Lerp(_activePosition.position, _endPosition, _timer / _clickTime);
        }
        else if (_timer > _clickTime + _delayAfterClick)
        {
          _barrier.position = _endPosition;
          _visualEffects.SwitchOnParticleSystems(_movementTime - _delayBeforeSwitch - _clickTime - _delayAfterClick);
          _soundEffects.PlayMovingEvent();
          EnterClosingState(0f, false);
        }
      }

      else if (_state == State.Closing)
      {
        _timer += Time.deltaTime;

        // Slides from the click point toward the not-active anchor with the same curve and
        // duration as Opening.
        _barrier.position = Vector3.Lerp(_endPosition,
                                          _notActivePosition.position,
                                          _speedCompleteMovementCurve.Evaluate(_timer / (_movementTime -
                                          _delayBeforeSwitch -
                                          _delayAfterClick -
                                          _clickTime)));

        if (_deathCollider != null)
          _deathCollider.enabled = true;

        // Same arrival rules as Opening, but without the flash.
        if (_timer > _movementTime - _delayBeforeSwitch - _delayAfterClick - _clickTime && _effectsPlayed == false)
        {
          _effectsPlayed = true;
          _barrier.position = _notActivePosition.position;
          _soundEffects.StopMovingEvent();
          _soundEffects.PlayLockEvent();
          if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _barrierCollider.bounds))
          {
            CameraManager.Instance.PlayImpulse(_closeCameraShakeForce, 1f, transform.position, 0.2f, 0.7f);
          }
        }
        else if (_timer > _movementTime - _delayBeforeSwitch - _delayAfterClick - _clickTime + _delayAfterSwitch)
        {
          // Settles into Close with switched-off visuals, following the same timing as the Opening
          // settle.
          _visualEffects.SwitchOff();
          GameEvents.UpdateAstarGraph.Trigger(_activePositionBounds);
          GameEvents.UpdateAstarGraph.Trigger(_notActivePositionBounds);
          _visualEffects.SwitchOffContainerLights();
          if (_deathCollider != null)
            _deathCollider.enabled = false;
          EnterCloseState(0f, false);
        }
      }
    }

    /// <summary>
    /// Each helper overwrites _timer and the state. The FirstClick helpers set _endPosition instead
    /// of _effectsPlayed, so the flag carries over from the resting state into the click phase.
    /// </summary>
    private void EnterCloseState(float timer, bool effectsPlayed)
    {
      _timer = timer;
      _effectsPlayed = effectsPlayed;
      _state = State.Close;
    }

    private void EnterFirstClickOpeningState(float timer, Vector3 endPosition)
    {
      _timer = timer;
      _endPosition = endPosition;
      _state = State.FirstClickOpening;
    }
    
    private void EnterOpeningState(float timer, bool effectsPlayed)
    {
      _timer = timer;
      _effectsPlayed = effectsPlayed;
      _state = State.Opening;
    } 
    
    private void EnterOpenState(float timer, bool effectsPlayed)
    {
      _timer = timer;
      _effectsPlayed = effectsPlayed;
      _state = State.Open;
    } 
    
    private void EnterFirstClickClosingState(float timer, Vector3 endPosition)
    {
      _timer = timer;
      _endPosition = endPosition;
      _state = State.FirstClickClosing;
    }
    
    private void EnterClosingState(float timer, bool effectsPlayed)
    {
      _timer = timer;
      _effectsPlayed = effectsPlayed;
      _state = State.Closing;
    }
    
    public State GetState()
    {
      return _state;
    }

    /// <summary>
    /// Editor preview of both anchors at the barrier collider's current bounds size: translucent
    /// red at the active anchor, translucent black at the not-active one, and a gray line for the
    /// travel path.
    /// </summary>
    private void OnDrawGizmos()
    {
      Gizmos.color = new Color(1f, 0f, 0f, 0.1f);
      Gizmos.DrawCube(_activePosition.position, _barrierCollider.bounds.size);

      Gizmos.color = new Color(0f, 0f, 0f, 0.1f);
      Gizmos.DrawCube(_notActivePosition.position, _barrierCollider.bounds.size);

      Gizmos.color = Color.gray;
      Gizmos.DrawLine(_activePosition.position, _notActivePosition.position);
    }
  }
}
