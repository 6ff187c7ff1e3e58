/*
 * Drives an AI character in the Searching action state with coroutines instead of per-frame steps.
 * ProcessDrive gates on tag, layer and character mode, then SearchEnemy keeps at most one search
 * coroutine handle. With an accepted alarm signal pending, it starts a signaled search that turns
 * toward the stored enemy transform; otherwise it starts a plain search that turns according to
 * SearchingInstruction. A signal also starts a one-second cooldown coroutine that clears the
 * pending flag, so repeated signals restart the signaled search no more than about once per
 * second. A search pass ends after MaxSearchTime or when the state leaves Searching, and it
 * requests Ready if still Searching.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(AIEnemyRaySensorV2))]
    [RequireComponent(typeof(Collider2D))]
    public class AISearchingV2 : AIDrive, MMEventListener<GameEvents.EnemyAlarmSignal>
    {
        /// <summary>
        /// Number of turns in a plain ForwardFlip search; it sets the turn interval to
        /// MaxSearchTime / (_searchFlips + 1) + 0.75 seconds.
        /// </summary>
        [SerializeField]
        private int _searchFlips = 2;

        /// <summary>
        /// Transform of the enemy named in the last accepted signal.
        /// </summary>
        private Transform _signaledPosition;
        /// <summary>
        /// Pending-signal flag: set by OnMMEvent and cleared by CheckSignalCoroutine after one
        /// second.
        /// </summary>
        private bool _checkSignal;
        /// <summary>
        /// True while CheckSignalCoroutine runs; it blocks another signaled search from starting.
        /// </summary>
        private bool _isCheckingCooldown;
        private float _checkSignalTimer;
        private const float _MIN_CHECK_TIMER = 1.0f;

        private AIEnemyRaySensorV2 _enemyRaySensor;
        // ReSharper disable once InconsistentNaming
        private Collider2D _collider;
        private float _timer;
        private bool _searching;
        /// <summary>
        /// Handle of the running SearchCoroutine only; CheckSignalCoroutine is started without a
        /// stored handle, so the StopCoroutine calls on this field do not reach it.
        /// </summary>
        private Coroutine _coroutine;

        protected override void Initialization()
        {
            base.Initialization();
            _enemyRaySensor = GetComponent<AIEnemyRaySensorV2>();
            _collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Stops the search coroutine and clears the signal flags and timer; _signaledPosition is
        /// kept. OnDisable also calls it.
        /// </summary>
        public override void ResetDrive()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            _searching = false;
            _checkSignal = false;
            _isCheckingCooldown = false;
            _checkSignalTimer = 0.0f;
            _aiBrain.AIPerceivedWorld.SearchingInfo.Reset();
        }

        public override void ProcessDrive()
        {
            base.ProcessDrive();
            CheckPermission();
        }

        private void CheckPermission()
        {
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) ||
                gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused)
            {
                return;
            }

            SearchEnemy();
        }

        private void SearchEnemy()
        {
            // Leaving Searching stops the search and allows a fresh one on the next entry; the
            // pending-signal flags are kept.
            if (_aiBrain.AIActionState.CurrentState != AIStatus.AIActionStates.Searching)
            {
                if (_coroutine != null)
                {
                    StopCoroutine(_coroutine);
                }

                _searching = false;
                return;
            }

            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
            {
                // A fresh signal starts a cooldown and a search towards the signaled enemy; the
                // earlier search coroutine is stopped first, so only one search runs at a time.
                if (_checkSignal && !_isCheckingCooldown && _signaledPosition != null)
                {
                    _searching = true;
                    _isCheckingCooldown = true;
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    StartCoroutine(CheckSignalCoroutine());
                    if (_coroutine != null)
                    {
                        StopCoroutine(_coroutine);
                    }

                    _coroutine = StartCoroutine(SearchCoroutine(signaledPosition: _signaledPosition));
                }
            }

            // A plain search starts only when no signal is pending and no pass runs. During the
            // one-second cooldown _checkSignal stays true, so a plain pass cannot replace a
            // signaled one.
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching && !_checkSignal && !_searching)
            {
                _searching = true;
                _coroutine = StartCoroutine(SearchCoroutine());
            }
        }

        /// <summary>
        /// One search pass, stepped at the end of each frame until MaxSearchTime has elapsed or the
        /// state leaves Searching.
        /// </summary>
        private IEnumerator SearchCoroutine(Transform signaledPosition = null)
        {
            var w = new WaitForEndOfFrame();
            var timer = 0.0f;
            var flipTimer = 0.0f;
            var xPositionFromCharacter = 0.0f;
            var initialSearchDirection = _aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip;
            if (signaledPosition != null)
            {
                // The offset is sampled once at the start, so the character turns toward where the
                // enemy was then. Example: enemy at x 2 and self at x 6 give -4, so a right-facing
                // character gets MoveLeft each frame until it faces left.
                xPositionFromCharacter = _signaledPosition.position.x - transform.position.x;
            }

            if (_aiBrain.CanRotateHeadOnSearch)
            {
                // With head rotation, the rays keep the starting facing until a ForwardFlip turn
                // flips them.
                _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection = initialSearchDirection;
            }

            while (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching &&
                   timer < _aiBrain.MaxSearchTime)
            {
                if (signaledPosition != null)
                {
                    if (_aiBrain.AICharacter.IsFlip() > 0 && xPositionFromCharacter < 0.0f)
                    {
                        _aiBrain.AIOutputController.MoveLeft();
                    }
                    else if (_aiBrain.AICharacter.IsFlip() < 0 && xPositionFromCharacter > 0.0f)
                    {
                        _aiBrain.AIOutputController.MoveRight();
                    }
                }
                else
                {
                    // ForwardFlip turn timing: with MaxSearchTime 6 and _searchFlips 2, 6 / 3 +
                    // 0.75 = 2.75 seconds pass between turns, and flipTimer restarts after each
                    // turn. Passes marked FromHunting never turn.
                    if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction == AIPerceivedWorld.SearchingInstruction.ForwardFlip &&
                        !_aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting && flipTimer > _aiBrain.MaxSearchTime / (_searchFlips + 1) +
                        0.75f)
                    {
                        if (_aiBrain.AICharacter.IsFlip() >= 0 && !_aiBrain.CanRotateHeadOnSearch)
                        {
                            _aiBrain.AIOutputController.MoveLeft();
                        }
                        else if (_aiBrain.AICharacter.IsFlip() < 0 && !_aiBrain.CanRotateHeadOnSearch)
                        {
                            _aiBrain.AIOutputController.MoveRight();
                        }
                        else if (_aiBrain.CanRotateHeadOnSearch)
                        {
                            // With head rotation, every turn sets the rays opposite to the
                            // starting facing, so turns after the first leave the direction
                            // unchanged.
                            _aiBrain.AIPerceivedWorld.SearchingInfo.ForceRayDirection = -initialSearchDirection;
                        }

                        flipTimer = 0.0f;
                    }
                    else if (_aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction != AIPerceivedWorld.SearchingInstruction.ForwardFlip &&
                             !_aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting)
                    {
                        // LookLeft and LookRight turn the body only to the named side; other
                        // instructions do nothing in this branch.
                        if (_aiBrain.AICharacter.IsFlip() >= 0 &&
                            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction == AIPerceivedWorld.SearchingInstruction.LookLeft)
                        {
                            _aiBrain.AIOutputController.MoveLeft();
                        }
                        else if (_aiBrain.AICharacter.IsFlip() < 0 &&
                                 _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction == AIPerceivedWorld.SearchingInstruction.LookRight)
                        {
                            _aiBrain.AIOutputController.MoveRight();
                        }
                    }
                }

                timer += Time.deltaTime;
                flipTimer += Time.deltaTime;

                yield return w;
            }

            // Clears the search info whether the pass timed out or the state changed.
            _aiBrain.AIPerceivedWorld.SearchingInfo.Reset();
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
            {
                _aiBrain.NextAIActionState = AIStatus.AIActionStates.Ready;
            }

            _searching = false;
        }


        /// <summary>
        /// Cooldown of _MIN_CHECK_TIMER seconds, summed from deltaTime; once it ends, a new signal
        /// may start another signaled search.
        /// </summary>
        private IEnumerator CheckSignalCoroutine()
        {
            var w = new WaitForEndOfFrame();
            _checkSignalTimer = 0.0f;
            while (_checkSignalTimer < _MIN_CHECK_TIMER)
            {
                _checkSignalTimer += Time.deltaTime;

                yield return w;
            }

            _checkSignal = false;
            _isCheckingCooldown = false;

            yield return null;
        }

        #region EVENTS

        private void OnEnable()
        {
            EventRegister.MMEventStartListening(this);
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
            // Stops the running pass and clears the flags, so a re-enabled component starts
            // without a pending signal.
            ResetDrive();
        }

        /// <summary>
        /// Uses the same acceptance rule as the per-frame drive, but visibility is tested with the
        /// collider bounds against the stored camera frustum planes, so a partly visible character
        /// counts. This version stores the enemy, not the sender.
        /// </summary>
        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            var ignoreAlarmSignal = false;
            foreach (var borderTrigger in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                ignoreAlarmSignal = ignoreAlarmSignal || borderTrigger.borderInfo.IgnoreAlarmSignal;
            }

            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds) &&
                !eventType.Tracker.Equals(_aiBrain.AICharacter) && !ignoreAlarmSignal)
            {
                _signaledPosition = eventType.Enemy.transform;
                _checkSignal = true;
            }
        }

        #endregion
    }
}
