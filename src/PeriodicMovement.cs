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
        
        private void OnEnable()
        {
            if (_objectToSynchronize != null)
                transform.position = _objectToSynchronize.transform.position;
        }

        /// <summary>
        /// Adds a sine offset each frame instead of setting a position, so the motion depends on
        /// frame rate and can drift.
        /// </summary>
        void Update()
        {
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) return;
            
            if (IsActive)
            {
                transform.localPosition += _direction * Mathf.Sin((Time.time + _delay) * _frequency) * _amplitude;
            }
        }
    }
}
