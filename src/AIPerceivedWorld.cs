/*
 * Keeps what an AI currently knows about its surroundings: the enemy it hunts and where that enemy
 * was last seen, its search direction, its path progress, and smoothed gap and obstacle readings.
 * Sensor samples come in through AddGapCheck and AddObstacleCheck. Each keeps the last three
 * samples in a queue with a count per state and publishes the most frequent state, so a single odd
 * sample does not flip the result. Both windows are emptied when the character leaves the ground
 * or changes facing. Reset must run before the first sample, because the queues and counters are
 * only created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AIPerceivedWorld
    {
        public enum SearchingInstruction
        {
            AllDirections,
            TopDownNotFlip,
            ForwardFlip,
            LookRight,
            LookRightTopDown,
            LookRightTop,
            LookRightDown,
            LookLeft,
            LookLeftTopDown,
            LookLeftTop,
            LookLeftDown,
            DownFlip,
            TopFlip,
        }
        
        public List<AIBorderTrigger> CurrentTriggers;
        public CharacterPhysicsController.CollisionInfo CollisionInfo;

        private float _lastDirection;
        private bool _wasFalling;
        
        public struct HuntingInformation
        {
            private Character _currentEnemy;
            public Vector2? _lastKnownEnemyPosition;
            public bool EnemyReachable;
            public bool PerformingMelee;

            public void Reset()
            {
                _currentEnemy = null;
                _lastKnownEnemyPosition = null;
                EnemyReachable = true;
                PerformingMelee = false;
            }
            
            public Character GetCurrentEnemy()
            {
                return _currentEnemy;
            }

            /// <summary>
            /// A real enemy clears the last known position; null turns the current enemy's position
            /// into the last known one. Example: an enemy at (4, 2) dropped with null leaves
            /// GetLastKnownEnemyPosition at (4, 2) until a new enemy is set, and a second null with
            /// no current enemy clears it.
            /// </summary>
            public void SetCurrentEnemy(Character enemy)
            {
                if (enemy != null)
                {
                    _currentEnemy = enemy;
                    _lastKnownEnemyPosition = null;
                }
                else
                {
                    if (_currentEnemy != null)
                    {
                        _lastKnownEnemyPosition = _currentEnemy.transform.position;
                    }
                    else
                    {
                        _lastKnownEnemyPosition = null;
                    }

                    _currentEnemy = null;
                }
            }

            public Vector2? GetLastKnownEnemyPosition()
            {
                return _lastKnownEnemyPosition;
            }
        }
        /// <summary>
        /// These structs are changed in place by calls like HuntingInfo.Reset() only because they
        /// are fields; turning one into a property would make such calls change a copy.
        /// </summary>
        public HuntingInformation HuntingInfo;
        
        public bool EnemyOnSight;
        
        public struct SearchingInformation
        {
            public SearchingInstruction SearchingInstruction;
            public int ForceRayDirection;
            public bool FromHunting;

            public void Reset()
            {
                SearchingInstruction = SearchingInstruction.ForwardFlip;
                ForceRayDirection = 0;
                FromHunting = false;
            }
        }
        public SearchingInformation SearchingInfo;
        
        public struct AIPathInformation
        {
            public AIPath CurrentAIPath;
            public AIPathNode CurrentAINode;
            public float CurrentWaitTime;

            public void Reset()
            {
                CurrentAIPath = null;
                CurrentAINode = default(AIPathNode);
                CurrentWaitTime = -1;
            }
        }
        public AIPathInformation AIPathInfo;

        public struct GapInformation
        {
            public AIStatus.SensorGap ActualState;
            public float Distance;
            public float Lenght;

            public void Reset()
            {
                ActualState = AIStatus.SensorGap.None;
                Distance = 0f;
                Lenght = 0f;
            }
        }
        public GapInformation GapInfo;
        
        /// <summary>
        /// Sliding window of the latest gap states, plus how often each state appears in it.
        /// ResetStream gives every enum value a zero entry, so the increments and the vote never
        /// meet a missing key.
        /// </summary>
        private Queue<AIStatus.SensorGap>                       _gapStateQueue;
        private Dictionary<AIStatus.SensorGap, int>             _gapCounters;
        private AIStatus.SensorGap                              _gapTempState;

        public struct ObstacleInformation
        {
            public AIStatus.SensorObstacle ActualState;
            public float Distance;
            public float SlopeAngle;

            public void Reset()
            {
                ActualState = AIStatus.SensorObstacle.None;
                Distance = 0f;
                SlopeAngle = 0f;
            }
        }
        public ObstacleInformation ObstacleInfo;
        
        private Queue<AIStatus.SensorObstacle>                  _obstacleStateQueue;
        private Dictionary<AIStatus.SensorObstacle, int>        _obstacleCounters;
        private AIStatus.SensorObstacle                         _obstacleTempState;
        
        /// <summary>
        /// Window length for both streams: two matching samples out of three win outright, and
        /// three different states tie.
        /// </summary>
        private const int _DIMENSION_STREAM = 3;

        public AIPerceivedWorld()
        {
            HuntingInfo = new HuntingInformation();
            AIPathInfo = new AIPathInformation();
            GapInfo = new GapInformation();
            ObstacleInfo = new ObstacleInformation();
        }

        public void Reset()
        {
            HuntingInfo.Reset();
            SearchingInfo.Reset();
            AIPathInfo.Reset();
            GapInfo.Reset();
            ObstacleInfo.Reset();
            CollisionInfo.Reset();

            _lastDirection = CollisionInfo.IsFlip;
            _wasFalling = false;
            
            CurrentTriggers = new List<AIBorderTrigger>();
            
            ResetStream();
        }

        public void AddGapCheck(AIStatus.SensorGap state, float distance, float lenght)
        {
            CheckForResetStream();
            
            _gapTempState = AIStatus.SensorGap.None;
            
            // Once the window holds three samples, the oldest is dropped and its count lowered
            // before the new one is added. Example: with X as any non-None state, [None, X, X]
            // plus None becomes [X, X, None], giving X 2 and None 1, so X is still published.
            if (_gapStateQueue.Count >= _DIMENSION_STREAM)
            {
                _gapCounters[_gapStateQueue.Dequeue()]--;
            }
            
            _gapStateQueue.Enqueue(state);
            _gapCounters[state]++;
            
            // Distance and length follow only non-None samples, so after a None sample they keep
            // the last measured values while the vote may still report a gap.
            if (state != AIStatus.SensorGap.None)
            {
                GapInfo.Distance = distance;
                GapInfo.Lenght = lenght;
            }
            
            // A running maximum that starts from None. Because the test is >=, the last key in
            // enumeration order among those with the highest count wins, so three different states
            // in the window are settled by key order rather than by recency.
            foreach(AIStatus.SensorGap s in _gapCounters.Keys)
            {
                if (_gapCounters[s] >= _gapCounters[_gapTempState])
                {
                    _gapTempState = s;
                }
            }
            
            GapInfo.ActualState = _gapTempState;
        }
        
        public void AddObstacleCheck(AIStatus.SensorObstacle state, float distance, float slopeAngle)
        {
            CheckForResetStream();
            
            _obstacleTempState = AIStatus.SensorObstacle.None;
            
            if (_obstacleStateQueue.Count >= _DIMENSION_STREAM)
            {
                _obstacleCounters[_obstacleStateQueue.Dequeue()]--;
            }
            
            _obstacleStateQueue.Enqueue(state);
            _obstacleCounters[state]++;

            if (state != AIStatus.SensorObstacle.None)
            {
                ObstacleInfo.Distance = distance;
            }
            
            foreach(AIStatus.SensorObstacle s in _obstacleCounters.Keys)
            {
                if (_obstacleCounters[s] >= _obstacleCounters[_obstacleTempState])
                {
                    _obstacleTempState = s;
                }
            }

            // The angle comes from this call whenever the vote says Slope, even when this call's
            // own state is not Slope; any other voted state sets it to 0.
            if (_obstacleTempState == AIStatus.SensorObstacle.Slope)
            {
                ObstacleInfo.SlopeAngle = slopeAngle;
            }
            else
            {
                ObstacleInfo.SlopeAngle = 0f;
            }
            
            ObstacleInfo.ActualState = _obstacleTempState;
        }

        private void CheckForResetStream()
        {
            // Resets once when the character leaves the ground; _wasFalling latches so later
            // airborne samples build up in the window, and landing only clears the latch without a
            // reset.
            if (!CollisionInfo.Below && !_wasFalling)
            {
                _wasFalling = true;
                ResetStream();
            } else if (CollisionInfo.Below && _wasFalling)
            {
                _wasFalling = false;
            }
            
            // Any change of facing empties both windows, because samples taken facing the other
            // way no longer apply.
            if (_lastDirection != CollisionInfo.IsFlip)
            {
                _lastDirection = CollisionInfo.IsFlip;
                ResetStream();
            }
        }

        /// <summary>
        /// Also resets GapInfo and ObstacleInfo, so both published states read None until new
        /// samples arrive.
        /// </summary>
        private void ResetStream()
        {
            GapInfo.Reset();
            _gapStateQueue = new Queue<AIStatus.SensorGap>();
            _gapCounters = new Dictionary<AIStatus.SensorGap, int>();
            
            foreach(AIStatus.SensorGap s in Enum.GetValues(typeof(AIStatus.SensorGap)))
            {
                _gapCounters.Add(s, 0);
            }

            ObstacleInfo.Reset();
            _obstacleStateQueue = new Queue<AIStatus.SensorObstacle>();
            _obstacleCounters = new Dictionary<AIStatus.SensorObstacle, int>();
            
            foreach(AIStatus.SensorObstacle s in Enum.GetValues(typeof(AIStatus.SensorObstacle)))
            {
                _obstacleCounters.Add(s, 0);
            }
        }
    }
}
