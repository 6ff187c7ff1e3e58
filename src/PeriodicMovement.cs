/*
 * Moves the object along _direction on a sine wave during the Play state.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class PeriodicMovement : MonoBehaviour
    {
        [SerializeField] private Vector3 _direction;
        [SerializeField] private float _frequency = 1f;
        [SerializeField] private float _amplitude = 1f;
        [SerializeField] private float _delay;
        [SerializeField, Tooltip("Can be null")] private Transform _objectToSynchronize;

        public bool IsActive = true;

        /// <summary>
        /// Offset applied up to the previous frame; each step adds only the difference to reach the
        /// new offset.
        /// </summary>
        private float _lastOffset;
        
        private void OnEnable()
        {
            if (_objectToSynchronize != null)
            {
                transform.position = _objectToSynchronize.transform.position;
                // After snapping to the synchronized object, the offset is counted from zero
                // again.
                _lastOffset = 0f;
            }
        }

        /// <summary>
        /// Adds the change of a sine offset each frame instead of setting a position, so other
        /// movement of the object is kept.
        /// </summary>
        void Update()
        {
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) return;
            
            if (IsActive)
            {
                // With frequency 1, amplitude 1 and no delay, time 0 gives offset 0 and time π/2
                // gives 1, a move of one _direction length.
                float offset = Mathf.Sin((Time.time + _delay) * _frequency) * _amplitude;
                transform.localPosition += _direction * (offset - _lastOffset);
                _lastOffset = offset;
            }
        }
    }
}
