/*
 * Animates a set of little child nodes around a fixed node, and plays a death move when stopped.
 * Start randomizes colors, spawn positions and scales. Update then drives each little node every
 * frame through a four-state cycle: forward along the shared Direction while shrinking, back the
 * opposite way, a random pause, then a sideways move while enlarging. All per-node progress lives
 * in the LittleNode structs of the array, and a Timer of zero marks the setup frame of a state.
 * StopVisualEffects halts that cycle and tweens this object's Z with DOTween; OnEnable undoes
 * both, and each node resumes the cycle where it left off.
 */
using UnityEngine;
using DG.Tweening;
namespace SelveRa.EvbeLia
{
    public class DarkLightAgentVisualEffectsV2 : MonoBehaviour
    {
        /// <summary>
        /// Its SpriteRenderer children all receive one shared random color in Start; this node is
        /// never moved here.
        /// </summary>
        [SerializeField] private Transform _fixedNode;
        #region Little Nodes

        /// <summary>
        /// Per-node animation state. Because it is a struct held in an array, every update writes
        /// through _lnNodes[i] directly; copying an element into a local and editing that copy
        /// would leave the array unchanged.
        /// </summary>
        [System.Serializable]
        public struct LittleNode
        {
            public Transform Node;
            [HideInInspector] public LittleNodeState State;
            /// <summary>
            /// Target local position of the current move. Only one axis differs from LastPosition,
            /// and the lerp code relies on that to pick the moving axis.
            /// </summary>
            [HideInInspector] public Vector2 Destination;
            [HideInInspector] public Vector2 LastPosition;
            /// <summary>
            /// Copy of the shared _direction taken at the start of each forward move, so the back
            /// and sideways moves follow it even if Direction changes mid-cycle.
            /// </summary>
            [HideInInspector] public Vector2 Direction;
            /// <summary>
            /// Seconds to wait in the Pause state, chosen at the start of each forward move.
            /// </summary>
            [HideInInspector] public float Pause;
            /// <summary>
            /// Seconds spent in the current state; zero also means the state's setup has not run
            /// yet.
            /// </summary>
            [HideInInspector] public float Timer;
            /// <summary>
            /// NewScale and LastScale are the uniform scales at the end and start of a scaling
            /// move; only x is read from the transform, and it is copied to y.
            /// </summary>
            [HideInInspector] public float NewScale;
            [HideInInspector] public float LastScale;

            /// <summary>
            /// Puts the node at rest at its current transform, so the first forward setup starts
            /// from there. NewScale is left alone because the forward setup always overwrites it
            /// before use.
            /// </summary>
            public void ResetVariables()
            {
                State = LittleNodeState.ForwardShrinking;
                Destination = (Vector2) this.Node.transform.localPosition;
                LastPosition = (Vector2) this.Node.transform.localPosition;
                Direction = Vector2.zero;
                Pause = 0;
                Timer = 0;
                LastScale = Node.localScale.x;
            }
        }

        /// <summary>
        /// SourceMovement runs these in order: ForwardShrinking, Backward, Pause,
        /// OrtogonalEnlarging, then ForwardShrinking again.
        /// </summary>
        public enum LittleNodeState
        {
            ForwardShrinking,
            Backward,
            Pause,
            OrtogonalEnlarging
        }

        /// <summary>
        /// Back-move distance range, placed on the side opposite Direction. The result is an
        /// absolute local coordinate measured from the parent's origin, not an offset from the
        /// node.
        /// </summary>
        [SerializeField] [Min(0)] private float _lnMinMovementsToBack = 0.1f;
        
        [SerializeField] [Min(0)] private float _lnMaxMovementsToBack = 0.1f;
        
        /// <summary>
        /// Forward destination range along Direction, also absolute: with 0.3..0.5 and Direction
        /// right, the node goes to some x in 0.3..0.5 whatever its x was. Start also uses the max
        /// as the half-width of the spawn square.
        /// </summary>
        [SerializeField] [Min(0)] private float _lnMaxMovementsToDirection = 0.5f;

        [SerializeField] [Min(0)] private float _lnMinMovementsToDirection = 0.5f;

        /// <summary>
        /// Sideways destination is picked in -range..range on the axis perpendicular to Direction.
        /// </summary>
        [SerializeField] private float _lnOrthogonalMovementsRange = 0.5f;
        
