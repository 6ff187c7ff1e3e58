/*
 * Places a sprite on the edge of a boundaries box nearest to a tracked object and turns it to
 * match that edge. It fades the sprite in and stretches it according to how close the object is to
 * that edge. SetupCameraThreat supplies the object and the box and switches on per-frame updates;
 * Reset switches them off and hides the sprite. Each Update runs UpdateThreatPosition before
 * UpdateThreatVFX, because the second one reads the edge point the first one computes.
 */
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class CameraThreatVFX : MonoBehaviour
    {
        /// <summary>
        /// Tint chosen in SetupCameraThreat according to the tracked object's layer or tag.
        /// </summary>
        [SerializeField] private Color _enemyColor = Color.white;
        [SerializeField] private Color _darklightColor = Color.magenta;
        [SerializeField] private Color _obstacleColor = Color.white;
        [Header("Light")]
        [SerializeField] private AnimationCurve _lightIntensityCurve;

        [Header("Line legngth")]
        [SerializeField] private int _minLength = 1;
        [SerializeField] private int _maxLength = 4;
        [SerializeField] private AnimationCurve _lengthCurve;

        [Header("Boundaries offset")]
        [SerializeField] private float _horizontalOffset = 6f;
        [SerializeField] private float _verticalOffset = 6f;
        /// <summary>
        /// Distance from the edge beyond which the sprite is hidden. It is also the divisor that
        /// maps distance to the 0–1 input of both curves.
        /// </summary>
        [SerializeField] private float _boundariesMaxDistance = 6f;
                
        private SpriteRenderer _lightSprite;
        private GameObject _trackedObject;
        private BoxCollider2D _boundariesCollider;
        private bool _initialized;
        /// <summary>
        /// Edge point written by UpdateThreatPosition and read by UpdateThreatVFX in the same
        /// frame.
        /// </summary>
        private Vector2 _tmpClosestBoundPoint;
        private Vector2 _tmpClosestOffsetPoint;
        private Vector2 _tmpViewportPosition;
        private float _tmpCurrentDistance;
        private float _tmpCurrentLength;
        
        private void Awake()
        {
            _lightSprite = GetComponent<SpriteRenderer>();
            // _lightSprite must be cached before Reset, which writes its colour.
            Reset();
        }

        private void Update()
        {
            if (_initialized)
            {
                UpdateThreatPosition();
                UpdateThreatVFX();
            }
        }

        #region UpdateInfo

        private void UpdateThreatPosition()
        {
            // The point starts at the object's position. Each branch then replaces one coordinate
            // with a box edge, leaving a point on that edge directly across from the object.
            _tmpClosestBoundPoint = _trackedObject.transform.position;
            // Viewport coordinates run from 0 to 1 across the camera view, with 0.5 at the centre.
            // The quadrant together with the comparison of x against y or 1 - y picks the nearest
            // edge. For (0.1, 0.3) the left edge is chosen at rotation 0; for (0.3, 0.1) the
            // bottom edge is chosen at rotation 90. If either coordinate is exactly 0.5, no branch
            // matches: the edge point stays at the object's own position and the previous offset
            // point is reused.
            _tmpViewportPosition = CameraManager.Instance.CameraMain.WorldToViewportPoint(_trackedObject.transform.position);            

            if (_tmpViewportPosition.x < 0.5f && _tmpViewportPosition.y < 0.5f && _tmpViewportPosition.x <= _tmpViewportPosition.y)
            {                               
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.min.x);                
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.min.x + _horizontalOffset);
                // Rotation depends on the edge: 0 for left, 90 for bottom, -90 for top, 180 for
                // right.
                transform.eulerAngles = transform.eulerAngles.SetZ(0);                
            }
            else if (_tmpViewportPosition.x < 0.5f && _tmpViewportPosition.y < 0.5f && _tmpViewportPosition.x > _tmpViewportPosition.y)
            {                
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.min.y);                
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.min.y + _verticalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(90);
            }
            else if (_tmpViewportPosition.x < 0.5f && _tmpViewportPosition.y > 0.5f && _tmpViewportPosition.x <= 1 - _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.min.x);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.min.x + _horizontalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(0);
            }
            else if (_tmpViewportPosition.x < 0.5f && _tmpViewportPosition.y > 0.5f && _tmpViewportPosition.x > 1 - _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.max.y);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.max.y - _verticalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(-90);
            }
            else if (_tmpViewportPosition.x > 0.5f && _tmpViewportPosition.y > 0.5f && _tmpViewportPosition.x >= _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.max.x);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.max.x - _horizontalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(180);
            }
            else if (_tmpViewportPosition.x > 0.5f && _tmpViewportPosition.y > 0.5f && _tmpViewportPosition.x < _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.max.y);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.max.y - _verticalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(-90);
            }
            else if (_tmpViewportPosition.x > 0.5f && _tmpViewportPosition.y < 0.5f && _tmpViewportPosition.x >= 1 - _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.max.x);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetX(_boundariesCollider.bounds.max.x - _horizontalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(180);
            }
            else if (_tmpViewportPosition.x > 0.5f && _tmpViewportPosition.y < 0.5f && _tmpViewportPosition.x < 1 - _tmpViewportPosition.y)
            {
                _tmpClosestBoundPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.min.y);
                _tmpClosestOffsetPoint = _tmpClosestBoundPoint.SetY(_boundariesCollider.bounds.min.y + _verticalOffset);
                transform.eulerAngles = transform.eulerAngles.SetZ(90);
            }

            // Converting the Vector2 offset point to a position sets z to 0.
            transform.position = _tmpClosestOffsetPoint;
        }

        private void UpdateThreatVFX()
        {
            // Because only one coordinate was snapped, this is the object's distance to the chosen
            // edge along a single axis.
            _tmpCurrentDistance = Vector2.Distance(_trackedObject.transform.position, _tmpClosestBoundPoint);

            if (_tmpCurrentDistance <= _boundariesMaxDistance)
            {
                // Lerp(0, 1, t) clamps t to 0–1 and otherwise returns t, so alpha is the curve
                // value. Example: distance 3 with max 6 evaluates both curves at 0.5. If the
                // length curve returns 0.5 there, the Y scale is 1 + (4 - 1) * 0.5 = 2.5.
                _lightSprite.SetAlpha(Mathf.Lerp(0f, 1f,
                    _lightIntensityCurve.Evaluate(_tmpCurrentDistance / _boundariesMaxDistance)));                
                transform.localScale = transform.localScale.SetY(Mathf.Lerp(_minLength, _maxLength,
                    _lengthCurve.Evaluate(_tmpCurrentDistance / _boundariesMaxDistance)));
            }
            else
            {
                // Beyond the max distance only the alpha is cleared; the Y scale keeps its last
                // value.
                _lightSprite.SetAlpha(0);                
            }
        }

        #endregion

        /// <summary>
        /// Called from Awake and by the manager before returning the object to the pool. The colour
        /// goes back to the enemy tint at zero alpha.
        /// </summary>
        internal void Reset()
        {
            _trackedObject = null;
            _boundariesCollider = null;
            transform.localPosition = Vector3.zero;
            transform.eulerAngles = Vector3.zero;
            _lightSprite.color = _enemyColor;
            _lightSprite.SetAlpha(0);
            _initialized = false;
        }

        /// <summary>
        /// The layer is checked before the tag, so an object on the AI character layer gets the
        /// enemy colour even if it also has the dark-light tag. Setting _initialized last lets
        /// Update drive the VFX from the next frame.
        /// </summary>
        internal void SetupCameraThreat(GameObject gameObject, BoxCollider2D outerBoundaries)
        {            
            _trackedObject = gameObject;
            _boundariesCollider = outerBoundaries;

            if (gameObject.layer.Equals(GameLayersAndTags.L_AI_CHARACTER))
            {                
                _lightSprite.color = _enemyColor;
            }
            else if (gameObject.CompareTag(GameLayersAndTags.T_DARK_LIGHT_AGENT))
            {                
                _lightSprite.color = _darklightColor;
            }
            else
            {                
                _lightSprite.color = _obstacleColor;
            }

            _initialized = true;
        }
    }
}
