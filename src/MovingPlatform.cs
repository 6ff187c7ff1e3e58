/*
 * Drives a platform along the nodes of a MovingPlatformPath, easing its speed near each node and
 * carrying characters that stand in its trigger. Update runs only in the Play state: once the
 * platform is activated and a delay has passed, ManageMovement steps it toward CurrentIndexNode.
 * On arrival, AdvanceToNextNode and ChangeNode pick the next target and direction. A switch-off is
 * deferred through _deactivationAtNextNode until the platform reaches a node, where SwitchOff
 * opens the shield and disables the colliders. Save and load events copy the position, node
 * indexes, direction and active flag to and from a per-element save entry.
 */
using System.Collections.Generic;
using static SelveRa.EvbeLia.GameEvents;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Activation state (Active, ActiveOnStart, _initialized) and the save/load event hooks come
    /// from ActiveElement.
    /// </summary>
    public class MovingPlatform : ActiveElement
    {
        /// <summary>
        /// _speed scales the unit direction each frame: with 0.2, a curve step of 1 and a 0.02 s
        /// frame, the platform moves 0.004 units.
        /// </summary>
        [Tooltip("The multiplier of the platform movement.")]
        [SerializeField]
        private float _speed = .2f;
        /// <summary>
        /// Sampled with distance/_easeDistance, a value in [0,1), near the previous or current
        /// node; the result is the fraction of _speed used there.
        /// </summary>
        [Tooltip("The curve of the platform movement,")]
        [SerializeField]
        private AnimationCurve _movementCurve = new AnimationCurve();
        /// <summary>
        /// Arrival threshold: once the platform is closer than this to its target, it snaps onto
        /// the node.
        /// </summary>
        [Tooltip("The minimum distance with the destination to change the node.")]
        [SerializeField]
        private float _sensibility = .5f;
        [Tooltip("A delay on the activation of the platform.")]
        [SerializeField]
        private float _delayOnActivation = 4f;
        [Tooltip("The ease distance where the movement is evaluated on the movementCurve")]
        [SerializeField]
        private float _easeDistance = 2f;

        // The movement is ease negative and positive on the active/inactive of the platform.
        private int CurrentIndexNode;
        /// <summary>
        /// Index of the node the platform last left, used for the departure ease and the knot
        /// particle distance.
        /// </summary>
        private int PreviousIndexNode;
        /// <summary>
        /// Unit vector from the platform to the current node, recomputed only in ChangeNode, so the
        /// platform travels in straight segments.
        /// </summary>
        private Vector2 _direction;
        private float _movementStep;
        /// <summary>
        /// True while the Wait coroutine holds the platform at a node; ManageMovement skips the
        /// move step then.
        /// </summary>
        private bool _wait= false;
        /// <summary>
        /// Seconds since the last SwitchOn; movement starts once it exceeds _delayOnActivation.
        /// </summary>
        private float _timerDelay;
        /// <summary>
        /// Set when Switch leaves the platform inactive; the platform keeps moving until the next
        /// node or wait, where SwitchOff runs and clears it.
        /// </summary>
        private bool _deactivationAtNextNode;
        private Bounds _lastBoundEvent;
        /// <summary>
        /// Distance to the target on the previous frame; a growing distance means the platform
        /// passed the node. It is reset to float.MaxValue on every node change.
        /// </summary>
        private float _lastDistance;
        private float _newDistance;
        [SerializeField]
        private bool _movingPlatformClosing = false;

        [Header("Movement")]
        [Tooltip("The path of the platform.")]
        [SerializeField]
        private MovingPlatformPath _path;
        [Tooltip("The direction of the lap (only for looping path).")]
        [SerializeField]
        private bool _pathIsInverse = false;
        [Tooltip("The initial index of destination node.")]
        [SerializeField]
        private int _initialNode;

        [Header("Path Knot")]
        [Tooltip("The transform of the object behind the platform that rotates with the platform direction.")]
        [SerializeField]
        private Transform _pathKnotTransform;
        [Tooltip("The particle effects that are oriantated to the next path node.")]
        [SerializeField]
        private List<ParticleSystem> _nextNodeParticles;
        /// <summary>
        /// Initial x velocity of each next-node particle, captured in Initialization and scaled in
        /// ManageCentralNode.
        /// </summary>
        private List<float> _initialVelocityNodeParticle = new List<float>();
        [Tooltip("The particle effects that are oriantated to the previuos path node.")]
        [SerializeField]
        private List<ParticleSystem> _previousNodeParticles = new List<ParticleSystem>();
        /// <summary>
        /// Holds the next-node particles' initial shape x offsets first, then the previous-node
        /// entries described in Initialization.
        /// </summary>
        private List<float> _initialPositionNodeParticle = new List<float>();
        [Tooltip("The knot particle effects are reduced when the platform is at a distance lower that this distance.")]
        [SerializeField]
        private float _maxDistanceNode = 7;
        private float _centralNodeAngle;
        /// <summary>
        /// Reused module structs; Unity modules write through to their particle system when a
        /// property is set, so setting properties on these changes the live effect.
        /// </summary>
        private ParticleSystem.ShapeModule _centralNodeParticlesShapeModule;
        private ParticleSystem.VelocityOverLifetimeModule _centralNodeParticlesVelocityModule;
        private float _centralNodeDistanceNode;

        [Header("Colliders")]
        [Tooltip("The ground collider of moving platform.")]
        [SerializeField]
        private Collider2D _groundCollider;
        [Tooltip("The top collider.")]
        [SerializeField]
        private Collider2D _topCollider;
        [Tooltip("The right collider.")]
        [SerializeField]
        private Collider2D _rightCollider;
        [Tooltip("The left collider.")]
        [SerializeField]
        private Collider2D _leftCollider;
        [Tooltip("Can be null")]
        [SerializeField]
        private Collider2D _deathCollider;
        [SerializeField]
        [Space]
        [Tooltip("The layer of the object that can be carried by the platform.")]
        private LayerMask _validCharacterMask;
        [Tooltip("The moving platform root transform.")]
        [SerializeField]
        private Transform _movingPlatform;
        /// <summary>
        /// Overwritten by each trigger callback's TryGetComponent, so it holds the last character
        /// checked, not necessarily one that is on the platform.
        /// </summary>
        private Character _character;

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private MovingPlatformSoundEffects _soundEffects;

        [SerializeField]
        [HideInInspector]
        private LevelSave.PlatformInfo _levelSavePlatformInfo;

        public const string _ANIMATOR_PARAMETER_SHIELD_CLOSED = "ShieldClosed";
        public const string _ANIMATOR_PARAMETER_SHIELD_INSTANTLY = "ShieldInstantly";
        public const string _ANIMATOR_PARAMETER_IS_MOVING_PLATFORM_CLOSING = "IsMovingPlatformClosing";
        private int i;

        /// <summary>
        /// Captures the particles' initial values before ManageCentralNode starts scaling them, so
        /// the far-away state can be restored exactly, then registers this platform on every path
        /// node. The lists are recreated, so a repeated call doesn't append a second set.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _initialVelocityNodeParticle = new List<float>();
            _initialPositionNodeParticle = new List<float>();

            _lastBoundEvent = new Bounds(Vector3.zero, Vector3.zero);

            i = 0;
            while (i < _nextNodeParticles.Count)
            {
                _initialVelocityNodeParticle.Add(_nextNodeParticles[i].velocityOverLifetime.x.constant);
                _initialPositionNodeParticle.Add(_nextNodeParticles[i].shape.position.x);
                i++;
            }
            i = 0;
            while (i < _previousNodeParticles.Count)
            {
                // This list gets the velocity x of each previous-node particle appended after the
                // next-node entries; ManageCentralNode reads them past those entries.
                _initialPositionNodeParticle.Add(_previousNodeParticles[i].velocityOverLifetime.x.constant);
                i++;
            }

            foreach (MovingPlatformPathNode node in _path.Nodes) { node.RegisterMovingPlatform(this); };
        }

        /// <summary>
        /// Runs the one-time setup guarded by _initialized: it applies ActiveOnStart instantly (no
        /// sounds, and the animator is told to skip the transition), sets the starting indexes and
        /// aims at the first target. _lastDistance is reset on every call, so a stale distance
        /// can't trigger an arrival.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                if (ActiveOnStart)
                {
                    Active = true;
                    SwitchOn(true);
                }
                else
                {
                    Active = false;
                    SwitchOff(true);
                }

                _initialized = true;
                _deactivationAtNextNode = false;
                // The indexes must be set before ChangeNode, which reads CurrentIndexNode to
                // compute the direction.
                InitializationIndexes();
                ChangeNode();
            }
            _lastDistance = float.MaxValue;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _animator.SetBool(_ANIMATOR_PARAMETER_IS_MOVING_PLATFORM_CLOSING, _movingPlatformClosing);
        }

        private Coroutine _waitCoroutine;

        /// <summary>
        /// Moves the platform only in the Play state, only while it is active or finishing a
        /// deferred switch-off, and only on a path of at least two nodes. During the activation
        /// delay the timer counts up instead, and a pending switch-off is applied at once. The knot
        /// particles are updated on every frame of this branch, including during the delay.
        /// </summary>
        private void Update()
        {
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play)
            {
                return;
            }

            if (Active || _deactivationAtNextNode)
            {
                if (_path != null && _path.Nodes.Count > 1 && CurrentIndexNode != -1)
                {
                    if (_timerDelay > _delayOnActivation)
                    {
                        ManageMovement();
                    }
                    else
                    {
                        _timerDelay += Time.deltaTime;
                        if (_deactivationAtNextNode)
                        {
                            SwitchOff(false);
                        }
                    }
                    ManageCentralNode();
                    return;
                }
            }
            // When the platform isn't moving, the knot is turned back to zero; the quaternion's z
            // component is non-zero whenever the knot has a rotation about the z axis.
            if (_pathKnotTransform.rotation.z != 0) { _pathKnotTransform.rotation = Quaternion.Euler(0,0,0); }

        }

        /// <summary>
        /// External activators can only switch the platform on, because calls while Active are
        /// ignored; switching off comes from stop nodes through the protected Switch.
        /// </summary>
        public override void Switch(InteractiveElement activator)
        {
            if (Active) { return; }
            Switch();
        }

        public override void Switch(ActiveElement activator)
        {
            if (Active) { return; }
            Switch();
        }

        /// <summary>
        /// After base.Switch, an active platform starts at once; otherwise only the switch-off is
        /// flagged, so the platform finishes its segment and stops at the next node.
        /// </summary>
        protected override void Switch()
        {
            base.Switch();
            if (Active)
            {
                SwitchOn(false);
            }
            else
            {
                _deactivationAtNextNode = true;
            }
        }

        /// <summary>
        /// While a switch-off is pending the platform is still moving, so only the flag is cleared
        /// and it keeps going without a new delay or animator change. Otherwise the wait and delay
        /// are reset, the shield closes and the top and side colliders turn on. With instantly set,
        /// as on initialization or load, no sounds play.
        /// </summary>
        private void SwitchOn(bool instantly)
        {
            if (!_deactivationAtNextNode)
            {
                _wait = false;
                _timerDelay = 0;
                _animator.SetBool(_ANIMATOR_PARAMETER_SHIELD_INSTANTLY, instantly);
                _animator.SetBool(_ANIMATOR_PARAMETER_SHIELD_CLOSED, true);
                if (_topCollider != null) { _topCollider.enabled = true; }
                if (_leftCollider != null) { _leftCollider.enabled = true; }
                if (_rightCollider != null) { _rightCollider.enabled = true; }
            }
            _deactivationAtNextNode = false;

            if (!instantly)
            {
                _soundEffects.PlayStartEvent();
                _soundEffects.PlayMovingPlatformEvent();
            }
        }

        /// <summary>
        /// Opens the shield, drops the pending flag and the wait state, and disables the top, side
        /// and death colliders. The moving loop sound is stopped even when instantly is set; the
        /// end sound plays only when it isn't.
        /// </summary>
        private void SwitchOff(bool instantly)
        {
            _wait = false;
            _deactivationAtNextNode = false;
            _animator.SetBool(_ANIMATOR_PARAMETER_SHIELD_INSTANTLY, instantly);
            _animator.SetBool(_ANIMATOR_PARAMETER_SHIELD_CLOSED, false);
            if (_topCollider != null) { _topCollider.enabled = false; }
            if (_leftCollider != null) { _leftCollider.enabled = false; }
            if (_rightCollider != null) { _rightCollider.enabled = false; }
            if (_deathCollider != null) { if (_deathCollider.enabled) { _deathCollider.enabled = false; } }

            if (!instantly)
            {
                _soundEffects.PlayEndEvent();
            }
            _soundEffects.StopMovingPlatformEvent();

        }

        /// <summary>
        /// Clears _initialized so that LateInitialization reruns its full setup, returning the
        /// platform to its ActiveOnStart state at _initialNode.
        /// </summary>
        protected override void ResetElement()
        {
            Active = false;
            _initialized = false;
            LateInitialization();
        }

        /// <summary>
        /// The platform counts as arrived when it is within _sensibility of the target or its
        /// distance grew since the last frame, meaning it passed the node; it is then snapped onto
        /// the node. A stop node calls Switch unless a switch-off is already pending; otherwise a
        /// positive WaitingTime starts Wait. In both cases the indexes advance and a new direction
        /// is set, and a pending switch-off is applied at that node.
        /// </summary>
        private void ManageMovement()
        {
            _newDistance = Vector3.Distance(_path.Nodes[CurrentIndexNode].transform.position, _movingPlatform.position);
            if ((_lastDistance < _newDistance) || (_newDistance < _sensibility))
            {
                _movingPlatform.position = _path.Nodes[CurrentIndexNode].transform.position;
                if (_path.Nodes[CurrentIndexNode].Stop == true && !_deactivationAtNextNode) { Switch(); }
                else if (_path.Nodes[CurrentIndexNode].WaitingTime > 0)
                {
                    _wait = true;
                    _waitCoroutine = StartCoroutine(Wait(_path.Nodes[CurrentIndexNode].WaitingTime));
                }
                AdvanceToNextNode();
                ChangeNode();
                if (_deactivationAtNextNode)
                {
                    SwitchOff(false);
                }
            }
            else
            {
                // This is only updated while the platform is approaching, so the overshoot test
                // compares against the previous frame's distance to the same target.
                _lastDistance = _newDistance;
            }

            // Within _easeDistance of the node just left, the curve is sampled by departure
            // progress; within it of the target, by the remaining distance; elsewhere the platform
            // runs at full speed. With _easeDistance 2 and 0.5 units from the previous node, the
            // step is _movementCurve.Evaluate(0.25). The departure check wins when both nodes are
            // close.
            if (!_wait)
            {
                if (Vector3.Distance(_path.Nodes[PreviousIndexNode].transform.position, _movingPlatform.position) < _easeDistance)
                {
                    _movementStep = _movementCurve.Evaluate(
                        Vector3.Distance(_movingPlatform.position, _path.Nodes[PreviousIndexNode].transform.position)
                        / _easeDistance);
                }
                else if (_newDistance < _easeDistance)
                {
                    _movementStep = _movementCurve.Evaluate(
                        Vector3.Distance(_movingPlatform.position, _path.Nodes[CurrentIndexNode].transform.position) 
                        / _easeDistance);
                }
                else
                {
                    _movementStep = 1;
                }

                _movingPlatform.position += (Vector3)(_direction * _speed * Time.deltaTime * _movementStep);

                // The death collider is on only while the platform moves down and off while it
                // moves up; a purely horizontal direction leaves it unchanged.
                if(_deathCollider != null)
                {
                    if (_direction.y > 0 && _deathCollider.enabled)
                    {
                        _deathCollider.enabled = false;
                    }
                    else if (_direction.y < 0 && !_deathCollider.enabled)
                    {
                        _deathCollider.enabled = true;
                    }
                }
            }
            else
            {
                // A switch-off that is pending during a node wait is applied at once instead of
                // after the wait.
                if (_deactivationAtNextNode)
                {
                    SwitchOff(false);
                }
            }
        }

        /// <summary>
        /// Aims the platform at CurrentIndexNode and turns the knot toward it. Two graph updates
        /// are raised, one for the bounds recorded last time and one for the current ground bounds,
        /// so both the area left and the area reached are refreshed.
        /// </summary>
        private void ChangeNode()
        {
            _direction = (_path.Nodes[CurrentIndexNode].transform.position - _movingPlatform.position).normalized;
            SetCentralNodeAngles();
            UpdateAstarGraph.Trigger(_lastBoundEvent);
            UpdateAstarGraph.Trigger(_groundCollider.bounds);
            _lastBoundEvent = _groundCollider.bounds;
            _lastDistance = float.MaxValue;
        }

        /// <summary>
        /// Looping paths wrap: past the end goes to 0, and below 0 goes to the last node. Open
        /// paths bounce: with 4 nodes moving forward, index 3 becomes 4, so the direction flips,
        /// previous becomes 3 and current 2; moving back from 0 gives current 1 and previous 0.
        /// </summary>
        private void AdvanceToNextNode()
        {
            PreviousIndexNode = CurrentIndexNode;
            if (_pathIsInverse) { CurrentIndexNode--; } else { CurrentIndexNode++; }
            if (CurrentIndexNode >= _path.Nodes.Count)
            {
                if (_path.LoopingPath)
                {
                    CurrentIndexNode = 0;
                }
                else
                {
                    _pathIsInverse = true;
                    PreviousIndexNode = _path.Nodes.Count - 1;
                    CurrentIndexNode = _path.Nodes.Count - 2;
                }
            }
            else if (CurrentIndexNode < 0)
            {
                if (_path.LoopingPath)
                {
                    CurrentIndexNode = _path.Nodes.Count - 1;
                }
                else
                {
                    _pathIsInverse = false;
                    CurrentIndexNode = 1;
                    PreviousIndexNode = 0;
                }
            }
        }

        /// <summary>
        /// Derives the previous node from _initialNode and the direction, using the same wrap or
        /// bounce rules as AdvanceToNextNode.
        /// </summary>
        private void InitializationIndexes()
        {
            CurrentIndexNode =_initialNode;
            if (!_pathIsInverse) { PreviousIndexNode = CurrentIndexNode - 1; } else { PreviousIndexNode = CurrentIndexNode + 1; }
            // With 4 nodes and _initialNode 0 going forward, previous starts at -1: a looping path
            // uses 3, an open path uses 1. With _initialNode 3 going backward, previous starts at
            // 4 and becomes 0 or 2.
            if (PreviousIndexNode < 0)
            {
                if (_path.LoopingPath)
                {
                    PreviousIndexNode = _path.Nodes.Count - 1;
                }
                else
                {
                    PreviousIndexNode = 1;
                }
            }
            else if (PreviousIndexNode >= _path.Nodes.Count)
            {
                if (_path.LoopingPath)
                {
                    PreviousIndexNode = 0;
                }
                else
                {
                    PreviousIndexNode = _path.Nodes.Count - 2;
                }
            }
        }

        // Wait on the nodes that have to stop the platform.
        private System.Collections.IEnumerator Wait(float time)
        {
            // The loop sound pauses for the wait, and _wait is cleared afterwards so
            // ManageMovement resumes stepping; the LoadGame handler stops this coroutine through
            // _waitCoroutine.
            _soundEffects.StopMovingPlatformEvent();
            yield return new WaitForSeconds(time);
            _soundEffects.PlayMovingPlatformEvent();
            _wait = false;
        }

        // Rotate the particle effect and transition to the direction of the platform.
        private void SetCentralNodeAngles()
        {
            // The acos of the x difference over the distance gives an unsigned angle in [0, π]; it
            // is negated when this object is above the node, which gives a signed z rotation. From
            // (0,0) to a node at (1,1) the angle is acos(1/√2) = 45°; to a node at (1,-1) it is
            // -45°.
            _centralNodeAngle = Mathf.Acos((_path.Nodes[CurrentIndexNode].transform.position.x - transform.position.x)
                / Vector2.Distance(_path.Nodes[CurrentIndexNode].transform.position, transform.position));
            if (transform.position.y > _path.Nodes[CurrentIndexNode].transform.position.y) { _centralNodeAngle *= -1; }
            _pathKnotTransform.rotation = Quaternion.AngleAxis(_centralNodeAngle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
        }

        // The particle effects become smaller when the platform is close to the next/previous node.
        private void ManageCentralNode()
        {
            // The nearer of the two nodes sets the scale factor distance/_maxDistanceNode. With a
            // factor base of 7 and a node 3.5 away, velocities and offsets are halved, and they
            // reach zero on a node. At or beyond _maxDistanceNode the captured initial values are
            // restored.
            _centralNodeDistanceNode = Mathf.Min(
                Vector2.Distance(transform.position, _path.Nodes[CurrentIndexNode].transform.position),
                Vector2.Distance(transform.position, _path.Nodes[PreviousIndexNode].transform.position));

            if (_centralNodeDistanceNode < _maxDistanceNode)
            {
                i = 0;
                while (i < _nextNodeParticles.Count)
                {
                    _centralNodeParticlesVelocityModule = _nextNodeParticles[i].velocityOverLifetime;
                    _centralNodeParticlesShapeModule = _nextNodeParticles[i].shape;
                    _centralNodeParticlesVelocityModule.x = 
                        _initialVelocityNodeParticle[i] / _maxDistanceNode * _centralNodeDistanceNode;
                    _centralNodeParticlesShapeModule.position = 
                        new Vector3(_initialPositionNodeParticle[i] / _maxDistanceNode * _centralNodeDistanceNode, 0, 0);
                    i++;
                }
                i = 0;
                while (i < _previousNodeParticles.Count)
                {
                    _centralNodeParticlesVelocityModule = _previousNodeParticles[i].velocityOverLifetime;
                    // The previous-node entries start after the next-node ones, hence the offset
                    // by _nextNodeParticles.Count.
                    _centralNodeParticlesVelocityModule.x =
                        _initialPositionNodeParticle[_nextNodeParticles.Count + i] / _maxDistanceNode * _centralNodeDistanceNode;
                    i++;
                }
            }
            else
            {
                i = 0;
                while (i < _nextNodeParticles.Count)
                {
                    _centralNodeParticlesVelocityModule = _nextNodeParticles[i].velocityOverLifetime;
                    _centralNodeParticlesShapeModule = _nextNodeParticles[i].shape;
                    _centralNodeParticlesVelocityModule.x = _initialVelocityNodeParticle[i];
                    _centralNodeParticlesShapeModule.position = new Vector3(_initialPositionNodeParticle[i], 0, 0);
                    i++;
                }
                i = 0;
                while (i < _previousNodeParticles.Count)
                {
                    _centralNodeParticlesVelocityModule = _previousNodeParticles[i].velocityOverLifetime;
                    _centralNodeParticlesVelocityModule.x = _initialPositionNodeParticle[_nextNodeParticles.Count + i];
                    i++;
                }
            }
        }

        /// <summary>
        /// Parents a qualifying object to _movingPlatform so the platform's movement carries it.
        /// Its layer must be in _validCharacterMask (a bit test of 1 &lt;&lt; layer) and be the AI
        /// layer, the controlled layer, or the playable layer with the player tag. Objects with a
        /// FlyAbility, and characters hanging on or climbing a ledge, are not parented.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Search for valid character and make it the child of the platform.
            if ((_validCharacterMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
            {
                if (other.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER ||
                    other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                    (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER &&
                        other.gameObject.CompareTag(GameLayersAndTags.T_PLAYER)))
                {

                    if (other.gameObject.TryGetComponent<FlyAbility>(out FlyAbility _)) { return; }
                    if (other.gameObject.TryGetComponent(out _character))
                    {

                        if (_character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHanging ||
                        _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeHangPartial ||
                        _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeClimbPartialFinish ||
                        _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.LedgeClimbing) { return; }
                    }

                    if (other.transform.parent != _movingPlatform) { other.transform.SetParent(_movingPlatform); }
                }
            }
        }

        /// <summary>
        /// Characters are restored to their OriginalParent one frame later through a coroutine;
        /// other objects move to the scene root at once. Nothing happens while this object is
        /// inactive in the hierarchy, where a coroutine can't be started.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            // Search for a valid character and remove it from the platform's child.
            if ((_validCharacterMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
            {
                if (other.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER ||
                    other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                    (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER &&
                        other.gameObject.CompareTag(GameLayersAndTags.T_PLAYER)))
                {
                    // Check to avoid error messages when iam quitting the game.
                    if (gameObject.activeInHierarchy)
                    {
                        if (other.gameObject.TryGetComponent(out _character))
                        {
                            StartCoroutine(SetCharacterParentAsync(_character));
                        }
                        else
                        {
                            other.transform.SetParent(null);
                        }
                    }
                }
            }
        }

        // To avoid Coroutine does not start into OnTriggerExit2D error.
        private System.Collections.IEnumerator SetCharacterParentAsync(Character character)
        {
            yield return null;
            SetCharacterParent(character);
        }

        // To avoid Coroutine is running after the scene is destroyed error.
        private void SetCharacterParent(Character character)
        {
            // Only a character still under this platform is moved, so one that has been given
            // another parent in the meantime is left alone.
            if (character.transform.parent == _movingPlatform)
            {
                character.transform.SetParent(character.OriginalParent);
            }
        }

        /// <summary>
        /// Writes this platform's state into the save's PlatformDictionary under ElementID. An
        /// empty PathScene applies to every scene; otherwise only the matching scene saves, and
        /// uninitialized platforms are skipped. Any existing entry is removed first, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public override void OnMMEvent(SaveGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }
            if (!_initialized) { return; }

            base.OnMMEvent(eventType);
            _levelSavePlatformInfo.Position = new LevelSave.Vector2S(_movingPlatform.position.x, _movingPlatform.position.y);
            _levelSavePlatformInfo.CurrentIndex = CurrentIndexNode;
            _levelSavePlatformInfo.PreviousIndex = PreviousIndexNode;
            _levelSavePlatformInfo.IsInverse = _pathIsInverse;
            _levelSavePlatformInfo.IsActive = Active;
            if (eventType.GameSave.PlatformDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.PlatformDictionary.Remove(ElementID);
            }
            eventType.GameSave.PlatformDictionary.Add(ElementID, _levelSavePlatformInfo);
        }

        /// <summary>
        /// Restores the saved state for this scene, or reruns the initial setup when no entry
        /// exists. Any running wait is stopped first. The saved active flag is applied instantly,
        /// so no sounds or shield transition play, and ChangeNode recomputes the direction from the
        /// restored position toward the restored target.
        /// </summary>
        public override void OnMMEvent(LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) { return; }
            }
            if (_waitCoroutine != null) { StopCoroutine(_waitCoroutine); }

            if (eventType.GameSave.PlatformDictionary.TryGetValue(ElementID, out _levelSavePlatformInfo))
            {
                _movingPlatform.position =
                    new Vector3(_levelSavePlatformInfo.Position.X, _levelSavePlatformInfo.Position.Y, 0);
                CurrentIndexNode = _levelSavePlatformInfo.CurrentIndex;
                PreviousIndexNode = _levelSavePlatformInfo.PreviousIndex;
                _pathIsInverse = _levelSavePlatformInfo.IsInverse;
                Active = _levelSavePlatformInfo.IsActive;
                if(Active)
                {
                    SwitchOn(true);
                }
                else
                {
                    SwitchOff(true);
                    _deactivationAtNextNode = false;
                }

                ChangeNode();
            }
            else
            {
                _initialized = false;
                LateInitialization();
            }
        }

        /// <summary>
        /// Sets only position, indexes, direction flag and Active. Unlike the LoadGame handler, it
        /// calls neither SwitchOn/SwitchOff nor ChangeNode, so the animator, the colliders and
        /// _direction keep their previous values.
        /// </summary>
        public void EnforceNewState(LevelSave.PlatformInfo info)
        {
            _movingPlatform.position =
            new Vector3(info.Position.X, info.Position.Y, 0);
            CurrentIndexNode = info.CurrentIndex;
            PreviousIndexNode = info.PreviousIndex;
            _pathIsInverse = info.IsInverse;
            Active = info.IsActive;
        }
        
        /// <summary>
        /// Returns every character under this object's parent that is still a child of
        /// _movingPlatform to its OriginalParent, detaching carried characters from the platform
        /// before it goes.
        /// </summary>
        private void OnDestroy()
        {
            Character[] characters = transform.parent.GetComponentsInChildren<Character>();
            foreach (Character character in characters)
            {
                SetCharacterParent(character);
            }
        }
    }
}