        /// <summary>
        /// Duration in seconds of every move (forward, back, sideways); Timer divided by this is
        /// the 0..1 input to the curves.
        /// </summary>
        [SerializeField] [Min(0)] private float _lnMovementTime = 0.5f;
        
        [SerializeField] [Min(0)] private float _lnMovementMinPause = 5f;

        [SerializeField] [Min(0)] private float _lnMovementMaxPause = 10f;
        
        /// <summary>
        /// Maps normalized time to the lerp factor for position in all three moving states.
        /// </summary>
        [SerializeField] private AnimationCurve _lnMovementCurve = new AnimationCurve();

        /// <summary>
        /// Shrink target range used by the forward move; the enlargement range below is used by the
        /// sideways move.
        /// </summary>
        [SerializeField] [Min(0)] private float _lnMinShrinking = 0.5f;
        
        [SerializeField] [Min(0)] private float _lnMaxShrinking = 0.5f;
        
        [SerializeField] [Min(0)] private float _lnMinEnlargement = 1.5f;
        
        [SerializeField] [Min(0)] private float _lnMaxEnlargement = 1.5f;

        [SerializeField] private AnimationCurve _lnShrinkingCurve = new AnimationCurve();

        [SerializeField] private AnimationCurve _lnEnlargementCurve = new AnimationCurve();

        [Space]
        [SerializeField] private LittleNode[] _lnNodes;

        #endregion
        #region Death

        [Header("Death")]
        [SerializeField] private float _deathFadeTime = 0.5f;
        [SerializeField] private AnimationCurve _deathFadeCurve = new AnimationCurve();
        /// <summary>
        /// Kept so a running death tween can be killed before a new one starts, or when the object
        /// is enabled again.
        /// </summary>
        private Tween _deathTween;
        /// <summary>
        /// World Z that the death tween moves this transform to.
        /// </summary>
        private float _FINAL_DEATH_Z_POSITION = 0.99999f;

        #endregion

        /// <summary>
        /// Shared direction, with each axis stored as -1, 0 or 1 by the setter; Start sets it to
        /// down.
        /// </summary>
        private Vector2 _direction;
        /// <summary>
        /// False while the death tween runs; Update skips all little-node movement then.
        /// </summary>
        private bool _playEffects;

        // We use temporal variables for being able to deal with the lerp & curves outside.
        private Vector2 _lnTempLocalPosition;
        /// <summary>
        /// Scratch scale written into each node; its z must stay 1.
        /// </summary>
        private Vector3 _lnTempLocalScale;
        /// <summary>
        /// Loop index kept as a field and shared by Start and SourceMovement; it holds nothing
        /// meaningful between calls.
        /// </summary>
        private int i;

        public Vector2 Direction
        {
            get => _direction;
            // Only signs survive: (0.3, -2) becomes (1, -1). The movement code checks x before y,
            // so a diagonal value moves nodes horizontally, and (0, 0) falls into the downward
            // branch.
            set
            {
                _direction.x = value.x == 0 ? 0 : Mathf.Sign(value.x);
                _direction.y = value.y == 0 ? 0 : Mathf.Sign(value.y);
            }
        }
        private void Start()
        {
            var randomColor = new Color(Random.value, Random.value, Random.value);
            foreach (var sprite in _fixedNode.GetComponentsInChildren<SpriteRenderer>())
            { sprite.color = randomColor; }
            
            for (i = 0; i < _lnNodes.Length; i++) // Initialize the nodes with the variables by randomness:
            {
                // Spawn anywhere in the square of half-width _lnMaxMovementsToDirection; a max of
                // 0.5 gives x and y each in -0.5..0.5.
                _lnNodes[i].Node.localPosition = new Vector2(Random.Range(-_lnMaxMovementsToDirection, _lnMaxMovementsToDirection), Random.Range(-_lnMaxMovementsToDirection, _lnMaxMovementsToDirection));
                // Initial scale spans from the smallest shrink to the largest enlargement; x of
                // the scratch vector is borrowed here.
                _lnTempLocalScale.x = Random.Range(_lnMinShrinking, _lnMaxEnlargement);
                _lnNodes[i].Node.localScale = new Vector3(_lnTempLocalScale.x, _lnTempLocalScale.x, 1);
                // Must follow the position and scale writes, because it records them as
                // LastPosition and LastScale.
                _lnNodes[i].ResetVariables(); // By default, the starting state will be `ForwardShrinking`.
                
                randomColor = new Color(Random.value, Random.value, Random.value);
                foreach (var sprite in _lnNodes[i].Node.GetComponentsInChildren<SpriteRenderer>())
                { sprite.color = randomColor; }
            }

            // Restores the scratch vector after the loop borrowed x, so later scale writes get y
            // and z of 1 until y is overwritten.
            _lnTempLocalScale = Vector3.one;

            _direction = Vector2.down;
        }
        
