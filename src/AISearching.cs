/*
 * Drives an AI character while its brain is in the Searching action state. Each ProcessDrive call
 * first gates on tag, layer and character mode. It then either turns the character toward the
 * sender of a recent enemy alarm signal or runs a scan routine chosen by the brain's
 * SearchingInstruction. Alarm signals arrive through the MoreMountains event system while the
 * component is enabled and are kept in a tracker field that MoveForAlarmSignal clears after three
 * seconds. The scan routine is a small state machine held in _initialFlip and _searching across
 * frames: it records the facing, turns or scans again, then requests Ready and calls ResetDrive.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The attribute makes Unity add an AIEnemyRaySensor if one is absent, so the GetComponent call
    /// in Initialization finds one.
    /// </summary>
    [RequireComponent(typeof(AIEnemyRaySensor))]
    public class AISearching : AIDrive, MMEventListener<GameEvents.EnemyAlarmSignal>
    {
        /// <summary>
        /// Set once the second scan of a routine has been started; when a later idle-sensor frame
        /// finds it true, the routine finishes.
        /// </summary>
        private bool _searching;
        /// <summary>
        /// Facing (CollisionInfo.IsFlip) recorded at the start of a routine; 0 means no step has
        /// run yet, so every routine treats 0 as its entry step, and ResetDrive puts it back to 0.
        /// </summary>
        private float _initialFlip;
        private bool _canSearching;
        private AIEnemyRaySensor _enemyRaySensor;
        /// <summary>
        /// Character that sent the last accepted alarm signal; while it is set, it takes priority
        /// over the instruction-based scan.
        /// </summary>
        private Character _alarmSignalTracker;
        /// <summary>
        /// Seconds spent reacting to the current alarm signal; reset to 0 for each accepted signal
        /// and compared with 3 in MoveForAlarmSignal.
        /// </summary>
        private float _alarmSignalTimer;

        [Tooltip("Active or not the debug message.")]
        public bool Debugging;

        protected override void Initialization()
        {
            base.Initialization();
            _enemyRaySensor = GetComponent<AIEnemyRaySensor>();
            _searching = false;
        }

        public override void ProcessDrive()
        {
            base.ProcessDrive();
            // Runs before the debug logging, so the log shows the tracker state after this frame's
            // update.
            CheckPermission();

            if (Debugging)
            {
                if (_aiBrain.AIActionState.CurrentState.Equals(AIStatus.AIActionStates.Searching))
                {
                    // Logs which branch CheckPermission takes: the alarm reaction when a tracker
                    // is set, otherwise the current instruction.
                    if (_alarmSignalTracker != null && !_alarmSignalTracker.Equals(null))
                    {
                        Debug.Log("IN SEARCHING - alarmed");
                    }
                    else
                    {
                        Debug.Log("IN SEARCHING - instruction: " + _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction);
                    }
                }
                else
                {
                    Debug.Log("NOT IN SEARCHING");
                }
            }
        }

        /// <summary>
        /// Returns the scan to its entry state, so the next SearchEnemy call restarts its routine
        /// from the first step. Base ResetDrive is not called here, and _alarmSignalTimer is left
        /// as it is; it is reset only when a new signal is accepted.
        /// </summary>
        public override void ResetDrive()
        {
            _searching = false;
            _initialFlip = 0.0f;
            _alarmSignalTracker = null;
            _aiBrain.AIPerceivedWorld.SearchingInfo.Reset();
        }

        private void CheckPermission()
        {
            // Nothing happens while the object is the player, is tagged to die, sits on the
            // controlled-character layer, or its character is in Script, Dead or Paused mode; in
            // those cases the tracker is also kept.
            if (gameObject.tag.Equals(GameLayersAndTags.T_PLAYER) ||
                gameObject.tag.Equals(GameLayersAndTags.T_AI_TO_DEATH) ||
                gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Script) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Dead) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Paused))
            {
                return;
            }

            if (_aiBrain.AIActionState.CurrentState.Equals(AIStatus.AIActionStates.Searching))
            {
                // The scan runs only when FollowTrigger returns false and the character is not in
                // Control mode; _canSearching is recomputed every frame.
                _canSearching = !FollowTrigger();
                _canSearching = _canSearching && !_aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Control);
                if (_canSearching)
                {
                    // A stored alarm sender overrides the instruction scan until
                    // MoveForAlarmSignal clears it.
                    if (_alarmSignalTracker != null && !_alarmSignalTracker.Equals(null))
                    {
                        MoveForAlarmSignal();
                    }
                    else
                    {
                        SearchEnemy();
                    }
                }
            }
            else if (_alarmSignalTracker != null)
            {
                // Leaving Searching drops any pending alarm, so an earlier signal is not acted on
                // when Searching is entered again.
                _alarmSignalTracker = null;
            }
        }

        /// <summary>
        /// Each call advances the scan by at most one step, and only while the ray sensor is idle,
        /// so a step waits for the previous StartScan to finish.
        /// </summary>
        private void SearchEnemy()
        {
            // An enemy already being hunted ends this drive's search state; the AI action state is
            // not changed here.
            if (_aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null)
            {
                ResetDrive();
                return;
            }

            if (!_enemyRaySensor.IsScanning)
            {
                // Flip-type instructions scan the current facing, then turn, scan the other way,
                // and finish. The turn is either a move opposite to the facing or a flipped ray
                // direction when the head can rotate.
                if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.AllDirections) ||
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.ForwardFlip) ||
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopFlip) ||
                    _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.DownFlip))
                {
                    // Entry step: the first scan is in the current facing, which is recorded as
                    // the reference for the turn.
                    if (_initialFlip == 0.0f)
                    {
                        _enemyRaySensor.StartScan();
                        _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                    }
                    else if ((!_aiBrain.CanRotateHeadOnSearch && _initialFlip == _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip) ||
                             (_aiBrain.CanRotateHeadOnSearch && _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection == 0.0f))
                    {
                        // Reached while the turn has not happened yet. Without head rotation, the
                        // facing still equals the recorded one; with it, no forced ray direction
                        // is set yet. Example: _initialFlip 1 sends MoveLeft each idle frame until
                        // IsFlip changes.
                        if (_aiBrain.CanRotateHeadOnSearch)
                        {
                            // Points the rays opposite to the body's facing instead of turning the
                            // body; IsFlip 1 gives ForceRayDirection -1, which makes the turn
                            // condition false on the next frame.
                            _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection = -_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                        }
                        else
                        {
                            if (_initialFlip < 0.0f)
                            {
                                _aiBrain.AIOutputController.MoveRight();
                            }
                            else
                            {
                                _aiBrain.AIOutputController.MoveLeft();
                            }
                        }
                    }
                    else
                    {
                        if (!_searching)
                        {
                            // Second scan in the new direction; _initialFlip is overwritten with
                            // the facing at this moment.
                            _enemyRaySensor.StartScan();
                            _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                            _searching = true;
                        }
                        else
                        {
                            // Finishing clears all perceived-world data, restores ForwardFlip as
                            // the instruction and requests Ready; ResetDrive then zeroes
                            // _initialFlip and _searching for the next search.
                            _aiBrain.AIPerceivedWorld.Reset();
                            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = AIPerceivedWorld.SearchingInstruction.ForwardFlip;
                            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
                            ResetDrive();
                        }
                    }
                }
                else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.TopDownNotFlip))
                {
                    // TopDownNotFlip never turns: it runs the first scan, then a second scan, then
                    // finishes, one step per idle-sensor frame.
                    if (_initialFlip == 0.0f)
                    {
                        _enemyRaySensor.StartScan();
                        _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                    }
                    else if (!_searching)
                    {
                        _enemyRaySensor.StartScan();
                        _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                        _searching = true;
                    }
                    else
                    {
                        _aiBrain.AIPerceivedWorld.Reset();
                        _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = AIPerceivedWorld.SearchingInstruction.ForwardFlip;
                        _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
                        ResetDrive();
                    }
                }
                else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTopDown) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeft) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftDown) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookLeftTop))
                {
                    // Look-left instructions: the entry step only records the facing and does not
                    // scan.
                    if (_initialFlip == 0.0f)
                    {
                        _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                    }
                    else
                    {
                        // While the character is left of the current path node and has not been
                        // set to face left, it walks right toward the node; once _initialFlip is
                        // -1, the walk is skipped even if it is still left of the node.
                        if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode.NodeTransform != null &&
                            transform.position.x < _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode.NodeTransform.position.x && _initialFlip != -1.0f)
                        {
                            _aiBrain.AIOutputController.MoveRight();
                        }
                        else
                        {
                            // Next it turns to face left and marks _initialFlip -1, then scans
                            // once facing left, and finishes on the following idle frame.
                            if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip != -1)
                            {
                                _initialFlip = -1.0f;
                                _aiBrain.AIOutputController.MoveLeft();
                            }
                            else if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == -1 && !_searching)
                            {
                                _enemyRaySensor.StartScan();
                                _searching = true;
                            }
                            else
                            {
                                _aiBrain.AIPerceivedWorld.Reset();
                                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = AIPerceivedWorld.SearchingInstruction.ForwardFlip;
                                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
                                ResetDrive();
                            }
                        }
                    }
                }
                else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTopDown) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRight) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightDown) ||
                         _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction.Equals(AIPerceivedWorld.SearchingInstruction.LookRightTop))
                {
                    // Mirror of the look-left routine, with left and right swapped and the facing
                    // sign reversed.
                    if (_initialFlip == 0.0f)
                    {
                        _initialFlip = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
                    }
                    else
                    {
                        // Walks left toward the node while the character is right of it and not
                        // yet set to face right.
                        if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode.NodeTransform != null &&
                            transform.position.x > _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode.NodeTransform.position.x && _initialFlip != 1.0f)
                        {
                            _aiBrain.AIOutputController.MoveLeft();
                        }
                        else
                        {
                            if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip != 1)
                            {
                                _initialFlip = 1.0f;
                                _aiBrain.AIOutputController.MoveRight();
                            }
                            else if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == 1 && !_searching)
                            {
                                _enemyRaySensor.StartScan();
                                _searching = true;
                            }
                            else
                            {
                                _aiBrain.AIPerceivedWorld.Reset();
                                _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction = AIPerceivedWorld.SearchingInstruction.ForwardFlip;
                                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
                                ResetDrive();
                            }
                        }
                    }
                }
            }
        }

        #region EVENTS

        private void OnEnable()
        {
            // EnemyAlarmSignal events are received only between OnEnable and OnDisable.
            EventRegister.MMEventStartListening(this);
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
        }

        /// <summary>
        /// A signal is accepted only when three things hold: this character is in the main camera's
        /// viewport, the sender is not this character, and no current border trigger sets
        /// IgnoreAlarmSignal. Outside Searching, CheckPermission clears the stored sender again.
        /// </summary>
        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            var ignoreAlarmSignal = false;
            foreach (var borderTrigger in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                // OR over every trigger: one trigger with IgnoreAlarmSignal is enough to drop the
                // signal, and with no triggers the flag stays false.
                ignoreAlarmSignal = ignoreAlarmSignal || borderTrigger.borderInfo.IgnoreAlarmSignal;
            }

            if (IsOnCamera() && !eventType.Tracker.Equals(_aiBrain.AICharacter) && !ignoreAlarmSignal)
            {
                _alarmSignalTracker = eventType.Tracker;
                // A newer signal replaces the sender and restarts the three-second window.
                _alarmSignalTimer = 0.0f;
            }
        }

        #endregion

        /// <summary>
        /// For three seconds after a signal, it turns toward the sender's x whenever the sign of
        /// (sender x - own x) differs from IsFlip and the gap is at least 0.1. Example: sender at x
        /// 5, self at x 8, IsFlip 1 gives a sign of -1 and a gap of 3, so MoveLeft. Gaps below 0.1
        /// never cause a turn.
        /// </summary>
        private void MoveForAlarmSignal()
        {
            if (_alarmSignalTimer < 3.0f)
            {
                _alarmSignalTimer += Time.deltaTime;
                if (Mathf.Sign(_alarmSignalTracker.transform.position.x - transform.position.x) != _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip &&
                    Mathf.Abs(_alarmSignalTracker.transform.position.x - transform.position.x) >= 0.1f)
                {
                    if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip == 1)
                    {
                        _aiBrain.AIOutputController.MoveLeft();
                    }
                    else
                    {
                        _aiBrain.AIOutputController.MoveRight();
                    }
                }
            }
            else
            {
                // Once the window has passed, the sender is dropped and the next frame falls back
                // to SearchEnemy.
                _alarmSignalTracker = null;
            }
        }

        /// <summary>
        /// Viewport coordinates run from 0 to 1 across the visible screen on both axes, so this is
        /// true when the transform's pivot is on screen; the z component is not checked.
        /// </summary>
        private bool IsOnCamera()
        {
            var viewPos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return viewPos.x >= 0.0f && viewPos.x <= 1.0f && viewPos.y >= 0.0f && viewPos.y <= 1.0f;
        }
    }
}
