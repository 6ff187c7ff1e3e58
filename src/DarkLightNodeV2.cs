/*
 * Runs one pooled grid marker that sits on a pathfinding node, keeps a list of
 * DarkLightNodeSupport links, and sends itself back to the pool once the last link is removed.
 * StartNode must run first: it places the object, creates the link list and starts the coroutines.
 * While it is alive, ShiftPosition sways the marker along one axis, MoveLittleNodes drifts and
 * rescales child sprites, and EmitParticlesFromGround, started only by a random roll, sends
 * particles from nearby ground toward it. All three read the axis from CheckNodeDirection and
 * pause while IsOnCamera is false. A light-layer collision or an alternative-fire event tells
 * every link to react, and KillNode stops the animation and returns the object to LevelManager.
 */
using DG.Tweening;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Listens for AlternativeFireExplosion events while enabled. Its link list is created by
    /// StartNode, so AddNewDarkLightNode and RemoveDarkLightNode need StartNode to have run first.
    /// </summary>
    public class DarkLightNodeV2 : MonoBehaviour, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        /// <summary>
        /// Seconds between a non-instant KillNode and the object going back to the pool. This is
        /// separate from _deathFadeTime, which sets how long the Z fade tween runs.
        /// </summary>
        [SerializeField, Min(0)] private float _deathDuration = 1;

        /// <summary>
        /// Seconds one sway tween takes. _shiftOffset is how far the marker moves to each side of
        /// its start position on the chosen axis.
        /// </summary>
        [SerializeField] private float _shiftTime = 3;
        [SerializeField] private float _shiftOffset = 0.5f;
        [SerializeField] private AnimationCurve _shiftCurve = new AnimationCurve();

        /// <summary>
        /// Seconds of each wait between sway tweens, and of each wait while the marker is off
        /// camera. It is read once in Awake into a cached WaitForSeconds.
        /// </summary>
        [SerializeField] private float _shiftPause = 5;

        [SerializeField] private Collider2D _collider;

        /// <summary>
        /// Range for the distance a little node moves from the origin of its parent, drawn afresh
        /// for each move.
        /// </summary>
        [SerializeField, Min(0)] private float _lnMinMovements = 0.1f;
        [SerializeField, Min(0)] private float _lnMaxMovements = 0.5f;
        [SerializeField, Min(0)] private float _lnMovementTime = 0.5f;
        [SerializeField, Min(0)] private float _lnMovementMinPause = 5;
        [SerializeField, Min(0)] private float _lnMovementMaxPause = 10;
        [SerializeField] private AnimationCurve _lnMovementCurve = new AnimationCurve();
        /// <summary>
        /// Range for the uniform scale a little node grows or shrinks to. _lnInitialScale is
        /// compared with LastScale to decide when a node leaves its first, initial-length scale
        /// cycle.
        /// </summary>
        [SerializeField, Min(0)] private float _lnMinScale = 0.5f;
        [SerializeField, Min(0)] private float _lnMaxScale = 1.5f;
        [SerializeField, Min(0)] private float _lnInitialScale = 0.1f;
        [SerializeField, Min(0)] private float _lnScaleDuration = 0.5f;
        [SerializeField, Min(0)] private float _lnInitialScaleDuration = 0.5f;
        [SerializeField, Min(0)] private float _lnScaleMinPause = 2;
        [SerializeField, Min(0)] private float _lnScaleMaxPause = 5;
        [SerializeField] private AnimationCurve _lnScaleCurve = new AnimationCurve();

        /// <summary>
        /// Chance, from 0 to 1, that StartNode starts the ground-particle coroutine. At 0.1 about
        /// one marker in ten emits.
        /// </summary>
        [SerializeField, Range(0, 1)] private float _pgProbability = 0.1f;
        [SerializeField, Min(0)] private float _pgMaxDistanceGround = 10;
        [SerializeField] private float _pgMinDuration = 2;
        [SerializeField] private float _pgMaxDuration = 5;
        [SerializeField, Min(0)] private float _pgStartDelay = 5;
        [SerializeField, Min(0)] private float _pgSpawnDuration = 0.3f;
        [SerializeField, Min(0)] private float _pgMinPause = 1;
        [SerializeField] private AnimationCurve _pgSpawnCurve = new AnimationCurve();
        /// <summary>
        /// Largest sine sway, in world units, of a particle beside its straight path.
        /// _pgMaxRotationSpeed is degrees added each frame, not each second.
        /// </summary>
        [SerializeField, Min(0)] private float _pgSinMaxAmplitude = 3;
        [SerializeField, Min(0)] private float _pgMaxRotationSpeed = 5;

        [Header("Death")]
        [SerializeField] private float _deathFadeTime = 0.5f;
        [SerializeField] private AnimationCurve _deathFadeCurve = new AnimationCurve();
        /// <summary>
        /// When true, every marker reacts to the alternative-fire event. When false, only a marker
        /// whose collider bounds lie inside the camera frustum reacts.
        /// </summary>
        [SerializeField] private bool _deathAlwaysWithAlternativeFire = true;

        public int OriginalTag { get; private set; }
        public string ID => _id;

        private string _id;

        /// <summary>
        /// Per-frame cache for IsOnCamera. A frame number of -1 matches no real frame, so the first
        /// call always computes a result.
        /// </summary>
        private Vector2 _isOnCameraNormalization = Vector2.zero;
        private int _isOnCameraFrame = -1;
        private bool _isOnCamera = false;

        /// <summary>
        /// Support links attached to this marker. A new list is made in each StartNode, so it is
        /// null until the first StartNode.
        /// </summary>
        private List<DarkLightNodeSupport> _darkLightNodes;

        private Coroutine _deathCoroutine;
        private Tween _deathTween;

        [Header("Shifting")]
        [SerializeField] private Transform _fixedNode;
        private Vector2 _shiftStartPosition;
        /// <summary>
        /// Cached sway tweens, one per target side. They are built with auto-kill off so they can
        /// be restarted, which is why StartNode sets them to null: their end values were computed
        /// from the previous start position.
        /// </summary>
        private Tween _shiftTweenPosX, _shiftTweenNegX, _shiftTweenPosY, _shiftTweenNegY;
        private bool _shiftContinue;
        private Coroutine _shiftNodeCoroutine;

        private Vector2 _shiftDirection;
        private Vector2 _checkNodeDirection; // (1, 0) = Left, Right - (0, 1) = Up, Down
        private float _checkNodeDirectionDistanceX = 0;
        private float _checkNodeDirectionDistanceY = 0;

        [Header("Little nodes movements")]
        [SerializeField] private LittleNode[] _lnNodes;
        private bool _lnContinue;
        private Coroutine _lnCoroutine;
        private Vector2 _lnTempLocalPosition;
        private Vector3 _lnTempLocalScale;
        private float _lnDeltaTime;

        [Header("Particles from ground")]
        [SerializeField] private LayerMask _pgGroundMask;
        [SerializeField] private ParticleGround[] _pgParticles;
        /// <summary>
        /// Z depth used both as the death-fade target and as the parked depth of hidden ground
        /// particles.
        /// </summary>
        private static float _FINAL_DEATH_Z_POSITION = 0.99999f;
        private static Vector3 _pgDisablePosition = new Vector3(0, 0, _FINAL_DEATH_Z_POSITION);
        private bool _pgEmit;
        private Coroutine _pgCoroutine;
        private Vector3 _pgStartPosition;
        private Vector3 _pgTempPosition;
        private RaycastHit2D _pgRay;
        private bool _pgContinue;
        private float _pgDeltaTime;

        [SerializeField] private LayerMask _lightLayerMask;

        #region Variables

        /// <summary>
        /// Shared yield instructions, so the coroutines allocate nothing on each wait.
        /// </summary>
        private static WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private static WaitForSeconds _waitForHalfSecond = new WaitForSeconds(0.5f);

        /// <summary>
        /// One loop counter shared by every method and coroutine. Each loop that uses it contains
        /// no yield, so two coroutines never interleave inside the same loop.
        /// </summary>
        private int i;
        /// <summary>
        /// Built in Awake from the serialized times. Changing those fields later has no effect on
        /// these waits.
        /// </summary>
        private WaitForSeconds _waitShiftMinPause, _waitDeathDuration, _waitParticlesFromGroundDelay;

        #endregion

        #region UNITY

        /// <summary>
        /// Runs once per pooled object, before any StartNode. It randomizes the little nodes and
        /// parks the particles.
        /// </summary>
        private void Awake()
        {
            // Reads the identifier from the UUID component on the same object.
            _id = GetComponent<UUID>().ID;

            ResetLittleNodes();
            ResetParticlesFromGround();

            _waitShiftMinPause = new WaitForSeconds(_shiftPause);
            _waitDeathDuration = new WaitForSeconds(_deathDuration);
            _waitParticlesFromGroundDelay = new WaitForSeconds(_pgStartDelay);

            // PRUEBA
            Color _tempColor = new Color(Random.value, Random.value, Random.value);
            // Gives the fixed node's sprites one random color and each little node its own, so
            // markers can be told apart on screen.
            for (int i = 0; i < _fixedNode.GetComponentsInChildren<SpriteRenderer>().Length; i++)
            {
                _fixedNode.GetComponentsInChildren<SpriteRenderer>()[i].color = _tempColor;
            }
            for (int i = 0; i < _lnNodes.Length; i++)
            {
                _tempColor = new Color(Random.value, Random.value, Random.value);
                for (int j = 0; j < _lnNodes[i].Node.GetComponentsInChildren<SpriteRenderer>().Length; j++)
                {
                    _lnNodes[i].Node.GetComponentsInChildren<SpriteRenderer>()[j].color = _tempColor;
                }
            }
            // PRUEBA
        }

        private void OnEnable()
        {
            EventRegister.MMEventStartListening(this);
        }

        /// <summary>
        /// Pooled objects are disabled when returned, so clearing here leaves tweens, coroutines
        /// and the Z depth ready for the next StartNode.
        /// </summary>
        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);

            ResetNode();
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // The bitwise OR leaves the mask unchanged only if the mask already holds the layer's
            // bit. For example, layer 8 adds bit 256, and the test passes only when bit 256 is
            // already set.
            if (_lightLayerMask == (_lightLayerMask | (1 << other.gameObject.layer)))
            {
                // Kill DarkLightNode
                while (_darkLightNodes.Count > 0)
                {
                    // Always calls the first entry and loops until the list is empty. The loop
                    // ends only if those calls take entries out of the list, as
                    // RemoveDarkLightNode does.
                    _darkLightNodes[0].CollisionWithLight();
                }
            }
        }

        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            if (_deathAlwaysWithAlternativeFire || IsOnCamera(true))
            {
                // Kill DarkLightNodes
                while (_darkLightNodes.Count > 0)
                {
                    // Same drain as the light collision, but through the alternative-fire reaction
                    // of each link.
                    _darkLightNodes[0].CollisionWithAlternativeFire();
                }
            }
        }

        #endregion

        #region ResetNodeAndVariables

        /// <summary>
        /// Stops every coroutine and tween this object can own, then puts it back to its
        /// spawn-ready look.
        /// </summary>
        private void ResetNode()
        {
            if (_shiftNodeCoroutine != null)
            {
                StopCoroutine(_shiftNodeCoroutine);
            }
            if (_deathCoroutine != null)
            {
                StopCoroutine(_deathCoroutine);
            }
            if (_darkLightNodes != null)
            {
                _darkLightNodes.Clear();
            }
            if (_deathTween != null)
            {
                _deathTween.Kill();
            }
            _shiftTweenPosX?.Kill();
            _shiftTweenNegX?.Kill();
            _shiftTweenPosY?.Kill();
            _shiftTweenNegY?.Kill();
            if (_lnCoroutine != null)
            {
                StopCoroutine(_lnCoroutine);
            }
            if (_pgCoroutine != null)
            {
                StopCoroutine(_pgCoroutine);
            }

            // Z goes back to 0 because the death tween moves it toward _FINAL_DEATH_Z_POSITION.
            _collider.enabled = false;
            _shiftStartPosition = Vector2.zero;
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
            ResetLittleNodes(); // Reset little nodes positions and scale
            ResetParticlesFromGround();
        }

        /// <summary>
        /// Gives each little node a random offset in the ±_lnMaxMovements square and a random
        /// uniform scale. It then copies those values into the node's own timers and targets, so
        /// MoveLittleNodes starts from the real transform.
        /// </summary>
        private void ResetLittleNodes()
        {
            for (i = 0; i < _lnNodes.Length; i++)
            {
                // The offset here can be as small as zero, unlike MoveLittleNodes, which picks
                // distances of at least _lnMinMovements.
                _lnTempLocalPosition.x = UnityEngine.Random.Range(-_lnMaxMovements, _lnMaxMovements);
                _lnTempLocalPosition.y = UnityEngine.Random.Range(-_lnMaxMovements, _lnMaxMovements);
                _lnNodes[i].Node.localPosition = _lnTempLocalPosition;

                _lnTempLocalScale.x = UnityEngine.Random.Range(_lnMinScale, _lnMaxScale);
                _lnTempLocalScale.y = _lnTempLocalScale.x;
                _lnNodes[i].Node.localScale = _lnTempLocalScale;

                _lnNodes[i].ResetVariables();
            }

            // Only x and y of this shared vector are written later, so setting it to one keeps the
            // Z scale of little nodes at 1 during MoveLittleNodes.
            _lnTempLocalScale = Vector3.one;
        }

        private void ResetParticlesFromGround()
        {
            for (i = 0; i < _pgParticles.Length; i++)
            {
                _pgParticles[i].ResetVariables();
            }

            _pgEmit = false;
        }

        #endregion

        #region StartKillNode

        /// <summary>
        /// Places the marker on a grid node and starts its life. OriginalTag keeps the grid node's
        /// tag as an int for callers.
        /// </summary>
        public void StartNode(GridNode gridNode, DarkLightNodeSupport nodeSupport)
        {
            OriginalTag = (int)gridNode.Tag;
            _collider.enabled = true;
            // GridNode.position is an integer position, converted here to a world-space Vector3.
            transform.position = (Vector3)gridNode.position;
            transform.localScale = nodeSupport.AgentScale;
            _shiftStartPosition = transform.position;

            if (_shiftNodeCoroutine != null)
            {
                StopCoroutine(_shiftNodeCoroutine);
            }
            if (_lnCoroutine != null)
            {
                StopCoroutine(_lnCoroutine);
            }

            // A fresh list drops any links left from a previous use of this pooled object.
            _darkLightNodes = new List<DarkLightNodeSupport>();
            _lnContinue = true;

            for (int i = 0; i < _lnNodes.Length; i++)
            {
                // Makes the first scale change of each little node use the initial duration.
                // MoveLittleNodes switches to _lnScaleDuration later.
                _lnNodes[i].ScaleTime = _lnInitialScaleDuration;
            }

            // Forces ShiftPosition to build new tweens around the new start position, instead of
            // restarting tweens aimed at the old one.
            _shiftTweenPosX = _shiftTweenNegX = _shiftTweenPosY = _shiftTweenNegY = null;
            _shiftNodeCoroutine = StartCoroutine(ShiftPosition());
            _lnCoroutine = StartCoroutine(MoveLittleNodes());

            // Range(0f, 1f) with float arguments can return 1, so a probability of 1 always emits
            // and 0 emits only on an exact 0 roll.
            _pgEmit = UnityEngine.Random.Range(0f, 1f) <= _pgProbability;
            if (_pgEmit)
            {
                _pgCoroutine = StartCoroutine(EmitParticlesFromGround());
            }
        }

        /// <summary>
        /// Turns off collisions and stops the sway and little-node coroutines. With instantly set,
        /// it returns the object to the pool now. Otherwise it plays the Z fade and returns the
        /// object after _deathDuration.
        /// </summary>
        public void KillNode(bool instantly)
        {
            _collider.enabled = false;

            if (_shiftNodeCoroutine != null)
            {
                StopCoroutine(_shiftNodeCoroutine);
            }
            if (_lnCoroutine != null)
            {
                StopCoroutine(_lnCoroutine);
            }

            if (instantly)
            {
                // Hands the object back to the level's pool under the DarkLightNode type.
                LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightNode, gameObject);
            }
            else
            {
                // Fade first, then return after a delay, so the fade can be seen. Any earlier
                // delayed return is stopped so only one return is pending.
                PlayDeathEffects();

                if (_deathCoroutine != null)
                {
                    StopCoroutine(_deathCoroutine);
                }
                _deathCoroutine = StartCoroutine(GiveBackObjectWithDelay());
            }
        }

        #endregion

        #region DarkLightNodeLinkArray

        public void AddNewDarkLightNode(DarkLightNodeSupport newDarkLightNode)
        {
            _darkLightNodes.Add(newDarkLightNode);
        }

        /// <summary>
        /// Returns false when this removal emptied the list and the marker was killed, and true
        /// while links remain. A link not in the list leaves the list unchanged, but if the list is
        /// already empty the marker is killed again.
        /// </summary>
        public bool RemoveDarkLightNode(DarkLightNodeSupport oldDarkLightNode, bool instantly)
        {
            _darkLightNodes.Remove(oldDarkLightNode);
            if (_darkLightNodes.Count == 0)
            {
                KillNode(instantly);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports 0 before the first StartNode, when the list is still null.
        /// </summary>
        public int GetDarkLightNodeNumber() => _darkLightNodes != null ? _darkLightNodes.Count : 0;

        public void UpdateOriginalTag(int newOriginalTag) => OriginalTag = newOriginalTag;

        #endregion

        #region DeathEffects

        /// <summary>
        /// Replaces any running death tween so two Z tweens never fight over the transform.
        /// </summary>
        private void PlayDeathEffects()
        {
            if (_deathTween != null)
            {
                _deathTween.Kill();
            }

            // Eases only Z toward _FINAL_DEATH_Z_POSITION over _deathFadeTime, using
            // _deathFadeCurve.
            _deathTween = transform.DOMoveZ(_FINAL_DEATH_Z_POSITION, _deathFadeTime).SetEase(_deathFadeCurve);
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Waits the cached _deathDuration, then returns the object to the pool. KillNode and
        /// ResetNode stop this if the marker is reused first.
        /// </summary>
        private IEnumerator GiveBackObjectWithDelay()
        {
            yield return _waitDeathDuration;

            LevelManager.Instance.GiveBackObject(PooledTypes.Types.DarkLightNode, gameObject);
        }

        /// <summary>
        /// Runs in phases. It polls every half second until any link has children, then checks that
        /// every link has a father. It then asks CheckNodeDirection for the sway axis and keeps
        /// swaying until the axis check stops it. Finally it tweens back to the start position.
        /// </summary>
        private IEnumerator ShiftPosition()
        {
            _shiftContinue = true;
            // While no link has children, this loop only waits. Before StartNode creates the list,
            // the null check skips the scan.
            while (_shiftContinue)
            {            
                if (_darkLightNodes != null)
                {
                    for (i = 0; i < _darkLightNodes.Count && _shiftContinue; i++)
                    {
                        if (_darkLightNodes[i].ChildrenNodes.Count > 0)
                        {
                            _shiftContinue = false;
                        }
                    }
                }

                yield return _waitForHalfSecond;
            }
            // The same flag is reused for the next phase. It is set back to true so the father
            // check and the sway loop can run.
            _shiftContinue = true;

            for (i = 0; i < _darkLightNodes.Count && _shiftContinue; i++)
            {
                if (_darkLightNodes[i].FatherNode == null) // If this dark light node does not have father the node can't go to father's position
                {
                    _shiftContinue = false;
                }
            }

            // The assignment stores the axis in _shiftDirection for the sway loop while the same
            // expression tests it.
            if ((_shiftDirection = CheckNodeDirection()).x == -1 && _shiftDirection.y == -1)
            {
                _shiftContinue = false;
            }

            // Each pass runs one tween on the chosen axis, waits, then rechecks the axis. A (0,0)
            // axis matches neither branch, so that pass only waits.
            while (_shiftContinue)
            {
                // Off camera, no tween runs. The loop waits one _shiftPause and checks again.
                if (!IsOnCamera(true))
                {
                    yield return _waitShiftMinPause;

                    continue;
                }

                // (1,0) sways along X. The target side is the opposite of the current side. For
                // example, with start x = 10 and offset 0.5: from 10 the difference is 0, so the
                // tween goes to 9.5; from 9.5 the difference is -0.5, so the next tween goes to
                // 10.5.
                if (_shiftDirection.x == 1 && _shiftDirection.y == 0)
                {
                    if (transform.position.x - _shiftStartPosition.x < 0)
                    {
                        if (_shiftTweenPosX == null)
                        {
                            // Built once with auto-kill off. Later passes restart it with
                            // ChangeStartValue from the current position, so the end value stays
                            // start ± offset.
                            _shiftTweenPosX = transform.DOMoveX(_shiftStartPosition.x + _shiftOffset, _shiftTime).SetEase(_shiftCurve).SetAutoKill(false);
                        }
                        else
                        {
                            ((Tweener)_shiftTweenPosX).ChangeStartValue(transform.position).Restart();
                        }
                        yield return _shiftTweenPosX.WaitForCompletion();
                    }
                    else
                    {
                        if (_shiftTweenNegX == null)
                        {
                            _shiftTweenNegX = transform.DOMoveX(_shiftStartPosition.x - _shiftOffset, _shiftTime).SetEase(_shiftCurve).SetAutoKill(false);
                        }
                        else
                        {
                            ((Tweener)_shiftTweenNegX).ChangeStartValue(transform.position).Restart();
                        }
                        yield return _shiftTweenNegX.WaitForCompletion();
                    }
                }
                else if (_shiftDirection.x == 0 && _shiftDirection.y == 1)
                {
                    if (transform.position.y - _shiftStartPosition.y < 0)
                    {
                        if (_shiftTweenPosY == null)
                        {
                            _shiftTweenPosY = transform.DOMoveY(_shiftStartPosition.y + _shiftOffset, _shiftTime).SetEase(_shiftCurve).SetAutoKill(false);
                        }
                        else
                        {
                            ((Tweener)_shiftTweenPosY).ChangeStartValue(transform.position).Restart();
                        }
                        yield return _shiftTweenPosY.WaitForCompletion();
                    }
                    else
                    {
                        if (_shiftTweenNegY == null)
                        {
                            _shiftTweenNegY = transform.DOMoveY(_shiftStartPosition.y - _shiftOffset, _shiftTime).SetEase(_shiftCurve).SetAutoKill(false);
                        }
                        else
                        {
                            ((Tweener)_shiftTweenNegY).ChangeStartValue(transform.position).Restart();
                        }
                        yield return _shiftTweenNegY.WaitForCompletion();
                    }
                }

                // At least one _shiftPause wait, repeated while the roll is below 0.6. That gives
                // 2.5 waits on average, so a 5 s pause gives about 12.5 s between tweens.
                do
                {
                    yield return _waitShiftMinPause;
                }
                while (Random.Range(0, 1f) < 0.6f);

                // Links can change while the marker sways, so the axis is read again, and a (-1,x)
                // result ends the loop.
                if ((_shiftDirection = CheckNodeDirection()).x == -1)
                {
                    _shiftContinue = false;
                }
            }

            // Replaces the +X tween with a plain DOMove back to the start position, so the marker
            // comes to rest where StartNode put it.
            _shiftTweenPosX?.Kill();
            _shiftTweenPosX = transform.DOMove(_shiftStartPosition, _shiftTime);
        }

        /// <summary>
        /// Builds one sway axis from the grid positions of each link, its father and its first
        /// child. A link that sits on a straight line between father and child gives the axis
        /// across that line. (0,0) means some link has no child yet. (-1,0), from Vector3.left,
        /// means the links don't agree on one axis.
        /// </summary>
        private Vector2 CheckNodeDirection()
        {
            _checkNodeDirection = Vector2.zero;

            for (i = 0; i < _darkLightNodes.Count; i++)
            {
                // Returns as soon as it reaches a link with no child, no father, or more than one
                // child, without looking at later links.
                if (_darkLightNodes[i].ChildrenNodes.Count == 0)
                {
                    return Vector2.zero;
                }
                else if (_darkLightNodes[i].ChildrenNodes.Count > 1)
                {
                    return Vector3.left;
                }
                else if (_darkLightNodes[i].FatherNode == null)
                {
                    return Vector3.left;
                }
                else
                {
                    // Father
                    _checkNodeDirectionDistanceX = Mathf.Abs(((Vector3)_darkLightNodes[i].FatherNode.GridNode.position).x - ((Vector3)_darkLightNodes[i].GridNode.position).x);
                    _checkNodeDirectionDistanceY = Mathf.Abs(((Vector3)_darkLightNodes[i].FatherNode.GridNode.position).y - ((Vector3)_darkLightNodes[i].GridNode.position).y);

                    // Father sideways sets (0,1), an up/down sway. For example, father (0,0), node
                    // (1,0), child (2,0): the father gives X distance 1 > 0, so (0,1); the child
                    // is also sideways, so (0,1) is kept. A child at (1,1) instead has Y distance
                    // 1 > 0 while y is already 1, so the result is (-1,0).
                    if (_checkNodeDirectionDistanceX > _checkNodeDirectionDistanceY) // Checks if father is in left/right sides
                    {
                        if (_checkNodeDirection.x == 1)
                        {
                            return Vector3.left;
                        }
                        else if (_checkNodeDirection.y != 1)
                        {
                            _checkNodeDirection.Set(0, 1);
                        }
                    }
                    else
                    {
                        if (_checkNodeDirection.y == 1)
                        {
                            return Vector3.left;
                        }
                        else if (_checkNodeDirection.x != 1)
                        {
                            _checkNodeDirection.Set(1, 0);
                        }
                    }

                    // Children (only the first for simplicity)
                    _checkNodeDirectionDistanceX = Mathf.Abs(((Vector3)_darkLightNodes[i].ChildrenNodes[0].GridNode.position).x - ((Vector3)_darkLightNodes[i].GridNode.position).x);
                    _checkNodeDirectionDistanceY = Mathf.Abs(((Vector3)_darkLightNodes[i].ChildrenNodes[0].GridNode.position).y - ((Vector3)_darkLightNodes[i].GridNode.position).y);

                    // The child is tested like the father. Because _checkNodeDirection carries
                    // over from the father and from earlier links, every link must give the same
                    // axis, or the result is (-1,0).
                    if (_checkNodeDirectionDistanceX > _checkNodeDirectionDistanceY) // Checks if children is in left/right sides
                    {
                        if (_checkNodeDirection.x == 1)
                        {
                            return Vector3.left;
                        }
                        else if (_checkNodeDirection.y != 1)
                        {
                            _checkNodeDirection.Set(0, 1);
                        }
                    }
                    else
                    {
                        if (_checkNodeDirection.y == 1)
                        {
                            return Vector3.left;
                        }
                        else if (_checkNodeDirection.x != 1)
                        {
                            _checkNodeDirection.Set(1, 0);
                        }
                    }
                }
            }

            // Reached only when every link has exactly one child and a father and all of them
            // agree. Each such link sets the result to (0,1) or (1,0).
            return _checkNodeDirection;
        }

        /// <summary>
        /// Drives every little node from its own timers. Each node moves along one axis across its
        /// parent's origin, rests for a random pause, and separately lerps its uniform scale. The
        /// loop has no exit of its own and runs until StopCoroutine.
        /// </summary>
        private IEnumerator MoveLittleNodes()
        {
            // Two frame waits before the first update.
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;

            while (_lnContinue)
            {
                // When bounds are on camera, each pass updates after two frame waits. Off camera
                // it checks every half second and leaves the nodes untouched.
                if (IsOnCamera(true))
                {
                    yield return _waitForEndOfFrame;
                    yield return _waitForEndOfFrame;
                }
                else
                {
                    yield return _waitForHalfSecond;
                    continue;
                }

                for (i = 0; i < _lnNodes.Length; i++)
                {
                    #region Movements

                    // A new move starts once its time plus the last pause has passed. For example,
                    // with a time of 0.5 and a pause of 7, the node moves for 0.5 s and rests
                    // until 7.5 s after the move began. The first move comes at once because the
                    // timer and pause start at 0. LittleNode is a struct, so every write goes
                    // through the array index.
                    if ((_lnDeltaTime = Time.time - _lnNodes[i].MovementTimer) > _lnMovementTime + _lnNodes[i].MovementPause)
                    {
                        _lnNodes[i].LastPosition = _lnNodes[i].Node.localPosition;

                        _lnNodes[i].MovementTimer = Time.time;
                        _lnNodes[i].MovementPause = Random.Range(_lnMovementMinPause, _lnMovementMaxPause);

                        // Even odds of X or Y. The target lands on the other side of 0 on that
                        // axis, and the other coordinate stays where it is.
                        if (Random.Range(0, 1f) >= 0.5f)
                        {
                            if (_lnNodes[i].Node.localPosition.x < 0)
                            {
                                _lnNodes[i].Destination.x = Random.Range(_lnMinMovements, _lnMaxMovements);
                                _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                            }
                            else
                            {
                                _lnNodes[i].Destination.x = -Random.Range(_lnMinMovements, _lnMaxMovements);
                                _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                            }
                        }
                        else
                        {
                            if (_lnNodes[i].Node.localPosition.y < 0)
                            {
                                _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                                _lnNodes[i].Destination.y = Random.Range(_lnMinMovements, _lnMaxMovements);
                            }
                            else
                            {
                                _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                                _lnNodes[i].Destination.y = -Random.Range(_lnMinMovements, _lnMaxMovements);
                            }
                        }
                    }
                    else if (_lnDeltaTime <= _lnMovementTime)
                    {
                        // A change in X means a horizontal move, so only X is lerped. Otherwise
                        // only Y is lerped. The curve input runs from 0 to 1 over _lnMovementTime.
                        if (_lnNodes[i].LastPosition.x != _lnNodes[i].Destination.x)
                        {
                            _lnTempLocalPosition.x = Mathf.Lerp(_lnNodes[i].LastPosition.x, _lnNodes[i].Destination.x, _lnMovementCurve.Evaluate(_lnDeltaTime / _lnMovementTime));
                            _lnTempLocalPosition.y = _lnNodes[i].Destination.y;
                        }
                        else
                        {
                            _lnTempLocalPosition.x = _lnNodes[i].Destination.x;
                            _lnTempLocalPosition.y = Mathf.Lerp(_lnNodes[i].LastPosition.y, _lnNodes[i].Destination.y, _lnMovementCurve.Evaluate(_lnDeltaTime / _lnMovementTime));
                        }

                        _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                    }

                    #endregion

                    #region Scaling

                    // Scaling uses its own timer. It starts a new target when ScaleTime plus
                    // ScalePause has passed and lerps within the first ScaleTime seconds.
                    if ((_lnDeltaTime = Time.time - _lnNodes[i].ScaleTimer) > _lnNodes[i].ScaleTime + _lnNodes[i].ScalePause)
                    {
                        _lnNodes[i].LastScale = _lnNodes[i].Node.localScale.x;

                        _lnNodes[i].ScaleTimer = Time.time;
                        _lnNodes[i].ScalePause = Random.Range(_lnScaleMinPause, _lnScaleMaxPause);

                        _lnNodes[i].NewScale = Random.Range(_lnMinScale, _lnMaxScale);

                        // ScaleTime was set to the initial duration by StartNode. The first time a
                        // scale change starts from a scale other than exactly _lnInitialScale, it
                        // switches to _lnScaleDuration, and this change already applies to the
                        // scale change just begun.
                        if (_lnNodes[i].LastScale != _lnInitialScale && _lnNodes[i].ScaleTime != _lnScaleDuration)
                        {
                            _lnNodes[i].ScaleTime = _lnScaleDuration;
                        }
                    }
                    else if (_lnDeltaTime <= _lnNodes[i].ScaleTime)
                    {
                        // Only x and y are lerped. Z comes from the shared vector, which
                        // ResetLittleNodes set to 1.
                        _lnTempLocalScale.x = Mathf.Lerp(_lnNodes[i].LastScale, _lnNodes[i].NewScale, _lnScaleCurve.Evaluate(_lnDeltaTime / _lnNodes[i].ScaleTime));
                        _lnTempLocalScale.y = _lnTempLocalScale.x;
                        _lnNodes[i].Node.localScale = _lnTempLocalScale;
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Looks for ground beside the marker, then cycles the particles between it and the marker.
        /// Each particle goes from hidden, to rising from the ground depth to Z 0, to travelling to
        /// the marker, and back to hidden. If no ground is found, the coroutine ends without
        /// showing any particle.
        /// </summary>
        private IEnumerator EmitParticlesFromGround()
        {
            _pgContinue = true;
            _pgRay = default;

            // Needs the ground to spawn
            while (_pgContinue)
            {
                yield return _waitParticlesFromGroundDelay;

                // The Vector2 axis is stored in a Vector3 field, so its z is 0 and only x and y
                // matter in the checks below.
                _pgTempPosition = CheckNodeDirection(); // Using as temporal variable (not using other variable)

                // (-1,0) stops the search with no raycast, and _pgRay stays default, so nothing is
                // emitted. (0,0) means children aren't linked yet, so it waits another
                // _pgStartDelay.
                if (_pgTempPosition.x == -1 && _pgTempPosition.y == 0)
                {
                    _pgContinue = false;
                }
                else if (_pgTempPosition.x == 0 && _pgTempPosition.y == 0)
                {
                    continue;
                }
                else
                {
                    _pgContinue = false;

                    // Casts along the sway axis, first to a random side and then to the other, up
                    // to _pgMaxDistanceGround on _pgGroundMask layers. An X axis casts left/right,
                    // anything else casts up/down.
                    if (_pgTempPosition.x == 1)
                    {
                        if (Random.value <= 0.5f)
                        {
                            _pgRay = Physics2D.Raycast(transform.position, Vector2.right, _pgMaxDistanceGround, _pgGroundMask);

                            if (!_pgRay)
                            {
                                _pgRay = Physics2D.Raycast(transform.position, Vector2.left, _pgMaxDistanceGround, _pgGroundMask);
                            }
                        }
                        else
                        {
                            _pgRay = Physics2D.Raycast(transform.position, Vector2.left, _pgMaxDistanceGround, _pgGroundMask);

                            if (!_pgRay)
                            {
                                _pgRay = Physics2D.Raycast(transform.position, Vector2.right, _pgMaxDistanceGround, _pgGroundMask);
                            }
                        }
                    }
                    else
                    {
                        Debug.DrawRay(transform.position, Vector3.up, Color.white, 10);
                        if (Random.value <= 0.5f)
                        {
                            _pgRay = Physics2D.Raycast(transform.position, Vector2.up, _pgMaxDistanceGround, _pgGroundMask);

                            if (!_pgRay)
                            {
                                _pgRay = Physics2D.Raycast(transform.position, Vector2.down, _pgMaxDistanceGround, _pgGroundMask);
                            }
                        }
                        else
                        {
                            _pgRay = Physics2D.Raycast(transform.position, Vector2.down, _pgMaxDistanceGround, _pgGroundMask);

                            if (!_pgRay)
                            {
                                _pgRay = Physics2D.Raycast(transform.position, Vector2.up, _pgMaxDistanceGround, _pgGroundMask);
                            }
                        }
                    }
                }
            }
            // A RaycastHit2D converts to true only when it hit a collider, so a failed search ends
            // the coroutine here.
            _pgContinue = _pgRay;

            if (_pgContinue)
            {
                // The hit point is kept at the parked depth, so each particle starts hidden behind
                // the scene at the ground.
                _pgStartPosition = _pgRay.point;
                _pgStartPosition.z = _FINAL_DEATH_Z_POSITION;
            }

            for (i = 0; i < _pgParticles.Length; i++)
            {
                // Staggers the first appearances one full cycle apart. For example, with a minimum
                // pause of 1 and a maximum duration of 5, particles appear at 0, 6 and 12 seconds
                // of on-camera time.
                _pgParticles[i].Pause = i * (_pgMinPause + _pgMaxDuration);
            }
            // Uses the point test, not the bounds test. The cache in IsOnCamera returns whatever
            // result was computed first in the frame.
            while (_pgContinue)
            {
                if (IsOnCamera(false))
                {
                    yield return _waitForEndOfFrame;
                }
                else
                {
                    yield return _waitForHalfSecond;
                    continue;
                }

                for (i = 0; i < _pgParticles.Length; i++)
                {
                    // Time is added only on on-camera passes, so particle cycles freeze while the
                    // marker is off screen.
                    _pgParticles[i].Timer += Time.deltaTime;

                    switch (_pgParticles[i].State)
                    {
                        case ParticleGroundState.Disable:

                            // A hidden particle becomes active after its pause and restarts its
                            // timer for the spawn phase.
                            if (_pgParticles[i].Timer > _pgParticles[i].Pause)
                            {
                                _pgParticles[i].State = ParticleGroundState.Spawning;
                                _pgParticles[i].Particle.gameObject.SetActive(true);
                                _pgParticles[i].Timer = 0;
                            }

                            break;

                        case ParticleGroundState.Spawning:

                            _pgTempPosition = _pgStartPosition;
                            // During spawning, the particle stays at the ground point and only Z
                            // eases from the parked depth to 0 over _pgSpawnDuration.
                            _pgTempPosition.z = Mathf.Lerp(_pgStartPosition.z, 0, _pgSpawnCurve.Evaluate(_pgParticles[i].Timer / _pgSpawnDuration));
                            _pgParticles[i].Particle.position = _pgTempPosition;
                            if (_pgParticles[i].Timer > _pgSpawnDuration)
                            {
                                _pgParticles[i].State = ParticleGroundState.Moving;
                                _pgParticles[i].Timer = 0;
                                // Takes the marker's position at this moment as the target. Later
                                // sways of the marker don't redirect a particle already in flight.
                                _pgParticles[i].Destination = transform.position;
                                _pgParticles[i].Duration = Random.Range(_pgMinDuration, _pgMaxDuration);
                                _pgParticles[i].Angle = 0;
                                _pgParticles[i].SinAmplitude = Random.Range(-_pgSinMaxAmplitude, _pgSinMaxAmplitude);
                                _pgParticles[i].RotationSpeed = Random.Range(-_pgMaxRotationSpeed, _pgMaxRotationSpeed);

                                _pgTempPosition.z = 0;
                                _pgParticles[i].Particle.position = _pgTempPosition;
                            }

                            break;

                        case ParticleGroundState.Moving:

                            // Vector2.Lerp is assigned to a Vector3, so Z is 0 while the particle
                            // travels.
                            _pgTempPosition = Vector2.Lerp(_pgStartPosition, _pgParticles[i].Destination, _pgSpawnCurve.Evaluate(_pgParticles[i].Timer / _pgParticles[i].Duration));

                            // The angle runs from 0 to π over the trip, so the sine sway is 0 at
                            // both ends and largest halfway.
                            _pgParticles[i].Angle = Mathf.PI / _pgParticles[i].Duration * _pgParticles[i].Timer;
                            // If the ground lies straight above or below the marker, the sway is
                            // added to X. If it lies straight to the side, the sway is added to Y.
                            // In any other case, the path stays straight.
                            if (_pgStartPosition.x == _pgParticles[i].Destination.x)
                            {
                                _pgTempPosition.x = _pgStartPosition.x + Mathf.Sin(_pgParticles[i].Angle) * _pgParticles[i].SinAmplitude;
                            }
                            else if (_pgStartPosition.y == _pgParticles[i].Destination.y)
                            {
                                _pgTempPosition.y = _pgStartPosition.y + Mathf.Sin(_pgParticles[i].Angle) * _pgParticles[i].SinAmplitude;
                            }
                            _pgParticles[i].Particle.position = _pgTempPosition;
                            // Adds RotationSpeed degrees of Z rotation on every on-camera frame.
                            _pgParticles[i].Particle.Rotate(0, 0, _pgParticles[i].RotationSpeed);

                            if (_pgParticles[i].Timer > _pgParticles[i].Duration)
                            {
                                _pgParticles[i].State = ParticleGroundState.Disable;
                                _pgParticles[i].Timer = 0;
                                // Pause plus travel time always adds up to _pgMinPause +
                                // _pgMaxDuration. For example, with 1 + 5 and a 3 s trip, the
                                // particle waits 3 s before spawning again.
                                _pgParticles[i].Pause = _pgMinPause + _pgMaxDuration - _pgParticles[i].Duration;
                                _pgParticles[i].Particle.gameObject.SetActive(false);
                                _pgParticles[i].Particle.position = _pgStartPosition;
                            }

                            break;
                    }
                }
            }
        }

        #endregion

        #region CheckOnCamera

        /// <summary>
        /// The first call in each frame computes the result and stores it for the rest of that
        /// frame, whatever withBounds is on later calls. With bounds, it tests the collider's AABB
        /// against the stored camera frustum planes. Without bounds, it checks that the pivot's
        /// viewport point lies within 0..1 on both axes.
        /// </summary>
        private bool IsOnCamera(bool withBounds = false)
        {
            // Saves repeating the camera test when several coroutines ask in the same frame.
            if (_isOnCameraFrame == Time.frameCount)
            {
                return _isOnCamera;
            }

            _isOnCameraFrame = Time.frameCount;

            if (withBounds)
            {
                // Needs _collider to be assigned. Its bounds still exist while the collider is
                // disabled.
                _isOnCamera = GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds);
                return _isOnCamera;
            }

            // The Vector3 result is stored in a Vector2, so depth is ignored and a point behind
            // the camera can still pass.
            _isOnCameraNormalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);

            _isOnCamera = _isOnCameraNormalization.x >= 0 && _isOnCameraNormalization.x <= 1 &&
                          _isOnCameraNormalization.y >= 0 && _isOnCameraNormalization.y <= 1;

            return _isOnCamera;
        }

        #endregion

        #region ClassesAndEnum

        /// <summary>
        /// Per-little-node state. Only Node is set in the inspector. The hidden fields are timers
        /// and targets written by MoveLittleNodes.
        /// </summary>
        [System.Serializable]
        public struct LittleNode
        {
            public Transform Node;
            [HideInInspector] public Vector2 Destination, LastPosition;
            [HideInInspector] public float MovementPause, MovementTimer;
            [HideInInspector] public float NewScale, LastScale, ScalePause, ScaleTimer, ScaleTime;

            /// <summary>
            /// Copies the node's current position and X scale into both the start and target
            /// values. It zeroes the timers, so the next MoveLittleNodes pass starts a move and a
            /// scale change at once.
            /// </summary>
            public void ResetVariables()
            {
                Destination = Node.localPosition;
                LastPosition = Node.localPosition;
                MovementPause = 0;
                MovementTimer = 0;
                NewScale = Node.localScale.x;
                LastScale = Node.localScale.x;
                ScalePause = 0;
                ScaleTimer = 0;
                ScaleTime = 0;
            }
        }

        /// <summary>
        /// Per-particle state for EmitParticlesFromGround. Only Particle is assigned in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public struct ParticleGround
        {
            [SerializeField] public Transform Particle;

            [HideInInspector] public ParticleGroundState State;
            [HideInInspector] public float Duration, Timer, Pause;
            [HideInInspector] public Vector2 Destination;
            [HideInInspector] public float Angle, SinAmplitude, RotationSpeed;

            /// <summary>
            /// Parks the particle at the world origin at the hidden depth and puts it back in the
            /// Disable state. The active state of its game object is left unchanged.
            /// </summary>
            public void ResetVariables()
            {
                Particle.position = _pgDisablePosition;
                State = ParticleGroundState.Disable;
                Duration = 0;
                Timer = 0;
                Pause = 0;
            }
        }

        /// <summary>
        /// A particle cycles through these states in order, from Disable to Spawning to Moving and
        /// back to Disable.
        /// </summary>
        public enum ParticleGroundState
        {
            Disable = 0,
            Spawning = 1,
            Moving = 2
        }

        #endregion
    }
}
