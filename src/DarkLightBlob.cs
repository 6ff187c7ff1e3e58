/*
 * Drives a blob of fixed sprite nodes and smaller wandering little nodes that is shown or hidden
 * as Active changes. Switch calls StartNode to show the nodes, or ResetNode to hide them and
 * scatter the little nodes to random positions and scales. During the Play state only, Update
 * starts the MoveLittleNodes coroutine when Active becomes true and stops it when Active becomes
 * false. An AlternativeFireExplosion event kills a non-invincible blob that is on camera: its
 * collider is disabled, the death sound plays and a tween moves it along z, and the tween's
 * completion clears Active and calls ResetNode.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(DarkLightAgentSoundEffects))]
    public class DarkLightBlob : ActiveElement, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        /// <summary>
        /// Disabled while the blob is hidden or dying. Its bounds also feed the on-camera test used
        /// by the explosion handler and by the coroutine.
        /// </summary>
        [SerializeField] private Collider2D _collider;
        /// <summary>
        /// When set, explosion events never kill this blob.
        /// </summary>
        [SerializeField] private bool _invincible;
        
        [SerializeField] private List<Transform> _fixedNodes = new List<Transform>();
        
        [Header("Little nodes movements")]
        [SerializeField] private LittleNode[] _lnNodes;
        /// <summary>
        /// Magnitude range for each little-node move. A move crosses to the other side of the
        /// centre on one axis, at a distance in [min, max]. The max also bounds the random square
        /// used when the nodes are reset.
        /// </summary>
        [SerializeField][Min(0)] private float _lnMinMovements = 0.1f;
        [SerializeField][Min(0)] private float _lnMaxMovements = 0.5f;
        [SerializeField][Min(0)] private float _lnMovementTime = 0.5f;
        /// <summary>
        /// Random pause drawn after each move starts, so one full move cycle lasts _lnMovementTime
        /// plus this pause.
        /// </summary>
        [SerializeField][Min(0)] private float _lnMovementMinPause = 5f;
        [SerializeField][Min(0)] private float _lnMovementMaxPause = 10f;
        [SerializeField] private AnimationCurve _lnMovementCurve = new AnimationCurve();
        
        /// <summary>
        /// Range for the uniform x and y scale picked for a little node on reset and on each scale
        /// change.
        /// </summary>
        [SerializeField][Min(0)] private float _lnMinScale = 0.5f;
        [SerializeField][Min(0)] private float _lnMaxScale = 1.5f;
        /// <summary>
        /// Compared with a node's starting scale at each scale rollover; see the check in
        /// MoveLittleNodes.
        /// </summary>
        [SerializeField][Min(0)] private float _lnInitialScale = 0.1f;
        [SerializeField][Min(0)] private float _lnScaleDuration = 0.5f;
        /// <summary>
        /// StartNode gives this duration to every little node before MoveLittleNodes may switch it
        /// to _lnScaleDuration.
        /// </summary>
        [SerializeField][Min(0)] private float _lnInitialScaleDuration = 0.5f;
        [SerializeField][Min(0)] private float _lnScaleMinPause = 2f;
        [SerializeField][Min(0)] private float _lnScaleMaxPause = 5f;
        [SerializeField] private AnimationCurve _lnScaleCurve = new AnimationCurve();
        
        [Header("Sounds")]
        [SerializeField] private DarkLightAgentSoundEffects _sfx;
        
        [Header("Death")]
        [SerializeField] private float _deathFadeTime = 0.5f;
        [SerializeField] private AnimationCurve _deathFadeCurve = new AnimationCurve();
        private Vector3 _tempPosition;
        private Vector2 _isOnCameraNormalization = new Vector2();
        /// <summary>
        /// Frame of the last IsOnCamera evaluation. Together with _isOnCamera it caches one answer
        /// per frame.
        /// </summary>
        private int _isOnCameraFrame;
        private bool _isOnCamera;
        /// <summary>
        /// Target z of the death tween. StartNode and ResetNode put z back to 0.
        /// </summary>
        private static float _FINAL_DEATH_Z_POSITION = 0.99999f;
        
        private Tween _deathTween;
        
        private Coroutine _lnCoroutine;
        /// <summary>
        /// Shared by all instances and reused on every yield, so waiting does not allocate a new
        /// instruction each time.
        /// </summary>
        private static WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private static WaitForSeconds _waitForHalfSecond = new WaitForSeconds(0.5f);
        private Vector2 _lnTempLocalPosition;
        private Vector3 _lnTempLocalScale;
        private float _lnDeltaTime;
        /// <summary>
        /// Records that Update has already reacted to Active being true, so the coroutine starts
        /// once per activation rather than every frame.
        /// </summary>
        private bool _started;
        private int i;
        
        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();
            
            // One random colour is shared by every sprite under all fixed nodes, while each little
            // node gets its own colour below.
            Color tempColor = new Color(Random.value, Random.value, Random.value);
            foreach (Transform fixedNode in _fixedNodes)
            {
                foreach (SpriteRenderer spriteRenderer in fixedNode.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.color = tempColor;
                }
            }

            for (i = 0; i < _lnNodes.Length; i++)
            {
                tempColor = new Color(Random.value, Random.value, Random.value);
                foreach (SpriteRenderer spriteRenderer in _lnNodes[i].Node.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.color = tempColor;
                }
            }
        }

        private void Update()
        {
            // Activation changes are only acted on in the Play state. A change made in another
            // state is picked up on the first Play frame after it.
            if(GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) return;
            
            if (Active && !_started)
            {
                _started = true;
                
                // Kills any running death tween so its completion callback cannot clear Active and
                // hide a blob that has just started.
                if(_deathTween is not null) _deathTween.Kill();
                // Stops the previous coroutine handle before starting a new one, so two loops
                // never animate the same nodes.
                if(_lnCoroutine is not null) StopCoroutine(_lnCoroutine);
                _lnCoroutine = StartCoroutine(MoveLittleNodes());
            }
            else if(!Active && _started)
            {
                _started = false;
                
                if(_lnCoroutine is not null) StopCoroutine(_lnCoroutine);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventRegister.MMEventStartListening<GameEvents.AlternativeFireExplosion>(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventRegister.MMEventStopListening<GameEvents.AlternativeFireExplosion>(this);
            
            // Clearing the flag lets the next Play-state Update with Active set start
            // MoveLittleNodes again after re-enabling.
            _started = false;
        }

        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            // Only blobs whose collider bounds intersect the camera frustum react to the
            // explosion.
            if(!IsOnCamera(true)) return;

            if (_invincible) return;

            KillNode();
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Killing the tween first keeps a pending death completion from running Active = false
            // and ResetNode after the loaded state is applied.
            if(_deathTween is not null) _deathTween.Kill();
            
            base.OnMMEvent(eventType);
        }

        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            base.OnMMEvent(eventType);
        }

        /// <summary>
        /// Returns early for an uninitialized or already active blob, so the Switch call below only
        /// happens from the inactive state.
        /// </summary>
        public void ActivateClouds()
        {
            if(!_initialized) return;
            if(Active) return;
            
            Switch();
        }
        
        protected override void Switch()
        {
            base.Switch();
            // Active as left by base.Switch picks which of the two node routines runs.
            if (Active)
            {
                StartNode();
            }
            else
            {
                ResetNode();
            }
        }

        private void ResetNode()
        {
            _collider.enabled = false;
            _sfx.StopMoveEvent();

            // Returns z to 0 after a death tween has moved it toward _FINAL_DEATH_Z_POSITION.
            _tempPosition = transform.position;
            _tempPosition.z = 0;
            transform.position = _tempPosition;

            foreach (Transform fixedNode in _fixedNodes)
            {
                fixedNode.gameObject.SetActive(false);
            }
            for (i = 0; i < _lnNodes.Length; i++)
            {
                _lnNodes[i].Node.gameObject.SetActive(false);
            }
            
            // Scattering happens while the nodes are hidden, so the next StartNode shows them at
            // fresh positions and scales.
            ResetLittleNodes();
        }

        private void ResetLittleNodes()
        {
            for (i = 0; i < _lnNodes.Length; i++)
            {
                // Each axis is drawn independently in [-max, max]. With the default 0.5, a node
                // lands in a 1 by 1 square around the centre.
                _lnTempLocalPosition.x = Random.Range(-_lnMaxMovements, _lnMaxMovements);
                _lnTempLocalPosition.y = Random.Range(-_lnMaxMovements, _lnMaxMovements);
                _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                
                // The same value goes to x and y so nodes keep their proportions. The defaults
                // give a scale between 0.5 and 1.5.
                _lnTempLocalScale.x = Random.Range(_lnMinScale, _lnMaxScale);
                _lnTempLocalScale.y = _lnTempLocalScale.x;
                _lnNodes[i].Node.localScale = _lnTempLocalScale;
                
                // Called on the array element itself, so the struct stored in _lnNodes is changed.
                // The zeroed timers make MoveLittleNodes start a new move cycle on its first pass
                // once Time.time exceeds _lnMovementTime.
                _lnNodes[i].ResetVariables();
            }
            // Sets z, along with x and y, to 1 for the scale writes in MoveLittleNodes, which
            // assign only x and y of this field.
            _lnTempLocalScale = Vector3.one;
        }
        
        public void StartNode()
        {
            // Stops a death tween in progress so its completion does not hide the blob again right
            // after it is shown.
            if(_deathTween is not null) _deathTween.Kill();
            _collider.enabled = true;
            _tempPosition = transform.position;
            _tempPosition.z = 0;
            transform.position = _tempPosition;

            foreach (Transform fixedNode in _fixedNodes)
            {
                fixedNode.gameObject.SetActive(true);
            }
            for (i = 0; i < _lnNodes.Length; i++)
            {
                _lnNodes[i].Node.gameObject.SetActive(true);
                // Gives each node's first scale change the initial duration; ResetVariables had
                // left ScaleTime at 0.
                _lnNodes[i].ScaleTime = _lnInitialScaleDuration;
            }
        }

        /// <summary>
        /// Starts dying without touching Active. Active is cleared and the nodes hidden only when
        /// the death tween completes, so the blob stays active for _deathFadeTime seconds.
        /// </summary>
        public void KillNode()
        {
            _collider.enabled = false;
            _sfx.StopMoveEvent();
            _sfx.PlayDeathEvent();
            PlayDeathEffects();
        }

        private void PlayDeathEffects()
        {
            if(_deathTween is not null) _deathTween.Kill();
            // Eases z to _FINAL_DEATH_Z_POSITION. Only the OnComplete callback ends the death by
            // clearing Active and calling ResetNode, and killing this tween skips that callback.
            _deathTween = transform.DOMoveZ(_FINAL_DEATH_Z_POSITION, _deathFadeTime).SetEase(_deathFadeCurve).OnComplete((() =>
            {
                Active = false;
                ResetNode();
            }));
        }
        
        private IEnumerator MoveLittleNodes()
        {
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            // Runs until Update stops it. Each pass either sleeps half a second while off camera,
            // or updates every little node from elapsed Time.time, so animation speed does not
            // depend on how often a pass runs.
            while (true)
            {
                if (IsOnCamera(true))
                {
                    // On camera, a pass runs every other frame.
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
                    // Elapsed time in the node's current move cycle, which is _lnMovementTime of
                    // motion followed by MovementPause of rest.
                    _lnDeltaTime = Time.time - _lnNodes[i].MovementTimer;
                    // A finished cycle starts a new one: the start position and time are recorded
                    // and a new pause is drawn. The node itself is first moved on a later pass.
                    if (_lnDeltaTime > _lnMovementTime + _lnNodes[i].MovementPause)
                    {
                        _lnNodes[i].LastPosition = _lnNodes[i].Node.localPosition;
                        _lnNodes[i].MovementTimer = Time.time;
                        _lnNodes[i].MovementPause = Random.Range(_lnMovementMinPause, _lnMovementMaxPause);
                        
                        // Picks the axis with even odds, then targets the other side of the centre
                        // on that axis. For example, with the defaults and x = 0.2, a horizontal
                        // move targets an x between -0.5 and -0.1 and leaves y unchanged.
                        if (Random.Range(0f, 1f) >= 0.5f)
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
                        // A move changes only one axis, so a differing x marks a horizontal move;
                        // otherwise y is interpolated. With _lnMovementTime 0.5 and 0.25 s
                        // elapsed, the curve is evaluated at 0.5.
                        if (_lnNodes[i].LastPosition.x != _lnNodes[i].Destination.x)
                        {
                            _lnTempLocalPosition.x = Mathf.Lerp(_lnNodes[i].LastPosition.x, _lnNodes[i].Destination.x, _lnMovementCurve.Evaluate(_lnDeltaTime/_lnMovementTime));
                            _lnTempLocalPosition.y = _lnNodes[i].Destination.y;
                        }
                        else
                        {
                            _lnTempLocalPosition.x = _lnNodes[i].Destination.x;
                            _lnTempLocalPosition.y = Mathf.Lerp(_lnNodes[i].LastPosition.y, _lnNodes[i].Destination.y, _lnMovementCurve.Evaluate(_lnDeltaTime/_lnMovementTime));
                        }
                        _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                        
                    }
                    
                    // Scale runs its own cycle of ScaleTime of change plus ScalePause of rest,
                    // timed independently of movement.
                    _lnDeltaTime = Time.time - _lnNodes[i].ScaleTimer;
                    if (_lnDeltaTime > _lnNodes[i].ScaleTime + _lnNodes[i].ScalePause)
                    {
                        _lnNodes[i].LastScale = _lnNodes[i].Node.localScale.x;
                        _lnNodes[i].ScaleTimer = Time.time;
                        _lnNodes[i].ScalePause = Random.Range(_lnScaleMinPause, _lnScaleMaxPause);
                        _lnNodes[i].NewScale = Random.Range(_lnMinScale, _lnMaxScale);
                        
                        // ScaleTime switches to _lnScaleDuration at a rollover whose starting
                        // scale differs from _lnInitialScale. While the starting scale equals that
                        // value, the duration set by StartNode stays.
                        if (_lnNodes[i].LastScale != _lnInitialScale && _lnNodes[i].ScaleTime != _lnScaleDuration)
                        {
                            _lnNodes[i].ScaleTime = _lnScaleDuration;
                        }
                    }
                    else if (_lnDeltaTime <= _lnNodes[i].ScaleTime)
                    {
                        // Lerps from LastScale to NewScale using the curve at elapsed / ScaleTime,
                        // and applies the result to x and y alike.
                        _lnTempLocalScale.x = Mathf.Lerp(_lnNodes[i].LastScale, _lnNodes[i].NewScale, _lnScaleCurve.Evaluate(_lnDeltaTime/_lnNodes[i].ScaleTime));
                        _lnTempLocalScale.y = _lnTempLocalScale.x;
                        _lnNodes[i].Node.localScale = _lnTempLocalScale;
                    }
                }
                
            }
            // ReSharper disable once IteratorNeverReturns
        }

        /// <summary>
        /// Caches one answer per frame. The first call in a frame decides the result, and later
        /// calls in that frame get it back whatever withBounds they pass.
        /// </summary>
        private bool IsOnCamera(bool withBounds = false)
        {
            if (_isOnCameraFrame == Time.frameCount) return _isOnCamera;

            _isOnCameraFrame = Time.frameCount;
            
            if (withBounds)
            {
                // Bounds mode tests the collider's bounding box against the frustum planes stored
                // by CameraManager, so a blob partly on screen counts.
                _isOnCamera =
                    GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes,
                        _collider.bounds);
                        
                return _isOnCamera;
            }
            
            // Point mode checks only the transform position, which counts as on camera when both
            // viewport coordinates lie in [0, 1].
            _isOnCameraNormalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            _isOnCamera =
                _isOnCameraNormalization.x >= 0 &&
                _isOnCameraNormalization.x <= 1 &&
                _isOnCameraNormalization.y >= 0 &&
                _isOnCameraNormalization.y <= 1;

            return _isOnCamera;
        }
        
        /// <summary>
        /// Holds one little node's transform and its move and scale timing state. Because the
        /// struct lives in an array, fields are changed through _lnNodes[i]; changing a local copy
        /// would leave the array untouched.
        /// </summary>
        [System.Serializable]
        public struct LittleNode
        {
            public Transform Node;
            
            [HideInInspector] public Vector2 Destination;
            [HideInInspector] public Vector2 LastPosition;
            [HideInInspector] public float MovementPause;
            /// <summary>
            /// Time.time at which the current move cycle began. ScaleTimer plays the same role for
            /// scale.
            /// </summary>
            [HideInInspector] public float MovementTimer;
            
            [HideInInspector] public float NewScale;
            [HideInInspector] public float LastScale;
            [HideInInspector] public float ScalePause;
            [HideInInspector] public float ScaleTimer;
            /// <summary>
            /// Length of the scale change in the current cycle. It is set by StartNode and
            /// MoveLittleNodes and zeroed by ResetVariables.
            /// </summary>
            [HideInInspector] public float ScaleTime;

            /// <summary>
            /// Makes the current local position and x scale both the start and the end of a
            /// finished move and scale, so the next interpolation cannot jump the node.
            /// </summary>
            public void ResetVariables()
            {
                Destination = Node.localPosition;
                LastPosition = Node.localPosition;
                MovementPause = 0f;
                MovementTimer = 0f;
                
                NewScale = Node.localScale.x;
                LastScale = Node.localScale.x;
                ScalePause = 0f;
                ScaleTimer = 0f;
                ScaleTime = 0f;
            }
        }
    }
}
