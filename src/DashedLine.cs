/*
 * Feeds dash settings to the sprite's shader through a MaterialPropertyBlock, so only this
 * renderer's values change and the shared material is left alone. Start applies the serialized
 * values, OnValidate reapplies them when they are edited in the Inspector, and ChangeParameters
 * lets other code set new ones.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DashedLine : MonoBehaviour
    {
        private const string MIN_DISTANCE = "_MinDistance";
        private const string MAX_DISTANCE = "_MaxDistance";
        private const string NUMBER_DASHES = "_NumberOfDashes";
        private const string DASH_WIDTH = "_DashWidth";
        private const string SCROLLING_SPEED = "_ScrollingSpeed";
        
        [SerializeField, Range(0,1)] private float _minDistance = 0.9f;
        [SerializeField, Range(0,1)] private float _maxDistance = 1;
        [SerializeField, Range(0,500)] private int _numberDashes = 100;
        [SerializeField, Range(0,1)] private float _dashWidth = 0.3f;
        [SerializeField, Range(-200,200)] private float _scrollingSpeed = 5;
        
        /// <summary>
        /// These properties return the serialized values; ChangeParameters does not update them.
        /// </summary>
        public float MinDistance => _minDistance;
        public float MaxDistance => _maxDistance;
        public int NumberDashes => _numberDashes;
        public float DashWidth => _dashWidth;
        public float ScrollingSpeed => _scrollingSpeed;

        private SpriteRenderer _spriteRenderer;

        void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            ChangeParameters(_minDistance, _maxDistance, _numberDashes, _dashWidth, _scrollingSpeed);
        }

        public void ChangeParameters(float minDistance, float maxDistance, int numberDashed, float dashWidth, float scrollingSpeed)
        {
            // The clamps mirror the Range attributes, so code callers get the same limits as the
            // Inspector. For example, 1.2 becomes 1 and 600 dashes become 500.
            minDistance = Mathf.Clamp(minDistance, 0, 1);
            maxDistance = Mathf.Clamp(maxDistance, 0, 1);
            numberDashed = Mathf.Clamp(numberDashed, 0, 500);
            dashWidth = Mathf.Clamp(dashWidth, 0, 1);
            scrollingSpeed = Mathf.Clamp(scrollingSpeed, -200, 200);

            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetFloat(MIN_DISTANCE, minDistance);
            propertyBlock.SetFloat(MAX_DISTANCE, maxDistance);
            // The dash count is sent as a float because every block value here is set with
            // SetFloat.
            propertyBlock.SetFloat(NUMBER_DASHES, numberDashed);
            propertyBlock.SetFloat(DASH_WIDTH, dashWidth);
            propertyBlock.SetFloat(SCROLLING_SPEED, scrollingSpeed);
            _spriteRenderer.SetPropertyBlock(propertyBlock);
        }

        private void OnValidate()
        {
            // OnValidate can run before Start, so the renderer is looked up here as well.
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            ChangeParameters(_minDistance, _maxDistance, _numberDashes, _dashWidth, _scrollingSpeed);
        }
    }
}
