/*
 * Drives one dark-light agent over an A* grid graph, using a Seeker to head for the player or for
 * the nodes of an assigned DarkLightPath, and leaves a tree of DarkLightNode objects behind it as
 * it enters new grid cells. Awake caches components and the FMOD loop, Initialization sets the
 * agent up and spawns the root node, and Update does the per-frame work. Each frame Update updates
 * the sound, activates the agent once it is on camera, reports death when the root stops living,
 * then moves along the path, waits after a bring-back, or retries a failed search.
 * _nodesDictionary maps grid node indices to tree nodes; RemoveNode and CheckNodeAlive let outside
 * code keep it and the agent's position in step with dying nodes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(DarkLightAgentVisualEffects))]
    [RequireComponent(typeof(UUID))]
    public class DarkLightAgent : MonoBehaviour
    {
        /// <summary>
        /// Set by Activate and cleared by Initialization, ResetDarkLight and KillDarkLight; Update
        /// only moves or searches while it is true.
        /// </summary>
        [HideInInspector] public bool Active = false;
        /// <summary>
        /// Becomes true once, in Update, when the root node stops being alive; Initialization
        /// clears it.
        /// </summary>
        public bool Dead { get; private set; }
        public string DarkAgentID { get; private set; }

        /// <summary>
        /// Update compares this with Time.time minus the last attempt, so with 5 s a failed search
        /// is retried no sooner than 5 s later.
        /// </summary>
        [SerializeField, Min(0), Tooltip("When a valid path is not found, the agent try to find a new path after this number of seconds.")] 
        private float _onNotFoundTryFindTime = 5.0f;
        /// <summary>
        /// Awake sets the counter to minus this value, so with 8 the first eight spawned nodes get
        /// no effects and the ninth gets them.
        /// </summary>
        [SerializeField, Min(0), Tooltip("The number of nodes that will not have effects at the start of the agent.")]
        private int _startNodeNoEffects = 8;    
        /// <summary>
        /// The counter wraps to 0 when it reaches this value, and only a node spawned at 0 gets
        /// effects; with 3 the pattern is effects, none, none, repeating.
        /// </summary>
        [SerializeField, Min(0), Tooltip("Number of nodes with no effects after a node with effects.")]
        private int _nodeNoEffects = 3;        
        [SerializeField]
        private LayerMask _obstacleLayers;

        [FMODUnity.EventRef]
        public string _darkLightSound = "";
        private FMOD.Studio.EventInstance _darkLightSoundInstance;
        /// <summary>
        /// Looked up by name in Awake; Update sets it to 0 while _boundsCollider is inside the
        /// camera frustum and to 1 otherwise.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _darkLightOnScreenAttenuation;

        private DarkLightAgentVisualEffects _visualEffects;
        private int _nodeNoEffectsCounter;
        private float _timerNotFound;
        private bool _invincible;
        
        private DarkLightSpawner _spawner;

        /// <summary>
        /// Its bounds are used only for the frustum test that drives sound attenuation, not for
        /// activation.
        /// </summary>
        [SerializeField] private Collider2D _boundsCollider;

        /// <summary>
        /// True only after FindAstarPathAsync ends with a non-null path; FindAstarPath clears it,
        /// which stops movement until the search ends.
        /// </summary>
        private bool _pathFound;
        /// <summary>
        /// Makes Update skip exactly one frame after Awake or Initialization.
        /// </summary>
        private bool _delayOnReload;
        private Vector3 _destination;

        private Seeker _seeker;
        private Path _path;
        /// <summary>
        /// A waypoint within this radius counts as reached; it is also the divisor of the slowdown
        /// near the end of the path.
        /// </summary>
        private float _nextWaypointDistance = 0.5f;
        private bool _reachedEndOfPath;
        private int _currentWaypoint;
        /// <summary>
        /// Null when no search is running; Update starts a retry only while it is null.
        /// </summary>
        private Coroutine _findPathCoroutine;
        /// <summary>
        /// Reset to -1 each frame so a snap onto a dark-ground waypoint restarts the movement loop
        /// once per waypoint, not forever.
        /// </summary>
        private int _lastWaypoint;
        private DarkLightPath _darkLightPath;
        private int _darkLightPathCurrentNode;
        private float _distanceToWaypoint;
        private float _speedFactor;
        private Vector3 _direction;
        private Vector3 _velocity;
        /// <summary>
        /// Set when the agent snaps onto a new dark-ground waypoint, which repeats the movement
        /// loop in the same frame.
        /// </summary>
        private bool _restartMovement;
        private bool _continueFindWaypoint;
        private RaycastHit2D _rayToDestination;
        /// <summary>
        /// Distance at which a DarkLightPath node counts as reached and below which MoveManually
        /// stops.
        /// </summary>
        private const float _MIN_DISTANCE_DESTINATION = 0.75f;

        [SerializeField, Min(0), Tooltip("The velocity factor of the darklight.")] private float _speed = 1.0f;
        [SerializeField, Min(0)] private float _sinusoidalSpeedSpread = 0.5f;
        [SerializeField, Min(0)] private float _sinusoidalSpeedCycleTime = 3.0f;
        private float _sinusoidalSpeedPhase;
        [SerializeField] private float _pathRecalculationTime = 0.5f;
        /// <summary>
        /// Set by CheckNodeAlive; while true Update does not move the agent, and it clears once A*
        /// has no work item in progress.
        /// </summary>
        private bool _agentBroughtBack = false;
        private int _numberLoops;
        private float _pathRecalculationTimer;
        /// <summary>
        /// Keyed by GridNode.NodeIndex, so each grid cell holds at most one tree node.
        /// </summary>
        private Dictionary<int, DarkLightNode> _nodesDictionary;
        /// <summary>
        /// First node spawned after Initialization; its Alive state decides whether the agent is
        /// dead.
        /// </summary>
        private DarkLightNode _root;
        private DarkLightNode _currentDarkNode;
        private DarkLightNode _newDarkNode;
        /// <summary>
        /// The node spawned before _newDarkNode; SetTrailsVisualEffects uses it to tell a continued
        /// branch from a new one.
        /// </summary>
        private DarkLightNode _lastNewDarkNode;

        [SerializeField, Min(0)] private float _frequencyWave = 15.0f;
        [SerializeField, Min(0)] private float _heightWave = 1.0f;
        /// <summary>
        /// Angle in degrees, advanced by _frequencyWave per spawned node and wrapped below 360.
        /// </summary>
        private float _angleTentacleWave;
        [Space(20f)]

        [SerializeField] private int _delayTrailInNode = 12;

        [Space(20f)]

        [SerializeField] private bool _debugging = false;

        /// <summary>
        /// Cached so the path-wait loop does not allocate a new instruction each frame.
        /// </summary>
        private WaitForEndOfFrame _waitTheEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Needs the UUID, Seeker and DarkLightAgentVisualEffects components on the same object;
        /// Initialization relies on the Seeker and effects cached here.
        /// </summary>
        private void Awake()
        {
            DarkAgentID = GetComponent<UUID>().ID;
            _seeker = GetComponent<Seeker>();
            _visualEffects = GetComponent<DarkLightAgentVisualEffects>();
            _timerNotFound = 0.0f;
            _nodeNoEffectsCounter = -_startNodeNoEffects;
            _delayOnReload = true;

            _darkLightSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_darkLightSound);
            _darkLightSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));

            FMOD.Studio.EventDescription eventDescription;
            FMOD.Studio.PARAMETER_DESCRIPTION paramDesc;
            _darkLightSoundInstance.getDescription(out eventDescription);
            eventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_DISTANCE_ATTENUATION_ACTIVE, out paramDesc);
            _darkLightOnScreenAttenuation = paramDesc.id;

            // Integer overload, so each agent's speed wave is offset by a whole number of seconds
            // from 0 to 99.
            _sinusoidalSpeedPhase = Random.Range(0, 100);

            _invincible = false;

            _agentBroughtBack = false;
        }

        /// <summary>
        /// Puts the agent back into its starting state with new movement settings. A null
        /// darkLightPath makes it chase the player. The previous tree is killed and a new root is
        /// spawned at the agent's position. The node-effects counter is not reset here, only in
        /// Awake.
        /// </summary>
        public void Initialization(DarkLightSpawner spawner, string graphName, float speed, float sinusoidalSpeedSpread, float sinusoidalSpeedCycleTime, DarkLightPath darkLightPath = null, bool invincible = false)
        {            
            Active = false;
            Dead = false;
            _delayOnReload = true;
            // Restricts every later Seeker search to the named graph.
            _seeker.graphMask = GraphMask.FromGraphName(graphName);
            _nodesDictionary = new Dictionary<int, DarkLightNode>();
            _pathFound = false;
            _findPathCoroutine = null;
            _spawner = spawner;

            _angleTentacleWave = 0.0f;

            _speed = speed;
            _sinusoidalSpeedSpread = sinusoidalSpeedSpread;
            _sinusoidalSpeedCycleTime = sinusoidalSpeedCycleTime;
            _invincible = invincible;

            _agentBroughtBack = false;

            SetDarkLightPath(darkLightPath);

            if (_root != null)
            {
                _root.KillChildren(true);
            }
            _root = null;
            // With _root cleared this node becomes the root; a null grid node keeps it out of
            // _nodesDictionary, so the first cell the agent enters still gets its own node.
            SpawnNewNode(null);

            _visualEffects.FirstEffectActiavtion();
        }

        private void Update()
        {
            if (_delayOnReload)
            {          
                _delayOnReload = false;
                return;
            }

            _darkLightSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            // Uses the collider bounds against the frustum planes, so the sound counts as on
            // screen as soon as any part of the agent is visible.
            if (IsOnCamera(true)) 
            {
                _darkLightSoundInstance.setParameterByID(_darkLightOnScreenAttenuation, 0, false);
            }
            else
            {
                _darkLightSoundInstance.setParameterByID(_darkLightOnScreenAttenuation, 1, false);
            }

            // Activation uses the viewport test on the agent's centre point and only happens in
            // the Play state.
            if (!Active && IsOnCamera() && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                Activate();
            }

            if (!Dead && _root != null && !_root.Alive)
            {
                GameEvents.CharacterDeathEvent.Trigger(gameObject, DarkAgentID);
                Dead = true;
            }

            // A bring-back blocks both movement and retries until the graph has no work in
            // progress.
            if(_agentBroughtBack)
            {  
                if(!AstarPath.active.IsAnyWorkItemInProgress)
                {
                    _agentBroughtBack = false;      
                }
            }
            else if (_pathFound && Active && !Dead)
            {
                MoveDarkLightAgent();
            } 
            else if (!_pathFound && Active && !Dead && _findPathCoroutine == null && Time.time - _timerNotFound > _onNotFoundTryFindTime)
            {
                _timerNotFound = Time.time;
                FindAstarPath();
            }

            if (_debugging)
            {
                DrawTree(_root, Color.yellow);
            }
        }

        /// <summary>
        /// Stops all coroutines, including a running path search, clears the tree and node
        /// references and fades the loop sound; the object must be initialised again before reuse.
        /// </summary>
        public void ResetDarkLight()
        {
            StopAllCoroutines();

            Active = false;
            if (_root != null)
            {
                _root.KillChildren(true);
            }
            _root = null;
            _currentDarkNode = null;
            _newDarkNode = null;
            _lastNewDarkNode = null;

            _darkLightSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            _visualEffects.ResetTailTrails();
            _agentBroughtBack = false;
        }

        /// <summary>
        /// Stops effects and kills the tree's nodes with false, unlike the true passed by
        /// Initialization and ResetDarkLight; _root is kept, so Update can still see it die.
        /// </summary>
        public void KillDarkLight()
        {
            Active = false;
            _visualEffects.StopVisualEffects();
            _visualEffects.ResetTailTrails();
            if (_root != null)
            {
                _root.KillChildren(false);
            }
        }

        public void Activate()
        {
            Active = true;
            _darkLightSoundInstance.start();
        }

        /// <summary>
        /// Runs once per frame while a path exists. It first advances the DarkLightPath node and
        /// may request a new path, then moves the agent one step. The loop repeats only when the
        /// agent snaps onto a dark-ground waypoint it had not reached this frame.
        /// </summary>
        private void MoveDarkLightAgent()
        {
            _lastWaypoint = -1;
            CheckDarkLightPath();
            UpdatePath();
            _numberLoops = 0;

            do
            {
                if (_numberLoops > 0 )
                {
                    // On repeated passes the counter is forced to 0, so a node spawned by that
                    // pass gets effects.
                    _nodeNoEffectsCounter = 0;
                }
                
                // Registers or spawns the tree node for the cell under the agent before it moves,
                // so every cell the agent passes through gets one.
                ManageNode();
                _numberLoops++;
                _reachedEndOfPath = false;
                _continueFindWaypoint = true;
                _restartMovement = false;
                // Skips every waypoint already inside _nextWaypointDistance; at the last waypoint
                // it stops and marks the end of the path.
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
                            _reachedEndOfPath = true;
                            _continueFindWaypoint = false;
                        }
                    }
                    else
                    {
                        _continueFindWaypoint = false;
                    }
                }

                // Slows the agent near the end: 0.125 units left gives sqrt(0.125 / 0.5) = 0.5 of
                // full speed.
                _speedFactor = _reachedEndOfPath ? Mathf.Sqrt(_distanceToWaypoint / _nextWaypointDistance) : 1;
                _direction = (_path.vectorPath[_currentWaypoint] - transform.position).normalized;

                // A path node with a pause value of 0 or more replaces the end slowdown as the
                // speed multiplier, so 0 holds the agent still.
                if (_darkLightPath != null && _darkLightPathCurrentNode < _darkLightPath.GetNodes().Count && _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime >= 0)
                {
                    _velocity = _direction * SetSinusoidalSpeed() * _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime;
                }
                else
                {
                    _velocity = _direction * SetSinusoidalSpeed() * _speedFactor;
                }

                // vectorPath can hold more points than path has nodes; waypoints past the node
                // list fall to straight-line movement.
                if (_currentWaypoint < _path.path.Count)
                {
                    // On ordinary ground the agent steps toward the waypoint, but only if that
                    // node is walkable.
                    if (!CheckMovementOnDarkNode(_currentWaypoint))
                    {
                        if (_path.path[_currentWaypoint].Walkable)
                        {
                            transform.position += _velocity * Time.deltaTime;
                            _visualEffects.SetTentacleDirection(_direction.normalized);
                            if (!_visualEffects.TipShowed)
                            {
                                _visualEffects.ShowAgentTip();
                            }
                        }
                    }
                    else
                    {
                        // On dark ground the agent jumps onto the waypoint instead of moving
                        // smoothly, and hides its tip while it does.
                        transform.position = _path.vectorPath[_currentWaypoint];
                        if (_visualEffects.TipShowed)
                        {
                            _visualEffects.HideAgentTip();
                        }
                        if (_currentWaypoint != _lastWaypoint)
                        {
                            _lastWaypoint = _currentWaypoint;
                            _restartMovement = true;
                        }
                    }
                }
                else
                {
                    // Past the node list the agent moves straight at the destination; the tip is
                    // hidden only when it could not move.
                    if (!MoveManually() && _visualEffects.TipShowed)
                    {
                        _visualEffects.HideAgentTip();
                    }
                }
            } while (_restartMovement);
        }

        /// <summary>
        /// Counts frame time and, once it exceeds _pathRecalculationTime, re-targets and starts a
        /// new search. The result reaches _path through OnPathComplete, which was subscribed by the
        /// first FindAstarPathAsync.
        /// </summary>
        private void UpdatePath()
        {
            if (_pathRecalculationTimer > _pathRecalculationTime)
            {
                SetTargetDestination();
                _seeker.StartPath(transform.position, _destination);
                _pathRecalculationTimer = 0;
            }
            else
            {
                _pathRecalculationTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Decides whether the agent should snap onto waypoint index. This happens when that
        /// waypoint is on dark-light ground and it is the last waypoint or node, the next node is
        /// also dark ground, or the agent is farther from the next waypoint than this waypoint is.
        /// For example, with the next waypoint 1 unit past this one and the agent 1.2 units from
        /// it, the agent snaps back.
        /// </summary>
        private bool CheckMovementOnDarkNode(int index)
        {
            if (_path.path[index].Tag != GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
            {
                return false;
            }
            else if (index >= _path.vectorPath.Count - 1)
            {
                return true;
            }
            else if (index >= _path.path.Count - 1)
            {
                return true;
            }
            else if (_path.path[index + 1].Tag == GameLayersAndTags.AS_T_DARK_LIGHT_GROUND)
            {
                return true;
            }
            else if (Vector2.Distance(_path.vectorPath[index + 1], transform.position) > Vector2.Distance(_path.vectorPath[index + 1], _path.vectorPath[index]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves straight toward _destination and returns true if it moved. It does not move when
        /// within 0.75 units or when the 1.5-unit ray hits an obstacle closer than the destination.
        /// It uses the base _speed without the sine wave, and the _speedFactor from the last path
        /// step.
        /// </summary>
        private bool MoveManually()
        {
            _direction = _destination - transform.position;
            _rayToDestination = Physics2D.Raycast(transform.position, _direction, 1.5f, _obstacleLayers);

            if(_direction.magnitude > _MIN_DISTANCE_DESTINATION && (_rayToDestination == false || _rayToDestination.distance >= _direction.magnitude))
            {     
                if (_darkLightPath != null && _darkLightPathCurrentNode < _darkLightPath.GetNodes().Count && _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime >= 0)
                {
                    _velocity = (_destination - transform.position).normalized * _speed * _darkLightPath.GetNodes()[_darkLightPathCurrentNode].AgentMovementPauseTime;
                }
                else
                {
                    _velocity = (_destination - transform.position).normalized * _speed * _speedFactor;
                }

                // Snaps onto the destination when this frame's step would overshoot it.
                if (_velocity.magnitude * Time.deltaTime > _direction.magnitude)
                {
                    transform.position = _destination;
                }
                else
                {
                    transform.position += _velocity * Time.deltaTime;
                    if (!_visualEffects.TipShowed)
                    {
                        _visualEffects.ShowAgentTip();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the grid node nearest the agent; an unseen cell may get a new tree node, and a
        /// known cell makes its node the current one. The cast assumes the nearest node is a
        /// GridNode.
        /// </summary>
        private void ManageNode()
        {
            if (!_nodesDictionary.ContainsKey(AstarPath.active.GetNearest(transform.position).node.NodeIndex))
            {
                TryAddDarkLightNode((GridNode) AstarPath.active.GetNearest(transform.position).node);
            }
            else
            {
                _nodesDictionary.TryGetValue(AstarPath.active.GetNearest(transform.position).node.NodeIndex, out _currentDarkNode);
            }
        }

        /// <summary>
        /// No node is spawned while the current node is dead, so the tree never grows from a dead
        /// branch.
        /// </summary>
        private void TryAddDarkLightNode(GridNode node)
        {
            if (_currentDarkNode == null || _currentDarkNode.Alive)
            {
                SpawnNewNode(node);
            }
        }

        /// <summary>
        /// Gets a node from the spawner at the agent's position, links it under the current node
        /// (or makes it the root), and starts it with its shifted position and effects flag. It
        /// then makes the new node the current one, advances the effects counter and updates the
        /// trails. Dictionary.Add relies on ManageNode having checked that the index is new.
        /// </summary>
        private void SpawnNewNode(GridNode node)
        {
            _newDarkNode = _spawner.RequestDarkLightNode(_spawner.transform, transform.position);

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
           
            _newDarkNode.StartToLive(node, _currentDarkNode, _spawner, this, CalculateSinPosition(), _nodeNoEffectsCounter == 0, _invincible);
            _currentDarkNode = _newDarkNode;
            _nodeNoEffectsCounter++;

            if (_nodeNoEffectsCounter == _nodeNoEffects)
            {
                _nodeNoEffectsCounter = 0;
            }

            SetTrailsVisualEffects();
        }

        /// <summary>
        /// If the new node continues the branch grown last time, it adds a trail point from the
        /// ancestor _delayTrailInNode steps above the current node's father. With 12, that is the
        /// node 13 generations back, and nothing is added while the branch is shorter. Otherwise it
        /// starts a new trail branch.
        /// </summary>
        private void SetTrailsVisualEffects()
        {
            if (_newDarkNode.FatherNode != null && _newDarkNode.FatherNode.Equals(_lastNewDarkNode))
            {
                DarkLightNode trailNode = _currentDarkNode.FatherNode;
                int delayTrailInNode = 0;
                while (delayTrailInNode < _delayTrailInNode && trailNode != null)
                {
                    trailNode = trailNode.FatherNode;
                    delayTrailInNode++;
                }

                if (trailNode != null)
                {
                    _visualEffects.AddTrailTailsPosition(trailNode.OriginalPosition, trailNode.ShiftedPosition);
                }
            }
            else
            {
                _visualEffects.CreateTrailNewBranch(this, _delayTrailInNode);
            }

            _lastNewDarkNode = _newDarkNode;

            if (!_visualEffects.TipShowed)
            {
                _visualEffects.ShowAgentTip();
            }
        }

        /// <summary>
        /// Offsets the new node sideways from the line running from the current node to the agent,
        /// by sin(angle) × _heightWave. At 90 degrees the offset is the full height; with 15
        /// degrees per node the wave repeats every 24 nodes. The root, or an agent sitting on its
        /// current node, gets no offset.
        /// </summary>
        private Vector2 CalculateSinPosition()
        {
            Vector2 shift = Vector2.zero;

            if (_currentDarkNode != null)
            {
                shift = (Vector2) transform.position - (Vector2) _currentDarkNode.transform.position;
                shift = Vector2.Perpendicular(shift).normalized;
                shift = shift * Mathf.Sin(_angleTentacleWave * Mathf.Deg2Rad) * _heightWave;

                _angleTentacleWave += _frequencyWave;
                if (_angleTentacleWave > 360)
                {
                    _angleTentacleWave -= 360;
                }
            }

            return (Vector2) transform.position + shift;
        }

        /// <summary>
        /// Advances at most one path node per frame, and only when the agent is within 0.75 units
        /// of it.
        /// </summary>
        private void CheckDarkLightPath()
        {
            if (_darkLightPath != null && _darkLightPathCurrentNode < _darkLightPath.GetNodes().Count
                && Vector2.Distance(_darkLightPath.GetNodes()[_darkLightPathCurrentNode].Position.position, transform.position) < _MIN_DISTANCE_DESTINATION)
            {
                _darkLightPathCurrentNode++;
            }
        }

        /// <summary>
        /// With speed 1, spread 0.5 and a 3 s cycle, the speed swings between 0.5 and 1.5 and back
        /// every 3 seconds.
        /// </summary>
        private float SetSinusoidalSpeed()
        {
            if (_sinusoidalSpeedSpread > 0.0f)
            {
                return _speed + Mathf.Sin((Time.time + _sinusoidalSpeedPhase) / _sinusoidalSpeedCycleTime * 2.0f * Mathf.PI) * _sinusoidalSpeedSpread;
            }
            else
            {
                return _speed;
            }
        }

        /// <summary>
        /// Moves the agent back to the nearest living ancestor of its current node, or to the
        /// topmost node if none is alive. It restarts the search if a path had been found, resumes
        /// trails from there and blocks movement until A* is idle.
        /// </summary>
        public void CheckNodeAlive()
        {
            if (_currentDarkNode != null)
            {
                while (!_currentDarkNode.Alive && _currentDarkNode.FatherNode != null)
                {
                    _currentDarkNode = _currentDarkNode.FatherNode;
                }

                transform.position = _currentDarkNode.transform.position;

                if (_pathFound)
                {
                    FindAstarPath();
                }
                SetTrailsVisualEffects();
                _agentBroughtBack = true;
            }
        }

        /// <summary>
        /// Frees the grid cell, so the next ManageNode there spawns a fresh node.
        /// </summary>
        public void RemoveNode(GridNode gridNode)
        {
            _nodesDictionary.Remove(gridNode.NodeIndex);
        }

        /// <summary>
        /// Clearing _pathFound first stops MoveDarkLightAgent from reading _path while it is null
        /// during the search.
        /// </summary>
        private void FindAstarPath(float delay = 0f)
        {
            _pathFound = false;
            _findPathCoroutine = StartCoroutine(FindAstarPathAsync(delay));
        }

        /// <summary>
        /// Clears _path, waits, then starts one Seeker search and polls once per frame until it
        /// ends. _pathFound depends only on whether OnPathComplete stored a path.
        /// </summary>
        private IEnumerator FindAstarPathAsync(float delay)
        {
            _path = null;

            yield return new WaitForSeconds(delay);

            SetTargetDestination();
            if (_seeker != null)
            {
                // Unsubscribing before subscribing keeps one callback however many searches run.
                _seeker.pathCallback -= OnPathComplete;
            }
            _seeker.pathCallback += OnPathComplete;
            _seeker.StartPath(transform.position, _destination);

            while (!_seeker.IsDone())
            {
                yield return _waitTheEndOfFrame;
            }

            _pathFound = (_path != null);
            _findPathCoroutine = null;
            yield return null;
        }

        /// <summary>
        /// Failed paths are ignored: during a first search the agent stays pathless and Update
        /// retries later, while during a recalculation the old path is kept.
        /// </summary>
        private void OnPathComplete(Path p)
        {
            if (!p.error)
            {
                _path = p;
                _currentWaypoint = 0;
                _pathRecalculationTimer = 0;
            }
        }

        /// <summary>
        /// Without a DarkLightPath it targets the player: x at the collider's centre, y halfway
        /// between centre and top, so centre y 2 and top 3 give 2.5. With a path it targets the
        /// current path node. Once the nodes run out, a path that allows hunting is dropped and the
        /// player becomes the target; otherwise the destination stays as it was and the tip is
        /// hidden.
        /// </summary>
        private void SetTargetDestination()
        {
            if (_darkLightPath == null)
            {
                _destination = new Vector3(
                    LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.center.x, 
                    (LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.center.y +
                    LevelManager.Instance.PlayerInstance.GetComponent<Character>().GetCharacterCollider().bounds.max.y)/2, 
                    0
                    );
            }
            else if (_darkLightPathCurrentNode < _darkLightPath.GetNodes().Count)
            {
                _destination = _darkLightPath.GetNodes()[_darkLightPathCurrentNode].Position.position;
            }
            else if(_darkLightPathCurrentNode == _darkLightPath.GetNodes().Count && _darkLightPath.CanHuntAtTheEnd())
            {
                SetDarkLightPath(null);
                SetTargetDestination();
            }
            else if (_visualEffects.TipShowed)
            {
                _visualEffects.HideAgentTip();
            }
        }

        /// <summary>
        /// With bounds it tests the collider against the stored frustum planes; without, it checks
        /// that the centre point falls in the 0..1 viewport square.
        /// </summary>
        private bool IsOnCamera(bool withBounds = false)
        {
            if (withBounds)
            {
                return GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _boundsCollider.bounds);
            }
            else
            {
                Vector2 screenPoint = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
                return screenPoint.x >= 0f && screenPoint.x <= 1f && screenPoint.y >= 0f && screenPoint.y <= 1f;
            }
        }

        public DarkLightNode GetCurrentNode()
        {
            return _currentDarkNode;
        }

        public DarkLightNode GetRootNode()
        {
            return _root;
        }

        public ParticleSystemForceField GetParticleSystemForceFieldDeath()
        {
            return _visualEffects.GetParticleSystemForceField();
        }

        public void FlashOnCut()
        {
            _visualEffects.FlashOnCut();
            _spawner.PlayEffectsOnCut();
        }

        /// <summary>
        /// Always restarts from the path's first node; null means chase the player.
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

        private void OnDestroy()
        {
            _darkLightSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _darkLightSoundInstance.release();
        }

        /// <summary>
        /// Debug drawing: each node draws a line to its father. The first child keeps its parent's
        /// colour, and children 1 to 6 get fixed colours, with cyan for the rest.
        /// </summary>
        private void DrawTree(DarkLightNode currentNode, Color branchColor)
        {
            if (currentNode.FatherNode != null)
            {
                Debug.DrawLine(currentNode.transform.position, currentNode.FatherNode.transform.position, branchColor);
            }

            for (int i = 0; i < currentNode.ChildrenNodes.Count; i++)
            {
                if (i == 0)
                {
                    DrawTree(currentNode.ChildrenNodes[i], branchColor);
                }
                else if (i == 1)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.red);
                }
                else if (i == 2)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.green);
                }
                else if (i == 3)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.blue);
                }
                else if (i == 4)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.magenta);
                }
                else if (i == 5)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.grey);
                }
                else if (i == 6)
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.white);
                }
                else
                {
                    DrawTree(currentNode.ChildrenNodes[i], Color.cyan);
                }
            }
        }
    }
}
