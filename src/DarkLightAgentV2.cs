/*
 * Moves an enemy over an A* grid, either chasing the player or visiting the nodes of a
 * DarkLightPath, and leaves behind it a tree of DarkLightNodeSupport nodes, one for each grid cell
 * it enters. Update drives everything: it activates the agent once it is on camera during Play,
 * then starts a Seeker search in a coroutine. Once a path exists, MoveDarkLightAgent walks its
 * waypoints in short DOTween steps separated by pauses, and asks for a new path at intervals. When
 * light cuts the trail, CheckNodeAlive teleports the agent back to the nearest living node and
 * flags a new search. When the root node dies, the agent reports its death. Initialization must
 * run before movement, because it creates the node dictionary.
 */
using DG.Tweening;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Awake also calls GetComponent for Seeker and DarkLightAgentSoundEffects, so those components
    /// must be on the same object.
    /// </summary>
    [RequireComponent(typeof(DarkLightAgentVisualEffectsV2), typeof(UUID))]
    public class DarkLightAgentV2 : MonoBehaviour
    {
        /// <summary>
        /// Set once in Update, when the root of the trail tree is no longer alive; only
        /// Initialization clears it.
        /// </summary>
        public bool Dead { get; private set; }

        [HideInInspector]
        public bool Active;

        /// <summary>
        /// Copied from the UUID component in Awake and sent with the character death event.
        /// </summary>
        public string DarkAgentID { get; private set; }

        [SerializeField]
        [Min(0f)]
        [Tooltip("When a valid path is not found, the agent try to find a new path after this number of seconds.")]
        private float _onNotFoundTryFindTime = 5f;

        /// <summary>
        /// When the agent is closer than this to the current DarkLightPath node, CheckDarkLightPath
        /// moves on to the next node.
        /// </summary>
        private const float _MIN_DISTANCE_DESTINATION = 0.75f;
        /// <summary>
        /// Waypoints nearer to the agent than this are skipped in favour of the next one.
        /// </summary>
        private float _nextWaypointDistance = 0.5f;


        /// <summary>
        /// The values from here to the node count are defaults that Initialization overwrites; each
        /// DarkLightPath node can override them for itself.
        /// </summary>
        [SerializeField]
        [Min(0)]
        private float _movementTime = 0.25f;
        [SerializeField]
        [Min(0)]
        private float _movementPauseTime = 0.5f;
        [SerializeField]
        [Range(1, 10)]
        private int _numberNodesPerMovement = 1;
        /// <summary>
        /// Seconds between the repath requests made by UpdatePath.
        /// </summary>
        [SerializeField]
        private float _pathRecalculationTime = 0.5f;

        /// <summary>
        /// MoveManually casts against this mask, and only moves when the first hit is on the
        /// playable character layer.
        /// </summary>
        [SerializeField]
        private LayerMask _groundAndSevenMask;

        /// <summary>
        /// Read only by IsOnCamera(true).
        /// </summary>
        [SerializeField]
        private Collider2D _boundsCollider;

        private DarkLightAgentVisualEffectsV2 _visualEffects;
        private DarkLightAgentSoundEffects _soundEffects;
        private WaitForEndOfFrame _waitTheEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Time.time of the last retry after a failed search.
        /// </summary>
        private float _timerNotFound;
        private bool _invincible;
        private DarkLightSpawnerV2 _spawner;

        private bool _pathFound;
        /// <summary>
        /// Makes Update skip exactly one frame after Awake or Initialization.
        /// </summary>
        private bool _delayOnReload;

        private Vector3 _destination;
        private RaycastHit2D _raycastToPlayer;

        private Seeker _seeker;
        private Path _path;
        /// <summary>
        /// Index into _path.vectorPath of the waypoint being approached; OnPathComplete resets it
        /// to 0.
        /// </summary>
        private int _currentWaypoint;
        private Coroutine _findPathCoroutine;
        /// <summary>
        /// Reset to -1 on every MoveDarkLightAgent call, so that snapping onto the same waypoint
        /// restarts the step loop only once.
        /// </summary>
        private int _lastWaypoint;

        private DarkLightPath _darkLightPath;
        /// <summary>
        /// Index of the next DarkLightPath node to reach; SetDarkLightPath resets it to 0.
        /// </summary>
        private int _darkLightPathCurrentNode;
        /// <summary>
        /// Steps taken since the last pause; compared against _actualNumberNodesPerMovement.
        /// </summary>
        private int _currentNodeMovementNumber;

        private float _distanceToWaypoint;
        private bool _restartMovement;
        private bool _continueFindWaypoint;

        /// <summary>
        /// Raised by CheckNodeAlive after a teleport back; Update then waits until A* is idle and
        /// starts a new search.
        /// </summary>
        private bool _agentBroughtBack;
        private Tween _movementTween;
        private float _movementPauseTimer;

        /// <summary>
        /// The three values below are the effective pause, step count and movement time for the
        /// current step, chosen by UpdateMovementVariables.
        /// </summary>
        private float _actualMovementPauseTime;
        private int _actualNumberNodesPerMovement;
        private float _actualMovementTime;
        private float _pathRecalculationTimer;
        /// <summary>
        /// Maps a grid NodeIndex to its trail node, so a cell the agent enters again reuses the
        /// existing node instead of spawning a duplicate.
        /// </summary>
        private Dictionary<int, DarkLightNodeSupport> _nodesDictionary;

        /// <summary>
        /// _root is the first trail node, _currentDarkNode is the one the agent stands on, and
        /// _newDarkNode is the one created most recently.
        /// </summary>
        private DarkLightNodeSupport _root;
        private DarkLightNodeSupport _currentDarkNode;
        private DarkLightNodeSupport _newDarkNode;

        [Space(20f)]
        [SerializeField]
        private bool _debugging;

        /// <summary>
        /// Caches components and arms the one-frame delay; the state reset for pooled reuse happens
        /// in Initialization.
        /// </summary>
        private void Awake()
        {
            DarkAgentID = GetComponent<UUID>().ID;

            _seeker = GetComponent<Seeker>();
            _visualEffects = GetComponent<DarkLightAgentVisualEffectsV2>();
            _soundEffects = GetComponent<DarkLightAgentSoundEffects>();

            _timerNotFound = 0f;
            _delayOnReload = true;
            _invincible = false;
            _agentBroughtBack = false;
        }

        /// <summary>
        /// Resets the agent for a new run. Optional arguments: a null darkLightPath makes it hunt
        /// the player, and invincible is only stored here.
        /// </summary>
        public void Initialization(DarkLightSpawnerV2 spawner, string graphName, float pauseTime,
            float movementTime, int numberNodesPerMovement, DarkLightPath darkLightPath = null, bool invincible = false)
        {
            Active = false;
            Dead = false;
            _delayOnReload = true;
            // Restricts Seeker searches to the named graph.
            _seeker.graphMask = GraphMask.FromGraphName(graphName);
            _nodesDictionary = new Dictionary<int, DarkLightNodeSupport>();

            _pathFound = false;
            _findPathCoroutine = null;
            _spawner = spawner;
            _movementPauseTime = pauseTime;
            _movementTime = movementTime;
            _numberNodesPerMovement = numberNodesPerMovement;
            _currentNodeMovementNumber = 0;
            _invincible = invincible;
            _agentBroughtBack = false;

            _movementPauseTimer = 0f;

            SetDarkLightPath(darkLightPath);

            // The old tree is killed instantly before it is dropped, so each old node still raises
            // RemoveAsDarkLightGridNode through RemoveNode.
            if (_root != null)
            {
                _root.KillChildren(true);
            }
            _root = null;
        }

        private void Update()
        {
            // Skips the first frame after Awake or Initialization.
            if (_delayOnReload)
            {
                _delayOnReload = false;
                return;
            }

            if (!Active && IsOnCamera() && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                Activate();
            }

            // Raises the death event only once, because Dead guards it.
            if (!Dead && _root != null && !_root.Alive)
            {
                GameEvents.CharacterDeathEvent.Trigger(gameObject, DarkAgentID);
                Dead = true;
            }

            // Returning to a trail node takes priority over movement; the new search waits until
            // AstarPath has no work items in progress.
            if (_agentBroughtBack)
            {
                if (!AstarPath.active.IsAnyWorkItemInProgress)
                {
                    _agentBroughtBack = false;
                    FindAstarPath();
                }
            }
            else if (_pathFound && Active && !Dead)
            {
                // A path is ready, so this frame may take a step.
                MoveDarkLightAgent();
            }
            else if ((!_pathFound && Active && !Dead) &&
                _findPathCoroutine == null && Time.time - _timerNotFound > _onNotFoundTryFindTime)
            {
                // Retries are throttled. With the default 5 s, a failed attempt at Time.time 12 is
                // not retried before 17; because _timerNotFound starts at 0, the first search also
                // waits until game time passes 5 s.
                _timerNotFound = Time.time;
                FindAstarPath();
            }

            // Debug view of the trail tree; it only draws lines in the editor.
            if (_debugging && _root != null)
            {
                DrawTree(_root, Color.yellow);
            }
        }

        /// <summary>
        /// Kills the trail instantly and clears the node references. Dead and _pathFound keep their
        /// values.
        /// </summary>
        public void ResetDarkLight()
        {
            // Stop all coroutines
            StopAllCoroutines();
            Active = false;
            if (_root != null)
            {
                _root.KillChildren(true);
            }
            _root = null;
            _currentDarkNode = null;
            _newDarkNode = null;

            // Stop sound effects
            _soundEffects.StopMoveEvent();

            _agentBroughtBack = false;
        }

        /// <summary>
        /// The trail is killed with a delay (instantly is false). The root's Alive turns false, so
        /// Update sets Dead and raises the death event on the next frame.
        /// </summary>
        public void KillDarkLight()
        {
            Active = false;
            _visualEffects.StopVisualEffects();

            _soundEffects.PlayDeathEvent();
            _soundEffects.StopMoveEvent();

            if (_root != null)
            {
                _root.KillChildren(false);
            }
        }

        public void Activate()
        {
            Active = true;
            _soundEffects.PlayMoveEvent();
        }

        /// <summary>
        /// Passes on the death duration from the visual effects, for callers that time the agent's
        /// removal.
        /// </summary>
        public float GetDeathTime()
        {
            return _visualEffects.GetDeathTime();
        }

        /// <summary>
        /// A path node's value is used when it is at least 0, and a negative value falls back to
        /// the component default. For example, pause -1 with a default of 0.5 gives 0.5. Without a
        /// path, or past its last node, all three defaults apply.
        /// </summary>
        private void UpdateMovementVariables()
        {
            if (_darkLightPath != null && _darkLightPathCurrentNode < _darkLightPath.GetNodes().Count)
            {
                if (_darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime >= 0f)
                {
                    if (_actualMovementPauseTime != _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime)
                        _actualMovementPauseTime = _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime;
                }
                else
                {
                    if (_actualMovementPauseTime != _movementPauseTime)
                        _actualMovementPauseTime = _movementPauseTime;
                }

                if (_darkLightPath.GetNodes()[_darkLightPathCurrentNode].NumberNodesPerMovement >= 0)
                {
                    if (_actualNumberNodesPerMovement != _darkLightPath.GetNodes()[_darkLightPathCurrentNode].NumberNodesPerMovement)
                        _actualNumberNodesPerMovement = _darkLightPath.GetNodes()[_darkLightPathCurrentNode].NumberNodesPerMovement;
                }
                else
                {
                    if (_actualNumberNodesPerMovement != _numberNodesPerMovement)
                        _actualNumberNodesPerMovement = _numberNodesPerMovement;
                }

                if (_darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementTime >= 0f)
                {
                    if (_actualMovementTime != _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementTime)
                        _actualMovementTime = _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementTime;
                }
                else
                {
                    if (_actualMovementTime != _movementTime)
                        _actualMovementTime = _movementTime;
                }
            }
            else
            {
                if (_actualMovementPauseTime != _movementPauseTime || _actualNumberNodesPerMovement != _numberNodesPerMovement ||
                    _actualMovementTime != _movementTime)
                {
                    _actualMovementPauseTime = _movementPauseTime;
                    _actualNumberNodesPerMovement = _numberNodesPerMovement;
                    _actualMovementTime = _movementTime;
                }
            }
        }

        private void MoveDarkLightAgent()
        {
            UpdateMovementVariables();

            // Guards the step duration, which is movement time divided by nodes per movement; a
            // zero value in either would give a zero or infinite tween.
            if (_actualMovementTime <= 0f || _actualNumberNodesPerMovement <= 0)
                return;

            _lastWaypoint = -1;

            // May advance the DarkLightPath index and start a repath; that result reaches the
            // agent only through OnPathComplete.
            CheckDarkLightPath();
            UpdatePath();

            // A new step starts only when no movement tween is running.
            if ((_movementTween == null || !_movementTween.IsActive()))
            {
                // The pause timer is reset only after a full group of steps. With 3 nodes per
                // movement, steps 1 and 2 leave it above the pause, so the next step follows at
                // once; step 3 resets it and the pause begins.
                if (_movementPauseTimer > _actualMovementPauseTime)
                {
                    _currentNodeMovementNumber++;
                    if (_currentNodeMovementNumber >= _actualNumberNodesPerMovement)
                    {
                        _movementPauseTimer = 0f;
                        _currentNodeMovementNumber = 0;
                    }
                    
                    // Each pass records the current cell in the trail, then picks and takes the
                    // next waypoint; dark-ground snaps can repeat it within the same frame.
                    do
                    {
                        ManageNode();

                        _continueFindWaypoint = true;
                        _restartMovement = false;
                        // Skips every waypoint closer than _nextWaypointDistance, stopping at the
                        // last one.
                        while (_continueFindWaypoint)
                        {
                            _distanceToWaypoint = Vector3.Distance(transform.position, _path.vectorPath[_currentWaypoint]);
                            if (_distanceToWaypoint < _nextWaypointDistance)
                            {
                                if (_currentWaypoint + 1 < _path.vectorPath.Count)
                                {
                                    _currentWaypoint++;
                                }
                                else
                                {
                                    _continueFindWaypoint = false;
                                }
                            }
                            else
                            {
                                _continueFindWaypoint = false;
                            }
                        }

                        // _path.path holds graph nodes and _path.vectorPath holds positions. A
                        // waypoint index beyond the graph nodes switches to moving directly at the
                        // destination.
                        if (_currentWaypoint < _path.path.Count)
                        {
                            if (!CheckMovementOnDarkNode(_currentWaypoint))
                            {
                                if (_path.path[_currentWaypoint].Walkable)
                                {
                                    _visualEffects.Direction = _path.vectorPath[_currentWaypoint] - transform.position;
                                    // Duration of one step: for example, 0.6 s over 3 nodes gives
                                    // 0.2 s per tween.
                                    _movementTween = transform.DOMove(_path.vectorPath[_currentWaypoint], _actualMovementTime / _actualNumberNodesPerMovement);
                                }
                            }
                            else
                            {
                                // On dark ground the agent snaps to the waypoint instead of
                                // tweening, and the loop runs again to take the following waypoint
                                // in the same frame; _lastWaypoint stops a second restart on an
                                // unchanged waypoint.
                                _visualEffects.Direction = _destination - transform.position;
                                transform.position = _path.vectorPath[_currentWaypoint];
                                if (_currentWaypoint != _lastWaypoint)
                                {
                                    _lastWaypoint = _currentWaypoint;
                                    _restartMovement = true;
                                }
                            }
                        }
                        else
                        {
                            MoveManually();
                        }

                    }
                    while (_restartMovement);
                }
                else
                {
                    _movementPauseTimer += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Casts 1 unit along the axis where the destination is farther away, and tweens onto the
        /// destination only if the first hit is the player. With dx 3 and dy 1 it casts
        /// horizontally; a tie casts vertically.
        /// </summary>
        private void MoveManually()
        {
            if (Mathf.Abs(transform.position.x - _destination.x) > Mathf.Abs(transform.position.y - _destination.y))
            {
                _raycastToPlayer = Physics2D.Raycast(transform.position, Vector3.right * Mathf.Sign(_destination.x - transform.position.x), 1f, _groundAndSevenMask);
                if (_raycastToPlayer)
                {
                    if (_raycastToPlayer.collider.gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER))
                    {
                        _movementTween = transform.DOMove(_destination, _actualMovementTime / _actualNumberNodesPerMovement);
                        _visualEffects.Direction = _destination - transform.position;
                    }
                }
            }
            else if (Mathf.Abs(transform.position.x - _destination.x) <= Mathf.Abs(transform.position.y - _destination.y))
            {
                _raycastToPlayer = Physics2D.Raycast(transform.position, Vector3.up * Mathf.Sign(_destination.y - transform.position.y), 1f, _groundAndSevenMask);
                if (_raycastToPlayer)
                {
                    if (_raycastToPlayer.collider.gameObject.layer.Equals(GameLayersAndTags.L_PLAYABLE_CHARACTER))
                    {
                        _movementTween = transform.DOMove(_destination, _actualMovementTime / _actualNumberNodesPerMovement);
                        _visualEffects.Direction = _destination - transform.position;
                    }
                }
            }
        }

        /// <summary>
        /// Every _pathRecalculationTime seconds it retargets and requests a new path without
        /// waiting; OnPathComplete also resets this timer when a path arrives.
        /// </summary>
        private void UpdatePath()
        {
            if (_pathRecalculationTimer > _pathRecalculationTime)
            {
                SetTargetDestination();
                _seeker.StartPath(transform.position, _destination);
                _pathRecalculationTimer = 0f;
            }
            else
            {
                _pathRecalculationTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Returns true (snap instead of tween) only for a dark-ground node that is the last one,
        /// or that is followed by dark ground, or when the agent is farther from the next waypoint
        /// than this waypoint is; any other tag returns false.
        /// </summary>
        private bool CheckMovementOnDarkNode(int index)
        {
            if (_path.path[index].Tag != GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
                return false;

            if (index >= _path.vectorPath.Count - 1)
                return true;

            if (index >= _path.path.Count - 1)
                return true;

            if (_path.path[index + 1].Tag == GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
                return true;

            if (Vector2.Distance(_path.vectorPath[index + 1], transform.position) >
                Vector2.Distance(_path.vectorPath[index + 1], _path.vectorPath[index]))
                return true;

            return false;
        }

        /// <summary>
        /// Looks up the grid cell nearest to the agent: an unseen cell gets a new trail node, and a
        /// known one becomes the current node again.
        /// </summary>
        private void ManageNode()
        {
            if (!_nodesDictionary.ContainsKey(AstarPath.active.GetNearest(transform.position).node.NodeIndex))
            {
                TryAddDarkLightNode((GridNode)AstarPath.active.GetNearest(transform.position).node);
            }
            else
            {
                _nodesDictionary.TryGetValue(AstarPath.active.GetNearest(transform.position).node.NodeIndex, out _currentDarkNode);
            }
        }

        /// <summary>
        /// Grows the tree only from a living current node (or from none), so no branch continues
        /// from a cut node; listeners are told the cell now belongs to the trail.
        /// </summary>
        private void TryAddDarkLightNode(GridNode node)
        {
            if ((_currentDarkNode == null) || (_currentDarkNode.Alive))
            {
                SpawnNewNode(node);

                GameEvents.SetAsDarkLightGridNode.Trigger(_newDarkNode);
            }
        }

        /// <summary>
        /// The first node becomes the root, later ones become children of the current node, and the
        /// new node then becomes current. ManageNode's ContainsKey check keeps Dictionary.Add from
        /// getting a duplicate key.
        /// </summary>
        private void SpawnNewNode(GridNode node)
        {
            _newDarkNode = new DarkLightNodeSupport(node, _currentDarkNode, this);
            if (node != null)
            {
                _nodesDictionary.Add(node.NodeIndex, _newDarkNode);
            }

            if (_root == null)
            {
                _root = _newDarkNode;
            }
            else if (_currentDarkNode != null)
            {
                _currentDarkNode.AddChild(_newDarkNode);
            }

            _currentDarkNode = _newDarkNode;
        }

        /// <summary>
        /// Moves on by at most one path node per call, once the agent is within 0.75 of it.
        /// </summary>
        private void CheckDarkLightPath()
        {
            if (_darkLightPath != null && _darkLightPathCurrentNode < _darkLightPath.GetNodes().Count &&
                Vector2.Distance(_darkLightPath.GetNodes()[_darkLightPathCurrentNode].Position.position, transform.position) < _MIN_DISTANCE_DESTINATION)
            {
                _darkLightPathCurrentNode++;
            }
        }

        /// <summary>
        /// Called after part of the trail dies. It climbs to the nearest living ancestor, or stops
        /// at the root, stops the tween and any pending search, teleports there and flags a new
        /// search for Update.
        /// </summary>
        public void CheckNodeAlive()
        {
            if (_currentDarkNode != null && Active && !Dead)
            {
                while (!_currentDarkNode.Alive && _currentDarkNode.FatherNode != null)
                {
                    _currentDarkNode = _currentDarkNode.FatherNode;
                }

                if (_movementTween != null)
                    _movementTween.Kill();

                if (!_pathFound)
                {
                    if (_findPathCoroutine != null)
                    {
                        StopCoroutine(_findPathCoroutine);
                    }
                    _findPathCoroutine = null;
                    _seeker.CancelCurrentPathRequest();
                }

                _agentBroughtBack = true;

                _soundEffects.PlayDeathEvent();

                transform.position = (Vector3)_currentDarkNode.GridNode.position;
            }
        }

        /// <summary>
        /// Notifies listeners and frees the cell, so the agent can claim it again later.
        /// </summary>
        public void RemoveNode(DarkLightNodeSupport darkLightNode, bool instantly)
        {
            GameEvents.RemoveAsDarkLightGridNode.Trigger(darkLightNode, instantly);

            _nodesDictionary.Remove(darkLightNode.GridNode.NodeIndex);
        }

        /// <summary>
        /// Clearing _pathFound makes Update stop moving until the search ends.
        /// </summary>
        private void FindAstarPath(float delay = 0f) //A* Pathfinding
        {
            _pathFound = false;
            _findPathCoroutine = StartCoroutine(FindAstarPathAsync(delay));
        }

        /// <summary>
        /// Clears the old path, waits the delay, sets the target and subscribes the callback once:
        /// removing it first avoids a double subscription. It then polls the Seeker every end of
        /// frame; _pathFound ends true only if OnPathComplete stored a path.
        /// </summary>
        private IEnumerator FindAstarPathAsync(float delay)
        {
            _path = null;

            yield return new WaitForSeconds(delay);
            SetTargetDestination();
            
            if (_seeker != null)
            {
                _seeker.pathCallback -= OnPathComplete;
            }
            _seeker.pathCallback += OnPathComplete;

            _seeker.StartPath(transform.position, _destination);

            while (!_seeker.IsDone())
            {
                yield return _waitTheEndOfFrame;
            }

            _pathFound = _path != null;
            _findPathCoroutine = null;

            yield return null;
        }

        /// <summary>
        /// A failed search leaves _path as it was, so the first search with an error leaves it
        /// null.
        /// </summary>
        private void OnPathComplete(Path p)
        {
            if (!p.error)
            {
                _path = p;
                _currentWaypoint = 0;
                _pathRecalculationTimer = 0f;
            }
        }

        /// <summary>
        /// When hunting, it aims halfway between the player collider's centre and its top, with z
        /// at 0; for example, centre y 1 and max y 2 give y 1.5. On a path it aims at the current
        /// node. Exactly one past the last node, if the path allows hunting, it drops the path and
        /// retargets the player; otherwise _destination is left unchanged.
        /// </summary>
        private void SetTargetDestination() // Hunt target - destination
        {
            if (_darkLightPath == null)
            {
                _destination = new Vector3(LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.center.x,
                     (LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.center.y +
                    LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.max.y) / 2, 0f);
            }
            else
            {
                if (_darkLightPathCurrentNode < _darkLightPath.GetNodes().Count)
                {
                    _destination = _darkLightPath.GetNodes()[_darkLightPathCurrentNode].Position.position;
                }
                else
                {
                    if ((_darkLightPathCurrentNode == _darkLightPath.GetNodes().Count) && (_darkLightPath.CanHuntAtTheEnd()))
                    {
                        SetDarkLightPath(null);
                        SetTargetDestination();
                    }
                }
            }
        }

        /// <summary>
        /// The default test checks that the pivot's viewport coordinates lie in [0,1]; the bounds
        /// variant tests _boundsCollider against the stored camera frustum planes.
        /// </summary>
        private bool IsOnCamera(bool withBounds = false)
        {
            if (withBounds)
            {
                return GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _boundsCollider.bounds);
            }
            else
            {
                var viewportPos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);

                return viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f;
            }
        }

        public DarkLightNodeSupport GetCurrentNode()
        {
            return _currentDarkNode;
        }

        public DarkLightNodeSupport GetRootNode()
        {
            return _root;
        }

        /// <summary>
        /// Also restarts the node index at the first node.
        /// </summary>
        public void SetDarkLightPath(DarkLightPath path)
        {
            _darkLightPath = path;
            _darkLightPathCurrentNode = 0;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.25f);
        }

        /// <summary>
        /// Recursive debug drawing of each edge to the parent. The first child keeps its parent's
        /// colour, the next six get fixed colours by index, and any further child is cyan.
        /// </summary>
        private void DrawTree(DarkLightNodeSupport currentNode, Color branchColor)
        {
            if (currentNode.FatherNode != null)
            {
                Debug.DrawLine((Vector3)currentNode.GridNode.position, (Vector3)currentNode.FatherNode.GridNode.position, branchColor);
            }

            for (int a = 0; a < currentNode.ChildrenNodes.Count; a++)
            {
                if (a == 0)
                {
                    DrawTree(currentNode.ChildrenNodes[a], branchColor);
                }
                else if (a == 1)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.red);
                }
                else if (a == 2)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.green);
                }
                else if (a == 3)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.blue);
                }
                else if (a == 4)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.magenta);
                }
                else if (a == 5)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.grey);
                }
                else if (a == 6)
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.white);
                }
                else
                {
                    DrawTree(currentNode.ChildrenNodes[a], Color.cyan);
                }
            }
        }
    }
}
