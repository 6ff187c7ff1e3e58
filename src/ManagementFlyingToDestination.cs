using UnityEngine;
using Pathfinding;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Drives a drone along paths from the Seeker, slowing over the last nodes and flying straight
    /// at the destination when no ground lies between them.
    /// </summary>
    public class ManagementFlyingToDestination : ManagementAIMovementToDestination
    {

        private Path _path;

        //Update path
        private float _updatePathTimer;
        private bool _pathUpdated;

        /// <summary>
        /// The drone has reached the end of the path.
        /// </summary>
        private bool _reachedEndOfPath;

        //Waypoints
        private bool _continueFindWaypoint;
        private float _distanceToWaypoint;
        private int _currentWaypoint;

        //Ray
        private RaycastHit2D _rayToDestionation;
        private bool _firstCheckArrived;
        private float _speedFactor;
        private Vector3 _direction;
        private Vector3 _velocity;


        /// <summary>
        /// Seconds between path requests. Only counts up while a new path is not yet accepted,
        /// because OnPathComplete resets the timer.
        /// </summary>
        private const float _UPDATE_PATH_TIME = 0.2f;
        /// <summary>
        /// Compared with a squared distance, so this is a radius of 1 unit.
        /// </summary>
        private const float _NEXT_WAY_POINT_DISTANCE = 1f;
        /// <summary>
        /// Slowing starts once the path has this many nodes or fewer.
        /// </summary>
        private const int _NODE_DECELERATION = 7;
        private const float _MIN_VELOCITY = 0.25f;
        private const float _DECELERATION_FACTOR = 2f;
        private const float _MIN_DISTANCE = 1.6F;


        public ManagementFlyingToDestination(AIBrain aIBrain) : base()
        {
            _aiBrain = aIBrain;
            // Each subscription here needs the matching unsubscribe in Destroy, or the Seeker
            // keeps calling into this object.
            _aiBrain.Seeker.pathCallback += OnPathComplete;
            _updatePathTimer = 0;
            _pathUpdated = false;
            _firstCheckArrived = true;
            // An empty or null graph name keeps the default mask; Move then does nothing but
            // return true.
            if (_aiBrain.DroneGraphName != null && _aiBrain.DroneGraphName != "")
                SetNewGraph();
        }

        public override void Destroy()
        {
            _aiBrain.Seeker.pathCallback -= OnPathComplete;
        }

        /// <summary>
        /// Move the character to a certain destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <param name="characterPosition"></param>
        /// <param name="collisionInfo"></param>
        /// <param name="fast"></param>
        /// <returns>If the character haven't arrive to the destination, return true. If not, return false.</returns>
        public override bool Move(Vector2 destination, Vector2 characterPosition, CharacterPhysicsController.CollisionInfo collisionInfo, bool fast, AIOutputController controller)
        {
            // No graph name means no pathing; report "still moving" so the caller keeps calling.
            if (_aiBrain.DroneGraphName == null || _aiBrain.DroneGraphName == "") return true;
            //Change the scanning layer of the drone.
            if (_aiBrain.Seeker.graphMask.value == -1) SetNewGraph();
            //Update the path and calculated x times per second
            UpdatePath(destination, characterPosition);
            // Until the first path arrives through OnPathComplete there is nothing to follow.
            if (_path == null)
            {
                return true;
            }

            _reachedEndOfPath = false;
            _continueFindWaypoint = true; //Find current Waypoint.
            // Skips every waypoint already inside the radius in one frame, so a drone that
            // overshoots several points does not steer back to them.
            while (_continueFindWaypoint)
            {
                //Check if the drone is near the waypoint.
                _distanceToWaypoint = (characterPosition - (Vector2)_path.vectorPath[_currentWaypoint]).sqrMagnitude;
                // _distanceToWaypoint is squared; with a radius of 1 the squared and plain
                // thresholds agree.
                if (_distanceToWaypoint < _NEXT_WAY_POINT_DISTANCE)
                {
                    //Check if the waypoint is not the last one of the path.
                    if (_currentWaypoint + 1 < _path.vectorPath.Count)
                        _currentWaypoint++;
                    else
                    {
                        // The last waypoint is kept as target; the speed factor below then eases
                        // the drone into it.
                        _reachedEndOfPath = true;
                        _continueFindWaypoint = false;
                    }
                }
                else
                    _continueFindWaypoint = false;
            }

            //Calculate the speed factor depending of the distance to the waypoint.
            _speedFactor = _reachedEndOfPath ? Mathf.Sqrt(Mathf.Sqrt(_distanceToWaypoint) / _NEXT_WAY_POINT_DISTANCE) : 1f;
            //Calculate the direction and the velocity
            _direction = (_path.vectorPath[_currentWaypoint] - (Vector3)characterPosition).normalized;
            // Slow speed comes from the shared run-input minimum so drones match walkers' walking
            // speed.
            _velocity = _direction * _speedFactor * (fast ? 1 : GameConstants.MIN_RUN_INPUT);
            // Uses the total node count of the path, not what is left after _currentWaypoint.
            SetVelocity(_path.path.Count);

            // True for most of the path; the straight-flight and arrival branches below are
            // reached only once the drone is within the radius of the last waypoint.
            if (!_reachedEndOfPath)
            {

                controller.MoveInAllDirections(_velocity);

                if (!_firstCheckArrived)
                    _firstCheckArrived = true;

                return true;
            }

            else if (MoveManually(destination, characterPosition))
            {
                // Setting _direction here leaves _velocity unchanged, so the drone keeps the path
                // velocity from above.
                _direction = destination - characterPosition;
                controller.MoveInAllDirections(_velocity);

                if (!_firstCheckArrived)
                    _firstCheckArrived = true;

                return true;
            }

            //If the path has ben updated, start to calculate a new one.
            if (_pathUpdated)
            {
                ForceUpdatePathNextFrame();
                // Arrival needs two frames in a row; the first returns true and clears the flag,
                // and any moving frame sets it again.
                if (_firstCheckArrived)
                {
                    _firstCheckArrived = false;
                    return true;
                }
            }

            // True while a new path is still being computed, false when the current path is done
            // and fresh.
            return !_pathUpdated;
        }

        /// <summary>
        /// Modify the drone's speed depending on the remaining nodes.
        /// </summary>
        /// <param name="remainingNodes">The number of nodes to reach the end.</param>
        private void SetVelocity(int remainingNodes)
        {
            if (remainingNodes > _NODE_DECELERATION)
                return;

            // Example: 7 nodes give speed times 7 / 14 = 0.5; at 1 node times 1 / 14, but never
            // below 0.25.
            _velocity = _velocity.normalized * Mathf.Max(_velocity.magnitude * (remainingNodes / (_NODE_DECELERATION * _DECELERATION_FACTOR)), _MIN_VELOCITY);
        }

        /// <summary>
        /// Start a checkup if the there is no solid ground between the character and the given destination.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="characterPosition">The character current position</param>
        /// <returns>If there is no solid ground, return true. If not return false.</returns>
        private bool MoveManually(Vector2 destination, Vector2 characterPosition)
        {
            _direction = destination - characterPosition;
            // The ray reaches twice _MIN_DISTANCE (3.2); a hit farther than the destination still
            // counts as clear.
            _rayToDestionation = Physics2D.Raycast(characterPosition, _direction, _MIN_DISTANCE * 2, LayerMask.GetMask(LayerMask.LayerToName(GameLayersAndTags.L_GROUND)));
            // Within 1.6 units the drone does not fly straight, so the last stretch uses the path
            // or stops.
            if (_direction.magnitude > _MIN_DISTANCE && (!_rayToDestionation || _rayToDestionation.distance >= _direction.magnitude))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set the timer to update the position.
        /// </summary>
        private void ForceUpdatePathNextFrame()
        {
            // Any value above _UPDATE_PATH_TIME makes the next UpdatePath request a path at once.
            _updatePathTimer = 1.2f;
        }

        /// <summary>
        /// Update the current path depending on the update's timing.
        /// </summary>
        /// <param name="destination">The destination</param>
        /// <param name="characterPosition">The character's position.</param>
        private void UpdatePath(Vector2 destination, Vector2 characterPosition)
        {
            if (_updatePathTimer > _UPDATE_PATH_TIME)
            {
                _pathUpdated = false;
                // The timer is not reset here, so a path is requested every frame until a result
                // is accepted in OnPathComplete.
                _aiBrain.Seeker.StartPath(characterPosition, destination);
            }
            else
            {
                _updatePathTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Set the scanning layer of the drone.
        /// </summary>
        private void SetNewGraph()
        {
            _aiBrain.Seeker.graphMask = GraphMask.FromGraphName(_aiBrain.DroneGraphName);
        }

        /// <summary>
        /// Method to do when the path has ben created
        /// </summary>
        /// <param name="path"></param>
        void OnPathComplete(Path path)
        {
            // Failed paths are dropped; the old path stays and the timer keeps the drone asking
            // again.
            if (!path.error)
            {
                _path = path;
                // A new path always starts from its first waypoint; the loop in Move skips the
                // ones already close.
                _currentWaypoint = 0;
                _updatePathTimer = 0;
                _pathUpdated = true;
            }
        }
    }
}
