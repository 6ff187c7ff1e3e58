/*
 * Drives the visual effects of a dark-light agent: four smoke particle systems at its tip and two
 * trail renderers that act as tails. Callers queue target positions with AddTrailTailsPosition.
 * Update takes one entry each time both DOTween moves have finished and tweens tail A and tail B
 * toward points derived from it, while ManageTrailImpulses moves a flash pulse along each trail's
 * colour gradient. CreateTrailNewBranch runs a coroutine that hides the tails, puts them on the
 * agent's root node and replays the node tree toward the agent; while it runs, queueing, impulses
 * and the post-processing event are paused. FirstEffectActiavtion must run before the queue
 * methods, because it creates the position list.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightAgentVisualEffects : MonoBehaviour
    {
        [Header("Tip")]
        [SerializeField]
        private ParticleSystem _particleSystemSmoke;
        [SerializeField]
        private ParticleSystem _particleSystemSmokeTail;
        [SerializeField]
        private ParticleSystem _particleSystemSmokeColoredFront;
        [SerializeField]
        private ParticleSystem _particleSystemSmokeColoredBlack;

        [Header("Tails")]
        [SerializeField]
        private TrailRenderer _trailTailA;
        [SerializeField]
        private TrailRenderer _trailTailB;

        [SerializeField]
        private Color _trailTailsBackColor = Color.black;
        [SerializeField]
        private Color _trailTailsFlashColor = Color.green;
        /// <summary>
        /// Subtracted from the 0..1 gradient positions once per ManageTrailImpulses call, not
        /// scaled by frame time, so at 0.05 the leading edge needs 20 calls to cross the trail.
        /// </summary>
        [SerializeField]
        [Range(0f, 0.05f)]
        private float _trailTailsFlashVelocity = 0.05f;
        /// <summary>
        /// Given in world units; ManageTrailImpulses divides it by the estimated trail length to
        /// get a fraction of the gradient.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        private float _trailTailsFlashImpulseLength = 0.25f;
        [SerializeField]
        [Min(0f)]
        private float _trailTailsTime = 100f;

        /// <summary>
        /// Gradient positions for tail A, each in 0..1 and all reset to 1 together. The right edge
        /// moves first, the pulse starts once the right edge is more than one impulse length from
        /// 1, and the left edge follows the pulse the same way. Tail B has its own three below.
        /// </summary>
        private float _pulsePositionA = 1f;
        private float _blackRightPositionA = 1f;
        private float _blackLeftPositionA = 1f;

        private float _pulsePositionB = 1f;
        private float _blackRightPositionB = 1f;
        private float _blackLeftPositionB = 1f;
        /// <summary>
        /// Positions at or below 0.01 are snapped to exactly 0, so a step smaller than the
        /// remaining distance still ends the cycle.
        /// </summary>
        private const float _MIN_PERCENTAGE_GRADIENT = 1f / 100f;


        [SerializeField]
        private float _delayTrailTailA;
        [SerializeField]
        private float _delayTrailTailB = 1f;
        [SerializeField]
        private float _trailTailsVelocity = 5f;
        [SerializeField]
        private float _trailTailsVelocityOnReset = 5f;
        [SerializeField]
        private float _trailTailsDelayNewBranch = 0.8f;

        [Header("Flash on cut")]
        [SerializeField]
        private Color _trailTailsCutFlashColor = Color.magenta;
        [SerializeField]
        private float _trailTailsFlashDuration = 3f;

        [SerializeField]
        [Space(20)]
        private ParticleSystemForceField _forceFieldToTargets;

        [Header("PostProcessing Event")]
        [SerializeField]
        private float _minEventTime = 3f;
        [SerializeField]
        private float _maxEventTime = 10f;

        [SerializeField, Space]
        private bool _debugging = false;
        /// <summary>
        /// Besides holding the coroutine, a non-null value works as a flag: Update skips impulses
        /// and the queue, and AddTrailTailsPosition drops new entries.
        /// </summary>
        private Coroutine _newBranchCoroutine;
        private Tween _movementTweenA;
        private Tween _movementTweenB;

        private bool _flashingAfterCut = false;
        private float _flashCutTime;

        public bool EffectsActive { get; private set; }
        /// <summary>
        /// FIFO queue of pending tail moves, read only from index 0.
        /// </summary>
        private List<TrailTailPosition> _trailTailsPositions;
        private float _postProcessingTimer;

        /// <summary>
        /// -1 means idle; any other value is the seconds counted so far toward the 0.5 s show or
        /// hide delay.
        /// </summary>
        private float _showTipTimer;
        private float _hideTipTimer;
        public bool TipShowed { get; private set; }

        private const float _DELAY_ON_RESET_TRAIL = 1f;
        private const float _SHOW_HIDE_TIP_TIME = 0.5f;

        /// <summary>
        /// Shared by both tails; every ManageTrailImpulses call overwrites all the keys it uses
        /// before assigning the gradient.
        /// </summary>
        private Gradient _gradient;
        private GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[3];
        private GradientColorKey[] _colorTwoKeys;
        private GradientColorKey[] _colorThreeKeys;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Scratch values recomputed at the start of each ManageTrailImpulses call, so nothing
        /// carries over between tail A and tail B.
        /// </summary>
        private float _length;
        private float _impulseLength;
        private float _velocity;

        /// <summary>
        /// One queued move: a node's original and shifted positions plus the speed taken when it
        /// was queued, so later changes to _trailTailsVelocity don't affect waiting entries.
        /// </summary>
        private struct TrailTailPosition
        {
            public Vector3 OriginalPosition;
            public Vector3 ShiftedPosition;
            public float Speed;
        }

        private void Awake()
        {
            _trailTailA.time = _trailTailsTime;
            _trailTailB.time = _trailTailsTime;

            _showTipTimer = -1;
            _hideTipTimer = -1;

            _gradient = new Gradient();
            _alphaKeys = new GradientAlphaKey[3];
            _alphaKeys[0] = new GradientAlphaKey(0f, 0f);
            // Alpha ramps from 0 to 1 over the first tenth of the gradient, then stays opaque.
            _alphaKeys[1] = new GradientAlphaKey(1f, 0.1f);
            _alphaKeys[2] = new GradientAlphaKey(1f, 1f);

            _colorTwoKeys = new GradientColorKey[2];
            _colorThreeKeys = new GradientColorKey[3];
        }

        private void Update()
        {
            if (_debugging)
                DrawTailPositionsQueue();

            // The cut flash takes priority: while it runs, impulses, queued moves and the
            // post-processing timer all wait.
            if (_flashingAfterCut)
            {
                FlashingOnCut(_trailTailA);
                FlashingOnCut(_trailTailB);
            }
            else if (EffectsActive && _newBranchCoroutine == null)
            {
                ManageTrailImpulses(_trailTailA, _delayTrailTailA, ref _blackLeftPositionA, ref _blackRightPositionA, ref _pulsePositionA);
                ManageTrailImpulses(_trailTailB, _delayTrailTailB, ref _blackLeftPositionB, ref _blackRightPositionB, ref _pulsePositionB);

                if (_trailTailsPositions.Count > 0)
                {
                    // An entry is taken only when both tweens are gone or finished, so at most one
                    // entry per frame is used and moves never overlap.
                    if (_movementTweenA == null || _movementTweenA.IsActive() == false)
                    {
                        if (_movementTweenB == null || _movementTweenB.IsActive() == false)
                        {
                            SetTrailTailsPosition(_trailTailsPositions[0].OriginalPosition, _trailTailsPositions[0].ShiftedPosition, _trailTailsPositions[0].Speed);
                            _trailTailsPositions.RemoveAt(0);
                        }
                    }
                }
                ManagePostProcessEvent();
            }

            // Tip timers advance in every state, including during a cut flash or branch replay.
            if (_hideTipTimer != -1f)
                HideAgentTipWithDelay();

            if (_showTipTimer != -1f)
                ShowAgentTipWithDelay();
        }

        public void FirstEffectActiavtion()
        {
            ShowAgentTip();
            // Reparenting with worldPositionStays keeps the tails where they are but stops them
            // moving with this object, so only the tweens position them.
            _trailTailA.transform.SetParent(LevelManager.Instance.GetPoolerContainer(PooledTypes.Types.DarkLightAgent), true);
            _trailTailB.transform.SetParent(LevelManager.Instance.GetPoolerContainer(PooledTypes.Types.DarkLightAgent), true);

            _trailTailA.gameObject.SetActive(true);
            _trailTailB.gameObject.SetActive(true);

            EffectsActive = true;
            _trailTailsPositions = new List<TrailTailPosition>();
        }

        public void StopVisualEffects()
        {
            // Needs FirstEffectActiavtion to have run first, since the position list is created
            // there.
            HideAgentTip();
            ResetTailTrails();
            _trailTailsPositions.Clear();
            EffectsActive = false;
        }

        public void HideAgentTip()
        {
            // Starting a hide cancels a pending show; a hide already counting is not restarted.
            if (_hideTipTimer == -1f)
                _hideTipTimer = 0f;

            if (_showTipTimer != -1f)
                _showTipTimer = -1f;
        }

        private void HideAgentTipWithDelay()
        {
            // The particles stop only after the timer passes 0.5 s of summed frame time; until
            // then each frame adds Time.deltaTime.
            if (_hideTipTimer > _SHOW_HIDE_TIP_TIME)
            {
                _particleSystemSmoke.Stop();
                _particleSystemSmokeTail.Stop();
                _particleSystemSmokeColoredBlack.Stop();
                _particleSystemSmokeColoredFront.Stop();

                TipShowed = false;
                _hideTipTimer = -1f;
            }
            else
                _hideTipTimer += Time.deltaTime;
        }

        public void ShowAgentTip()
        {
            // Mirrors HideAgentTip: starts the show countdown and cancels any pending hide.
            if (_showTipTimer == -1f)
                _showTipTimer = 0f;

            if (_hideTipTimer != -1f)
                _hideTipTimer = -1f;
        }

        private void ShowAgentTipWithDelay()
        {
            if (_showTipTimer > _SHOW_HIDE_TIP_TIME)
            {
                _particleSystemSmoke.Play();
                _particleSystemSmokeTail.Play();
                _particleSystemSmokeColoredBlack.Play();
                _particleSystemSmokeColoredFront.Play();

                TipShowed = true;
                _showTipTimer = -1f;
            }
            else
                _showTipTimer += Time.deltaTime;
        }

        public void SetTentacleDirection(Vector3 direction)
        {
            // Acos gives the unsigned angle from the x axis and the sign of y picks the side, so
            // direction should be a unit vector. Example: (0, -1) gives acos(0) = 90° times -1 =
            // -90°.
            _particleSystemSmoke.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Acos(direction.x) * Mathf.Sign(direction.y));
            _particleSystemSmokeTail.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Acos(direction.x) * Mathf.Sign(direction.y));
            _particleSystemSmokeColoredFront.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Acos(direction.x) * Mathf.Sign(direction.y));
            _particleSystemSmokeColoredBlack.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Acos(direction.x) * Mathf.Sign(direction.y));
        }

        public void AddTrailTailsPosition(Vector3 position, Vector3 shiftedPosition)
        {
            // Positions sent while a branch replay runs are dropped, because the replay drives the
            // tails itself.
            if (_newBranchCoroutine == null)
            {
                TrailTailPosition newPosition = new TrailTailPosition();
                newPosition.OriginalPosition = position;
                newPosition.ShiftedPosition = shiftedPosition;
                newPosition.Speed = _trailTailsVelocity;

                _trailTailsPositions.Add(newPosition);
            }
        }

        private void SetTrailTailsPosition(Vector3 position, Vector3 shiftedPosition, float speed)
        {
            // Duration comes from tail A's distance to the original position. Example: position
            // (0,0), shifted (2,0): A goes to (3,0), B to the midpoint (1,0), both over the same
            // time.
            float length = (position - _trailTailA.transform.position).magnitude;
            float time = length / speed;
            _movementTweenA = _trailTailA.transform.DOMove(shiftedPosition + (shiftedPosition - position) / 2f, time);
            _movementTweenB = _trailTailB.transform.DOMove(shiftedPosition - (shiftedPosition - position) / 2f, time);
        }

        private void ManageTrailImpulses(TrailRenderer trail,float delayLenght, ref float leftPosition, ref float rightPosition, ref float pulsePosition)
        {
            // Estimates trail length as points times minimum vertex spacing; 200 points at 0.1
            // give 20 units. Shorter trails keep their current gradient, and tail B's default
            // delay of 1 holds it back until it is 1 unit longer than A needs.
            _length = trail.positionCount * trail.minVertexDistance;
            if (_length < _trailTailsFlashImpulseLength + delayLenght)
                return;

            // With a length of 20 and an impulse of 0.25 this gives 0.0125 of the gradient.
            _impulseLength = _trailTailsFlashImpulseLength / _length;
            _velocity = _trailTailsFlashVelocity;
            // The left edge only moves once the pulse is more than one impulse length below 1, so
            // it trails the pulse by that gap.
            if (pulsePosition < 1f - _impulseLength && leftPosition > _MIN_PERCENTAGE_GRADIENT)
                leftPosition = Mathf.Max(0f, leftPosition - _velocity);
            else if (leftPosition <= _MIN_PERCENTAGE_GRADIENT && leftPosition != 0f)
                leftPosition = 0;

            // Likewise the pulse waits until the right edge has moved more than one impulse
            // length.
            if (rightPosition < 1f - _impulseLength && pulsePosition > _MIN_PERCENTAGE_GRADIENT)
                pulsePosition = Mathf.Max(0f, pulsePosition - _velocity);
            else if (pulsePosition <= _MIN_PERCENTAGE_GRADIENT && pulsePosition != 0f)
                pulsePosition = 0;

            if (rightPosition > 0f)
                rightPosition = Mathf.Max(0f, rightPosition - _velocity);

            // When the left edge reaches 0 the cycle ends and all three positions go back to 1, so
            // the branch below then draws a plain back-colour gradient.
            if (leftPosition <= 0f)
            {
                pulsePosition = 1f;
                rightPosition = 1f;
                leftPosition = 1f;
            }

            // First case: before the left edge moves, or right after a reset, the whole trail is
            // back colour.
            if (leftPosition == 1f)
            {
                _colorTwoKeys[0].color = _trailTailsBackColor;
                _colorTwoKeys[0].time = 0f;
                _colorTwoKeys[1].color = _trailTailsBackColor;
                _colorTwoKeys[1].time = leftPosition;
                _gradient.SetKeys(_colorTwoKeys, _alphaKeys);
            }
            else if (pulsePosition <= 0f)
            {
                _colorTwoKeys[0].color = _trailTailsFlashColor;
                _colorTwoKeys[0].time = pulsePosition;
                _colorTwoKeys[1].color = _trailTailsBackColor;
                _colorTwoKeys[1].time = leftPosition;
                _gradient.SetKeys(_colorTwoKeys, _alphaKeys);
            }
            else if (rightPosition >= 1f - _impulseLength)
            {
                _colorTwoKeys[0].color = _trailTailsFlashColor;
                _colorTwoKeys[0].time = pulsePosition;
                _colorTwoKeys[1].color = _trailTailsBackColor;
                _colorTwoKeys[1].time = rightPosition;
                _gradient.SetKeys(_colorTwoKeys, _alphaKeys);
            }
            else
            {
                // General case: flash key at the pulse position, with back-colour keys at the
                // right and left edges.
                _colorThreeKeys[0].color = _trailTailsFlashColor;
                _colorThreeKeys[0].time = pulsePosition;
                _colorThreeKeys[1].color = _trailTailsBackColor;
                _colorThreeKeys[1].time = rightPosition;
                _colorThreeKeys[2].color = _trailTailsBackColor;
                _colorThreeKeys[2].time = leftPosition;
                _gradient.SetKeys(_colorThreeKeys, _alphaKeys);
            }

            trail.colorGradient = _gradient;
        }

        public void CreateTrailNewBranch(DarkLightAgent agent, int nodeDelay)
        {
            // A new request replaces any replay in progress rather than queueing behind it.
            if (_newBranchCoroutine != null)
                StopCoroutine(_newBranchCoroutine);

            _newBranchCoroutine = StartCoroutine(CreateNewTrailBranchAsync(agent, nodeDelay));
        }

        /// <summary>
        /// Steps: wait, clear and hide both tails with zero trail time, wait 1 s, move them to the
        /// root node, wait 0.5 s, then show them with full trail time and clear again so no points
        /// from before the move remain. Then walk down the node tree with tweens.
        /// </summary>
        private IEnumerator CreateNewTrailBranchAsync(DarkLightAgent agent, int nodeDelay)
        {
            bool stop = false;
            DarkLightNode currentNode = agent.GetRootNode();

            yield return new WaitForSeconds(_trailTailsDelayNewBranch);

            _trailTailA.time = 0;
            _trailTailB.time = 0;
            _trailTailA.Clear();
            _trailTailB.Clear();

            _trailTailA.gameObject.SetActive(false);
            _trailTailB.gameObject.SetActive(false);
            yield return new WaitForSeconds(_DELAY_ON_RESET_TRAIL);

            _trailTailA.transform.position = currentNode.transform.position;
            _trailTailB.transform.position = currentNode.transform.position;

            yield return new WaitForSeconds(_SHOW_HIDE_TIP_TIME);

            _trailTailA.gameObject.SetActive(true);
            _trailTailB.gameObject.SetActive(true);

            _trailTailA.time = _trailTailsTime;
            _trailTailB.time = _trailTailsTime;
            _trailTailA.Clear();
            _trailTailB.Clear();

            while (!stop)
            {
                // Each step waits until both tween moves are finished.
                if ((_movementTweenA != null && _movementTweenA.IsActive()) || (_movementTweenB != null && _movementTweenB.IsActive()))
                {
                    yield return _waitForEndOfFrame;
                }
                else
                {
                    // Discards entries queued before the replay started.
                    if (_trailTailsPositions.Count > 0)
                        _trailTailsPositions.Clear();

                    if (currentNode.ChildrenNodes.Count == 0)
                        stop = true;
                    else
                    {
                        if (currentNode.ChildrenNodes.Count == 1)
                            currentNode = currentNode.ChildrenNodes[0];
                        else
                            currentNode = GetChildToAgent(agent.GetCurrentNode(), currentNode);

                        DarkLightNode agentNode = agent.GetCurrentNode();

                        int counter = 0;

                        // Stops when currentNode is the agent's node or one of its first nodeDelay
                        // ancestors. Example: nodeDelay 2, agent at depth 5: tweens run to depths
                        // 1 and 2, and depth 3 stops the walk because it is two fathers above the
                        // agent.
                        if (agentNode.Equals(currentNode))
                            stop = true;
                        else
                        {
                            while (counter < nodeDelay && !stop)
                            {
                                agentNode = agentNode.FatherNode;
                                counter++;

                                if (agentNode == null)
                                    stop = true;
                                else if (agentNode.Equals(currentNode))
                                    stop = true;
                            }
                        }

                        // The node that ends the walk is never tweened to, so the tails stay on
                        // the previous node.
                        if (!stop)
                            SetTrailTailsPosition(currentNode.OriginalPosition, currentNode.ShiftedPosition, _trailTailsVelocityOnReset);
                    }
                }
            }

            // Clearing the handle lets Update resume impulses and queued moves.
            _newBranchCoroutine = null;
        }

        private DarkLightNode GetChildToAgent(DarkLightNode agentNode, DarkLightNode currentNode)
        {
            // If currentNode is already the agent's node, it is returned as is.
            if (agentNode.Equals(currentNode))
                return currentNode;

            foreach (DarkLightNode node in currentNode.ChildrenNodes)
            {
                if (FindAgent(agentNode, node))
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that compares agentNode with every descendant of currentNode, but not
        /// with currentNode itself.
        /// </summary>
        private bool FindAgent(DarkLightNode agentNode, DarkLightNode currentNode)
        {
            for (int i = 0; i < currentNode.ChildrenNodes.Count; i++)
            {
                if (currentNode.ChildrenNodes[i].Equals(agentNode))
                    return true;

                if (FindAgent(agentNode, currentNode.ChildrenNodes[i]))
                    return true;
            }

            return false;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(_trailTailA.transform.position, 0.15f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(_trailTailB.transform.position, 0.15f);
        }

        public void ResetTailTrails()
        {
            if (_newBranchCoroutine != null)
            {
                StopCoroutine(_newBranchCoroutine);
                _newBranchCoroutine = null;
            }

            _trailTailA.Clear();
            _trailTailB.Clear();

            _trailTailA.time = _trailTailsTime;
            _trailTailB.time = _trailTailsTime;

            // Puts the tails back under this object, undoing FirstEffectActiavtion, before
            // deactivating them.
            _trailTailA.transform.SetParent(transform, true);
            _trailTailB.transform.SetParent(transform, true);

            _trailTailA.gameObject.SetActive(false);
            _trailTailB.gameObject.SetActive(false);
        }

        private void DrawTailPositionsQueue()
        {
            // Draws a line between each pair of consecutive queued original positions; with fewer
            // than two entries nothing is drawn.
            for (int i = 0; i < _trailTailsPositions.Count - 1; i++)
                Debug.DrawLine(_trailTailsPositions[i].OriginalPosition, _trailTailsPositions[i + 1].OriginalPosition);
        }

        private void ManagePostProcessEvent()
        {
            // The timer starts at 0, so the event fires on the first active frame, then again
            // after a random interval between _minEventTime and _maxEventTime.
            if (_postProcessingTimer <= 0f)
            {
                GameEvents.DarkLightPostProcessEvent.Trigger(transform.position);
                _postProcessingTimer = Random.Range(_minEventTime, _maxEventTime);
            }
            else
                _postProcessingTimer -= Time.deltaTime;
        }

        public void FlashOnCut()
        {
            // Records the start time; Update then calls FlashingOnCut on both tails each frame
            // until the duration has passed.
            _flashCutTime = Time.time;
            _flashingAfterCut = true;
        }

        private void FlashingOnCut(TrailRenderer trail)
        {
            // The flag is cleared once the duration has passed, but this frame still sets a
            // colour; Lerp clamps its factor, so the result is the back colour.
            if (Time.time - _flashCutTime > _trailTailsFlashDuration)
                _flashingAfterCut = false;

            Color color;
            // Rises from back to cut colour over the first half and falls back over the second
            // half. Example: with a duration of 3, 0.75 s gives halfway toward the cut colour and
            // 2.25 s halfway back.
            if (Time.time - _flashCutTime < _trailTailsFlashDuration / 2)
                color = Color.Lerp(_trailTailsBackColor, _trailTailsCutFlashColor, (Time.time - _flashCutTime) / (_trailTailsFlashDuration / 2));
            else
                color = Color.Lerp(_trailTailsCutFlashColor, _trailTailsBackColor, (Time.time - _flashCutTime - _trailTailsFlashDuration / 2) / (_trailTailsFlashDuration / 2));

            // Builds a new gradient on each call, with a single colour across the trail and the
            // same alpha fade-in as in Awake.
            GradientAlphaKey[] gAlphaKeys = new GradientAlphaKey[3];
            GradientColorKey[] gColorKeys = new GradientColorKey[2];

            gAlphaKeys[0] = new GradientAlphaKey(0f, 0f);
            gAlphaKeys[1] = new GradientAlphaKey(1f, 0.1f);
            gAlphaKeys[2] = new GradientAlphaKey(1f, 1f);

            gColorKeys[0] = new GradientColorKey(color, 0f);
            gColorKeys[1] = new GradientColorKey(color, 1f);

            Gradient gradient = new Gradient();
            gradient.SetKeys(gColorKeys, gAlphaKeys);
            trail.colorGradient = gradient;
        }

        public ParticleSystemForceField GetParticleSystemForceField()
        {
            return _forceFieldToTargets;
        }
    }
}
