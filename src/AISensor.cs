/*
 * Base class for perception components. The brain runs them each frame through ProcessSensor, but
 * only when enabled and initialized. _calibrated is cleared at start, on ResetSensor and on
 * Recalibrate. The brain calls Recalibrate after a trigger changes its jump length or height.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
	public class AISensor : MonoBehaviour
    {
		[HideInInspector]
        public bool SensorInitialized => _sensorInitialized;

        protected AIBrain _aiBrain;

        protected bool _sensorInitialized;

		protected bool _calibrated;

        protected virtual void Awake()
        {
			Initialization();
        }

		protected virtual void Start()
        {
			LateInitialization();
        }

		protected virtual void Initialization()
        {
			_aiBrain = GetComponent<AIBrain>();
			_sensorInitialized = true;
		}

		protected virtual void LateInitialization()
        {
			_calibrated = false;
        }

		public virtual void ProcessSensor()
        {
			if (!_sensorInitialized)
			{
				return;
			}
		}

		public virtual void ResetSensor()
        {
			LateInitialization();
        }

		public virtual void Recalibrate()
        {
			_calibrated = false;
        }
	}
}