        /// <summary>
        /// Editor gizmos: two squares centred on the object's world position, with half-widths
        /// equal to the minimum back distance and the maximum forward distance.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;
            // To-back range square:
            Gizmos.DrawWireCube(transform.position,
                new Vector3(_lnMinMovementsToBack * 2, _lnMinMovementsToBack * 2, 0));
            // To-front range square:
            Gizmos.DrawWireCube(transform.position,
                new Vector3(_lnMaxMovementsToDirection * 2, _lnMaxMovementsToDirection * 2, 0));
        }

        /// <summary>
        /// Node states, timers and positions are not reset here.
        /// </summary>
        private void OnEnable()
        {
            // Need reset stuff all when the previous node has faded away and the pool is requesting to spawn it again
            _playEffects = true;
            // Killing first stops an unfinished death tween from pushing Z away again after it is
            // set to 0 below.
            if (_deathTween != null)
                _deathTween.Kill();
            // Ensure the entity is in the same Z than an alive node
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        }

        private void Update()
        {
            if (_playEffects) // This disables the effect's movements when the node is fading away
                SourceMovement();
        }
        
        // Lots of ifs...
        private void SourceMovement()
        {
            // We apply the same movements to the source nodes (little nodes). 
            for (i = 0; i < _lnNodes.Length; i++)
            {
                if (_lnNodes[i].State == LittleNodeState.ForwardShrinking)
                {
                    // Setup frame. Timer is 0 only right after entering the state or after spawn,
                    // and the deltaTime added at the end moves it past setup.
                    if (_lnNodes[i].Timer == 0)
                    {
                        _lnNodes[i].LastPosition = _lnNodes[i].Node.localPosition;
                        _lnNodes[i].Pause = Random.Range(_lnMovementMinPause, _lnMovementMaxPause);
                        // Snapshot of the shared direction, used for the rest of this cycle.
                        _lnNodes[i].Direction = _direction;
                        
                        // We need to set a new destiny in the position and scale:
                        if (_lnNodes[i].Direction.x > 0)
                        { // Next movement destiny is the right of the game:
                            _lnNodes[i].Destination.x = Random.Range(_lnMinMovementsToDirection, _lnMaxMovementsToDirection);
                            _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                        }
                        else if (_lnNodes[i].Direction.x < 0)
                        { // Next movement destiny is the left of the game:
                            _lnNodes[i].Destination.x = -Random.Range(_lnMinMovementsToDirection, _lnMaxMovementsToDirection);
                            _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                        }
                        else if (_lnNodes[i].Direction.y > 0)
                        { // Next movement destiny is the top of the game:
                            _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                            _lnNodes[i].Destination.y = Random.Range(_lnMinMovementsToDirection, _lnMaxMovementsToDirection);
                        }
                        else
                        { // We move to the bottom:
                            _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                            _lnNodes[i].Destination.y = -Random.Range(_lnMinMovementsToDirection, _lnMaxMovementsToDirection);
                        }
                        
                        _lnNodes[i].LastScale = _lnNodes[i].Node.localScale.x;
                        // Shrink target; the move lerps from the current scale to this.
                        _lnNodes[i].NewScale = Random.Range(_lnMinShrinking, _lnMaxShrinking);
                        
                        _lnNodes[i].Timer += Time.deltaTime;
                    }
                    else 
                    {
                        _lnNodes[i].Timer += Time.deltaTime;
                        
                        // While within the move time, position and scale follow the curves; with
                        // _lnMovementTime 0.5 and Timer 0.25, the curves are evaluated at 0.5.
                        if (_lnNodes[i].Timer <= _lnMovementTime)
                        { // We move to the destiny
                            // The setup changed only one axis of the destination, so comparing x
                            // picks the moving axis, and the other axis is held at the destination
                            // value.
                            if (_lnNodes[i].LastPosition.x != _lnNodes[i].Destination.x)
                            { // We are moving in the X axis:
                                _lnTempLocalPosition.x = Mathf.Lerp(_lnNodes[i].LastPosition.x, _lnNodes[i].Destination.x, 
                                    _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                                _lnTempLocalPosition.y = _lnNodes[i].Destination.y;
                            }
                            else
                            { // We are moving in the Y axis:
                                _lnTempLocalPosition.x = _lnNodes[i].Destination.x;
                                _lnTempLocalPosition.y = Mathf.Lerp(_lnNodes[i].LastPosition.y, _lnNodes[i].Destination.y, 
                                    _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                            }
                            
                            _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                            
                            _lnTempLocalScale.x = Mathf.Lerp(_lnNodes[i].LastScale, _lnNodes[i].NewScale, 
                                _lnShrinkingCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                            _lnTempLocalScale.y = _lnTempLocalScale.x;
                            _lnNodes[i].Node.localScale = _lnTempLocalScale;
                        }
                        else // We change its state and reset the timer:
                        {
                            // On the frame Timer passes the move time nothing is written, so the
                            // node keeps the last sampled position and scale rather than being
                            // snapped to the exact destination.
                            _lnNodes[i].State = LittleNodeState.Backward;
                            _lnNodes[i].Timer = 0;
                        }
                    }
                }
                else if (_lnNodes[i].State == LittleNodeState.Backward)
                {
                    // Setup flips the destination to the side opposite the node's stored
                    // Direction. Pause and scale are not touched, so the back move keeps the
                    // shrunken size.
                    if (_lnNodes[i].Timer == 0)
                    { // Same as forward-shrinking but we need to move to the backward position:
                        _lnNodes[i].LastPosition = _lnNodes[i].Node.localPosition;
                        
                        if (_lnNodes[i].Direction.x > 0)
                        { // We are moving to the right, now backward is the left of the source:
                            _lnNodes[i].Destination.x = -Random.Range(_lnMinMovementsToBack, _lnMaxMovementsToBack);
                            _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                        }
                        else if (_lnNodes[i].Direction.x < 0) // Now backward is the right of the source:
                        {
                            _lnNodes[i].Destination.x = Random.Range(_lnMinMovementsToBack, _lnMaxMovementsToBack);
                            _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                        }
                        else if (_lnNodes[i].Direction.y > 0) // The next one will be at the bottom of the source:
                        {
                            _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                            _lnNodes[i].Destination.y = -Random.Range(_lnMinMovementsToBack, _lnMaxMovementsToBack);
                        }
                        else
                        { // The next one will be at the top:
                            _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                            _lnNodes[i].Destination.y = Random.Range(_lnMinMovementsToBack, _lnMaxMovementsToBack);
                        }
                        
                        _lnNodes[i].Timer += Time.deltaTime;
                    }
                    else 
                    {
                        _lnNodes[i].Timer += Time.deltaTime;
                        
                        if (_lnNodes[i].Timer <= _lnMovementTime)
                        { // We move to the destiny using the same lerp than before:
                            if (_lnNodes[i].LastPosition.x != _lnNodes[i].Destination.x)
                            { // We are moving in the X axis:
                                _lnTempLocalPosition.x = Mathf.Lerp(_lnNodes[i].LastPosition.x, _lnNodes[i].Destination.x, 
                                    _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                                _lnTempLocalPosition.y = _lnNodes[i].Destination.y;
                            }
                            else
                            { // We are moving in the Y axis:
                                _lnTempLocalPosition.x = _lnNodes[i].Destination.x;
                                _lnTempLocalPosition.y = Mathf.Lerp(_lnNodes[i].LastPosition.y, _lnNodes[i].Destination.y, 
                                    _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                            }
                            
                            _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                        }
                        else // We change its state and reset the timer:
                        {
                            // Timer restarts at 0 so the Pause state counts up to the Pause chosen
                            // in the forward setup.
                            _lnNodes[i].State = LittleNodeState.Pause;
                            _lnNodes[i].Timer = 0;
                        }
                    }
                }
                else if (_lnNodes[i].State == LittleNodeState.Pause) // We check if pause ended:
                {
                    _lnNodes[i].Timer += Time.deltaTime;

                    // Pause has no setup frame of its own, so the sideways move is prepared here
                    // when the wait ends, and OrtogonalEnlarging starts straight with its lerp.
                    if (_lnNodes[i].Timer > _lnNodes[i].Pause)
                    {
                        _lnNodes[i].State = LittleNodeState.OrtogonalEnlarging;
                        _lnNodes[i].Timer = 0;
                        _lnNodes[i].LastPosition = _lnNodes[i].Node.localPosition;
                        
                        // Perpendicular axis: a vertical Direction (x == 0, including the zero
                        // vector) moves on x, anything else on y.
                        if (_lnNodes[i].Direction.x == 0) // If we were moving ortogonal:
                        {
                            _lnNodes[i].Destination.x = Random.Range(-_lnOrthogonalMovementsRange, _lnOrthogonalMovementsRange);
                            _lnNodes[i].Destination.y = _lnNodes[i].Node.localPosition.y;
                        }
                        else
                        {
                            _lnNodes[i].Destination.x = _lnNodes[i].Node.localPosition.x;
                            _lnNodes[i].Destination.y = Random.Range(-_lnOrthogonalMovementsRange, _lnOrthogonalMovementsRange);
                        }
                        
                        _lnNodes[i].LastScale = _lnNodes[i].Node.localScale.x;
                        _lnNodes[i].NewScale = Random.Range(_lnMinEnlargement, _lnMaxEnlargement);
                    }
                }
                else if (_lnNodes[i].State == LittleNodeState.OrtogonalEnlarging) // Same as others, but different signature.
                {
                    // Same lerp as the other moving states, but scale follows the enlargement
                    // curve toward a target from the enlargement range.
                    _lnNodes[i].Timer += Time.deltaTime;

                    if (_lnNodes[i].Timer <= _lnMovementTime)
                    { // We move to the destiny using the same lerp than before:
                        if (_lnNodes[i].LastPosition.x != _lnNodes[i].Destination.x)
                        { // We are moving in the X axis:
                            _lnTempLocalPosition.x = Mathf.Lerp(_lnNodes[i].LastPosition.x, _lnNodes[i].Destination.x, 
                                _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                            _lnTempLocalPosition.y = _lnNodes[i].Destination.y;
                        }
                        else
                        { // We are moving in the Y axis:
                            _lnTempLocalPosition.x = _lnNodes[i].Destination.x;
                            _lnTempLocalPosition.y = Mathf.Lerp(_lnNodes[i].LastPosition.y, _lnNodes[i].Destination.y, 
                                _lnMovementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                        }
                            
                        _lnNodes[i].Node.localPosition = _lnTempLocalPosition;
                        
                        _lnTempLocalScale.x = Mathf.Lerp(_lnNodes[i].LastScale, _lnNodes[i].NewScale, 
                            _lnEnlargementCurve.Evaluate(_lnNodes[i].Timer / _lnMovementTime));
                        _lnTempLocalScale.y = _lnTempLocalScale.x;
                        _lnNodes[i].Node.localScale = _lnTempLocalScale;
                    }
                    else // We change its state and reset the timer:
                    {
                        // Back to the start of the cycle; Timer 0 makes the next frame run the
                        // forward setup, which copies the current _direction again.
                        _lnNodes[i].State = LittleNodeState.ForwardShrinking;
                        _lnNodes[i].Timer = 0;
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Starts the death: moves world Z to the final value over _deathFadeTime with the curve as
        /// easing, and stops the little-node cycle. Calling it again restarts the tween from the
        /// current Z.
        /// </summary>
        public void StopVisualEffects()
        {
            // First we check if the tween is playing and kill it if it is the case:
            if (_deathTween != null)
                _deathTween.Kill();

            _deathTween = transform.DOMoveZ(_FINAL_DEATH_Z_POSITION, _deathFadeTime).SetEase(_deathFadeCurve);
            _playEffects = false;
        }

        /// <summary>
        /// Duration of the death tween, so a caller can wait that long.
        /// </summary>
        public float GetDeathTime() => _deathFadeTime;
    }
}
